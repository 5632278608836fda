/*
 * Filter dialog where the user picks a year, a from-month and a to-month, plus tax method, report
 * type, tax rate, unit code and template. The year and months become a first-of-month start date
 * and a last-of-month end date. On load it builds those dates and restores earlier choices from
 * StartUp's static fields. On OK it validates the inputs and writes the dates and choices back
 * into StartUp.dtInfo, StartUp's fields and Report.Properties. It then hides itself and hands off
 * to StartUp.CallGridGLTHUEBK2A. Because the year handler re-runs both month handlers, changing
 * the year rebuilds both dates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;
using SmReport;
using LorlaNor;

using System.Windows;

namespace GLTHUEBK6NQ43
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK2A.xaml
    /// </summary>
    public partial class FrmGLTHUEBK2A : FormFilter
    {
        /// <summary>
        /// Passed through to StartUp.CallGridGLTHUEBK2A when OK is pressed.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmGLTHUEBK2A()
        {
            InitializeComponent();

        }
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Called with nulls so an invalid year is replaced by the current year, and both month
            // handlers then fill txtTuNgay, txtDenNgay, StartUp.ngay_ct1 and StartUp.ngay_ct2
            // before the user types anything.
            txtYear2_LostFocus(null, null);
            txtYear2.Focus();

            txtPp_tinh_thue.Text = StartUp.Pp_tinh_thue;
            txtLoai_bc.Text = StartUp.Loai_bc;
            txtThue_suat.Value = StartUp.Thue_suat;

            GridSearch.tableList = StartUp.tableList;
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message, moves
        /// focus and returns false. An empty unit code is accepted; a non-empty one must pass its
        /// own lookup check.
        /// </summary>
        public bool validateInput()
        {
            if (String.IsNullOrEmpty(txtTuNgay.Value.ToString()))
            {
                ExMessageBox.Show(2585, "Chưa vào từ ngày!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtPeriod2.Focus();
                return false;
            }
            if (!txtTuNgay.IsValueValid)
            {
                ExMessageBox.Show(2590, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtPeriod1.Focus();
                return false;
            }
            if (String.IsNullOrEmpty(txtDenNgay.Value.ToString()))
            {
                ExMessageBox.Show(2595, "Chưa vào đến ngày!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtPeriod2.Focus();
                return false;
            }
            if (!txtDenNgay.IsValueValid)
            {
                ExMessageBox.Show(2600, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtPeriod2.Focus();
                return false;
            }

            if (txtTuNgay.Value.ToString() != "" && txtDenNgay.Value.ToString() != "")
            {
                // For example, from-month 5 and to-month 3 of the same year gives 1 May > 31
                // March, so the input is rejected.
                if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                {
                    ExMessageBox.Show(616, "Từ tháng phải nhỏ hơn hoặc bằng đến tháng!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtPeriod1.Focus();
                    return false;
                }
            }

            if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaDVCS.Focus();
                return false;
            }
            return true;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!validateInput()) return;
                // The stored range is rebuilt from the year and month boxes rather than read from
                // the date boxes. For example, months 3 and 5 give 1 March to 31 May, since 1 May
                // plus one month minus one day is 31 May.
                StartUp.dtInfo.Rows[0]["StartDate"] = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
                StartUp.dtInfo.Rows[0]["EndDate"] = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
                StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartupBase.M_MA_NT0;

                StartUp.Pp_tinh_thue = txtPp_tinh_thue.Text.Trim();
                StartUp.Loai_bc = txtLoai_bc.Text.Trim();
                StartUp.Thue_suat = txtThue_suat.nValue;
                StartUp.Ma_dvcs = txtMaDVCS.Text.Trim();

                Report.Properties["M_NAM"] = txtYear2.Value;
                Report.Properties["M_THANG1"] = (Int32)txtPeriod1.nValue;
                Report.Properties["M_THANG2"] = (Int32)txtPeriod2.nValue;

                // The form is hidden rather than closed before the report grid is opened.
                this.Hide();
                // The template value is converted to Int16 here; any conversion or report error
                // falls into the catch and is only logged.
                StartUp.CallGridGLTHUEBK2A(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value, Convert.ToInt16(cbmau_bc.Value));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Assumes the event is wired only to NumericTextBox controls, so the whole number is
            // selected for overtyping.
            var tb = sender as NumericTextBox;
            tb.SelectAll();
        }
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any missing, zero or out-of-range month (outside 1 to 12) is replaced by the current
            // month. The "0" text test runs before the numeric conversions.
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }

            // Reads nValue after a possible reset, so the start date always uses a valid month and
            // is the 1st of that month.
            txtTuNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
            StartUp.ngay_ct1 = (DateTime)txtTuNgay.Value;
        }
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }

            // Moves to the first of the next month and steps back one day to get the month's last
            // day. For example, month 2 gives 28 or 29 February, depending on the year.
            txtDenNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
            StartUp.ngay_ct2 = (DateTime)txtDenNgay.Value;
        }
        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // A year outside 1900 to 2078 is replaced by the current year. Both month handlers are
            // then re-run so the dates follow the new year.
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }
        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as MaskedTextBox;
            // An emptied masked box falls back to the first character of its input mask. When the
            // tax method box holds "1", the tax rate is forced to 0.
            if (tb.Text.Trim() == "") tb.Text = tb.InputMask.Substring(0, 1);
            if (tb.Text == "1" && tb.Name == "txtPp_tinh_thue") txtThue_suat.Value = 0;
        }
    }
}
