using System;
using System.Windows;
using DalnoLio;
using SmErrorLib;

namespace SOImexInv
{
    /// <summary>
    /// The tax authority's e-invoice portal login (ActionMenu's mnuLogin), written from its caller,
    /// which reads only the dialog result: OK signs the account in through the portal client
    /// (SmTCT.Hddr.Login) and closes as done when the portal accepts it; Cancel closes.
    /// </summary>
    public partial class FrmLogin : Form
    {
        public FrmLogin()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtUser.Focus();
        }

        private void OnOk_Clicked(object sender, RoutedEventArgs e)
        {
            if (txtUser.Text.Trim().Length == 0)
            {
                ExMessageBox.Show(102, "Chưa nhập tên đăng nhập!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                txtUser.Focus();
                return;
            }
            try
            {
                if (SmTCT.Hddr.Login(txtUser.Text.Trim(), txtPass.Password))
                    DialogResult = true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
