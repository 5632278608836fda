/*
 * Filter dialog shown by StartUp.Run before the list opens. On load it binds the shared system
 * object, seeds the start date from StartUp.M_NGAY_KY1 and fills the unit name for the current
 * unit code. OK writes the trimmed unit code into StartUp.M_MA_DVCS and only hides the window, so
 * isClose stays false and Run goes on. Cancel or any real close sets isClose, which makes Run
 * return.
 */
using System;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using Sm;
using System.Windows.Resources;

namespace CAKULK0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Read by StartUp.Run once ShowDialog returns; true means the user did not confirm.
        /// </summary>
        public bool isClose = false;
        public StartFrm()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
            txtNgayKy1.Value = StartUp.M_NGAY_KY1;
            txtMaDonVi.SearchInit();
            // Calling the focus handler directly fills the unit name label for whatever code
            // SearchInit left in the box.
            AutoCompleteTextBox_LostFocus(txtMaDonVi, null);
            txtMaDonVi.IsFocus = true;
        }
        private void AutoCompleteTextBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox oASender = sender as AutoCompleteTextBox;
            // With no matching lookup row the name label is cleared, so a stale name never sits
            // beside an unknown code.
            if (oASender.RowResult == null)
            {
                switch (oASender.Name)
                {
                    case "txtMaDonVi":
                        lblTenDonVi.Text = "";
                        break;
                }
                return;
            }
            switch (oASender.Name)
            {
                case "txtMaDonVi":
                    // M_LAN "V" reads the ten_dvcs column; any other language reads ten_dvcs2.
                    if (StartupBase.M_LAN == "V")
                        lblTenDonVi.Text = oASender.RowResult["ten_dvcs"].ToString();
                    else
                        lblTenDonVi.Text = oASender.RowResult["ten_dvcs2"].ToString();
                    break;
            }
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.M_MA_DVCS = txtMaDonVi.Text.Trim();
            // Hide rather than Close, so Form_Closed does not run and isClose keeps its false
            // value.
            this.Hide();
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }
        /// <summary>
        /// Closing by any route other than OK counts as cancel. The application is shut down unless
        /// it runs inside the ZalnoVel host.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

    }
}
