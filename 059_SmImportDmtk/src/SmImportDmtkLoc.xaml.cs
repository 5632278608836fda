/*
 * Shows a selection window for the account-list type and the bookkeeping form, applies the choice
 * through StartUp.Update, and controls when the window may close. IsOK starts as null, and
 * OnClosing refuses every close while it stays null. The accept button sets it to true and the
 * cancel path sets it to false, so the window can only close after one of those two handlers has
 * run.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using LorlaNor;
using JalroTra;

namespace SmImportDmtk
{
    public partial class SmImportDmtkLoc : FormList
    {
        /// <summary>
        /// Has three states: null while no choice is made, true after accepting, and false after
        /// the cancel path. StartUp.Run reads it once the dialog returns.
        /// </summary>
        public bool? IsOK = null;
        public SmImportDmtkLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            // The grid's own OK and Cancel buttons are hidden, which leaves btnNhan as the
            // accepting control.
            grd.pnlButton.btnOk.Visibility = Visibility.Collapsed;
            grd.pnlButton.btnCancel.Visibility = Visibility.Collapsed;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so the language switch runs after the window's pending
            // higher-priority dispatcher work; the string argument is not used.
            Dispatcher.BeginInvoke(new Action<string>(x =>
                                   {
                                       grd.ChangeLanguage(StartupBase.M_LAN);
                                       {
                                           if (StartupBase.M_LAN.Equals("V"))
                                               btnNhan.Content = "_Nhận";
                                           else
                                               btnNhan.Content = "_Ok";
                                       }
                                   }), DispatcherPriority.Background, "");
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Set before the question is asked, so even when the user answers No, OnClosing no
            // longer blocks a later close.
            IsOK = false;
            if (ExMessageBox.Show(14567, StartupBase.SysObj, "Kết thúc chương trình", "", MessageBoxButton.YesNo,
                                  MessageBoxImage.Information, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    // /T also ends the child processes of CalbeVan.exe. If any step throws, Close
                    // is skipped.
                    Process.Start("cmd.exe", "/c taskkill /F /IM CalbeVan.exe /T");
                    Process[] prs = Process.GetProcessesByName("FastLoader");
                    foreach (Process pr in prs)
                    {
                        pr.Kill();
                    }
                    this.Close();
                }
                catch 
                {
                }
            }

        }
        protected override void OnClosing(CancelEventArgs e)
        {
            if (IsOK == null)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        private void FormList_Closing(object sender, CancelEventArgs e)
        {
            ExMessageBox.Show(111, StartupBase.SysObj, "Chưa chọn danh mục tài khoản và hình thức sổ sách kế toán", "", MessageBoxButton.OK,
                              MessageBoxImage.Information, MessageBoxResult.OK);
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // Set first so that OnClosing no longer cancels a later close of the window.
            IsOK = true;
            // The combo's selected index picks the matching row of StartUp.dt, and the trimmed
            // value of cboHinhThuc becomes the bookkeeping-form argument.
            StartUp.Update(StartUp.dt.Rows[cboLoai.SelectedIndex], cboHinhThuc.Value.ToString().Trim());
            Hide();
            ExMessageBox.Show(123, StartupBase.SysObj, "Đã cập nhật xong danh mục tài khoản và sổ sách báo cáo theo [" + cboLoai.Text.Trim() + "].");
        }
    }
}
