/*
 * Runs a grouped report whose settings come from a command row: Run loads that row, adds the
 * tbInfo header table and opens the FrmLoc filter dialog. CallGridVouchers runs the first stored
 * procedure and stores its result as tbDetail in the shared DataSourceReport. A first call with
 * isFirstLoad true builds the browse window and wires its keys; later calls with false, as from
 * Ctrl+R, reuse that window. In the browse, F5 opens a per-row detail from the second procedure,
 * F7 previews the report from the filtered rows plus computed totals, and Ctrl+L shows the filter
 * form again. All of this shares static state (CommandInfo, KindStyleReport, _frmSearch, oBrowse
 * and the group fields), so Run must finish its setup before any other member is used.
 */
namespace FXBCKHTH4
{
    using System;
    using System.Linq;
    using System.Windows;
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;
    using SmReport;
    using System.Data;
    using System.Data.SqlClient;
    using SmErrorLib;

    /// <summary>
    /// Every member except Run is static, so one report session's state is held in class fields and
    /// read by the key handlers.
    /// </summary>
    class StartUp : StartupBase
    {
        #region Khai bao bien toan cuc

        /// <summary>
        /// Holds tbInfo, created once in Run, and tbDetail, which is replaced on each load; F7
        /// passes the whole set to the report.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until CallGridVouchers sets 1 or 2; GetTableShow and GetTableDetailShow match
        /// no case for -1 and return an empty column list.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;            // Option ma_nt.
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false while the main browse is open, which makes the filter form's Closing handler
        /// hide the form instead of closing it.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        public static DateTime M_NGAY_KY1;                        // Ngay ky 1
        public static string nhom = "1";
        public static string thoi_kh_ck = "1";
        public static string het_kh_ck = "1";
        public static string ma_bpcc = "";
        public static string tk_cp = "";

        /// <summary>
        /// CommandInfo0 keeps the row for Menu_Id, while CommandInfo may be swapped for the
        /// menu_copy row; every later setting is read from CommandInfo.
        /// </summary>
        private static DataRow CommandInfo, CommandInfo0;
        private static SqlCommand cmd;

        #region parameters
        /// <summary>
        /// The command's "parameter" text split on ';', so "a;b" becomes two entries.
        /// </summary>
        public static string[] Parameter = null;
        // Danh sách các tên của filter hiển thị trên màn hình:
        public static string[] g_list = null;

        #endregion

        #endregion

        public override void Run()
        {
            StartUp.Namespace = "FXBCKHTH4";

            try
            {
                // Both fields first hold the row for Menu_Id.
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(StartUp.SysObj, Menu_Id);

                string m_CopyId = CommandInfo["menu_copy"].ToString().Trim();
                // A non-empty menu_copy redirects all settings (procedures, browse columns, report
                // file, titles) to the command with that id.
                if (m_CopyId != "")
                {
                    CommandInfo = SysFunc.GetCommandInfo(StartUp.SysObj, m_CopyId);
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(80, StartUp.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The application is shut down only when it is not running inside ZalnoVel.
                    // Inside that host it just returns.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ngay_ct0 = (DateTime)StartUp.SysObj.GetSysVar("M_NGAY_KY1");

                // Requires a "parameter" column on the command row; an empty value yields one
                // empty entry.
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');

                // The report header F7 fills, in this column order; it stays in DataSourceReport
                // beside tbDetail.
                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("Ky1");
                tbInfo.Columns.Add("Ky2");
                tbInfo.Columns.Add("t_nguyen_gia", typeof(decimal));
                tbInfo.Columns.Add("t_gt_kh_ky", typeof(decimal));
                tbInfo.Columns.Add("t_gt_da_kh", typeof(decimal));
                tbInfo.Columns.Add("t_gt_da_kh1", typeof(decimal));
                tbInfo.Columns.Add("t_gt_cl", typeof(decimal));
                DataSourceReport.Tables.Add(tbInfo);

                // ShowDialog blocks Run until the form really closes, which happens at the end of
                // the first CallGridVouchers after the browse is closed.
                _frmSearch = new FrmLoc();
                browseClosed = false;
                // "V" picks the bar caption, any other language picks bar2.
                _frmSearch.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// nam, ky1 and ky2 are bound to int parameters, so refreshes that pass text-box strings
        /// rely on the provider converting them; KindReport true selects style 1, false selects
        /// style 2.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object nam, object ky1, object ky2, string filter, bool KindReport)
        {
            try
            {
                // gọi prc để lấy vài ghi đầu tiên hiển thị.
                cmd = new SqlCommand();
                // store_proc holds procedure names separated by '|': part 0 runs here for the
                // summary and part 1 in F5 for the detail, with arguments in the order listed in
                // this text.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky1 , @ky2 , @ma_bpcc, @tk_cp , @Nhom, @Thoi_kh_ck,@Het_kh_ck, @advance";

                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = ma_bpcc;
                cmd.Parameters.Add("@tk_cp", SqlDbType.VarChar).Value = tk_cp;
                cmd.Parameters.Add("@Nhom", SqlDbType.VarChar).Value = nhom;
                cmd.Parameters.Add("@Thoi_kh_ck", SqlDbType.VarChar).Value = thoi_kh_ck;
                cmd.Parameters.Add("@Het_kh_ck", SqlDbType.VarChar).Value = het_kh_ck;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

               // Set before GetTableShow so the column list matches the style, and kept for F5 and
               // F7, which read it later.
               KindStyleReport = KindReport ? 1 : 2;
               

                DataTable dt;
                String tbShow = GetTableShow(KindStyleReport);
                if (isFirstLoad)
                {

                    // The table is removed from the returned set because a DataTable can belong to
                    // only one DataSet, and it is about to be added to DataSourceReport.
                    DataSet ds = StartUp.SysObj.ExcuteReader(cmd);
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);

                    // Handlers are attached only here, on first load, so each key is wired once
                    // for the browse window.
                    oBrowse = new FormBrowse(StartUp.SysObj, dt.DefaultView, tbShow);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);


                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                }
                else
                {
                    // Xóa bảng detail cũ:
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    DataSet ds = StartUp.SysObj.ExcuteReader(cmd);
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    // The layout is rebuilt from the new table and the current column list because
                    // switching between styles 1 and 2 changes the columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var v = SysFunc.CreateFieldLayout(StartUp.SysObj, oBrowse.DataGrid as BasicGridView, tbShow, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(v);
                    SysFunc.CreateSumFieldList(StartUp.SysObj, oBrowse.DataGrid as BasicGridView, tbShow);
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // The earlier tbDetail was removed above; adding a second table with the same
                    // name would throw.
                    DataSourceReport.Tables.Add(dt);
                    // Existing summary definitions are cleared before UpdateSumaryFields so totals
                    // are not added on top of the previous ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    
                   
                    oBrowse.SetActiveRecord();
                   
                }

                // On first load this blocks until the user closes the browse; setting browseClosed
                // first lets the filter form's Closing handler allow the close that ends Run's
                // dialog.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FXBCKHTH4_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception e)
            {
               ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Shows the filter form again in refresh mode; focus on txtnam is queued at Background
        /// priority so it runs after the form becomes visible.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmSearch.txtnam.Focus();

            }), System.Windows.Threading.DispatcherPriority.Background);
            // A new handler is attached on every Ctrl+L press.
            _frmSearch.Closing += (ss, ee) =>
            {
                // While the browse window is open, closing is cancelled and the form only hidden,
                // because later refreshes and previews still read txtnam, txtky1, txtky2 and
                // GetFilter from this same instance.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Opens a detail browse for the selected summary row using the second stored procedure.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // No selection, or a group or summary record, does nothing.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;

                var rcDetail = oBrowse.ActiveRecord as DataRecord;
                var drDetail = rcDetail.DataItem as DataRowView;
                // Rows whose ftag is "0" have no detail and are skipped.
                if (drDetail["ftag"].ToString().Equals("0"))
                    return;
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @nam , @ky1 , @ky2 , @so_the_cc , @advance";

                // Period and filter values are read from the filter form's current text, not from
                // the arguments of the last load.
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = _frmSearch.txtnam.Text;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = _frmSearch.txtky1.Text;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = _frmSearch.txtky2.Text;
                cmd.Parameters.Add("@so_the_cc", SqlDbType.Char).Value = drDetail["so_the_cc"].ToString();

                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();
                // Columns come from the part after '|' in the browse field for the current style.
                var _formDetail = new FormBrowse(StartUp.SysObj, StartUp.SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTableDetailShow(KindStyleReport));

                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.ToString().Equals("V") ? "TSCD: " : "fixed T&amp;Ss : ") + drDetail["so_the_cc"].ToString();

                // The total row is added at Background priority, after the window has built its
                // layout; with option M_IP_TIEN set to "N0", for example, the format becomes
                // "{0:N0}".
                _formDetail.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    _formDetail.AddTotalSummary(new string[] { "nguyen_gia1", "gt_kh_ky", "gt_da_kh1", "gt_cl1" }, "{0:" + StartUp.SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                }));
                _formDetail.frmBrw.LanguageID = "FXBCKHTH4_2";
                _formDetail.ShowDialog();
            }
            catch (Exception er)
            {
                ErrorLog.CatchMessage(er);
            }
        }

        /// <summary>
        /// Refreshes the main grid with the filter form's current values; a cbMauBaoCao2 value of
        /// "1" gives style 2, and any other value gives style 1.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool format = true;

            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                format = false;

            CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky1.Text, _frmSearch.txtky2.Text, _frmSearch.GetFilter(), format);
        }

        /// <summary>
        /// Previews the report: it copies only the rows the grid's filter shows into tbDetail,
        /// rebuilds the single tbInfo row, previews, then resets the filter.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager report = new ReportManager(StartUp.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            decimal nguyen_gia = 0;
            decimal gt_da_kh = 0;
            decimal gt_da_kh1 = 0;
            decimal gt_cl = 0;
            decimal gt_kh_ky = 0;

            // tbInfo always ends with exactly one row, so the report header never shows stale
            // totals.
            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            // Compute("Sum(...)") on an empty table returns DBNull, which Convert.ToDecimal cannot
            // convert, so with no rows all totals stay 0.
            if (DataSourceReport.Tables["tbDetail"].Rows.Count > 0)
            {
                nguyen_gia = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", ""));
                gt_da_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", ""));
                gt_da_kh1 = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh1)", ""));
                gt_cl = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", ""));
                gt_kh_ky = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_kh_ky)", ""));
            }

            // Values follow tbInfo's column order; a one-character period is zero-padded, so "3"
            // becomes "03" while "12" is unchanged.
            DataSourceReport.Tables["tbInfo"].Rows.Add(
                                 _frmSearch.txtnam.Text,
                                 _frmSearch.txtky1.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky1.Text : _frmSearch.txtky1.Text,
                                 _frmSearch.txtky2.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky2.Text : _frmSearch.txtky2.Text,
                                 nguyen_gia,
                                 gt_kh_ky,
                                 gt_da_kh,
                                 gt_da_kh1,
                                 gt_cl
                                 );

            report.Preview(DataSourceReport);

            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Builds the main grid column list: it picks the V or E browse field for the style, takes
        /// the part before '|', marks other groups' columns and adds the total label to the highest
        /// selected group.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tbDetail = string.Empty;

            string ngonngu = SysObj.GetOption("M_LAN").ToString().ToUpper();
            if (ngonngu.Equals("V"))
            {
                switch (KindReport)
                {
                    case 1:
                        tbDetail = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                        break;
                    case 2:
                        tbDetail = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                        break;
                }

            }
            else
            {
                switch (KindReport)
                {
                    case 1:
                        tbDetail = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                        break;
                    case 2:
                        tbDetail = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                        break;
                }
            }
            string tc = ":S=Tổng cộng&HC";
            if (StartUp.M_LAN != "V") tc = ":S=Total&HC";

            // For example, with nhom "1;3" and g_list {"1","2","3"}, only group "2" is unselected,
            // so ma_bpcc, ten_bpcc and ten_bpcc2 each get ":IV" appended.
            var allCols = tbDetail.Split(';');
            string[] nhoms = nhom.Split(';');
            // Requires g_list to be set before the first load.
            var colsNhoms = g_list.Where(x => !nhoms.Any(a => a == x)).ToArray();
            for (int i = 0; i < colsNhoms.Length; i++)
            {
                string arg = colsNhoms[i];
                for (int j = 0; j < allCols.Length; j++)
                {
                    string col = allCols[j];
                    var arr = col.Split(':');
                    var name = arr[0];
                    if (IsTrue(arg, name))
                        col += ":IV";
                    allCols[j] = col;
                }
            }
            // The largest code as a string; continuing the example, "3" is chosen, so nh_cc gets
            // the suffix tc while ten_nh_cc does not, because names starting with "ten" are
            // skipped.
            string nhtc = nhoms.Max();
            return tbDetail = string.Join(";", allCols.Select(x => x.StartsWith("ten", StringComparison.OrdinalIgnoreCase) ? x : IsTrue(nhtc, x.Split(':')[0]) ? x + tc : x).ToArray());
        }

        /// <summary>
        /// Returns the part after '|' of the same browse field that GetTableShow uses; that part is
        /// the column list for the F5 detail.
        /// </summary>
        public static string GetTableDetailShow(int KindReport)
        {
            string tbDetail = string.Empty;

            string ngonngu = StartUp.M_LAN.ToUpper();
            if (ngonngu.Equals("V"))
            {
                switch (KindReport)
                {
                    case 1:
                        tbDetail = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                        break;
                    case 2:
                        tbDetail = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                        break;
                }

            }
            else
            {
                switch (KindReport)
                {
                    case 1:
                        tbDetail = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                        break;
                    case 2:
                        tbDetail = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                        break;
                }
            }
            return tbDetail;   
        }

        /// <summary>
        /// Maps group codes "1" to "7" to three column names each; for example ("4", "ten_tk_cp")
        /// is true and ("4", "ma_bpcc") is false.
        /// </summary>
        static bool IsTrue(string nhom, string name)
        {
            if (nhom == "1")
            {
                if (name == "loai_cc" || name == "ten_loai" || name == "ten_loai2")
                    return true;
            }
            if (nhom == "2")
            {
                if (name == "ma_bpcc" || name == "ten_bpcc" || name == "ten_bpcc2")
                    return true;
            }
            if (nhom == "3")
            {
                if (name == "nh_cc" || name == "ten_nh_cc" || name == "ten_nh_cc2")
                    return true;
            }
            if (nhom == "4")
            {
                if (name == "tk_cp" || name == "ten_tk_cp" || name == "ten_tk_cp2")
                    return true;
            }
            if (nhom == "5")
            {
                if (name == "nh_cc1" || name == "ten_nh1" || name == "ten_nh21")
                    return true;
            }
            if (nhom == "6")
            {
                if (name == "nh_cc2" || name == "ten_nh2" || name == "ten_nh22")
                    return true;
            }
            if (nhom == "7")
            {
                if (name == "nh_cc3" || name == "ten_nh3" || name == "ten_nh23")
                    return true;
            }

            // Any other code, or a name outside that code's three, gives false.
            return false;
        }
    }
}
