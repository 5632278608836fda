using System;
using System.Windows;
using DalnoLio;

namespace POBKDCHDDVSoThue
{
    /// <summary>
    /// Filter window of the purchase invoice list for the tax book: it shows the StartUp statics and,
    /// on OK, stores the entered values back into them for StartUp.LoadData.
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
            if (StartUp.Ngay_ct1 != null) txtNgay_ct1.Value = StartUp.Ngay_ct1;
            if (StartUp.Ngay_ct2 != null) txtNgay_ct2.Value = StartUp.Ngay_ct2;

            txtMa_dvcs.Text = StartUp.Ma_Dvcs;
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_LostFocus(null, null);

            txtSo_ct1.Text = StartUp.So_ct1;
            txtSo_ct2.Text = StartUp.So_ct2;
            txtMaSoThue.Text = StartUp.Mst_ncc;
            txtTenncc.Text = StartUp.Ten_ncc;
            txtma_cts.Text = StartUp.Ma_cts;
            txtQuyenChungTu.Text = StartUp.Ma_qs;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                ExMessageBox.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus(); txtNgay_ct2.SelectAll();
                return;
            }

            if (txtNgay_ct1.Value != null) StartUp.Ngay_ct1 = (DateTime)txtNgay_ct1.Value;
            if (txtNgay_ct2.Value != null) StartUp.Ngay_ct2 = (DateTime)txtNgay_ct2.Value;
            StartUp.So_ct1 = txtSo_ct1.Text.Trim();
            StartUp.So_ct2 = txtSo_ct2.Text.Trim();
            StartUp.Mst_ncc = txtMaSoThue.Text.Trim();
            StartUp.Ten_ncc = txtTenncc.Text.Trim();
            StartUp.Ma_cts = txtma_cts.Text.Trim();
            StartUp.Ma_qs = txtQuyenChungTu.Text.Trim();
            StartUp.Ma_Dvcs = txtMa_dvcs.Text.Trim();

            DialogResult = true;
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null)
                lblTen_dvcs.Text = "";
            else
                lblTen_dvcs.Text = txtMa_dvcs.RowResult[StartupBase.IsVie ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}
