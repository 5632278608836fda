using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using Microsoft.Win32;

using JalroTra;
using LorlaNor;

namespace SmBackup
{
    /// <summary>
    /// Backup dialog: shows the date of the last backup (MessageText) and the name of the backup
    /// file (FileName), which the user may type or pick. OK backs up into FileName and closes with
    /// DialogResult true only when the backup succeeded; Cancel closes with false.
    /// </summary>
    public partial class SmBackupLoc : Form
    {
        public SmBackupLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Date of the last backup (dd-MM-yyyy); empty when none is recorded.
        /// </summary>
        public string MessageText
        {
            get { return txtMessage.Text; }
            set { txtMessage.Text = value; }
        }

        /// <summary>
        /// Full name of the backup file, as shown and edited in the box.
        /// </summary>
        public string FileName
        {
            get { return txtFileName.Text; }
            set { txtFileName.Text = value; }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (!"V".Equals(DisplayLanguage))
            {
                lblMessage.Text = "Last backup date";
                lblFileName.Text = "Backup file name";
            }
            SysFunc.LoadIcon(this);
            txtFileName.Focus();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            string path = string.IsNullOrEmpty(txtFileName.Text) ? "" : Path.GetDirectoryName(txtFileName.Text);
            if (Directory.Exists(path)) saveFileDialog.InitialDirectory = path;
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "rar";
            saveFileDialog.Filter = "File RAR (*.rar)|*.rar";
            saveFileDialog.FileName = Path.GetFileName(txtFileName.Text);
            // The name changes only when the user confirms; Cancel keeps the typed text.
            if (saveFileDialog.ShowDialog() == true) txtFileName.Text = saveFileDialog.FileName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // As 007_Database's BackupToClien: the backup procedure (the command's store_proc,
            // else 007's Backup_ToolDatabase) returns the backup as one binary value, which
            // SaveAs streams into the chosen file on this machine.
            string proc = StartUp.drCommandInfo["store_proc"].ToString().Trim();
            if (proc == "") proc = "Backup_ToolDatabase";
            try
            {
                using (SqlConnection cn = new SqlConnection(StartUp.GetConnectionString()))
                {
                    cn.Open();
                    SqlCommand comm = new SqlCommand(proc, cn);
                    comm.CommandTimeout = 15000 * 60;
                    comm.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = comm.ExecuteReader())
                        StartUp.SaveAs(reader, FileName.Trim());
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(StartUp.logFile, string.Format("\r\nError on Backup: {0}", ex.Message));
                ExMessageBox.Show(30, StartupBase.SysObj, ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                DialogResult = false;
                return;
            }
            if (StartUp.ShowCompleteMessage)
                ExMessageBox.Show(35, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
