using System.Linq;
using JalroTra;
using SmReport;
using System;
using System.Windows;
using System.Windows.Controls;

namespace INBKSDHD
{
    /// <summary>
    /// Interaction logic for FrmConv.xaml
    /// </summary>
    public partial class FrmConv : FormFilter
    {
        public FrmConv()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Encrypt(txtpassword.Password) != StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString())
            {
                JalroTra.ExMessageBox.Show(3851,
                                                      "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtpassword.SelectAll();
                txtpassword.Focus();
            }
            else DialogResult = true;
        }

        private string Encrypt(string password)
        {
            password = password.ToLower();
            System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
            byte[] hashedBytes;
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            hashedBytes = md5Hasher.ComputeHash(encoding.GetBytes(password));
            return BitConverter.ToString(hashedBytes);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult =false;
        }

        private void FrmFrmConv_Loaded(object sender, RoutedEventArgs e)
        {
            txtPath.Text = StartupBase.SysObj.UserInfo.Rows[0]["comment"].ToString().Trim();
            txtpassword.Focus();
        }
    }
}
