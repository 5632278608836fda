/*
 * A date-entry dialog for the per-document lock. It only checks the date and reports through isOk,
 * and the caller reads TxtDateTime.dValue and performs the updates.
 */
using System;
using System.Windows;
using JalroTra;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;

namespace SmNamKSKy
{
    /// <summary>
    /// Interaction logic for FrmNamKSKy_CT.xaml
    /// </summary>
    public partial class FrmNamKSKy_CT
    {
        /// <summary>
        /// This stays false when the window is closed in any other way, and the caller then skips
        /// every update.
        /// </summary>
        public bool isOk = false;

        public FrmNamKSKy_CT()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            TxtDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtDateTime.dValue != default(DateTime) && TxtDateTime.IsValueValid)
                {
                    // This is set before Close, so it is already true when the caller's ShowDialog
                    // returns.
                    isOk = true;
                    Close();
                }
                else
                {
                    ExMessageBox.Show(StartupBase.SysObj, "Ngày khóa số liệu không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
