/*
 * Shows a notice before a check begins and reports whether the user backed out. The caller sets
 * slcauhoilt, and a value of zero disables the start button. isquayra stays true unless OK is
 * pressed, including when the window is closed directly.
 */
using DalnoLio;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Beldano
{
    public partial class LocRport : Form
    {
        public int slcauhoilt = 0;
        public bool isquayra = true;

        public LocRport()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isquayra = false;
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isquayra = true;
            // Cancelling here also marks the filter form in StartUp._Form as closed.
            StartUp._Form.iscloseWindow = true;
            this.Close();
        }

        private void LocRport_Loaded(object sender, RoutedEventArgs e)
        {
            // Button captions and state are applied at Background priority, after loading
            // completes.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        (Action)(() =>
                        {
                            this.Title = "Thông báo";
                            
                            gridMain.pnlButton.btnOk.Content = "Bắt đầu kiểm tra";
                            gridMain.pnlButton.btnOk.Width = 120;
                            gridMain.pnlButton.btnCancel.Content = "Hủy bỏ";


                            if (slcauhoilt == 0)
                                gridMain.pnlButton.btnOk.IsEnabled = false;
                            gridMain.pnlButton.btnOk.Focus();

                        }));
        }
    }
}
