/*
 * Main startup page that builds the application's menus and launches the modules they point to. On
 * its first Loaded event it fills the top menu from an XML file, filters the loader's command
 * table by the user's rights and registration into ListCommand and binds its tree to obMenu, and
 * wires the graphic hotspot menu. It then fills the status bar, launches auto-start and first-time
 * modules, and starts a background loop that refreshes the database in batches of 30. Selecting an
 * obMenu group loads that group's images and hotspots into IMGraphicMenu. Clicking a hotspot
 * either runs its procedure or opens the shared context menu cm with the hotspot's children. Every
 * launch from the menus, lists, hotspots and command box goes through CallModule, which also
 * counts usage and can put a command into txtcommand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using JalroTra;
using System.Diagnostics;
using Infragistics.Windows.Controls;
using System.IO;
using System.Data.SqlClient;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using SmWinLib;
using System.Xml;
using SmErrorLib;  
using System.ComponentModel;
namespace xStartup
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView2 : Page
    {
        /// <summary>
        /// Deferred LINQ query assigned in LoadingOutLookToolBar; each enumeration re-reads
        /// tbCommand and the current Is_Admin and M_Rights fields, and it stays null until that
        /// method has run, so the hotspot and list handlers depend on it.
        /// </summary>
        IEnumerable<SmDefine.Command> ListCommand =null;
        /// <summary>
        /// Command tree from GenTreeMenu.AddTree; the first build becomes obMenu's DataContext, and
        /// a null value makes LoadingOutLookToolBar bind again.
        /// </summary>
        List<SmDefine.Command> MenuList = null;
        /// <summary>
        /// Popup listing a hotspot's children; cm_Opened and cm_Closed attach and detach click
        /// handlers on its items each time it opens and closes.
        /// </summary>
        ContextMenu cm = new ContextMenu();
        ContextMenu cm2 = new ContextMenu();
        BitmapImageHelper bitmapImageHelper= new BitmapImageHelper();
        bool hpFound=false;
        /// <summary>
        /// Row offset passed to RefreshDatabase; it grows by 30 after each batch that returns a
        /// positive result.
        /// </summary>
        int ReccnoRefresh = 0;
        /// <summary>
        /// Scalar from the latest refresh batch, written on the worker thread and read in the
        /// completion handler.
        /// </summary>
        int RefreshResult = 0;
        String AppPath;
        DataTable tbCommand;
        ImageMap.MyRectangle HotRect = new ImageMap.MyRectangle();
        /// <summary>
        /// Parsed level_id of the current user; 1 skips the rights filter, and a failed parse
        /// leaves 0.
        /// </summary>
        int Is_Admin;
        /// <summary>
        /// Menu ids from the user's right_mask split on '/', so "/A/B/" yields "", "A", "B", "".
        /// </summary>
        List<string> M_Rights;
        /// <summary>
        /// Map-image colour of the region the pointer was last in; cm_MouseMove closes cm when the
        /// colour under the pointer no longer matches it.
        /// </summary>
        System.Drawing.Color oldColor;
        /// <summary>
        /// t1 and t2 throttle cm_MouseMove: a check runs only when more than 100 ms have passed
        /// since t1.
        /// </summary>
        DateTime t1 = DateTime.Now;
        DateTime t2 = DateTime.Now;
        List<SmDefine.Command> ListMenu1 = null;
        List<SmDefine.Command> ListMenu2 = null;
        List<SmDefine.Command> ListMenu3 = null;
        /// <summary>
        /// Menu handed to InitMenuItemsToMainMenu; LoadDynamicMenu and GenerateMenusFromXML add
        /// their items to it.
        /// </summary>
        Menu mainMenu;
        XmlDocument objXML;
        /// <summary>
        /// Set to mainMenu by GenerateMenusFromXML and returned by LoadDynamicMenu;
        /// LoadingOutLookToolBar calls UpdateLayout on it when rebuilding.
        /// </summary>
        Menu objMenu;
        /// <summary>
        /// Last top-level item created by LoadDynamicMenu; the registration item is added to it on
        /// the first pass.
        /// </summary>
        MenuItem mItem = new MenuItem();
        /// <summary>
        /// Guards MainView_Loaded, because Loaded can be raised again when the page is reattached;
        /// it is set only after a run that completes without an exception.
        /// </summary>
        bool IsLoaded = false;
        public MainView2()
        {
            this.InitializeComponent();
            // The command box gets the shared loader before any user input reaches it.
            this.txtcommand.SysObj = Startup.loader;

            this.Unloaded += new RoutedEventHandler(MainView_Unloaded);
        }

        /// <summary>
        /// CLR wrapper for SysObjProperty; the default value is null.
        /// </summary>
        public SysLib.SysObject BindingSysObj
        {
            get { return (SysLib.SysObject)GetValue(SysObjProperty); }
            set { SetValue(SysObjProperty, value); }
        }
        public static readonly DependencyProperty SysObjProperty =
            DependencyProperty.Register("BindingSysObj", typeof(SysLib.SysObject), typeof(MainView2), new UIPropertyMetadata(null));

        private void OnDragMoveWindow(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Closing is cancelled while any process id in SysClient still resolves to a running
        /// process; otherwise the user must confirm.
        /// </summary>
        private void MainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool Startupexiting = false;
            foreach (int Pid in Startup.loader.SysClient)
            {
                Process callProcess = null;
                try
                {
                    // GetProcessById throws ArgumentException for a process that is not running,
                    // so that id counts as ended and the loop goes on.
                    callProcess = Process.GetProcessById(Pid);
                }
                catch (ArgumentException)
                {
                }
                if (callProcess != null)
                {
                    // One live process is enough to block closing, so the loop stops at the first.
                    Startupexiting = true;
                    break;
                }
            }
            if (Startupexiting)
            {
                // The close is cancelled before the warning is shown, and the warning offers only
                // OK, so the user cannot override it.
                e.Cancel = true;
                MessageBoxResult resultExit = JalroTra.ExMessageBox.Show(Startup.loader, SmResourceString.StWarningExitStartUp, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);                               
            }
            else
            {
                // No is the default button; only an explicit Yes lets the close go ahead.
                if (JalroTra.ExMessageBox.Show(Startup.loader, SmResourceString.StConfirmExit, "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Path relative to Startup.AppPath, loaded in LoadDynamicMenu.
        /// </summary>
        public String XMLMenuFile = SmDefine.XMLMenuFile;

        /// <summary>
        /// Runs in a fixed order: the top menu, then ListCommand and obMenu, which the hotspot and
        /// selection handlers need, then hotspot events, the status bar, auto-start modules and
        /// first-time modules. Any exception is logged and leaves IsLoaded false.
        /// </summary>
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {

            if (IsLoaded)
            {
                return;
            }
            try
            {
                InitMenuItemsToMainMenu(MainMenu);
                LoadingOutLookToolBar();
                InitHostSpotEvent();
                LoadInfoStatusBar();

                CallStartUpMenu();

                //Load Menu 1st Time
                Run1stTimesMenu();
                txtcommand.SelectAllOnFocus = true;
                // Selecting the first group waits until ApplicationIdle, so obMenu has generated
                // its items from the DataContext just set; the change raises
                // obMenu_SelectionChanged, which loads that group's graphic.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(delegate() { obMenu.SelectedIndex = 0; }));
                {
                    // The worker chains batches: each DoWork calls RefreshDatabase with the
                    // current offset and a size of 30, and a completion with no error and a
                    // positive result advances the offset and reruns the same worker. For results
                    // 5, 3, 0 the offsets sent are 0, 30 and 60, and then it stops.
                    System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork += (object s1, System.ComponentModel.DoWorkEventArgs e1) =>
                    {
                        SqlCommand cmd = new SqlCommand("RefreshDatabase");
                        cmd.Parameters.Add("pi_Reccno", SqlDbType.Int).Value = ReccnoRefresh;
                        cmd.Parameters.Add("pi_NumRecord", SqlDbType.Int).Value = 30;
                        // A null or non-integer scalar throws in DoWork, which reaches the
                        // completion handler as e2.Error and ends the chain.
                        RefreshResult = (int)Startup.loader.ExcuteScalar(cmd);
                    };
                    worker.RunWorkerCompleted += (object s2, System.ComponentModel.RunWorkerCompletedEventArgs e2) =>
                    {
                        if (e2.Error == null && RefreshResult > 0)
                        {
                            ReccnoRefresh += 30;
                            worker.RunWorkerAsync();
                        }
                    };
                    worker.RunWorkerAsync();
                }
                IsLoaded = true;                

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Splits the default connection string on ';' and each part on '=', comparing the key
        /// trimmed and upper-cased. "Data Source=srv01;Initial Catalog=db1" gives server "srv01"
        /// and database "db1"; a value is only the text between the first and second '='.
        /// </summary>
        private void LoadInfoStatusBar()
        {
            String csString = Startup.loader.DEFAULT_CONNECTION_STRING;

            String[] csArray = csString.Split(';');
            string str;
            for (int i = 0; i < csArray.Length; i++)
            {
                str = csArray[i];
                // Empty segments, such as one after a trailing ';', give an empty key and match no
                // case.
                switch (str.Split('=')[0].ToUpper().Trim())
                {
                    case "DATA SOURCE":
                        this.txtServer.Text = (Startup.M_LAN == "V" ? "Máy" : "Serveur") + str.Split('=')[1].Trim();
                        this.txtServer.ToolTip = this.txtServer.Text;
                        break;
                    case "INITIAL CATALOG":
                        this.txtDatabase.Text = (Startup.M_LAN == "V" ? "Cơ Sở Dữ Liệu" : "Base") + str.Split('=')[1].Trim();
                        this.txtDatabase.ToolTip = this.txtDatabase.Text;
                        break;
                }
            }

            // UserInfo and dtVersion must each have at least one row, or indexing Rows[0] throws.
            this.txtUser.Text = (Startup.M_LAN == "V" ? "Sử Dụng" : "Utilisant") + Startup.loader.UserInfo.Rows[0]["ma_nsd"].ToString().Trim();

            this.txtVersion.Text = (Startup.M_LAN == "V" ? "Phiên Bản" : "Version") + Startup.dtVersion.Rows[0]["sVersion"].ToString().Trim();

            // The unit shows as empty when DmdvcsInfo has no rows; the label keeps the raw code
            // while the link text is trimmed.
            this.txtma_dvcs.Text = (Startup.M_LAN == "V" ? "Đơn vị:" : "Unité:") + (Startup.loader.DmdvcsInfo.Rows.Count > 0 ?
                    Startup.loader.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString() : "");
            lkMa_dvcs.Inlines.Clear();
            lkMa_dvcs.Inlines.Add(Startup.loader.DmdvcsInfo.Rows.Count > 0 ?
                    Startup.loader.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim() : "");

        }

        /// <summary>
        /// Runs only when system variable A89, split on ';', has at least two parts and the first
        /// equals TrueStr; the second part is the list of menu ids to open.
        /// </summary>
        private void Run1stTimesMenu()
        {
            string[] str_var = Startup.loader.GetSysVar("A89").ToString().Split(';');
            if (str_var[0] == SmDefine.TrueStr && str_var.Length >= 2)
            {
                // CHARINDEX needs each trimmed menu_id followed by a comma in the list: "M1,M2,"
                // matches M1 and M2, "M1,M2" matches only M1, and any id that ends another listed
                // id also matches.
                SqlCommand cmdSqlCommand = new SqlCommand("Select menu_id,procedure From Menu Where " +
                    " Charindex(RTrim(menu_id)+',',@Pr1)>0");
                cmdSqlCommand.Parameters.Add("@Pr1", SqlDbType.Char).Value = str_var[1];
                DataTable dt = Startup.loader.ExcuteReader(cmdSqlCommand).Tables[0];

                foreach (DataRow drRow in dt.Rows)
                {
                    // Synchronization runs before the existence check, so the check sees the file
                    // as it is after the call.
                    Startup.loader.SynchroFile(SmDefine.SynchroFileTitle, drRow["procedure"].ToString());

                    if (File.Exists(Startup.loader.M_StartUp_Path + drRow["procedure"].ToString()))
                        CallModule(drRow["procedure"].ToString(), drRow["menu_id"].ToString(), false);
                    else
                    {
                        // A missing file only produces a message naming the menu id and file; the
                        // loop goes on with the next row.
                        MessageBoxResult result = JalroTra.ExMessageBox.Show(532, Startup.loader, string.Format("{0}Bạn không có quyền truy cập vào chức năng:{1},{0}File:{2} không tồn tại.", Environment.NewLine, drRow["menu_id"], drRow["procedure"]), Startup.loader.GetSysVar("A106").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
        }


        private void CallStartUpMenu()
        {
            {
                // Every menu row with a non-null procedure whose right_mask contains "/AUT/" is
                // synchronized and launched without a file-existence check, and without updating
                // txtcommand.
                DataTable dt = Startup.loader.ExcuteReader(new SqlCommand("Select menu_id,procedure " +
                    " From Menu Where procedure is not null and CHARINDEX('/AUT/',right_mask)>0 ")).Tables[0];
                foreach (DataRow drRow in dt.Rows)
                {
                    Startup.loader.SynchroFile(SmDefine.SynchroFileTitle, drRow["procedure"].ToString());
                    CallModule(drRow["procedure"].ToString(), drRow["menu_id"].ToString(), false);
                }
            }
        }

        #region HostSpotEvent 
        /// <summary>
        /// Sets how IMGraphicMenu reacts to the pointer, routes hotspot clicks to
        /// IMGraphicMenu_HotSpotClicked and hooks cm's open and close for click wiring.
        /// </summary>
        private void InitHostSpotEvent()
        {
            IMGraphicMenu.EnableTipsOnMouseMove = false;
            IMGraphicMenu.IsEnableCoverColorOnMouseMove = true;
            IMGraphicMenu.IsEnableCoverColorOnMouseClick = true;
            IMGraphicMenu.HotSpotClicked += new EventHandler<HotSpotEventArgs>(IMGraphicMenu_HotSpotClicked);
            cm.Opened += new RoutedEventHandler(cm_Opened);
            cm.Closed += new RoutedEventHandler(cm_Closed);
            System.Windows.Media.SolidColorBrush bColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(32,105,144));
            cm.Foreground = bColor;


        }

        private void cm_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Returns true when the pointer lies inside the item's box, with X and Y above 0 and at
        /// most the actual size, or, checked recursively, inside any descendant item. Every child
        /// must be a MenuItem for the cast to work.
        /// </summary>
        private bool CheckInItem(MenuItem it, MouseEventArgs e)
        {
            bool InItem = false;
            Point r = e.GetPosition(it);
            if (r.X <= 0 || r.Y <= 0 || r.X > it.ActualWidth || r.Y > it.ActualHeight)
            {
                MenuItem i;
                foreach (object o in it.Items)
                {
                    i = (MenuItem)o;
                    InItem = InItem || CheckInItem(i, e);
                }
            }
            else
            {
                InItem = true;
            }
            return InItem;
        }
        /// <summary>
        /// Keeps cm open while the pointer is over cm or its submenus. Otherwise it closes cm when
        /// the pointer reaches a map region of another colour or leaves the map.
        /// </summary>
        private void cm_MouseMove(object sender, MouseEventArgs e)
        {
            t2 = DateTime.Now;
            if ((t2 - t1).TotalMilliseconds > 100)
            {
                try
                {
                    Point p = e.GetPosition(cm);
                    // Ratios of image pixels to rendered size map the pointer onto the map bitmap:
                    // with a source 800 wide shown 400 wide the ratio is 2, so pointer X 150 reads
                    // pixel 300.
                    double width = IMGraphicMenu.Source.Width / IMGraphicMenu.ActualWidth;
                    double height = IMGraphicMenu.Source.Height / IMGraphicMenu.ActualHeight;
                    Point r = e.GetPosition(IMGraphicMenu);
                    System.Drawing.Bitmap myMap = bitmapImageHelper.ConvertBitMapImageToBitmap(IMGraphicMenu.MapImage.Source as BitmapSource);
                    Point rCor = new Point(r.X * width, r.Y * height);
                    bool IsInItem = (p.X >= 0 && p.Y >= 0 && p.X <= cm.ActualWidth && p.Y <= cm.ActualHeight);
                    MenuItem ito;

                    foreach (object o in cm.Items)
                    {
                        ito = (MenuItem)o;
                        IsInItem = IsInItem || CheckInItem(ito, e);

                    }

                    // The early return skips updating t1, so the next move is checked at once.
                    if (IsInItem)
                    {
                        myMap.Dispose();
                        return;
                    }

                    // Strict comparisons treat pixel row and column 0 as outside the map.
                    if (rCor.X > 0 && rCor.Y > 0 && rCor.X < myMap.Width && rCor.Y < myMap.Height)
                    {
                        System.Drawing.Color currColor = myMap.GetPixel((int)rCor.X, (int)rCor.Y);
                        // A change of colour means the pointer left the hotspot's region, so cm
                        // closes and the new colour becomes the reference.
                        if (!bitmapImageHelper.SoSanhMau(currColor, oldColor))
                        {
                            if (cm.IsOpen)
                                cm.IsOpen = false;
                            oldColor = currColor;
                        }
                    }
                    else
                    {
                        cm.IsOpen = false;
                        // Leaving the map closes cm and resets the reference colour to
                        // AntiqueWhite.
                        oldColor = System.Drawing.Color.AntiqueWhite;
                    }
                    t1 = DateTime.Now;
                    myMap.Dispose();
                }
                catch (Exception exp)
                {
                    ErrorLog.CatchMessage(exp);
                }
            }

        }

        /// <summary>
        /// Resets both timestamps so throttling starts fresh, and stores the hotspot's colour as
        /// the reference for cm_MouseMove. A hotspot without a procedure gets cm rebuilt from its
        /// children, nested through AddChildItem.
        /// </summary>
        private void IMGraphicMenu_HotSpotFound(object sender, HotSpotEventArgs e)
        {

            t1 = t2 = DateTime.Now;
            System.Windows.Media.Color c = e.HotSpot.HotSpotColor;
            oldColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            HotRect = e.RectHot;
            if (string.IsNullOrEmpty(e.HotSpot.Command.procedure))
            {
                cm.Items.Clear();
                // Only menu_id0 is trimmed before comparing; the hotspot's menu_id is used as it
                // is.
                foreach (SmDefine.Command drCommand in ListCommand.Where(p => p.menu_id0.Trim() == e.HotSpot.Command.menu_id))
                {
                    MenuItem miCommand = new MenuItem();
                    miCommand.Header = Startup.M_LAN == "V" ? drCommand.bar : drCommand.bar2;
                    miCommand.Tag = drCommand;
                    if (string.IsNullOrEmpty(drCommand.procedure))
                    {
                        AddChildItem(ref miCommand, drCommand.menu_id);
                    }
                    cm.Items.Add(miCommand);
                }
            }
        }

        /// <summary>
        /// Adds, depth first, every command whose trimmed menu_id0 equals menu_id, recursing into
        /// those without a procedure; the parent links must form no cycle, or recursion never ends.
        /// </summary>
        void AddChildItem(ref MenuItem parentItem, string menu_id)
        {
            MenuItem miCommand;
            foreach (SmDefine.Command drCommand in ListCommand.Where(p => p.menu_id0.Trim() == menu_id))
            {
                miCommand = new MenuItem();
                miCommand.Header = Startup.M_LAN == "V" ? drCommand.bar : drCommand.bar2;
                miCommand.Tag = drCommand;
                if (string.IsNullOrEmpty(drCommand.procedure))
                {
                    AddChildItem(ref miCommand, drCommand.menu_id);
                }
                parentItem.Items.Add(miCommand);
            }

        }

        /// <summary>
        /// Attaches miCommand_Click to the item and all its descendants; paired with
        /// RemoveChildItemEvent so that each opening of cm holds one subscription per item.
        /// </summary>
        void AddChildItemEvent(MenuItem it)
        {
            it.Click += new RoutedEventHandler(miCommand_Click);
            foreach (object o in it.Items)
            {
                MenuItem i = (MenuItem)o;
                AddChildItemEvent(i);
            }
        }

        void RemoveChildItemEvent(MenuItem it)
        {
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal.
            it.Click -= new RoutedEventHandler(miCommand_Click);
            foreach (object o in it.Items)
            {
                MenuItem i = (MenuItem)o;
                RemoveChildItemEvent(i);
            }
        }

        void cm_Closed(object sender, RoutedEventArgs e)
        {
            foreach (object o in cm.Items)
            {
                MenuItem i = (MenuItem)o;
                RemoveChildItemEvent(i);
            }
        }

        void cm_Opened(object sender, RoutedEventArgs e)
        {
            foreach (object o in cm.Items)
            {
                MenuItem i = (MenuItem)o;
                AddChildItemEvent(i);
            }
        }

        /// <summary>
        /// MenuItem.Click bubbles, so a click on a nested item also reaches its parents' handlers;
        /// the procedure check makes group items, which have none, do nothing.
        /// </summary>
        void miCommand_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (!string.IsNullOrEmpty((mi.Tag as SmDefine.Command).procedure))
            {
                CallModule((mi.Tag as SmDefine.Command).procedure, (mi.Tag as SmDefine.Command).menu_id);
            }

        }
        private void MainView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Builds ListCommand from the loader's command table, keeping rows the user may use and,
        /// when registration data has more than 16 rows, only rows whose trimmed menu_id0 appears
        /// in row 16's regother. Backslashes are removed from that value and it is split on ';'.
        /// Rows are ordered by menu_id0, stt and menu_id.
        /// </summary>
        private void LoadingOutLookToolBar()
        {
            Int32.TryParse(Startup.CurrentUserInfo.Rows[0]["level_id"].ToString(), out Is_Admin);
            try
            {
                tbCommand = Startup.loader.CommandInfo;
                DataTable rInfo = Startup.loader.GetRegInfo();
                string[] rPhanHe=null;
                if ((rInfo != null) && rInfo.Rows.Count > 16)
                {
                    rPhanHe = rInfo.Rows[16]["regother"].ToString().Replace(@"\","").Split(';');
                }
                M_Rights = new List<string>(Startup.CurrentUserInfo.Rows[0]["right_mask"].ToString().Split('/'));            
                // The menu_id is compared with the rights list as stored, without trimming.
                ListCommand = from currMenuList
                              in tbCommand.AsEnumerable().Where(p => (Is_Admin == 1 || M_Rights.Contains(p.Field<string>("menu_id"))) && ((rPhanHe != null) ? rPhanHe.Contains(p.Field<string>("menu_id0").Trim()) : true ))
                              orderby currMenuList.Field<string>("menu_id0"), currMenuList.Field<System.Nullable<int>>("stt"), currMenuList.Field<string>("menu_id")
                              select new SmDefine.Command() {
                                    menu_id =  currMenuList.Field<string>("menu_id"),
                                    menu_id0 = currMenuList.Field<string>("menu_id0"),
                                    bar = currMenuList.Field<string>("bar"),
                                    bar2 = currMenuList.Field<string>("bar2"),
                                    short_bar = currMenuList.Field<string>("short_bar"),
                                    short_bar2 = currMenuList.Field<string>("short_bar2"),
                                    nh_menu = currMenuList.Field<string>("nh_menu"),
                                    left_menu = currMenuList.Field<string>("left_menu"),
                                    procedure = currMenuList.Field<string>("procedure"),
                                    picture = currMenuList.Field<string>("picture"),
                                    Process_Pic = currMenuList.Field<string>("Process_Pic"),
                                    Process_Pic2 = currMenuList.Field<string>("Process_Pic2"),
                                    Process_Pic3 = currMenuList.Field<string>("Process_Pic3"),
                                    Process_Pic4 = currMenuList.Field<string>("Process_Pic4"),
                                    Color_Menu = currMenuList.Field<string>("Color_Menu"),
                                    Color = currMenuList.Field<System.Nullable<int>>("Color"),
                                    Stt = currMenuList.Field<System.Nullable<int>>("stt"),
                                    
                              };

                        

                // The first build binds the tree to obMenu; a later build with MenuList set
                // replaces the list and only refreshes layout, while Transitem_Click clears
                // MenuList to force the binding path.
                GenTreeMenu gTree = new GenTreeMenu(); ;
                if (MenuList != null)
                {
                    MenuList.Clear();
                    MenuList = null;

                    MenuList =  gTree.AddTree("", ListCommand);
                    objMenu.UpdateLayout();
                }
                else
                {
                    MenuList = gTree.AddTree("", ListCommand);
                    obMenu.DataContext = MenuList;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        public void InitMenuItemsToMainMenu(Menu mainMenu)
        {
            // The target menu is stored before LoadDynamicMenu, which adds items to this.mainMenu;
            // the returned menu is discarded.
            this.mainMenu = mainMenu;
            Menu objMenu = LoadDynamicMenu();
        }
        /// <summary>
        /// hàm hỗ trợ khởi tạo menu từ file XML
        /// </summary>
        public Menu LoadDynamicMenu()
        {
            // The title is the registered name only when registration info exists and row 12's
            // regother, upper-cased, equals Active. A non-null table must have at least 13 rows,
            // and row 0 or 3 supplies the name by language.
            DataTable dtTable = Startup.loader.GetRegInfo();
            bool RegOK = true;

            if (dtTable == null)
                RegOK = false;
            else if (dtTable.Rows[12]["regother"].ToString().ToUpper() != SmDefine.Active)
                RegOK = false;

            if (RegOK)
                Title = Startup.M_LAN == "V" ? dtTable.Rows[0]["regother"].ToString() : dtTable.Rows[3]["regother"].ToString();
            else
                Title = Startup.M_LAN == "V" ? "Chưa Đăng Ký Sử Dụng !!!" : "Pas Encore enregistré!!!";

            objXML = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            objXML.XmlResolver = null;
            objXML.Load(Startup.AppPath + XMLMenuFile);

            XmlElement root = objXML.DocumentElement;
            bool flag = false;

            // Each child of the document's first node becomes a top-level item with its subtree;
            // only the first of them gets the registration item, through flag.
            foreach (XmlNode rt in objXML.FirstChild.ChildNodes)
            {
                mItem = new MenuItem();
                // Every child node must carry both ten and ten2 attributes, or reading Value
                // throws.
                mItem.Header = Startup.M_LAN == "V" ? rt.Attributes["ten"].Value : rt.Attributes["ten2"].Value;
                mainMenu.Items.Add(mItem);

                GenerateMenusFromXML(rt, (MenuItem)mainMenu.Items[mainMenu.Items.Count - 1]);

                if (!flag)
                {
                    MenuItem mLine = new MenuItem();
                    mLine.Header = Startup.M_LAN == "V" ? SmDefine.O_Users : SmDefine.OI_Users;
                    mLine.Click += new RoutedEventHandler(Regitem_Click);
                    mItem.Items.Add(mLine);
                    flag = true;
                }
                InitSysOption();
            }


            // WorkShops and the right-aligned language toggle always come after the XML items.
            MenuItem mInfo = new MenuItem();
            mInfo.Header = Startup.M_LAN == "V" ? "Sự Kiện" : "WorkShops";
            mInfo.Click += new RoutedEventHandler(WorkShopitem_Click);
            mainMenu.Items.Add(mInfo);

            MenuItem mTrans = new MenuItem();
            mTrans.Header = Startup.M_LAN == "V" ? "Việt" : "Français";
            mTrans.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            mTrans.Click += new RoutedEventHandler(Transitem_Click);
            mainMenu.Items.Add(mTrans);

            return objMenu;
        }


        private void WorkShopitem_Click(object sender, RoutedEventArgs e)
        {
            // At most one matching row is launched, because of the break.
            DataRow[] infxml = Startup.loader.CommandInfo.Select("procedure='Workshops/GXX/GWXX/Welcome.xaml'");
            foreach (DataRow r in infxml)
            {
                CallModule(r["procedure"].ToString(), r["menu_id"].ToString());
                break;
            }

        }

        /// <summary>
        /// The language flips between "V" and "E" before anything is rebuilt, so the new captions
        /// use it. The obMenu selection is restored by index, which works only while the group
        /// order stays the same.
        /// </summary>
        private void Transitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Startup.M_LAN = Startup.M_LAN == "V" ? "E" : "V";
                Startup.loader.SetOption("LAN", Startup.M_LAN);
                UpdateOption();
                Startup.loader.UpdateCommand(Startup.M_LAN,1);
                int selIndex = (this.obMenu.SelectedItem == null ? -1 : this.obMenu.SelectedIndex);

                // Clearing the menu and MenuList makes the following calls rebuild both from
                // scratch and rebind obMenu.
                MainMenu.Items.Clear();
                MenuList = null;
                InitMenuItemsToMainMenu(MainMenu);
                LoadingOutLookToolBar();
                LoadInfoStatusBar();
                if (selIndex >= 0)
                    obMenu.SelectedItem = obMenu.Items[selIndex];
                Startup.SetRegistryValue(SmDefine.LAN, Startup.M_LAN);
                Startup.SaveRegistryValue();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }
        private void UpdateOption()
        {
            // Writes the new language code and the user's reccno into the SYSOPTIONS rows whose
            // regother equals "LAN"; the affected-row count is ignored.
            SqlCommand cmd = new SqlCommand("UPDATE SYSOPTIONS SET REGOTHER=@PI_VALUE,UPD=@pi_reccno WHERE regother=@PI_OPTION");
            cmd.Parameters.Add("@PI_OPTION", SqlDbType.Char).Value = "LAN";
            cmd.Parameters.Add("@PI_VALUE", SqlDbType.NVarChar).Value = Startup.M_LAN;
            cmd.Parameters.Add("@pi_reccno", SqlDbType.VarChar).Value = Startup.loader.UserInfo.Rows[0]["reccno"];
            int result = Startup.loader.ExcuteNonQuery(cmd);
        }



        /// <summary>
        /// Uses the same registration test as LoadDynamicMenu; a registered copy asks for
        /// confirmation, with No as the default, before showing the activation dialog. Errors are
        /// shown in a message box, not logged.
        /// </summary>
        private void Regitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dtTable = Startup.loader.GetRegInfo();
                bool RegOK = true;

                if (dtTable == null)
                    RegOK = false;
                else if (dtTable.Rows[12]["regother"].ToString().ToUpper() != SmDefine.Active)
                    RegOK = false;

                if (RegOK)
                {
                    MessageBoxResult result = JalroTra.ExMessageBox.Show(Startup.loader, SmResourceString.StRegForActive, "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    if (result == MessageBoxResult.Yes)
                    {
                        Startup.frmActive.ShowDialog();
                    }
                }
                else
                    Startup.frmActive.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void InitSysOption()
        {
        }



        /// <summary>
        /// Tạo menu từ node XML
        /// </summary>
        /// <param name="objNode">Node XML</param>
        /// <param name="mItm">Item tương ứng trong Menu</param>
        private void GenerateMenusFromXML(XmlNode objNode, MenuItem mItm)
        {
            MenuItem mLine = new MenuItem();
            // Depth first: each child node becomes an item holding the node in Tag, only nodes
            // with an exefile attribute get a click handler, and every node recurses whether or
            // not it has one.
            foreach (XmlNode rt in objNode.ChildNodes)
            {
                mLine = new MenuItem();
                mLine.Header = Startup.M_LAN == "V" ? rt.Attributes["ten"].Value : rt.Attributes["ten2"].Value;
                mLine.Tag = rt;
                mItm.Items.Add(mLine);
                if (rt.Attributes["exefile"] != null)
                {
                    mLine.Click += new RoutedEventHandler(CallFunction);
                }
                GenerateMenusFromXML(rt, (MenuItem)mItm.Items[mItm.Items.Count - 1]);
            }
            // Runs at every recursion level and leaves objMenu equal to mainMenu.
            objMenu = mainMenu;
        }

        /// <summary>
        /// Click từ menu để gọi form
        /// </summary>
        private void CallFunction(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var objNode = (XmlNode)mi.Tag;
            try
            {
                // Synchronizes the executable, then starts it from AppPath with the node's proc
                // attribute as its arguments; a missing proc attribute throws and is logged.
                Startup.loader.SynchroFile(SmDefine.SynchroFileTitle, objNode.Attributes["exefile"].Value.ToString());
                Process p = Process.Start(Startup.AppPath + objNode.Attributes["exefile"].Value, objNode.Attributes["proc"].Value);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void CallModule(string StrExecute, string parameters)
        {
            // Launches from user actions default to updating txtcommand.
            CallModule(StrExecute, parameters, true);
        }
        private void CallModule(string StrExecute, string parameters, bool CacheCommand)
        {
            try
            {
                // Launches the module, then counts the use under the menu id passed as parameters.
                Startup.CallModule(StrExecute, parameters);
                UpdateLocalUserlogs(parameters);
                if (CacheCommand)
                {
                    // Picks the first row of group GTM03000 other than the launched id; single
                    // quotes are doubled for the filter syntax and null becomes empty, so "O'K"
                    // yields menu_id<>'O''K'.
                    DataRow[] drs = Startup.loader.CommandInfo.Select(string.Format("menu_id0='GTM03000' and menu_id<>'{0}'", (parameters ?? string.Empty).Replace("'", "''")));
                    if (drs.Length > 0)
                    {
                        // Text is "id;caption" in the current language, set at Background priority
                        // through the dispatcher.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                        {
                            txtcommand.Text = string.Format("{0};{1}", drs[0]["menu_id"], Startup.M_LAN == "V" ? drs[0]["bar"] : drs[0]["bar2"]);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void UpdateLocalUserlogs(string sMenu_id)
        {
            // DataView.Find searches by the view's sort key, so Userlogs' default view must be
            // sorted with menu_id as its only key; this call sits outside the try, so a failure
            // reaches CallModule's handler.
            int selRow = Startup.loader.Userlogs.DefaultView.Find(new object[] { sMenu_id });
            try
            {
                if (selRow < 0)
                {
                    DataRow newDrRow = Startup.loader.Userlogs.NewRow();
                    newDrRow["menu_id"] = sMenu_id;
                    newDrRow["usecount"] = 1;
                    Startup.loader.Userlogs.Rows.Add(newDrRow);
                }
                else
                {
                    decimal iUsecount;
                    // A usecount that fails to parse starts from 0, so the row becomes 1.
                    decimal.TryParse(Startup.loader.Userlogs.DefaultView[selRow].Row["usecount"].ToString(), out iUsecount);
                    Startup.loader.Userlogs.DefaultView[selRow].Row["usecount"] = ++iUsecount;
                }
                // Besides the local count, a user log is written only when the EliminateLog system
                // variable equals TrueStr.
                if (Startup.loader.GetSysVar(SmDefine.EliminateLog).ToString() == SmDefine.TrueStr)
                    Startup.loader.AddUserLog(Startup.loader.UserInfo.Rows[0]["ma_nsd"].ToString(), sMenu_id, "");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ListBox_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the double-click started inside a ListBoxItem, so clicks on empty
            // space or the scrollbar do nothing.
            if (Infragistics.Windows.Utilities.GetAncestorFromType((e.OriginalSource as DependencyObject), typeof(ListBoxItem), true) == null)   return;

            ListBox obj = (ListBox)sender;
                // Only a null procedure is skipped; an empty string still reaches CallModule.
                if (obj.SelectedItem != null && (obj.SelectedItem as SmDefine.Command).procedure != null)
                {
                    CallModule((obj.SelectedItem as SmDefine.Command).procedure, (obj.SelectedItem as SmDefine.Command).menu_id);
                }
        }

        private void ListBox_KeyUp(object sender, KeyEventArgs e)
        {
        }

        public static string SqlTableName = "Menu";
        public static string SqlTableColName = "*";
        public static string SqlTableKey = "menu_id";
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Depends on the static currActionTask and Menu_Id set by other code. Move opens the
        /// dialog editable and returns its result, Delete opens it read-only and returns false, and
        /// any other task opens nothing and returns false.
        /// </summary>
        public bool showWindow()
        {
            bool result = false;
            SqlCommand m_sqlCommandSelect = new SqlCommand();
            m_sqlCommandSelect.CommandText = "Select " + SqlTableColName + " From " + SqlTableName + " Where menu_id=@menu_id";
            m_sqlCommandSelect.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = Menu_Id ?? string.Empty;
            switch (currActionTask)
            {
                case SmDefine.ActionTask.Move:
                    {

                        FrmEditMenu fEdit = new FrmEditMenu(Startup.loader.ExcuteReader(m_sqlCommandSelect).Tables[0]);
                        fEdit.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
                        fEdit.ReadOnly = false;
                        result = (bool)fEdit.ShowDialog();
                        break;
                    }
                case SmDefine.ActionTask.Delete:
                    {

                        FrmEditMenu fEdit = new FrmEditMenu(Startup.loader.ExcuteReader(m_sqlCommandSelect).Tables[0]);
                        fEdit.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
                        fEdit.ReadOnly = true;
                        fEdit.ShowDialog();
                        break;
                    }
            }
            return result;
        }

        void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resets the static task, so a later showWindow without a new task opens no dialog.
            currActionTask = SmDefine.ActionTask.None;
        }

        public static DataTable table;
        /// <summary>
        /// Menu id read by showWindow; null is sent as an empty string.
        /// </summary>
        public static string Menu_Id;

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the window ends the whole application.
            Application.Current.Shutdown();            
        }
        private void obMenu_SelectedGroupChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// For a group with Process_Pic, loads the visible image from Process_Pic, the colour map
        /// read by cm_MouseMove from Process_Pic2, and m_bmp3 and m_bmp4 from Process_Pic3 and
        /// Process_Pic4. It then replaces the hotspots with those from GenTreeMenu.InitHotSpot.
        /// Groups without Process_Pic keep the previous graphic.
        /// </summary>
        private void obMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (obMenu.SelectedItem == null) return;
                string sMaMenu =(obMenu.SelectedItem as SmDefine.Command).menu_id;
                if (!string.IsNullOrEmpty((obMenu.SelectedItem as SmDefine.Command).Process_Pic))
                {
                    Uri myUriImage=null;
                    BitmapImage biTemp = new BitmapImage();
                    IMGraphicMenu.MapImage = new System.Windows.Controls.Image();
                    biTemp.BeginInit();

                    // The path format is ImageVpath for "V" and ImageEpath for any other language,
                    // each filled with AppPath and the picture name.
                    if (Startup.M_LAN == "V")
                    {
                        myUriImage = new Uri(string.Format(SmDefine.ImageVpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic), UriKind.Absolute);
                        biTemp.UriSource = myUriImage;
                        biTemp.EndInit();
                        this.IMGraphicMenu.Source = (BitmapSource)(bitmapImageHelper.ConvertBitMapToImageBitmap(new System.Drawing.Bitmap(string.Format(SmDefine.ImageVpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic))));
                        this.IMGraphicMenu.m_bmp3 = new System.Drawing.Bitmap(string.Format(SmDefine.ImageVpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic3));
                        this.IMGraphicMenu.m_bmp4 = new System.Drawing.Bitmap(string.Format(SmDefine.ImageVpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic4));
                        IMGraphicMenu.MapImage.Source = (bitmapImageHelper.ConvertBitMapToImageBitmap(new System.Drawing.Bitmap(string.Format(SmDefine.ImageVpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic2))));
                    }
                    else
                    {
                        myUriImage = new Uri(string.Format(SmDefine.ImageEpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic), UriKind.Absolute);
                        biTemp.UriSource = myUriImage;
                        biTemp.EndInit();
                        IMGraphicMenu.Source=(bitmapImageHelper.ConvertBitMapToImageBitmap(new System.Drawing.Bitmap(string.Format(SmDefine.ImageEpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic))));
                        IMGraphicMenu.m_bmp3 = new System.Drawing.Bitmap(string.Format(SmDefine.ImageEpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic3));
                        IMGraphicMenu.m_bmp4 = new System.Drawing.Bitmap(string.Format(SmDefine.ImageEpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic4));
                        IMGraphicMenu.MapImage.Source = (bitmapImageHelper.ConvertBitMapToImageBitmap(new System.Drawing.Bitmap(string.Format(SmDefine.ImageEpath, Startup.AppPath, (obMenu.SelectedItem as SmDefine.Command).Process_Pic2))));                       
                    }
                    // The default source and rate are set before the hotspots are replaced, and
                    // UpdateMapImage2 runs last.
                    this.IMGraphicMenu._defaultBitmapSource = this.IMGraphicMenu.Source as BitmapSource;
                    this.IMGraphicMenu.UpdateRate();
                    HotSpotElementCollection aCollection = GenTreeMenu.InitHotSpot(sMaMenu, ListCommand);
                    IMGraphicMenu.HotSpots.Clear();
                    foreach (HotSpotElement h in aCollection)
                        IMGraphicMenu.HotSpots.Add(h);
                    IMGraphicMenu.UpdateMapImage2();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        protected void HandleDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Items whose trimmed nh_menu is "1" are ignored; the rest launch when their procedure
            // is not null.
            SmDefine.Command cmd = (sender as System.Windows.Controls.ListViewItem).DataContext as SmDefine.Command;
            switch (cmd.nh_menu.Trim())
            {
                case "1"://level 1
                    return;
                default:
                    if (sender != null && cmd.procedure != null)
                        CallModule(((sender as ListViewItem).DataContext as SmDefine.Command).procedure, ((sender as ListViewItem).DataContext as SmDefine.Command).menu_id);
                    break;
            }
        }

        /// <summary>
        /// Focus first moves from txtcommand to obMenu. A hotspot with a procedure launches it;
        /// otherwise cm lists its direct children only, unlike the nested list built in
        /// IMGraphicMenu_HotSpotFound.
        /// </summary>
        void IMGraphicMenu_HotSpotClicked(object sender, HotSpotEventArgs e)
        {
            if (txtcommand.IsFocus == true )
            {
                obMenu.Focus();
            }
            if (!string.IsNullOrEmpty(e.HotSpot.Command.procedure))
            {
                CallModule(e.HotSpot.Command.procedure, e.HotSpot.Command.menu_id);
            }
            else
            {
                cm.Items.Clear();
                cm.PlacementTarget = this;
                foreach (SmDefine.Command drCommand in ListCommand.Where(p => p.menu_id0.Trim() == e.HotSpot.Command.menu_id))
                {
                    MenuItem miCommand = new MenuItem();
                    miCommand.Header = Startup.M_LAN == "V" ? drCommand.bar : drCommand.bar2;
                    miCommand.Tag = drCommand;
                    
                    cm.Items.Add(miCommand);

                }
                // cm opens only when there is at least one child, through the dispatcher at
                // Background priority; opening raises cm_Opened, which wires the clicks.
                if (cm.Items.Count > 0)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                    {
                        cm.IsOpen = true;
                    }));

                }
            }
        }

        void IMGraphicMenu_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void IMGraphicMenu_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// F1 opens a help page whose path starts with system variable A81, and errors go to a
        /// message box. F3 with either Ctrl key calls UpdateInfo; otherwise it synchronizes and
        /// starts F3Executable. F4 does the same with F4Executable, and errors from F3 and F4 are
        /// not caught here.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.F1:
                try
                {
                    Process p = Process.Start(string.Format("{0}GUIDE/Help{1}.htm#dorsarel_thuc", Startup.loader.GetSysVar("A81"), "V"));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                break;
                
                case Key.F3:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        Startup.loader.UpdateInfo();
                     else
                    {
                        Startup.loader.SynchroFile(SmDefine.SynchroFileTitle, SmDefine.F3Executable);
                        Process p = Process.Start(SmDefine.F3Executable, "");
                    }
                    break;
                case Key.F4:
                    Startup.loader.SynchroFile(SmDefine.SynchroFileTitle, SmDefine.F4Executable);
                    Process methongke = Process.Start(SmDefine.F4Executable, "");
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the third-level list from the selected item's children and binds it to lv2;
        /// non-command selections are ignored.
        /// </summary>
        private void lvBc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((lvBc.SelectedItem as SmDefine.Command) != null)
                {

                    if (ListMenu3 != null)
                        ListMenu3.Clear();
                    ListMenu3 = GenTreeMenu.InitMenu3((lvBc.SelectedItem as SmDefine.Command).menu_id, ListCommand);
                    lv2.ItemsSource = ListMenu3;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        private void txtcommand_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Only the first 8 characters are matched, so text "ABCD1234;Caption" written by
                // CallModule looks up "ABCD1234".
                string sCommand = txtcommand.Text.Length > 8 ? txtcommand.Text.Substring(0, 8) : txtcommand.Text;
                // DataTable expression syntax: substring is 1-based, isnull turns a null menu_id
                // into '' and quotes are doubled, so the first 8 characters of the trimmed menu_id
                // must equal the input exactly.
                DataRow[] drs = Startup.loader.CommandInfo.Select(string.Format("substring(trim(isnull(menu_id,'')),1,8) = '{0}'", sCommand.Replace("'", "''")));
                if (drs.Length > 0)
                {
                    // Only the first matching row with a non-empty procedure launches; focus moves
                    // to obMenu first.
                    if ((!string.IsNullOrEmpty(drs[0]["procedure"].ToString()) ) && (drs[0]["menu_id"] != null))
                    {
                        obMenu.Focus();
                        CallModule(drs[0]["procedure"].ToString(), drs[0]["menu_id"].ToString(), true);
                    }
                }
            }
        }

        private void txtcommand_DoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the unit picker when no launched client is running. A confirmed choice updates the
        /// loader, system variable, link text and registry, then applies the unit's options from
        /// the database.
        /// </summary>
        private void lkMa_dvcs_Click(object sender, RoutedEventArgs e)
        {
            bool Startupexiting = false;
            // The unit cannot be changed while any launched client process is still registered;
            // an ended process, for which GetProcessById throws, is skipped.
            foreach (int Pid in Startup.loader.SysClient)
            {
                Process callProcess = null;
                try
                {
                    callProcess = Process.GetProcessById(Pid);
                }
                catch (ArgumentException)
                {
                }
                if (callProcess != null)
                {
                    Startupexiting = true;
                    break;
                }
            }
            if (Startupexiting)
            {
                // While a client runs, the user only gets a warning and the unit stays unchanged.
                MessageBoxResult resultExit = JalroTra.ExMessageBox.Show(150, Startup.loader, SmResourceString.StWarningChangeUnit, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);                
            }
            else
            {
                FrmChangeUnit frm = new FrmChangeUnit();
                frm.ShowDialog();
                // Only a dialog result of true applies the change; cancel and close do nothing.
                if (frm.DialogResult == true)
                {
                    Startup.loader.ChangeDmdvcs(frm.cbMa_dvcs.RowResult["ma_dvcs"].ToString(), 
                        frm.cbMa_dvcs.RowResult["ten_dvcs"].ToString(), 
                        frm.cbMa_dvcs.RowResult["dia_chi"].ToString());

                    Startup.loader.SetSysvar("Ma_Dvcs", frm.cbMa_dvcs.RowResult["ma_dvcs"].ToString());

                    lkMa_dvcs.Inlines.Clear();
                    lkMa_dvcs.Inlines.Add(frm.cbMa_dvcs.Text);
                    Startup.SetRegistryValue("ma_dvcs", frm.cbMa_dvcs.RowResult["ma_dvcs"].ToString());
                    Startup.SaveRegistryValue();

                    // The stored procedure gets the user's reccno and the new unit code and
                    // returns option rows for that unit.
                    SqlCommand sqlCommand = new SqlCommand("fs1_XXXXS1000");
                    sqlCommand.Parameters.Add("@pi_reccno", SqlDbType.Int).Value = Startup.loader.UserInfo.Rows[0]["reccno"];
                    sqlCommand.Parameters.Add("@pi_ma_dvcs", SqlDbType.VarChar).Value = frm.cbMa_dvcs.RowResult["ma_dvcs"].ToString();
                    DataTable dtOpt = Startup.loader.ExcuteReader(sqlCommand).Tables[0];

                    // Only rows with Usr_setting 0 are applied, each under its var_id trimmed and
                    // upper-cased.
                    DataRow[] Options = dtOpt.Select("Usr_setting=0");
                    foreach (DataRow opt in Options)
                        Startup.loader.SetOption(opt["var_id"].ToString().Trim().ToUpper(), opt["var_value"]);
                }
            }
        }
      
    }

}
