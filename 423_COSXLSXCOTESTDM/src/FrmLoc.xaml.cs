/*
 * Collects a year, a period and a unit code and hands them to StartUp on OK. After the range
 * checks it stores year and month in StartUp, sets M_ngay_ct1 and M_ngay_ct2 to the period's first
 * and last day, and rebuilds the one-row tbInfo table in StartUp.DataSourceReport. It then hides
 * itself and calls StartUp.CallGridVouchers. isFirstLoad, cleared by StartUp when the grid sends
 * the user back here, makes that call refresh the open grid instead of building one.
 */
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmReport;
using JalroTra;
using SmErrorLib;

namespace COSXLSX.COTESTDM
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isClose = false;
        /// <summary>
        /// Stays true until StartUp's CTRL+L handler clears it; while false, OK drops the old
        /// tbInfo first and only refreshes the grid.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

       
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Accepted ranges are years 1900 to 2078 and periods 1 to 12, both inclusive; a failed
            // check refocuses the field and changes no state.
            if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(2015, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
            }
            else if (Convert.ToDecimal(txtKy.Value) < 1 || Convert.ToDecimal(txtKy.Value) > 12)
            {
                ExMessageBox.Show(2025, StartupBase.SysObj, "Kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
            }
            else if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(2030, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
            }
            else
            {
                StartUp.nYear = Convert.ToInt32(txtYear.Text.Trim());
                StartUp.nMonth = Convert.ToInt32(txtKy.Text.Trim());
                // The dates are built from year, period and day directly, whatever the current
                // culture. Example: period 2 of 2024 gives 1 Feb 2024, and
                // M_ngay_ct2 below gives 29 Feb 2024.
                BindingSysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()), 1));
                BindingSysObj.SetSysvar("M_ngay_ct2", new DateTime(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()), DateTime.DaysInMonth(Convert.ToInt32(txtYear.Text), Convert.ToInt32(txtKy.Text.Trim()))));

                // The tbInfo from the previous OK is still in the shared DataSet, and adding a
                // second table with the same name would throw.
                if (!isFirstLoad)
                    StartUp.DataSourceReport.Tables.Remove("tbInfo");
                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("Ky");
                tbInfo.Columns.Add("Ma_bpht");
                tbInfo.Rows.Add(txtYear.Text, txtKy.Text, "");
                StartUp.DataSourceReport.Tables.Add(tbInfo);
                // Hidden rather than closed so the same instance can be shown again from the grid.
                this.Hide();
                Report.Properties["M_NAM"] = txtYear.Value;
                Report.Properties["M_KY"] = txtKy.Value;
                StartUp.CallGridVouchers(isFirstLoad, (int)txtYear.Value, (int)txtKy.Value, txtMDVCS.Text.Trim());
            }
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The fields default to the year and month of M_NGAY_CT1.
            txtYear.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtKy.Value = Convert.ToDateTime(M_NGAY_CT1).Month.ToString();
            txtYear.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "COSXLSX.COTESTDM";
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void NamKy_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The range label changes only when both fields hold whole numbers in range; text
                // that is not a number throws in Convert.ToInt32 and is only logged.
                if (!string.IsNullOrEmpty(txtYear.Text) && !string.IsNullOrEmpty(txtKy.Text) && Convert.ToInt32(txtYear.Text.Trim()) >= 1900 && Convert.ToInt32(txtYear.Text.Trim()) <= 2079 && Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                    lblTuDen.Text = NgayTC.StartOfPeriod(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString() + " -> " + NgayTC.EndOfPeriod(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Selecting all on focus lets typing replace the old value.
        /// </summary>
        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }

    }
}
