using System.Windows;
using JalroTra;
using LorlaNor;

namespace FxSuakh
{
    /// <summary>
    /// Edit dialog of one depreciation row (written for this build: no copy of it is in the tree).
    /// The caller sets DataContext to a one-row DataView copied from the browsed row; the boxes
    /// edit its gt_kh_ky, gt_cl2 and Dien_giai in place, and OK ends ShowDialog with true so the
    /// caller saves the changes. The key (ky, ma_cc, ma_bpcc) is only shown.
    /// </summary>
    public partial class FaSuakhF3 : JalroTra.Form
    {
        public FaSuakhF3()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The amounts use the money format option read by StartUp.
            txtGt_kh_ky.Format = txtGt_cl2.Format = StartUp.M_ip_tien;
            txtGt_kh_ky.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
