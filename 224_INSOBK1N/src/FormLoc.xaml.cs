using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace INSOBK1N
{
    /// <summary>
    /// Filter of the sales book by voucher, after INBK1X2's FormLoc: period, voucher number
    /// range, customer, item, unit, report form and the lookup grid. OK fills StartUp.dtInfo and
    /// calls StartUp.QueryData; Ctrl+R reads GetFilter again.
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
            txtMaKhach.SearchInit();
            txtMaKhach_PreviewLostFocus(txtMaKhach, null);
            txtMaVT.SearchInit();
            txtMaVT_PreviewLostFocus(txtMaVT, null);
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_ct70";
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
            // The report header's period.
            if (StartUp.dtInfo.Rows.Count == 0) StartUp.dtInfo.Rows.Add(StartUp.dtInfo.NewRow());
            StartUp.dtInfo.Rows[0]["StartDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value));
            StartUp.dtInfo.Rows[0]["EndDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value));
            // Hidden, not closed: closing ends the application and Ctrl+R reads this form again.
            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, txtMaVT.Text.Trim(), int.Parse(cbMauBaoCao2.Value.ToString()));
        }

        /// <summary>
        /// " 1=1 " and one " and ..." term per filled box, quotes doubled; voucher numbers are
        /// padded to the so_ct width, codes match by prefix.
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
                filter += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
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

        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }
    }
}
