/*
 * Confirmation dialog driven by slcauhoi. OK clears isquayra, while Cancel leaves it true and sets
 * iscloseWindow on StartUp._Form; both buttons then close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalnoLio;
using LorlaNor;

namespace Smtrnghiem
{
    /// <summary>
    /// Interaction logic for LocRport.xaml
    /// </summary>
    public partial class LocRport : Form
    {

        public int slcauhoi = 0;
        /// <summary>
        /// Starts true, so closing through the title bar reads the same as Cancel; only OK sets it
        /// false.
        /// </summary>
        public bool isquayra = true;
        public LocRport()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isquayra = false;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isquayra = true;
            StartUp._Form.iscloseWindow = true;
            Close();
        }

        private void LocRport_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the Loaded handler returns, and relabels and resizes the standard OK and
            // Cancel buttons.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Title = "Thông báo";
                gridMain.pnlButton.btnOk.Content = "Bắt đầu kiểm tra";
                gridMain.pnlButton.btnOk.Width = 120;
                gridMain.pnlButton.btnCancel.Content = "Hủy bỏ";
                // slcauhoi must be set before the window loads. With zero, OK is disabled and
                // focus goes to Cancel.
                if (this.slcauhoi == 0) { gridMain.pnlButton.btnOk.IsEnabled = false; gridMain.pnlButton.btnCancel.Focus(); }
                else gridMain.pnlButton.btnOk.Focus();
            }));
        }
    }
}
