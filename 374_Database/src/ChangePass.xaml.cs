/*
 * Changes the password of a SQL Server login on ServerName, which the caller sets along with
 * LoaiChungThuc and us. When LoaiChungThuc is 0, the window connects with a trusted connection and
 * the user types a login name. Otherwise the login is fixed to us and the connection uses it with
 * the typed current password. OK runs in order: input validation, a timed connection probe, the
 * collation check, the new-password checks, then Action, which issues ALTER LOGIN through DB. On
 * success the new password is saved into comChangeFrom.setting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Windows;

namespace Database
{
    /// <summary>
    /// Interaction logic for ChangePass.xaml
    /// </summary>
    public partial class ChangePass : Window
    {
        private Thread mainthread = null;
        /// <summary>
        /// DB receives ConnectionString in btnOK_Click before checkValidCollation, the login lookup
        /// and Action use its Connection.
        /// </summary>
        DTbase DB = new DTbase();
        string ConnectionString = "";
        public string ServerName = "";
        /// <summary>
        /// 0 selects a trusted connection with a typed login name; any other value selects SQL
        /// authentication with us and the typed current password.
        /// </summary>
        public int LoaiChungThuc = 0;
        /// <summary>
        /// When LoaiChungThuc is not 0, us is shown in the user box, which is then disabled.
        /// </summary>
        public string us = "";
        public string pw = "";

        public ChangePass()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.LoaiChungThuc == 0)
            {
                // With a trusted connection, no current password is typed, so that box is
                // disabled.
                this.comChangeFrom.txtPass1.IsEnabled = false;
                this.comChangeFrom.txtUser1.IsEnabled = true;
                this.comChangeFrom.txtUser1.Focus();

            }
            else
            {
                this.comChangeFrom.txtUser1.IsEnabled = false;
                this.comChangeFrom.txtUser1.Text = us;
                // CusPasswordBox focuses its inner box through the IsFocus property callback, so
                // the property is set instead of calling Focus.
                this.comChangeFrom.txtPass1.IsFocus = true;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
                if (this.validateInput())
                {
                    bool connectionOK = false;
                    string user = string.Empty; string pass = string.Empty;
                    user = this.comChangeFrom.txtUser1.Text;
                    pass = this.comChangeFrom.txtPass1.Password;
                    // In mode 0 the typed user plays no part in connecting; it is checked later
                    // against sys.syslogins.
                    if (this.LoaiChungThuc == 0)
                        ConnectionString = string.Format("Server={0};Trusted_Connection=True", this.ServerName);
                     else 
                    ConnectionString = string.Format("server={0};uid={1};password={2}", this.ServerName, user, pass);
                    
                    // Only "OK" means the probe opened a connection; any other result is an error
                    // message, "Connect timeout" or "unknown".
                    string connetionstatus = CheckConnection(ConnectionString);
                    if (connetionstatus == "OK")
                    {
                        // The stored server connection string is rewritten with SQL
                        // authentication, falling back to the saved UserID and Password when a box
                        // is empty; this happens before the collation check, so it holds even if
                        // later steps stop.
                        comChangeFrom.setting.Server.ConnectionString = string.Format("server={0};uid={1};password={2}", ServerName, string.IsNullOrEmpty(comChangeFrom.txtUser1.Text) ? comChangeFrom.setting.Server.UserID.ToString() : comChangeFrom.txtUser1.Text, string.IsNullOrEmpty(comChangeFrom.txtPass1.Password) ? comChangeFrom.setting.Server.Password.ToString() : comChangeFrom.txtPass1.Password);
                        try
                        {
                            DB.ConnectionString = ConnectionString;
                            // checkValidCollation shows its own message; here the connection is
                            // closed if open and the handler stops.
                            if (!checkValidCollation(this.DB.Connection, ServerName))
                            {
                                if (this.DB.Connection.State == ConnectionState.Open)
                                    this.DB.Connection.Close();
                                return;
                            }
                            
                            connectionOK = true;
                        }
                        catch (Exception ) //Neu van de SQL
                        {
                            MessageBox.Show("Kết nối vào máy chủ " + ServerName.ToUpper() + " không thành công!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Error);
                            if (this.LoaiChungThuc == 0)
                                this.comChangeFrom.txtUser1.Focus();
                            else
                                this.comChangeFrom.txtPass1.IsFocus = true;
                        }
                    }
                    else
                    {
                        // A failed probe is reported as a wrong login name in mode 0 and as a
                        // wrong password otherwise, whatever the actual message was.
                        if (this.LoaiChungThuc == 0)
                        {
                            MessageBox.Show("Tên đăng nhập không đúng, vui lòng nhập lại!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.comChangeFrom.txtUser1.Focus();
                        }
                        else
                        {
                            MessageBox.Show("Mật khẩu đăng nhập không đúng, vui lòng nhập lại!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.comChangeFrom.txtPass1.IsFocus = true;
                        }
                    }
                    
                    if (connectionOK)
                    {
                        // br turns true at the first failed check, so each later check is skipped
                        // and only one problem is reported and focused.
                        bool br = false;
                        if (this.LoaiChungThuc == 0)
                        {
                            // The trusted connection did not test the typed name, so it is looked
                            // up in sys.syslogins with a parameter; zero rows stops the change.
                            SqlCommand loginCommand = new SqlCommand("SELECT * FROM sys.syslogins WHERE loginname = @loginname", DB.Connection);
                            loginCommand.Parameters.AddWithValue("@loginname", user);
                            if (this.DB.ReadData(loginCommand).Tables[0].Rows.Count == 0)
                            {
                                MessageBox.Show("Tên đăng nhập không đúng, vui lòng nhập lại!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                                this.comChangeFrom.txtUser1.Focus();
                                br = true;
                            }
                        }
                        if (!br && string.IsNullOrEmpty(this.comChangeFrom.txtPass2.Password.Trim()))
                        {
                            MessageBox.Show("Mật khẩu mới không được để trống!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                            br = true;
                            this.comChangeFrom.txtPass2.IsFocus = true;
                        }

                        // The new password must differ from the one typed as current; in mode 0
                        // that box is disabled.
                        if (!br && this.comChangeFrom.txtPass2.Password == this.comChangeFrom.txtPass1.Password)
                        {
                            MessageBox.Show("Mật khẩu mới trùng với mật khẩu hiện tại, vui lòng nhập lại!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                            br = true;
                            this.comChangeFrom.txtPass2.IsFocus = true;
                        }

                        if (!br && string.IsNullOrEmpty(this.comChangeFrom.txtPass3.Password.Trim()))
                        {
                            MessageBox.Show("Nhập lại mật khẩu mới không được để trống!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                            br = true;
                            this.comChangeFrom.txtPass3.IsFocus = true;
                        }

                        if (!br && this.comChangeFrom.txtPass2.Password != this.comChangeFrom.txtPass3.Password)
                        {
                            MessageBox.Show("Nhập lại mật khẩu không khớp với mật khẩu mới!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                            br = true;
                            this.comChangeFrom.txtPass3.IsFocus = true;
                        }

                        if (!br)
                        {
                            // On success the new password is written to the settings, saved and
                            // reloaded. In mode 0 the user and new-password boxes are cleared and
                            // the disabled current box is left as is.
                            if (Action())
                            {
                                this.comChangeFrom.setting.Server.Password = this.comChangeFrom.txtPass2.Password;
                                this.comChangeFrom.setting.Save();
                                this.comChangeFrom.setting.Load();
                                MessageBox.Show("Đổi mật khẩu thành công!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Information);
                                if (this.LoaiChungThuc == 0)
                                {
                                    this.comChangeFrom.txtUser1.Text = "";
                                    this.comChangeFrom.txtPass2.ResetControl();
                                    this.comChangeFrom.txtPass3.ResetControl();
                                }
                                else
                                {
                                    this.comChangeFrom.txtPass1.ResetControl();
                                    this.comChangeFrom.txtPass2.ResetControl();
                                    this.comChangeFrom.txtPass3.ResetControl();
                                }
                                this.btnCancel.Focus();
                            }
                            else
                                MessageBox.Show("Đổi mật khẩu không thành công!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
        }
 
        private bool Action()
        {          
            // One batch switches to master, opens a transaction with savepoint sp1, runs ALTER
            // LOGIN inside TRY and returns 1, or rolls back to sp1 and returns 0.
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = DB.Connection;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("USE [master] ");

            sb.AppendLine("BEGIN TRANSACTION ");
            sb.AppendLine("SAVE TRAN sp1;");
            sb.AppendLine("BEGIN TRY ");

            sb.AppendLine("DECLARE @sql nvarchar(max); ");
            // The statement is built as text: QUOTENAME brackets the login and REPLACE doubles
            // single quotes, so the password ab'c becomes the literal N'ab''c'.
            sb.AppendLine("SET @sql = N'ALTER LOGIN ' + QUOTENAME(@login) + N' WITH PASSWORD = N''' + REPLACE(@password, N'''', N'''''') + N''';'; ");
            sb.AppendLine("EXEC (@sql); ");
            sb.AppendLine("SELECT 1 ");

            sb.AppendLine("END TRY ");
            sb.AppendLine("BEGIN CATCH ");
            sb.AppendLine("ROLLBACK TRAN sp1 ");
            sb.AppendLine("SELECT 0 ");
            sb.AppendLine("END CATCH ");
            // COMMIT runs after both the TRY and CATCH paths, so the transaction opened above is
            // closed either way.
            sb.AppendLine("COMMIT TRANSACTION;");

            sqlCommand.CommandText = sb.ToString();
            sqlCommand.Parameters.AddWithValue("@login", comChangeFrom.txtUser1.Text);
            sqlCommand.Parameters.AddWithValue("@password", comChangeFrom.txtPass2.Password);
            DataSet ds = DB.ReadData(sqlCommand);
            // The first cell of the first table decides the result: "0" from the CATCH path gives
            // false; any other value gives true.
            if (ds.Tables[0].Rows[0][0].ToString().Trim() == "0")
                return false;
            return true;
        }

        /// <summary>
        /// Kiem tra du lieu nhap vao
        /// </summary>
        /// <returns></returns>
        public bool validateInput()
        {
            // A login name is required only in mode 0, and a current password only when
            // LoaiChungThuc is exactly 1; other nonzero values skip both checks.
            if (string.IsNullOrEmpty(comChangeFrom.txtUser1.Text.Trim().ToString()) && this.LoaiChungThuc == 0)
            {
                MessageBox.Show("Vui lòng nhập tên đăng nhập!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                comChangeFrom.txtUser1.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(comChangeFrom.txtPass1.Password.Trim().ToString()) && this.LoaiChungThuc == 1)
            {
                MessageBox.Show("Mật khẩu đăng nhập bị trắng hoặc không đúng, vui lòng nhập lại!", "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Hand);
                comChangeFrom.txtPass1.IsFocus = true;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Tries CheckSqlConnection at most twice and stops early on "OK". A message that
        /// IsLogginFail accepts sets times to 0, so it is returned without a retry. For example,
        /// "Connect timeout" is retried, but "Login failed for user ..." returns at once.
        /// </summary>
        public static string CheckConnection(string str)
        {

            string func_result = "NONE";
            for (int times = 2, i = 0; i < times && func_result != "OK"; i++)
            {
                func_result = CheckSqlConnection(str);
                if (IsLogginFail(func_result))
                    times = 0;
            }
            return func_result;
        }


        /// <summary>
        /// Opens and closes a connection on a thread-pool thread and waits up to 3000 ms. Success
        /// stores "OK" and signals the event. A failure stores the exception message and returns
        /// without signalling, so WaitOne runs to its limit and the message is then read. An id
        /// still empty after the wait becomes "Connect timeout".
        /// </summary>
        private static string CheckSqlConnection(string connstr)
        {
            try
            {
                string rs = "";
                SqlCheckState myObject = new SqlCheckState { connstr = connstr, id = "" };

                ManualResetEvent[] doneEvents = new ManualResetEvent[] { new ManualResetEvent(false) };
                ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        using (SqlConnection conn = new SqlConnection(myObject.connstr))
                        {
                            conn.Open();
                            conn.Close();
                        }
                        myObject.id = "OK";
                    }
                    catch (Exception ex)
                    {
                        myObject.id = ex.Message;
                        return;
                    }
                    doneEvents[0].Set();
                });
                doneEvents[0].WaitOne(3000);
                if (myObject.id == "")
                    return "Connect timeout";
                return myObject.id;
            }
            catch
            {
                // An exception while setting up the check, outside the pool thread, gives
                // "unknown".
                return "unknown";
            }
        }

        /// <summary>
        /// Returns true for messages beginning with any of these three prefixes, which ends
        /// CheckConnection's retry loop.
        /// </summary>
        private static bool IsLogginFail(string message)
        {
            if (message.StartsWith("Login failed for use"))
                return true;
            if (message.StartsWith("Cannot open database"))
                return true;
            if (message.StartsWith("A network-related or instance-specific error"))
                return true;
            return false;
        }

        /// <summary>
        /// Kiem tra co kha dung hay khong
        /// </summary>
        /// <param name="connection">ket noi</param>
        /// <returns>true or false</returns>
        public bool checkValidCollation(SqlConnection connection, string instanceName)
        {
            try
            {
                string result = string.Empty;

                // Reads the server-level collation; if several rows came back, the last one read
                // would be kept.
                using (SqlCommand command = new SqlCommand("SELECT SERVERPROPERTY('Collation') As ServerCollation", connection))
                {
                    command.CommandType = CommandType.Text;
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        result = reader["ServerCollation"].ToString();
                    }
                    reader.Close();
                }

                // Only this exact name, after trimming, passes; any other collation shows a
                // message naming the instance and returns false.
                if (result.Trim().ToString().Equals("SQL_Latin1_General_CP1_CI_AS"))
                    return true;
                else
                {
                    MessageBox.Show(string.Format("Collation của máy chủ {0} khác với collation của bộ số liệu Bluefin Ledger. Vui lòng chọn máy chủ khác!", instanceName), "Bluefin Ledger", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown with its full details and the check fails.
                MessageBox.Show("checkValidCollation(): " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Carries the connection string into the pool thread and the result back out; id stays
        /// empty until that thread writes to it.
        /// </summary>
        private sealed class SqlCheckState
        {
            public string id;
            public string connstr;
        }
        
    }
}
