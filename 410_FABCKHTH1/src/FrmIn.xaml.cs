/*
 * Splits the report detail into pages of columns and sends each page to the report control for
 * preview or printing. The caller sets dsPrint before showing the form. V_Xem and V_In first strip
 * helper columns from its tbDetail and move five fixed columns to the front. They then loop, and
 * each pass builds a DataSet holding tbInfo, Table2 and a tbDetail with the fixed columns plus up
 * to four data columns. After each pass the four data columns just used are dropped from the
 * working copy, so the next pass takes the following four.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using SmReport;
using JalroTra;
using System.Data;
using LorlaNor;

namespace FABCKHTH1
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>
        /// V_Xem and V_In remove columns from this tbDetail in place, so the removals stay on the
        /// caller's DataSet; the Contains checks let a second run find them already gone.
        /// </summary>
        public DataSet dsPrint = new DataSet();
        public bool nhom_sc = false;
        /// <summary>
        /// Working copy of tbDetail; it loses four data columns after each page is sent.
        /// </summary>
        DataTable dtTmp;
        DataSet dsTmp;

        public FrmIn()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            // Needs the command row loaded in StartUp.Run, because the report group name is read
            // from its rep_file column.
            GridSearch.ReportGroupName = StartUp.commandInfo["rep_file"].ToString().Trim();

            // Language option "V" takes the caption from GetSysVar, and any other value takes it
            // from GetSysVar2.
            if (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = dsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            V_Xem();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();
        }

        /// <summary>
        /// Page count is ceil((columns − 5) / 4), taken after the helper columns are removed. For
        /// example, 13 columns give soCot 8 and two pages, and 11 columns give soCot 6 and two
        /// pages. With 5 or fewer columns the loop never runs and the form just closes.
        /// </summary>
        public void V_Xem()
        {
            decimal soCot = 0;
            if (dsPrint.Tables["tbDetail"].Columns.Contains("id"))
                dsPrint.Tables["tbDetail"].Columns.Remove("id");

            if (dsPrint.Tables["tbDetail"].Columns.Contains("stt_tmp"))
                dsPrint.Tables["tbDetail"].Columns.Remove("stt_tmp");

            if (dsPrint.Tables["tbDetail"].Columns.Contains("ftag"))
                dsPrint.Tables["tbDetail"].Columns.Remove("ftag");

            if (dsPrint.Tables["tbDetail"].Columns.Contains("loai_ts"))
                dsPrint.Tables["tbDetail"].Columns.Remove("loai_ts");
            soCot = dsPrint.Tables["tbDetail"].Columns.Count - 5;
            int icheckcotp = 0;

            icheckcotp = int.Parse(Math.Ceiling(soCot / 4).ToString());

            // Each named column must exist or SetOrdinal throws. Placing them at positions 0 to 4
            // is what lets the loop treat the first five columns as fixed on every page.
            dtTmp = dsPrint.Tables["tbDetail"].Copy();
            dtTmp.Columns["ftage"].SetOrdinal(0);
            dtTmp.Columns["stt"].SetOrdinal(1);
            dtTmp.Columns["ten_loai"].SetOrdinal(2);
            dtTmp.Columns["ten_loai2"].SetOrdinal(3);
            dtTmp.Columns["T_nv"].SetOrdinal(4);

            while (icheckcotp > 0)
            {
                dsTmp = new DataSet();
                dsTmp.Tables.Add(dsPrint.Tables["tbInfo"].Copy());
                dsTmp.Tables.Add(dsPrint.Tables["Table2"].Copy());
                DataTable tbtmp = new DataTable();

                // A page takes the first nine columns when at least nine remain, otherwise all
                // that are left; for example, the second page of an 11-column table gets seven.
                if (dtTmp.Columns.Count >= 9)
                {
                    for (int ij = 0; ij < 9; ij++)
                    {
                        DataColumn tb = new DataColumn();
                        tb.ColumnName = dtTmp.Columns[ij].ColumnName;
                        tb.DataType = dtTmp.Columns[ij].DataType;
                        tbtmp.Columns.Add(tb);
                    }
                }
                else
                {
                    for (int ij = 0; ij < dtTmp.Columns.Count; ij++)
                    {
                        DataColumn tb = new DataColumn();
                        tb.ColumnName = dtTmp.Columns[ij].ColumnName;
                        tb.DataType = dtTmp.Columns[ij].DataType;
                        tbtmp.Columns.Add(tb);
                    }
                }
                // Merge with Ignore copies every row, but only into the columns tbtmp declares, so
                // data columns beyond this page are left out.
                tbtmp.Merge(dtTmp, true, MissingSchemaAction.Ignore);
                dsTmp.Tables.Add(tbtmp);
                // The report reads the detail under the name tbDetail, here at index 2 after
                // tbInfo and Table2.
                dsTmp.Tables[2].TableName = "tbDetail";
                if (dsTmp.Tables[2].Rows.Count > 0)
                    dsTmp.Tables[2].Rows[0]["stt"] = System.DBNull.Value;
                GridSearch.DSource = dsTmp;
                GridSearch.V_Xem(true);
                if (dtTmp.Columns.Count >= 9)
                {
                    // Removes indexes 8 down to 5, the four data columns just shown; working
                    // downward keeps the lower indexes valid. Fewer than nine columns only occurs
                    // on the last pass, so skipping the removal there loses nothing.
                    for (int ij = 8; ij >= 5; ij--)
                    {
                        dtTmp.Columns.RemoveAt(ij);
                    }
                }
                icheckcotp--;
            }
            this.Close();
        }

        /// <summary>
        /// Rejoins with ';' the entries from index lan_hien × 9 onward. For "a;b;c" with lan_hien 0
        /// it returns "a;b;c". With lan_hien 1 the start 9 is past the end, so it returns "".
        /// </summary>
        private string GetTitleOrDetailReport(string title_report, int lan_hien)
        {
            string result = "";
            string[] lines;
            lines = title_report.Split(';');
            int start = lan_hien * 9;
            for (int i = start; i < lines.Length; i++)
            {
                result = result + lines[i].ToString() + ";";
            }

            // An empty result would otherwise reach Substring with length −1.
            if (result == "")
                return "";
            else
                return result.Substring(0, result.Length - 1);
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            V_In();
        }

        /// <summary>
        /// Uses the same column paging as V_Xem, but each page goes to the control's print call
        /// with argument 1.
        /// </summary>
        public void V_In()
        {
            decimal soCot = 0;
            if (dsPrint.Tables["tbDetail"].Columns.Contains("id"))
                dsPrint.Tables["tbDetail"].Columns.Remove("id");

            if (dsPrint.Tables["tbDetail"].Columns.Contains("stt_tmp"))
                dsPrint.Tables["tbDetail"].Columns.Remove("stt_tmp");

            if (dsPrint.Tables["tbDetail"].Columns.Contains("ftag"))
                dsPrint.Tables["tbDetail"].Columns.Remove("ftag");

            if (dsPrint.Tables["tbDetail"].Columns.Contains("loai_ts"))
                dsPrint.Tables["tbDetail"].Columns.Remove("loai_ts");
            soCot = dsPrint.Tables["tbDetail"].Columns.Count - 5;
            int icheckcotp = 0;

            icheckcotp = int.Parse(Math.Ceiling(soCot / 4).ToString());

            dtTmp = dsPrint.Tables["tbDetail"].Copy();
            dtTmp.Columns["ftage"].SetOrdinal(0);
            dtTmp.Columns["stt"].SetOrdinal(1);
            dtTmp.Columns["ten_loai"].SetOrdinal(2);
            dtTmp.Columns["ten_loai2"].SetOrdinal(3);
            dtTmp.Columns["T_nv"].SetOrdinal(4);

            while (icheckcotp > 0)
            {
                dsTmp = new DataSet();
                dsTmp.Tables.Add(dsPrint.Tables["tbInfo"].Copy());
                dsTmp.Tables.Add(dsPrint.Tables["Table2"].Copy());
                DataTable tbtmp = new DataTable();

                if (dtTmp.Columns.Count >= 9)
                {
                    for (int ij = 0; ij < 9; ij++)
                    {
                        DataColumn tb = new DataColumn();
                        tb.ColumnName = dtTmp.Columns[ij].ColumnName;
                        tb.DataType = dtTmp.Columns[ij].DataType;
                        tbtmp.Columns.Add(tb);
                    }
                }
                else
                {
                    for (int ij = 0; ij < dtTmp.Columns.Count; ij++)
                    {
                        DataColumn tb = new DataColumn();
                        tb.ColumnName = dtTmp.Columns[ij].ColumnName;
                        tb.DataType = dtTmp.Columns[ij].DataType;
                        tbtmp.Columns.Add(tb);
                    }
                }
                tbtmp.Merge(dtTmp, true, MissingSchemaAction.Ignore);
                dsTmp.Tables.Add(tbtmp);
                dsTmp.Tables[2].TableName = "tbDetail";
                if (dsTmp.Tables[2].Rows.Count > 0)
                    dsTmp.Tables[2].Rows[0]["stt"] = System.DBNull.Value;
                GridSearch.DSource = dsTmp;
                GridSearch.V_In((short)1);
                if (dtTmp.Columns.Count >= 9)
                {
                    for (int ij = 8; ij >= 5; ij--)
                    {
                        dtTmp.Columns.RemoveAt(ij);
                    }
                }
                icheckcotp--;
            }
            this.Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The PDF export gets this WPF window's native handle through WindowInteropHelper,
            // along with an empty string.
            IntPtr wHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            this.GridSearch.V_XuatPdf(string.Empty, wHandle);
        }


    }
}
