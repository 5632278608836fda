/*
 * Modal picker for a target group. The txtNHTD lookup lists groups, leaving it shows the chosen
 * group's name by language, and OK or Cancel sets IsNhan and closes. The caller sets the lookup's
 * ListID before showing it and reads RowResult afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data.SqlClient;
using SmErrorLib;
using LordeVik;
using LorlaNor;

namespace COTDNHTD
{
    /// <summary>
    /// Interaction logic for FrmPhanNhom.xaml
    /// </summary>

    public partial class FrmPhanNhom : FormList
    {
        /// <summary>
        /// Stays false unless OK is pressed, so closing the window any other way counts as a
        /// cancel.
        /// </summary>
        public bool IsNhan = false;

        public FrmPhanNhom()
        {
            InitializeComponent();

            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        public FrmPhanNhom(int loai_nhom)
        {
            InitializeComponent();

            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);

        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            this.BindingSysObj = StartupBase.SysObj;
            txtNHTD.IsFocus = true;
            // The title comes from the CommandInfo entry "bar" or "bar2", chosen by language and
            // passed through Cat_Dau.
            this.FormPhanNhom.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.CommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString()).ToString();
        }

        private void txtNHTD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty lookup result clears the name label.
            if (txtNHTD.RowResult != null)
                tblTen_nh.Text = StartupBase.M_LAN.Equals("V") ? txtNHTD.RowResult["ten_nh"].ToString() : txtNHTD.RowResult["ten_nh2"].ToString();
            else tblTen_nh.Text = "";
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

    }
}
