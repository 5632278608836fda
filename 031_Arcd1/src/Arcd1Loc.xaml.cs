/*
 * A filter dialog that collects an account, a customer code and a document date range, and checks
 * them when the user confirms. The caller opens it through ShowDialog and reads the outcome from
 * its return value. That value becomes true only after the OK handler has run CheckValid
 * successfully and hidden the window. AdvanceFilter turns the GridSearch settings chosen in the
 * Loaded handler into a filter string for the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace Arcd1
{
    /// <summary>
    /// Interaction logic for Arcd1Loc.xaml
    /// </summary>
    /// 
    public partial class Arcd1Loc : SmReport.FormFilter
    {
        #region Private

        /// <summary>
        /// Stays false unless OK passes validation, so closing the window any other way makes
        /// ShowDialog return false.
        /// </summary>
        bool bResult = false;

        #endregion

        #region Constructor & Destructor
        public Arcd1Loc()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Each check is guarded by bValid, so only the first failing check shows a message and
        /// moves focus. The order is: account present, account accepted by its control, start date
        /// present and valid, end date present and valid, then date order.
        /// </summary>
        private bool CheckValid()
        {
            bool bValid = true;
            DateTime NgayKy1 =
                Convert.ToDateTime(
                    StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

            if (txtTk.Text.Trim() == "" && bValid)
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Chưa vào tài khoản!", "",
                             MessageBoxButton.OK,
                             MessageBoxImage.Information);
                bValid = false;
                txtTk.IsFocus = true;

            }

            // Reached only when the account text is non-blank. The account control's own lookup
            // must still accept it.
            if (bValid && !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Tài khoản không hợp lệ!", "",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                bValid = false;
                txtTk.IsFocus = true;
            }

            // An empty value and a value the editor reports as invalid get the same message. Only
            // the invalid case also selects the text.
            if (bValid && (txtNgay_ct1.Value == null || (txtNgay_ct1.Value).ToString() == "")
                )
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Information);
                bValid = false;
                txtNgay_ct1.Focus();
            }
            if (bValid && !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Information);
                bValid = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }

            if (bValid && (txtNgay_ct2.Value == null || (txtNgay_ct2.Value).ToString() == "")
                )
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Information);
                bValid = false;
                txtNgay_ct2.Focus();
            }
            if (bValid && !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(95, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Information);
                bValid = false;
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
            }

            // The casts are reached only after both dates passed the null and validity checks
            // above. A start of 10 March with an end of 1 March fails here. Equal dates pass.
            if (bValid && (DateTime)(txtNgay_ct1.Value) > (DateTime)(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(100, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Information);
                bValid = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }
            return bValid;

      }

        /// <summary>
        /// Hides the base ShowDialog so callers get the validation outcome instead of the window's
        /// dialog result.
        /// </summary>
        new public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        #endregion

        #region Event Method

        /// <summary>
        /// If focus is inside an autocomplete box, its parent control is checked first. When that
        /// check fails, the handler returns silently with the window still open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement.GetType().Equals(typeof (TextBoxAutoComplete)))
            {
                TextBoxAutoComplete autoControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (autoControl.ParentControl != null)
                {
                    if (!autoControl.ParentControl.CheckLostFocus())
                    {
                        return;
                    }
                }
            }
            if (CheckValid())
            {
                bResult = true;
                // Hide rather than Close keeps the instance usable, so AdvanceFilter can still be
                // read after ShowDialog returns.
                Hide();
            }
        }

        /// <summary>
        /// Shows the name of the chosen account in the current language: ten_tk when M_LAN is "V",
        /// otherwise ten_tk2. The name is cleared when nothing is selected.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            var text = sender as AutoCompleteTextBox;
            if (text.RowResult == null)
            {
                txtTen_tk.Text = "";
            }
            else
            {
                try
                {
                    txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? text.RowResult["ten_tk"].ToString() : text.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    // A missing name column only writes to debug output, leaving the previous name
                    // on screen.
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void FrmArcd1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch must be configured here before AdvanceFilter is read, because the filter
            // string is built from these settings.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Arcd1";
            GridSearch.tableList = "dmkh";

            // Initialises both lookups first, so any preselected row can fill its name box below.
            txtTk.SearchInit();
            txtMa_kh.SearchInit();
            if (StartupBase.M_LAN.Equals("V"))
            {
                if(txtTk.RowResult != null) txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                if (txtMa_kh.RowResult != null) txtTen_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
            }
            else
            {
                if (txtTk.RowResult != null) txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
                if (txtMa_kh.RowResult != null) txtTen_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }
            txtTk.Focus();
        }

        /// <summary>
        /// Mirrors txtTk_LostFocus for the customer code, using the ten_kh and ten_kh2 columns.
        /// </summary>
        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            var text = sender as AutoCompleteTextBox;
            if (text.RowResult == null)
            {
                txtTen_kh.Text = "";
            }
            else
            {
                try
                {
                    txtTen_kh.Text = StartupBase.M_LAN.Equals("V") ? text.RowResult["ten_kh"].ToString() : text.RowResult["ten_kh2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        #endregion

        #region Property
        public string AdvanceFilter
        {
            get
            {
                // The SQL is regenerated on every read, and only the first generated filter string
                // is returned.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        #endregion
    }
}
