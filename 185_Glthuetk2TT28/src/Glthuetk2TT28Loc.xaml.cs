/*
 * A filter dialog for a report. It reads the period range, year, supplement number and unit code,
 * validates them, and passes the choices on through system variables and StartUp. ShowDialog
 * returns true only when OK passed CheckValid, because the OK handler sets bResult before hiding
 * the window. The period and year LostFocus handlers correct out-of-range input and fill in each
 * period's start and end dates from the first row of the DataContext table. F3 opens a grid over
 * the template rows. Each row's cell values are captured when the row is activated, and when it is
 * deactivated, the changed columns are written back with an UPDATE whose WHERE clause matches
 * every old value.
 */
using System;
using SmErrorLog = SmErrorLib;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using SmReport;
using System.Data;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using System.Windows.Input;
using System.Threading;
using System.Globalization;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Diagnostics;

namespace Glthuetk2TT28
{
    public partial class Glthuetk2TT28Loc : SmReport.FormFilter
    {
        #region BIND PROPERTIES

        #region AdvanceFilter
        public string AdvanceFilter
        {
            get
            {
                // The SQL string must be generated before reading arrStrFilter, otherwise the
                // first entry would not reflect the current search grid.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        #endregion
        #endregion

        #region Biến tổng thể của chương trình
        /// <summary>
        /// Set only by a successful OK and returned by ShowDialog; it stays false if the dialog is
        /// closed any other way.
        /// </summary>
        bool bResult = false;
        #endregion

        #region Khởi tạo
       public Glthuetk2TT28Loc()
        {
            InitializeComponent();
        }
        #endregion

        #region ConfirmGridView
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The casts assume the numeric boxes hold whole-number values, which CheckValid
                // and the LostFocus handlers keep within 1–12.
                int nPeriod1 = (int)txtPeriod1.nValue;
                int nPeriod2 = (int)txtPeriod2.nValue;
                StartUp.nLanbosung = (int)txtLanBosung.nValue;


                this.BindingSysObj.SetSysvar("M_THANG1", nPeriod1);
                this.BindingSysObj.SetSysvar("M_THANG2", nPeriod2);

                bResult = true;
                // Hiding ends the modal loop in base.ShowDialog, so the ShowDialog override then
                // returns true.
                this.Hide();
            }
        }
        #endregion
        #region CheckValid
        private bool CheckValid()
        {
            bool bresult = true;
            int nyear0 = StartUp.M_ngay_ct0.Year;
            int nperiod0 = StartUp.M_ngay_ct0.Month;

            // Both years are read from txtYear2, so the range check further down reduces to
            // period2 being at least period1. For example, from-period 5 and to-period 3 in the
            // same year gives 12·y+3 < 12·y+5, which is rejected.
            int nyear1 = Convert.ToInt16(txtYear2.Value);
            int nyear2 = Convert.ToInt16(txtYear2.Value);
            int nperiod1 = Convert.ToInt16(txtPeriod1.Value);
            int nperiod2 = Convert.ToInt16(txtPeriod2.Value);
            // Only the first failing period check shows a message and takes focus, because each is
            // guarded by bresult.
            if (nperiod1 == 0)
            {
                if (bresult)
                {
                    ExMessageBox.Show(3125, this.BindingSysObj, "Kỳ từ 1 đến 12!", "",
                                                       MessageBoxButton.OK, MessageBoxImage.Information);
                    bresult = false;
                    txtPeriod1.Focus();
                }
            }
            if (nperiod2 == 0)
            {
                if (bresult)
                {
                    ExMessageBox.Show(3140, this.BindingSysObj, "Kỳ từ 1 đến 12!", "",
                                                       MessageBoxButton.OK, MessageBoxImage.Information);
                    bresult = false; txtPeriod2.Focus();
                }
            }
            // Applies only in the year of the opening date M_ngay_ct0. For example, if the books
            // open in April and the year matches, a to-period of 3 is rejected.
            if (bresult && nyear2 == nyear0 && nperiod2 < nperiod0)
            {
                ExMessageBox.Show(3145, this.BindingSysObj, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", "",
                                                   MessageBoxButton.OK, MessageBoxImage.Information);
                bresult = false; txtPeriod2.Focus();
            }
            // This check is not guarded by bresult, so it can show its message after an earlier
            // one has already been shown.
            if (nyear2 * 12 + nperiod2 < nyear1 * 12 + nperiod1)
            {
                ExMessageBox.Show(3150, this.BindingSysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "",
                                                   MessageBoxButton.OK, MessageBoxImage.Information);
                bresult = false; txtYear2.Focus();
            }

            // A non-empty unit code that fails its own lookup returns false at once, whatever the
            // earlier checks found. An empty code is accepted.
            if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(5610, JalroTra.StartupBase.SysObj, "Mã ĐVCS không hợp lệ!", "",
                                                   MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaDVCS.Focus();
                return  false;

            }
            return bresult;

        }
        #endregion

        #region ShowDialog
        /// <summary>
        /// Hides the base ShowDialog so that callers get the OK result instead of the window's
        /// dialog result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        #endregion

        #region FrmGlthuetk2TT28Loc_Loaded
        private void FrmGlthuetk2TT28Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            // The search grid is configured here before anything reads AdvanceFilter.
            GridSearch.filterID = "Glthuetk2TT28";
            GridSearch.tableList = "ct00";
            // The handlers are called with null arguments so that the period date boxes are filled
            // in as soon as the window loads, not only after focus leaves a box.
            this.txtPeriod1_LostFocus(null, null);
            this.txtPeriod2_LostFocus(null, null);
        }
        #endregion

        #region IsEnterToPassObject
        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors are also treated as objects that Enter passes through; everything else
            // defers to the base rule.
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        #endregion

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // The handler assumes it is attached only to NumericTextBox controls.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        #region EDIT TEMPLATE
        private void FrmGlthuetk2TT28Loc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 opens the editor only when no modifier is held.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3) 
            {
                EditTemplate();
            }
        }
        DataTable GetTemplate()
        {
            // The rows are ordered by stt, so the editor lists them in that order.
            string query = "select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from v_Glthuetk2tt28 order by stt";
            SqlCommand sqlCmd = new SqlCommand(query);
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(sqlCmd);
            // If the query fails, the application shuts down unless it runs inside the process
            // named ZalnoVel. Null is returned either way, so callers must check for it.
            if (ds == null || ds.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown(0);
                }
                return null;
            }
            return ds.Tables[0];

        }
        /// <summary>
        /// Kept as a field so that the Ctrl+R handler can replace the grid's data source on the
        /// open browser.
        /// </summary>
        FormBrowse oBrowse = null;
        void EditTemplate()
        {
            DataTable data = GetTemplate();
            if (data == null) return;

            string sField = StartUp.TemplateFields;
            // The table is checked against the template field list before the browser is built
            // from the same field list.
            StartUp.Verify(data, sField);
            oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, data.DefaultView, sField);
            // The handlers are attached before ShowDialog, so the first record activation already
            // takes a snapshot.
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
            oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport"); 
            
            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");
            // The title is first set in Vietnamese and then replaced with English whenever the
            // language flag is not "V".
            if (JalroTra.StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
            oBrowse.frmBrw.LanguageID = "Glthuetk2TT28EditTemp";
            oBrowse.ShowDialog();
            
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads the template rows from the database. If the load fails, the grid keeps its
            // current rows.
            DataTable data = GetTemplate();
            if (data == null) return;
            oBrowse.DataGrid.DataSource = data.DefaultView;
        }
        
        /// <summary>
        /// Static, and sized from the first record ever activated. Every later record is assumed to
        /// have at least as many cells.
        /// </summary>
        private static object[] arraySeletedCells;
        void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // Compares the row against the snapshot taken when it was activated and writes any
            // differences before another row becomes active.
            UpdateDataChanged(arraySeletedCells, record);

        }

        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (arraySeletedCells == null)
            {
                arraySeletedCells = new object[record.Cells.Count];
            }
            for (int i = 0; i < arraySeletedCells.Length; i++)
            {
                // Copies the values rather than keeping the record, so later edits to the record
                // do not change the snapshot.
                arraySeletedCells[i] = record.Cells[i].Value;
            }
        }

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            Style editorStyle = new Style(typeof(XamNumericEditor));
            // stt, in_ck and bold all get the same numeric editor, with the mask shown, formatting
            // from the current culture and a space as the prompt character.
            Setter maskSetter = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
            Setter cultureSetter = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter mauSetter = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            editorStyle.Setters.Add(maskSetter);
            editorStyle.Setters.Add(cultureSetter);
            editorStyle.Setters.Add(mauSetter);
            grid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = editorStyle;
            grid.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = editorStyle;
            grid.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = editorStyle;
        }
        
        void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
            // en-US is used while parameters are built from converted values, and the previous
            // culture is restored after the catch. A loop error therefore still restores it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int colCount = newData.Cells.Count;
            string strChanged = "";
            string strWhere = "";
            object oldVal;
            object newVal = oldVal = "";
            string fieldName = "";
            Type DataType;
            List<SqlParameter> parameters = new List<SqlParameter>();
            try
            {
                for (int i = 0; i < colCount; i++)
                {
                    oldVal = oldData[i];
                    newVal = newData.Cells[i].Value;
                    fieldName = newData.Cells[i].Field.Name;
                    DataType = newData.Cells[i].Field.DataType;

                    // The tag column is left out of both the SET and the WHERE clauses.
                    if (fieldName == "tag")
                    {
                        continue;
                    }
                    if (!oldVal.Equals(newVal))
                    {
                        // update
                        if (newVal != null && !(newVal is DBNull) && DataType == typeof(DateTime))
                        {
                            // Each parameter name carries the column index, so a column's new and
                            // old values never collide. For example, with stt at index 0 and
                            // chi_tieu at index 1, changing chi_tieu builds "UPDATE dmmaubcct SET
                            // chi_tieu=@new1 WHERE stt=@old0 AND chi_tieu=@old1".
                            strChanged += "," + fieldName + "=@new" + i;
                            parameters.Add(new SqlParameter("@new" + i, Convert.ToDateTime(newVal).Date));
                        }
                        else if (DataType == typeof(int) || DataType == typeof(decimal) || DataType == typeof(double))
                        {
                            if (newVal == null || newVal is DBNull)
                            {
                                // Cleared numeric cells are saved as 0, and cleared text cells as
                                // "".
                                newVal = 0;
                            }
                            strChanged += "," + fieldName + "=@new" + i;
                            parameters.Add(new SqlParameter("@new" + i, newVal));
                        }
                        else
                        {
                            if (newVal == null || newVal is DBNull)
                            {
                                newVal = "";
                            }
                            strChanged += "," + fieldName + "=@new" + i;
                            parameters.Add(new SqlParameter("@new" + i, newVal.ToString()));
                        }
                        
                    }
                    // write where section
                    if (oldVal == null || oldVal is DBNull)
                    {
                        strWhere += " AND " + fieldName + " IS NULL";
                    }
                    else if (DataType == typeof(DateTime))
                    {
                        strWhere += " AND " + fieldName + "=@old" + i;
                        parameters.Add(new SqlParameter("@old" + i, Convert.ToDateTime(oldVal).Date));
                    }
                    else if (DataType == typeof(int) || DataType == typeof(decimal) || DataType == typeof(double))
                    {
                        strWhere += " AND " + fieldName + "=@old" + i;
                        parameters.Add(new SqlParameter("@old" + i, oldVal));
                    }
                    else
                    {
                        strWhere += " AND " + fieldName + "=@old" + i;
                        parameters.Add(new SqlParameter("@old" + i, oldVal.ToString()));
                    }
                }
            }
            catch (Exception ex){ SmErrorLog.ErrorLog.CatchMessage(ex); strChanged = ""; }
            if (strChanged != "")
            {
                // Substring(1) drops the leading comma, and Substring(5) below drops the leading "
                // AND ".
                strChanged = "UPDATE dmmaubcct SET " + strChanged.Substring(1);
                strWhere = strWhere.Substring(5);
                strChanged += " WHERE " + strWhere;
                SqlCommand sqlcmd = new SqlCommand(strChanged);
                sqlcmd.Parameters.AddRange(parameters.ToArray());
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(sqlcmd);
            }
            Thread.CurrentThread.CurrentCulture = oldCI;
        }
        #endregion

        #region Patch ban dau
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty value, 0, or anything outside 1–12 is replaced with the current month. For
            // example, 13 becomes the current month.
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }

            DataTable dt = this.DataContext as DataTable;
            // The date range is read from the first row of the DataContext table, which must be a
            // DataTable with at least one row holding int values in nam2 and ky1.
            int nam = (int)dt.Rows[0]["nam2"];
            int ky = (int)dt.Rows[0]["ky1"];
            txtNgay_ct11.Value = NgayTC.StartOfPeriod(nam, ky);
            txtNgay_ct12.Value = NgayTC.EndOfPeriod(nam, ky);
        }
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }
            DataTable dt = this.DataContext as DataTable;
            // Uses the same nam2 year column as the from-period, with ky2 as the period.
            int nam = (int)dt.Rows[0]["nam2"];
            int ky = (int)dt.Rows[0]["ky2"];
            txtNgay_ct21.Value = NgayTC.StartOfPeriod(nam, ky);
            txtNgay_ct22.Value = NgayTC.EndOfPeriod(nam, ky);
        }
        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Years outside 1900–2078, including empty or 0, are replaced with the current year.
            // Both period date ranges are then refreshed.
            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }
            this.txtPeriod1_LostFocus(null, null);
            this.txtPeriod2_LostFocus(null, null);
        }
        #endregion

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank supplement number becomes "0", so the OK handler always has a number to
            // read.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }
    }
}
