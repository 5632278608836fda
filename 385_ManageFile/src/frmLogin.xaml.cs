/*
 * Collects server, database, user and password and proves them by opening a SQL connection. On
 * success it stores the connection string in App.M_Connect_String and runs FrmMain modally.
 * Server, database and user are restored from and saved to a three-line text file; the password is
 * not written there. Enter in any control other than a button moves focus to the next control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Input;
using System.Data.SqlClient;
using System.IO;

namespace ManageFile
{
    /// <summary>
    /// Interaction logic for frmLogin.xaml
    /// </summary>
    public partial class FrmLogin
    {
        /// <summary>
        /// Evaluated when the window is constructed, so it uses whatever App.M_Path holds then;
        /// while that is empty the name is relative to the working directory.
        /// </summary>
        private string filename = System.IO.Path.Combine(App.M_Path, "ManageFile.setting");
        public FrmLogin()
        {
            InitializeComponent();
            GetRegistryOptions();
            txtServer.Focus();
        }
        private void GetRegistryOptions()
        {
            try
            {
                string[] lines = System.IO.File.ReadAllLines(filename);
                // A missing or unreadable file throws and is ignored, and a file with fewer than
                // three lines is skipped, so the boxes simply stay blank.
                if (lines.Length < 3) return;

                txtServer.Text = lines[0];
                txtDb.Text = lines[1];
                txtUser.Text = lines[2];
            }
            catch (Exception)
            {
            }
        }

        private void SetRegistryOptions()
        {
            try
            {
                List<string> lines = new List<string>();
                lines.Add(txtServer.Text.Trim());
                lines.Add(txtDb.Text.Trim());
                lines.Add(txtUser.Text.Trim());
                System.IO.File.WriteAllLines(filename, lines.ToArray());
            }
            catch (Exception)
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = txtServer.Text;
            builder.InitialCatalog = txtDb.Text;
            builder.UserID = txtUser.Text;
            builder.Password = txtPass.Password;
            App.M_Connect_String = builder.ConnectionString;
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                conn.Open();
                FrmMain frmMain = new FrmMain(txtServer.Text, txtDb.Text);
                Hide();
                frmMain.ShowDialog();
                // Saved only after FrmMain closes, so a failed login never overwrites the
                // remembered values.
                SetRegistryOptions();
                Close();
            }
            catch (Exception ex)
            {
                // On failure the login window stays open for another try.
                MessageBox.Show(ex.Message);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                object source = e.OriginalSource;
                // Leaving Enter unhandled on a button lets it still click that button.
                if (source is Button && e.Key == Key.Return) return;
                            
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
                // Marked handled so the focused control does not also receive the Enter.
                e.Handled = true;
            }
        }
    }
}
