/*
 * Print dialog that previews, prints or exports the report held in dsPrint through the GridSearch
 * report control. dsPrint must hold its data before the window loads, because Form_Loaded binds it
 * to the grid. Preview and print take the semicolon-separated title and detail strings from the
 * first row of the first table. They rewrite that row with the part starting at each multiple of
 * nine fields and run the report once per part, then close the form. Export passes the window
 * handle to the grid's PDF export.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FABCTGTH1
{
    public partial class FrmIn : JalroTra.Form
    {
        private DataTable dtTmp;
        private DataSet dsTmp;
        public DataSet dsPrint = new DataSet();
        public bool nhom_sc = false ;
        public FrmIn()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);

            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.commandInfo["rep_file"].ToString().Trim();
            // The Export caption reads M_EXPORT_SIGN through GetSysVar when the M_LAN option
            // equals "V", and through GetSysVar2 otherwise.
            if (JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = JalroTra.StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = JalroTra.StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // dsPrint is bound to the grid here. Double-clicking the preview takes the same path
            // as the preview button.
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
            // The dialog hides while the reports run and closes afterwards, so each preview ends
            // this form's use.
            this.Hide();

            string v_title_report, e_title_report, value;
            int count_report;
            // The three strings are read once into locals. Every pass below therefore slices the
            // original values, even though the row itself is overwritten.
            v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            value = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
            string[] all_title_report = v_title_report.Split(';');
            // count_report is the number of whole nine-field groups, and the loop runs up to it
            // inclusive. With 20 fields, count_report is 2, so indices 0, 1 and 2 start at fields
            // 0, 9 and 18.
            count_report = (all_title_report.Length) / 9;

            for (int index = 0; index <= count_report; index++)
            {
                // The detail string decides when to stop. Once its fields run out, no further
                // report is produced, even if the title strings have more.
                if (GetTitleOrDetailReport(value, index) == "")
                {
                    break;
                }
                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(v_title_report, index);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, index);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value, index);

                // The grid is re-bound and previewed once per pass. After the loop, the row keeps
                // the last part written.
                GridSearch.DSource = dsPrint;
                GridSearch.V_Xem(true);
            }
            this.Close();
        }

        /// <summary>
        /// Returns the fields of title_report from lan_hien * 9 to the end, rejoined with ';'. For
        /// "a;b;c" and lan_hien 0, it builds "a;b;c;" and trims the last ';'. For lan_hien 1 the
        /// start index 9 is past the end, so it returns "". An empty input also yields "", since
        /// its single empty field becomes ";" and is then trimmed.
        /// </summary>
        private string GetTitleOrDetailReport(string title_report, int lan_hien)
        {
            string title = "";
            string[] all_title_report = title_report.Split(';');
            int index_start = lan_hien * 9;
            for (int i = index_start; i < all_title_report.Length; i++)
            {
                title = title + all_title_report[i].ToString() + ";";
            }
            if (title == "") return "";
            return title.Substring(0, title.Length - 1);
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
        /// Runs the same slicing loop as V_Xem, but sends each part to GridSearch.V_In(1) instead
        /// of a preview.
        /// </summary>
        public void V_In()
        {

            this.Hide();
            string v_title_report, e_title_report, value;
            int count_report;
            v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            value = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
            string[] all_title_report = v_title_report.Split(';');
            count_report = (all_title_report.Length) / 9;
            for (int index = 0; index <= count_report; index++)
            {
                if (GetTitleOrDetailReport(value, index) == "")
                {
                    break;
                }
                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(v_title_report, index);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, index);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value, index);
                GridSearch.DSource = dsPrint;
                GridSearch.V_In(1);
            }
            this.Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The native handle of this window is passed, along with an empty string, to the
            // grid's PDF export.
            IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, windowHandle);
        }
    }
}
