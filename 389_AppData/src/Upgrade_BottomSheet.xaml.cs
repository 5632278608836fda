/*
 * Runs an upgrade pass for one data row and shows its progress. StartScan first fills backupFiledt
 * with files found under the row's base folder, each tagged with a type, then walks those rows in
 * order. Each row is dispatched by type to a batch run, a version check or a program launch, and
 * its outcome is logged in copyFiledt. The UI changes are queued through the Dispatcher at
 * Background priority rather than set directly. Gobj.Status is the shared stop signal: the stop
 * button changes it, and both the loop and the final message read it.
 */
using System;
using System.IO;
using System.Windows;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;

namespace App.Data
{
    /// <summary>
    /// Upgrade_BottomSheet.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ScanProgressView : UserControl
    {
        private DataRowView _data;
        public DataRowView Data
        {
            get => _data;
            set
            {
                // Setting DataContext here keeps the view's bindings pointed at the row currently
                // assigned.
                _data = value;
                DataContext = value;
            }
        }

        // 로그 테이블에 저장된 파일 리스트
        DataTable copyFiledt = new DataTable();

        // 처리 대상 파일 리스트
        DataTable backupFiledt = new DataTable();

        public ScanProgressView()
        {
            InitializeComponent();

            // The log table holds one row per logged file: its name, an outcome, an error message
            // and a further text column; the detail dialog shows this table.
            copyFiledt.Columns.Add("copyfile", typeof(string));
            copyFiledt.Columns.Add(ResourceStringLookup.GetString(1017), typeof(string));
            copyFiledt.Columns.Add(ResourceStringLookup.GetString(1028), typeof(string));
            copyFiledt.Columns.Add(ResourceStringLookup.GetString(1043), typeof(string));

            // The work table holds one row per file: its type tag, the path relative to the base
            // folder, the full source path and the base folder.
            backupFiledt.Columns.Add(ResourceStringLookup.GetString(644), typeof(string));
            backupFiledt.Columns.Add("copyfile", typeof(string));
            backupFiledt.Columns.Add(ResourceStringLookup.GetString(662), typeof(string));
            backupFiledt.Columns.Add(ResourceStringLookup.GetString(679), typeof(string));
        }

        public void StartScan()
        {
            // The scan does nothing without a row, or when the shared status is not the running
            // value.
            if (Data == null || Gobj.Status != ResourceStringLookup.GetString(1)) return;

            copyFiledt.TableName = string.Format(ResourceStringLookup.GetString(631), Data["iName"]);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Shows the control and hides the detail button before collection starts, so the log
            // cannot be opened mid-run.
            Dispatcher.BeginInvoke(
            new Action(() =>
            {
                Visibility = Visibility.Visible;
                detailButton.Visibility = Visibility.Collapsed;
            }), DispatcherPriority.Background);

            CollectAllFiles();

            Dispatcher.BeginInvoke(
            new Action(() =>
            {
                scanProgressBar.Visibility = Visibility.Visible;
                // The maximum is set only after CollectAllFiles, so it equals the number of
                // collected rows.
                scanProgressBar.Maximum = backupFiledt.DefaultView.Count;
            }), DispatcherPriority.Background);

            ProcessFiles();

            Dispatcher.BeginInvoke(
            new Action(() =>
            {
                // The stopwatch is passed along so the completion message can report the total
                // elapsed time.
                ApplyCompletedState(sw);
            }), DispatcherPriority.Background);
        }

        private void ProcessFiles()
        {
            int processedCount = 0;
            int totalCount = backupFiledt.DefaultView.Count;
            string currentFileName = null;

            foreach (DataRowView row in backupFiledt.DefaultView)
            {
                // The status is checked before every file, so a stop request takes effect between
                // files; the file in progress is allowed to finish.
                if (Gobj.Status != ResourceStringLookup.GetString(1)) return;

                processedCount++;
                string type = row[ResourceStringLookup.GetString(644)].ToStringEx();
                currentFileName = row["copyfile"].ToStringEx();
                string sourceFilePath = row[ResourceStringLookup.GetString(662)].ToStringEx();
                string basePath = row[ResourceStringLookup.GetString(679)].ToStringEx();

                try
                {
                    Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        messageText.Text = string.Format(ResourceStringLookup.GetString(4705), currentFileName);
                    }), DispatcherPriority.Background);

                    // For the batch and program types this default is kept; only the version check
                    // replaces it with its own result.
                    string result = ResourceStringLookup.GetString(686);

                    if (type == ResourceStringLookup.GetString(691))
                    {
                        DatabaseHelper.ExecuteBatches(sourceFilePath);
                    }
                    else if (type == ResourceStringLookup.GetString(704))
                    {
                        result = DatabaseHelper.CheckFileVersion(currentFileName, sourceFilePath, basePath);
                    }
                    else if (type == ResourceStringLookup.GetString(713))
                    {
                        RunProgram(sourceFilePath);
                    }

                    // A file whose lower-cased name equals the resource 720 text is logged only
                    // when RegistryWriter is enabled, matching the case in which RunProgram
                    // actually starts it.
                    if (RegistryWriter.Enabled || Path.GetFileName(sourceFilePath).ToLower() != ResourceStringLookup.GetString(720))
                    {
                        if (result != "")
                        {
                            // The logged outcome is always the fixed resource 686 text; the
                            // returned result only decides whether a row is written at all.
                            copyFiledt.Rows.Add(new object[] { currentFileName, ResourceStringLookup.GetString(686), "", ResourceStringLookup.GetString(745) });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The resource 754 outcome in the status column is what ApplyCompletedState
                    // looks for to decide that the run had failures.
                    copyFiledt.Rows.Add(new object[] { currentFileName, ResourceStringLookup.GetString(754), ex.Message, ResourceStringLookup.GetString(763) });
                }

                Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    scanProgressBar.Value = processedCount;
                    // The percentage is processed over total, for example 3 of 12 gives 25;
                    // totalCount cannot be zero here because the loop body only runs when rows
                    // exist.
                    percentText.Text = string.Format(ResourceStringLookup.GetString(4750), processedCount * 100d / totalCount);
                }), DispatcherPriority.Background);
            }
        }

        private void ApplyCompletedState(Stopwatch sw)
        {
            scanProgressBar.Visibility = Visibility.Collapsed;
            percentText.Visibility = Visibility.Collapsed;
            stopButton.Visibility = Visibility.Collapsed;
            detailButton.Visibility = Visibility.Visible;

            // A stopped run reports only the stop message; the failure and timing messages are
            // skipped.
            if (Gobj.Status == ResourceStringLookup.GetString(835))
            {
                messageText.Text = ResourceStringLookup.GetString(4485);
                return;
            }

            if (copyFiledt.Rows.Cast<DataRow>().Any(x => x[ResourceStringLookup.GetString(1017)].ToStringEx() == ResourceStringLookup.GetString(754)))
            {
                messageText.Foreground = Brushes.Red;
                messageText.Text = ResourceStringLookup.GetString(4542);
                return;
            }

            // The formatted elapsed time is cut to its first eight characters before it is
            // appended to the success text.
            messageText.Text = ResourceStringLookup.GetString(4593) + string.Format(ResourceStringLookup.GetString(4672), sw.Elapsed).Substring(0, 8);
        }

        private void btnDetail_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Data == null) return;

            TextBlock op = (TextBlock)sender;

            // The dialog reads copyFiledt live through its DefaultView and blocks until it is
            // closed.
            DataExportWindow logView = new DataExportWindow();
            logView.dataList.ItemsSource = copyFiledt.DefaultView;
            logView.Title = string.Format(ResourceStringLookup.GetString(770), Data["iName"]);
            logView.ShowDialog();
        }

        private void btnStop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Data == null) return;

            // Only the shared status changes here; ProcessFiles notices it on its next file, and
            // ApplyCompletedState then shows the stop message.
            Gobj.Status = ResourceStringLookup.GetString(835);
        }

        /// <summary>
        /// The calls run in this order and rows are processed in insertion order, so the first
        /// folder's files are handled first and the top-level programs last; the first and third
        /// calls use the same pattern and type.
        /// </summary>
        private void CollectAllFiles()
        {
            CollectFiles(ResourceStringLookup.GetString(844), ResourceStringLookup.GetString(859), ResourceStringLookup.GetString(691));
            CollectFiles(ResourceStringLookup.GetString(870), ResourceStringLookup.GetString(879), ResourceStringLookup.GetString(704));
            CollectFiles(ResourceStringLookup.GetString(886), ResourceStringLookup.GetString(859), ResourceStringLookup.GetString(691));
            CollectTopFiles(ResourceStringLookup.GetString(899));
        }

        /// <summary>
        /// Lists the named folder's direct children only, with no pattern, filter or sorting, and
        /// tags every file for program launch.
        /// </summary>
        private void CollectTopFiles(string sourceFile)
        {
            try
            {
                string basePath = Data[ResourceStringLookup.GetString(906)].ToStringEx();
                sourceFile = Path.Combine(basePath, sourceFile);

                if (!Directory.Exists(sourceFile)) return;

                DirectoryInfo dir = new DirectoryInfo(sourceFile);
                FileInfo[] files = dir.GetFiles("*", SearchOption.TopDirectoryOnly);
                if (files.Length == 0) return;

                foreach (FileInfo file in files)
                {
                    // The relative path drops the base folder text and any leading backslashes,
                    // for example C:\App\Tools\x.exe with base C:\App becomes Tools\x.exe.
                    backupFiledt.Rows.Add(ResourceStringLookup.GetString(713), file.FullName.Replace(basePath, "").TrimStart('\\'), file.FullName, basePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Searches the named folder and all its subfolders for the pattern and adds a row per
        /// match; any exception ends collection for that folder without reporting, keeping rows
        /// already added.
        /// </summary>
        private void CollectFiles(string sourceFile, string searchFile, string type)
        {
            try
            {
                string basePath = Data[ResourceStringLookup.GetString(906)].ToStringEx();
                sourceFile = Path.Combine(basePath, sourceFile);

                if (!Directory.Exists(sourceFile)) return;

                DirectoryInfo dir = new DirectoryInfo(sourceFile);
                FileInfo[] files = dir.GetFiles(searchFile, SearchOption.AllDirectories);

                if (files.Length == 0) return;

                // Files under any folder named BACKUP are excluded, and the rest are ordered by
                // full path so they are processed in a stable order.
                foreach (var file in files.Where(f => !f.FullName.Contains(@"\BACKUP\")).OrderBy(x => x.FullName).Select(x => x.FullName).ToArray())
                {
                    backupFiledt.Rows.Add(type, file.Replace(basePath, "").TrimStart('\\'), file, basePath);
                }
            }
            catch (Exception)
            {
            }
        }

        private void RunProgram(string filePath)
        {
            if (!File.Exists(filePath)) return;

            if (!RegistryWriter.Enabled)
            {
                // With RegistryWriter disabled, a file with the resource 720 name is never
                // started.
                if (Path.GetFileName(filePath).ToLower() == ResourceStringLookup.GetString(720)) return;
            }

            // The argument is the connection string with every occurrence of the resource 926 text
            // removed, then wrapped in that text on both sides.
            Process process = Process.Start(filePath, string.Concat(ResourceStringLookup.GetString(926), DatabaseHelper.ConnectionString.Replace(ResourceStringLookup.GetString(926), ""), ResourceStringLookup.GetString(926)));
            // Waiting for exit makes each launched program finish before the next file is
            // processed.
            process.WaitForExit();
        }
    }
}
