/*
 * Filter dialog for a date range, a Ma_ms group and the Gop_ settings. The constructor presets
 * fields from Imex.Ma_ct and Hddv.Loc. It then hides rows that do not apply by giving them zero
 * height and shrinks the window by 25 per hidden row. Loading fills the group name and sets up
 * txtGop_thue for the starting Ma_ms, and later edits to Ma_ms update it again on text change and
 * on lost focus. OK validates the dates, the group and the required Gop_ fields in order before
 * accepting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;

namespace TordaZo
{
    /// <summary>
    /// Interaction logic for frmTCTLoc2.xaml
    /// </summary>
    public partial class FrmTCTLoc2 : Form
    {
        /// <summary>
        /// Ma_ms values for which txtGop_thue is skipped in tab order. txtMa_ms_PreviewLostFocus
        /// checks the same two values as literals, so the two lists must change together.
        /// </summary>
        string[] ArrCannotGop = "1;3".Split(';');

        private static readonly string[] Ma_cts_gop2 = "BN1;PC1;PN2".Split(';');

        public FrmTCTLoc2()
        {
            InitializeComponent();

            if (Ma_cts_gop2.Any(x => x.Equals(Imex.Ma_ct)))
            {
                txtGop_ht.Text = "2";
            }

            txtMa_ms.Text = Hddv.Loc.Ma_ms;

            if (Sys.Option["M_HDDV_GOP_VAT"].ToString().Trim() != "1")
            {
                txtGop_thue.IsEnabled = false;
                int Row = Grid.GetRow(txtGop_thue);
                var parent = txtGop_thue.Parent as Grid;
                parent.RowDefinitions[Row].Height = new GridLength(0);
                this.Height -= 25;
            }

            // Exactly one of txtGop_ht and txtGop_tt_thue is hidden. When txtGop_thue is also
            // hidden, the window loses 50 in total.
            if (Imex.Ma_cts_PKT.Any(x => x.Equals(Imex.Ma_ct)))
            {
                txtGop_ht.IsEnabled = false;
                int Row = Grid.GetRow(txtGop_ht);
                var parent = txtGop_ht.Parent as Grid;
                parent.RowDefinitions[Row].Height = new GridLength(0);
                this.Height -= 25;
            }
            else
            {
                txtGop_tt_thue.IsEnabled = false;
                int Row = Grid.GetRow(txtGop_tt_thue);
                var parent = txtGop_tt_thue.Parent as Grid;
                parent.RowDefinitions[Row].Height = new GridLength(0);
                this.Height -= 25;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_ms.SearchInit();
            // The handler ignores its arguments, so passing null simply applies the initial Ma_ms
            // to the label and to txtGop_thue.
            txtMa_ms_PreviewLostFocus(null, null);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMst_ncc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        void txtMa_ms_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_ms.RowResult == null)
            {
                tblTen_tc.Text = "";
            }
            else if (IsVie)
            {
                tblTen_tc.Text = txtMa_ms.RowResult["ten_mau"].ToString();
            }
            else
            {
                tblTen_tc.Text = txtMa_ms.RowResult["ten_mau2"].ToString();
            }

            switch (txtMa_ms.Text.Trim())
            {
                case "1":
                case "3":
                    // Group 1 or 3 forces txtGop_thue to 0 and locks it, which also satisfies the
                    // empty check in ConfirmGridView_OnOk.
                    txtGop_thue.Text = "0";
                    txtGop_thue.IsReadOnly = true;
                    txtGop_thue.IsTabStop = false;
                    break;
                default:
                    txtGop_thue.IsReadOnly = false;
                    txtGop_thue.IsTabStop = true;
                    break;
            }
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
            if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                Ult.Msg.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return;
            }
            if (!txtMa_ms.CheckLostFocus())
            {
                Ult.Msg.Show(845, "Nhóm hđ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_ms.Focus();
                return;
            }
            if (txtGop_ht.Text.Trim() == "")
            {
                Ult.Msg.Show(9911, "Chưa chọn gộp dữ liệu hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtGop_ht.Focus();
                return;
            }
            if (txtGop_thue.Text.Trim() == "")
            {
                Ult.Msg.Show(9912, "Chưa chọn gộp thuế vào tiền hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtGop_thue.Focus();
                return;
            }

            DialogResult = true;
        }

        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            var sdr = sender as MaskedTextBox;
            if (sdr.Text.Trim() == "")
            {
                // An emptied masked box reverts to the first comma-separated entry of its
                // InputMask, so a mask of "0,1" gives "0". As a result, moving focus away normally
                // refills the fields checked in ConfirmGridView_OnOk.
                sdr.Text = sdr.InputMask.Trim().Split(',')[0];
            }
        }

        private void txtMa_ms_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still creating controls, before
            // txtGop_thue is assigned.
            if (txtGop_thue == null) return;
            // Only the tab stop changes here; the value and read-only state are set when txtMa_ms
            // loses focus.
            txtGop_thue.IsTabStop = !ArrCannotGop.Any(x => x == txtMa_ms.Text.Trim());
        }
    }
}
