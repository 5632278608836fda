// Stand-in for WPFTaskbarNotifier (NotifyIcon), written for this project because the library is
// not available here.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace WPFTaskbarNotifier
{
    /// <summary>
    /// An icon in the notification area, placed in XAML. It is shown while Visibility is Visible;
    /// a double-click on it raises MouseDoubleClick, and a right-click opens ContextMenu at the
    /// mouse. The icon is the program's own, or the default application icon.
    /// </summary>
    public class NotifyIcon : Control
    {
        private System.Windows.Forms.NotifyIcon trayIcon;

        public NotifyIcon()
        {
            trayIcon = new System.Windows.Forms.NotifyIcon();
            trayIcon.Icon = LoadProgramIcon();
            trayIcon.MouseDoubleClick += TrayIcon_MouseDoubleClick;
            trayIcon.MouseUp += TrayIcon_MouseUp;
            trayIcon.Visible = Visibility == Visibility.Visible;
            Loaded += (s, e) => SetToolTipFromWindow();
            Dispatcher.ShutdownStarted += (s, e) => DisposeTrayIcon();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && trayIcon != null)
                trayIcon.Visible = (Visibility)e.NewValue == Visibility.Visible;
        }

        private static System.Drawing.Icon LoadProgramIcon()
        {
            try
            {
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry != null && !string.IsNullOrEmpty(entry.Location))
                {
                    System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(entry.Location);
                    if (icon != null)
                        return icon;
                }
            }
            catch (Exception)
            {
            }
            return System.Drawing.SystemIcons.Application;
        }

        private void SetToolTipFromWindow()
        {
            Window window = Window.GetWindow(this);
            if (window == null || trayIcon == null || string.IsNullOrEmpty(window.Title))
                return;
            // The notification area takes at most 63 characters of tool tip.
            trayIcon.Text = window.Title.Length > 63 ? window.Title.Substring(0, 63) : window.Title;
        }

        private void TrayIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, ToWpfButton(e.Button));
            args.RoutedEvent = MouseDoubleClickEvent;
            args.Source = this;
            RaiseEvent(args);
        }

        private void TrayIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right || ContextMenu == null)
                return;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // The menu closes on a click elsewhere only when its window is in the foreground.
            HwndSource source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
            if (source != null)
                SetForegroundWindow(source.Handle);
        }

        private static MouseButton ToWpfButton(System.Windows.Forms.MouseButtons button)
        {
            switch (button)
            {
                case System.Windows.Forms.MouseButtons.Right: return MouseButton.Right;
                case System.Windows.Forms.MouseButtons.Middle: return MouseButton.Middle;
                case System.Windows.Forms.MouseButtons.XButton1: return MouseButton.XButton1;
                case System.Windows.Forms.MouseButtons.XButton2: return MouseButton.XButton2;
                default: return MouseButton.Left;
            }
        }

        private void DisposeTrayIcon()
        {
            if (trayIcon == null)
                return;
            trayIcon.Visible = false;
            trayIcon.Dispose();
            trayIcon = null;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
