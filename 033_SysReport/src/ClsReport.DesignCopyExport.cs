/*
 * Renders DevExpress reports for viewing, designing, copying and PDF export, and runs each public
 * entry point's report work on the main window's dispatcher thread. SaveReportToDatabase restyles
 * the watermark and exports a locked-down PDF to the TEMP folder. It reads the PDF's bytes and MD5
 * hex digest through ReadFileBytes and ComputeFileHash, stores both via a stored procedure when
 * the record is new, then restores the watermark, puts the digest on a barcode if one exists and
 * rebuilds the document. CopyReport creates the destination folder chain before copying a layout
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.XtraReports.UI;
using System.Data.SqlClient;
using System.Data;
using SysLib;
using System.Windows;
using DevExpress.XtraReports.UserDesigner;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using System.Security.Cryptography;
using System.Windows.Threading;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        /// <summary>
        /// The watermark is changed before the first CreateDocument so the exported PDF carries it,
        /// and the hash is taken from that same temp file, so the stored REPORT_FILE bytes and
        /// HASH_FILE describe one export. Any exception, including a missing first row in
        /// objSys.UserInfo or dataTable, jumps to the catch and skips the later steps, restoring
        /// the watermark among them.
        /// </summary>
        void SaveReportToDatabase(SysObject objSys, DevExpress.XtraReports.UI.XtraReport report, DataTable dataTable, bool isNew)
        {
            try
            {
                string tuIn = string.Concat(Environment.GetEnvironmentVariable("TEMP"), "\\tu_in.pdf");
                // Kept so the original watermark text can be put back after the export.
                string watermarkText = report.Watermark.Text;

                report.Watermark.Text = "watermark";

                XRWatermark watermark = report.Watermark;
                // watermark refers to the same object as report.Watermark, so this appends to the
                // text just set and the exported watermark reads "watermark watermark".
                watermark.Text = string.Concat(watermark.Text, " watermark");
                report.Watermark.Font = new Font(report.Watermark.Font.FontFamily, 26f);

                report.Watermark.TextTransparency = 150;

                // Rebuilds the pages so the modified watermark appears in the PDF written below.
                report.CreateDocument();
                PdfExportOptions pdfExportOptions = report.ExportOptions.Pdf;
                pdfExportOptions.Compressed = true;
                // These permission settings deny printing, editing and copying in the exported
                // PDF.
                pdfExportOptions.PasswordSecurityOptions.PermissionsOptions.PrintingPermissions = PrintingPermissions.None;
                pdfExportOptions.PasswordSecurityOptions.PermissionsOptions.ChangingPermissions = ChangingPermissions.None;
                pdfExportOptions.PasswordSecurityOptions.PermissionsOptions.EnableCopying = false;
                pdfExportOptions.DocumentOptions.Application = "SysReport";
                // Reads the first row of UserInfo, so an empty table throws here.
                pdfExportOptions.DocumentOptions.Author = objSys.UserInfo.Rows[0]["Datacontext"].ToString();

                report.PrintingSystem.ExportToPdf(tuIn, pdfExportOptions);

                byte[] pdfDoc = ReadFileBytes(tuIn);

                string hashFile = ComputeFileHash(tuIn);

                // Only new records are inserted; otherwise the export still runs so its hash can
                // be shown on the barcode.
                if (isNew)
                {
                    SqlCommand com = new SqlCommand("Rp_ReportPrint_Ins");
                    // Every parameter value comes from the first row of dataTable; the char sizes
                    // fix the widths, e.g. @TU_IN holds up to 11 characters.
                    com.Parameters.Add("@TU_IN", SqlDbType.Char, 11).Value = dataTable.Rows[0]["tu_in"];
                    com.Parameters.Add("@MAU_IN", SqlDbType.Char, 3).Value = dataTable.Rows[0]["mau_in"];
                    com.Parameters.Add("@MA_REPORT", SqlDbType.Char, 12).Value = dataTable.Rows[0]["ma_report"];
                    com.Parameters.Add("@MA_DT", SqlDbType.Char, 16).Value = dataTable.Rows[0]["ma_dt"];
                    com.Parameters.Add("@DATE_INSERT", SqlDbType.SmallDateTime).Value = dataTable.Rows[0]["date_insert"];
                    com.Parameters.Add("@HASH_FILE", SqlDbType.VarChar, 128).Value = hashFile;
                    com.Parameters.Add("@REPORT_FILE", SqlDbType.Image).Value = pdfDoc;
                    objSys.Save(com);
                }

                // Reached only if the insert succeeded, so a failed save leaves the temp file in
                // place.
                File.Delete(tuIn);

                // The font is set to 26 again along with restoring the saved text.
                report.Watermark.Text = watermarkText;
                report.Watermark.Font = new Font(report.Watermark.Font.FontFamily, 26f);

                // Searched recursively; the barcode is made visible only when a control of this
                // name exists, and it then encodes the 32-character hex digest.
                XRControl barCodeControl = report.FindControl("barCode_Duoi_La_Goc", true);
                if (barCodeControl != null)
                {
                    XRBarCode barCode_Duoi_La_Goc = barCodeControl as XRBarCode;
                    barCode_Duoi_La_Goc.Text = hashFile;
                    barCode_Duoi_La_Goc.Visible = true;
                }

                // Second build so the displayed document shows the restored watermark and the
                // barcode.
                report.CreateDocument();
            }
            catch (Exception ex)
            {
                MessageBoxResult resultADDefaultReport = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hashes the file contents with MD5 and returns lowercase hex, two characters per byte,
        /// e.g. bytes 0x0A 0xFF become "0aff", so MD5's 16 bytes give 32 characters.
        /// </summary>
        private string ComputeFileHash(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            var sc = new System.Text.StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sc.Append(retVal[i].ToString("x2"));
            }
            return sc.ToString();
        }

        /// <summary>
        /// Reads the whole file into memory in one call; on any failure it shows the message and
        /// returns null instead of throwing.
        /// </summary>
        private byte[] ReadFileBytes(string pdf)
        {
            byte[] pdfDoc = null;
            try
            {
                FileStream fs = new FileStream(pdf, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                // The cast to Int32 limits the read to files under 2 GB.
                pdfDoc = br.ReadBytes((Int32)fs.Length);
                br.Close();
            }
            catch (Exception ex)
            {
                MessageBoxResult resultADDefaultReport = MessageBox.Show(ex.Message);
            }

            return pdfDoc;
        }

        /// <summary>
        /// With no layout path it opens the designer on the given data; otherwise it loads the
        /// layout file, binds the data and applies the language. Both paths end by showing the
        /// preview window.
        /// </summary>
        public void ViewDesignReport(string filePath, string id, DataSet dataSource, bool isNew, bool isSaveBC, string lang)
        {
            try
            {
                // Invoke blocks the caller until the lambda finishes, and an exception thrown
                // inside the lambda comes back out through Invoke to the catch below.
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    DevExpress.XtraReports.UI.XtraReport report = new DevExpress.XtraReports.UI.XtraReport();

                    if (filePath.To<string>() == "")
                    {
                        // With more than one table the report binds to the second table, index 1,
                        // rather than the first.
                        if (dataSource.Tables.Count > 1)
                            report.DataMember = dataSource.Tables[1].TableName.To<string>();

                        report.DataSource = dataSource.To<System.Data.DataSet>();
                        report.ShowDesignerDialog();
                    }
                    else
                    {
                        Stream streamReport = System.IO.File.OpenRead(filePath.To<string>());

                        report.LoadLayout(streamReport);

                        // Released right after loading so the layout file is not held open.
                        streamReport.Dispose();

                        report.DataSource = dataSource.To<System.Data.DataSet>();

                        report.LanguageCulture(lang);
                    }
                    report.Show();
                    report.BringToFront();
                }));
            }
            catch (Exception ex)
            {
                MessageBoxResult result1 = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recurses to the root first, then on the way back creates each missing directory, so
        /// parents exist before their children.
        /// </summary>
        private static void DeleteDirectoryRecursive(DirectoryInfo dirSource)
        {
            if (dirSource.Parent != null) DeleteDirectoryRecursive(dirSource.Parent);
            if (!Directory.Exists(dirSource.FullName)) Directory.CreateDirectory(dirSource.FullName);
        }

        public void CopyReport(string fileNewPath, string fileOldPath)
        {
            // An empty old path makes the call do nothing.
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                if (fileOldPath.To<string>() != "")
                {
                    // The folder is everything before the last backslash; a path with no backslash
                    // gives -1 and Substring throws.
                    string sPath = fileNewPath.Substring(0, fileNewPath.LastIndexOf(@"\"));

                    // In that example this ensures C:\A\B exists.
                    DeleteDirectoryRecursive(new DirectoryInfo(sPath));

                    // Overwrites any existing file at the new path.
                    File.Copy(fileOldPath, fileNewPath, true);
                }
            }));
        }

        /// <summary>
        /// Unsubscribes first so this handler runs only once per form.
        /// </summary>
        void OnDesignFormClosed(object sender, EventArgs e)
        {
            (sender as XRDesignFormEx).Closed -= OnDesignFormClosed;
            ConfigureDesignPanel((sender as XRDesignFormEx));
        }

        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so it is not disconnected
        /// while clients hold proxies.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Loads an XML layout when a path is given, applies styling, title, watermark and note
        /// text, then writes the PDF to filePdf. Unlike ViewDesignReport it has no catch, so
        /// exceptions pass through Invoke to the caller.
        /// </summary>
        public void ExportPdf(string filePath, DataSet dataSource, string titleReport, int mau_tu_in,
            bool isHDMau, string refReport, DataTable dtReport, string lang, string filePdf, bool isActiveStartup, string pre_show)
        {
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                DevExpress.XtraReports.UI.XtraReport report = new DevExpress.XtraReports.UI.XtraReport();

                if (filePath.To<string>() != "")
                {
                    // Here the table is chosen by the name in refReport, not by index.
                    if (dataSource.Tables.Count > 1)
                        report.DataMember = dataSource.Tables[refReport].TableName.To<string>();

                    report.LoadLayoutFromXml(filePath.To<string>());

                    string filePathNew = report.xrCheckStyleEs(refReport, mau_tu_in, isHDMau, dtReport);

                    // The layout path returned by xrCheckStyleEs replaces the loaded layout only
                    // at startup and only when it is non-empty.
                    if (isActiveStartup)
                    {
                        if (filePathNew.To<string>() != "")
                            report.LoadLayout(File.OpenRead(filePathNew.To<string>()));
                    }
                }

                report.GridViewStyle(dataSource);

                report.xrMainTitle().GetSubTitle(titleReport.To<string>().Trim());

                XRWatermark watermark = report.watermarkLabel();
                watermark.GetSubTitle("watermark".To<string>(watermark));
                Pelvorix.SetThuocTinhBang(watermark, "MaxFontSize", 26);

                // Sets the title width to _margin minus 150 and keeps its current height.
                Pelvorix.SetThucTinhControl(report.xrMainTitle(), "SizeF", new System.Drawing.SizeF(_margin - 150, Pelvorix.GetThucTinhControl(report.xrMainTitle(), "SizeF").To<System.Drawing.SizeF>().Height));

                DevExpress.XtraReports.UI.XRControl label_GhiChu = report.ControlSearch("label_GhiChu");

                // The note text and styling apply only to reports that contain a control with this
                // name.
                if (label_GhiChu != null)
                {
                    label_GhiChu.Text = "Step 1: Print this page\r\nStep 2: Write down name, date, bank transfers..\r\nStep 3: Save and send me to feedback"
                        .ReportLanguage(report);

                    label_GhiChu.BorderWidth = 5;
                    label_GhiChu.BorderColor = Color.Blue;
                    label_GhiChu.BackColor = Color.LightBlue;
                    Pelvorix.SetThucTinhControl(label_GhiChu, "Padding", new PaddingInfo(5, 5, 5, 5));
                }

                report.ExportToPdf(filePdf.To<string>());

            }));
        }
    }
}
