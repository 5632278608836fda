/*
 * Provides the report's filter dialog and a template editor. OK validates month and quarter,
 * stores the month-or-quarter choice and supplement number in StartUp statics, and hides the
 * window; after the first load it also regenerates the SQL and refreshes through XuLy.
 * EditTemplate lists rows from v_Glthuetk1tt28 in a FormBrowse grid. Activating a record snapshots
 * its cell values into a shared static array. Deactivating it compares that snapshot with the
 * edited cells and writes only the changed columns to dmmaubcct, matching the row by its old
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace TNCNTK1_TT92_2
{
    public partial class Glthuetk1nALoc : FormFilter
    {        
        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }        
        /// <summary>
        /// Each read regenerates GridSearch's SQL from the current criteria and returns the first
        /// generated filter string.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        /// <summary>
        /// Created by EditTemplate; oBrowse_CTRL_R reloads its grid from the database.
        /// </summary>
        private FormBrowse oBrowse;
        /// <summary>
        /// Set to true only when OK passes validation. Nothing here resets it, so after one
        /// successful OK, ShowDialog keeps returning true.
        /// </summary>
        private bool bResult = false;
        /// <summary>
        /// Static, so all instances share it; it holds the active record's values until that record
        /// is deactivated.
        /// </summary>
        private static object[] arraySeletedCells;
        StartUp b;
        /// <summary>
        /// Used by OK once isFirstLoad is false, so it must be assigned before the dialog is
        /// reopened.
        /// </summary>
        public StartUp XuLy
        {
            get { return b; }
            set { b = value; }
        }
        
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValid())
            {                              
                // CheckValid has already rejected month and quarter both being zero, so a zero
                // month here means a quarter was chosen.
                if (Convert.ToInt32(this.txtThang.Value) != 0)
                    StartUp.isBaoCaoThang = true;
                else
                    StartUp.isBaoCaoThang = false;

                StartUp.nLanbosung = (int)txtLanBosung.nValue;

                bResult = true;

                // While isFirstLoad is true only the settings are stored; once it is cleared, OK
                // also regenerates SQL and refreshes the report through XuLy.
                if (!isFirstLoad)
                {
                    this.XuLy.GenSql();
                    this.XuLy.oBrowse_CTRL_R(null, null);
                }

                // Hiding instead of closing keeps this window object usable for another
                // ShowDialog.
                this.Hide();
            }
        }

        public bool isFirstLoad = true;

        /// <summary>
        /// The only rule that can fail is month and quarter both zero, for example month 0 and
        /// quarter 0; it shows message 31251 and moves focus to the month box.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;

            int nam = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int quy = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            int nam1 = Convert.ToInt16(this.txtYear1.Value);

            int thang = Convert.ToInt16(this.txtThang.Value);
            int quy1 = Convert.ToInt16(this.txtPeriod.Value);

            if ((thang == 0 && quy1 == 0))
            {
                ExMessageBox.Show(31251, this.BindingSysObj, "Tháng hoặc quý không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                this.txtThang.Focus();
            }
            return result;
        }
        /// <summary>
        /// Shows the window modally and returns bResult instead of the window's DialogResult.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.GridSearch.SysObj = this.BindingSysObj;
            this.GridSearch.filterID = "TNCNTK1_TT92_2";
            this.GridSearch.tableList = "ct00";
            this.txtPeriod1_LostFocus(null, null);
            this.txtPeriod2_LostFocus(null, null);

            // Posting the focus call at Background priority lets it run after loading and layout
            // have finished.
            this.Dispatcher.BeginInvoke(new Action(() => { this.txtThang.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter in a combo editor is handled as a move to the next control.
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // This handler expects a NumericTextBox as its sender.
            NumericTextBox txtCurr = sender as NumericTextBox;
            txtCurr.SelectAll();
        }

        private void FrmGlthuetk1nALoc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Reads the template rows ordered by stt and returns null when the query gives no table.
        /// </summary>
        private DataTable GetTemplate()
        {
            const string CMD_TEXT = "select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2, type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_nt, thue_nt, in_ck, bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms from v_Glthuetk1tt28 order by stt";
            SqlCommand cmd = new SqlCommand(CMD_TEXT);
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0)
            {
                // When the query fails outside the ZalnoVel host, the whole application shuts
                // down; under the host, null is returned instead.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return null;
            }
            else
                return ds.Tables[0];
        }

        /// <summary>
        /// Lists the template in a browse window whose handlers save each edited row when the user
        /// leaves it.
        /// </summary>
        private void EditTemplate()
        {
            DataTable dt = GetTemplate();
            if (dt == null) return;

            string fields = StartUp.TemplateFields;

            try
            {
                // Checks the loaded table against StartUp.TemplateFields before the grid is built;
                // a failure is logged by the catch below.
                StartUp.Verify(dt, fields);

                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dt.DefaultView, fields);
                // The field layout handler sets up the stt editor, activation snapshots a row, and
                // deactivation writes its changes.
                oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
                oBrowse.DataGrid.RecordDeactivating += DataGrid_RecordDeactivating;
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // The toolbar item is looked up only for debug output.
                object toolbar = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                Debug.WriteLine(toolbar, "tbReport");

                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");               
                // Any language other than V gets the English title.
                if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
                oBrowse.frmBrw.LanguageID = "tncntk1EditTemp";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Handler for the browse window's CTRL_R event; it replaces the grid's data with a fresh
        /// read of the template.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataTable dt = GetTemplate();
            if (dt == null) return;
            this.oBrowse.DataGrid.DataSource = dt.DefaultView;
        }

        private void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord rec = e.Record as DataRecord;
            UpdateDataChanged(arraySeletedCells, rec);
        }

        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord rec = e.Record as DataRecord;
            // The array is sized from the first record activated and then reused, so every later
            // record must have the same number of cells.
            if (arraySeletedCells == null) 
                arraySeletedCells = new object[rec.Cells.Count]; //backup data when datarecord is selected
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = rec.Cells[i].Value;
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                XamDataGrid dataGrid = sender as XamDataGrid;
                Style fieldEditorStyle = new Style(typeof(XamNumericEditor));
                // The stt column gets a numeric editor with this mask, the thread's current
                // culture as format provider and a blank prompt character.
                Setter setterMask = new Setter(XamNumericEditor.MaskProperty, "{double:-16.0}");
                Setter setterFormat = new Setter(XamNumericEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
                Setter setterPromt = new Setter(XamNumericEditor.PromptCharProperty, ' ');
                fieldEditorStyle.Setters.Add(setterMask);
                fieldEditorStyle.Setters.Add(setterFormat);
                fieldEditorStyle.Setters.Add(setterPromt);
                //thietLap the field stt
                dataGrid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = fieldEditorStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// update the changed data to database.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            CultureInfo bkCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Values turned into strings below use en-US formatting; the previous culture is
            // restored at the end.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            int cells = newData.Cells.Count;
            string newDataset = "";
            string ConditionsUpdate = "";
            object oldValue, newValue;
            System.Type dataType;
            string fieldName = "";
            string strValue = "";
            newValue = strValue;
            oldValue = strValue;
            List<SqlParameter> parameters = new List<SqlParameter>();
            try
            {
                for (int i = 0; i < cells; i++)
                {
                    oldValue = oldData[i];
                    newValue = newData.Cells[i].Value;
                    fieldName = newData.Cells[i].Field.Name;
                    dataType = newData.Cells[i].Field.DataType;
                    // The tag column is left out of both SET and WHERE.
                    if (fieldName == "tag")
                    { }
                    else
                    {                      
                        // object.Equals compares boxed values by value, but null and DBNull count
                        // as different, so that change is written.
                        if (!object.Equals(oldValue, newValue))
                        {
                            // Only the date part of a DateTime is stored or matched.
                            if (newValue != null && !(newValue is DBNull) && dataType == typeof(DateTime))
                            {
                                newDataset += "," + fieldName + "=@new" + i;
                                parameters.Add(new SqlParameter("@new" + i, ((DateTime)newValue).Date));
                            }
                            else if (dataType == typeof(int) ||
                                     dataType == typeof(decimal) ||
                                     dataType == typeof(double))
                            {
                                // Null, DBNull or a blank numeric value is written as 0.
                                if (newValue == null || newValue is DBNull) newValue = 0;
                                strValue = newValue.ToString().Trim();
                                if (strValue == "") newValue = 0;
                                newDataset += "," + fieldName + "=@new" + i;
                                parameters.Add(new SqlParameter("@new" + i, newValue));
                            }
                            else
                            {
                                // Null text is written as an empty string and sent as NVarChar.
                                if (newValue == null || newValue is DBNull) newValue = "";
                                newDataset += "," + fieldName + "=@new" + i;
                                parameters.Add(new SqlParameter("@new" + i, SqlDbType.NVarChar) { Value = newValue.ToString() });
                            }
                        }
                        // A null old value is matched with IS NULL and needs no parameter.
                        // Parameter names carry the cell index, so every name is unique.
                        if (oldValue == null || oldValue is DBNull)
                            ConditionsUpdate += " AND " + fieldName + " IS NULL";
                        else
                        {
                            if (dataType == typeof(DateTime))
                            {
                                ConditionsUpdate += " AND " + fieldName + "=@old" + i;
                                parameters.Add(new SqlParameter("@old" + i, ((DateTime)oldValue).Date));
                            }
                            else if (dataType == typeof(int) ||
                                     dataType == typeof(decimal) ||
                                     dataType == typeof(double))
                            {
                                strValue = oldValue.ToString().Trim();
                                if (strValue == "") oldValue = 0;
                                ConditionsUpdate += " AND " + fieldName + "=@old" + i;
                                parameters.Add(new SqlParameter("@old" + i, oldValue));
                            }
                            else
                            {
                                ConditionsUpdate += " AND " + fieldName + "=@old" + i;
                                parameters.Add(new SqlParameter("@old" + i, SqlDbType.NVarChar) { Value = oldValue.ToString() });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { ErrorLog.CatchMessage(ex); newDataset = ""; }
            // When nothing changed, no query is run.
            if (newDataset != "")
            {
                // Substring(1) drops the leading comma of the first assignment.
                newDataset = "UPDATE dmmaubcct SET " + newDataset.Substring(1);

                // The WHERE list is non-empty whenever SET is, because every changed column also
                // added a condition; Substring(5) drops the leading " AND ".
                ConditionsUpdate = ConditionsUpdate.Substring(5);
                newDataset += " WHERE " + ConditionsUpdate;
                Debug.WriteLine(newDataset);
                SqlCommand cmd = new SqlCommand(newDataset);
                cmd.Parameters.AddRange(parameters.ToArray());
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = bkCulture;
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            // A missing, zero or out-of-range year is replaced by the current year; for example,
            // 1850 becomes the current year.
            if (this.txtYear1.Value == null || this.txtYear1.Value == DBNull.Value || (this.txtYear1.Value).ToString() == "0"
                || Convert.ToInt32(this.txtYear1.Value) < 1900 || Convert.ToInt32(this.txtYear1.Value) > 2078)
            {
                this.txtYear1.Text = DateTime.Now.Year.ToString();
            }

            // Needs DataContext to be a DataTable with at least one row whose ky1 and ky2 hold int
            // values, or the casts below throw.
            DataTable dtct00 = this.DataContext as DataTable;
            int nam = (int)this.txtYear1.nValue;
            int q1 = (int)dtct00.Rows[0]["ky1"];
            int q2 = (int)dtct00.Rows[0]["ky2"];
        }
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank supplement number becomes 0 so the cast in OK reads a number.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }
        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtLanBosung.SelectAll();
        }
        private void txtBpns_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name label is filled from the lookup row only when a code is typed and a row was
            // found; otherwise it is cleared.
            if (!string.IsNullOrEmpty(txtBpns.Text.Trim()) && this.txtBpns.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    // Language V shows ten_bpns; other languages show ten_bpns2.
                    lblTenBpns.Text = this.txtBpns.RowResult["ten_bpns"].ToString();
                }
                else
                {
                    lblTenBpns.Text = this.txtBpns.RowResult["ten_bpns2"].ToString();
                }
            }
            else
                lblTenBpns.Text = "";
        }

        /// <summary>
        /// Month and quarter exclude each other: an empty month becomes 0, and a nonzero month such
        /// as 3 sets the quarter to 0.
        /// </summary>
        private void txtThang_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtThang.Value != null)
                if (string.IsNullOrEmpty(this.txtThang.Value.ToString()))
                    this.txtThang.Value = 0;

            if (Convert.ToInt32(this.txtThang.Value) != 0)
                this.txtPeriod.Value = 0;
        }

        /// <summary>
        /// A nonzero quarter likewise sets the month to 0; an empty quarter becomes 0.
        /// </summary>
        private void txtPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtPeriod.Value != null)
                if (string.IsNullOrEmpty(this.txtPeriod.Value.ToString()))
                    this.txtPeriod.Value = 0;

            if (Convert.ToInt32(this.txtPeriod.Value) != 0)
                this.txtThang.Value = 0;
        }
    }
}
