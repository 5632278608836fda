/*
 * Period-selection dialog. The constructor copies defaults from StartUp's static fields and the
 * system object into the text boxes. Confirming validates the period, the year, the opening-date
 * bound, the lock date and the account code, in that order, and stores the period's first and last
 * days in StartUp.Ngay_ct1 and Ngay_ct2. The lookup boxes' focus handlers show the matching name,
 * taking the column ending in 2 unless the language flag is "V". DateChanged writes those same
 * StartUp fields while the user edits, so they can change even if the dialog is cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ingiaxlcl
{
    public partial class FormLoc
    {

        /// <summary>
        /// Set to true only after every check in ConfirmGridView_OnOk passes. The form is hidden
        /// rather than closed, so this value can still be read afterwards.
        /// </summary>
        public bool bResult = false;
        public FormLoc()
        {
            InitializeComponent();
            txtMa_ct_ap_gia.Text = StartUp.M_AP_PX_CT;
            txtAppx.Text = StartUp.M_AP_PX;
            txtTk_cl_vt.Text = StartUp.M_TK_CL_VT;
            txtMa_dvcs.Text = DalnoLio.StartupBase.SysObj.M_ma_dvcs;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int nPeriod = 0;
            int nYear = 0;
            // If parsing fails, TryParse leaves 0, so a non-numeric period falls into the 1 to 12
            // range check below.
            int.TryParse(txtPeriod1.nValue.ToString(), out nPeriod);
            int.TryParse(txtYear1.nValue.ToString(), out nYear);
            if ((nPeriod < 1) || (nPeriod > 12))
            {
                DalnoLio.ExMessageBox.Show(1505, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if ((nPeriod < 1) || (nPeriod > 12)) txtPeriod1.Focus();
                return;
            }
            try
            {
                // Any exception while computing the period bounds, for example from an unusable
                // year, is reported as an invalid period.
                StartUp.Ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nYear, nPeriod);
                StartUp.Ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nYear, nPeriod);
            }
            catch (Exception)
            {
                DalnoLio.ExMessageBox.Show(1520, "Kỳ số liệu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }

            // The period may not begin before the start date derived from M_ngay_ct0.
            if (StartUp.Ngay_ct1 < LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct0)) {
                DalnoLio.ExMessageBox.Show(1525, "Kỳ số liệu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }

            // A period starting before the lock date M_ngay_ks is rejected, because that data is
            // already closed.
            if (StartUp.Ngay_ct1 < StartUp.M_ngay_ks)
            {
                DalnoLio.ExMessageBox.Show(1530, "Số liệu đã khóa sổ không thực hiện!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }

            // Re-runs the lookup so CheckLostFocus judges the current text and not an earlier
            // result.
            txtTk_cl_vt.SearchInit();
            if (!txtTk_cl_vt.CheckLostFocus())
            {
                DalnoLio.ExMessageBox.Show(5075, "Tài khoản ngầm định hạch toán chênh lệch giá tồn kho không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_cl_vt.IsFocus = true;
                return;
            }

            bResult = true;
            Hide();
        }

        private void FrmFormLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // No focus event has fired yet at load, so the handler is called directly to fill the
            // unit name. It ignores its event args, so null is passed.
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_LostFocus(txtMa_dvcs, null);
            
            txtYear1.Focus();
            // Shows the date range for whatever year and period the form starts with.
            DateChanged();
        }

        private void txtMa_kho_LostFocus(object sender, RoutedEventArgs e) {
            var txt = sender as DalnoLio.AutoCompleteTextBox;
            if (txt.RowResult == null) {
                txtTen_kho.Text = "";
                return;
            }

            try {
                txtTen_kho.Text =  (DalnoLio.StartupBase.M_LAN.Equals("V")) ? txt.RowResult["ten_kho"].ToString() : txt.RowResult["ten_kho2"].ToString();
            }
            catch (Exception ex){
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }
        /// <summary>
        /// Unlike the OK check, this also requires a year of at least 1900. It returns silently on
        /// bad input or a calculation error and leaves the label unchanged.
        /// </summary>
        private void DateChanged()
        {
            int nYear = (int)txtYear1.nValue;
            int nPeriod = (int)txtPeriod1.nValue;

            if (nPeriod <= 0 || nPeriod > 12 || nYear < 1900)
                return;

            try
            {
                StartUp.Ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nYear, nPeriod);
                StartUp.Ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nYear, nPeriod);
            }
            catch
            {
                return;
            }
            // Substring(0, 10) keeps the first ten characters of the culture's full date-time
            // text. That is the date part only for formats whose date is ten characters long, such
            // as dd/MM/yyyy.
            lblNgay_ct1.Text = StartUp.Ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10) + " -> "
                             + StartUp.Ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
        }
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as DalnoLio.NumericTextBox).SelectAll();
        }

        /// <summary>
        /// An empty value is replaced with the first character of the input mask, so the field
        /// never stays blank.
        /// </summary>
        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as DalnoLio.MaskedTextBox;
            if (txt.Text.Trim() == "")
                txt.Text = txt.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as DalnoLio.MaskedTextBox;
            if (txt.Text.Trim() == "")
                txt.Text = txt.InputMask.Substring(0, 1);
        }

        /// <summary>
        /// If the row lacks the chosen name column, the exception is only written to debug output
        /// and the label keeps its old text.
        /// </summary>
        private void txtTk_cl_vt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as DalnoLio.AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_tk_cl.Text = "";
                return;
            }

            try
            {
                txtTen_tk_cl.Text = (DalnoLio.StartupBase.M_LAN.Equals("V")) ? txt.RowResult["ten_tk"].ToString() : txt.RowResult["ten_tk2"].ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as DalnoLio.AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
                return;
            }

            try
            {
                txtTen_dvcs.Text = (DalnoLio.StartupBase.M_LAN.Equals("V")) ? txt.RowResult["ten_dvcs"].ToString() : txt.RowResult["ten_dvcs2"].ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }     

    }
}
