/*
 * Collects nam, ky and ma_px for StartUp.Run in a modal dialog, with txtNam defaulting to the
 * current year and txtKy to the current month. OK validates both numbers, copies the three values
 * into StartUp's static fields and hides the form. Run reads that hidden state as confirmation.
 * Cancel, Escape or any other close raises Form_Closed, which shuts down the application. Leaving
 * txtKy shows the period's start and end dates in lblKyDes.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using JalroTra;

namespace COSXLT.COBTKCGT
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm 
    {
        public static bool flag = false;
        public StartFrm() 
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;

            // txtNam must be filled before txtKy_LostFocus runs below, because that handler
            // int.Parses txtNam and would throw on empty text.
            txtNam.Value = DateTime.Now.Year;
            txtNam.Focus();
            txtMa_px.SearchInit();
            // Calling the handlers with null arguments at load fills lbTenPx and lblKyDes for the
            // initial values without waiting for a focus change.
            txtMa_px_PreviewLostFocus(null,null);

            txtKy_LostFocus(null, null);
        }
        
        /// <summary>
        /// The form is hidden rather than closed because closing raises Form_Closed and ends the
        /// application, while Run checks for Hidden visibility to know OK was chosen.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValidNam_Ky())
            {
                // CheckValidNam_Ky has already int.Parsed the same text, so non-numeric input
                // throws there before reaching these parses.
                COBTKCGT.StartUp.nam = decimal.Parse(txtNam.Text.Trim());
                COBTKCGT.StartUp.ky = decimal.Parse(txtKy.Text.Trim());
                COBTKCGT.StartUp.ma_px = txtMa_px.Text.Trim();
                this.Hide();
            }
            
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Form_Closed(object sender, EventArgs e)
        {
            EscToClose = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// An empty ky becomes the current month. A ky outside 1..12 leaves lblKyDes showing its
        /// previous text.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }

            // int.Parse throws FormatException on non-numeric text, and no handler here catches
            // it.
            int start_nam = int.Parse(this.txtNam.Text.Trim().ToString());
            int start_ky = int.Parse(txtKy.Text.Trim().ToString());

            if (start_ky > 0 && start_ky < 13)
            {
                DateTime t_ngay = LorlaNor.NgayTC.StartOfPeriod(start_nam, start_ky);
                DateTime d_ngay = LorlaNor.NgayTC.EndOfPeriod(start_nam, start_ky);

                lblKyDes.Text = string.Format("{0} -> {1}", t_ngay.ToShortDateString(), d_ngay.ToShortDateString());
            }
        }

        /// <summary>
        /// The year is checked before ky, so only the first failing rule is reported and focused.
        /// For example, if M_NGAY_KY1 falls in 2020, nam 2019 fails here even when ky is valid.
        /// </summary>
        public bool CheckValidNam_Ky()
        {
            int start_nam = int.Parse(this.txtNam.Text.Trim().ToString());
            int start_ky = int.Parse(txtKy.Text.Trim().ToString());

            // Kiem tra so lieu nam
            DateTime M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            if (start_nam < LorlaNor.NgayTC.GetYearOfDate(M_NGAY_KY1))
            {
                ExMessageBox.Show(2745, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNam.Focus();
                return false;
            }

            // Kiem tra so lieu ky
            if (start_ky < 1 || start_ky > 12)
            {
                ExMessageBox.Show(2750, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Focus();
                return false;
            }

            return true;
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtKy.SelectAll();
        }

        private void txtNam_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the form, which goes through Form_Closed and shuts down the
            // application.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtNam.SelectAll();
        }

        private void txtMa_px_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // With M_LAN set to "V" the name comes from column ten_px, otherwise from ten_px2.
            // Without a selected row the label is cleared.
            if (txtMa_px.RowResult == null) lbTenPx.Text = ""; else lbTenPx.Text = txtMa_px.RowResult[StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "ten_px" : "ten_px2"].ToString().Trim();
            
        }
    }
}
