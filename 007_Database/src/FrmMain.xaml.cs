/*
 * Administers SQL Server databases from a WPF window: it builds a connection string from the login
 * fields, lists the user databases, and offers tabs to back up, restore, attach, delete, detach,
 * create logins, run ad-hoc queries and purge accounting data. State is shared through static
 * fields: stringConnection, the C_Data entries in List_database and the isServer flag.
 * Login_ReLoad rebuilds all of it, and most operations end by calling it again. Long operations
 * first set TrangThai and are then queued with Dispatcher.BeginInvoke at SystemIdle priority, so
 * the status text paints before the blocking work starts on the UI thread. SQL text is assembled
 * with string formatting, and user values pass through SqlText for literals and SqlName for
 * bracketed identifiers.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.ServiceProcess;
using DevExpress.XtraReports.UI;

namespace Database
{
    /// <summary>
    /// Interaction logic for FrmMain.xaml
    /// </summary>
    public partial class FrmMain : Window
    {
        public static SqlConnection sqlConnection = null;
        /// <summary>
        /// Set only by TaoChuoiKetNoi in this file; it is public and static, so every instance of
        /// the window and any other class see the same value.
        /// </summary>
        public static string stringConnection;
        /// <summary>
        /// Holds one C_Data per user database, in the order returned by GetListDataBases.
        /// SetComboboxItem fills cbbDataName in the same order, so index i in the combo box refers
        /// to List_database[i], and cbbDataName_SelectionChanged depends on that.
        /// </summary>
        public static ArrayList List_database = new ArrayList();
        /// <summary>
        /// Registered under the name "TrangThai" with Window as owner type; it backs the TrangThai
        /// property that reports progress. Handlers set a message before queued work and reset it
        /// to empty when they finish.
        /// </summary>
        public static readonly DependencyProperty Trang_Thai_Property = DependencyProperty.Register("TrangThai", typeof(string), typeof(Window));
        /// <summary>
        /// True when this program runs on the same machine as the SQL Server host. Login_ReLoad
        /// recomputes it, and it decides whether restore and attach are enabled and how a backup is
        /// written.
        /// </summary>
        public static bool isServer = true;

        /// <summary>
        /// Signature of the parameterless jobs queued through the dispatcher, such as Login_ReLoad,
        /// Backup, Restore, Attach and CreateUser.
        /// </summary>
        public delegate void RunDelegate();
        private delegate void SimpleDelegate();
        /// <summary>
        /// Matches ThucThi; btDelete_Click and btDetach_Click queue it with the T-SQL batch as the
        /// first argument and "master" as the second.
        /// </summary>
        public delegate void ThucThiDelegate(string _cmd, string _dataInfo);

        
        /// <summary>
        /// CLR wrapper over Trang_Thai_Property, so assigning it goes through the dependency
        /// property system.
        /// </summary>
        public string TrangThai
        {
            get { return (string)GetValue(Trang_Thai_Property); }
            set { SetValue(Trang_Thai_Property, value); }
        }

        #region Function_khac

        /// <summary>
        /// InitializeComponent must run first because it connects the named control fields that the
        /// following lines use.
        /// </summary>
        public FrmMain()
        {
         
            InitializeComponent();

            // Phần login
            txtUseSetAddmin.CharacterCasing = CharacterCasing.Upper;
            // Database names typed for restore, attach and login creation are forced to upper case
            // as they are entered.
            txtTenBoSolieuRestore.CharacterCasing = CharacterCasing.Upper;
            // Phần backup
            txtTenBoSolieuAttack.CharacterCasing = CharacterCasing.Upper;
            // Phần set adim;
            txtUseSetAddmin.CharacterCasing = CharacterCasing.Upper;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' T-SQL literal, and turns
        /// null into an empty string. Example: O'Hara becomes O''Hara.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Doubles each closing bracket so the value can sit inside a [...] T-SQL identifier, and
        /// turns null into an empty string. Example: a]b becomes a]]b.
        /// </summary>
        private static string SqlName(string value)
        {
            return (value ?? "").Replace("]", "]]");
        }

        public void CheckConnectIsServer()
        {
            // The local NetBIOS name is compared with the server's physical NetBIOS name by exact,
            // case-sensitive string equality.
            string name = System.Windows.Forms.SystemInformation.ComputerName;
            // Reads the first column of the first row, so the query is expected to return at least
            // one row.
            string name_sever = C_Data.GetDataTable(" Select SERVERPROPERTY('ComputerNamePhysicalNetBIOS')", "master").Rows[0][0].ToString().Trim();
            if (name == name_sever)
                isServer = true;
            else
                isServer = false;
        }

        /// <summary>
        /// Rebuilds the whole session. It disables the tabs, clears the database list, builds a new
        /// connection string and tests it against master; if the test fails it clears the status
        /// and returns with the tabs still disabled. Otherwise it detects whether the server is
        /// local, lists the databases again and enables the UI.
        /// </summary>
        public void Login_ReLoad()
        {
            GC.Collect();
            // Closes pooled connections so that connections made with an earlier connection string
            // are not reused after the login changes.
            SqlConnection.ClearAllPools();
            tabcontrolmain.IsEnabled = false;
            cbbDataName.IsEnabled = false;
            List_database.Clear();
            TaoChuoiKetNoi();
            // The connection is opened only as a test and is closed straight away; later queries
            // open their own connections.
            if(!C_Data.openConnection("master"))
            {
                TrangThai = "";
                return;
            }
            else
                C_Data.CloseConnection();
            CheckConnectIsServer();
            if (isServer)
            {
                tabitemRestore.IsEnabled = true;
                tabitemAttack.IsEnabled = true;
                // Changes the local registry and may restart the service, so it is called only
                // when the server is on this machine.
                SetMixModRegedit();
            }
            else
            {
                tabitemRestore.IsEnabled = false;
                tabitemAttack.IsEnabled = false;
            }
            // A null table leaves List_database empty, but the UI is still enabled below.
            DataTable tableData = GetListDataBases();
            if(tableData!= null)
            {
                foreach(DataRow row in tableData.Rows)
                {
                    C_Data c_data = new C_Data();
                    c_data.Ten = row[0].ToString().Trim();
                    List_database.Add(c_data);
                }
            }
            tabcontrolmain.IsEnabled = true;
            tabcontrolmain.SelectedIndex = 0;
            cbbDataName.IsEnabled = true;
            // The ArrayList raises no change notifications, so Items.Refresh is needed for the
            // list view to show the new entries.
            listviewname.ItemsSource = List_database;
            listviewname.Items.Refresh();
            SetComboboxItem(cbbDataName);
            // Selecting the first entry fires cbbDataName_SelectionChanged, which loads that
            // database's details and fills the delete and detach labels.
            cbbDataName.SelectedIndex = 0;
            TrangThai = "";
        }

        /// <summary>
        /// Runs a batch against the given database and then reloads everything, so the list
        /// reflects a database that was dropped or detached.
        /// </summary>
        public void ThucThi(string _strcmd, string _dataInfo)
        {
            C_Data.ThucThi(_strcmd, true, _dataInfo);
            this.Login_ReLoad(); TrangThai = "";
        }
        #endregion


        #region Login

        private void btLogin_Click(object sender, RoutedEventArgs e)
        {
            TrangThai = "Đang load dữ liệu....";
            // SystemIdle priority lets the status text render before Login_ReLoad blocks the UI
            // thread.
            btLogin.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RunDelegate(Login_ReLoad));
        }

        /*
         * Chuyển qua chế độ MixMode của regedit
         * Chuyển qua hàm restart dịch vụ SQL
        */
        private void SetMixModRegedit()
        {
            // Switches a local named instance to mixed authentication. It finds the instance's
            // registry key, sets LoginMode to 2 and restarts the service. Every exception,
            // including a server name without a backslash, is swallowed, so the method then does
            // nothing.
            try
            {
                string ServerName = txtServerName.Text.Trim();
                // Takes the text after the backslash and before any comma. Example:
                // "PC01\SQLEXPRESS,1433" gives "SQLEXPRESS".
                string SubServerName = ServerName.Split('\\')[1].Split(',')[0].Trim().ToUpper();
                string registryPath = @"SOFTWARE\Microsoft\Microsoft SQL Server\";
                // Local host
                using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {
                    if (rkey == null) return;
                    string[] nameservices = rkey.GetSubKeyNames();
                    for (int i = 0; i < rkey.SubKeyCount; i++)
                    {
                        // The search starts at character 2 of the subkey name, and the first
                        // subkey that contains the instance name is used. Example:
                        // "MSSQL15.SQLEXPRESS" contains "SQLEXPRESS" at position 8.
                        if (nameservices[i].Length >= SubServerName.Length && nameservices[i].ToUpper().IndexOf(SubServerName, 2) != -1)
                        {
                            registryPath = registryPath + nameservices[i] + "\\MSSQLServer";
                            break;
                        }
                    }
                }
                // Micsorf
                using (RegistryKey rkey2 = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {// Của Microsoft
                    if (rkey2 == null) return;
                    // LoginMode 2 means SQL Server and Windows authentication; when it is already
                    // set, nothing is written and the service is not restarted.
                    if (rkey2.GetValue("LoginMode").ToString() == "2") return;

                    rkey2.SetValue("LoginMode", "2", RegistryValueKind.DWord);
                    // Named instances run as the service "MSSQL$<instance>"; the timeout of
                    // 1,000,000 ms is about 16.7 minutes for each wait.
                    RestartService("MSSQL$" + SubServerName, 1000000);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops the service and waits for Stopped, then starts it and waits for Running, each wait
        /// bounded by the timeout. It then sleeps 20 seconds on the calling thread, which is the UI
        /// thread here, before returning. Any failure is shown in a message box.
        /// </summary>
        private void RestartService(string serviceName, int timeoutMilliseconds)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.serviceprocess.servicecontroller.waitforstatus?view=netframework-4.8
           
            ServiceController service = new ServiceController(serviceName);
            if (service != null)
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    System.Threading.Thread.Sleep(20 * 1000);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            } 
        }

        /*
         * Hàm khởi tạo kết nối
        */
        private void TaoChuoiKetNoi()
        {
            // Windows authentication gives, for example, "Data Source = PC01\SQLEXPRESS;
            // Integrated Security = true". Otherwise the trimmed user name and password are
            // inserted without escaping.
            if (radioWindow.IsChecked == true)
            {
                stringConnection = string.Format("Data Source = {0}; Integrated Security = true", txtServerName.Text.Trim()); ;
            }
            else
            {
                stringConnection = string.Format("Data Source={0};User Id={1};Password={2}", txtServerName.Text.Trim(), txtUserName.Text.Trim(), txtPassword.Password.Trim());
            }
        }

        /*
         * Lấy tên, ổ lưu, đường dẫn  file name databases
       */
        private DataTable GetListDataBases()
        {
            // Excludes the four system databases and sorts by name; that order becomes the index
            // order shared by List_database and cbbDataName.
            string sqlCommand = "select name from sysdatabases where name not in ('master', 'model', 'msdb', 'tempdb') order by name";
            DataTable tableData = C_Data.GetDataTable(sqlCommand, "master");
            return tableData;
        }

        /// <summary>
        /// Clears the combo box and adds each Ten in List_database order, which keeps each combo
        /// index equal to its list index.
        /// </summary>
        private void SetComboboxItem(ComboBox cbb)
        {
            cbb.Items.Clear();
            foreach (C_Data c_data in List_database)
            {
                cbb.Items.Add(c_data.Ten);
            }
        }
        #endregion

        // Thay đổi tên database
        private void cbbDataName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deferred to Background priority because ComboBox.Text still holds the previous value
            // while SelectionChanged runs; by the time the action runs, Text shows the new
            // selection.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                     new Action(() =>
                     {
                         if (!string.IsNullOrEmpty(cbbDataName.Text.Trim()) && cbbDataName.SelectedIndex >= 0)
                         {
                             ((C_Data)List_database[cbbDataName.SelectedIndex]).Get_Data(cbbDataName.Text.Trim());
                             listviewname.Items.Refresh();
                         }
                         if (cbbDataName.Items.Count > 0)
                         {
                             // The names shown in these labels, not the combo text, are what
                             // btDelete_Click and btDetach_Click drop or detach.
                             lbdata_delete.Text = ((C_Data)List_database[cbbDataName.SelectedIndex]).Ten.ToString().Trim();
                             lbdata_detach.Text = ((C_Data)List_database[cbbDataName.SelectedIndex]).Ten.ToString().Trim();
                         }
                         else
                         {
                             lbdata_delete.Text = "";
                             lbdata_detach.Text = "";
                         }

                     })
                );
        }

        #region Backup Data

        /// <summary>
        /// Requires a selected database and a target path. On the server machine it runs a plain
        /// BACKUP, because the chosen path is on the server's own disk; otherwise it streams the
        /// backup to this client.
        /// </summary>
        private void btBackup_Click(object sender, RoutedEventArgs e)
        {
            if (cbbDataName.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu");
                return;
            }
            if (string.IsNullOrEmpty(txtSaveBackup.Text.Trim()))
            {
                MessageBox.Show("Chưa chọn vị trí lưu file");
                return;
            }
            TrangThai = "Đang thực hiện .... ";
            if (isServer)
                btBackup.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RunDelegate(Backup));
            else
                btBackup.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RunDelegate(BackupToClien));
        }

        public void Backup()
        {
            // Runs BACKUP DATABASE on the server, so the path is resolved by the SQL Server
            // service on its host.
            string sql = string.Format("BACKUP DATABASE [{0}] TO  DISK =N'{1}' ", SqlName(cbbDataName.Text.Trim()), SqlText(txtSaveBackup.Text.Trim()));
            C_Data.ThucThi(sql,true, "master");
            txtSaveBackup.Text = "";
            TrangThai = "";
        }

        /// <summary>
        /// Used when the server is remote. It runs the embedded StoreBackup.sql script in the
        /// selected database, then calls the stored procedure Backup_ToolDatabase, and SaveAs
        /// writes the first column of the first row it returns to the local file chosen in
        /// txtSaveBackup.
        /// </summary>
        public void BackupToClien()
        {
            string sql = txtSaveBackup.Text.Trim();

            Assembly assemblytemp = this.GetType().Assembly;
            // Embedded resource names are the default namespace followed by the folder and the
            // file name.
            Stream sqlstream = assemblytemp.GetManifestResourceStream(@"Database.Resources." + @"StoreBackup.sql");
            StreamReader reader = new StreamReader(sqlstream);
            string query5 = reader.ReadToEnd();

            C_Data.ThucThi(query5, false,cbbDataName.Text.Trim());

            if (C_Data.openConnection(cbbDataName.Text))
            {
                try
                {
                    SqlCommand comm = new SqlCommand("Backup_ToolDatabase", C_Data.sqlConnection);
                    // CommandTimeout is in seconds: 15000 * 60 = 900,000 seconds.
                    comm.CommandTimeout = 15000 * 60;
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader2 = comm.ExecuteReader();
                    SaveAs(reader2, sql);
                    C_Data.sqlConnection.Close();
                    TrangThai = "";
                    GC.Collect();
                    MessageBox.Show("Thành công!", "Thong bao");
                    return;
                }
                catch (Exception ex)
                {
                    C_Data.sqlConnection.Close();
                    TrangThai = "";
                    GC.Collect();
                    MessageBox.Show(ex.Message, "Thong bao");
                    return;
                }
            }

        }

        /// <summary>
        /// Creates the target folder if it is missing and overwrites the file. It then copies the
        /// binary value in the first column of the first row in chunks of 4,096 bytes, advancing
        /// the read offset by each count. Example: 10,000 bytes are read as 4,096, 4,096 and 1,808,
        /// and the next read returns 0. When there is no row, the file is left empty.
        /// </summary>
        public void SaveAs(SqlDataReader reader, string path)
        {
            // Xu ly de lay files
            string DirectoryFile = System.IO.Path.GetDirectoryName(path);
            if (!Directory.Exists(DirectoryFile)) Directory.CreateDirectory(DirectoryFile);

            FileStream stream = new FileStream(path, FileMode.Create);
            try
            {
                if (reader.Read())
                {
                    SqlBytes sqlBytes = reader.GetSqlBytes(0);
                    byte[] array = new byte[4096];
                    long num = 0L;
                    long num2 = 0L;
                    while ((num2 = sqlBytes.Read(num, array, 0, array.Length)) > 0L)
                    {
                        num += num2;
                        stream.Write(array, 0, (int)num2);
                        reader.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Thong bao");
            }
            finally
            {
                reader.Dispose();
                stream.Dispose();
                reader.Close();
                stream.Close();
            }
        }

        /// <summary>
        /// DriveInfo accepts a full path and uses its root drive. A network drive, or a path
        /// DriveInfo rejects with an exception, shows a message and returns false.
        /// </summary>
        private bool CheckDrive(string _path)
        {
            try
            {
                DriveInfo dri = new DriveInfo(_path);
                if (dri.DriveType.Equals(DriveType.Network))
                {
                    MessageBox.Show("Đây là ổ đĩa Netword, không thực hiện được", "Error");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                return false;
            }
            return true;
        }
        #endregion

        #region Revored Data
        /// <summary>
        /// Accepts only a .bak file that is not on a network drive. Cancelling clears the field; a
        /// rejected drive leaves the previous value.
        /// </summary>
        private void btchonfile_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            open.Filter = "File restore (.bak)|*.bak";
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = open.FileName;
                if (!CheckDrive(path)) return;
                txtFilePathRestore.Text = path;
            }
            else txtFilePathRestore.Text = "";
        }

        /// <summary>
        /// The checks run in order. A missing backup file or target folder reopens the matching
        /// dialog. The new name must not match a listed database, ignoring case, and the target MDF
        /// path must not belong to a listed database. Only after all checks is Restore queued.
        /// </summary>
        private void btRestore_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtFilePathRestore.Text.Trim()))
            {
                MessageBox.Show("Chưa chọn file restore (file .bak)!", "Error");
                btchonfile_Click(sender, e);
                return;
            }

            if (string.IsNullOrEmpty(txtFilePathSave.Text.Trim()))
            {
                MessageBox.Show("Chưa chọn vị trí lưu file (file .mdf .ldf)!", "Error");
                btSavefile_Click(sender, e);
                return;
            }
            if (string.IsNullOrEmpty(txtTenBoSolieuRestore.Text.Trim()))
            {
                MessageBox.Show("Chưa đặt tên cho bộ số liệu!", "Error");
                txtTenBoSolieuRestore.Focus();
                return;
            }
            if (KiemTraTenBoSoLieu(txtTenBoSolieuRestore.Text.Trim()) == 1)
            {
                MessageBox.Show("Tên bộ số liệu đã có trong database!", "Error");
                txtTenBoSolieuRestore.Focus();
                return;
            }
            // The path is built as folder + "\" + name + ".MDF". Example: "D:\Data" and "KT" give
            // "D:\Data\KT.MDF". The comparison ignores case, so it also matches ".mdf".
            if (KiemTraDuongDanMDF(txtFilePathSave.Text + "\\" + txtTenBoSolieuRestore.Text.Trim() + ".MDF") > 0)
            {
                MessageBox.Show("Tại vị trí này đã có file " + txtTenBoSolieuRestore.Text.Trim() + ".mdf và " + txtTenBoSolieuRestore.Text.Trim() + ".ldf" + "\nVui lòng chọn vị trí lưu file khác hoặc đặt tên bộ số liệu khác", "Error");
                txtTenBoSolieuRestore.Focus();
                return;
            }
            TrangThai = "Đang thực hiện .... ";
            btRestore.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RunDelegate(Restore));
        }

        /// <summary>
        /// Reads the backup's file list, treating row 0 as the data file and row 1 as the log file.
        /// It restores under the new name with both files moved into the chosen folder, turns on
        /// snapshot isolation, and then schedules a reload. If the file list cannot be read, it
        /// only reloads.
        /// </summary>
        public void Restore()
        {
            string chuoiRestore = string.Format("RESTORE FILELISTONLY FROM DISK='{0}'", SqlText(txtFilePathRestore.Text.Trim()));
            // Get name mdf và ldf
            DataTable tbData = C_Data.GetDataTable(chuoiRestore, "master");
            if (tbData == null)
            {
                btLogin_Click(null, null);
                return;
            }
            string nameFileMDF = tbData.Rows[0]["LogicalName"].ToString().Trim();
            string nameFileLDF = tbData.Rows[1]["LogicalName"].ToString().Trim();
            string ResultName = txtTenBoSolieuRestore.Text.Trim();
            string FileFrom = txtFilePathRestore.Text.Trim();
            string FileToMDF = txtFilePathSave.Text.Trim() + "\\" + ResultName + ".mdf";
            string FileToLDF = txtFilePathSave.Text.Trim() + "\\" + ResultName + ".ldf";
            // WITH MOVE renames the physical files to <folder>\<name>.mdf and .ldf, so the
            // restored copy does not collide with the files of the source database.
            string cmdRestore = string.Format("RESTORE DATABASE [{0}] FROM  DISK =N'{1}' WITH MOVE '{2}' To '{3}', MOVE '{4}' To '{5}'", SqlName(ResultName), SqlText(FileFrom), SqlText(nameFileMDF), SqlText(FileToMDF), SqlText(nameFileLDF), SqlText(FileToLDF));
            C_Data.ThucThi(cmdRestore, true, "master");
            string sqlChangeResult = "ALTER DATABASE [" + SqlName(ResultName) + "] SET ALLOW_SNAPSHOT_ISOLATION ON"; C_Data.ThucThi(sqlChangeResult, false, "master");


            // This queues Login_ReLoad instead of running it, so the text fields below are cleared
            // before the list is refreshed.
            btLogin_Click(null, null);
            txtFilePathRestore.Text = "";
            txtFilePathSave.Text = "";
        }

        /// <summary>
        /// Returns 1 when the name matches any listed database after trimming and ignoring case,
        /// and 0 otherwise; it is only as current as the last reload.
        /// </summary>
        private int KiemTraTenBoSoLieu(string name_database)
        {
            foreach (C_Data c_data in List_database)
            {
                if (c_data.Ten.Trim().ToUpper().Equals(name_database.Trim().ToUpper())) return 1;
            }
            return 0;
        }

        /// <summary>
        /// Cancelling the folder dialog clears the target folder.
        /// </summary>
        private void btSavefile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog open = new System.Windows.Forms.FolderBrowserDialog();
            open.Description = "Chọn đường dẫn lưu dữ liệu";
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtFilePathSave.Text = open.SelectedPath;
            }
            else txtFilePathSave.Text = "";
        }
        /// <summary>
        /// Returns 1 when any listed database's FileMDF equals the path, ignoring case and
        /// surrounding spaces.
        /// </summary>
        private int KiemTraDuongDanMDF(string name_path)
        {
            foreach (C_Data c_data in List_database)
                if (c_data.FileMDF.Trim().ToUpper().Equals(name_path.Trim().ToUpper())) return 1;
            return 0;
        }
        #endregion

        /// <summary>
        /// Suggests "&lt;database&gt;_" plus the current day, month and four-digit year with no
        /// separators as the file name. The path is rejected on a network drive, and cancelling
        /// clears it.
        /// </summary>
        private void btSaveBackup_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog();
            save.Filter = "File restore (.bak)|*.bak";
            save.FileName = cbbDataName.Text.Trim() + "_" + DateTime.Now.ToString("ddMMyyyy");
            string path;
            if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = save.FileName;
                if (!CheckDrive(path)) return;
                txtSaveBackup.Text = path;
            }
            else txtSaveBackup.Text = "";
        }

        #region Attack

        /// <summary>
        /// Rejects an .mdf file on a network drive and one already used by a listed database. In
        /// the second case the field keeps its earlier value.
        /// </summary>
        private void btOpenAttack_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            open.Filter = "File attach (.mdf)|*.mdf";
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = open.FileName;
                if (!CheckDrive(path))
                {
                    txtSaveAttack.Text = "";
                    return;
                }
                if (KiemTraMDFAttackChua(path) != "")
                {
                    MessageBox.Show("File này của bộ số liệu " + KiemTraMDFAttackChua(path) + " đang chạy!" + "\nĐề nghị chọn file khác.", "Error!");
                    return;
                }
                txtSaveAttack.Text = path;
            }
            else
                txtSaveAttack.Text = "";
        }

        /// <summary>
        /// Requires the .mdf file, the .ldf file and a name that no listed database already uses,
        /// reopening the matching dialog or focusing the field when one is missing.
        /// </summary>
        private void btAttack_Click(object sender, RoutedEventArgs e)
        {
            if (txtSaveAttack.Text.Trim() == "")
            {
                MessageBox.Show("Chưa chọn file .mdf!", "Error");
                btOpenAttack_Click(sender, e);
                return;
            }

            if (txtSaveAttackLDF.Text.Trim() == "")
            {
                MessageBox.Show("Chưa chọn file .ldf!", "Error");
                btOpenAttackLDF_Click(sender, e);
                return;
            }
            if (txtTenBoSolieuAttack.Text.Trim() == "")
            {
                MessageBox.Show("Chưa nhập tên Database!", "Error");
                txtTenBoSolieuAttack.Focus();
                return;
            }
            if (KiemTraTenBoSoLieu(txtTenBoSolieuAttack.Text.Trim()) == 1)
            {
                MessageBox.Show("Vui lòng đặt tên khác, tên này đã có!", "Error");
                txtTenBoSolieuAttack.Focus();
                return;
            }
            TrangThai = "Đang thực thi ....";
            btAttack.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RunDelegate(Attack));
        }

        /// <summary>
        /// Builds a single batch that attaches the chosen .mdf and .ldf files under the new name
        /// only if no database with that name exists, then turns AUTO_CLOSE off. Snapshot isolation
        /// is enabled in a separate call, and the fields are cleared before a reload is queued.
        /// </summary>
        public void Attack()
        {
            string sql = txtSaveAttack.Text.Trim(); string sqlLDF = txtSaveAttackLDF.Text.Trim();
            string strcmd = "If not Exists (select * from sys.databases where name = '" + SqlText(txtTenBoSolieuAttack.Text.Trim()) + "') ";
            strcmd += "\n Begin CREATE DATABASE [" + SqlName(txtTenBoSolieuAttack.Text.Trim()) + "]";
            strcmd += "\n ON ( FILENAME = N'" + SqlText(sql) + "' ), \n( FILENAME = N'" + SqlText(sqlLDF) + "' ) FOR ATTACH ";
            strcmd += "\n ALTER DATABASE [" + SqlName(txtTenBoSolieuAttack.Text.Trim()) + "] SET AUTO_CLOSE OFF \nEnd ";
            C_Data.ThucThi(strcmd, true, "master");
            string sqlChangeResult = "ALTER DATABASE [" + SqlName(txtTenBoSolieuAttack.Text.Trim()) + "] SET ALLOW_SNAPSHOT_ISOLATION ON"; C_Data.ThucThi(sqlChangeResult, false, "master");
            txtSaveAttack.Text = ""; txtSaveAttackLDF.Text = ""; btLogin_Click(null, null);
        }

        /// <summary>
        /// Returns the name of the listed database whose FileMDF matches the path, ignoring case,
        /// or "" when there is none.
        /// </summary>
        public string KiemTraMDFAttackChua(string _path)
        {
            foreach (C_Data c_data in List_database)
            {
                if (c_data.FileMDF.Trim().ToUpper().Equals(_path.Trim().ToUpper())) return c_data.Ten.Trim();
            }
            return "";
        }
        /// <summary>
        /// Same lookup as KiemTraMDFAttackChua, but against FileLDF.
        /// </summary>
        public string KiemTraLDFAttackChua(string _path)
        {
            foreach (C_Data c_data in List_database)
            {
                if (c_data.FileLDF.Trim().ToUpper().Equals(_path.Trim().ToUpper())) return c_data.Ten.Trim();
            }
            return "";
        }

        #endregion

        #region Delete,Detach

        /// <summary>
        /// After a yes/no confirmation, builds a batch that first sets the database to SINGLE_USER
        /// WITH ROLLBACK IMMEDIATE if any session is using it, which rolls back and disconnects
        /// other sessions, and then drops it. The name comes from lbdata_delete.
        /// </summary>
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (cbbDataName.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu để xóa");
                return;
            }
            if (MessageBox.Show("Bạn có chắc chắn xóa bộ dữ liệu : " + cbbDataName.Text.Trim(), "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


            string temxoa = string.Format("if exists (SELECT * FROM sys.sysprocesses where DB_NAME(dbid) = '{0}') ALTER DATABASE [{1}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE \r\nGO\r\n Drop database [{2}]",
                SqlText(lbdata_delete.Text.Trim()), SqlName(lbdata_delete.Text.Trim()), SqlName(lbdata_delete.Text.Trim()));
            TrangThai = "Đang thực hiện .... ";
            // This BeginInvoke overload passes temxoa as _cmd and the array element "master" as
            // _dataInfo to ThucThi.
            btDelete.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle,
                new ThucThiDelegate(ThucThi), temxoa, new object[] { "master"});
        }

        /// <summary>
        /// Same flow as btDelete_Click, but sp_detach_db removes the database from the server and
        /// leaves its files on disk, so they can be attached again.
        /// </summary>
        private void btDetach_Click(object sender, RoutedEventArgs e)
        {
            if (cbbDataName.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu");
                return;
            }
            if (MessageBox.Show("Bạn có chắc chắn loại bỏ bộ dữ liệu : " + cbbDataName.Text.Trim(), "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


            string temxoa = string.Format("if exists (SELECT * FROM sys.sysprocesses where DB_NAME(dbid) = '{0}') ALTER DATABASE [{1}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE \r\nGO\r\n master.dbo.sp_detach_db @dbname = '{2}'",
                SqlText(lbdata_detach.Text.Trim()), SqlName(lbdata_detach.Text.Trim()), SqlText(lbdata_detach.Text.Trim()));
            TrangThai = "Đang thực hiện .... ";
            btDetach.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle,
                new ThucThiDelegate(ThucThi), temxoa, new object[] { "master" });
        }

        #endregion

        #region Set Admin

        /// <summary>
        /// Needs both a login name and a password before CreateUser is queued.
        /// </summary>
        private void btCreateUse_Click(object sender, RoutedEventArgs e)
        {
            if (txtUseSetAddmin.Text.Trim() == "")
            {
                MessageBox.Show("Chưa vào tên đăng nhập!");
                txtUseSetAddmin.Focus();
                return;
            }
            if (passwlogin.Password.Trim() == "")
            {
                MessageBox.Show("Chưa vào mật khâu!");
                passwlogin.Focus();
                return;
            }
            TrangThai = "Đang thực hiện .... ";
            btCreateUse.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RunDelegate(CreateUser));

        }

        /// <summary>
        /// Builds a script meant to run inside one database. It recreates a user for the login,
        /// ensures a db_fast role with EXECUTE, SELECT, DELETE, INSERT and UPDATE, adds the user to
        /// it, and adds the login to bulkadmin. It then grants ALTER TRACE and VIEW SERVER STATE
        /// from master and recreates the user in model and in tempdb, where it joins db_owner. New
        /// databases are created from model, so they get the user as well.
        /// </summary>
        public string StringPhanQuyenUser(string ten_user)
        {
            // The name is escaped twice, once for [identifier] positions and once for N'literal'
            // positions.
            string ten_name = SqlName(ten_user);
            string ten_text = SqlText(ten_user);

            string sqlChuoi = "";
            sqlChuoi += string.Format("\nIF  EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{0}') ", ten_text);
            sqlChuoi += "\nBegin ";
            sqlChuoi += string.Format("\nDROP USER [{0}]", ten_name);
            sqlChuoi += "\nEnd ";
            sqlChuoi += string.Format("\nCREATE USER [{0}] FOR LOGIN [{1}] ", ten_name, ten_name);
            sqlChuoi += "\nIF DATABASE_PRINCIPAL_ID('db_fast') IS NULL ";
            sqlChuoi += "\nBegin ";
            sqlChuoi += "\nCREATE ROLE db_fast ";
            sqlChuoi += "\nEnd ";
            sqlChuoi += "\nGRANT EXECUTE,SELECT,DELETE,INSERT,UPDATE TO db_fast ";
            sqlChuoi += string.Format("\nexec sp_addrolemember 'db_fast','{0}'", ten_text);
            sqlChuoi += string.Format("\nexec sp_addsrvrolemember '{0}', 'bulkadmin'", ten_text);
            sqlChuoi += "\nUSE master ";
            sqlChuoi += string.Format("\nGRANT ALTER TRACE TO [{0}] ", ten_name);
            sqlChuoi += string.Format("\nGRANT VIEW SERVER STATE TO [{0}] ", ten_name);
            sqlChuoi += "\nUSE model ";
            sqlChuoi += string.Format("\nIF  EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{0}') ", ten_text);
            sqlChuoi += "\nBegin ";
            sqlChuoi += string.Format("\nDROP USER [{0}]", ten_name);
            sqlChuoi += "\nEnd ";
            sqlChuoi += string.Format("\nCREATE USER [{0}] FOR LOGIN [{1}]",  ten_name, ten_name);
            sqlChuoi += "\nUSE tempdb ";
            sqlChuoi += string.Format("\nIF  EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{0}') ", ten_text);
            sqlChuoi += "\nBegin ";
            sqlChuoi += string.Format("\nDROP USER [{0}]", ten_name);
            sqlChuoi += "\nEnd ";
            sqlChuoi += string.Format("\nCREATE USER [{0}] FOR LOGIN [{1}]", ten_name, ten_name);
            sqlChuoi += string.Format("\nEXEC SP_ADDROLEMEMBER N'db_owner', N'{0}'", ten_text);
            return sqlChuoi;
        }
        /// <summary>
        /// Creates the login only when the lookup in syslogins returns no table. The admin option
        /// creates the login and adds it to sysadmin. The limited option creates the login and then
        /// runs the StringPhanQuyenUser script in each listed database; with no databases it only
        /// creates the login. Any exception is shown and the status is cleared.
        /// </summary>
        public void CreateUser()
        {
            try
            {
                #region Kiểm tra tên đó ở sql đã có chưa
                string sqlstring = "";
                sqlstring = string.Format("select loginname from master.dbo.syslogins where name = '{0}' ", SqlText(txtUseSetAddmin.Text.Trim()));
                DataTable table = C_Data.GetDataTable(sqlstring, "master");
                bool isCheck = false;
                if (table != null)
                {
                    isCheck = true;
                }
                #endregion
                if (!isCheck)
                {
                    sqlstring = string.Format("\nCreate Login [{0}] With Password = '{1}', CHECK_POLICY = OFF ", SqlName(txtUseSetAddmin.Text.Trim()), SqlText(passwlogin.Password.Trim()));

                    if (radiogioihan.IsChecked == true)
                    {// Quyền hạn
                        string nameuser = txtUseSetAddmin.Text.Trim();
                        int total_dataname = List_database.Count;// DataBase.NAME CÓ TRONG DATABASE HIỆN CÓ.
                        string query = "";
                        if (total_dataname > 0)
                        {
                            C_Data.ThucThi(sqlstring, false, "master");
                            for (int i = 0; i < total_dataname; i++)
                            {
                                string stringData = ((C_Data)List_database[i]).Ten.Trim();

                                // Each database gets the same script; only the call for the last
                                // database passes true as the second argument.
                                if (i < total_dataname - 1)
                                {
                                    query = StringPhanQuyenUser(nameuser);
                                    C_Data.ThucThi(query, false, stringData);
                                }
                                else
                                {
                                    query = StringPhanQuyenUser(nameuser);
                                    C_Data.ThucThi(query, true, stringData);
                                }
                            }
                        }
                        if (total_dataname == 0)
                        {
                            C_Data.ThucThi(sqlstring, true, "master");
                        }
                    }
                    else
                    {// Quyền ADMIN
                        sqlstring = string.Format("\nCreate Login [{0}] With Password = '{1}', CHECK_POLICY = OFF ", SqlName(txtUseSetAddmin.Text.Trim()), SqlText(passwlogin.Password.Trim()));
                        sqlstring += string.Format("\n Exec sp_addsrvrolemember '{0}', 'sysadmin'", SqlText(txtUseSetAddmin.Text.Trim()));
                        C_Data.ThucThi(sqlstring, true, "master");
                    }
                }
                else
                {
                    MessageBox.Show("Tên đăng nhập này đã có!", "Thong bao");
                }

                TrangThai = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                TrangThai = "";
            }
        }
        #endregion

        #region Edit View, PROCEDURE Store
        /// <summary>
        /// Takes the local path of the hyperlink's NavigateUri, strips the last segment and starts
        /// the remaining folder path as a process. Example: C:\a\b\file.txt gives C:\a\b\. It does
        /// nothing when no database is loaded.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (cbbDataName.Items.Count > 0)
            {
                try
                {
                    Uri inforUri = ((Hyperlink)sender).NavigateUri;
                    string p = inforUri.LocalPath;
                    string[] arrTenThuMuc = p.Split(new char[] { '\\' });
                    int temp = arrTenThuMuc.Count() - 1;
                    p = p.Substring(0, p.Length - arrTenThuMuc[temp].Length);
                    Process process = new Process();
                    process.StartInfo.FileName = p;
                    process.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error!");
                }
            }
        }
        #endregion

        #region Thay đổi số ký tự
        /// <summary>
        /// LDF counterpart of btOpenAttack_Click: it rejects a network drive and a log file used by
        /// a listed database.
        /// </summary>
        private void btOpenAttackLDF_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            open.Filter = "File attach (.ldf)|*.ldf";
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = open.FileName;
                if (!CheckDrive(path))
                {
                    txtSaveAttackLDF.Text = "";
                    return;
                }
                if (KiemTraLDFAttackChua(path) != "")
                {
                    MessageBox.Show("File này của bộ số liệu " + KiemTraLDFAttackChua(path) + " đang chạy!" + "\nĐề nghị chọn file khác.", "Error!");
                    return;
                }
                txtSaveAttackLDF.Text = path;
            }
            else
                txtSaveAttackLDF.Text = "";
        }

        #endregion

        /// <summary>
        /// Reads the whole RichTextBox through a TextRange and runs it against the selected
        /// database. It opens one FrmQuery window for each result table, and shows "Thành công"
        /// only when the query returned no tables.
        /// </summary>
        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            bool isCallback = true;
            TextRange txtrage = new TextRange(rtxtQuery.Document.ContentStart, rtxtQuery.Document.ContentEnd);
            if (txtrage.Text.Trim() == "") return;
            DataSet data = C_Data.GetDataQuery(txtrage.Text, cbbDataName.Text);
            if(data != null)
            {
                foreach (DataTable table in data.Tables)
                {
                    isCallback = false;
                    FrmQuery frm = new FrmQuery();
                    frm.Tb = table;
                    frm.Show();
                }
                if (isCallback) MessageBox.Show("Thành công", "Thong bao!");
            }
        } 
    

       
       
        /// <summary>
        /// Each of these hyperlink handlers opens its own tool window without waiting for it to
        /// close.
        /// </summary>
        private void Hyperlink_Click_ChangeSize(object sender, RoutedEventArgs e)
        {
            FrmSetSizeField _size = new FrmSetSizeField();
            _size.Title = "Thay đổi số ký tự nhập tối đa của một trường ";
            _size.Show();
        }

        private void CreateUserAdmin(object sender, RoutedEventArgs e)
        {
            CreateUserLogin _size = new CreateUserLogin();
            _size.Title = "Tạo user đăng nhập vào chương trình với mật khẩu là \"frd2\"";
            _size.Show();
        }

        private void EditViewProc(object sender, RoutedEventArgs e)
        {
            AlterViewStore view_store = new AlterViewStore();
            view_store.Title = "Chỉnh sửa VIEW/PROC";
            view_store.Show();
        }

        private void AnHienMenu(object sender, RoutedEventArgs e)
        {
            AnHienMenu menu = new AnHienMenu();
            menu.Title = "Hiện menu chuẩn cho các phiên bản sản xuất, thương mại, dịch vụ, xây lắp";
            menu.Show();
        }

        private void SetDmtk_15_48(object sender, RoutedEventArgs e)
        {
            DMTK_15_48 menu = new DMTK_15_48();
            menu.Title = "Tạo danh mục tài khoản theo quyết định 15 hoặc quyết định 48";
            menu.Show();
        }

        private void TableToScript(object sender, RoutedEventArgs e)
        {
            TableToScript menu = new TableToScript();
            menu.Title = "Tạo file .sql chứa dữ liệu của Table";
            menu.Show();
        }
        
        private void RunScript(object sender, RoutedEventArgs e)
        {
            RunScript menu = new RunScript();
            menu.Title = "Chạy file .sql";
            menu.Show();
        }
        
        private void ChangeWsId(object sender, RoutedEventArgs e)
        {
            ChangeWsId changeWS = new ChangeWsId();
            changeWS.Show();
        }

        private void ReplaceTextReport(object sender, RoutedEventArgs e)
        {
            ReplaceTextReport replace = new ReplaceTextReport();
            replace.Show();
        }

        /// <summary>
        /// Reads an embedded SQL script from Database.Resources by file name and returns it as
        /// text; a name with no matching resource yields a null stream.
        /// </summary>
        private string GetStringFile(string _QD)
        {
            Assembly assemblytemp = this.GetType().Assembly;
            Stream sqlstream = assemblytemp.GetManifestResourceStream(@"Database.Resources." + _QD.Trim());
            StreamReader reader = new StreamReader(sqlstream);
            return reader.ReadToEnd();
        }

        private void IncreasePerformance(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(cbbDataName.Text.Trim()))
                {
                    string chuoi = GetStringFile("PerformanceSQL.sql");
                    string[] arrChuoi = chuoi.Split(new string[] { "\r\nGO" }, StringSplitOptions.None);
                    foreach(string textRun in arrChuoi)
                    {
                        if (C_Data.openConnection("master"))
                        {
                            string sqlrun = textRun.Replace("@dbname", "'" + SqlText(cbbDataName.Text.Trim()) + "'");
                            SqlCommand com = new SqlCommand(sqlrun, C_Data.sqlConnection);
                            com.CommandTimeout = 6000;
                            com.ExecuteNonQuery();
                        }
                    }
                    MessageBox.Show("Hoàn thành!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Chooses the purge procedure from the version and the mode. FK11 uses the ZapDataFK11
        /// family and any other value uses ZapDataFA11. The year mode passes the year plus 0/1
        /// flags for the three checkboxes, and the unit mode passes the unit code. After
        /// confirmation, it installs the procedures and runs the command in the selected database.
        /// </summary>
        private void btnXoaSL_Click(object sender, RoutedEventArgs e)
        {
            string sqlrun = "";
            string phienban = "";
            int xoa_ct = 0;
            int xoa_dm = 0;
            int xoa_sd = 0;

            int nam = 0;

            try
            {
                // Parsed even in unit mode, so a year that is empty or not a number throws and
                // ends the handler with the exception text.
                nam = Convert.ToInt32(txtNamXoaSL.Text.Trim());
                phienban = cbbPhienBan.Text.ToString().Trim().ToUpper();
                if (chkXoaCT.IsChecked == true) xoa_ct = 1; else xoa_ct = 0;
                if (chkXoaDM.IsChecked == true) xoa_dm = 1; else xoa_dm = 0;
                if (chkXoaSD.IsChecked == true) xoa_sd = 1; else xoa_sd = 0;
                if (phienban.Equals("FK11"))
                {
                    if (rdoXoaNam.IsChecked == true)
                    {
                        // Example: year 2020 with CT and DM checked gives "EXEC ZapDataFK11
                        // @nam=2020, @xoa_ct=1, @xoa_sd=0, @xoa_dm=1".
                        sqlrun = string.Format("EXEC ZapDataFK11 @nam={0}, @xoa_ct={1}, @xoa_sd={2}, @xoa_dm={3}", nam, xoa_ct, xoa_sd ,xoa_dm);
                    }
                    else
                    if (rdoXoaDvcs.IsChecked == true)
                        sqlrun = string.Format("EXEC ZapDataFK11_dvcs @ma_dvcs='{0}'", SqlText(txtDvcsXoaSL.Text.Trim().ToUpper()));
                }
                else
                {
                    if (rdoXoaNam.IsChecked == true)
                        sqlrun = string.Format("EXEC ZapDataFA11 @nam={0}, @xoa_ct={1}, @xoa_sd={2}, @xoa_dm={3}", nam, xoa_ct, xoa_sd, xoa_dm);

                    else
                    if (rdoXoaDvcs.IsChecked == true)
                        sqlrun = string.Format("EXEC ZapDataFA11_dvcs @ma_dvcs='{0}'", SqlText(txtDvcsXoaSL.Text.Trim().ToUpper()));
                }

                // If neither radio button is checked, sqlrun stays empty, but the procedures are
                // still installed after confirmation.
                if (MessageBox.Show(
                    "Bạn có chắc muốn thực hiện chức năng này. Vui lòng backup trước khi thực hiện!",
                    "Database",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Thêm store
                    CreateStoreXoaSL();
                    // The procedures must exist before this call, which is why CreateStoreXoaSL
                    // runs first.
                    C_Data.ThucThi(sqlrun, true, cbbDataName.Text.Trim());
                }    
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
        }

        private void cbbPhienBan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Installs all four purge scripts in the selected database, in the order FK11, FK11_dvcs,
        /// FA11, FA11_dvcs, whatever version is selected. Each script is split on "\r\nGO" and its
        /// pieces run one by one; an empty database name skips every block.
        /// </summary>
        public void CreateStoreXoaSL()
        {
            string data = "";
            if(!string.IsNullOrEmpty(cbbDataName.Text.Trim()))
            {
                data = GetStringFile("SQLXoaSoLieuFK11.sql");
            string[] arrOfIdentifiers = data.Split(new string[] { "\r\nGO" }, StringSplitOptions.None);
            foreach (string sql in arrOfIdentifiers)
            {
                C_Data.ThucThi(sql, false, cbbDataName.Text.Trim());
            }
            }
            if (!string.IsNullOrEmpty(cbbDataName.Text.Trim()))
            {
                data = GetStringFile("SQLXoaSoLieuFK11_dvcs.sql");
            string[] arrOfIdentifiers = data.Split(new string[] { "\r\nGO" }, StringSplitOptions.None);
            foreach (string sql in arrOfIdentifiers)
            {
                C_Data.ThucThi(sql, false, cbbDataName.Text.Trim());
            }
            }
            if (!string.IsNullOrEmpty(cbbDataName.Text.Trim()))
            {
                data = GetStringFile("SQLXoaSoLieuFA11.sql");
            string[] arrOfIdentifiers = data.Split(new string[] { "\r\nGO" }, StringSplitOptions.None);
            foreach (string sql in arrOfIdentifiers)
            {
                C_Data.ThucThi(sql, false, cbbDataName.Text.Trim());
            }
            }
            if (!string.IsNullOrEmpty(cbbDataName.Text.Trim()))
            {
                data = GetStringFile("SQLXoaSoLieuFA11_dvcs.sql");
                string[] arrOfIdentifiers = data.Split(new string[] { "\r\nGO" }, StringSplitOptions.None);
                foreach (string sql in arrOfIdentifiers)
                {
                    C_Data.ThucThi(sql, false, cbbDataName.Text.Trim());
                }
            }
        }
    }
}
