/*
 * Dialog that edits the connection settings kept in SettingInfo's static properties. Opening it
 * fills the fields from those properties. OK writes the fields back and closes with a true result,
 * and Cancel closes with false. While it is open, F2 writes the on-screen values to the settings
 * file and F3 reloads the file into the fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UpdateNew
{
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
        }

        private void Login_Loaded(object sender, RoutedEventArgs e)
        {
            LoadInfo();
            txtSvrName.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SaveInfo();
            DialogResult = true;
        }

        private void LoadInfo()
        {
            txtSvrName.Text = SettingInfo.Server;
            txtUser.Text = SettingInfo.User;
            txtPass.Password = SettingInfo.Password;
            txtDbName.Text = SettingInfo.Database;
            // Index 1 is SQL login and index 0 is integrated security, as SaveInfo and the
            // selection handler read it, so the dialog always opens on SQL login.
            cboAuthentication.SelectedIndex = 1;
        }

        private void SaveInfo()
        {
            // The setter ignores the value and only clears SettingInfo's cached string, so the
            // next ConnectString read rebuilds it from the fields assigned below.
            SettingInfo.ConnectString = "";
            SettingInfo.Server = txtSvrName.Text;
            SettingInfo.User = txtUser.Text;
            SettingInfo.Password = txtPass.Password;
            SettingInfo.Database = txtDbName.Text;
            SettingInfo.IntegratedSecurity = cboAuthentication.SelectedIndex == 0;
            // With integrated security (index 0), user and password are blanked, so a later F2
            // save writes them empty.
            if (cboAuthentication.SelectedIndex == 1)
            {
                SettingInfo.User = txtUser.Text;
                SettingInfo.Password = txtPass.Password;
            }
            else
            {
                SettingInfo.User = "";
                SettingInfo.Password = "";
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void cboAuthentication_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The user and password boxes can only be edited for SQL login (index 1).
            txtUser.IsEnabled = cboAuthentication.SelectedIndex == 1;
            txtPass.IsEnabled = cboAuthentication.SelectedIndex == 1;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // The fields are copied into SettingInfo before writing, so the file holds
                    // what is on screen and not older property values.
                    SaveInfo();
                    SettingInfo.Save();
                    break;
                case Key.F3:
                    SettingInfo.Load();
                    // The file is loaded first and the fields are refreshed after, so the controls
                    // show the values just read.
                    LoadInfo();
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ServerDialog svr = new ServerDialog();
            if (svr.ShowDialog() != true)
            {
                return;
            }

            // The chosen server name goes into the clicked button's Tag, not into txtSvrName.
            if (svr.lst.SelectedIndex >= 0)
            {
                (sender as Button).Tag = svr.lst.SelectedItem.ToString();
            }
        }
    }
}
