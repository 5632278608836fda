using JalroTra;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace CALMEVIA
{
    /// <summary>
    /// Asks for the user's password and the cancellation record (number, date, reason) before an
    /// invoice is destroyed. From the twin e-invoice library EVROTRO (068_EVROTRO/src/FrmLogin.xaml.cs).
    /// The caller reads IsLogined and the one row of data.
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
            data.Columns.Add(new DataColumn("ngay_bb", typeof(DateTime)));
            data.Columns.Add(new DataColumn("ly_do"));
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            data.Rows.Add(data.NewRow());
            this.DataContext = data.DefaultView;
            // The password box loses the focus if it is set while the window is still loading.
            Dispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Background,
               new Action(() =>
               {
                   txtpassword.Focus();
               })
               );
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (JalroTra.Sys.Data.GetPasswordMd5Hash(txtpassword.Password) != JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString())
            {
                CALMEVIA.Msg.Show(385, "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtpassword.SelectAll();
                txtpassword.Focus();
                return;
            }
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
                    if (EscToClose)
                    {
                        IsLogined = false;
                        this.Close();
                    }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
