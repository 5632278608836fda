/*
 * Collects an account, a date range, a report template and a unit code, checks them, and passes
 * them to StartUp.CallReport, which runs and shows the report. When the form loads with an account
 * already filled in, the account is looked up so its name appears beside it. Pressing OK runs the
 * checks in a fixed order and stops at the first failure. It then hides the window instead of
 * closing it, so the same instance stays available when the browse window sends the user back.
 */
using System;
using System.Windows.Controls;
using JalroTra;
using System.Windows;
using LorlaNor;


namespace GLSO1B
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Starts true, so the first OK creates the browse window. StartUp sets it to false when
        /// the user returns from that window, and after that OK only refreshes the open window.
        /// </summary>
        public Boolean isFirstLoad = true;
        #region Controls Events
        public FrmFilter()
        {
            InitializeComponent();
            this.BindingSysObj = StartUp.SysObj;
        }
        /// <summary>
        /// Window load
        /// </summary>  
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The lookup and name fill-in run only when the account box already holds text, so the
            // name appears without the user having to leave the box.
            if(!string.IsNullOrEmpty(this.txttk.Text.Trim()))
            {
                this.txttk.SearchInit();
                txttk_PreviewLostFocus(txttk, null);
            }
           
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = GLSO1B.StartUp.TableList;
            this.txttk.IsFocus = true;
        }
        /// <summary>
        /// Print & preview report
        /// </summary>   
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                Int16 mau_bc = Convert.ToInt16(this.cbmau_bc.Value.ToString());

                // Hiding keeps the instance and its inputs alive; StartUp closes the form after
                // the modal browse window returns.
                this.Hide();
                StartUp.CallReport(isFirstLoad, this.txttk.Text, tblten_tk.Text, txtngay_ct1.Value, txtngay_ct2.Value, mau_bc, txtMaDVCS.Text);

            }
        }
        #endregion
        #region Support Functions
        /// <summary>
        /// Check Valid input in filter forms 
        /// </summary>
        private Boolean CheckValid()
        {
            // Each check runs only while IsValid is still true, so one message is shown and focus
            // goes to the first bad field. The order is account, start date, end date, then the
            // range.
            Boolean IsValid = true;
            if (IsValid && (this.txttk.Text == ""))
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                this.txttk.IsFocus = true;
            }
            if (IsValid && (this.txttk.CheckLostFocus() == false))
            {
                ExMessageBox.Show(1090, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                this.txttk.IsFocus = true;
            }


            //Check ngay_ct1
            if (IsValid && ((this.txtngay_ct1.Value == null) || (this.txtngay_ct1.Value.ToString() == "")))
            {
                ExMessageBox.Show(1095, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                this.txtngay_ct1.Focus();
            }
            if (IsValid &&
                        !this.txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1100, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                this.txtngay_ct1.Focus();
                this.txtngay_ct1.SelectAll();
            }


            if (IsValid && ((this.txtngay_ct2.Value == null) || (this.txtngay_ct2.Value.ToString() == "")))
            {
                ExMessageBox.Show(1110, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                this.txtngay_ct2.Focus();
            }
            if (IsValid &&
                !this.txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                this.txtngay_ct2.Focus();
                this.txtngay_ct2.SelectAll();
            }
            // This is reached only when both dates are present and valid, so the casts have
            // values. A start date after the end date is rejected, while equal dates pass.
            if (IsValid && (DateTime)this.txtngay_ct1.Value > (DateTime)this.txtngay_ct2.Value)
            {

                ExMessageBox.Show(1120, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsValid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            return IsValid;
        }
        #endregion


        private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {

            // RowResult is null when no matching account row was found, and then the name box is
            // left as it was.
            if (txttk.RowResult == null)
                return;
            
           
            // The Vietnamese language code picks ten_tk; any other language picks ten_tk2.
            tblten_tk.Text = StartupBase.M_LAN.Equals("V") ? this.txttk.RowResult["ten_tk"].ToString() : this.txttk.RowResult["ten_tk2"].ToString();
            
        }
    }
}
