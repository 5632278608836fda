using System;
using System.Windows;
using JalroTra;

namespace ARCTHD7
{
    /// <summary>
    /// Asks the logged-in user for the password again; IsLogined is true only when it matches the
    /// user's stored password (checked as CALMEVIA's re-login does).
    /// </summary>
    public partial class FrmLogin : Form
    {
        public bool IsLogined { get; set; }

        public FrmLogin()
        {
            InitializeComponent();
            IsLogined = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The password box loses the focus if it is set while the window is still loading.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => txtpassword.Focus()));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Sys.Data.GetPasswordMd5Hash(txtpassword.Password) != StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString())
            {
                ExMessageBox.Show(385, StartupBase.SysObj, "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtpassword.SelectAll();
                txtpassword.Focus();
                return;
            }
            IsLogined = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsLogined = false;
            Close();
        }
    }
}
