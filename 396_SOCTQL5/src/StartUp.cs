/*
 * Drives a report screen through shared static state. Run loads the command info, options and a
 * one-row dtInfo date table, then shows FormLoc modally. FormLoc's confirmation calls
 * CallGridVouchers, which builds the stored-procedure command, fetches the data and opens a browse
 * grid with key handlers. Later queries reuse that command and grid, so QueryData and the
 * Ctrl+R/Ctrl+L/F7 handlers depend on CallGridVouchers having run first. F4 and the added toolbar
 * button check that FromDate..ToDate spans exactly one calendar quarter before opening FormF4.
 */
using System;
using System.Windows;
using System.Diagnostics;
using LorlaNor;
using Britevex.Windows;
using System.Data;
using SmReport;
using JalroTra;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using SmErrorLib;
using SOCTQL5.Properties;
using System.Linq;
using System.Windows.Threading;

namespace SOCTQL5
{
    public class StartUp : StartupBase
    {
        #region Khai báo các biến
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable dtSoctql5;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// CallGridVouchers replaces this command and adds its three parameters. QueryData only
        /// reassigns those parameter values, so it fails if called before CallGridVouchers.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static string K_XML = "", M_VERSION_HTKK = "";
        public static DateTime FromDate, ToDate;
        /// <summary>
        /// One row holding the chosen StartDate/EndDate. Each fetch appends a copy of it to the
        /// result set.
        /// </summary>
        public static DataTable dtInfo;
        static FormLoc _frmLoc;
        public static string strBrowse;
        #endregion
        /// <summary>
        /// If CommandInfo is null, no form is shown and Run simply returns. Any exception during
        /// setup is shown in a message box.
        /// </summary>
        public override void Run()
        {
            Namespace = typeof(StartUp).Namespace;
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");
                K_XML = SysObj.GetOption("K_XML").ToString();

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                // Both columns start at today's date until FormLoc overwrites them.
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });

                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // The title comes from column bar when M_LAN is "V", otherwise from bar2.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// First-time load. It picks the browse field list by language, runs the stored procedure
        /// named in CommandInfo, logs layout mismatches through Verify, and builds the browse
        /// window with its key handlers and an extra toolbar button.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string Ma_qs)
        {

            if (M_LAN.Equals("V"))
            {
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();

            }
            else
            {
                strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            }
            cmd = new SqlCommand();
            cmd.CommandText = CommandInfo["store_proc"].ToString();

            cmd.CommandType = CommandType.StoredProcedure;
            // An empty ToString gives an empty parameter. Otherwise the value is cast to DateTime
            // and sent as yyyyMMdd text.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = (String.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = (String.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
            cmd.Parameters.Add("@Ma_qs", SqlDbType.NVarChar).Value = Ma_qs;
            DataSourceReport = SysObj.ExcuteReader(cmd);
            // A copy is added because a DataTable can belong to only one DataSet, and dtInfo is
            // reused on every fetch.
            DataSourceReport.Tables.Add(dtInfo.Copy());
           
            dtSoctql5 = DataSourceReport.Tables[0];

            Verify(DataSourceReport.Tables[0], strBrowse);

            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtSoctql5.DefaultView, strBrowse);
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            // lấy Toolbar trên report
            object _tbCheck = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            Debug.WriteLine(_tbCheck, "tbReport");
            if (_tbCheck != null)
            {
                ToolBar tb2 = _tbCheck as ToolBar;
                ToolBarButton tbrtf = new ToolBarButton();
                tbrtf.BorderBrush = System.Windows.Media.Brushes.Transparent;
                tbrtf.Text = (M_LAN.Equals("V") ? "Xuất XML" : "Export XML");
                tbrtf.ToolTip = (object)"F4";
                tbrtf.ImagePath = "Images\\AddNew.png";
                tbrtf.Click += new RoutedEventHandler(exportXml_Click);
                // Inserting at index 2 pushes the former item 2 to index 3, which is then
                // relabelled.
                tb2.Items.Insert(2, tbrtf);
                (tb2.Items[3] as ToolBarButton).Text = "Tính";
            }

            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            oBrowse.frmBrw.LanguageID = Namespace + "_2";
            oBrowse.ShowDialog();
            // ShowDialog blocks until the browse window is closed, and closing it ends the
            // application.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shows the hidden FormLoc again with isFirstLoad off, so its confirmation re-queries this
        /// grid. Focus is deferred to Background priority so it lands after the window becomes
        /// visible. The attached Closing handler turns later closes into hiding.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.TxtStartDateTime.Focus();
            }), DispatcherPriority.Background);
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });
        }

        private static void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            // The range must end on a quarter's last day and start on the first day of that
            // quarter's first month. For example, ToDate 30 June requires FromDate 1 April of the
            // same year; anything else shows a message and returns.
            DateTime endSeasonQ1 = new DateTime(ToDate.Year, 3, DateTime.DaysInMonth(ToDate.Year, 3));
            DateTime endSeasonQ2 = new DateTime(ToDate.Year, 6, DateTime.DaysInMonth(ToDate.Year, 6));
            DateTime endSeasonQ3 = new DateTime(ToDate.Year, 9, DateTime.DaysInMonth(ToDate.Year, 9));
            DateTime endSeasonQ4 = new DateTime(ToDate.Year, 12, DateTime.DaysInMonth(ToDate.Year, 12));
            if (ToDate != endSeasonQ1 && ToDate != endSeasonQ2 && ToDate != endSeasonQ3 && ToDate != endSeasonQ4)
            {
                ExMessageBox.Show(2200, SysObj, "Kỳ báo báo không hợp lệ!");
                return;
            }
            // Safe only after the check above: ToDate's month is then 3, 6, 9 or 12, so month
            // minus 2 is at least 1.
            DateTime dtTemp = new DateTime(ToDate.Year, ToDate.Month - 2, 1);
            if (FromDate != dtTemp)
            {
                ExMessageBox.Show(2205, SysObj, "Kỳ báo báo không hợp lệ!");
                return;
            }


            FormF4 frm = new FormF4();
            frm.ShowDialog();

        }
        /// <summary>
        /// Refresh path. With isFirstLoad true it defers to CallGridVouchers. Otherwise it reruns
        /// the saved command with new values, rebuilds the field layout and sum fields for the
        /// current language, and rebinds the grid. Errors go to ErrorLog rather than a message box.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string Ma_qs)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, Ma_qs);
                    return;
                }
                if (M_LAN.Equals("V"))
                {
                    strBrowse = CommandInfo["VBrowse1"].ToString().Trim();

                }
                else
                {
                    strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

                }

                cmd.Parameters["@Ngay_ct1"].Value = (String.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters["@Ngay_ct2"].Value = (String.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));

                cmd.Parameters["@Ma_qs"].Value = Ma_qs;
              
                DataSourceReport = new DataSet();
                DataSourceReport = SysObj.ExcuteReader(cmd);
                DataSourceReport.Tables.Add(dtInfo.Copy());
                // The layout is rebuilt from the new first table so the grid's columns match the
                // returned data.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout l = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, strBrowse, DataSourceReport.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(l);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, strBrowse);

                oBrowse.DataGrid.DataSource = DataSourceReport.Tables[0].DefaultView;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Remembers the active record's index, re-queries with FormLoc's current values, then
        /// restores that index. If the index is out of range it uses the first record instead; for
        /// example, index 5 with 3 records selects record 0. An empty grid is left with no active
        /// record.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            LorlaNor.SM.FormBrowse.FormBrowse oBrowse = (LorlaNor.SM.FormBrowse.FormBrowse)sender;
            Record rec = oBrowse.DataGrid.ActiveRecord;
            int idx = -1;
            if (rec != null) idx = rec.Index;
            QueryData(false,_frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.ma_qs.Trim() + "%");

            Debug.WriteLine(sender, "Sender of Ctrl + R");
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                if (idx >= 0 && idx < oBrowse.DataGrid.Records.Count)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[(int)idx];
                else
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
            }
        }
        #region F7 Review
        /// <summary>
        /// Opens the report file named in CommandInfo. The grid's current filter is applied to the
        /// dataset's first table before preview and reset after it.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpMng = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter((BasicGridView)oBrowse.frmBrw.oBrowse, ref DataSourceReport, DataSourceReport.Tables[0].TableName);
            rpMng.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, DataSourceReport.Tables[0].TableName);
        }
        #endregion

        /// <summary>
        /// Diagnostic only: it changes no data. Each ";"-separated entry's part before ":" is
        /// compared exactly against the column names. Entries with no exact match are written to
        /// debug output with whatever column IndexOf finds, or an empty name. A null table, a table
        /// without columns, or an empty list skips the check.
        /// </summary>
        private static void Verify(DataTable data, string fieldList)
        {
            if (data == null) return;
            if (data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            DataColumnCollection columns = data.Columns;
            string[] pars = fieldList.Split(";".ToCharArray());
            string[] field;
            bool isFound = true;
            string columnName = "";
            int chk = 0;
            foreach (string par in pars)
            {
                field = par.Split(":".ToCharArray());
                isFound = false;
                foreach (DataColumn column in columns)
                {
                    if (field[0] == column.ColumnName)
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    chk = columns.IndexOf(field[0]);
                    if (chk < 0)
                        columnName = "";
                    else
                        columnName = columns[chk].ColumnName;
                    Debug.WriteLine(string.Format("Field: {0}, ColumnName {1} is not equal.", field[0], columnName));
                }
            }
        }
    }
}
