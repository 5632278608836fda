/*
 * Runs a fixed-asset summary screen. Run loads the menu's command settings and opens the FrmLoc
 * search dialog. CallGridVouchers then executes the configured stored procedure and shows the
 * result in a FormBrowse grid; on a later call with isFirstLoad false, such as from CTRL_R, it
 * rebinds that same grid. Grid hotkeys reopen the search form (CTRL_L), open a per-asset detail
 * grid (F5) and preview a printed report (F7). All state is static and shared by every handler, so
 * CommandInfo and _frmSearch must be set by Run, and oBrowse by a first-load CallGridVouchers
 * call, before any hotkey or reload is used.
 */
using System.Windows;
using JalroTra;
using System.Data;
using System;
using System.Data.SqlClient;
using System.Windows.Threading;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using System.Diagnostics;
using LorlaNor;
using SmErrorLib;
using SmReport;
using Infragistics.Windows.Editors;
using System.Linq;

namespace FABCKHTH4
{
    class StartUp : StartupBase
    {
        #region Declares

        /// <summary>
        /// Holds tbDetail, a copy of the grid result, and a copy of tbInfo; it is replaced on every
        /// reload.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Run adds the columns and this table itself stays empty; each load adds a copy of it to
        /// DataSourceReport, and F7 fills that copy with one row.
        /// </summary>
        public static DataTable tbInfo = new DataTable("tbInfo");
        /// <summary>
        /// Set in Run by a direct cast of the M_NGAY_KY1 system variable, so that variable must
        /// hold a DateTime.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false until the first-load browse dialog returns; the Closing handler added in
        /// oBrowse_CTRL_L lets the search form close only once it is true.
        /// </summary>
        private static bool browseClosed;
        static FormBrowse oBrowse;
        /// <summary>
        /// CommandInfo0 keeps the row for Menu_Id, while CommandInfo is replaced by the menu_copy
        /// row when one is named; all store_proc, browse and report settings are read from
        /// CommandInfo.
        /// </summary>
        static DataRow CommandInfo, CommandInfo0;
        static SqlCommand cmd;
        #endregion Declares

        public override void Run()
        {
            StartupBase.Namespace = "FABCKHTH4";
            try
            {
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                string menu_copy = CommandInfo["menu_copy"].ToString().Trim();
                if (menu_copy != "")
                {
                    CommandInfo = SysFunc.GetCommandInfo(SysObj, menu_copy);
                }

                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(80, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Inside a process named ZalnoVel the application is left running; otherwise
                    // it is shut down.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');

                // These columns match, in order, the values F7 passes to Rows.Add: year, the two
                // periods, then five decimal totals, so reordering either side breaks the mapping.
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("Ky1");
                tbInfo.Columns.Add("Ky2");
                tbInfo.Columns.Add("t_nguyen_gia", typeof(decimal));
                tbInfo.Columns.Add("t_gt_kh_ky", typeof(decimal));
                tbInfo.Columns.Add("t_gt_da_kh", typeof(decimal));
                tbInfo.Columns.Add("t_gt_da_kh1", typeof(decimal));
                tbInfo.Columns.Add("t_gt_cl", typeof(decimal));

                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = StartupBase.M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // ShowDialog blocks Run until the search form closes; CallGridVouchers closes it
                // after the first-load browse dialog returns.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// nhom holds one or more grouping codes separated by ';', each matching a case in IsTrue;
        /// it and the next four values are sent as parameters on every CallGridVouchers query.
        /// </summary>
        public static string nhom = "1";
        public static string thoi_kh_ck = "1";
        public static string het_kh_ck = "1";
        public static string ma_bpts = "";
        public static string tk_cp = "";
        /// <summary>
        /// Stays -1 until a first load sets it to 1 or 2; it picks the browse layout and the report
        /// variant passed to ReportManager.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// With isFirstLoad true, builds DataSourceReport and the browse window, then blocks in its
        /// dialog. With false, replaces DataSourceReport and rebinds the existing grid, so a first
        /// load must have happened. KindReport (true gives 1, false gives 2) is read only on first
        /// load.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object nam, object ky1, object ky2, string filter, bool KindReport)
        {
            try
            {
                cmd = new SqlCommand();
                // Only the first '|'-separated name in store_proc is used here; oBrowse_F5 runs
                // the second.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky1 , @ky2 , @ma_bpts, @tk_cp , @Nhom, @Thoi_kh_ck,@Het_kh_ck, @advance";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@tk_cp", SqlDbType.VarChar).Value = tk_cp;
                cmd.Parameters.Add("@Nhom", SqlDbType.VarChar).Value = nhom;
                cmd.Parameters.Add("@Thoi_kh_ck", SqlDbType.VarChar).Value = thoi_kh_ck;
                cmd.Parameters.Add("@Het_kh_ck", SqlDbType.VarChar).Value = het_kh_ck;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

                DataTable iDataTable;

                if (isFirstLoad)
                {
                    //tạo dữ liệu gốc luôn giữ nguyên
                    iDataTable = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    iDataTable.TableName = "tbDetail";
                    // DataSourceReport starts empty here, and adding a second table named tbDetail
                    // to the same DataSet would throw.
                    DataSourceReport.Tables.Add(iDataTable);
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    KindStyleReport = KindReport ? 1 : 2;
                    oBrowse = new FormBrowse(StartupBase.SysObj, iDataTable.DefaultView, GetTableShow(KindStyleReport));
                    // Hotkey handlers are attached only once, to the single browse instance that
                    // later reloads reuse.
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = StartupBase.M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly;
                }
                else
                {
                    // A fresh DataSet drops the previous tbDetail and tbInfo, so a later report
                    // sees only the new result.
                    DataSourceReport = new DataSet();
                    iDataTable = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    iDataTable.TableName = "tbDetail";
                    //thay đổi nguồn dữ liệu cũ
                    oBrowse.frmBrw.oBrowse.DataSource = iDataTable.DefaultView;
                    //tạo dữ liệu gốc luôn giữ nguyên
                    DataSourceReport.Tables.Add(iDataTable);
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    // Old summary definitions are removed before UpdateSumaryFields builds them
                    // for the new data source.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                if (isFirstLoad)
                {
                    ((Form)oBrowse.frmBrw).LanguageID = "FABCKHTH4_1";
                    // Blocks until the user closes the grid; browseClosed is set only afterwards,
                    // so _frmSearch.Close passes the Closing handler instead of hiding the form.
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
        
        /// <summary>
        /// Clears _frmSearch.isFirstLoad and shows the existing form again. The focus call is
        /// queued at background priority so it runs after the form becomes visible.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.txtnam.Focus();
            }), DispatcherPriority.Background);
            // While the browse window is open, closing is cancelled and the form is hidden, so the
            // same search form can be shown again.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Opens a read-only detail grid for the active asset; group or summary records and rows
        /// with ftag "0" are ignored. The query takes the year, periods and filter from the search
        /// form's current contents, not from the last load.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

                DataRecord row = oBrowse.ActiveRecord;
                DataRowView rowView = row.DataItem as DataRowView;
                if (rowView["ftag"].ToString().Equals("0")) return;
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @nam , @ky1 , @ky2 , @so_the_ts , @advance";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = _frmSearch.txtnam.Text;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = _frmSearch.txtky1.Text;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = _frmSearch.txtky2.Text;
                cmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = rowView["so_the_ts"].ToString();
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();
                FormBrowse _formDetail = new FormBrowse(StartupBase.SysObj, StartupBase.SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTableDetailShow(KindStyleReport));
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (StartupBase.M_LAN.ToString().Equals("V") ? "TSCD: " : "fixed assets : ") + rowView["so_the_ts"].ToString();
                // Totals are queued at background priority so they are added after the detail
                // window is set up; the format is built from the M_IP_TIEN option, e.g. "N0" gives
                // "{0:N0}".
                _formDetail.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    
                    _formDetail.AddTotalSummary(new string[] { "nguyen_gia1", "gt_kh_ky","gt_da_kh1", "gt_cl1" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                }));
                ((Form)_formDetail.frmBrw).LanguageID = "FABCKHTH4_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reloads the grid from the current search values; a cbMauBaoCao2 value of "1" passes
        /// KindReport false, and any other value passes true.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kind = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) kind = false;
            CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky1.Text, _frmSearch.txtky2.Text, _frmSearch.GetFilter(), kind);
        }
        /// <summary>
        /// Hands DSCopyWithFilter the grid and DataSourceReport by reference for tbDetail before
        /// summing, and calls ResetFilter on tbDetail after the preview.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager aReport = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            decimal nguyen_gia = 0;
            decimal gt_da_kh = 0;
            decimal gt_da_kh1 = 0;
            decimal gt_cl = 0;
            decimal gt_kh_ky = 0;
            // Clearing first keeps exactly one tbInfo row across repeated previews.
            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            // Compute over no rows returns DBNull, which Convert.ToDecimal cannot convert, so an
            // empty result keeps every total at zero.
            if (DataSourceReport.Tables["tbDetail"].Rows.Count > 0)
            {
                nguyen_gia = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", ""));
                gt_da_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", ""));
                gt_da_kh1 = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh1)", ""));
                gt_cl = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", ""));
                gt_kh_ky = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_kh_ky)", ""));
            }
            
            // One-character periods get a leading zero, e.g. "3" becomes "03" while "12" stays as
            // it is.
            DataSourceReport.Tables["tbInfo"].Rows.Add(
                    _frmSearch.txtnam.Text,
                    _frmSearch.txtky1.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky1.Text : _frmSearch.txtky1.Text,
                    _frmSearch.txtky2.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky2.Text : _frmSearch.txtky2.Text,
                    nguyen_gia, gt_kh_ky,
                    gt_da_kh, gt_da_kh1, gt_cl);
                    
            aReport.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
        public static string[] g_list = null;
        public static string[] Parameter = null;
        /// <summary>
        /// Picks Vbrowse or Ebrowse by the upper-cased M_LAN option and by KindReport, then takes
        /// the text before '|'; any kind other than 1 or 2 gives an empty spec. Columns are
        /// ';'-separated items named by the text before the first ':'.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string Arrange = string.Empty;
            string M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            Arrange = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                            break;
                        case 2:
                            Arrange = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            Arrange = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                            break;
                        case 2:
                            Arrange = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                            break;
                    }
                    break;
            }
            string tc = ":S=Tổng cộng" + "&HC"; if (StartupBase.M_LAN != "V") tc = ":S=Total" + "&HC";
            string[] a = Arrange.Split(';');
            string[] nhoms = nhom.Split(';');
            // g_list must be assigned first, because Where throws on null. Every column of a
            // listed group that nhom does not select gets ":IV". Example: g_list {"1","2","3"} and
            // nhom "1;2" give arr {"3"}, so nh_ts, ten_nh_ts and ten_nh_ts2 are marked.
            string[] arr = g_list.Where(x => !nhoms.Any(n => n == x)).ToArray();
            for (int j = 0; j < arr.Length; j++)
            {
                string x = arr[j];
                for (int i = 0; i < a.Length; i++)
                {
                    string name = a[i];
                    var item = name.Split(':');
                    var c = item[0];
                    if (IsTrue(x, c)) name += ":IV";
                    a[i] = name;
                }
            }
            // Max compares the selected codes as strings, e.g. "1;3" gives "3". That group's code
            // column, but never a column starting with "ten", gets the total label; e.g. nhom "2"
            // turns ma_bpts into "ma_bpts…:S=Total&HC".
            string nhtc = nhoms.Max();
            Arrange = String.Join(";", a.Select(x => { if (x.StartsWith("ten", StringComparison.OrdinalIgnoreCase)) return x; else if (IsTrue(nhtc, x.Split(':')[0])) return x + tc; else return x; }).ToArray());
            return Arrange;
        }
        /// <summary>
        /// Uses the same lookup as GetTableShow but returns the text after '|', the layout used by
        /// oBrowse_F5. A value without '|' makes Split(...)[1] throw, and any kind other than 1 or
        /// 2 returns an empty string.
        /// </summary>
        public static string GetTableDetailShow(int KindReport)
        {
            string Detail = string.Empty;
            string M_LAN = StartupBase.M_LAN.ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            Detail = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            Detail = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            Detail = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            Detail = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
            }
            return Detail;
        }
        /// <summary>
        /// Maps a single code "1" to "7" to one code column and two name columns; any other string,
        /// including a combined one like "1;2", matches nothing.
        /// </summary>
        private static bool IsTrue(string nhom, string name)
        {
            if (nhom == "1")
            {
                if (name == "loai_ts" || name == "ten_loai" || name == "ten_loai2") return true;
            }
            if (nhom == "2")
            {
                if (name == "ma_bpts" || name == "ten_bpts" || name == "ten_bpts2") return true;
            }
            if (nhom == "3")
            {
                if (name == "nh_ts" || name == "ten_nh_ts" || name == "ten_nh_ts2") return true;
            }
            if (nhom == "4")
            {
                if (name == "tk_cp" || name == "ten_tk_cp" || name == "ten_tk_cp2") return true;
            }
            if (nhom == "5")
            {
                if (name == "nh_ts1" || name == "ten_nh1" || name == "ten_nh21") return true;
            }
            if (nhom == "6")
            {
                if (name == "nh_ts2" || name == "ten_nh2" || name == "ten_nh22") return true;
            }
            if (nhom == "7")
            {
                if (name == "nh_ts3" || name == "ten_nh3" || name == "ten_nh23") return true;
            }
            return false;
        }
    }
}
