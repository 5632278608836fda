/*
 * Login window: it focuses the password box once loaded, and on confirm hands the typed password
 * to a new Startup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JalroTra;
namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for FrmLogin.xaml
    /// </summary>
    public partial class FrmLogin : Form
    {
        public FrmLogin()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtpassword.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            Startup _sart = new Startup();
            // The password goes into a static field before Run is called; if Run returns false the
            // user stays in the password box.
            Startup._passWord = txtpassword.Password;
            if (!_sart.Run())
                txtpassword.Focus();
        }
    }
}
