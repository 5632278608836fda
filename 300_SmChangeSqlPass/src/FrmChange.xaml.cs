/*
 * Dialog that changes the SQL Server login password for the connection the application already
 * uses. On load it fills in server and user from the current connection string. On OK it checks
 * the typed old password against that string, validates the new password and its confirmation,
 * runs the change on the server, and on success stores the encoded new password and sets
 * DialogResult so the caller can read the fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using LorlaNor;
using Microsoft.Win32;
using JalroTra;

namespace SmChangeSqlPass
{
    public partial class FrmChange : Form
    {
        public FrmChange()
        {
            InitializeComponent();
            // For any language other than "V", the note row is fixed at 30 and the window is
            // shortened to 289.
            if (StartupBase.M_LAN != "V")
            {
                var rowno = Grid.GetRow(lblNote1);
                var p = (Grid)lblNote1.Parent;
                p.RowDefinitions[rowno].Height = new GridLength(30);
                this.Height = 289;
            }

        }

        private void FrmChange_Loaded(object sender, RoutedEventArgs e)
        {

            // ExtractP returns server, user and password at indexes 0, 1 and 2, and all three are
            // null when the connection string is empty or cannot be parsed.
            var arr = SysSql.ExtractP(StartupBase.SysObj.M_ConnectString);
            txtDataSource.Text = arr[0];
            txtUserName.Text = arr[1];
            txtPass.Focus();

        }

        /// <summary>
        /// The typed old password is compared with the one in the current connection string. If
        /// that string cannot be parsed, the stored password is null and no non-empty entry matches
        /// it.
        /// </summary>
        private bool OldPassOk()
        {

            var arr = SysSql.ExtractP(StartupBase.SysObj.M_ConnectString);
            return txtPass.Password ==arr[2];
        }
        /// <summary>
        /// Each check stops at the first failure, shows its message and focuses the box at fault.
        /// The old password is verified locally before the server is contacted.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

                if (String.IsNullOrEmpty(txtPass.Password))
                {
                ExMessageBox.Show(2211, "Mật khẩu kết nối cũ không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPass.Focus();
                    return;
                }


            if (!OldPassOk())
            {
                ExMessageBox.Show(2113, "Mật khẩu kết nối cũ không chính xác, vui lòng nhập lại mật khẩu kết nối cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPass.Focus();
                return;
            }

            if (String.IsNullOrEmpty(txtPassNew.Password))
            {
                ExMessageBox.Show(1117, "Mật khẩu mới không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPassNew.Focus();
                    return;
            }


            if (!SysSql.CheckValid(txtPassNew.Password))
            {
                ExMessageBox.Show(1015, "Mật khẩu mới cần tối thiểu 8 ký tự, bao gồm cả số, chữ thường, chữ in hoa và ký tự đặc biệt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPassNew.Focus();
                    return;
            }


            if (String.IsNullOrEmpty(txtPasswordConfirm.Password))
            {
                ExMessageBox.Show(1118, "Xác nhận mật khẩu mới không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPasswordConfirm.Focus();
                    return;
            }

            if (txtPassNew.Password != txtPasswordConfirm.Password)
            {
                ExMessageBox.Show(1114, "Xác nhận mật khẩu không khớp với mật khẩu mới!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPasswordConfirm.Focus();
                    return;
            }

            // Any nonzero result, whether the failure came while building, connecting or
            // executing, is reported as a wrong old password.
            var ret = SysSql.ChangePass(txtDataSource.Text, txtUserName.Text, txtPass.Password, txtPassNew.Password);
            if (ret == 0)
            {
                // The new password is stored XOR-encoded rather than as typed.
                Sys.Var["SQLPASS"] = SysSql.Encode(txtPassNew.Password);
                StartupBase.SysObj.SetState("SQLSRV", 1);
            }
            else
            {
                ExMessageBox.Show(2113, "Mật khẩu kết nối cũ không chính xác, vui lòng nhập lại mật khẩu kết nối cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPass.Focus();
                return;
            }


            // Setting DialogResult closes the dialog and makes ShowDialog return true, which is
            // what Startup checks before showing the result window.
            this.DialogResult = true;


        }

        /// <summary>
        /// Only lets the user pick a target path and keeps it in the button's Tag; nothing is
        /// written here. The file name already in Tag seeds the dialog.
        /// </summary>
        private void btnDir_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var file = btn.Tag.ToString();

            var ofd = new SaveFileDialog();
            ofd.DefaultExt = ".info";
            ofd.Filter = "Information file (*.info)|*.info|All(*.*)|*";
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (!string.IsNullOrEmpty(file))
            {
                ofd.FileName = Path.GetFileName(file);
            }

            if ((bool)ofd.ShowDialog())
            {
                btn.Tag = ofd.FileName;
            }

        }
        /// <summary>
        /// Reports true for the three password boxes and defers to the base Form rule for every
        /// other control.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {

            if (sender == txtPass || sender == txtPassNew || sender == txtPasswordConfirm)
            {
                return true;
            }
            return base.IsEnterToPassObject(sender);

        }
       

    }
}
