/*
 * A window that shows up to four report panels at once, each picked through its own combo box,
 * plus a menu of report rows. On load a background thread queues a dispatcher job that reads the
 * active rows of dmbusinesscenter, builds the menu, and fills one item list that all four combo
 * boxes share. The same job preselects each combo box from the row's vitri column. Picking an item
 * clears that panel's grid and adds the content from StartUp.GetReportContent; the per-panel
 * buttons open the report in a separate ShowBC window or open a settings dialog and then reload
 * the panel. Leaving the date box with a new date stores it in the static ngayBaoCao and rebuilds
 * all four panels, with show and hide messages sent to a waiting-window handle.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Threading;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using LorlaNor;

namespace CytaVel
{
    public partial class FrmMain : FormFilter
    {
        #region Const/Variables

        /// <summary>
        /// Static, so it is shared by every FrmMain in the process and only the first load sets the
        /// date to today. The dispatcher callback in Window_Loaded sets it to false, so later
        /// reloads keep the chosen date.
        /// </summary>
        private static bool isFirstLoad = true;
        private static DataSet dsbdview = new DataSet();
        /// <summary>
        /// Last report date applied to the panels; txtNgayLoc_LostFocus compares the date box
        /// against it to decide whether to reload.
        /// </summary>
        public static DateTime ngayBaoCao = new DateTime();
        /// <summary>
        /// Rows read by GetBaoCaoGrid_1 to GetBaoCaoGrid_4. Init resets them to null, and a null
        /// row makes that method clear its combo box and leave its panel empty.
        /// </summary>
        private DataRow drshow1, drshow2, drshow3, drshow4;
        private const Int32 RF_PROCESSMESSAGE = (0xA123);
        /// <summary>
        /// Message ids sent through SendMessage to StartupBase.SysObj.HandleWaiting: ShowLoading
        /// sends 0xA126 and Stop_Loading sends 0xA125.
        /// </summary>
        private const int RF_PROCESSWAITINGSHOW = (0xA126);
        private const int RF_PROCESSWAITING = (0xA125);
        /// <summary>
        /// Static and replaced with a new command on every Load_Menu run.
        /// </summary>
        static SqlCommand cmd;
        string ma_bc1, ma_bc2, ma_bc3, ma_bc4;
        /// <summary>
        /// Show_grid adds only the non-null entries to their grids; Init sets all four to null.
        /// </summary>
        static UserControl uc_grid_1, uc_grid_2, uc_grid_3, uc_grid_4;

        /// <summary>
        /// Win32 SendMessage blocks the calling thread until the target window has processed the
        /// message, so it is called from worker threads here.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        #endregion

        public FrmMain()
        {
            InitializeComponent();
            // The shared system object is bound before the window loads, because Load_Menu and the
            // waiting messages both go through StartupBase.SysObj.
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }
        private DataTable _dttb = new DataTable();
        #region Function
        private void Init()
        {
            // Clears all per-panel state so a reload starts from empty rows, no cached controls
            // and no report codes.
            drshow1 = drshow2 = drshow3 = drshow4 = null;
            uc_grid_4 = uc_grid_3 = uc_grid_2 = uc_grid_1 = null;
            ma_bc4 = ma_bc3 = ma_bc2 = ma_bc1 = "";
            Thread thread;
            // Load_Menu only queues its work on the dispatcher, so the database query and the
            // control updates still run on the UI thread; this thread just posts the job.
            thread = new Thread(Load_Menu);
            thread.Start();
        }
        #endregion

        #region Events

        /// <summary>
        /// menu_main_option_Click also calls this with null arguments to rebuild the menu and combo
        /// boxes after the Design dialog closes, so it must not use sender or e.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                ngayBaoCao = DateTime.Today;
                txtNgayLoc.Value = DateTime.Today;
            }

            Init();
            // Background priority defers this until the dispatcher has cleared its higher-priority
            // work for the newly loaded window, and only then marks the first load as done.
            Dispatcher.BeginInvoke(new Action(() =>
           {
               ResizeMode = System.Windows.ResizeMode.CanResize;
               isFirstLoad = false;
           }), DispatcherPriority.Background);
        }

        private void Load_Menu()
        {

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // StartupBase.M_LAN equal to "V" selects the Vietnamese headers; any other value
                // selects English.
                menu_main.Header = StartupBase.M_LAN.Equals("V") ? "Danh sách báo cáo" : "List report";
                menu_main_option.Header = StartupBase.M_LAN.Equals("V") ? "Khai báo" : "Options";
                cmd = new SqlCommand();
                // Only rows with status 1 are read, ordered by vitri1 then loai_bao_cao, and this
                // order becomes the order of both the menu and the combo lists.
                cmd.CommandText = "select * from dmbusinesscenter WHERE status = 1 order by vitri1, loai_bao_cao ";
                // Works on a copy of the first result table; the menu items keep their rows from
                // this copy in Tag.
                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                // A single provider is shared by all four combo boxes, so each box lists the same
                // reports.
                ComboBoxItemsProvider cp = new ComboBoxItemsProvider();
                menu_main.Items.Clear();
                cbbTitle_1.ItemsProvider = cp;
                cbbTitle_2.ItemsProvider = cp;
                cbbTitle_3.ItemsProvider = cp;
                cbbTitle_4.ItemsProvider = cp;
                // Selections are cleared first, so a position that no row claims in the loop below
                // stays unselected after a reload.
                cbbTitle_1.SelectedItem = null;
                cbbTitle_2.SelectedItem = null;
                cbbTitle_3.SelectedItem = null;
                cbbTitle_4.SelectedItem = null;
                foreach (DataRow dr in dt.Rows)
                {
                    JalroTra.ExComboBoxDataItem ecp = new JalroTra.ExComboBoxDataItem();

                    // Only rows with hide_yn "0" get a menu entry; hidden rows are still added to
                    // the combo lists below.
                    if (dr["hide_yn"].ToString().Trim() == "0")
                    {
                        MenuItem nmi = new MenuItem();
                        nmi.Tag = dr;
                        nmi.Header = StartupBase.M_LAN.Equals("V") ? dr["ten"].ToString().Trim() : dr["ten2"].ToString().Trim();
                        nmi.Click += OnMenu_Click;
                        menu_main.Items.Add(nmi);
                    }

                    ecp.DisplayText = dr["ten"].ToString().Trim();
                    ecp.DisplayText2 = dr["ten2"].ToString().Trim();
                    // Value carries ma_bao_cao and Tag carries id; the selection handlers pass
                    // this pair to StartUp.GetReportContent.
                    ecp.Value = dr["ma_bao_cao"].ToString().Trim();
                    ecp.Tag = dr["id"].ToString().Trim();
                    cp.Items.Add(ecp);
                    // When several rows share a vitri, the last one in query order wins. For
                    // example, two rows with vitri "2" leave the second selected in cbbTitle_2,
                    // and a vitri outside "1" to "4" preselects nothing.
                    if (dr["vitri"].ToString() == "1") cbbTitle_1.SelectedItem = ecp;
                    if (dr["vitri"].ToString() == "2") cbbTitle_2.SelectedItem = ecp;
                    if (dr["vitri"].ToString() == "3") cbbTitle_3.SelectedItem = ecp;
                    if (dr["vitri"].ToString() == "4") cbbTitle_4.SelectedItem = ecp;
                }


            }));
        }
        /// <summary>
        /// Each thread only queues a dispatcher job, so the Joins return once the four jobs are
        /// posted, not when content is built. The panels are then filled one after another on the
        /// UI thread.
        /// </summary>
        private void ShowBD()
        {
            Thread t1 = new Thread(GetBaoCaoGrid_1);
            Thread t2 = new Thread(GetBaoCaoGrid_2);
            Thread t3 = new Thread(GetBaoCaoGrid_3);
            Thread t4 = new Thread(GetBaoCaoGrid_4);

            t1.Start();
            t2.Start();
            t3.Start();
            t4.Start();

            t1.Join();
            t2.Join();
            t3.Join();
            t4.Join();
        }
        /// <summary>
        /// Places the loading control in the first panel only.
        /// </summary>
        private void Loading()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                UC_Loading uc_loading = new UC_Loading();
                grid1.Children.Add(uc_loading);
            }));
        }
        private void Show_grid()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Each cached control is added only if it was set; a null entry leaves its grid
                // unchanged.
                if (uc_grid_1 != null) grid1.Children.Add(uc_grid_1);
                if (uc_grid_2 != null) grid2.Children.Add(uc_grid_2);
                if (uc_grid_3 != null) grid3.Children.Add(uc_grid_3);
                if (uc_grid_4 != null) grid4.Children.Add(uc_grid_4);
            }));
        }

        /// <summary>
        /// The grid is cleared before the null check, so a missing row always leaves the panel
        /// empty and its combo box unselected.
        /// </summary>
        private void GetBaoCaoGrid_1()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                grid1.Children.Clear();
                if (drshow1 == null)
                {
                    cbbTitle_1.SelectedItem = null;
                    return;
                }
                // The report content is built from the trimmed ma_bao_cao and id of drshow1, the
                // same pair the combo handler passes.
                grid1.Children.Add(
                    StartUp.GetReportContent(drshow1["ma_bao_cao"].ToString().Trim(),
                    drshow1["id"].ToString().Trim()));
            }));
        }
        private void GetBaoCaoGrid_2()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                grid2.Children.Clear();
                if (drshow2 == null)
                {
                    cbbTitle_2.SelectedItem = null;
                    return;
                }
                grid2.Children.Add(StartUp.GetReportContent(drshow2["ma_bao_cao"].ToString().Trim(),
                    drshow2["id"].ToString().Trim()));
            }));
        }
        private void GetBaoCaoGrid_3()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                grid3.Children.Clear();
                if (drshow3 == null)
                {
                    cbbTitle_3.SelectedItem = null;
                    return;
                }
                grid3.Children.Add(StartUp.GetReportContent(drshow3["ma_bao_cao"].ToString().Trim(),
                    drshow3["id"].ToString().Trim()));
            }));
        }
        private void GetBaoCaoGrid_4()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                grid4.Children.Clear();
                if (drshow4 == null)
                {
                    cbbTitle_4.SelectedItem = null;
                    return;
                }
                grid4.Children.Add(
                    StartUp.GetReportContent(drshow4["ma_bao_cao"].ToString().Trim(),
                    drshow4["id"].ToString().Trim()));
            }));
        }



        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            // Escape closes the dashboard from anywhere in the window.
            if (e.Key == Key.Escape) Close();
        }

        private void OnMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            // Menu items carry their source DataRow in Tag, set in Load_Menu, and items without a
            // Tag are ignored.
            MenuItem nmi = sender as MenuItem;
            if (nmi.Tag == null) return;
            DataRow dr = nmi.Tag as DataRow;

            string ma_bao_cao = dr["ma_bao_cao"].ToString().Trim();
            string id = dr["id"].ToString().Trim();
            // The menu always opens the report for the default unit StartUp.M_MA_DVCS_, whatever a
            // panel currently shows.
            PhongToBaoCao(ma_bao_cao, id, StartUp.M_MA_DVCS_);
        }

        private void menu_main_option_Click(object sender, RoutedEventArgs e)
        {
            Form frm = new Design
            {
                Title = this.Title
            };
            // The dialog is modal; once it closes, the window reloads so the menu and combo boxes
            // match the changed settings.
            frm.ShowDialog();
            Window_Loaded(null, null);
        }

        public delegate void RunDelegate();

        private void cbbTitle_1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clearing first means a deselected combo box leaves an empty panel. ReLoadData and
            // the btKhaibao handlers also call this with null arguments, so it reads only the
            // combo box itself.
            grid1.Children.Clear();//lay lai thong tin
            if (cbbTitle_1.SelectedItem == null) return;
            ExComboBoxDataItem Ecb = cbbTitle_1.SelectedItem as ExComboBoxDataItem;
            // The combo box's Value is the row's ma_bao_cao and the item's Tag is its id, both set
            // in Load_Menu.
            grid1.Children.Add(StartUp.GetReportContent(cbbTitle_1.Value.ToString().Trim(), Ecb.Tag.ToString().Trim()));
        }

        private void cbbTitle_2_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid2.Children.Clear();
            if (cbbTitle_2.SelectedItem == null) return;
            ExComboBoxDataItem Ecb = cbbTitle_2.SelectedItem as ExComboBoxDataItem;
            grid2.Children.Add(StartUp.GetReportContent(cbbTitle_2.Value.ToString().Trim(), Ecb.Tag.ToString().Trim()));
        }

        private void cbbTitle_3_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid3.Children.Clear();
            if (cbbTitle_3.SelectedItem == null) return;
            ExComboBoxDataItem Ecb = cbbTitle_3.SelectedItem as ExComboBoxDataItem;
            grid3.Children.Add(StartUp.GetReportContent(cbbTitle_3.Value.ToString().Trim(), Ecb.Tag.ToString().Trim()));
        }

        private void cbbTitle_4_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            grid4.Children.Clear();
            if (cbbTitle_4.SelectedItem == null) return;
            ExComboBoxDataItem Ecb = cbbTitle_4.SelectedItem as ExComboBoxDataItem;
            grid4.Children.Add(StartUp.GetReportContent(cbbTitle_4.Value.ToString().Trim(), Ecb.Tag.ToString().Trim()));
        }

        private void PhongToBaoCao(string ma_bao_cao, string id, string ma_dvcs)
        {
            // ShowBC is shown non-modally, so several enlarged reports can be open beside the
            // dashboard.
            ShowBC frm = new ShowBC(ma_bao_cao, id, ma_dvcs);
            frm.Show();
        }

        private void btPhongLon1_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_1.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string ma_dvcs_ = StartUp.M_MA_DVCS_;
            // When the panel has content, the enlarged view uses the unit that panel shows, read
            // through IBusinessCenter from its first child. For example, if the panel content's
            // Ma_dvcs is "B" while the default is "A", ShowBC opens with "B"; an empty panel falls
            // back to StartUp.M_MA_DVCS_.
            if (grid1.Children.Count != 0)
            {
                IBusinessCenter f = grid1.Children[0] as IBusinessCenter;
                ma_dvcs_ = f.Ma_dvcs;
            }
            PhongToBaoCao(cbbTitle_1.Value.ToString().Trim(), Ecb.Tag.ToString().Trim(), ma_dvcs_);
        }

        private void btPhongLon2_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_2.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string ma_dvcs_ = StartUp.M_MA_DVCS_;
            if (grid2.Children.Count != 0)
            {
                IBusinessCenter f = grid2.Children[0] as IBusinessCenter;
                ma_dvcs_ = f.Ma_dvcs;
            }
            PhongToBaoCao(cbbTitle_2.Value.ToString().Trim(), Ecb.Tag.ToString().Trim(), ma_dvcs_);
        }

        private void btPhongLon3_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_3.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string ma_dvcs_ = StartUp.M_MA_DVCS_;
            if (grid3.Children.Count != 0)
            {
                IBusinessCenter f = grid3.Children[0] as IBusinessCenter;
                ma_dvcs_ = f.Ma_dvcs;
            }
            PhongToBaoCao(cbbTitle_3.Value.ToString().Trim(), Ecb.Tag.ToString().Trim(), ma_dvcs_);
        }

        private void btPhongLon4_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_4.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string ma_dvcs_ = StartUp.M_MA_DVCS_;
            if (grid4.Children.Count != 0)
            {
                IBusinessCenter f = grid4.Children[0] as IBusinessCenter;
                ma_dvcs_ = f.Ma_dvcs;
            }
            PhongToBaoCao(cbbTitle_4.Value.ToString().Trim(), Ecb.Tag.ToString().Trim(), ma_dvcs_);
        }

        private void btKhaibao1_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_1.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string id = Ecb.Tag.ToString().Trim();
            // The settings row is fetched again by id, and a null result aborts without opening a
            // dialog.
            DataRow dr = StartUp.GetBusinessCenterInfo(id);
            if (dr == null) return;
            // The dialog is bound to the whole table that contains the fetched row, not to the row
            // itself.
            Form frm = new FrmKhaibaoTk
            {
                DataContext = dr.Table
            };
            bool? locret = frm.ShowDialog();
            // GetValueOrDefault is false for both null and false, so only an explicit true result
            // reloads the panel.
            if ((!locret.GetValueOrDefault()) || !locret.HasValue) return;
            // Re-running the selection handler clears the grid and adds freshly built content for
            // the same report.
            cbbTitle_1_SelectedItemChanged(cbbTitle_1, null);
        }

        private void btKhaibao2_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_2.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string id = Ecb.Tag.ToString().Trim();
            DataRow dr = StartUp.GetBusinessCenterInfo(id);
            if (dr == null) return;
            Form frm = new FrmKhaibaoTk
            {
                DataContext = dr.Table
            };
            bool? locret = frm.ShowDialog();
            if ((!locret.GetValueOrDefault()) || !locret.HasValue) return;
            cbbTitle_2_SelectedItemChanged(cbbTitle_2, null);
        }

        private void btKhaibao3_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_3.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string id = Ecb.Tag.ToString().Trim();
            DataRow dr = StartUp.GetBusinessCenterInfo(id);
            if (dr == null) return;
            Form frm = new FrmKhaibaoTk
            {
                DataContext = dr.Table
            };
            bool? locret = frm.ShowDialog();
            if ((!locret.GetValueOrDefault()) || !locret.HasValue) return;
            cbbTitle_3_SelectedItemChanged(cbbTitle_3, null);
        }

        private void btKhaibao4_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem Ecb = cbbTitle_4.SelectedItem as ExComboBoxDataItem;
            if (Ecb == null) return;
            string id = Ecb.Tag.ToString().Trim();
            DataRow dr = StartUp.GetBusinessCenterInfo(id);
            if (dr == null) return;
            Form frm = new FrmKhaibaoTk
            {
                DataContext = dr.Table
            };
            bool? locret = frm.ShowDialog();
            if ((!locret.GetValueOrDefault()) || !locret.HasValue) return;
            cbbTitle_4_SelectedItemChanged(cbbTitle_4, null);
        }

        private void txtNgayLoc_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs only when the date actually changed, so leaving the box without editing it does
            // not reload all four panels. An empty box triggers no reload.
            if (txtNgayLoc.Value != null && ngayBaoCao != (DateTime)txtNgayLoc.Value)
            {
                // The show message goes from its own thread because SendMessage blocks until the
                // waiting window handles it.
                Thread th_sh = new Thread(ShowLoading);
                th_sh.Start();
                Thread th_re = new Thread(ReLoadData);
                th_re.Start();
                // ReLoadData only posts its work to the dispatcher, so this Join returns almost at
                // once. The reload itself starts only after this handler returns, because the
                // handler runs on the UI thread.
                th_re.Join();
                // The hide message is sent about three seconds later by Stop_Loading, no matter
                // whether the reload has finished.
                Thread th_stop = new Thread(Stop_Loading);
                th_stop.Start();
            }
        }
        private void ReLoadData()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
           {
               // The new date is stored before the panels are rebuilt, so the next focus loss with
               // the same date triggers no reload.
               ngayBaoCao = (DateTime)txtNgayLoc.Value;
               // Each handler clears its grid and re-adds content for its current selection;
               // panels with no selection end up empty.
               cbbTitle_1_SelectedItemChanged(null, null);
               cbbTitle_2_SelectedItemChanged(null, null);
               cbbTitle_3_SelectedItemChanged(null, null);
               cbbTitle_4_SelectedItemChanged(null, null);
           }));
        }
        private void ShowLoading()
        {
            // SendMessage is called with the handle held by StartupBase.SysObj, the show code in
            // Msg and the fixed value 49 in lParam.
            SendMessage(StartupBase.SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, IntPtr.Zero, (IntPtr)49);
        }
        private void Stop_Loading()
        {
            // This blocks only this worker thread; the UI thread keeps running the queued reload
            // meanwhile.
            System.Threading.Thread.Sleep(3000);
            SendMessage(StartupBase.SysObj.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, (IntPtr)49);
        }
    }
}
