/*
 * A WPF filter dialog takes a year and an optional code, checks the year, stores the choices in
 * shared StartUp fields and then asks StartUp to load the voucher grid. On load the year box is
 * filled from M_NGAY_CT1. OK checks, in order, for an empty year, a year before the year of
 * M_NGAY_KY1, and a year outside 1900 to 2078. OK hides the form, while Cancel closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using JalroTra;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using Microsoft.Win32;

using LorlaNor;
using SmErrorLib;

namespace COSXLSX.CODDNVL
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Becomes true only through Cancel, since OK hides the form and leaves this false.
        /// </summary>
        public bool isClose = false;
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;   

            // Only the year part is kept: a date of 15/03/2024 puts 2024 in the box.
            txtYear.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtYear.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtYear.Text))
            {
                ExMessageBox.Show(1695, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            // Compared as decimals, so 2023 against an opening date in 2024 fails with message
            // 1700.
            if (Convert.ToDecimal(txtYear.Value) < Convert.ToDecimal(NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1)))
            {
                ExMessageBox.Show(1700, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            // Both bounds are inclusive: 1900 and 2078 pass, and 2079 is rejected.
            if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(1705, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            StartUp.nYear = Convert.ToInt32(txtYear.Text.Trim());
            StartUp.nKy = 0;
            StartUp.sMalsx = txtPx.Text.Trim().ToString();
            // Tables from an earlier run are dropped before the grid is loaded again.
            StartUp.DataSourceReport.Tables.Clear();
            this.Hide();           
            StartUp.CallGridVouchers(true, StartUp.nYear, StartUp.nKy);
        }

        private void txtPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label is filled only when there is text and the lookup found a row; otherwise it
            // is cleared.
            if (!string.IsNullOrEmpty(txtPx.Text.Trim()) && !(txtPx.RowResult == null))
            {
                // Both language branches read dien_giai, so the label is the same either way.
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenPx.Text = txtPx.RowResult["dien_giai"].ToString();

                    return;
                }
                else
                {
                    lblTenPx.Text = txtPx.RowResult["dien_giai"].ToString();

                    return;
                }
            }
            else
            {
                lblTenPx.Text = "";
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            XamMaskedEditor txt = sender as XamMaskedEditor;
            // Selecting all on focus makes typing replace the whole value.
            txt.SelectAll();
        }

    }
}
