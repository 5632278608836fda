/*
 * Runs the main window's startup when it loads: it picks localized captions, reads settings from
 * the config table and the current user row, then runs the setup steps in a fixed order on the UI
 * thread. Some work is deferred or moved off that thread: selection setup and version detection
 * are queued on the dispatcher at low priority, a count query runs on a BackgroundWorker whose
 * completion goes to a WorkState, and a refresh handler runs on its own thread. Two helpers launch
 * external programs listed in database rows. The graphic menu is wired to hot-spot clicks, created
 * once and refreshed afterwards.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SmErrorLib;

namespace App
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// An exception in any step is logged by the outer handler, and the steps after it do not
        /// run.
        /// </summary>
        private void MainView2_Loaded(object sender, RoutedEventArgs e)
        {
            // This is set before the try block, so the flag is set even when startup fails.
            MainApplication.IsRunning = true;
            try
            {
                WorkState state = new WorkState();
                state.Owner = this;

                // Chooses one of two caption pairs depending on whether the language setting
                // equals a string-table entry.
                if (StartupBase.M_LAN == StringTable.ReadString(992))
                {
                    StatusText.Text = StringTable.ReadString(5652);
                    ActionRecorder.Caption.Text = StringTable.ReadString(5669);
                }
                else
                {
                    StatusText.Text = StringTable.ReadString(5692);
                    ActionRecorder.Caption.Text = StringTable.ReadString(5705);
                }

                DataTable dt = StartupBase.SysObj.GetConfigTable();
                // Rows 16 and 20 are read only when the table is long enough; otherwise
                // configParts and filterKey keep their current values.
                if (dt != null && dt.Rows.Count > 16)
                {
                    // Every occurrence of a string-table token is removed before the value is
                    // split, so "a;b;c" yields three parts.
                    string config = dt.Rows[16][StringTable.ReadString(1255)].ToString().Replace(StringTable.ReadString(5714), "");
                    this.configParts = config.Split(new char[] { ';' });
                }
                if (dt != null && dt.Rows.Count > 20)
                    this.filterKey = dt.Rows[20][1].ToString().Trim();

                // This needs at least one user row, because an empty table throws into the outer
                // handler. A value such as "x/y" gives two allowed names.
                string names = MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(5717)].ToString();
                this.allowedNames = new List<string>(names.Split(new char[] { '/' }));
                // If parsing fails, TryParse sets accessLevel to 0.
                int.TryParse(MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(5730)].ToString(), out this.accessLevel);

                StartWorkerThread();
                // This runs synchronously, so the rest of startup waits until any programs it
                // launches have exited.
                ImportDataRows();
                SetMenuHost(MainMenu);
                LoadCommands();
                InitializeMenuEvents();
                LoadStartupState();

                ActionRecorder.LogGrid.IsEnabled = true;
                StartupBase.SysObj.Attach(new WindowInteropHelper(this).Handle);

                // At Background priority, InitializeSelection runs after the pending layout and
                // render work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(InitializeSelection));
                LogStartupEntries();

                // The query runs off the UI thread and stores its result in recordCount. Its
                // errors are logged inside DoWork, so the completion handler sees no Error.
                state.Worker = new BackgroundWorker();
                state.Worker.DoWork += (s1, e1) =>
                {
                    try
                    {
                        SqlCommand command = DbHelper.CreateCommand(StringTable.ReadString(9123));
                        command.Parameters.Add(StringTable.ReadString(9226), SqlDbType.Int).Value = userId;
                        command.Parameters.Add(StringTable.ReadString(9249), SqlDbType.Int).Value = 30;
                        // The cast throws if the scalar is null or not an int; that exception is
                        // logged and recordCount is left unchanged.
                        recordCount = (int)DbHelper.ExecuteScalar(command);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Write(ex);
                    }
                };
                state.Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(state.OnWorkCompleted);
                state.Worker.RunWorkerAsync();

                // Start() with no argument passes null to OnRefreshClick. The thread is a
                // foreground thread, so it keeps the process alive until it finishes.
                Thread thread = new Thread(new ParameterizedThreadStart(OnRefreshClick));
                thread.Start();
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex);
            }
        }

        /// <summary>
        /// An import runs only when the first ';'-separated part of the app setting matches a
        /// string-table value and a second part exists. If the key is missing, ToString throws into
        /// the caller's handler.
        /// </summary>
        private void ImportDataRows()
        {
            string setting = ConfigurationSettings.AppSettings[StringTable.ReadString(4786)].ToString();
            string[] parts = setting.Split(new char[] { ';' });

            if (parts[0] == StringTable.ReadString(3430) && parts.Length >= 2)
            {
                double top = this.Top;
                // The window is kept off-screen above the top edge during the import and is put
                // back at the end.
                this.Top = -this.ActualHeight - 1000d;

                SqlCommand command = DbHelper.CreateCommand(StringTable.ReadString(5747));
                command.Parameters.Add(StringTable.ReadString(5897), SqlDbType.Char).Value = parts[1];
                DataTable dt = DbHelper.ExecuteDataSet(command).Tables[0];

                foreach (DataRow dr in dt.Rows)
                {
                    string file = dr[StringTable.ReadString(5917)].ToString();
                    StartupBase.SysObj.WriteLog(StringTable.ReadString(5914), file);

                    if (File.Exists(StartupBase.SysObj.M_StartUp_Path + file))
                    {
                        Process process = new Process();
                        process.StartInfo.Arguments = string.Format(StringTable.ReadString(5337), dr[StringTable.ReadString(4601)]);
                        process.StartInfo.FileName = MainApplication.DataFolder + file;
                        process.Start();
                        // Each row's program is started and waited for in turn, which blocks the
                        // UI thread.
                        process.WaitForExit();
                    }
                    else
                        SmMessageBox.Show(532, string.Format(StringTable.ReadString(5936), Environment.NewLine, dr[StringTable.ReadString(4601)], dr[StringTable.ReadString(5917)]), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // After every row has been handled, a follow-up command runs, and then the config
                // and menu are reloaded so they reflect the import.
                command = DbHelper.CreateCommand(StringTable.ReadString(5991));
                DbHelper.ExecuteNonQuery(command, true);
                StartupBase.SysObj.ReloadConfig();
                StartupBase.SysObj.ReloadMenu();

                this.Top = top;
            }
        }

        private void LogStartupEntries()
        {
            DataTable dt = DbHelper.ExecuteDataSet(DbHelper.CreateCommand(StringTable.ReadString(6050))).Tables[0];

            foreach (DataRow dr in dt.Rows)
            {
                string file = dr[StringTable.ReadString(5917)].ToString();
                StartupBase.SysObj.WriteLog(StringTable.ReadString(5914), file);
                // These programs are not waited for. The path is joined by plain concatenation, so
                // DataFolder needs a trailing separator.
                Process.Start(MainApplication.DataFolder + file, string.Format(StringTable.ReadString(6186), dr[StringTable.ReadString(4601)], dr[StringTable.ReadString(6201)]));
            }

            // ApplicationIdle is lower than Background, so DetectVersion runs after
            // InitializeSelection.
            this.Dispatcher.BeginInvoke(new Action(DetectVersion), DispatcherPriority.ApplicationIdle, new object[0]);
        }

        private void InitializeMenuEvents()
        {
            MenuRoot.ShowHotSpots = false;
            MenuRoot.IMModule = true;
            MenuRoot.IsHotSpotEnabled = true;
            // Calling this method again would subscribe the handler a second time, so each click
            // would raise it twice.
            MenuRoot.HotSpotClicked += new EventHandler<HotSpotEventArgs>(IMGraphicMenu_HotSpotClicked);
            RefreshGraphicMenu();
        }

        public void RefreshGraphicMenu()
        {
            // The menu is created with a fixed RGB(32,105,144) background only on the first call;
            // later calls just refresh its items view.
            if (graphicMenu == null)
            {
                graphicMenu = new HotSpotMenu(this);
                SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(32, 105, 144));
                graphicMenu.Background = brush;
            }
            else
                graphicMenu.Items.Refresh();
        }
    }
}
