/*
 * Reads the command settings for the current menu entry, shows the filter dialog, and fills a
 * browse grid from the stored procedure named in those settings. When the filter is confirmed,
 * FrmLoc calls CallGridVouchers, which runs that procedure with the dates, the day count and a
 * condition string and loads the first result set as tbDetail. All state lives in static fields
 * shared across calls: the first call builds the grid and shows it modally, and later calls from
 * CTRL_R refill the same grid. CTRL_L brings the filter form back, and F7 previews a report from
 * DataSourceReport, which holds tbInfo and tbDetail.
 */
using System;
using System.Data.SqlClient;
using SmErrorLib;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors;
using SmReport;

namespace Apttbk3
{
    internal class StartUp : StartupBase
    {
        #region ======== var ============
        /// <summary>
        /// Created in Run and reused for the whole session; CallGridVouchers and the key handlers
        /// read its current field values.
        /// </summary>
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Settings row for Menu_Id, supplying the store_proc, parameter, bar/bar2, Vbrowse1/2,
        /// Ebrowse1/2 and rep_file columns used below.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Report data set: FrmLoc clears it and adds tbInfo, and CallGridVouchers adds tbDetail;
        /// F7 hands the whole set to the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable DtGroupInfo = null;

        /// <summary>
        /// Set to 1 when KindReport is true and to 2 otherwise, and -1 before the first load; it
        /// picks both the column layout in GetTableShow and the report passed to ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;

        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        private static SqlCommand cmd;
        private static DataTable tbDetail;
        #endregion


        public override void Run()
        {
            Namespace = "Apttbk3";

            // A null row means the menu has no usable command, so the branch below shows a message
            // instead of opening the filter form.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(1175, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Shutdown is skipped when running inside the process with this name, so that host
                // application keeps running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                StartupBase.M_LAN = SysObj.GetOption("M_LAN").ToString();
                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the filter form closes; CallGridVouchers closes it after the browse
                // dialog returns, and then the application shuts down.
                _frmSearch.ShowDialog();

                Application.Current.Shutdown();
            }
            
        }


        public static void CallGridVouchers(bool isFirstLoad, object Ngay_ct1, object Ngay_ct2,object Ngay_ct_ptt, int So_ngay,  string Condition,bool KindReport)
        {
            try
            {
                // Set before either branch so GetTableShow below uses the style chosen for this
                // call.
                KindStyleReport = KindReport ? 1 : 2;

                cmd = new SqlCommand();
                // Only the procedure name is concatenated from settings; every value is sent as a
                // typed parameter.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @cttt, @ngay_ct1,@ngay_ct2,@ngay_ct_ptt, @so_ngay, @Detail";

                cmd.Parameters.Add("@cttt", SqlDbType.VarChar).Value = CommandInfo["parameter"].ToString();
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                cmd.Parameters.Add("@Ngay_ct_ptt", SqlDbType.SmallDateTime).Value = Ngay_ct_ptt;
                cmd.Parameters.Add("@so_ngay", SqlDbType.Int).Value = So_ngay;

                // Receives the WHERE-style text built by FrmLoc, for example "1=1 AND tk LIKE
                // '131%' and ma_nt = '...'".
                cmd.Parameters.Add("@Detail", SqlDbType.NVarChar).Value = Condition;
                tbDetail = new DataTable();
                // Only the first result set is used; Copy detaches it from the returned DataSet,
                // and the table created on the line above is replaced.
                tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                tbDetail.TableName = "tbDetail";
                string BrowseTitle;
                if (isFirstLoad)
                {
                    // On first load the data set gets a copy, so the grid's view and the report
                    // table are separate instances; on refresh the same instance is added to both.
                    DataSourceReport.Tables.Add(tbDetail.Copy());

                    KindStyleReport = KindReport ? 1 : 2;

                    // KindDetail 0 selects the first '|' part of the browse definition, whose
                    // captions come from the current day count.
                    oBrowse = new FormBrowse(StartupBase.SysObj, tbDetail.DefaultView, GetTableShow(KindStyleReport, 0, int.Parse(_frmSearch.TxtSo_ngay.Value.ToString())));

                    // F7 previews the report, CTRL_R reloads with the current filter values, and
                    // CTRL_L reopens the filter form.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V")? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // The title gets the report date in dd-MM-yyyy, with a Vietnamese or English
                    // label depending on M_LAN.
                    oBrowse.frmBrw.Title = oBrowse.frmBrw.Title + SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? ", ngay bao cao: " : ", report date: ") + _frmSearch.TxtNgay_ptt.dValue.ToString("dd-MM-yyyy");

                    oBrowse.SetRowColorByTag("tag","0");
                }
                else
                {
                    // Removing the old table first keeps the Tables.Add below from failing on a
                    // duplicate "tbDetail" name.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    BrowseTitle = GetTableShow(KindStyleReport, 0, int.Parse(_frmSearch.TxtSo_ngay.Value.ToString()));
                    // The layout is rebuilt because a new style or day count changes the columns
                    // and their captions.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout fll = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, BrowseTitle, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fll);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, BrowseTitle);

                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail);
                    // The old summary definitions are cleared so UpdateSumaryFields builds totals
                    // for the new layout only.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                // Only the first load shows the browse, modally; once it returns, the filter form
                // is closed, which lets Run continue.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Apttbk3_2";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged; the user sees no result and the method returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Clearing isFirstLoad makes the next OK in the filter form take the refresh branch of
        /// CallGridVouchers.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;

            _frmSearch.Visibility = System.Windows.Visibility.Visible;


            // Focus is set at Background priority so it runs after the form has become visible and
            // rendered.
            _frmSearch.Dispatcher.BeginInvoke((Action)(() =>
            {
              
                _frmSearch.TxtNgay_ptt.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Cancelling the close and hiding instead keeps the same form and its values for later
            // reloads.
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reloads with whatever the filter form currently holds, including the condition built at
        /// its last OK.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;
            CallGridVouchers(false, _frmSearch.TxtNgay_ct1.Value,
                _frmSearch.TxtNgay_ct2.Value,_frmSearch.TxtNgay_ptt.Value,
                int.Parse(_frmSearch.TxtSo_ngay.Value.ToString()), _frmSearch.condition, KindReport);
        }
        /// <summary>
        /// Picks the Vbrowse or Ebrowse definition by language and style, fills {0}–{3} with
        /// day-range captions, splits it on '|', and returns part 0 when KindDetail is 0 and part 1
        /// otherwise. With So_ngay 30 the captions are "30", "31 - 60", "61 - 90" and " &gt; 90".
        /// Any language other than "V" uses the E columns, a KindReport other than 1 or 2 returns
        /// an empty string, and a non-zero KindDetail needs a '|' in the definition.
        /// </summary>
        public static string GetTableShow(int KindReport,int KindDetail,int So_ngay)
        {
            string tableShow = string.Empty;

            var Lan = (SysObj.GetOption("M_LAN").ToString()).ToUpper();
            string[] MaCot = {So_ngay.ToString(), string.Format("{0} - {1}", So_ngay + 1, 2 * So_ngay), string.Format("{0} - {1}", 2 * So_ngay + 1, 3 * So_ngay),
                                       string.Format(" > {0}", 3 * So_ngay)};

            switch (Lan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] vttableshow1 = string.Format(CommandInfo["Vbrowse1"].ToString(), MaCot[0], MaCot[1], MaCot[2], MaCot[3]).Split('|');
                            if (KindDetail == 0)
                                tableShow = vttableshow1[0];
                            else
                                tableShow = vttableshow1[1];
                            break;
                        case 2:
                            string[] vttableshow2 = string.Format(CommandInfo["Vbrowse2"].ToString(), MaCot[0], MaCot[1], MaCot[2], MaCot[3]).Split('|');
                            if (KindDetail == 0)
                                tableShow = vttableshow2[0];
                            else
                                tableShow = vttableshow2[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] ettableshow1 = string.Format(CommandInfo["Ebrowse1"].ToString(), MaCot[0], MaCot[1], MaCot[2], MaCot[3]).Split('|');
                            if (KindDetail == 0)
                                tableShow = ettableshow1[0];
                            else
                                tableShow = ettableshow1[1];
                            break;
                        case 2:
                            string[] ettableshow2 = string.Format(CommandInfo["Ebrowse2"].ToString(), MaCot[0], MaCot[1], MaCot[2], MaCot[3]).Split('|');
                            if (KindDetail == 0)
                                tableShow = ettableshow2[0];
                            else
                                tableShow = ettableshow2[1];
                            break;
                    }
                    break;
            }

            return tableShow;
        }


        /// <summary>
        /// Opens the report named in rep_file with the current style, then passes the grid and
        /// DataSourceReport to DSCopyWithFilter for tbDetail.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager frmReview = new ReportManager (StartupBase.SysObj, CommandInfo["rep_file"].ToString() ,KindStyleReport);

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            // The preview is limited to rows whose tag is 1; ResetFilter is called once Preview
            // returns.
            DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "tag = 1";
            frmReview.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}
