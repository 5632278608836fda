/*
 * A dialog that collects an account, a year, a document date range, an opening-books date and a
 * report template, then passes them to StartUp.CallReport. On load it fills the account from
 * StartUp.Tk_thue and shows that account's name. Leaving the year box resets the date range to the
 * whole of that year. When the start date has changed, leaving its box copies it into txtngay_ms,
 * using the isvaluechanged flag that ValueChanged sets. OK runs CheckValid, which stops at the
 * first failing field, and only then hides the dialog and builds the report.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmReport;
using Infragistics.Windows.Editors;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace Glso1DC
{
    /// <summary>
    /// Interaction logic for frmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        #region Constructor

        /// <summary>
        /// Passed unchanged to StartUp.CallReport; nothing in this class changes it.
        /// </summary>
        public bool IsFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            // The year box starts at the current calendar year.
            txtYear2.Value = DateTime.Today.Year;
        }

        /// <summary>
        /// Registered under the name "ReadOnlyMaDVCS" with Window as owner and a default of true;
        /// the MaDVCS wrapper below reads and writes this property.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
          DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window),
              new PropertyMetadata(true));

        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        #endregion

        #region Private Method

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txttk.Text = StartUp.Tk_thue;
            // The lookup runs only when the default account is not blank, and the name label is
            // set only if a row was found.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    // An M_LAN of "V" shows the ten_tk column; any other language shows ten_tk2.
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }            
            }

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            txttk.IsFocus = true;

            // Starts the opening-books date equal to the start date so both agree until the user
            // edits one.
            txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The template value is converted through its text to a 16-bit integer, so it must
                // be a numeric string.
                int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
                // The dialog is hidden, not closed, before the report is built.
                this.Hide();
                string ten_tk = "";
                string ten_tk2 = "";
                // With no account row, both names go to the report as empty strings.
                if (txttk.RowResult != null)
                {
                    ten_tk = txttk.RowResult["ten_tk"].ToString();
                    ten_tk2 = txttk.RowResult["ten_tk2"].ToString();                    
                }
                StartUp.CallReport(IsFirstLoad, txtYear2.Value, txttk.Text, txtMaDVCS.Text, ten_tk, ten_tk2, 
                txtngay_ct1.Value, txtngay_ct2.Value, txtngay_ms.Value, mau_bc, 0);
            }
        }

        /// <summary>
        /// Each check runs only while ok is still true, so at most one message appears and focus
        /// moves to the first bad field. Order matters: the null and validity checks come before
        /// the start-versus-end comparison, which casts both values to DateTime.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;

            if (ok && txttk.Text == "")
            {
                ExMessageBox.Show(1001, StartupBase.SysObj, "Chưa vào tài khoản!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txttk.IsFocus = true;
            }

            if (ok && !txttk.CheckLostFocus())
            {
                ExMessageBox.Show(1002, StartupBase.SysObj, "Tài khoản không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txttk.IsFocus = true;
            }

            if (ok && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1003, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
            }

            if (ok && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1004, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
            }

            if (ok && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1006, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct2.Focus();
            }

            if (ok && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1007, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct2.Focus();
            }


            // A start date later than the end date is rejected, while equal dates pass.
            if (ok && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1008, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
            }

            if (ok && !String.IsNullOrEmpty(txtngay_ct1.Text) && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1011, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
            }

            if (ok && !String.IsNullOrEmpty(txtngay_ct2.Text) && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1013, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct2.Focus();
            }

            if (ok && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1016, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ms.Focus();
            }
            return ok;
        }

        /// <summary>
        /// If no account row was found, the label keeps its previous text.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
                return;

            tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Set by txtngay_ct1_ValueChanged and cleared on every focus loss, so merely tabbing
        /// through the start date does not overwrite a hand-edited opening-books date.
        /// </summary>
        bool isvaluechanged = false;
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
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

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets typing replace the whole number.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // DBNull, zero, or a year below 1900 or above 2078 falls back to the current year. For
            // example, typing 1850 becomes the current year.
            if (txtYear2.Value == System.DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = System.DateTime.Now.Year.ToString();
            }

            // The range is rebuilt as 1 January through 31 December of the year in the box, which
            // discards any dates the user typed before.
            txtngay_ct1.Value = new DateTime((int)txtYear2.nValue, 1, 1);
            txtngay_ct2.Value = new DateTime((int)txtYear2.nValue, 12, 31);
        }
        #endregion

    }
}
