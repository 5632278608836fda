/*
 * Receives single characters from other processes through three custom window messages, rebuilds
 * them into framed text between "<<" and "/>", and acts on each completed frame. Depending on the
 * message, a frame starts a process through the ProcessViewModel, stops one by numeric id, or
 * shows a taskbar notice. WndProc is hooked once the window's native handle exists. Each message
 * first goes through SwitchFrame, which swaps in the parse state kept for that message number, so
 * frames of different messages may arrive interleaved. Closing the window only hides it to the
 * tray until the tray Exit item sets reallyCloseWindow; after that the stop command runs and the
 * application shuts down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using FastLoader.ModelView;
using FastLoader.AppSetting;
using System.Diagnostics;
using Microsoft.VisualBasic.Devices;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;

namespace FastLoader
{
    /// <summary>
    /// Interaction logic for FastLoaderWindow.xaml
    /// </summary>
    public partial class FastLoaderWindow : Window
    {
        #region Const Message
        /// <summary>
        /// Window message numbers the hook listens for; each such message carries one character of
        /// a frame as a UTF-32 code point in lParam.
        /// </summary>
        private const int RF_PROCESSMESSAGE = 41251;
        private const int RF_PROMESSAGELoad = 41252;
        private const int RF_PROCESSEXIT = 41254;
        #endregion

        #region Member
        /// <summary>
        /// Frame delimiters, compared one character at a time in WndProc; only their first two
        /// characters are read.
        /// </summary>
        private string StartString = "<<";
        private string EndString = "/>";

        /// <summary>
        /// Text collected between the delimiters for the message type currently in FrameMsg.
        /// </summary>
        private string ReceivedMess = "";
        /// <summary>
        /// These framing flags and the buffer hold the frame of the message type in FrameMsg. The
        /// state of other message types is kept in FrameStates while their frames are interleaved.
        /// They reset only after a closing "/&gt;".
        /// </summary>
        private int FrameMsg = 0;
        /// <summary>
        /// Keyed by message number; the tuple items are the buffer, PreStart, PreEnd and Started,
        /// in that order.
        /// </summary>
        private readonly Dictionary<int, Tuple<string, bool, bool, bool>> FrameStates = new Dictionary<int, Tuple<string, bool, bool, bool>>();
        private bool PreStart = false;
        private bool PreEnd = false;
        private bool Started = false;

        /// <summary>
        /// Stays false until the tray Exit item is used, so ordinary close requests only hide the
        /// window.
        /// </summary>
        private bool reallyCloseWindow = false;
        #endregion

        FastLoaderTaskbarNotifier taskbarNotifier;
        public FastLoaderWindow()
        {
            // Created here so WndProc and OnClosing can use it; the notifier window itself is
            // shown only when a load frame completes.
            taskbarNotifier = new FastLoaderTaskbarNotifier();
            InitializeComponent();
            // The initial count shows how many ZalnoVel instances are already running, not the
            // saved setting.
            txtCountProcess.Text = System.Diagnostics.Process.GetProcessesByName("ZalnoVel").Length.ToString();
            txtPortNumber.Text = App.PortNumber.ToString();
            lblstatusbar.Text = "Đường dẫn hiện thời: \"" + App.AppPath + "\"";
        }

        protected override void OnClosing(CancelEventArgs args)
        {
            // A normal close is cancelled, and hiding is queued on the dispatcher at Background
            // priority instead of being done inside the closing handler.
            if (!reallyCloseWindow)
            {
                args.Cancel = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(o => { Hide(); return null; }), null);
            }
            else
            {
                // Real exit: the tray icon is hidden, the view model's stop command runs, the
                // notifier window is closed, and only then does the application shut down.
                NotifyIcon.Visibility = Visibility.Hidden;
                ProcessViewModel processManager = grdFastLoader.DataContext as ProcessViewModel;
                processManager.StopProcessCommand.Execute(processManager.StopCommand);
                if (taskbarNotifier != null)
                {
                    taskbarNotifier.Close();
                }

                Application.Current.Shutdown();

            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HwndSource exists only once the native window has been created, which is why the
            // hook is added here and not in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Saves the parse state of the previous message type into FrameStates and loads the state
        /// for msg, starting empty if none was stored. Example: after "&lt;&lt;ab" arrives on
        /// 41251, a 41254 character stores ("ab", true, false, true) under 41251, and the next
        /// 41251 character restores it so that frame continues.
        /// </summary>
        private void SwitchFrame(int msg)
        {
            if (msg == FrameMsg) return;
            FrameStates[FrameMsg] = Tuple.Create(ReceivedMess, PreStart, PreEnd, Started);
            Tuple<string, bool, bool, bool> s;
            if (!FrameStates.TryGetValue(msg, out s)) s = Tuple.Create(string.Empty, false, false, false);
            ReceivedMess = s.Item1; PreStart = s.Item2; PreEnd = s.Item3; Started = s.Item4;
            FrameMsg = msg;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the three custom messages switch frames; all other messages fall to default and
            // leave the parse state alone.
            if (msg == RF_PROCESSMESSAGE || msg == RF_PROCESSEXIT || msg == RF_PROMESSAGELoad)
            {
                SwitchFrame(msg);
            }
            switch (msg)
            {
                case RF_PROCESSMESSAGE:
                    {
                        // lParam holds one code point; ConvertFromUtf32 returns a one- or two-char
                        // string and throws for a value outside the valid Unicode range.
                        String str = Char.ConvertFromUtf32((int)lParam);
                        // Both start characters are '<', so the first '<' sets PreStart and, in
                        // the check below, Started within the same call; a second '<' changes
                        // nothing, and no '<' is ever buffered.
                        if (str.Equals(StartString[0].ToString()) && !PreStart)
                        {
                            PreStart = true;
                        }
                        if (str.Equals(StartString[1].ToString()) && PreStart && !Started)
                        {
                            Started = true;
                        }
                        // A '/' inside an open frame marks a possible end and is not buffered.
                        if (str.Equals(EndString[0].ToString()) && !PreEnd && Started)
                        {
                            PreEnd = true;
                        }
                        // The '>' after '/' completes the frame. Example: the characters
                        // '<','<','a','b','c','/','>' leave ReceivedMess "abc", which has no ';',
                        // so Split gives one item and Start("abc") runs. A payload containing ';'
                        // is dropped, but the state still resets.
                        if (str.Equals(EndString[1].ToString()) && PreEnd && Started)
                        {
                            string[] _PRmessage = ReceivedMess.Split(';');
                            if (_PRmessage.Length == 1)
                            {
                                ComputerInfo cp = new ComputerInfo();
                                ulong freeMem = cp.AvailablePhysicalMemory;
                                // AvailablePhysicalMemory is in bytes, so a warning is shown below
                                // 85,000,000 (about 81 MB); the start still proceeds either way.
                                if (freeMem < 85000000)
                                {
                                    taskbarNotifier.Message = "Bộ nhớ sắp hết!";
                                    taskbarNotifier.Notify();
                                }
                                ProcessViewModel processManager = grdFastLoader.DataContext as ProcessViewModel;
                                processManager.Start(_PRmessage[0]);
                            }
                            // Resetting here makes the next '<' begin a fresh frame for this
                            // message type.
                            ReceivedMess = string.Empty;
                            Started = false;
                            PreStart = false;
                            PreEnd = false;
                        }
                        // Characters other than '<' and '/' are appended while a frame is open,
                        // including a '>' that does not follow '/'. The closing '>' is not
                        // appended, because Started was just cleared.
                        if (!str.Equals(StartString[0].ToString()))
                        {
                            if (!str.Equals(EndString[0].ToString()) && Started)
                            {
                                ReceivedMess += str;
                            }
                        }
                        break;
                    }
                case RF_PROCESSEXIT:
                    {
                        String str = Char.ConvertFromUtf32((int)lParam);
                        if (str.Equals(StartString[0].ToString()) && !PreStart)
                        {
                            PreStart = true;
                        }
                        if (str.Equals(StartString[1].ToString()) && PreStart && !Started)
                        {
                            Started = true;
                        }
                        if (str.Equals(EndString[0].ToString()) && !PreEnd && Started)
                        {
                            PreEnd = true;
                        }
                        if (str.Equals(EndString[1].ToString()) && PreEnd && Started)
                        {
                            string[] _PRmessage = ReceivedMess.Split(';');
                            if (_PRmessage.Length == 1)
                            {
                                ProcessViewModel processManager = grdFastLoader.DataContext as ProcessViewModel;
                                int pid = 0;
                                // A payload that is not a number leaves pid at 0, and that 0 is
                                // still passed to CanStopProcess.
                                int.TryParse(_PRmessage[0], out pid);
                                if (processManager.CanStopProcess(pid))
                                {
                                    processManager.StopProcess(pid);
                                }
                            }
                            ReceivedMess = string.Empty;
                            Started = false;
                            PreStart = false;
                            PreEnd = false;
                        }
                        if (!str.Equals(StartString[0].ToString()))
                        {
                            if (!str.Equals(EndString[0].ToString()) && Started)
                            {
                                ReceivedMess += str;
                            }
                        }
                        break;
                    }
                case RF_PROMESSAGELoad:
                    {
                        String str = Char.ConvertFromUtf32((int)lParam);
                        if (str.Equals(StartString[0].ToString()) && !PreStart)
                        {
                            PreStart = true;
                        }
                        if (str.Equals(StartString[1].ToString()) && PreStart && !Started)
                        {
                            Started = true;
                        }
                        if (str.Equals(EndString[0].ToString()) && !PreEnd && Started)
                        {
                            PreEnd = true;
                        }
                        if (str.Equals(EndString[1].ToString()) && PreEnd && Started)
                        {
                            // The payload of a load frame is never read; completing the frame only
                            // shows the notifier window if it is not loaded yet and posts a
                            // message.
                            if (!taskbarNotifier.IsLoaded)
                            {
                                taskbarNotifier.Show();
                            }
                            taskbarNotifier.Message = "FastLoader đã được khởi tạo!";
                            taskbarNotifier.Notify();

                            ReceivedMess = string.Empty;
                            Started = false;
                            PreStart = false;
                            PreEnd = false;

                        }
                        if (!str.Equals(StartString[0].ToString()))
                        {
                            if (!str.Equals(EndString[0].ToString()) && Started)
                            {
                                ReceivedMess += str;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }

            // handled is never set, so these messages still reach WPF's default processing.
            return IntPtr.Zero;
        }

        private void NotifyIcon_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click restores the window from the tray.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                // Muct dinh la mo form tren khay
                this.Show();
                this.Activate();
            }
        }

        private void NotifyIconOpen_Click(object sender, RoutedEventArgs e)
        {
            this.Show();
            this.Activate();
        }

        private void NotifyIconExit_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so that OnClosing takes the shutdown path instead of hiding the
            // window.
            reallyCloseWindow = true;
            this.Close();
        }

        private void btnStatus_Click(object sender, RoutedEventArgs e)
        {
            ProcessViewModel processManager = grdFastLoader.DataContext as ProcessViewModel;

            // The label reflects the state after the action: "Bật" once the run command has
            // executed, "Tắt" once the stop command has.
            if (processManager.CanRun())
            {
                processManager.RunProcessCommand.Execute(processManager.RunCommand);
                btnStatus.Content = "Bật";
            }
            else
            {
                processManager.StopProcessCommand.Execute(processManager.StopCommand);
                btnStatus.Content = "Tắt";
            }
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ProcessViewModel processManager = grdFastLoader.DataContext as ProcessViewModel;
            // The label is chosen from the state read before ToggleRegistryStartUp runs, so this
            // mapping is the opposite of the one in grdFastLoader_DataContextChanged.
            if (processManager.CanRegistryStartUp())
            {
                BtnRegister.Content = "Mở";
            }
            else
            {
                BtnRegister.Content = "Tắt";
            }
            processManager.ToggleRegistryStartUp();
        }

        private void grdFastLoader_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Sets the initial startup-registration label when the view model is attached.
            if (grdFastLoader.DataContext != null)
            {
                ProcessViewModel processManager = grdFastLoader.DataContext as ProcessViewModel;
                if (processManager.CanRegistryStartUp())
                {
                    BtnRegister.Content = "Tắt";
                }
                else
                {
                    BtnRegister.Content = "Mở";
                }
            }
        }

        private void btnPerformance_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the count field with App's computed value; it is stored only when Save is
            // clicked.
            txtCountProcess.Text = App.GetAutoPerformanceProcess();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Both keys are written from the same text box, so ProcessCount and ConnectionCount
            // always receive the same value here.
            App.SetConnectInfo("ProcessCount", txtCountProcess.Text);
            App.SetConnectInfo("ConnectionCount", txtCountProcess.Text);
        }

        private void BtnSavePort_Click(object sender, RoutedEventArgs e)
        {
            // The port text is saved as typed; no parsing or range check happens here.
            App.SetConnectInfo("Port", txtPortNumber.Text);
        }
    }
}
