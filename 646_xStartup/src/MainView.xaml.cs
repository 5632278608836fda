/*
 * Hosts the program's main start page. On first load it builds the top menu from an XML file,
 * reads the user's permitted menu rows from the loader's command table into ListCommand, and fills
 * the status bar. Choosing a group in the outlook bar (obMenu) loads a set of pictures into
 * IMGraphicMenu and turns child menu rows into hotspots. Hovering over a hotspot opens the shared
 * context menu cm: its open and close events attach and detach click handlers, and its mouse-move
 * handler closes it when the pointer leaves the hotspot's colour region. Every way of picking a
 * leaf command (hotspot, context menu, list, search box) ends in CallModule, which hands the
 * module to a running host window or else starts it as a process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SmDefine;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Drawing;
using JalroTra;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Infragistics.Windows.Controls; 
using Color = System.Drawing.Color;
using Point = System.Windows.Point;

namespace xStartup
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : System.Windows.Controls.Page
    {
        /// <summary>
        /// Registered under the name BindingSysObj with a null default; the BindingSysObj wrapper
        /// reads and writes through this field.
        /// </summary>
        public static readonly DependencyProperty SysObjProperty =
            DependencyProperty.Register("BindingSysObj", typeof(SysLib.SysObject), typeof(MainView), new UIPropertyMetadata(null));
        public SysLib.SysObject BindingSysObj
        {
            get { return (SysLib.SysObject)GetValue(SysObjProperty); }
            set { SetValue(SysObjProperty, value); }
        }
        /// <summary>
        /// Deferred LINQ query built in LoadingOutLookToolBar; each enumeration, such as every
        /// Where over it, re-reads tbCommand and creates fresh Command objects.
        /// </summary>
        IEnumerable<Command> ListCommand = null;
        /// <summary>
        /// Tree built by GenTreeMenu.AddTree and bound to obMenu; when it is null,
        /// LoadingOutLookToolBar takes the branch that sets the DataContext.
        /// </summary>
        List<Command> MenuList = null;
        /// <summary>
        /// One context menu reused for every hotspot; its items are rebuilt each time a group
        /// hotspot is found or double-clicked.
        /// </summary>
        ContextMenu cm = new ContextMenu();
        BitmapImageHelper bitmapImageHelper = new BitmapImageHelper();
        #region HostSpot
        bool hpFound = false;
        #endregion HostSpot
        /// <summary>
        /// Static table, column and key names that showWindow uses to build its select statement.
        /// </summary>
        public static string SqlTableName = "am_menu";
        public static string SqlTableColName = "menu_id";
        public static string SqlTableKey = "menu_id";
        /// <summary>
        /// Chooses what showWindow does; window_Closing resets it to Execute, for which showWindow
        /// opens nothing.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.Execute;
        public static string titleWindow = string.Empty;
        private string AppPath;
        private string ReceivedMess = "";
        public MainView()
        {
            InitializeComponent();
            // The command search box runs its lookups through the shared loader object.
            txtcommand.SysObj = Startup.loader;
            Unloaded += new RoutedEventHandler(MainView_Unloaded);
        }

        void OnDragMoveWindow(object sender, MouseButtonEventArgs e)
        {
        }

        private void MainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool tonTai = false;
            // GetProcessById throws ArgumentException for an id that is no longer running, which
            // leaves pr null, so only a live client process sets tonTai and blocks closing.
            foreach (int id in Startup.loader.SysClient)
            {
                Process pr = null;
                try { pr = Process.GetProcessById(id); }
                catch (ArgumentException) { }
                if (pr != null)
                {
                    tonTai = true;
                    break;
                }
            }

            if (tonTai)
            {
                e.Cancel = true;
                JalroTra.ExMessageBox.Show(Startup.loader, "Vui lòng tắt toàn bộ chương trình trước khi thoát khỏi chương trình chính.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                // The default button is No, so the page closes only on an explicit Yes.
                if (JalroTra.ExMessageBox.Show(Startup.loader,
                    "Bạn muốn thoát khỏi chương trình quản lý?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Set only after every loading step succeeds; if one throws, the error is logged and the
        /// next Loaded event runs the whole sequence again.
        /// </summary>
        bool IsLoaded = false;
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsLoaded) return;
            try
            {
                // Order matters: LoadingOutLookToolBar fills ListCommand, which the hotspot and
                // context-menu handlers wired next depend on.
                InitMenuItemsToMainMenu(MainMenu);
                LoadingOutLookToolBar();

                InitHostSpotEvent();
                LoadInfoStatusBar();
                IsLoaded = true;
            }
            catch (Exception ed)
            {
                SmErrorLib.ErrorLog.CatchMessage(ed);
            }
        }

        #region Loading Infomation
        private void LoadInfoStatusBar()
        {
            // Each segment is split on '=' and matched by key, so "Data Source=srv01;Initial
            // Catalog=acc" shows srv01 as host and acc as database; a value containing '=' is cut
            // at that sign, and other keys are ignored.
            string[] connection = Startup.loader.DEFAULT_CONNECTION_STRING.Split(';');
            foreach (string s in connection)
            {
                switch (s.Split('=')[0].ToUpper().Trim())
                {
                    case "DATA SOURCE":

                        txtServer.Text = (Startup.M_LAN == "V" ? "Máy chủ : " : "Host : ") + s.Split('=')[1].Trim();
                        break;
                    case "INITIAL CATALOG":
                        txtDatabase.Text = (Startup.M_LAN == "V" ? "Cở sở dữ liệu : " : "Database : ") + s.Split('=')[1].Trim();
                        break;
                }
            }
            // UserInfo and dtVersion must each hold at least one row; the unit code is left blank
            // when DmdvcsInfo is empty.
            txtUser.Text = (Startup.M_LAN == "V" ? "Người sử dụng : " : "User Name : ") + Startup.loader.UserInfo.Rows[0]["user_name"].ToString().Trim();
            txtVersion.Text = (Startup.M_LAN == "V" ? "Phiên bản : " : "Version : ") + Startup.dtVersion.Rows[0]["ghi_chu"].ToString().Trim();
            txtma_dvcs.Text = (Startup.M_LAN == "V" ? "Đơn vị chỉ sở : " : "COmpany Code : ") + (Startup.loader.DmdvcsInfo.Rows.Count > 0 ? Startup.loader.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString() : "");

        }
        #endregion

        /// <summary>
        /// Hovering over a hotspot raises HotSpotFound, which opens the context menu, and a
        /// double-click raises HotSpotDoubleClicked; cm's open and close events manage the item
        /// click handlers, and its mouse-move handler decides when to close.
        /// </summary>
        private void InitHostSpotEvent()
        {
            IMGraphicMenu.EnableTipsOnMouseMove = false;
            IMGraphicMenu.IsEnableCoverColorOnMouseMove = true;
            IMGraphicMenu.IsEnableCoverColorOnMouseClick = true;

            IMGraphicMenu.HotSpotDoubleClicked += new EventHandler<HotSpotEventArgs>(IMGraphicMenu_HotSpotClicked);
            IMGraphicMenu.HotSpotFound += new EventHandler<HotSpotEventArgs>(IMGraphicMenu_HotSpotFound);


            cm.Opened += new RoutedEventHandler(cm_Opened);
            cm.Closed += new RoutedEventHandler(cm_Closed);
            cm.MouseMove += new MouseEventHandler(cm_MouseMove);
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(32, 105, 144));
            cm.Foreground = brush;
        }

        /// <summary>
        /// Returns true when the pointer lies in the item or, recursively, in any of its subitems;
        /// left and top edges are exclusive and right and bottom edges inclusive, and subitems are
        /// checked only when the item itself misses.
        /// </summary>
        private bool CheckInItem(MenuItem it, MouseEventArgs e)
        {
            bool check = false;
            Point pInItem = e.GetPosition(it);
            if ((pInItem.X > 0 && pInItem.Y > 0 && pInItem.X <= it.ActualWidth && pInItem.Y <= it.ActualHeight))
            {
                check = true;
            }
            else
            {
                foreach (MenuItem subIt in it.Items)
                {
                    check = check || CheckInItem(subIt, e);
                }
            }
            return check;
        }
        /// <summary>
        /// t1 marks the last processed move and t2 the current one; cm_MouseMove ignores moves that
        /// arrive within 100 ms of t1.
        /// </summary>
        DateTime t1 = DateTime.Now;
        DateTime t2 = DateTime.Now;
        /// <summary>
        /// Closes the context menu once the pointer has left both the menu and the colour region of
        /// the hotspot that opened it, sampling the colour-map bitmap under the pointer.
        /// </summary>
        private void cm_MouseMove(object sender, MouseEventArgs e)
        {
            t2 = DateTime.Now;
            if ((t2 - t1).TotalMilliseconds > 100)
            {
                try
                {
                    Point p = e.GetPosition(cm); //Get position of mouse point

                    //Get transform factor
                    double trans_X = IMGraphicMenu.Source.Width / IMGraphicMenu.ActualWidth;
                    double trans_Y = IMGraphicMenu.Source.Height / IMGraphicMenu.ActualHeight;

                    System.Windows.Point main_pos = e.GetPosition(IMGraphicMenu);//Get position of mouse point relative on main form

                    // A new Bitmap is converted on every processed move and disposed on both
                    // normal exit paths below.
                    Bitmap m_bmp1 = bitmapImageHelper.ConvertBitMapImageToBitmap(IMGraphicMenu.MapImage.Source as BitmapSource); //Get Bitmap

                    Point main_p = new Point(main_pos.X * trans_X, main_pos.Y * trans_Y);//Get position rested on tranformed
                    // The menu's own bounds include both edges, unlike CheckInItem.
                    bool checkIn = p.X >= 0 && p.Y >= 0 && p.X <= cm.ActualWidth && p.Y <= cm.ActualHeight;

                    // If the pointer is in the menu or any open submenu, the menu stays open and
                    // only the throttle restarts.
                    foreach (MenuItem subIt in cm.Items)
                    {
                        checkIn = checkIn || CheckInItem(subIt, e);
                    }
                    if (checkIn)
                    {
                        t1 = DateTime.Now;
                        m_bmp1.Dispose();
                        return;
                    }
                    if (main_p.X > 0 && main_p.Y > 0 && main_p.X < m_bmp1.Width && main_p.Y < m_bmp1.Height)
                    {
                        Color newcolor = m_bmp1.GetPixel((int)main_p.X, (int)main_p.Y); // Get color on main form

                        // A different colour means a different hotspot or none, so the menu closes
                        // and the new colour becomes the reference; staying on the same colour
                        // leaves it open.
                        if (!bitmapImageHelper.SoSanhMau(newcolor, oldColor))
                        {
                            if (cm.IsOpen)
                                cm.IsOpen = false;
                            oldColor = newcolor;
                        }
                    }
                    else
                    {
                        // Outside the picture the menu closes, and oldColor is reset so that the
                        // next colour read inside is compared against AntiqueWhite.
                        cm.IsOpen = false;
                        oldColor = Color.AntiqueWhite;
                    }
                    t1 = DateTime.Now;
                    m_bmp1.Dispose();
                }
                catch (Exception ed)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ed);
                }
            }
        }
        /// <summary>
        /// Colour of the hotspot region the context menu belongs to; IMGraphicMenu_HotSpotFound
        /// sets it and cm_MouseMove compares against it.
        /// </summary>
        Color oldColor;
        List<Command> ListMenu1 = null;
        List<Command> ListMenu2 = null;
        List<Command> ListMenu3 = null;
        System.Windows.Controls.Menu mainMenu;
        System.Xml.XmlDocument objXML;
        System.Windows.Controls.Menu objMenu;
        System.Windows.Controls.MenuItem mItem = new System.Windows.Controls.MenuItem();
        public string XMLMenuFile = @"xml\mnuOption.xml";
        /// <summary>
        /// Framing markers that SendMessToProcess puts around every message.
        /// </summary>
        string StartString = "<Start>";
        string EndString = "<End>";
        bool PreStart = false;
        bool PreEnd = false;
        bool Started = false;
        string oldChar = string.Empty;
        /// <summary>
        /// Opens the context menu for a hotspot whose command has no procedure, listing its child
        /// commands and nesting deeper levels through AddChildItem.
        /// </summary>
        private void IMGraphicMenu_HotSpotFound(object sender, HotSpotEventArgs e)
        {
            // Restarting both timestamps makes cm_MouseMove skip moves for the next 100 ms, so the
            // menu that is about to open isn't closed at once.
            t1 = t2 = DateTime.Now;
            System.Windows.Media.Color mlClr = e.HotSpot.HotSpotColor;

            // Storing the hotspot's colour lets cm_MouseMove keep the menu open while the pointer
            // stays on that colour.
            oldColor = System.Drawing.Color.FromArgb(mlClr.A, mlClr.R, mlClr.G, mlClr.B);
            HotRect = e.RectHot;
            if (string.IsNullOrEmpty(e.HotSpot.Command.procedure))
            {
                cm.Items.Clear();
                // Children are rows whose trimmed menu_id0 equals the hotspot's menu_id, in
                // ListCommand order (menu_id0, Stt, menu_id); a row without a procedure gets its
                // own submenu.
                foreach (Command cs in ListCommand.Where(p => p.menu_id0.Trim() == e.HotSpot.Command.menu_id))
                {
                    MenuItem mnu = new MenuItem();

                    mnu.Header = Startup.M_LAN == "V" ? cs.bar : cs.bar2;
                    mnu.Tag = cs;
                    if (string.IsNullOrEmpty(cs.procedure))
                    {
                        AddChildItem(ref mnu, cs.menu_id);
                    }
                    cm.Items.Add(mnu);

                }
                // The menu opens only when the hotspot has at least one permitted child.
                if (cm.Items.Count > 0)
                {
                    cm.PlacementTarget = sender as UIElement;
                    cm.IsOpen = true;
                }
            }
        }
        ImageMap.MyRectangle HotRect = new ImageMap.MyRectangle();

        /// <summary>
        /// Recursively nests under parentItem every row whose trimmed menu_id0 equals menu_id; a
        /// row with a procedure becomes a leaf. The parent links must form a tree, because a loop
        /// of menu_id0 values would recurse without end.
        /// </summary>
        private void AddChildItem(ref MenuItem parentItem, string menu_id)
        {
            foreach (Command cs in ListCommand.Where(p => p.menu_id0.Trim() == menu_id))
            {
                MenuItem mnu = new MenuItem();
                mnu.Header = Startup.M_LAN == "V" ? cs.bar : cs.bar2;
                mnu.Tag = cs;
                if (string.IsNullOrEmpty(cs.procedure))
                {
                    AddChildItem(ref mnu, cs.menu_id);
                }
                parentItem.Items.Add(mnu);
            }
        }
        /// <summary>
        /// Attaches miCommand_Click to the item and to all its descendants; called for each top
        /// item when cm opens.
        /// </summary>
        void AddChildItemEvent(MenuItem it)
        {
            it.Click += new RoutedEventHandler(miCommand_Click);
            foreach (MenuItem subIt in it.Items)
            {
                AddChildItemEvent(subIt);
            }

        }
        /// <summary>
        /// A new delegate for the same method and target compares equal, so -= removes the one that
        /// was added on open.
        /// </summary>
        void RemoveChildItemEvent(MenuItem it)
        {
            it.Click -= new RoutedEventHandler(miCommand_Click);
            foreach (MenuItem subIt in it.Items)
            {
                RemoveChildItemEvent(subIt);
            }

        }
        void cm_Closed(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("cm_Closed");
            // Detaching on close and reattaching on open stops an item that stays across openings
            // from gaining a second handler.
            foreach (MenuItem it in cm.Items)
            {
                RemoveChildItemEvent(it);
            }
        }
        void cm_Opened(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("cm_Opened");
            foreach (MenuItem it in cm.Items)
            {
                AddChildItemEvent(it);
            }
        }
        #region Píctrue events
        /// <summary>
        /// A click bubbles from a leaf to its parent items, and each parent also carries this
        /// handler with itself as sender. Parents have no procedure, so only the clicked leaf
        /// starts its module.
        /// </summary>
        void miCommand_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            if (!string.IsNullOrEmpty((mnu.Tag as Command).procedure))
            {
                CallModule((mnu.Tag as Command).procedure, (mnu.Tag as Command).menu_id);
            }
        }
        private void MainView_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion Píctrue events
        /// <summary>
        /// Builds the permitted command list and the outlook-bar tree from the loader's command
        /// table.
        /// </summary>
        private void LoadingOutLookToolBar()
        {
            // A value that doesn't parse leaves Is_Admin at 0, so only the rights listed in
            // is_right apply.
            int.TryParse(Startup.CurrentUserInfo.Rows[0]["is_admin"].ToString(), out  Is_Admin);
            try
            {
                tbCommand = Startup.loader.CommandInfo;
                // Rights are '/'-separated menu ids, so "A01/A02" gives [A01, A02]; a user with
                // is_admin 1 sees every row.
                m_Rights = new List<string>(Startup.CurrentUserInfo.Rows[0]["is_right"].ToString().Split('/'));
                ListCommand = from currMenuList in tbCommand.AsEnumerable()
                              where (Is_Admin == 1 || m_Rights.Contains(currMenuList.Field<string>("menu_id")))
                              orderby currMenuList.Field<string>("menu_id0"), currMenuList.Field<int?>("Stt"), currMenuList.Field<string>("menu_id") ascending
                              select new Command
                              {
                                  menu_id = currMenuList.Field<string>("menu_id"),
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
                                  Color = currMenuList.Field<int?>("Color"),
                                  Stt = currMenuList.Field<int?>("Stt")
                              };
                GenTreeMenu gtm = new GenTreeMenu();
                // On a rebuild the old tree is replaced without rebinding; Transitem_Click nulls
                // MenuList first so that it goes through the binding branch instead.
                if (MenuList != null)
                {
                    MenuList.Clear();
                    MenuList = null;
                    MenuList = gtm.AddTree(string.Empty, ListCommand);
                    objMenu.UpdateLayout();
                }
                else
                {
                    MenuList = gtm.AddTree(string.Empty, ListCommand);
                    obMenu.DataContext = MenuList;
                }
            }
            catch (Exception ed)
            {
                SmErrorLib.ErrorLog.CatchMessage(ed);
            }
        }
        int Is_Admin;
        List<string> m_Rights;
        System.Data.DataTable tbCommand;

        #region Dynamic Menu Generation
        /// <summary>
        /// Keeps the menu in mainMenu for GenerateMenusFromXML; the menu that LoadDynamicMenu
        /// returns is not used here.
        /// </summary>
        public void InitMenuItemsToMainMenu(System.Windows.Controls.Menu mainMenu)
        {
            this.mainMenu = mainMenu;
            System.Windows.Controls.Menu objMenuTemp = this.LoadDynamicMenu();
        }
        /// <summary>
        /// Sets the page title from registration info, then adds one top-level item per child of
        /// the XML file's first node, each with its nested entries, and finally a right-aligned
        /// language switch.
        /// </summary>
        public System.Windows.Controls.Menu LoadDynamicMenu()
        {
            System.Data.DataTable tb = Startup.loader.GetRegInfo();
            // Registration counts as valid only when the table exists and row 12's so_serial reads
            // OK in any letter case; row 0 or row 3 then supplies the title, depending on the
            // language.
            bool b = true;
            if (tb == null) b = false;
            else if (tb.Rows[12]["so_serial"].ToString().ToUpper() != "OK") b = false;

            if (b)
                Title = Startup.M_LAN == "V" ? tb.Rows[0]["so_serial"].ToString() : tb.Rows[3]["so_serial"].ToString();
            else Title = (Startup.M_LAN == "V" ? "SOLTATIX INTERNET CO.,LTD" : "SOLTATIX INTERNET CO.,LTD");
            objXML = new System.Xml.XmlDocument();
            // Every menu node must carry both a MnuCaption and a MnuCaption_Viet attribute; if
            // either is missing, the load throws.
            objXML.Load(Startup.AppPath + this.XMLMenuFile);
            System.Xml.XmlElement root = objXML.DocumentElement;
            bool bExitOption = false;
            foreach (System.Xml.XmlNode objNode in objXML.FirstChild.ChildNodes)
            {
                mItem = new System.Windows.Controls.MenuItem();
                mItem.Header = Startup.M_LAN == "V" ? objNode.Attributes["MnuCaption_Viet"].Value : objNode.Attributes["MnuCaption"].Value;
                int entry = mainMenu.Items.Add(mItem);
                GenerateMenusFromXML(objNode, (System.Windows.Controls.MenuItem)mainMenu.Items[mainMenu.Items.Count - 1]);
                // bExitOption puts the registration entry under the first top-level item only.
                if (!bExitOption)
                {
                    System.Windows.Controls.MenuItem reg = new System.Windows.Controls.MenuItem();
                    reg.Header = Startup.M_LAN == "V" ? "Đăng ký bản quyền" : "Registration";
                    reg.Click += new RoutedEventHandler(Regitem_Click);
                    int entry1 = mItem.Items.Add(reg);
                    bExitOption = true;
                }
                InitSysOption();

            }
            // The switch item names the target language and is added after all XML menus.
            System.Windows.Controls.MenuItem transitem = new System.Windows.Controls.MenuItem();
            transitem.Header = Startup.M_LAN == "V" ? "Chuyển Tiếng Anh" : "Chuyển Tiếng Việt";
            transitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            transitem.Click += new RoutedEventHandler(Transitem_Click);
            int entry2 = mainMenu.Items.Add(transitem);
            return this.objMenu;
        }

        /// <summary>
        /// Toggles the language between V and EN, saves it, and rebuilds the menus, toolbar and
        /// status bar in the same order as the first load.
        /// </summary>
        private void Transitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Startup.M_LAN = Startup.M_LAN == "V" ? "EN" : "V";
                Startup.loader.SetOption("M_LAN", Startup.M_LAN);
                UpdateOption();

                Startup.loader.UpdateCommand(Startup.M_LAN, 1);
                // The selected group's key is taken before the rebuild so the same group can be
                // reselected afterwards.
                string key = (obMenu.SelectedGroup != null) ? obMenu.SelectedGroup.Key : null;
                // Clearing first stops InitMenuItemsToMainMenu from appending a second copy of the
                // menus.
                MainMenu.Items.Clear();

                // Null sends LoadingOutLookToolBar down the branch that binds obMenu to the new
                // tree.
                MenuList = null;
                InitMenuItemsToMainMenu(MainMenu);
                LoadingOutLookToolBar();
                LoadInfoStatusBar();
                if (key != null)
                    obMenu.SelectedGroup = obMenu.Groups[key];
            }
            catch (Exception ed)
            {
                SmErrorLib.ErrorLog.CatchMessage(ed);
            }
        }
        private void UpdateOption()
        {

            // Parameterised update of the current user's M_LAN row in sysOption; the count of
            // affected rows is not checked.
            SqlCommand cmd = new SqlCommand(string.Format("update sysOption set M_LAN=@M_LAN where user_id=@user_id and M_VARIABLE=@M_VARIABLE"));
            cmd.Parameters.Add("@M_VARIABLE", System.Data.SqlDbType.Char).Value = "M_LAN";
            cmd.Parameters.Add("@M_LAN", System.Data.SqlDbType.NVarChar).Value = Startup.M_LAN;
            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = Startup.loader.UserInfo.Rows[0]["user_id"];

            int row = Startup.loader.ExcuteNonQuery(cmd);

        }
        /// <summary>
        /// Opens the activation dialog, first asking (default No) when the same registration check
        /// as LoadDynamicMenu already passes; errors appear in a plain message box.
        /// </summary>
        private void Regitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable tb = Startup.loader.GetRegInfo();
                bool b = true;
                if (tb == null) b = false;
                else if (tb.Rows[12]["so_serial"].ToString().ToUpper() != "OK") b = false;

                if (b)
                {
                    if (JalroTra.ExMessageBox.Show(Startup.loader, "Sản phẩm đã được đăng ký. Bạn có muốn đăng ký lại không?",
                        "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        Startup.frmActive.ShowDialog();
                    }
                }
                else
                    Startup.frmActive.ShowDialog();
            }
            catch (Exception ed)
            {

                MessageBoxResult r = MessageBox.Show(ed.Message);
            }
        }
        private void InitSysOption()
        {
        }

        /// <summary>
        /// Adds each child XML node under mItm and recurses into it, so the menu mirrors the XML
        /// nesting; Tag keeps the node for CallFunction.
        /// </summary>
        private void GenerateMenusFromXML(System.Xml.XmlNode objNode, System.Windows.Controls.MenuItem mItm)
        {
            System.Windows.Controls.MenuItem mNode = new System.Windows.Controls.MenuItem();

            // Get the menu entries from the XML nodes
            foreach (System.Xml.XmlNode itNode in objNode.ChildNodes)
            {
                mNode = new System.Windows.Controls.MenuItem();
                mNode.Header = Startup.M_LAN == "V" ? itNode.Attributes["MnuCaption_Viet"].Value : itNode.Attributes["MnuCaption"].Value;
                mNode.Tag = itNode;
                int entry = mItm.Items.Add(mNode);
                // Only nodes with an MnuAction attribute launch anything; the others act as
                // submenu headers.
                if (itNode.Attributes["MnuAction"] != null)
                {
                    mNode.Click += new RoutedEventHandler(CallFunction);
                }
                // Items[Count - 1] is the mNode just added.
                GenerateMenusFromXML(itNode, (System.Windows.Controls.MenuItem)mItm.Items[mItm.Items.Count - 1]);

            }
            objMenu = mainMenu;
        }

        /// <summary>
        /// Synchronises the action's file, then starts AppPath plus MnuAction with MnuAction_Para
        /// as arguments; a missing MnuAction_Para attribute throws, and the error is logged.
        /// </summary>
        private void CallFunction(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mnu = (System.Windows.Controls.MenuItem)sender;
            System.Xml.XmlNode it = (System.Xml.XmlNode)mnu.Tag;
            try
            {
                Startup.loader.SynchroFile("dll", it.Attributes["MnuAction"].Value.ToString());
                Process.Start(Startup.AppPath + it.Attributes["MnuAction"].Value, it.Attributes["MnuAction_Para"].Value);
            }
            catch (Exception eb)
            {
                SmErrorLib.ErrorLog.CatchMessage(eb);
            }
        }
        /// <summary>
        /// Message id that SendMessToProcess sends with every character.
        /// </summary>
        private const int RF_PROCESSMESSAGE = 41251;
        /// <summary>
        /// Frames Message as &lt;Start&gt;Message&lt;End&gt; and sends it to the first window
        /// titled Startup.ProcessName plus an index from 0 to n-1, where n is the number of running
        /// processes with the process name looked up here. Returns false when no such window is
        /// found.
        /// </summary>
        private bool SendMessToProcess(string nameProcess, string Message)
        {
            string mess = StartString + Message + EndString;
            bool found = false;
            Startup.lstProcess = Process.GetProcessesByName("fAcPost");
            if (Startup.lstProcess.Length > 0)
            {
                for (int i = 0; i < Startup.lstProcess.Length; i++)
                {
                    string ClassName = Startup.ProcessName + i.ToString();
                    // A null class name means only the window title is matched.
                    IntPtr ptrWind = FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, ClassName);
                    if (ptrWind.ToInt32() != 0)
                    {
                        found = true;
                        // Each character is sent as the lParam of its own message, so "ab" becomes
                        // 14 messages, one for each character of <Start>ab<End>.
                        for (int j = 0; j < mess.Length; j++)
                        {
                                SendMessage(ptrWind, RF_PROCESSMESSAGE, IntPtr.Zero, new IntPtr((int)mess[j]));
                        }
                        break;
                    }
                }
            }
            return found;
        }
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)]Int32 Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);
        #endregion Dynamic Menu Generation

        /// <summary>
        /// Runs a module given by its file name. It checks that the file loads as an assembly with
        /// a Main type that has an Execute method, then hands the call to a running host window,
        /// and otherwise starts the file as a process.
        /// </summary>
        private void CallModule(string StrExecute, string parameters)
        {
            try
            {
                Startup.frmWait.Show();
                Startup.loader.SynchroFile("dll", StrExecute);
                // Loading from the bytes read into memory means the loaded assembly doesn't hold
                // the file on disk.
                System.Reflection.Assembly asm = System.Reflection.Assembly.Load(System.IO.File.ReadAllBytes(Startup.AppPath + StrExecute));
                // The type name drops the last three characters and appends Main, so "Sale.dll" is
                // looked up as "Sale.Main".
                Type xx = asm.GetType(StrExecute.Trim().Substring(0, StrExecute.Trim().Length - 3) + "Main");
                if (xx != null)
                {
                    System.Reflection.MethodInfo mHello = xx.GetMethod("Execute");
                    if (mHello != null)
                    {
                        // Message fields are separated by ';': full path, type name, Execute, menu
                        // id, this process's handle and the loader's waiting handle.
                        string para = Startup.AppPath + StrExecute;
                        para += ";" + StrExecute.Trim().Substring(0, StrExecute.Trim().Length - 3) + "Main;Execute";
                        para += ";" + parameters;
                        para += ";" + Process.GetCurrentProcess().Handle;
                        para += ";" + Startup.loader.HandleWaiting;
                        // The wait form is hidden here only when the module is started directly.
                        if (!SendMessToProcess("fAcPost", para))
                        {
                            string[] nameFile;
                            // Only the part before the first ';' is used as the file name.
                            nameFile = StrExecute.Split(';');
                            Process.Start(Startup.AppPath + nameFile[0], parameters.ToString());
                            Startup.frmWait.Hide();
                        }
                    }
                    else
                    {
                        // Without an Execute method the user is asked to update the host program,
                        // and the module is started directly.
                        MessageBoxResult r = MessageBox.Show("Bạn phải cập nhật lại chương trình fAcPost.exe để có thể thể chạy được phần mềm khi chạy các dll");
                        string[] nameFile;
                        nameFile = StrExecute.Split(';');
                        Process.Start(Startup.AppPath + nameFile[0], parameters.ToString());
                        Startup.frmWait.Hide();
                    }
                    mHello = null;
                }
                else
                {
                    // Without the Main type a message is shown, and the module is again started
                    // directly.
                    MessageBox.Show("Bạn phải tải biến điều hành selbetia_dA để có thể chạy được các module");
                    string[] nameFile;
                    nameFile = StrExecute.Split(';');
                    Process.Start(Startup.AppPath + nameFile[0], parameters.ToString());
                    Startup.frmWait.Hide();
                }
                xx = null;

            }
            catch (Exception ed)
            {
                SmErrorLib.ErrorLog.CatchMessage(ed);
            }
        }

        /// <summary>
        /// Double-clicks whose source has no ListBoxItem ancestor, such as blank space in the list,
        /// are ignored.
        /// </summary>
        private void ListBox_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (null == Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject,
        typeof(ListBoxItem), true)) return;
            ListBox lv = sender as ListBox;
            if (lv.SelectedItem != null)
                if ((lv.SelectedItem as Command).procedure != null)
                {
                    CallModule((lv.SelectedItem as Command).procedure, (lv.SelectedItem as Command).menu_id);
                }
        }
        private void ListBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }


        /// <summary>/// Display a window
        /// </summary>
        public bool showWindow()
        {
            // Loads the row for Menu_Id (or the empty string when it is null) from the table named
            // in SqlTableName and opens FrmEditMenu, editable for Edit or read-only for View. Only
            // an accepted Edit dialog returns true, and Execute opens nothing.
            bool returnvalue = false;
            FrmEditMenu frmSub;
            SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            // Table and column names are joined into the command text, while the id goes in as a
            // parameter.
            cmd.CommandText = "Select "
                                 + SqlTableColName
                                 + " as code, * from "
                                 + SqlTableName + " where menu_id=@menu_id";
            cmd.Parameters.AddWithValue("@menu_id", (object)Menu_Id ?? string.Empty);
            switch (currActionTask)
            {

                case ActionTask.Edit:

                    frmSub = new FrmEditMenu(Startup.loader.ExcuteReader(cmd).Tables[0]);
                    frmSub.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
                    frmSub.ReadOnly = false;
                    returnvalue = frmSub.ShowDialog().Value;
                    break;
                case ActionTask.View:
                    frmSub = new FrmEditMenu(Startup.loader.ExcuteReader(cmd).Tables[0]);
                    frmSub.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
                    frmSub.ReadOnly = true;
                    frmSub.ShowDialog();
                    break;

            }

            return returnvalue;
        }
        void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resetting to Execute means currActionTask must be set again before each showWindow
            // call.
            currActionTask = ActionTask.Execute;
        }
        public static System.Data.DataTable table;
        public static string Menu_Id;
        void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }


        /// <summary>
        /// When the selected group has a Process_Pic, loads its four pictures from AppPath's img
        /// folder and replaces IMGraphicMenu's hotspots with those from GenTreeMenu.InitHotSpot;
        /// otherwise the current picture stays.
        /// </summary>
        private void obMenu_SelectedGroupChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (obMenu.SelectedGroup == null) return;
                string menu_id = (obMenu.SelectedGroup.DataContext as Command).menu_id;
                if (!string.IsNullOrEmpty((obMenu.SelectedGroup.DataContext as Command).Process_Pic))
                {
                    Uri fileUri = null;
                    BitmapImage _logoImage = new BitmapImage();
                    IMGraphicMenu.MapImage = new System.Windows.Controls.Image();
                    _logoImage.BeginInit();
                    if (Startup.M_LAN == "V")
                    {
                        fileUri = new Uri(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic), UriKind.Absolute);
                        _logoImage.UriSource = fileUri;
                        _logoImage.EndInit();
                        // Process_Pic is the visible picture, Process_Pic2 the colour map that
                        // cm_MouseMove samples, and Process_Pic3 and Process_Pic4 go to m_bmp3 and
                        // m_bmp4; both language branches load the same files.
                        IMGraphicMenu.Source = bitmapImageHelper.ConvertBitMapToImageBitmap(new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic)));
                        IMGraphicMenu.m_bmp3 = new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic3));
                        IMGraphicMenu.m_bmp4 = new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic4));
                        IMGraphicMenu.MapImage.Source = bitmapImageHelper.ConvertBitMapToImageBitmap(new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic2)));

                    }
                    else
                    {
                        fileUri = new Uri(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic), UriKind.Absolute);
                        _logoImage.UriSource = fileUri;
                        _logoImage.EndInit();
                        IMGraphicMenu.Source = bitmapImageHelper.ConvertBitMapToImageBitmap(new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic)));
                        IMGraphicMenu.m_bmp3 = new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic3));
                        IMGraphicMenu.m_bmp4 = new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic4));
                        IMGraphicMenu.MapImage.Source = bitmapImageHelper.ConvertBitMapToImageBitmap(new Bitmap(string.Format("{0}img/{1}", Startup.AppPath, (obMenu.SelectedGroup.DataContext as Command).Process_Pic2)));
                    }
                    // Stored as the default source before the hotspots are replaced and the map
                    // image is refreshed.
                    IMGraphicMenu._defaultBitmapSource = IMGraphicMenu.Source as BitmapSource;
                    IMGraphicMenu.UpdateRate();
                    HotSpotElementCollection hotspots = GenTreeMenu.InitHotSpot(menu_id, ListCommand);
                    IMGraphicMenu.HotSpots.Clear();
                    foreach (HotSpotElement hspot in hotspots)
                    {
                        IMGraphicMenu.HotSpots.Add(hspot);

                    }
                    IMGraphicMenu.UpdateMapImage2();

                }
            }
            catch (Exception ed)
            {
                SmErrorLib.ErrorLog.CatchMessage(ed);
            }
        }
        /// <summary>
        /// Runs the double-clicked list row's procedure unless its trimmed nh_menu is N.
        /// </summary>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Command cmd = (sender as ListViewItem).DataContext as Command;
            switch (cmd.nh_menu.Trim())
            {
                case "N":
                    return;
            }
            if (sender != null)
                if (cmd.procedure != null)
                {
                    CallModule(((sender as ListViewItem).DataContext as Command).procedure, ((sender as ListViewItem).DataContext as Command).menu_id);
                }
        }
        /// <summary>
        /// For a double-clicked hotspot, a command with a procedure runs at once. Otherwise, unlike
        /// HotSpotFound, the context menu lists only the direct children, always headed by bar and
        /// without nesting.
        /// </summary>
        void IMGraphicMenu_HotSpotClicked(object sender, HotSpotEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.HotSpot.Command.procedure))
            {
                CallModule(e.HotSpot.Command.procedure, e.HotSpot.Command.menu_id);
            }
            else
            {
                cm.Items.Clear();
                foreach (Command cs in ListCommand.Where(p => p.menu_id0.Trim() == e.HotSpot.Command.menu_id))
                {
                    MenuItem mnu = new MenuItem();

                    mnu.Header = cs.bar;
                    mnu.Tag = cs;
                    cm.Items.Add(mnu);

                }
                if (cm.Items.Count > 0)
                    cm.IsOpen = true;
            }
        }

        private void IMGraphicMenu_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }


        private void IMGraphicMenu_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// F1 opens the help document under M_StartUp_Path, and Ctrl+F3 refreshes loader info;
        /// plain F3 and F4 synchronise and start fixed programs given as relative paths.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            switch (e.Key)
            {
                case Key.F1:
                    try
                    {
                        Process pr = Process.Start(Startup.loader.M_StartUp_Path + @"bkfile\hotro.doc");
                    }
                    catch (Exception ed)
                    {
                        MessageBoxResult r = MessageBox.Show(ed.Message);
                    }
                    break;
                case Key.F3:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        Startup.loader.UpdateInfo();
                    else
                    {
                        Startup.loader.SynchroFile("dll", "Vduyet_ct.exe");
                        Process pr = Process.Start("Vduyet_ct.exe", "");
                    }
                    break;
                case Key.F4:
                    Startup.loader.SynchroFile("dll", @"module\AccPost.exe");

                    Process proc = Process.Start(@"module\AccPost.exe", "");

                    break;
            }
        }

        /// <summary>
        /// Fills lv2 with the third-level commands under the selected lvBc row, clearing the
        /// previous list first.
        /// </summary>
        private void lvBc_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                Command cmd = lvBc.SelectedItem as Command;
                if (cmd != null)
                {
                    if (ListMenu3 != null)
                        ListMenu3.Clear();
                    ListMenu3 = GenTreeMenu.InitMenu3(cmd.menu_id, ListCommand);
                    lv2.ItemsSource = ListMenu3;
                }
            }
            catch (Exception ed)
            {
                SmErrorLib.ErrorLog.CatchMessage(ed);
            }
        }



        /// <summary>
        /// Enter runs the search box's found row only when CheckLostFocus passes and the row has a
        /// non-empty procedure, then clears the box.
        /// </summary>
        private void txtcommand_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (txtcommand.RowResult != null && e.Key == Key.Return && txtcommand.CheckLostFocus())
                if (txtcommand.RowResult["procedure"] != null && txtcommand.RowResult["menu_id"] != null)
                    if (!string.IsNullOrEmpty(txtcommand.RowResult["procedure"].ToString()))
                    {
                        CallModule(txtcommand.RowResult["procedure"].ToString(), txtcommand.RowResult["menu_id"].ToString());
                        txtcommand.Text = "";
                    }
        }

        /// <summary>
        /// Does the same as Enter on a double-click, but without the focus check.
        /// </summary>
        private void txtcommand_DoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (txtcommand.RowResult != null)
            {
                if (txtcommand.RowResult["procedure"] != null && txtcommand.RowResult["menu_id"] != null)
                    if (!string.IsNullOrEmpty(txtcommand.RowResult["procedure"].ToString()))
                    {
                        CallModule(txtcommand.RowResult["procedure"].ToString(), txtcommand.RowResult["menu_id"].ToString());
                        txtcommand.Text = "";
                    }
            }
        }
    }
}
