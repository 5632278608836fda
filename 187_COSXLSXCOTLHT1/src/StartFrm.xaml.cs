using System;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using LorlaNor;

namespace COSXLSX.COTLHT1
{
    /// <summary>
    /// Period dialog of the module (written for this build: no copy of it is in the tree). It asks
    /// for the period and year, checks them, and leaves them in StartUp.m_month, StartUp.m_year and
    /// StartUp.filterParameter (" @year = Y, @month = M", the arguments Run passes to the list
    /// procedure before @ma_dvcs). OK hides the window, so isClose stays false; Cancel or closing
    /// the window sets it.
    /// </summary>
    public partial class StartFrm : JalroTra.Form
    {
        public bool isClose = false;

        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;

            txtKy.Value = StartupBase.SysObj.GetSysVar("M_THANG1");
            txtNam.Value = DateTime.Now.Year;
            txtNam.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bool vie = StartupBase.M_LAN.Equals("V");
            // The year may not be earlier than the year of the opening period.
            if (txtNam.nValue < NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1))
            {
                ExMessageBox.Show(StartupBase.SysObj, vie ? "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!" : "Year must not be earlier than the opening period's year!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                txtNam.SelectAll();
                return;
            }
            if (txtKy.nValue < 1 || txtKy.nValue > 12)
            {
                ExMessageBox.Show(StartupBase.SysObj, vie ? "Kỳ từ 1 đến 12!" : "Period must be from 1 to 12!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                txtKy.SelectAll();
                return;
            }

            StartUp.m_year = ((int)txtNam.nValue).ToString();
            StartUp.m_month = ((int)txtKy.nValue).ToString();
            StartUp.filterParameter = " @year = " + StartUp.m_year + ", @month = " + StartUp.m_month;
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        /// <summary>
        /// Any close counts as cancel; outside the ZalnoVel host it also ends the application.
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

        /// <summary>
        /// Shows the dates of the chosen period beside it while period and year are valid.
        /// </summary>
        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (lbTu_Den == null || txtKy == null || txtNam == null)
                return;
            int ky = (int)txtKy.nValue, nam = (int)txtNam.nValue;
            if (ky < 1 || ky > 12 || nam < 1900 || nam > 2079)
                lbTu_Den.Text = "";
            else
                lbTu_Den.Text = NgayTC.StartOfPeriod(nam, ky).ToShortDateString() + " -> " + NgayTC.EndOfPeriod(nam, ky).ToShortDateString();
        }
    }
}
