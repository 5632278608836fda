/*
 * Runs once at startup as a setup step. It launches the bundled Program.exe and Data.exe from the
 * base directory, waits for each to finish, deletes them, and places a desktop shortcut. When the
 * new data folder holds the main or sample .mdf files, it grants the current user access and
 * obtains a working SQL Server connection, falling back to the login dialog. It then picks unused
 * database names, creates a login, attaches the files and appends connection entries to
 * fastdb.xml. Finally it opens TCP port 1433 in the firewall, tries to pin the program to the
 * taskbar and shuts the application down.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using NetFwTypeLib;
using Shell32;
using Application = System.Windows.Application;
using DataRow = System.Data.DataRow;

namespace AttachDatabase
{
    public partial class App : Application
    {
        /// <summary>
        /// Does the whole job and ends with Shutdown in every path: early after a cancelled dialog,
        /// or at the end after errors have been shown.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                string strCurrPath = string.Empty;
                string DBName = string.Empty;
                string DBDemoName = string.Empty;
                strCurrPath = AppDomain.CurrentDomain.BaseDirectory;

                // Starting database names; the conflict loops below may replace them with names
                // the user confirms before anything is attached.
                DBName = "FA11";
                DBDemoName = "FA11Demo";

                Process.GetCurrentProcess().StartInfo.Verb = "runas";

                #region Copy and create shortcut Program

                // Program.exe runs with the base directory as working directory and is waited for,
                // so it has finished before it is deleted and the shortcut target is checked; a
                // failed delete is ignored and setup goes on.
                if (File.Exists(strCurrPath + "Program.exe"))
                {
                    using (var process = new Process
                    {
                        StartInfo =
                        {
                            FileName = strCurrPath + "Program.exe",
                            WorkingDirectory = strCurrPath
                        }
                    })
                    {
                        process.Start();
                        process.WaitForExit();
                        process.Close();
                        process.Dispose();
                    }
                    try
                    {
                        File.Delete(strCurrPath + "Program.exe");
                    }
                    catch (Exception exDeleteFile)
                    {
                    }

                    // Create Icon Startup on Desktop
                    if (File.Exists(strCurrPath + "Program\\CalbeVan.exe"))
                    {
                        // Any shortcut of the same name is deleted first so the new one is written
                        // fresh with the current target, icon and working directory.
                        string CurrDesktopPathFilename = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) +
                                                         "\\Fast Accounting 11R09.lnk";
                        if (File.Exists(CurrDesktopPathFilename))
                        {
                            File.Delete(CurrDesktopPathFilename);
                        }

                        // The shortcut is built through the Windows Script Host COM object and is
                        // only written to disk by Save.
                        IWshRuntimeLibrary.IWshShortcut FirstShortcut =
                            (IWshRuntimeLibrary.IWshShortcut)(new IWshRuntimeLibrary.WshShell()).CreateShortcut(
                                CurrDesktopPathFilename);
                        FirstShortcut.TargetPath = strCurrPath + "Program\\CalbeVan.exe";
                        FirstShortcut.Description = "";
                        FirstShortcut.IconLocation = strCurrPath + "Program\\CalbeVan.exe";
                        FirstShortcut.WorkingDirectory = strCurrPath + "Program\\";
                        FirstShortcut.Save();
                    }
                }

                #endregion Create shortcut Program

                #region Copy and Create Folder Data

                // Data.exe runs inside a newly numbered Data folder from createDataFolder;
                // strNewPath gets a trailing backslash so the file names below can be appended
                // directly.
                if (File.Exists(strCurrPath + "Data.exe"))
                {
                    string strNewPath = string.Empty;
                    strNewPath = createDataFolder(strCurrPath) + "\\";
                    using (var process = new Process
                    {
                        StartInfo =
                        {
                            FileName = strCurrPath + "Data.exe",
                            WorkingDirectory = strNewPath
                        }
                    })
                    {
                        process.Start();
                        process.WaitForExit();
                        process.Close();
                        process.Dispose();
                    }

                    try
                    {
                        // Data.exe is deleted only when no sample .mdf appeared in the new folder;
                        // otherwise it stays in the base directory.
                        if (!File.Exists(strNewPath + "FA11Demo.mdf"))
                        {
                            File.Delete(strCurrPath + "Data.exe");
                        }
                    }
                    catch (Exception exDeleteFile)
                    {
                    }

                    #region Check Database

                    // Database work happens only if at least one of the two .mdf files was
                    // extracted; otherwise setup skips straight to pinning.
                    if (File.Exists(strNewPath + "FA11.mdf") || File.Exists(strNewPath + "FA11Demo.mdf"))
                    {
                        // Access rules are added before any attach so they are already on the
                        // files when the server opens them.
                        addFilePermissions(strNewPath);

                        string connectionString = string.Empty;
                        string defaultInstanceName = string.Empty;
                        defaultInstanceName = ".\\FASTACCOUNTING";
                        SqlConnection defaultConnection = new SqlConnection();

                        // First tries the named local instance with Windows authentication and a
                        // 10-second timeout; CheckConnection must return exactly "OK" for the
                        // connection to be opened here.
                        connectionString =
                            string.Format("Server={0};Trusted_Connection=True;Connection Timeout=10", defaultInstanceName);
                        FrmLogin frmLogin = new FrmLogin();
                        string sCheckConnect = FrmLogin.CheckConnection(connectionString);

                        try
                        {
                            if (sCheckConnect == "OK")
                            {
                                defaultConnection.ConnectionString = connectionString;
                                defaultConnection.Open();
                            }
                        }
                        catch (Exception exCheckConnect)
                        {
                            // A failed open after a passing check is treated like a failed check,
                            // so the user is sent to the login dialog.
                            sCheckConnect = "Exception";
                        }

                        // On failure the dialog supplies both the connection and the server name
                        // used later for attaching and for the config entries; cancelling without
                        // having connected ends setup before anything is attached.
                        if (sCheckConnect != "OK")
                        {
                            frmLogin.ShowDialog();
                            defaultConnection = frmLogin.CustomConnection;
                            defaultInstanceName = frmLogin.ServerName;
                            if (frmLogin.isCancel && !frmLogin.isConnect)
                            {
                                Shutdown();
                                return;
                            }
                        }

                        // Repeats until the name is free on the server: it proposes the next
                        // numbered name from GetNameCurrentDatabase, lets the user edit it, and
                        // shuts down if the dialog is not confirmed. Because checkExistDBName
                        // reports true on query errors, a failing connection keeps the loop
                        // asking.
                        if (File.Exists(strNewPath + "FA11.mdf"))
                        {
                            while (checkExistDBName(defaultConnection, DBName))
                            {
                                System.Windows.MessageBox.Show("Bộ số liệu " + DBName +
                                                               " đã tồn tại. Vui lòng chọn tên bộ số liệu khác!",
                                    "Fast Accounting 11",
                                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                DBName = GetNameCurrentDatabase(defaultConnection, "FA11");
                                FrmMain frmMain = new FrmMain();
                                frmMain.txtTenCSDL.Text = DBName;
                                frmMain.txtGhiChu.Text = DBName + " " + frmMain.txtGhiChu.Text;
                                frmMain.ShowDialog();
                                if (frmMain.isOK)
                                {
                                    // The trimmed name is tested again by the loop condition
                                    // before it is accepted.
                                    DBName = frmMain.txtTenCSDL.Text.Trim().ToString();
                                }
                                else
                                {
                                    Shutdown();
                                    return;
                                }
                            }
                        }

                        // Same loop for the sample database, with its own dialog and the FA11Demo
                        // prefix.
                        if (File.Exists(strNewPath + "FA11Demo.mdf"))
                        {
                            while (checkExistDBName(defaultConnection, DBDemoName))
                            {
                                System.Windows.MessageBox.Show("Bộ số liệu mẫu " + DBDemoName +
                                                               " đã tồn tại. Vui lòng chọn tên bộ số liệu mẫu khác!",
                                    "Fast Accounting 11",
                                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                DBDemoName = GetNameCurrentDatabase(defaultConnection, "FA11Demo");
                                FrmMainDemo frmMainDemo = new FrmMainDemo();
                                frmMainDemo.txtTenCSDLDemo.Text = DBDemoName;
                                frmMainDemo.txtGhiChuDemo.Text = DBDemoName + " " + frmMainDemo.txtGhiChuDemo.Text;
                                frmMainDemo.ShowDialog();
                                if (frmMainDemo.isOK)
                                {
                                    DBDemoName = frmMainDemo.txtTenCSDLDemo.Text.Trim().ToString();
                                }
                                else
                                {
                                    Shutdown();
                                    return;
                                }
                            }
                        }

                        // Attaches whichever .mdf files exist under the chosen names, using login
                        // fa11. An open connection passed in is reused and is closed by
                        // createScriptAttachDB when it is done. Errors propagate to the outer
                        // handler.
                        createScriptAttachDB(defaultInstanceName, DBName, DBDemoName, "fa11", "fa11",
                            strNewPath, strCurrPath, defaultConnection);

                        // fastdb.xml is edited only if present. Under the Setting named
                        // SqlServerConnectString, new Value entries are appended: one for the
                        // sample database marked Default 0 and one for the main database marked
                        // Default 1. Any error, such as a missing Setting, skips the save and is
                        // ignored.
                        if (File.Exists(strCurrPath + "Program\\fastdb.xml"))
                        {
                            try
                            {
                                XDocument xdoc = XDocument.Load(strCurrPath + "Program\\fastdb.xml");
                                XElement setElement = xdoc.Descendants("Setting")
                                    .Where(p => p.Attribute("name").Value == "SqlServerConnectString").First();
                                string sOldServerName = string.Empty;
                                string sOldDefaultValue = string.Empty;
                                string sOldDemoValue = string.Empty;
                                string sOldUserID = string.Empty;

                                // Built-in values the entries are compared with. Because the user
                                // ID is always compared with the same literal fa11, an entry is
                                // added only when the server name or the database name differs
                                // from these.
                                sOldServerName = ".\\FASTACCOUNTING";
                                sOldDefaultValue = "FA11";
                                sOldDemoValue = "FA11Demo";
                                sOldUserID = "fa11";

                                XElement strElement = null;
                                // When the login dialog connected, its server name goes into the
                                // entries; if no entry was added here, the block below repeats the
                                // test with defaultInstanceName.
                                if (frmLogin.isConnect)
                                {
                                    if (
                                        !sOldServerName.Trim().ToString().Equals(frmLogin.ServerName.Trim().ToString()) ||
                                        !sOldDemoValue.Trim().ToString().Equals(DBDemoName.Trim().ToString()) ||
                                        !sOldUserID.Trim().ToString().Equals("fa11"))
                                    {
                                        // Password holds the XorStr result of fa11 with
                                        // M_Login_Code, not the plain text.
                                        strElement = new XElement("Value",
                                            new XElement("DataSource", frmLogin.ServerName),
                                            new XElement("InitialCatalog", DBDemoName + ";timeout=600000"),
                                            new XElement("UserID", "fa11")
                                            , new XElement("Password", XorStr("fa11", M_Login_Code))
                                            , new XElement("Default", "0")
                                        );
                                        setElement.Add(strElement);
                                    }

                                    if (
                                        !sOldServerName.Trim().ToString().Equals(frmLogin.ServerName.Trim().ToString()) ||
                                        !sOldDefaultValue.Trim().ToString().Equals(DBName.Trim().ToString()) ||
                                        !sOldUserID.Trim().ToString().Equals("fa11"))
                                    {
                                        // The existing entry with Default 1 is set to 0 before the
                                        // new main entry is appended, so the appended one takes
                                        // over as default.
                                        setElement.Descendants("Value").Where(p => p.Element("Default").Value == "1")
                                            .FirstOrDefault().Element("Default").Value = "0";
                                        strElement = new XElement("Value",
                                            new XElement("DataSource", frmLogin.ServerName),
                                            new XElement("InitialCatalog", DBName + ";timeout=600000"),
                                            new XElement("UserID", "fa11")
                                            , new XElement("Password", XorStr("fa11", M_Login_Code))
                                            , new XElement("Default", "1")
                                        );
                                        setElement.Add(strElement);
                                    }
                                }

                                // Reached when the dialog did not connect or when neither entry
                                // above was added; the same rules apply, with the instance name
                                // used for attaching.
                                if (strElement == null)
                                {
                                    if (
                                        !sOldServerName.Trim().ToString().Equals(defaultInstanceName.Trim().ToString()) ||
                                        !sOldDemoValue.Trim().ToString().Equals(DBDemoName.Trim().ToString()) ||
                                        !sOldUserID.Trim().ToString().Equals("fa11"))
                                    {
                                        strElement = new XElement("Value",
                                            new XElement("DataSource", defaultInstanceName),
                                            new XElement("InitialCatalog", DBDemoName + ";timeout=600000"),
                                            new XElement("UserID", "fa11")
                                            , new XElement("Password", XorStr("fa11", M_Login_Code))
                                            , new XElement("Default", "0")
                                        );
                                        setElement.Add(strElement);
                                    }

                                    if (
                                        !sOldServerName.Trim().ToString().Equals(defaultInstanceName.Trim().ToString()) ||
                                        !sOldDefaultValue.Trim().ToString().Equals(DBName.Trim().ToString()) ||
                                        !sOldUserID.Trim().ToString().Equals("fa11"))
                                    {
                                        setElement.Descendants("Value").Where(p => p.Element("Default").Value == "1")
                                            .FirstOrDefault().Element("Default").Value = "0";
                                        strElement = new XElement("Value",
                                            new XElement("DataSource", defaultInstanceName),
                                            new XElement("InitialCatalog", DBName + ";timeout=600000"),
                                            new XElement("UserID", "fa11")
                                            , new XElement("Password", XorStr("fa11", M_Login_Code))
                                            , new XElement("Default", "1")
                                        );
                                        setElement.Add(strElement);
                                    }
                                }

                                // Saved only after every change above succeeded; an exception
                                // skips this line.
                                xdoc.Save(strCurrPath + "Program\\fastdb.xml");
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        // Adds TCP 1433 as a globally open port in the current firewall profile;
                        // failures are ignored inside GloballyOpenPort.
                        GloballyOpenPort("Port SQL Server", 1433);

                        // defaultConnection may be the same object as frmLogin.CustomConnection,
                        // or may already be closed by createScriptAttachDB; these State checks
                        // avoid closing twice.
                        if (defaultConnection.State == ConnectionState.Open)
                        {
                            defaultConnection.Close();
                            defaultConnection.Dispose();
                        }

                        if (frmLogin.CustomConnection.State == ConnectionState.Open)
                        {
                            frmLogin.CustomConnection.Close();
                            frmLogin.CustomConnection.Dispose();
                        }
                    }

                    #endregion Check Database
                }

                #endregion Copy and Create Folder Data

                #region Create Icons on TaskBar ( Pin to TaskBar )

                try
                {
                    // The program file is looked up through the Shell32 namespace. Any verb whose
                    // text, with & accelerators removed and lowercased, equals pin to taskbar is
                    // invoked; if no verb matches, nothing is pinned.
                    Thread.Sleep(2000);
                    Shell32.Shell shell = new Shell();
                    string filePath = Path.GetDirectoryName(strCurrPath + "Program\\");
                    string fileName = Path.GetFileName(strCurrPath + "Program\\CalbeVan.exe");
                    FolderItemVerbs verbs = shell.NameSpace(filePath).ParseName(fileName).Verbs();
                    for (int i = 0; i < verbs.Count; i++)
                    {
                        FolderItemVerb verb = verbs.Item(i);
                        if (verb.Name.Replace("&", string.Empty).ToLower().Equals("pin to taskbar"))
                        {
                            verb.DoIt();
                        }
                    }
                }
                catch (Exception exPin)
                {
                }

                #endregion Create Icons on TaskBar ( Pin to TaskBar )
            }
            catch (Exception exError)
            {
                // Any uncaught error, including one rethrown by createScriptAttachDB, is shown as
                // full exception text before the shutdown below.
                System.Windows.MessageBox.Show(exError.ToString());
            }

            Shutdown();
        }


        /// <summary>
        /// Creates and returns currPath plus Data, or Data1, Data2 and so on, choosing the first
        /// name that is not already a directory. Example: with Data and Data1 present, the loop
        /// tries Data1 and then Data2, and creates Data2. If creation throws, the unsuffixed path
        /// is returned even though it may exist.
        /// </summary>
        public string createDataFolder(string currPath)
        {
            string folderName = "Data";
            string strResultPath = currPath + folderName;
            string strTempPath = strResultPath;
            int COUNTER = 1;
            try
            {
                // Determine whether the directory exists.
                while (Directory.Exists(strTempPath))
                {
                    strTempPath = strResultPath;
                    strTempPath += COUNTER.ToString();
                    COUNTER++;
                }

                // Try to create the directory.
                DirectoryInfo di = Directory.CreateDirectory(strTempPath);

                strResultPath = strTempPath;
            }
            catch (Exception e)
            {
            }

            return strResultPath;
        }

        /// <summary>
        /// Same numbering scheme as createDataFolder, using the base name DataFA11Demo; used by
        /// MoveDBDemoToDefault.
        /// </summary>
        public string createDataABCFolder(string currPath)
        {
            string folderName = "DataFA11Demo";
            string strResultPath = currPath + folderName;
            string strTempPath = strResultPath;
            int COUNTER = 1;
            try
            {
                // Determine whether the directory exists.
                while (Directory.Exists(strTempPath))
                {
                    strTempPath = strResultPath;
                    strTempPath += COUNTER.ToString();
                    COUNTER++;
                }

                // Try to create the directory.
                DirectoryInfo di = Directory.CreateDirectory(strTempPath);

                strResultPath = strTempPath;
            }
            catch (Exception e)
            {
            }

            return strResultPath;
        }

        /// <summary>
        /// Reads the first file listed in master.dbo.sysfiles and keeps everything up to its last
        /// backslash, so D:\Sql\master.mdf gives D:\Sql\. It copies Data.exe there, runs it inside
        /// a fresh DataFA11Demo folder and returns that folder. Any failure, including a null path,
        /// returns defaultPath.
        /// </summary>
        public string MoveDBDemoToDefault(SqlConnection connection, string currPath, string defaultPath)
        {
            string filePath_ = "";
            string newDataPath = "";
            try
            {
                using (SqlCommand cmd =
                    new SqlCommand("Select top 1 [filename] From master.dbo.sysfiles", connection))
                {
                    cmd.CommandType = CommandType.Text;
                    filePath_ = (string)cmd.ExecuteScalar();
                }

                filePath_ = filePath_.Substring(0, filePath_.LastIndexOf('\\') + 1);
                File.Copy(currPath + "Data.exe", filePath_ + "Data.exe", true);
                newDataPath = createDataABCFolder(filePath_);
                using (var process = new Process
                {
                    StartInfo =
                    {
                        FileName = filePath_ + "Data.exe",
                        WorkingDirectory = newDataPath
                    }
                })
                {
                    process.Start();
                    process.WaitForExit();
                    process.Close();
                    process.Dispose();
                }

                return newDataPath;
            }
            catch (Exception exCatchError)
            {
            }

            return defaultPath;
        }


        /// <summary>
        /// Needs an open connection or a reachable InstanceName, and throws
        /// InvalidOperationException otherwise. It runs separate batches: create the login if
        /// missing, add it to sysadmin, then for each .mdf present attach it with its .ldf unless a
        /// database of that name exists, and set AUTO_CLOSE off. Names pass through QuoteName and
        /// string values through SqlLiteral before they enter the SQL text.
        /// </summary>
        public void createScriptAttachDB(string InstanceName, string DBName, string DBDemoName, string LoginName,
            string LoginPass, string currPath, string currPathDemo, SqlConnection connection)
        {
            string strMDFPath = string.Empty;
            string strLDFPath = string.Empty;
            string strMainPath = string.Empty;
            string strMDFPathABC = string.Empty;
            string strLDFPathABC = string.Empty;

            strMDFPath = currPath + "FA11.mdf";
            strLDFPath = currPath + "FA11.ldf";

            strMainPath = currPath + "\\";
            strMDFPathABC = strMainPath + "FA11Demo.mdf";
            strLDFPathABC = strMainPath + "FA11Demo.ldf";

            try
            {
                string customInstanceConnectionString = GetConnectionString(InstanceName);
                // An open supplied connection is used as is and skips the check; otherwise a new
                // Windows-authenticated connection to master is built and tried.
                bool useSupplied = connection != null && connection.State == ConnectionState.Open;
                string sCheckConnect = useSupplied ? "OK" : FrmLogin.CheckConnection(customInstanceConnectionString);
                SqlConnection customInstanceConnection = useSupplied ? connection : new SqlConnection(customInstanceConnectionString);

                try
                {
                    if (sCheckConnect == "OK" && !useSupplied)
                    {
                        customInstanceConnection.ConnectionString = customInstanceConnectionString;
                        customInstanceConnection.Open();
                    }
                }
                catch (Exception exCheckConnect)
                {
                    sCheckConnect = "Exception";
                }

                if (sCheckConnect != "OK")
                {
                    throw new InvalidOperationException("Cannot connect to " + InstanceName);
                }

                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = customInstanceConnection;

                StringBuilder sSQL = new StringBuilder();
                sSQL.AppendLine("USE [master] ");
                sSQL.AppendLine(string.Format(
                    "If not Exists (select loginname from master.dbo.syslogins where name = '{0}')", SqlLiteral(LoginName)));
                sSQL.AppendLine(string.Format("Create Login {0} With Password = '{1}', CHECK_POLICY = OFF", QuoteName(LoginName),
                    SqlLiteral(LoginPass)));
                sqlCmd.CommandText = sSQL.ToString();
                sqlCmd.ExecuteNonQuery();

                sSQL.Clear();

                // Runs on every call, including when the login already existed.
                sSQL.AppendLine(string.Format("Exec sp_addsrvrolemember '{0}', 'sysadmin' ", SqlLiteral(LoginName)));
                sqlCmd.CommandText = sSQL.ToString();
                sqlCmd.ExecuteNonQuery();


                if (File.Exists(strMDFPath))
                {
                    sSQL.Clear();
                    sSQL.AppendLine(string.Format("If not Exists (select * from sys.databases where name = '{0}')",
                        SqlLiteral(DBName)));
                    sSQL.AppendLine(string.Format(
                        "CREATE DATABASE {0} ON ( FILENAME = N'{1}' ), ( FILENAME = N'{2}' ) FOR ATTACH ;", QuoteName(DBName),
                        SqlLiteral(strMDFPath), SqlLiteral(strLDFPath)));
                    sqlCmd.CommandText = sSQL.ToString();
                    sqlCmd.ExecuteNonQuery();
                    sSQL.Clear();

                    // Runs whether or not the attach did anything, so an existing database of the
                    // same name also gets AUTO_CLOSE off.
                    sSQL.AppendLine(string.Format("ALTER DATABASE {0} SET AUTO_CLOSE OFF", QuoteName(DBName)));
                    sqlCmd.CommandText = sSQL.ToString();
                    sqlCmd.ExecuteNonQuery();
                }

                if (File.Exists(strMDFPathABC))
                {
                    sSQL.Clear();
                    sSQL.AppendLine(string.Format("If not Exists (select * from sys.databases where name = '{0}')",
                        SqlLiteral(DBDemoName)));
                    sSQL.AppendLine(string.Format(
                        "CREATE DATABASE {0} ON ( FILENAME = N'{1}' ), ( FILENAME = N'{2}' ) FOR ATTACH ;", QuoteName(DBDemoName),
                        SqlLiteral(strMDFPathABC), SqlLiteral(strLDFPathABC)));
                    sqlCmd.CommandText = sSQL.ToString();
                    sqlCmd.ExecuteNonQuery();
                    sSQL.Clear();

                    sSQL.AppendLine(string.Format("ALTER DATABASE {0} SET AUTO_CLOSE OFF", QuoteName(DBDemoName)));
                    sqlCmd.CommandText = sSQL.ToString();
                    sqlCmd.ExecuteNonQuery();
                }


                // Closes the connection even when the caller supplied it.
                customInstanceConnection.Close();
            }
            catch (Exception exErrorConnect)
            {
                // Rethrows unchanged so the caller receives the original error.
                throw;
            }
        }

        /// <summary>
        /// Bracket-quotes an identifier, doubling closing brackets: a]b becomes [a]]b], and null
        /// becomes [].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted literal: it's becomes it''s, and null
        /// becomes an empty string.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Builds a connection string to the master database of the given instance with integrated
        /// security.
        /// </summary>
        private string GetConnectionString(string instancename)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.InitialCatalog = "master";
            builder.DataSource = instancename;
            builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Proposes the next free name preName_N. It lists databases whose names start with
        /// preName; the LIKE pattern also matches longer names, so FA11 picks up FA11Demo_5 as
        /// well. It takes the largest integer after the first underscore, adds one, and keeps
        /// incrementing while that name exists. Example: FA11, FA11_2 and FA11_7 give FA11_8. A
        /// query error returns an empty string.
        /// </summary>
        private string GetNameCurrentDatabase(SqlConnection connection, string preName)
        {
            string strReturn = string.Empty;
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "SELECT name";
                    cmd.CommandText += " FROM sys.databases";
                    cmd.CommandText += " WHERE name like @PRENAME + '%'";
                    cmd.Parameters.Add("@PRENAME", SqlDbType.NVarChar).Value = preName;
                    cmd.Connection = connection;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    int _COUNTER = 0;
                    foreach (DataRow dr in dt.Rows)
                    {
                        string _DatabaseName = dr["name"].ToString();
                        if (_DatabaseName.Contains("_"))
                        {
                            int _i = 0;
                            if (int.TryParse(_DatabaseName.Substring(_DatabaseName.IndexOf('_') + 1), out _i))
                            {
                                if (_COUNTER < _i)
                                {
                                    _COUNTER = _i;
                                }
                            }
                        }
                    }

                    _COUNTER++;
                    strReturn = preName + "_" + _COUNTER.ToString();
                    while (checkExistDBName(connection, strReturn))
                    {
                        _COUNTER++;
                        strReturn = preName + "_" + _COUNTER.ToString();
                    }
                }
            }
            catch (Exception exError)
            {
            }

            return strReturn;
        }

        /// <summary>
        /// Counts databases with exactly this name through a parameter; a query error is reported
        /// as true, meaning the name is treated as taken.
        /// </summary>
        public bool checkExistDBName(SqlConnection connection, string DBName)
        {
            try
            {
                int _count = 0;
                using (SqlCommand cmd = new SqlCommand("SELECT count(*) FROM SYS.DATABASES WHERE NAME = @NAME",
                           connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@NAME", SqlDbType.NVarChar).Value = DBName;
                    _count = (int)cmd.ExecuteScalar();
                }

                if (_count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exError)
            {
                return true;
            }
        }

        /// <summary>
        /// True only when table ct00 in the named database has at least one row; an empty table, a
        /// missing database or table, or any other error gives false.
        /// </summary>
        public bool checkConnectDBDemo(SqlConnection connection, string DBDemoName)
        {
            try
            {
                int _count = 0;

                string _strabc = QuoteName(DBDemoName) + ".dbo.ct00";
                using (SqlCommand cmd = new SqlCommand(string.Format("SELECT count(1) FROM {0}", _strabc), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    _count = (int)cmd.ExecuteScalar();
                }

                if (_count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exError)
            {
                return false;
            }
        }

        public void addFilePermissions(string _pathFolder)
        {
            try
            {
                string strMDFPath = _pathFolder + "FA11.mdf";
                string strLDFPath = _pathFolder + "FA11.ldf";
                string strMDFPathABC = _pathFolder + "FA11Demo.mdf";
                string strLDFPathABC = _pathFolder + "FA11Demo.ldf";
                string accountRule = Environment.MachineName + "\\" + Environment.UserName;
                if (File.Exists(strMDFPath) && File.Exists(strLDFPath))
                {
                    FileSecurity fileSecurity =
                        File.GetAccessControl(strMDFPath, AccessControlSections.Owner);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(accountRule, FileSystemRights.FullControl,
                        AccessControlType.Allow));
                    File.SetAccessControl(strMDFPath, fileSecurity);

                    FileSecurity fileSecurity1 = File.GetAccessControl(strLDFPath, AccessControlSections.Owner);
                    fileSecurity1.AddAccessRule(new FileSystemAccessRule(accountRule, FileSystemRights.FullControl,
                        AccessControlType.Allow));
                    File.SetAccessControl(strLDFPath, fileSecurity1);
                }

                if (File.Exists(strMDFPathABC) && File.Exists(strLDFPathABC))
                {
                    FileSecurity fileSecurity =
                        File.GetAccessControl(strMDFPathABC, AccessControlSections.Owner);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(accountRule, FileSystemRights.FullControl,
                        AccessControlType.Allow));
                    File.SetAccessControl(strMDFPathABC, fileSecurity);

                    FileSecurity fileSecurity1 = File.GetAccessControl(strLDFPathABC, AccessControlSections.Owner);
                    fileSecurity1.AddAccessRule(new FileSystemAccessRule(accountRule, FileSystemRights.FullControl,
                        AccessControlType.Allow));
                    File.SetAccessControl(strLDFPathABC, fileSecurity1);
                }
            }
            catch (Exception exErrorFilePermission)
            {
            }
        }

        /// <summary>
        /// CLSID that GetFirewallManager uses to create the firewall manager COM object.
        /// </summary>
        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";

        private static INetFwMgr GetFirewallManager()
        {
            Type objectType = Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
            return Activator.CreateInstance(objectType) as INetFwMgr;
        }

        /// <summary>
        /// Creates an open-port object from its ProgID, sets TCP, all scopes and any IP version,
        /// and adds it to the current profile; any failure, including a null from the cast, is
        /// ignored.
        /// </summary>
        public void GloballyOpenPort(string title, int portNo)
        {
            try
            {
                Type objectType = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
                INetFwOpenPort port = Activator.CreateInstance(objectType) as INetFwOpenPort;
                port.Name = title;
                port.Port = portNo;
                port.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                port.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                port.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
                INetFwMgr manager = GetFirewallManager();
                manager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(port);
            }
            catch (Exception exFirewall)
            {
            }
        }

        /// <summary>
        /// Key string passed to XorStr when Password entries are written to fastdb.xml.
        /// </summary>
        public static string M_Login_Code = "1234567890";

        /// <summary>
        /// Shifts each character of sCode0 by the key character at the same position, cycling
        /// through stStr, and keeps results in the range 32 to 255. The default sType 1 becomes -1
        /// and subtracts the key offset, while sType 0 becomes +1 and adds it, so one direction
        /// undoes the other. Example: code 100 with key code 50 under the default gives (68 - 18 +
        /// 224) % 224 + 32 = 82. An empty stStr throws once sCode0 is non-empty.
        /// </summary>
        public static string XorStr(string sCode0, string stStr, int sType = 1)
        {
            sType = (sType == 0 ? 1 : -1);
            string getCode0 = "";
            int i = 0;

            for (i = 0; i < sCode0.Length; i++)
            {
                char mCode = stStr.Substring(i % stStr.Length, 1).ToCharArray()[0];
                getCode0 += ((char)(((byte)sCode0.Substring(i, 1).ToCharArray()[0] - 32 + (sType) * ((byte)mCode - 32) + 224) %
                                    224 + 32)).ToString();
            }

            return getCode0;
        }
    }
}
