using System;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using SmReport4;

namespace INTH1X
{
    /// <summary>
    /// Filter of the issue summary by item: dates, customer, issue/receipt codes, warehouse,
    /// item, account, unit, report form and the search grid on v_CT70. OK hands the dates, the
    /// condition and the form to StartUp.CallReport; the criteria are those of the family's
    /// INTH1XTG filter.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT70";
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            string advance = GetStringAdvance();
            Hide();
            StartUp.CallReport(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, advance, Convert.ToInt16(cbMauBaoCao2.Value));
        }

        /// <summary>
        /// The "@advance" condition on issues (nxt = 2): codes as prefixes (the issue/receipt
        /// codes as a comma list through dbo.InList), quotes doubled, then the search grid's
        /// condition.
        /// </summary>
        public string GetStringAdvance()
        {
            string vWhere = "nxt = 2";
            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
                vWhere += " and dbo.[InList](ma_nx,'" + txtDsManx.Text.Trim().Replace("'", "''") + "',',') = 1";
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
                vWhere += " and ma_kh like '" + txtCustomer.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaterial.Text.Trim()))
                vWhere += " and ma_vt like '" + txtMaterial.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                vWhere += " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtTkNo.Text.Trim()))
                vWhere += " and tk_vt like '" + txtTkNo.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                vWhere += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                vWhere += " and " + GridSearch.arrStrFilter[0];
            return vWhere;
        }

        /// <summary>
        /// Only the first failing check is shown and focused.
        /// </summary>
        private bool CheckValid()
        {
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value || !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(60, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            return true;
        }

        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtten_kh.Text = txtCustomer.RowResult == null ? "" : txtCustomer.RowResult[StartupBase.M_LAN == "V" ? "ten_kh" : "ten_kh2"].ToString().Trim();
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenMaKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN == "V" ? "ten_kho" : "ten_kho2"].ToString().Trim();
        }

        private void txtMaterial_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtTenVT.Text = txtMaterial.RowResult == null ? "" : txtMaterial.RowResult[StartupBase.M_LAN == "V" ? "ten_vt" : "ten_vt2"].ToString().Trim();
        }

        private void txtTkNo_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTK.Text = txtTkNo.RowResult == null ? "" : txtTkNo.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString().Trim();
        }
    }
}
