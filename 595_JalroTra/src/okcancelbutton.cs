/*
 * Horizontal panel with an OK button and a Cancel button, each forwarding its click to the OnOk or
 * OnCancel event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class OkCancelButton : StackPanel
    {
        public delegate void OkHandler(object sender, RoutedEventArgs e);
        public delegate void CancelHandler(object sender, RoutedEventArgs e);

        public event OkHandler OnOk;
        public event CancelHandler OnCancel;

        public Button btnOk = new Button();
        public Button btnCancel = new Button();

        public OkCancelButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Captions are chosen on Loaded. When StartupBase.M_LAN is null or "V" the first pair of
        /// texts is used; otherwise "_Ok" and "_Cancel". The underscore makes the next letter an
        /// access key.
        /// </summary>
        private void InitializeComponent()
        {
            // Add the buttons to the UI.
            Orientation = Orientation.Horizontal;

            btnOk.Name = "btnOk";
            btnOk.Height = 25;
            btnOk.Width = 92;
            btnOk.Click += new RoutedEventHandler(btnOk_Click);

            btnCancel.Name = "btnCancel";
            btnCancel.Height = 25;
            btnCancel.Width = 92;
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            btnCancel.Margin = new Thickness(12, 0, 0, 0);

            this.Loaded += (s, e) =>
            {
                if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V")) btnOk.Content = "_Nhận";else btnOk.Content = "_Ok";
                if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V")) btnCancel.Content = "_Hủy bỏ" ;else btnCancel.Content = "_Cancel";
            };


            this.Children.Add(btnOk);
            this.Children.Add(btnCancel);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button, not this panel, is passed on as the sender.
            if (OnOk != null) OnOk(sender, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null) OnCancel(sender, e);
        }
    }
}
