// Written for 547_COSXLSXCODMTL (no part holds its FrmLoc), after 591_COSXLSXTGTTH's: year, period and the three
// filters. OK checks year and period, hides the window and hands the filters to StartUp.CallGridVouchers (first load),
// which opens the browse; Cancel closes.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using LorlaNor;
using SmReport4;

namespace COSXLSX.CODMTL
{
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void FrmFrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtPeriod.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int nam, ky;
            if (!int.TryParse(txtYear.Text.Trim(), out nam) || nam < 1900)
            {
                ExMessageBox.Show(10, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            if (!int.TryParse(txtPeriod.Text.Trim(), out ky) || ky <= 0 || ky > 12)
            {
                ExMessageBox.Show(11, "Kỳ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod.Focus();
                return;
            }
            Hide();
            StartUp.CallGridVouchers(true, txtSo_lsx.Text.Trim(), txtMa_ytcp.Text.Trim(), txtMa_bpht.Text.Trim());
            Close();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// Shows the dates of the chosen period; nothing for an incomplete year or period.
        /// </summary>
        private void txt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int nam, ky;
            if (lblNgay_ct1 == null || !int.TryParse(txtYear.Text.Trim(), out nam) || !int.TryParse(txtPeriod.Text.Trim(), out ky)
                || nam < 1900 || ky <= 0 || ky > 12)
                return;
            lblNgay_ct1.Text = NgayTC.StartOfPeriod(nam, ky).ToString("d", Thread.CurrentThread.CurrentCulture)
                               + " -> " + NgayTC.EndOfPeriod(nam, ky).ToString("d", Thread.CurrentThread.CurrentCulture);
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblNgay_lsx.Text = txtSo_lsx.RowResult == null || txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value ? ""
                : Convert.ToDateTime(txtSo_lsx.RowResult["ngay_lkh"]).ToString("d", Thread.CurrentThread.CurrentCulture);
        }

        private void txtMa_ytcp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_ytcp.Text = txtMa_ytcp.RowResult == null ? "" : txtMa_ytcp.RowResult[StartupBase.M_LAN == "V" ? "ten_ytcp" : "ten_ytcp2"].ToString();
        }

        private void txtMa_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_bpht.Text = txtMa_bpht.RowResult == null ? "" : txtMa_bpht.RowResult[StartupBase.M_LAN == "V" ? "ten_bpht" : "ten_bpht2"].ToString();
        }
    }
}
