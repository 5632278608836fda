using System;
using System.Windows;
using JalroTra;

namespace POBK3VVX
{
    // The filter window of POBK3VVX, after the one of its family sibling Poth1 (476_Poth1 FrmLoc):
    // no copy of POBK3VVX's own is in the source.
    /// <summary>
    /// Filter window of the purchase list: OK checks the dates, builds the filter and
    /// hands it to StartUp.CallGridVouchers; the window is hidden so Ctrl+R can read it again.
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            TxtEndDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            TxtStartDateTime.Focus();

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ct70"; // the view the StartUp browses

            txtCustomer.SearchInit();
            txtCustomer_PreviewLostFocus(txtCustomer, null);
            txtMaterial.SearchInit();
            txtMaterial_PreviewLostFocus(txtMaterial, null);
            txtMaKho.SearchInit();
            txtMaKho_LostFocus(txtMaKho, null);
        }

        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public string GetStringAdvance()
        {
            string filter = "1=1";
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
                filter += "  AND ma_kh LIKE '" + SqlEscape(txtCustomer.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMaterial.Text.Trim()))
                filter += "  AND ma_vt LIKE '" + SqlEscape(txtMaterial.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtAccMaterial.Text.Trim()))
                filter += "  AND tk_vt_dmvt LIKE '" + SqlEscape(txtAccMaterial.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtGroupMaterial1.Text.Trim()))
                filter += "  AND nh_vt1 LIKE '" + SqlEscape(txtGroupMaterial1.Text.Trim()) + "'";
            if (!string.IsNullOrEmpty(txtGroupMaterial2.Text.Trim()))
                filter += "  AND nh_vt2 LIKE '" + SqlEscape(txtGroupMaterial2.Text.Trim()) + "'";
            if (!string.IsNullOrEmpty(txtGroupMaterial3.Text.Trim()))
                filter += "  AND nh_vt3 LIKE '" + SqlEscape(txtGroupMaterial3.Text.Trim()) + "'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                filter += "  AND ma_kho LIKE '" + SqlEscape(txtMaKho.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                filter += "  AND ma_dvcs LIKE '" + SqlEscape(txtma_dvcs.Text.Trim()) + "%'";

            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];

            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1545, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1550, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(TxtStartDateTime.Text.Trim()) && !string.IsNullOrEmpty(TxtEndDateTime.Text.Trim())
                    && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(1555, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                    return;
                }

                string filter = GetStringAdvance();
                Hide();
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value ?? "", TxtEndDateTime.Value ?? "", filter);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
                txtten_kh.Text = txtCustomer.RowResult[StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
            else txtten_kh.Text = "";
        }

        private void txtMaterial_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaterial.Text.Trim()) && txtMaterial.RowResult != null)
                txtTenVT.Text = txtMaterial.RowResult[StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
            else txtTenVT.Text = "";
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text) && txtMaKho.RowResult != null)
                lblTenKho.Text = txtMaKho.RowResult[StartupBase.M_LAN == "V" ? "ten_kho" : "ten_kho2"].ToString();
            else lblTenKho.Text = string.Empty;
        }

        private void txtAccMaterial_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccMaterial.Text) && txtAccMaterial.RowResult != null)
                txtTenTKVT.Text = txtAccMaterial.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
            else txtTenTKVT.Text = string.Empty;
        }
    }
}
