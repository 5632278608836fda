/*
 * Builds the launcher's main window in code and decides what it shows after load.
 * InitializeComponent assembles a Grid-rooted layout; SetViewState later adds a LinkPanel panel to
 * that Grid, either on request through RefreshView or, after OnLoaded's delay and cleanup, only
 * when IsWithinAllowedWindow passes. DispatchCommand shows a nation-dependent splash through
 * CheckPath and can queue a BackupRowAction over matching command rows. Static helpers read
 * DataRow columns whose names come from StringResources, and LoadPaths starts a session for each
 * id-derived path. PageRouter keeps one static cache of named pages and closes any page it
 * replaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using SmDefine;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;
namespace Launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        internal static void CheckPath(string argLabelName)
        {
            string sLabelVer = "";
            string sLabelName = argLabelName;

            // Only the two listed labels get a version key; any other label passes an empty
            // version string on to the splash.
            switch (sLabelName)
            {
                case "SMLOG": sLabelVer = "SMLOG.Ver"; break;
                case "SMLOGP": sLabelVer = "SMLOG.SmsgVer"; break;
            }
            WriteLogEntry(argLabelName, sLabelVer);
        }
        private static void WriteLogEntry(string argLabelName, string argLabelVer)
        {

            // For the America nation id no splash is shown at all.
            if (StartupBase.SysObj.CommandInfo.Gete(SmCommandTable.COMPANYSTR.COMPANYTABLE.NATIONID) == SmCommandTable.NATIONAMERICA)
            {
                return;
            }
            StartupBase.SysObj.ShowSplash(argLabelName, argLabelVer);
        }

        private void RefreshView()
        {
            LinkPanel.ClearPageList();
            // A nonzero index makes SetViewState skip the time and chance check, so an explicit
            // refresh always tries to attach a panel.
            SetViewState(1);
        }

        private bool IsWithinAllowedWindow()
        {

            if (StartupBase.SysObj.CommandInfo.Gete(SmCommandTable.COMPANYSTR.COMPANYTABLE.NATIONID) == SmCommandTable.NATIONKOREA)
                return false;


            DateTime dt = DateTime.Now;
            int hm, mm;
            hm = dt.Hour;
            // Minutes since midnight, for example 8:00 gives 480, which falls inside the blocked
            // 450 to 510 range.
            mm = hm * 60 + dt.Minute;  //time

            //Time is not between 7:30 and 8:30
            if (mm > 7 * 60 + 30 && mm < 8 * 60 + 30) return false;

            // The variable is reused as a pseudo-random sum. At 9:15:20.104 it is 15 + 9 + 20 +
            // 104 = 148, and 148 % 10 = 8 is not below 3, so the method returns false. Only last
            // digits 0, 1 and 2 allow the panel.
            mm = dt.Minute + hm + dt.Second + dt.Millisecond;
            if (mm % 10 >= 3) return false;
            return true;
        }

        private void SetViewState(int kickIndex)
        {
            if (kickIndex != 0 || IsWithinAllowedWindow())
            {
                var grid = this.Content as Grid;
                // The panel can only be attached when the window's content is a Grid. Otherwise
                // nothing is shown.
                if (grid is null)
                {
                    return;
                }

                var panel = LinkPanel.LoadPanel(kickIndex);
                if (panel is null)
                    return;

                grid.Children.Add(panel);
            }
        }

        private void DispatchCommand(string commandName, bool runAction)
        {
            CheckPath(commandName);
            if (!runAction)
            {
                return;
            }

            // The query filter is a resource string followed by the command name. The action is
            // queued at Background priority only when at least one row matches, so it runs after
            // this handler returns.
            var action = new BackupRowAction();
            action.Owner = this;
            action.Rows = StartupBase.SysObj.CommandInfo.Select(StringResources.Get(12632) + commandName);
            if (action.Rows.Length > 0)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(action.Run));
            }
        }

        /// <summary>
        /// The contentLoaded flag makes repeated calls do nothing. The DockPanel fills its last
        /// child, so the tab control added last takes the remaining space. The root must stay a
        /// Grid, because SetViewState adds panels to it.
        /// </summary>
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;

            parentWindow = this;
            Loaded += MainView2_Loaded;
            PreviewKeyDown += Window_PreviewKeyDown;

            var rootGrid = new Grid();
            var layout = new DockPanel();
            rootGrid.Children.Add(layout);

            mainMenu = new System.Windows.Controls.Menu();
            DockPanel.SetDock(mainMenu, Dock.Top);
            layout.Children.Add(mainMenu);

            var statusBar = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(statusBar, Dock.Bottom);
            autoRadio = new System.Windows.Controls.RadioButton();
            statusText = new System.Windows.Controls.TextBlock();
            elapsedText = new System.Windows.Controls.TextBlock();
            countLabel = new System.Windows.Controls.TextBlock();
            StatusText = new System.Windows.Controls.TextBlock();
            dateText = new System.Windows.Controls.TextBlock();
            dvcsLink = new System.Windows.Documents.Hyperlink();
            dvcsLink.Click += lkMa_dvcs_Click;
            var linkText = new System.Windows.Controls.TextBlock(dvcsLink);
            pathLabel = new System.Windows.Controls.TextBlock();
            dateText2 = new System.Windows.Controls.TextBlock();
            statusBar.Children.Add(autoRadio);
            statusBar.Children.Add(statusText);
            statusBar.Children.Add(elapsedText);
            statusBar.Children.Add(countLabel);
            statusBar.Children.Add(StatusText);
            statusBar.Children.Add(dateText);
            statusBar.Children.Add(linkText);
            statusBar.Children.Add(pathLabel);
            statusBar.Children.Add(dateText2);
            layout.Children.Add(statusBar);

            CommandList = new System.Windows.Controls.ListView();
            CommandList.SelectionChanged += obMenu_SelectionChanged;
            DockPanel.SetDock(CommandList, Dock.Left);
            layout.Children.Add(CommandList);

            mainTabs = new Infragistics.Windows.Controls.XamTabControl();
            scanTab = new Infragistics.Windows.Controls.TabItemEx();
            GraphicMenu = new AppOptions();
            Context = new CommandSearchBox();
            var tabContent = new StackPanel();
            tabContent.Children.Add(new ContentControl { Content = GraphicMenu });
            tabContent.Children.Add(new ContentControl { Content = Context });
            scanTab.Content = tabContent;
            mainTabs.Items.Add(scanTab);
            layout.Children.Add(mainTabs);

            Content = rootGrid;
        }

        private void ResetMenuSelection()
        {
            // Selects the first command when none is selected, then clears system data and starts
            // session 2.
            if (CommandList.SelectedIndex < 0) CommandList.SelectedIndex = 0;

            StartupBase.SysObj.ClearSysData();

            var app = Application.Current as StartupApplication;
            app.InitializeSession(2);
        }

        private void OnLoaded(object state)
        {
            // Blocks whichever thread calls this for about two seconds. It then cleans temp files
            // and queues the panel check at ApplicationIdle, so the check runs only once the
            // dispatcher has no higher-priority work.
            Thread.Sleep(2080);
            CleanTempFiles();
            this.Dispatcher.BeginInvoke(new Action(RefreshViewDeferred), DispatcherPriority.ApplicationIdle);
        }

        private void RefreshViewDeferred()
        {
            SetViewState(0);
        }

        private void CheckVersion()
        {
            try
            {
                // isScanning is true only when RegInfo has a CompanyId column and its first row
                // holds 2016. Any exception while reading it, for example a missing row, clears
                // RegInfo instead.
                isScanning = StartupBase.SysObj.RegInfo.Columns.Contains("CompanyId") && Convert.ToInt32(StartupBase.SysObj.RegInfo.Rows[0]["CompanyId"]) == 2016;
            }
            catch (Exception)
            {
                StartupBase.SysObj.RegInfo = null;
            }
        }

        private static bool IsNotStatusTwo(string code, int status) => status != 2;

        private static bool IsRowValid(DataRow row) => IsCommandVisible(row);

        /// <summary>
        /// These accessors use Field with string or nullable types, so a DBNull cell yields null
        /// instead of throwing.
        /// </summary>
        private static string GetRowName(DataRow row) => row.Field<string>(StringResources.Get(12401));

        private static decimal? GetRowAmount(DataRow row) => row.Field<decimal?>(StringResources.Get(12734));

        private static string GetRowCode(DataRow row) => row.Field<string>(StringResources.Get(1861));

        private static SmDefine.Command CreateCommand(DataRow row)
        {
            var command = new SmDefine.Command();
            command.menu_id = row.Field<string>(StringResources.Get(1861));
            command.menu_id0 = row.Field<string>(StringResources.Get(12401));
            command.bar = row.Field<string>(StringResources.Get(10481));
            command.bar2 = row.Field<string>(StringResources.Get(10488));
            command.picture = row.Field<string>(StringResources.Get(10206));
            command.procedure = row.Field<string>(StringResources.Get(9546));
            command.Color_Menu = row.Field<string>(StringResources.Get(12741));
            command.Is_Default = row.Field<int?>(StringResources.Get(12762));
            command.Stt = row.Field<decimal?>(StringResources.Get(12734));
            command.Color = row.Field<int?>(StringResources.Get(12773));
            return command;
        }

        private static bool HasRowName(DataRow row) => row[StringResources.Get(12794)].ToString().Trim() == "";

        private static bool IsRowMatch(DataRow row) => row[StringResources.Get(10481)].ToString().Contains(StringResources.Get(12805));

        private void RefreshAll()
        {
            RefreshView();
        }

        private static bool IsMarkedMethod(MethodInfo method) => method.Name == StringResources.Get(12864);

        /// <summary>
        /// An exception on any path stops the loop and sets the shared SysObj to null, so later
        /// paths get no session.
        /// </summary>
        private static void LoadPaths(object state)
        {
            try
            {
                ClearSysObjIfUnmatched();
                string[] paths = StartupBase.SysObj.GetId();
                string[] normalized = paths.Select(NormalizePath).ToArray();
                foreach (string path in normalized)
                {
                    StartSession(path);
                }
            }
            catch (Exception)
            {
                JalroTra.StartupBase.SysObj = null;
            }
        }

        private static string NormalizePath(string path)
        {
            string trimmed = path.Trim();
            path = trimmed.TrimEnd('\r');
            // For example, " a\r" becomes "a" and is combined with the current directory behind a
            // resource prefix.
            return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), StringResources.Get(12875) + path);
        }

        private partial class PageRouter
        {
            public PageRouter()
            {
            }

            /// <summary>
            /// Static, so every PageRouter shares one set of open pages keyed by name.
            /// </summary>
            private static Dictionary<string, PageView> cache = new Dictionary<string, PageView>();

            private static void AddOrReplace(string pageName, PageView page)
            {
                var existing = cache.FirstOrDefault(p => p.Key == pageName);
                // Replacing an existing name closes the old page first. Removing it before Add
                // avoids the duplicate-key exception Dictionary.Add would throw.
                if (existing.Key == pageName)
                {
                    PageView oldPage = null;
                    oldPage = existing.Value;
                    oldPage.Close();
                    cache.Remove(pageName);
                }
                cache.Add(pageName, page);
            }
        }
    }

}
