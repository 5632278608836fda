using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace SmWeb.Tracuu
{
    /// <summary>
    /// Shows the details of a tax code beside the point the user clicked. With accept, an Accept
    /// button lets the user take the name and address into the voucher: ShowDialog then returns
    /// true.
    /// </summary>
    public class FrmMstInfo : DalnoLio.Form
    {
        private readonly Button btnAccept = new Button { MinWidth = 80, Margin = new Thickness(3), IsDefault = true };
        private readonly Button btnClose = new Button { MinWidth = 80, Margin = new Thickness(3), IsCancel = true };
        private readonly bool accept;

        public FrmMstInfo(TaxInfo info, bool accept)
        {
            this.accept = accept;
            bool vie = DalnoLio.StartupBase.M_LAN == "V";
            Title = vie ? "Thông tin doanh nghiệp" : "Company information";
            Width = 520;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;

            Grid grid = new Grid { Margin = new Thickness(6) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, vie ? "Mã số thuế" : "Tax code", info == null ? "" : info.Mst);
            if (info != null && !info.IsEmpty)
            {
                DataTable details = info.Details;
                bool keyed = details.Columns.Contains("key") && details.Columns.Count > 1;
                foreach (DataRow r in details.Rows)
                {
                    if (keyed) AddRow(grid, Label(r["key"].ToString().Trim(), vie), r[1].ToString().Trim());
                    else foreach (DataColumn c in details.Columns) AddRow(grid, Label(c.ColumnName, vie), r[c].ToString().Trim());
                }
            }

            btnAccept.Content = vie ? "Nhận" : "Accept";
            btnAccept.Visibility = accept ? Visibility.Visible : Visibility.Collapsed;
            btnAccept.Click += (s, e) => { IsCancel = false; DialogResult = true; };
            btnClose.Content = vie ? "Đóng" : "Close";
            btnClose.Click += (s, e) => DialogResult = false;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnAccept);
            buttons.Children.Add(btnClose);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel root = new DockPanel();
            root.Children.Add(buttons);
            root.Children.Add(new ScrollViewer { Content = grid, MaxHeight = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = root;
            Loaded += FrmMstInfo_Loaded;
        }

        /// <summary>
        /// Opens the window with its top-left corner at the point (in screen units).
        /// </summary>
        public void SetLocation(Point location)
        {
            Left = location.X;
            Top = location.Y;
        }

        private static void AddRow(Grid grid, string label, string value)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock l = new TextBlock { Text = label, FontWeight = FontWeights.Bold, Margin = new Thickness(3) };
            TextBlock v = new TextBlock { Text = value, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(3) };
            Grid.SetRow(l, row);
            Grid.SetRow(v, row);
            Grid.SetColumn(v, 1);
            grid.Children.Add(l);
            grid.Children.Add(v);
        }

        private static string Label(string key, bool vie)
        {
            switch (key)
            {
                case "ten_dorsarel_ty": return vie ? "Tên doanh nghiệp" : "Company name";
                case "dia_chi": return vie ? "Địa chỉ" : "Address";
                case "tinh_trang": return vie ? "Tình trạng" : "Status";
                case "status": return vie ? "Trạng thái" : "State";
            }
            return key;
        }

        private void FrmMstInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the window on the screen when the click was near the right or bottom edge.
            Left = Math.Max(0, Math.Min(Left, SystemParameters.WorkArea.Right - ActualWidth));
            Top = Math.Max(0, Math.Min(Top, SystemParameters.WorkArea.Bottom - ActualHeight));
            (accept ? btnAccept : btnClose).Focus();
        }
    }
}
