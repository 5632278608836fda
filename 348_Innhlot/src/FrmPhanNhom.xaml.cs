/*
 * Modal picker that FrmDMPhanNhom uses to choose a target group. The caller sets txtNhVt.ListID,
 * shows the dialog, then reads IsNhan and txtNhVt.RowResult. OK sets IsNhan true and closes, and
 * Cancel sets it false. Leaving the lookup shows the chosen row's ten_nh or ten_nh2, depending on
 * M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;

namespace Innhlot
{
    public partial class FrmPhanNhom : FormList
    {
        #region Ham khoi tao
        /// <summary>
        /// Starts false, so closing the window any other way than OK counts as not confirmed.
        /// </summary>
        public bool IsNhan = false;
        public FrmPhanNhom()
        {
            InitializeComponent();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            txtNhVt.IsFocus = true;
            FormPhanNhom.Title = (StartupBase.M_LAN.Equals("V") ? "Phan " : "Subheading ") + StartUp.TableName; 

        }
        #endregion
        #region Cac hàm xử lý khi có sự kiện xảy ra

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

        private void txtNhVt_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblTen_nh.Text = txtNhVt.RowResult == null ? "" : txtNhVt.RowResult[(StartupBase.M_LAN.Equals("V") ? "ten_nh" : "ten_nh2")].ToString();
        }
        #endregion
    }
}
