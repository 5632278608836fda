/*
 * Print and preview dialog for the report data that StartUp's F7 handler passes in. V_Xem and V_In
 * read semicolon lists from the first row of the first table. On each pass they write back the
 * tail of each list starting at part 7×i, send that row to the report grid, and close the form
 * when done. The caller must assign dsPrint after construction and before ShowDialog, because
 * Form_Loaded binds whatever dsPrint holds at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

namespace Zcbcthlsnam
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        private System.Data.DataTable dtTmp;
        private System.Data.DataSet dsTmp;
        /// <summary>
        /// The caller replaces this with a copy of the report data. Its first table's first row
        /// must carry v_title_report, e_title_report and value_detail_report.
        /// </summary>
        public System.Data.DataSet dsPrint = new System.Data.DataSet();
        public bool nhom_sc = false;
        public FrmIn()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;

            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            // Reads StartUp.CommandInfo, so StartUp.Run must have loaded the command row before
            // this form is built.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();

            // When the language option is V, the export caption comes from GetSysVar; any other
            // language uses GetSysVar2.
            if (this.BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = this.BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = this.BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound here rather than in the constructor because the caller replaces dsPrint
            // between construction and ShowDialog.
            GridSearch.DSource = dsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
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
            // The full lists are kept in locals because each pass overwrites these same row fields
            // with a shorter tail.
            string v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            string e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            string value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
            // Pass count example: 15 semicolon parts gives 15/7 = 2, so i runs 0, 1, 2 and the
            // tails start at parts 0, 7 and 14.
            int lan_hien_thi = v_title_report.Split(Convert.ToChar(';')).Length / 7;
            for (int i = 0; i <= lan_hien_thi; i++)
            {
                // Stops as soon as the detail list has no parts left from this pass's offset.
                if (GetTitleOrDetailReport(value_detail_report, i) == "")
                    break;
                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(v_title_report, i);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, i);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value_detail_report, i);
                // Rebinding before each V_Xem call makes the grid show the row values just
                // written.
                GridSearch.DSource = dsPrint;
                GridSearch.V_Xem(true);
            }
            this.Close();
        }
        /// <summary>
        /// Joins the parts from lan_hien×7 to the end with semicolons. For "a;b" it returns "a;b"
        /// when lan_hien is 0 and the empty string when lan_hien is 1.
        /// </summary>
        private string GetTitleOrDetailReport(string title_report, int lan_hien)
        {
            string _title="";
            string[] arrTitle = title_report.Split(Convert.ToChar(';'));
            int vitrivietdientichprogram = lan_hien * 7;
            for (int i = vitrivietdientichprogram; i < arrTitle.Length; i++)
            {
                _title += arrTitle[i].ToString() + ";";
            }
            // Drops the trailing semicolon added after the last part.
            if (_title == "") return ""; else return _title.Substring(0, _title.Length - 1);
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            V_In();
        }
        public void V_In()
        {
            this.Hide();
            string v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            string e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            string value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
            // Here the pass bound is the part count divided by 9 (integer), e.g. 20 parts gives
            // passes 0 to 2, each still ending early on an empty detail tail.
            int lan_hien_thi = v_title_report.Split(Convert.ToChar(';')).Length / 9;
            for (int i = 0; i <= lan_hien_thi; i++)
            {
                if (GetTitleOrDetailReport(value_detail_report, i) == "")
                    break;
                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(v_title_report, i);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, i);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value_detail_report, i);
                GridSearch.DSource = dsPrint;
                GridSearch.V_In(1);
            }
            this.Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The window handle of this form goes to the PDF export, with an empty string as the
            // first argument.
            IntPtr hand = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, hand);
        }



    }
}
