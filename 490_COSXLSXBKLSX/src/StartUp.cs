/*
 * Reads the company options and this menu's command row, then opens the filter form. The stored
 * procedure named in that row is run with a date range, a production-order range and two
 * conditions. Its two result tables become DataSourceReport, linked by stt_rec, and are shown in a
 * master/detail browse window. In that window F7 previews the report, Ctrl+R re-queries with the
 * filter form's current values, Ctrl+L shows the filter form again and Esc closes. All state lives
 * in static fields (CommandInfo, dtInfo, DataSourceReport, oBrowse, _frmLoc, cmd), so Run must
 * come first and CallGridVouchers must create oBrowse before any refresh.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;

namespace COSXLSX.BKLSX
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Has string columns StartDate and EndDate and no rows added here; it is appended to each
        /// report DataSet as TbInfo.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Holds tbPH (master), tbCT (detail) and TbInfo, linked by Stt_rec_Relation; F7 hands it
        /// to the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// The one browse window, shared by every key handler; QueryData's refresh path uses it
        /// without a null check.
        /// </summary>
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;

        //Truy van
        public static string sqlTableView = "v_lsxct";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";

        /// <summary>
        /// The last procedure command built by CallGridVouchers or QueryData; oBrowse_LoadTemplate
        /// executes it again.
        /// </summary>
        static SqlCommand cmd1 = new SqlCommand();
        static SqlCommand cmd = new SqlCommand();

        /// <summary>
        /// Row from GetCommandInfo for Menu_Id; code here reads its bar, bar2, store_proc,
        /// VBrowse1, EBrowse1 and rep_file columns.
        /// </summary>
        public static DataRow CommandInfo;
        public static string TableName = "ct70";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        public override void Run()
        {
            Namespace = "COSXLSX.BKLSX";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The cast throws if the variable is not a DateTime; the catch below then shows
                // the message and no form opens.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // Columns.Add with only a name creates string columns, so any dates put here are
                // stored as text.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");

                // With no command row for the menu id, Run ends without showing anything.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V")
                        _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Blocks until the filter form is closed or hidden.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Builds the first result window and blocks in ShowDialog until it closes, then shuts the
        /// application down unless it runs inside ZalnoVel. Throws nothing: any failure is shown as a message.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string solsx_tu, string solsx_den, string filter1, string filter2)
        {
            try
            {
                // store_proc may list several names separated by '|'; only the first is run, e.g.
                // "procA|procB" runs procA.
                string[] store_proc = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + store_proc[0] + " @StartDate, @EndDate, @MOno1, @MOno2, @Condition1, @Condition2";
                // A DateTime is sent as eight digits, year, month, day; empty text sends "". A
                // null argument or a non-empty non-DateTime throws, and the catch shows it.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@MOno1", SqlDbType.NVarChar).Value = solsx_tu;
                cmd.Parameters.Add("@MOno2", SqlDbType.NVarChar).Value = solsx_den;
                cmd.Parameters.Add("@Condition1", SqlDbType.NVarChar).Value = filter1;
                cmd.Parameters.Add("@Condition2", SqlDbType.NVarChar).Value = filter2;

                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                DataSourceReport = new DataSet();
                DataSourceReport = ds;
                // The grid copies below are taken after this trim, so both the report and the grid
                // show trimmed order numbers.
                foreach (DataRow t in DataSourceReport.Tables[0].Rows) t["so_lsx"] = t["so_lsx"].ToString().Trim();
                // Requires the procedure to return at least two tables; the report addresses them
                // by these names.
                DataSourceReport.Tables[0].TableName = "tbPH";
                DataSourceReport.Tables[1].TableName = "tbCT";
                // A DataTable can belong to only one DataSet, so the original dtInfo is now owned
                // by this set.
                DataSourceReport.Tables.Add(dtInfo);


                // The grids are bound to copies, so sorting or filtering in the grid leaves
                // DataSourceReport untouched until F7 passes the grid to DSCopyWithFilter.
                DataTable dt = ds.Tables[0].Copy();
                DataTable dt1 = ds.Tables[1].Copy();

                DataColumn dc1 = DataSourceReport.Tables[0].Columns["stt_rec"];
                DataColumn dc2 = DataSourceReport.Tables[1].Columns["stt_rec"];
                string relationName = "Stt_rec_Relation";
                // createConstraints is false, so duplicate stt_rec in tbPH or detail rows without
                // a master do not throw.
                DataRelation dr = new DataRelation(relationName, dc1, dc2, false);
                DataSourceReport.Relations.Add(dr);

                String vbrowse = "";
                String ebrowse = "";

                if (M_LAN.Equals("V"))
                {
                    // VBrowse1 holds "master|detail" layouts, e.g. "a|b" gives vbrowse "a" and
                    // ebrowse "b"; with no '|' index 1 throws.
                    vbrowse = CommandInfo["VBrowse1"].ToString().Split('|')[0].Trim();
                    ebrowse = CommandInfo["VBrowse1"].ToString().Split('|')[1].Trim();
                }
                else
                {
                    vbrowse = CommandInfo["EBrowse1"].ToString().Split('|')[0].Trim();
                    ebrowse = CommandInfo["EBrowse1"].ToString().Split('|')[1].Trim();
                }

                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dt.DefaultView, dt1.DefaultView, vbrowse, ebrowse, "stt_rec");
                oBrowse.ObrowseView = dt.DefaultView;
                // Queued at Background priority so the sort setting is applied after the window's
                // higher-priority loading work has run.
                oBrowse.frmBrw.Loaded += (s, e) =>
                {
                    oBrowse.frmBrw.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly;
                        }));
                };

                oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);

                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ?
                    CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.Esc += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.frmBrw.LanguageID = "COSXLSX.BKLSX_1";
                // Blocks while the window is open; key handlers in that time call QueryData(false,
                // ...) and reuse this instance.
                oBrowse.ShowDialog();

                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one.
                MessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager rm = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // DataSourceReport is passed by ref, so the preview gets whatever the set holds after
            // this call. Nothing here catches exceptions.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            rm.Preview(DataSourceReport);

        }

        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Picks one dynamicreport row for this program and language, preferring a row the user has
        /// in dmbcuser (matched rows sort first because an unmatched b.id becomes -1), then the
        /// default one. mau 1 gives false, 0 gives true, any other integer (e.g. 2) gives true.
        /// With no row, or a non-integer mau, it throws.
        /// </summary>
        public static bool Ktra_mau()
        {
            bool rs = true;
            string name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string lan = M_LAN;
            string sql = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name"
                    + @" where a.[procedure] LIKE 'COSXLSX.BKLSX.exe' AND a.lan = @lan"
                    + " ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand cmd = new SqlCommand(sql);
            // LIKE is used, so % or _ in the user name act as wildcards.
            cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = name;
            // A null language is sent as DBNull; "a.lan = NULL" matches no row, so Rows[0] below
            // throws.
            cmd.Parameters.Add("@lan", SqlDbType.NVarChar).Value = (object)lan ?? DBNull.Value;
            DataTable dt = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
            string file_name = dt.Rows[0]["ten_dstruong"].ToString();
            int mau = int.Parse(dt.Rows[0]["mau"].ToString());


            if (mau == 1) return false;
            else if (mau == 0) return true;

            return rs;
        }

        /// <summary>
        /// Runs the static cmd again and rebinds only the master grid with layout vbrowse; cmd and
        /// oBrowse must already be set by a query.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, String select, String join)
        {
            DataTable dt = JalroTra.Sql.ExcuteReader(cmd).Tables[0].Copy();

            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

            FieldLayout FLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, vbrowse, dt);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(FLayout);
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();

            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// true hands off to CallGridVouchers, which blocks until its window closes. false rebuilds
        /// the same query and rebinds both grids of the open window. Errors go to ErrorLog instead
        /// of a message box.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate
            , object EndDate, string solsx_tu
            , string solsx_den, string filter1, string filter2)
        {
            try
            {
                if (isFirstLoad)
                    CallGridVouchers(StartDate, EndDate, solsx_tu, solsx_den, filter1, filter2);
                else
                {
                    String vbrowse = "";
                    String ebrowse = "";

                    if (M_LAN.Equals("V"))
                    {
                        vbrowse = CommandInfo["VBrowse1"].ToString().Split('|')[0].Trim();
                        ebrowse = CommandInfo["VBrowse1"].ToString().Split('|')[1].Trim();
                    }
                    else
                    {
                        vbrowse = CommandInfo["EBrowse1"].ToString().Split('|')[0].Trim();
                        ebrowse = CommandInfo["EBrowse1"].ToString().Split('|')[1].Trim();
                    }
                    string[] store_proc = CommandInfo["store_proc"].ToString().Split('|');
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + store_proc[0] + " @StartDate, @EndDate, @MOno1, @MOno2, @Condition1, @Condition2";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@MOno1", SqlDbType.NVarChar).Value = solsx_tu;
                    cmd.Parameters.Add("@MOno2", SqlDbType.NVarChar).Value = solsx_den;
                    cmd.Parameters.Add("@Condition1", SqlDbType.NVarChar).Value = filter1;
                    cmd.Parameters.Add("@Condition2", SqlDbType.NVarChar).Value = filter2;

                    DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                    DataSourceReport = new DataSet();
                    DataSourceReport = ds;
                    foreach (DataRow t in DataSourceReport.Tables[0].Rows) t["so_lsx"] = t["so_lsx"].ToString().Trim();
                    DataTable dt = ds.Tables[0].Copy();
                    DataTable dt1 = ds.Tables[1].Copy();

                    DataColumn dc1 = DataSourceReport.Tables[0].Columns["stt_rec"];
                    DataColumn dc2 = DataSourceReport.Tables[1].Columns["stt_rec"];
                    string relationName = "Stt_rec_Relation";
                    DataRelation dr = new DataRelation(relationName, dc1, dc2, false);
                    DataSourceReport.Relations.Add(dr);
                    DataSourceReport.Tables[0].TableName = "tbPH";
                    DataSourceReport.Tables[1].TableName = "tbCT";
                    // A copy is added because after the first load the original dtInfo already
                    // belongs to an earlier DataSet, and adding it again would throw.
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    // Old layouts are cleared so FieldLayouts[0] below refers to the new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, vbrowse, dt);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, vbrowse);
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    // The detail grid gets the second layout (ebrowse) and the detail table copy.
                    FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, ebrowse, dt1);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl1);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, ebrowse);
                    oBrowse.frmBrw.oBrowseCt.DataSource = dt1.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts[0].SummaryDefinitions.Clear();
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
        /// GetFilter runs first so filter1, filter2 and the order range hold the form's current
        /// input; the form stays hidden.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, System.EventArgs e)
        {
            _frmLoc.GetFilter();
            string filter1 = _frmLoc.filter1;
            string filter2 = _frmLoc.filter2;
            var solsx_tu = _frmLoc.solsx_tu;
            var solsx_den = _frmLoc.solsx_den;
            QueryData(false, _frmLoc.TxtStartDateTime.Value
                , _frmLoc.TxtEndDateTime.Value, solsx_tu
                , solsx_den, filter1, filter2);
        }
        static void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            // Shows the filter form again, marked as not the first load.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;

            // Focus is queued at Background priority so it lands after the form has become
            // visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.TxtStartDateTime.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Closing is cancelled and the form hidden, so the same _frmLoc stays alive for
            // Ctrl+R. Each press adds another such handler, all doing the same.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        // Các sự kiện đóng form.
        static void oBrowse_Esc(object sender, System.EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // The application is shut down only when it does not run inside ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
        /// <summary>
        /// Created once by Run and kept for the whole session.
        /// </summary>
        static FormLoc _frmLoc;

    }

}
