using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace COSXLSX.COTHE_GTSP_T
{
    /// <summary>
    /// The product cost card report over a range of periods (menu 12.20.65), after its sibling
    /// 142_COSXLTCOTHEGTSP3: FrmLoc sets the filter values and tbInfo and calls QueryData, which runs
    /// the command's procedure and shows the browse; F7 previews the report of DataSource.
    /// </summary>
    class StartUp : StartupBase
    {
        public static FrmLoc _frmSearch;
        public static DataSet DataSource = new DataSet();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataRow CommandInfo;
        public static object Year = string.Empty;
        public static object Month = string.Empty;
        public static object Year2 = string.Empty;
        public static object Month2 = string.Empty;
        public static string So_lsx = string.Empty;
        public static string Ma_sp = string.Empty;
        public static string Ma_bpht = string.Empty;
        public static string Ma_dvcs = string.Empty;
        public static string Kieu_xem = "1";
        private static int KindStyleReport = -1;

        public override void Run()
        {
            Namespace = this.GetType().Namespace;
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V") ? "bar" : "bar2")].ToString());
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>The command's procedure with the filter values as parameters.</summary>
        private static DataSet RunQuery()
        {
            SqlCommand cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = Year;
            cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = Month;
            cmd.Parameters.Add("@nam2", SqlDbType.Decimal).Value = Year2;
            cmd.Parameters.Add("@thang2", SqlDbType.Decimal).Value = Month2;
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = So_lsx ?? "";
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = Ma_sp ?? "";
            cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = Ma_bpht ?? "";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ?? "";
            cmd.Parameters.Add("@kieu_xem", SqlDbType.VarChar).Value = Kieu_xem ?? "";
            return SysObj.ExcuteReader(cmd);
        }

        /// <summary>
        /// The first load builds and shows the browse (freeInput picks the first column set, else
        /// the second); later calls query again with the new filter values and rebind it.
        /// </summary>
        public static void QueryData(bool isFirstLoad, bool freeInput)
        {
            try
            {
                DataSet result = RunQuery();
                DataTable details = result.Tables[0].Copy();
                details.TableName = "tbDetail";
                if (DataSource.Tables.Contains("tbDetail")) DataSource.Tables.Remove("tbDetail");
                DataSource.Tables.Add(details);

                if (isFirstLoad)
                {
                    KindStyleReport = freeInput ? 1 : 2;
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, details.DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V") ? "bar" : "bar2")].ToString());
                    oBrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_brw";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.DataSource = details.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false, KindStyleReport == 1);
        }

        /// <summary>Shows the filter again; its OK queries with the new values.</summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.txtKy.Focus(); }), DispatcherPriority.Background, null);
            _frmSearch.Closing += (s, args) =>
            {
                args.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager objReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            objReport.Preview(DataSource);
        }

        /// <summary>
        /// The browse columns: Vbrowse1/Ebrowse1 for kind 1, Vbrowse2/Ebrowse2 for kind 2 (the part
        /// before '|').
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string column = (M_LAN.Equals("V") ? "Vbrowse" : "Ebrowse") + (KindReport == 1 ? "1" : "2");
            return CommandInfo[column].ToString().Split('|')[0];
        }
    }
}
