using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using Infragistics.Windows.DataPresenter;

namespace ManageFile
{
    /// <summary>
    /// Interaction logic for frmGetVersion.xaml
    /// </summary>
    public partial class FrmGetVersion
    {
        /// <summary>
        /// Exactly one mode is set: pathFolder downloads a folder, and arrRecord downloads the
        /// selected grid rows. BtnOk_Click checks pathFolder first.
        /// </summary>
        private string pathFolder = string.Empty;
        private SelectedRecordCollection arrRecord = null;
        public FrmGetVersion(string pathFolder)
        {
            InitializeComponent();
            Title = "Get " + pathFolder;
            this.pathFolder = pathFolder;
        }

        //Grid
        public FrmGetVersion(Infragistics.Windows.DataPresenter.SelectedRecordCollection arrRecord)
        {
            InitializeComponent();
            if (arrRecord.Count == 1)
            {
                Title = "Get " + ((arrRecord[0] as Infragistics.Windows.DataPresenter.DataRecord).Cells["file_name"].Value).ToString();
            }
            else
            {
                Title = "Get Multiple";
            }
            this.arrRecord = arrRecord;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetRegistryOptions();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Relies on startup having created the workingFolder value. A missing value throws here
        /// and is reported by Window_Loaded.
        /// </summary>
        private void GetRegistryOptions()
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (regkey != null)
            {
                txtPath.Text = regkey.GetValue("workingFolder").ToString();
                regkey.Close();
            }
        }

        private void SetRegistryOptions(string workingFolder)
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (regkey == null)
            {
                regkey = Registry.CurrentUser.CreateSubKey("Software\\Fast\\ManageFile", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (regkey == null) return;
            }
            regkey.SetValue("workingFolder", workingFolder, RegistryValueKind.String);
            regkey.Close();
        }

        private void btnDlg_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPath.Text = dlg.SelectedPath;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The folder is saved before downloading, even if the download then fails.
            SetRegistryOptions(txtPath.Text);

            if (!string.IsNullOrEmpty(pathFolder))
            {
                using (SqlConnection conn = new SqlConnection(App.M_Connect_String))
                {
                    try
                    {
                        conn.Open();
                        SqlCommand sc = new SqlCommand();
                        sc.Connection = conn;
                        sc.CommandText = "SELECT * FROM [dmfile] WHERE path LIKE @path";
                        // Recursive appends %, so every path beginning with the folder matches.
                        // Otherwise only rows whose path equals the folder match.
                        if (ckRecursive.IsChecked == true)
                        {
                            sc.Parameters.Add("@path", SqlDbType.NVarChar).Value = pathFolder + "%";
                        }
                        else
                        {
                            sc.Parameters.Add("@path", SqlDbType.NVarChar).Value = pathFolder;
                        }

                        SqlDataAdapter da = new SqlDataAdapter(sc);
                        DataTable tb = new DataTable();
                        da.Fill(tb);
                        if (tb.Rows.Count > 0)
                        {
                            for (int i = 0; i < tb.Rows.Count; i++)
                            {
                                bool isWrite = true;
                                string newpath = txtPath.Text + (txtPath.Text.EndsWith("\\") ? "" : "\\");
                                // Path "." is the root. Any other stored path has its first two
                                // characters dropped. Example: ".\Bin" under "C:\Work" gives the
                                // folder "C:\Work\Bin".
                                newpath += tb.Rows[i]["path"].ToString().Equals(".") ? "" : tb.Rows[i]["path"].ToString().Substring(2, tb.Rows[i]["path"].ToString().Length - 2);
                                string pathFile = newpath + (newpath.EndsWith("\\") ? "" : "\\") + tb.Rows[i]["file_name"].ToString();
                                if (System.IO.File.Exists(pathFile))
                                {
                                    // A local file whose MD5 equals hash_code is skipped. Any
                                    // other file is overwritten, since FileMode.Create truncates
                                    // it.
                                    if (tb.Rows[i]["hash_code"].ToString().Equals(App.GetMD5HashFromFile(pathFile))) isWrite = false;
                                }
                                if (isWrite)
                                {
                                    if (!System.IO.Directory.Exists(newpath))
                                    {
                                        System.IO.Directory.CreateDirectory(newpath);
                                    }
                                    FileStream file = new FileStream(pathFile, FileMode.Create, FileAccess.ReadWrite);
                                    byte[] bytes = (byte[])tb.Rows[i]["file_contain"];
                                    file.Write(bytes, 0, bytes.Length);
                                    file.Close();
                                }
                            }
                            // The window closes only when rows were found and all were written.
                            // With no rows, or after an error, it stays open; no rows gives no
                            // message.
                            Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else if (arrRecord != null)
            {
                using (SqlConnection conn = new SqlConnection(App.M_Connect_String))
                {
                    try
                    {
                        // Runs one query per selected row over a single connection opened on first
                        // use. An error stops the loop, and files already written are kept.
                        for (int j = 0; j < arrRecord.Count; j++)
                        {
                            System.Data.DataRowView drv = (arrRecord[j] as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView;

                            if (conn.State != ConnectionState.Open) conn.Open();    
                            SqlCommand sc = new SqlCommand();
                            sc.Connection = conn;
                            sc.CommandText = "SELECT * FROM [dmfile] WHERE path = @path AND file_name = @file_name";
                            sc.Parameters.Add("@path", SqlDbType.NVarChar).Value = drv["path"].ToString();
                            sc.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = drv["file_name"].ToString();

                            SqlDataAdapter da = new SqlDataAdapter(sc);
                            DataTable tb = new DataTable();
                            da.Fill(tb);
                            // Only a single match is written. Zero or several matches skip the row
                            // silently.
                            if (tb.Rows.Count == 1)
                            {
                                bool isWrite = true;
                                string path = tb.Rows[0]["path"].ToString().Trim();
                                // Drops the leading '.' and any surrounding backslashes before
                                // joining. Example: ".\Bin\" with working folder "C:\Work\" gives
                                // "C:\Work\Bin\<file_name>".
                                if (path != ".") path = path.Substring(1).Trim('\\');
                                path = System.IO.Path.Combine(txtPath.Text.Trim().Trim('\\'), path);
                                path = System.IO.Path.Combine(path, tb.Rows[0]["file_name"].ToString());
                                string newpath = System.IO.Path.GetDirectoryName(path);
                                if (System.IO.File.Exists(path))
                                {
                                    if (tb.Rows[0]["hash_code"].ToString().Equals(App.GetMD5HashFromFile(path))) isWrite = false;
                                }
                                if (isWrite)
                                {
                                    if (!System.IO.Directory.Exists(newpath))
                                    {
                                        System.IO.Directory.CreateDirectory(newpath);
                                    }
                                    FileStream file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                                    byte[] bytes = (byte[])tb.Rows[0]["file_contain"];
                                    file.Write(bytes, 0, bytes.Length);
                                    file.Close();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                // Unlike folder mode, this mode always closes, even after an error.
                Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
