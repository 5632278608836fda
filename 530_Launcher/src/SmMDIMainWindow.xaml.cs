/*
 * Partial code-behind for the launcher's main window. The constructor seeds timing and hover
 * state, builds the XAML elements, applies culture settings and passes the dvcsLink hyperlink and
 * a configuration value to helper calls. OnClosing ends any pending cell edit in the search box's
 * command source and raises the static shutdown flag. When background loading has finished, it
 * starts the update thread and scans running processes: a match cancels the close, otherwise the
 * user confirms. A confirmed close hands off to PromptRestoreBackup, which reads a data set and
 * may run RunTaskAndNotify. A process skip list is loaded lazily and cached in a static field.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using SmErrorLib;
using SmPropertyMdiChild;
using SysLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Launcher
{
    /// <summary>
    /// MDI MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        DataTable commandTable;

        static int accessLevel;
        private static List<string> pathParts;

        SystemContextMenu activeSession;
        ImageHelper imageHelper;
        AppOptions.HotSpot currentHotSpot;
        System.Drawing.Color highlightColor;
        DateTime lastMoveTime;
        DateTime currentMoveTime;
        /// <summary>
        /// Set in the constructor to one minute before the window was created.
        /// </summary>
        DateTime cutoffDate;

        bool isScanning;

        System.Windows.Controls.Menu fileMenu;
        System.Windows.Controls.Menu currentMenu;
        DataTable modulesTable;

        internal MainWindow parentWindow;
        internal System.Windows.Controls.Menu mainMenu;
        internal System.Windows.Controls.ListView CommandList;
        internal XamTabControl mainTabs;
        internal TabItemEx scanTab;
        internal AppOptions GraphicMenu;
        internal CommandSearchBox Context;
        internal System.Windows.Controls.RadioButton autoRadio;
        internal System.Windows.Controls.TextBlock statusText;
        internal System.Windows.Controls.TextBlock elapsedText;
        internal System.Windows.Controls.TextBlock countLabel;
        internal System.Windows.Controls.TextBlock StatusText;
        internal System.Windows.Controls.TextBlock dateText;
        internal Hyperlink dvcsLink;
        internal System.Windows.Controls.TextBlock pathLabel;
        internal System.Windows.Controls.TextBlock dateText2;

        #region 디펜턴시 프로퍼티
        /// <summary>
        /// Registered with a default of false.
        /// </summary>
        public static readonly DependencyProperty IsWindowActivedProperty
            = DependencyProperty.Register("IsWindowActived", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// The getter returns Window.IsActive, not the registered value, so a value written through
        /// the setter is not what this property reads back.
        /// </summary>
        public bool IsWindowActived { get { return IsActive; } set { SetValue(IsWindowActivedProperty, value); } }


        public static readonly DependencyProperty BindingLogProperty
            = DependencyProperty.Register("BindingLog", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public bool BindingLog
        {
            get { return (bool)GetValue(BindingLogProperty); }
            set { SetValue(BindingLogProperty, value); }
        }
        #endregion 디펜턴시 프로퍼티

        #region 메뉴 펼치기
        /// <summary>
        /// These statics are shared by every MainWindow instance rather than held per window.
        /// </summary>
        private static IEnumerable<Command> commandSource = null;
        private static List<Command> commandCache = null;
        private static string baseDirectory = "";

        /// <summary>
        /// OnClosing sets this to true before it decides whether to cancel, so it stays true if the
        /// close is then cancelled.
        /// </summary>
        public static bool IsShuttingDown = false;

        #endregion 메뉴 펼치기

        #region 체크 프로세스
        internal static string[] ConfigEntries = null;
        internal static string ServerAddress = "";

        /// <summary>
        /// Null until SkipProcesses is first read; after that it holds either the file's lines or
        /// the built-in list.
        /// </summary>
        private static string[] skipList = null;

        /// <summary>
        /// Lazy loader: the first read decides the list, and every later read returns the cached
        /// array.
        /// </summary>
        private static string[] SkipProcesses
        {
            get
            {
                if (skipList != null)
                    return skipList;

                // Any failure while building the path or reading the file is swallowed, and the
                // built-in list is used instead.
                try
                {
                    string skipFilePath = System.IO.Path.Combine(StartupApplication.ApplicationFolder, StringResources.Get(8301));
                    if (File.Exists(skipFilePath))
                    {
                        // Every line of the file becomes one entry, unchanged, so blank lines are
                        // kept as empty entries.
                        skipList = File.ReadAllLines(skipFilePath);
                        return skipList;
                    }
                }
                catch (Exception) { }

                // The fallback of eight entries is cached too, so a skip file created later is not
                // picked up until the process restarts.
                skipList = new string[]
                {
                    StringResources.Get(8336),
                    StringResources.Get(1487),
                    StringResources.Get(4170),
                    StringResources.Get(3631),
                    StringResources.Get(3660),
                    StringResources.Get(3685),
                    StringResources.Get(3702),
                    StringResources.Get(3725)
                };
                return skipList;
            }
        }
        #endregion 체크 프로세스


        #region 생성자, 소멸자
        public MainWindow()
        {
            // Fields are set before InitializeComponent so they already hold values when
            // XAML-driven events first fire.
            activeSession = null;
            imageHelper = new ImageHelper();
            currentHotSpot = default(AppOptions.HotSpot);
            lastMoveTime = DateTime.Now;
            currentMoveTime = DateTime.Now;
            DateTime dtLastVersionCheckTime = DateTime.Now;
            cutoffDate = dtLastVersionCheckTime.AddMinutes(-1);
            isScanning = false;
            modulesTable = null;

            InitializeComponent();
            // Runs after InitializeComponent, so the named elements from XAML exist when the
            // window is handed over.
            SmPropertyBusiness.PropertyBusinessData.ApplyCultureInfoEx(this);

            // dvcsLink is a XAML-named element and is only non-null once InitializeComponent has
            // run, which is why this line comes last.
            SingletonHolder0982.Invoke(InstanceHolder1452.Invoke(dvcsLink), ValueReader.Invoke(StartupApplication.GetConfigValue(StringResources.Get(3400))));
        }
        #endregion 생성자, 소멸자

        #region 윈도우 Method
        protected override void OnClosing(CancelEventArgs e)
        {
            ProcessChecker2 checker = new ProcessChecker2();
            // The null check stops the helper calls below from being handed a missing command
            // source.
            if (CommandSource.Invoke(Context) != null && SingletonHolder091.Invoke(CommandSource.Invoke(Context)))
            {
                CellEditState.Invoke(CommandSource.Invoke(Context), false);
            }
            IsShuttingDown = true;

            // When background loading has not finished, none of the checks below run and
            // base.OnClosing is not called.
            if (StartupApplication.IsBackgroundLoaded)
            {
                UpdateHelpers.BackgroundUpdater.StartUpdateThread();

                checker.processNames = SingletonHolder139.Invoke();
                // Any stops at the first running process that the checker matches against the
                // names it was given.
                bool IsRunning = Process.GetProcesses().Any(checker.IsTargetProcess);

                if (IsRunning)
                {
                    // A matching process cancels the close, and the user is told with an OK-only
                    // message.
                    e.Cancel = true;
                    DefaultHolder051.Invoke(100, StringResources.Get(8355), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // No is passed as the default result. Answering No keeps the window open.
                    if (SingletonHolder024.Invoke(110, StringResources.Get(8476), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        // A confirmed close goes to the backup prompt and returns early, so
                        // base.OnClosing is skipped on this path.
                        PromptRestoreBackup();
                        return;
                    }
                }
                base.OnClosing(e);
            }
        }



        /// <summary>
        /// 작업 폴더의 ctx, dmp, log 파일과 Dumps 폴더를 삭제
        /// </summary>
        private void CleanTempFiles()
        {
            // Returns early when this configuration value equals the resource string that other
            // checks in this class also compare against.
            if (Convert.ToString(SingletonHolder1062.Invoke(DefaultHolder013.Invoke(), StringResources.Get(6190))) == StringResources.Get(1368))
                return;
            DateTime dtNow = DateTime.Now;
            // The date is passed by ref to the helper, and cleanup goes on only when the helper
            // returns 11.
            if (DayOfWeekReader.Invoke(ref dtNow) != 11)
            {
                return;
            }
            try
            {
                DirectoryInfo di = new DirectoryInfo(PropertyMdiChildData.CommonCache.SmDirectoryRoot);
                FileInfo[] files = di.GetFiles("*.ctx*");
                // Each delete has its own try, so a locked file is skipped and the rest are still
                // removed.
                foreach (FileInfo fi in files) { try { fi.Delete(); } catch (Exception ex) { } }
                files = di.GetFiles("*.dmp*");
                foreach (FileInfo fi in files) { try { fi.Delete(); } catch (Exception ex) { } }
                files = di.GetFiles("*.log*");
                foreach (FileInfo fi in files) { try { fi.Delete(); } catch (Exception ex) { } }

                // Unlike the files above, the Dumps folder is removed as a whole, recursively, in
                // a single call.
                string dumpFolderPath = System.IO.Path.Combine(PropertyMdiChildData.CommonCache.SmDirectoryRoot, "Dumps");
                if (System.IO.Directory.Exists(dumpFolderPath))
                {
                    di = new DirectoryInfo(dumpFolderPath);
                    di.Delete(true);
                }
            }
            catch (Exception ex) { }
        }

        private void PromptRestoreBackup()
        {
            // The same guard opens RunTaskAndNotify, so a true result here skips the whole prompt.
            if (SingletonHolder098.Invoke())
            {
                return;
            }

            if (Convert.ToString(SingletonHolder1062.Invoke(DefaultHolder013.Invoke(), StringResources.Get(6190))) == StringResources.Get(1368))
                return;
            // Only the last table of the set is read, and only its first row, so an empty table
            // would throw at the lookups below.
            DataSet ds = DataSetLoader.Invoke(SharedInstanceHolder42.Invoke(StringResources.Get(8607)));
            // When the first flag matches, the user is shown a message and the task runs without
            // being asked.
            if (Convert.ToString(ds.Tables[ds.Tables.Count - 1].Rows[0][StringResources.Get(8660)]) == StringResources.Get(1368))
            {
                System.Windows.MessageBoxResult eMSgBox = DefaultHolder051.Invoke(183, string.Format(StringResources.Get(8685), SingletonHolder1212.Invoke(VersionReader.Invoke(), StringResources.Get(8831))), MessageBoxButton.OK, MessageBoxImage.Exclamation);

                RunTaskAndNotify();
            }
            else if (Convert.ToString(ds.Tables[ds.Tables.Count - 1].Rows[0][StringResources.Get(8864)]) == StringResources.Get(1368))
            {
                string strMessage = "";
                // The backup date is shown only when the column really holds a DateTime; other
                // values, such as DBNull, take the else branch.
                if (ds.Tables[ds.Tables.Count - 1].Rows[0][StringResources.Get(8893)] is DateTime)
                {
                    DateTime dtBackup = (DateTime)ds.Tables[ds.Tables.Count - 1].Rows[0][StringResources.Get(8893)];
                    // Substring(0, 10) keeps the first ten characters of the culture-formatted
                    // value, which in a culture with a ten-character date part is just the date; a
                    // shorter formatted string would throw.
                    string strBackupDate = string.Format(StringResources.Get(8920), dtBackup.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10));

                    if (DefaultHolder051.Invoke(228, string.Format(StringResources.Get(8927), strBackupDate), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        RunTaskAndNotify();
                    }
                }
                else
                {
                    // An empty string fills the date placeholder when no backup date is known.
                    strMessage = string.Format(StringResources.Get(9071), "");

                    if (DefaultHolder051.Invoke(181, strMessage, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        RunTaskAndNotify();
                    }
                }
            }
        }

        private void RunTaskAndNotify()
        {
            if (SingletonHolder098.Invoke())
            {
                return;
            }
            try
            {
                // The dialog is modal, so the lines after it run only once the user has closed the
                // progress form.
                BackupProgressForm eCTask = new BackupProgressForm(1d);
                System.Nullable<bool> bRtnVal = eCTask.ShowDialog();
                // Called with this window after the dialog has closed and before the final notice.
                SingletonHolder1202.Invoke(this);

                DefaultHolder051.Invoke(1024, StringResources.Get(9172), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex) { SharedInstanceHolder48.Invoke(ex); }
        }
        #endregion 윈도우 Method
    }
}
