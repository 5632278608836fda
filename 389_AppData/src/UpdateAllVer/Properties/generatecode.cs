/*
 * A settings class exposes one synchronized shared instance, and a WPF login window collects a
 * server, a database, an authentication mode and credentials. From these it builds a SQL Server
 * connection string. OK stores that string and the server and database names in the shared
 * settings. F2 passes the built string through ParseConnectionString and writes the result to a
 * fixed file. F3 reads that file, passes the content through the same method, and fills the fields
 * back in.
 */
namespace UpdateAllVer.Properties { [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase { public Settings() { ; }  private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings()))); public static Settings Default { get { return defaultInstance; } }}}
namespace App.Data
{
    public partial class LoginWindow : global::System.Windows.Window
    {
        /// <summary>
        /// InitializeComponent connects the controls used below, so the authentication handler
        /// checks them for null in case it runs before they exist.
        /// </summary>
        public LoginWindow() { InitializeComponent(); }

        private static readonly string ConfigPath = "C:\\temp\\vwconn1.txt";

        void btnSvr_Click(object sender, global::System.Windows.RoutedEventArgs e)
        {
            ServerDialog dialog = new ServerDialog();
            global::System.Nullable<bool> result = dialog.ShowDialog();
            // A dialog closed with a false or null result leaves the button unchanged.
            if ( !result.HasValue || !result.Value ) { return; }
            // An index of -1 means nothing was chosen, so the button text is kept.
            if (dialog.serverList.SelectedIndex >= 0)
            {
                (sender as global::System.Windows.Controls.Button).Content = dialog.serverList.SelectedItem.ToString();
            }
        }

        void cboAuthentication_SelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ( null == UserNameTextBox || null == PasswordInput ) { return; }
            // Index 1 enables user name and password entry; any other index, including -1,
            // disables both, matching the integrated-security branch in GetConnectionString.
            UserNameTextBox.IsEnabled = ( 1 == AuthenticationComboBox.SelectedIndex);
            PasswordInput.IsEnabled = ( 1 == AuthenticationComboBox.SelectedIndex);
        }

        void btnOK_Click(object sender, global::System.Windows.RoutedEventArgs e)
        {
            // The three settings keys are each built at run time from a char array.
            global::UpdateAllVer.Properties.Settings.Default[new string(new char[] { (char)(66 ^ 38), (char)(29 ^ 109), (char)(35 ^ 89), (char)(30 ^ 105), (char)(24 ^ 125), (char)(26 ^ 122), (char)(55 ^ 80), (char)(29 ^ 117)})] = GetConnectionString();
            global::UpdateAllVer.Properties.Settings.Default[new string(new char[] { (char)(3 ^ 105), (char)(0 ^ 74)})] = ServerTextBox.Text;
            global::UpdateAllVer.Properties.Settings.Default[new string(new char[] { (char)(40 ^ 113), (char)(61 ^ 112), (char)(40 ^ 111), (char)(84 ^ 11), (char)(31 ^ 116), (char)(69 ^ 16)})] = DatabaseTextBox.Text;
            // Setting DialogResult on a window shown with ShowDialog closes it and returns this
            // value to the caller.
            DialogResult = true;
        }

        void btnCancel_Click(object sender, global::System.Windows.RoutedEventArgs e) { DialogResult = false; }

        string GetConnectionString()
        {
            global::System.Data.SqlClient.SqlConnectionStringBuilder builder = new global::System.Data.SqlClient.SqlConnectionStringBuilder();
            builder.DataSource=ServerTextBox.Text;
            builder.InitialCatalog = DatabaseTextBox.Text;
            // For example, index 0 gives a string with Integrated Security=True and no user or
            // password.
            if (AuthenticationComboBox.SelectedIndex == 1)
            {
                builder.UserID=UserNameTextBox.Text;
                builder.Password = PasswordInput.Password;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            string connectionString = builder.ConnectionString;
            return connectionString;
        }

        protected override void OnPreviewKeyDown(global::System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case global::System.Windows.Input.Key.F2:
                    // Only these two failure kinds are ignored. A missing C:\temp folder raises
                    // DirectoryNotFoundException, an IOException, so F2 fails silently.
                    try { SaveConfig(); }
                    catch (global::System.IO.IOException) { }
                    catch (global::System.UnauthorizedAccessException) { }
                    break;
                case global::System.Windows.Input.Key.F3: LoadConfig(); break;
            }
            // The event is not marked handled, so F2 and F3 still reach normal key handling.
            base.OnPreviewKeyDown(e);
        }

        public void SaveConfig()
        {
            string encoded = ParseConnectionString(GetConnectionString());
            // WriteAllText replaces any existing file content.
            global::System.IO.File.WriteAllText(ConfigPath, encoded);
        }

        public void LoadConfig()
        {
            try
            {
                if (global::System.IO.File.Exists(ConfigPath))
                {
                    var content = global::System.IO.File.ReadAllText(ConfigPath);
                    var connectionString = ParseConnectionString(content);
                    // A malformed string makes the builder throw before any field is set; the
                    // catch-all below then leaves the form untouched.
                    global::System.Data.SqlClient.SqlConnectionStringBuilder builder = new global::System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
                    ServerTextBox.Text = builder.DataSource;
                    DatabaseTextBox.Text = builder.InitialCatalog;
                    if (builder.IntegratedSecurity)
                    {
                        // Changing SelectedIndex raises SelectionChanged, which updates whether
                        // the credential fields are enabled.
                        AuthenticationComboBox.SelectedIndex = ( 0);
                    }
                    else
                    {
                        AuthenticationComboBox.SelectedIndex = ( 1);
                        // With integrated security, the user name and password fields keep their
                        // earlier text.
                        UserNameTextBox.Text = builder.UserID;
                        PasswordInput.Password = builder.Password;
                    }
                }
            }
            catch (global::System.Exception)
            {
            }
        }
    }
}
