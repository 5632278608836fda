using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace ManageFile
{
    /// <summary>
    /// Adds files to dmfile under one path. Written for this build from FrmMain, its caller: the
    /// main window reads isOk, tbCopy (the rows inserted, whose paths it adds to the folder tree)
    /// and AddRow (the App.tbFile row it then selects in the grid). A file whose path and name are
    /// already in dmfile gets its new hash and contents, as UpdateNew's Ult.UpdateFile does; any
    /// other file is inserted with the start_up, is_zip and is_obfuscator flags ticked here (kept
    /// in the registry values App creates for them) and the description. App.tbFile is kept in
    /// step, so the grid shows the files at once.
    /// </summary>
    public partial class FrmAddNew : Window
    {
        public bool isOk = false;
        public DataTable tbCopy = App.tbFile.Clone();
        public DataRow AddRow = null;

        public FrmAddNew() : this(".") { }

        public FrmAddNew(string path) : this(path, new string[0]) { }

        public FrmAddNew(string path, string[] files)
        {
            InitializeComponent();
            txtPath.Text = path;
            // Only files are taken; a dropped folder is not walked.
            foreach (string file in files)
                if (File.Exists(file)) lstFile.Items.Add(file);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetRegistryOptions();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void GetRegistryOptions()
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (regkey != null)
            {
                ckStartUp.IsChecked = Convert.ToString(regkey.GetValue("start_up")) == "1";
                ckZip.IsChecked = Convert.ToString(regkey.GetValue("is_zip")) == "1";
                ckObfuscator.IsChecked = Convert.ToString(regkey.GetValue("is_obfuscator")) == "1";
                regkey.Close();
            }
        }

        private void SetRegistryOptions()
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (regkey == null)
            {
                regkey = Registry.CurrentUser.CreateSubKey("Software\\Fast\\ManageFile", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (regkey == null) return;
            }
            regkey.SetValue("start_up", ckStartUp.IsChecked == true ? "1" : "0", RegistryValueKind.String);
            regkey.SetValue("is_zip", ckZip.IsChecked == true ? "1" : "0", RegistryValueKind.String);
            regkey.SetValue("is_obfuscator", ckObfuscator.IsChecked == true ? "1" : "0", RegistryValueKind.String);
            regkey.Close();
        }

        private void btnDlg_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == true)
            {
                foreach (string file in dlg.FileNames)
                    if (!lstFile.Items.Contains(file)) lstFile.Items.Add(file);
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            SetRegistryOptions();
            // An empty path is stored as ".", the root, as Ult.UpdateFile stores it.
            string path = txtPath.Text.Trim();
            if (path == "") path = ".";
            int start_up = ckStartUp.IsChecked == true ? 1 : 0;
            int is_zip = ckZip.IsChecked == true ? 1 : 0;
            int is_obfuscator = ckObfuscator.IsChecked == true ? 1 : 0;

            using (SqlConnection conn = new SqlConnection(App.M_Connect_String))
            {
                try
                {
                    conn.Open();
                    foreach (string fileName in lstFile.Items)
                    {
                        // A file that fails is reported and the rest are still added.
                        try
                        {
                            bool inserted;
                            AddRow = SaveFile(conn, path, fileName, start_up, is_zip, is_obfuscator, txtDescript.Text.Trim(), out inserted);
                            if (inserted) tbCopy.Rows.Add(AddRow.ItemArray);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(fileName + "\n" + ex.Message);
                        }
                    }
                    isOk = true;
                }
                catch (Exception ex)
                {
                    // Without a connection nothing was added and the window stays open.
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// Writes one local file to dmfile under path: the row with that path and name gets the
        /// file's hash, contents, time and host; with no such row a new one is inserted with the
        /// flags and description given. The App.tbFile row is updated or added to match (its
        /// file_contain stays empty, as FrmMain loads it) and returned; inserted tells which.
        /// </summary>
        internal static DataRow SaveFile(SqlConnection conn, string path, string fileName, int start_up, int is_zip, int is_obfuscator, string descript, out bool inserted)
        {
            string file_name = Path.GetFileName(fileName);
            string hash_code = App.GetMD5HashFromFile(fileName);
            byte[] file_contain = App.ReadBinFileToBytes(fileName);
            if (file_contain == null) throw new IOException("Cannot read " + fileName);
            DateTime date_time = DateTime.Now;

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandTimeout = 6000;
            cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
            cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = file_name;
            cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
            cmd.Parameters.Add("@file_contain", SqlDbType.Image).Value = file_contain;
            cmd.Parameters.Add("@date_time", SqlDbType.SmallDateTime).Value = date_time;
            cmd.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
            cmd.CommandText = "UPDATE [dmfile] SET [hash_code] = @hash_code,[file_contain] = @file_contain,[date_time] = @date_time,[host] = @host WHERE path = @path AND file_name = @file_name;";
            inserted = cmd.ExecuteNonQuery() == 0;
            object id = DBNull.Value;
            if (inserted)
            {
                cmd.CommandText = "INSERT INTO [dmfile]([start_up],[path],[file_name],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host],[descript]) " +
                    "VALUES(@start_up,@path,@file_name,@hash_code,@file_contain,@is_zip,@is_obfuscator,@date_time,@host,@descript); SELECT SCOPE_IDENTITY();";
                cmd.Parameters.Add("@start_up", SqlDbType.Int).Value = start_up;
                cmd.Parameters.Add("@is_zip", SqlDbType.Int).Value = is_zip;
                cmd.Parameters.Add("@is_obfuscator", SqlDbType.Int).Value = is_obfuscator;
                cmd.Parameters.Add("@descript", SqlDbType.NVarChar).Value = descript;
                id = cmd.ExecuteScalar() ?? DBNull.Value;
            }

            DataRow row;
            DataRow[] rows = App.tbFile.Select("path = '" + path.Replace("'", "''") + "' AND file_name = '" + file_name.Replace("'", "''") + "'");
            if (rows.Length > 0)
            {
                row = rows[0];
            }
            else
            {
                row = App.tbFile.NewRow();
                row["id"] = id;
                row["start_up"] = start_up;
                row["path"] = path;
                row["file_name"] = file_name;
                row["is_zip"] = is_zip;
                row["is_obfuscator"] = is_obfuscator;
                row["descript"] = descript;
                App.tbFile.Rows.Add(row);
            }
            row["hash_code"] = hash_code;
            row["date_time"] = date_time;
            row["host"] = Environment.MachineName;
            return row;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
