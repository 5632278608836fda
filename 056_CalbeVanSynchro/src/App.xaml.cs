/*
 * Applies a batch of files handed over as an XML data table. At startup it reads the table from
 * the file named by the first command-line argument and deletes that file. It then stops running
 * processes whose names match a fixed list and writes each row's bytes to a path under the
 * executable's folder. A settings table, read from an XML file in that folder or built empty,
 * supplies the mode stored in the static SyncMode, which the wait window reads later. After the
 * writes, a modal wait window is shown, another process is started, and the application shuts down
 * once that sequence finishes or an exception has been reported.
 */
using System.Linq;

namespace CalbeVanSynchro
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Holds the rows read from the transfer file; WriteFiles reads a folder column, a
        /// file-name column and a byte[] content column from each row.
        /// </summary>
        System.Data.DataTable transferTable = new System.Data.DataTable();
        public string DataFilePath = EmbeddedAssemblies.StringTable.Get(322);
        /// <summary>
        /// Starts as the full path of the executable; Application_Startup cuts it down to the
        /// containing folder, which LoadSettings, WriteFiles, IsInsideBaseDirectory and frmWait
        /// then build paths from.
        /// </summary>
        public static string BaseDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Key/value settings shared statically, filled once by LoadSettings and queried through
        /// GetSettingValue.
        /// </summary>
        public static System.Data.DataTable SyncTable = new System.Data.DataTable();
        /// <summary>
        /// Default mode, replaced at startup by one of two values; frmWait compares it to choose
        /// its texts.
        /// </summary>
        public static string SyncMode = EmbeddedAssemblies.StringTable.Get(14);
        void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                var args = e.Args;
                // Without an argument or an existing file, the method returns before loading
                // settings or touching any file.
                if (args.Length == 0) return;
                var dataFile = args[0].ToString();
                if (!System.IO.File.Exists(dataFile))
                {
                    return;
                }
                // Keeps the text up to and including the last occurrence of the looked-up string;
                // if it is absent, LastIndexOf gives -1 and the result is empty. This must run
                // before LoadSettings, which combines this folder with the settings file name.
                BaseDirectory = BaseDirectory.Substring(0, BaseDirectory.LastIndexOf(EmbeddedAssemblies.StringTable.Get(1)) + 1);
                LoadSettings();
                // Only an exact match selects the alternate mode; any other value, including the
                // empty string for a missing key, gives the default.
                SyncMode = GetSettingValue(EmbeddedAssemblies.StringTable.Get(4)) == EmbeddedAssemblies.StringTable.Get(11) ? EmbeddedAssemblies.StringTable.Get(11) : EmbeddedAssemblies.StringTable.Get(14);
                transferTable.ReadXml(dataFile);
                try
                {
                    // The transfer file is removed right after reading, even if it held no rows; a
                    // failed delete is ignored so the update still proceeds.
                    System.IO.File.Delete(dataFile);
                }
                catch (System.Exception) { }
                if (transferTable.Rows.Count == 0) return;
                CloseRunningProcesses(new string[] { EmbeddedAssemblies.StringTable.Get(17), EmbeddedAssemblies.StringTable.Get(38), EmbeddedAssemblies.StringTable.Get(57), EmbeddedAssemblies.StringTable.Get(80), EmbeddedAssemblies.StringTable.Get(105) });
                // Gives the killed processes two seconds to end before their files are
                // overwritten.
                System.Threading.Thread.Sleep(2000);
                WriteFiles();
                var waitWindow = new frmWait();
                // ShowDialog blocks until frmWait closes, so the process below starts only after
                // about three seconds or an OK click.
                waitWindow.ShowDialog();
                System.Diagnostics.Process.Start(EmbeddedAssemblies.StringTable.Get(124));
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Writes rows in table order; a row naming this executable's own file, or resolving
        /// outside BaseDirectory, is skipped.
        /// </summary>
        void WriteFiles()
        {
            var ownFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            ownFileName = System.IO.Path.GetFileName(ownFileName);
            for (var index = 0; index < transferTable.Rows.Count; index++)
            {
                var row = transferTable.Rows[index];
                try
                {
                    var folder = row[EmbeddedAssemblies.StringTable.Get(151)].ToString().Trim();
                    // Strips leading dots and then leading backslashes, so ".\data" becomes "data"
                    // and Path.Combine treats it as relative.
                    folder = folder.TrimStart('.').TrimStart('\\');
                    var fileName = row[EmbeddedAssemblies.StringTable.Get(160)].ToString().Trim();
                    if (string.Equals(ownFileName, fileName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var targetPath = System.IO.Path.Combine(BaseDirectory, folder, fileName);
                    if (!IsInsideBaseDirectory(targetPath))
                    {
                        continue;
                    }
                    var targetDirectory = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(targetPath));
                    CreateDirectoryTree(targetDirectory);
                    // Resets attributes such as read-only so the FileStream below can replace an
                    // existing file.
                    if (System.IO.File.Exists(targetPath)) System.IO.File.SetAttributes(targetPath, System.IO.FileAttributes.Normal);
                    // FileMode.Create truncates an existing file, so the written content replaces
                    // it entirely.
                    var stream = new System.IO.FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    var content = (byte[])row[EmbeddedAssemblies.StringTable.Get(179)];
                    stream.Write(content, 0, content.Length);
                    stream.Close();
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    // The first failure ends the loop after showing its message, leaving later
                    // rows unwritten.
                    return;
                }
            }
        }
        /// <summary>
        /// Kills every process whose name equals one of the given names, ignoring case, except one
        /// named like this executable; processes that cannot be killed are skipped.
        /// </summary>
        void CloseRunningProcesses(string[] processNames)
        {
            var filter = new ProcessFilter();
            filter.ProcessNames = processNames;
            filter.ProcessDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Despite the field name, this holds only the executable's file name without
            // extension, compared against process names so this program never kills itself.
            filter.ProcessDirectory = System.IO.Path.GetFileNameWithoutExtension(filter.ProcessDirectory);
            var processes = System.Diagnostics.Process.GetProcesses().Where(filter.IsMatchingProcess).ToArray();
            foreach (var process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch (System.Exception)
                {
                    continue;
                }
            }
        }
        /// <summary>
        /// Predicate used with Where in CloseRunningProcesses; both fields must be set before it is
        /// called.
        /// </summary>
        internal sealed class ProcessFilter {
            public string ProcessDirectory;
            public string[] ProcessNames;
            internal bool IsMatchingProcess(System.Diagnostics.Process Candidate)
            {
                var matcher = new ProcessNameMatcher();
                matcher.Candidate = Candidate;
                if (string.Equals(ProcessDirectory, matcher.Candidate.ProcessName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (ProcessNames.Any(matcher.NameMatches))
                {
                    return true;
                }
                return false;
            }
        }
        internal sealed class ProcessNameMatcher {
            public System.Diagnostics.Process Candidate;
            internal bool NameMatches(string name)
            {
                var matches = string.Equals(name, Candidate.ProcessName, System.StringComparison.OrdinalIgnoreCase);
                return matches;
            }
        }
        /// <summary>
        /// Both paths are made absolute, and the target must start with the base folder plus a
        /// separator; "C:\App\..\Other\f" resolves to "C:\Other\f" and fails, and the added
        /// separator stops "C:\AppX\f" from matching "C:\App".
        /// </summary>
        private static bool IsInsideBaseDirectory(string path)
        {
            // An empty BaseDirectory falls back to the current folder.
            var basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(BaseDirectory) ? "." : BaseDirectory);
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += System.IO.Path.DirectorySeparatorChar;
            }
            var fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase);
        }
        static void CreateDirectoryTree(System.IO.DirectoryInfo directory)
        {
            // Recurses to the root first, so each parent exists before its child is created.
            if (directory.Parent != null) CreateDirectoryTree(directory.Parent);
            if (!directory.Exists) directory.Create();
        }
        /// <summary>
        /// With no settings file, builds an empty table with a name and key and value columns;
        /// otherwise the XML supplies schema and rows. Sorting on the key column lets
        /// DefaultView.FindRows search by key.
        /// </summary>
        void LoadSettings()
        {
            if (!System.IO.File.Exists(System.IO.Path.Combine(BaseDirectory, DataFilePath)))
            {
                SyncTable.TableName = EmbeddedAssemblies.StringTable.Get(204);
                SyncTable.Columns.Add(EmbeddedAssemblies.StringTable.Get(229));
                SyncTable.Columns.Add(EmbeddedAssemblies.StringTable.Get(238));
            }
            else
            {
                SyncTable.ReadXml(System.IO.Path.Combine(BaseDirectory, DataFilePath));
            }
            SyncTable.DefaultView.Sort = EmbeddedAssemblies.StringTable.Get(229);
        }
        public static string GetSettingValue(string key)
        {
            // FindRows needs the view sorted on the key column, so the sort is set again on every
            // call.
            SyncTable.DefaultView.Sort = EmbeddedAssemblies.StringTable.Get(229);
            var rows = SyncTable.DefaultView.FindRows(key);
            // Returns the value of the first matching row, or an empty string when the key is
            // absent.
            if (rows.Length != 0) return rows[0][EmbeddedAssemblies.StringTable.Get(238)].ToString();
            return "";
        }
    }
}
