/*
 * A dialog for picking an archive, extracting it into StartUp.TempPath and reading its Info.xml to
 * prefill the date range, unit and copy flags. When the user confirms, it checks their choices and
 * writes them into StartUp.Info before closing with DialogResult true. The controls ending in 0
 * keep the values read from the archive. The OK handler uses the loaded dates as the outer bounds
 * for the chosen range. LoadInfo replaces StartUp.Info with a fresh CopyInfo, and OK then
 * overwrites its fields one by one. A shared flag keeps the two invoice checkboxes opposite
 * without their handlers triggering each other.
 */
using Microsoft.Win32;
using DalnoLio;
using SmErrorLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SmImData
{
    public partial class SmImDataLoc : Form
    {
        /// <summary>
        /// Binding txtFileName to SelectedPath keeps the property in step with typed text. When
        /// option M_HD_THUE_CK is "0", the editable invoice pair starts disabled, but LoadInfo
        /// later enables or disables it from the archive's own hd_thue value.
        /// </summary>
        public SmImDataLoc()
        {
            InitializeComponent();
            txtFileName.SetBinding(System.Windows.Controls.TextBox.TextProperty,
                new Binding("SelectedPath") { Source = this });
            btnOpen.Focus();
            chkHdAll0.IsEnabled = chkHdCheked0.IsEnabled = false;
            if (StartupBase.SysObj.GetOption("M_HD_THUE_CK").ToString().Trim() == "0")
            {
                chkHdCheked.IsEnabled = chkHdAll.IsEnabled = false; 
            }
        }

        /// <summary>
        /// Dependency property with an empty-string default, used as the binding source of
        /// txtFileName.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty = DependencyProperty.Register(
            "SelectedPath", typeof (string), typeof (SmImDataLoc), new UIPropertyMetadata(""));

        public string SelectedPath
        {
            get { return (string) GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        private bool bResult = false;
        /// <summary>
        /// Set while one invoice checkbox handler changes the other, so the handler raised by that
        /// change returns at once instead of changing the first box back.
        /// </summary>
        private bool flag = false;

        /// <summary>
        /// Checks run in a fixed order: both dates, date order, file path, loaded range, then
        /// workstation id. Each failure shows a message and returns without closing the dialog.
        /// </summary>
        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A date passes only when it is non-null, not DBNull, accepted by the control and not
            // an empty string. A null Value makes the left side true, so ToString is never reached
            // on it.
            if (!((!(txtNgay_ct1.Value is DBNull)) && (txtNgay_ct1.Value != null) && txtNgay_ct1.IsValueValid) ||
                txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(145, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct1.Focus();
                return;
            }


            if (!((!(txtNgay_ct2.Value is DBNull)) && (txtNgay_ct2.Value != null) && txtNgay_ct2.IsValueValid) ||
                txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(150, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct2.Focus();
                return;
            }

            // The casts rely on the checks above; equal start and end dates are allowed.
            if ((DateTime) txtNgay_ct1.Value > (DateTime) txtNgay_ct2.Value)
            {
                ExMessageBox.Show(160, "Chứng từ từ ngày phải nhỏ hơn đến ngày!");
                txtNgay_ct2.Focus();
                return;
            }

            SelectedPath = txtFileName.Text.Trim();
            if (SelectedPath.Length == 0)
            {
                ExMessageBox.Show(165, "Chưa chọn tập tin dữ liệu!");
                return;
            }
            // The chosen range must sit inside the range loaded from Info.xml. For example, with
            // 01/01–31/03 loaded, choosing 15/12–31/01 fails because the start is before 01/01.
            if (txtNgay_ct1.dValue < txtNgay_ct10.dValue || txtNgay_ct2.dValue > txtNgay_ct20.dValue)
            {
                ExMessageBox.Show(150, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct1.Focus();
                return;
            }
           
            // If the local M_WS_ID option cannot be read, the dialog stays open with no message.
            var l_dts = Sql.ExcuteReader(new SqlCommand("SELECT Value FROM Options WHERE Name = 'M_WS_ID'"));
            if (l_dts == null || l_dts.Tables.Count == 0 || l_dts.Tables[0].Rows.Count == 0)
                return;
            var ws_id = l_dts.Tables[0].Rows[0][0].ToString().Trim();
            // The archive's Ws_id may list several ids separated by ';'. With "A;B" loaded and a
            // local id of "B", the user must answer Yes (default No) to go on.
            if (StartUp.Info.Ws_id.Split(';').Any(x => x == ws_id))
                if (ExMessageBox.Show(1,
                        String.Format("Số liệu sao chép ra và số liệu sao chép vào trùng Ws id là: [{0}]",
                            ws_id),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No)
                    return;
            // FileName and Ws_id set by LoadInfo are kept; only the fields below are overwritten
            // from the controls.
            StartUp.Info.Ngay_ct1 = txtNgay_ct1.dValue;
            StartUp.Info.Ngay_ct2 = txtNgay_ct2.dValue;
            StartUp.Info.Ma_Dvcs = txtDvcs.Text;
            StartUp.Info.IsCopyDK = chkDK.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyDL = chkDL.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyDM = chkDM.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyTSCD = chkTSCD1.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyCCDC = chkCCDC1.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyGTSX = chkGTSX1.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyBTTD = chkBTTD1.IsChecked.GetValueOrDefault();
            StartUp.Info.IsCopyBTHTTD = chkBTHTTD1.IsChecked.GetValueOrDefault();
            // Hd_thue depends only on chkHdAll here, whatever value the archive held.
            if (chkHdAll.IsChecked.GetValueOrDefault())
                StartUp.Info.Hd_thue = "1";
            else
                StartUp.Info.Hd_thue = "0";
            DialogResult = true;
        }

        /// <summary>
        /// The current directory is switched to the folder of the typed path so the dialog opens
        /// there, and it is restored after the dialog closes.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            string curDir = Environment.CurrentDirectory;
            string fileName = txtFileName.Text;
            string initialFile = "";
            if (fileName.Trim() != "")
            {
                fileName = Path.GetDirectoryName(txtFileName.Text);
                if (fileName.Trim() != "" && Directory.Exists(fileName))
                    Environment.CurrentDirectory = fileName;
                initialFile = Path.GetFileName(txtFileName.Text);
            }
            var dialog = new OpenFileDialog
                             {
                                 FileName = initialFile,
                                 Filter = "Winrar (*.rar)|*.rar",
                             };
            // Cancelling keeps the existing text, and SelectedPath is still refreshed from it.
            if (dialog.ShowDialog().GetValueOrDefault()) txtFileName.Text = dialog.FileName;
            SelectedPath = txtFileName.Text.Trim();
            Environment.CurrentDirectory = curDir;
            // An empty path skips the message. Extract then returns at once, and LoadInfo reads
            // whatever Info.xml is already in TempPath.
            if (SelectedPath != "" && !File.Exists(SelectedPath))
            {
                ExMessageBox.Show(175, String.Format("Tập tin [{0}] không tồn tại!", SelectedPath), MessageBoxButton.OK,
                                 MessageBoxImage.Asterisk);
                return;
            }
            Extract(SelectedPath);
            LoadInfo(StartUp.TempPath + "\\Info.xml");
        }
        /// <summary>
        /// Runs 7Z.exe from the startup path with the x command, -y and -r switches and output set
        /// to TempPath, creating that folder if needed. It blocks until the process exits, so
        /// Info.xml exists before LoadInfo reads it.
        /// </summary>
        public static void Extract(string inFile)
        {
            if (!File.Exists(inFile)) return;
            if (!Directory.Exists(StartUp.TempPath))
                Directory.CreateDirectory(StartUp.TempPath);
            System.Diagnostics.Debug.WriteLine(StartUp.TempPath);
            var arguments = string.Format("x \"{0}\" -y -r -o\"{1}\"",
                                    inFile, StartUp.TempPath);
            System.Diagnostics.Debug.WriteLine(StartupBase.SysObj.M_StartUp_Path + "7Z.exe " + arguments);
            var ps = System.Diagnostics.Process.Start(StartupBase.SysObj.M_StartUp_Path + "7Z.exe", arguments);
            ps.WaitForExit();
        }
        /// <summary>
        /// Reads only the first row of the XML into a new CopyInfo and into both the editable
        /// controls and their 0 copies. A missing column or a failed cast is logged and
        /// StartUp.Info is left unchanged, while controls set before the failure keep their new
        /// values.
        /// </summary>
        void LoadInfo(string fileName)
        {
            if (!File.Exists(fileName)) return;
            var dt = new DataTable();
            try
            {
                dt.ReadXml(fileName);
                if (dt.Rows.Count == 0)
                    return;
                var rs = new CopyInfo();
                rs.FileName = SelectedPath;
                txtNgay_ct10.Value = txtNgay_ct1.Value = rs.Ngay_ct1 = (DateTime)dt.Rows[0]["ngay_ct1"];
                txtNgay_ct20.Value = txtNgay_ct2.Value = rs.Ngay_ct2 = (DateTime)dt.Rows[0]["ngay_ct2"]; 
                txtDvcs.Text = txtDvcs0.Text = rs.Ma_Dvcs = dt.Rows[0]["ma_dvcs"].ToString();
                chkDK.IsChecked = chkDK0.IsChecked = rs.IsCopyDK = (bool) dt.Rows[0]["dk"];
                chkDL.IsChecked = chkDL0.IsChecked = rs.IsCopyDL = (bool) dt.Rows[0]["dl"];
                chkDM.IsChecked = chkDM0.IsChecked = rs.IsCopyDM = (bool)dt.Rows[0]["dm"];
                chkTSCD1.IsChecked = chkTSCD0.IsChecked = rs.IsCopyTSCD = (bool)dt.Rows[0]["tscd"];
                chkCCDC1.IsChecked = chkCCDC0.IsChecked = rs.IsCopyCCDC = (bool)dt.Rows[0]["ccdc"];
                chkGTSX1.IsChecked = chkGTSX0.IsChecked = rs.IsCopyGTSX = (bool)dt.Rows[0]["gtsx"];
                chkBTTD1.IsChecked = chkBTTD0.IsChecked = rs.IsCopyBTTD = (bool)dt.Rows[0]["bttd"];
                chkBTHTTD1.IsChecked = chkBTHTTD0.IsChecked = rs.IsCopyBTHTTD = (bool)dt.Rows[0]["bthttd"];
                rs.Ws_id = dt.Rows[0]["Ws_id"].ToString().Trim();
                rs.Hd_thue = dt.Rows[0]["hd_thue"].ToString().Trim();
                txtNgay_ct1.IsEnabled = true;
                txtNgay_ct2.IsEnabled = true;
                // The read-only pair mirrors the archive: "1" checks chkHdAll0 and any other value
                // checks chkHdCheked0.
                chkHdCheked0.IsChecked = dt.Rows[0]["hd_thue"].ToString().Trim() == "1" ? false : true;
                chkHdAll0.IsChecked = dt.Rows[0]["hd_thue"].ToString().Trim() == "1" ? true : false;
                chkHdAll.IsChecked = chkHdAll0.IsChecked;
                // The editable invoice pair can be changed only when the archive's hd_thue is "1".
                if (rs.Hd_thue != "1")
                {
                    chkHdCheked.IsEnabled = false;
                    chkHdAll.IsEnabled = false;
                }
                else
                {
                    chkHdCheked.IsEnabled = true;
                    chkHdAll.IsEnabled = true;
                }
                
                // Assigned last, so only a fully read row replaces StartUp.Info.
                StartUp.Info = rs;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// chkHdCheked and chkHdAll act as a pair: checking one unchecks the other, and unchecking
        /// one checks the other.
        /// </summary>
        private void chkHdCheked_Checked(object sender, RoutedEventArgs e)
        {
            if (flag) return;
            flag = true;
            chkHdAll.IsChecked = false;
            flag = false;
        }

        private void chkHdCheked_Unchecked(object sender, RoutedEventArgs e)
        {
            if (flag) return;
            flag = true;
            chkHdAll.IsChecked = true;
            flag = false;
        }

        private void chkHdAll_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early if chkHdCheked has not yet been created when this handler fires.
            if (chkHdCheked == null) return;
            if (flag) return;
            flag = true;
            chkHdCheked.IsChecked = false;
            flag = false;
        }

        private void chkHdAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkHdCheked == null) return;
            if (flag) return;
            flag = true;
            chkHdCheked.IsChecked = true;
            flag = false;
        }
    }
    /// <summary>
    /// Holds the settings read from Info.xml and the choices from the dialog, shared through
    /// StartUp.Info.
    /// </summary>
    public class CopyInfo
    {
        public DateTime Ngay_ct1 { get; set; }
        public DateTime Ngay_ct2 { get; set; }
        public string FileName { get; set; }
        public bool IsCopyDL { get; set; }
        public bool IsCopyDM { get; set; }
        public bool IsCopyDK { get; set; }
        public bool IsCopyTSCD { get; set; }
        public bool IsCopyCCDC { get; set; }
        public bool IsCopyGTSX { get; set; }
        public bool IsCopyBTTD { get; set; }
        public bool IsCopyBTHTTD { get; set; }
        public string Hd_thue { get; set; }
        public string Ma_Dvcs { get; set; }
        public string Ws_id { get; set; }
    }
}
