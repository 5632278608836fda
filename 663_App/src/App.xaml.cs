/*
 * Starts the WPF application. A static constructor seeds shared settings, and the Startup handler
 * then runs a fixed sequence: find the executable's folder, set a shell app ID on Windows 7 or
 * later, and hold a named mutex so one instance runs per folder. It then loads configuration and
 * shows the login dialog before the account, license and device steps and the modal main window.
 * Public static fields hold process-wide state for the rest of the program. Several steps end the
 * run through Shutdown and return, so nothing after them executes.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using System.Text.RegularExpressions;
    using Sm;
    using JalroTra;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class MainApplication : Application
    {
        #region Public Variable
            public const string Separator = "!#!";

            /// <summary>
            /// The export exists only from Windows 7 onward, so it is called only after
            /// IsSupportedWindows returns true.
            /// </summary>
            [DllImport("shell32.dll", SetLastError = true)]
            static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

            [DllImport("user32.dll")]
            public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

            [DllImport("kernel32.dll")]
            private static extern uint WinExec(string lpCmdLine, uint uCmdShow);

            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Custom message number sent to the waiting window handle near the end of startup; the
            /// receiving window must use the same value.
            /// </summary>
            private const int restoreMessage = 41253;
            private const int activateMessage = 41251;
        #endregion

        #region Public Static Variable
            public static Int32 CheckResult;
            public static string StatusMessage;
            public static string ErrorText;
            internal static string LastMessage;
            public static int TimeOutExecute;
            private static string configFolder;
            private static string logFolder;
            private static string backupFolder;
            private static int launchAttempts;
            public static bool IsRunning;
            public static string DataFolder;
            public static SysLib.ReportObject RemoteRef;
            public static string ProcessName;
            public static DataTable ConfigTable;
            public static string ConnectionString;
            public static string DatabaseName;
            public static string AuthToken;
            public static string ChannelName;
            public static string Region;
            public static string Language;
            public static string ObjRefUri;
            public static string ConfigPath;
            public static int ErrorCode;
            public static int SecondFlagValue;
            public static bool ShowSplash;
            public static DataTable RecordTable;
            public static int MaxRetries;
            public static int PollIntervalSeconds;
            public static string HelpUrl;
            public static System.Text.RegularExpressions.Regex FieldSplitter;
            public static IntPtr MainWindowHandle;
            public static bool IsFirstRun;
            public static DataTable CurrentUserTable;
            public static Process[] RunningProcesses;
            public static DataTable ConfigTable2;
            public static string DataFileName;
            #endregion

        #region Private Static Variable
            private static string Delimiter;
            private static string ServerVersion;
            private static string supportEmail;
            private static string hostName;
            private static string defaultFormat;
        #endregion

        #region Private Variable
        bool windowShown;

        private CodeGenerator startupHelper = new CodeGenerator();
        DataTable dataTable = null;
        DataTable LicenseTable = null;

        bool isLoaded = false;

        private string KeySalt = StringTable.ReadString(1080);
        private int KeyIndex = 5;
        MainWindow mainForm = null;

        LoginWindow loginWindow = null;
        #endregion

        /// <summary>
        /// Runs once before the type is first used, so every static field is set before
        /// Application_Startup reads them; it also creates the shared SysLib object the later
        /// startup steps call into.
        /// </summary>
        static MainApplication()
        {
            CheckResult = 0;
            StatusMessage = "";
            ErrorText = "";
            LastMessage = "";
            TimeOutExecute = 60;
            configFolder = StringTable.ReadString(17456);
            logFolder = StringTable.ReadString(17477);
            backupFolder = StringTable.ReadString(17502);
            launchAttempts = 176;
            IsRunning = false;
            ErrorCode = 0;
            SecondFlagValue = -1;
            ShowSplash = false;
            // Tables start empty rather than null, so code reading them before loading gets zero
            // rows instead of an exception.
            RecordTable = new DataTable();
            MaxRetries = 3;
            PollIntervalSeconds = 15;
            Delimiter = StringTable.ReadString(17527);
            HelpUrl = StringTable.ReadString(17568);
            // The pattern is compiled once here; an invalid pattern would throw inside the static
            // constructor and leave the whole type unusable.
            FieldSplitter = new System.Text.RegularExpressions.Regex(StringTable.ReadString(1820));
            MainWindowHandle = IntPtr.Zero;
            IsFirstRun = false;
            CurrentUserTable = new DataTable();
            ConfigTable2 = new DataTable();
            DataFileName = StringTable.ReadString(17589);
            ServerVersion = "";
            supportEmail = StringTable.ReadString(17622);
            hostName = StringTable.ReadString(17627);
            defaultFormat = string.Empty;
            // launchAttempts ends at 177, so the modulo helpers return fixed values for every run:
            // 177 % 3 + 1 = 1 and 177 % 5 + 1 = 3.
            launchAttempts++;
            StartupBase.SysObj = new SysLib();
        }
        #region Private Method

        private static string GetConfigFolder()
        {
            return configFolder;
        }

        /// <summary>
        /// Result always lies in 1..3; with the constructor's value of 177 it is 1, and it is
        /// passed to SessionState.
        /// </summary>
        private static int GetRotationIndex()
        {
            return launchAttempts % 3 + 1;
        }

        private static string GetLogFolder()
        {
            return logFolder;
        }

        private static int GetBucketIndex()
        {
            return launchAttempts % 5 + 1;
        }

        private static string GetBackupFolder()
        {
            return backupFolder;
        }

        private static int GetShiftIndex()
        {
            return launchAttempts % 3 + 1;
        }

        private static string GetStatusLabel(string sDocument)
        {
            if (sDocument == StringTable.ReadString(3430)) return StringTable.ReadString(11839);
            if (sDocument == StringTable.ReadString(6667)) return StringTable.ReadString(11860);
            if (sDocument == StringTable.ReadString(6677)) return StringTable.ReadString(11887);
            if (sDocument == StringTable.ReadString(6680)) return StringTable.ReadString(11908);
            return StringTable.ReadString(11931);
        }

        #endregion Private Method

        #region Public Static Method
        #region Public Method

        /// <summary>
        /// True for version 6.1 and above: 6.0 gives false, 6.1 and 10.0 give true.
        /// Environment.OSVersion can report a lower version when the application has no
        /// compatibility manifest.
        /// </summary>
        private bool IsSupportedWindows()
        {
            OperatingSystem OS = Environment.OSVersion;
            return (OS.Version.Major > 6 || (OS.Version.Major == 6 && OS.Version.Minor >= 1)) ? (true) : (false);
        }
        #endregion Public Method
        #endregion Public Static Method

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Mutex oMutexBlockMultiProcess;

            this.loginWindow = new LoginWindow();

            StartupBase.Namespace = StringTable.ReadString(11946);
            // Keeps the assembly path up to and including the last separator found; if the
            // separator is absent, LastIndexOf gives -1 and DataFolder becomes an empty string.
            DataFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
            DataFolder = DataFolder.Substring(0, DataFolder.LastIndexOf(StringTable.ReadString(11965)) + 1);

            bool bSupportedWindows = IsSupportedWindows();

            //Win 7 Premote style
            if (bSupportedWindows == true) SetCurrentProcessExplicitAppUserModelID(string.Format(StringTable.ReadString(11968), StringTable.ReadString(9737), DataFolder));

            // Any command-line argument at all counts as a first run, which later skips
            // ExportReport.
            bool attrib = (e.Args.Count() > 0) ? true : false;
            if (attrib == true)
                IsFirstRun = true;

            //Block multiprocess
            oMutexBlockMultiProcess = new Mutex(false, Codec.ComputeMd5(Encoding.UTF8.GetBytes(DataFolder)));
            // WaitOne(0) does not block: if another process already owns the mutex named from this
            // folder's hash, the process exits at once. Copies installed in different folders get
            // different names and can run together.
            if (oMutexBlockMultiProcess.WaitOne(0, false) == false)
            {
                oMutexBlockMultiProcess.Dispose();
                oMutexBlockMultiProcess = null;
                System.Environment.Exit(0);
            }

            // Configuration is loaded before the login dialog is shown.
            this.LoadConfigTable();
            this.LoadConfiguration();

            bool? bLoginResult = this.loginWindow.ShowDialog();
            // A dialog closed without setting DialogResult returns null, which is treated as a
            // failed login.
            bool status = bLoginResult.GetValueOrDefault();
            if (status == false)
            {
                Application.Current.Shutdown();
                return;
            }

            this.mainForm = new MainWindow();
            LoadSystemData(1);
            InitializeRemoting();

            StartupBase.SysObj.UserInfo = CurrentUserTable;
            StartupBase.SysObj.SetParameter(StringTable.ReadString(11983), StringTable.ReadString(12012));

            // The first argument is upper-cased before comparison, so a match ignores case; on a
            // match the session dialog is shown and the app stops without running the checks
            // below.
            if (e.Args.Count() > 0)
            {
                if (e.Args[0].ToUpper() == StringTable.ReadString(12039))
                {
                    SaveSessionState();
                    Application.Current.Shutdown();
                    return;
                }
            }

            StartupBase.SysObj.LoadUserInfo();
            this.CheckAccountState();

            // Because of the short-circuit, ExportReport runs only when no arguments were given;
            // if it returns true the application stops there.
            if (IsFirstRun == false && ExportReport() == true)
            {
                Application.Current.Shutdown();
                return;
            }

            if (ValidateLicense() == false)
            {
                Application.Current.Shutdown();
                return;
            }

            StartupBase.SysObj.RegisterMachine();
            ReportDeviceInfo();
            HandleStartupMode();

            // SendMessage blocks until the target window has processed the message; it is sent
            // only when a waiting handle was recorded.
            if (StartupBase.SysObj.HandleWaiting != IntPtr.Zero)
            {
                int iRslt = SendMessage(StartupBase.SysObj.HandleWaiting, restoreMessage, IntPtr.Zero, new IntPtr(49));
            }

            if (mainForm != null)
            {
                IsRunning = true;
                Application.Current.MainWindow = mainForm;
                // OnMainWindowIdle is queued to run once the dispatcher goes idle, which happens
                // after the window below is shown.
                mainForm.Dispatcher.BeginInvoke(new Action(OnMainWindowIdle), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                // ShowDialog runs a nested message loop, so LaunchProcess runs only after the main
                // window closes.
                mainForm.ShowDialog();
                App.MainWindow.LaunchProcess(StringTable.ReadString(8346));
            }

            if (Application.Current != null)
                Application.Current.Shutdown();

            // Keeps the mutex reachable until the method ends so the collector cannot finalize it
            // early and free the name for a second instance.
            GC.KeepAlive(oMutexBlockMultiProcess);
        }

        internal static void SaveSessionState()
        {
            // Folder and index are set as static values on SessionState before the dialog opens;
            // with the constructor's defaults the index is 1.
            SessionState mmcst = new SessionState();
            SessionState.ConfigFolder = GetConfigFolder();
            SessionState.RotationIndex = GetRotationIndex();
            mmcst.ShowDialog();
        }
    }
}
