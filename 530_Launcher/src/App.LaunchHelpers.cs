/*
 * Holds the launcher's startup helpers: checks against the database before and during a session,
 * and ways to start another program. CheckRequiredDataFiles runs two queries and shuts the
 * application down when the first cell of either result is above 100. The timer handler counts the
 * rows of a query built from ReportTitle, compares that count with a limit read from a cached
 * table, and ends the application after a countdown window when the limit is exceeded.
 * LaunchProcessesFromList loads the target assembly through HasStartupTypeInAssembly, which also
 * sets two system variables. It then either sends a message to a running window one character at a
 * time or starts the file as a new process. Other helpers invoke methods by reflection, read an
 * embedded resource, handle dispatcher exceptions and build a lookup key from rows of a settings
 * table.
 */
#pragma warning disable 1591

namespace Launcher
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;

    public partial class StartupApplication : Application
    {
        /// <summary>
        /// Returns false after requesting shutdown when a query's first cell exceeds 100. It
        /// returns true otherwise, including when a query gives null, no tables or no rows.
        /// </summary>
        private bool CheckRequiredDataFiles()
        {
            string[] check;
            DataSet dsProduct;
            // Holds the IsProduct setting at first, then is reused to record whether each query
            // returned any table.
            bool bIsInstall = Launcher.Properties.Settings.Default["IsProduct"].ToString() == "Y";

            if (bIsInstall == false)
            {
                DefaultHolder051.ShowMessage(120, "Sm Product Not Found!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            check = new string[] { StringResources.GetString(6437), StringResources.GetString(6749) };

            foreach (string query in check)
            {
                dsProduct = DataSetLoader.GetDataSet(new SqlCommand(query));
                bIsInstall = dsProduct != null && dsProduct.Tables.Count != 0;

                if (bIsInstall == false) continue;

                if (dsProduct.Tables[0].Rows.Count == 0) continue;

                // The first column of the first row is cast straight to int, so the query must
                // return an integer there; 101 shuts the application down, 100 does not.
                int count = (int)dsProduct.Tables[0].Rows[0][0];
                if (count > 100)
                {
                    if (Launcher.Properties.Settings.Default["IsProduct"].ToString() == "Y")
                    {
                        MessageBoxResult result = DefaultHolder051.ShowMessage(120, "Sm Product Not Found!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    // Clearing the login window before Shutdown(0) and returning false tells the
                    // caller to stop its startup work.
                    ActiveLoginWindow = null;
                    Application.Current.Shutdown(0);
                    return false;
                }
            }

            return true;
        }

        private void ClientCheckTimer_Tick(object sender, EventArgs e)
        {
            // IsSessionValid acts as a busy flag: it is true while the check runs, so any tick
            // handled before it is reset does nothing.
            if (IsSessionValid == false)
            {
                IsSessionValid = true;

                if (IsClientTableValid(CachedTable) == false)
                {
                    IsSessionValid = false;
                    App.CountdownWindow checkWindow = new App.CountdownWindow();
                    checkWindow.ShowDialog();
                    Application.Current.Shutdown();
                }

                IsSessionValid = false;
            }
        }

        /// <summary>
        /// Returns false when the query returns more rows than the limit. The limit comes from row
        /// 14 of the cached table; a null table, unparsable text or 0 gives 3. With a limit of 3,
        /// four rows give false.
        /// </summary>
        private bool IsClientTableValid(System.Data.DataTable startupTable)
        {
            bool impossible = true;

            int max = 0;
            if (startupTable != null)
                int.TryParse(startupTable.Rows[14][StringResources.GetString(5987)].ToString(), out max);

            if (max == 0)
                max = 3;

            // Single quotes are doubled because ReportTitle is placed into SQL text by
            // string.Format; a null title becomes empty.
            string strSql = string.Format(StringResources.GetString(7061), (ReportTitle ?? "").Replace("'", "''"));

            SqlCommand command = new SqlCommand(strSql);
            System.Data.DataTable processTable = DataSetLoader.GetDataSet(command).Tables[0];

            if (processTable.Rows.Count > max)
                impossible = false;

            return impossible;
        }

        /// <summary>
        /// Sends DatabaseName, message and ServiceUrl, joined, to a top-level window found by
        /// title. It returns false when no window is found or when the found handle matches the one
        /// remembered from the last call.
        /// </summary>
        private static bool SendCommandToWindow(string commandName, string message)
        {
            string text = DatabaseName + message + ServiceUrl;
            string windowName;

            if (commandName == StringResources.GetString(7557))
                windowName = PrimaryWindowName.Get();
            else
                windowName = DefaultWindowName.Get();

            IntPtr handle = FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, windowName);

            // A repeat of the remembered handle resets it to zero and returns false, so the caller
            // starts a process instead; the next call to the same window sends again.
            if (ActiveWindowHandle.ToInt32() == handle.ToInt32())
            {
                ActiveWindowHandle = IntPtr.Zero;
                return false;
            }

            ActiveWindowHandle = handle;

            if (handle.ToInt32() == 0)
                return false;

            // Each character goes as its own message, with the message id taken from
            // ClientCheckIntervalMs and the character code in lParam.
            for (int index = 0; index < text.Length; index++)
            {
                SendMessage(handle, ClientCheckIntervalMs, IntPtr.Zero, new IntPtr((int)text[index]));
            }

            return true;
        }

        /// <summary>
        /// fileNames may list names separated by ';', but only the first one is ever started. Any
        /// exception, including one from loading the assembly, is logged and nothing is started.
        /// </summary>
        public static void LaunchProcessesFromList(string fileNames, string arguments, string commandName)
        {
            try
            {
                string[] files;

                if (HasStartupTypeInAssembly(fileNames))
                {
                    // The message joins the path, a marker, then the arguments, the current
                    // process id and HandleWaiting, each preceded by the same separator.
                    string message = ApplicationFolder + fileNames;
                    message = message + StringResources.GetString(7580);
                    message = message + StringResources.GetString(7585) + arguments;
                    message = message + StringResources.GetString(7585) + Process.GetCurrentProcess().Id;
                    message = message + StringResources.GetString(7585) + JalroTra.StartupBase.SysObj.HandleWaiting;

                    if (SendCommandToWindow(commandName, message) == false)
                    {
                        files = fileNames.Split(new char[] { ';' });
                        Process.Start(ApplicationFolder + files[0], arguments.ToString());
                    }
                }
                else
                {
                    // When no eligible type with the required method exists, the user is told and
                    // the file is started directly.
                    MessageBox.Show(StringResources.GetString(7588));
                    files = fileNames.Split(new char[] { ';' });
                    Process.Start(ApplicationFolder + files[0], arguments.ToString());
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }

        /// <summary>
        /// Sets two system variables before loading: the file name as given and an upper-cased,
        /// substituted form. It returns true only when the first type accepted by IsEligibleType
        /// has a public method with the resource-named name. Read and load errors reach the caller.
        /// </summary>
        private static bool HasStartupTypeInAssembly(string fileNames)
        {
            SysLib.SysObject sysObj = JalroTra.StartupBase.SysObj;

            string[] keys = new string[] { StringResources.GetString(2142), StringResources.GetString(1541) };
            string[] values = new string[]
            {
                fileNames,
                fileNames.ToUpper().Replace(StringResources.GetString(7661), StringResources.GetString(7670))
            };
            for (int i = 0; i < keys.Length; i++) sysObj.SetSysvar(keys[i], values[i]);

            Assembly assembly = Assembly.Load(File.ReadAllBytes(ApplicationFolder + fileNames));
            Type[] types = assembly.GetTypes();

            Type startupType = types.FirstOrDefault(IsEligibleType);
            if (startupType == null)
                return false;

            MethodInfo method = startupType.GetMethod(StringResources.GetString(4170));
            return method != null;
        }

        /// <summary>
        /// Reads at most 1024 bytes in a single Read call, reverses their order, decodes them as
        /// UTF-8 and then swaps five placeholder characters. Any failure, such as a missing
        /// resource, yields an empty string.
        /// </summary>
        public static string ReadEmbeddedResourceText()
        {
            string text = "";

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string resourceName = StringResources.GetString(7679);
                Stream stream = assembly.GetManifestResourceStream(resourceName);

                byte[] buffer = new byte[1024];
                int length = stream.Read(buffer, 0, 1024);
                byte[] data = new byte[length];
                Array.Copy(buffer, 0, data, 0, length);

                data = data.Reverse().ToArray();
                text = Encoding.UTF8.GetString(data);
                text = text.Replace('&', 'h').Replace('#', 'n').Replace('!', 'k').Replace('$', ' ').Replace('%', 'g');
            }
            catch (Exception)
            {
            }

            return text;
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is System.Data.SqlClient.SqlException)
            {
                MessageBoxResult mr = MessageBox.Show(
                    "Message : \n" + ((System.Data.SqlClient.SqlException)e.Exception).Message, "SQL_DB 예외처리");
            }

            // 여기서 ex에 오류 발생 예외가 담긴다.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e.Exception, true);
            System.Diagnostics.StackFrame sf = st.GetFrame(0);
            int line = sf.GetFileLineNumber(); // 오류줄 번호

            // Marking the exception handled keeps WPF from ending the application; only
            // SqlException is shown to the user.
            e.Handled = true;
        }

        private bool IsPathAllowed(string checkFileName, string logName)
        {
            // A null or empty name always passes; otherwise the match is a case-sensitive
            // substring test.
            if (string.IsNullOrEmpty(checkFileName)) return true;
            return checkFileName.Contains(logName);
        }

        private void LogMessage(string args)
        {
            try
            {
                // The file in the executable folder is overwritten on each call, and write
                // failures are ignored.
                string fileName = Path.Combine(Sm.Driver.Utility.GetExecutablePath(), "loginArgs.txt");
                File.WriteAllText(fileName, args);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 프로그램을 실행한다.
        /// </summary>
        /// <param name="fileName">.Net 실행파일</param>
        /// <param name="className">Form명</param>
        /// <param name="methodName">메서드명</param>
        /// <param name="par">메서드에 넣어줄 인자</param>
        public static void InvokeAssemblyMethod(string fileName, string className, string methodName, object[] par)
        {
            try
            {
                // A className not found by GetType gives null, which InvokeTypeMethod treats as
                // nothing to do.
                var assembly = Assembly.LoadFrom(fileName);
                if (assembly == null)
                    return;

                var type = assembly.GetType(className);
                InvokeTypeMethod(type, methodName, par);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }

        public static void InvokeTypeMethod(System.Type type, String methodName, object[] par)
        {
            try
            {
                if (type == null) return;
                System.Reflection.MethodInfo[] MI1 = type.GetMethods();

                // With overloads, the first public method of that name returned by GetMethods is
                // chosen. It is invoked with a null target, so it must be static, and par must fit
                // its parameters.
                System.Reflection.MethodInfo findMI = MI1.FirstOrDefault(p => p.Name == methodName);
                if (findMI == null) return;

                findMI.Invoke(null, par);
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }

        private IValueProvider CreateTableKey(System.Data.DataTable table)
        {
            // The key pairs a name field with a type field, both read from the same settings
            // table.
            string[] fields = new string[] { GetTableNameField(table), GetTableTypeField(table) };
            return ReportLookup.Create(fields);
        }

        /// <summary>
        /// When row 12, upper-cased, equals the marker, returns the trimmed value of row 0;
        /// otherwise it returns a default. A null table gives the default, and a table with too few
        /// rows gives "".
        /// </summary>
        private string GetTableNameField(System.Data.DataTable table)
        {
            try
            {
                if (table != null && table.Rows[12][StringResources.GetString(5987)].ToString().ToUpper().Equals(StringResources.GetString(6002)))
                    return table.Rows[0][StringResources.GetString(5987)].ToString().Trim();

                return StringResources.GetString(7779);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Works like GetTableNameField but reads row 4 and falls back to its own default.
        /// </summary>
        private string GetTableTypeField(System.Data.DataTable table)
        {
            try
            {
                if (table != null && table.Rows[12][StringResources.GetString(5987)].ToString().ToUpper().Equals(StringResources.GetString(6002)))
                    return table.Rows[4][StringResources.GetString(5987)].ToString().Trim();

                return StringResources.GetString(7842);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
