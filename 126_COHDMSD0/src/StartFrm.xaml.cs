/*
 * Lets the user confirm a start date and a unit code before the browse opens, reading both from
 * StartUp's static fields and writing them back on OK. OK only hides the window, so the modal call
 * in StartUp returns with isClose still false, while Cancel or closing the window sets isClose to
 * true, which StartUp reads to stop. The unit label comes from the lookup row, using ten_dvcs when
 * the language is "V" and ten_dvcs2 otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using LorlaNor;
using SmDefine;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using System.Windows.Controls.Primitives;

namespace COHDMSD0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : DalnoLio.Form
    {
        /// <summary>
        /// Read by StartUp after ShowDialog returns; true means the user left without confirming.
        /// </summary>
        public bool isClose = false;

        public StartFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The System call when control on Winform is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Load Icon
            SysFunc.LoadIcon(this);
            //Bind the system object to sysobj element in xaml file (Must have).
            this.BindingSysObj = DalnoLio.StartupBase.SysObj;

            txtNgayKy1.Value = StartUp.M_NGAY_KY1;
            txtMaDonVi.Text = StartUp.M_MA_DVCS;
            // SearchInit resolves the preset code so RowResult is ready; if no row matches, the
            // label keeps its current text.
            txtMaDonVi.SearchInit();
            if (txtMaDonVi.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
            txtNgayKy1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A value that is not a DateTime, such as an empty editor, leaves the previous date in
            // place.
            if (txtNgayKy1.Value is DateTime) StartUp.M_NGAY_KY1 = (DateTime)txtNgayKy1.Value;
            StartUp.M_MA_DVCS = txtMaDonVi.Text.Trim();
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        /// <summary>
        /// Outside the ZalnoVel host, closing this window ends the application.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        private void txtMaDonVi_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the name when the typed code matches no row, so an old name is not left
            // beside a new code.
            if (txtMaDonVi.RowResult == null)
                lblTenDonVi.Text = "";
            else
            {
                if (StartupBase.M_LAN.Equals("V")) lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
        }
    }
}
