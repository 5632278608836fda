/*
 * Holds the filter dialog for a tax report and the editor for the report's template rows. On OK,
 * CheckValid gates the chosen periods, which go into BindingSysObj and SmReport.Report.Properties;
 * after the first load, the owning StartUp regenerates its SQL and refreshes its browse. The
 * period and year handlers turn the period range into first and last dates in txtNgay_ct1 and
 * txtNgay_ct2. EditTemplate shows the template rows from v_Glthuetk1tt28 in a FormBrowse grid.
 * Each row's values are snapshotted when it is activated, and on deactivation UpdateDataChanged
 * writes the changed columns back to dmmaubcct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;

using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

using System.Data;

using System.Data.SqlClient;
using System.Globalization;

using System.Threading;
using System.Security.Principal;
using System.Security.Permissions;
using SmErrorLib;
using System.Diagnostics;
using System.Xml.XPath;
namespace TNCNTK1_TT92
{
    public partial class Glthuetk1nALoc : SmReport.FormFilter
    {
        /// <summary>
        /// Created by EditTemplate; oBrowse_CTRL_R reloads its grid. Until EditTemplate has run, it
        /// is null.
        /// </summary>
        FormBrowse oBrowse;
        /// <summary>
        /// Values of the active grid row, taken in DataGrid_RecordActivated and compared in
        /// DataGrid_RecordDeactivating. It is static, so every instance of this form shares the
        /// array.
        /// </summary>
        static object[] arraySeletedCells;

        /// <summary>
        /// Becomes true only when OK passes CheckValid; ShowDialog returns it.
        /// </summary>
        bool bResult = false;
        /// <summary>
        /// While true, OK only stores the values and hides the form. When false, OK also makes XuLy
        /// rebuild its SQL and refresh its browse.
        /// </summary>
        public bool isFirstLoad = true;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }
        public string AdvanceFilter
        {
            get
            {
                // _GenerateSQLString must run first so that arrStrFilter holds the current search
                // conditions; the property returns the first entry.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// The StartUp whose GenSql and oBrowse_CTRL_R are called after a later OK; it must be set
        /// before OK is pressed with isFirstLoad false.
        /// </summary>
        private StartUp b;
        public StartUp XuLy { get { return b; } set { b = value; } }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Only txtPeriod1 goes through CheckValid; the clamping of txtPeriod2 is done by
                // the LostFocus handlers.
                int ky1 = (int)txtPeriod1.nValue;
                int ky2 = (int)txtPeriod2.nValue;
                StartUp.nLanbosung = (int)txtLanBosung.nValue;

                BindingSysObj.SetSysvar("M_THANG1", ky1); BindingSysObj.SetSysvar("M_THANG2", ky2);
                SmReport.Report.Properties["M_NAM"] = txtYear1.Value;
                SmReport.Report.Properties["M_THANG1"] = ky1; SmReport.Report.Properties["M_THANG2"] = ky2;

                bResult = true;
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                // The form is hidden rather than closed, so the same instance can be shown again
                // with its values kept.
                this.Hide();
            }
        }

        #region Variable - CheckValid
        /// <summary>
        /// Rejects period 0. In the year of M_ngay_ct0, it also rejects periods before that date's
        /// period. Example: if M_ngay_ct0 falls in period 4 of year Y, then year Y with period 3
        /// fails, and year Y+1 with period 1 passes. Only the first failure shows a message and
        /// moves focus to txtPeriod1.
        /// </summary>
        private bool CheckValid()
        {
            bool bOK = true;
            int CurYear = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);//Kỳ mở sổ
            int CurPeriod = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);//Kỳ mở sổ
            int TxtYear = Convert.ToInt16(txtYear1.Value);
            int TxtPeriod = Convert.ToInt16(txtPeriod1.Value);
            if (TxtPeriod == 0 && bOK)
            {
                ExMessageBox.Show(3125, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOK = false;
                txtPeriod1.Focus();
            }
            if(bOK && TxtYear == CurYear && TxtPeriod < CurPeriod)
            {
                ExMessageBox.Show(3130, BindingSysObj, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOK = false;
                txtPeriod1.Focus();
            }

            return bOK;
        }
        #endregion

        /// <summary>
        /// Hides the base ShowDialog result: it returns true only if OK passed validation while the
        /// dialog was open.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "TNCNTK1_TT92";
            GridSearch.tableList = "ct00";
            // Calling both handlers with null arguments fixes any out-of-range periods and fills
            // the date boxes before the user makes any edit.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
            DateTime vDt1 = DateTime.Now;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // For combo editors this returns true. Every other control follows the base form's
            // rule.
            if (sender is XamComboEditor) return true;
            else return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void FrmGlthuetk1nALoc_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Returns the template rows ordered by stt, or null when the query gives no table; outside
        /// ZalnoVel the application shuts down first.
        /// </summary>
        private DataTable GetTemplate()
        {
            string strSql = "select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from v_Glthuetk1tt28 order by stt";
            SqlCommand cmd = new SqlCommand(strSql);
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return null;
            }
            else return ds.Tables[0];
        }

        /// <summary>
        /// Lets the user edit template rows in a modal FormBrowse. Each row edit is saved on its
        /// own through the record activation and deactivation handlers, and Ctrl+R reloads the rows
        /// from the view.
        /// </summary>
        private void EditTemplate()
        {
            DataTable dt = GetTemplate();
            // GetTemplate returns null when the query gave no table; nothing is shown then.
            if (dt == null) return;
            String strFields = StartUp.TemplateFields;
            try
            {
                // Checks the rows against StartUp.TemplateFields before the browse is built with
                // the same field list; any exception is logged and no browse is shown.
                StartUp.Verify(dt, strFields);

                oBrowse = new FormBrowse(StartupBase.SysObj, dt.DefaultView, strFields);
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                // Deactivating fires before the grid moves to another row, so the snapshot taken
                // on activation still holds that row's original values.
                oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);

                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                Object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                System.Diagnostics.Debug.WriteLine(obj, "tbReport");
                if (obj != null)
                {
                    ToolBar tbar = obj as ToolBar;
                }
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Sửa mẫu");
                // Any language other than "V" gets the English title.
                if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Edit template");
                oBrowse.frmBrw.LanguageID = "tncntk1EditTemp";
                oBrowse.ShowDialog();
            }
            catch (System.Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataTable dt = GetTemplate();
            if (dt == null) return;
            // Only the grid's data source is replaced. The static snapshot is refilled on the next
            // row activation.
            oBrowse.DataGrid.DataSource = dt.DefaultView;
        }

        private void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            UpdateDataChanged(arraySeletedCells, record);
        }

        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // The array is sized once, from the first row activated, and reused after that.
            if (arraySeletedCells == null) arraySeletedCells = new object[record.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record.Cells[i].Value;
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                XamDataGrid dataGrid = sender as XamDataGrid;
                Style editorStyle = new Style(typeof(XamNumericEditor));                
                // Applies to the stt column only, in the first field layout, and uses the current
                // thread culture for formatting. Errors are logged, and the grid keeps its default
                // editor.
                Setter setter1 = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
                Setter setter2 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
                Setter setter3 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');

                editorStyle.Setters.Add(setter1);
                editorStyle.Setters.Add(setter2);
                editorStyle.Setters.Add(setter3);
                dataGrid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = editorStyle;
            }
            catch (System.Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        #region Variable - UpdateData
        private void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            CultureInfo cModified = CultureInfo.CurrentCulture; //<== Save current culture to cModified
            // With en-US culture, decimals inlined through ToString use '.' as the separator.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int length = newData.Cells.Count;
            String condMod = "";
            String condToMod = "";
            object objOld = "", objNew = "";
            string strCol = "";
            Type dataType;
            List<SqlParameter> parameters = new List<SqlParameter>();
            try
            {
                for (int i = 0; i < length; i++)
                {
                    objOld = oldData[i];
                    objNew = newData.Cells[i].Value;
                    strCol = newData.Cells[i].Field.Name;
                    dataType = newData.Cells[i].Field.DataType;
                    // tag is skipped in both the SET and the WHERE parts.
                    if (strCol == "tag")
                        continue;
                    else//Xây dựng xâu so sánh
                    {
                        #region So sánh và xây dựng câu lệnh
                        if (!objOld.Equals(objNew))
                        {
                            if (objNew != null && !(objNew is System.DBNull) && dataType == typeof(System.DateTime))
                            {
                                condMod += "," + strCol + "=@n" + i;
                                // For dates only the date part is kept, for both new and old
                                // values.
                                parameters.Add(new SqlParameter("@n" + i, ((DateTime)objNew).Date));
                            }
                            else if (dataType == typeof(int) || dataType == typeof(decimal) || dataType == typeof(double))
                            {
                                if (objNew == null || objNew is System.DBNull) objNew = 0;
                                String tgtName = objNew.ToString().Trim();
                                if (tgtName == "") tgtName = "0";
                                // Numbers are written into the SQL text as literals; null and
                                // blank values become 0.
                                condMod += "," + strCol + "=" + tgtName;
                            }
                            else
                            {
                                if (objNew == null || objNew is System.DBNull) objNew = "";
                                condMod += "," + strCol + "=@n" + i;
                                parameters.Add(new SqlParameter("@n" + i, objNew.ToString()));
                            }

                        }
                        // A null snapshot value is matched with IS NULL, because "= NULL" would
                        // match no row.
                        if (objOld == null || objOld is System.DBNull)
                            condToMod += " AND " + strCol + " IS NULL";
                        else
                        {
                            if (dataType == typeof(System.DateTime))
                            {
                                condToMod += " AND " + strCol + "=@o" + i;
                                parameters.Add(new SqlParameter("@o" + i, ((DateTime)objOld).Date));
                            }
                            else if (dataType == typeof(int) || dataType == typeof(decimal) || dataType == typeof(double))
                            {
                                String tgtName = objOld.ToString().Trim();
                                if (tgtName == "") tgtName = "0";
                                condToMod += " AND " + strCol + "=" + tgtName;
                            }
                            else
                            {
                                condToMod += " AND " + strCol + "=@o" + i;
                                parameters.Add(new SqlParameter("@o" + i, objOld.ToString()));
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (System.Exception exc)
            {
                ErrorLog.CatchMessage(exc);
                // After any exception, condMod is emptied so that no partial statement is run.
                condMod = "";
            }

            if (condMod != "")
            {
                condMod = "UPDATE dmmaubcct SET " + condMod.Substring(1);
                // Substring(1) removes the leading comma, and Substring(5) removes the leading "
                // AND ".
                condToMod = condToMod.Substring(5);
                condMod = condMod + " WHERE " + condToMod;
                Debug.WriteLine(condMod);
                SqlCommand exec = new SqlCommand(condMod);
                exec.Parameters.AddRange(parameters.ToArray());
                StartupBase.SysObj.ExcuteNonQuery(exec);
            }

            Thread.CurrentThread.CurrentCulture = cModified; //<== Restore current culture
        }

        #endregion

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank, zero, or out-of-range period is replaced by the current month.
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }
            // The year and periods are read from row 0 of the DataContext table, not from the text
            // boxes.
            DataTable dt = this.DataContext as DataTable;
            int y1 = (int)dt.Rows[0]["nam1"];
            int ky1 = (int)dt.Rows[0]["ky1"];
            int ky2 = (int)dt.Rows[0]["ky2"];
            // Example: ky1=3, ky2=2 gives ky2=3, so the range runs from day 1 of month 3 to day 31
            // of month 3.
            if (ky2 < ky1)
            {
                ky2 = ky1;
                txtPeriod2.Value = ky1;
            }
            DateTime ngay1;
            DateTime ngay2;
            try
            {
                // The end date is the last day of month ky2, from DaysInMonth. If DateTime rejects
                // the values, the catch leaves both date boxes as they were.
                ngay1 = new DateTime(y1, ky1, 1);
                ngay2 = new DateTime(y1, ky2, DateTime.DaysInMonth(y1, ky2));
                txtNgay_ct1.Value = ngay1;
                txtNgay_ct2.Value = ngay2;
            }
            catch (Exception)
            {
            }
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Works the same way as txtPeriod1_LostFocus: it resets period 2, clamps it to period
            // 1, and recomputes both dates.
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }
            DataTable dt = this.DataContext as DataTable;
            int y1 = (int)dt.Rows[0]["nam1"];
            int ky1 = (int)dt.Rows[0]["ky1"];
            int ky2 = (int)dt.Rows[0]["ky2"];
            if (ky2 < ky1)
            {
                ky2 = ky1;
                txtPeriod2.Value = ky1;
            }
            DateTime ngay1;
            DateTime ngay2;
            try
            {
                ngay1 = new DateTime(y1, ky1, 1);
                ngay2 = new DateTime(y1, ky2, DateTime.DaysInMonth(y1, ky2));
                txtNgay_ct1.Value = ngay1;
                txtNgay_ct2.Value = ngay2;
            }
            catch (Exception)
            {
            }
        }

        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Years outside 1900 to 2078 are replaced by the current year.
            if (txtYear1.Value == DBNull.Value || txtYear1.Value.ToString() == "0" || Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = DateTime.Now.Year.ToString();
            }
            DataTable dt = this.DataContext as DataTable;
            // Here the year comes from the text box rather than from the DataContext. No clamping
            // of ky2 to ky1 is done.
            int y1 = (int)txtYear1.nValue;
            int ky1 = (int)dt.Rows[0]["ky1"];
            int ky2 = (int)dt.Rows[0]["ky2"];
            DateTime ngay1;
            DateTime ngay2;
            try
            {
                ngay1 = new DateTime(y1, ky1, 1);
                ngay2 = new DateTime(y1, ky2, DateTime.DaysInMonth(y1, ky2));
                txtNgay_ct1.Value = ngay1;
                txtNgay_ct2.Value = ngay2;
            }
            catch (Exception)
            {
            }
        }
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box becomes "0", so that nValue is read as 0 on OK.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtBpns_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The name label shows ten_bpns for language "V" and ten_bpns2 otherwise. When the
            // code is blank or no lookup row was found, the label is cleared.
            if (!string.IsNullOrEmpty(txtBpns.Text.Trim()) && txtBpns.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenBpns.Text = txtBpns.RowResult["ten_bpns"].ToString();
                }
                else
                {
                    lblTenBpns.Text = txtBpns.RowResult["ten_bpns2"].ToString();
                }
            }
            else lblTenBpns.Text = "";
        }
    }
}
