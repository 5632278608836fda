/*
 * Drives the report after startup. Run loads the command info row for Menu_Id and shows the FrmLoc
 * filter dialog modally. FrmLoc's OK then calls CallGridVouchers, which on first load builds a
 * stored-procedure command from that row, runs it, stores a copy of the result as tbDetail and
 * opens a read-only FormBrowse. On later calls it reuses the same command and swaps the browse's
 * data source. Ctrl+L shows the filter form again for a rerun, and Ctrl+R reruns with the stored
 * filter. Everything lives in static fields, so Run must come before any refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using JalroTra;
using SmReport;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using System.Windows.Threading;
using System.Data.OleDb;
using System.ComponentModel;

namespace COSXLSX.COTESTPSSP
{
  public class StartUp : StartupBase
  {
        /// <summary>
        /// This row supplies the procedure name, window titles, browse field lists and report file,
        /// with a Vietnamese and a second-language column for each text.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Created only on first load, and its parameters are then overwritten in place on every
        /// refresh.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Shared with FrmLoc, which owns tbInfo, while tbDetail is replaced here.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static FormBrowse oBrowse;
        private static FrmLoc loc;

        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;
        public static DateTime M_NGAY_KY1;
        private static String[] sFieldArrays;
        /// <summary>
        /// These are the last filter values written by FrmLoc's OK, and Ctrl+R reads them.
        /// </summary>
        public static int nYear = 0, nMonth = 0, M_ROUND = 0;
        public static string M_ma_nt0 = string.Empty;
        public static string sTk = string.Empty, sTk_du = string.Empty, sMa_dvcs = string.Empty, sLoai_ps = string.Empty;

        public override void Run()
        { 
            StartupBase.Namespace = "COSXLSX.COTESTPSSP";

            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_NGAY_KY1 = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

            // Uses Menu_Id, which App sets from the first command-line argument or a default.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
            
            // Without command info there is no procedure, report file or titles to use. Run stops
            // here: a standalone process shuts down, while inside ZalnoVel it only returns so the
            // host keeps running.
            if (CommandInfo == null || CommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                else return;
            }

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            loc = new FrmLoc();
            loc.BindingSysObj = SysObj;
            // The dialog title comes from Bar when M_LAN is "V", otherwise Bar2, passed through
            // Cat_Dau.
            loc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V")) ? "Bar" : "Bar2"].ToString());
            SysFunc.LoadIcon(loc);
            loc.ShowDialog();
        }

        public static void CallGridVouchers(bool isFirstLoad, int nam, int ky, string Tk, string Tk_du, string Ma_dvcs, string Loai_ps)
        {
            try
            {
                // The first-load path creates the command, the detail table and the browse window,
                // which the else branch relies on.
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
                    // Account, contra account and unit code are sent with a trailing "%", so an
                    // empty box becomes "%" and "131" becomes "131%". The posting type is sent as
                    // typed.
                    cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk + "%";
                    cmd.Parameters.Add("@Tk_du", SqlDbType.VarChar).Value = Tk_du + "%";
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs + "%";
                    cmd.Parameters.Add("@Loai_ps", SqlDbType.VarChar).Value = Loai_ps;

                    // The first result table is copied and renamed so it can be placed in the
                    // shared DataSet as tbDetail.
                    DataTable DetailTable = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    DetailTable.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(DetailTable);

                    if (StartupBase.M_LAN == "V")
                        sFieldArrays = CommandInfo["Vbrowse1"].ToString().Split('|');
                    else
                        sFieldArrays = CommandInfo["Ebrowse1"].ToString().Split('|');

                    // Only the first '|' separated entry of the language's browse field list is
                    // passed to the browse.
                    string sFieldvalue = sFieldArrays[0];
                    oBrowse = new FormBrowse(SysObj, DetailTable.DefaultView, sFieldvalue);
                    // Both keys use the same delegate type, but Ctrl+R refreshes and Ctrl+L
                    // reopens the filter.
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = (StartupBase.M_LAN.Equals("V")) ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString();
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTESTPSSP_1";
                    oBrowse.ShowDialog();
                }
                else
                {
                    // The refresh path needs cmd and oBrowse from a first load. Without them the
                    // resulting exception is caught and logged below.
                    cmd.Parameters["@Nam"].Value = nam;
                    cmd.Parameters["@Ky"].Value = ky;
                    cmd.Parameters["@Tk"].Value = Tk + "%";
                    cmd.Parameters["@Tk_du"].Value = Tk_du + "%";
                    cmd.Parameters["@ma_dvcs"].Value = Ma_dvcs + "%";
                    cmd.Parameters["@Loai_ps"].Value = Loai_ps;

                    // The old table must go first because table names in a DataSet must be unique.
                    // A table already missing (after an earlier failed refresh) is skipped.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    DataTable DetailTable = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    DetailTable.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(DetailTable);
                    // Rebinding to the new table's view is what makes the grid show the refreshed
                    // rows.
                    oBrowse.frmBrw.oBrowse.DataSource = DetailTable.DefaultView;
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed query or refresh leaves the
                // previous window and data in place.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The filter form is shown without ShowDialog, so it stays non-modal over the browse. Its
        /// next OK takes the refresh path because isFirstLoad is now false.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;

            loc.Visibility = Visibility.Visible;

            SysFunc.GetControl(loc);
            // Setting focus at Background priority waits until the form has become visible.
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txttk.IsFocus = true;
            }), DispatcherPriority.Background);

            // Closing is cancelled, so closing the reopened form only hides it and the instance
            // stays available for the next Ctrl+L.
            loc.Closing += delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(loc);
                loc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the query with the last stored filter through the refresh path.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, nYear, nMonth, sTk, sTk_du, sMa_dvcs, sLoai_ps);
        }

        /// <summary>
        /// Previews the report named by rep_file over DataSourceReport. tbDetail is prepared from
        /// the browse grid before the preview and reset afterward.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager rpt_addr = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), 0, "1");
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rpt_addr.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail"); 
        }
  }
}
