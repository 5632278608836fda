/*
 * Filter dialog that asks for a date range and returns true only when both dates parse, are in
 * order and fall in the same calendar month. DateTime.MinValue and MaxValue are also rejected. On
 * load the title is chosen by the language setting and focus moves to the start date. A separate
 * handler shows the name matching the code in txtma_qs when that box loses focus.
 */
using FA11Einvoice;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using System;
using System.Windows;

namespace SOBKSDHD
{
    public partial class FrmUpdateTA : FormFilter
    {
        public FrmUpdateTA()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = JalroTra.StartupBase.M_LAN.Equals("V") ? "Cập nhật phản hồi từ CQT" : "Update Tax Authority Response";
            // Focus is queued at Background priority, so it runs after pending higher-priority
            // dispatcher work such as layout and rendering.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtNgay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // ngày
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (!txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else
            {
                // ngày
                DateTime dtFrom = txtNgay_ct1.dValue;
                DateTime dtTo = txtNgay_ct2.dValue;
                // A reversed range or an extreme DateTime value on either side shows the message
                // and puts the cursor on the end date.
                if (dtFrom > dtTo || dtFrom == DateTime.MinValue || dtTo == DateTime.MinValue || dtFrom == DateTime.MaxValue || dtTo == DateTime.MaxValue)
                {
                    ExMessageBox.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    txtNgay_ct2.SelectAll();
                    return;
                }
                // Both month and year must match. The 5th to the 28th of one month passes, while
                // the 31st of one month to the 1st of the next fails, as does the same month in
                // two different years.
                if (dtFrom.Month != dtTo.Month || dtFrom.Year != dtTo.Year)
                {
                    ExMessageBox.Show(836, "Hóa đơn từ ngày, đến ngày phải trong 1 kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    txtNgay_ct2.SelectAll();
                    return;
                }
                
                DialogResult = true;
            }
        }
    
        private void txtma_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // An empty code leaves the label unchanged. Otherwise the label shows ten_qs when the
            // language is "V" and ten_qs2 when it is not, and it is cleared when the lookup
            // returned no row.
            if (!string.IsNullOrEmpty(txtma_qs.Text))
            {
                if (txtma_qs.RowResult != null)
                    lblten_qs.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_qs.RowResult["ten_qs"].ToString() : txtma_qs.RowResult["ten_qs2"].ToString();
                else
                    lblten_qs.Text = string.Empty;
            }
        }
    }
}
