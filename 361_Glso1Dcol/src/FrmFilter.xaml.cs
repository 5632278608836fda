/*
 * A filter dialog that gathers an account, a unit code, a document date range, an opening date and
 * an account-merge option for a report. When it loads, it looks up any pre-filled account and
 * shows its name in the current language. It also fills the unit code from the first DmdvcsInfo
 * row and copies the start date into the opening date. Pressing OK runs CheckValid, then hides the
 * dialog and passes every value to StartUp.CallReport. After that, the opening date follows the
 * start date only when the start date was edited before it lost focus.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using DalnoLio;

namespace Glso1Dcol
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallReport on each OK; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Set when the start date changes and cleared when that box loses keyboard focus, so the
        /// opening date is copied at most once per edit.
        /// </summary>
        private bool isvaluechanged = false;

        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The name shown is ten_tk when M_LAN is "V" and ten_tk2 otherwise; an empty account
            // skips the lookup entirely.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }
            }
            GridSearch.tableList = "v_Glso1Dcol";
            txttk.IsFocus = true;

            var dtmaster = StartupBase.SysObj.DmdvcsInfo;
            // When DmdvcsInfo has no rows, the unit code box keeps whatever it already held.
            if (dtmaster.Rows.Count > 0) txtMaDVCS.Text = dtmaster.Rows[0]["ma_dvcs"].ToString();
            txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        /// <summary>
        /// Without a lookup row this falls back to the label text, which may hold the ten_tk2 name
        /// if that language was shown; Ten_tk2 has the same fallback.
        /// </summary>
        public string Ten_tk
        {
            get
            {
                string ten_tk = "";
                if (txttk.RowResult != null) ten_tk = txttk.RowResult["ten_tk"].ToString();
                else ten_tk = tblten_tk.Text;
                return ten_tk;
            }
        }
        public string Ten_tk2
        {
            get
            {
                string ten_tk2 = "";
                if (txttk.RowResult != null) ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
                else ten_tk2 = tblten_tk.Text;
                return ten_tk2;
            }
        }


        /// <summary>
        /// The dialog is hidden only after validation passes, so an invalid filter keeps it open
        /// with focus on the faulty field.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                Hide();
                StartUp.CallReport(isFirstLoad, txttk.Text, txtMaDVCS.Text, Ten_tk, Ten_tk2, txtngay_ct1.Value, txtngay_ct2.Value, txtngay_ms.Value, cbGop_tk.Text);
            }
        }

        /// <summary>
        /// Each check runs only if all earlier ones passed, so normally one message appears. The
        /// unit code check is the exception: it ignores ok and can show a second message, moving
        /// focus to the unit code.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;

            if (!txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1013, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
            }

            if (ok && txttk.Text == "")
            {
                ExMessageBox.Show(1001, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txttk.IsFocus = true;
            }
            if (ok && !txttk.CheckLostFocus())
            {
                ExMessageBox.Show(1002, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txttk.IsFocus = true;
            }
            if (ok && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1003, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
            }
            if (ok && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1004, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (ok && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1006, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct2.Focus();
            }
            if (ok && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1007, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // The casts depend on the earlier checks having confirmed that both dates are present
            // and valid. For example, a start of the 10th and an end of the 5th is rejected, while
            // equal dates pass.
            if (ok && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1008, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (!txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(4013, "Mã đơn vị cơ sở không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false;
                txtMaDVCS.Focus();
            }

            return ok;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
            {
                tblten_tk.Text = "";
            }

            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Copying only after a real change means tabbing through the start date does not overwrite
        /// an opening date typed by hand.
        /// </summary>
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

        private void cbGop_tk_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty merge option is stored as "0" before it reaches CallReport.
            if (string.IsNullOrEmpty(cbGop_tk.Text)) cbGop_tk.Value = "0";
        }
    }
}
