using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace INBKSDHD
{
    /// <summary>
    /// Interaction logic for FrmLogin.xaml
    /// </summary>
    public partial class FrmLogin : JalroTra.Form
    {
        public bool IsLogined { get; set; }
        public string maso_bimat = string.Empty;
        public FrmLogin()
        {
            InitializeComponent();
            IsLogined = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            maso_bimat = string.Empty;
            txtpassword.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if ((txtpassword.Password != string.Empty && txtpassword.Password != "") && !string.IsNullOrEmpty(txtpassword.Password))
            {
                maso_bimat = txtpassword.Password;
                IsLogined = true;
                Close();
            }
        }
    }
}
