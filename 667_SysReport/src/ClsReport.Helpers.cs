using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Threading;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.UI;
using SmErrorLib;
using SysLib;
using Forms = System.Windows.Forms;

namespace SysReport
{
    /// <summary>
    /// Helpers that the pieces of 667 call but that no copy holds, written from their callers.
    /// Each piece of 667 names the same step of a report run differently (key handler, load
    /// handler, preparation after the layout loads, clean-up, draft mark, one-page check), so the
    /// names below forward to one implementation per step.
    /// </summary>
    public partial class ClsReport : MarshalByRefObject
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForeground(IntPtr hWnd);

        // Escape on a preview form closes it.
        private void ReportForm_KeyDown(object sender, Forms.KeyEventArgs e) { CloseOnEscape(sender, e); }
        private void ClsReport_KeyDown(object sender, Forms.KeyEventArgs e) { CloseOnEscape(sender, e); }
        private void printPreview_KeyDown(object sender, Forms.KeyEventArgs e) { CloseOnEscape(sender, e); }
        private void OnReport_KeyDown(object sender, Forms.KeyEventArgs e) { CloseOnEscape(sender, e); }

        private static void CloseOnEscape(object sender, Forms.KeyEventArgs e)
        {
            Forms.Form form = sender as Forms.Form;
            if (form == null || e.KeyCode != Forms.Keys.Escape) return;
            e.Handled = true;
            form.Close();
        }

        // A preview form that has loaded is brought to the foreground, retried by PreviewFocusRetry
        // until it holds the foreground.
        private void ReportPreviewForm_Load(object sender, EventArgs e) { BringToFront(sender); }
        private void ClsReport_Load(object sender, EventArgs e) { BringToFront(sender); }
        private void ReportPrint_LoadEvent(object sender, EventArgs e) { BringToFront(sender); }

        private static void BringToFront(object sender)
        {
            PrintPreviewFormEx form = sender as PrintPreviewFormEx;
            if (form == null || form.IsDisposed) return;
            PreviewFocusRetry retry = new PreviewFocusRetry();
            retry.PreviewForm = form;
            retry.Timer = new DispatcherTimer();
            retry.Timer.Interval = TimeSpan.FromMilliseconds(300);
            retry.Timer.Tick += new EventHandler(retry.OnTick);
            retry.Timer.Start();
        }

        // After the layout is loaded: the sub-reports it already holds are bound, when they print,
        // to the data of the main report, as the sub-reports added by the jobs are.
        private void SetSQListHanders(XtraReport report) { BindSubreports(report); }
        private void SetReport(XtraReport report) { BindSubreports(report); }
        private void AddReportParameters(XtraReport report) { BindSubreports(report); }
        private void LoadPaperSetting(XtraReport report) { BindSubreports(report); }

        private static void BindSubreports(XtraReport report)
        {
            foreach (Band band in report.Bands)
                BindSubreports(report, band.Controls);
        }

        private static void BindSubreports(XtraReport report, XRControlCollection controls)
        {
            foreach (XRControl control in controls)
            {
                XRSubreport subreport = control as XRSubreport;
                if (subreport != null)
                    subreport.BeforePrint += delegate
                    {
                        if (subreport.ReportSource != null) subreport.ReportSource.DataSource = report.DataSource;
                    };
                else if (control.Controls.Count > 0)
                    BindSubreports(report, control.Controls);
            }
        }

        // After the trimming loop: the probe documents built while trimming are released.
        private static void PrepareReportResources() { GC_Collect(); }
        private static void ResetCertPages() { GC_Collect(); }
        private static void CleanReportControlProperty() { GC_Collect(); }

        private static void GC_Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        // A document that is still being modified (the caller's isHDMau / IsModify) is previewed
        // and exported with the same "Unapproved" watermark that PrintReport puts on a draft.
        private void SetReportFooterTextMessageInfoWithPageHeader(XtraReport report) { MarkDraft(report, ClsReport_ISHUOSHI_Params); }
        private void CertPageSet(XtraReport report) { MarkDraft(report, rejust); }
        private void LoadReport(XtraReport report) { MarkDraft(report, IsSetCursor); }
        private void SetUpWatermark(XtraReport report) { MarkDraft(report, bUseSetFontFamily); }

        private static void MarkDraft(XtraReport report, bool draft)
        {
            if (!draft) return;
            report.Watermark.Text = "Unapproved";
            report.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
            report.Watermark.Font = new System.Drawing.Font(report.Watermark.Font.FontFamily, 26);
            report.Watermark.TextTransparency = 150;
            report.Watermark.ShowBehind = false;
            report.CreateDocument(false);
        }

        // Modes that fit one voucher on one page (above 0, except 2) trim the detail rows first; a
        // document that still has several pages is reported, as the print jobs report it.
        private void SetReportBackColor(XtraReport report, int mode) { CheckOnePage(report, mode); }
        private void CertTotalPages(XtraReport report, int mode) { CheckOnePage(report, mode); }
        private void InitializeReportsControls(XtraReport report, int mode) { CheckOnePage(report, mode); }

        private static void CheckOnePage(XtraReport report, int mode)
        {
            DataSet data = report.DataSource as DataSet;
            if (mode <= 0 || mode == 2 || data == null || data.Tables.Count < 2) return;
            int pages = report.PrintingSystem.Pages.Count;
            if (pages > 1)
                System.Windows.MessageBox.Show("The voucher does not fit on one page: it has " + pages + " pages.");
        }

        private void ShowError(Exception ex)
        {
            ErrorLog.CatchMessage(ex);
        }

        /// <summary>The report id of a layout file is its file name, e.g. "C:\R\INVOICE.repx" gives "INVOICE".</summary>
        private static string GetRptID(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>Lower-case hex MD5 of the file, 32 characters.</summary>
        private static string GetMD5HashFromFile(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(file)) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The currency folder of a layout path (third segment from the end): "...\NT\V\a.repx"
        /// gives "Ngoại tệ", "...\VND\E\a.repx" gives "VND". Another folder name is returned as is.
        /// </summary>
        private static string GetMau(string filePath)
        {
            string[] parts = filePath.Split('\\');
            if (parts.Length < 3) return "";
            string mau = parts[parts.Length - 3];
            return mau == "NT" ? "Ngoại tệ" : mau;
        }

        /// <summary>The language folder of a layout path (second segment from the end): B, E or V.</summary>
        private static string GetLan(string filePath)
        {
            string[] parts = filePath.Split('\\');
            if (parts.Length < 2) return "";
            string lan = parts[parts.Length - 2];
            if (lan == "B") return "Việt - Anh";
            if (lan == "E") return "Anh";
            if (lan == "V") return "Việt";
            return lan;
        }

        /// <summary>
        /// The layout file of a template row: the folder of its currency and language (ReportDrive)
        /// and its table_name with ".repx". "" when the folder or the name is unknown.
        /// </summary>
        private static string GetPathTemplateReport(DataRow row)
        {
            string folder = new ReportDrive().GetPath(row["template_name"].ToString(), row["language"].ToString());
            string name = row["table_name"].ToString().Trim();
            if (folder == "" || name == "") return "";
            return folder + name + ".repx";
        }

        /// <summary>
        /// Refreshes a layout file from the copy stored in table dmbc under this id: the file is
        /// written when it is missing or its hash differs from the stored one. Nothing happens
        /// unless exactly one stored copy exists.
        /// </summary>
        private static void GetTemplateBC(SysObject sysObj, string id, string pathFile)
        {
            int reportId;
            if (!int.TryParse((id ?? "").Trim(), out reportId) || pathFile == "") return;
            SqlCommand cmd = new SqlCommand("select hash_code from dmbc where id = @id and rpt_data is not null");
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = reportId;
            DataSet found = sysObj.ExcuteReader(cmd);
            if (found == null || found.Tables.Count == 0 || found.Tables[0].Rows.Count != 1) return;
            if (File.Exists(pathFile))
            {
                File.SetAttributes(pathFile, FileAttributes.Normal);
                if (found.Tables[0].Rows[0]["hash_code"].ToString().Equals(GetMD5HashFromFile(pathFile))) return;
            }
            else
                EnsureDirectoryExists(new DirectoryInfo(Path.GetDirectoryName(Path.GetFullPath(pathFile))));
            cmd = new SqlCommand("select rpt_data from dmbc where id = @id");
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = reportId;
            File.WriteAllBytes(pathFile, (byte[])sysObj.ExcuteReader(cmd).Tables[0].Rows[0]["rpt_data"]);
        }

        /// <summary>
        /// A hidden phone or fax line leaves a gap in the header: the date line moves up into it and
        /// the sub date follows right below the date.
        /// </summary>
        private static void AlignHeaderLabels(XRControl dateLabel, XRControl dateSubLabel, XRControl phoneLabel, XRControl faxLabel)
        {
            XRControl gap = null;
            if (phoneLabel != null && !phoneLabel.Visible) gap = phoneLabel;
            else if (faxLabel != null && !faxLabel.Visible) gap = faxLabel;
            if (dateLabel == null || gap == null || dateLabel.TopF <= gap.TopF) return;
            dateLabel.TopF = gap.TopF;
            if (dateSubLabel != null) dateSubLabel.TopF = dateLabel.TopF + dateLabel.HeightF;
        }

        // Page labels. Option M_PAGE_F_REP: 1 the page, 2 also the date, 3 also the time; any
        // other value leaves the label empty.
        private static void _p_lblPageRange_PrintOnPage(object sender, PrintOnPageEventArgs e)
        {
            ((XRControl)sender).Text = PageText("Trang: " + (e.PageIndex + 1) + "/" + e.PageCount);
        }

        private static void _p_lblPageNumber_PrintOnPage(object sender, PrintOnPageEventArgs e)
        {
            ((XRControl)sender).Text = PageText("Page: " + (e.PageIndex + 1));
        }

        private static void _p_lbltxt_PrintOnPage(object sender, PrintOnPageEventArgs e)
        {
            string text = PageText("<b>Trang</b><i> / Page:</i>" + (e.PageIndex + 1));
            ((XRRichText)sender).Html = text == "" ? "" : "<div style=\"font-size:15px\">" + text + "</div>";
        }

        private static string PageText(string page)
        {
            string mode = SystemHost == null ? "1" : Convert.ToString(SystemHost.GetOption("M_PAGE_F_REP")).Trim();
            if (mode == "1") return page;
            if (mode == "2") return page + ", " + DateTime.Now.ToString("dd-MM-yyyy");
            if (mode == "3") return page + ", " + DateTime.Now.ToString("dd-MM-yyyy") + ", " + DateTime.Now.ToString("HH:mm:ss");
            return "";
        }
    }
}
