/*
 * Lets the user pick a .rar archive, unpacks it with Exec and reads its Info.xml into a CopyInfo,
 * which also sets the allowed date range. On OK the form checks the dates, the file and the
 * workstation id. It then runs Exec.Copy on the first folder and on every folder chained through
 * NextPath, uploads the data, and runs several stored procedures and StartUp.CalSd11. The chain
 * works through shared state: Info, the _ngay1/_ngay2 bounds and the static Exec.TempPath, which
 * the copy loop repoints at each folder. ShowDialog reports whether this whole sequence finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using JalroTra;
using System.Data.SqlClient;
using Microsoft.Win32;
using LorlaNor;
using Sm;
using System.Data;
using SmReport;
using System.Windows.Markup;
using SmCopyVao.Properties;
namespace SmCopyVao
{
    /// <summary>
    /// Interaction logic for SmCopyVaoLoc.xaml
    /// </summary>
    public partial class SmCopyVaoLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Date range read from Info.xml, which OK enforces. Before any file is loaded both are
        /// DateTime.MinValue, so every filter ending after that is refused.
        /// </summary>
        private DateTime _ngay1, _ngay2;
        public SmCopyVaoLoc()
        {
            InitializeComponent();
            // Info starts empty; LoadInfo fills it once an archive has been chosen.
            this.Info = new CopyInfo();
            // Keeps the text box and SelectedPath in sync, with the form itself as the binding
            // source.
            this.txtFileName.SetBinding(TextBox.TextProperty, new Binding("SelectedPath") { Source = this });
            this.txtNgay_ct1.Focus();

        }

        /// <summary>
        /// Registered as a dependency property so the binding above works; it defaults to an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty
            SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(String),
                typeof(SmCopyVaoLoc), new UIPropertyMetadata(""));

        public String SelectedPath
        {
            get { return (String)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // The checks run in order (start date, end date, their order, the file, the range) and
            // stop at the first failure, focusing the field concerned.
            if (txtNgay_ct1.Value is System.DBNull || txtNgay_ct1.Value == null ||txtNgay_ct1.IsValueValid == false || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(145, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                txtNgay_ct1.Focus();
            }
            else if (txtNgay_ct2.Value is System.DBNull || txtNgay_ct2.Value == null || txtNgay_ct2.IsValueValid == false || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(150, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(160, StartupBase.SysObj, "Chứng từ từ ngày phải nhỏ hơn đến ngày!");
                txtNgay_ct2.Focus();
            }
            else
            {
                // Reads back from the text box so any text typed by hand, not only a dialog pick,
                // is what gets used.
                SelectedPath = txtFileName.Text.Trim();
                if (SelectedPath.Length == 0)
                {
                    ExMessageBox.Show(165, StartupBase.SysObj, "Chưa chọn tập tin dữ liệu!");
                }
                else
                {
                    // The filter must lie inside the range stored in the archive. A start date one
                    // day before _ngay1 is refused here.
                    if(txtNgay_ct1.dValue < _ngay1 || txtNgay_ct2.dValue > _ngay2)
                    {
                        ExMessageBox.Show(150, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                        txtNgay_ct1.Focus();
                        return;
                    }
                        
                    // Reads this database's workstation id. If the option is missing the method
                    // returns without any message.
                    var ds = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT Value FROM Options WHERE Name = 'M_WS_ID'"));
                    if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
                    var ws_id = ds.Tables[0].Rows[0][0].ToString().Trim();
                    // Info.Ws_id can hold several ids separated by ';'. With "A;B" in the archive
                    // and local id "B" the user is asked, and answering No cancels.
                    if (Info.Ws_id.Split(';').Any(x => x == ws_id))
                    {
                        if (ExMessageBox.Show(1, StartupBase.SysObj, string.Format("Số liệu sao chép ra và số liệu sao chép vào trùng Ws id là: [{0}]"
                            , ws_id), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return;
                    }
                    string dir = System.IO.Path.GetDirectoryName(SelectedPath);
                    string tempPath = Exec.TempPath;
                    string nextPath = "";
                    if (!string.IsNullOrEmpty(Info.NextPath))
                        nextPath = System.IO.Path.Combine(tempPath, Info.NextPath);

                    // The folder count under the extraction root sizes the progress bar. For
                    // example, 3 folders give a maximum of 3*600*2+60 = 3660, and UploadData
                    // receives 1800.
                    DirectoryInfo directories = new DirectoryInfo(Exec.TempPath);
                    DirectoryInfo[] folders = directories.GetDirectories();
                    if (folders.Length > 0)
                        Exec.waitChecking.pgValue = folders.Length * 600 * 2 + 60;

                    Exec.waitChecking.Show();
                    try
                    {
                        // tempPath keeps the extraction root so that every chained NextPath is
                        // combined against the root, while Exec.TempPath moves to the folder being
                        // copied.
                        Exec.TempPath = System.IO.Path.Combine(tempPath, Info.Path);
                        Exec.Copy(Info);
                        // Each folder's Info.xml names the next one. The loop stops when NextPath
                        // is empty or that folder does not exist. If an Info.xml is missing, the
                        // fresh Info stays empty with a null NextPath, so the loop ends after that
                        // copy.
                        while (!string.IsNullOrEmpty(nextPath) && Directory.Exists(nextPath))
                        {
                            Info = new CopyInfo();
                            LoadInfo(System.IO.Path.Combine(nextPath, "Info.xml"));
                            Exec.TempPath = nextPath;
                            nextPath = "";
                            if (!string.IsNullOrEmpty(Info.NextPath))
                                nextPath = System.IO.Path.Combine(tempPath, Info.NextPath);
                            Exec.Copy(Info);
                        }

                        // Duplicates are shown and the upload runs only after every chained folder
                        // has been copied.
                        Exec.ShowDuplicateData();
                        Exec.UploadData(folders.Length * 600);
                    }
                    catch (Exception ex)
                    {
                        // On any copy or upload error the form logs the error, closes the wait
                        // window and itself, and leaves _result false.
                        File.AppendAllText(StartUp.logFile, string.Format("\r\nError when Update data{0}", Exec.TempPath));
                        File.AppendAllText(StartUp.logFile, ex.Message);
                        Exec.waitChecking.Close();
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                        Close();
                        return;
                    }

                    // Each of these three steps adds 30 to the progress value. The step count
                    // matches the +60 reserve above only in part, so the bar can pass its maximum.
                    File.AppendAllText(StartUp.logFile, "\r\nResetRowID");
                    StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("EXEC [dbo].[ResetRowId]"));
                    Exec.checkingValue += 30;
                    Exec.waitChecking.Set(Exec.checkingValue);

                    File.AppendAllText(StartUp.logFile, "\r\nUpdate search");
                    StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("EXEC [dbo].[Update_Search_All]"));
                    Exec.checkingValue += 30;
                    Exec.waitChecking.Set(Exec.checkingValue);

                    File.AppendAllText(StartUp.logFile, "\r\nCalsd11");
                    StartUp.CalSd11();
                    Exec.checkingValue += 30;
                    Exec.waitChecking.Set(Exec.checkingValue);
             
                    // Failing to delete the temporary files is only logged and does not stop the
                    // success path.
                    try { 
                        Directory.Delete(tempPath, true);
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(StartUp.logFile, string.Format("\r\nError when delete path {0}", Exec.TempPath));
                        File.AppendAllText(StartUp.logFile, ex.Message);
                    }
                    
                    Exec.waitChecking.Close();
                    ExMessageBox.Show(170, StartupBase.SysObj, "Chương trình đã thực hiện xong!");
                    // This is the only place _result becomes true.
                    _result = true;
                    Close();
                     
                }
            }
        }
        internal CopyInfo Info { get; private set; }
        bool _result = false;
        /// <summary>
        /// Hides the base ShowDialog so callers get _result (true only after a completed copy)
        /// instead of the dialog result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return _result;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The current directory is pointed at the chosen file's folder so the dialog opens
            // there, then restored afterwards.
            var currentDir = Environment.CurrentDirectory;
            string url = txtFileName.Text; string fileName = "";
            if (url.Trim() != "")
            {
                url = System.IO.Path.GetDirectoryName(txtFileName.Text);
                if (url.Trim() != "" && Directory.Exists(url))
                    Environment.CurrentDirectory = url;

                fileName = System.IO.Path.GetFileName(txtFileName.Text);
            }
            var dlg = new Microsoft.Win32.OpenFileDialog() { FileName = fileName, Filter = "Winrar (*.rar)|*.rar" };
            if (dlg.ShowDialog() == true) txtFileName.Text = dlg.FileName;
            SelectedPath = txtFileName.Text.Trim();
            Environment.CurrentDirectory = currentDir;

            // An empty path skips this message. A path to a file that does not exist stops before
            // extraction.
            if (SelectedPath != "" && !File.Exists(SelectedPath))
            {
                ExMessageBox.Show(175, StartupBase.SysObj, String.Format("Tập tin [{0}] không tồn tại!", SelectedPath));
                return;
            }
            Exec.Extract(SelectedPath);
            LoadInfo(Exec.TempPath + @"\Info.xml");

        }

        /// <summary>
        /// Only the first row of the XML table is used. The casts expect ngay_ct1/ngay_ct2 as dates
        /// and dk/dl/dm as booleans; any exception is reported and can leave Info partly filled.
        /// </summary>
        private void LoadInfo(string fileName)
        {
            if (!File.Exists(fileName)) return;
            var table = new System.Data.DataTable();
            try
            {
                table.ReadXml(fileName);
                if (table.Rows.Count == 0) return;
                Info.FileName = SelectedPath;
                // One chained assignment sets the form's default filter date, the allowed bound
                // and Info together.
                M_NGAY_CT1 = _ngay1 = Info.Ngay_ct1 = (DateTime)table.Rows[0]["ngay_ct1"];
                M_NGAY_CT2 = _ngay2 = Info.Ngay_ct2 = (DateTime)table.Rows[0]["ngay_ct2"];
                Info.Ma_Dvcs = this.txtDvcs.Text = table.Rows[0]["ma_dvcs"].ToString();
                Info.IsCopyDK = (bool)table.Rows[0]["dk"];
                Info.IsCopyDL = (bool)table.Rows[0]["dl"];
                Info.IsCopyDM = (bool)table.Rows[0]["dm"];
                Info.Ws_id = table.Rows[0]["Ws_id"].ToString().Trim();

                Info.Path = table.Rows[0]["path"].ToString().Trim();
                Info.NextPath = table.Rows[0]["nextpath"].ToString().Trim();
                // The date fields are enabled only after a successful read.
                txtNgay_ct1.IsEnabled = true;
                txtNgay_ct2.IsEnabled = true;

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
    }
    /// <summary>
    /// One archive folder's header: the date range, the unit, the copy flags, the ';'-separated
    /// workstation ids, this folder (Path) and the next one (NextPath), both relative to the
    /// extraction root.
    /// </summary>
    class CopyInfo
    {
        public DateTime Ngay_ct1 { get; set; }
        public DateTime Ngay_ct2 { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string NextPath { get; set; }
        public bool IsCopyDL { get; set; }
        public bool IsCopyDM { get; set; }
        public bool IsCopyDK { get; set; }
        public string Ma_Dvcs { get; set; }
        public string Ws_id { get; set; }
    }
}
