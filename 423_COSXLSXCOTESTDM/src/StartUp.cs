/*
 * Runs the check and holds, in static fields, the state that the filter form and the grids share.
 * Run reads system variables and options, loads the command row for Menu_Id and shows FrmLoc
 * modally. FrmLoc's OK calls CallGridVouchers. On a first load it builds a stored-procedure
 * command, copies the first result table into DataSourceReport as tbDetail and opens a FormBrowse
 * grid. In that grid, CTRL+R reruns the kept command and CTRL+L reopens the filter form.
 * CallGridVouchers1 follows the same pattern with the second result table, tbDetail1.
 */
using System;
using System.Windows;
using LorlaNor;
using JalroTra;
using System.Data;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using SysLib;
using LorlaNor.SM.FormBrowse;
using System.Windows.Threading;
using System.ComponentModel;
using SmErrorLib;

namespace COSXLSX.COTESTDM
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Row for Menu_Id whose store_proc, Bar, Bar2, Vbrowse1, Ebrowse1 and rep_file columns
        /// drive the forms.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Built on a first load and kept so refreshes only change parameter values; a refresh
        /// therefore needs a first-load call before it.
        /// </summary>
        private static SqlCommand cmd = null;
        /// <summary>
        /// FrmLoc adds tbInfo, the grid loaders add tbDetail and tbDetail1, and the report previews
        /// read from it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static FormBrowse oBrowse;
        private static FrmLoc loc;
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// Field lists split on "|", so "a|b" gives ["a","b"]; element 0 feeds the first grid,
        /// element 1 the second.
        /// </summary>
        private static string[] sFieldArrays;
        public static int nYear;
        public static int nMonth;
        public static string M_ma_nt0;
        public static string sSo_lsx = string.Empty, sMa_bpht = string.Empty, sMa_gd_list = string.Empty, sMa_sp = string.Empty, sMa_dvcs= string.Empty;
        public static string scheck1 = string.Empty, scheck2 = string.Empty;

        public static int M_ROUND = 0;

        public override void Run()
        {
            Namespace = this.GetType().Namespace;
            M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            M_ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

            // The else pairs with the inner if. Outside ZalnoVel the application is shut down and
            // execution carries on. Inside ZalnoVel, Run returns.
            if (CommandInfo == null || CommandInfo.ItemArray.Length == 0)
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                else
                    return;

            // The direct cast needs the system variable to hold a boxed DateTime; anything else
            // throws here.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            loc = new FrmLoc { BindingSysObj = SysObj };
            // The title comes from column Bar when M_LAN is "V" and from Bar2 otherwise, passed
            // through Cat_Dau.
            loc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "Bar" : "Bar2"].ToString());
            LorlaNor.SysFunc.LoadIcon(loc);
            loc.ShowDialog();
        }

        /// <summary>
        /// A first call builds cmd, tbDetail and the grid and shows the grid modally. Later calls,
        /// from CTRL+R or from FrmLoc after CTRL+L, set new parameter values on the kept cmd and
        /// swap the grid's data. Errors are logged, not rethrown.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, int nam, int ky, string Ma_dvcs)
        {
            try
            {
                DataTable tbDetail;
                // Kept so the CTRL+R refresh resends the same unit.
                sMa_dvcs = Ma_dvcs;
                if (isFirstLoad)
                {

                    cmd = new SqlCommand();
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

                    // A DataTable can belong to only one DataSet, so the copy is what goes into
                    // DataSourceReport.
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);

                    if (M_LAN == "V")
                        sFieldArrays = CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, sFieldArrays[0]);

                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? "Các vật tư chưa khai báo định mức" : "Materials are not defined in any BOM";
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTESTDM_1";

                    // Blocks until the grid closes; refreshes and returns to the filter form run
                    // from its key handlers meanwhile.
                    oBrowse.ShowDialog();
                }
                else
                {
                    // Only the values change; procedure name and parameter list stay as built on
                    // first load.
                    cmd.Parameters["@Nam"].Value = nam;
                    cmd.Parameters["@Ky"].Value = ky;
                    cmd.Parameters["@ma_dvcs"].Value = Ma_dvcs;

                    // The old tbDetail is removed so the new copy can take its name.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);

                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;

                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Clearing isFirstLoad makes the filter form's next OK refresh this grid instead of
            // building a new one.
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            LorlaNor.SysFunc.GetControl(loc);
            // Focus is queued at Background priority so it runs after the pending work of showing
            // the form.
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtYear.Focus();
            }), DispatcherPriority.Background);
            // Closing is cancelled and turned into hiding so the same form can come back; from
            // then on its Cancel button also only hides it.
            loc.Closing += new CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                LorlaNor.SysFunc.SetControl(loc);
                loc.Visibility = Visibility.Hidden;
            }
            );
        }

        public static void CallGridVouchers1(bool isFirstLoad, int nam, int ky, string Ma_gd_list, string So_lsx, string Ma_bpht, string Ma_sp, string Ma_dvcs)
        {
            try
            {
                DataTable tbDetail; 
                if (isFirstLoad)
                {

                    cmd = new SqlCommand();
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam; ;
                    cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@Ma_gd_list", SqlDbType.VarChar).Value = Ma_gd_list;
                    cmd.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = ""; 
                    cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ""; 
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ""; 
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value =Ma_dvcs;

                    // The second result set is named tbDetail1 so it can sit beside tbDetail in
                    // the shared DataSet.
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    tbDetail.TableName = "tbDetail1";
                    DataSourceReport.Tables.Add(tbDetail);

                    if (M_LAN == "V")
                        sFieldArrays = CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

                    // Needs at least two parts in the field list; with one, the index throws and
                    // is logged.
                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, sFieldArrays[1]) { };

                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R1);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? "Các vật tư có xuất cho sx nhưng không có sp sx" : "Materials are not defined in any BOM";
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTESTDM_2";

                    oBrowse.ShowDialog();
                }
                else
                {
                    if (DataSourceReport.Tables.Contains("tbDetail1"))
                        DataSourceReport.Tables.Remove("tbDetail1");
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    tbDetail.TableName = "tbDetail1";
                    DataSourceReport.Tables.Add(tbDetail);

                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reruns with the year, period and unit from the last OK.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, nYear, nMonth, sMa_dvcs);
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            try
            {
                // The grid's filtered rows are copied into tbDetail before the preview, and
                // ResetFilter is applied to that table afterwards.
                SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), 0, "1");
                LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
                reportManager.Preview(DataSourceReport);
                LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R1(object sender, EventArgs e)
        {
            CallGridVouchers1(false, nYear, nMonth, sMa_gd_list, sSo_lsx, sMa_bpht, sMa_sp, sMa_dvcs);
        }

        private static void oBrowse_F71(object sender, EventArgs e)
        {
            try
            {
                SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), 0, "2");
                LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail1");
                reportManager.Preview(DataSourceReport);
                LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail1");
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
