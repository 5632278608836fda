/*
 * Runs a master/detail voucher report for the menu id given as the first command-line argument, or
 * "05.02.03" when there is none. StartUp.Run loads that menu's command settings and shows the
 * filter form. CallGridVouchers runs the two stored procedures named in those settings and joins
 * their first result tables on stt_rec into DataSourceReport as tbPh (header) and tbCt (detail),
 * plus a copy of TbInfo. A first-load call creates the browse window and wires its key handlers. A
 * later call, such as the CTRL_R refresh, needs that window to exist already, because it swaps in
 * fresh data and layouts through the same static fields.
 */
using System;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using SmReport;
using SysLib;

namespace POBK1F
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj must be set here first, because Run and every static member of StartUp read
            // it.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.02.03";
            var r = new StartUp();
            r.Run();
            Shutdown();
        }
    }

    /// <summary>
    /// All state is held in static fields so that the static key handlers, the filter form and
    /// CallGridVouchers share one set of commands, data and window.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// One row with blank StartDate and EndDate; each rebuild of DataSourceReport gets its own
        /// copy.
        /// </summary>
        public static DataTable dtInfo;
        public static DataSet DataSourceReport = new DataSet();
        private static FormBrowse2 oBrowse;
        public static string sqlTableView = "v_POBK1F";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        /// <summary>
        /// Holds the last KindReport so that the CTRL_R refresh keeps the same layout pair.
        /// </summary>
        public static int Loaibc = 0;
        public static string TableName = "ct70";
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Both commands are reused across calls, so the refresh path clears their parameters
        /// before adding new ones.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static SqlCommand cmd1 = new SqlCommand();
        public static FrmPOBK1F _frmLoc;
        public override void Run()
        {
            Namespace = "POBK1F";
            try
            {
                // When the menu id has no command row, CommandInfo is null, no form is shown and
                // the method falls through to exit.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The cast throws if the variable is not a DateTime; the catch below logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                dtInfo.Rows.Add("", "");
                if (CommandInfo != null)
                {

                    _frmLoc = new FrmPOBK1F();
                    // For any language other than "V", the title comes from bar2.
                    if (M_LAN != "V") _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reached both after the dialog closes and after a logged error, so the process always
            // ends with code 0 here.
            Environment.Exit(0);
        }

        /// <summary>
        /// KindReport 0 uses the VBrowse1/EBrowse1 column specs and any other value uses
        /// VBrowse2/EBrowse2. StartDate and EndDate must be DateTime or have an empty ToString,
        /// otherwise the cast throws and the error is logged.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter, int KindReport)
        {
            Loaibc = KindReport;
            string w1 = "", w2 = "", w3 = "", w4 = "";
            // Each setting must split on '|' into at least two parts. For "a|b", part a is the
            // header grid spec and part b is the detail grid spec; fewer parts throw at the
            // indexing below.
            string[] E = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
            string[] E1 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
            if (M_LAN != "V")
            {
                E = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                E1 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
            }
            w1 = E[0];
            w2 = E[1];
            w3 = E1[0];
            w4 = E1[1];
            try
            {
                if (isFirstLoad == true)
                {
                    // proc[1] fills the detail table and proc[0] the header table, so "p0|p1" runs
                    // p1 for tbCt and p0 for tbPh.
                    string[] proc = CommandInfo["store_proc"].ToString().Split('|');
                    cmd.CommandText = "Exec " + proc[1] + " @StartDate , @EndDate , @Condition";
                    // A date is sent as an eight-digit yyyyMMdd string, and a missing date is sent
                    // as an empty string.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : $"{(DateTime)StartDate:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : $"{(DateTime)EndDate:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                   
                    // The table is removed from its result DataSet because a DataTable can belong
                    // to only one DataSet, and adding it to DataSourceReport would otherwise
                    // throw.
                    var ds = SysObj.ExcuteReader(cmd);
                    var dtct70 = ds.Tables[0];
                    ds.Tables.Remove(dtct70);

                    cmd1.CommandText = "Exec " + proc[0] + " @StartDate , @EndDate , @Condition";
                    cmd1.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : $"{(DateTime)StartDate:yyyyMMdd}";
                    cmd1.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : $"{(DateTime)EndDate:yyyyMMdd}";
                    cmd1.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    var ds1 = SysObj.ExcuteReader(cmd1);
                    var dtct = ds1.Tables[0];
                    ds1.Tables.Remove(dtct);

                    // The refresh path and F7 find the tables by these names.
                    dtct.TableName = "tbPh";
                    dtct70.TableName = "tbCt";

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtct);
                    DataSourceReport.Tables.Add(dtct70);
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    DataColumn parentColumn = dtct.Columns["stt_rec"];
                    DataColumn childColumn = dtct70.Columns["stt_rec"];
                    string relationName = "Stt_rec_Relation";
                    // With createConstraints false, no key constraints are added, so duplicate
                    // header stt_rec values and detail rows without a header do not throw. Both
                    // tables must still have an stt_rec column.
                    DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);

                    // Header rows are sorted by ngay_ct, then by so_ct.
                    dtct.DefaultView.Sort = "ngay_ct , so_ct ASC";

                    if (KindReport == 0)
                        oBrowse = new FormBrowse2(SysObj, dtct.DefaultView, dtct70.DefaultView, w1, w2, SqlTableKey);
                    else
                        oBrowse = new FormBrowse2(SysObj, dtct.DefaultView, dtct70.DefaultView, w3, w4, SqlTableKey);
                    // Handlers are attached only on first load, so repeated refreshes do not
                    // subscribe again.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.Esc += oBrowse_Esc;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else
                {
                    // The layouts below are built from w1 and w2, so they take the second pair
                    // when KindReport is not 0.
                    if (KindReport != 0)
                    {
                        w1 = w3;
                        w2 = w4;
                    }

                    // Without clearing, the three parameters left by the previous call would be
                    // sent again alongside the new ones.
                    cmd.Parameters.Clear();
                    cmd1.Parameters.Clear();

                    string[] proc = CommandInfo["store_proc"].ToString().Split('|');
                    cmd.CommandText = "Exec " + proc[1] + " @StartDate , @EndDate , @Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : $"{(DateTime)StartDate:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : $"{(DateTime)EndDate:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                    cmd1.CommandText = "Exec " + proc[0] + " @StartDate , @EndDate , @Condition";
                    cmd1.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : $"{(DateTime)StartDate:yyyyMMdd}";
                    cmd1.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : $"{(DateTime)EndDate:yyyyMMdd}";
                    cmd1.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;


                    // The relation is dropped before the tables because DataSet will not remove a
                    // table that a relation still uses.
                    if (DataSourceReport.Relations.Contains("Stt_rec_Relation"))
                        DataSourceReport.Relations.Remove("Stt_rec_Relation");
                    if (DataSourceReport.Tables.Contains("tbPh"))
                        DataSourceReport.Tables.Remove("tbPh");
                    if (DataSourceReport.Tables.Contains("tbCt"))
                        DataSourceReport.Tables.Remove("tbCt");
                    if (DataSourceReport.Tables.Contains("TbInfo"))
                        DataSourceReport.Tables.Remove("TbInfo");

                    var ds1 = SysObj.ExcuteReader(cmd1);
                    var dtct = ds1.Tables[0];
                    ds1.Tables.Remove(dtct);

                    dtct.TableName = "tbPh";

                    DataSourceReport.Tables.Add(dtct);


                    var ds = SysObj.ExcuteReader(cmd);
                    var dtct70 = ds.Tables[0];
                    ds.Tables.Remove(dtct70);

                    dtct70.TableName = "tbCt";

                    DataSourceReport.Tables.Add(dtct70);





                    //----Create FieldLayout
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    // The layouts are rebuilt from the new table rather than kept, because their
                    // columns come from the freshly returned data; totals are rebuilt to match.
                    var fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, w1, dtct);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, w1);
                    oBrowse.frmBrw.oBrowse.DataSource = dtct.DefaultView;

                    //----Create FieldLayout2
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    var fieldLayoutCt = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, w2, dtct70);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fieldLayoutCt);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, w2);
                    oBrowse.frmBrw.oBrowseCt.DataSource = dtct70.DefaultView;

                    // The relation can only be added once both tbPh and tbCt are in
                    // DataSourceReport.
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    DataColumn parentColumn = dtct.Columns["stt_rec"];
                    DataColumn childColumn = dtct70.Columns["stt_rec"];
                    string relationName = "Stt_rec_Relation";
                    DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);

                    oBrowse.SetActiveRecord();
                }


                // Only the first load opens the window modally; refresh calls run while it is
                // already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "POBK1FBrowse";
                    oBrowse.ShowDialog();
                    // When the host process is ZalnoVel, the application is left running.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Errors from splitting, casting or SQL are logged and not rethrown. On refresh,
                // DataSourceReport and the grids stay as far as the steps got before the error.
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the filter form's current dates and filter and the last report kind.
            CallGridVouchers(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.GetFilter(),
                Loaibc);
        }
        /// <summary>
        /// Shows the filter form again as a non-first load. Focus is queued at Background priority
        /// so it runs after the form becomes visible.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmLoc.txtDsManx.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background, null);
            // The close is cancelled and the form hidden instead, so the same form instance can be
            // shown again by a later CTRL_L.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // tbPh in DataSourceReport is adjusted from the header grid before the preview, and
            // ResetFilter undoes it on the same table afterward.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            rm.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Uses a local command, so the shared static commands and their parameters are untouched.
        /// COUNT(ma_dvcs) counts rows of dmdvcs whose ma_dvcs is not null; int.Parse throws if the
        /// scalar result is null.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int result = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            return result;
        }
    }
}
