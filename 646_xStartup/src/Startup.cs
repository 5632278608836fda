/*
 * Runs startup for a WPF desktop client. Run reads local key/value settings and
 * Module_Setting.xml, then shows a login page in its own MainFrame or in a host NavigationWindow.
 * InitInformation expects the login to have filled CurrentUserInfo, and it builds on the AppPath,
 * connection strings, port and alias that Run stored. It configures the shared static `loader`
 * (connections, culture, options, system variables), publishes it over .NET Remoting, runs
 * permission, license and session-count checks, and then shows MainView2 in the same host as the
 * login. CallModule opens other module assemblies, either by handing a request to a running helper
 * window through window messages or by starting the module as a process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Diagnostics;

using JalroTra;
using SmErrorLib;
using SysLib;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml;
namespace xStartup
{
    public class Startup
    {
        /// <summary>
        /// With a zero parent handle and a null class name, this finds a top-level window by its
        /// title alone; SendMessToProcess uses it to locate the helper's receiving window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);
        [DllImport("kernel32.dll")]
        static private extern uint WinExec(string lpCmdLine, uint uCmdShow);
        /// <summary>
        /// Used to post a progress notice to the waiting window and to stream a request one
        /// character at a time in SendMessToProcess.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static public extern Int32 SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] Int32 Msg, IntPtr wParam, IntPtr lParam);
        #region Properties
        public const string regex_pattern = "!#!";
        public static FrmActive frmActive = new FrmActive();
        /// <summary>
        /// Shared hub object: nearly every method here reads it or fills it, and RegisterRemoting
        /// publishes it to other processes under M_Alias.
        /// </summary>
        public static SysObject loader = new SysObject();
       
        SmLicense SmLic = new SmLicense();
        public static int nDmdvcsTimeOut = 2;
        /// <summary>
        /// Selects the InitFastLoader mode: 1 asks the user, 2 launches without asking, and any
        /// other value does nothing. A present but non-numeric setting ends up as 0, because
        /// TryParse writes 0 when it fails.
        /// </summary>
        public static int FastLoader = 0;
        /// <summary>
        /// Stays -1 only when Module_Setting.xml has no ProcessCount entry; a non-numeric value
        /// becomes 0.
        /// </summary>
        public static int ProcessCount = -1;
        public static string M_Login_Code_String = "LOGIN_CODE_PLACEHOLDER";
        /// <summary>
        /// Set only on the path in GetLicenseInfo where the machine code and time stamp match, and
        /// null otherwise; isValidUserCount then falls back to a limit of 3.
        /// </summary>
        static DataTable TbRegInfo = null;
        /// <summary>
        /// Message ids passed to SendMessage: the first notifies the waiting window, and the second
        /// carries one character of a module request per call.
        /// </summary>
        private const int RF_PROCESSWAITING = 41253;
        private const int RF_PROCESSMESSAGE = 41251;
        /// <summary>
        /// Raised while LastCheckTimer runs its check and cleared again on both of its paths.
        /// </summary>
        static bool ExistLastCheck=false;
        /// <summary>
        /// Goes into the Application Name of both connection strings; isValidUserCount also
        /// compares it with login_name to leave those sessions out of the count.
        /// </summary>
        static string SQLAppName = System.Text.ASCIIEncoding.ASCII.GetString((new byte[] { 189, 146, 77, 201, 254, 137, 28, 210, 167, 78, 74, 116, 161, 155, 97, 84 }));
        public static string AppPath, M_Connect_String, M_Connect_String2, ActiveConn, M_Port, M_Alias, M_AliasReport, ConnectionCount, M_LAN;
        public static SysLib.ReportObject loaderReport;
        public static NavigationWindow Browser = null;
        public static DataTable ConnectionTable;
        public static string ProcessName;
        private object[] parameters;
        private TcpServerChannel tcpServerChannel;

        /// <summary>
        /// Filled from Version.xml in GetConnectInfo and handed to loader.VersionInfo at the end of
        /// InitSysObjProperties.
        /// </summary>
        public static DataTable dtVersion = new DataTable();

        /// <summary>
        /// Key and modulus for SmEncrypt.kDecode when GetLicenseInfo decodes the two registration
        /// strings read from the server.
        /// </summary>
        static string M_STRING_KENCODE4 = "KENCODE4_PLACEHOLDER";
        static int nMod4 = 5;
        /// <summary>
        /// Splits decoded registration text on the "!#!" delimiter; GetLicenseInfo needs at least
        /// three parts.
        /// </summary>
        public static Regex regex = new Regex("!#!");
      
        /// <summary>
        /// Local key/value settings with columns Name and Value, persisted to AppPath +
        /// LocalSettingFile by SaveRegistryValue.
        /// </summary>
        public static DataTable RegistryValue = new DataTable();
        public static string LocalSettingFile = "//regvalues1.xml";

        /// <summary>
        /// These forms are created when the class is first used. The same login page and main view
        /// are reused whichever host Run picks.
        /// </summary>
        static MainView2 MainWindow = new MainView2();
        static FrmLogin _FormLogin = new FrmLogin();
        public static MainFrame mf = new MainFrame();

        public static FrmWaiting frmWait = new FrmWaiting();
        public static bool isRunFromStudio = false;
        public static String sqlTableName = "--SQL TABLE NAME--",
                              SqlTableKey = "--SQL TABLE KEY--",
                              SqlTableObjectName = "--SQL TABLE OBJECTNAME--";
        /// <summary>
        /// Instance table built by CheckFileOnStartUp as a copy of DmfileInfo's columns plus a
        /// file_info byte column, and filled by the MyThread workers.
        /// </summary>
        private DataTable tbSynchroStartupFile = null;
        /// <summary>
        /// InitSysObjProperties and InitDmdvcsInfo read Rows[0] directly, so this needs at least
        /// one row before InitInformation runs.
        /// </summary>
        public static DataTable CurrentUserInfo = new DataTable();
        /// <summary>
        /// Returns the key that GetLicenseInfo passes, together with nMod1, to decode the REGP
        /// blob. Run also copies both values into frmActive.
        /// </summary>
        static string M_Code_Name1()
        {
            int i = 8; i += 113;
            string s = "CODE_NAME_1_PLACEHOLDER";
            return s;
        }
        static int nMod1()
        {
            string s="24mgsd";
            return 5;
        }
        static string M_Code_Name2()
        {
            int i = 8; i += 113;
            string s = "CODE_NAME_2_PLACEHOLDER";
            return s;
        }
        static int nMod2()
        {
            string s = "as234dsg";
            return 4;
        }
        static string M_Code_Name3()
        {
            int i = 8; i += 113;
            string s = "CODE_NAME_3_PLACEHOLDER";
            return s;
        }
        static int nMod3()
        {
            string s="234asdg4";
            return 5;
        }
        #endregion
        /// <summary>
        /// Entry point that prepares settings and shows the login page; the rest of startup happens
        /// in InitInformation once the login has completed.
        /// </summary>
        public void Run(object sender, NavigationWindow ParentBrowser)
        {
            AppPath = Assembly.GetExecutingAssembly().Location;
            // Cuts the assembly path after its last backslash and keeps the separator, e.g.
            // "C:\App\x.exe" becomes "C:\App\"; later code appends file names straight onto
            // AppPath.
            AppPath = AppPath.Substring(0, AppPath.LastIndexOf("\\") + 1);
            // Makes relative file paths used later resolve against the application folder rather
            // than the launcher's folder.
            Directory.SetCurrentDirectory(AppPath);
            string localName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            System.Diagnostics.Process[] p = System.Diagnostics.Process.GetProcessesByName(localName);
            int nCount = 0;
          
            // Needs AppPath from just above, since the settings file path is built from it.
            InitRegistryValue();         
            GetConnectInfo();
            
            frmActive.M_Code_Name1 = M_Code_Name1();
            frmActive.nMod1 = nMod1();
            // The chosen host is remembered in Browser, so InitInformation later shows the main
            // view in the same place as the login.
            if (ParentBrowser == null)
            {
                Browser = null;

                mf.FrameShow.Navigate(_FormLogin);
                mf.Show();
                
            }
            else
            {
                Browser = ParentBrowser;
                Browser.Navigate(_FormLogin);
                Browser.Show();
            }
  
      
        }

        /// <summary>
        /// The order matters. InitSysObjProperties gives loader its connection string, culture and
        /// variables before the permission check and the license queries. GetLicenseInfo can shut
        /// the application down before the unit selection and fast loader are applied.
        /// </summary>
        public static void InitInformation()
        {
            try
            {
                // GetDirectoryName on a path ending in a separator drops only that separator, e.g.
                // "C:\App\" is stored as "C:\App".
                SetRegistryValue("StartUp", System.IO.Path.GetDirectoryName(AppPath));
                InitSysObjProperties();
             
                RegisterRemoting();
                loader.UserInfo = CurrentUserInfo;
                CheckSQLServerPermition();
                frmWait.Show();


                GetLicenseInfo();
                loader.UpdateDmFile();
                loader.UpdateInfo();
                InitDmdvcsInfo();
                InitFastLoader();  
                // Skipped when loader has no waiting window handle, so no message goes to a zero
                // handle.
                if (loader.HandleWaiting != IntPtr.Zero)
                    SendMessage(loader.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(49));

                if (Browser == null)
                {
                    bool viewLoaded = mf.FrameShow.Navigate(MainWindow);
                    mf.Show();
                }
                else
                {
                	bool viewLoaded = Browser.Navigate(MainWindow);
                	Browser.Show();
                }

            }
            catch (Exception exp)
            {
                // If any step throws, the error is logged and the remaining steps, including
                // showing the main view, are skipped.
                ErrorLog.CatchMessage(exp);                   
            }    
        }
        #region Xml Functions
        /// <summary>
        /// With no settings file, the table gets only its Name and Value columns. Otherwise ReadXml
        /// restores both schema and rows, because SaveRegistryValue writes the schema. Sorting by
        /// Name is what lets FindRows look rows up by name.
        /// </summary>
        void InitRegistryValue()
        {
            if (!System.IO.File.Exists(AppPath + LocalSettingFile))
            {
                RegistryValue.TableName = "RegistryValues";
                RegistryValue.Columns.Add("Name");
                RegistryValue.Columns.Add("Value");
            }
            else
            {
                XmlReadMode rm = RegistryValue.ReadXml(AppPath + LocalSettingFile);
            }

            RegistryValue.DefaultView.Sort = "Name";
        }
        /// <summary>
        /// AcceptChanges clears row states before writing. WriteSchema is what allows the next
        /// InitRegistryValue to rebuild the columns from the file.
        /// </summary>
        public static void SaveRegistryValue()
        {
            RegistryValue.AcceptChanges();
            RegistryValue.WriteXml(AppPath + LocalSettingFile, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Re-sets the sort before FindRows, because FindRows searches on the current sort key.
        /// Returns the first match's Value, or an empty string when the name is absent.
        /// </summary>
        public static string GetRegistryValue(string sName)
        {
            string s = "";
            RegistryValue.DefaultView.Sort = "Name";
            DataRowView[] drs = RegistryValue.DefaultView.FindRows(sName);

            if (drs.Length > 0)
                s = drs[0]["Value"].ToString();

            return s;
        }

        /// <summary>
        /// Updates the first row with that name or appends a new one. Changes stay in memory until
        /// SaveRegistryValue is called.
        /// </summary>
        public static void SetRegistryValue(string sName, string sValue)
        {
            RegistryValue.DefaultView.Sort = "Name";
            DataRowView[] drs = RegistryValue.DefaultView.FindRows(sName);

            if (drs.Length > 0)
                drs[0]["Value"] = sValue;
            else
            {
                DataRow dr = RegistryValue.NewRow();
                dr["Name"] = sName;
                dr["Value"] = sValue;
                RegistryValue.Rows.Add(dr);
            }
                
        }
        #endregion
        /// <summary>
        /// HAS_PERMS_BY_NAME with null securable and class checks a server-level permission, so the
        /// query returns one row when ALTER ANY DATABASE is held and none otherwise. Zero rows
        /// shows the message and requests shutdown; a query error is only logged and startup
        /// continues.
        /// </summary>
        static void CheckSQLServerPermition()
        {
            try
            {
                SqlCommand myCommand = new SqlCommand("SELECT 1 WHERE has_perms_by_name(null, null, 'ALTER ANY DATABASE') = 1");
                if(loader.ExcuteReader(myCommand).Tables[0].Rows.Count == 0)
                {
                    MessageBoxResult permissionResult = JalroTra.ExMessageBox.Show(602, loader, "User login don't have Database ALTER ANY DATABASE permition. This permition required to active CPU limit and Max server memory.", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Takes the unit chosen in the login form's combo box. When the unit table has rows, it
        /// pushes the unit's code and two names into loader and the Ma_dvcs system variable. The
        /// combo text is always remembered in local settings.
        /// </summary>
        static void InitDmdvcsInfo()
        {
            try
            {
                if (_FormLogin.dtdmdvcs.Rows.Count > 0)
                { 
                    loader.ChangeDmdvcs((_FormLogin.cbMa_dvcs.SelectedItem as DataRowView)["Ma_dvcs"].ToString() ,( _FormLogin.cbMa_dvcs.SelectedItem as DataRowView)["Ten_dvcs"].ToString(), (_FormLogin.cbMa_dvcs.SelectedItem as DataRowView)["Ten_dvcs2"].ToString());
                    loader.SetSysvar("Ma_dvcs", (_FormLogin.cbMa_dvcs.SelectedItem as DataRowView)["Ma_dvcs"].ToString());
                    
                }     
                SetRegistryValue("Ma_dvcs",_FormLogin.cbMa_dvcs.Text);
                // A user bound to a fixed unit gets the ma_dvcs field mask in DmdmInfo rewritten
                // to that code followed by a run of '?' characters, e.g. code "A01" gives "A01"
                // plus the question marks.
                if (!string.IsNullOrEmpty(CurrentUserInfo.Rows[0]["Ma_dvcs"].ToString().Trim()))
                {
                    DataRow[] drs = loader.DmdmInfo.Select("Ma_dm ='ma_dvcs'");
                    foreach (DataRow dr in drs)
                    {
                        dr["ctrl_Ch_mask"] = string.Format("{0}????????????????", CurrentUserInfo.Rows[0]["Ma_dvcs"]);
                    }
                }
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }
        /// <summary>
        /// Checks each DmfileInfo row flagged dnhan_yn = 'Y' and kcheck = 1 on a pool thread.
        /// Contents of files that are not the latest are collected into tbSynchroStartupFile. When
        /// any were collected, the table is written to a temp XML file and handed to the helper
        /// executable for updating.
        /// </summary>
        void CheckFileOnStartUp()
        {
            StartupFileCheck check = new StartupFileCheck();
            check.owner = this;
            check.drs = loader.DmfileInfo.Select("dnhan_yn = 'Y' AND kcheck = 1");

            int nCount = check.drs.Count();

            // One event per selected row; MyThread signals the event at its own index.
            check.doneEvents = new ManualResetEvent[nCount];
            // Clone copies only the columns, so the table starts empty and gets the extra binary
            // column for file contents.
            tbSynchroStartupFile = loader.DmfileInfo.Clone();
            tbSynchroStartupFile.Columns.Add(new DataColumn("file_info",typeof (System.Byte[])));
          
            
            for (int i = 0; i < nCount; i++)
            {
                MyThread mt = new MyThread();
                mt.check = check;             
                mt.iFile = i;
               
                check.doneEvents[i] = new ManualResetEvent(false);
                ThreadPool.QueueUserWorkItem(mt.threadWorkerProc);
                
                // Waiting here before queuing the next file means only one worker at a time adds
                // rows to the shared DataTable, so the checks run one after another.
                check.doneEvents[mt.iFile].WaitOne();

            }

            if (tbSynchroStartupFile.Rows.Count > 0)
            {
                try
                {
                    // Brings the helper executable up to date before it is launched to apply the
                    // collected files.
                    loader.SynchroFile("startup.exe", "CPBarman.exe");

                    // GetTempPath ends with a separator, so the file name is appended directly;
                    // the current process handle value becomes part of the name.
                    String strTbStartup = String.Format("{0}TableStartup{1}.xml", System.IO.Path.GetTempPath(), Process.GetCurrentProcess().Handle.ToString());
                    tbSynchroStartupFile.WriteXml(strTbStartup, System.Data.XmlWriteMode.WriteSchema);
                    // The table path is passed in quotes so spaces in the temp folder stay a
                    // single argument.
                    Process proc = System.Diagnostics.Process.Start(String.Format("{0}{1}", AppPath, "CPBarman.exe"), String.Format("\"{0}\"", strTbStartup));

                
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message);
                }                
            }

            
        }
        /// <summary>
        /// State shared by all workers of one CheckFileOnStartUp call: the selected rows, one
        /// completion event per row, and the Startup instance whose table receives results.
        /// </summary>
        sealed class StartupFileCheck
        {
            public DataRow[] drs;
            public ManualResetEvent[] doneEvents;
            public Startup owner;
        }
        /// <summary>
        /// One instance per selected file; iFile indexes both check.drs and check.doneEvents.
        /// </summary>
        sealed class MyThread
        {
            public StartupFileCheck check;           
            public  int iFile;
            /// <summary>
            /// Asks loader whether the row's version, date and name are current. If not, it loads
            /// the file_info blob by name and copies the row plus blob into the owner's table. A
            /// fetch error is shown in a message box, and the row is not added.
            /// </summary>
            public void threadWorkerProc(object s) // the proc you need to run in a thread
            {
                if (!loader.IsLatestVersion(check.drs[iFile]["file_version"].ToString(), check.drs[iFile]["file_ngay"].ToString(), check.drs[iFile]["file_ten"].ToString()))
                {
                    try
                    {
                        SqlCommand myCommand = new SqlCommand("SELECT file_info FROM dmfile (nolock) WHERE file_ten LIKE @file_ten");
                        myCommand.Parameters.AddWithValue("@file_ten", check.drs[iFile]["file_ten"].ToString());
                        byte[] result = (byte[])loader.ExcuteScalar(myCommand);
                        DataRow dr = check.owner.tbSynchroStartupFile.NewRow();
                        dr["file_version"] = check.drs[iFile]["file_version"].ToString();
                        dr["file_ngay"] = check.drs[iFile]["file_ngay"].ToString();
                        dr["file_ten"] = check.drs[iFile]["file_ten"].ToString();
                        dr["file_info"] = result;
                        check.owner.tbSynchroStartupFile.Rows.Add(dr);
                    }
                    catch (Exception exp )
                    {
                        MessageBox.Show(string.Format("Loi GetFile..\nException: {0} ",exp.Message));
                    }

                }
                // Reached after the fetch branch whether or not it failed, so the waiting loop in
                // CheckFileOnStartUp can go on to the next file.
                check.doneEvents[iFile].Set();
                
            }
        }
     
        /// <summary>
        /// Both modes start the helper executable with "fastload" and the module path as arguments,
        /// and differ only in the Yes/No prompt for mode 1.
        /// </summary>
        private static void InitFastLoader()
        {
            if (FastLoader == 1) //Startup chuẩn
            {
                if (JalroTra.ExMessageBox.Show(loader, "Bạn(chị) có muốn Chương trình tự khởi động nhanh?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    Process process = new Process();
                    process.StartInfo.FileName = AppPath + "CPBarman.exe";
                    process.StartInfo.Arguments = "fastload " + loader.M_StartUp_Path + "CPBarman.dll";
                    process.Start();
                    // A DispatcherTimer ticks on the UI dispatcher; after three seconds it kills
                    // the helper if the helper is still running, then stops itself.
                    var timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 3);
                    timer.Tick += (s, a) =>
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                        timer.Stop();
                    };
                    timer.Start();
                    // Blocks the calling UI thread for one second after the launch; the timer tick
                    // cannot run during this sleep.
                    Thread.Sleep(1000);
                }
            }
            else if (FastLoader == 2) //EXE riêng
            {
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = AppPath + "CPBarman.exe";
                    process.StartInfo.Arguments = "fastload " + loader.M_StartUp_Path + "CPBarman.dll";
                    bool started = process.Start();
                    var timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 3);
                    timer.Tick += (s, a) =>
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                        timer.Stop();
                    };
                    timer.Start();
                    Thread.Sleep(1000);
                }
                catch (Exception exp)
                {
                    MessageBoxResult result = MessageBox.Show(exp.Message);
                }
            }
        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }
       
        /// <summary>
        /// Recomputes AppPath, so it works even when called without Run. Every step sits in one try
        /// block, so a missing file, or a setting element without a name or value attribute, logs
        /// the error and stops reading the remaining settings.
        /// </summary>
        public static void GetConnectInfo()
        {

            AppPath = Assembly.GetExecutingAssembly().Location;
            AppPath = AppPath.Substring(0, AppPath.LastIndexOf("\\") + 1);
            loader.M_StartUp_Path = AppPath;

            #region "Module_Setting Upgrade"


            try
            {
                dtVersion.ReadXml(AppPath + "Version.xml");

                // Expects a root element holding setting elements, each with a name attribute; all
                // cases except Server_Connect also read a value attribute.
                XDocument doc = XDocument.Load(AppPath + "Module_Setting.xml", LoadOptions.PreserveWhitespace);
                XElement root = doc.Element("root");
                var settings = root.Elements("setting");
                foreach (XElement s in settings)
                {
                    String a = s.Attribute("name").Value;
                    switch (a)
                    {
                        case "Server_Connect":
                            // Looks the element up again by name and takes the first match, so a
                            // second Server_Connect element only re-reads the first one.
                            XElement element1 = doc.Elements("root").Elements("setting").Where(setting => (string)setting.Attribute("name") == "Server_Connect").First();
                            ConnectionTable = DatabaseManager.DataTableFromXML(element1);

                            // Only default rows count. If several rows have is_Default = 1, each
                            // overwrites the strings, and the last one wins.
                            DataRow[] drows = ConnectionTable.Select("is_Default = 1");
                            foreach (var s1 in drows)
                            {
                                string m_connect_login = "";
                                if (s1["login_string"].ToString().Split(';').Count() > 1) 
                                {
                                    if (!(s1["login_string"].ToString().Split(';')[1].ToUpper().Replace(" ", "").Contains("LOGIN=YES")))
                                    {
                                        m_connect_login = s1["login_string"].ToString().Split(';')[1];
                                    }
                                }
                                // login_string is appended verbatim, so it must itself be
                                // key=value pairs, e.g. svr_name "SRV1" with "Integrated
                                // Security=True" gives "Data Source=SRV1;Initial
                                // Catalog=…;Application Name=…;Integrated Security=True".
                                M_Connect_String = string.Format("Data Source={0};Initial Catalog=DB_FINANCE_MELNOVIA;Application Name={1};{2}", s1["svr_name"],SQLAppName, s1["login_string"]);



                                // The second connection string is built only when the optional
                                // login_string_2 column exists and is non-empty; otherwise it is
                                // set to an empty string.
                                if (s1.Table.Columns.Contains("login_string_2") && !string.IsNullOrEmpty(s1["login_string_2"].ToString()))
                                {
                                    M_Connect_String2 = string.Format("Data Source={0};Initial Catalog=DB_FINANCE_MELNOVIA;Application Name={1};{2}", s1["svr_name"], SQLAppName, s1["login_string_2"]);
                                }
                                else
                                    M_Connect_String2 ="";




                                // A table without an Is_Active column counts as inactive ("0").
                                ActiveConn = s1.Table.Columns.Contains("Is_Active") ? s1["Is_Active"].ToString() : "0";
                            }
                            break;

                        case "Port_Number":
                            M_Port = s.Attribute("value").Value;
                            break;

                        case "Name":
                            M_Alias = s.Attribute("value").Value;
                            break;

                        case "AliasReport":
                            M_AliasReport = s.Attribute("value").Value;
                            break;

                        case "FastLoader":
                            Int32.TryParse(s.Attribute("value").Value, out FastLoader);
                            loader.M_Fast_Loader = FastLoader;
                            break;

                        case "Connection_Count":
                            ConnectionCount = s.Attribute("value").Value;
                            break;
                        case "ProcessCount":
                            Int32.TryParse(s.Attribute("value").Value, out ProcessCount);
                            break;
                        case "ProcessName":
                            ProcessName = s.Attribute("value").Value;
                            break;
                    }
                }
                // Copied after the loop, so loader gets the value whatever order the settings
                // appear in.
                loader.M_ProcessName = ProcessName;
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
            #endregion
        }
        /// <summary>
        /// Reads the licensed user limit from row 14 of the registration table, so that table needs
        /// at least 15 rows. A null table, a non-numeric value or 0 gives a limit of 3.
        /// </summary>
        static bool isValidUserCount(DataTable TbRegInfo)
        {
            bool result = true;
            int mMaxUserCount = 0;
            if (TbRegInfo != null) int.TryParse(TbRegInfo.Rows[14]["DATA"].ToString(), out mMaxUserCount);
            if (mMaxUserCount == 0) mMaxUserCount = 3;
            // Counts sessions that have a Windows user name, whose login name differs from
            // SQLAppName, and whose program name does not contain UPDATE.
            string str = "SELECT session_ID,login_time,host_name,program_name,login_name FROM sys.dm_exec_sessions S where S.[nt_user_name] != '' AND S.login_name != @app_name AND [program_name] NOT LIKE '%UPDATE%'   ORDER BY login_time DESC";
            SqlCommand myCommand = new SqlCommand(str);
            myCommand.Parameters.AddWithValue("@app_name", SQLAppName);
            DataTable tbSession = loader.ExcuteReader(myCommand).Tables[0];
            // Only exceeding the limit fails, e.g. with a limit of 3, three sessions pass and four
            // fail.
            if (tbSession.Rows.Count > mMaxUserCount)
            {
                    result = false;
            }
            return result;
        }
        /// <summary>
        /// Wraps the message in start/end markers and tries one window title per running helper
        /// process: ProcessName plus an index. With ProcessName "W" and two processes it tries
        /// "W0", then "W1". It stops at the first window found and returns true; false tells
        /// CallModule to start the module itself.
        /// </summary>
        static bool SendMessToProcess(string nameProcess, string Message)
        {
            string strSend = StartString + Message + EndString;
            bool res = false;
            lstProcess = System.Diagnostics.Process.GetProcessesByName("CPBarman");
            if (lstProcess.Length > 0)
            {
                for (int i = 0; i < lstProcess.Length;i++ )
                {

                    String FTITLE = ProcessName + i.ToString();
                    IntPtr dstHandle = FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, FTITLE);
                    if (dstHandle.ToInt32() != 0)
                    {
                        res = true;
                        for (int q = 0; q < strSend.Length; q++)
                        {
                            // Each character's code travels in lParam. SendMessage returns only
                            // after the target has handled the message, so characters arrive in
                            // order.
                            SendMessage(dstHandle, RF_PROCESSMESSAGE, IntPtr.Zero, new IntPtr((int)strSend[q]));
                        }
                        break;
                    }
                }
                
            }
            return res;
        }
        /// <summary>
        /// Syncs the module file and loads it from its bytes, then looks for a type named after the
        /// file minus its last three characters plus "Helpers.Log". For example, "Sales.dll"
        /// becomes "Sales." and the type sought is "Sales.Helpers.Log".
        /// </summary>
        public static void CallModule(string StrExecute, string parameters)
        {
            try
            {
                frmWait.Show();
                loader.SynchroFile("startup.exe", StrExecute);
                Assembly myAssemb = Assembly.Load(System.IO.File.ReadAllBytes(Startup.AppPath+StrExecute));
                
                // Trimming before Substring keeps surrounding spaces from shifting the cut; a name
                // shorter than three characters throws and is logged by the catch below.
                Type myType = myAssemb.GetType(StrExecute.Trim().Substring(0, StrExecute.Trim().Length-3) + "Helpers.Log");
               
                if (myType != null)
                {
                    MethodInfo myMethod = myType.GetMethod("IsLogged");
                    if (myMethod != null)
                    {
                        #region "FORMAT IDENTIFY"
                        // For "Sales.dll" the request reads
                        // "<AppPath>Sales.dll_Sales._Helpers_Log$,<parameters>,<process
                        // handle>,<waiting handle>", comma-separated in that order.
                        string result = AppPath + StrExecute;
                        result += "_"+StrExecute.Trim().Substring(0, StrExecute.Trim().Length-3) + "_Helpers_Log$";
                        result += "," + parameters;
                        #endregion

                        #region "FORMAT COMPARE"
                        result += "," + System.Diagnostics.Process.GetCurrentProcess().Handle;
                        result += "," + loader.HandleWaiting;
                        #endregion

                        if (!SendMessToProcess("CPBarman", result))
                        {
                            // Fallback launch: runs the part of StrExecute before the first ';'
                            // from AppPath and passes parameters as the command line.
                            string[] module = StrExecute.Split(';');
                            Process process = Process.Start(AppPath + module[0], parameters.ToString());
                        }
                        frmWait.Hide();
                    }
                    else
                    {
                        MessageBox.Show("Loi loader");
                        string[] module = StrExecute.Split(';');
                        Process process = Process.Start(AppPath + module[0], parameters.ToString());
                        frmWait.Hide();
                    }
                    myMethod = null;
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("Không có Namespace Helpers");
                    string[] module = StrExecute.Split(';');
                    Process process = Process.Start(AppPath + module[0], parameters.ToString());
                    frmWait.Hide();
                }
                myType = null;
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }
    
        /// <summary>
        /// Builds a fresh report object and publishes it under the report alias, replacing the
        /// object that RegisterRemoting marshalled there.
        /// </summary>
        private void MainWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            loaderReport = new SysLib.ReportObject(new Window(), loader);
            System.Runtime.Remoting.RemotingServices.Marshal(loaderReport, Startup.M_AliasReport);
        }
        
        /// <summary>
        /// Binary server formatting with TypeFilterLevel.Full lets remoted calls pass object
        /// references and delegates. rejectRemoteRequests accepts only connections from the local
        /// machine.
        /// </summary>
        private static void RegisterRemoting()
        {
            try
            {
                IClientChannelSinkProvider clientProvider = null;
                IServerChannelSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();

                BinaryServerFormatterSinkProvider binaryProvider = (BinaryServerFormatterSinkProvider)serverProvider;
                binaryProvider.TypeFilterLevel = TypeFilterLevel.Full;

                IDictionary props = new Hashtable();
                // Convert.ToInt16 throws for ports above 32767 or for a missing value; the catch
                // only writes the message to debug output.
                props["port"] = Convert.ToInt16(M_Port);
                props["typeFilterLevel"] = TypeFilterLevel.Full; 
                props["rejectRemoteRequests"] = true;

                // Create Tcp Channel
                TcpChannel servChannel = new TcpChannel(props, clientProvider, serverProvider);

                // Register Singleton Service
                RemotingServices.Marshal(loader, M_Alias);
                loaderReport = new SysLib.ReportObject(new Window(), loader);
                ObjRef objectReport = RemotingServices.Marshal(loaderReport, M_AliasReport);
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
            }
        }
        /// <summary>
        /// Gives loader its main connection, a pool of ConnectionCount connections with the same
        /// string, a vi-VN culture with "/" as date separator, language options from dmlan and
        /// system variables from sysvars. A SQL error or any other exception is logged, leaving the
        /// later settings unapplied.
        /// </summary>
        private static void InitSysObjProperties()
        {
            try
            {
                loader.SysConn = new SqlConnection(M_Connect_String);

                loader.DEFAULT_CONNECTION_STRING = M_Connect_String;
                // uint.Parse throws for a missing or non-numeric Connection_Count, which skips
                // everything after it.
                loader.nQConnection = uint.Parse(ConnectionCount);
                for (int i = 0; i < loader.nQConnection; i++)
                    loader.QConnection[i] = new SqlConnection(M_Connect_String);

                loader.SysCultureInfo = new CultureInfo("vi-VN", true);
                loader.SysCultureInfo.DateTimeFormat.DateSeparator = "/";
                loader.MainForm = mf;

                SqlCommand myCommand = new SqlCommand("SELECT * FROM dmlan (nolock) WHERE ma_ngonngu = @ma");
                // Reads the user's language code from row 0 of CurrentUserInfo, so the options
                // loaded match that user.
                myCommand.Parameters.Add("@ma", SqlDbType.Int).Value = CurrentUserInfo.Rows[0]["ma_ngonngu"];

                SqlCommand myCommand2 = new SqlCommand("SELECT * FROM sysvars (nolock) WHERE left(ten_bien,5) IN ('date_','DATE_') OR (ten_bien IN ('client_path','server_path','TUPKDV_IS_ACTIVE','TUPKPM_IS_ACTIVE'))");

                DataTable tbDmlan = loader.ExcuteReader(myCommand).Tables[0];
                DataTable tbSysvars = loader.ExcuteReader(myCommand2).Tables[0];
                
                int numericDigitsBefore = 0, currencyDigitsBefore = 0, unitDigitsBefore = 0, quantityDigitsBefore = 0, priceDigitsBefore = 0, valueDigitsBefore = 0;
                String NumberGroupSeparator;
                String NumberDecimalSeparator;

                foreach (DataRow dr in tbDmlan.Rows)
                {
                    loader.Options.Add(dr["ma_mh"].ToString().Trim().ToUpper(), dr["gtri"]);

                    switch (dr["ma_mh"].ToString().Trim().ToUpper())
                    {
                        case "NUMBERGROUPSEPARATOR":
                            // Only the first character of the stored value is used, e.g. ", "
                            // yields ","; an empty value throws.
                            loader.SysCultureInfo.NumberFormat.NumberGroupSeparator = dr["gtri"].ToString().Substring(0, 1);
                            break;
                        case "NUMBERDECIMALSEPARATOR":
                            loader.SysCultureInfo.NumberFormat.NumberDecimalSeparator = dr["gtri"].ToString().Substring(0, 1);
                            break;
                        case "NUMERIC_FOMAT":
                            // Each format string is reduced to its number of decimal places by
                            // GetFormatDecimal.
                            numericDigitsBefore = Startup.GetFormatDecimal(dr["gtri"].ToString());
                            break;
                        case "PRICE_FORMAT":
                            priceDigitsBefore = Startup.GetFormatDecimal(dr["gtri"].ToString());
                            break;
                        case "QUANTITY_FORMAT":
                            quantityDigitsBefore = Startup.GetFormatDecimal(dr["gtri"].ToString());
                            break;
                        case "VALUE_FORMAT":
                            valueDigitsBefore = Startup.GetFormatDecimal(dr["gtri"].ToString());
                            break;
                        case "ML":
                            Startup.M_LAN = dr["gtri"].ToString();
                            break;
                    }
                }

                foreach (DataRow dr in tbSysvars.Rows)
                {
                    switch (dr["ten_bien"].ToString().Trim().ToUpper())
                    {
                        case "CLIENT_PATH":
                            break;
                        case "SERVER_PATH":
                            break;
                        default:
                            // DATE_EDIT is stored as a DateTime parsed with the system culture,
                            // with DateTime.MinValue for an empty value, and only in Sysvars.
                            // Every other variable keeps its raw gtri in Sysvars and its gtri2 in
                            // Sysvars2.
                            if (dr["ten_bien"].ToString().Trim().ToUpper() == "DATE_EDIT")
                            {
                                DateTime ngay;
                                string d = dr["gtri"].ToString();
                                if (string.IsNullOrEmpty(d.ToString()))
                                {
                                    ngay = DateTime.MinValue;
                                }
                                else
                                    ngay = Convert.ToDateTime(dr["gtri"].ToString(), loader.SysCultureInfo);
                                loader.Sysvars.Add(dr["ten_bien"].ToString().Trim().ToUpper(), ngay);
                                break;
                            }
                            loader.Sysvars.Add(dr["ten_bien"].ToString().Trim().ToUpper(), dr["gtri"]);
                            loader.Sysvars2.Add(dr["ten_bien"].ToString().Trim().ToUpper(), dr["gtri2"]);
                            break;
                    }
                }
                // The decimal counts go into both variable sets. A format missing from dmlan keeps
                // 0.
                loader.SetSysvar("NUMERIC_FORMAT", numericDigitsBefore);
                loader.SetSysvar("PRICE_FORMAT", priceDigitsBefore);
                loader.SetSysvar("QUANTITY_FORMAT", quantityDigitsBefore);
                loader.SetSysvar("VALUE_FORMAT", valueDigitsBefore);

                loader.SetSysvar2("NUMERIC_FORMAT", numericDigitsBefore);
                loader.SetSysvar2("PRICE_FORMAT", priceDigitsBefore);
                loader.SetSysvar2("QUANTITY_FORMAT", quantityDigitsBefore);
                loader.SetSysvar2("VALUE_FORMAT", valueDigitsBefore);
                loader.VersionInfo = dtVersion;



            }
            catch (SqlException exps)
            {
                ErrorLog.CatchMessage(exps);
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }
        /// <summary>
        /// Uses only the text before the first ';', after the first ',', and between the first two
        /// '.' characters. "###,###.00;(###,###.00)" gives "###,###.00", then "###.00", then "00",
        /// so 2. A format with no ',' such as "0.00" returns 0.
        /// </summary>
        public static int GetFormatDecimal(string s)
        {
            s = s.Trim();
            int precision = 0;
            var items = s.Split(';');
            var integerAndPrecisionDigits = items[0].Split(',');
            if (integerAndPrecisionDigits.Length >= 2)
            {
                var p = integerAndPrecisionDigits[1].Split('.');
                if (p.Length >= 2)
                {
                    precision = p[1].Length;
                }
            }
            return precision;
        }
        public static void LoadIcon(Window form)
        {
            Uri resourceLocate = new Uri("Images/main.ico", UriKind.RelativeOrAbsolute);
            IconBitmapDecoder decoder = new IconBitmapDecoder(resourceLocate, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            // Uses the first frame the icon decoder finds.
            form.Icon = decoder.Frames[0];

        }

        /// <summary>
        /// Decodes two registration strings from the server with the same key and compares them. It
        /// checks the first part against a server-derived machine code and the second against the
        /// server time in seconds since midnight. Only when both match does it load and validate
        /// the REGP file and fill TbRegInfo. The session-count check below runs either way.
        /// </summary>
        private static void GetLicenseInfo()
        {
            string RegTime = "";
            string RegTempTime = "";

            #region Check Registry

            SqlCommand myCommand = new SqlCommand("SELECT dbo.cs_check_reg_info() AS cs_reg");

            DataTable RegistryTable = loader.ExcuteReader(myCommand).Tables[0];
            foreach (DataRow r in RegistryTable.Rows)
            {
                switch (r["Name"].ToString().Trim().ToUpper())
                {
                    case "REG_INFOMATION":
                        RegTempTime = r["Value"].ToString().Trim() ?? "";
                        break;

                    case "REG_TIME":
                        RegTime = r["Value"].ToString().Trim() ?? "";
                        break;
                }
            }

            myCommand.CommandText = "SELECT getdate() dtime,dateadd(hour,datediff(hour,getdate(),getutcdate()),getdate()) as utime";

            DataTable Times = loader.ExcuteReader(myCommand).Tables[0];
            DateTime serverItem = (DateTime)Times.Rows[0]["dtime"];

            // Seconds since midnight in server time, e.g. 13:05:20 gives 13*3600 + 5*60 + 20 =
            // 47120, compared as text "47120" with Info[1].
            double currTime = (serverItem.Hour * 3600) + (serverItem.Minute * 60) + (serverItem.Second); // Giây

            myCommand.CommandText = "SELECT dbo.FChuoi64Code(LEFT(dbo.getMachineCodeDB(),6)) ";

            string machineCode = (loader.ExcuteScalar(myCommand)).ToString() ?? "";

            string TempTime = SmEncrypt.kDecode(RegTempTime, M_STRING_KENCODE4, nMod4, 1);
            string Time = SmEncrypt.kDecode(RegTime, M_STRING_KENCODE4, nMod4, 1);

            string[] Info = regex.Split(TempTime);

            // Both strings must decode to the same text, and that text must split into at least
            // three parts: machine code, time stamp, and the hash that Info[2] is compared
            // against.
            if (TempTime == Time && Info.Length >= 3)
            {
                string M = Info[1];

                if ((Info[0].Trim() != machineCode || currTime.ToString() != M))
                {
                }
                else
                {
                    SqlCommand myCommandReg = new SqlCommand("SELECT * from REG_INFO (NOLOCK) WHERE file_name = 'REGP' ");
                    DataTable tbReg = new DataTable();

                    byte[] file_info_reg = null;

                    tbReg = loader.ExcuteReader(myCommandReg).Tables[0];
                    // A missing REGP row yields an empty array, which is decoded and hashed like
                    // any other.
                    file_info_reg = tbReg.Rows.Count > 0 ? (byte[])tbReg.Rows[0]["file_info"] : new byte[0];

                    byte[] decryptedBytes = null;

                    decryptedBytes = SmEncrypt.kDecode(file_info_reg, SmEncrypt.StrToByteArray(M_Code_Name1()), nMod1(), 0);
                    loader.RegInfo = SmEncrypt.StringXmlToDataTable(SmEncrypt.ByteArrayToStr(decryptedBytes));

                  
                   

                    myCommand.CommandText = "SELECT dbo.getDateGiaHan()";

                    DateTime dGiaHan = (DateTime)(object)loader.ExcuteScalar(myCommand);
                           
                     TbRegInfo = loader.GetRegInfo();
                    bool isValidFile = true;
                    if (TbRegInfo == null)
                        isValidFile = false;
                    else if (TbRegInfo.Rows[12]["DATA"].ToString().ToUpper() != "APP_CODE_PLACEHOLDER")
                        isValidFile = false;
                    // The file counts as valid only if row 12 holds the expected code and the MD5
                    // of the raw blob equals Info[2].
                    if (SmEncrypt.GetMD5HashFromFile(file_info_reg) != Info[2])
                        isValidFile = false;

                    if (isValidFile == false)
                    {
                        // An invalid file stops startup only while the extension date returned by
                        // getDateGiaHan is more than 30 days after the current server time.
                        if (serverItem.AddDays(30) < dGiaHan)
                        {
                            JalroTra.ExMessageBox.Show(loader, (string)"Phiên bản thử nghiệm hết hạn sử dụng! Vui lòng liên hệ LORDAVIO để được cung cấp thông tin về REG.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                           
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                }
            }


            #endregion

            // Runs with whatever TbRegInfo holds, so when the license branch was skipped the limit
            // falls back to 3. Passing starts a timer that repeats the check every five minutes.
            if(!isValidUserCount(TbRegInfo))
            {
                FrmClientMessage form = new FrmClientMessage();

                Nullable<bool> dialogResult = form.ShowDialog();
                Application.Current.Shutdown();

                return;

            }
            else
            {
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Tick += new EventHandler(LastCheckTimer);
                timer.Interval = new TimeSpan(0, 5, 0);
                timer.Start();
            }
        }
        /// <summary>
        /// Filled by SendMessToProcess with the running helper processes, whose count sets how many
        /// window titles are tried.
        /// </summary>
        public static System.Diagnostics.Process[] lstProcess;
        /// <summary>
        /// Markers that SendMessToProcess puts around each request in the character stream; they
        /// use the same "!#!" delimiter as regex.
        /// </summary>
        static string StartString = "!#!START!#!";
        static string EndString = "!#!END!#!";
        static bool PreStart = false;
        static bool PreEnd = false;
        static bool Started = false;
        static string oldChar = String.Empty;
        static string ReceivedMess = "";
        /// <summary>
        /// Repeats the session-count check on each five-minute tick. Exceeding the limit shows the
        /// modal client message and then requests shutdown.
        /// </summary>
        static void LastCheckTimer(object o, EventArgs e)
        {
            if (!ExistLastCheck)
            {
                ExistLastCheck = true;
                if (!isValidUserCount(TbRegInfo))
                {
                    ExistLastCheck = false;
                    FrmClientMessage form = new FrmClientMessage();

                    Nullable<bool> dialogResult = form.ShowDialog();
                    Application.Current.Shutdown();


                }
                ExistLastCheck = false;
            }
            
        }
    }
}
