/*
 * Dialog that collects the copy settings: date range, unit codes, data categories, tax-invoice
 * mode and the target .rar file. On OK it checks the path, creates the folder if needed, and
 * writes the chosen dates back to system variables. It then stores a CopyInfo in StartUp.Info and
 * closes with DialogResult true, which StartUp reads to decide whether MainWin opens. SelectedPath
 * is bound to the file-name box and prefilled by StartUp before the dialog is shown. The two
 * tax-invoice check boxes drive each other through a shared reentry flag.
 */
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace WellaRel {
    /// <summary>
    /// Interaction logic for WellaRelLoc.xaml
    /// </summary>
    public partial class WellaRelLoc : Form {

        #region -----Organize columns

        /// <summary>
        /// Dependency property with default "", so the binding and OnOk's length check never see
        /// null before StartUp assigns a path.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty =
            DependencyProperty.Register("SelectedPath",
            typeof(string), typeof(WellaRelLoc),
            new UIPropertyMetadata(""));

        public string SelectedPath
        {
            get { return (string)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        #endregion

        public WellaRelLoc() {
            InitializeComponent();
            if (StartupBase.M_LAN == "V")
                lblWs_id_sc.Text = StartUp.TEN_WS_ID_COPY + ": " + StartUp.Ws_Id;
            else
                lblWs_id_sc.Text = StartUp.TEN_WS_ID_COPY2 + ": " + StartUp.Ws_Id;

            // Binds to this dialog's own SelectedPath. OnOk copies txtFileName.Text back
            // explicitly, so it does not rely on when the binding pushes its value.
            txtFileName.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding() { Source = this, Path = new PropertyPath("SelectedPath") });

            txtNgay_ct1.Focus();

            // With the option at "0" neither box can be changed, but OnOk still reads chkHdAll's
            // current state.
            if (StartupBase.SysObj.GetOption("M_HD_THUE_CK").ToString().Trim()=="0")
            {
                chkHdAll.IsEnabled = false;
                chkHdCheked.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns false when the folder cannot be made. A bare file name gives an empty directory,
        /// and CreateDirectory("") throws, so such a path is rejected.
        /// </summary>
        private bool CheckOutputPath(string outFile) {
            try {
                string p = System.IO.Path.GetDirectoryName(outFile);
                if (!Directory.Exists(p))
                    Directory.CreateDirectory(p);
            }
            catch (Exception) {
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            
            SelectedPath = txtFileName.Text.Trim();
            if (SelectedPath.Length == 0){
                ExMessageBox.Show(130, "Chưa chọn tập tin lưu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (!CheckOutputPath(SelectedPath)){
                ExMessageBox.Show(1234, "Tệp lưu dữ liệu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var info = new CopyInfo();
            // An empty editor leaves the CopyInfo date as constructed, and that value is still
            // written to the system variable below.
            if (txtNgay_ct1.Value != null && txtNgay_ct1.Value != DBNull.Value)
                info.Ngay_ct1 = txtNgay_ct1.dValue;
            if (txtNgay_ct2.Value != null && txtNgay_ct2.Value != DBNull.Value)
                info.Ngay_ct2 = txtNgay_ct2.dValue;

            JalroTra.StartupBase.SysObj.SetSysvar("M_ngay_ct1", info.Ngay_ct1);
            JalroTra.StartupBase.SysObj.SetSysvar("M_ngay_ct2", info.Ngay_ct2);
            info.IsCopyDL = chkDL.IsChecked == true;
            info.IsCopyDM = chkDM.IsChecked == true;
            info.IsCopyDK = chkDK.IsChecked == true;
            info.IsCopyTSCD = chkTSCD.IsChecked == true;
            info.IsCopyCCDC = chkCCDC.IsChecked == true;
            info.IsCopyGTSX = chkGTSX.IsChecked == true;
            info.IsCopyBTTD = chkBTTD.IsChecked == true;
            info.IsCopyBTHTTD = chkBTHTTD.IsChecked == true;
            info.FileName = SelectedPath;
            info.Ma_Dvcs = txtMa_dvcs.Text.Trim();
            // Hd_thue is "1" only when chkHdAll is checked. Every other state gives "0".
            if (chkHdAll.IsChecked == true)
                info.Hd_thue = "1";
            else
                info.Hd_thue = "0";

            StartUp.Info = info;

            DialogResult = true;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e) {
            // The current directory is switched to the existing file's folder for the dialog and
            // put back at the end, whether or not the user picks a file.
            string workingDirectory = Environment.CurrentDirectory;
            string existingPath = txtFileName.Text;
            string existingFileName = "";
            if (existingPath.Trim() != "") {
                existingPath = System.IO.Path.GetDirectoryName(txtFileName.Text);
                if (existingPath.Trim() != "" && Directory.Exists(existingPath))
                    Environment.CurrentDirectory = existingPath;
                existingFileName = System.IO.Path.GetFileName(txtFileName.Text);
            }

            var sf = new SaveFileDialog();
            sf.FileName = existingFileName;
            // An empty box gives an empty existingPath, which does not exist, so the dialog starts
            // on the Desktop.
            if (Directory.Exists(existingPath))
                sf.InitialDirectory = System.IO.Path.GetDirectoryName(txtFileName.Text);
            else
                sf.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            sf.RestoreDirectory = true;
            sf.Filter = "Winrar (*.rar)|*.rar";
            if (sf.ShowDialog() == true)
                txtFileName.Text = sf.FileName;
            Environment.CurrentDirectory = workingDirectory;
        }

        private void btnOpenDv_Click(object sender, RoutedEventArgs e) {
            // Passes the current codes so they appear already tagged. The result replaces the box
            // even when it is empty.
            txtMa_dvcs.Text = new DvcsHelper().GetDvcs(txtMa_dvcs.Text.Trim());
        }
        /// <summary>
        /// Setting the other box's IsChecked fires that box's handler. The flag makes that handler
        /// return at once, so each change just sets the other box to the opposite state instead of
        /// bouncing back.
        /// </summary>
        bool flag = false;
        private void chkHdCheked_Checked(object sender, RoutedEventArgs e) {
            if (flag)
                return;

            flag = true;
            chkHdAll.IsChecked = false;
            flag = false;
        }

        private void chkHdCheked_Unchecked(object sender, RoutedEventArgs e) {
            if (flag)
                return;

            flag = true;
            chkHdAll.IsChecked = true;
            flag = false;
        }

        private void chkHdAll_Checked(object sender, RoutedEventArgs e) {
            if (flag)
                return;

            flag = true;
            chkHdCheked.IsChecked = false;
            flag = false;
        }

        private void chkHdAll_Unchecked(object sender, RoutedEventArgs e) {
            if (flag)
                return;

            flag = true;
            chkHdCheked.IsChecked = true;
            flag = false;
        }
    }
}
