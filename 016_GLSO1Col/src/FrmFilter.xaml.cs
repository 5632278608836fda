/*
 * Collects and validates the report filter, then passes it to StartUp.CallReport. The filter holds
 * tk, txtMaDVCS, the date range, txtngay_ms, txtLoaibc and the extra-columns checkbox. The same
 * instance is hidden and shown again from the browse window, and isFirstLoad tells CallReport
 * whether to build that window or only refresh it. Three handlers keep txtngay_ms no later than
 * txtngay_ct1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using System.Windows.Media.Animation;
using DalnoLio;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport4;

namespace GLSO1Col
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// True makes CallReport build and show the browse window; StartUp sets it to false when
        /// the filter is reopened, so OK then only refreshes.
        /// </summary>
        public bool isFirstLoad = true;
       
        public FrmFilter()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Resets txtLoaibc to "0" and resolves a pre-filled tk through SearchInit so tblten_tk
        /// shows its ten_tk, or ten_tk2 when M_LAN is not "V".
        /// </summary>
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtLoaibc.Value = "0";
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {

                txttk.SearchInit();
                if (txttk.RowResult != null)
                    tblten_tk.Text = DalnoLio.StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();

            }
            GridSearch.tableList = "v_GLSO1Col";
            txttk.IsFocus = true;
            txtngay_ms.Value = M_NGAY_CT1;
        }

        /// <summary>
        /// Clamps txtngay_ms first, so the value sent on this path is not later than the start
        /// date.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if(txtngay_ms.dValue > txtngay_ct1.dValue)
                txtngay_ms.dValue = txtngay_ct1.dValue;
            if(CheckValid())
            {
                int add_ngay_sohd = 0;
                // The checkbox becomes the 0/1 integer sent as @add_sohd_ngay_hd, which also shows
                // or hides ngay_ct0 and so_ct0.
                if(chk_addngay_sohd.IsChecked.GetValueOrDefault())
                    add_ngay_sohd = 1;
                // Hide, not Close: StartUp keeps reading this form's controls and shows it again
                // on CTRL_L.
                Hide();
                StartUp.CallReport(isFirstLoad, txttk.Text.Trim(), txtMaDVCS.Text.Trim(), tblten_tk.Text, txtngay_ct1.Value, txtngay_ct2.Value, txtLoaibc.Value, txtngay_ms.Value, add_ngay_sohd);
            }
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtLoaibc.Text))
                txtLoaibc.Value = "0";

        }
        /// <summary>
        /// Each check runs only while rs is still true, so only the first failure shows its message
        /// and takes focus.
        /// </summary>
        private bool CheckValid()
        {
            bool rs = true;
            if (rs && txttk.Text == "")
            {
                DalnoLio.ExMessageBox.Show(1875, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                rs = false; txttk.IsFocus = true;
            }
            if (rs && !txttk.CheckLostFocus())
            {
                DalnoLio.ExMessageBox.Show(1880, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                rs = false; txttk.IsFocus = true;
            }
            if (rs && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                DalnoLio.ExMessageBox.Show(1885, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); rs = false; txtngay_ct1.Focus();
            }
            if (rs && !txtngay_ct1.IsValueValid)
            {
                DalnoLio.ExMessageBox.Show(1890, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); rs = false; txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }
            if (rs && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                DalnoLio.ExMessageBox.Show(1900, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); rs = false; txtngay_ct2.Focus();
            }
            if (rs && !txtngay_ct2.IsValueValid)
            {
                DalnoLio.ExMessageBox.Show(1905, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); rs = false; txtngay_ct2.Focus(); txtngay_ct2.SelectAll();
            }
            // The casts rely on the earlier checks having rejected null or empty dates.
            if (rs && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                DalnoLio.ExMessageBox.Show(1910, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); rs = false; txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }


            return rs;
        }

        /// <summary>
        /// Runs before focus leaves txttk, so tblten_tk follows the chosen row; without a lookup
        /// row the label is left as is.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null) return;
            tblten_tk.Text = DalnoLio.StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the opening date field keeps it from falling after the start date.
            if (txtngay_ms.dValue > txtngay_ct1.dValue)
                txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        /// <summary>
        /// Moving the start date earlier pulls txtngay_ms down too: txtngay_ms on the 20th with
        /// txtngay_ct1 set to the 10th leaves both on the 10th.
        /// </summary>
        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_ms.dValue > txtngay_ct1.dValue)
                txtngay_ms.dValue = txtngay_ct1.dValue;
        }
    }
}
