/*
 * A filter window that collects a year, a from/to period and a unit code. The period labels show
 * the start date of the from-period and the end date of the to-period. On OK the values are
 * checked and written to the static fields on `StartUp`, and the window is hidden rather than
 * closed, because closing it shuts down the whole application.
 */
using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using SmReport;
using SysLib;

namespace FAbtpbts_Tao
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        static public bool flag = false;
        public StartFrm()
        {
            InitializeComponent();

            // The unit code starts from the system object's current unit.
            txtMDVCS.Text = this.BindingSysObj.M_ma_dvcs;

        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);

            this.BindingSysObj = StartupBase.SysObj;
            
            // Defaults the year to the current year, then calls the period handler directly with
            // null event data to fill the period and its date labels.
            txtNam.Value = DateTime.Now.Year;
            this.txtNam.Focus();
            txtKy_LostFocus(this.txtKy, null);

            this.txtMDVCS.SearchInit();
            if (this.txtMDVCS.RowResult != null)
            {
                this.lblTen_dvcs.Text = StartupBase.M_LAN == "V" ? this.txtMDVCS.RowResult["ten_dvcs"].ToString() : this.txtMDVCS.RowResult["ten_dvcs2"].ToString();
            }
        }
    
        /// <summary>
        /// Values are parsed only after `CheckValidNam_Ky` passes. `Hide` keeps the application
        /// running, while `Close` would trigger `Form_Closed` and shut it down.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValidNam_Ky())
            {
                StartUp.nam = decimal.Parse(this.txtNam.Text.Trim());
                StartUp.ky = decimal.Parse(this.txtKy.Text.Trim());
                StartUp.ky2 = decimal.Parse(this.txtKy2.Text.Trim());
                StartUp.Ma_dvcs = this.txtMDVCS.Text.Trim();
                this.Hide();
            }
        }
     
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Any close ends the application: Cancel, Escape in the year field, or the window closing.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            EscToClose = true;
         System.Windows.Application.Current.Shutdown();
           
        }
         
        /// <summary>
        /// An empty period becomes the current month. For 1 to 12 the labels are refreshed from
        /// both period boxes, whichever box raised the event. `int.Parse` runs outside the try, so
        /// non-numeric text throws, while errors inside the try are swallowed.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;

            if (String.IsNullOrEmpty(txt.Text.Trim().ToString()))
            {
                txt.Text = DateTime.Now.Month.ToString();
            }

          

            if (int.Parse(txt.Text.Trim()) > 0 && int.Parse(txt.Text.Trim()) < 13)
            {

                try
                {
                    lblKyDes.Text = string.Format("{0}", NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy2.Text.Trim())).ToShortDateString());
                    lblKyFrom.Text = string.Format("{0}", NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, which focuses the field concerned.
        /// Both periods must be 1 to 12, the from-period must not exceed the to-period, the
        /// from-period must end after the book-closing date, and the unit code must be valid.
        /// Example: from 3, to 2 is rejected as an invalid range. Non-numeric fields throw in
        /// `int.Parse`.
        /// </summary>
        public bool CheckValidNam_Ky()
        {
            int nam = int.Parse(txtNam.Text.Trim().ToString());
            int ky = int.Parse(txtKy.Text.Trim().ToString());
            int ky2 = int.Parse(txtKy2.Text.Trim().ToString());
            DateTime ngaydong = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            
            if (ky < 1 || ky > 12)
            {
                ExMessageBox.Show(1610, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }

            if (ky2 < 1 || ky2 > 12)
            {
                ExMessageBox.Show(1610, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy2.Focus();
                return false;
            }

            if (ky > ky2)
            {
                ExMessageBox.Show(1623, StartupBase.SysObj, "Từ kỳ đến kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }
           
            // Only the end of the from-period is compared with the closing date. For example, if
            // period 3 ends on or before `M_NGAY_DONG_SO`, the data counts as locked.
            DateTime end = NgayTC.EndOfPeriod(nam, ky);
            if (end <= StartUp.M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1606, StartupBase.SysObj, "Số liệu đã khóa sổ, không thể kết chuyển được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }


            if (!txtMDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(166, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMDVCS.IsFocus = true;
                return false;
            }
            return true;
        }
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtNam.SelectAll();
        }

        /// <summary>
        /// Refreshes the unit name whenever the field loses focus. Here the language comes from
        /// option `M_LAN`, while `Form_Loaded` uses `StartupBase.M_LAN`.
        /// </summary>
        private void txtdvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtMDVCS.SearchInit();
            lblTen_dvcs.Text = (txtMDVCS.RowResult == null) ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMDVCS.RowResult["ten_dvcs"].ToString() : txtMDVCS.RowResult["ten_dvcs2"].ToString());
        }
    }
}
