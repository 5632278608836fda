using System;
using System.Windows;
using DalnoLio;

// The filter window of POTH1F, after the one of its v3 sibling Poth1 (476_Poth1 FrmLoc): no copy of
// POTH1F's own is in the source. OK hands the dates, the filter and the report kind to
// StartUp.CallGridVouchers; Cancel closes.

namespace POTH1F
{
    /// <summary>
    /// Filter window of the purchase summary by item: OK checks the dates, builds the filter and
    /// hands it to StartUp.CallGridVouchers; the window is hidden so Ctrl+L can show it again.
    /// </summary>
    public partial class FrmLoc : SmReport4.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT1"));
            TxtEndDateTime.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT2"));
            TxtStartDateTime.Focus();

            GridSearch.tableList = StartUp.TableList;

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

        /// <summary>"1=1" and one AND clause per filled box; codes match by prefix, groups exactly.</summary>
        public string GetFilter()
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
                if (TxtStartDateTime.Value == null || !TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1545, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == null || !TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1550, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(1555, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                    return;
                }

                string filter = GetFilter();
                Hide();
                // Template "1" selects the foreign-currency layouts (browse2).
                bool kindReport = !cbmau_bc.Value.ToString().Equals("1");
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, kindReport);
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
