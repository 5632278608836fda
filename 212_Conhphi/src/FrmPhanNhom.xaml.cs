/*
 * Modal picker for a group code. txtNhPhi looks up groups from the list the caller chose, and
 * leaving that field shows the chosen group's name. IsNhan records whether OK closed the window,
 * and callers read it together with txtNhPhi.RowResult after ShowDialog returns.
 */
using System;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;

namespace Conhphi
{
    public partial class FrmPhanNhom : FormList
    {
        #region "Contructor"
        public FrmPhanNhom()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }
        #endregion

        #region "Declaration"

        /// <summary>
        /// Only OK sets this to true; it stays false after Cancel or when the window is closed any
        /// other way.
        /// </summary>
        public Boolean IsNhan = false;

        #endregion

        //===================== Event ===========================
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            this.BindingSysObj = StartupBase.SysObj;
            // Focus starts on the group field when the window loads.
            txtNhPhi.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            IsNhan = true;
            this.Close();
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsNhan = false;
            this.Close();
        }

        //===================== Display TenNH ==================//
        private void txtNhPhi_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtNhPhi != null)
            {
                if (txtNhPhi.RowResult != null)
                {
                    // M_LAN equal to "V" selects the ten_nh column, and any other value shows
                    // ten_nh2.
                    if (StartupBase.M_LAN.Equals("V"))
                        tblTen_nh.Text = txtNhPhi.RowResult["ten_nh"].ToString();
                    else
                        tblTen_nh.Text = txtNhPhi.RowResult["ten_nh2"].ToString();
                }
            }
        }
    }
}
