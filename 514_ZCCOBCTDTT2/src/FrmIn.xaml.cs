/*
 * Shows and prints a report in repeated passes from the first row of a DataSet handed in through
 * dsPrint. On load that DataSet is bound to the GridSearch report control. The view or print
 * action reads six semicolon-separated title and detail strings from that row. Each pass writes a
 * tail of those strings back into the row and asks the control to render again. The form hides
 * itself while the passes run and closes when they are done. The export button hands the window
 * handle to the control's PDF export.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;

namespace ZCCOBCTDTT2
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn 
    {
        /// <summary>
        /// Shared data source for every pass; V_Xem and V_In need Tables[0] to hold a row with the
        /// six title and detail columns, or the indexing throws.
        /// </summary>
        public System.Data.DataSet dsPrint = new System.Data.DataSet();
        public bool nhom_sc = false;
        public FrmIn()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            // Report group name comes from the rep_file entry of the startup command info and is
            // trimmed.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
            // When the M_LAN option is "V" the export label comes from GetSysVar, otherwise from
            // GetSysVar2.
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
            // Binds whatever dsPrint holds at load time, so the data must be in place before the
            // window loads.
            GridSearch.DSource = dsPrint;

            // A double click on the report preview runs the same multi-pass view as the view
            // button.
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);



        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            V_Xem();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();

            return;
        }
        /// <summary>
        /// The column values are read into locals before the loop, so each pass slices the original
        /// strings even though the row is overwritten after the first pass.
        /// </summary>
        public void V_Xem()
        {
           
            this.Hide();
            string title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            string e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            string value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();

            string title_report_nt = dsPrint.Tables[0].Rows[0]["v_title_report_nt"].ToString();
            string e_title_report_nt = dsPrint.Tables[0].Rows[0]["e_title_report_nt"].ToString();
            string value_detail_report_nt = dsPrint.Tables[0].Rows[0]["value_detail_report_nt"].ToString();

            string[] s1 = title_report.Split(';');
            // The pass count is taken from the title string in groups of five, and m itself is
            // included. Example: 12 title segments give m = 2, so up to passes 0, 1 and 2.
            int m = s1.Length / 5;
            for (int i = 0; i <= m; i++)
            {
                // The detail string decides when to stop. With 7 detail segments, pass 2 starts at
                // index 10, gets "" and ends the loop.
                if (GetTitleOrDetailReport(value_detail_report, i) == "")
                {
                    break;
                }

                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(title_report, i);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, i);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value_detail_report, i);

                dsPrint.Tables[0].Rows[0]["v_title_report_nt"] = GetTitleOrDetailReport(title_report_nt, i);
                dsPrint.Tables[0].Rows[0]["e_title_report_nt"] = GetTitleOrDetailReport(e_title_report_nt, i);
                dsPrint.Tables[0].Rows[0]["value_detail_report_nt"] = GetTitleOrDetailReport(value_detail_report_nt, i);

                // Rebinding before each render makes the control pick up the values just written
                // into the row.
                GridSearch.DSource = dsPrint;
                GridSearch.V_Xem(true);
            }

            // Closes rather than showing the form again once every pass has rendered.
            this.Close();

        }

        /// <summary>
        /// Returns every segment from index lan_hien * 5 to the end, rejoined with ';'. Example:
        /// "a;b;c;d;e;f;g" with lan_hien 1 gives "f;g", and with lan_hien 2 gives "".
        /// </summary>
        private string GetTitleOrDetailReport(string title_report, int lan_hien)
        {
            string title2report = "";
            string[] s1 = title_report.Split(';');
            int start = lan_hien * 5;
            for (int i = start; i < s1.Length; i++)
            {
                title2report = title2report + s1[i].ToString() + ";";

            }
            // Only reached when the start index is past the last segment. An empty input still
            // yields one empty segment and so returns "" through the Substring.
            if (title2report == "") return "";
            // Drops the trailing ';' added after the last segment.
            return title2report.Substring(0, title2report.Length - 1);
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #region boBinding
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            V_In();
            return;
        }
        /// <summary>
        /// Same slicing passes as V_Xem, but each pass is sent to the printer through V_In(1)
        /// instead of being previewed.
        /// </summary>
        public void V_In()
        {

            this.Hide();
            string title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
            string e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
            string value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();

            string title_report_nt = dsPrint.Tables[0].Rows[0]["v_title_report_nt"].ToString();
            string e_title_report_nt = dsPrint.Tables[0].Rows[0]["e_title_report_nt"].ToString();
            string value_detail_report_nt = dsPrint.Tables[0].Rows[0]["value_detail_report_nt"].ToString();

            string[] s1 = title_report.Split(';');
            int m = s1.Length / 5;
            for (int i = 0; i <= m; i++)
            {
                if (GetTitleOrDetailReport(value_detail_report, i) == "")
                {
                    break;
                }

                dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(title_report, i);
                dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(e_title_report, i);
                dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(value_detail_report, i);

                dsPrint.Tables[0].Rows[0]["v_title_report_nt"] = GetTitleOrDetailReport(title_report_nt, i);
                dsPrint.Tables[0].Rows[0]["e_title_report_nt"] = GetTitleOrDetailReport(e_title_report_nt, i);
                dsPrint.Tables[0].Rows[0]["value_detail_report_nt"] = GetTitleOrDetailReport(value_detail_report_nt, i);

                GridSearch.DSource = dsPrint;
                GridSearch.V_In(1);
            }
         
            this.Close();

        }
        #endregion

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The export call needs the native handle of this WPF window, obtained through
            // WindowInteropHelper.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, handle);
        }
        }
}
