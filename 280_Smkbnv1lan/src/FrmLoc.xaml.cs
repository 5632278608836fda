/*
 * A filter dialog that fills the report date, user and unit fields from StartUp's static values
 * and shows the description of each lookup. On OK it checks the date, writes the three values back
 * to StartUp and closes the dialog with DialogResult true. The label handlers also run once on
 * load, so the descriptions match the values filled in from StartUp.
 */
using System;
using System.Security.Policy;
using System.Windows;
using DalnoLio;
using SmDefine;
using SysLib;
using Infragistics.Windows.Editors;
using System.Windows.Input;

namespace Smkbnv1lan
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            txtNgay_bc.Value = StartUp.Ngay_bc;
            txtUser.Text = StartUp.Ma_nsd;
            txtMa_dvcs.Text = StartUp.Ma_dvcs;
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_bc.Focus();
            txtUser.SearchInit();
            // The handlers are called with null arguments right after SearchInit, so the labels
            // show the initial values before the user moves focus.
            txtUser_PreviewLostFocus(null, null);
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_LostFocus(null, null);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_bc.IsValueValid)
            {
                ExMessageBox.Show(500,"Nhắc việc từ ngày không hợp lệ!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_bc.Focus();
                txtNgay_bc.SelectAll();
            }
            else
            {
                // An empty date is stored as DBNull instead of a date, so StartUp.Ngay_bc is
                // either a date or DBNull.Value.
                if (txtNgay_bc.Value == null || txtNgay_bc.Value == DBNull.Value) StartUp.Ngay_bc = DBNull.Value;
                else StartUp.Ngay_bc = txtNgay_bc.dValue;

                StartUp.Ma_dvcs = txtMa_dvcs.Text.Trim();
                StartUp.Ma_nsd = txtUser.Text.Trim();

                // Setting DialogResult closes the dialog. On an invalid date it is left unset, so
                // the dialog stays open with the date selected.
                DialogResult = true;
            }
        }

        private void txtMa_dvcs_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenDVCS.Text = "";
            // The language flag "V" reads the ten_dvcs column; any other value reads ten_dvcs2.
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (txtMa_dvcs.RowResult != null) lblTenDVCS.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
            }
            else
            {
                if (txtMa_dvcs.RowResult != null) lblTenDVCS.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtUser_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbUserDes.Text = "";
            if (txtUser.RowResult != null) lbUserDes.Text = txtUser.RowResult["comment"].ToString();
        }
    }
}
