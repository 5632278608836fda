/*
 * A filter dialog for the year, period, account, contra account, unit code and posting type. On OK
 * it checks the inputs, copies them into StartUp's static filter fields and the period start and
 * end system variables, replaces the one-row tbInfo table in StartUp.DataSourceReport, hides
 * itself and calls StartUp.CallGridVouchers. isFirstLoad tells that call whether to build the
 * browse or refresh it. StartUp's Ctrl+L handler sets isFirstLoad to false before showing the same
 * instance again. The focus handlers fill the period range label and the account name labels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmReport;
using SmErrorLib;
using System.Data;
using Infragistics.Windows.DataPresenter.Events;

namespace COSXLSX.COTESTPSSP
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Set to true only by Cancel.
        /// </summary>
        public bool isClose = false;
        /// <summary>
        /// Stays true until StartUp's Ctrl+L handler clears it. While false, OK first removes the
        /// old tbInfo and asks CallGridVouchers to refresh rather than open a new browse.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When the account lookup's check fails, the user is warned and sent back to the
            // account box before any other field is checked.
            if (txttk.CheckLostFocus() == false)
            {
                ExMessageBox.Show(25, StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk.Focus();
                return;
            }

            // The year must lie in 1900 to 2078 inclusive, otherwise the message is shown, focus
            // returns to the year box and nothing is stored.
            if( Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078 )
            {
                ExMessageBox.Show(2015, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            // Limiting the period to 1 to 12 also keeps the month valid for the DateTime values
            // built below.
            if (Convert.ToDecimal(txtKy.Value) < 1 || Convert.ToDecimal(txtKy.Value) > 12)
            {
                ExMessageBox.Show(2025, StartupBase.SysObj, "Kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return;
            }

            if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(2030, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            // The filter is copied into StartUp's static fields so the browse's Ctrl+R refresh can
            // rerun the query without this form.
            StartUp.nYear = Convert.ToInt32(txtYear.Text.Trim());
            StartUp.nMonth = Convert.ToInt32(txtKy.Text.Trim());
            StartUp.sTk = txttk.Text.Trim();
            StartUp.sTk_du = txttk_du.Text.Trim();
            StartUp.sMa_dvcs = txtMDVCS.Text.Trim();
            StartUp.sLoai_ps = txtloai_ps.Text.Trim();
            
            // The dates are built from year, period and day, whatever the current culture.
            // Example: year 2024, period 2 gives 1 Feb 2024.
            base.BindingSysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()), 1));
            // DaysInMonth supplies the last day: 2024, period 2 gives 29 Feb 2024.
            base.BindingSysObj.SetSysvar("M_ngay_ct2", new DateTime(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()), DateTime.DaysInMonth(Convert.ToInt32(txtYear.Text), Convert.ToInt32(txtKy.Text.Trim()))));
            // On a later run the previous tbInfo is still in the shared DataSet, and adding a
            // second table with the same name would throw.
            if (isFirstLoad == false)
                StartUp.DataSourceReport.Tables.Remove("tbInfo");

            // A single-row table carries the chosen year and period alongside the detail data in
            // the same DataSet.
            DataTable tbInfo = new DataTable("tbInfo");
            tbInfo.Columns.Add("Nam");
            tbInfo.Columns.Add("Ky");
            tbInfo.Columns.Add("Ma_bpht");
            tbInfo.Rows.Add(txtYear.Text, txtKy.Text);

            StartUp.DataSourceReport.Tables.Add(tbInfo);
                        
            // The form is hidden rather than closed, so the same instance and its entered values
            // can be shown again by Ctrl+L.
            this.Hide();
            Report.Properties["M_NAM"] = txtYear.Value;
            Report.Properties["M_KY"] = txtKy.Value;
            StartUp.CallGridVouchers(isFirstLoad, StartUp.nYear, StartUp.nMonth, StartUp.sTk, StartUp.sTk_du, StartUp.sMa_dvcs, StartUp.sLoai_ps);
        }

        /// <summary>
        /// Year and period are prefilled from M_NGAY_CT1, and the grid search is given the server
        /// object and the table list key it needs to run lookups.
        /// </summary>
        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtKy.Value = Convert.ToDateTime(M_NGAY_CT1).Month.ToString();
            txttk.IsFocus = true;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "COSXLSX.COTESTPSSP";
        }

        /// <summary>
        /// When the form was reopened by Ctrl+L, StartUp's Closing handler cancels this close and
        /// hides the form instead.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        /// <summary>
        /// The label is updated only when both boxes are filled and in range, with NgayTC's start
        /// and end of the period joined by " -&gt; ". A parse error is logged and never reaches the
        /// user.
        /// </summary>
        private void NamKy_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(txtYear.Text) && !String.IsNullOrEmpty(txtKy.Text))
                {
                    if (Convert.ToInt32(txtYear.Text.Trim()) >= 1900 && Convert.ToInt32(txtYear.Text.Trim()) <= 2079
                        && Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                        lblTuDen.Text = LorlaNor.NgayTC.StartOfPeriod(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString()
                            + " -> " + LorlaNor.NgayTC.EndOfPeriod(Convert.ToInt32(txtYear.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        #region Control Evented
        /// <summary>
        /// Selecting everything on focus lets typing replace the old value.
        /// </summary>
        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        } 

        #endregion

        /// <summary>
        /// The label shows the name from the lookup row, ten_tk when M_LAN is "V" and ten_tk2
        /// otherwise, and is cleared when no row was matched.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
                lblten_tk.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    lblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                else
                    lblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
            }
        }

        /// <summary>
        /// This is the same naming rule as for the account box, applied to the contra account
        /// lookup.
        /// </summary>
        private void txttk_du_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txttk_du.RowResult == null)
                lblten_tk_du.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    lblten_tk_du.Text = txttk_du.RowResult["ten_tk"].ToString();
                else
                    lblten_tk_du.Text = txttk_du.RowResult["ten_tk2"].ToString();
            }
        }
    }
}
