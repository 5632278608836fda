/*
 * Filter form that collects an account, a document date range, an opening date and a unit code,
 * checks them, hides itself and hands them to StartUp.CallReport. On load it resolves the name of
 * a prefilled account and copies the start date into txtngay_ms. After that, an edit of
 * txtngay_ct1 raises a flag, and when that field loses focus its new value is copied into
 * txtngay_ms once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmReport4;
using System.Windows.Markup;
using LorlaNor;

namespace Caso1col
{
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallReport; this form only reads it.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Set by txtngay_ct1_ValueChanged and cleared when txtngay_ct1 loses focus, so txtngay_ms
        /// follows only real edits.
        /// </summary>
        private bool isvaluechanged = false; 
        public FrmFilter()
        {
            InitializeComponent();
        }
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The account lookup runs only when an account is prefilled; RowResult may still be
            // null if SearchInit finds no match.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
            }

            GridSearch.tableList = "V_Caso1Col";
            // The opening date starts equal to the start of the filter range.
            txtngay_ms.dValue = txtngay_ct1.dValue;
            txttk.IsFocus = true;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The form is hidden rather than closed before the report is built.
                Hide();

                // This always holds the ten_tk2 column, or stays empty when no account row
                // matched, whatever the language setting.
                var ten_tk_i = "";
                if (txttk.RowResult != null)
                    ten_tk_i = txttk.RowResult["ten_tk2"].ToString();

                StartUp.CallReport(isFirstLoad, txttk.Text, tblten_tk.Text, ten_tk_i, txtngay_ct1.Value, txtngay_ct2.Value, txtngay_ms.Value, txtMa_dvcs.Text);
            }
        }
        bool CheckValid()
        {
            // Each check runs only while lOk is still true, so only the first failure is reported
            // and focused, and the order of checks matters.
            bool lOk = true;
            if (lOk && txttk.Text == "")
            {
                ExMessageBox.Show(1085, "Chưa vào tài khoản!");
                lOk = false;
                txttk.IsFocus = true;
            }
            if (lOk && !txttk.CheckLostFocus())
            {
                ExMessageBox.Show(1090, "Tài khoản không hợp lệ!");
                lOk = false;
                txttk.IsFocus = true;
            }
            if (lOk && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1125, "Ngày mở sổ không hợp lệ!");
                lOk = false;
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
            }
            if (lOk && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1095, "Ngày lọc chứng từ không hợp lệ!");
                lOk = false;
                txtngay_ct1.Focus();
            }
            if (lOk && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1100, "Ngày lọc chứng từ không hợp lệ!");
                lOk = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (lOk && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1110, "Ngày lọc chứng từ không hợp lệ!");
                lOk = false;
                txtngay_ct2.Focus();
            }
            if (lOk && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1115, "Ngày lọc chứng từ không hợp lệ!");
                lOk = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // The casts depend on the earlier checks having rejected empty dates; for example, a
            // start date of the 10th and an end date of the 5th fails here.
            if (lOk && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1120, "Ngày lọc chứng từ không hợp lệ!");
                lOk = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            return lOk;
        }
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With no matched row, the displayed name is left as it was.
            if (txttk.RowResult == null) return;
            tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Copies the date only when txtngay_ct1 was edited since it last lost focus.
            if (isvaluechanged) {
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
