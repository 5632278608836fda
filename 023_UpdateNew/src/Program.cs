/*
 * Runs an update job on worker threads against the database described by SettingInfo. Init counts
 * the files under the Script0, File and Script folders beside the executable, posts a summary row
 * and then calls Start. Start executes Script0 SQL files, uploads the File entries, executes
 * Script SQL files, and finally launches the executables in the Run folder with the connection
 * string as their argument. Each step reports a row through MainWin.AddAction and advances the
 * progress value. A failure increments ErrorCount and is logged as a row instead of ending the
 * run. Stop aborts the worker thread and logs a cancel row.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;

namespace UpdateNew
{
    public class Program
    {
        public static string[] _args = null;
        public static int ErrorCount = 0;

        public static string[] Args
        {
            get
            {
                return _args;
            }
            set
            {
                _args = value;
                if (_args == null || _args.Length == 0)
                {
                    return;
                }

                int number = 0;
                int.TryParse(_args[0], out number);
            }
        }

        private string _appPath = "";

        private string AppPath
        {
            get
            {
                // An empty string marks the path as not computed yet. The first read caches the
                // directory of the executing assembly, and later reads return the cached value.
                if (_appPath != "")
                {
                    return _appPath;
                }

                _appPath = Assembly.GetExecutingAssembly().Location;
                _appPath = Path.GetDirectoryName(_appPath);

                return _appPath;
            }
        }

        /// <summary>
        /// Worker thread of the current run. Stop aborts it and clears it.
        /// </summary>
        private Thread t = null;
        private string[] Script0List = null;
        private string[] ScriptList = null;
        private string[] FileList = null;
        /// <summary>
        /// Each loop in Start checks State before every file and returns when it is not "NONE".
        /// </summary>
        private string State = "NONE";

        public void Init()
        {
            // Counting runs off the calling thread, and all MainWin calls are made from this
            // worker thread.
            Thread t = new Thread((x) =>
                {
                    MainWin.SetMessage("Counting ...");
                    Script0List = GetFileList("Script0", "*.sql");
                    ScriptList = GetFileList("Script", "*.sql");
                    FileList = GetFileList("File", "*.*");
                    // GetFileList returns an empty array, never null, so Script0List.Length can be
                    // read without a check.
                    int scrc0 = Script0List.Length, scrc = 0, flc = 0;
                    if (ScriptList != null)
                    {
                        scrc = ScriptList.Length;
                    }
                    if (FileList != null)
                    {
                        flc = FileList.Length;
                    }
                    // The first two columns pair newline-separated labels with values. For
                    // example, 3 Script0 files, 5 program files and 2 Script files give values
                    // ending in "3 files\n5 files\n2 files" after the server and database lines.
                    MainWin.AddAction(
                        new string[] { 
                                    "Server:\nDatabase:\nScript0:\nProgram:\nScript:",
                                    string.Format("{0}\n{1}\n{2} files\n{3} files\n{4} files", SettingInfo.Server, SettingInfo.Database, scrc0, flc, scrc),
                                    "", "Info" });
                    // The total equals the number of progress steps Start reports, one per listed
                    // file. Run folder executables are not counted.
                    MainWin.SetTableCount(scrc0 + scrc + flc);
                    MainWin.SetReady();
                    // Start is called from the counting thread and creates a second thread for the
                    // run.
                    Start();
                });
            t.Start();
        }

        public void Start()
        {
            // The count is reset for each run. Failures in GetFileList, ExecuteScript, Upload and
            // Run increment it, and Completed receives the total.
            ErrorCount = 0;

            t = new Thread((x) =>
           {

               // The counter i is shared across all three loops, so the progress value climbs to
               // the total passed to SetTableCount. For example, 2 + 3 + 1 files end at 6.
               int i = 1;
               foreach (string filename in Script0List)
               {
                   if (State != "NONE")
                   {
                       // Returning here ends the thread without running the Run folder or calling
                       // Completed.
                       return;
                   }
                   // The display name drops the application directory and the leading backslash,
                   // so AppPath\Script0\a.sql shows as Script0\a.sql.
                   MainWin.SetMessage(string.Format("{0} is executing ...", filename.Replace(AppPath, "").TrimStart('\\')));
                   ExecuteScript(filename);
                   MainWin.SetValue(i++);
               }

               if (FileList != null)
               {
                   foreach (string filename in FileList)
                   {
                       if (State != "NONE")
                       {
                           return;
                       }
                       MainWin.SetMessage(string.Format("{0} is uploading ...", filename.Replace(AppPath, "").TrimStart('\\')));
                       Upload(filename);
                       MainWin.SetValue(i++);
                   }
               }

               if (ScriptList != null)
               {
                   foreach (string filename in ScriptList)
                   {
                       if (State != "NONE")
                       {
                           return;
                       }
                       MainWin.SetMessage(string.Format("{0} is running ...", filename.Replace(AppPath, "").TrimStart('\\')));
                       ExecuteScript(filename);
                       MainWin.SetValue(i++);
                   }
               }

               // Run folder executables start only after every list has been processed, and
               // Completed follows them.
               Run("Run");

               MainWin.Completed(ErrorCount);

           });
            t.Start();
        }


        public void Stop()
        {
            // Does nothing if no run has started. The field is cleared at the end, so a second
            // Stop also returns early.
            if (t == null)
            {
                return;
            }
            try
            {
                t.Abort();
            }
            catch (Exception)
            {
            }
            State = "NONE";
            t = null;

            MainWin.AddAction(new string[] { "", "", "          ================= User canceled =================" });
        }

            private SqlConnection _conn = null;
        /// <summary>
        /// Creates one connection from SettingInfo.ConnectString on first use and reopens it
        /// whenever it is not open. The string is read only at creation, so setting changes made
        /// later do not reach an existing connection.
        /// </summary>
        private SqlConnection Connection
        {
            get
            {
                if (_conn == null)
                {
                    _conn = new SqlConnection(SettingInfo.ConnectString);
                }

                if (_conn.State != System.Data.ConnectionState.Open)
                {
                    _conn.Open();
                }

                return _conn;
            }
        }

        /// <summary>
        /// Searches AppPath\path recursively for the pattern, drops .scc files and sorts by full
        /// path, so 01.sql runs before 02.sql. A missing folder, no matches or an exception all
        /// give an empty array. An exception also logs an ERR row and increments ErrorCount.
        /// </summary>
        private string[] GetFileList(string path, string type)
        {
            try
            {
                string _PATH = Path.Combine(AppPath, path);

                if (!Directory.Exists(_PATH))
                {
                    return new string[] { };
                }

                DirectoryInfo dir = new DirectoryInfo(_PATH);
                FileInfo[] scrs = dir.GetFiles(type, SearchOption.AllDirectories);

                if (scrs.Length == 0)
                {
                    return new string[] { };
                }

                string[] lst = scrs.Where(f =>
                {
                    if (f.FullName.EndsWith(".scc")) return false;
                    return true;
                })
                    .OrderBy(a => a.FullName)
                    .Select(x => x.FullName).ToArray();

                return lst;
            }
            catch (Exception ex)
            {
                ErrorCount++;
                MainWin.AddAction(new string[] { string.Format("Load {0}", path), "Fail", ex.Message, "ERR" });
            }

            return new string[] { };
        }

        /// <summary>
        /// Ult.ExecuteScript does the work; this method only reports. A thrown exception becomes an
        /// ERR row, otherwise an OK row is added.
        /// </summary>
        private void ExecuteScript(string filename)
        {
            string fn = filename.Replace(AppPath, "").TrimStart('\\');
            try
            {
                Ult.ExecuteScript(filename);
            }
            catch (Exception ex)
            {
                ErrorCount++;
                MainWin.AddAction(new string[] { fn, "Fail", ex.Message, "ERR" });
                return;
            }
            MainWin.AddAction(new string[] { fn, "OK", "", "OK" });
        }

        private void Upload(string filename)
        {
            string fn = filename.Replace(AppPath, "").TrimStart('\\');
            string path = Path.GetDirectoryName(filename);
            // Makes the folder relative to File with a leading ".". For example,
            // AppPath\File\Report\Sub becomes .\Report\Sub. This value picks the report branch and
            // is passed to UpdateFile.
            path = path.Replace(Path.Combine(AppPath, "File"), ".");

            string action = "";

            try
            {
                // An .scc file returns without any log row.
                if (Path.GetExtension(filename) == ".scc")
                {
                    return;
                }
                    action = "OK";
                    int n = 0;
                    // Files under File\Report (case-insensitive) go to UpdateReport. All other
                    // files go to UpdateFile along with their relative folder.
                    if (path.StartsWith(".\\Report", StringComparison.OrdinalIgnoreCase))
                    {
                        n = Ult.UpdateReport(filename);
                        switch (n)
                        {
                            // The codes differ by method: -1 from UpdateReport or -2 from
                            // UpdateFile returns with no log row at all.
                            case -1://file is lock
                                return;
                            case -2://file is invalid path
                                action = "Path is invalid";
                                break;
                            default:
                                action = string.Format("{0} row (s) is updated", n);
                                break;
                        }
                    }
                    else
                    {
                        n = Ult.UpdateFile(path, filename);
                        switch (n)
                        {
                            case -1://inserted
                                // The format has no placeholder, so n does not appear in the text.
                                action = string.Format("1 row is inserted", n);
                                break;
                            case -2://file is lock
                                return;
                            case -3://cannot update
                                action = "Cannot update";
                                break;
                            default:
                                action = string.Format("{0} row (s) is updated", n);
                                break;
                        }
                    }
            }
            catch (Exception ex)
            {
                ErrorCount++;
                MainWin.AddAction(new string[] { fn, "Fail", ex.Message, "ERR" });
                return;
            }
            // Non-error outcomes are tagged INFO. This includes "Path is invalid" and "Cannot
            // update", neither of which adds to ErrorCount.
            MainWin.AddAction(new string[] { fn, action, "", "INFO" });
        }

        private void Execute(string cmdtext)
        {
            SqlCommand cm = new SqlCommand(cmdtext, Connection);
            cm.ExecuteNonQuery();
        }

        /// <summary>
        /// Starts each .exe directly in the folder (subfolders are not searched) one at a time,
        /// waiting for each to exit before the next. A missing folder or no executables returns
        /// without a row. An exception skips the remaining executables and logs one ERR row naming
        /// the last one tried. Success logs one OK row naming the last executable. Exit codes are
        /// not checked.
        /// </summary>
        private void Run(string path)
        {
            string exename = path;
            try
            {
                string _PATH = Path.Combine(AppPath, path);
                if (!Directory.Exists(_PATH))
                {
                    return;
                }

                DirectoryInfo dir = new DirectoryInfo(_PATH);
                FileInfo[] exes = dir.GetFiles("*.exe", SearchOption.TopDirectoryOnly);

                if (exes.Length == 0)
                {
                    return;
                }

                for (int i = 0; i < exes.Length; i++)
                {
                    FileInfo file = exes[i];
                    exename = file.FullName.Replace(AppPath, "").TrimStart('\\');
                    MainWin.SetMessage(string.Format("{0} is executing ...", exename));
                    // The connection string is the only argument. QuoteArgument wraps it so its
                    // spaces, quotes and backslashes reach the child as one argument.
                    Process p = Process.Start(file.FullName, QuoteArgument(SettingInfo.ConnectString));
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                ErrorCount++;
                MainWin.AddAction(new string[] { exename, "Fail", ex.Message, "ERR" });
                return;
            }
            MainWin.AddAction(new string[] { exename, "OK", "", "OK" });
        }

        /// <summary>
        /// Quotes a value by the Windows command-line parsing rules. Backslashes are doubled only
        /// when they come before a quote or the closing quote, and each embedded quote gets one
        /// more backslash. For example, a"b becomes "a\"b" and x\ becomes "x\\". A null value gives
        /// an empty quoted pair.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    slashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes);
                sb.Append(c);
                slashes = 0;
            }
            sb.Append('\\', slashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
