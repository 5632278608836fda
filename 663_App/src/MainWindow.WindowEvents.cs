/*
 * Routes the window's user input to command launches: list double-clicks, graphic-menu hotspot
 * clicks, typed command codes and function keys each end in RunCommand or in starting a helper
 * process. Hotspots without a command of their own open a popup menu, built by matching entries in
 * the commands collection against the StartupBase.SysObj.CommandInfo table. WriteLog records a
 * launch through a stored procedure. Closing this window shuts down the whole application.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using JalroTra;
using System.Diagnostics;
using System.Collections;

/// <summary>
/// MainWindow.xaml에 대한 상호 작용 논리
/// </summary>
namespace App
{
    public partial class MainWindow : Window
    {
        #region Function
        /// <summary>
        /// Each launch is logged through the CalbeVanMenuAdd procedure. A failure shows a message
        /// box and never stops the launch.
        /// </summary>
        private void WriteLog(string nCmd, string Cmd)
        {
            // Any database error is shown to the user and swallowed, so the caller carries on.
            try
            {
                SqlCommand oCmd = VBCommon.AsSql("CalbeVanMenuAdd");
                oCmd.Parameters.Add("@COMMAND", SqlDbType.VarChar).Value = nCmd;
                // The command text is sent as NVarChar so that Unicode text is kept, while the
                // command code goes as VarChar.
                oCmd.Parameters.Add("@CMD", SqlDbType.NVarChar).Value = Cmd;
                VBCommon.ExecuteNonQuery(oCmd,true);
            }
            catch(Exception Ex)
            {
                MessageBoxResult result = VBCommon.AsMsgBox(Ex.Message);
            }
        }
        #endregion

        #region Event
        private void ListBox_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks that AsClickObject does not resolve to a ListBoxItem are ignored, so a
            // double-click on blank list space runs nothing.
            if (VBCommon.AsClickObject(e.OriginalSource as DependencyObject, typeof(ListBoxItem), true) == null) return;

            ListBox lstBox = sender as ListBox;
            // Only a selected entry with a non-null Cmd is run, passing its Cmd and its Command
            // code.
            if (lstBox.SelectedItem != null && (lstBox.SelectedItem as SmDefine.Command).Cmd != null)
                RunCommand((lstBox.SelectedItem as SmDefine.Command).Cmd, (lstBox.SelectedItem as SmDefine.Command).Command);                
        }
        
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Shutdown ends the application when the main window closes, even if other windows are
            // still open.
            Application.Current.Shutdown();
        }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SmDefine.Command cmd = (sender as ListViewItem).Content as SmDefine.Command;
            string cmdtoken = cmd.Code.ToString();
            // The exit entry is skipped here, so double-clicking it launches nothing.
            if (cmdtoken != null)
                if (cmdtoken.Equals(StartupBase.M_EXIT))  // 나가기
                    return;

            if (sender != null && cmd.Cmd != null)
                RunCommand(((sender as ListViewItem).Content as SmDefine.Command).Cmd, ((sender as ListViewItem).Content as SmDefine.Command).Command);
        }
        #region IMGraphicMenu_HotSpotClicked
        private void IMGraphicMenu_HotSpotClicked(object sender, ColorSelectionEventArgs e)
        {
            // Focus is moved off the input box before a command runs or the popup opens.
            if (ActionRecorder.InputBox.IsFocused)
            {
                bool focused = CommandList.Focus();
            }

            // A hotspot with its own Cmd runs directly; otherwise it acts as a group and its
            // sub-commands are listed in a popup.
            if (!string.IsNullOrEmpty(e.Item.Command.Cmd))
                RunCommand(e.Item.Command.Cmd, e.Item.Command.Command);
            else
            {
                this.graphicMenu.Items.Clear();
                RefreshGraphicMenu();

                IEnumerator<SmDefine.Command> iEnmr;
                // Entries are matched by Name against the hotspot header, so a header "Sales"
                // collects every command whose Name is "Sales".
                iEnmr = commands.Where(cmd => cmd.Name == e.Item.Header.ToString()).GetEnumerator();
                try
                {
                    while (iEnmr.MoveNext())
                    {
                        SmDefine.Command element = iEnmr.Current;
                        // The Command value goes unquoted into the DataTable filter expression, so
                        // it is read as a literal such as a number.
                        DataRow[] drCmd = StartupBase.SysObj.CommandInfo.Select("COMMAND = " + element.Command);

                        // Commands absent from CommandInfo get no menu item.
                        if (drCmd.Length > 0)
                        {
                            MenuItem gmi = new MenuItem();
                            // The header is Korean when M_LAN is "KO" and English otherwise.
                            gmi.Header = StartupBase.M_LAN == "KO" ? element.KorName : element.EngName;
                            gmi.Tag = element;
                            int index = this.graphicMenu.Items.Add(gmi);
                            // BuildMenuItems fills in the children under this item for the given
                            // command code.
                            BuildMenuItems(ref gmi, element.Command);
                        }
                    }
                }
                finally
                {
                    // The finally block disposes the enumerator even if building an item throws,
                    // as a foreach would.
                    if (iEnmr != null)
                        iEnmr.Dispose();
                }

                // The popup opens only if at least one item was added.
                if(this.graphicMenu.Items.Count > 0)
                    this.graphicMenu.IsOpen = true;
            }
        }
        #endregion

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.D2:
                    // Ctrl+2 toggles DevMode and Ctrl+3 shows the SQL log, whatever other
                    // modifiers are held.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        StartupBase.SysObj.DevMode = !StartupBase.SysObj.DevMode;
                    break;
                case Key.D3:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        StartupBase.SysObj.SqlLog.Show();                    
                    break;
                case Key.C:
                    // This needs exactly Ctrl+Shift; adding Alt, for example, does not reset the
                    // session.
                    if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                        ResetSession();
                    break;
                case Key.F1: //Help
                    try
                    {
                        Uri HelpFile = new Uri(System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory));
                        // F1 hands the application's base directory to the shell; a failure is
                        // shown rather than thrown.
                        Process prc = Process.Start("" + AppDomain.CurrentDomain.BaseDirectory + "");
                    }
                    catch (Exception Ex)
                    {
                        MessageBoxResult result = VBCommon.AsMsgBox(Ex.Message);
                    }
                    break;
                case Key.F2:
                    break;
                case Key.F3:
                    // F3 alone starts SmCertification. With any modifiers it writes the current
                    // language to the LANGUAGE config key, and with Ctrl alone it first calls
                    // BlockUserList.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        StartupBase.SysObj.SetCommandAdd("SM", "SmCertification");
                        Process prc = Process.Start("SmCertification", "");
                    }
                    else
                    {
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                            StartupBase.SysObj.BlockUserList();
                        StartupBase.GetConfig().SetValue("LANGUAGE", StartupBase.M_LAN);
                    }
                    break;
                case Key.F4:
                    // SetCommandAdd is called with group "SM" before each helper process starts.
                    StartupBase.SysObj.SetCommandAdd("SM", "SmNotice");
                    Process prc_F4 = Process.Start("SmNotice", "");
                    break;
                case Key.F12:
                    StartupBase.SysObj.SetCommandAdd("SM", "SmTalk");
                    Process prc_F12 = Process.Start("SmTalk", "");
                    break;
                default:
                    break;
            }
        }        

        public void Refresh()
        {
            // The first eight characters of the input box are taken as the command code;
            // "12345678xy" filters on COMMAND = 12345678 and ignores the rest.
            if (ActionRecorder.InputBox.Text.Length < 8) return;
            DataRow[] cmds = StartupBase.SysObj.CommandInfo.Select("COMMAND = " + ActionRecorder.InputBox.Text.Substring(0, 8));
            if (cmds.Length > 0)
            {
                // A matching row runs only when its CMD value is non-empty.
                if (!string.IsNullOrEmpty(cmds[0]["CMD"].ToString()) && cmds[0]["FILE_EXT"] != null)
                {
                    CommandList.Focus();
                    bool focused = ActionRecorder.ResultList.Focus();
                    ActionRecorder.StatusLabel.Content = ResolveRowLabel(cmds[0]);
                    // The row's label goes to the status label before the command is run from its
                    // CMD and FILE_EXT values.
                    RunCommand(cmds[0]["CMD"].ToString(), cmds[0]["FILE_EXT"].ToString(), true);
                }
            }
        }

        #endregion
    }
}
