/*
 * Runs the filter dialog for the TNCNTK1_TT80 report: it checks the chosen year, period range and
 * supplement number, and stores them in system variables and report properties. It also refreshes
 * the report through the StartUp object when the dialog is reopened. On load it sets up the
 * advanced-filter grid and runs the three LostFocus handlers, so the period, year and date boxes
 * start with usable values. EditTemplate opens a grid over the template view. Activating a row
 * snapshots its values into a static array, and leaving the row turns the differences into a
 * parameterised UPDATE of dmmaubcct.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Linq;
using System.Windows.Input;
using JalroTra;
using SmReport;
using LorlaNor.SM.FormBrowse;
using System.Threading;
using System.Globalization;
using LorlaNor;

namespace TNCNTK1_TT80
{
    public partial class Glthuetk1nALoc : FormFilter
    {
        /// <summary>
        /// Stays true until the caller sets it to false. While it is true, OK only hides the
        /// dialog; when it is false, OK also rebuilds the SQL and reloads the report.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Set to true only by a valid OK. ShowDialog returns it, so closing the window any other
        /// way leaves the last value in place.
        /// </summary>
        bool bResult;
        FormBrowse oBrowse;
        /// <summary>
        /// Static, so every instance of the form shares it. It is sized from the first record
        /// activated and then reused.
        /// </summary>
        static object[] arraySeletedCells;
        public string AdvanceFilter
        {
            get
            {
                // Rebuilds the filter strings from the current grid criteria on every read. Only
                // the first generated string is returned.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        public StartUp XuLy { set; get; }

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // nValue is read here for the periods, while CheckValid reads Value. Both are
                // casts of the same boxes.
                int p1 = (int)txtPeriod1.nValue;
                int p2 = (int)txtPeriod2.nValue;
                // The supplement number goes into a static field on StartUp rather than into the
                // report properties.
                StartUp.nLanbosung = (int)txtLanBosung.nValue;
                BindingSysObj.SetSysvar("M_THANG1", p1);
                BindingSysObj.SetSysvar("M_THANG2", p2);
                Report.Properties["M_NAM"] = txtYear1.Value;
                Report.Properties["M_THANG1"] = p1;
                Report.Properties["M_THANG2"] = p2;
                bResult = true;
                if (!isFirstLoad)
                {
                    // GenSql must run before the reload so the report uses the new periods and
                    // year.
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                this.Hide();
            }
        }
        bool CheckValid()
        {
            bool result = true;
            int nYear = NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int nPeriod = NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            // Convert.ToInt16 overflows for numbers above 32767. The LostFocus handlers keep the
            // year within 1900–2078 and the period within 1–12.
            int nYearSelect = Convert.ToInt16(txtYear1.Value);
            int nPeriodSelect = Convert.ToInt16(txtPeriod1.Value);
            // A period of 0 is rejected here, before the opening-period test runs.
            if (nPeriodSelect == 0)
            {
                if (result)
                {
                    ExMessageBox.Show(3125, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    result = false;
                    txtPeriod1.Focus();
                }
            }
            if (result)
            {
                // The lower bound applies only in the opening year. For example, with an opening
                // period of 4 in the same year, choosing period 3 is rejected, while period 3 of a
                // later year passes.
                if (nYearSelect == nYear)
                {
                    if (nPeriodSelect < nPeriod)
                    {
                        ExMessageBox.Show(3130, BindingSysObj, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        result = false;
                        txtPeriod1.Focus();
                    }
                }
            }
            return result;
        }
        public bool ShowDialog()
        {
            // base.ShowDialog blocks until ConfirmGridView_OnOk or a close hides the window. Its
            // own result is ignored in favour of bResult.
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "TNCNTK1_TT80";
            GridSearch.tableList = "ct00";
            // Passing null sender and args runs the same clamping and date derivation as when the
            // user leaves each box.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
            txtYear1_LostFocus(null, null);
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors are always treated as Enter-passing controls. Every other control
            // falls back to the base rule.
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // The sender is cast with as, so the handler relies on being attached only to
            // NumericTextBox controls.
            txt.SelectAll();

        }

        /// <summary>
        /// Template
        /// </summary>
        /// <returns></returns>
        DataTable GetTemplate()
        {
            // The column list is fixed, so StartUp.Verify later checks it against TemplateFields
            // before the grid is built.
            SqlCommand cmd = new SqlCommand("select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from v_Glthuetk1tt28 order by stt");
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0)
            {
                // A failed read closes the whole application when it runs alone. Hosted inside
                // ZalnoVel, it only returns null.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return null;
            }
            DataTable dt = ds.Tables[0];
            return dt;
        }
        /// <summary>
        /// Edit Template
        /// </summary>
        void EditTemplate()
        {
            DataTable dt = GetTemplate();
            if (dt == null)
                return;
            string TemplateFields = StartUp.TemplateFields;
            try
            {
                // Verify runs before the FormBrowse is built. If it throws, the catch logs the
                // exception and no window opens.
                StartUp.Verify(dt, TemplateFields);
                oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dt.DefaultView, TemplateFields);
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                // RecordActivated snapshots a row and RecordDeactivating writes its changes.
                // Together these two handlers are what saves edits made in the grid.
                oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                object oButtonFunction = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");
                if (JalroTra.StartupBase.M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
                oBrowse.frmBrw.LanguageID = "tncntk1EditTemp";

                // The template window is modal. Edits are written per row as the user moves
                // between rows, not when the window closes.
                oBrowse.ShowDialog();
            }
            catch (Exception exs)
            {
                SmErrorLib.ErrorLog.CatchMessage(exs);
                return;
            }
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataTable dt = GetTemplate();
            if (dt == null)
                return;
            // Ctrl+R reloads from the view, so rows written by UpdateDataChanged show up with
            // their stored values.
            oBrowse.DataGrid.DataSource = dt.DefaultView;
        }

        void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // Compares the record being left with the values captured when it was activated.
            UpdateDataChanged(arraySeletedCells, record);
        }

        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // The array is created only once, so it assumes every record has the same cell count
            // as the first one.
            if (arraySeletedCells == null)
                arraySeletedCells = new object[record.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record.Cells[i].Value;
        }

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                XamDataGrid d = sender as XamDataGrid;
                Style styleNumeric = new Style(typeof(XamNumericEditor));
                // Only the stt column gets this numeric editor, with the given mask, the current
                // culture, and a space as prompt character.
                Setter setterMask = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
                Setter setterCulture = new Setter(XamMaskedEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
                Setter setterNull = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
                styleNumeric.Setters.Add(setterMask);
                styleNumeric.Setters.Add(setterCulture);
                styleNumeric.Setters.Add(setterNull);

                d.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = styleNumeric;
            }
            catch (Exception exs)
            {
                SmErrorLib.ErrorLog.CatchMessage(exs);
                return;
            }
        }

        void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            CultureInfo japoneseCulture = Thread.CurrentThread.CurrentCulture;
            // Switches to en-US while the values are turned into parameters, and restores the
            // saved culture at the end.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int numField = newData.Cells.Count;
            string strUpdate = "";
            string strCondition = "";
            string FieldName = "";
            Type Type = null;
            object oldValue = "", newValue = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            try
            {
                for (int i = 0; i < numField; i++)
                {
                    oldValue = oldData[i];
                    newValue = newData.Cells[i].Value;
                    FieldName = newData.Cells[i].Field.Name;
                    Type = newData.Cells[i].Field.DataType;
                    // tag is left out of both the SET list and the WHERE clause.
                    if (FieldName == "tag") continue;
                    // object.Equals compares boxed values by content, so an unchanged cell adds no
                    // SET entry but still adds its old value to the WHERE clause.
                    if (!object.Equals(oldValue, newValue))
                    {
                        if (!(newValue == null || newValue is DBNull) && Type == typeof(DateTime))
                        {
                            parameters.Add(new SqlParameter("@u" + i, ((DateTime)newValue).Date));
                            strUpdate += "," + FieldName + "=@u" + i;
                        }
                        else if (Type == typeof(int) || Type == typeof(decimal) || Type == typeof(Double))
                        {
                            // A cleared numeric cell is written as 0 and a cleared text cell as an
                            // empty string, never as NULL.
                            if (newValue == null || newValue is System.DBNull)
                                newValue = (object)0;
                            parameters.Add(new SqlParameter("@u" + i, newValue));
                            strUpdate += "," + FieldName + "=@u" + i;
                        }
                        else
                        {
                            if (newValue == null || newValue is System.DBNull)
                                newValue = (object)"";
                            parameters.Add(new SqlParameter("@u" + i, newValue.ToString()));
                            strUpdate += "," + FieldName + "=@u" + i;
                        }
                    }

                    // A null old value becomes IS NULL with no parameter, because =NULL would
                    // never match.
                    if (oldValue == null || oldValue is DBNull)
                        strCondition += " AND " + FieldName + " IS NULL";
                    else if (Type == typeof(DateTime))
                    {
                        parameters.Add(new SqlParameter("@c" + i, ((DateTime)oldValue).Date));
                        strCondition += " AND " + FieldName + "=@c" + i;
                    }
                    else if (Type == typeof(int) || Type == typeof(decimal) || Type == typeof(Double))
                    {
                        parameters.Add(new SqlParameter("@c" + i, oldValue));
                        strCondition += " AND " + FieldName + "=@c" + i;
                    }
                    else
                    {
                        parameters.Add(new SqlParameter("@c" + i, oldValue.ToString()));
                        strCondition += " AND " + FieldName + "=@c" + i;
                    }
                }
            }
            catch (Exception exs)
            {
                SmErrorLib.ErrorLog.CatchMessage(exs);
                // Any exception while building the statement empties the SET list, so nothing is
                // written for that row.
                strUpdate = "";
            }

            if (strUpdate != "")
            {
                strUpdate = "UPDATE dmmaubcct SET " + strUpdate.Substring(1);
                // Substring(1) on the SET list drops its leading comma, and Substring(5) here
                // drops the leading " AND ".
                strCondition = strCondition.Substring(5);
                strUpdate += " WHERE " + strCondition;
                SqlCommand cmd = new SqlCommand(strUpdate);
                cmd.Parameters.AddRange(parameters.ToArray());
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            Thread.CurrentThread.CurrentCulture = japoneseCulture;
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == null
                || txtPeriod1.Value == DBNull.Value
                || txtPeriod1.Value.ToString() == "0"
                || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                // An empty, zero or out-of-range period is reset to the current month.
                txtPeriod1.Text = (DateTime.Now.Month).ToString();
            }
            int nYear = Convert.ToInt32(txtYear1.Value);
            int nPeriod = Convert.ToInt32(txtPeriod1.Value);
            int nPeriod1 = Convert.ToInt32(txtPeriod2.Value);
            // Keeps the range ordered. For example, period 1 = 3 and period 2 = 1 raises period 2
            // to 3, so the range runs from the 1st to the 31st of month 3.
            if (nPeriod1 < nPeriod)
            {
                nPeriod1 = nPeriod;
                txtPeriod2.Value = nPeriod;
            }
            DateTime ngay_ct1, ngay_ct2;
            try
            {
                ngay_ct1 = new DateTime(nYear, nPeriod, 1);
                // DaysInMonth gives the last day of the end period, so leap years and 30-day
                // months come out right.
                ngay_ct2 = new DateTime(nYear, nPeriod1, DateTime.DaysInMonth(nYear, nPeriod1));
                txtNgay_ct1.Value = ngay_ct1;
                txtNgay_ct2.Value = ngay_ct2;
            }
            catch (Exception)
            {
            }

        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null
                || txtPeriod2.Value == DBNull.Value
                || txtPeriod2.Value.ToString() == "0"
                || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = (DateTime.Now.Month).ToString();
            }
            int nYear = Convert.ToInt32(txtYear1.Value);
            int nPeriod = Convert.ToInt32(txtPeriod1.Value);
            int nPeriod1 = Convert.ToInt32(txtPeriod2.Value);
            // Same ordering rule as txtPeriod1_LostFocus, so editing either box keeps period 2 at
            // or above period 1.
            if (nPeriod1 < nPeriod)
            {
                nPeriod1 = nPeriod;
                txtPeriod2.Value = nPeriod;
            }
            DateTime ngay_ct1, ngay_ct2;
            try
            {
                ngay_ct1 = new DateTime(nYear, nPeriod, 1);
                ngay_ct2 = new DateTime(nYear, nPeriod1, DateTime.DaysInMonth(nYear, nPeriod1));
                txtNgay_ct1.Value = ngay_ct1;
                txtNgay_ct2.Value = ngay_ct2;
            }
            catch (Exception)
            {
            }
        }

        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear1.Value == null
                || txtYear1.Value == DBNull.Value
                || txtYear1.Value.ToString() == "0"
                || Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = (DateTime.Now.Year).ToString();
            }
            int nYear = Convert.ToInt32(txtYear1.Value);
            int nPeriod = Convert.ToInt32(txtPeriod1.Value);
            int nPeriod1 = Convert.ToInt32(txtPeriod2.Value);
            // Unlike the period handlers, this one does not reorder the periods. It only
            // recomputes the two dates for the new year.
            DateTime ngay_ct1, ngay_ct2;
            try
            {
                ngay_ct1 = new DateTime(nYear, nPeriod, 1);
                ngay_ct2 = new DateTime(nYear, nPeriod1, DateTime.DaysInMonth(nYear, nPeriod1));
                txtNgay_ct1.Value = ngay_ct1;
                txtNgay_ct2.Value = ngay_ct2;
            }
            catch (Exception)
            {
            }
        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
            {
                // A blank supplement number becomes "0", so the cast in the OK handler has a
                // value.
                txtLanBosung.Text = "0";
            }
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtBpns_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name label is filled only when text was typed and the lookup returned a row.
            // Otherwise it is cleared.
            if (!string.IsNullOrEmpty(txtBpns.Text.Trim()) && txtBpns.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    // The Vietnamese name column is used when the language is V, and ten_bpns2 for
                    // any other language.
                    lblTenBpns.Text = txtBpns.RowResult["ten_bpns"].ToString();
                }
                else
                {
                    lblTenBpns.Text = txtBpns.RowResult["ten_bpns2"].ToString();
                }
            }
            else
            {
                lblTenBpns.Text = "";
            }
        }


    }
}
