/*
 * Runs the login dialog. When the window loads, a background thread tests the configured SQL
 * connection, trying each attempt on a thread-pool worker. It then posts back to the UI thread
 * either to show a diagnosed error or to fill the database list and enable login. OK checks the
 * typed password's hash against the user row, which another pool worker loads into
 * MainApplication.CurrentUserTable. On success it saves the choices to config; on failure it bumps
 * a failed-attempt counter, kept in a temp file, that can lock the fields for a set number of
 * minutes.
 */
#pragma warning disable 1591

namespace App {
    using System;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using JalroTra;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    
    public partial class LoginWindow : Window {
        /// <summary>
        /// Holds the database list from LoadDatabaseList, and StartConnectionCheck empties it. Its
        /// DefaultView is sorted on the config database column, which DefaultView.Find in
        /// ValidateLogin needs, because Find searches only the sort key.
        /// </summary>
        public DataTable databases = new DataTable();
        /// <summary>
        /// The thread that sleeps through a lockout before re-enabling the fields; OnClosing aborts
        /// it.
        /// </summary>
        private System.Threading.Thread lockoutThread = null;
        /// <summary>
        /// The thread running CheckConnection; it is aborted before each new check and when the
        /// window closes.
        /// </summary>
        private System.Threading.Thread connectionThread = null;
        
        /// <summary>
        /// Applies the shared form theme's font family and size, and centres the window on screen.
        /// </summary>
        public LoginWindow() {
            this.InitializeComponent();
            StandardFormTheme standardTheme = new StandardFormTheme();
            this.FontFamily = new FontFamily(standardTheme.FormFontName);
            this.FontSize = standardTheme.FormFontSize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        
        /// <summary>
        /// The window title comes from the first row of MainApplication.RecordTable. ApplyLanguage
        /// fills in the saved user name, then the connection check starts, which keeps OK disabled
        /// until a connection succeeds.
        /// </summary>
        private void FrmLogin_Loaded(object sender, RoutedEventArgs e) {
            this.Title = MainApplication.RecordTable.Rows[0][StringTable.ReadString(1223)].ToString();
            this.txtUserName.Focus();
            this.ApplyLanguage();
            this.StartConnectionCheck();
        }
        
        /// <summary>
        /// Does nothing unless the shared counter has reached the policy limit. Otherwise it
        /// disables the inputs and starts a thread that waits out the lock period, then re-enables
        /// them through the dispatcher.
        /// </summary>
        private void CheckLockout() {
            if (!LoginWindow.LoginLockout.IsLockedOut) {
                return;
            }
            LoginWindow.LoginLockout.DisableLoginFields(this);
            this.lockoutThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.WaitForLockout));
            this.lockoutThread.Start();
        }
        
        /// <summary>
        /// Aborts both background threads so that neither later posts work to a closed window; any
        /// exception from Abort is swallowed so closing always goes ahead.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            try {
                if (lockoutThread != null) {
                    lockoutThread.Abort();
                    lockoutThread = null;
                }
                if (connectionThread != null) {
                    connectionThread.Abort();
                    connectionThread = null;
                }
            }
            catch {
            }
            base.OnClosing(e);
        }
        
        /// <summary>
        /// Disables OK and the database combo for the length of the check, and stops any check
        /// already running. Pools are cleared so the test opens a fresh physical connection. SysObj
        /// is replaced with a new SystemObject, which a successful TryConnect then fills with the
        /// working connection string.
        /// </summary>
        private void StartConnectionCheck() {
            this.btnOk.IsEnabled = false;
            this.cmbDatabase.IsEnabled = false;
            try {
                if (connectionThread != null) {
                    connectionThread.Abort();
                    connectionThread = null;
                }
            }
            catch {
            }
            SqlConnection.ClearAllPools();
            JalroTra.StartupBase.SysObj = new SystemObject();
            this.databases.Rows.Clear();
            this.cmbDatabase.ItemsSource = null;
            connectionThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.CheckConnection));
            connectionThread.Start();
        }
        
        /// <summary>
        /// Runs on the UI thread once the connection works. It fills and sorts the combo, selects
        /// the database saved in config, and then reloads the persisted lockout state, so that a
        /// lockout from an earlier run is enforced again. Any failure is reported through
        /// ErrorHandler.
        /// </summary>
        private void LoadDatabaseList() {
            try {
                string q = StringTable.ReadString(9642);
                DataSet dataSet = DbHelper.GetDataSet(DbHelper.CreateCommand(q));
                this.databases = dataSet.Tables[0];
                this.databases.DefaultView.Sort = StringTable.ReadString(4049);
                this.cmbDatabase.ItemsSource = this.databases.DefaultView;
                string savedDatabase = MainApplication.GetConfigValue(StringTable.ReadString(4049));
                // With zero rows nothing is selected; with one row that row is selected. In both
                // cases the combo stays disabled and out of the tab order, since there is no
                // choice to make.
                if (this.databases.DefaultView.Count < 2) {
                    if (this.databases.DefaultView.Count > 0) this.cmbDatabase.SelectedItem = this.databases.DefaultView[0];
                    this.cmbDatabase.IsEnabled = false;
                    this.cmbDatabase.IsTabStop = false;
                }
                else {
                    this.cmbDatabase.IsEnabled = true;
                    this.cmbDatabase.IsTabStop = true;
                }
                // Matching ignores leading and trailing spaces on both sides, so a saved value of
                // "Main " still selects a row "Main".
                foreach (System.Data.DataRowView rowView in this.databases.DefaultView) {
                    if (rowView[StringTable.ReadString(4049)].ToString().Trim() == savedDatabase.Trim()) {
                        this.cmbDatabase.SelectedItem = rowView;
                        break;
                    }
                }
                // Falls back to the first row when the saved name matched nothing, so a non-empty
                // list always ends with a selection.
                if (this.cmbDatabase.SelectedItem == null && this.databases.DefaultView.Count > 0) this.cmbDatabase.SelectedItem = this.databases.DefaultView[0];
                // The counter is reloaded from the lock file before CheckLockout reads it.
                LoginWindow.LoginLockout.ClearLockout();
                CheckLockout();
            }
            catch (Exception Exc) {
                ErrorHandler.Show(Exc);
            }
        }
        
        /// <summary>
        /// Turns a status code from DiagnoseConnection into a message box. The name shown in the
        /// message defaults to a fixed string; it is replaced by the connection string's Initial
        /// Catalog when that string parses, and stays at the default when it does not.
        /// </summary>
        private void ShowConnectionError(string status, string connectionString) {
            string serverName = StringTable.ReadString(9737);
            try {
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
                serverName = sqlConnectionStringBuilder.InitialCatalog.Trim();
                this.Activate();
            }
            catch {
            }
            string caption = StringTable.ReadString(4131);
            // The caption, and the second caption picked below, depend on whether
            // StartupBase.M_LAN differs from a fixed value.
            if (JalroTra.StartupBase.M_LAN != StringTable.ReadString(992)) caption = StringTable.ReadString(9746);
            // Each recognised status shows its own message and returns; any other status falls
            // through to the generic message at the end.
            if (status == StringTable.ReadString(3430)) {
                caption = StringTable.ReadString(9757);
                if (JalroTra.StartupBase.M_LAN != StringTable.ReadString(992)) caption = StringTable.ReadString(9784);
                MessageBoxEx.Show(6781, StringTable.ReadString(9805), caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (status == StringTable.ReadString(6667)) {
                MessageBoxEx.Show(6782, string.Format(StringTable.ReadString(9870), serverName), caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (status == StringTable.ReadString(6677)) {
                MessageBoxEx.Show(6783, StringTable.ReadString(9971), caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            MessageBoxEx.Show(6784, StringTable.ReadString(10056), caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        
        /// <summary>
        /// Queues one ConnectionWorker attempt and blocks for up to 3000 ms. TryConnect signals
        /// doneEvent only after a successful connect, so a failed attempt always waits the full
        /// 3000 ms, and its exception text is then returned. An empty resultMessage means the
        /// worker wrote nothing in time, and a fixed status is returned instead. The worker is not
        /// stopped, so it may finish later and still update SysObj.
        /// </summary>
        private string TestConnection(string connectionString) {
            LoginWindow.ConnectionTestState testState = new LoginWindow.ConnectionTestState();
            testState.connectionString = connectionString;
            testState.resultMessage = "";
            try {
                LoginWindow.ConnectionWorker worker = new LoginWindow.ConnectionWorker();
                worker.state = testState;
                worker.doneEvent = new System.Threading.ManualResetEvent(false);
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(worker.TryConnect));
                worker.doneEvent.WaitOne(3000);
                if (testState.resultMessage == "") {
                    return StringTable.ReadString(10119);
                }
                return testState.resultMessage;
            }
            catch {
                return StringTable.ReadString(10150);
            }
        }
        
        /// <summary>
        /// Checks the user name, password and database choice, showing a message and returning
        /// false at the first problem. The password is hashed before any query runs.
        /// </summary>
        private bool ValidateLogin() {
            string message = StringTable.ReadString(4131);
            if (JalroTra.StartupBase.M_LAN != StringTable.ReadString(992)) message = StringTable.ReadString(9746);
            bool isValid = false;
            string passwordHash = this.HashPassword(this.txtPassword.Password);
            try {
                LoginWindow.DataLoadWorker loadWorker = new LoginWindow.DataLoadWorker();
                loadWorker.queryState = new LoginWindow.QueryState();
                string userQuery = StringTable.ReadString(10165);
                // Clearing first means a user query that times out or fails leaves zero rows,
                // which is then reported below as an unknown user.
                MainApplication.CurrentUserTable.Rows.Clear();
                MainApplication.CurrentUserTable.Clear();
                try {
                    // A probe query chooses the user query: a null scalar picks the alternative,
                    // and any exception leaves the default.
                    loadWorker.queryState.command = DbHelper.CreateCommand(StringTable.ReadString(10333));
                    object result = loadWorker.queryState.command.ExecuteScalar();
                    if (result == null) userQuery = StringTable.ReadString(10537);
                }
                catch {
                }
                loadWorker.queryState.command = DbHelper.CreateCommand(userQuery);
                // The user name goes in as a VarChar parameter, not as part of the SQL text.
                loadWorker.queryState.command.Parameters.Add(StringTable.ReadString(6946), SqlDbType.VarChar).Value = this.txtUserName.Text;
                loadWorker.doneEvent = new System.Threading.ManualResetEvent(false);
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(loadWorker.LoadDataCallback));
                // Waits PollIntervalSeconds * 1000 ms for the load; for example, 30 gives a 30000
                // ms wait.
                loadWorker.doneEvent.WaitOne(MainApplication.PollIntervalSeconds * 1000);
                if (MainApplication.CurrentUserTable.Rows.Count <= 0) {
                    MessageBoxEx.Show(4321, StringTable.ReadString(10640), message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    this.txtUserName.Focus();
                    return false;
                }
                string storedHash = MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(10697)].ToString().Trim();
                // Under a policy with IsNewPassword, the second hash column is compared; if it is
                // empty, the first hash column is used instead.
                if (PasswordPolicy.GetPolicy().IsNewPassword) {
                    storedHash = MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(10714)].ToString().Trim();
                    if (storedHash == "") storedHash = MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(10697)].ToString().Trim();
                }
                if (storedHash == passwordHash) {
                    isValid = true;
                    loadWorker.queryState.command = DbHelper.CreateCommand(StringTable.ReadString(10733));
                    // The cast expects the scalar to be an int. Any other type throws, and the
                    // outer catch reports that as a generic failure.
                    int databaseCount = (int)loadWorker.queryState.command.ExecuteScalar();
                    if (databaseCount > 0) {
                        // Find returns -1 when the combo text is not a key of the sorted view, so
                        // text typed by hand that matches no listed database is rejected.
                        if (this.databases.DefaultView.Find(this.cmbDatabase.Text) < 0) {
                            MessageBoxEx.Show(4322, StringTable.ReadString(10812), message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            isValid = false;
                        }
                        if (MainApplication.CurrentUserTable.Columns.Contains(StringTable.ReadString(4049))) {
                            // When the user row names a database, it must equal the selected one
                            // after trimming. An empty value places no restriction.
                            if (!string.IsNullOrEmpty(MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(4049)].ToString().Trim()) && MainApplication.CurrentUserTable.Rows[0][StringTable.ReadString(4049)].ToString().Trim() != this.cmbDatabase.Text.Trim()) {
                                MessageBoxEx.Show(4323, StringTable.ReadString(4064), message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                isValid = false;
                            }
                        }
                    }
                }
                else {
                    isValid = false;
                    this.txtPassword.Focus();
                    MessageBoxEx.Show(4324, StringTable.ReadString(10855), message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch {
                isValid = false;
                MessageBoxEx.Show(4325, StringTable.ReadString(10896), message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return isValid;
        }
        
        /// <summary>
        /// Hashes the UTF-8 bytes with the algorithm that CryptoConfig resolves by name and returns
        /// the result as Base64. At policy Level 0 the text is uppercased first, so "abc" and "ABC"
        /// give the same hash and matching ignores case.
        /// </summary>
        private string HashPassword(string password) {
            if (PasswordPolicy.GetPolicy().Level == 0) password = password.ToUpper();
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            byte[] hashBytes = ((HashAlgorithm)CryptoConfig.CreateFromName(StringTable.ReadString(10975))).ComputeHash(passwordBytes);
            return Convert.ToBase64String(hashBytes);
        }
        
        /// <summary>
        /// Prefills the user name saved in config. The control labels are replaced only when the
        /// config language value equals one fixed string; otherwise the labels set in XAML stay.
        /// </summary>
        private void ApplyLanguage() {
            this.txtUserName.Text = MainApplication.GetConfigValue(StringTable.ReadString(10982));
            if (MainApplication.GetConfigValue(StringTable.ReadString(7032)) == StringTable.ReadString(7018)) {
                this.lblServerInfo.Text = StringTable.ReadString(10993);
                this.lblUserName.Text = StringTable.ReadString(3029);
                this.lblDatabase.Text = StringTable.ReadString(11002);
                this.btnOk.Content = StringTable.ReadString(8359);
                this.btnCancel.Content = StringTable.ReadString(11011);
                this.btnDatabase.Content = StringTable.ReadString(11020);
            }
        }
        
        /// <summary>
        /// On success, it persists the user name, database and M_LAN, then writes
        /// MainApplication.AuthToken into the selected rows of the XML user store when that column
        /// exists. It then clears the failed-attempt counter, copies the execute timeout to SysObj,
        /// and closes the dialog by setting DialogResult to true. On failure, the attempt is
        /// counted and a lockout may start.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e) {
            var isValid = this.ValidateLogin();
            if (isValid) {
                MainApplication.SetConfigValue(StringTable.ReadString(10982), this.txtUserName.Text);
                MainApplication.SetConfigValue(StringTable.ReadString(4049), this.cmbDatabase.Text);
                MainApplication.SetConfigValue(StringTable.ReadString(7032), JalroTra.StartupBase.M_LAN);
                MainApplication.SaveConfigTable();
                XmlTableStore USR = new XmlTableStore();
                USR.LoadTable();
                if (USR.Table.Columns.Contains(StringTable.ReadString(2963))) {
                    var rows = USR.Table.Select(StringTable.ReadString(3403));
                    foreach (var row in rows) row[StringTable.ReadString(2963)] = MainApplication.AuthToken;
                }
                USR.SaveTable();
                LoginWindow.LoginLockout.ResetAttempts();
                JalroTra.StartupBase.SysObj.nTimeOutExecute = MainApplication.TimeOutExecute;
                this.DialogResult = isValid;
            }
            else {
                LoginWindow.LoginLockout.RecordFailedAttempt();
                CheckLockout();
            }
        }
        
        /// <summary>
        /// Stops the running check, writes the setup settings (errors ignored) and opens
        /// DatabaseSetupWindow modally. After that it reloads configuration and restarts the check,
        /// so the new settings are tested.
        /// </summary>
        private void btnDatabase_Click(object sender, RoutedEventArgs e) {
            try {
                if (connectionThread != null) {
                    connectionThread.Abort();
                    connectionThread = null;
                }
            }
            catch (Exception) {
            }
            try {
                SettingsFile.WriteValue(Environment.CurrentDirectory, StringTable.ReadString(11039), StringTable.ReadString(6667));
                JalroTra.StartupBase.SysObj.SetSetting(StringTable.ReadString(11068), StringTable.ReadString(11081));
                JalroTra.StartupBase.SysObj.SetSetting(StringTable.ReadString(11068), StringTable.ReadString(11126));
            }
            catch (Exception) {
            }
            DatabaseSetupWindow LS = new DatabaseSetupWindow();
            LS.ShowDialog();
            MainApplication.LoadConfiguration();
            this.StartConnectionCheck();
            this.txtUserName.Focus();
        }
        
        /// <summary>
        /// Opens the link's absolute URI through the shell and marks the event handled, so the
        /// window does not try to navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        
        /// <summary>
        /// Return with no modifier keys is turned into a Tab key press, so Enter moves focus to the
        /// next field.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key != Key.Return || Keyboard.Modifiers != ModifierKeys.None) return;
            KeyboardHelper.SendKey(ModifierKeys.None, Key.Tab);
        }
        
        /// <summary>
        /// Returns true when the message contains either of two fixed substrings. CheckConnection
        /// uses this to stop retrying, since these errors will not clear up on their own.
        /// </summary>
        private bool IsLoginError(string message) {
            if (message.Contains(StringTable.ReadString(11167))) return true;
            if (message.Contains(StringTable.ReadString(11208))) return true;
            return false;
        }
        
        /// <summary>
        /// Sorts a failed connection message into a status for ShowConnectionError. The two
        /// substrings that IsLoginError checks map to their own statuses. Otherwise the host is
        /// taken from DataSource, dropping any instance part ("srv\inst" gives "srv"), and pinged
        /// with a 30-second timeout; a reply means the host is reachable, and no reply gives a
        /// different status. Hosts equal to either of two fixed names skip the ping and get the
        /// reachable status. Parse or Send exceptions, such as an unresolvable host, give the same
        /// status as an empty message.
        /// </summary>
        private string DiagnoseConnection(string connectionString, string message) {
            if (string.IsNullOrEmpty(message)) return StringTable.ReadString(2984);
            if (message.Contains(StringTable.ReadString(11167))) return StringTable.ReadString(3430);
            if (message.Contains(StringTable.ReadString(11208))) return StringTable.ReadString(6667);
            try {
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
                string dataSource = sqlConnectionStringBuilder.DataSource;
                string host = dataSource.Split(new char[] {
                            '\\'}) [0];
                if (host != StringTable.ReadString(5914) && host.ToUpper() != StringTable.ReadString(11249)) {
                    Ping pingSender = new Ping();
                    PingReply reply = pingSender.Send(host, (30 * 1000));
                    if (!(reply == null) && reply.Status == IPStatus.Success) {
                        return StringTable.ReadString(6677);
                    }
                    return StringTable.ReadString(6680);
                }
            }
            catch {
                return StringTable.ReadString(2984);
            }
            return StringTable.ReadString(6677);
        }

        /// <summary>
        /// Tracks failed logins in one static counter for the whole process and mirrors it to a
        /// temp file, so the count and its age survive a restart. The file stores the count plus
        /// 18: a third failure writes "21", and ClearLockout reads that back as 3.
        /// </summary>
        private class LoginLockout {
            public LoginLockout() {
            }
            
            /// <summary>
            /// The file sits in the current user's temp folder, under a fixed name.
            /// </summary>
            private static string lockFilePath = Path.Combine(Path.GetTempPath(), StringTable.ReadString(11501));
            private static int failedAttempts = 0;
            
            /// <summary>
            /// Zeroes the counter and empties the file only if the file exists; it never creates
            /// the file.
            /// </summary>
            internal static void ResetAttempts() {
                try {
                    failedAttempts = 0;
                    if (File.Exists(lockFilePath)) File.WriteAllText(lockFilePath, "");
                }
                catch {
                }
            }
            
            /// <summary>
            /// Reloads the counter from the file and keeps it only while the file is newer than
            /// MinuteLock minutes. With MinuteLock 15, a file written 10 minutes ago keeps its
            /// count, and one written 20 minutes ago resets it to 0. A missing or empty file also
            /// gives 0, and a stored value of 18 or less is kept as read.
            /// </summary>
            internal static void ClearLockout() {
                try {
                    failedAttempts = 0;
                    if (!File.Exists(lockFilePath)) return;
                    string content = File.ReadAllText(lockFilePath);
                    int.TryParse(content, out failedAttempts);
                    if (failedAttempts > 18) failedAttempts -= 18;
                    System.IO.FileInfo lockFile = new System.IO.FileInfo(lockFilePath);
                    System.DateTime lockLimit = System.DateTime.Now.AddMinutes(-PasswordPolicy.GetPolicy().MinuteLock);
                    if (lockFile.LastWriteTime > lockLimit) return;
                    failedAttempts = 0;
                }
                catch {
                }
            }
            
            /// <summary>
            /// The write also refreshes the file's LastWriteTime, which ClearLockout uses to time
            /// the lock.
            /// </summary>
            internal static void RecordFailedAttempt() {
                try {
                    failedAttempts = failedAttempts + 1;
                    File.WriteAllText(lockFilePath, (failedAttempts + 18).ToString());
                }
                catch {
                }
            }
            
            /// <summary>
            /// True only when the count has reached the policy's ErrorCount and MinuteLock is
            /// nonzero; with ErrorCount 3, the third failure locks. If reading the policy throws,
            /// the result is false.
            /// </summary>
            internal static bool IsLockedOut {
                get {
                    try {
                        if (failedAttempts < PasswordPolicy.GetPolicy().ErrorCount) return false;
                        if (PasswordPolicy.GetPolicy().MinuteLock == 0) return false;
                        return true;
                    }
                    catch {
                    }
                    return false;
                }
            }
            
            /// <summary>
            /// Shows the lock message with the minute count, then blocks input. The user name
            /// becomes read-only rather than disabled, so it stays readable.
            /// </summary>
            internal static void DisableLoginFields(LoginWindow window) {
                string lockMessage = string.Format(StringTable.ReadString(11347), PasswordPolicy.GetPolicy().MinuteLock);
                MessageBoxEx.Show(4326, lockMessage, StringTable.ReadString(4131), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                window.txtUserName.IsReadOnly = true;
                window.txtPassword.IsEnabled = false;
                window.btnOk.IsEnabled = false;
            }
            
            /// <summary>
            /// Reverses DisableLoginFields and clears the counter and the file, so the next failure
            /// counts from 1.
            /// </summary>
            internal static void EnableLoginFields(LoginWindow window) {
                window.txtUserName.IsReadOnly = false;
                window.txtPassword.IsEnabled = true;
                window.btnOk.IsEnabled = true;
                ResetAttempts();
            }
        }

        /// <summary>
        /// Carries the final status and connection string from the connection thread, so that
        /// ShowConnectionSetupError can run on the UI thread through Dispatcher.BeginInvoke.
        /// </summary>
        private sealed class ConnectionSetupContext {
            public LoginWindow owner;
            public string connectionString;
            public string statusMessage;
            public ConnectionSetupContext() {
            }
            
            public void ShowConnectionSetupError() {
                owner.ShowConnectionError(statusMessage, connectionString);
            }
        }

        /// <summary>
        /// Shared between TestConnection and its worker. An empty resultMessage means the worker
        /// has written nothing yet.
        /// </summary>
        private sealed class ConnectionTestState {
            public string connectionString;
            public string resultMessage;
            public ConnectionTestState() {
            }
        }

        private sealed class ConnectionWorker {
            public LoginWindow.ConnectionTestState state;
            public System.Threading.ManualResetEvent doneEvent;
            public ConnectionWorker() {
            }
            
            /// <summary>
            /// Opens and closes a connection to prove it works. On success it makes this string the
            /// default in SysObj, sets one connection slot holding a new unopened connection,
            /// writes the success marker and signals. On failure it records the exception text and
            /// returns without signalling.
            /// </summary>
            public void TryConnect(object threadContext) {
                try {
                    System.Data.SqlClient.SqlConnection conWH = new System.Data.SqlClient.SqlConnection(state.connectionString);
                    conWH.Open();
                    conWH.Close();
                    JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING = state.connectionString;
                    JalroTra.StartupBase.SysObj.SetConnectionCount(1U);
                    JalroTra.StartupBase.SysObj.QConnection[0] = new System.Data.SqlClient.SqlConnection(state.connectionString);
                    state.resultMessage = StringTable.ReadString(11342);
                }
                catch (Exception Exc) {
                    state.resultMessage = Exc.Message;
                    return;
                }
                this.doneEvent.Set();
            }
        }

        /// <summary>
        /// Holds the command that ValidateLogin builds and DataLoadWorker runs.
        /// </summary>
        private sealed class QueryState {
            public System.Data.SqlClient.SqlCommand command;
            public QueryState() {
            }
        }

        private sealed class DataLoadWorker {
            public LoginWindow.QueryState queryState;
            public System.Threading.ManualResetEvent doneEvent;
            public DataLoadWorker() {
            }
            
            /// <summary>
            /// Replaces MainApplication.CurrentUserTable with the first result table. Errors are
            /// swallowed, which leaves the table ValidateLogin cleared, and doneEvent is set in
            /// every case so the waiter is released.
            /// </summary>
            public void LoadDataCallback(object threadContext) {
                try {
                    System.Data.DataSet dataSet = DbHelper.GetDataSet(queryState.command);
                    MainApplication.CurrentUserTable = dataSet.Tables[0];
                }
                catch {
                }
                this.doneEvent.Set();
            }
        }

        /// <summary>
        /// Sleeps on the lockout thread for the policy's MinuteLock minutes. It then posts
        /// UnlockLogin to the dispatcher, because the controls may be changed only on the UI
        /// thread.
        /// </summary>
        private void WaitForLockout(object threadContext) {
            System.Threading.Thread.Sleep(TimeSpan.FromMinutes(PasswordPolicy.GetPolicy().MinuteLock));
            this.Dispatcher.BeginInvoke(new Action(this.UnlockLogin), System.Windows.Threading.DispatcherPriority.Background);
            lockoutThread = null;
        }

        /// <summary>
        /// Runs on the UI thread, posted by WaitForLockout.
        /// </summary>
        private void UnlockLogin() {
            LoginWindow.LoginLockout.EnableLoginFields(this);
        }

        /// <summary>
        /// Makes up to three rounds while the status is not the success marker. Each round tests
        /// the current string; if that fails and DatabaseName is set, it switches to DatabaseName
        /// for this and later tests. A login error sets the limit to 0, so the loop ends after that
        /// round. Each test can take 3 s, so three rounds of two tests can take about 18 s before
        /// diagnosis. The outcome is posted to the UI thread as an error or as OnConnectionReady.
        /// </summary>
        private void CheckConnection(object threadContext) {
            int i = 3;
            int iLine = 0;
            LoginWindow.ConnectionSetupContext setupContext = new LoginWindow.ConnectionSetupContext();
            setupContext.owner = this;
            setupContext.connectionString = MainApplication.ConnectionString;
            setupContext.statusMessage = StringTable.ReadString(11333);
            
            while (iLine < i && setupContext.statusMessage != StringTable.ReadString(11342)) {
                setupContext.statusMessage = TestConnection(setupContext.connectionString);
                if (setupContext.statusMessage != StringTable.ReadString(11342) && !string.IsNullOrEmpty(MainApplication.DatabaseName)) {
                    setupContext.connectionString = MainApplication.DatabaseName;
                    setupContext.statusMessage = TestConnection(setupContext.connectionString);
                }
                if (IsLoginError(setupContext.statusMessage)) {
                    i = 0;
                }
                iLine += 1;
            }
            if (setupContext.statusMessage != StringTable.ReadString(11342)) {
                setupContext.statusMessage = DiagnoseConnection(setupContext.connectionString, setupContext.statusMessage);
                this.Dispatcher.BeginInvoke(new Action(setupContext.ShowConnectionSetupError), System.Windows.Threading.DispatcherPriority.Background);
            }
            else {
                this.Dispatcher.BeginInvoke(new Action(this.OnConnectionReady), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Enables OK and the combo, then LoadDatabaseList may disable them again: the combo for
        /// fewer than two databases, and OK when a persisted lockout is still in force.
        /// </summary>
        private void OnConnectionReady() {
            this.btnOk.IsEnabled = true;
            this.cmbDatabase.IsEnabled = true;
            LoadDatabaseList();
        }
    }
}
