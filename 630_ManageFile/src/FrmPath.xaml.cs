using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ManageFile
{
    /// <summary>
    /// Synchronises one dmfile path with a local folder. Written for this build from FrmMain's
    /// Synchro button, its caller, which opens it with the selected folder's path. The local folder
    /// starts as the working folder (the registry value FrmGetVersion keeps) joined with the path,
    /// as FrmGetVersion maps a path to disk. The grid lists the folder's files with their state
    /// against dmfile: "New" (not in dmfile), "Changed" (another MD5 than hash_code) or "" (the
    /// same). Synchro writes the new and changed files to dmfile through FrmAddNew.SaveFile, the
    /// way UpdateNew's Ult.UpdateFile does, and lists the folder again.
    /// </summary>
    public partial class FrmPath : Window
    {
        private string path = string.Empty;
        private DataTable tbSynchro = new DataTable();

        public FrmPath(string path)
        {
            InitializeComponent();
            this.path = path;
            Title = "Synchro " + path;
            tbSynchro.Columns.Add("file_name", typeof(string));
            tbSynchro.Columns.Add("status", typeof(string));
            tbSynchro.Columns.Add("full_name", typeof(string));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
                if (regkey != null)
                {
                    string folder = Convert.ToString(regkey.GetValue("workingFolder")).Trim().Trim('\\');
                    regkey.Close();
                    // ".\Bin" under "C:\Work" gives "C:\Work\Bin"; "." is the working folder itself.
                    string sub = path.Trim();
                    if (sub != ".") sub = sub.Substring(1).Trim('\\');
                    txtFolder.Text = sub == "." ? folder : System.IO.Path.Combine(folder, sub);
                }
                LoadFiles();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lists the local folder's files (not its subfolders) with their state against the
        /// dmfile rows of this path.
        /// </summary>
        private void LoadFiles()
        {
            tbSynchro.Clear();
            if (Directory.Exists(txtFolder.Text))
            {
                DataTable tb = new DataTable();
                using (SqlConnection conn = new SqlConnection(App.M_Connect_String))
                {
                    conn.Open();
                    SqlCommand sc = new SqlCommand("SELECT file_name, hash_code FROM [dmfile] WHERE path = @path", conn);
                    sc.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
                    new SqlDataAdapter(sc).Fill(tb);
                }
                foreach (string fileName in Directory.GetFiles(txtFolder.Text))
                {
                    string file_name = System.IO.Path.GetFileName(fileName);
                    DataRow r = tb.AsEnumerable().FirstOrDefault(x => x["file_name"].ToString().Trim().Equals(file_name, StringComparison.OrdinalIgnoreCase));
                    string status = "";
                    if (r == null) status = "New";
                    else if (!r["hash_code"].ToString().Trim().Equals(App.GetMD5HashFromFile(fileName))) status = "Changed";
                    tbSynchro.Rows.Add(file_name, status, fileName);
                }
            }
            grFile.DataSource = tbSynchro.DefaultView;
        }

        private void btnDlg_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtFolder.Text = dlg.SelectedPath;
                try
                {
                    LoadFiles();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnSynchro_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(App.M_Connect_String))
                {
                    conn.Open();
                    foreach (DataRow r in tbSynchro.Rows)
                    {
                        if (r["status"].ToString() == "") continue;
                        // A file that fails is reported and the others are still written. New
                        // files get no flags and no description, as Ult.UpdateFile inserts them.
                        try
                        {
                            bool inserted;
                            FrmAddNew.SaveFile(conn, path, r["full_name"].ToString(), 0, 0, 0, "", out inserted);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(r["full_name"].ToString() + "\n" + ex.Message);
                        }
                    }
                }
                LoadFiles();
                System.Windows.MessageBox.Show("Hoàn thành!");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
