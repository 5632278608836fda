/*
 * Loads the command settings for the menu id and shows a search form as a modal dialog.
 * CallGridVouchers runs the command's stored procedure and copies its last result into a detail
 * table. It also builds a one-row totals table, keeps both in DataSourceReport and shows the
 * detail in a browse window. Within the browse, the CTRL_L handler shows the search form again,
 * CTRL_R reruns the query with its current values, and F7 previews a report from a copy of
 * DataSourceReport. All state is in static fields, so Run must set CommandInfo first, and a first
 * load must create cmd and oBrowse before any reload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Data;
using SmErrorLib;
using LorlaNor;
using System.Windows.Threading;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using JalroTra;
namespace ARTTBK2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// After each load this holds exactly two tables, tbDetail and tbTotal; reloads remove and
        /// re-add them under the same names.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false until the first-load browse dialog returns or fails; the Closing handler
        /// added in oBrowse_CTRL_L then lets the search form really close.
        /// </summary>
        static bool browseClosed;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static DataRow CommandInfo;
        /// <summary>
        /// Created on the first load and reused on reloads, where only parameter values change.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Holds -1 until the first load, then 1 when KindReport is true and 2 when false; F7
        /// passes it to ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;
        public override void Run()
        {
            Namespace = "ARTTBK2";
            try
            {
                // The row's bar, bar2, store_proc, rep_file and V/Ebrowse columns are read later
                // by the other methods.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                // Without command info nothing can be loaded. The application shuts down unless it
                // is running inside ZalnoVel.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(2560, SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                ///// Load context 
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                ///// 运行搜索栏窗体程序
                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the search form closes, which CallGridVouchers does after the
                // first-load browse returns.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, object EndDatePtt, string intt, string kieu_xem, string filter, bool KindReport)
        {
            try
            {
                KindStyleReport = KindReport ? 1 : 2;
                string tableShow = GetTableShow(KindStyleReport, kieu_xem);
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // Only the procedure name comes from CommandInfo; the six values are bound as
                    // parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Ngay_ct1 , @Ngay_ct2 ,@Ngay_ct2_ptt,@In_tt, @Kieu_xem, @cKey";
                    // An empty value is sent as an empty string. Anything else is cast to DateTime
                    // and written as four-digit year, month and day with no separators. A
                    // non-DateTime value throws here and is logged by the catch below.
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDatePtt);
                    cmd.Parameters.Add("@In_tt", SqlDbType.Char).Value = intt;
                    cmd.Parameters.Add("@Kieu_xem", SqlDbType.Char).Value = kieu_xem;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = filter;

                    var ds = SysObj.ExcuteReader(cmd);
                    // Only the last result set is used, copied so it no longer belongs to ds.
                    var maintable = ds.Tables[ds.Tables.Count - 1].Copy();
                    maintable.TableName = "tbDetail";
                    var totalTalbe = TotalOnTable(maintable);
                    totalTalbe.TableName = "tbTotal";
                    DataSourceReport.Tables.Add(maintable);
                    DataSourceReport.Tables.Add(totalTalbe);
                    // The browse is bound to the table's DefaultView, and tableShow chooses its
                    // column layout.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, maintable.DefaultView, tableShow);
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.SetRowColorByTag("tag", "0");
                }
                else
                {
                    // Reloads find parameters by name, so they depend on the first load having
                    // created cmd; without it this throws and the catch logs it.
                    cmd.Parameters["@Ngay_ct1"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@Ngay_ct2"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Ngay_ct2_ptt"].Value = string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDatePtt);
                    cmd.Parameters["@In_tt"].Value = intt;
                    cmd.Parameters["@Kieu_xem"].Value = kieu_xem;
                    cmd.Parameters["@cKey"].Value = filter;
                    var ds = SysObj.ExcuteReader(cmd);
                    // The old tables are removed first because a DataSet refuses a second table
                    // with the same name.
                    DataSourceReport.Tables.Remove("tbDetail");
                    DataSourceReport.Tables.Remove("tbTotal");
                    var maintable = ds.Tables[ds.Tables.Count - 1].Copy();
                    maintable.TableName = "tbDetail";
                    var totalTalbe = TotalOnTable(maintable);
                    totalTalbe.TableName = "tbTotal";
                    // The layout is rebuilt from tableShow because KindReport or kieu_xem may pick
                    // a different column set than the previous load.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var oFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, maintable);
                    oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);

                    oBrowse.DataGrid.DataSource = maintable.DefaultView;
                    DataSourceReport.Tables.Add(maintable);
                    DataSourceReport.Tables.Add(totalTalbe);
                    // Summaries of the old layout are dropped before UpdateSumaryFields runs on
                    // the rebound grid.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    
                    
                    oBrowse.SetActiveRecord();
                }
                // The title gets the report date from EndDatePtt as day-month-year, or nothing
                // when that value is empty.
                if (StartupBase.M_LAN.Equals("V"))
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString() + ", ngày báo cáo: " + (string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)EndDatePtt)));
                else
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString() + ", report date: " + (string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)EndDatePtt)));
                if (isFirstLoad)
                {
                    // Only the first load shows the browse; when it closes, browseClosed is set so
                    // the search form's Closing handler no longer cancels, and the search form is
                    // closed.
                    oBrowse.frmBrw.LanguageID = "ARTTBK2_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                // A failed first load also closes the search form, so Run's ShowDialog returns.
                if (isFirstLoad) { browseClosed = true; _frmSearch.Close(); }
            }
        }



        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the form has become visible.
            _frmSearch.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmSearch.txtKieuXem.Focus();
            }), DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form is hidden instead, so it can be shown again with
            // its values kept.
            _frmSearch.Closing +=  (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Copy then Clone gives an empty table with the detail schema. Its single row sums
        /// tien_hd, tien_dt and con_pt over rows whose ma_tt parses to 0. For example, rows (ma_tt
        /// 0, tien_hd 100), (0, 50) and (1, 30) give tien_hd 150. An empty detail table still
        /// yields one totals row, built from one blank row.
        /// </summary>
        static DataTable TotalOnTable(DataTable DetailTable)
        {
            var tongTable = DetailTable.Copy();
            var totalTable = tongTable.Clone();
            if (tongTable.Rows.Count == 0)
                tongTable.Rows.Add(tongTable.NewRow());
            totalTable.Rows.Add(totalTable.NewRow());
            foreach (DataRow dr in tongTable.Rows)
            {
                if (SysFunc.Parsedecimal(dr["ma_tt"]) == 0)
                {
                    totalTable.Rows[0]["tien_hd"] = SysFunc.Parsedecimal(totalTable.Rows[0]["tien_hd"]) + SysFunc.Parsedecimal(dr["tien_hd"]);
                    totalTable.Rows[0]["tien_dt"] = SysFunc.Parsedecimal(totalTable.Rows[0]["tien_dt"]) + SysFunc.Parsedecimal(dr["tien_dt"]);
                    totalTable.Rows[0]["con_pt"] = SysFunc.Parsedecimal(totalTable.Rows[0]["con_pt"]) + SysFunc.Parsedecimal(dr["con_pt"]);
                }
            }
            return totalTable;
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            // A report-style value of "1" means KindReport false, so KindStyleReport becomes 2;
            // any other value gives 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.txtNgayDuocTT.Value,
        _frmSearch.txtInHDdatattoan.Text.Trim(), _frmSearch.txtKieuXem.Text.Trim(), _frmSearch.GetFilter(), KindReport);
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The preview gets a copy, so a later reload that replaces the tables does not affect
            // it.
            var d = DataSourceReport.Copy();
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            oReport.Preview(d);
        }

        /// <summary>
        /// Language "V", in any case, picks the Vbrowse columns and anything else picks Ebrowse; a
        /// KindReport other than 1 or 2 leaves the result empty. kieu_xem "1" returns the part
        /// before the first '|' and "2" the part after it, so "a|b" gives "a" or "b". Any other
        /// kieu_xem returns the whole string. With no '|' present, "2" throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string GetTableShow(int KindReport, string kieu_xem)
        {
            string TableShow = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case (1):
                            TableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case (2):
                            TableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case (1):
                            TableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case (2):
                            TableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;

            }
            switch (kieu_xem)
            {
                case ("1"):
                    return TableShow.Split('|')[0];
                case ("2"):
                    return TableShow.Split('|')[1];
            }
            return TableShow;
        }
    }
}
