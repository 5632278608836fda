/*
 * Parameter dialog that collects a year, a period from 1 to 12 and an optional ma_px pattern. It
 * hands results back through StartUp's static StartDate, EndDate and filter fields and its own
 * isClose flag. OK validates, writes the fields and hides the window, while Cancel or any close
 * sets isClose. A label shows the chosen period's date range, and leaving the ma_px box shows its
 * name.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;//ErrorBase, StartupBase, ExMessageBox
using LorlaNor;//SysFunc
using SmErrorLib;//ErrorLog
using System.Data.SqlClient;//SqlCommand
using System.Diagnostics;
using System.Windows.Controls;

namespace COSXLT.COAP_GT
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : JalroTra.Form
    {
        /// <summary>
        /// StartUp.Run reads this after ShowDialog returns; true means the run is cancelled.
        /// </summary>
        public bool isClose = false;
        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;

            // The period defaults to system variable M_THANG1 and the year to the current calendar
            // year.
            txtKy.Value = StartupBase.SysObj.GetSysVar("M_THANG1");
            txtNam.Value = DateTime.Now.Date.Year;

            txtNam.IsFocus = true;
        }



        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DateTime dt_M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            // The year may not be earlier than the year of system date M_NGAY_KY1.
            if (txtNam.nValue < NgayTC.GetYearOfDate(dt_M_NGAY_KY1))
            {
                ExMessageBox.Show(2710, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!",
                        "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                txtNam.SelectAll();
                return;
            }
            else if (string.IsNullOrEmpty(txtKy.Text.Trim()) || txtKy.Text.Trim().Equals("0") || txtKy.nValue < 1 || txtKy.nValue > 12)
            {
                // Rejects a blank, zero or out-of-range period, for example 13, before any date is
                // computed.
                ExMessageBox.Show(3395, StartupBase.SysObj, "Kỳ từ 1 đến 12!",
                        "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            }

            StartUp.StartDate = NgayTC.StartOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            StartUp.EndDate = NgayTC.EndOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            
            // Single quotes are doubled, so A'B becomes " ma_px LIKE 'A''B'", and wildcards typed
            // by the user pass through to LIKE. If the box is blank, the filter keeps its earlier
            // value, initially " 1 = 1 ".
            if (!string.IsNullOrEmpty(txtMa_px.Text.Trim()))
                StartUp.filter = " ma_px LIKE '" + txtMa_px.Text.Trim().Replace("'", "''") + "'";
            
            // Hides instead of closing, so Form_Closed does not run and isClose stays false, which
            // StartUp.Run takes as confirmation.
            Hide();
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Close then triggers Form_Closed, which sets the flag again.
            isClose = true;
            Close();
        }

        /// <summary>
        /// Any close, including the window's own close button, counts as cancel; shutdown is left
        /// to the host when running inside ZalnoVel.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }



        private void txtNamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // An out-of-range period clears the label. A year outside 1900–2079 leaves the
                // label unchanged, and non-numeric text throws in Convert and is logged.
                if (txtKy.nValue < 1 || txtKy.nValue > 12)
                    lbTu_Den.Text = "";
                else if (!string.IsNullOrEmpty(txtNam.Text) && !string.IsNullOrEmpty(txtKy.Text)
                    && Convert.ToInt32(txtNam.Text.Trim()) >= 1900 && Convert.ToInt32(txtNam.Text.Trim()) <= 2079
                    && Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                    lbTu_Den.Text = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString()
                        + " -> " + NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }



        private void AutoCompleteTextBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Without a row picked in the autocomplete box, the name label is cleared. Otherwise
            // option M_LAN "V" selects ten_px and any other value selects ten_px2.
            if (txtMa_px.RowResult != null)
            {
                if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
                    lbten_px.Text = txtMa_px.RowResult["ten_px"].ToString();
                else
                    lbten_px.Text = txtMa_px.RowResult["ten_px2"].ToString();
            }
            else
                lbten_px.Text = "";
        }
    }
}
