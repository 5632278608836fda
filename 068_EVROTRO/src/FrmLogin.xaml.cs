/*
 * Asks the user to re-enter their password and reports the outcome through IsLogined once the
 * window closes. OK hashes the typed password with GetPasswordMd5Hash and compares it with the
 * password column of the first row of the startup user info. On a mismatch the window stays open.
 * OK on a match, Cancel and Escape close the window. The constructor defines a three-column table,
 * and Loaded adds its single empty row and binds that table's default view as the DataContext.
 */
using JalroTra;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Security.Cryptography;
using FA11Einvoice;

namespace EVROTRO
{
    /// <summary>
    /// Interaction logic for FrmLogin.xaml
    /// </summary>
    public partial class FrmLogin : Form
    {
        public DataTable data;
        public bool IsLogined { get; set; } = false;
        public FrmLogin()
        {
            InitializeComponent();
            this.Loaded += Form_Loaded;
            IsLogined = false;
            data = new DataTable();
            data.Columns.Add(new DataColumn("so_bb"));
            data.Columns.Add(new DataColumn("ngay_bb",typeof(DateTime)));
            data.Columns.Add(new DataColumn("ly_do"));
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The row is added here, not in the constructor, so data has no rows until the window
            // has loaded.
            data.Rows.Add(data.NewRow());
            this.DataContext = data.DefaultView;
            //Xử lý lỗi txtpass mất focus
            Dispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Background,
               new Action(() =>
               {
                   // Background priority delays the focus call until the dispatcher's pending
                   // higher-priority work has run.
                   txtpassword.Focus();
               })
               );
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The check is an exact string inequality against the stored text, so a stored hash
            // that differs in letter case also fails.
            if (JalroTra.Sys.Data.GetPasswordMd5Hash(txtpassword.Password) != JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString())
            {
                EVROTRO.Msg.Show(385, "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The method returns without closing, so the dialog stays open and IsLogined keeps
                // its value.
                txtpassword.SelectAll();
                txtpassword.Focus();
                return;
            }
            // The only place IsLogined becomes true.
            IsLogined = true;
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsLogined = false;
            this.Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // When EscToClose is false, Escape closes nothing and goes on to the base
                    // handler.
                    if (EscToClose)
                    {
                        IsLogined = false;
                        this.Close();
                    }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }
        private String Encrypt(string password)
        {
            // Lowercasing before UTF-16 encoding makes "Abc" and "abc" hash the same. The result
            // is two hex digits per byte, joined by hyphens.
            password = password.ToLower();
            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] message = UE.GetBytes(password);
            MD5 md5 = (MD5)CryptoConfig.CreateFromName(("MD5"));
            var hash = md5.ComputeHash(message);
            return BitConverter.ToString(hash);
        }
    }
}
