/*
 * Login window that focuses the password box when loaded. On OK, it stores the entered password in
 * Startup's static _passWord before calling Run on a new Startup. When Run returns false, focus
 * returns to the password box for another try.
 */
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for frmLogin.xaml
    /// </summary>
    public partial class FrmLogin : Form
    {

        #region ---------Codes---------
        public FrmLogin()
        {
            InitializeComponent();
        }
        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtpassword.Focus();

        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            Startup x = new Startup();
            Startup._passWord = txtpassword.Password;
            if (x.Run() == false)
            {
                this.txtpassword.Focus();
                return;
            }
        }       
    }
}
