/*
 * Collects the filter for the opening-balance list: an account prefix, a unit code and the year of
 * StartUp.M_NGAY_KY1, each code shown with its name in the current language. OK builds
 * StartUp.preFilter as a SQL WHERE fragment and hides the window so StartUp.Run can read it.
 * Cancel and Escape close the window instead, and closing shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Arbpsd0.Properties;
using SmErrorLib;
using SmReport4;
using DalnoLio;
using LorlaNor;

using System.Data.SqlClient;

namespace Arbpsd0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
        }

        #region override func
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();

            txtMa_dvcs.SearchInit();

            // Shows ten_dvcs when the M_LAN option is "V" and ten_dvcs2 otherwise; the label is
            // empty when no unit row was found.
            tblTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult[@"ten_dvcs"].ToString() : txtMa_dvcs.RowResult[@"ten_dvcs2"].ToString();

            txtTk.SearchInit();
            // Calls the lost-focus handler directly so the account name label is filled for a
            // preloaded account.
            txtTk_LostFocus(txtTk, null);

            // Focus is set at Background priority, after loading and layout work queued at higher
            // priorities has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtTk.SetFocus();
            }), DispatcherPriority.Background);
        }
        #endregion

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    tblTenTk.Text = txtTk.RowResult["ten_tk"].ToString();
                else
                    tblTenTk.Text = txtTk.RowResult["ten_tk2"].ToString();
            }
            else
                tblTenTk.Text = "";

           
        }

       
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Each OK rebuilds the filter from " 1=1 " so every later condition can start with
            // AND. Example: account 131 and unit A1 give " 1=1  AND tk like '131%' and nam =<year>
            // and ma_dvcs = 'A1'". Single quotes in the input are doubled.
            StartUp.preFilter = " 1=1 ";

            if (!txtTk.Text.Equals(""))
                StartUp.preFilter = StartUp.preFilter + " AND tk like '" + txtTk.Text.Trim().Replace("'", "''") + "%'";

            StartUp.preFilter = StartUp.preFilter + " and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
            
            if (!String.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
                StartUp.preFilter = StartUp.preFilter + " and ma_dvcs = '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "'";

            StartUp._tk = txtTk.Text;
            // Uses Hide rather than Close so Form_Closed does not shut the application down, and
            // StartUp.Run can still read txtMa_dvcs.
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape adds a date0 condition to whatever preFilter already holds before it
                // closes the window.
                StartUp.preFilter = StartUp.preFilter + " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString(); ;
                Close();
            }
        }
        private void Form_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null)
                tblTen_dvcs.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    tblTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString().Trim();
                else
                    tblTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString().Trim();
            }
        }
    }
}
