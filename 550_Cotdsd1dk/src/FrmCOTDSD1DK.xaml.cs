/*
 * A filter form that collects an account, a unit, a period, a year and report options, validates
 * them, builds SQL filter and condition strings, and passes them with a chosen date to
 * StartUp.CallGridCOTDSD1DK. Loading fills in the account name and the default year, and gives the
 * grid search its system object and table list, which getFilter later relies on. Changes to the
 * period, year or date-choice fields recompute the displayed date through NgayTC. The report-type
 * choice switches which list the account box looks up.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmReport;
using JalroTra;

namespace Cotdsd1dk
{
    /// <summary>
    /// Interaction logic for FrmCOTDSD1DK.xaml
    /// </summary>

    public partial class FrmCOTDSD1DK : FormFilter
    {
        public FrmCOTDSD1DK()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// Passed unchanged to CallGridCOTDSD1DK on each OK; nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtTaiKhoan.SearchInit();
            // Shows the account name in the language set by the M_LAN option: "V" reads ten_tk and
            // any other value reads ten_tk2; the text is empty when no row was found.
            tblTen_tk.Text = txtTaiKhoan.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtTaiKhoan.RowResult["ten_tk"].ToString() : txtTaiKhoan.RowResult["ten_tk2"].ToString();

            txtnam.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtKieuBc.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            // Fills the date label once the default year is in place.
            DateChanged();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its message and moves
        /// focus to that field; the year range is 1900 to 2078 inclusive.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtTaiKhoan.Text.Trim().ToString()))
            {
                ExMessageBox.Show(4095, StartupBase.SysObj, "Chưa vào tài khoản!", "Ledger Desk 11", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtTaiKhoan.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtnam.Text))
            {
                ExMessageBox.Show(195, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtnam.Focus();
                return false;
            }
            else if (Convert.ToDecimal(txtky.Value) < 1 || Convert.ToDecimal(txtky.Value) > 12)
            {
                ExMessageBox.Show(205, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtky.Focus();
                return false;
            }
            else if (Convert.ToDecimal(txtnam.Value) < 1900 || Convert.ToDecimal(txtnam.Value) > 2078)
            {
                ExMessageBox.Show(210, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtnam.Focus();
                return false;
            }
            return true;
        }

        public string getFilter()
        {
            // Starting from an always-true clause lets later parts be joined with " and " without
            // checking whether anything came before.
            string filter = " 1=1 ";

            GridSearch._GenerateSQLString();
            // Only the first entry built by _GenerateSQLString is used.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }

        public string getCondition()
        {
            string conds = " 1=1 ";

            if (!string.IsNullOrEmpty(txtTaiKhoan.Text.ToString()))
            {
                // This is a prefix match, so account 111 also picks up 1111 and 1112; single
                // quotes are doubled so the text stays one SQL literal.
                conds = conds + " and tk like '" + txtTaiKhoan.Text.ToString().Trim().Replace("'", "''") + "%'";
            }

            // The unit code is matched by prefix in the same way, and only when it is not empty.
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                conds = conds + " and ma_dvcs like'" + txtMaDVCS.Text.Replace("'", "''") + "%'";

            return conds;
        }

        /// <summary>
        /// Quotes a value as an SQL literal by its runtime type name: strings get doubled quotes,
        /// so a'b becomes 'a''b'; dates become eight digits for year, month and day; anything else
        /// uses its default text inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string sql = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    sql = string.Format("'{0}'", (value as String).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sql = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sql = string.Format("'{0}'", value);
                    break;
            }
            return sql;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // If focus is still in an auto-complete box, its parent control's lookup is
                    // checked first, and OK is abandoned when that check fails.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete textbox = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (textbox.ParentControl != null)
                        {
                            if (!textbox.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                        }
                    }
                    string filter = getFilter();
                    string conditions = getCondition();

                    this.Hide();

                    // Year and period give the start and end dates; date choice "1" sends the
                    // start date and any other value sends the end date.
                    DateTime frD = NgayTC.StartOfPeriod(int.Parse(txtnam.Text.ToString()), int.Parse(txtky.Text.Trim()));
                    DateTime toD = NgayTC.EndOfPeriod(int.Parse(txtnam.Text.ToString()), int.Parse(txtky.Text.Trim()));

                    StartUp.CallGridCOTDSD1DK(isFirstLoad, txtDCK.Value.ToString() == "1" ? frD : toD, filter, conditions, txtKieuBc.Value.ToString(), bool.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a non-numeric year or period, is logged here instead of
                // propagating.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult == null)
            {
                tblTen_tk.Text = "";
                return;
            }
            if (JalroTra.StartupBase.M_LAN == "V")
                tblTen_tk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString();
            else
                tblTen_tk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString();
        }

        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            ((XamMaskedEditor)sender).SelectAll();
        }

        private void txtDCK_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty date choice falls back to "1", the start-of-period date, before the label
            // is refreshed.
            if (string.IsNullOrEmpty(txtDCK.Text)) txtDCK.Value = "1";
            DateChanged();
        }

        private void txtKieuBc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Queued at background priority, so the switch runs after the selection change has
            // been handled; values other than 0, 1 and 2 keep the current list but still reload
            // the box.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                switch (txtKieuBc.Value.ToString())
                {
                    case "0":
                        txtTaiKhoan.ListID = "dmtktd";
                        break;
                    case "1":
                        txtTaiKhoan.ListID = "dmtktd2";
                        break;
                    case "2":
                        txtTaiKhoan.ListID = "dmtktd3";
                        break;
                }
                txtTaiKhoan.ReLoadControl();
                txtTaiKhoan.EditFrameBrowseProvider();
            }));
        }
        private void DateChanged()
        {
            DataTable data = DataContext as DataTable;
            int Ky = Convert.ToInt32(txtky.Value);
            int Nam = Convert.ToInt32(txtnam.Value);

            // An out-of-range period or year leaves the label unchanged and skips NgayTC.
            if (Ky <= 0 || Ky > 12 || Nam < 1900) return;
            try
            {
                DateTime frD = NgayTC.StartOfPeriod(Nam, Ky);
                DateTime toD = NgayTC.EndOfPeriod(Nam, Ky);
                CultureInfo CurentCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                // The label shows the first ten characters of the date formatted in the thread's
                // current culture, matching the date choice used on OK; any error is swallowed and
                // the label keeps its old text.
                if (txtDCK.Text.Trim() == "1")
                    lblNgay_ct1.Text = frD.ToString(CurentCultureInfo).Substring(0, 10);
                else
                    lblNgay_ct1.Text = toD.ToString(CurentCultureInfo).Substring(0, 10);
            }
            catch { }
        }

        /// <summary>
        /// Refreshes the date label when the field it is attached to loses focus.
        /// </summary>
        private void txtnum_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }
    }
}
