/*
 * Shows a filter dialog, then loads data into a shared grid browser. The data comes from stored
 * procedures whose names are the pipe-separated segments of the command's store_proc column.
 * CallGridVouchers fills the grid from the first procedure's detail and totals tables and reads
 * the second procedure's balance row. It stacks opening-balance, period-total and closing-balance
 * summary rows under the grid. The SqlCommands, the browse form and DataSourceReport are static
 * and created by the first load, then reused by later loads and the key handlers. Run must set
 * CommandInfo first, and a first load must precede any reload, Ctrl+R, F5 or F7.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace GLTH1A 
{
    /// <summary>
    /// SysObj, Menu_Id, M_LAN, Namespace and Sql are not declared here, so they are inherited from
    /// StartupBase; every member below is static and shares one state per process.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// One browse form serves every load; its key events are hooked once, on the first load,
        /// and later loads only rebind its grid.
        /// </summary>
        private static FormBrowse oBrowse = new FormBrowse();
        /// <summary>
        /// Holds tbInfo, tbDetail, tbSum and tbTotalBalance under fixed names, so reloads can
        /// remove and replace them by name; F7 passes this dataset to the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// The row value of tk_du read when F5 is pressed; it is kept only for the drill-down query
        /// and its window title.
        /// </summary>
        private static string Tk = string.Empty;
        private static string Tk_du = string.Empty;
        /// <summary>
        /// Kept as yyyyMMdd text, or empty when no date was given; F5 sends these stored strings,
        /// not the grid contents, to its procedure.
        /// </summary>
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        private static string Ma_dvcs = string.Empty;
        /// <summary>
        /// Set to 1 or 2 on each load and -1 until then; it picks the browse column set and is
        /// handed to ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;

        private static FrmLoc _frmSearch;

        /// <summary>
        /// Configuration row for this menu; the code reads menu_copy, the four browse columns, bar,
        /// bar2, store_proc and rep_file from it.
        /// </summary>
        public static DataRow CommandInfo = null;
        public static DataRow cmdcopy = null;
        public static DateTime M_ngay_ct0 = new DateTime();
        /// <summary>
        /// Created on the first load with named parameters; later loads only reassign parameter
        /// values, and Ctrl+R re-executes them with whatever values the last load left.
        /// </summary>
        private static SqlCommand cmd, cmdDuDC;

        /// <summary>
        /// Loads the command row, can borrow another command's grid layouts, and opens the filter
        /// dialog modally. Every exception is logged, not rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "GLTH1A";

            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The null test only guards this lookup; the case of a missing command row is
                // handled after the copy block.
                string menu_copy = CommandInfo == null ? "" : CommandInfo["menu_copy"].ToString().Trim();
                if (menu_copy != "")
                {
                    // Only the four browse-layout columns are taken from the menu_copy command, so
                    // store_proc, rep_file and the titles still come from this menu's own row.
                    cmdcopy = SysFunc.GetCommandInfo(SysObj, menu_copy);
                    CommandInfo["vbrowse1"] = cmdcopy["vbrowse1"];
                    CommandInfo["vbrowse2"] = cmdcopy["vbrowse2"];
                    CommandInfo["ebrowse1"] = cmdcopy["ebrowse1"];
                    CommandInfo["ebrowse2"] = cmdcopy["ebrowse2"];
                }


                // Without a command row nothing else can run, because every later member indexes
                // CommandInfo.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(2500, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Exits the application only when running standalone. When hosted by ZalnoVel
                    // it just returns, so the host keeps running.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                // A direct cast, so a system variable that is not a DateTime throws here and lands
                // in the catch below.
                M_ngay_ct0 = (System.DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();

                // Title text is passed through SysFunc.Cat_Dau; any M_LAN other than exactly "V"
                // switches to the bar2 column.
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Blocks until the dialog closes; on a first load CallGridVouchers itself closes
                // this dialog after the browse window is dismissed.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failed startup leaves the process running with no
                // window from this class.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the search and shows or refreshes the browse grid. StartDate and EndDate must be
        /// non-null: a value whose ToString is empty becomes "", and anything else must be a
        /// DateTime or the cast throws. KindReport true gives style 1 and false gives style 2. With
        /// isFirstLoad true it builds everything and blocks in the browse dialog; with false it
        /// reuses the commands and open browse from the first load.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ten_tk, string ten_tk2, Object StartDate, Object EndDate, string ma_dvcs, bool KindReport)
        {
            try
            {
                #region Variable
                DataTable tbDetail;
                DataTable tbSum;
                DataTable tbTotalBalance;
                decimal sADebitStart;
                decimal sACreditStart;
                decimal sDebitStart;
                decimal sCreditStart;
                Object S_ps_no_nt, S_ps_co_nt, S_ps_no, S_ps_co;
                // Boxed int zeros as placeholders; each is overwritten with a decimal from ToDec
                // before use.
                object obj = 0;
                S_ps_co = obj;
                S_ps_no = obj;
                S_ps_co_nt = obj;
                S_ps_no_nt = obj;
                #endregion
                Tk = tk_cn;
                Ma_dvcs = ma_dvcs;
                // Stored as yyyyMMdd so the procedures receive a fixed-width, culture-free date
                // string; the dd-MM-yyyy form is used only for display in tbInfo.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                KindStyleReport = KindReport == true ? 1 : 2;

                // Computed before the branch because both the first-load browse and the reload
                // field layout need the column list for the current style.
                string TableShow = GetTableShow(KindStyleReport);

                //Lay du lieu cho Lan dau tien hoac khi Thay Tk, Start, End, Ma_dvcs
                if (isFirstLoad)
                {
                    #region Du lieu Frmbrowse
                    // One-row table for the report header: display dates, the tk_cn value, both
                    // names, then the four sums taken over bac_tk = 1 rows.
                    System.Data.DataTable dtInfo = new DataTable("tbInfo");
                    dtInfo.Columns.Add("StartDateTime");
                    dtInfo.Columns.Add("EndDateTime");
                    dtInfo.Columns.Add("tk");
                    dtInfo.Columns.Add("ten_tk");
                    dtInfo.Columns.Add("ten_tk2");
                    dtInfo.Columns.Add("ps_no");
                    dtInfo.Columns.Add("ps_co");
                    dtInfo.Columns.Add("ps_no_nt");
                    dtInfo.Columns.Add("ps_co_nt");
                    // Adding a second table named tbInfo throws, so the first-load branch can run
                    // only once per process; reloads clear its rows instead.
                    DataSourceReport.Tables.Add(dtInfo);
                    // Segment 0 of store_proc is the detail procedure, segment 1 the balance
                    // procedure and segment 2 the F5 drill-down one. Only the procedure name is
                    // concatenated; filter values go through parameters. The first result table is
                    // expected to be detail rows and the second a one-row totals table.
                    cmd = new SqlCommand() { CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Tk ,@StartDate,@EndDate,@Ma_dvcs" };
                    cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                    DataSet DataForReport = Sql.ExcuteReader(cmd);
                    tbDetail = DataForReport.Tables[0];
                    tbSum = DataForReport.Tables[1];
                    // A DataTable can belong to only one DataSet, so each table is detached from
                    // the result set before it is added to DataSourceReport; otherwise Add throws
                    // ArgumentException.
                    DataForReport.Tables.Remove(tbDetail);
                    DataForReport.Tables.Remove(tbSum);
                    tbDetail.TableName = "tbDetail";
                    tbSum.TableName = "tbSum";

                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbSum);

                    // Sums only rows with bac_tk = 1. For example, bac_tk 1 rows with ps_no 100
                    // and 50 plus a bac_tk 2 row with 30 give sDebitStart 150. Field<decimal>
                    // throws if a summed cell is DBNull.
                    sADebitStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_no_nt"));
                    sACreditStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_co_nt"));
                    sDebitStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_no"));
                    sCreditStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_co"));
                    // Values follow the column order of tbInfo, so ps_no gets sDebitStart and
                    // ps_no_nt gets sADebitStart.
                    dtInfo.Rows.Add(string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)EndDate), tk_cn, ten_tk, ten_tk2, sDebitStart, sCreditStart, sADebitStart, sACreditStart);

                    // The grid shows tbDetail through its DefaultView, so later in-place changes
                    // to tbDetail, as in Ctrl+R, reach the grid without rebinding.
                    oBrowse.ObrowseView = tbDetail.DefaultView;

                    oBrowse.BrowseFields = TableShow;
                    oBrowse.InitFormBrowse();
                    // F7 previews the report, F5 drills into one row, Ctrl+R re-runs the last
                    // query and Ctrl+L reopens the filter dialog. The Ctrl+L event uses the same
                    // delegate type as Ctrl+R.
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.Title = CommandInfo["bar"].ToString();
                    if (M_LAN != "V") oBrowse.frmBrw.Title = CommandInfo["bar2"].ToString();
                    #endregion

                    #region Data for Summary Report
                    // Needs at least two pipe segments in store_proc; with fewer, indexing [1]
                    // throws and the catch logs it after the browse has already been set up. @Tk
                    // is sized 50 on this command only.
                    cmdDuDC = new SqlCommand() { CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @Tk , @StartDate, @EndDate, @Ma_dvcs" };
                    cmdDuDC.Parameters.Add("@Tk", SqlDbType.VarChar, 50).Value = Tk;
                    cmdDuDC.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                    cmdDuDC.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                    cmdDuDC.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    DataSet DataForSummaryReport = Sql.ExcuteReader(cmdDuDC);
                    // Expected to hold one row with Du_dk, Du_dk_nt, Du_ck and Du_ck_nt, which
                    // drive every balance summary below.
                    tbTotalBalance = DataForSummaryReport.Tables[0];
                    DataForSummaryReport.Tables.Remove(tbTotalBalance);
                    tbTotalBalance.TableName = "tbTotalBalance";
                    DataSourceReport.Tables.Add(tbTotalBalance);
                    #endregion
                }
                else
                {
                    // Reuses the commands built on the first load; if that load never reached them
                    // they are null and this line throws into the catch.
                    cmd.Parameters["@Tk"].Value = Tk;
                    cmd.Parameters["@StartDate"].Value = StartUp.StartDate;
                    cmd.Parameters["@EndDate"].Value = StartUp.EndDate;
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs;

                    // A table already missing (after an earlier failed load) is skipped.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    if (DataSourceReport.Tables.Contains("tbSum"))
                        DataSourceReport.Tables.Remove("tbSum");
                    if (DataSourceReport.Tables.Contains("tbTotalBalance"))
                        DataSourceReport.Tables.Remove("tbTotalBalance");

                    // The fresh tables are detached from their result DataSet before being added
                    // under the same names DataSourceReport just released.
                    DataSet DataForReport = Sql.ExcuteReader(cmd);
                    tbDetail = DataForReport.Tables[0];
                    tbSum = DataForReport.Tables[1];
                    DataForReport.Tables.Remove(tbDetail);
                    DataForReport.Tables.Remove(tbSum);
                    tbDetail.TableName = "tbDetail";
                    tbSum.TableName = "tbSum";

                    cmdDuDC.Parameters["@Tk"].Value = Tk;
                    cmdDuDC.Parameters["@StartDate"].Value = StartUp.StartDate;
                    cmdDuDC.Parameters["@EndDate"].Value = StartUp.EndDate;
                    cmdDuDC.Parameters["@Ma_dvcs"].Value = ma_dvcs;
                    DataSet DataForSummaryReport = Sql.ExcuteReader(cmdDuDC);
                    tbTotalBalance = DataForSummaryReport.Tables[0];
                    DataForSummaryReport.Tables.Remove(tbTotalBalance);
                    tbTotalBalance.TableName = "tbTotalBalance";

                    // tbInfo is kept as the same table and only its row is replaced, so the
                    // report's header table object never changes.
                    DataSourceReport.Tables["tbInfo"].Rows.Clear();
                    sADebitStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_no_nt"));
                    sACreditStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_co_nt"));
                    sDebitStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_no"));
                    sCreditStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_co"));
                    DataSourceReport.Tables["tbInfo"].Rows.Add(string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)EndDate), tk_cn, ten_tk, ten_tk2, sDebitStart, sCreditStart, sADebitStart, sACreditStart);

                    //Add table total balance to dataset and show info.
                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbSum);
                    DataSourceReport.Tables.Add(tbTotalBalance);

                    // The layout is rebuilt because the style, and so TableShow, may differ from
                    // the previous load; the new tbDetail may also carry different columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                    // Clears the previous balance and total rows so the definitions added below
                    // are not stacked on earlier ones; the first-load path does not clear here.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();

                    //set active recordset
                    oBrowse.SetActiveRecord();
                }

                #region last show balance || Hien thi so du dau
                // First balance row: a label under ten_tk (Vietnamese) or ten_tk2. The sign of
                // Du_dk picks the wording: above 0 gives the debit label, below 0 the credit
                // label, 0 the neutral one. For example, Du_dk of -200 gives "Opening credit
                // balance" text in the non-Vietnamese branch.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_tk" : "ten_tk2",
                    StringFormat = M_LAN == "V" ? (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) > 0 ? "Số dư nợ đầu kỳ:" : Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) < 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:") : (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) > 0 ? "Opening debit balance:" : Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) < 0 ? "Opeining credit balance:" : "Opening balance:"),
                    Calculator = new ValueSummaryCalculator()
                });

                // The amount is formatted up front and placed in StringFormat itself. A positive
                // Du_dk shows under ps_no using the M_IP_TIEN format; otherwise a single space
                // keeps that cell blank.
                var debit_Start = new SummaryDefinition();
                debit_Start.SourceFieldName = "ps_no";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) > 0)
                    debit_Start.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]).ToString((string)SysObj.GetOption("M_IP_TIEN"));
                else debit_Start.StringFormat = " ";
                debit_Start.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_Start);
                var credit_Start = new SummaryDefinition();
                credit_Start.SourceFieldName = "ps_co";
                // A negative balance appears as its absolute value under ps_co. Du_dk of -200
                // shows 200 here and a blank under ps_no; 0 leaves both cells blank.
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) < 0)
                    credit_Start.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"])).ToString((string)SysObj.GetOption("M_IP_TIEN"));
                else credit_Start.StringFormat = " ";
                credit_Start.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_Start);
                // Same split for Du_dk_nt into ps_no_nt and ps_co_nt, formatted with M_IP_TIEN_NT
                // instead of M_IP_TIEN.
                var debit_Start_AD = new SummaryDefinition();
                debit_Start_AD.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"]) > 0)
                    debit_Start_AD.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"]).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
                else debit_Start_AD.StringFormat = " ";
                debit_Start_AD.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_Start_AD);
                var credit_Start_AD = new SummaryDefinition();
                credit_Start_AD.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"]) < 0)
                    credit_Start_AD.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"])).ToString((string)SysObj.GetOption("M_IP_TIEN_NT")); 
                else credit_Start_AD.StringFormat = " ";
                credit_Start_AD.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_Start_AD);
                #endregion

                #region Tong phat sinh trong ki hien thi
                // Period totals come from the procedure's tbSum row, not from summing the grid, so
                // grid filtering does not change them.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_tk" : "ten_tk2",
                    StringFormat = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                    Calculator = new ValueSummaryCalculator()
                });

                // A null or DBNull cell becomes 0; any other value must be a boxed decimal.
                S_ps_no_nt = ToDec(tbSum.Rows[0]["ps_no_nt"]);        //ToDecimal
                S_ps_co_nt = ToDec(tbSum.Rows[0]["ps_co_nt"]);
                S_ps_no = ToDec(tbSum.Rows[0]["ps_no"]);
                S_ps_co = ToDec(tbSum.Rows[0]["ps_co"]);

                // The format string is assembled as "{0:" plus the option value plus "}", so the
                // option text must be a valid .NET numeric format.
                oBrowse.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN_NT") + "}", S_ps_no_nt), string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN_NT") + "}", S_ps_co_nt) });
                oBrowse.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN") + "}", S_ps_no), string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN") + "}", S_ps_co) });
                #endregion

                #region last show balance || Hien thi so du
                // Closing balance uses the same sign rules as the opening one, driven by Du_ck and
                // Du_ck_nt.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_tk" : "ten_tk2",
                    StringFormat = M_LAN == "V" ? (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) > 0 ? "Số dư nợ cuối kỳ:" : Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) < 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:") : (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) > 0 ? "Closing debit balance:" : (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) < 0 ? "Closing credit balance:" : "Closing balance:")),
                    Calculator = new ValueSummaryCalculator()
                });

                var debit_End = new SummaryDefinition();
                debit_End.SourceFieldName = "ps_no";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) > 0)
                    debit_End.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]).ToString((string)SysObj.GetOption("M_IP_TIEN"));
                else debit_End.StringFormat = " ";
                debit_End.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_End);
                var credit_End = new SummaryDefinition();
                credit_End.SourceFieldName = "ps_co";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) < 0)
                    credit_End.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"])).ToString((string)SysObj.GetOption("M_IP_TIEN"));
                else credit_End.StringFormat = " ";
                credit_End.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_End);
                var debit_End_AD = new SummaryDefinition();
                debit_End_AD.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"]) > 0)
                    debit_End_AD.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"]).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
                else debit_End_AD.StringFormat = " ";
                debit_End_AD.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_End_AD);
                var credit_End_AD = new SummaryDefinition();
                credit_End_AD.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"]) < 0)
                    credit_End_AD.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"])).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
                else credit_End_AD.StringFormat = " ";
                credit_End_AD.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_End_AD);
                #endregion
                // Only the first load opens the browse, and ShowDialog blocks here until it
                // closes; the filter dialog is then closed. Later loads update the already open
                // browse and return at once.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLTH1ABrowse";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// Turns null and DBNull into 0. A non-null value is unboxed straight to decimal, so a
        /// boxed double or int throws InvalidCastException.
        /// </summary>
        private static decimal ToDec(Object value)
        {
            if (value != null && value != DBNull.Value)
                return  (decimal)value;
            return 0;
        }
        /// <summary>
        /// Re-executes the last load's commands with their current parameter values. Instead of
        /// swapping tables, it clears the existing tables and merges new rows into them, so the
        /// grid's binding to tbDetail stays intact. It keeps the first five tbInfo values and
        /// recomputes the four sums. Unlike CallGridVouchers, it has no try/catch.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            Object S_ps_no_nt, S_ps_co_nt, S_ps_no, S_ps_co;
            object obj = 0;
            S_ps_co = obj;
            S_ps_no = obj;
            S_ps_co_nt = obj;
            S_ps_no_nt = obj;
            // The result tables stay inside their own DataSets here; only their rows are merged,
            // so no detach step is needed.
            DataSet DataForReport = Sql.ExcuteReader(cmd);
            DataTable tbDetail = DataForReport.Tables[0];
            DataTable tbSum = DataForReport.Tables[1];

            DataSet DataForTotalBalance = Sql.ExcuteReader(cmdDuDC);
            DataTable tbTotalBalance = DataForTotalBalance.Tables[0];

            #region Info
            // The row is copied before clearing so the dates, tk and names survive; it requires
            // tbInfo to hold a row, which every load adds.
            object[] info = DataSourceReport.Tables["tbInfo"].Rows[0].ItemArray;
            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            decimal sADebitStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_no_nt"));
            decimal sACreditStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_co_nt"));
            decimal sDebitStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_no"));
            decimal sCreditStart = tbDetail.Select("bac_tk = 1").AsEnumerable().Sum(x => x.Field<decimal>("ps_co"));
            DataSourceReport.Tables["tbInfo"].Rows.Add(info[0], info[1], info[2], info[3], info[4], sDebitStart, sCreditStart, sADebitStart, sACreditStart);
            #endregion
            // Must run before the new definitions are added; otherwise a second Ctrl+R would show
            // two sets of balance rows.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            DataSourceReport.Tables["tbDetail"].Clear();
            DataSourceReport.Tables["tbSum"].Clear();
            DataSourceReport.Tables["tbTotalBalance"].Clear();
            // Merge with MissingSchemaAction.Ignore drops any column the existing table lacks, so
            // the shape set by the last load stays fixed.
            DataSourceReport.Tables["tbDetail"].Merge(tbDetail, true, MissingSchemaAction.Ignore);
            DataSourceReport.Tables["tbSum"].Merge(tbSum, true, MissingSchemaAction.Ignore);
            DataSourceReport.Tables["tbTotalBalance"].Merge(tbTotalBalance, true, MissingSchemaAction.Ignore);

            #region last show balance || Hien thi so du dau
            // This block repeats the summary rows built in CallGridVouchers; label or format
            // changes must be made in both places to stay in step.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                SourceFieldName = M_LAN.Equals("V") ? "ten_tk" : "ten_tk2",
                StringFormat = M_LAN == "V" ? (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) > 0 ? "Số dư nợ đầu kỳ:" : Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) < 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:") : (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) > 0 ? "Opening debit balance:" : Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) < 0 ? "Opeining credit balance:" : "Opening balance:"),
                Calculator = new ValueSummaryCalculator()
            });

            var debit_Start = new SummaryDefinition();
            debit_Start.SourceFieldName = "ps_no";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) > 0)
                debit_Start.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]).ToString((string)SysObj.GetOption("M_IP_TIEN"));
            else debit_Start.StringFormat = " ";
            debit_Start.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_Start);
            var credit_Start = new SummaryDefinition();
            credit_Start.SourceFieldName = "ps_co";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"]) < 0)
                credit_Start.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk"])).ToString((string)SysObj.GetOption("M_IP_TIEN"));
            else credit_Start.StringFormat = " ";
            credit_Start.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_Start);
            var debit_Start_AD = new SummaryDefinition();
            debit_Start_AD.SourceFieldName = "ps_no_nt";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"]) > 0)
                debit_Start_AD.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"]).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
            else debit_Start_AD.StringFormat = " ";
            debit_Start_AD.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_Start_AD);
            var credit_Start_AD = new SummaryDefinition();
            credit_Start_AD.SourceFieldName = "ps_co_nt";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"]) < 0)
                credit_Start_AD.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_dk_nt"])).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
            else credit_Start_AD.StringFormat = " ";
            credit_Start_AD.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_Start_AD);
            #endregion

            #region Tong phat sinh trong ki hien thi
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                SourceFieldName = M_LAN.Equals("V") ? "ten_tk" : "ten_tk2",
                StringFormat = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                Calculator = new ValueSummaryCalculator()
            });
            // Totals again come from the fresh tbSum row, not from the merged grid rows.
            S_ps_no_nt = ToDec(tbSum.Rows[0]["ps_no_nt"]);        //ToDecimal
            S_ps_co_nt = ToDec(tbSum.Rows[0]["ps_co_nt"]);
            S_ps_no = ToDec(tbSum.Rows[0]["ps_no"]);
            S_ps_co = ToDec(tbSum.Rows[0]["ps_co"]);

            oBrowse.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN_NT") + "}", S_ps_no_nt), string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN_NT") + "}", S_ps_co_nt) });
            oBrowse.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN") + "}", S_ps_no), string.Format("{0:" + (string)SysObj.GetOption("M_IP_TIEN") + "}", S_ps_co) });
            #endregion

            #region last show balance || Hien thi so du
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                SourceFieldName = M_LAN.Equals("V") ? "ten_tk" : "ten_tk2",
                StringFormat = M_LAN == "V" ? (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) > 0 ? "Số dư nợ cuối kỳ:" : Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) < 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:") : (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) > 0 ? "Closing debit balance:" : (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) < 0 ? "Closing credit balance:" : "Closing balance:")),
                Calculator = new ValueSummaryCalculator()
            });
            var debit_End = new SummaryDefinition();
            debit_End.SourceFieldName = "ps_no";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) > 0)
                debit_End.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]).ToString((string)SysObj.GetOption("M_IP_TIEN"));
            else debit_End.StringFormat = " ";
            debit_End.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_End);
            var credit_End = new SummaryDefinition();
            credit_End.SourceFieldName = "ps_co";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"]) < 0)
                credit_End.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck"])).ToString((string)SysObj.GetOption("M_IP_TIEN"));
            else credit_End.StringFormat = " ";
            credit_End.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_End);
            var debit_End_AD = new SummaryDefinition();
            debit_End_AD.SourceFieldName = "ps_no_nt";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"]) > 0)
                debit_End_AD.StringFormat = Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"]).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
            else debit_End_AD.StringFormat = " ";
            debit_End_AD.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(debit_End_AD);
            var credit_End_AD = new SummaryDefinition();
            credit_End_AD.SourceFieldName = "ps_co_nt";
            if (Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"]) < 0)
                credit_End_AD.StringFormat = Math.Abs(Convert.ToDouble(tbTotalBalance.Rows[0]["Du_ck_nt"])).ToString((string)SysObj.GetOption("M_IP_TIEN_NT"));
            else credit_End_AD.StringFormat = " ";
            credit_End_AD.Calculator = new ValueSummaryCalculator();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(credit_End_AD);
            #endregion
        }
        /// <summary>
        /// Opens a new filter dialog over the open browse with isFirstLoad false. A load started
        /// from it must take the reuse path, which expects the commands and browse from the first
        /// load.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch = new FrmLoc();
            _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            _frmSearch.isFirstLoad = false;
            _frmSearch.ShowDialog();
        }

        #region Thay doi xu ly GLTH1A
        /// <summary>
        /// Drill-down for the focused grid row. It runs store_proc segment 2 with the stored filter
        /// values and that row's tk_du, and shows the result in a separate read-only browse. Group
        /// rows and an empty selection are ignored.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;

                // A null cell value throws here, and the catch below logs it.
                Tk_du = oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString();
                // This local command shadows the static cmd, so the main query used by reloads and
                // Ctrl+R is left unchanged.
                SqlCommand cmd = new SqlCommand() { CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[2] + " @Tk, @Tk_du , @StartDate , @EndDate, @Ma_dvcs" };
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tk_du", SqlDbType.VarChar).Value = Tk_du;
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                // The column list is segment 1 of the current style's browse column, from
                // GetTable4DetailShow.
                FormBrowse frmBrowse = new FormBrowse(SysObj, Sql.ExcuteReader(cmd).Tables[0].DefaultView, GetTable4DetailShow(KindStyleReport));
                frmBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                frmBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // The title shows the current Tk and Tk_du values; non-Vietnamese sessions replace
                // it with the English text on the next line.
                frmBrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps tk " + Tk + " đối ứng với tk " + Tk_du);
                if (M_LAN != "V") frmBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of account " + Tk + " Ref. account " + Tk_du);

                // Both language branches use dien_giai, so the total label always sits in that
                // column.
                frmBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "dien_giai" : "dien_giai" }, new string[] { M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });
                // Unlike the main grid, these totals use SummaryCalculator.Sum over the rows shown
                // in this window.
                frmBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + (string)SysObj.GetOption("M_IP_TIEN_NT") + "}", SummaryCalculator.Sum);
                frmBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + (string)SysObj.GetOption("M_IP_TIEN") + "}", SummaryCalculator.Sum);

                frmBrowse.frmBrw.LanguageID = "GLTH1ADetail";
                frmBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Closes whichever drill-down browse raised Esc; sender must be a FormBrowse or the cast
        /// yields null and the access throws.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw).Close();
        }
        #endregion

        /// <summary>
        /// Builds the report from rep_file and the current style. DataSourceReport is passed by ref
        /// to DSCopyWithFilter with the grid and tbDetail, and the preview reads the dataset as
        /// that call leaves it.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(StartUp.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            reportManager.Preview(DataSourceReport);
        }
        /// <summary>
        /// Returns segment 0 of the style's browse column. For "A|B" it returns "A"; a value with
        /// no pipe, or a style other than 1 or 2, yields "". The language comes from the M_LAN
        /// option, upper-cased, so "v" also selects the Vietnamese columns.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tableshow = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    if (KindReport == 1)
                    {
                        // DataRow column lookup falls back to a case-insensitive match, so
                        // "Vbrowse1" finds the vbrowse1 column that Run may have overwritten from
                        // menu_copy.
                        string[] tBrowse1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                        if (tBrowse1.Length > 1) tableshow = tBrowse1[0];
                    }
                    else if (KindReport == 2)
                    {
                        string[] tBrowse2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                        if (tBrowse2.Length > 1) tableshow = tBrowse2[0];
                    }
                    break;
                default:
                    if (KindReport == 1)
                    {
                        string[] eBrowse1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                        if (eBrowse1.Length > 1) tableshow = eBrowse1[0];
                    }
                    else if (KindReport == 2)
                    {
                        string[] eBrowse2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                        if (eBrowse2.Length > 1) tableshow = eBrowse2[0];
                    }
                    break;
            }
            return tableshow;
        }
        /// <summary>
        /// Same selection as GetTableShow but returns segment 1, so "A|B" gives "B". It switches on
        /// the M_LAN property compared exactly, so only "V" picks the Vietnamese columns.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string tableshow = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    if (KindReport == 1)
                    {
                        string[] tBrowse1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                        if (tBrowse1.Length > 1) tableshow = tBrowse1[1];
                    }
                    else if (KindReport == 2)
                    {
                        string[] tBrowse2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                        if (tBrowse2.Length > 1) tableshow = tBrowse2[1];
                    }
                    break;
                default:
                    if (KindReport == 1)
                    {
                        string[] eBrowse1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                        if (eBrowse1.Length > 1) tableshow = eBrowse1[1];
                    }
                    else if (KindReport == 2)
                    {
                        string[] eBrowse2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                        if (eBrowse2.Length > 1) tableshow = eBrowse2[1];
                    }
                    break;
            }
            return tableshow;
        }
        /// <summary>
        /// Lấy số dòng trong table đơn vị cơ sở
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            // COUNT(ma_dvcs) counts rows whose ma_dvcs is not NULL. The scalar is parsed with
            // int.Parse, so a null result throws.
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int iResult = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            return iResult;
        }
    }
}
