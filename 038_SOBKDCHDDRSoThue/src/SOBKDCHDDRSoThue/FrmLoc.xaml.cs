/*
 * Filter dialog that copies the static StartUp fields into its inputs on load and, after OK and
 * validation, writes the trimmed inputs back to those fields; btnma_cts_Click opens DanhSachMaCT
 * to edit the voucher-code list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using DalnoLio;
using SmReport4;
using LorlaNor;

namespace SOBKDCHDDRSoThue
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport4.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct1.Focus();
            txtMaSoThue.Text = StartUp.Mst_kh;
            txtMa_dvcs.Text = StartUp.Ma_Dvcs;
            txtMa_dvcs.SearchInit();
            // Called directly with null arguments so lblTen_dvcs shows the name for the preloaded
            // code right after SearchInit, without waiting for focus to leave.
            txtMa_dvcs_LostFocus(null, null);

            txtSo_ct1.Text = StartUp.So_ct1;
            txtSo_ct2.Text = StartUp.So_ct2;

            txtMaSoThue.Text = StartUp.Mst_kh;
            txtTenkh.Text = StartUp.Ten_kh;
            txtma_cts.Text = StartUp.Ma_cts;

            txtQuyenChungTu.Text = StartUp.Ma_qs;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!ValidateInput()) return;

            SetValueOnOk();

            DialogResult = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the offending box: start
        /// date, end date, then their order. A start of the 10th with an end of the 5th passes the
        /// first two and fails the third.
        /// </summary>
        private bool ValidateInput()
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return false;
            }
            if (!txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return false;
            }
            if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                ExMessageBox.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus(); txtNgay_ct2.SelectAll();
                return false;
            }
            return true;
        }

        private void SetValueOnOk()
        {
            // A null date leaves the previous StartUp value in place instead of clearing it.
            if (txtNgay_ct1.Value != null)
                StartUp.Ngay_ct1 = (DateTime)txtNgay_ct1.Value;
            if (txtNgay_ct2.Value != null)
                StartUp.Ngay_ct2 = (DateTime)txtNgay_ct2.Value;

            StartUp.So_ct1 = txtSo_ct1.Text.Trim();
            StartUp.So_ct2 = txtSo_ct2.Text.Trim();

            StartUp.Mst_kh = txtMaSoThue.Text.Trim();
            StartUp.Ten_kh = txtTenkh.Text.Trim();
            StartUp.Ma_cts = txtma_cts.Text.Trim();

            StartUp.Ma_qs = txtQuyenChungTu.Text.Trim();

            StartUp.Ma_Dvcs = txtMa_dvcs.Text.Trim();
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            // The column is chosen by StartupBase.IsVie: ten_dvcs when true, ten_dvcs2 otherwise.
            if (txtMa_dvcs.RowResult == null)
                lblTen_dvcs.Text = "";
            else
                lblTen_dvcs.Text = txtMa_dvcs.RowResult[StartupBase.IsVie ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }

        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            DanhSachMaCT f = null;

            f = new DanhSachMaCT();
            f.strVouchers = txtma_cts.Text;

            // The text box changes only when the list dialog is confirmed; Escape keeps the old
            // codes even though that dialog rebuilt strVouchers while closing.
            if (f.ShowDialog() == true)
                txtma_cts.Text = f.strVouchers;
        }
    }
}
