/*
 * A modal picker for a group code. The caller sets txtNhCc.ListID, shows the dialog, then reads
 * IsNhan and txtNhCc.RowResult. OK sets IsNhan true and Cancel sets it false before closing.
 * Leaving the lookup shows the chosen group's name in the current language.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Data.OleDb;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
namespace FXNHCC
{
    /// <summary>
    /// Interaction logic for FrmPhanNhom.xaml
    /// </summary>
    public partial class FrmPhanNhom : FormList
    {
        /// <summary>
        /// Stays false if the window is closed any way other than OK, and the caller then writes
        /// nothing.
        /// </summary>
        public bool IsNhan = false;
        public FrmPhanNhom()
        {
            InitializeComponent();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            txtNhCc.IsFocus = true;
            FormPhanNhom.Title = (StartupBase.M_LAN.Equals("V") ? "Phan " : "Subing ") + StartUp.TableName;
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

        private void txtNhCc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtNhCc != null && txtNhCc.RowResult != null)
            {
                tblTen_nh.Text = txtNhCc.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_nh" : "ten_nh2"].ToString();
            }
        }
     
      }
}
