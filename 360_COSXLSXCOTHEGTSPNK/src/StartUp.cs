using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace COSXLSX.COTHE_GTSP_NK
{
    /// <summary>
    /// Product cost card by finished-goods receipt: the filter FrmLoc fills the values below and
    /// the tbInfo table of DataSource, then calls QueryData; the first call runs the command's
    /// store_proc and shows the browse (F7 prints, Ctrl+R runs again, Ctrl+L reopens the filter),
    /// later calls run it again into the open browse. The shape of the COTHE siblings' StartUp
    /// (142_COSXLTCOTHEGTSP3, 140_COSXLSXCOTHEGT).
    /// </summary>
    class StartUp : StartupBase
    {
        public static FrmLoc _frmSearch;
        private static bool browseClosed;
        public static DataSet DataSource = new DataSet();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataRow CommandInfo;
        public static object Year = string.Empty;
        public static object Month = string.Empty;
        public static string So_lsx = string.Empty;
        public static string Ma_sp = string.Empty;
        public static string Ma_bpht = string.Empty;
        public static string Doi_tuong_gt = string.Empty;
        public static string Ma_dvcs = string.Empty;
        public static string Kieu_xem = "1";
        static int KindStyleReport = 1;
        static SqlCommand cmd;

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
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                SysFunc.LoadIcon(_frmSearch);
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// KindReport true is the first report form (browse 1), false the second (browse 2).
        /// </summary>
        public static void QueryData(bool isFirstLoad, bool KindReport)
        {
            try
            {
                KindStyleReport = KindReport ? 1 : 2;
                cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = Year;
                cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = Month;
                cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = So_lsx.Trim();
                cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = Ma_sp.Trim();
                cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = Ma_bpht.Trim();
                cmd.Parameters.Add("@doi_tuong_gt", SqlDbType.VarChar).Value = Doi_tuong_gt.Trim();
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs.Trim();
                cmd.Parameters.Add("@kieu_xem", SqlDbType.VarChar).Value = Kieu_xem.Trim();
                DataSet result = SysObj.ExcuteReader(cmd);
                if (result == null || result.Tables.Count == 0) return;
                DataTable details = result.Tables[0].Copy();
                details.TableName = "tbDetail";
                if (DataSource.Tables.Contains("tbDetail"))
                    DataSource.Tables.Remove("tbDetail");
                DataSource.Tables.Add(details);

                if (!isFirstLoad && oBrowse != null)
                {
                    oBrowse.frmBrw.oBrowse.DataSource = details.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    return;
                }

                string browse = M_LAN.Equals("V") ? (KindReport ? "Vbrowse1" : "Vbrowse2") : (KindReport ? "Ebrowse1" : "Ebrowse2");
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, details.DefaultView, CommandInfo[browse].ToString().Split('|')[0]);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                oBrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_brw";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false, KindStyleReport == 1);
        }

        /// <summary>
        /// Reopens the hidden filter in refresh mode; closing it then only hides it.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtNam.Focus();
            _frmSearch.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmSearch.Visibility = Visibility.Hidden; };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager objReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            objReport.Preview(DataSource);
        }
    }
}
