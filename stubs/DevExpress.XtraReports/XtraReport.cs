// Stand-in for DevExpress XtraReports (XtraReport, ReportPrintTool, preview form), written for this
// project because the DevExpress libraries are not available here. Only what the project's code uses.
// A report here holds what the code sets (data source, bands, controls, watermark, options). Building the
// document, previewing, printing, exporting and reading/writing .repx layout files is the vendor's
// renderer and serializer: those members throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraReports.UI
{
    public class XRWatermark
    {
        public string Text { get; set; } = "";
        public DirectionMode TextDirection { get; set; }
        public Font Font { get; set; } = SystemFonts.DefaultFont;
        public int TextTransparency { get; set; }
        public bool ShowBehind { get; set; } = true;
    }

    public abstract class XtraReportBase : XRControl
    {
        protected XtraReportBase() { Bands = new XRTypedControlCollection<Band>(Controls); }
        public object DataSource { get; set; }
        public string DataMember { get; set; } = "";
        // The report's bands: its child controls.
        public XRTypedControlCollection<Band> Bands { get; private set; }
    }

    public class XtraReport : XtraReportBase
    {
        internal const string RenderingNotSupported =
            "Building, previewing, printing and exporting report documents is not part of the DevExpress stand-in (it needs the vendor's report renderer).";
        const string LayoutNotSupported =
            "Report layout (.repx) files are DevExpress' own format; reading and writing them is not part of the DevExpress stand-in.";

        public XtraReport()
        {
            PrintingSystem = new PrintingSystemBase();
        }

        public PrintingSystemBase PrintingSystem { get; private set; }
        public PageList Pages { get { return PrintingSystem.Pages; } }
        public XRWatermark Watermark { get; } = new XRWatermark();
        public ExportOptions ExportOptions { get; } = new ExportOptions();
        // The printer settings and print controller printing uses; the code sets them before Print.
        public PrintDocument PrintDocument { get; } = new PrintDocument();
        public List<CalculatedField> CalculatedFields { get; } = new List<CalculatedField>();
        public object DataAdapter { get; set; }
        public PaperKind PaperKind { get; set; }
        public string ScriptsSource { get; set; } = "";
        public string ScriptReferencesString { get; set; } = "";

        public static XtraReport FromFile(string path, bool loadState)
        {
            var report = new XtraReport();
            report.LoadLayout(path);
            return report;
        }

        public void LoadLayout(string fileName) { throw new NotSupportedException(LayoutNotSupported); }
        public void LoadLayout(Stream stream) { throw new NotSupportedException(LayoutNotSupported); }
        public void LoadLayoutFromXml(string fileName) { throw new NotSupportedException(LayoutNotSupported); }
        public void SaveLayout(string fileName) { throw new NotSupportedException(LayoutNotSupported); }
        public void SaveLayoutToXml(string fileName) { throw new NotSupportedException(LayoutNotSupported); }

        public void CreateDocument() { CreateDocument(false); }
        public void CreateDocument(bool buildPagesInBackground) { throw new NotSupportedException(RenderingNotSupported); }
        public void ShowPreview() { throw new NotSupportedException(RenderingNotSupported); }
        public void ShowPreviewDialog() { throw new NotSupportedException(RenderingNotSupported); }
        public void Print() { throw new NotSupportedException(RenderingNotSupported); }
        public void ExportToPdf(string path) { PrintingSystem.ExportToPdf(path, ExportOptions.Pdf); }
        public void ExportToXls(string path) { throw new NotSupportedException(RenderingNotSupported); }
        public void ShowDesignerDialog() { throw new NotSupportedException(UserDesigner.XRDesignFormEx.DesignerNotSupported); }

        // Closes a preview opened by ShowPreview; the stand-in never opens one, so there is nothing to close.
        public void ClosePreview() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { PrintingSystem.Dispose(); PrintDocument.Dispose(); }
            base.Dispose(disposing);
        }
    }

    // Shows a report's document in a preview form or prints it.
    public class ReportPrintTool : IDisposable
    {
        public ReportPrintTool(XtraReport report)
        {
            if (report == null) throw new ArgumentNullException("report");
            Report = report;
            PreviewForm = new PrintPreviewFormEx { PrintingSystem = report.PrintingSystem };
        }

        public XtraReport Report { get; private set; }
        public PrintingSystemBase PrintingSystem { get { return Report.PrintingSystem; } }
        public PrintPreviewFormEx PreviewForm { get; private set; }

        public void ShowPreview() { throw new NotSupportedException(XtraReport.RenderingNotSupported); }
        public void ShowPreviewDialog() { throw new NotSupportedException(XtraReport.RenderingNotSupported); }
        public void Print() { throw new NotSupportedException(XtraReport.RenderingNotSupported); }

        public void Dispose()
        {
            if (PreviewForm != null && !PreviewForm.IsDisposed) PreviewForm.Dispose();
        }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    // The bar manager of the preview form; its first bar is the preview toolbar.
    public class PrintBarManager : DevExpress.XtraBars.BarManager
    {
        public PrintBarManager() { new DevExpress.XtraBars.Bar(this, "Toolbar"); }
    }

    public class PrintPreviewFormEx : Form
    {
        public PrintBarManager PrintBarManager { get; } = new PrintBarManager();
        public PrintingSystemBase PrintingSystem { get; set; }
    }
}
