/*
 * Filter dialog for a report that collects an account, a unit, a date range, a report template and
 * options, then validates them, hides itself and passes them to StartUp.CallReport. Three handlers
 * keep the txtngay_ms date no later than the start date txtngay_ct1. The account name shown beside
 * the account box comes from the looked-up row: column ten_tk when StartupBase.M_LAN is "V",
 * ten_tk2 otherwise.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace Glso1x {

    /// <summary>
    /// FrmFilter
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter {

        /// <summary>
        /// Registered under the name ReadOnlyMaDVCS with owner type Window and default true; the
        /// MaDVCS property below reads and writes it.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
            DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));

        /// <summary>
        /// Passed unchanged to StartUp.CallReport; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter() {
            InitializeComponent();
        }

        public bool MaDVCS {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        /// <summary>
        /// Resets the report type to "0", shows the name of any pre-filled account, gives
        /// GridSearch the shared SysObj and table list, focuses the account box and seeds
        /// txtngay_ms from M_NGAY_CT1.
        /// </summary>
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e) {
            txtLoaibc.Value = "0";
            if (!string.IsNullOrEmpty(txttk.Text.Trim())) {
                txttk.SearchInit();
                // A null RowResult means the lookup found nothing, so the name text is left as it
                // was.
                if (txttk.RowResult != null)
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
            }
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txttk.IsFocus = true;
            txtngay_ms.Value = M_NGAY_CT1;
        }

        /// <summary>
        /// Clamps txtngay_ms before validating: if the start date is the 1st and txtngay_ms the
        /// 15th, txtngay_ms becomes the 1st.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            if (txtngay_ms.dValue > txtngay_ct1.dValue)
                txtngay_ms.dValue = txtngay_ct1.dValue;
            if (CheckValid()) {
                // Convert.ToInt16 throws if the template value is not a numeric string in the
                // short range.
                int mauBc = Convert.ToInt16(cbmau_bc.Value.ToString());
                int addNgaySoHd = 0;
                // IsChecked is a nullable bool, so only true gives 1; false and null both give 0.
                if (chk_addngay_sohd.IsChecked == true)
                    addNgaySoHd = 1;
                // Hide keeps the window alive with its entered values instead of closing it.
                Hide();
                StartUp.CallReport(isFirstLoad, txttk.Text.Trim(), txtMaDVCS.Text.Trim(), tblten_tk.Text,
                    txtngay_ct1.Value, txtngay_ct2.Value, mauBc, txtLoaibc.Value, txtngay_ms.Value, addNgaySoHd);
            }
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e) {
            // An emptied report type falls back to "0", the same value Loaded sets.
            if (string.IsNullOrEmpty(txtLoaibc.Text))
                txtLoaibc.Value = "0";
        }

        /// <summary>
        /// Checks run in a fixed order, and each guard includes result, so only the first failure
        /// shows its message and moves focus to its field.
        /// </summary>
        private bool CheckValid() {
            bool result = true;
            if (result && txttk.Text == "") {
                ExMessageBox.Show(1875, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txttk.IsFocus = true;
            }
            if (result && !txttk.CheckLostFocus()) {
                ExMessageBox.Show(1880, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txttk.IsFocus = true;
            }
            if (result && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "")) {
                ExMessageBox.Show(1885, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct1.Focus();
            }
            if (result && !txtngay_ct1.IsValueValid) {
                ExMessageBox.Show(1890, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (result && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "")) {
                ExMessageBox.Show(1900, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct2.Focus();
            }
            if (result && !txtngay_ct2.IsValueValid) {
                ExMessageBox.Show(1905, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // Reached only after both dates passed the checks above; equal dates pass.
            if (result && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value) {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            return result;
        }

        /// <summary>
        /// Refreshes the account name as focus leaves; with no matching row the old name stays.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (txttk.RowResult == null)
                return;
            tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Leaving this field pulls a date later than the start date back to it.
        /// </summary>
        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e) {
            if (txtngay_ms.dValue > txtngay_ct1.dValue)
                txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e) {
            // Covers the start date moving earlier: from the 10th to the 5th pulls a txtngay_ms of
            // the 8th back to the 5th.
            if (txtngay_ms.dValue > txtngay_ct1.dValue)
                txtngay_ms.dValue = txtngay_ct1.dValue;
        }
    }
}
