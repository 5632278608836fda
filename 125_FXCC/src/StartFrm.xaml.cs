/*
 * Filter dialog that asks for a unit code, prefilled from StartUp.M_MA_DVCS, and shows the unit's
 * name next to it. Ok stores the trimmed code back into StartUp.M_MA_DVCS and only hides the
 * window. Cancel or any close sets isClose, which tells the caller the user backed out.
 */
using System;
using System.Windows;
using SmReport;
using JalroTra;
using System.Windows.Input;
using System.Diagnostics;

namespace FXCC
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        /// <summary>
        /// Stays false only when the dialog leaves through Ok, which hides the window without
        /// closing it.
        /// </summary>
        public bool isClose = false;
        public StartFrm()
        {
            InitializeComponent();
            // The help id is attached only when Menu_type is not "KBCC".
            if (StartUp.Menu_type != "KBCC") ContextHelp.SetHelpId(this, "FXCC_loc_TDCC");
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaDonVi.Text = StartUp.M_MA_DVCS;
            txtMaDonVi.SearchInit();
            // When the prefilled code finds no row, the name label is left as it was. The blur
            // handler below clears it instead.
            if (txtMaDonVi.RowResult != null)
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }

            // Deferred to Background priority so focus is set after loading. Focus goes to the
            // code box when it can take it, otherwise to Ok.
            Dispatcher.BeginInvoke(new Action(() =>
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
            // Hide keeps the window and isClose unchanged, so the caller can tell Ok apart from
            // Cancel.
            this.Hide();
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Set here too, so closing from the title bar counts the same as Cancel.
            isClose = true;
            // Outside the ZalnoVel host, closing this dialog ends the whole application.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        private void txtMaDonVi_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same column choice as at load: "V" in M_LAN selects ten_dvcs, anything else
            // ten_dvcs2.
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
    }
}
