/*
 * A modal prompt that asks for the unit code before the asset list opens. On load it fills the
 * code from StartUp.M_MA_DVCS, looks it up, and shows the unit name from ten_dvcs when M_LAN is
 * "V" or from ten_dvcs2 otherwise. OK writes the trimmed code back to StartUp.M_MA_DVCS and only
 * hides the window, leaving isClose false so StartUp.Run carries on. Cancel or closing the window
 * sets isClose, which makes Run stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using JalroTra;
using Sysfunc = LorlaNor.SysFunc;
using StartupBase = JalroTra.StartupBase;

namespace GALMEVAN
{
    public partial class StartFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Read by StartUp.Run after ShowDialog returns. True means the user cancelled or closed
        /// the prompt, so no browse is opened.
        /// </summary>
        public bool isClose = false;

        public StartFrm()
        {
            InitializeComponent();
            
            if(StartUp.Menu_type != "KBTS")
                ContextHelp.SetHelpId(this, "GALMEVAN_Loc_TDTS");
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaDonVi.Text = StartUp.M_MA_DVCS;
            txtMaDonVi.SearchInit();
            if (txtMaDonVi.RowResult != null)
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }

            // Focus is set later, at Background priority, once loading has finished. If the code
            // box cannot take focus, the OK button gets it instead.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (txtMaDonVi.CanFocus())
                    txtMaDonVi.IsFocus = true;
                else
                    cf.pnlButton.btnOk.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.M_MA_DVCS = txtMaDonVi.Text.Trim();

            // Hide rather than Close keeps Form_Closed from running, so isClose stays false and
            // the process is not shut down.
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;

            Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;

            // A closed prompt in standalone mode ends the application. Under ZalnoVel the host
            // stays up.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        #region Form Event

        private void txtMaDonVi_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // If the typed code has no lookup match, the name label is cleared instead of showing
            // a stale name.
            if (txtMaDonVi.RowResult == null)
                lblTenDonVi.Text = "";
            else
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
        }

        #endregion
    }
}
