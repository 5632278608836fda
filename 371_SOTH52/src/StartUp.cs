/*
 * Opens a filter form, then loads a two-table DataSet from the stored procedure named in the
 * command record and shows its second table in a dynamic browse grid. The grid's keys drive the
 * rest: F5 shows a detail list from a second procedure, F7 previews a report, Ctrl+R re-runs the
 * query with the filter form's current values, and Ctrl+L shows the filter form again. All state
 * is static and shared by these handlers: CommandInfo, the filter form, the browse object, the
 * last command and the last DataSet. Run must set CommandInfo first, and the first
 * CallGridVouchers call, with isFirstLoad true, must come before any reload or template load,
 * since it creates oBrowse and cmd. App.Main wires Startup, which connects SysObj, picks the menu
 * id and calls Run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Data.SqlClient;
using LorlaNor;
using SysLib;
using System.Windows.Controls;
using LorlaNor.SM.FormBrowseDynamic;
using Sm.Common;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DockManager;
using System.Windows.Input;
using System.Diagnostics;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;
using SmReport;
using static JalroTra.BasicGridView;
using System.Windows.Documents;
using LorlaNor.SM.FormBrowse;
using System.Windows.Threading;

namespace SOTH5_2
{
    /// <summary>
    /// Uses SysObj, Menu_Id, M_LAN and Namespace from StartupBase. Everything here is static so the
    /// grid's key handlers can reach the same form, grid and data.
    /// </summary>
    class StartUp : StartupBase
    {
        public static FrmLoc _frmSearch;
        public static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Replaced on every query; tables 0 and 1 are renamed after each load, and F7 previews
        /// whatever this holds at that moment.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Holds the start date as a yyyyMMdd string, or an empty string when no date was given.
        /// </summary>
        public static string ngay_ct00 = String.Empty;
        /// <summary>
        /// Command row read in Run. Its store_proc column holds '|'-separated procedure names: part
        /// 0 loads the grid and part 1 loads F5 details. The browse columns are '|'-separated field
        /// lists, and rep_file names the F7 report.
        /// </summary>
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Parsed from kybc only on first load; stays 1 until then.
        /// </summary>
        public static int ky_bc = 1;
        /// <summary>
        /// Filter text captured on first load; F5 uses it until Ctrl+L has set isFirstLoad to false
        /// on the filter form.
        /// </summary>
        public static string Condition = String.Empty;
        /// <summary>
        /// Filled by start_stringbr from part 1 of the "…2" browse column; F5 reads it when
        /// Ktra_mau returns false.
        /// </summary>
        public static string string_browse_F5_nt = "";
        /// <summary>
        /// Kept after a load so oBrowse_LoadTemplate can re-run it with only the select and join
        /// values changed; null before the first CallGridVouchers.
        /// </summary>
        private static SqlCommand cmd;

        public override void Run()
        {
            Namespace = "SOTH5_2";
            try
            {
                // Without a command row nothing else can work, so a missing row shows a message
                // and stops here.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Outside the ZalnoVel host, a missing command ends the application.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                // Title comes from bar when M_LAN is "V" and from bar2 for any other language.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the filter form closes.
                _frmSearch.ShowDialog();

                // After the filter form closes, the process shuts down unless it runs inside
                // ZalnoVel.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so Run returns normally.
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Has two modes. The first load builds the browse object and the summary command, runs the
        /// command, attaches key handlers and shows the grid modally. A reload rebuilds the command
        /// from the filter form's current values and rebinds the grid that is already open.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object ngayct00, String kieubc, String kybc, String AdvFilter)
        {
            try
            {
                if (isFirstLoad)
                {
                    // Non-numeric text throws here; the catch below logs it, and no grid is shown.
                    ky_bc = int.Parse(kybc);
                    oBrowse = new FormBrowseDynamic(SysObj, "SOTH5_2.exe", "v_SOTH5_2");
                    // An empty value gives an empty string; any other value must be a DateTime for
                    // the cast to succeed.
                    ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                    Condition = AdvFilter;

                    cmd = new SqlCommand();
                    // Uses the text before the first '|'; for a store_proc of "procA|procB" this
                    // runs procA.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split(new char[] { '|' })[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@advance,@Select,@Join";
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.Char).Value = kieubc;
                    // The string kybc is bound to an Int parameter, so non-numeric text fails when
                    // the command runs.
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.Int).Value = kybc; 
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = Condition;
                    // The select and join come from the browse template, so the query returns the
                    // columns the grid layout expects.
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;

                    // The result needs at least two tables; with fewer, the renaming below throws
                    // and the error is logged.
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "TableTongDorsarel";
                    DataSourceReport.Tables[1].TableName = "TableCT";

                    // With no template fields, the grid uses the first '|' segment of VBrowse1
                    // (language "V") or EBrowse1.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (M_LAN.Equals("V"))
                            oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim().Split('|')[0];
                        else
                            oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim().Split('|')[0];
                    }

                    oBrowse.ObrowseView = DataSourceReport.Tables["TableCT"].DefaultView;
                    // Handlers are attached only on first load; reloads reuse the same oBrowse and
                    // so never add duplicates.
                    oBrowse.F5 += new FormBrowseDynamic.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    // A plain F5 press also reaches oBrowse_F5 through this preview handler, in
                    // addition to the F5 event.
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.LoadTemplate += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "SOTH5_2_1";

                    ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;

                    // This blocks until the report window closes. Afterwards the process shuts
                    // down unless it is hosted in ZalnoVel, and the filter form is closed.
                    oBrowse.ShowDialog();
                    // Runs only after the grid window closes.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    _frmSearch.Close();
                }
                else
                {
                    // A reload reads the date from the filter form instead of the ngayct00
                    // argument.
                    ngay_ct00 = string.IsNullOrEmpty(_frmSearch.TxtStartDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtStartDateTime.Value);
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split(new char[] { '|' })[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@advance,@Select,@Join";
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.Char).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.Int).Value = kybc; 
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    // Here the condition is taken from the filter form itself; the Condition field
                    // is left unchanged.
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetStringCondition();
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;
                    // The old tables are removed before the DataSet reference is replaced with the
                    // new result.
                    if (DataSourceReport.Tables.Contains("TableTongDorsarel"))
                        DataSourceReport.Tables.Remove("TableTongDorsarel");
                    if (DataSourceReport.Tables.Contains("TableCT"))
                        DataSourceReport.Tables.Remove("TableCT");

                    DataSourceReport = SysObj.ExcuteReader(cmd);

                    // This count checks the old binding. The queued action runs at Background
                    // priority after the rebinding below, so it selects the first record of the
                    // new data.
                    if (oBrowse.DataGrid.Records.Count > 0)
                    {

                        oBrowse.frmBrw.Dispatcher.BeginInvoke(
                            new Action(
                            () =>
                            {
                                if (oBrowse.DataGrid.Records.Count > 0)
                                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                            }
                            ), System.Windows.Threading.DispatcherPriority.Background);
                    }
   
                    DataSourceReport.Tables[0].TableName = "TableTongDorsarel";
                    DataSourceReport.Tables[1].TableName = "TableCT";
                    // Summaries are cleared and then rebuilt by UpdateSumaryFields to match the
                    // new rows.
                    oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables["TableCT"].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.SetActiveRecord();
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                    oBrowse.UpdateSumaryFields();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        //Ham kiem tra mau chi tiet 
        public static bool Ktra_mau()
        {
            // Reads the top template row for SOTH5_2.exe in the current language. A mau of 1 gives
            // false and 0 gives true; any other value also gives true, because Check is never
            // changed. If no row comes back or mau is not an integer, this throws, and F5's catch
            // logs it.
            bool Check = true;
            string ngonngu = M_LAN;
            string UserName = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string Sql = "";
            // ISNULL(b.id, -1) DESC places rows linked to this user's dmbcuser entry ahead of
            // unlinked ones, then [default] DESC breaks ties.
            Sql = "select TOP 1 a.*\r\n" +
                "from dynamicreport a\r\n" +
                "	LEFT JOIN dmbcuser b\r\n" +
                @"		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'SOTH5_2.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";

            SqlCommand cmd = new SqlCommand(Sql);
            cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = UserName;
            cmd.Parameters.Add("@lan", SqlDbType.NVarChar).Value = ngonngu ?? "";
            DataTable TablesqlMau = SysObj.ExcuteReader(cmd).Tables[0];
            string ten_dstruong = TablesqlMau.Rows[0]["ten_dstruong"].ToString();
            int Mau_bc1 = Int32.Parse(TablesqlMau.Rows[0]["mau"].ToString());

            if (Mau_bc1 == 1)
                return false;
            else if (Mau_bc1 == 0)
                return true;
            else
                return Check;

        }

        /// <summary>
        /// Keyboard.Modifiers must be None, so Shift+F5 or Ctrl+F5 does not open the detail list.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }
        /// <summary>
        /// Opens a detail list for the active grid row. Its date range comes from that row's ngay1
        /// and ngay2 columns, and it runs the second procedure with the current condition. The list
        /// shows table 1 of the result, and its columns depend on Ktra_mau.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Gives part 1 of Vbrowse1 or Ebrowse1.
            String Table_show = GetTableShow(0, true);
            String condition = Condition;
            if (!_frmSearch.isFirstLoad)
                condition = _frmSearch.GetStringCondition();

            // With no active row nothing happens.
            if (oBrowse.ActiveRecord == null) return;

            DataRowView dr = oBrowse.ActiveRecord.DataItem as DataRowView;
            DateTime ngay_ct1, ngay_ct2;
            ngay_ct1 = Convert.ToDateTime(dr["ngay1"]);
            ngay_ct2 = Convert.ToDateTime(dr["ngay2"]);
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                // Uses part 1 of store_proc; for "procA|procB" that is procB, so store_proc needs
                // at least one '|'.
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = CommandInfo["store_proc"].ToString().Split('|')[1];
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay_ct2;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = condition;
                var ds = StartUp.SysObj.ExcuteReader(cmd);

                // Table 1 is used below, so a result with a single table still throws, and that
                // error is logged.
                if (ds == null || ds.Tables.Count <= 0)
                    return;
                start_stringbr(0);
                FormBrowse frm = new FormBrowse();
                // mau 1 shows the fields from string_browse_F5_nt; otherwise the list uses
                // Table_show.
                if (!Ktra_mau())
                {
                    frm = new FormBrowse(StartUp.SysObj, ds.Tables[1].DefaultView, string_browse_F5_nt);
                    frm.frmBrw.EscToClose = true;
                    frm.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }
                else
                {
                    frm = new FormBrowse(StartUp.SysObj, ds.Tables[1].DefaultView, Table_show);
                    frm.frmBrw.EscToClose = true;
                    frm.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }
                // Title ends with the ma_vt value of the active row.
                frm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiết ps của " : "Detail of ") + dr["ma_vt"].ToString());
                frm.frmBrw.LanguageID = "SOTH2_2_2";
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Picks a column by language and kind, then replaces '1' with '2'. Both kinds therefore
        /// read the "2" column: "Vbrowse1" becomes "Vbrowse2". Segment 1 is taken, so that column
        /// needs a '|'.
        /// </summary>
        public static void start_stringbr(int KindReport)
        {
            string fields = "V".Equals(M_LAN) ?
                 (KindReport == 0 ? "Vbrowse1" : "Vbrowse2") :
                 (KindReport == 0 ? "Ebrowse1" : "Ebrowse2");

            string s = fields;
            s = s.Replace("1", "2");
            string[] st = StartUp.CommandInfo[s].ToString().Split(new char[] { '|' });
            StartUp.string_browse_F5_nt = st[1];
        }
        /// <summary>
        /// mau_bc 0 or 1 selects browse1 or browse2, and any language other than "V" uses the E
        /// columns. isDetail picks segment 1, otherwise segment 0. For any other mau_bc, TableInfo
        /// stays null and indexing it throws.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string Table_show = string.Empty;
            string[] TableInfo = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            TableInfo = StartUp.CommandInfo["Vbrowse1"].ToString().Split(new char[] { '|' });
                            break;
                        case 1:
                            TableInfo = StartUp.CommandInfo["Vbrowse2"].ToString().Split(new char[] { '|' });
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            TableInfo = StartUp.CommandInfo["Ebrowse1"].ToString().Split(new char[] { '|' });
                            break;
                        case 1:
                            TableInfo = StartUp.CommandInfo["Ebrowse2"].ToString().Split(new char[] { '|' });
                            break;
                    }
                    break;
            }
            if (!isDetail)
                Table_show = TableInfo[0];
            else
                Table_show = TableInfo[1];
            return Table_show;
        }

        private static void oBrowse_LoadTemplate(String vbrowse, String select, String join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;

            DataSourceReport = SysObj.ExcuteReader(cmd);
            DataSourceReport.Tables[0].TableName = "TableTongDorsarel";
            DataSourceReport.Tables[1].TableName = "TableCT";

            // Clearing first makes the new layout index 0, which the summary reset below relies
            // on.
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, DataSourceReport.Tables["TableCT"]);


            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables["TableCT"].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reload with the filter form's values; the reload branch reads its condition from the
            // form, so the Condition passed here does not change the query.
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value,
                _frmSearch.txtKieuBc.Value.ToString().Trim(),
                _frmSearch.txtSokyBc.Text.Trim(),
                Condition);
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, later F5 presses use the filter form's condition instead of
            // Condition.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            SysFunc.GetControl(_frmSearch);
            // Focus is set at Background priority so it applies after the form has become visible.
            _frmSearch.Dispatcher.BeginInvoke(
            new Action(
            () =>
            {
                _frmSearch.txtMavt.IsFocus = true;
            }
            ), System.Windows.Threading.DispatcherPriority.Background);

            // Each Ctrl+L adds another handler of this kind; they all cancel the close and hide
            // the form.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler(
                (ss, ee) =>
                {
                    // Cancelling keeps the form alive, so Ctrl+R can still read its values.
                    ee.Cancel = true;
                    SysFunc.SetControl(_frmSearch);
                    _frmSearch.Visibility = Visibility.Hidden;
                });
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report is built from DataSourceReport as last loaded, including a load made by a
            // template change.
            ReportManager rpt = new ReportManager(SysObj, StartUp.CommandInfo["rep_file"].ToString());
            rpt.Preview(DataSourceReport);
        }
        
    }

    public class App : System.Windows.Application
    {
        /// <summary>
        /// SysObj must be connected before Run, which reads the command row through it. Without
        /// arguments, a fixed default menu id is used.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.11";

            StartUp start = new StartUp();
            start.Run();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            this.Startup += new StartupEventHandler(Application_Startup);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [STAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            // InitializeComponent attaches Application_Startup before Run raises the Startup
            // event.
            SOTH5_2.App app = new SOTH5_2.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
