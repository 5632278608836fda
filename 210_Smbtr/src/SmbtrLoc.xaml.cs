/*
 * Confirmation dialog shown before the maintenance run. OK optionally runs SmBackup.exe, records
 * success and hides the window, and ShowDialog reports whether OK was pressed.
 */
using System;
using System.Windows;
using JalroTra;
using System.Runtime.InteropServices;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using System.Diagnostics;

namespace Smbtr
{
    /// <summary>
    /// Interaction logic for SmbtrLoc.xaml
    /// </summary>
    public partial class SmbtrLoc : JalroTra.Form
    {
        private const int RF_PROCESSMESSAGE = 41251;
        private const int RF_PROCESSWAITINGSHOW = 41254;
        
        private const int RF_PROCESSWAITING = 41253;
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam); 
        bool bResult = false;
        public SmbtrLoc()
        {
            InitializeComponent();
        }
        protected override bool IsEnterToPassObject(object sender)
        {
            // CustomTextBox senders report true; every other sender falls back to the base rule.
            if (sender is CustomTextBox)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A txtBackup value of "1" starts SmBackup.exe with /Hide and blocks this thread until
            // it exits.
            if (txtBackup.Text.Trim() == "1")
            {
                Process process = Process.Start("SmBackup.exe", "/Hide");
                process.WaitForExit();
            }
            // Activate brings the dialog forward again after the external process; hiding it then
            // ends the modal ShowDialog call.
            this.Activate();
            bResult = true;
            this.Hide();
        }
        /// <summary>
        /// Replaces Window.ShowDialog with a plain bool; closing without OK leaves bResult false.
        /// </summary>
        public bool ShowDialog()
        {
           
            base.ShowDialog();
            return bResult;
        }

        private void FrmSmbtrLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtBackup.Focus();
        }
    }
}
