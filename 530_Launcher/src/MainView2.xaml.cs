/*
 * Runs the main window's startup sequence when it finishes loading. It picks the status text and
 * tooltip by the language setting, then reads config entries and a server address from the
 * registration info, and the layout path and access level from ConfigTable2. It then runs the
 * setup steps in a fixed order on the UI thread, launches startup programs and hands further work
 * to a separate thread. LaunchDatabaseEntries hides the window and runs each listed program one at
 * a time, while LaunchStartupEntries starts programs without waiting and then queues a version
 * check. Any exception in the Loaded handler is logged, and the steps after it are skipped.
 */
#pragma warning disable 1591

namespace Launcher
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using JalroTra;
    using System.Diagnostics;
    using Sm;

    public partial class MainWindow : System.Windows.Window
    {
        #region General Event

        /// <summary>
        /// 當視窗載入完成時觸發。
        /// </summary>
        /// <param name="sender">觸發控制項</param>
        /// <param name="e">事件參數</param>
        private void MainView2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set before the try block, so the flag is true even if a later step throws.
            StartupApplication.IsBackgroundLoaded = true;

            try
            {
                if (JalroTra.StartupBase.M_LAN == StringResources.Get(1268))
                {
                    StatusText.Text = StringResources.Get(9235);
                    Context.txtDisplayBox.ToolTip = StringResources.Get(9252);
                }
                else
                {
                    StatusText.Text = StringResources.Get(9275);
                    Context.txtDisplayBox.ToolTip = StringResources.Get(9288);
                }

                DataTable dtSystemMessage = JalroTra.StartupBase.SysObj.GetRegInfo();
                // Row 16 is read only when there are at least 17 rows; otherwise ConfigEntries
                // keeps whatever value it already had.
                if (dtSystemMessage != null && dtSystemMessage.Rows.Count > 16)
                {
                    string strConfig = dtSystemMessage.Rows[16][StringResources.Get(5987)].ToString().Replace(StringResources.Get(4301), "");
                    // An empty config string still yields one entry, an empty string.
                    ConfigEntries = strConfig.Split(new char[] { ';' });
                }

                // Needs at least 21 rows, and the value is taken from the second column by
                // position.
                if (dtSystemMessage != null && dtSystemMessage.Rows.Count > 20)
                    ServerAddress = dtSystemMessage.Rows[20][1].ToString().Trim();

                // Only the first row of ConfigTable2 is read; if the table has no rows this throws
                // into the catch below.
                string strLayout = StartupApplication.ConfigTable2.Rows[0][StringResources.Get(9297)].ToString();
                pathParts = strLayout.Split(new char[] { '/' }).ToList();

                // If the value is not an integer, TryParse leaves accessLevel at 0.
                int.TryParse(StartupApplication.ConfigTable2.Rows[0][StringResources.Get(9310)].ToString(), out accessLevel);

                StartBackgroundThread();
                // Runs on the UI thread and does not return until every listed program has exited.
                LaunchDatabaseEntries();
                AttachMenu(mainMenu);
                LoadCommands();
                ConfigureGraphicMenu();
                LoadConnectionSettings();

                Context.txtCommand.IsEnabled = true;
                // The handle is taken here, once the window is loaded and has a native handle.
                JalroTra.StartupBase.SysObj.MainWindowHandle = new WindowInteropHelper(this).Handle;

                // Background priority lets ResetMenuSelection run only after the current loading
                // work is done.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ResetMenuSelection));

                baseDirectory = System.Windows.Application.Current.FindResource(StringResources.Get(9327)).ToString().Trim();

                LaunchStartupEntries();

                // Started with no argument, so OnLoaded receives null.
                Thread th = new Thread(new ParameterizedThreadStart(OnLoaded));
                th.Start();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void LaunchDatabaseEntries()
        {
            string strXMLSQLString = System.Windows.Application.Current.FindResource(StringResources.Get(9360)).ToString();
            string[] lisSqaureBracket = strXMLSQLString.Split(';');

            // Split always returns at least one element, so index 0 is always valid; the second
            // element is needed as the query parameter.
            if (!lisSqaureBracket[0].Equals(StringResources.Get(1368)) || lisSqaureBracket.Length < 2)
                return;

            double dblLeft = this.Left;
            // Moves the window one width plus 1000 pixels past the left edge while the programs
            // run; the old position is restored after the loop.
            this.Left = -this.Width - 1000d;

            SqlCommand sqlCommand = new SqlCommand(StringResources.Get(9379));
            sqlCommand.Parameters.Add(StringResources.Get(9529), SqlDbType.Char).Value = lisSqaureBracket[1];
            DataTable dtEntries = DataSetLoader.Load(sqlCommand).Tables[0];

            foreach (DataRow dr in dtEntries.Rows)
            {
                JalroTra.StartupBase.SysObj.WriteLog(StringResources.Get(2142), dr[StringResources.Get(9546)].ToString());

                if (File.Exists(Path.Combine(JalroTra.StartupBase.SysObj.M_StartUp_Path, dr[StringResources.Get(9546)].ToString())))
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();

                    p.StartInfo.Arguments = string.Format(StringResources.Get(8920), dr[StringResources.Get(1861)]);
                    p.StartInfo.FileName = Path.Combine(StartupApplication.ApplicationFolder, dr[StringResources.Get(9546)].ToString());

                    p.Start();

                    // Programs run one after another, each waiting for the previous one to exit.
                    p.WaitForExit();
                }
                else
                {
                    // A missing file only shows a message, and the loop moves on to the next
                    // entry.
                    SmMessageBox.Show(532, string.Format(StringResources.Get(9565), Environment.NewLine, dr[StringResources.Get(1861)], dr[StringResources.Get(9546)]), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }

            // Reloads the system info once, after all entries have run.
            JalroTra.StartupBase.SysObj.UpdateInfo2();
            JalroTra.StartupBase.SysObj.ReloadSystemInfo();

            this.Left = dblLeft;
        }

        private void LaunchStartupEntries()
        {
            DataTable dtEntries = DataSetLoader.Load(new SqlCommand(StringResources.Get(9620))).Tables[0];

            foreach (DataRow dr in dtEntries.Rows)
            {
                JalroTra.StartupBase.SysObj.WriteLog(StringResources.Get(2142), dr[StringResources.Get(9546)].ToString());

                // Starts each program without waiting, unlike LaunchDatabaseEntries.
                Process.Start(Path.Combine(StartupApplication.ApplicationFolder, dr[StringResources.Get(9546)].ToString()), string.Format(StringResources.Get(9756), dr[StringResources.Get(1861)], dr[StringResources.Get(9771)]));
            }

            // ApplicationIdle priority delays CheckVersion until the dispatcher has no
            // higher-priority work.
            this.Dispatcher.BeginInvoke(new Action(CheckVersion), DispatcherPriority.ApplicationIdle, new object[0]);
        }

        #endregion General Event

        #region Specific Event

        private void ConfigureGraphicMenu()
        {
            GraphicMenu.IsEditable = false;
            GraphicMenu.ShowHotSpots = true;
            GraphicMenu.UseCache = true;
            GraphicMenu.HotSpotClicked += new EventHandler<HotSpotEventArgs>(IMGraphicMenu_HotSpotClicked);

            ApplyHighlight();
        }

        public void ApplyHighlight()
        {
            // The context menu is created on the first call only; later calls just refresh its
            // items.
            if (activeSession == null)
            {
                activeSession = new SystemContextMenu(this);
                SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(32, 105, 144));
                activeSession.HighlightBrush = brush;
            }
            else
            {
                activeSession.Items.Refresh();
            }
        }

        #endregion Specific Event
    }
}

#pragma warning restore 1591
