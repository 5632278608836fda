/*
 * Runs the login page: it loads the list of businesses from the database, checks the typed user
 * name and password against the Users table, and on success saves the choices and starts the
 * application through Startup. InitDmdvcs picks a working connection and stores it in sqlcn, which
 * checkValid and later reads reuse, so the list must load before a login can succeed. btnOk_Click
 * calls checkValid first and writes the registry and connection settings only when it passes.
 * Page_KeyUp lets Enter and the arrow keys move focus between input controls.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Resources;
using System.Security.Cryptography;
using System.IO;

using System.IO.Packaging;

using JalroTra;
using System.Diagnostics;
using System.Windows.Navigation;

namespace xStartup
{
    using System.ComponentModel;
    using System.Windows.Media.Effects;

    public partial class FrmLogin : Page
    {
   
        DispatcherTimer tm=new DispatcherTimer();
        /// <summary>
        /// Holds the business rows shown in cbMa_dvcs. InitDmdvcs clears and refills it each time,
        /// and the combo binds to its DefaultView.
        /// </summary>
        public DataTable dtdmdvcs= new DataTable();

        /// <summary>
        /// Set by InitDmdvcs to whichever connection it tried last, even one that failed to open.
        /// checkValid queries through it.
        /// </summary>
        private SqlConnection sqlcn = null;
        public FrmLogin()
        {
            InitializeComponent();

            this.KeyDown += new System.Windows.Input.KeyEventHandler(FrmLogin_KeyDown);
         
        }

  
        void FrmLogin_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
              System.Diagnostics.Debug.WriteLine(e.Source.ToString());
        }

        private void WindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void OnDragMoveWindow(object sender, MouseButtonEventArgs e)
        {
  
        }
        #region "Declare And Constructor"

        #endregion "Declare And Constructor"

        #region "Event Handler"
        private void FrmLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // Typed user names are shown and sent in upper case.
            txtuser_name.CharacterCasing = CharacterCasing.Upper;
            this.Title = Startup.dtVersion.Rows[0]["ct"].ToString();
            // The business combo can be changed only when the licence text contains DEV in any
            // case. InitDmdvcs may still disable it if no businesses load.
            cbMa_dvcs.IsEnabled = Startup.dtVersion.Rows[0]["iLicence"].ToString().ToUpper().Contains("DEV");

            if (Startup.GetRegistryValue("M_LAN") == "ENG")
            {
                this.lblName.Text = "Username";
                this.lblPassword.Text = "Password";
                this.lblMa_dvcs.Text = "Business";
                this.btnOk.Content = "Login";
            }
            SetDefaultUserLogin();
            InitDmdvcs();

            // Focus is queued at Background priority so it runs after the page's pending
            // higher-priority dispatcher work.
            DispatcherOperation forg = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                txtuser_name.Focus();
            }));
        }

        private void InitDmdvcs()
        {
              try
              {
                  // Clearing rows and unbinding first means a reload, for example after choosing
                  // another database, shows no stale businesses.
                  dtdmdvcs.Rows.Clear();
                  cbMa_dvcs.ItemsSource = null;

                  // The open runs on a pool thread, so the UI thread can stop waiting after
                  // nDmdvcsTimeOut seconds even though the connection string allows 3600.
                  ManualResetEvent doneEvents1 = new ManualResetEvent(false);
                  var sqlcn1 = new SqlConnection(
                      string.Format("{0};Connection Timeout=3600;", Startup.ActiveConn == Startup.cMainConn ? Startup.M_Connect_String : Startup.M_Connect_String2)
                  );
                  ThreadPool.QueueUserWorkItem(s =>
                  {
                      try
                      {
                          sqlcn1.Open();
                      }
                      catch (Exception)
                      {
                      }
                      // Set after success or failure, so the wait returns as soon as the attempt
                      // ends either way.
                      doneEvents1.Set();

                  });

                  // The timeout is in seconds and is converted to milliseconds. For example, a
                  // value of 5 waits up to 5000 ms.
                  var flg1 = doneEvents1.WaitOne(Startup.nDmdvcsTimeOut * 1000);
                  sqlcn = sqlcn1;
                  if (sqlcn1.State != ConnectionState.Open)
                  {
                      ManualResetEvent doneEvents2 = new ManualResetEvent(false);
                      // If the active connection failed, switch ActiveConn to the other configured
                      // string and try once more. The switch stays in effect for the login and is
                      // saved by btnOk_Click.
                      Startup.ActiveConn = Startup.ActiveConn == Startup.cMainConn ? Startup.cSecondConn : Startup.cMainConn;
                      var sqlcn2 = new SqlConnection(string.Format("{0};Connection Timeout=3600;", Startup.ActiveConn == Startup.cMainConn ? Startup.M_Connect_String : Startup.M_Connect_String2));
                      ThreadPool.QueueUserWorkItem(s =>
                          {
                              try
                              {
                                  sqlcn2.Open();
                              }
                              catch (Exception)
                              {
                              }
                              doneEvents2.Set();
                          }
                      );
                      var flg2 = doneEvents2.WaitOne(Startup.nDmdvcsTimeOut * 1000);
                      sqlcn = sqlcn2;
                      // Both connections failed. The catch below then leaves the combo empty.
                      if (sqlcn2.State != ConnectionState.Open) throw (new Exception());
                  }

                  // Only rows whose DescActive is not 1 are listed, ordered by code.
                  SqlDataAdapter da = new SqlDataAdapter("Select Ma_dvcs,Ten_dvcs,Ten_dvcs2 from Dmdvcs where DescActive!=1 order by Ma_dvcs", sqlcn);
                  int x = da.Fill(dtdmdvcs);
                  dtdmdvcs.DefaultView.Sort = "Ma_dvcs";
                  cbMa_dvcs.ItemsSource = dtdmdvcs.DefaultView;
                  if (dtdmdvcs.Rows.Count == 0) cbMa_dvcs.IsEnabled = false;
                  // Restores the last business saved at login, with no saved value treated as an
                  // empty string.
                  string sMa_dvcs = Startup.GetRegistryValue("Ma_dvcs") == null ? "" : Startup.GetRegistryValue("Ma_dvcs");
                  foreach (DataRowView row in dtdmdvcs.DefaultView)
                  {
                      if (row["Ma_dvcs"].ToString().Trim() == sMa_dvcs.Trim()) cbMa_dvcs.SelectedItem = row;
                  }
                  // With no saved match, the first business in the sorted view is selected.
                  if (cbMa_dvcs.SelectedItem == null && dtdmdvcs.DefaultView.Count > 0)
                  {
                      cbMa_dvcs.SelectedItem = dtdmdvcs.DefaultView[0];
                  }
              }
              catch (Exception)
              {

              }
        }

        #endregion "EventHandler"

        #region "Control Validating"
        /// <summary>
        /// Returns true only when the user exists, the password hash matches, and the business
        /// rules pass. Each failure shows its own message.
        /// </summary>
        private bool checkValid()
        {
            bool isvalid = false;

            string password = Encrypt(txtpassword.Password);
            try
            {
                // Startup.CurrentUserInfo is shared and filled below, so it is emptied first and
                // rows from an earlier attempt cannot stay in it.
                Startup.CurrentUserInfo.Rows.Clear();
                Startup.CurrentUserInfo.AcceptChanges();

                SqlDataAdapter da = new SqlDataAdapter("select * from Users where User_name=@User_name", sqlcn);
                da.SelectCommand.Parameters.Add("@User_name", SqlDbType.VarChar).Value = txtuser_name.Text;
                int x = da.Fill(Startup.CurrentUserInfo);
                if (Startup.CurrentUserInfo.Rows.Count > 0)
                {
                    // The Register column holds the stored hash, compared with the output of
                    // Encrypt.
                    if (Startup.CurrentUserInfo.Rows[0]["Register"].ToString().Trim() == password)
                    {
                        isvalid = true;
                        // Fill opens and closes the connection by itself, but ExecuteScalar needs
                        // it open.
                        if (sqlcn.State == ConnectionState.Closed) sqlcn.Open();
                        SqlCommand cmd = new SqlCommand("select Top 1 count(*) from TDM", sqlcn);
                        int nCount = (int)cmd.ExecuteScalar();
                        // When TDM has any row, a business must be chosen.
                        if (nCount > 0 && cbMa_dvcs.Text.Trim().Length == 0)
                        {
                            ExMessageBox.Show("Please select Business", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                            isvalid = false;
                        }
                        // A user whose Ma_dvcs is filled in may log in only to that business. An
                        // empty value allows any business.
                        if (Startup.CurrentUserInfo.Columns.Contains("Ma_dvcs"))
                            if (!string.IsNullOrEmpty(Startup.CurrentUserInfo.Rows[0]["Ma_dvcs"].ToString().Trim()) && Startup.CurrentUserInfo.Rows[0]["Ma_dvcs"].ToString().Trim() != cbMa_dvcs.Text.Trim())
                            {
                                ExMessageBox.Show("User can not login this Company. Please select again.", "Warning",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                isvalid = false;
                            }
                    }
                    else
                    {
                        isvalid = false;
                        txtpassword.Focus();

                        MessageBoxResult mes = ExMessageBox.Show("Password not match. Please input again", "Warning",
                                                                 MessageBoxButton.OK, MessageBoxImage.Warning);
                    
                    }
                }
                else
                {
                    ExMessageBox.Show("Username does not exist. Please input again", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtuser_name.Focus();
                    return false;
                }

                
            }
            catch (Exception ex)
            {
                isvalid = false;

                MessageBoxResult mess = ExMessageBox.Show("Connecting Failed. Authentication Error or SqlServer does not exist.", "Warning",
                                                              MessageBoxButton.OK,MessageBoxImage.Warning);
               
            }
            return isvalid;
        }
         
        #endregion "Control Validating"
         

        #region "Special handler method"
        /// <summary>
        /// Lower-cases the password, takes its UTF-16 little-endian bytes, hashes them with SHA1,
        /// and returns the 20 bytes as upper-case hex pairs joined by dashes, such as "0A-1B-..".
        /// Passwords differing only in letter case give the same result.
        /// </summary>
        private string Encrypt(string password)
        {
            password = password.ToLower();
            byte[] bytes = new UnicodeEncoding().GetBytes(password);
            byte[] ret1 = HashAlgorithm.Create("SHA1").ComputeHash(bytes);
            return BitConverter.ToString(ret1);
        }

        #endregion "Special handler method"

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void txtpassword_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void SetDefaultUserLogin()
        {
            txtuser_name.Text = Startup.GetRegistryValue("Username") != null ? Startup.GetRegistryValue("Username") : "";
        }

        #region "Control Event"

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (checkValid())
            {
                // These values are restored at the next load by SetDefaultUserLogin, InitDmdvcs
                // and FrmLogin_Loaded.
                Startup.SetRegistryValue("Username", txtuser_name.Text);
                Startup.SetRegistryValue("Ma_dvcs", cbMa_dvcs.Text);
                Startup.SetRegistryValue("M_LAN", Startup.M_LAN);
                Startup.SaveRegistryValue();

                // When the second connection was the one that worked, it is copied into the main
                // string so the code that follows uses it.
                if (Startup.ActiveConn != Startup.cMainConn) Startup.M_Connect_String = Startup.M_Connect_String2;
                DatabaseManager db = new DatabaseManager();
                db.LoadFast();
                // Records the connection in use on rows whose Connection is '1', only when the
                // loaded table has an ActiveConn column.
                if (db.dt.Columns.Contains("ActiveConn"))
                {
                    DataRow[] arrayMain = db.dt.Select("Connection='1'");
                    foreach (DataRow row in arrayMain)
                    {
                        row["ActiveConn"] = Startup.ActiveConn;
                    }
                }
                db.SaveFast();

                Startup.InitInformation();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnDatabase_Click(object sender, RoutedEventArgs e)
        {
            FrmBrowse f = new FrmBrowse();
            f.ShowDialog();

            // The dialog may change the connection settings, so they are reread and the business
            // list is reloaded from the new source.
            Startup.GetConnectInfo();
            InitDmdvcs();

            txtuser_name.Focus();
        }

        #endregion "Control Event"

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            txtuser_name.Focus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                // Marking the event handled opens the link with the system's default handler
                // instead of navigating this page.
                e.Handled = true;
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void Page_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                case Key.Return:
                    // Inside a grid, arrow and Enter keys keep their own meaning and focus is not
                    // moved.
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TableView")) break;
                    if (IsEnterToPassObject(e.Source))
                    {
                        // Enter or Down builds a Tab key-down and pushes it through the input
                        // manager, moving focus to the next control.
                        System.Windows.Input.KeyEventArgs keyeventargs = new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
                        keyeventargs.RoutedEvent = Keyboard.KeyDownEvent;
                        System.Windows.Input.InputManager.Current.ProcessInput(keyeventargs);
                        e.Handled = true;
                    }
                    break;
                case Key.Up:
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TableView")) break;
                    if(IsEnterToPassObject(e.Source))
                    {
                        // Up sends Shift+Tab, moving focus to the previous control.
                        JalroTra.ControlLib.WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of the listed controls return false. An
        /// AutoCompleteTextBox qualifies only while its IsFocus is true, and a type named gvPayment
        /// is matched by name. The method is virtual so derived pages can change the set.
        /// </summary>
        protected virtual bool IsEnterToPassObject(Object sender)
        {
            Type obtype = sender.GetType();
            if (obtype.Equals(typeof(TextBox)) || obtype.Equals(typeof(PasswordBox)) ||
                obtype.Equals(typeof(ComboBox)) || obtype.Equals(typeof(TabItem)) ||
                obtype.Equals(typeof(Infragistics.Windows.Controls.TabItemEx)) || obtype.Equals(typeof(CheckBox)) ||
               obtype.Equals(typeof(RadioButton)) || obtype.Equals(typeof(Infragistics.Windows.Editors.XamDateTimeEditor))
               || obtype.Equals(typeof(Infragistics.Windows.Editors.XamComboEditor)) || obtype.Equals(typeof(Infragistics.Windows.Editors.XamMaskedEditor))
               || obtype.Equals(typeof(MaskedTextBox)) || obtype.Equals(typeof(NumericTextBox))
               || obtype.Equals(typeof(ExTabItem)) || (obtype.Equals(typeof(AutoCompleteTextBox))
               && (sender as AutoCompleteTextBox).IsFocus)
               || obtype.Equals(typeof(DateTextBox)) || obtype.Equals(typeof(ExRateTextBox))
               || obtype.Name.Equals("gvPayment")
               )
                return true;
            else
                return false;
        }
        
       
    }
}
