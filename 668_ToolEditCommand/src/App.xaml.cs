/*
 * Application startup picks a mode from the command-line argument count. With no arguments it
 * shows a browse dialog. With two arguments it treats the first as a SQL Server connection string
 * and opens a MainView with both. Any other count shuts the app down. The static helpers read a
 * whole file into bytes, hash it as lowercase MD5 hex, and overwrite a local file with the bytes
 * stored in the dmfile table for a given path and file name; FrmEditMessage uses the first two to
 * upload an edited file to that same table.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
namespace ToolEditCommand
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string messagePath = string.Empty;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Count() == 0)
            {
                FrmBrowse frm = new FrmBrowse();
                frm.ShowDialog();
            }
            else if (e.Args.Count() == 2)
            {
                try
                {
                    string txtConnect = e.Args[0];
                    // The connection is opened only to check the string and to read the database
                    // name for the title, so a bad string fails here and is shown in the message
                    // box before MainView is built.
                    SqlConnection cnn = new SqlConnection(txtConnect);
                    cnn.Open();

                    MainView _MainWindow = new MainView(e.Args[0],e.Args[1]);
                    _MainWindow.Title = "Fast Book 11 .NET: Database " + cnn.Database;
                    _MainWindow.Show();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // For example, one argument or three arguments end the application without showing
                // any window.
                Current.Shutdown();
            }
        }
        /// <summary>
        /// Loads the whole file in one read; on any failure it shows the error and returns null
        /// instead of throwing.
        /// </summary>
        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] buffer = null;

            try
            {
                FileStream fs = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                buffer = br.ReadBytes((Int32)fs.Length);
                br.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return buffer;
        }
        /// <summary>
        /// Unlike ReadBinFileToBytes this has no catch, so a missing or locked file throws to the
        /// caller.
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

                // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so the 16-byte
                // digest yields a 32-character string.
                sb.Append(retVal[i].ToString("x2"));

            }

            return sb.ToString();
        }
        public static void SynchroFile(string sPath, string sFileName, string M_Connect_String)
        {
            try
            {
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand("select file_contain from dmfile where path = @path and file_name = @file_name", cnn);

                    cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = sPath;
                    cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = sFileName;

                    // Ensures the target folder exists, resolved against the current directory;
                    // this does nothing when the folder is already there.
                    System.IO.Directory.CreateDirectory(new System.IO.DirectoryInfo(sPath).FullName);
                    // Resetting the attributes clears a read-only flag so the FileMode.Create open
                    // below can overwrite the file.
                    if (System.IO.File.Exists(String.Format(@"{0}\{1}", sPath, sFileName)))
                        System.IO.File.SetAttributes(String.Format(@"{0}\{1}", sPath, sFileName), FileAttributes.Normal);

                    // ExecuteScalar returns null when no row matches; the local file is then left
                    // untouched and the catch reports it as a replace error.
                    byte[] buffer = (byte[])cmd.ExecuteScalar();
                    if (buffer == null)
                        throw new InvalidOperationException(String.Format("No stored file for {0}\\{1}", sPath, sFileName));
                    // FileMode.Create truncates an existing file, so the stored bytes fully
                    // replace the local content.
                    System.IO.FileStream fStream = new System.IO.FileStream(String.Format(@"{0}\{1}", sPath, sFileName), System.IO.FileMode.Create, FileAccess.ReadWrite);
                    fStream.Write(buffer, 0, buffer.Length);
                    fStream.Close();
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(String.Format("Replace File error : {0}", ex.Message));
            }
        }
    }
}
