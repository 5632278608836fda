/*
 * A horizontal panel of four command buttons built in code, with each Click relayed to a public
 * event when one is subscribed. The buttons are public fields and appear left to right in the
 * order they are added.
 */
using System.Windows;
using System.Windows.Controls;

namespace Gltctm200
{
    public class Group3Command : StackPanel
    {
        #region OnNhan
        /// <summary>
        /// OnSua reuses XoaHandler, and every delegate type here has the same sender and
        /// RoutedEventArgs signature.
        /// </summary>
        public delegate void EditHandler(object sender, RoutedEventArgs e);
        public event EditHandler OnNhan;
        #endregion

        #region OnHuy
        public delegate void DefaultHandler(object sender, RoutedEventArgs e);
        public event DefaultHandler OnHuy;
        #endregion

        #region OnXoa
        public delegate void XoaHandler(object sender, RoutedEventArgs e);
        public event XoaHandler OnXoa;
        #endregion

        #region OnSua
        public event XoaHandler OnSua;
        #endregion

        #region PROPERTIES
        public Button btnNhan = new Button();
        public Button btnHuy = new Button();
        public Button btnXoa = new Button();
        public Button btnSua = new Button();
        #endregion

        #region METHODS
        public Group3Command()
        {
            Orientation = Orientation.Horizontal;

            btnNhan.Name = "btnNhan";
            // All four buttons are 92 by 25. The first has no left margin, and each of the rest
            // sits 12 units to the right of its neighbour.
            btnNhan.Width = 92;
            btnNhan.Height = 25;
            btnNhan.HorizontalAlignment = HorizontalAlignment.Left;
            btnNhan.Margin = new Thickness(0, 0, 0, 0);
            // The underscore marks the next letter as the Alt access key.
            btnNhan.Content = "_Nhận";
            btnNhan.Click += btnNhan_Click;
            Children.Add(btnNhan);

            // Added second, so it sits between btnNhan and btnXoa even though it is declared last.
            btnSua.Name = "btnSua";
            btnSua.Width = 92;
            btnSua.Height = 25;
            btnSua.HorizontalAlignment = HorizontalAlignment.Left;
            btnSua.Margin = new Thickness(12, 0, 0, 0);
            btnSua.Content = "_Sửa";
            btnSua.Click += btnSua_Click;
            Children.Add(btnSua);
            
            btnXoa.Name = "btnXoa";
            btnXoa.Width = 92;
            btnXoa.Height = 25;
            btnXoa.HorizontalAlignment = HorizontalAlignment.Left;
            btnXoa.Margin = new Thickness(12, 0, 0, 0);
            btnXoa.Content = "_Xoá";
            btnXoa.Click += btnXoa_Click;
            Children.Add(btnXoa);

            btnHuy.Name = "btnHuy";
            btnHuy.Width = 92;
            btnHuy.Height = 25;
            btnHuy.HorizontalAlignment = HorizontalAlignment.Left;
            btnHuy.Margin = new Thickness(12, 0, 0, 0);
            btnHuy.Content = "_Huỷ bỏ";
            btnHuy.Click += btnHuy_Click;
            Children.Add(btnHuy);
        }

        /// <summary>
        /// Each handler passes the clicked button as sender and does nothing when the event has no
        /// subscriber.
        /// </summary>
        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (OnSua != null) OnSua(sender, e);
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (OnNhan != null) OnNhan(sender, e);
        }
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            if (OnHuy != null) OnHuy(sender, e);
        }
        private void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (OnXoa != null) OnXoa(sender, e);
        }
        #endregion
    }
}
