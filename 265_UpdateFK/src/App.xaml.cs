/*
 * Reads a SQL Server connection string from the first command-line argument and, when the sysvar
 * row M_PRODUCT holds "FK", updates that database from folders beside the executable. The steps
 * run in a fixed order: .sql scripts under Script0, then every file under File, then .sql scripts
 * under Script. Files under File\Report go to rows of dmbc and all other files go to dmfile. Every
 * step uses the one static connection opened at startup. An error in one file is shown in a
 * message box and the run moves on to the next file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Data;
using System.Security.Cryptography;

namespace UpdateFK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the first command-line argument. When it is empty, the app does no database work
        /// and shuts down at once.
        /// </summary>
        private static string _connectionString = "";
        /// <summary>
        /// Shared by UpdateScript, UpdateFile and UpdateReport, which never open it themselves.
        /// Application_Startup opens it before those methods run and closes it after the last one.
        /// </summary>
        private static SqlConnection conn;

        /// <summary>
        /// Every path through this handler ends in Shutdown, so no window stays open. An exception
        /// from Open or from the sysvar query is not caught here.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            _connectionString = e.Args.Count() > 0 ? e.Args[0].ToString() : "";
            if (string.IsNullOrEmpty(_connectionString) == false)
            {
                conn = new System.Data.SqlClient.SqlConnection();
                conn.ConnectionString = _connectionString;

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "SELECT value FROM sysvar WHERE name LIKE 'M_PRODUCT'";
                cmd.Connection = conn;
                conn.Open();
                object result = cmd.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, and then nothing is updated.
                if (result != null)
                {
                    string product=result.ToString();
                    // string.Equals is an ordinal, case-sensitive comparison, so a value such as
                    // "fk" does not match.
                    if (product.Equals("FK"))
                    {
                        // Script0, File and Script are all resolved under the executable's own
                        // folder.
                        string startup_path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        // Script0 runs before the uploads and Script runs after them, so later
                        // scripts can rely on the rows that Upload writes.
                        Execute(startup_path, "Script0");
                        Upload(startup_path);
                        Execute(startup_path, "Script");
                    }
                }
                conn.Close();
            }
            App.Current.Shutdown();
        }
        /// <summary>
        /// Runs each .sql file found recursively under _appPath\path, one file at a time. A missing
        /// folder is skipped without notice.
        /// </summary>
        private void Execute(string _appPath, string path)
        {
            string strLogicFremwork = _appPath + @"\" + path; ;
            if (Directory.Exists(strLogicFremwork))
            {
                DirectoryInfo info = new DirectoryInfo(strLogicFremwork);
                FileInfo[] infos = info.GetFiles("*.sql", SearchOption.AllDirectories);
                for (int i = 0; i < infos.Length; i++)
                {
                    FileInfo item = infos[i];
                    UpdateScript(_appPath, item.FullName);
                }
            }
        }

        private void Upload(string _path)
        {
            string strLogicFremwork = _path + @"\File";
            string strReport = _path + @"\File\Report";

            if (Directory.Exists(strLogicFremwork))
            {
                DirectoryInfo info = new DirectoryInfo(strLogicFremwork);
                FileInfo[] infos = info.GetFiles("*", SearchOption.AllDirectories);
                for (int i = 0; i < infos.Length; i++)
                {
                    FileInfo item = infos[i];
                    string path = item.DirectoryName;
                    // Reduces the file's folder to its part below File. For example,
                    // C:\App\File\bin\x.dll gives "\bin", and UpdateFile stores ".\bin". A file
                    // placed directly in File gives "", which is stored as ".".
                    path = path.Replace(strLogicFremwork, "");

                    // ToUpper makes the test case-insensitive. StartsWith also sends any folder
                    // whose name begins with REPORT, such as \Reports, to UpdateReport.
                    if (path.ToUpper().StartsWith(@"\REPORT"))
                        UpdateReport(item.FullName.Replace(strLogicFremwork, "."), item.FullName);
                    else
                        UpdateFile(_path, "." + path, item.FullName);

                }
            }
        }
        /// <summary>
        /// Splits a script into batches at GO lines and runs each batch with no transaction around
        /// them. The first failing batch ends that file, batches already run stay applied, and the
        /// message names the file.
        /// </summary>
        private void UpdateScript(string _appPath, string path)
        {
            try
            {
                string data = System.IO.File.ReadAllText(path);
                // A separator only counts when GO follows a line break and is all upper or all
                // lower case, so "Go" does not split. RemoveEmptyEntries drops empty pieces
                // between separators.
                string[] dataGo = data.Split(new string[] { "\r\nGO", "\nGO\r\n", "\nGO\n", "\r\ngo", "\ngo\r\n", "\ngo\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in dataGo)
                {
                    SqlCommand cmd = new SqlCommand(item, conn);
                    // CommandTimeout is in seconds, so 6000 allows 100 minutes per batch.
                    cmd.CommandTimeout = 6000;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(path + ": " + ex.Message);
            }

        }
        /// <summary>
        /// Writes a file into dmfile, keyed by its relative folder (such as ".\bin") and its bare
        /// file name. It stores the file's bytes, its MD5 hex string, the current time and the
        /// machine name.
        /// </summary>
        private void UpdateFile(string _appPath, string path, string file_name)
        {
            string justName = file_name.Replace(_appPath, @".\");
            try
            {
                string hash_code = GetMD5HashFromFile(file_name);
                byte[] file_contain = ReadBinFileToBytes(file_name);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandTimeout = 6000;
                cmd.Connection = conn;
                cmd.CommandText = "SELECT Count(1) FROM dmfile WHERE path = @path AND file_name = @file_name;";
                cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
                cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(file_name);
                int count = Convert.ToInt16(cmd.ExecuteScalar());
                if (count > 0)
                {
                    SqlCommand cmd1 = new SqlCommand();
                    cmd1.Connection = conn;
                    cmd1.CommandTimeout = 6000;

                    cmd1.CommandText = "UPDATE [dmfile] SET [hash_code] = @hash_code,[file_contain] = @file_contain,[date_time] = @date_time,[host] = @host WHERE path = @path AND file_name = @file_name;";
                    cmd1.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
                    cmd1.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(file_name);
                    cmd1.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                    cmd1.Parameters.Add("@file_contain", SqlDbType.Image).Value = file_contain;
                    // SmallDateTime keeps only minute precision, so seconds are rounded.
                    cmd1.Parameters.Add("@date_time", SqlDbType.SmallDateTime).Value = DateTime.Now;
                    cmd1.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
                    cmd1.ExecuteNonQuery();
                }
                else
                {
                    SqlCommand cmd1 = new SqlCommand();
                    cmd1.Connection = conn;
                    cmd1.CommandTimeout = 6000;

                    cmd1.CommandText = "INSERT INTO [dmfile]([start_up],[path],[file_name],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host]) VALUES(@start_up,@path,@file_name,@hash_code,@file_contain,@is_zip,@is_obfuscator,@date_time,@host)";
                    cmd1.Parameters.Add("@start_up", SqlDbType.Int).Value = 0;
                    cmd1.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
                    cmd1.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(file_name);
                    cmd1.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                    cmd1.Parameters.Add("@file_contain", SqlDbType.Image).Value = file_contain;
                    cmd1.Parameters.Add("@is_zip", SqlDbType.Int).Value = 0;
                    cmd1.Parameters.Add("@is_obfuscator", SqlDbType.Int).Value = 0;
                    cmd1.Parameters.Add("@date_time", SqlDbType.SmallDateTime).Value = DateTime.Now;
                    cmd1.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
                    cmd1.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(file_name + ": " + ex.Message);
            }
        }
        /// <summary>
        /// Only updates dmbc rows that already exist and never inserts. A file whose path lacks
        /// both a recognised mau folder and a recognised lan folder is skipped without notice.
        /// </summary>
        private void UpdateReport(string justName, string file_name)
        {
            try
            {
                string hash_code = GetMD5HashFromFile(file_name);
                byte[] rpt_data = ReadBinFileToBytes(file_name);

                int mau = -1;
                int lan = -1;

                // Checks the whole upper-cased path. For example, ...\Report\NT\E\abc.wxyz gives
                // mau 1 and lan 1. When a path holds both \VND\ and \NT\, the first test wins.
                if (file_name.ToUpper().Contains(@"\VND\")) mau = 0;
                else if (file_name.ToUpper().Contains(@"\NT\")) mau = 1;

                if (file_name.ToUpper().Contains(@"\V\")) lan = 0;
                else if (file_name.ToUpper().Contains(@"\E\")) lan = 1;
                else if (file_name.ToUpper().Contains(@"\B\")) lan = 2;

                if (mau != -1 && lan != -1)
                {
                    string rpt = System.IO.Path.GetFileName(file_name);
                    // Drops the last five characters. For example, "abcde.wxyz" becomes "abcde". A
                    // name shorter than five characters throws ArgumentOutOfRangeException, which
                    // the catch below shows.
                    rpt = rpt.Substring(0, rpt.Length - 5);

                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandTimeout = 6000;
                    cmd.Connection = conn;
                    // LIKE matches @report as a pattern, so % or _ in a file name act as
                    // wildcards. A name with no wildcard matches the equal report value, and zero
                    // matching rows is not an error.
                    cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code, host = @host WHERE report LIKE @report AND mau = @mau AND lan=@lan";
                    cmd.Parameters.Add("@rpt_data", SqlDbType.Image).Value = rpt_data;
                    cmd.Parameters.Add("@hash_code", SqlDbType.VarChar).Value = hash_code;
                    cmd.Parameters.Add("@report", SqlDbType.VarChar).Value = rpt;
                    cmd.Parameters.Add("@mau", SqlDbType.Int).Value = mau;
                    cmd.Parameters.Add("@lan", SqlDbType.Int).Value = lan;
                    cmd.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(file_name + ": " + ex.Message);
            }

        }
        /// <summary>
        /// Returns the 16-byte MD5 of the file's contents as 32 lowercase hex characters.
        /// Exceptions are not caught here and reach the catch blocks of UpdateFile and
        /// UpdateReport.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so 0x0A becomes "0a".
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Reads the whole file into memory. On any failure, it shows the message and returns null
        /// instead of throwing.
        /// </summary>
        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] bytes = null;
            try
            {
                FileStream fs = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                bytes = br.ReadBytes((int)fs.Length);
                br.Close();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

            return bytes;
        }
    }
}
