using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace SOKTTTHD
{
    /// <summary>
    /// Filter of the e-invoice status check: period, invoice book, number range, customer,
    /// status, user and unit, plus the lookup grid. OK hands GetFilter() and the voucher code
    /// picked in the lookup grid to StartUp.LoadData; Ctrl+R and the update button read them again.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public string ma_ct_filter = "";
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            // "*" stands for every status; GetFilter adds no status condition for it.
            txtTrangThai.Value = "*";
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ct70";
            txtMaKhach.SearchInit();
            txtMaKhach_LostFocus(txtMaKhach, null);
            TxtStartDateTime.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            // The unit whose e-invoice account the update uses.
            StartUp.M_DVCS = StartUp.M_MA_DVCS = txtMaDVCS.Text.Trim();
            string filter = GetFilter();
            // Hidden rather than closed: closing ends the application.
            Hide();
            StartUp.LoadData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, ma_ct_filter, int.Parse(cbMauBaoCao2.Value.ToString()));
        }

        private bool CheckValid()
        {
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "" || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == "" || !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (!txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// " 1=1 " and one " and ..." term per filled box, quotes doubled. Also sets ma_ct_filter
        /// to the code of InvEnv.DS_MA_CT_SDHD that the lookup grid names, else "".
        /// </summary>
        public string GetFilter()
        {
            int soCtLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string filter = " 1=1 ";
            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
                filter += " and ngay_ct >= '" + ((DateTime)TxtStartDateTime.Value).ToString("yyyyMMdd") + "'";
            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
                filter += " and ngay_ct <= '" + ((DateTime)TxtEndDateTime.Value).ToString("yyyyMMdd") + "'";
            if (!string.IsNullOrEmpty(txtma_qs.Text))
                filter += " and ma_qs like '" + txtma_qs.Text.Trim().Replace("'", "''") + "'";
            // so_ct is text, so the bounds are padded to the column width as the stored numbers are.
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
                filter += " and isnull(so_ct,'') >= '" + txtSoCtBatDau.Text.Trim().PadLeft(soCtLength, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
                filter += " and isnull(so_ct,'') <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(soCtLength, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
                filter += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (Convert.ToInt16(txtNguoiSD.Value) == 1)
                filter += " and [user_id] = " + StartUp.M_USER_ID;
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtTrangThai.Text) && !txtTrangThai.Text.Trim().Equals("*"))
                filter += " and tinh_trang_hddt = '" + txtTrangThai.Text.Trim().Replace("'", "''") + "'";

            ma_ct_filter = "";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                filter += " and " + GridSearch.arrStrFilter[0];
                foreach (string maCt in FA11Einvoice.InvEnv.DS_MA_CT_SDHD.Split(','))
                    if (GridSearch.arrStrFilter[0].Contains(string.Format("ma_ct like N'%{0}%'", maCt))) ma_ct_filter = maCt;
            }
            return filter;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblten_qs.Text = txtma_qs.RowResult == null ? "" : txtma_qs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_qs" : "ten_qs2"].ToString();
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty user box reverts to 1, the current user only.
            if (string.IsNullOrEmpty(txtNguoiSD.Text)) txtNguoiSD.Value = 1;
        }

        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTrangThai.Text.Trim())) txtTrangThai.Value = "*";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        /// <summary>Closing the filter window ends the application.</summary>
        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
