/*
 * A filter dialog that collects a year, a month range, a from/to date range, a unit code and other
 * criteria, then hides itself and invokes the OnOk callback. On load the year handler applies
 * defaults and chains into both month handlers, which derive the from and to dates. The unit code
 * is then set to the system's unit and its name label is filled. Dates accepted on OK are kept in
 * static fields, so a later instance of the form restores them after loading. Nothing is kept
 * unless validateInput passes.
 */
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using System.Windows.Threading;
using LorlaNor;
namespace GLThueLoaiKK
{
    public partial class StartFrm : FormFilter
    {
        public Action OnOk;
        /// <summary>
        /// Static, so shared by every instance of the form; null until the first accepted OK, in
        /// which case Form_Loaded restores nothing.
        /// </summary>
        internal static object loc_ngay1;
        internal static object loc_ngay2;
        /// <summary>
        /// Becomes false only when OK passes validation.
        /// </summary>
        public bool isClosed = true;
        public StartFrm()
        {
            InitializeComponent();
            // txtLoai_hd_LostFocus only replaces empty text, so this "*" stays until the user
            // clears it.
            this.txtLoai_hd.Text = "*";
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
          
            this.txtYear.Focus();
            // Called directly with nulls so the year default, the month defaults and the derived
            // dates are in place before any user edit.
            txtYear_LostFocus(null, null);
           
            this.txtMa_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
            this.txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(this.txtMa_dvcs, null);

            // Queued at Background priority so the restored dates are applied after the pending
            // load work, overwriting the dates computed from the months; skipped when no earlier
            // OK stored values.
            Dispatcher.BeginInvoke(new Action(() => { if (loc_ngay1 != null) { this.txtTuNgay.Value = loc_ngay1; this.txtDenNgay.Value = loc_ngay2; } }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With no matched row the name label keeps whatever text it had.
            if (this.txtMa_dvcs.RowResult == null) return;
            // M_LAN "V" selects the ten_dvcs column; any other language selects ten_dvcs2.
            if (JalroTra.StartupBase.M_LAN == "V")
                this.lblTen_dvcs.Text = this.txtMa_dvcs.RowResult["ten_dvcs"].ToString();
            else
                this.lblTen_dvcs.Text = this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!validateInput()) return;

            // Saved before hiding so the next instance of this form can restore them from the
            // static fields.
            loc_ngay1 = this.M_NGAY_CT1;
            loc_ngay2 = this.M_NGAY_CT2;
            isClosed = false;

            // The form is hidden rather than closed before OnOk runs.
            this.Hide();
            if (OnOk != null) OnOk();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing a message and usually
        /// focusing the offending control. For example, months 5 and 3 both pass the 1–12 checks
        /// but fail the order check, with focus on the second month.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(this.txtYear.Text))
            {
                ExMessageBox.Show(50, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return false;
            }

            // The 1900–2078 inclusive range matches the defaulting rule in txtYear_LostFocus.
            if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(50, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return false;
            }

            if (Convert.ToDecimal(txtPeriod1.Value) < 1 || Convert.ToDecimal(txtPeriod1.Value) > 12)
            {
                ExMessageBox.Show(51, "Từ tháng phải từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }

            if (Convert.ToDecimal(txtPeriod2.Value) < 1 || Convert.ToDecimal(txtPeriod2.Value) > 12)
            {
                ExMessageBox.Show(52, "Đến tháng phải từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return false;
            }

            if (Convert.ToDecimal(txtPeriod2.Value) < Convert.ToDecimal(txtPeriod1.Value))
            {
                ExMessageBox.Show(56, "Từ tháng phải nhỏ hơn hoặc bằng đến tháng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return false;
            }

            if (!txtTuNgay.IsValueValid || txtTuNgay.Value == null || txtTuNgay.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }

            if (!txtDenNgay.IsValueValid || txtDenNgay.Value == null || txtDenNgay.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }

            // Both values are cast to DateTime once the null and DBNull checks above have passed.
            if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
            {
                ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtDenNgay.Focus();
                txtDenNgay.SelectAll();
                return false;
            }

            // Unlike the other failures, this one moves no focus.
            if (!txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(302, "Chưa vào mã đơn vị cơ sở!" , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }


            return true;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtYear_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty, zero or out-of-range year becomes the current year; both month handlers
            // then run so the dates follow the year.
            if (txtYear.Value == null || txtYear.Value == DBNull.Value || txtYear.Value.ToString() == "0" || Convert.ToInt32(txtYear.Value) < 1900 || Convert.ToInt32(txtYear.Value) > 2078)
            {
                txtYear.Text = DateTime.Now.Year.ToString();
            }
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtPeriod1.Value == null || this.txtPeriod1.Value == DBNull.Value || this.txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(this.txtPeriod1.Value) < 1 || Convert.ToInt16(this.txtPeriod1.Value) > 12) this.txtPeriod1.Text = DateTime.Now.Month.ToString();

            // The from date is rewritten only when IsDataChanged reports a change. Example: year
            // 2024 and month 3 give 1 March 2024.
            if (!txtPeriod1.IsDataChanged) return;

            this.txtTuNgay.Value = new DateTime((int)txtYear.nValue, (int)txtPeriod1.nValue, 1);
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtPeriod2.Value == null || this.txtPeriod2.Value == DBNull.Value || this.txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(this.txtPeriod2.Value) < 1 || Convert.ToInt16(this.txtPeriod2.Value) > 12) this.txtPeriod2.Text = DateTime.Now.Month.ToString();

            if (!txtPeriod2.IsDataChanged) return;

            // Gives the month's last day. Example: year 2024 and month 2 give 1 Feb, plus one
            // month is 1 Mar, minus one day is 29 Feb 2024.
            this.txtDenNgay.Value = new DateTime((int)txtYear.nValue, (int)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the unit code handler, this one clears the name label when no row matches.
            if (this.txtMa_kh.RowResult == null) { tblten_kh.Text = ""; return; }
            if (JalroTra.StartupBase.M_LAN == "V")
                tblten_kh.Text = this.txtMa_kh.RowResult["ten_kh"].ToString();
            else
                tblten_kh.Text = this.txtMa_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtLoai_hd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text is replaced with "1".
            if (string.IsNullOrEmpty(txtLoai_hd.Text.ToString()))
                txtLoai_hd.Text = "1";
        }

        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            // The current list is passed both to the constructor and through strVouchers; the text
            // is replaced only when the dialog returns true.
            FrmVcList f = new FrmVcList(txtma_cts.Text);
            f.strVouchers = txtma_cts.Text;
            if (f.ShowDialog() != true) return;

            // Trả dữ liệu về chứng từ
            txtma_cts.Text = f.strVouchers;
        }

    }

}
