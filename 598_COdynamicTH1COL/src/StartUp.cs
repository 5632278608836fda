/*
 * Runs a ledger summary browse driven by a search form and stored procedures named in the
 * command's configuration row. Run loads that row and shows the search form modally. QueryData's
 * first-load path goes to CallGridVouchers, which builds a parameterised summary command, fills
 * the grid from its first result set and adds field columns listed in its second, then wires the
 * F5, F7, Ctrl+R and Ctrl+L keys. Later reloads reuse the stored command, so CallGridVouchers must
 * have run first. F5 calls the detail procedure for the active row, and F7 previews a report built
 * from DataSourceReport.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using LorlaNor.SM.FormBrowse;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;



namespace COdynamicTH1_COL
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Report data source: a one-row "tbInfo" header table plus the current summary result
        /// table; the reload path copies "tbInfo" out of it, so it must already be filled.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        private static FormBrowse _formDetail;
        /// <summary>
        /// Configuration row for this menu; its "store_proc", "bar"/"bar2", "Vbrowse*"/"Ebrowse*"
        /// and "rep_file" columns drive every query, title and grid layout here.
        /// </summary>
        public static DataRow CommandInfo;

        private static string Tk = string.Empty;
        private static string Tk_KoGT = string.Empty;

        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        private static object tinhgt;
        /// <summary>
        /// Summary command built once by CallGridVouchers; QueryData's reload path only changes its
        /// parameter values, so its parameter set must not change between runs.
        /// </summary>
        private static SqlCommand cmd;

        /// <summary>
        /// Period bounds as yyyyMMdd strings; F5 sends these to the detail procedure.
        /// </summary>
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        private static string _inGroup = string.Empty;
        public static string ten_tk2 = string.Empty;
        /// <summary>
        /// 1 or 2 once a query has run, choosing the "*browse1" or "*browse2" layout and the report
        /// kind; -1 before that.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// 1 gives the debit-side labels in tbInfo; any other value gives the credit-side labels.
        /// </summary>
        private static int NoCo = 1;
        public static string Condition = string.Empty;

        public override void Run()
        {
            Namespace = "COdynamicTH1_COL";
            try
            {
                // A null row means no command is set up for this menu, so nothing below can run.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The application is shut down unless it is hosted inside the named host
                    // process, which keeps running.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();

                // M_ngay_ct0 is filled from the M_NGAY_KY1 system variable and cast directly, so
                // that variable must hold a DateTime.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")
                    ? CommandInfo["bar"].ToString()
                    : CommandInfo["bar2"].ToString());
                // Blocks until the search form closes; the whole query and browse work happens
                // from inside it, and the process exits right afterwards.
                _frmSearch.ShowDialog();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example O'Hara
        /// becomes O''Hara; null yields an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Truyền Tham số vào hàm 
        /// </summary>
        /// <param name="tk">Tài khoản truyền vào</param>
        public static void CallGridVouchers(string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string group, string Kieu_Bc, string AdvFilter, bool KindReport)
        {
            // First-load path: keeps the inputs in static fields for the key handlers, runs the
            // summary procedure and shows the browse modally.
            try
            {
                StartUp.tinhgt = tinhgt;
                Tk = tk;
                Tk_KoGT = tkKoGT;
                // KindReport true maps to layout set 1 and false to layout set 2.
                KindStyleReport = KindReport ? 1 : 2;

                NoCo = noCo;

                Condition = AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";

                // Header row for the report: dates as dd-MM-yyyy, account and labels; the two
                // LabelPSNT_E-style columns beyond the eight supplied values stay empty.
                DataTable tbInfo = new DataTable("tbInfo");

                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("EndDateTime");
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("ten_tk2");
                tbInfo.Columns.Add("NOCO");
                tbInfo.Columns.Add("LabelPS");
                tbInfo.Columns.Add("LabelPSNT");
                tbInfo.Columns.Add("LabelPS_E");
                tbInfo.Columns.Add("LabelPSNT_E");
                tbInfo.Rows.Add(String.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), String.Format("{0:dd-MM-yyyy}", (DateTime)EndDate), tk, ten_tk,
                    ten_tk2, noCo, "", "");
                // StartDate and EndDate are cast to DateTime above, so they must be DateTime
                // values here.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

                cmd = new SqlCommand();
                // "store_proc" holds two procedure names separated by '|': the first, used here,
                // is the summary; the second is used by F5 for details.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo,@inGroup,@ma,@ten,@ten2";

                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // The procedure receives the filter with a leading " AND 1=1 AND " so it can be
                // appended to an existing WHERE clause; the unit code is quoted and matched as a
                // prefix.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = group;

                string ma = "";
                string ten = "";
                string ten2 = "";

                // Report type code picks the grouping code, name and second-name column names
                // passed to the procedure; any other code sends empty strings.
                switch (Kieu_Bc)
                {
                    case "0":
                        ma = "ma_td";
                        ten = "ten_td";
                        ten2 = "ten_td2";
                        break;
                    case "1":
                        ma = "ma_td2";
                        ten = "ten_td_2";
                        ten2 = "ten_td_22";
                        break;
                    case "2":
                        ma = "ma_td3";
                        ten = "ten_td_3";
                        ten2 = "ten_td_32";
                        break;
                    case "3":
                        ma = "ma_bpht";
                        ten = "ten_bpht";
                        ten2 = "ten_bpht2";
                        break;
                    case "4":
                        ma = "ma_bp";
                        ten = "ten_bp";
                        ten2 = "ten_bp2";
                        break;
                    default:
                        break;
                }

                cmd.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
                cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

                // The procedure must return at least two result sets: the grid rows first, then a
                // table whose first cell lists the extra browse fields.
                DataSet dsTables = Sql.ExcuteReader(cmd);
                DataTable oResult = dsTables.Tables[0];
                DataTable table = dsTables.Tables[1];
                // Both tables are detached from dsTables because a DataTable can belong to only
                // one DataSet, and oResult is added to DataSourceReport next.
                dsTables.Tables.Remove(table);
                dsTables.Tables.Remove(oResult);

                if (NoCo == 1)
                {
                    tbInfo.Rows[0]["LabelPS"] = "PHÁT SINH NỢ";
                    tbInfo.Rows[0]["LabelPS_E"] = "DEBIT AMOUNT";
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"] = "PHÁT SINH CÓ";
                    tbInfo.Rows[0]["LabelPS_E"] = "CREDIT AMOUNT";
                }
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(oResult);
                // Trailing layout part (location 1) gets a leading ';' so it joins cleanly after
                // the dynamic fields; for example "x:100" becomes ";x:100".
                string xString1 = GetTableShow(KindStyleReport, 1, Kieu_Bc);
                if (!String.IsNullOrEmpty(xString1) && !xString1.StartsWith(";"))
                {
                    xString1 = ";" + xString1;
                }
                string xBrowseFields = GetTableShow(KindStyleReport, 0, Kieu_Bc) + GetStringBrowse(table) + xString1;
                
                // Field string = leading layout part + dynamic fields from the second result set +
                // trailing layout part.
                oBrowse = new FormBrowse(SysObj, oResult.DefaultView, GetTableShow(KindStyleReport, 0, Kieu_Bc) + GetStringBrowse(table) + xString1);

                oBrowse.F7 += (oBrowse_F7);
                oBrowse.F5 += (oBrowse_F5);
                oBrowse.CTRL_R += (oBrowse_CTRL_R);
                oBrowse.CTRL_L += (oBrowse_CTRL_L);
                
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")
                        ? CommandInfo["bar"].ToString() + ": Tk " + tk
                        : CommandInfo["bar2"].ToString() + ": Account " + tk) + " - " + ten_tk);
                oBrowse.frmBrw.LanguageID = "COdynamicTH1_COL_1";
                
                // Modal; after the browse is closed the application shuts down outside the host
                // process and the search form is closed, which ends Run's dialog.
                oBrowse.ShowDialog();
                
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the still-open search form again for a new query; setting isFirstLoad false marks
        /// that later runs come from the browse rather than the first load.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtKieuBc.Focus();
            // Cancelling the close and hiding instead keeps the form instance alive, because
            // QueryData's reload path reads its controls. Each Ctrl+L adds another such handler.
            _frmSearch.Closing += (ss,ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Dispatches between the first load, which builds the command and browse, and a reload,
        /// which reruns the stored command and rebinds the open browse.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string group, string Kieu_Bc, string AdvFilter, bool KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    _inGroup = group;
                    CallGridVouchers(tk, tinhgt, tkKoGT, noCo, ten_tk, ma_dvcs, StartDate, EndDate, group, Kieu_Bc, AdvFilter, KindReport);
                }
                else
                {
                    // On reload the dates, account and filter are read straight from the search
                    // form; the StartDate, EndDate, tk and AdvFilter arguments are not used for
                    // the command here.
                    DateTime sartdatetime = (DateTime)_frmSearch.TxtStartDateTime.Value;
                    DateTime endatetime = (DateTime)_frmSearch.TxtEndDateTime.Value;
                    KindStyleReport = KindReport ? 1 : 2;

                    cmd.Parameters["@StartDate"].Value = sartdatetime.ToString("yyyyMMdd");
                    cmd.Parameters["@EndDate"].Value = endatetime.ToString("yyyyMMdd");
                    cmd.Parameters["@Tk"].Value = _frmSearch.txtAccount.Text;
                    cmd.Parameters["@Tinh_gt"].Value = tinhgt;
                    cmd.Parameters["@TkKoGT"].Value = tkKoGT;

                    _frmSearch.GridSearch._GenerateSQLString();
                    // The grid-built filter is used here instead of AdvFilter; null becomes " 1=1
                    // " so the composed condition stays valid SQL.
                    string adFilter = _frmSearch.GridSearch.arrStrFilter[0];

                    if (adFilter == null)
                    {
                        adFilter = " 1=1 ";
                    }
                    cmd.Parameters["@Condition"].Value = " AND 1=1 AND " + adFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                    Condition = adFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                    cmd.Parameters["@NoCo"].Value = noCo;
                    cmd.Parameters["@inGroup"].Value = group;

                    string ma = "";
                    string ten = "";
                    string ten2 = "";

                    switch (Kieu_Bc)
                    {
                        case "0":
                            ma = "ma_td";
                            ten = "ten_td";
                            ten2 = "ten_td2";
                            break;
                        case "1":
                            ma = "ma_td2";
                            ten = "ten_td_2";
                            ten2 = "ten_td_22";
                            break;
                        case "2":
                            ma = "ma_td3";
                            ten = "ten_td_3";
                            ten2 = "ten_td_32";
                            break;
                        case "3":
                            ma = "ma_bpht";
                            ten = "ten_bpht";
                            ten2 = "ten_bpht2";
                            break;
                        case "4":
                            ma = "ma_bp";
                            ten = "ten_bp";
                            ten2 = "ten_bp2";
                            break;
                        default:
                            break;
                    }

                    cmd.Parameters["@ma"].Value = ma;
                    cmd.Parameters["@ten"].Value = ten;
                    cmd.Parameters["@ten2"].Value = ten2;

                    // The header row is copied before DataSourceReport is replaced, keeping the
                    // first load's dates and account but giving language-dependent labels.
                    DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
                    DataSet dsTables = Sql.ExcuteReader(cmd);
                    DataTable oResult = dsTables.Tables[0];
                    DataTable table = dsTables.Tables[1];
                    dsTables.Tables.Remove(table);
                    dsTables.Tables.Remove(oResult);
                    
                    // Uses the NoCo field set by the first load, not the noCo argument, to choose
                    // the labels.
                    if (NoCo == 1)
                    {
                        tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED";
                        tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED";
                    }
                    else
                    {
                        tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                        tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING";
                    }
                    // A fresh DataSet lets the new result table be attached without conflicting
                    // with the previous one.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(tbInfo);
                    DataSourceReport.Tables.Add(oResult);

                    string xString1 = GetTableShow(KindStyleReport, 1, Kieu_Bc);
                    if (!String.IsNullOrEmpty(xString1) && !xString1.StartsWith(";"))
                    {
                        xString1 = ";" + xString1;
                    }
                    string xBrowseFields = GetTableShow(KindStyleReport, 0, Kieu_Bc);
                    xBrowseFields += GetStringBrowse(table);
                    xBrowseFields += xString1;
                    
                    string xx = GetTableShow(KindStyleReport, 0, Kieu_Bc) + GetStringBrowse(table) + xString1;
                    oBrowse.BrowseFields = xx;

                    // Layouts are cleared and rebuilt from the new field string because the
                    // dynamic fields from the second result set can differ between runs.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

                    FieldLayout fieldLayOut = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, xx, oResult);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayOut);
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")
                        ? CommandInfo["bar"].ToString() + ": Tk " + tk
                        : CommandInfo["bar2"].ToString() + ": Account " + tk) + " - " + ten_tk);
                    
                    oBrowse.frmBrw.oBrowse.DataSource = oResult.DefaultView;
                    // Summary definitions are cleared before UpdateSumaryFields so summaries from
                    // the previous layout do not remain.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+R refresh: reruns QueryData as a reload using the search form's current values plus
        /// the stored account, side and group.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;

            int ret;
            // An unparseable template value counts as 1. ret 1 gives KindReport false and layout
            // set 2; any other number, for example 2, gives KindReport true and layout set 1.
            if (!int.TryParse(_frmSearch.cbMauBaoCao2.Value.ToString(), out ret)) ret = 1;
            KindReport = ret != 1;

            string advFilter = _frmSearch.GetAdvFilter();

            QueryData(false, Tk, _frmSearch.cbTinhGT.Value, Tk_KoGT, NoCo,
                      _frmSearch.lblNameAccount.Text, _frmSearch.txtMaDVCS.Text, _frmSearch.TxtStartDateTime.Value,
                       _frmSearch.TxtEndDateTime.Value, _inGroup, _frmSearch.txtKieuBc.Value.ToString(), advFilter, KindReport);
        }

        /// <summary>
        /// F5 drill-down: runs the detail procedure for the active summary row and shows the result
        /// in a second modal browse.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group or summary rows have no account to drill into, so only data records
                // continue.
                if (oBrowse.ActiveRecord == null || (oBrowse.ActiveRecord).RecordType != RecordType.DataRecord)
                    return;

                string xTk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim() + " - " + ((oBrowse.ActiveRecord.DataItem as DataRowView)["ten_tk"]).ToString().Trim();
                string xTk2 = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim() + " - " + ((oBrowse.ActiveRecord.DataItem as DataRowView)["ten_tk2"]).ToString().Trim();

                string xCondition = Condition;
                // When the grid has ma_dvcs or ma_bpht fields, the row's value is added as an
                // equality filter; for example Condition "1=1 and ma_dvcs like 'A%'" with row unit
                // A01 adds " AND ma_dvcs = 'A01'".
                for (int i = 0; i < oBrowse.DataGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_dvcs")
                    {
                        xCondition = xCondition + " AND ma_dvcs = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim()) + "'";
                    }
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_bpht")
                    {
                        xCondition = xCondition + " AND ma_bpht = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_bpht"].Value.ToString().Trim()) + "'";
                    }
                }
                SqlCommand cmd1 = new SqlCommand();
                // Second '|' part of "store_proc"; it takes seven parameters, without the group
                // and column-name ones the summary uses.
                cmd1.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo";

                cmd1.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd1.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd1.Parameters.Add("@Tk", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                cmd1.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd1.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                cmd1.Parameters.Add("@Condition", SqlDbType.VarChar).Value = xCondition;
                cmd1.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;

                DataSet dsTables = Sql.ExcuteReader(cmd1);
                DataTable table = dsTables.Tables[0];
                dsTables.Tables.Remove(table);

                // The detail layout is always the location-1 part of the selected browse set.
                _formDetail = new FormBrowse(SysObj, table.DefaultView, GetTable4DetailShow(KindStyleReport, NoCo));

                _formDetail.Esc += oBrowse_Esc;
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.Equals("V")
                    ? SysFunc.Cat_Dau("Chi tiet phat sinh cua " + xTk)
                    : "Details of " + xTk2.Trim() + " .");
                _formDetail.frmBrw.LanguageID = "COTKTH2_COL_2";

                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Esc handler for the detail browse: closes the window of the FormBrowse that raised it.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw).Close();
        }

        /// <summary>
        /// F7: previews the report file from "rep_file" in the current layout kind, passing
        /// DataSourceReport by ref through SysFunc.DSCopyWithFilter with the browse grid first.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport,1); 
            rm.Preview(DataSourceReport);
        }

        /// <summary>
        /// Picks the '|'-separated part at index location from the browse spec for the option
        /// language ("V" or any other) and kind (1 or 2), adds a lookup-list suffix to the "ma"
        /// field, and drops group fields that do not match the report type. Other kinds leave the
        /// spec empty.
        /// </summary>
        public static string GetTableShow(int KindReport, int location, string ma)
        {
            string getTableShow = string.Empty;
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            string[] arrays;
            switch (lan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            arrays = CommandInfo["Vbrowse1"].ToString().Split('|');
                            getTableShow = arrays[location];
                            break;
                        case 2:
                            arrays = CommandInfo["Vbrowse2"].ToString().Split('|');
                            getTableShow = arrays[location];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            arrays = CommandInfo["Ebrowse1"].ToString().Split('|');
                            getTableShow = arrays[location];
                            break;
                        case 2:
                            arrays = CommandInfo["Ebrowse2"].ToString().Split('|');
                            getTableShow = arrays[location];
                            break;
                    }
                    break;
            }

            // Report types 0 to 4 choose the lookup list added to the "ma:100:h" field; any other
            // code uses the same list as type 3.
            switch (ma)
            {
                case "0":
                    getTableShow = getTableShow.Replace("ma:100:h", "ma:dm=dmtd:100:h");
                    break;
                case "1":
                    getTableShow = getTableShow.Replace("ma:100:h", "ma:dm=dmtd2:100:h");
                    break;
                case "2":
                    getTableShow = getTableShow.Replace("ma:100:h", "ma:dm=dmtd3:100:h");
                    break;
                case "3":
                    getTableShow = getTableShow.Replace("ma:100:h", "ma:dm=dmbpht:100:h");
                    break;
                case "4":
                    getTableShow = getTableShow.Replace("ma:100:h", "ma:dm=dmbp:100:h");
                    break;
                default:
                    getTableShow = getTableShow.Replace("ma:100:h", "ma:dm=dmbpht:100:h");
                    break;

            }

            // Fields to drop are replaced by the "aaa" marker and removed after joining. Type 0
            // keeps nh_td1..3, type 1 keeps nh_td_21..23, type 2 keeps nh_td_31..33, and other
            // types drop all of them.
            string[] arrays1 = getTableShow.Split(';');

            for (int i = 0; i < arrays1.Length; i++)
            {
                string[] k = arrays1[i].Split(':');

                switch (ma)
                {
                    case "0":
                        if (arrays1[i].StartsWith("nh_td_21") || arrays1[i].StartsWith("nh_td_22") ||
                            arrays1[i].StartsWith("nh_td_23") || arrays1[i].StartsWith("nh_td_31") ||
                            arrays1[i].StartsWith("nh_td_32") || arrays1[i].StartsWith("nh_td_33"))
                        {
                            arrays1[i] = "aaa";
                        }
                        break;
                    case "1":
                        if (arrays1[i].StartsWith("nh_td1") || arrays1[i].StartsWith("nh_td2") ||
                            arrays1[i].StartsWith("nh_td3") || arrays1[i].StartsWith("nh_td_31") ||
                            arrays1[i].StartsWith("nh_td_32") || arrays1[i].StartsWith("nh_td_33"))
                        {
                            arrays1[i] = "aaa";
                        }
                        break;
                    case "2":
                        if (arrays1[i].StartsWith("nh_td_21") || arrays1[i].StartsWith("nh_td_22") ||
                            arrays1[i].StartsWith("nh_td_23") || arrays1[i].StartsWith("nh_td1") ||
                            arrays1[i].StartsWith("nh_td2") || arrays1[i].StartsWith("nh_td3"))
                        {
                            arrays1[i] = "aaa";
                        }
                        break;
                    default:
                        if (arrays1[i].StartsWith("nh_td_21") || arrays1[i].StartsWith("nh_td_22") ||
                            arrays1[i].StartsWith("nh_td_23") || arrays1[i].StartsWith("nh_td1") ||
                            arrays1[i].StartsWith("nh_td2") || arrays1[i].StartsWith("nh_td3") ||
                            arrays1[i].StartsWith("nh_td_31") || arrays1[i].StartsWith("nh_td_32") ||
                            arrays1[i].StartsWith("nh_td_33"))
                        {
                            arrays1[i] = "aaa";
                        }
                        break;
                }

            }
            // Example for type 0: "ma:dm=dmtd:100:h;nh_td_21:80;tien" joins to "...;aaa;tien", and
            // removing ";aaa" leaves "ma:dm=dmtd:100:h;tien".
            return String.Join(";", arrays1).Replace(";aaa", "").Replace("aaa", "");
        }

        /// <summary>
        /// Lấy thông tin về các click và hiển thị khi Browse
        /// </summary>
        private static string GetStringBrowse(DataTable dataTable)
        {
            // Reads the ';'-separated field list from the first cell of the second result set; an
            // empty table or empty cell adds no fields.
            if (dataTable.Rows.Count == 0) return "";
            string xStr = dataTable.Rows[0][0].ToString();
            if (xStr == "") return "";
            string xStrBrowse = "";
            string[] listBrowse = (xStr).Split(';');
            // After sorting, the first entry whose name after the one-character flag starts with
            // "blank_code" is moved to the front, so it becomes the first dynamic column.
            Array.Sort(listBrowse, new StringBrowseCompare());
            List<string> arrBrowse = listBrowse.ToList();
            for (int i = 0; i < arrBrowse.Count; i++)
            {
                if (arrBrowse[i].Trim().Substring(1).StartsWith("blank_code"))
                {
                    string blankCode = arrBrowse[i];
                    arrBrowse.RemoveAt(i);
                    arrBrowse.Insert(0, blankCode);
                    break;
                }
            }
            foreach (string item in arrBrowse)
                xStrBrowse += ConvertStringBrowse(item.Trim());
            return xStrBrowse;
        }

        /// <summary>
        /// Turns one flagged entry into a grid field spec; the first character is the flag and the
        /// rest is the column name.
        /// </summary>
        private static string ConvertStringBrowse(string item)
        {
            string isVisible = item.Substring(0, 1);
            string result = ";" + item + ":H=";
            switch (isVisible)
            {
                // Flag "A": for example "Aabc" becomes ";Aabc:H=abc:130:N0:I0"; the blank_code
                // entry also gets a language-dependent header text at the end.
                case "A":
                    if (!item.Substring(1).Equals("blank_code"))
                        if (StartupBase.M_LAN == "V") result += (item.Substring(1) + ":130:N0:I0");
                        else result += item.Substring(1) + ":130:N0:I0";
                    else
                        if (StartupBase.M_LAN == "V") result += item.Substring(1) + ":130:N0:I0:H=Không nhập mã";
                        else result += item.Substring(1) + ":130:N0:I0:H=No code";
                    break;
                default:
                    // Other flags are kept only when characters 1 to 3 are "T_A", shown as a total
                    // column; any other entry returns "" and is left out of the grid.
                    string sub = item.Substring(1, 3);
                    switch (sub)
                    {
                        case "T_A":
                            if (StartupBase.M_LAN == "V") result += "Tổng ps:N0:I0";
                            else result += "Total amount:N0:I0";
                            break;
                        default:
                            return "";

                    }
                    break;
            }

            return result;
        }
        /// <summary>
        /// Same language and kind choice as GetTableShow, always taking the location-1 part; kinds
        /// other than 1 or 2 give an empty string. The language comes from StartupBase.M_LAN here,
        /// not from the option.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string getTableShow = string.Empty;
            string lan = StartupBase.M_LAN.ToUpper();
            string[] arrays;
            switch (lan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            arrays = CommandInfo["Vbrowse1"].ToString().Split('|');
                            getTableShow = arrays[1];
                            break;
                        case 2:
                            arrays = CommandInfo["Vbrowse2"].ToString().Split('|');
                            getTableShow = arrays[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            arrays = CommandInfo["Ebrowse1"].ToString().Split('|');
                            getTableShow = arrays[1];
                            break;
                        case 2:
                            arrays = CommandInfo["Ebrowse2"].ToString().Split('|');
                            getTableShow = arrays[1];
                            break;
                    }
                    break;
            }

            return getTableShow;
        }
    }
}
