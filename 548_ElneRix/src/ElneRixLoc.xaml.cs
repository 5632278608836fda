/*
 * Filter dialog that collects a date range, a target .rar file name, unit codes and three copy
 * options, then hands a list of CopyInfo jobs to Exec.Copy. On OK the first job carries the whole
 * range and all the chosen options. The remaining jobs are chained chunks, split by day, week or
 * month as the M_COPY_SPLIT_TYPE system variable says, and each one names the next through
 * NextPath. The file box and the SelectedPath property are bound together, the two browse buttons
 * fill the file box and the unit code box, and ShowDialog reports whether a copy ran.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using JalroTra;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.IO;
using SmReport;

namespace ElneRix
{
    /// <summary>
    /// Interaction logic for ElneRixLoc.xaml
    /// </summary>
    public partial class ElneRixLoc : FormFilter
    {
        /// <summary>
        /// Backs SelectedPath; its default is an empty string, so the bound file box starts empty.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty =
            DependencyProperty.Register("SelectedPath", typeof(string), typeof(ElneRixLoc), new UIPropertyMetadata(""));
        

        public ElneRixLoc()
        {
            InitializeComponent();
            // Binds the file box text to SelectedPath on this window; OK still rereads the box
            // directly before using the path.
            txtFileName.SetBinding(TextBox.TextProperty, new Binding("SelectedPath") { Source = this });
            txtNgay_ct1.Focus();
        }

        public string SelectedPath
        {
            get { return (string)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }
        /// <summary>
        /// Set only after Exec.Copy returns, so ShowDialog reports false when the window closes
        /// without a finished copy.
        /// </summary>
        bool bResult = false;
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            SelectedPath = txtFileName.Text.Trim();
            // A blank path stops here with a message and leaves bResult false.
            if (SelectedPath.Length == 0)
            {
                ExMessageBox.Show(130, StartupBase.SysObj, "Chưa chọn tập tin lưu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            DateTime ngay_ct1 = default(DateTime), ngay_ct2 = default(DateTime), tmp = default(DateTime);
            CopyInfo Info = new CopyInfo();
            // Missing or DBNull dates leave the locals at default(DateTime), and those locals
            // drive the splitting below.
            if (M_NGAY_CT1 != null && M_NGAY_CT1!=DBNull.Value) Info.Ngay_ct1 = ngay_ct1 = (DateTime)M_NGAY_CT1;
            if (M_NGAY_CT2 != null && M_NGAY_CT2!=DBNull.Value) Info.Ngay_ct2 = ngay_ct2 = (DateTime)M_NGAY_CT2;
            // Each flag is true only when its box is checked, not when it is unchecked or
            // indeterminate.
            Info.IsCopyDL = chkDL.IsChecked.GetValueOrDefault() && chkDL.IsChecked.HasValue ;
            Info.IsCopyDM = chkDM.IsChecked.GetValueOrDefault() && chkDM.IsChecked.HasValue ;
            Info.IsCopyDK = chkDK.IsChecked.GetValueOrDefault() && chkDK.IsChecked.HasValue;

            Info.FileName = SelectedPath;
            Info.Ma_Dvcs = txtMa_dvcs.Text.Trim();
            Info.Path = "";
            // Job numbers are nine-digit zero-padded strings, so 1 becomes "000000001".
            Info.NextPath = string.Format("{0:000000000}", 1);
            this.Info = Info;
            List<CopyInfo> list = new List<CopyInfo>();
            list.Add(Info);
            
            // The second job is a copy of the first labelled "000000001". With split type "0" the
            // list ends with these two jobs; in the other split types this copy becomes the first
            // chunk.
            Info = Info.Copy();
            Info.Path = string.Format("{0:000000000}", 1);
            list.Add(Info);
            string path = Path.GetDirectoryName(SelectedPath);
            string fileName= Path.GetFileNameWithoutExtension(SelectedPath);
            int cnt = 1;
            string type = StartupBase.SysObj.GetSysVar("M_COPY_SPLIT_TYPE").ToString();
            switch (type)
            {
                case "0":
                    break;

                case "1":       // Copy từng ngày
                    if (Info.Ngay_ct1!=null && Info.Ngay_ct2!=null)
                    {
                        // The first chunk runs from the start day to the next day, capped at the
                        // end. With start D and end D+3, chunk 1 covers D..D+1, then the loop adds
                        // D+2 and D+3 as single-day jobs numbered 2 and 3, each taking the
                        // previous NextPath as its FileName.
                        tmp = ngay_ct1.AddDays(1);
                        if (ngay_ct2 < tmp) tmp = ngay_ct2;
                        Info.Ngay_ct2 = tmp;
                        Info.NextPath = string.Format("{0:000000000}", ++cnt);
                        while (tmp < ngay_ct2)
                        {
                            Info = Info.Copy();
                            // Later chunks drop the DK and DM options and keep IsCopyDL as it was
                            // set.
                            Info.IsCopyDK =  false;
                            Info.IsCopyDM = false;
                                tmp= tmp.AddDays(1);
                            Info.Ngay_ct1 = Info.Ngay_ct2 = tmp;
                            Info.FileName = Info.NextPath;
                            Info.Path = string.Format("{0:000000000}", cnt);
                            Info.NextPath = string.Format("{0:000000000}", ++cnt);
                            list.Add(Info);
                        }
                    }
                    break;

                case "2":    // Copy từng tuần
                    if (Info.Ngay_ct1!=null && Info.Ngay_ct2!=null)
                    {
                        tmp = ngay_ct1.AddDays(1);
                        if (ngay_ct2 < tmp) tmp = ngay_ct2;
                        Info.Ngay_ct2 = tmp;
                        Info.NextPath = string.Format("{0:000000000}", ++cnt);
                        while (tmp < ngay_ct2)
                        {
                            Info = Info.Copy();
                            Info.IsCopyDK = false;
                            Info.IsCopyDM = false;
                            tmp = tmp.AddDays(1);
                            Info.Ngay_ct1 = tmp;
                            // Each weekly chunk after the first starts the day after the previous
                            // end and spans eight days inclusive. Start D and end D+20 give
                            // D..D+1, D+2..D+9, D+10..D+17 and D+18..D+20.
                            tmp= tmp.AddDays(7);
                            if(ngay_ct2< tmp) tmp= ngay_ct2;
                            Info.Ngay_ct2 = tmp;
                            Info.FileName = Info.NextPath;
                            Info.Path = string.Format("{0:000000000}", cnt);
                            Info.NextPath = string.Format("{0:000000000}", ++cnt);
                            list.Add(Info);
                        }
                    }
                    break;

                case "3":    // Copy từng tháng
                    if (Info.Ngay_ct1!=null && Info.Ngay_ct2!=null)
                    {
                        // Month chunks end on the day before the same day of the following month:
                        // a range starting on the 15th gives chunks ending on the 14th, with the
                        // last one capped at the end date.
                        tmp = ngay_ct1.AddMonths(1).AddDays(-1);
                        if (ngay_ct2 < tmp) tmp = ngay_ct2;
                        Info.Ngay_ct2 = tmp;
                        Info.NextPath = string.Format("{0:000000000}", ++cnt);
                        while (tmp < ngay_ct2)
                        {
                            Info = Info.Copy();
                            Info.IsCopyDK = false;
                            Info.IsCopyDM = false;
                            tmp = tmp.AddDays(1);
                            Info.Ngay_ct1 = tmp;
                            tmp = tmp.AddMonths(1).AddDays(-1);
                            if (ngay_ct2 < tmp) tmp = ngay_ct2;
                            Info.Ngay_ct2 = tmp;
                            Info.FileName = Info.NextPath;
                            Info.Path = string.Format("{0:000000000}", cnt);
                            Info.NextPath = string.Format("{0:000000000}", ++cnt);
                            list.Add(Info);
                        }
                    }
                    break;
            }
            Exec.Copy(list);
            bResult = true;
        }

        internal CopyInfo Info
        {
            get;
            private set;
        }

        /// <summary>
        /// Hides the base ShowDialog so callers get bResult; it applies only when called through an
        /// ElneRixLoc reference.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

       

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The working directory moves to the folder of the current path while the dialog is
            // open and is put back afterwards.
            string OldMs = Environment.CurrentDirectory;
            String FileName = txtFileName.Text;
            String InitialName = "";
            if (FileName.Trim() != "")
            {
                FileName = Path.GetDirectoryName(txtFileName.Text);
                if (FileName.Trim() != "" && Directory.Exists(FileName))
                    Environment.CurrentDirectory = FileName;
                InitialName = Path.GetFileName(txtFileName.Text);
            }

            SaveFileDialog fd = new SaveFileDialog();
            fd.FileName = txtFileName.Text;
            fd.InitialDirectory = txtFileName.Text.Trim() != "" ? Path.GetDirectoryName(txtFileName.Text) : "";
            fd.RestoreDirectory = true;
            // Only .rar names are offered; a chosen file replaces the box text, which OK later
            // trims and uses.
            fd.Filter = "Winrar (*.rar)|*.rar";
            if ((bool)fd.ShowDialog())
                txtFileName.Text = fd.FileName;
            Environment.CurrentDirectory = OldMs;
        }

        private void btnOpenDv_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current codes to the picker so they start ticked, then replaces the box
            // with the picker's comma list in code order.
            DvcsHelper helper = new DvcsHelper();
            txtMa_dvcs.Text = helper.GetDvcs(txtMa_dvcs.Text.Trim());           
        }
    }
}
