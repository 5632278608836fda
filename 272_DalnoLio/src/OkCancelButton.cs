/*
 * Horizontal pair of 92×25 OK and Cancel buttons whose clicks are re-raised as OnOk and OnCancel.
 * Captions are set on Loaded from StartupBase.M_LAN: Vietnamese when it is null or "V", English
 * otherwise.
 */
using System;
using System.Windows.Controls;

namespace DalnoLio
{
    public class OkCancelButton : StackPanel
    {
        #region Events

        public delegate void OkHandler(object sender, System.Windows.RoutedEventArgs e);
        public event OkHandler OnOk;

        public delegate void CancelHandler(object sender, System.Windows.RoutedEventArgs e);
        public event CancelHandler OnCancel;

        #endregion

        #region Instance variables

        public Button btnOk = new Button();
        public Button btnCancel = new Button();

        #endregion

        public OkCancelButton()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Orientation = System.Windows.Controls.Orientation.Horizontal;

            this.btnOk.Name = "btnOk";
            this.btnOk.Height = 25;
            this.btnOk.Width = 92;
            this.btnOk.Click += new System.Windows.RoutedEventHandler(this.btnOk_Click);

            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Height = 25;
            this.btnCancel.Width = 92;
            this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);

            this.btnCancel.Margin = new System.Windows.Thickness(12, 0, 0, 0);

            this.Loaded += delegate(object s, System.Windows.RoutedEventArgs e)
            {
                if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V")) this.btnOk.Content = "_Nhận";
                else this.btnOk.Content = "_Ok";

                if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V")) this.btnCancel.Content = "_Hủy bỏ";
                else this.btnCancel.Content = "_Cancel";
            };

            this.Children.Add(btnOk);
            this.Children.Add(btnCancel);
        }

        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The clicked button, not the panel, is passed as sender; with no subscriber the click
            // does nothing.
            if (OnOk != null) OnOk(sender, e);
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnCancel != null) OnCancel(sender, e);
        }
}
}
