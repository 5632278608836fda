using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace INBK1X
{
    /// <summary>
    /// The filter of the purchase list, in the style of its sibling INBK1X2: dates, voucher
    /// numbers, supplier, item, unit, the receipt kinds (loai phieu nhap) and the report layout.
    /// OK hands them to StartUp.QueryData; Ctrl+L shows it again for a refresh.
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        // True until the browse window exists; Ctrl+L sets it false so OK rebinds that window.
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void FormLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaKhach.SysObj = txtMaVT.SysObj = txtma_dvcs.SysObj = BindingSysObj;
            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            txtma_dvcs.SearchInit();
            TxtStartDateTime.Focus();
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (TxtStartDateTime.IsValueValid == false || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(45, StartupBase.SysObj, "Chưa vào Từ ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.IsValueValid == false || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào Đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(60, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }

            if (StartUp.dtInfo.Rows.Count == 0) StartUp.dtInfo.Rows.Add(StartUp.dtInfo.NewRow());
            StartUp.dtInfo.Rows[0]["StartDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value));
            StartUp.dtInfo.Rows[0]["EndDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value));
            // Hidden, not closed: Closed ends the application and Ctrl+R/Ctrl+L read this form.
            this.Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, GetFilter(), txtMaVT.Text.Trim(), int.Parse(cbMauBaoCao2.Value.ToString()), txtDsManx.Text.Trim());
        }

        /// <summary>
        /// The condition on the list: " 1=1 " and the voucher number range (padded to the field
        /// length), supplier and unit (by prefix) and the extra conditions of GridSearch.
        /// </summary>
        public string GetFilter()
        {
            int lenSoct = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
                filter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(lenSoct, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
                filter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(lenSoct, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                filter += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                filter += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }

        private void FormLoc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void FormLoc_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null || string.IsNullOrEmpty(txtMaKhach.Text) ? "" :
                txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenVT.Text = txtMaVT.RowResult == null || string.IsNullOrEmpty(txtMaVT.Text) ? "" :
                txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }
    }
}
