using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace COSXLSX.COTHE_GTSP
{
    /// <summary>
    /// Entry of the product cost card of a production order, after its sibling COSXLT.COTHE_GTSP3:
    /// Run opens FrmLoc; its OK fills the statics below and tbInfo, then calls QueryData, which runs
    /// the menu command's store_proc with those values as parameters and shows the result in a
    /// FormBrowse (F7 prints, Ctrl+L reopens the filter, Ctrl+R reads the data again).
    /// </summary>
    public class StartUp : StartupBase
    {
        public static FrmLoc _frmSearch;
        private static bool browseClosed;
        public static FormBrowse oBrowse;
        public static DataSet DataSource = new DataSet();
        public static DataRow CommandInfo;

        public static object Year = string.Empty;
        public static object Month = string.Empty;
        public static string So_lsx = string.Empty;
        public static string Ma_sp = string.Empty;
        public static string Ma_bpht = string.Empty;
        public static string Doi_tuong_gt = string.Empty;
        public static string Ma_dvcs = string.Empty;
        public static string Kieu_xem = "1";

        private static int KindStyleReport = -1; // 1: mẫu tiền Việt Nam; 2: mẫu ngoại tệ
        private static SqlCommand cmd;

        public override void Run()
        {
            Namespace = this.GetType().Namespace;
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The first call runs store_proc and opens the browse, blocking until it closes; a later
        /// call (from the filter shown again by Ctrl+L) runs it with the new values into the open
        /// browse. tbInfo is already in DataSource (FrmLoc adds it).
        /// </summary>
        public static void QueryData(bool isFirstLoad, bool KindReport)
        {
            try
            {
                KindStyleReport = KindReport ? 1 : 2;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@nam", SqlDbType.Decimal);
                    cmd.Parameters.Add("@thang", SqlDbType.Decimal);
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar);
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar);
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar);
                    cmd.Parameters.Add("@doi_tuong_gt", SqlDbType.VarChar);
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar);
                    cmd.Parameters.Add("@kieu_xem", SqlDbType.VarChar);
                }
                cmd.Parameters["@nam"].Value = Year;
                cmd.Parameters["@thang"].Value = Month;
                cmd.Parameters["@so_lsx"].Value = So_lsx.Trim();
                cmd.Parameters["@ma_sp"].Value = Ma_sp.Trim();
                cmd.Parameters["@ma_bpht"].Value = Ma_bpht.Trim();
                cmd.Parameters["@doi_tuong_gt"].Value = Doi_tuong_gt.Trim();
                cmd.Parameters["@ma_dvcs"].Value = Ma_dvcs.Trim();
                cmd.Parameters["@kieu_xem"].Value = Kieu_xem.Trim();
                ReadData();

                string tableShow = GetTableShow(KindStyleReport);
                DataTable details = DataSource.Tables["tbDetail"];
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, details.DefaultView, tableShow);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    oBrowse.SetRowColorByTag("bold", "1", Colors.Black, true);
                    oBrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_brw";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, details);
                    oBrowse.DataGrid.FieldLayouts.Add(fLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = details.DefaultView;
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
        /// Runs cmd and puts its first result into DataSource as tbDetail beside tbInfo; the
        /// first cell of the second result, when there is one, is the quantity received (sl_nk).
        /// </summary>
        private static void ReadData()
        {
            DataSet result = SysObj.ExcuteReader(cmd);
            DataTable details = result.Tables[0].Copy();
            details.TableName = "tbDetail";
            if (DataSource.Tables.Contains("tbDetail")) DataSource.Tables.Remove("tbDetail");
            DataSource.Tables.Add(details);
            if (result.Tables.Count > 1 && result.Tables[1].Rows.Count > 0 && DataSource.Tables.Contains("tbInfo"))
                DataSource.Tables["tbInfo"].Rows[0]["sl_nk"] = result.Tables[1].Rows[0][0];
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            try
            {
                ReadData();
                oBrowse.DataGrid.DataSource = DataSource.Tables["tbDetail"].DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>Shows the filter window again; its OK then refreshes the open browse.</summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtNam.Focus();
            _frmSearch.Closing += (s, args) =>
            {
                if (browseClosed) return;
                args.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager objReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            objReport.Preview(DataSource);
        }

        /// <summary>The browse columns: [V|E]browse1 or 2 by language, up to the first '|'.</summary>
        public static string GetTableShow(int KindReport)
        {
            string column = (SysObj.GetOption("M_LAN").ToString().ToUpper() == "V" ? "Vbrowse" : "Ebrowse") + KindReport;
            return CommandInfo[column].ToString().Split('|')[0];
        }
    }
}
