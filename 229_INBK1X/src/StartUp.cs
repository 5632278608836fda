/*
 * Queries voucher headers and details through a stored procedure, shows them in a two-grid browse
 * window and previews a report from the same data. Run reads options and the command row, then
 * opens the filter form as a dialog. QueryData either builds the browse on the first load through
 * CallGridVouchers or refreshes the existing grids in place. Keyboard handlers on the browse reach
 * back into the filter form for re-queries (Ctrl+R) and re-display (Ctrl+L), and into
 * DataSourceReport for the report (F7). All of this runs through static fields, so Run must
 * populate CommandInfo and _frmLoc before any query or key handler executes.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using System.Data.SqlClient;

namespace INBK1X
{
    class StartUp :  StartupBase
    {
        /// <summary>
        /// Form filter condition
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Replaced with a new DataSet on every query, so F7 always previews the most recent
        /// result.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static  string sqlTableView = "v_pobk1";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        
        /// <summary>
        /// Created by CallGridVouchers; the refresh path of QueryData and every key handler assume
        /// it already exists.
        /// </summary>
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        static SqlCommand cmd1 = new SqlCommand();
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Command row from GetCommandInfo; its columns bar, bar2, store_proc, VBrowse1, VBrowse2,
        /// EBrowse1, EBrowse2 and rep_file drive titles, the query and the grid layouts.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string TableName = "ct70";
        
        /// <summary>
        /// Kept after the dialog closes so that Ctrl+R can re-read its filter values and Ctrl+L can
        /// show it again.
        /// </summary>
        private static FormLoc _frmLoc;
        
        
        public override void Run()
        {

            JalroTra.StartupBase.Namespace = "INBK1X";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                DateTime dateTime = DateTime.Now;
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The cast throws if the value is not a DateTime, and that exception lands in the
                // catch below as a message box.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // Two untyped (string) columns; a copy of this table becomes the third table of
                // every report DataSet.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                // ************** FORM FILTER PROCESS ***************
                if (CommandInfo != null)
                {
                    // When no command row is found Run returns without showing any window.
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    DateTime timeNowWinform = DateTime.Now;
                    // Blocks until the filter form closes.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// GRID RESULT DISPLAY PROCESS
        /// </summary>
        public static void CallGridVouchers(Object StartDate, Object EndDate, string filter, int KindReport, string MaVT, string loai_pn)
        {
            try
            {
                string lsHeader = "";
                string lsHeaderFilter = "";
                string lsDetail = "";
                string lsDetailFilter = "";

                // Only the first '|' segment names the procedure; a value without '|' is used
                // whole.
                string[] OleDbArray = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + OleDbArray[0] + " @StartDate, @EndDate, @Condition, @LoaiPhieuNhap";
                // A null or empty date becomes ""; any other value must be a DateTime and is sent
                // as an eight-digit year-month-day string, so a non-date object throws here.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(EndDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@LoaiPhieuNhap", SqlDbType.NVarChar).Value = loai_pn;

                // The result must hold at least two tables, header rows first and detail rows
                // second, or the indexing below throws.
                DataSet dataSet = SysObj.ExcuteReader(cmd);

                // The grids get pDataTableHd and pDataTableCt, while separate copies renamed tbPh
                // and tbCt carry the report-only computed columns, so the grid tables never gain
                // those columns.
                DataTable pDataTableHd = dataSet.Tables[0].Copy();
                pDataTableHd.TableName = "tbMain";

                DataTable pDataTableCt = dataSet.Tables[1].Copy();
                pDataTableCt.TableName = "tbDetail";

                DataTable dataTable = pDataTableHd.Copy();
                DataTable dtTab = pDataTableCt.Copy();

                dataTable.TableName = "tbPh";
                // Expression columns join trimmed code and name; for example ma_kh "K1 " and
                // ten_kh "Shop" give "K1 - Shop". The "2" variants use the alternate-language name
                // column.
                dataTable.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                dataTable.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");

                dtTab.TableName = "tbCt";
                dtTab.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                dtTab.Columns.Add("VTInfo2", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt2)");

                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dataTable);
                DataSourceReport.Tables.Add(dtTab);
                DataSourceReport.Tables.Add(dtInfo.Copy());



                // Header and detail rows are linked on the pair stt_rec and ma_kh, so both tables
                // need both columns.
                DataColumn[] _DataColumnMA = new DataColumn[] { dataTable.Columns["stt_rec"], dataTable.Columns["ma_kh"] };
                DataColumn[] _DataColumnCTMA = new DataColumn[] { dtTab.Columns["stt_rec"], dtTab.Columns["ma_kh"] };
                string relationName = "Stt_rec_Relation";
                // Passing false creates no constraints, so detail rows without a matching header
                // or duplicate header keys do not cause an exception.
                DataRelation relation = new DataRelation(relationName, _DataColumnMA, _DataColumnCTMA,false);
                DataSourceReport.Relations.Add(relation);



                // Each browse string is "layout|second layout"; with no '|' the [1] index below
                // throws and the catch shows the message.
                string[] lStrH = CommandInfo["VBrowse1"].ToString().Trim().Split('|'), lStrD = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                // Any language other than "V" switches to the E-prefixed layout strings.
                if (M_LAN != "V")
                {
                    lStrH = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    lStrD = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }
                lsHeader = lStrH[0];
                lsHeaderFilter = lStrH[1];
                lsDetail = lStrD[0];
                lsDetailFilter = lStrD[1];

                // Report type 0 uses the header pair and any other value the detail pair;
                // "stt_rec;ma_kh" is given as the key linking the two grids.
                if (KindReport == 0)
                {
                    oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, pDataTableHd.DefaultView, pDataTableCt.DefaultView, lsHeader, lsHeaderFilter, "stt_rec;ma_kh");
                }
                else
                {
                    oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, pDataTableHd.DefaultView, pDataTableCt.DefaultView, lsDetail, lsDetailFilter, "stt_rec;ma_kh");
                }


                oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L is wired through the Ctrl+R delegate type because both handlers share the
                // same signature.
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                oBrowse.Esc += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "INBK1XBrowse";

                
                    // Modal; the shutdown check below runs only after the browse window closes.
                    oBrowse.ShowDialog();
                

                // A standalone run ends the application here, but inside the ZalnoVel host the
                // process keeps running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred because it usually carries the
                // database error.
                MessageBox.Show((e.InnerException ?? e).Message);
            }
        }
        
        static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority defers the focus call until pending layout and render work is
            // done, so the focus is not lost to the window's own initialization.
            oBrowse.DataGrid.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                oBrowse.DataGrid.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        
        /// <summary>
        /// isFirstLoad true builds a new browse window; false re-runs the same query and rebinds
        /// the open window's grids without recreating it.
        /// </summary>
        public static void QueryData(bool isFirstLoad, Object StartDate, Object EndDate, string filter, string MaVT, int KindReport, string loai_pn)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, KindReport, MaVT, loai_pn);

                }
                else
                {
                    string[] OleDbArray = CommandInfo["store_proc"].ToString().Split('|');
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + OleDbArray[0] + " @StartDate, @EndDate, @Condition, @LoaiPhieuNhap";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(EndDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@LoaiPhieuNhap", SqlDbType.NVarChar).Value = loai_pn;
                    DataSet dataSet = SysObj.ExcuteReader(cmd);

                    DataTable pDataTableHd = dataSet.Tables[0].Copy();
                    pDataTableHd.TableName = "tbMain";

                    DataTable pDataTableCt = dataSet.Tables[1].Copy();
                    pDataTableCt.TableName = "tbDetail";

                    DataTable DataSourceReportCopy = DataSourceReport.Tables["tbInfo"].Copy();
                    DataSourceReport = new DataSet();
                    DataTable dataTable = pDataTableHd.Copy();
                    DataTable dtTab = pDataTableCt.Copy();

                    dataTable.TableName = "tbPh";
                    dataTable.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    dataTable.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");

                    dtTab.TableName = "tbCt";
                    dtTab.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                    dtTab.Columns.Add("VTInfo2", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt2)");

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dataTable);
                    DataSourceReport.Tables.Add(dtTab);
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    DataColumn[] _DataColumnMA = new DataColumn[] { dataTable.Columns["stt_rec"], dataTable.Columns["ma_kh"] };
                    DataColumn[] _DataColumnCTMA = new DataColumn[] { dtTab.Columns["stt_rec"], dtTab.Columns["ma_kh"] };
                    string relationName = "Stt_rec_Relation";

                    DataRelation relation = new DataRelation(relationName, _DataColumnMA, _DataColumnCTMA,
                        false);
                    DataSourceReport.Relations.Add(relation);


                    string[] lStrH = CommandInfo["VBrowse1"].ToString().Trim().Split('|'), lStrD = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                    if (M_LAN != "V")
                    {
                        lStrH = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        lStrD = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                    }
                    string lsHeader = lStrH[0];
                    string lsHeaderFilter = lStrH[1];
                    string lsDetail = lStrD[0];
                    string lsDetailFilter = lStrD[1];
                    // For a nonzero report type the detail pair replaces the header pair, so the
                    // second segment of whichever pair is chosen lays out the detail grid below.
                    if (KindReport != 0)
                    {
                        lsHeader = lsDetail;
                        lsHeaderFilter = lsDetailFilter;
                    }

                    // ***** HEADER DATA *****
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    // Layouts are cleared and rebuilt from the new tables so that changed report
                    // types or columns bind correctly instead of reusing the old layout.
                    FieldLayout lFl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, lsHeader, pDataTableHd);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(lFl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, lsHeader);
                    oBrowse.frmBrw.oBrowse.DataSource = pDataTableHd.DefaultView;


                    // ***** DETAIL DATA *****
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout lFlCt = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, lsHeaderFilter, pDataTableCt);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(lFlCt);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, lsHeaderFilter);
                    oBrowse.frmBrw.oBrowseCt.DataSource = pDataTableCt.DefaultView;
                    DataSourceReport.Tables.Add(pDataTableCt);

                    // Old summaries are dropped before UpdateSumaryFields recomputes totals for
                    // the new data, and SetActiveRecord then selects a row in the refreshed grid.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }




            }
            catch (Exception e)
            {
                // On the refresh path errors go to ErrorLog rather than a message box.
                ErrorLog.CatchMessage(e);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Re-queries with the filter form's current values: the report-type combo value is
            // parsed as an int (non-numeric text throws here) and txtDsManx supplies the loai_pn
            // argument.
            string filter = _frmLoc.GetFilter();

            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.txtMaVT.Text.Trim(), int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.txtDsManx.Text);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            // Marking the form as not first-load makes its next query refresh the open browse
            // instead of building another one.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _frmLoc.TxtStartDateTime.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Canceling the close and hiding instead keeps the same form instance and its entered
            // values alive for later Ctrl+R and Ctrl+L calls.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the browse also returns control from the ShowDialog call in
            // CallGridVouchers.
            oBrowse.frmBrw.Close();
            // A standalone run exits here; under ZalnoVel only the window closes.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// REPORT FORM DISPLAY
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // DSCopyWithFilter is given the header grid, the report set by reference and the table
            // name tbPh before the preview, tying the report to the grid's current state.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            oReport.Preview(DataSourceReport);
        }

        /// <summary>
        /// Get tablename/column show
        /// </summary>
        /// <param name="KindReport">true = base currency amounts; false = foreign currency amounts</param>
        /// <returns>semicolon-separated column list</returns>
        public static string GetTableShow(bool KindReport)
        {
            // Builds a semicolon list in a fixed order; true with language "V" gives
            // "ngay_ct;Ma_ct0;so_ct;ma_kh;ten_kh;dien_giai;tk;tk_du;ps_no;ps_co;ma_vv;ma_phi;ten_tk;ten_tk_du;ma_ct;ma_dvcs",
            // with no trailing semicolon.
            string tableView = string.Empty;
            // The language comes from options and is upper-cased here, unlike the M_LAN
            // comparisons elsewhere in this class.
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            tableView = "ngay_ct;Ma_ct0;so_ct;ma_kh;";
            if (lan.Equals("V"))
            {
                tableView += "ten_kh;dien_giai;tk;tk_du;";
            }
            else
            {
                tableView += "ten_kh2;dien_giai;tk;tk_du;";
            }
            // True selects the ps_no and ps_co columns; false selects their _nt counterparts.
            if (KindReport) tableView += "ps_no;ps_co;ma_vv;ma_phi;";
            else tableView += "ps_no_nt;ps_co_nt;ma_vv;ma_phi;";
            if (lan.Equals("V"))
            {
                tableView += "ten_tk;ten_tk_du;ma_ct;ma_dvcs";
            }
            else
            {
                tableView += "ten_tk2;ten_tk2_du;ma_ct;ma_dvcs";
            }

            return tableView;
        }

        public static int GetCountDVCS()
        {
            // A local command shadows the static cmd1 field.
            SqlCommand cmd1 = new SqlCommand();
            cmd1.CommandType = CommandType.Text;
            cmd1.CommandText = "Select count(ma_dvcs) From dmdvcs";
            // COUNT(ma_dvcs) counts non-null ma_dvcs values; the scalar is parsed through its
            // string form, so a null result throws.
            int CountDVCS = int.Parse(SysObj.ExcuteScalar(cmd1).ToString());
            return CountDVCS;
        }
    }
}
