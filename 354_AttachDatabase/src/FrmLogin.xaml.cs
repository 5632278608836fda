/*
 * A login dialog that builds a SQL Server connection string from the server name and the chosen
 * authentication, tests it with a time-limited probe, then opens CustomConnection and accepts the
 * server only if its collation matches one fixed value. CheckConnection retries the probe through
 * CheckSqlConnection, which opens a connection on a thread-pool thread and waits up to three
 * seconds. On success the window hides with isConnect set and the connection left open in
 * CustomConnection. The cancel paths set isCancel instead. Key handlers let arrow keys and Return
 * move focus like Tab and Shift+Tab.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
namespace AttachDatabase;

public partial class FrmLogin : Window, System.Windows.Markup.IComponentConnector
{
  /// <summary>
  /// Set when the user confirms cancel or when the close handler runs; the caller reads it after
  /// the dialog hides.
  /// </summary>
  public bool isCancel;
  /// <summary>
  /// True only after a connection opened and passed the collation check.
  /// </summary>
  public bool isConnect;
  private string MachineName = string.Empty;
  private string UserName = string.Empty;
  /// <summary>
  /// Left open on success for the caller; closed again when the collation check fails.
  /// </summary>
  public SqlConnection CustomConnection = new SqlConnection();
  public string ServerName = string.Empty;
  public string ConnectionString = string.Empty;

  public FrmLogin() => this.InitializeComponent();

  private void frmLogin_Loaded(object sender, RoutedEventArgs e)
  {
    this.txtServerName.Focus();
    this.cboAuthentication.SelectedIndex = 0;
    this.txtUserName.IsEnabled = false;
    this.txtPassword.IsEnabled = false;
    this.MachineName = Environment.MachineName;
    this.UserName = Environment.UserName;
    this.txtUserName.Text = this.MachineName + "\\" + this.UserName;
    // Queued at Background priority so Activate runs after loading finishes, bringing the window
    // to the front.
    this.Dispatcher.BeginInvoke((Delegate) (Action) (() => this.Activate()), DispatcherPriority.Background, Array.Empty<object>());
  }

  private void btnConnect_Click(object sender, RoutedEventArgs e)
  {
    if (!this.validateInput())
      return;
    this.ServerName = this.txtServerName.Text.Trim().ToString();
    string str1 = this.txtUserName.Text.Trim().ToString();
    string str2 = this.txtPassword.Password.Trim().ToString();
    // Index 0 uses the Windows identity and ignores the displayed user name; otherwise the trimmed
    // user name and password form a SQL login string.
    if (this.cboAuthentication.SelectedIndex == 0)
      this.ConnectionString = $"Server={this.ServerName};Trusted_Connection=True";
    else
      this.ConnectionString = $"server={this.ServerName};uid={str1};password={str2}";
    // The probe runs first so an unreachable server fails within its timeout before the shared
    // connection is opened.
    if (FrmLogin.CheckConnection(this.ConnectionString) == "OK")
    {
      this.CustomConnection.ConnectionString = this.ConnectionString;
      try
      {
        this.CustomConnection.Open();
        // On a collation mismatch the connection is closed and the dialog stays up so another
        // server can be tried.
        if (!this.checkValidCollation(this.CustomConnection, this.ServerName))
        {
          if (this.CustomConnection.State != ConnectionState.Open)
            return;
          this.CustomConnection.Close();
        }
        else
        {
          this.isConnect = true;
          // Hide rather than Close keeps the window, its fields and the open connection available
          // to the caller.
          this.Hide();
        }
      }
      catch (Exception ex)
      {
        int num = (int) MessageBox.Show("Kết nối vào máy chủ " + this.ServerName.ToUpper() + " không thành công!", "Acme Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Hand);
        int num1 = (int) MessageBox.Show(ex.Message.ToString());
      }
    }
    else
    {
      int num = (int) MessageBox.Show("Kết nối vào máy chủ " + this.ServerName.ToUpper() + " không thành công!", "Acme Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Hand);
    }
  }

  private void btnCancel_Click(object sender, RoutedEventArgs e)
  {
    if (MessageBox.Show("Bạn có chắc là muốn hủy hay không ?", "Acme Accounting 11", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
      return;
    this.isCancel = true;
    this.Hide();
  }

  /// <summary>
  /// Any close that reaches this handler, including Escape, counts as a cancel.
  /// </summary>
  private void frmLogin_Closed(object sender, EventArgs e) => this.isCancel = true;

  public bool validateInput()
  {
    if (string.IsNullOrEmpty(this.txtServerName.Text.Trim().ToString()))
    {
      int num = (int) MessageBox.Show("Vui lòng nhập tên máy chủ!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      this.txtServerName.Focus();
      return false;
    }
    // User name and password are required only for index 1 (SQL login); Windows authentication
    // skips both checks.
    if (string.IsNullOrEmpty(this.txtUserName.Text.Trim().ToString()) && this.cboAuthentication.SelectedIndex == 1)
    {
      int num = (int) MessageBox.Show("Vui lòng nhập tên đăng nhập!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      this.txtUserName.Focus();
      return false;
    }
    if (!string.IsNullOrEmpty(this.txtPassword.Password.Trim().ToString()) || this.cboAuthentication.SelectedIndex != 1)
      return true;
    int num1 = (int) MessageBox.Show("Vui lòng nhập mật khẩu!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
    this.txtPassword.Focus();
    return false;
  }

  private void cboAuthentication_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    if (this.cboAuthentication.SelectedIndex == 0)
    {
      this.txtUserName.Text = this.MachineName + "\\" + this.UserName;
      this.txtPassword.Password = "";
      this.txtUserName.IsEnabled = false;
      this.txtPassword.IsEnabled = false;
    }
    else
    {
      this.txtUserName.Text = "";
      this.txtUserName.IsEnabled = true;
      this.txtPassword.IsEnabled = true;
    }
  }

  public bool checkValidCollation(SqlConnection connection, string instanceName)
  {
    try
    {
      string str = string.Empty;
      // The last row read wins, and an empty result fails the comparison below.
      using (SqlCommand sqlCommand = new SqlCommand("SELECT SERVERPROPERTY('Collation') As ServerCollation", connection))
      {
        sqlCommand.CommandType = CommandType.Text;
        SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
        while (sqlDataReader.Read())
          str = sqlDataReader["ServerCollation"].ToString();
        sqlDataReader.Close();
      }
      // The comparison is exact and case-sensitive, so any other collation, such as
      // Latin1_General_CI_AS, is rejected with a message.
      if (str.Trim().ToString().Equals("SQL_Latin1_General_CP1_CI_AS"))
        return true;
      int num = (int) MessageBox.Show($"Collation của máy chủ {instanceName} khác với collation của bộ số liệu Acme Accounting 11. Vui lòng chọn máy chủ khác!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      return false;
    }
    catch (Exception ex)
    {
      // Query errors are reported and treated as an unusable server.
      int num = (int) MessageBox.Show("checkValidCollation(): " + ex.ToString());
      return false;
    }
  }

  private void frmLogin_PreviewKeyUp(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Key.Down:
        // Arrow keys are left alone on a ComboBox so they can still change its selection.
        if (Keyboard.FocusedElement.GetType().Name.Equals("ComboBox"))
          break;
        // A synthetic Tab key-down goes through the input manager, so focus moves to the next
        // control.
        KeyEventArgs keyEventArgs1 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
        keyEventArgs1.RoutedEvent = Keyboard.KeyDownEvent;
        InputManager.Current.ProcessInput((InputEventArgs) keyEventArgs1);
        e.Handled = true;
        break;
      case Key.Return:
        KeyEventArgs keyEventArgs2 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
        keyEventArgs2.RoutedEvent = Keyboard.KeyDownEvent;
        InputManager.Current.ProcessInput((InputEventArgs) keyEventArgs2);
        e.Handled = true;
        break;
      case Key.Up:
        if (Keyboard.FocusedElement.GetType().Name.Equals("ComboBox"))
          break;
        // Up moves focus backward by passing Shift+Tab to WinAPISenkey.SenKey.
        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
        e.Handled = true;
        break;
    }
  }

  private void frmLogin_KeyDown(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Key.Up:
      case Key.Down:
        // Up and Down are swallowed on key-down because the key-up handler does the navigation.
        e.Handled = true;
        break;
      case Key.Escape:
        e.Handled = true;
        this.Close();
        break;
    }
  }

  private static bool IsLogginFail(string message)
  {
    // Messages with these prefixes end CheckConnection's retries.
    return message.StartsWith("Login failed for use") || message.StartsWith("Cannot open database") || message.StartsWith("A network-related or instance-specific error");
  }

  public static string CheckConnection(string str)
  {
    string str1 = "NONE";
    // At most two probes. Example: if the first probe returns "Connect timeout", a second probe
    // runs; if it returns a message starting "Login failed for use", num drops to 0 and the loop
    // ends after one attempt. The method returns "OK" or the last message.
    int num = 2;
    for (int index = 0; index < num; ++index)
    {
      str1 = FrmLogin.CheckSqlConnection(str);
      if (FrmLogin.IsLogginFail(str1))
        num = 0;
      if (str1 == "OK")
        break;
    }
    return str1;
  }

  private static string CheckSqlConnection(string connstr)
  {
    try
    {
      string result = "";
      // The worker signals this event, and the caller waits at most 3000 ms for it.
      ManualResetEvent doneEvents = new ManualResetEvent(false);
      ThreadPool.QueueUserWorkItem((WaitCallback) (s =>
      {
        try
        {
          SqlConnection sqlConnection = new SqlConnection(connstr);
          sqlConnection.Open();
          sqlConnection.Close();
          result = "OK";
        }
        catch (Exception ex)
        {
          result = ex.Message;
          return;
        }
        doneEvents.Set();
      }));
      doneEvents.WaitOne(3000);
      // An empty result after the wait means the open did not finish in time, so it is reported as
      // "Connect timeout".
      return !(result == "") ? result : "Connect timeout";
    }
    catch (Exception ex)
    {
      // Errors outside the worker return "unknown".
      return "unknown";
    }
  }
}
