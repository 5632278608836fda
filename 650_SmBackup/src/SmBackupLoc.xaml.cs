using System.IO;
using System.Windows;
using Microsoft.Win32;

using JalroTra;
using LorlaNor;

namespace SmBackup
{
    /// <summary>
    /// Backup dialog: shows the date of the last backup (MessageText) and the name of the backup
    /// file (FileName), which the user may type or pick. OK closes with DialogResult true and
    /// FileName as typed; Cancel closes with false.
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
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
