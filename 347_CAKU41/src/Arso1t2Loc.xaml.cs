/*
 * Filter dialog that collects a contract code, an account, a document date range and an opening
 * date, validates them on OK, and then starts the report through StartUp. On load, the search grid
 * gets its filter setup, the account is prefilled from StartUp.Parameter, and name labels are
 * filled in the language set by the options. Lost-focus handlers keep those labels matched to the
 * lookups. Callers read the outcome from ShowDialog and the extra filter text from AdvanceFilter.
 */
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CAKU41
{
    /// <summary>
    /// Interaction logic for CAKU41Loc.xaml
    /// </summary>
    public partial class Arso1t2Loc
    {
        /// <summary>
        /// Only a successful OK sets this to true; ShowDialog returns it, so closing the window any
        /// other way yields false.
        /// </summary>
        private bool bResult = false;
        public bool isFirstLoad = true;
        /// <summary>
        /// Any start-date change sets this flag, and the start date losing focus clears it.
        /// </summary>
        private bool isvaluechanged = false;
        public Arso1t2Loc()
        {
            InitializeComponent();
        }

        public string AdvanceFilter
        {
            get
            {
                // The SQL string is rebuilt on every read, so the result reflects the current grid
                // entries; the first filter entry is returned.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                bResult = true;
                // The window is hidden rather than closed before the report runs.
                Hide();
                StartUp.CallReport(isFirstLoad);
            }
        }

        /// <summary>
        /// Check valid data
        /// </summary>
        private bool CheckValid()
        {
            // Checks run in a fixed order and stop at the first failure, which shows its message,
            // focuses that field and returns false.
            if (string.IsNullOrEmpty(txtMaKu.Text.Trim().ToString()))
            {
                ExMessageBox.Show(2140, StartupBase.SysObj, "Chưa vào mã khế ước!",
                      "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                (txtMaKu as AutoCompleteTextBox).IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtTk.Text.Trim().ToString()) || !(txtTk as AutoCompleteTextBox).CheckLostFocus())
            {
                ExMessageBox.Show(2100, StartupBase.SysObj, "Chưa vào tài khoản!",
                      "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                (txtTk as AutoCompleteTextBox).IsFocus = true;
                return false;
            }
            else
            {
                DateTime ngayKy = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

                // This catches an empty value; a malformed date is caught by the IsValueValid test
                // below.
                if (txtNgay_ct1.Value == null || (txtNgay_ct1.Value != null && txtNgay_ct1.Value.ToString() == ""))
                {
                    ExMessageBox.Show(2105, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    return false;
                }
                if (txtNgay_ct1.IsValueValid == false)
                {
                    ExMessageBox.Show(2110, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    txtNgay_ct1.SelectAll();
                    return false;
                }
                if (txtNgay_ct2.Value == null ||( txtNgay_ct2.Value != null && txtNgay_ct2.Value.ToString() == ""))
                {
                    ExMessageBox.Show(2120, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    return false;
                }

                if (txtNgay_ct2.IsValueValid == false)
                {
                    ExMessageBox.Show(2125, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.SelectAll();
                    txtNgay_ct2.Focus();
                    return false;
                }

                // The test is strictly greater, so equal dates pass; a start on the 10th with an
                // end on the 5th is rejected.
                if (Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
                {
                    ExMessageBox.Show(2135, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    txtNgay_ct2.SelectAll();
                    return false;
                }

                // The opening date has no empty check here, only the IsValueValid test.
                if (txtNgay_ms.IsValueValid == false)
                {
                    ExMessageBox.Show(2150, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ms.Focus();

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the base ShowDialog so callers learn whether OK passed validation instead of
        /// getting the base result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }


        private void FrmCaKu41Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid gets the binding system object, its filter id and its source view each time
            // the window loads.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "CAKU41";
            GridSearch.tableList = "v_Arso1t2";
            txtTk.Text = StartUp.Parameter;

            // SearchInit runs after the account text is set; the labels below read RowResult and
            // stay unchanged when it is null.
            txtMaKu.SearchInit();
            txtTk.SearchInit();
            
            txtNgay_ms.dValue = txtNgay_ct1.dValue;

            // An M_LAN option equal to V in any case selects ten_ku and ten_tk; any other value
            // selects the columns ending in 2.
            if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
            {
                if (txtMaKu.RowResult != null) lblTenKu.Text = txtMaKu.RowResult["ten_ku"].ToString();
                if (txtTk.RowResult != null) txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
            }
            else
            {
                if (txtMaKu.RowResult != null) lblTenKu.Text = txtMaKu.RowResult["ten_ku2"].ToString();
                if (txtTk.RowResult != null) txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
            }
        }


        protected override bool IsEnterToPassObject(dynamic sender)
        {
            // Combo editors always count for Enter-to-pass; all other senders are left to the base
            // rule.
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject((object)sender);
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            var iSen = sender as AutoCompleteTextBox;
            if (iSen.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }
            try
            {
                // Here the language comes from StartupBase.M_LAN, compared case-sensitively; a
                // failed column read is only written to debug output.
                txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? iSen.RowResult["ten_tk"].ToString() : iSen.RowResult["ten_tk2"].ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Fills the contract name from the txtMaKu row, or clears it when no row matched.
            if (txtMaKu.RowResult != null) lblTenKu.Text = StartupBase.M_LAN.Equals("V") ? txtMaKu.RowResult["ten_ku"].ToString() : txtMaKu.RowResult["ten_ku2"].ToString();
            else lblTenKu.Text = "";
         
        }

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The start date is copied only if it changed since the last focus loss, and the flag
            // is cleared either way, so tabbing through an unchanged start date keeps an opening
            // date typed by hand.
            if (isvaluechanged)
            {
                txtNgay_ms.dValue = txtNgay_ct1.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<dynamic> e)
        {
            isvaluechanged = true;
        }
    }
}
