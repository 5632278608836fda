/*
 * Runs a login dialog that first checks the configured SQL Server connection on a background
 * thread, then fills a database list and checks a user name and hashed password against a user
 * table. PopulateCBDB starts Thread_Loop2, which retries TestConnection and then either shows a
 * classified error or, back on the UI thread, enables the form and calls LoadDatabases.
 * btnOk_Click runs ValidateLogin and CheckPasswordExpiry, then saves the chosen user, database and
 * language to configuration and sets DialogResult. LockState counts failed logins in a file, and
 * once the policy limit is reached the inputs stay disabled for the policy's lock minutes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalroTra;
using System.Windows.Threading;
using System.Windows.Navigation;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for frmLogin.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        DispatcherTimer timeout = new DispatcherTimer();
        /// <summary>
        /// Holds the database list bound to DatabaseList; LoadDatabases replaces the whole table
        /// with each query result, and ValidateLogin searches its sorted view.
        /// </summary>
        public DataTable Databases = new DataTable();
        /// <summary>
        /// Background thread started by CheckLock that waits out a lockout and then re-enables the
        /// inputs.
        /// </summary>
        Thread my_thr1 = null;
        /// <summary>
        /// Background thread started by PopulateCBDB that runs the connection test; it is aborted
        /// before a new one starts.
        /// </summary>
        Thread my_thr2 = null;
          
        /// <summary>
        /// Applies the standard theme's font and background, then hands the window to LocaleApplier
        /// once the XAML controls exist.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            StandardFormTheme vTheme = new StandardFormTheme();
            FontFamily = new FontFamily(vTheme.FontName);
            Background = vTheme.Background;
            LocaleApplier.Invoke(this);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void FrmLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadSavedSettings must run before PopulateCBDB, because it sets StartupBase.M_LAN,
            // which the connection-error and login messages read to pick their titles.
            ThemeApplier.Invoke(this, StartupApplication.LicenseTable.Rows[0][StringResources.Get(13265)].ToString());
            UserNameBox.Focus();
            LoadSavedSettings();
            PopulateCBDB();
        }

        void CheckLock()
        {
            if (LockState.IsLocked)
            {
                LockState.ShowLockMessage(this);
                my_thr1 = new Thread(new ParameterizedThreadStart(Thread_Loop1));
                my_thr1.Start();
            }
        }

        /// <summary>
        /// Aborts both worker threads before the window closes, so neither one later posts work to
        /// the dispatcher of a closed window; failures while aborting are ignored.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (my_thr1 != null)
                {
                    my_thr1.Abort();
                    my_thr1 = null;
                }

                if (my_thr2 != null)
                {
                    my_thr2.Abort();
                    my_thr2 = null;
                }
            }
            catch (Exception ex)
            {
                ;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Starts a fresh connection test. OK and the database list stay disabled until
        /// Thread_Loop5 re-enables them after a successful test.
        /// </summary>
        private void PopulateCBDB()
        {
            OkButton.IsEnabled = false;
            DatabaseList.IsEnabled = false;


            try
            {
                if (my_thr2 != null)
                {
                    my_thr2.Abort();
                    my_thr2 = null;
                }
            }
            catch (Exception ex)
            {
                ;
            }

            // SysObj is replaced before the test starts, because TestConnection writes the working
            // connection string and connection into it.
            SingletonHolder0792.Invoke();
            StartupBase.SysObj = SingletonHolder0592.Invoke();
            Databases.Rows.Clear();

            // Unbinding the list first keeps stale rows from showing while the new test runs.
            DatabaseList.ItemsSource = null;
            my_thr2 = new Thread(new ParameterizedThreadStart(Thread_Loop2));
            my_thr2.Start();
        }

        /// <summary>
        /// Runs on the UI thread, from Thread_Loop5 after a successful connection test and again
        /// each time the user name box loses focus, so the list follows the user typed.
        /// </summary>
        private void LoadDatabases()
        {
            try
            {
                // The trimmed user name, after the string replacement, is placed straight into the
                // query text; an empty name keeps the default query.
                string userName = UserNameBox.Text.Trim().Replace(StringResources.Get(1858), StringResources.Get(5265));
                string query = StringResources.Get(18826);
                DataSet result;
                string lastDatabase;

                if (userName != "")
                {
                    query = string.Concat(StringResources.Get(18921), userName, StringResources.Get(1858));
                }

                result = SingletonHolder044.Invoke(new SqlCommand(query), true);
                // On no result the method returns before LoadLock and CheckLock, leaving the list
                // empty and the lock state as it was.
                if (result == null || result.Tables.Count == 0) return;

                Databases = result.Tables[0];
                // The view is sorted on the same column used to match the saved database, and
                // ValidateLogin's Find searches on this sort key.
                Databases.DefaultView.Sort = StringResources.Get(3400);
                DatabaseList.ItemsSource = Databases.DefaultView;
                lastDatabase = StartupApplication.GetConfigValue(StringResources.Get(3400));

                // With zero or one row there is nothing to choose, so the only row, if any, is
                // selected and the list is disabled; two or more rows enable it.
                if (Databases.DefaultView.Count < 2)
                {
                    if (Databases.DefaultView.Count > 0) DatabaseList.SelectedItem = Databases.DefaultView[0];
                    DatabaseList.IsEnabled = false;
                    SingletonHolder057.Call(DatabaseList, false);
                }
                else
                {
                    DatabaseList.IsEnabled = true;
                    SingletonHolder057.Call(DatabaseList, true);
                }

                // Reselects the database saved at the last successful login; if none matches, the
                // first row is picked below.
                foreach (DataRowView rowView in Databases.DefaultView)
                {
                    if (rowView[StringResources.Get(3400)].ToString().Trim() == lastDatabase.Trim())
                    {
                        DatabaseList.SelectedItem = rowView;
                        break;
                    }
                }

                if (DatabaseList.SelectedItem == null && Databases.DefaultView.Count > 0)
                {
                    DatabaseList.SelectedItem = Databases.DefaultView[0];
                }

                // Reloading the lock here restores a lockout that is still running from an earlier
                // session as soon as the list loads.
                LockState.LoadLock();
                CheckLock();
            }
            catch (Exception ex)
            {
                SharedInstanceHolder48.Invoke(ex);
            }
        }

        /// <summary>
        /// Maps a code from ClassifyConnectionError to a message. The title depends on
        /// StartupBase.M_LAN, and any code not matched below, such as the unreachable-host or
        /// unknown codes, gets the generic message.
        /// </summary>
        private void ShowConnectionError(string errorMessage, string connectionString)
        {
            string database = StringResources.Get(19235);
            SqlConnectionStringBuilder vCSB;
            try
            {
                // Falls back to the default name when the connection string cannot be parsed; the
                // parse error is ignored.
                vCSB = new SqlConnectionStringBuilder(connectionString);
                database = vCSB.InitialCatalog.Trim();
                this.Activate();
            }
            catch (Exception)
            {
            }

            string title = StringResources.Get(19244);
            if (StartupBase.M_LAN != StringResources.Get(1268)) title = StringResources.Get(19251);

            if (errorMessage == StringResources.Get(1368))
            {
                title = StringResources.Get(19262);
                if (StartupBase.M_LAN != StringResources.Get(1268)) title = StringResources.Get(19289);
                InfoMessenger.Invoke(6781, StringResources.Get(19310), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (errorMessage == StringResources.Get(1371))
            {
                InfoMessenger.Invoke(6782, string.Format(StringResources.Get(19375), database), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (errorMessage == StringResources.Get(1374))
            {
                InfoMessenger.Invoke(6783, StringResources.Get(19476), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                InfoMessenger.Invoke(6784, StringResources.Get(19561), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Opens and closes a connection on a pool thread and waits up to 3000 ms. The return value
        /// is the success token, the exception text, or a fixed message when the worker has written
        /// nothing by the end of the wait.
        /// </summary>
        private string TestConnection(string connectionString)
        {
            string errorMessage = "";
            try
            {
                ManualResetEvent doneEvent = new ManualResetEvent(false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object state)
                {
                    try
                    {
                        SqlConnection connection = new SqlConnection(connectionString);
                        // Opening and then closing only proves the server is reachable; the
                        // working string and a new connection are then stored on
                        // StartupBase.SysObj for later queries.
                        connection.Open();
                        connection.Close();
                        StartupBase.SysObj.DEFAULT_CONNECTION_STRING = connectionString;
                        InstanceHolder0942.Call(StartupBase.SysObj, 1u);
                        StartupBase.SysObj.QConnection[0] = new SqlConnection(connectionString);
                        errorMessage = StringResources.Get(20978);
                    }
                    catch (Exception ex)
                    {
                        // This path returns without setting doneEvent, so the caller's wait runs
                        // the full 3000 ms before it reads the message.
                        errorMessage = ex.Message;
                        return;
                    }
                    doneEvent.Set();
                }));
                bool signaled = doneEvent.WaitOne(3000);
                // An empty string means the worker had not finished when the wait ended, for
                // example a slow server still trying to connect.
                if (errorMessage == "") return StringResources.Get(19624);
                return errorMessage;
            }
            catch (Exception)
            {
                return StringResources.Get(19655);
            }
        }

        /// <summary>
        /// Returns true only when the user exists, the password hash matches and, where checkCount
        /// is positive, the selected database passes both database checks. A false result leaves
        /// StartupApplication.ConfigTable2 holding the user row or an empty table.
        /// </summary>
        private bool ValidateLogin()
        {
            string title = StringResources.Get(19244);
            if (StartupBase.M_LAN != StringResources.Get(1268)) title = StringResources.Get(19251);
            bool result = false;
            string passwordHash = FixedEncrypt(PasswordInput.Password);
            SqlCommand command = null;

            try
            {
                string query = StringResources.Get(19670);
                // The table is cleared first so that, if the worker fails or times out, the row
                // count below is zero and the login is refused.
                StartupApplication.ConfigTable2.Rows.Clear();
                SingletonHolder119.Call(StartupApplication.ConfigTable2);
                try
                {
                    // Probes with a scalar query. A null result switches to the alternative user
                    // query, and a failed probe keeps the default query.
                    command = new SqlCommand(StringResources.Get(19838));
                    object found = ObjectGetter.Invoke(command);
                    if (found == null) query = StringResources.Get(20042);
                }
                catch (Exception)
                {
                }

                command = new SqlCommand(query);
                // The user name is sent as a parameter and is not trimmed, unlike the name used in
                // LoadDatabases.
                command.Parameters.Add(StringResources.Get(10441), SqlDbType.VarChar).Value = UserNameBox.Text;

                ManualResetEvent doneEvent = new ManualResetEvent(false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object state)
                {
                    try
                    {
                        // Errors are swallowed and the event is set either way, so the wait ends
                        // early and the old, cleared table stays in place.
                        DataSet loaded = DataSetLoader.Invoke(command);
                        StartupApplication.ConfigTable2 = loaded.Tables[0];
                    }
                    catch (Exception)
                    {
                    }
                    doneEvent.Set();
                }));
                // The wait is IdleTimeoutMinutes times 1000 milliseconds; a value of 5 waits 5000
                // ms.
                bool signaled = doneEvent.WaitOne(StartupApplication.IdleTimeoutMinutes * 1000);

                if (StartupApplication.ConfigTable2.Rows.Count <= 0)
                {
                    InfoMessenger.Invoke(4321, StringResources.Get(20145), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    UserNameBox.Focus();
                    return false;
                }

                DataRow userRow = StartupApplication.ConfigTable2.Rows[0];
                string storedHash = userRow[StringResources.Get(2168)].ToString().Trim();
                // When the policy marks passwords as new, the second hash column is preferred, and
                // the first column is used when it is empty.
                if (PasswordPolicy.Invoke().IsNewPassword)
                {
                    storedHash = userRow[StringResources.Get(2185)].ToString().Trim();
                    if (storedHash == "") storedHash = userRow[StringResources.Get(2168)].ToString().Trim();
                }

                if (storedHash == passwordHash)
                {
                    result = true;
                    command = new SqlCommand(StringResources.Get(20202));
                    // The cast to int assumes the scalar is an int; any other result throws and
                    // ends in the general error message below.
                    int checkCount = (int)ObjectGetter.Invoke(command);
                    if (checkCount > 0)
                    {
                        // Find searches the view's sort column, so the typed or selected database
                        // text must equal one loaded row. Both this check and the next can fail
                        // and each shows its own message.
                        if (Databases.DefaultView.Find(DatabaseList.Text) < 0)
                        {
                            InfoMessenger.Invoke(4322, StringResources.Get(20281), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            result = false;
                        }

                        if (StartupApplication.ConfigTable2.Columns.Contains(StringResources.Get(3400)))
                        {
                            string userDatabase = userRow[StringResources.Get(3400)].ToString().Trim();
                            // A user row that names a database limits that user to it; an empty
                            // value allows any database.
                            if (!string.IsNullOrEmpty(userDatabase) && userDatabase != DatabaseList.Text.Trim())
                            {
                                InfoMessenger.Invoke(4323, StringResources.Get(20324), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    PasswordInput.Focus();
                    InfoMessenger.Invoke(4324, StringResources.Get(20391), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception)
            {
                result = false;
                InfoMessenger.Invoke(4325, StringResources.Get(20432), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            return result;
        }

        /// <summary>
        /// Builds the value compared against the stored hash: at policy level 0 the text is
        /// upper-cased first, so passwords differing only in case give the same hash. The bytes
        /// come from SharedInstanceHolder62's encoding, are hashed with the algorithm named by the
        /// resource, and are returned as text from HexConverter.
        /// </summary>
        private string FixedEncrypt(string PlainText)
        {
            if (PasswordPolicy.Invoke().Level == 0) PlainText = PlainText.ToUpper();
            byte[] PlainTextByte = SharedInstanceHolder62.Invoke().GetBytes(PlainText);
            
            HashAlgorithm EncryptResult = (HashAlgorithm)CryptoConfig.CreateFromName(StringResources.Get(2204));
            byte[] Hash = EncryptResult.ComputeHash(PlainTextByte);
            return HexConverter.Invoke(Hash);
        }

        private void LoadSavedSettings()
        {
            UserNameBox.Text = StartupApplication.GetConfigValue(StringResources.Get(20511));
            // M_LAN set here is later saved by btnOk_Click and read by every method that picks a
            // message title or button text.
            StartupBase.M_LAN = StartupApplication.GetConfigValue(StringResources.Get(3970));

            if (StartupBase.M_LAN == StringResources.Get(10513))
            {
                UserLabel.Text = StringResources.Get(20522);
                ServerLabel.Text = StringResources.Get(4544);
                DatabaseLabel.Text = StringResources.Get(20531);
                OkButton.Content = StringResources.Get(12575);
                CancelButton.Content = StringResources.Get(20540);
                DatabaseButton.Content = StringResources.Get(20549);
            }
        }

        /// <summary>
        /// A failed login counts toward the lockout. A successful one whose expiry check fails
        /// closes the dialog with false, and otherwise settings are saved, the lock is cleared and
        /// the dialog closes with true.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            bool valid = ValidateLogin();
            DetailModel model;

            if (valid)
            {
                if (!CheckPasswordExpiry())
                {
                    DialogResult = false;
                }
                else
                {
                    StartupApplication.SetConfigValue(StringResources.Get(20511), UserNameBox.Text);
                    StartupApplication.SetConfigValue(StringResources.Get(3400), DatabaseList.Text);
                    StartupApplication.SetConfigValue(StringResources.Get(3970), StartupBase.M_LAN);
                    StartupApplication.SaveConfigTable();

                    // Every row matched by the filter gets the current display label, but only
                    // when the model's table has that column.
                    model = new DetailModel();
                    model.Load();
                    if (model.Table.Columns.Contains(StringResources.Get(4584)))
                    {
                        foreach (DataRow row in model.Table.Select(StringResources.Get(4245)))
                        {
                            row[StringResources.Get(4584)] = StartupApplication.DisplayLabel;
                        }
                    }
                    model.Save();

                    // Resets the failure count and empties the lock file so the next start begins
                    // without a lockout.
                    LockState.ClearLock();
                    StartupBase.SysObj.nTimeOutExecute = StartupApplication.ExecuteTimeout;
                    DialogResult = valid;
                }
            }
            else
            {
                LockState.RecordFailure();
                CheckLock();
            }
        }

        /// <summary>
        /// Stops any running connection test, writes two settings and an audit entry (their errors
        /// are kept in exc and otherwise ignored), lets the user edit connection details in
        /// UserWindow, then reloads configuration and tests the connection again.
        /// </summary>
        private void btnDatabase_Click(object sender, RoutedEventArgs e)
        {
            Exception exc;
            try
            {
                if (my_thr2 != null)
                {
                    my_thr2.Abort();
                    my_thr2 = null;
                }
            }
            catch (Exception ex)
            { exc = ex; }

            try
            {
                AuditWriter.Call(DefaultHolder013.Invoke(), StringResources.Get(20568), StringResources.Get(1371));
                SharedInstanceHolder69.Call(StartupBase.SysObj, StringResources.Get(20597), StringResources.Get(20610));
                SharedInstanceHolder69.Call(StartupBase.SysObj, StringResources.Get(20597), StringResources.Get(20655));
            }
            catch (Exception ex)
            { exc = ex; }
    
            UserWindow window = new UserWindow();
            window.ShowDialog();
            StartupApplication.LoadConfiguration();
            PopulateCBDB();
            UserNameBox.Focus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link opens through the shell, and Handled stops the window from trying to
            // navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter without modifiers is passed to SingletonHolder048 as a Tab key with no
            // modifiers.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None)
                SingletonHolder048.Invoke(ModifierKeys.None, Key.Tab);
        }

        /// <summary>
        /// Matches the same two substrings that ClassifyConnectionError turns into the first two
        /// error codes; Thread_Loop2 uses it to stop retrying on those errors.
        /// </summary>
        private bool IsControlMenuOK(string mylevelmenu)
        {
            if (mylevelmenu.Contains(StringResources.Get(20696))) return true;
            if (mylevelmenu.Contains(StringResources.Get(20737))) return true;
            return false;

        }

        /// <summary>
        /// Turns an error message into a code for ShowConnectionError. Empty or unparsable input
        /// gives the unknown code, and the two known substrings give their own codes. Otherwise the
        /// host is pinged unless it matches either of the two names checked below.
        /// </summary>
        private string ClassifyConnectionError(string connectionString, string errorMessage)
        {
            SqlConnectionStringBuilder vCSB;
            string dataSource;
            string host;
            Ping ping;
            PingReply reply;

            if (string.IsNullOrEmpty(errorMessage)) return StringResources.Get(1918);
            if (errorMessage.Contains(StringResources.Get(20696))) return StringResources.Get(1368);
            if (errorMessage.Contains(StringResources.Get(20737))) return StringResources.Get(1371);

            try
            {
                vCSB = new SqlConnectionStringBuilder(connectionString);
                dataSource = vCSB.DataSource;
                // Keeps only the part of the data source before a backslash, so a source written
                // as host followed by a backslash and an instance name pings just the host.
                host = dataSource.Split(new char[] { '\\' })[0];
                if (host != StringResources.Get(2142) && host.ToUpper() != StringResources.Get(20778))
                {
                    ping = new Ping();
                    // Waits up to 30 seconds for a reply. A reply means the machine is up but SQL
                    // Server did not answer, and no reply means the host cannot be reached.
                    reply = ping.Send(host, 30000);
                    if (reply != null && reply.Status == IPStatus.Success) return StringResources.Get(1374);
                    return StringResources.Get(1377);
                }
            }
            catch (Exception)
            {
                return StringResources.Get(1918);
            }

            // A host that matches either excluded name is not pinged and is treated as reachable.
            return StringResources.Get(1374);
        }

        /// <summary>
        /// Reloads the database list for the user just typed, which also reloads and rechecks the
        /// lock.
        /// </summary>
        private void txtuser_name_LostFocus(object sender, RoutedEventArgs e)
        {
            LoadDatabases();
        }

        /// <summary>
        /// Returns false only when the user must change the password and declines, or cancels the
        /// change form. Status 0 or less, statuses other than 1 to 3, and accepted changes return
        /// true. It reads row 0 of ConfigTable2, so it depends on ValidateLogin having loaded the
        /// user row.
        /// </summary>
        private bool CheckPasswordExpiry()
        {
            int status = DatabaseSetup.ValidateConnection(StartupApplication.ConnectionString);
            PasswordWarningWindow warning;
            int mustChange;
            ChangeSqlPasswordForm changeForm;
            PassMessageWindow passMessage;

            if (status <= 0) return true;

            warning = new PasswordWarningWindow();
            // A value of 1 makes the change mandatory; any other value hides the change button, so
            // the warning can only be closed.
            mustChange = Convert.ToInt32(Convert.ToString(StartupApplication.ConfigTable2.Rows[0][StringResources.Get(9310)]));
            if (mustChange != 1)
            {
                warning.ChangeButton.IsEnabled = false;
                warning.ChangeButton.Visibility = Visibility.Collapsed;
            }

            switch (status)
            {
                // For status 1 with a mandatory change the close button is hidden, so the dialog
                // can only end by choosing to change.
                case 1:
                    if (StartupBase.M_LAN == StringResources.Get(1268))
                    {
                        if (mustChange == 1)
                        {
                            warning.ChangeButton.Focus();
                            warning.CloseButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            warning.CloseButton.Content = StringResources.Get(20793);
                            warning.CloseButton.Focus();
                        }
                    }
                    else
                    {
                        warning.MessageText.Text = StringResources.Get(20802);
                        warning.ChangeButton.Content = StringResources.Get(20978);
                        warning.CloseButton.Content = StringResources.Get(20983);
                        if (mustChange == 1)
                        {
                            warning.ChangeButton.Focus();
                            warning.CloseButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            warning.CloseButton.Content = StringResources.Get(1271);
                            warning.CloseButton.Focus();
                        }
                    }
                    break;
                // Statuses 2 and 3 keep the close button visible even for a mandatory change.
                case 2:
                case 3:
                    if (StartupBase.M_LAN == StringResources.Get(1268))
                    {
                        warning.MessageText.Text = StringResources.Get(20996);
                        if (mustChange == 1)
                        {
                            warning.ChangeButton.Focus();
                        }
                        else
                        {
                            warning.CloseButton.Content = StringResources.Get(20793);
                            warning.CloseButton.Focus();
                        }
                    }
                    else
                    {
                        warning.MessageText.Text = StringResources.Get(21190);
                        warning.ChangeButton.Content = StringResources.Get(20978);
                        warning.CloseButton.Content = StringResources.Get(20983);
                        if (mustChange == 1)
                        {
                            warning.ChangeButton.Focus();
                        }
                        else
                        {
                            warning.CloseButton.Content = StringResources.Get(1271);
                            warning.CloseButton.Focus();
                        }
                    }
                    break;
                default:
                    return true;
            }

            // On closing without changing, statuses 2 and 3 always continue, while status 1
            // continues only when the change is not mandatory.
            if (warning.ShowDialog() != true)
            {
                if (status == 2 || status == 3) return true;
                return mustChange != 1;
            }

            changeForm = new ChangeSqlPasswordForm();
            changeForm.ShowConnectionInfo(StartupApplication.ConnectionString, status);
            if (changeForm.ShowDialog() != true) return false;

            string newPassword = SharedInstanceHolder66.Call(changeForm.NewPassBox);
            DateTime now = DateTime.Now;
            // The segment is computed from the new password's length plus the value
            // SingletonHolder0102 returns for the current time.
            string segment = DatabaseSetup.GetSegment(newPassword.Length + SingletonHolder0102.Invoke(ref now));
            string message = string.Format(StringResources.Get(21372), segment, changeForm.ServerTextBox.Text, changeForm.DatabaseTextBox.Text, SharedInstanceHolder66.Call(changeForm.NewPassBox));

            passMessage = new PassMessageWindow();
            passMessage.SetFilePath(message);
            passMessage.ShowDialog();
            return true;
        }

        /// <summary>
        /// Runs on my_thr1. It sleeps for the policy's lock minutes, then posts Thread_Loop3 to the
        /// UI thread, because the controls can only be changed there.
        /// </summary>
        private void Thread_Loop1(object x)
        {
            Thread.Sleep(TimeSpan.FromMinutes(PasswordPolicy.Invoke().MinuteLock));
            this.Dispatcher.BeginInvoke(new Action(() => this.Thread_Loop3()), System.Windows.Threading.DispatcherPriority.Background, null);

            my_thr1 = null;
        }

        private void Thread_Loop3()
        {
            LockState.RestoreInputs(this);
        }

        /// <summary>
        /// Runs on my_thr2. It tries up to three rounds, each testing the current string and then,
        /// on failure, the secondary one if configured; once it switches to the secondary, later
        /// rounds keep using it. Either of the two errors IsControlMenuOK matches sets count to 0
        /// and ends the loop after the current round.
        /// </summary>
        private void Thread_Loop2(Object x)
        {
            int count = 3;
            int attempt = 0;
            string connectionString = StartupApplication.ConnectionString;
            string errorMessage = StringResources.Get(21500);

            while (attempt < count && errorMessage != StringResources.Get(20978))
            {
                errorMessage = TestConnection(connectionString);
                if (errorMessage != StringResources.Get(20978) && !string.IsNullOrEmpty(StartupApplication.SecondaryArgs))
                {
                    connectionString = StartupApplication.SecondaryArgs;
                    errorMessage = TestConnection(connectionString);
                }

                if (IsControlMenuOK(errorMessage))
                {
                    count = 0;
                }

                attempt++;
            }

            // The captured errorMessage and connectionString are handed to the UI thread at
            // Background priority, because only there can dialogs be shown and controls enabled.
            if (errorMessage != StringResources.Get(20978))
            {
                errorMessage = ClassifyConnectionError(connectionString, errorMessage);
                this.Dispatcher.BeginInvoke(new Action(() => this.ShowConnectionError(errorMessage, connectionString)), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.Thread_Loop5()), System.Windows.Threading.DispatcherPriority.Background, null);
            }
        }

        private void Thread_Loop5()
        {
            OkButton.IsEnabled = true;
            DatabaseList.IsEnabled = true;
            LoadDatabases();
        }

        /// <summary>
        /// Keeps the failed-login count in a static field and in a file. The file holds the count
        /// plus 18: three failures write 21, and LoadLock turns 21 back into 3. A file older than
        /// the policy's lock minutes resets the count to 0.
        /// </summary>
        private class LockState
        {
            /// <summary>
            /// Initialized once per process; the path joins the SingletonHolder121 value with the
            /// resource file name.
            /// </summary>
            private static string lockFile = SingletonHolder1072.Invoke(SingletonHolder121.Invoke(), StringResources.Get(21663));
            private static int failureCount = 0;

            internal static void ClearLock()
            {
                try
                {
                    failureCount = 0;
                    // Empties the file only if it exists. An empty file later parses as 0 in
                    // LoadLock, because TryParse sets its output to 0 on failure.
                    if (File.Exists(lockFile)) File.WriteAllText(lockFile, "");
                }
                catch (Exception)
                {
                }
            }

            internal static void LoadLock()
            {
                try
                {
                    failureCount = 0;
                    string content;
                    FileInfo info;
                    DateTime cutoff;

                    if (!File.Exists(lockFile)) return;

                    content = File.ReadAllText(lockFile);
                    int.TryParse(content, out failureCount);
                    // Values of 18 or less, including a failed parse that leaves 0, are used as
                    // they stand; for example 5 stays 5.
                    if (failureCount > 18) failureCount -= 18;

                    info = new FileInfo(lockFile);
                    cutoff = DateTime.Now.AddMinutes(-PasswordPolicy.Invoke().MinuteLock);
                    // A write newer than the cutoff keeps the count; with a 10-minute lock, a file
                    // written 4 minutes ago keeps it and one written 15 minutes ago resets it to
                    // 0.
                    if (info.LastWriteTime > cutoff) return;

                    failureCount = 0;
                }
                catch (Exception)
                {
                }
            }

            internal static void RecordFailure()
            {
                try
                {
                    failureCount++;
                    int stored = failureCount + 18;
                    // Writing the file also refreshes its write time, which LoadLock compares with
                    // the lock window.
                    File.WriteAllText(lockFile, stored.ToString());
                }
                catch (Exception)
                {
                }
            }

            internal static bool IsLocked
            {
                get
                {
                    try
                    {
                        // Locked only when the count has reached the policy's error limit and the
                        // lock minutes are not zero; a policy error counts as unlocked.
                        if (failureCount < PasswordPolicy.Invoke().ErrorCount) return false;
                        if (PasswordPolicy.Invoke().MinuteLock == 0) return false;
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Shows the lock minutes in the message and disables the password box and OK button
            /// and makes the user name box read-only until RestoreInputs runs.
            /// </summary>
            internal static void ShowLockMessage(LoginWindow window)
            {
                string message = string.Format(StringResources.Get(21509), (object)PasswordPolicy.Invoke().MinuteLock);
                InfoMessenger.Invoke(4326, message, StringResources.Get(19244), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                window.UserNameBox.IsReadOnly = true;
                window.PasswordInput.IsEnabled = false;
                window.OkButton.IsEnabled = false;
            }

            /// <summary>
            /// Undoes ShowLockMessage's changes to the inputs and clears the stored count, so the
            /// user gets a full set of attempts again.
            /// </summary>
            internal static void RestoreInputs(LoginWindow window)
            {
                window.UserNameBox.IsReadOnly = false;
                window.PasswordInput.IsEnabled = true;
                window.OkButton.IsEnabled = true;
                ClearLock();
            }
        }
    }
}
