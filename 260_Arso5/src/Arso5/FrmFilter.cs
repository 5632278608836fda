/*
 * Collects report filter values in a dialog and passes them to StartUp.CallReport. On load it
 * turns any pre-filled account and customer codes into display names for the current language, and
 * copies the start date into txtngay_ms. OK runs CheckValid, which stops at the first failing
 * check. It then repeats the lookups, hides the dialog and calls the report. A flag set by
 * txtngay_ct1's ValueChanged makes leaving that field copy its date to txtngay_ms only after a
 * real change.
 */
using System;
using System.Windows;
using JalroTra;

namespace Arso5
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter
    {

        #region Khai bao bien

        /// <summary>
        /// Filled from the txttk lookup row on OK. If the lookup finds no row these keep their
        /// earlier values, because they are never reset.
        /// </summary>
        public string ma_nt = string.Empty;
        public string ten_tk = string.Empty;
        public string ten_tk2 = string.Empty;

        /// <summary>
        /// Passed unchanged to StartUp.CallReport; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true; 

        #endregion
        public FrmFilter()
        {
            InitializeComponent();
            DisplayLanguage = StartupBase.M_LAN;
            BindingSysObj = StartupBase.SysObj;
            // The lookups run in the Loaded handler, so text placed in txttk or txtma_kh after
            // construction but before the window shows is still resolved.
            Loaded += FrmFilter_Loaded;
        }
        
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    // M_LAN "V" picks ten_tk and any other value picks ten_tk2; the customer name
                    // below follows the same rule.
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }
            }
            if (!string.IsNullOrEmpty(txtma_kh.Text.Trim()))
            {
                txtma_kh.SearchInit();
                if (txtma_kh.RowResult != null)
                {
                    tblten_kh.Text = StartupBase.M_LAN == "V" ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
                }
            }
            // The grid search uses the same system object and StartUp.TableList as the rest of the
            // program.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            // Each load resets txtngay_ms to the current start date.
            txtngay_ms.dValue = txtngay_ct1.dValue;
            txttk.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Convert.ToInt16 throws if the combo value is not a whole number in Int16 range;
                // the result is widened to int.
                int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
                // The lookup is rerun so that the names passed on match the code as it reads now,
                // not a row from an earlier search.
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    ma_nt = txttk.RowResult["ma_nt"].ToString();
                    ten_tk = txttk.RowResult["ten_tk"].ToString();
                    ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
                }
                // If the customer lookup returns no row, both names go to the report as empty
                // strings.
                string ten_kh = "", ten_kh2 = "";
                txtma_kh.SearchInit();
                if (txtma_kh.RowResult != null)
                {
                    ten_kh = txtma_kh.RowResult["ten_kh"].ToString();
                    ten_kh2 = txtma_kh.RowResult["ten_kh2"].ToString();
                }

                // The dialog is hidden rather than closed before the report is requested.
                Hide();

                StartUp.CallReport(isFirstLoad, txttk.Text, ma_nt, ten_tk, ten_tk2, txtma_kh.Text, ten_kh, ten_kh2,
                   txtngay_ct1.Value, txtngay_ct2.Value, txtngay_ms.Value, mau_bc,
                   cbGop_tk.Value.ToString(), txtMaDVCS.Text);

            }
        }

        /// <summary>
        /// Each check is guarded by isValid, so only the first failure shows its message and takes
        /// focus. Example: a start date of 10 Mar with an end date of 1 Mar fails the range check,
        /// while equal dates pass. txtngay_ms is checked only with IsValueValid, never for being
        /// empty.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;

            if (isValid && txttk.Text == "")
            {
                ExMessageBox.Show(2255, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txttk.IsFocus = true;
            }
            if (isValid && (!txttk.CheckLostFocus()))
            {
                ExMessageBox.Show(2260, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txttk.IsFocus = true;
            }

            if (isValid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(2265, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct1.Focus();
            }
            if (isValid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2270, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct1.Focus();
            }

            if (isValid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(2280, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct2.Focus();
            }
            if (isValid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct2.Focus();
            }
            // The casts depend on the earlier checks having already confirmed that both date
            // values are present and valid.
            if (isValid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(2290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct1.Focus();
            }
            if (isValid && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(2295, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ms.Focus();
            }
            return isValid;
        }

        private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Unlike the customer field, an unresolved account leaves the name that was shown
            // before.
            if (txttk.RowResult == null) return;
            tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtma_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_kh.RowResult == null) tblten_kh.Text = "";
            else
                tblten_kh.Text = StartupBase.M_LAN == "V" ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
           
        }
     
        private void cbGop_tk_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty combo falls back to the value "1" before it reaches CallReport.
            if (string.IsNullOrEmpty(cbGop_tk.Text)) cbGop_tk.Value = "1"; 
        }

        /// <summary>
        /// Set by txtngay_ct1_ValueChanged and cleared on every focus loss. Tabbing through the
        /// start date without editing it therefore keeps a txtngay_ms value that was set by hand.
        /// </summary>
        bool isvaluechanged = false;
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                txtngay_ms.dValue = txtngay_ct1.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true; 
        }
    }

}
