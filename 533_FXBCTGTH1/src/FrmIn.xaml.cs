/*
 * Shows a view, print or PDF export dialog over the data set the caller puts in dsPrint before
 * showing the form. Row 0 of table 0 holds three semicolon-separated strings: v_title_report,
 * e_title_report and value_detail_report. V_Xem and V_In use GetTitleOrDetailReport to cut these
 * strings into passes, each starting nine fields later than the one before, and hand each pass to
 * GridSearch. The form hides while the passes run and closes after them, so a view or print ends
 * the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using System.Data.SqlClient;
using System.Data;
using SmReport;
using JalroTra;

namespace FXBCTGTH1
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        DataTable dtTmp;
        DataSet dsTmp;
        /// <summary>
        /// The caller replaces this with its own copy before ShowDialog. The passes overwrite row 0
        /// of table 0, so they change only that copy.
        /// </summary>
        public DataSet dsPrint = new DataSet();
        public Boolean nhom_sc = false;


        public FrmIn()
        {
            InitializeComponent();
            BindingSysObj = StartUp.SysObj;
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartUp.SysObj;
            
            GridSearch.ReportGroupName = StartUp.commandInfo["rep_file"].ToString().Trim();

            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is bound here rather than in the constructor because dsPrint is assigned
            // after construction. A double-click on the preview runs the same multi-pass view as
            // the view button.
            GridSearch.DSource = dsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            V_Xem();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();
        }

        public void V_Xem()
        {
            this.Hide();
            string v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            string e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            string value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
            string[] v_title_report_words = v_title_report.Split(';');
            // The pass count comes from the v_title_report field count. For example, 20 fields
            // give 20 / 9 = 2, so passes 0 to 2 are tried; the loop may stop earlier when
            // value_detail_report runs out.
            int lan_in = v_title_report_words.Length / 9;
            for (int lan_hien = 0; lan_hien <= lan_in; lan_hien++)
            {
                // The loop ends as soon as the detail string has no fields from this pass's start
                // index.
                if (GetTitleOrDetailReport(value_detail_report, lan_hien) == "")
                {
                    break;
                }
                // The original strings stay in locals, so each pass slices the full strings and
                // not the previous slice. After the loop, row 0 holds the last pass's values.
                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(v_title_report, lan_hien);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, lan_hien);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value_detail_report, lan_hien);
                GridSearch.DSource = dsPrint;
                GridSearch.V_Xem(true);
            }
            this.Close();
        }

        /// <summary>
        /// Returns the fields of title_report from index lan_hien * 9 through the end, rejoined
        /// with ';'. Example: with 20 fields, lan_hien 1 gives fields 9 to 19. With lan_hien 3 the
        /// start is 27, the loop adds nothing, Substring(0, -1) throws and the catch returns an
        /// empty string, which the callers treat as the end. An empty input splits into one empty
        /// field and also yields an empty string.
        /// </summary>
        private string GetTitleOrDetailReport(string title_report, int lan_hien)
        {
            string new_title_report = "";
            string[] title_report_words = title_report.Split(';');
            int so_bat_dau = lan_hien * 9;
            int so_ket_thuc = title_report_words.Length;
            try
            {
                for (int i = so_bat_dau; i < so_ket_thuc; i++)
                {
                    new_title_report += title_report_words[i].ToString() + ";";
                }
                return new_title_report.Substring(0, new_title_report.Length - 1);
            }
            catch
            {
                return "";
            }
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
        /// Uses the same pass slicing as V_Xem, but sends each pass to GridSearch.V_In(1) instead
        /// of the preview.
        /// </summary>
        public void V_In()
        {
            this.Hide();
            string v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            string e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            string value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
            string[] v_title_report_words = v_title_report.Split(';');
            int lan_in = v_title_report_words.Length / 9;
            for (int lan_hien = 0; lan_hien <= lan_in; lan_hien++)
            {
                if (GetTitleOrDetailReport(value_detail_report, lan_hien) == "")
                {
                    break;
                }
                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(v_title_report, lan_hien);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, lan_hien);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value_detail_report, lan_hien);
                GridSearch.DSource = dsPrint;
                GridSearch.V_In(1);
            }
            this.Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // WindowInteropHelper yields this window's native handle, which V_XuatPdf receives
            // together with an empty string. Unlike view and print, export leaves the form open.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            GridSearch.V_XuatPdf(string.Empty, handle);
        }
    }
}
