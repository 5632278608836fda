/*
 * Runs a dashboard window that shows up to four report panels, each filled with a report control
 * chosen by a report code string. On load, the stored procedure ListBieuDoView returns the user's
 * layout rows, and each row's vitri column (1 to 4) places a report code in a panel. Load_Menu
 * reads the user's report list to label the menu items and to fill the four shared combo boxes.
 * The worker threads started here only queue work onto the window's dispatcher, so the panels and
 * combos are actually built on the UI thread after the calling handler returns. Changing a combo,
 * the date box or the options dialog rebuilds panels through the same Show_Grid_N methods, and the
 * menu items and enlarge buttons open modal ShowBD or ShowBC windows for a code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Microsoft.Windows;
using System.Threading;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Infragistics.Windows.Ribbon;
using Britevex.Windows.ExMessageBox;

namespace CytaVel
{
    public partial class FrmMain : SmReport.FormFilter
    {
        /// <summary>
        /// Static, so it is shared by every FrmMain instance in the process. Only the first load
        /// anywhere sets the report date to today. Later loads, including the reload after the
        /// options dialog, keep the current date and clear the four panels instead.
        /// </summary>
        private static Boolean isFirstLoad = true;
        /// <summary>
        /// Binds the shared system object from StartupBase before the window is shown. Resetting
        /// state and reading data wait for Window_Loaded.
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }
        /// <summary>
        /// Resets per-load state before Window_Loaded reads the layout. The row and code fields are
        /// overwritten only for positions present in the new result, so clearing them first keeps a
        /// position dropped since the last load from showing its old report. The menu thread only
        /// posts its work to the dispatcher, so the combo setup runs on the UI thread after
        /// Window_Loaded returns.
        /// </summary>
        private void Init()
        {
            drshow1 = null;
            drshow2 = null;
            drshow3 = null;
            drshow4 = null;
            // The panel controls are static fields, so nulling them also drops the controls held
            // for any other FrmMain instance.
            uc_grid_4 = null;
            uc_grid_3 = null;
            uc_grid_2 = null;
            uc_grid_1 = null;
            ma_bc4 = ma_bc3 = ma_bc2 = ma_bc1 = "";
            Thread loadMenu = new Thread(Load_Menu);
            loadMenu.Start();
        }
        /// <summary>
        /// Custom message ids passed to SendMessage for the window whose handle is
        /// StartupBase.SysObj.HandleWaiting. ShowLoading sends RF_PROCESSWAITINGSHOW and
        /// Stop_Loading sends RF_PROCESSWAITING.
        /// </summary>
        private const int RF_PROCESSMESSAGE = 0xa123;
        private const int RF_PROCESSWAITINGSHOW = 0xa126;
        private const int RF_PROCESSWAITING = 0xa125;
        /// <summary>
        /// Holds the last ListBieuDoView result. It is static, so the latest load by any instance
        /// replaces it.
        /// </summary>
        private static DataSet dsbdview = new DataSet();
        private DataTable _dttb = new DataTable();
        /// <summary>
        /// Report date shared as a public static. It keeps DateTime's default value until the first
        /// load sets it to today, and ReLoadData replaces it with the date box value before the
        /// panels are rebuilt.
        /// </summary>
        public static DateTime ngayBaoCao = new DateTime();

        public delegate void RunDelegate();
        /// <summary>
        /// One static command object that each query replaces. Both queries in this window run on
        /// the UI thread, because Load_Menu's body is dispatched there, so they do not run at the
        /// same time within one window.
        /// </summary>
        private static SqlCommand cmd;
        private static UserControl uc_grid_1, uc_grid_2, uc_grid_3, uc_grid_4;
        /// <summary>
        /// Layout row for each panel position 1 to 4, taken from ListBieuDoView. A null row means
        /// that panel gets no report on load.
        /// </summary>
        private DataRow drshow1, drshow2, drshow3, drshow4;
        private String ma_bc1, ma_bc2, ma_bc3, ma_bc4;
        /// <summary>
        /// Win32 SendMessage does not return until the target window has handled the message. The
        /// callers therefore run it on their own threads.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd,
          [MarshalAs(UnmanagedType.U4)]int Msg,  IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Also called directly with null arguments after the options dialog closes, so it must not
        /// rely on sender or e.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
            if (isFirstLoad)
            {
                // The shared date and the date box start equal, so leaving the box reloads the
                // panels only after the user picks a different day.
                ngayBaoCao = DateTime.Today;
                txtNgayLoc.Value = DateTime.Today;
            }
            else
            {
                // On a reload the panels are emptied at once, before the new layout is read. The
                // rebuilt controls arrive later through the dispatcher.
                grid1.Children.Clear();
                grid2.Children.Clear();
                grid3.Children.Clear();
                grid4.Children.Clear();
            }
            // ListBieuDoView returns the user's saved layout. A null result, or one with no
            // tables, leaves all four drshow fields null, so every panel stays empty.
            cmd = new SqlCommand();
            cmd.CommandText = "EXEC ListBieuDoView @User_id = @User_id";
            cmd.Parameters.AddWithValue("@User_id", StartUp.M_User_Id);
            dsbdview = StartupBase.SysObj.ExcuteReader(cmd);
            if (dsbdview != null)
            {
                if (dsbdview.Tables.Count > 0)
                {
                    // Each row's vitri picks a panel. For example, a row with vitri 3 and
                    // ma_bao_cao "TongKetTaiSan " sets drshow3 and sets ma_bc3 to "TongKetTaiSan".
                    // int.Parse throws on a vitri that is not an integer string, values outside 1
                    // to 4 are ignored, and when two rows share a vitri the later row wins.
                    foreach (DataRow dr in dsbdview.Tables[0].Rows)
                    {
                        if (int.Parse(dr["vitri"].ToString()) == 1)
                        {
                            drshow1 = dr;
                            ma_bc1 = dr["ma_bao_cao"].ToString().Trim();
                        }
                        if (int.Parse(dr["vitri"].ToString()) == 2)
                        {
                            drshow2 = dr;
                            ma_bc2 = dr["ma_bao_cao"].ToString().Trim();
                        }
                        if (int.Parse(dr["vitri"].ToString()) == 3)
                        {
                            drshow3 = dr;
                            ma_bc3 = dr["ma_bao_cao"].ToString().Trim();
                        }
                        if (int.Parse(dr["vitri"].ToString()) == 4)
                        {
                            drshow4 = dr;
                            ma_bc4 = dr["ma_bao_cao"].ToString().Trim();
                        }
                    }
                }
            }
            // Background priority is lower than Normal, so the resize change runs only after the
            // Normal-priority items already queued. These include the four panel builds that
            // ShowBD queues below.
            base.Dispatcher.BeginInvoke(new Action(() =>
             {
                 this.ResizeMode = ResizeMode.CanResize;
             }), System.Windows.Threading.DispatcherPriority.Background);
            // ShowBD returns once the four build requests are queued. The panels are then created
            // on the UI thread after this handler returns, using drshow1 to drshow4 as they are at
            // that time.
            ShowBD();
            isFirstLoad = false;
        }

        /// <summary>
        /// Runs on the worker thread started by Init but only posts a delegate, so all menu and
        /// combo changes happen on the UI thread.
        /// </summary>
        private void Load_Menu()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                            {
                                // M_LAN equal to "V" selects the Vietnamese captions. Any other
                                // value selects the second-language captions. The same test
                                // chooses between ten and ten2 for each menu header below.
                                menu_main.Header = StartupBase.M_LAN.Equals("V") ? "Danh sách báo cáo" : "List report";
                                menu_main_option.Header = StartupBase.M_LAN.Equals("V") ? "Khai báo" : "Options";
                                cmd = new SqlCommand();
                                cmd.CommandText = "select * from dmbusinesscenter where [user_id] = @user_id order by loai_bao_cao ";
                                cmd.Parameters.AddWithValue("@user_id", StartUp.M_User_Id);
                                // Assumes the query returns a dataset with at least one table. The
                                // copy is walked twice below, and the second pass depends on the
                                // row order matching the first.
                                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                                Infragistics.Windows.Editors.ComboBoxItemsProvider cbbItemProvider = new Infragistics.Windows.Editors.ComboBoxItemsProvider();
                                foreach (DataRow r in dt.Rows)
                                {
                                    ExComboBoxDataItem item = new ExComboBoxDataItem();
                                    // A code not listed here still becomes a combo item but
                                    // renames no menu item. A code that appears in two rows sets
                                    // its header twice, and the later row wins.
                                    switch (r["ma_bao_cao"].ToString().Trim())
                                    {
                                        case "DoanhThuChiPhi":
                                            itemmenu_doanhthu_chiphi.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "SoSanhDoanhThu":
                                            itemmenu_sosanhdoanhthu.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "SoSanhChiPhi":
                                            itemmenu_sosannh_chiphi.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DoanhThuKhoanMuc":
                                            itemmenu_doanhthu_khoanmuc.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "ChiPhiYeuTo":
                                            itemmenu_chiphi_yeuto.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "KetQuaKinhDoanh":
                                            itemmenu_ketqua_kinhdoanh.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DoanhThuKhachHang":
                                            itemmenu_doanhthu_khachhang.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DoanhThuMatHang":
                                            itemmenu_doanhthu_mathang.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "TongKetTaiSan":
                                            itemmenu_tongket_taisan.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "LuuSyvarioTienTe":
                                            itemmenu_luuchuyen_tiente.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DorsarelNoPhaiThu":
                                            itemmenu_congno_phaithu.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DorsarelNoPhaiThuQuaHan":
                                            itemmenu_congno_phaithu_quahan.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DorsarelNoPhaiTra":
                                            itemmenu_congno_phaitra.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                        case "DorsarelNoPhaiTraQuaHan":
                                            itemmenu_congno_phaitra_quahan.Header = StartupBase.M_LAN.Equals("V") ? r["ten"].ToString().Trim() : r["ten2"].ToString().Trim();
                                            break;
                                    }
                                    // The combo item keeps both captions. Value carries the
                                    // trimmed code that the combo handlers and enlarge buttons
                                    // later pass to Show_Grid_N and PhongToBaoCao.
                                    item.DisplayText = r["ten"].ToString().Trim();
                                    item.DisplayText2 = r["ten2"].ToString().Trim();
                                    item.Value = r["ma_bao_cao"].ToString().Trim();
                                    cbbItemProvider.Items.Add(item);
                                }
                                // All four combos share one items provider, so each offers the
                                // same list in the query's loai_bao_cao order.
                                cbbTitle_1.ItemsProvider = cbbItemProvider;
                                cbbTitle_2.ItemsProvider = cbbItemProvider;
                                cbbTitle_3.ItemsProvider = cbbItemProvider;
                                cbbTitle_4.ItemsProvider = cbbItemProvider;

                                // i counts rows in the same order the items were added above, so
                                // it equals the current row's item index. For example, if the
                                // second row has vitri "1" and the fourth has vitri "4",
                                // cbbTitle_1 gets index 1 and cbbTitle_4 gets index 3. vitri is
                                // compared as text here, so only the exact strings "1" to "4"
                                // select an item, and a later row with the same vitri overrides an
                                // earlier one.
                                int i = 0;
                                foreach (DataRow r in dt.Rows)
                                {
                                    if (r["vitri"].ToString() == "1")
                                        cbbTitle_1.SelectedIndex = i;
                                    if (r["vitri"].ToString() == "2")
                                        cbbTitle_2.SelectedIndex = i;
                                    if (r["vitri"].ToString() == "3")
                                        cbbTitle_3.SelectedIndex = i;
                                    if (r["vitri"].ToString() == "4")
                                        cbbTitle_4.SelectedIndex = i;
                                    i++;
                                }
                            }));
        }

        /// <summary>
        /// Starts one thread per panel and joins all four. Each thread only calls BeginInvoke, so
        /// the joins wait for the four requests to be queued, not for the reports to be built. The
        /// builds then run one after another on the UI thread, in whatever order the threads queued
        /// them.
        /// </summary>
        private void ShowBD()
        {
            Thread grid1 = new Thread(GetBaoCaoGrid_1);
            Thread grid2 = new Thread(GetBaoCaoGrid_2);
            Thread grid3 = new Thread(GetBaoCaoGrid_3);
            Thread grid4 = new Thread(GetBaoCaoGrid_4);
            grid1.Start();
            grid2.Start();
            grid3.Start();
            grid4.Start();
            grid1.Join();
            grid2.Join();
            grid3.Join();
            grid4.Join();
        }

        /// <summary>
        /// Posts a UC_Loading control into grid1 only. It is added alongside whatever grid1 already
        /// holds, because nothing is cleared first.
        /// </summary>
        private void Loading()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                            {
                                UC_Loading loading = new UC_Loading();
                                grid1.Children.Add(loading);
                            }));
        }
        /// <summary>
        /// Posts one UI-thread step that adds each non-null static panel control to its matching
        /// panel.
        /// </summary>
        private void Show_grid()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                            {
                                if (uc_grid_1 != null)
                                    grid1.Children.Add(uc_grid_1);
                                if (uc_grid_2 != null)
                                    grid2.Children.Add(uc_grid_2);
                                if (uc_grid_3 != null)
                                    grid3.Children.Add(uc_grid_3);
                                if (uc_grid_4 != null)
                                    grid4.Children.Add(uc_grid_4);
                            }));
        }
        # region phần đôi code nhưng cũng chẳng sướng hơ

        # region grid 1
        /// <summary>
        /// The drshow1 check runs inside the dispatched delegate, so it sees the field as it is
        /// when the UI thread runs the delegate, not when the thread started. A null row leaves
        /// grid1 untouched.
        /// </summary>
        private void GetBaoCaoGrid_1()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                        {
                            if (drshow1 == null)
                                return;
                            Show_Grid_1(drshow1["ma_bao_cao"].ToString().Trim());
                        }));
        }
        /// <summary>
        /// Maps a report code to a new report control, stores it in the static uc_grid_1 and makes
        /// it the only child of grid1. The codes are the same set that Load_Menu and PhongToBaoCao
        /// use. Matching is exact and case-sensitive, so callers pass trimmed codes. A code outside
        /// the list leaves uc_grid_1 holding its previous value, and that value is what gets added.
        /// </summary>
        private void Show_Grid_1(string ma_bao_cao_)
        {
            grid1.Children.Clear();
            switch (ma_bao_cao_)
            {
                case "DoanhThuChiPhi":
                    // The second constructor argument is true for every control built by the four
                    // Show_Grid_N methods.
                    uc_grid_1 = new UC_DoThiDanhThuChiPhi("DoanhThuChiPhi", true);
                    break;
                case "KetQuaKinhDoanh":
                    uc_grid_1 = new UC_BaoCaoKetQuaKinhDoanh("KetQuaKinhDoanh", true);
                    break;
                case "SoSanhDoanhThu":
                    uc_grid_1 = new UC_DoThiSoSanhDoanhThu("SoSanhDoanhThu", true);
                    break;
                case "SoSanhChiPhi":
                    uc_grid_1 = new UC_DoThiSoSanhChiPhi("SoSanhChiPhi", true);
                    break;
                case "DoanhThuKhachHang":
                    uc_grid_1 = new UC_BaoCaoDoanhThuKhachHang("DoanhThuKhachHang", true);
                    break;
                case "DoanhThuMatHang":
                    uc_grid_1 = new UC_BaoCaoDoanhThuMatHang("DoanhThuMatHang", true);
                    break;
                case "TongKetTaiSan":
                    uc_grid_1 = new UC_BaoCaoTongKetTaiSan("TongKetTaiSan", true);
                    break;
                case "LuuSyvarioTienTe":
                    uc_grid_1 = new UC_BaoCaoLuuSyvarioTienTe("LuuSyvarioTienTe", true);
                    break;
                case "DoanhThuKhoanMuc":
                    uc_grid_1 = new UC_DoThiDoanhThuKhoanMuc("DoanhThuKhoanMuc", true);
                    break;
                case "ChiPhiYeuTo":
                    uc_grid_1 = new UC_DoThiChiPhiYeuTo("ChiPhiYeuTo", true);
                    break;
                case "DorsarelNoPhaiThu":
                    uc_grid_1 = new UC_BaoCaoDorsarelNoPhaiThu("DorsarelNoPhaiThu", true);
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    uc_grid_1 = new UC_BaoCaoDorsarelNoPhaiThuQuaHan("DorsarelNoPhaiThuQuaHan", true);
                    break;
                case "DorsarelNoPhaiTra":
                    uc_grid_1 = new UC_BaoCaoDorsarelNoPhaiTra("DorsarelNoPhaiTra", true);
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    uc_grid_1 = new UC_BaoCaoDorsarelNoPhaiTraQuaHan("DorsarelNoPhaiTraQuaHan", true);
                    break;
            }
            grid1.Children.Add(uc_grid_1);
        }
        # endregion

        # region grid 2
        /// <summary>
        /// Same dispatch pattern as GetBaoCaoGrid_1, for layout position 2. It reads drshow2 on the
        /// UI thread and leaves grid2 untouched when that row is null.
        /// </summary>
        private void GetBaoCaoGrid_2()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new ThreadStart(() =>
                        {
                            if (drshow2 == null)
                                return;
                            Show_Grid_2(drshow2["ma_bao_cao"].ToString().Trim());
                        }));


        }
        /// <summary>
        /// Same code-to-control mapping as Show_Grid_1, stored in the static uc_grid_2 and placed
        /// alone in grid2. An unlisted code leaves the previous uc_grid_2 value to be added.
        /// </summary>
        private void Show_Grid_2(string ma_bao_cao_)
        {
            grid2.Children.Clear();
            switch (ma_bao_cao_)
            {
                case "DoanhThuChiPhi":
                    uc_grid_2 = new UC_DoThiDanhThuChiPhi("DoanhThuChiPhi", true);
                    break;
                case "KetQuaKinhDoanh":
                    uc_grid_2 = new UC_BaoCaoKetQuaKinhDoanh("KetQuaKinhDoanh", true);
                    break;
                case "SoSanhDoanhThu":
                    uc_grid_2 = new UC_DoThiSoSanhDoanhThu("SoSanhDoanhThu", true);
                    break;
                case "SoSanhChiPhi":
                    uc_grid_2 = new UC_DoThiSoSanhChiPhi("SoSanhChiPhi", true);
                    break;
                case "DoanhThuKhachHang":
                    uc_grid_2 = new UC_BaoCaoDoanhThuKhachHang("DoanhThuKhachHang", true);
                    break;
                case "DoanhThuMatHang":
                    uc_grid_2 = new UC_BaoCaoDoanhThuMatHang("DoanhThuMatHang", true);
                    break;
                case "TongKetTaiSan":
                    uc_grid_2 = new UC_BaoCaoTongKetTaiSan("TongKetTaiSan", true);
                    break;
                case "LuuSyvarioTienTe":
                    uc_grid_2 = new UC_BaoCaoLuuSyvarioTienTe("LuuSyvarioTienTe", true);
                    break;
                case "DoanhThuKhoanMuc":
                    uc_grid_2 = new UC_DoThiDoanhThuKhoanMuc("DoanhThuKhoanMuc", true);
                    break;
                case "ChiPhiYeuTo":
                    uc_grid_2 = new UC_DoThiChiPhiYeuTo("ChiPhiYeuTo", true);
                    break;
                case "DorsarelNoPhaiThu":
                    uc_grid_2 = new UC_BaoCaoDorsarelNoPhaiThu("DorsarelNoPhaiThu", true);
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    uc_grid_2 = new UC_BaoCaoDorsarelNoPhaiThuQuaHan("DorsarelNoPhaiThuQuaHan", true);
                    break;
                case "DorsarelNoPhaiTra":
                    uc_grid_2 = new UC_BaoCaoDorsarelNoPhaiTra("DorsarelNoPhaiTra", true);
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    uc_grid_2 = new UC_BaoCaoDorsarelNoPhaiTraQuaHan("DorsarelNoPhaiTraQuaHan", true);
                    break;
            }
            grid2.Children.Add(uc_grid_2);

        }
        # endregion

        # region grid 3
        /// <summary>
        /// Same dispatch pattern as GetBaoCaoGrid_1, for layout position 3, using drshow3 and
        /// grid3.
        /// </summary>
        private void GetBaoCaoGrid_3()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(() =>
                        {
                            if (drshow3 == null)
                                return;
                            Show_Grid_3(drshow3["ma_bao_cao"].ToString().Trim());
                        }));
        }
        /// <summary>
        /// Same mapping as Show_Grid_1, building into uc_grid_3 and grid3. The list of codes must
        /// stay in step with the other three panels and with PhongToBaoCao.
        /// </summary>
        private void Show_Grid_3(string ma_bao_cao_)
        {
            grid3.Children.Clear();
            switch (ma_bao_cao_)
            {
                case "DoanhThuChiPhi":
                    uc_grid_3 = new UC_DoThiDanhThuChiPhi("DoanhThuChiPhi", true);
                    break;
                case "KetQuaKinhDoanh":
                    uc_grid_3 = new UC_BaoCaoKetQuaKinhDoanh("KetQuaKinhDoanh", true);
                    break;
                case "SoSanhDoanhThu":
                    uc_grid_3 = new UC_DoThiSoSanhDoanhThu("SoSanhDoanhThu", true);
                    break;
                case "SoSanhChiPhi":
                    uc_grid_3 = new UC_DoThiSoSanhChiPhi("SoSanhChiPhi", true);
                    break;
                case "DoanhThuKhachHang":
                    uc_grid_3 = new UC_BaoCaoDoanhThuKhachHang("DoanhThuKhachHang", true);
                    break;
                case "DoanhThuMatHang":
                    uc_grid_3 = new UC_BaoCaoDoanhThuMatHang("DoanhThuMatHang", true);
                    break;
                case "TongKetTaiSan":
                    uc_grid_3 = new UC_BaoCaoTongKetTaiSan("TongKetTaiSan", true);
                    break;
                case "LuuSyvarioTienTe":
                    uc_grid_3 = new UC_BaoCaoLuuSyvarioTienTe("LuuSyvarioTienTe", true);
                    break;
                case "DoanhThuKhoanMuc":
                    uc_grid_3 = new UC_DoThiDoanhThuKhoanMuc("DoanhThuKhoanMuc", true);
                    break;
                case "ChiPhiYeuTo":
                    uc_grid_3 = new UC_DoThiChiPhiYeuTo("ChiPhiYeuTo", true);
                    break;
                case "DorsarelNoPhaiThu":
                    uc_grid_3 = new UC_BaoCaoDorsarelNoPhaiThu("DorsarelNoPhaiThu", true);
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    uc_grid_3 = new UC_BaoCaoDorsarelNoPhaiThuQuaHan("DorsarelNoPhaiThuQuaHan", true);
                    break;
                case "DorsarelNoPhaiTra":
                    uc_grid_3 = new UC_BaoCaoDorsarelNoPhaiTra("DorsarelNoPhaiTra", true);
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    uc_grid_3 = new UC_BaoCaoDorsarelNoPhaiTraQuaHan("DorsarelNoPhaiTraQuaHan", true);
                    break;
            }
            grid3.Children.Add(uc_grid_3);
        }
        # endregion

        # region grid 4
        /// <summary>
        /// Same dispatch pattern as GetBaoCaoGrid_1, for layout position 4, using drshow4 and
        /// grid4.
        /// </summary>
        private void GetBaoCaoGrid_4()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new ThreadStart(() =>
                        {
                            if (drshow4 == null)
                                return;
                            Show_Grid_4(drshow4["ma_bao_cao"].ToString().Trim());
                        }));
        }
        /// <summary>
        /// Same mapping as Show_Grid_1, building into uc_grid_4 and grid4. As in the other panels,
        /// the control is created on the UI thread because every caller runs there.
        /// </summary>
        private void Show_Grid_4(string ma_bao_cao_)
        {
            grid4.Children.Clear();
            switch (ma_bao_cao_)
            {
                case "DoanhThuChiPhi":
                    uc_grid_4 = new UC_DoThiDanhThuChiPhi("DoanhThuChiPhi", true);
                    break;
                case "KetQuaKinhDoanh":
                    uc_grid_4 = new UC_BaoCaoKetQuaKinhDoanh("KetQuaKinhDoanh", true);
                    break;
                case "SoSanhDoanhThu":
                    uc_grid_4 = new UC_DoThiSoSanhDoanhThu("SoSanhDoanhThu", true);
                    break;
                case "SoSanhChiPhi":
                    uc_grid_4 = new UC_DoThiSoSanhChiPhi("SoSanhChiPhi", true);
                    break;
                case "DoanhThuKhachHang":
                    uc_grid_4 = new UC_BaoCaoDoanhThuKhachHang("DoanhThuKhachHang", true);
                    break;
                case "DoanhThuMatHang":
                    uc_grid_4 = new UC_BaoCaoDoanhThuMatHang("DoanhThuMatHang", true);
                    break;
                case "TongKetTaiSan":
                    uc_grid_4 = new UC_BaoCaoTongKetTaiSan("TongKetTaiSan", true);
                    break;
                case "LuuSyvarioTienTe":
                    uc_grid_4 = new UC_BaoCaoLuuSyvarioTienTe("LuuSyvarioTienTe", true);
                    break;
                case "DoanhThuKhoanMuc":
                    uc_grid_4 = new UC_DoThiDoanhThuKhoanMuc("DoanhThuKhoanMuc", true);
                    break;
                case "ChiPhiYeuTo":
                    uc_grid_4 = new UC_DoThiChiPhiYeuTo("ChiPhiYeuTo", true);
                    break;
                case "DorsarelNoPhaiThu":
                    uc_grid_4 = new UC_BaoCaoDorsarelNoPhaiThu("DorsarelNoPhaiThu", true);
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    uc_grid_4 = new UC_BaoCaoDorsarelNoPhaiThuQuaHan("DorsarelNoPhaiThuQuaHan", true);
                    break;
                case "DorsarelNoPhaiTra":
                    uc_grid_4 = new UC_BaoCaoDorsarelNoPhaiTra("DorsarelNoPhaiTra", true);
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    uc_grid_4 = new UC_BaoCaoDorsarelNoPhaiTraQuaHan("DorsarelNoPhaiTraQuaHan", true);
                    break;
            }
            grid4.Children.Add(uc_grid_4);

        }
        # endregion

        # endregion

        #region menu_contex
        /// <summary>
        /// Escape closes this window from anywhere in it.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        /// <summary>
        /// This handler and the next four open the modal ShowBD window for their code. Each call
        /// blocks until that window closes.
        /// </summary>
        private void itemmenu_doanhthu_chiphi_Click(object sender, RoutedEventArgs e)
        {
            ShowBD form = new ShowBD("DoanhThuChiPhi");
            form.ShowDialog();
        }

        private void itemmenu_sosanhdoanhthu_Click(object sender, RoutedEventArgs e)
        {
            ShowBD form = new ShowBD("SoSanhDoanhThu");
            form.ShowDialog();
        }

        private void itemmenu_sosannh_chiphi_Click(object sender, RoutedEventArgs e)
        {
            ShowBD form = new ShowBD("SoSanhChiPhi");
            form.ShowDialog();
        }

        private void itemmenu_doanhthu_khoanmuc_Click(object sender, RoutedEventArgs e)
        {
            ShowBD form = new ShowBD("DoanhThuKhoanMuc");
            form.ShowDialog();
        }

        private void itemmenu_chiphi_yeuto_Click(object sender, RoutedEventArgs e)
        {
            ShowBD form = new ShowBD("ChiPhiYeuTo");
            form.ShowDialog();
        }

        /// <summary>
        /// From here on the menu handlers open the modal ShowBC window for their code.
        /// PhongToBaoCao uses the same split between ShowBD and ShowBC.
        /// </summary>
        private void itemmenu_doanhthu_khachhang_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("DoanhThuKhachHang");
            form.ShowDialog();
        }

        private void itemmenu_doanhthu_mathang_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("DoanhThuMatHang");
            form.ShowDialog();
        }

        private void itemmenu_congno_phaithu_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("DorsarelNoPhaiThu");
            form.ShowDialog();
        }

        private void itemmenu_congno_phaithu_quahan_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("DorsarelNoPhaiThuQuaHan");
            form.ShowDialog();
        }

        private void itemmenu_congno_phaitra_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("DorsarelNoPhaiTra");
            form.ShowDialog();
        }

        private void itemmenu_congno_phaitra_quahan_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("DorsarelNoPhaiTraQuaHan");
            form.ShowDialog();
        }

        private void itemmenu_tongket_taisan_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("TongKetTaiSan");
            form.ShowDialog();
        }

        private void itemmenu_ketqua_kinhdoanh_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("KetQuaKinhDoanh");
            form.ShowDialog();
        }

        private void itemmenu_luuchuyen_tiente_Click(object sender, RoutedEventArgs e)
        {
            ShowBC form = new ShowBC("LuuSyvarioTienTe");
            form.ShowDialog();
        }
        #endregion

        /// <summary>
        /// The Design dialog shares this window's title. After it closes, Window_Loaded runs again
        /// with null arguments. Because isFirstLoad is false by then, it clears the panels, keeps
        /// the current date, rereads the layout and menu, and rebuilds all four panels.
        /// </summary>
        private void menu_main_option_Click(object sender, RoutedEventArgs e)
        {
            Design form = new Design();
            form.Title = this.Title;
            form.ShowDialog();
            Window_Loaded(null, null);
        }

        /// <summary>
        /// Also called from ReLoadData with null arguments to rebuild the panel for a new date. A
        /// combo with no selection leaves its panel empty.
        /// </summary>
        private void cbbTitle_1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid1.Children.Clear();
            if (cbbTitle_1.Value == null)
                return;
            Show_Grid_1(cbbTitle_1.Value.ToString().Trim());
        }

        /// <summary>
        /// Same as the first combo handler, for panel 2. It runs on a user selection and when
        /// ReLoadData calls it after a date change.
        /// </summary>
        private void cbbTitle_2_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid2.Children.Clear();
            if (cbbTitle_2.Value == null)
                return;
            Show_Grid_2(cbbTitle_2.Value.ToString().Trim());
        }

        /// <summary>
        /// Same as the first combo handler, for panel 3 and cbbTitle_3.
        /// </summary>
        private void cbbTitle_3_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid3.Children.Clear();
            if (cbbTitle_3.Value == null)
                return;
            Show_Grid_3(cbbTitle_3.Value.ToString().Trim());
        }

        /// <summary>
        /// Same as the first combo handler, for panel 4 and cbbTitle_4.
        /// </summary>
        private void cbbTitle_4_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid4.Children.Clear();
            if (cbbTitle_4.Value == null)
                return;
            Show_Grid_4(cbbTitle_4.Value.ToString().Trim());
        }
        /// <summary>
        /// Opens a modal, larger view of one report code. Codes whose panel control is a UC_DoThi
        /// type open ShowBD, and codes with a UC_BaoCao control open ShowBC, matching the menu
        /// handlers. An unknown code opens nothing.
        /// </summary>
        private void PhongToBaoCao(string ma_bao_cao)
        {
            switch (ma_bao_cao)
            {
                case "DoanhThuChiPhi":
                    ShowBD form = new ShowBD("DoanhThuChiPhi");
                    form.ShowDialog();
                    break;
                case "KetQuaKinhDoanh":
                    ShowBC form1 = new ShowBC("KetQuaKinhDoanh");
                    form1.ShowDialog();
                    break;
                case "SoSanhDoanhThu":
                    ShowBD form2 = new ShowBD("SoSanhDoanhThu");
                    form2.ShowDialog();
                    break;
                case "SoSanhChiPhi":
                    ShowBD form12 = new ShowBD("SoSanhChiPhi");
                    form12.ShowDialog();
                    break;
                case "DoanhThuKhachHang":
                    ShowBC form13 = new ShowBC("DoanhThuKhachHang");
                    form13.ShowDialog();
                    break;
                case "DoanhThuMatHang":
                    ShowBC form123 = new ShowBC("DoanhThuMatHang");
                    form123.ShowDialog();
                    break;
                case "TongKetTaiSan":
                    ShowBC form3 = new ShowBC("TongKetTaiSan");
                    form3.ShowDialog();
                    break;
                case "LuuSyvarioTienTe":
                    ShowBC form4 = new ShowBC("LuuSyvarioTienTe");
                    form4.ShowDialog();
                    break;
                case "DoanhThuKhoanMuc":
                    ShowBD form5 = new ShowBD("DoanhThuKhoanMuc");
                    form5.ShowDialog();
                    break;
                case "ChiPhiYeuTo":
                    ShowBD form6 = new ShowBD("ChiPhiYeuTo");
                    form6.ShowDialog();
                    break;
                case "DorsarelNoPhaiThu":
                    ShowBC form7 = new ShowBC("DorsarelNoPhaiThu");
                    form7.ShowDialog();
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    ShowBC form8 = new ShowBC("DorsarelNoPhaiThuQuaHan");
                    form8.ShowDialog();
                    break;
                case "DorsarelNoPhaiTra":
                    ShowBC form9 = new ShowBC("DorsarelNoPhaiTra");
                    form9.ShowDialog();
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    ShowBC form10 = new ShowBC("DorsarelNoPhaiTraQuaHan");
                    form10.ShowDialog();
                    break;
            }

        }
        /// <summary>
        /// Reads the combo's value directly, so the button needs a selection in cbbTitle_1. A null
        /// value throws before PhongToBaoCao runs.
        /// </summary>
        private void btPhongLon1_Click(object sender, RoutedEventArgs e)
        {
            PhongToBaoCao(cbbTitle_1.Value.ToString().Trim());
        }

        /// <summary>
        /// Same as the first enlarge button, using the code selected in cbbTitle_2.
        /// </summary>
        private void btPhongLon2_Click(object sender, RoutedEventArgs e)
        {
            PhongToBaoCao(cbbTitle_2.Value.ToString().Trim());
        }

        /// <summary>
        /// Same as the first enlarge button, using the code selected in cbbTitle_3.
        /// </summary>
        private void btPhongLon3_Click(object sender, RoutedEventArgs e)
        {
            PhongToBaoCao(cbbTitle_3.Value.ToString().Trim());
        }

        /// <summary>
        /// Same as the first enlarge button, using the code selected in cbbTitle_4.
        /// </summary>
        private void btPhongLon4_Click(object sender, RoutedEventArgs e)
        {
            PhongToBaoCao(cbbTitle_4.Value.ToString().Trim());
        }

        /// <summary>
        /// An empty box triggers no reload; any other non-DateTime value makes the cast throw. The panels reload only when the date
        /// differs from the last applied one.
        /// </summary>
        private void txtNgayLoc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgayLoc.Value != null && ngayBaoCao != (DateTime)txtNgayLoc.Value)
            {
                // ShowLoading blocks inside SendMessage, so it gets its own thread and the UI
                // thread stays free.
                Thread showLoad = new Thread(ShowLoading);
                showLoad.Start();
                // ReLoadData only posts the rebuild back to this same UI thread, so the Join
                // returns as soon as the rebuild is queued. The panels are actually rebuilt after
                // this handler returns.
                Thread reloadDataMain = new Thread(ReLoadData);
                reloadDataMain.Start();
                reloadDataMain.Join();
                // Stop_Loading hides the waiting window after a fixed three-second sleep on its
                // own thread. It does not wait for the rebuild to finish.
                Thread stoploadTH = new Thread(Stop_Loading);
                stoploadTH.Start();
            }
        }
        /// <summary>
        /// Updates ngayBaoCao before calling the four combo handlers, so the report controls they
        /// create are built after the shared date already holds the new value. Each handler
        /// rebuilds its panel from its combo's current code.
        /// </summary>
        private void ReLoadData()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new ThreadStart(() =>
                            {
                                ngayBaoCao = (DateTime)txtNgayLoc.Value;
                                cbbTitle_1_SelectedItemChanged(null, null);
                                cbbTitle_2_SelectedItemChanged(null, null);
                                cbbTitle_3_SelectedItemChanged(null, null);
                                cbbTitle_4_SelectedItemChanged(null, null);
                            }));
        }
        /// <summary>
        /// Sends RF_PROCESSWAITINGSHOW to the waiting window. The call returns only after that
        /// window has handled the message.
        /// </summary>
        private void ShowLoading()
        {
            SendMessage(StartupBase.SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, (IntPtr)0x00, (IntPtr)49);
        }
        private void Stop_Loading()
        {
            // The 3000 ms sleep runs on the worker thread started in txtNgayLoc_LostFocus, so the
            // window stays responsive while it waits.
            Thread.Sleep(3000);
            // Sends RF_PROCESSWAITING with the same wParam and lParam that ShowLoading uses.
            SendMessage(StartupBase.SysObj.HandleWaiting, RF_PROCESSWAITING, (IntPtr)0x00, (IntPtr)49);
        }

    }
}
