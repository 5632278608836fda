/*
 * Handles the main window's user events: hotspot and list clicks, typed command codes and keyboard
 * shortcuts, each resolved against the shared command table and the menu source before a program
 * is opened or a popup menu is built. A lazily cached module table is loaded from the database on
 * first use, and each database call goes through the shared system object. Closing this window
 * shuts down the whole application.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmDefine;

namespace Launcher {
    /// <summary>
    /// 系统进入界面
    /// </summary>
    public partial class MainWindow : Window {
        private DataTable TablePhanHe {
            // The table is cached after its first successful load, so later reads skip the query;
            // a result with no tables returns null without caching, so the next read queries
            // again.
            get {
                if (modulesTable != null)
                    return modulesTable;

                // The command text comes from the string resource table; the result's first table
                // becomes the cache.
                var objPh = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand(StringResources.GetString(10843)));
                if (objPh.Tables.Count == 0)
                    return null;

                modulesTable = objPh.Tables[0];
                return modulesTable;
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        private void WriteLog(string processName, string message) {
            // Failures are reported in a message box instead of being thrown, so a failed log
            // write never stops the caller.
            try {
                var cmd = new SqlCommand(StringResources.GetString(10884));
                cmd.Parameters.Add(StringResources.GetString(10603), SqlDbType.VarChar).Value = processName;
                cmd.Parameters.Add(StringResources.GetString(10614), SqlDbType.NVarChar).Value = message;
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        void IMGraphicMenu_HotSpotClicked(object sender, HotSpotEventArgs e) {
            if (Context.txtCommand.IsFocused)
                CommandList.Focus();

            // A menu entry with a procedure is opened directly; one without is treated as a group
            // whose children fill the popup menu.
            if (!string.IsNullOrEmpty(e.Item.Command.procedure))
                Open(e.Item.Command.procedure, e.Item.Command.menu_id);
            else {
                ApplyHighlight();
                activeSession.Items.Clear();

                // Children are matched on their trimmed parent id, so padded ids in the source
                // still match the clicked menu_id.
                var lstCmd = commandSource.Where(obj => obj.menu_id0.Trim() == e.Item.Command.menu_id);

                foreach (var item in lstCmd) {
                    // Only children that also appear in the command table get a menu entry; the
                    // rest are skipped.
                    var rows = JalroTra.StartupBase.SysObj.CommandInfo.Select(ColumnTag.CommandCode + "=" + item.menu_id);
                    if (rows.Length > 0) {
                        var o = new MenuItem();
                        // The header uses bar when the language is CHS and bar2 for any other
                        // language.
                        o.Header = StartupBase.M_LAN == "CHS" ? item.bar : item.bar2;

                        o.Tag = item;
                        activeSession.Items.Add(o);
                        AddCommandItems(ref o, item.menu_id);
                    }
                }

                // The popup opens only when at least one child passed the filter, so an empty menu
                // is never shown.
                if (activeSession.Items.Count > 0)
                    activeSession.IsOpen = true;
            }
        }

        /// <summary>
        /// 快捷键控制
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
                case Key.D2:
                    // Ctrl+2 toggles SQL logging and Ctrl+3 copies the collected SQL log to the
                    // clipboard.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        JalroTra.StartupBase.SysObj.isEnableSqlLog = !JalroTra.StartupBase.SysObj.isEnableSqlLog;
                    break;
                case Key.D3:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        Clipboard.SetText(JalroTra.StartupBase.SysObj.SqlLog, System.Windows.TextDataFormat.UnicodeText);
                    break;
                case Key.C:
                    // Both combinations are checked on the same key press, and the break always
                    // runs after them.
                    if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                        ResetHelper();
                    if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                        KillRunningProcesses(); break;
                case Key.F1:
                    try {
                        System.Diagnostics.Process.Start(StringResources.GetString(3826) + AppDomain.CurrentDomain.BaseDirectory + StringResources.GetString(11049));
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message);
                    }
                    break;
                case Key.F2:
                    break;
                case Key.F3:
                    // Plain F3 starts the login program; with Ctrl it first calls ExitSystem, and
                    // with any other modifiers it goes straight to LauncLoginSkip.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        JalroTra.StartupBase.SysObj.WriteLog("Login", "Sm.Windows.Login.exe");
                        System.Diagnostics.Process.Start("Sm.Windows.Login.exe", "");
                    }
                    else
                    {
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                            JalroTra.StartupBase.SysObj.ExitSystem();
                        C3Launch.Current.LauncLoginSkip("SmLogin.exe", JalroTra.StartupBase.M_LAN);
                    }
                    break;
                case Key.F4:
                    break;
                case Key.Q:
                    if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                    {
                        var DebugFile = StringResources.GetString(11138);
                        System.Diagnostics.Process.Start(DebugFile);
                        AppDomain.CurrentDomain.SetData(StringResources.GetString(6190), StringResources.GetString(1368));
                    }
                    break;
                case Key.F5:
                    // The refresh is queued at idle priority, so the key handler returns before
                    // RefreshAll runs.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        this.Dispatcher.BeginInvoke(
                              new Action(delegate
                              {
                                  this.RefreshAll();
                              })
                              , System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    break;
                case Key.F12:
                    JalroTra.StartupBase.SysObj.WriteLog("Login", "Sm.Windows.Login.exe");
                    System.Diagnostics.Process.Start("Sm.Windows.Login.exe", "");
                    break;
            }
        }

        /// <summary>
        /// 按输入的命令代码执行命令
        /// </summary>
        public void UpdateCommandState() {
            // The first eight characters are the command code; for example, the text 12345678abc
            // looks up code 12345678, and shorter text does nothing.
            if (Context.txtCommand.Text.Length < 8)
                return;

            var rows = JalroTra.StartupBase.SysObj.CommandInfo.Select(ColumnTag.CommandCode + "=" + Context.txtCommand.Text.Substring(0, 8));
            if (rows.Length <= 0)
                return;

            // Opening needs both resource-named columns in the first matching row; when either is
            // missing the method returns without changing focus.
            if (string.IsNullOrEmpty(rows[0][StringResources.GetString(9546)].ToString()) || rows[0][StringResources.GetString(1861)] == null)
                return;

            CommandList.Focus();
            Context.txtCommand.Focus();
            // The display box shows the command text before the program is opened.
            Context.txtDisplayBox.Text = GetCommandText(rows[0]);
            Open(rows[0][StringResources.GetString(9546)].ToString(), rows[0][StringResources.GetString(1861)].ToString(), true);
        }

        private void ListBox_MouseDoubleClick_1(object sender, MouseButtonEventArgs e) {
            // Double-clicks outside any list item, such as on empty space, are ignored so the
            // current selection is not reopened by accident.
            if (Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(ListBoxItem), true) == null)
                return;

            ListBox _lstb = sender as ListBox;


            // Items without a procedure are groups, not programs, so they are not opened.
            if (_lstb.SelectedItem == null || (_lstb.SelectedItem as Command).procedure == null)
                return;

            Open((_lstb.SelectedItem as Command).procedure, (_lstb.SelectedItem as Command).menu_id);
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Shutting down the application ends the process even if other windows are still open.
            Application.Current.Shutdown();
        }
    }
}
