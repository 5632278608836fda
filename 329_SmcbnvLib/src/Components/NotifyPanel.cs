using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DalnoLio;

namespace SmcbnvLib.Components
{
    /// <summary>
    /// The panel Notify.GetNotify fills: three pages, warnings (Cb), task reminders (Nv) and the
    /// caller's toolbar (Tb), each opened by its button in the top row. A click on an item button
    /// of Cb or Nv runs that item's OnClick (the button's DataContext is its ICbnv).
    /// </summary>
    public class NotifyPanel : Grid
    {
        internal readonly Button btnCb, btnNv, btnTb;
        internal readonly StackPanel Cb, Nv, Tb;
        private readonly ScrollViewer page;

        public NotifyPanel()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Cb = new StackPanel();
            Nv = new StackPanel();
            Tb = new StackPanel { Orientation = Orientation.Horizontal };
            btnCb = NewTabButton(StartupBase.IsVie ? "Cảnh báo" : "Warnings", Cb);
            btnNv = NewTabButton(StartupBase.IsVie ? "Nhắc việc" : "Reminders", Nv);
            btnTb = NewTabButton(StartupBase.IsVie ? "Công cụ" : "Tools", Tb);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(btnCb);
            buttons.Children.Add(btnNv);
            buttons.Children.Add(btnTb);
            Children.Add(buttons);

            page = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            SetRow(page, 1);
            Children.Add(page);

            Cb.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnItemClick));
            Nv.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnItemClick));
        }

        private Button NewTabButton(string text, StackPanel content)
        {
            var b = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
            b.Click += (s, e) => Show(content);
            return b;
        }

        private void Show(StackPanel content)
        {
            page.Content = content;
        }

        private static void OnItemClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as ButtonBase;
            var item = button == null ? null : button.DataContext as ICbnv;
            if (item == null) return;
            item.OnClick(button, e);
        }

        /// <summary>
        /// Opens the first page whose button is enabled (warnings, then reminders, then the
        /// toolbar); with none enabled no page is shown.
        /// </summary>
        public void ShowPanel()
        {
            if (btnCb.IsEnabled) Show(Cb);
            else if (btnNv.IsEnabled) Show(Nv);
            else if (btnTb.IsEnabled) Show(Tb);
            else page.Content = null;
        }

        /// <summary>
        /// Hides the buttons of the caller's toolbar that cannot be used (disabled ones), so the
        /// toolbar page shows only working commands.
        /// </summary>
        public static void TbRemoveNotUseBtn(FrameworkElement tb)
        {
            if (tb == null) return;
            var button = tb as ButtonBase;
            if (button != null && !button.IsEnabled)
            {
                button.Visibility = Visibility.Collapsed;
                return;
            }
            int n = VisualTreeHelper.GetChildrenCount(tb);
            for (int i = 0; i < n; i++)
                TbRemoveNotUseBtn(VisualTreeHelper.GetChild(tb, i) as FrameworkElement);
        }
    }
}
