/*
 * Holds the startup side of the WPF launcher application. Main runs SystemBase.AppInit, builds the
 * application, wires its Startup and unhandled-exception handlers and startup page, then starts
 * the dispatcher. ExportWorker handles one row of a file list that several workers share through
 * ExportState: when the local copy is not the latest, it fetches the file's bytes from the
 * database into the application's SessionTable, then signals that row's event. ProcessFilter
 * accepts a process only if it runs from the application folder and its file name starts with no
 * blocked name. The two timer classes kill a process on a tick, and InvokeContext matches methods
 * by name and parameter count.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using DevExpress.XtraReports.UI;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Windows.Threading;

namespace Launcher
{
    public partial class StartupApplication : Application
    {
        /// <summary>
        /// IsShuttingDown works as a guard here: after the first call sets it, later calls return
        /// at once, so the handlers are not attached twice.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.IsShuttingDown)
                return;
            this.IsShuttingDown = true;
            base.Startup += new StartupEventHandler(this.Application_Startup);
            base.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.Application_DispatcherUnhandledException);
            Uri uri = new Uri("/Launcher;component/startup.xaml", UriKind.Relative);
            base.StartupUri = uri;
        }

        [DebuggerNonUserCode]
        [STAThread]
        public static void Main()
        {
            // AppInit runs before the application object exists, and InitializeComponent runs
            // before Run, so the handlers and StartupUri are in place when the dispatcher starts.
            SystemBase.AppInit();
            StartupApplication startup = new StartupApplication();
            startup.InitializeComponent();
            startup.Run();
        }

        private void ApplyConfig()
        {
            RunLoginFlow(this.SplashView.PasswordInput.Password);
        }

        /// <summary>
        /// A missing ExecutableFilename child casts to null and compares false, and the match is
        /// case-sensitive.
        /// </summary>
        private static bool IsValidElement(XElement element) => string.Equals((string)element.Element("ExecutableFilename"), "Launcher");

        private static bool IsEligibleType(Type type) => string.Equals(type.Name, "StartUp");

        /// <summary>
        /// rows and doneEvents are indexed in parallel by each worker's index.
        /// </summary>
        private sealed class ExportState
        {
            public DataRow[] rows;
            public ManualResetEvent[] doneEvents;
            public StartupApplication app;
        }

        private sealed class ExportWorker
        {
            private const string FilePathColumn = "FilePath";
            private const string FileNameColumn = "FileName";
            private const string FileIdColumn = "FileId";
            private const string FileDataColumn = "FileData";
            private const string FileDataQuery = "SELECT FileData FROM Files WHERE FileId = @FileId";
            private const string FileNotFoundMessage = "File not found: ";
            private const string UpdateErrorMessage = "Error while updating files: ";

            public ExportState state;
            public int index;

            /// <summary>
            /// The signature fits a thread-pool callback. Each worker reads only its own row and
            /// sets only its own event.
            /// </summary>
            public void ProcessRow(object stateInfo)
            {
                string folder = StartupApplication.ApplicationFolder;
                DataRow row = this.state.rows[this.index];
                string fileName = row[FilePathColumn].ToString().Trim();
                // For example, a FilePath of ".\bin\a.dll" loses its leading dot here and its
                // leading backslash below, giving "bin\a.dll" under the application folder.
                string relativePath = fileName.TrimStart(new char[] { '.' });
                string localPath = Path.Combine(folder, relativePath.TrimStart(new char[] { '\\' }));

                try
                {
                    // The file data is queried only when IsLatestVersion reports the stored copy
                    // as out of date.
                    if (!StartupBase.SysObj.IsLatestVersion(row[FilePathColumn].ToString(), row[FileNameColumn].ToString()))
                    {
                        SqlCommand command = new SqlCommand(FileDataQuery);
                        command.Parameters.AddWithValue("@FileId", row[FileIdColumn].ToString());
                        object data = StartupBase.SysObj.ExcuteScalar(command);
                        if (data == null || data == DBNull.Value)
                        {
                            MessageBox.Show(FileNotFoundMessage + row[FileNameColumn].ToString());
                        }
                        byte[] content = (byte[])data;
                        // SessionTable must already have the FilePath, FileName, FileId and
                        // FileData columns for these assignments to succeed.
                        DataRow newRow = this.state.app.SessionTable.NewRow();
                        newRow[FilePathColumn] = row[FilePathColumn].ToString();
                        newRow[FileNameColumn] = row[FileNameColumn].ToString();
                        newRow[FileIdColumn] = row[FileIdColumn].ToString();
                        newRow[FileDataColumn] = content;
                        this.state.app.SessionTable.Rows.Add(newRow);
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown but not rethrown, so control still reaches the Set call
                    // below.
                    MessageBox.Show(UpdateErrorMessage + ex.Message);
                }

                // Completion is signalled after success and after a caught failure alike, so a
                // waiter on doneEvents is released either way.
                this.state.doneEvents[this.index].Set();
            }
        }

        private sealed class ProcessFilter
        {
            public string[] blockedNames;

            /// <summary>
            /// For example, with blockedNames holding "Launcher", a process at the application
            /// folder's Launcher.exe is refused. Any exception, such as one from reading
            /// MainModule, also refuses the process.
            /// </summary>
            public bool IsProcessAllowed(Process process)
            {
                try
                {
                    FilterState filterState = new FilterState();
                    filterState.filter = this;
                    filterState.path = process.MainModule.FileName;
                    if (!filterState.path.StartsWith(StartupApplication.ApplicationFolder))
                        return false;
                    filterState.path = Path.GetFileName(filterState.path);
                    return !this.blockedNames.Any(new Func<string, bool>(filterState.MatchesPath));
                }
                catch (Exception)
                {
                    return false;
                }
            }

            private sealed class FilterState
            {
                public ProcessFilter filter;
                public string path;

                /// <summary>
                /// This is a prefix test, so "Launch" also blocks "LauncherHelper.exe".
                /// </summary>
                public bool MatchesPath(string name) => this.path.StartsWith(name);
            }
        }

        private sealed class PendingFileCleanup
        {
            public Process process;
            public DispatcherTimer timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                // The 500 ms pause blocks the dispatcher thread that raised the tick.
                Thread.Sleep(500);
                if (!this.process.HasExited)
                    this.process.Kill();
                // Stopping the timer limits the kill check to a single tick.
                this.timer.Stop();
            }
        }

        private sealed class PendingFileCleanupRetry
        {
            public Process monitoredProcess;
            public DispatcherTimer monitorTimer;

            public void OnMonitorTick(object sender, EventArgs e)
            {
                Thread.Sleep(500);
                if (!this.monitoredProcess.HasExited)
                    this.monitoredProcess.Kill();
                this.monitorTimer.Stop();
            }
        }

        private sealed class InvokeContext
        {
            public string typeName;
            public object[] arguments;

            /// <summary>
            /// Only the name and the parameter count are compared, so overloads with the same count
            /// all match.
            /// </summary>
            public bool MatchesMethod(MethodInfo method) => string.Equals(method.Name, this.typeName) && method.GetParameters().Length == this.arguments.Length;
        }
    }
}
