/*
 * Login dialog that keeps the typed password in maso_bimat and marks IsLogined before it closes.
 */
using System.Windows;
using System.Windows.Controls;
using LorlaNor;

namespace INCONVERHD
{
    /// Interaction logic for FrmLogin.xaml
    public partial class FrmLogin : JalroTra.Form
    {
		public bool IsLogined { get; set; }
		public string maso_bimat = string.Empty;

        public FrmLogin()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            IsLogined = false;

        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
	        maso_bimat = string.Empty;
			txtpassword.Focus();
        }

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			// An empty password leaves the dialog open, and IsLogined stays false.
			if (txtpassword.Password == string.Empty || txtpassword.Password == "" || string.IsNullOrEmpty(txtpassword.Password) )
				return;

			maso_bimat = txtpassword.Password;
			IsLogined = true;
			Close();
		}
    }
}
