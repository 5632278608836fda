/*
 * Filter form for the GLTHUEBK2A report: the user picks a month range in one year, a unit code,
 * the txtPp_tinh_thue, txtLoai_bc and txtThue_suat options and grid search filters. On OK the
 * inputs are validated, copied into StartUp's static fields and the first row of StartUp.dtInfo,
 * and StartUp.CallGridGLTHUEBK2A is called with the condition pair from GetCondition. DateChanged,
 * reached through txt_LostFocus, refills the four date boxes from the month and year boxes. F11 in
 * txtma_tc opens FrmMATCTHUE, and after that dialog closes its strMatc field replaces the text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using JalroTra;
namespace GLTHUEBK6NQ142
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK2A.xaml
    /// </summary>

    public partial class FrmGLTHUEBK2A : SmReport.FormFilter
    {
        /// <summary>
        /// Last period start and end computed by DateChanged; they are written only there.
        /// </summary>
        private DateTime _ngay_ct1, _ngay_ct2;
        /// <summary>
        /// Passed as the first argument to CallGridGLTHUEBK2A on every OK; nothing in this class
        /// changes it.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmGLTHUEBK2A()
        {
            InitializeComponent();
            txtYear2.Value = DateTime.Now.Year;
        }
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear2.Focus();
            txtPp_tinh_thue.Text = StartUp.Pp_tinh_thue;
            txtLoai_bc.Text = StartUp.Loai_bc;
            txtThue_suat.Value = StartUp.Thue_suat;
            GridSearch.tableList = StartUp.tableList;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message, focuses the
        /// offending box and returns false. For months, only zero is rejected here.
        /// </summary>
        public bool validateInput()
        {
            //Thang tu bang 0
            if (Convert.ToInt16(txtPeriod1.Value) == 0)
            {
                ExMessageBox.Show(4125, "Tháng từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }
            if (Convert.ToInt16(txtYear2.Value) < 1900 || Convert.ToInt16(txtYear2.Value) > 2078)
            {
                ExMessageBox.Show(4925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
            //Thang den bang 0
            if (Convert.ToInt16(txtPeriod2.Value) == 0)
            {
                ExMessageBox.Show(4140, "Tháng từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return false;
            }
            else
            {
                // Both sides use the same year, so this reduces to period2 < period1: from 3 to 2
                // fails, from 2 to 2 passes.
                if (Convert.ToInt16(txtYear2.Value) * 12 + Convert.ToInt16(txtPeriod2.Value) < Convert.ToInt16(txtYear2.Value) * 12 + Convert.ToInt16(txtPeriod1.Value))
                {
                    ExMessageBox.Show(4150, "Từ tháng phải nhỏ hơn hoặc bằng đến tháng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear2.Focus();
                    return false;
                }
                else
                {
                    // Ma DVCS
                    if (!(txtMaDVCS.Text == "" || txtMaDVCS.CheckLostFocus()))
                    {
                        ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaDVCS.Focus();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validation runs before anything is stored. The form is hidden, not closed, before the
        /// report call, and any exception is logged at the catch.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {  
                if (!validateInput())
                    return;
                string[] con = GetCondition();
                StartUp.ngay_ct1 = txtNgay_ct1.dValue;
                StartUp.ngay_ct2 = txtNgay_ct2.dValue;
                StartUp.ngay_lct1 = txtNgay_lct1.dValue;
                StartUp.ngay_lct2 = txtNgay_lct2.dValue;
                // Assumes dtInfo already has a row 0. These values go into that row and also into
                // the static fields set above.
                StartUp.dtInfo.Rows[0]["StartDate"] = StartUp.ngay_ct1;
                StartUp.dtInfo.Rows[0]["EndDate"] = StartUp.ngay_ct2;
                StartUp.dtInfo.Rows[0]["ngay_lct1"] = StartUp.ngay_lct1;
                StartUp.dtInfo.Rows[0]["ngay_lct2"] = StartUp.ngay_lct2;
                StartUp.dtInfo.Rows[0]["M_MA_THUE"] = Sys.Option.M_MA_THUE;
                StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartupBase.M_MA_NT0;
                StartUp.Pp_tinh_thue = txtPp_tinh_thue.Text.Trim();
                StartUp.Loai_bc = txtLoai_bc.Text.Trim();
                StartUp.Thue_suat = txtThue_suat.nValue;
                StartUp.Ma_dvcs = txtMaDVCS.Text.Trim();
                this.Hide();

                string Loai_Kk = cbLoai_kk.GetListValue();
                // If any selected value is "*", the whole list collapses to "*". For example,
                // "*,1" becomes "*".
                if (Loai_Kk.Split(',').Contains("*")) Loai_Kk = "*";

                StartUp.CallGridGLTHUEBK2A(isFirstLoad, StartUp.ngay_ct1, StartUp.ngay_ct2, StartUp.ngay_lct1, StartUp.ngay_lct2,
                    txtma_tc.Text.ToString().Trim(), con[0], con[1], Convert.ToInt16(cbmau_bc.Value), Loai_Kk);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns two strings. Element 0 starts with " and 1=1 ", then gets an optional ma_dvcs
        /// prefix match and the grid's first filter. Element 1 is the grid's second filter, or " 1
        /// = 1" when that is null. For example, unit code A'B gives " and ma_dvcs like 'A''B%'".
        /// </summary>
        public string[] GetCondition()
        {
            string key = " and 1=1 ";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
                key += " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            // Must run before arrStrFilter is read, because it fills that array from the current
            // search grid.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    key += " and " + GridSearch.arrStrFilter[0];
            }
            return new string[] { key, GridSearch.arrStrFilter[1] == null ? " 1 = 1" : GridSearch.arrStrFilter[1] };
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox txt = sender as MaskedTextBox;
            // A blank masked box falls back to the first character of its own InputMask.
            if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
            // When txtPp_tinh_thue becomes "1", the rate box is reset to 0.
            if (txt.Text == "1" && txt.Name == "txtPp_tinh_thue") txtThue_suat.Value = 0;
        }

        private void cbLoai_kk_OnValueChanged(object sender, RoutedEventArgs e)
        {
            // The box tagged "0" acts as the "all" item. Checking it clears every other item, and
            // checking any other item clears item 0.
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                // The loop starts at 1 so that item 0 stays checked.
                for (int i = 1; i < cbLoai_kk.Items.Count; i++)
                {                    
                    ((ExComboBoxDataItem)cbLoai_kk.Items[i]).IsChecked = false;
                }
            }
            else
            {                     
                 ((ExComboBoxDataItem)cbLoai_kk.Items[0]).IsChecked = false;                  
             }            
        }

      private void txtma_tc_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
          if (e.Key==System.Windows.Input.Key.F11)
	      {
              // The current codes are passed in so the dialog can pre-check them. The text is then
              // replaced by the list rebuilt when the dialog closes, and it is empty if nothing
              // was checked.
              FrmMATCTHUE frmMATCTHUE = new FrmMATCTHUE(txtma_tc.Text.Trim().ToString());              
              frmMATCTHUE.ShowDialog();
              txtma_tc.Text = frmMATCTHUE.strMatc;	
	      }
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box is reset to "0".
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
            txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        /// <summary>
        /// Returns silently, leaving the date boxes unchanged, if any box is invalid, a month is
        /// outside 1 to 12, the year is below 1900, or NgayTC throws. For example, year 2024 with
        /// months 1 and 3 uses StartOfPeriod(2024,1) and EndOfPeriod(2024,3).
        /// </summary>
        private void DateChanged()
        {
            if
               (!txtPeriod1.IsValueValid || !txtPeriod2.IsValueValid || !txtYear2.IsValueValid) return;

            Int32 m1 = Convert.ToInt32(txtPeriod1.Value);
            Int32 y = Convert.ToInt32(txtYear2.Value);
            Int32 m2 = Convert.ToInt32(txtPeriod2.Value);

            if (m1 <= 0 || m1 > 12) return;
            if (m2 <= 0 || m2 > 12) return;
            if (y < 1900) return;
            try
            {
                this._ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(y, m1);
                this._ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(y, m2);
            }
            catch (Exception)
            {
                return;
            }
            // The ngay_lct pair is overwritten with the same dates as the ngay_ct pair, replacing
            // any earlier manual entry.
            this.txtNgay_ct1.Value = _ngay_ct1;
            this.txtNgay_lct1.Value = _ngay_ct1;
            this.txtNgay_ct2.Value = _ngay_ct2;
            this.txtNgay_lct2.Value = _ngay_ct2;
        }

    }

}
