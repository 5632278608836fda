/*
 * Filter dialog that StartUp.Run shows before the browse. It offers M_NGAY_KY1 and the ma_dvcs and
 * tk codes, each code with a name label, and passes the choice back through StartUp's static
 * fields. OK copies both codes into StartUp and hides the form. Cancel or any close sets isClose,
 * which Run checks to stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace BELDELOR
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    
    public partial class StartFrm : SmReport.FormFilter
    {
        #region Private Variable
        /// <summary>
        /// Read by Run after ShowDialog; it stays false only when the form is left through OK.
        /// </summary>
        public Boolean isClose = false;
        #endregion

        #region Init
        public StartFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Seeds the boxes from values Run has already loaded, then calls the lost-focus handler
        /// directly so the name labels are filled before the user leaves a box.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            this.txtNgayKy1.Value = StartUp.M_NGAY_KY1;
            this.txtMaDonVi.Text = StartUp.M_MA_DVCS;
            this.txtMaDonVi.SearchInit();
            this.AutoCompleteTextBox_LostFocus(txtMaDonVi, null);
            this.txtTK.SearchInit();
            this.AutoCompleteTextBox_LostFocus(txtTK, null);
            this.txtTK.IsFocus = true;
        }

        #endregion

        #region Control

        private void AutoCompleteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.AutoCompleteTextBox _myControl = sender as JalroTra.AutoCompleteTextBox;
            // Both code boxes share this handler, and the control's Name picks the label. With
            // M_LAN "V" the first name column is shown, otherwise the second.
            switch (_myControl.Name)
            {
                case "txtMaDonVi":
                    // No matched row, as for an empty or unknown code, clears the label instead of
                    // keeping an old name.
                    if (_myControl.RowResult == null)
                    {
                        this.lblTenDonVi.Text = "";
                        return;
                    }
                    if (JalroTra.StartupBase.M_LAN == "V")
                        this.lblTenDonVi.Text = _myControl.RowResult["ten_dvcs"].ToString();
                    else this.lblTenDonVi.Text = _myControl.RowResult["ten_dvcs2"].ToString();
                    break;

                case "txtTK":
                    if (_myControl.RowResult == null)
                    {
                        this.lblTenTK.Text = "";
                        return;
                    }
                    if (JalroTra.StartupBase.M_LAN == "V")
                        this.lblTenTK.Text = _myControl.RowResult["ten_tk"].ToString();
                    else this.lblTenTK.Text = _myControl.RowResult["ten_tk2"].ToString();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides rather than closes, so Closed does not run and isClose stays false, letting Run
        /// continue with the codes written here.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.M_MA_DVCS = txtMaDonVi.Text.Trim();
            StartUp.m_tk = txtTK.Text.Trim();
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.isClose = true;
            this.Close();
        }

        /// <summary>
        /// Closed also fires when the window's own close button is used, so any exit other than OK
        /// stops Run. The application shuts down only when not hosted by ZalnoVel.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            this.isClose = true;
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
        }
        #endregion

    }
}
