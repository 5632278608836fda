// Stand-in for WPFTaskbarNotifier (TaskbarNotifier), written for this project because the
// library is not available here.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace WPFTaskbarNotifier
{
    /// <summary>
    /// A small borderless window that Notify shows in the bottom-right corner of the work area
    /// and hides again after StayOpenMilliseconds. Derived windows may replace the content;
    /// the default content shows Message.
    /// </summary>
    public class TaskbarNotifier : Window
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message", typeof(string), typeof(TaskbarNotifier), new PropertyMetadata(string.Empty));

        private readonly DispatcherTimer hideTimer;

        public TaskbarNotifier()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Width = 300;
            Height = 100;
            StayOpenMilliseconds = 3000;

            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) };
            text.SetBinding(TextBlock.TextProperty, new Binding("Message") { Source = this });
            Content = new Border { BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Child = text };

            hideTimer = new DispatcherTimer();
            hideTimer.Tick += HideTimer_Tick;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public int StayOpenMilliseconds { get; set; }

        /// <summary>Shows the window in the corner (again) and restarts the time it stays open.</summary>
        public virtual void Notify()
        {
            hideTimer.Stop();
            if (!IsVisible)
                Show();
            PlaceInCorner();
            hideTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(0, StayOpenMilliseconds));
            hideTimer.Start();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            PlaceInCorner();
        }

        protected override void OnClosed(EventArgs e)
        {
            hideTimer.Stop();
            base.OnClosed(e);
        }

        private void HideTimer_Tick(object sender, EventArgs e)
        {
            hideTimer.Stop();
            Hide();
        }

        private void PlaceInCorner()
        {
            UpdateLayout();
            double width = ActualWidth > 0 ? ActualWidth : (double.IsNaN(Width) ? 0 : Width);
            double height = ActualHeight > 0 ? ActualHeight : (double.IsNaN(Height) ? 0 : Height);
            Rect area = SystemParameters.WorkArea;
            Left = area.Right - width;
            Top = area.Bottom - height;
        }
    }
}
