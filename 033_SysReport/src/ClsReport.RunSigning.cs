/*
 * Renders each layout file listed in PageNames against a copy of the report data, shows it,
 * exports it to PDF and, when a matching certificate is found in the current user's store, writes
 * a visibly signed copy to OutputPath. RunSigning does all of this in one pass per file. It
 * creates a PrintPreviewContext for each file, and that context's FormClosed handler later unhooks
 * and disposes that file's preview objects. Any exception stops the remaining files and is shown
 * in a message box instead of being thrown to the caller.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace SysReport
  {
  public partial class ClsReport : MarshalByRefObject
    {
    //************************************************************************
    private sealed partial class ReportDataContext
      {
      //************************************************************************
      public void RunSigning()
        {
        try
          {
          Owner.bPrintFlag = IsSilent;
          // The work is done on a copy, so the row trimming and the PrintedCount change below
          // leave the original Data unchanged.
          DataSet dts = Data.Copy();

          // If the data set lacks this table, a one-row table is added with DocumentName and
          // PrintedCount set to 1, giving layouts a print counter to bind to.
          if (dts.Tables.IndexOf("") == -1)
            {
            DataTable dtbPrint;

            dtbPrint = new DataTable("");
            DataColumn DocName = dtbPrint.Columns.Add("DocumentName", typeof(object));
            DataColumn PrintedCount = dtbPrint.Columns.Add("PrintedCount", typeof(int));

            dtbPrint.Rows.Add(Owner.ReportContext, 1);

            dts.Tables.Add(dtbPrint);
            }

          // Entries are separated by '|'. Entries that are not existing files are skipped without
          // any message.
          string[] sReportsArray = PageNames.Split('|');

          for (int iFilesCounter = 0; iFilesCounter < sReportsArray.Length; iFilesCounter++)
            {
            if (File.Exists(sReportsArray[iFilesCounter]) == true)
              {
              PrintPreviewContext preview = new PrintPreviewContext();
              preview.Owner = this;
              // The culture is set again for each file and is not restored afterwards, so it stays
              // on the calling thread.
              Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;

              // For an empty or that specific printer name, a culture is built from a fixed base.
              // It takes the system date format and only the decimal separator from the system
              // number format.
              if (PrinterName.ToString() == "" || PrinterName.ToString().Trim() == "3Cash")
                {
                CultureInfo ciDestination = new CultureInfo("");
                ciDestination.DateTimeFormat = Owner.ReportContext.SysCultureInfo.DateTimeFormat;
                ciDestination.NumberFormat.NumberDecimalSeparator = Owner.ReportContext.SysCultureInfo.NumberFormat.NumberDecimalSeparator;
                Thread.CurrentThread.CurrentCulture = ciDestination;
                }

              preview.Report = new XtraReport();
              preview.Report.DataSource = dts;
              preview.PrintTool = new ReportPrintTool(preview.Report);
              // Lets the preview form's closing release this file's report and print tool through
              // PrintPreviewContext.
              preview.PrintTool.PreviewForm.FormClosed += new FormClosedEventHandler(preview.OnPrintFormClosed);
              preview.PrintTool.PreviewForm.KeyPreview = true;
              preview.Report.LoadLayout(sReportsArray[iFilesCounter]);

              // The caller's callback can change the loaded report before PrepareReport and the
              // first render.
              if (Owner.onPageReady != null)
                Owner.onPageReady(preview.Report, TemplateName, Owner.ReportContext, ReportTitle, PageNames, ParameterTable, PrinterName);

              preview.PrintTool.PreviewForm.Activated += new EventHandler(Owner.OnPreviewActivated);
              Owner.PrepareReport(preview.Report);
              preview.Report.CreateDocument(false);

              // For example, with CopyCount 1 and a second table holding 3 rows whose checked
              // column is blank, rows are removed from the end. After each removal the report is
              // re-rendered, and removal stops when the output fits on one page. It also stops
              // when a non-blank last row is reached or the table is empty.
              if (CopyCount > 0 && dts.Tables.Count > 1 && CopyCount != 2)
                {
                DataTable dtbLines = dts.Tables[1];
                bool bTrimming = true;
                while (bTrimming)
                  {
                  if (dtbLines.Rows.Count > 0 &&
                      dtbLines.Rows[dtbLines.Rows.Count - 1][""].ToString().Trim() == "")
                    {
                    dtbLines.Rows.RemoveAt(dtbLines.Rows.Count - 1);
                    dtbLines.AcceptChanges();
                    preview.Report.CreateDocument(false);
                    if (preview.Report.PrintingSystem.Pages.Count == 1)
                      bTrimming = false;
                    }
                  else
                    {
                    bTrimming = false;
                    }
                  }
                }

              Wait();
              Owner.ShowPreview(preview.Report);

              // For this report type, a second report is built from the saved layout and printed
              // first. PrintedCount is then set to 2 and the preview is re-rendered, so the
              // exported PDF shows the second count.
              if (ReportType == "")
                {
                preview.Report.SaveLayout("");
                XtraReport xrpCopy = new XtraReport();
                xrpCopy.DataSource = dts;
                xrpCopy.LoadLayout("");
                xrpCopy.CreateDocument(false);
                xrpCopy.Print();
                xrpCopy.Dispose();
                File.Delete("");
                dts.Tables[""].Rows[0]["PrintedCount"] = 2;
                preview.Report.CreateDocument(false);
                }

              // This temporary PDF is the input for signing and is deleted only after a successful
              // signature.
              string sPdfPath = Path.Combine(Path.GetTempPath(), "");
              preview.Report.PrintingSystem.ExportToPdf(sPdfPath);

              X509Store store = new X509Store(StoreLocation.CurrentUser);
              store.Open(OpenFlags.ReadOnly);
              X509Certificate2 certSigner = null;
              // The loop does not break, so if several certificates have exactly this subject, the
              // last one in the store wins.
              foreach (X509Certificate2 cert in store.Certificates)
                {
                if (cert.Subject == SubjectName)
                  certSigner = cert;
                }

              if (certSigner != null)
                {
                Org.BouncyCastle.X509.X509CertificateParser parser = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain holds only the signer certificate, converted from its raw bytes into
                // the BouncyCastle type iTextSharp needs.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { parser.ReadCertificate(certSigner.RawData) };
                IExternalSignature signature = new X509Certificate2Signature(certSigner, "");
                PdfReader reader = new PdfReader(sPdfPath);
                FileStream fsOutput = new FileStream(OutputPath, FileMode.Create);
                PdfStamper stamper = PdfStamper.CreateSignature(reader, fsOutput, '\0');
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                // The offset moves the box 140 points right. The last-page variant therefore spans
                // 160 to 310 horizontally and 5 to 50 vertically, while the first-page box spans
                // 20 to 170 and 10 to 60.
                int iOffset = 140;
                string sPosition = Owner.ReportContext.GetParameterValue("").ToString().Trim();

                if (sPosition == "")
                  {
                  appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(20f, 10f, 170f, 60f), 1, "");
                  }
                else if (sPosition == "")
                  {
                  appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(20 + iOffset, 5f, 170 + iOffset, 50f), reader.NumberOfPages, "");
                  }
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;

                if (ShowMessage)
                  {
                  // SingleOrDefault throws when more than one window is visible. That exception
                  // ends the method through the catch below.
                  System.Windows.Window wndActive = System.Windows.Application.Current.Windows
                    .OfType<System.Windows.Window>()
                    .SingleOrDefault(IsWindowVisible);
                  if (wndActive != null)
                    wndActive.Activate();
                  AutoClosingMessageBox.Show("", "", 100);
                  }

                // Creates a CMS detached signature with no revocation data or timestamp. The 0
                // size estimate lets iTextSharp choose the reserved space.
                MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, CryptoStandard.CMS);
                File.Delete(sPdfPath);
                }
              }
            }
          }
        catch (Exception ex)
          {
          // The result is not used, and the method returns normally after the message.
          System.Windows.MessageBoxResult mbrResult = System.Windows.MessageBox.Show(ex.Message);
          }
        }

      //************************************************************************
      private static bool IsWindowVisible(System.Windows.Window wnd)
        {
        return wnd.Visibility == System.Windows.Visibility.Visible;
        }

      //************************************************************************
      private sealed class PrintPreviewContext
        {
        /// <summary>
        /// Back-reference whose own Owner supplies the handlers removed when the form closes.
        /// </summary>
        public ReportDataContext Owner;
        public XtraReport Report;
        public ReportPrintTool PrintTool;

        public void OnPrintFormClosed(object sender, FormClosedEventArgs e)
          {
          Form fToClose = sender as Form;
          // Both handlers are removed before disposal so the closed form no longer holds
          // references to the ClsReport.
          fToClose.KeyUp -= new KeyEventHandler(Owner.Owner.OnEscapeKeyPressed);
          fToClose.Activated -= new EventHandler(Owner.Owner.OnPreviewActivated);
          fToClose.Dispose();
          PrintTool.Dispose();
          PrintTool = null;
          Report.Dispose();
          Report = null;
          // The second collection reclaims objects whose finalizers ran during
          // WaitForPendingFinalizers.
          GC.Collect();
          GC.WaitForPendingFinalizers();
          GC.Collect();
          }
        }
      }

    //************************************************************************
    private sealed partial class ExportContext
      {
      /// <summary>
      /// Back-reference to the ClsReport this export belongs to. The other fields carry the
      /// export's settings as plain values.
      /// </summary>
      public ClsReport Owner;
      public string PageList;
      public DataSet ReportData;
      public string ExportTitle;
      public bool IsPreview;
      public int Copies;
      public bool IsSilent;
      public string ReportTitle;
      public DataTable ParameterTable;
      public string PrinterName2;
      public string DisplayName;
      public string PrinterName;
      private static EventHandler cachedHandler;
      }
    //************************************************************************

    }// public partial class ClsReport : MarshalByRefObject
  }//namespace SysReport
