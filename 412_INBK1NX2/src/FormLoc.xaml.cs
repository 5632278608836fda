using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace INBK1NX_2
{
    /// <summary>
    /// Filter window: OK checks the dates, puts them in the report header (StartUp.dtInfo), and
    /// hands the plain filter (GetFilter) and the extra search filter (GridSearch) to
    /// StartUp.QueryData; the window is hidden so Ctrl+R and Ctrl+L can use it again.
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            TxtStartDateTime.Value = StartUp.M_ngay_ct0;
            TxtEndDateTime.Value = DateTime.Now.Date;
            txtMaKhach.SysObj = txtMaVT.SysObj = BindingSysObj;
            txtMaKhach.SearchInit();
            txtMaKhach_PreviewLostFocus(txtMaKhach, null);
            txtMaVT.SearchInit();
            txtMaVT_PreviewLostFocus(txtMaVT, null);
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            TxtStartDateTime.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(40, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(60, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }

            string filter = GetFilter();
            string filteradv = "";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filteradv = GridSearch.arrStrFilter[0];

            StartUp.dtInfo.Rows.Clear();
            StartUp.dtInfo.Rows.Add(string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value)),
                string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value)));

            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, filteradv, txtMaVT.Text.Trim());
        }

        /// <summary>
        /// The plain criteria, starting with " 1=1 "; the search grid's clause goes separately as
        /// the advanced filter. Voucher numbers are left-padded to the field length.
        /// </summary>
        public string GetFilter()
        {
            int lenSoct = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
                filter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(lenSoct, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
                filter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(lenSoct, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
                filter += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text))
                filter += " and ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                filter += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            return filter;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()) && txtMaKhach.RowResult != null)
                lblTenKhach.Text = txtMaKhach.RowResult[StartupBase.M_LAN == "V" ? "ten_kh" : "ten_kh2"].ToString();
            else
                lblTenKhach.Text = "";
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()) && txtMaVT.RowResult != null)
                lblTenVT.Text = txtMaVT.RowResult[StartupBase.M_LAN == "V" ? "ten_vt" : "ten_vt2"].ToString();
            else
                lblTenVT.Text = "";
        }
    }
}
