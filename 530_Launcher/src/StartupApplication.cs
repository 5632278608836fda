/*
 * Runs WPF startup for a launcher. It lets only one instance run per application folder by taking
 * a named mutex, then shows a dialog, and on a true result builds the main window and steps
 * through session, license and launch checks before showing that window modally. Any failed check,
 * or a launch that succeeds, shuts the application down. State flows through static fields and
 * through JalroTra.StartupBase.SysObj, which the static constructor sets before any instance code
 * runs. ShowLoginWindow is also reachable from other code and configures ActivationWindow's static
 * properties before showing it.
 */
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using SysLib;

using System;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Data;
using Sm;

namespace Launcher {
    public partial class StartupApplication : Application {
        public const string Separator = "!#!";
        /// <summary>
        /// Sent to SysObj.HandleWaiting through SendMessage near the end of startup, with a zero
        /// wParam and an lParam of 49.
        /// </summary>
        private const int ActivateMessageId = 41253;
        private const int ClientCheckIntervalMs = 41251;

        /// <summary>
        /// Binds the shell32 export under a different C# name. Setting an explicit AppUserModelID
        /// controls how Windows groups this process's taskbar buttons.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SetCurrentProcessExplicitAppUserModelID", SetLastError = true)]
        private static extern void SetAppUserModelId([MarshalAs(UnmanagedType.LPWStr)] string appId);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string lclassName, string windowTitle);

        [DllImport("Kernel32.dll")]
        private static extern uint WinExec(string winName, uint cmdShow);

        /// <summary>
        /// SendMessage is synchronous. It blocks until the target window's procedure has handled
        /// the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int wMsg, IntPtr wParam, IntPtr lParam);

        public static int LaunchAttempts = 0;
        public static string ClientName = "";
        public static string ClientCode = "";
        internal static string ExpectedHash = "";
        public static int ExecuteTimeout = 60;
        private string ConfigPath;
        public static bool IsBackgroundLoaded = false;
        /// <summary>
        /// Set in Application_Startup to the assembly location, cut just after the last match of a
        /// resource string. If there is no match, LastIndexOf gives -1, so the result is empty.
        /// </summary>
        public static string ApplicationFolder;
        public static SysLib.ReportObject Report;
        public static string ProcessName;
        public static DataTable ConfigTable;
        public static string ConnectionString;
        public static string SecondaryArgs;
        public static string DisplayLabel;
        public static string DisplayName;
        public static string HelpUrl;
        public static string PortName;
        public static string CompanyName;
        public static string ConfigValue;
        public static int FastLoaderFlag = 0;
        public static bool IsDebugMode = false;
        public static DataTable LicenseTable = new DataTable();
        private DataTable SessionTable = null;
        public static int MaxRetries = 3;
        public static int IdleTimeoutMinutes = 15;
        private DataTable CachedTable = null;
        private bool IsSessionValid = false;
        private static string ReportTitle = StringResources.Get(7993);
        private string Culture = StringResources.Get(8119);
        public static string DefaultFormat = StringResources.Get(8034);
        private int KeySize = 5;
        public static System.Text.RegularExpressions.Regex FieldPattern = new System.Text.RegularExpressions.Regex(StringResources.Get(8055));
        internal static bool IsAlreadyRunning = false;
        private MainWindow ActiveLoginWindow = null;
        private LoginWindow SplashView = null;
        public static IntPtr ActiveWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Set true whenever any command-line argument is present. When true, ExportAndLaunch is
        /// skipped.
        /// </summary>
        public static bool IsUpdateRequired = false;
        public static DataTable ConfigTable2 = new DataTable();
        public static Process[] RunningProcesses;
        public static DataTable ConfigTable3 = new DataTable();
        public static string AppTitle = StringResources.Get(8062);
        private static string SupportEmail = "";
        private static string DatabaseName = StringResources.Get(8095);
        private static string ServiceUrl = StringResources.Get(8100);
        private static string BuildTag = string.Empty;
        private bool IsShuttingDown;
        /// <summary>
        /// Holds the mutex in a static field so it stays reachable after Application_Startup
        /// returns and its handle is not closed by collection while the app runs.
        /// </summary>
        private static Mutex InstanceMutex;

        /// <summary>
        /// Runs before any instance member, so SysObj is ready when Application_Startup
        /// dereferences it.
        /// </summary>
        static StartupApplication() {
            JalroTra.StartupBase.SysObj = SingletonHolder0592.Invoke();
        }

        public StartupApplication() {
            // Sums the character codes of two resource strings' first characters and subtracts 13.
            // For example, 'A' (65) and 'B' (66) give 118, which becomes "118" plus a suffix. An
            // empty resource string makes index 0 throw.
            int pathSeed = StringResources.Get(1377).ToCharArray()[0] + StringResources.Get(8105).ToCharArray()[0] - 13;
            ConfigPath = pathSeed.ToString() + StringResources.Get(8108);
        }

        /// <summary>
        /// Its result becomes ActivationWindow.CipherKey in ShowLoginWindow.
        /// </summary>
        private static string GetStartupNamespace()
        {
            string mDLLPath = StringResources.Get(1282);
            return mDLLPath;
        }

        /// <summary>
        /// The constant 5 becomes ActivationWindow.CipherIndex in ShowLoginWindow.
        /// </summary>
        private static int GetRetryLimit()
        {
            return 5;
        }

        private static string GetConfigName()
        {
            string mDLLPath = StringResources.Get(1318);
            return mDLLPath;
        }

        private static int GetMaxAttempts()
        {
            return 4;
        }

        private static string GetDefaultPath()
        {
            string mDLLPath = StringResources.Get(1343);
            return mDLLPath;
        }

        private static int GetVersionLevel()
        {
            return 5;
        }

        /// <summary>
        /// Compares the input with four resource strings in order, using ordinal case-sensitive ==
        /// equality. It returns the paired string for the first match, and null or no match falls
        /// through to the default.
        /// </summary>
        private static string MapWindowsVersion(string SSI_T_strFullPath)
        {
            string mPath = SSI_T_strFullPath;

            if (mPath != null)
            {
                if (mPath == StringResources.Get(1368))
                    return StringResources.Get(1380);

                if (mPath == StringResources.Get(1371))
                    return StringResources.Get(1401);

                if (mPath == StringResources.Get(1374))
                    return StringResources.Get(1428);

                if (mPath == StringResources.Get(1377))
                    return StringResources.Get(1449);
            }


            return StringResources.Get(1472);
        }

        /// <summary>
        /// Requires major ≥ 6 and minor ≥ 1, each tested on its own: 6.1 gives true, 6.0 gives
        /// false.
        /// </summary>
        private bool IsWindowsVistaOrLater() {

            var osVersion = Environment.OSVersion;
            if (Convert.ToInt32(osVersion.Version.Major) >= 6)
            {
                if (Convert.ToInt32(osVersion.Version.Minor) >= 1)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        private void Application_Startup(object sender, StartupEventArgs e) {

            // Created now but only shown after the single-instance check and configuration
            // loading.
            SplashView = new LoginWindow();
            JalroTra.StartupBase.Namespace = StringResources.Get(1487);

            ApplicationFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
            ApplicationFolder = ApplicationFolder.Substring(0, ApplicationFolder.LastIndexOf(StringResources.Get(1506)) + 1);
            JalroTra.StartupBase.SysObj.M_StartUp_Path = ApplicationFolder;

            // The ID is formatted from a resource template with the application folder as an
            // argument, then passed through a helper before being applied.
            String appUserModelId = string.Format(StringResources.Get(1509), StringResources.Get(1524), ApplicationFolder);
            appUserModelId = SingletonHolder0202.Invoke(appUserModelId);
            SetAppUserModelId(appUserModelId);

            bool hasArguments = e.Args.Count() > 0;
            if (hasArguments == true) IsUpdateRequired = true;

            // The mutex name is derived from the application folder, and initialOwner is false, so
            // ownership comes only from the WaitOne below.
            Mutex startupMutex = new Mutex(false, DataCipher.Encode(InstanceHolder0282.Call(InstanceHolder018.Invoke(), ApplicationFolder)));
            InstanceMutex = startupMutex;

            // A zero timeout tests ownership without blocking. If another process holds the mutex,
            // this one releases its handle and exits with code 0.
            if (!startupMutex.WaitOne(0, false))
            {
                startupMutex.Close();
                startupMutex = null;
                Environment.Exit(0);
            }

            LoadConfigTable();
            LoadConfiguration();

            // ShowDialog returns bool?, and GetValueOrDefault treats a null result as false, so
            // both cancel and null shut down.
            Nullable<bool> loginResult = SplashView.ShowDialog();
            if (!loginResult.GetValueOrDefault()) Application.Current.Shutdown(); else {

                ActiveLoginWindow = new MainWindow();
                InitializeSession(1);
                RegisterRemotingChannel();

                JalroTra.StartupBase.SysObj.UserInfo = ConfigTable2;
                JalroTra.StartupBase.SysObj.UpdateDmFile();
                SharedInstanceHolder69.Call(JalroTra.StartupBase.SysObj, StringResources.Get(1541), StringResources.Get(1570));

                // If the converted first argument matches the resource string, only the activation
                // window is shown before shutdown. The license and launch steps below are skipped.
                if (e.Args.Count() > 0)
                {
                    if (StringConverter.Call(e.Args[0]) == StringResources.Get(1597))
                    {
                        ShowLoginWindow();
                        Application.Current.Shutdown();
                        return;
                    }
                }

                InstanceHolder0612.Call(JalroTra.StartupBase.SysObj);
                CheckAccountStatus();

                if (!IsUpdateRequired)
                {
                    // A true result means the launch is handled elsewhere, so the launcher exits
                    // instead of showing its own window.
                    if (ExportAndLaunch())
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                if (!VerifyLicense()) Application.Current.Shutdown(); else {

                    InstanceHolder011.Call(JalroTra.StartupBase.SysObj);
                    ReportSelectionErrors();
                    ScheduleFileCleanup();

                    if (JalroTra.StartupBase.SysObj.HandleWaiting != IntPtr.Zero)
                    {
                        // Tells a waiting window to activate. The call returns only after that
                        // window processes the message.
                        SendMessage(JalroTra.StartupBase.SysObj.HandleWaiting, ActivateMessageId, IntPtr.Zero, new IntPtr(49));
                    }
                    if (ActiveLoginWindow != null)
                    {
                        IsBackgroundLoaded = true;
                        Application.Current.MainWindow = ActiveLoginWindow;
                        // Queued at ApplicationIdle before ShowDialog, so ApplyConfig runs inside
                        // the dialog's nested message loop once the window has loaded and the
                        // dispatcher is idle.
                        ActiveLoginWindow.Dispatcher.BeginInvoke(new Action(ApplyConfig), DispatcherPriority.ApplicationIdle, new object[0]);

                        ActiveLoginWindow.ShowDialog();

                        // Runs only after the main window's modal loop has ended.
                        Launcher.MainWindow.CheckPath(StringResources.Get(1604));
                    }
                    // Guards against Application.Current being null by the time the dialog closes.
                    if (Application.Current != null)
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        internal static void ShowLoginWindow()
        {
            // Assigns the static CipherKey and CipherIndex on the type, not on this instance,
            // before the dialog is shown.
            ActivationWindow activationWindow = new ActivationWindow();
            ActivationWindow.CipherKey = GetStartupNamespace();
            ActivationWindow.CipherIndex = GetRetryLimit();
            activationWindow.ShowDialog();
        }
    }
}
