/*
 * Dialog that checks a date range before accepting. Loading defers focus to txtMst_ncc. OK runs
 * the checks in order and stops at the first failure, with a message and focus on the field at
 * fault.
 */
using System;
using System.Windows;
using JalroTra;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Editors;
using System.Windows.Controls;

namespace TordaZo
{
    /// <summary>
    /// Interaction logic for frmTCTLoc.xaml
    /// </summary>
    public partial class FrmTCTLoc : Form
    {
        public FrmTCTLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority runs the focus call after the loading and layout work already
            // queued, so the field can actually take focus.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMst_ncc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                Ult.Msg.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!txtNgay_ct2.IsValueValid)
            {
                Ult.Msg.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            // Equal dates pass; only a start date after the end date is rejected.
            if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                Ult.Msg.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return;
            }

            // Reached only when every check passed; this accepts the dialog.
            DialogResult = true;
        }
    }
}
