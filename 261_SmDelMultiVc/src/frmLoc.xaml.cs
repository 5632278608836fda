/*
 * Filter form for the program's query. The unit code starts from the logged-in SysObj, voucher
 * codes are picked through the DanhSachMaCT dialog, and a from/to date range is entered. On OK the
 * inputs are checked in a fixed order; if all pass, the form hides itself and calls
 * StartUp.QueryData with isFirstLoad. isFirstLoad is public and is not changed here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DalnoLio;
using SmErrorLib;
using SysLib;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.OutlookBar;
using Infragistics.Controls.Layouts;
using Infragistics.Controls.Interactions;
using SmReport4;

namespace SmDelMultiVc
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            txtMa_dvcs.Text = DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim();
        }

        /// <summary>
        /// SearchInit runs the lookup for the pre-filled unit code. The name label is filled only
        /// when a row is found, taken from the Vietnamese or the second-language column according
        /// to IsVie.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult != null)
                lblten_dvcs.Text = txtMa_dvcs.RowResult[IsVie ? "ten_dvcs" : "ten_dvcs2"].ToString();
            TxtNgay_ct1.Focus();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                TxtNgay_ct1.ValueToDisplayTextConverter = TxtNgay_ct1.ValueToDisplayTextConverter;
                // The form is hidden rather than closed, so the window and its entered values stay
                // alive after QueryData is called.
                this.Hide();
                StartUp.QueryData(isFirstLoad);
            }
        }

        /// <summary>
        /// Stops at the first failing check, shows its message with its numeric code, and moves
        /// focus. The checks run in this order: voucher codes not blank, from-date present and
        /// valid, to-date present and valid, then from-date not later than to-date.
        /// </summary>
        private bool CheckValid()
        {
            if (txtma_cts.Text.Trim() == "")
            {
                ExMessageBox.Show(26, "Chưa chọn mã chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
                return false;
            }
            else if (TxtNgay_ct1.Value == null || TxtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
                return false;
            }
            else if (!TxtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
                TxtNgay_ct1.SelectAll();
                return false;
            }
            else if (TxtNgay_ct2.Value == null || TxtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct2.Focus();
                return false;
            }
            else if (!TxtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct2.Focus();
                TxtNgay_ct2.SelectAll();
                return false;
            }
            else if ((DateTime)TxtNgay_ct1.Value > (DateTime)TxtNgay_ct2.Value)
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
                TxtNgay_ct1.SelectAll();
                return false;
            }
            else
                return true;
        }

        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            DanhSachMaCT frm = null;
            frm = new DanhSachMaCT(txtma_cts.Text);
            frm.strVouchers = this.txtma_cts.Text;
            // Only an OK result replaces the text, so Escape keeps the previous codes. The dialog
            // pre-ticks the codes already in the box.
            if (!frm.ShowDialog().GetValueOrDefault()) return;
            this.txtma_cts.Text = frm.strVouchers;

        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A blank code clears the name. Otherwise the name comes from ten_qs or ten_qs2
            // according to M_LAN, and when no row was found the label keeps its old text.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                lbltenqs.Text = "";
            else if (txtMa_qs.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }
    }
}
