/*
 * Horizontal panel of two fixed-size buttons whose clicks are forwarded to the OnOk and OnCancel
 * events; on load their captions become Vietnamese when the startup language flag is null or "V",
 * English otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace JalroTra
{
    public class OkCancelButton : StackPanel
    {
        public Button btnOk = new Button();
        public Button btnCancel = new Button();
        public OkCancelButton()
        {
            InitializeComponent();
        }
        public delegate void OkHandler(object sender, RoutedEventArgs e);
        public event OkHandler OnOk;

        public delegate void CancelHandler(object sender, RoutedEventArgs e);
        public event CancelHandler OnCancel;
        
        private void InitializeComponent()
        {
            this.Orientation = Orientation.Horizontal;

            this.btnOk.Name = "btnOk";
            this.btnOk.Height = 25;
            this.btnOk.Width = 92;
            this.btnOk.Click += new RoutedEventHandler(btnOk_Click);
            
            btnCancel.Name = "btnCancel";
            btnCancel.Height = 25;
            btnCancel.Width = 92;
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            this.btnCancel.Margin = new Thickness(12, 0, 0, 0);

            this.Loaded += new RoutedEventHandler((s, e) =>
                {
                    if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V"))
                    {
                        this.btnOk.Content = "_Nhận";
                    }
                    else
                    {
                        this.btnOk.Content = "_Ok";
                    }
                    if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V"))
                    {
                        this.btnCancel.Content = "_Hủy bỏ";
                    }
                    else
                    {
                        this.btnCancel.Content = "_Cancel";
                    }
                });
            
            this.Children.Add(btnOk);
            this.Children.Add(btnCancel);
        }
        //btnOk
        void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A click with no subscriber does nothing.
            if (OnOk != null) OnOk(sender, e);
        }
        //btnCancel
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null) OnCancel(sender, e);
        }
    }
}
