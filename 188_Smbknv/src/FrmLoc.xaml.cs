/*
 * Filter window for a report date, which defaults to today, and a unit code. OK hides the window
 * and has StartUp query with isFirstLoad; after StartUp's Ctrl+L handler sets it false, OK
 * refreshes the grid instead of opening a new browse window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using SmErrorLib;

namespace Smbknv
{
    public partial class FrmLoc : SmReport4.FormFilter
    {
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            txtNgay_bc.Value = DateTime.Today; 
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_bc.Focus();
            txtMa_dvcs_LostFocus(null, null);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hidden rather than closed, so the same instance and its values can be shown
                // again from the browse window.
                Hide();
               
                StartUp.QueryData(isFirstLoad);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the unit name for the picked code: ten_dvcs when the language is "V", otherwise
        /// ten_dvcs2, and blank when nothing is picked.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenDVCS.Text = "";
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (txtMa_dvcs.RowResult != null)
                    lblTenDVCS.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
            }
            else
            {
                if (txtMa_dvcs.RowResult != null)
                    lblTenDVCS.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

    }
}
