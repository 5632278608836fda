/*
 * Asks for a lock date and reports through isOk whether a valid one was confirmed; StartUp's F3
 * handler fills TxtDateTime before showing it and reads TxtDateTime.dValue afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using LordeVik;

namespace SmNamKSKy
{
    public partial class FrmNamKSKy_CT : JalroTra.Form
    {
        public bool isOk= false;
        public FrmNamKSKy_CT()
        {
            InitializeComponent();
            TxtDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // A minimum or invalid date keeps the dialog open with isOk false.
                if (TxtDateTime.dValue != DateTime.MinValue && TxtDateTime.IsValueValid)
                {
                    isOk = true;
                    this.Close();
                }
                else
                    JalroTra.ExMessageBox.Show(123, "Ngày khóa số liệu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
