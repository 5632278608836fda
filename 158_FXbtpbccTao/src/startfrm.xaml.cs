/*
 * Filter form that asks for year, from-period, to-period and unit code before the main work runs.
 * On OK it validates these and copies them into static StartUp fields, then only hides itself so
 * the startup sequence can go on. Closing it any other way shuts the application down. The period
 * labels show the start of the from-period and the end of the to-period. The unit label shows
 * ten_dvcs or ten_dvcs2, depending on the language option.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using SmReport;
using LorlaNor;
namespace FXbtpbcc_Tao
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public static bool flag;
        public StartFrm()
        {
            InitializeComponent();
            // The unit code defaults to the system object's current unit.
            this.txtMDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
        }
        #region Control events handle   
        /// <summary>
        /// Tự động load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Year defaults to the current year.
            txtNam.Value = DateTime.Now.Year;
            txtNam.Focus();
            // Called directly with null event args to fill a default period and the date labels;
            // the handler reads only its sender.
            this.txtKy_LostFocus(this.txtKy, null);
            txtMDVCS.SearchInit();
            if (this.txtMDVCS.RowResult != null)
            {
                // Language "V" selects ten_dvcs; any other value selects ten_dvcs2.
                this.lblTen_dvcs.Text = StartupBase.M_LAN == "V" ? this.txtMDVCS.RowResult["ten_dvcs"].ToString() : this.txtMDVCS.RowResult["ten_dvcs2"].ToString();
            }
        }
        /// <summary>
        /// Sự kiện click ok
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValidNam_Ky())
            {
                // Parsed as decimal into the shared StartUp fields, which the number dialog casts
                // back to int for its period end.
                StartUp.nam = decimal.Parse(this.txtNam.Text.Trim());
                StartUp.ky = decimal.Parse(this.txtKy.Text.Trim());
                StartUp.ky2 = decimal.Parse(this.txtKy2.Text.Trim());
                StartUp.Ma_dvcs = this.txtMDVCS.Text.Trim();
                // Hide rather than Close, because Close raises Form_Closed, which ends the whole
                // application.
                this.Hide();
            }
        }

        /// <summary>
        /// Sự kiện click cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Any close, whether Cancel, Esc or the window button, shuts the application down.
            this.EscToClose = true;
            Application.Current.Shutdown();
        }
        #endregion
        #region event function
        /// <summary>
        /// kiem tra thang
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // Works on whichever numeric box raised the event; Form_Loaded passes txtKy.
            NumericTextBox numTxt = sender as JalroTra.NumericTextBox;
            if (string.IsNullOrEmpty(numTxt.Text.Trim().ToString()))
            {
                // An empty period defaults to the current month.
                numTxt.Text = DateTime.Now.Month.ToString();
            }
            // Labels are refreshed only for periods 1 to 12.
            if (int.Parse(numTxt.Text.Trim()) > 0 && int.Parse(numTxt.Text.Trim()) < 13)
            {
                try
                {
                    // Both labels are always recomputed from txtKy and txtKy2 together, whichever
                    // box lost focus. Parse or date errors are swallowed and leave the labels
                    // unchanged.
                    this.lblKyDes.Text = string.Format("{0}", NgayTC.EndOfPeriod(Convert.ToInt32(this.txtNam.Text.Trim()), Convert.ToInt32(this.txtKy2.Text.Trim())).ToShortDateString());
                    this.lblKyFrom.Text = string.Format("{0}", NgayTC.StartOfPeriod(Convert.ToInt32(this.txtNam.Text.Trim()), Convert.ToInt32(this.txtKy.Text.Trim())).ToShortDateString());
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Kiểm tra hợp lệ năm kỳ
        /// </summary>
        /// <returns></returns>
        public bool CheckValidNam_Ky()
        {
            // int.Parse throws on empty or non-numeric year or period text.
            int nam = int.Parse(this.txtNam.Text.Trim().ToString());
            int ky = int.Parse(this.txtKy.Text.Trim().ToString());
            int ky2 = int.Parse(this.txtKy2.Text.Trim().ToString());

            DateTime dt = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            // Checks run in this order and stop at the first failure, focusing the offending
            // control.
            if (ky < 1 || ky > 12)
            {
                ExMessageBox.Show(1610, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Focus();
                return false;
            }
            if (ky2 < 1 || ky2 > 12)
            {
                ExMessageBox.Show(1610, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy2.Focus();
                return false;
            }
            // The from-period must not come after the to-period; equal periods are allowed.
            if (ky > ky2)
            {
                ExMessageBox.Show(1789, StartupBase.SysObj, "Từ kỳ đến kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Focus();
                return false;
            }
            // The locked-books test uses the end of the from-period only. If that end is on or
            // before M_NGAY_DONG_SO, the selection is rejected even when the to-period is later.
            DateTime dt_EndDate = NgayTC.EndOfPeriod(nam, ky);
            if (dt_EndDate <= StartUp.M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1606, StartupBase.SysObj, "Số liệu đã khóa sổ, không thể kết chuyển được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Focus();
                return false;
            }
            // The unit code is checked last, only after the periods pass.
            if (txtMDVCS.CheckLostFocus() == false)
            {
                ExMessageBox.Show(166, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMDVCS.IsFocus = true;
                return false;
            }
            return true;
        }
        #endregion


        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same select-all behaviour for the year.
            this.txtNam.SelectAll();
        }
        #region Methods
        /// <summary>
        /// Re-resolves the unit code on every focus loss. The label shows the matching name, or is
        /// cleared when no row is found; the language comes from GetOption("M_LAN").
        /// </summary>
        private void txtdvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            txtMDVCS.SearchInit();
            if (txtMDVCS.RowResult != null)
            {
                this.lblTen_dvcs.Text = StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMDVCS.RowResult["ten_dvcs"].ToString() : txtMDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else
            {
                this.lblTen_dvcs.Text = "";
            }

        }
        #endregion
    }
}
