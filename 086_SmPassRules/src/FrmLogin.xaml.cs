/*
 * Login dialog that hashes the typed password and compares it with the current user's stored hash.
 * On a match it closes with DialogResult true; otherwise it shows an error and reselects the text
 * for retyping.
 */
using System.Windows;
using JalroTra;
using LorlaNor;

namespace SmPassRules
{
	/// <summary>
	/// Interaction logic for FrmLogin.xaml
	/// </summary>
	public partial class FrmLogin : Form
	{
		public FrmLogin()
		{
			InitializeComponent();
            Title = SysFunc.Cat_Dau("Đăng nhập");
            txtPassword.Focus();
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            string password = StartUp.Encrypt(txtPassword.Password);
            string password2 = StartUp.Encrypt2(txtPassword.Password);

            string currentPassword = StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString();

            // When the setting marks new passwords, a non-empty strongpas column replaces
            // password, and the Encrypt2 hash is compared instead of the Encrypt hash.
            PaswordSetting.Reset();
            if (PaswordSetting.Setting.IsNewPassword)
            {
                string s = StartupBase.SysObj.UserInfo.Rows[0]["strongpas"].ToString();
                if(s != "") currentPassword = s;
                password = password2;
            }
            
            if (currentPassword == password) DialogResult = true;
            else
            {
                ExMessageBox.Show(625, StartupBase.SysObj, "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPassword.SelectAll();
                txtPassword.Focus();
            }
		}
	}
}
