using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace COTKTH2_SS
{
    /// <summary>
    /// The cost-by-account report compared with a previous period, in the pattern of its sibling
    /// COTKTH2_LK (217): Run shows the filter FrmLoc, whose OK stores the advanced filter in
    /// filterMain and calls QueryData; QueryData runs the command's procedure with the filter
    /// values and shows (first load) or refreshes the browse. F7 prints, Ctrl+R reruns the query
    /// from the filter, Ctrl+L reopens the filter.
    /// </summary>
    class StartUp : StartupBase
    {
        private static FrmLoc _frmSearch;
        public static FormBrowse oBrowse;
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;

        public static DataSet DataSourceReport = new DataSet();
        private static int KindStyleReport = -1;
        private static int NoCo = 1;
        /// <summary>The advanced filter FrmLoc built on its last OK; Ctrl+R reuses it.</summary>
        public static string filterMain = string.Empty;
        private static DataTable tbInfo = new DataTable("tbInfo");

        public override void Run()
        {
            StartupBase.Namespace = "COTKTH2_SS";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static string ToSqlDate(object value)
        {
            return (value == null || string.IsNullOrEmpty(value.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)value);
        }

        /// <summary>
        /// Runs the report for the period (StartDate..EndDate) against the previous period
        /// (StartDate0..EndDate0). With isFirstLoad it builds the info table and the browse and
        /// blocks in ShowDialog; otherwise it only swaps the grid's layout and data.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object Tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_bpht,
            object StartDate, object EndDate, string AdvFilter, object StartDate0, object EndDate0, string group, bool KindReport)
        {
            try
            {
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                if (isFirstLoad)
                {
                    tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
                    tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
                    tbInfo.Columns.Add("ngay_ct3", typeof(DateTime));
                    tbInfo.Columns.Add("ngay_ct4", typeof(DateTime));
                    tbInfo.Columns.Add("tk");
                    tbInfo.Columns.Add("ten_tk");
                    tbInfo.Columns.Add("NOCO", typeof(int));
                    tbInfo.Columns.Add("LabelPS");
                    tbInfo.Columns.Add("LabelPSNT");
                    tbInfo.Columns.Add("ma_bpht");
                }
                else
                {
                    tbInfo.Rows.Clear();
                }
                tbInfo.Rows.Add(DateOrNull(StartDate), DateOrNull(EndDate), DateOrNull(StartDate0), DateOrNull(EndDate0), tk, ten_tk, noCo, "", "", ma_bpht);

                SqlCommand cmd = new SqlCommand();
                // The first store_proc entry, with the values bound by position as in the
                // sibling's call; the previous period takes the place of its opening date.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinhgt,@TkKoGT,@Condition,@NoCo,@Ma_bpht,@StartDate0,@EndDate0,@inGroup";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ToSqlDate(StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = ToSqlDate(EndDate);
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@Tinhgt", SqlDbType.Int).Value = Tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                cmd.Parameters.Add("@StartDate0", SqlDbType.VarChar).Value = ToSqlDate(StartDate0);
                cmd.Parameters.Add("@EndDate0", SqlDbType.VarChar).Value = ToSqlDate(EndDate0);
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = group;

                DataSet ds = SysObj.ExcuteReader(cmd);
                DataTable dtAmounts = ds.Tables[0];
                DataTable tbDetail = dtAmounts.Copy();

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

                tbDetail.TableName = "tbDetail";
                DataSourceReport.Tables.Clear();
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(tbDetail);

                // Unit and department columns stay only when the chosen groups name them.
                string[] arrTableShow = GetTableShow(KindStyleReport).Split(';');
                for (int i = 0; i < arrTableShow.Length; i++)
                {
                    string[] item = arrTableShow[i].Split(':');
                    if ((arrTableShow[i].StartsWith("ma_dvcs") || arrTableShow[i].StartsWith("ten_bpht") || arrTableShow[i].StartsWith("ma_bpht")) && !group.Contains(item[0]))
                        arrTableShow[i] = "aaa";
                }
                string strTableShow = string.Join(";", Array.FindAll(arrTableShow, delegate(string s) { return s != "aaa"; }));

                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, dtAmounts.DefaultView, strTableShow);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() + ": TK " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COTKTH2_SSBrowse";
                    oBrowse.ShowDialog();
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, strTableShow, dtAmounts);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    oBrowse.frmBrw.oBrowse.DataSource = dtAmounts.DefaultView;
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

        private static object DateOrNull(object value)
        {
            return (value == null || string.IsNullOrEmpty(value.ToString())) ? (object)DBNull.Value : value;
        }

        /// <summary>Reruns the query from the (hidden) filter window with the last filter.</summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindrp = !_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1");
            QueryData(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.cbTinhGT.Value, _frmSearch.txtTkKoGT.Text.Trim(), NoCo, "", _frmSearch.txtMaBPHT.Text,
                _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filterMain,
                _frmSearch.txtCTTuNgayTruoc.Value, _frmSearch.txtCTDenNgayTruoc.Value, _frmSearch.ingroup, kindrp);
        }

        /// <summary>
        /// Shows the filter window again; its OK then refreshes the browse (isFirstLoad false).
        /// Closing it only hides it.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += delegate (object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            rpt.Preview(DataSourceReport);
        }

        /// <summary>The browse layout of the command for the language and the report kind (1 VND, 2 foreign currency).</summary>
        public static string GetTableShow(int KindReport)
        {
            bool vie = SysObj.GetOption("M_LAN").ToString().ToUpper() == "V";
            if (KindReport == 1)
                return CommandInfo[vie ? "Vbrowse1" : "Ebrowse1"].ToString();
            if (KindReport == 2)
                return CommandInfo[vie ? "Vbrowse2" : "Ebrowse2"].ToString();
            return string.Empty;
        }
    }
}
