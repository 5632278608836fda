/*
 * Password confirmation window: the entered password, hashed, must equal the stored password of
 * the first user row, and IsLogined tells the caller afterwards whether it matched.
 */
using System.Windows;
using DalnoLio;


namespace ZalviVik
{
    /// <summary>
    /// Interaction logic for FrmLogin.xaml
    /// </summary>
    public partial class FrmLogin
    {
        public bool IsLogined { get; set; }

        public FrmLogin()
        {
            InitializeComponent();
            IsLogined = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtpassword.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The comparison is a string comparison against row 0 only, so UserInfo must hold at
            // least one row with a password column.
            if (Sys.Data.GetPasswordMd5Hash(txtpassword.Password) != StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString())
            {
                ExMessageBox.Show(385, "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // On a mismatch the window stays open and the text is selected, so retyping
                // replaces it.
                txtpassword.SelectAll();
                txtpassword.Focus();
            }
            else
            {
                IsLogined = true;
                Close();
            }
        }
    }
}
