/*
 * Filter dialog that collects a unit code, an asset account, a code in txtMa_qs and a date range.
 * Each lookup field shows the matching name from its RowResult, using the column ending in 2 when
 * StartupBase.IsVie is false. OK checks the fields in a fixed order and sets DialogResult to true
 * only when every check passes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for FrmLocCtht.xaml
    /// </summary>
    public partial class FrmLocCtht : JalroTra.Form
    {

        public FrmLocCtht()
        {
            this.InitializeComponent();

            // The unit code starts from the value held by SysObj, and Form_Loaded then fills in
            // its name label.
            txtma_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When there is no matched row the name is cleared, so an unmatched code does not keep
            // an old name.
            if (txtma_dvcs.RowResult == null)
                lblten_dvs.Text = "";
            else
            {
                if (StartupBase.IsVie)
                    lblten_dvs.Text = txtma_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    lblten_dvs.Text = txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtTk_ts_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_ts.RowResult != null)
            {
                if (StartupBase.IsVie)
                    tblTen_tk_ts.Text = txtTk_ts.RowResult["ten_tk"].ToString();
                else
                    tblTen_tk_ts.Text = txtTk_ts.RowResult["ten_tk2"].ToString();
            }
            else
                tblTen_tk_ts.Text = "";
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Empty text clears the name. Text with no matched row leaves the previous name on
            // screen.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                lbltenqs.Text = "";
            else if (txtMa_qs.RowResult != null)
            {
                if (StartupBase.IsVie)
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks stop at the first failure, which shows its numbered message and moves focus
            // to the field at fault. For example, a start date of the 10th and an end date of the
            // 5th pass the first two checks, fail the ordering check, and focus the start date.
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(220, "Ngày chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (!txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(220, "Ngày chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else if (txtNgay_ct1.IsValueValid && txtNgay_ct2.IsValueValid && txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                ExMessageBox.Show(220, "Ngày chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (txtTk_ts.Text.Trim() == "")
            {
                ExMessageBox.Show(221, "Chưa vào tài khoản tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_ts.SetFocus();
            }
            else if (!txtTk_ts.CheckLostFocus())
            {
                // A filled account must also pass CheckLostFocus before the dialog can close.
                ExMessageBox.Show(222, "Chưa vào tài khoản tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_ts.SetFocus();
            }
            else
                DialogResult = true;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct1.Focus();
            // The handler is called with null arguments, which it never reads, so the name for the
            // preset unit code is shown on load.
            txtma_dvcs_PreviewLostFocus(null, null);
        }

    }
}
