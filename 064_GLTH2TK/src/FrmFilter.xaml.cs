using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace GLTH2TK
{
    /// <summary>
    /// Filter of the account summary: account, dates, summary kind (loai_bc), debit/credit side,
    /// unit, report form and the search grid on StartUp.TableList. OK hands them to
    /// StartUp.CallReport; Ctrl+L in the browse shows the form again with isFirstLoad off.
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            // StartUp's defaults: summary by customer, both sides.
            if (txtloai_bc.Text.Trim() == "") txtloai_bc.Text = "3";
            if (txtghi_no_co.Text.Trim() == "") txtghi_no_co.Text = "*";
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                txttk_PreviewLostFocus(null, null);
            }
            txttk.IsFocus = true;
        }

        /// <summary>
        /// The "@condition": unit as a prefix and the search grid's condition, on "1=1".
        /// </summary>
        public string GetCondition()
        {
            string condition = "1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                condition += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition += " and " + GridSearch.arrStrFilter[0];
            return condition;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            Hide();
            txttk.SearchInit();
            StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text.Trim(), tblten_tk.Text,
                txttk.RowResult["ten_tk2"].ToString(), GetCondition(), txtloai_bc.Text.Trim(),
                Convert.ToInt16(cbmau_bc.Value.ToString()), txtghi_no_co.Text.Trim());
        }

        /// <summary>
        /// Only the first failing check is shown and focused. The account must match a row: the
        /// report and Ctrl+R read its second-language name.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;
            if (valid && (txttk.Text.Trim() == "" || !txttk.CheckLostFocus() || txttk.RowResult == null))
            {
                ExMessageBox.Show(2540, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txttk.IsFocus = true;
            }
            if (valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid))
            {
                ExMessageBox.Show(2545, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
            }
            if (valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid))
            {
                ExMessageBox.Show(2550, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct2.Focus();
            }
            if (valid && Convert.ToDateTime(txtngay_ct1.Value) > Convert.ToDateTime(txtngay_ct2.Value))
            {
                ExMessageBox.Show(2555, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
            }
            return valid;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_tk.Text = txttk.RowResult == null ? "" : txttk.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtloai_bc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtloai_bc.Text.Trim() == "") txtloai_bc.Text = "3";
        }

        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtghi_no_co.Text.Trim() == "") txtghi_no_co.Text = "*";
        }
    }
}
