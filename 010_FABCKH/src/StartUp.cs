/*
 * Runs a two-level fixed-asset report. Run loads the command row for the menu and opens the FrmLoc
 * search dialog. CallGridVouchers runs the first stored procedure and shows the summary grid. Keys
 * on that grid drive the rest: F5 opens one asset's detail from the second procedure, CTRL_R
 * reloads with the search form's current values, CTRL_L shows the search form again, and F7 fills
 * tbInfo totals and previews the report. All state is static and shared (CommandInfo, cmd,
 * oBrowse, the search form and DataSourceReport), so Run must come before any other call.
 */
namespace FABCKH {
    using System;
    using System.Data;
    using System.Windows;
    using System.Data.SqlClient;
    using LorlaNor;
    using SmErrorLib;
    using JalroTra;
    using SmReport;
    using Infragistics.Windows.DataPresenter;
    using LorlaNor.SM.FormBrowse;
    internal class StartUp:StartupBase {
        /// <summary>
        /// Holds tbDetail, the current grid table, and tbInfo, the single header row that F7 hands
        /// to the report preview along with it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first load, then becomes 1 or 2 and picks the browse column set and
        /// report layout. With -1, GetTableShow returns an empty string.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string nhom = "1" ;
        public static string thoi_kh_ck = "1";
        public static string het_kh_ck = "1";
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Set in Run by splitting the parameter column on ';'. An empty column gives one empty
        /// string, not an empty array.
        /// </summary>
        public static string[] Parameter = null;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// CommandInfo0 keeps the launched menu's row. CommandInfo is replaced by the menu_copy row
        /// when one is named, so every later lookup (store_proc, browse columns, rep_file, titles)
        /// reads the copy.
        /// </summary>
        private static DataRow CommandInfo, CommandInfo0;
        /// <summary>
        /// Built on the first load and reused on reloads, where only the parameter values change.
        /// </summary>
        private static SqlCommand cmd;

        public override void Run() {
            JalroTra.StartupBase.Namespace = "FABCKH";
            try {
                CommandInfo = CommandInfo0 = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                string _menu_copy = CommandInfo["menu_copy"].ToString().Trim();
                // A non-empty menu_copy makes another menu's command definition drive the whole
                // report.
                if (_menu_copy != "") {
                    CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, _menu_copy);
                }
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
                // Without a command row nothing else can work, so the user is told and Run stops
                // here.
                if (CommandInfo == null) {
                    ExMessageBox.Show(80, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Inside the ZalnoVel host the application must keep running, so only a
                    // standalone process is shut down.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');
                _frmSearch = new FrmLoc();
                // Language V takes the title from column bar, and any other language takes it from
                // bar2.
                _frmSearch.Title = StartupBase.M_LAN.ToString().Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // ShowDialog blocks until the search form is closed, which CallGridVouchers does
                // after its own grid dialog returns.
                _frmSearch.ShowDialog();
            } catch (Exception ex) {
                // Any exception, including one raised while the dialog is open, is passed to
                // ErrorLog.CatchMessage and ends Run.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// On isFirstLoad it builds the shared command, creates the grid, wires its keys and shows
        /// it modally. Otherwise it reuses cmd with new values and swaps the grid source.
        /// KindReport true means layout 1 and false means layout 2, but only the first load reads
        /// it; reloads keep KindStyleReport as it was.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad , object nam, object ky1, object ky2, string filter, bool KindReport) {
            try {
                if (isFirstLoad) {
                    cmd = new SqlCommand();
                    // Only the first '|' segment of store_proc is run here. For example, 'a|b'
                    // runs a for the summary and b for F5.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky1 , @ky2, @Thoi_kh_ck, @Het_kh_ck, @advance";
                    // nam, ky1 and ky2 arrive as objects (text from the form on reload) and are
                    // converted to int when the command executes. Non-numeric text fails there and
                    // is logged.
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                    cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                    cmd.Parameters.Add("@Thoi_kh_ck", SqlDbType.VarChar).Value = thoi_kh_ck;
                    cmd.Parameters.Add("@Het_kh_ck", SqlDbType.VarChar).Value = het_kh_ck;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;
                    // Copy gives a table with no owning DataSet, which DataSourceReport.Tables.Add
                    // requires.
                    DataTable tb = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tb.TableName = "tbDetail";
                    // A second first-load call would throw here, because tbDetail is already
                    // present.
                    DataSourceReport.Tables.Add(tb);

                    KindStyleReport = KindReport ? 1 : 2;
                    oBrowse = new FormBrowse(SysObj, tb.DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    // CTRL_L is wired through the CTRL_R delegate type, which accepts
                    // oBrowse_CTRL_L because the signatures match.
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = StartupBase.M_LAN.ToString().Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Rows with ftag "0" are coloured apart. F5 ignores these same rows, and F7
                    // totals only ftag = 1.
                    oBrowse.SetRowColorByTag("ftag","0");
                } else {
                    // The old table is removed first, because the data set cannot hold two tables
                    // named tbDetail.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@ky1"].Value = ky1;
                    cmd.Parameters["@ky2"].Value = ky2;
                    cmd.Parameters["@Thoi_kh_ck"].Value = thoi_kh_ck;
                    cmd.Parameters["@Het_kh_ck"].Value = het_kh_ck;
                    cmd.Parameters["@advance"].Value = filter;
                    DataTable tb = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tb.TableName = "tbDetail";
                    // Rebinding to the new table's view replaces the rows shown. The grid, its
                    // handlers and its column layout stay as they were.
                    oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
                    DataSourceReport.Tables.Add(tb);
                    oBrowse.SetActiveRecord();
                }
                // oBrowse.ShowDialog blocks until the grid closes, and only then is the search
                // form closed. If CTRL_L has run, its Closing handler cancels that close and just
                // hides the form.
                if (isFirstLoad) {
                    //  gọi giao diện nhìn thấy đầu tiên
                    oBrowse.frmBrw.LanguageID  = "FABCKH_1"; oBrowse.ShowDialog(); _frmSearch.Close();
                } 
            } catch (Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// It does nothing when there is no current row, when the row is not a data row such as a
        /// group header, or when its ftag is "0". Year and periods are read again from the search
        /// form, not from cmd, so they follow the form's current text.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e) {
            try {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;
                DataRecord activeRecord = oBrowse.ActiveRecord;
                DataRowView dtrV = activeRecord.DataItem as DataRowView;
                if (dtrV["ftag"].ToString().Equals("0")) return;
                SqlCommand detailCmd = new SqlCommand();
                // A store_proc value with no '|' has no second segment, so indexing [1] throws and
                // the error is only logged.
                detailCmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @nam , @ky1 , @ky2 , @so_the_ts , @advance";
                detailCmd.Parameters.Add("@nam", SqlDbType.Int).Value = _frmSearch.txtnam.Text;
                detailCmd.Parameters.Add("@ky1", SqlDbType.Int).Value = _frmSearch.txtky1.Text;
                detailCmd.Parameters.Add("@ky2", SqlDbType.Int).Value = _frmSearch.txtky2.Text;
                detailCmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = dtrV["so_the_ts"].ToString();
                detailCmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();
                // The detail grid pairs the detail procedure with the second '|' segment of the
                // browse columns chosen by KindStyleReport.
                var _formDetail = new FormBrowse(SysObj, SysObj.ExcuteReader(detailCmd).Tables[0].DefaultView, GetTableDetailShow(KindStyleReport));
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (StartupBase.M_LAN.ToString().Equals("V") ? "TSCD: " : "fixed assets : ") + dtrV["so_the_ts"].ToString();
                // The totals are queued at Background priority, so they run once ShowDialog is
                // pumping messages and higher-priority work is done. The format comes from option
                // M_IP_TIEN; for example, an option value of N0 gives {0:N0}.
                _formDetail.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                    _formDetail.AddTotalSummary(new string[] { "nguyen_gia1", "gt_kh_ky", "gt_da_kh1", "gt_cl1" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                }));
                _formDetail.frmBrw.LanguageID = "FABCKH_2";
                _formDetail.ShowDialog();
            } catch (Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The combo value "1" means layout 2 and anything else means layout 1, matching how the
        /// first load is asked for. All values are read from the search form at the moment of the
        /// key press.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e) {
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;
            CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky1.Text, _frmSearch.txtky2.Text, _frmSearch.GetFilter(), KindReport);
        }
        /// <summary>
        /// This shows the same search form instance again over the grid. Its Closing handler
        /// cancels the close and hides the form, so its fields stay readable by CTRL_R, F5 and F7.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e) {
            _frmSearch.IsFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtnam.Focus();
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss,ee) => {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }
        /// <summary>
        /// Builds tbInfo as one row on each press and previews it together with tbDetail. The
        /// periods are padded to two digits, so ky1 "3" becomes "03" while "12" stays "12".
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e) {
            ReportManager rpManager = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            oBrowse.frmBrw.oBrowse.CopyDataWithoutFilter(ref DataSourceReport, "tbDetail");
            decimal tsum_nguyen_gia = 0;
            decimal tsum_gt_da_kh = 0;
            decimal tsum_gt_cl = 0;
            decimal tsum_gt_kh_ky = 0;
            // Clearing first keeps tbInfo at exactly one row however often F7 is pressed.
            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            // Sum over no matching rows returns DBNull, which Convert.ToDecimal rejects; with no
            // rows having ftag = 1 the totals stay 0.
            if (DataSourceReport.Tables["tbDetail"].Select("ftag = 1").Length > 0) {
                tsum_nguyen_gia = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", "ftag = 1"));
                tsum_gt_da_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", "ftag = 1"));
                tsum_gt_cl = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", "ftag = 1"));
                tsum_gt_kh_ky = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_kh_ky)", "ftag = 1"));
            }
            // Values are added by position, so this order (year, two periods, nguyen_gia,
            // gt_kh_ky, gt_da_kh, gt_cl) must match tbInfo's column order.
            DataSourceReport.Tables["tbInfo"].Rows.Add(
                    _frmSearch.txtnam.Text,
                    _frmSearch.txtky1.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky1.Text : _frmSearch.txtky1.Text,
                    _frmSearch.txtky2.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky2.Text : _frmSearch.txtky2.Text,
                    tsum_nguyen_gia,
                    tsum_gt_kh_ky,
                    tsum_gt_da_kh,
                    tsum_gt_cl
            );
            rpManager.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Language V uses the V columns and any other language uses the E columns. KindReport 1 or
        /// 2 picks browse1 or browse2, and the first '|' segment is for the summary grid. The
        /// language is read from option M_LAN, while the detail version reads StartupBase.M_LAN.
        /// </summary>
        public static string GetTableShow(int KindReport)  {
            string result = string.Empty;
            string languageID = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (languageID) {
                case "V":
                    switch (KindReport) {
                        case 1:
                            result = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                            break;
                        case 2:
                            result = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                            break;
                    }
                    break;
                default:
                    switch (KindReport) {
                        case 1:
                            result = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                            break;
                        case 2:
                            result = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same choice as GetTableShow, but it returns the second '|' segment for the F5 detail
        /// grid. A column string without '|' throws, and the F5 handler logs that.
        /// </summary>
        public static string GetTableDetailShow(int KindReport) {
            string result = string.Empty;
            string languageID = StartupBase.M_LAN.ToUpper();
            switch (languageID) {
                case "V":
                    switch (KindReport) {
                        case 1:
                            result = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            result = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport) {
                        case 1:
                            result = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            result = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
            }
            return result;
        }
    }
}
