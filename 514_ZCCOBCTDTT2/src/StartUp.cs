/*
 * Runs one browse-and-report command. Run loads the command row for Menu_Id, splits its parameter
 * into Kieu_xem and Trang_thai, and shows the search form modally. CallGridVouchers runs the
 * command's stored procedure: its first load builds the SqlCommand and the browse grid, and later
 * calls reuse both and only rebind data, layout and sums. The grid's CTRL_L, CTRL_R and F7 events
 * reopen the search form, refresh with its filter, or preview the report. All state is static and
 * shared, and cmd and oBrowse exist only after a first load.
 */
using System;
using System.Windows;
using SmReport;
using JalroTra;
using SmErrorLib;
using System.Data;
using System.Diagnostics;
using Infragistics.Windows.Editors;
using LorlaNor;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;

namespace ZCCOBCTDTT2
{
    class StartUp : StartupBase
    {
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static DataSet dsReport = new DataSet();
        static int KindStyleReport = -1;
        public static string parameter = "";
        public static string strLan = string.Empty;
        public static string Kieu_xem = "";
        public static string Trang_thai = "";
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Set to true only after the browse dialog returns. Until then, the Closing handler added
        /// in oBrowse_CTRL_L hides the search form instead of letting it close.
        /// </summary>
        private static bool browseClosed;

        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataRow CommandInfo;
        /// <summary>
        /// Kept between calls so that a refresh only changes parameter values. The non-first-load
        /// branch of CallGridVouchers needs it to exist already.
        /// </summary>
        private static SqlCommand cmd;

        /// <summary>
        /// A copy of this table is added to dsReport after every query, next to tbDetail.
        /// </summary>
        public static DataTable tbinfo = new DataTable();
        public override void Run()
        {
            Namespace = "ZCCOBCTDTT2";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    JalroTra.ExMessageBox.Show(145,SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Shut down only when not hosted in the process named ZalnoVel; inside it,
                    // just return and leave the host running.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                parameter = CommandInfo["parameter"].ToString();
                // The parameter column needs at least two ';'-separated parts, for example "A;B"
                // gives Kieu_xem "A" and Trang_thai "B". With only one part, a[1] throws and the
                // catch below logs it.
                string[] a = parameter.Split(';');
                Kieu_xem = a[0];
                Trang_thai = a[1];
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");                
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // ShowDialog blocks here, so the shutdown check below runs only once the search
                // form has really closed.
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridVouchers(bool isFirstLoad, object StartDate, string filter, bool KindReport)
        {
            try
            {
                DataTable temp;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure gets its arguments in the order written in this Exec text, not
                    // the order the parameters are added below.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @DenNgay, @Kieu_xem, @Trang_thai, @Filter";
                    // A date is sent as eight digits in yyyyMMdd order. A value whose text is
                    // empty is sent as an empty string.
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString())
                                                                             ? ""
                                                                             : string.Format("{0:yyyyMMdd}",
                                                                                             (DateTime)StartDate);
                    cmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@Kieu_xem", SqlDbType.NVarChar).Value = Kieu_xem;
                    cmd.Parameters.Add("@Trang_thai", SqlDbType.NVarChar).Value = Trang_thai;
                    dsReport = SysObj.ExcuteReader(cmd);

                    dsReport.Tables[0].TableName = "tbDetail";
                    // The grid works on this copy, while dsReport keeps its own tbDetail for F7 to
                    // filter and preview.
                    temp = dsReport.Tables["tbDetail"].Copy();
                    dsReport.Tables.Add(tbinfo.Copy());

                    // The value is passed to ReportManager on F7; until the first load it is -1.
                    KindStyleReport = KindReport ? 1 : 2;

                    // The columns come from GetTableShow, and the rows come from temp's default
                    // view.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, temp.DefaultView, GetTableShow());

                    // These handlers are attached only here, so later refreshes reuse the same
                    // wired-up grid.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.SetRowColorByTag("tag", "0");
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    // This refresh path reuses cmd and oBrowse from the first load and overwrites
                    // only the parameter values.
                    cmd.Parameters["@DenNgay"].Value = string.IsNullOrEmpty(Convert.ToString(StartDate))? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@Filter"].Value = filter;
                    KindStyleReport = KindReport ? 1 : 2;
                    cmd.Parameters["@Kieu_xem"].Value = Kieu_xem;
                    cmd.Parameters["@Trang_thai"].Value = Trang_thai;
                    string tableShow = GetTableShow();

                    dsReport = SysObj.ExcuteReader(cmd);
                    dsReport.Tables[0].TableName = "tbDetail";
                    temp = dsReport.Tables["tbDetail"].Copy();
                    dsReport.Tables.Add(tbinfo.Copy());
                    // The old layouts are cleared before the new one is added, so the new layout
                    // becomes FieldLayouts[0], which is the one read further down.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout CustomLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, temp);
                    oBrowse.DataGrid.FieldLayouts.Add(CustomLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = temp.DefaultView;

                    // Stale summary definitions are dropped before UpdateSumaryFields rebuilds the
                    // sums for the new rows.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZCCOBCTDTT2_1" ;
                    // Blocks until the browse closes. The flag is set before _frmSearch.Close() so
                    // that the Closing handler lets that close go through.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            // While the browse is open, closing the search form only hides it, so the same
            // instance stays alive for CTRL_R refreshes. Each CTRL_L adds another handler of this
            // same kind.
            _frmSearch.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmSearch.GetFilter();
            bool isDetail = true;
            // A value of "1" makes KindReport false, which gives KindStyleReport 2. Any other
            // value gives 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                isDetail = false;

            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, filter, isDetail);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpMng = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);          
            // DSCopyWithFilter runs before Preview and ResetFilter runs after it, both on
            // tbDetail, so the next preview starts from reset data.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rpMng.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static string GetTableShow()
        {
            // M_LAN "V" picks vbrowse1, and any other value picks ebrowse1.
            string tableShow = M_LAN == "V" ? CommandInfo["vbrowse1"].ToString() : CommandInfo["ebrowse1"].ToString();

            return tableShow;
        }
    }
}
