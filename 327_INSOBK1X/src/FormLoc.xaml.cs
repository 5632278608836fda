using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace INSOBK1X
{
    /// <summary>
    /// Filter of the issue-voucher list: dates, customer, issue/receipt codes, warehouse, item,
    /// unit, report form and the search grid on StartUp.sqlTableView. OK fills dtInfo and hands
    /// the values to StartUp.QueryData; Ctrl+L shows the form again with isFirstLoad off.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            SysFunc.LoadIcon(this);
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            string where = GetFilter();
            StartUp.dtInfo.Rows.Clear();
            StartUp.dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text);
            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, where, txtMaVT.Text.Trim(),
                int.Parse(cbMauBaoCao2.Value.ToString()), txtDsManx.Text);
        }

        /// <summary>
        /// The "@Condition": codes as prefixes, the issue/receipt codes as a comma list through
        /// dbo.InList, quotes doubled, then the search grid's condition, on "1=1".
        /// </summary>
        public string GetFilter()
        {
            string where = "1=1";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                where += " and ma_kh LIKE '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
                where += " and dbo.[InList](ma_nx,'" + txtDsManx.Text.Trim().Replace("'", "''") + "',',') = 1";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
                where += " and ma_vt LIKE '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                where += " and ma_kho LIKE '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                where += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                where += " and " + GridSearch.arrStrFilter[0];
            return where;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN == "V" ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN == "V" ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN == "V" ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }
    }
}
