using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.UI;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using SysLib;

namespace SysReport
{
    /// <summary>
    /// The part of ClsReport that neither copy (033, 667) holds: the state the other pieces share,
    /// the constructor that SysLib.ReportObject calls, the public entry points whose bodies are the
    /// nested job classes, and the members the report filter forms call (SmReport 072/580/662).
    /// GetPageCount and the 12-argument PrintReport were moved here from 033's ClsReport.cs.
    /// </summary>
    public partial class ClsReport : MarshalByRefObject
    {
        /// <summary>The window whose dispatcher runs every report, preview and designer call.</summary>
        private Window ownerWindow;

        /// <summary>The SysObject of the host. Static, because the nested job classes read it.</summary>
        private static SysObject SystemHost;

        public ClsReport(Window form, SysObject SysObj)
        {
            ownerWindow = form;
            SystemHost = SysObj;
        }

        /// <summary>True when the last print was recorded (mode 1 on an allowed printer).</summary>
        public bool PrintSuccess { get; set; }

        /// <summary>The report chosen in the filter form is an invoice under decree 51 (column nd51).</summary>
        public bool IsNd51 { get; set; }

        // The "document is being modified" flag that each entry point receives (isHDMau / IsModify).
        // Every piece of 667 keeps it under its own name; the print jobs watermark a draft by it.
        private bool ClsReport_ISHUOSHI_Params;
        private bool rejust;
        private bool IsSetCursor;
        private bool IsBuildinFlag;
        private bool bUseSetFontFamily;

        /// <summary>
        /// Property names that the report designer's property grid edits as plain text. The list
        /// itself is not in the source; names starting with "Angle" are handled beside it.
        /// </summary>
        private readonly string[] blockedPrefixes = new string[0];

        private sealed partial class ReportContext
        {
            public ClsReport Owner;
            public string ReportFiles;
            public DataSet Data;
            public string ExportPath;
            public bool PreviewDirect;
            public int TableMode;
            public bool IsTemplate;
            public DataTable LookupTable;
            public string CultureName;
            public string PrinterName;
            public string ExportFormat;
            public string NoteText;
            public string RemarkText;
            public string BandTypeName;
        }

        /// <summary>
        /// Preview with the data adapter of the filter form: its command supplies the schema.
        /// </summary>
        public void ViewReport(string filePath, DataSet dataSource, string titleReport, string strSQL, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, string lang, string printerName)
        {
            ReportPreviewContext context = new ReportPreviewContext();
            context.Owner = this;
            context.LayoutFile = filePath;
            context.Data = dataSource;
            context.FontFamilyName = titleReport;
            context.CommandText = strSQL;
            context.PrintMode = mau_tu_in;
            context.PreviewEnabled = isHDMau;
            context.FontSetting = refReport;
            context.SchemaTable = dtReport;
            context.CultureName = lang;
            context.PrinterName = printerName;
            try
            {
                ownerWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(context.PreparePreview));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Preview that adds the sub-reports named in subReports ("name:offset|...") to the first
        /// band whose type name is bandtypeforadd.
        /// </summary>
        public void ViewReport(string filePath, DataSet dataSource, string titleReport, bool isShowDialog, int mau_tu_in, bool isHDMau, DataTable dtReport, string lang, string printerName, string pre_show, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            ReportContext context = new ReportContext();
            context.Owner = this;
            context.ReportFiles = filePath;
            context.Data = dataSource;
            context.ExportPath = titleReport;
            context.PreviewDirect = isShowDialog;
            context.TableMode = mau_tu_in;
            context.IsTemplate = isHDMau;
            context.LookupTable = dtReport;
            context.CultureName = lang;
            context.PrinterName = printerName;
            context.ExportFormat = pre_show;
            context.NoteText = subReports;
            context.RemarkText = tableForSubreports;
            context.BandTypeName = bandtypeforadd;
            try
            {
                ownerWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(context.ShowReport));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void PrintReport(string filePath, DataSet dataSource, string titleReport, short numberCopy, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, bool save, string lang, string printerName, string pre_show)
        {
            BatchPrintContext request = new BatchPrintContext();
            request.ReportFiles = filePath;
            request.Data = dataSource;
            request.FontName = titleReport;
            request.Copies = numberCopy;
            request.Mode = mau_tu_in;
            request.IsDraft = isHDMau;
            request.FontSetting = refReport;
            request.LookupTable = dtReport;
            request.SingleCheck = save;
            request.Culture = lang;
            request.PrinterName = printerName;
            request.DefaultPrint = pre_show;
            request.Owner = this;
            try
            {
                // Invoke blocks until PrintAll finishes on the UI thread. Its exceptions come
                // back here.
                ownerWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(request.PrintAll));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Counts pages for the first file in the '|'-separated list that exists. For
        /// "a.repx|b.repx" with a.repx missing, b.repx is counted. Returns 0 when no file exists or
        /// an error occurs.
        /// </summary>
        public int GetPageCount(string filePath, DataSet dataSource, string titleReport, string refReport, DataTable dtReport, string lang)
        {
            try
            {
                PrintSuccess = false;
                string str = filePath;
                string[] strarray = str.Split('|');
                for (int i = 0; i < strarray.Length; i++)
                {
                    if (File.Exists(strarray[i]))
                    {
                        // For Vietnamese, keeps the system culture but uses en-US date formats,
                        // except for the long date pattern. The culture is set back after
                        // CreateDocument.
                        if ((lang.Trim() == "vi-VN") || (lang.Trim().ToLower() == "vn"))
                        {
                            CultureInfo myCI = (CultureInfo)SystemHost.SysCultureInfo.Clone();
                            myCI.DateTimeFormat = CultureInfo.CreateSpecificCulture("en-US").DateTimeFormat;
                            myCI.DateTimeFormat.LongDatePattern = SystemHost.SysCultureInfo.DateTimeFormat.LongDatePattern;
                            Thread.CurrentThread.CurrentCulture = myCI;
                        }
                        XtraReport report2 = new XtraReport();
                        report2.LoadLayout(strarray[i]);
                        SetControlsFontFamily(report2, titleReport, SystemHost, refReport, strarray[i], dtReport, true, lang);

                        // Works on a copy, so adding DataInfo leaves the caller's DataSet
                        // unchanged.
                        DataSet ss = dataSource.Copy();
                        // A DataInfo table supplied by the caller is kept. Otherwise one row
                        // holding SystemHost is added.
                        if (ss.Tables.IndexOf("DataInfo") == -1)
                        {
                            DataTable myDT = new DataTable("DataInfo");
                            myDT.Columns.Add("DataInfo", typeof(object));
                            myDT.Rows.Add(SystemHost);
                            ss.Tables.Add(myDT);
                        }

                        // Adds the watermark when there is no registration table or when row 12's
                        // reg_key is blank. The null check comes first so a missing table is
                        // never indexed.
                        if (SystemHost.GetRegInfo() == null || Convert.ToString(SystemHost.GetRegInfo().Rows[12]["reg_key"]).Trim() == "")
                        {
                            report2.Watermark.Text = "WATERMARK";
                            report2.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                            report2.Watermark.Font = new Font(report2.Watermark.Font.FontFamily, 26f);
                            report2.Watermark.TextTransparency = 150;
                        }
                        report2.DataSource = ss;
                        // False builds every page before returning, so PageCount below is
                        // complete.
                        report2.CreateDocument(false);
                        if ((lang.Trim() == "vi-VN") || (lang.Trim().ToLower() == "vn"))
                            Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;

                        return report2.PrintingSystem.Document.PageCount;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// A command from the filter form after it opened a preview: "ACT" brings the registered
        /// preview windows to the front, "CLEAR" does the same and then forgets them.
        /// </summary>
        public void Action(string command)
        {
            string name = (command ?? "").Trim().ToUpper();
            ownerWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
            {
                if (name == "ACT") Act.Activate();
                else if (name == "CLEAR") Act.ActivateClear();
            }));
        }

        /// <summary>
        /// True when the certificate with this thumbprint, in the current user's store, was issued
        /// to the company: its subject carries the tax code of option M_MA_THUE (Vietnamese
        /// certificates hold it as "MST:0101234567").
        /// </summary>
        public bool checkCertthumprint(string thumbprint)
        {
            string taxCode = Convert.ToString(SystemHost.GetOption("M_MA_THUE")).Replace(" ", "");
            X509Certificate2 cert = FindCertificate(thumbprint);
            if (cert == null || taxCode == "") return false;
            return cert.Subject.Replace(" ", "").IndexOf(taxCode, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Exports the report to PDF like the export job does, then signs it with the certificate
        /// of this thumbprint into filePdf. isDefault (a certificate just chosen) brings the owner
        /// window forward so the key's PIN prompt is not hidden behind the preview.
        /// </summary>
        public void ExportPdfAndSign(string filePath, DataSet dataSource, string titleReport, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, string lang, string filePdf, string thumbprint, bool isDefault, string pre_show)
        {
            string tempPdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            ExportJob job = new ExportJob();
            job.Owner = this;
            job.FilePaths = filePath;
            job.Data = dataSource;
            job.FontFamily = titleReport;
            job.PreviewMode = mau_tu_in;
            job.ShouldPrintAll = isHDMau;
            job.FallbackFontFamily = refReport;
            job.ReportTable = dtReport;
            job.CultureName = lang;
            job.PdfPath = tempPdf;
            job.ExportFormat = pre_show;
            try
            {
                ownerWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(job.ExportPages));
                if (!File.Exists(tempPdf)) return;
                X509Certificate2 cert = FindCertificate(thumbprint);
                if (cert == null)
                {
                    MessageBox.Show("Certificate " + thumbprint + " is not in the current user's store.");
                    return;
                }
                if (isDefault)
                    ownerWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate { ownerWindow.Activate(); }));
                SignPdf(tempPdf, filePdf, cert);
            }
            catch (Exception ex)
            {
                // A half-written target would be opened by the caller, so it is removed.
                if (File.Exists(filePdf)) File.Delete(filePdf);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (File.Exists(tempPdf)) File.Delete(tempPdf);
            }
        }

        private static X509Certificate2 FindCertificate(string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint)) return null;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return found.Count > 0 ? found[0] : null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Signs sourcePdf into targetPdf (CMS, detached) with a visible signature box at the
        /// bottom left of the last page. The chain holds only the signer certificate.
        /// </summary>
        private static void SignPdf(string sourcePdf, string targetPdf, X509Certificate2 cert)
        {
            Org.BouncyCastle.X509.X509CertificateParser parser = new Org.BouncyCastle.X509.X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { parser.ReadCertificate(cert.RawData) };
            IExternalSignature signature = new X509Certificate2Signature(cert, "SHA-256");
            PdfReader reader = new PdfReader(sourcePdf);
            using (FileStream output = new FileStream(targetPdf, FileMode.Create))
            {
                PdfStamper stamper = PdfStamper.CreateSignature(reader, output, '\0');
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(20f, 10f, 170f, 60f), reader.NumberOfPages, "Signature");
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, CryptoStandard.CMS);
            }
        }
    }
}
