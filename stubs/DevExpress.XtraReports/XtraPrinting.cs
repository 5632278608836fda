// Stand-in for DevExpress XtraPrinting (printing system, bricks, export options), written for this
// project because the DevExpress libraries are not available here. Only what the project's code uses.
// Laying out pages and writing PDF/XLSX files is the vendor's renderer and is not part of the stand-in:
// those members throw NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace DevExpress.XtraPrinting
{
    [Flags]
    public enum BorderSide { None = 0, Left = 1, Top = 2, Right = 4, Bottom = 8, All = Left | Top | Right | Bottom }

    public enum TextAlignment
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight
    }

    // Named only by a using alias in 662_SmReport; no member of it is used.
    public enum PageInfo { }

    public struct PaddingInfo
    {
        public PaddingInfo(float all) : this(all, all, all, all) { }
        public PaddingInfo(float left, float right, float top, float bottom)
        {
            Left = left; Right = right; Top = top; Bottom = bottom;
        }
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
        public override string ToString() { return string.Format("{0}, {1}, {2}, {3}", Left, Right, Top, Bottom); }
    }

    public enum XlsxExportMode { SingleFile }
    public enum PrintingPermissions { None }
    public enum ChangingPermissions { None }

    public enum PrintingSystemCommand
    {
        Export, ExportFile, ExportGraphic, ExportCsv, ExportTxt, ExportXls, ExportXlsx, ExportXps,
        SendFile, SendGraphic, SendXls
    }

    // A control that shows a printing system (the preview); handed to command handlers.
    public interface IPrintControl { }

    // A command handler is asked by the printing system whether it takes over a command.
    public interface ICommandHandler
    {
        bool CanHandleCommand(PrintingSystemCommand command, IPrintControl control);
    }

    public class PermissionsOptions
    {
        public PrintingPermissions PrintingPermissions { get; set; }
        public ChangingPermissions ChangingPermissions { get; set; }
        public bool EnableCopying { get; set; } = true;
    }

    public class PdfPasswordSecurityOptions
    {
        public PermissionsOptions PermissionsOptions { get; } = new PermissionsOptions();
    }

    public class PdfDocumentOptions
    {
        public string Application { get; set; } = "";
        public string Author { get; set; } = "";
    }

    public class PdfExportOptions
    {
        public bool Compressed { get; set; }
        public PdfPasswordSecurityOptions PasswordSecurityOptions { get; } = new PdfPasswordSecurityOptions();
        public PdfDocumentOptions DocumentOptions { get; } = new PdfDocumentOptions();
    }

    public class XlsxExportOptions
    {
        public XlsxExportMode ExportMode { get; set; }
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
        public XlsxExportOptions Xlsx { get; } = new XlsxExportOptions();
    }

    // A printed element on a page: its place and size in document units. Bricks can hold inner bricks.
    public class Brick
    {
        public PointF Location { get; set; }
        public SizeF Size { get; set; }
        public IList<Brick> InnerBricks { get; } = new List<Brick>();
    }

    // A brick that draws something (text, lines, borders).
    public class VisualBrick : Brick { }

    // A document page; its inner bricks are what is printed on it.
    public class Page : Brick { }

    public class PageList : IEnumerable<Page>
    {
        readonly List<Page> pages = new List<Page>();
        public int Count { get { return pages.Count; } }
        public Page this[int index] { get { return pages[index]; } }
        public void Add(Page page) { pages.Add(page); }
        public void Clear() { pages.Clear(); }
        public IEnumerator<Page> GetEnumerator() { return pages.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return pages.GetEnumerator(); }
    }

    public class Document
    {
        readonly PrintingSystemBase ps;
        internal Document(PrintingSystemBase ps) { this.ps = ps; }
        public int PageCount { get { return ps.Pages.Count; } }
    }

    public class PrintDocumentEventArgs : EventArgs
    {
        public PrintDocumentEventArgs(PrintDocument printDocument) { PrintDocument = printDocument; }
        public PrintDocument PrintDocument { get; private set; }
    }

    public delegate void PrintDocumentEventHandler(object sender, PrintDocumentEventArgs e);

    public class PrintingSystemBase : IDisposable
    {
        readonly List<ICommandHandler> commandHandlers = new List<ICommandHandler>();

        public PrintingSystemBase()
        {
            Pages = new PageList();
            Document = new Document(this);
        }

        public PageList Pages { get; private set; }
        public Document Document { get; private set; }

        // Raised when printing starts, so handlers can pick the printer; the stand-in never prints.
        public event PrintDocumentEventHandler StartPrint;

        public void AddCommandHandler(ICommandHandler handler)
        {
            if (handler == null) throw new ArgumentNullException("handler");
            if (!commandHandlers.Contains(handler)) commandHandlers.Add(handler);
        }

        // Bricks (on any page, at any depth) whose rectangle overlaps another brick of the same page.
        public ArrayList GetIntersectedBricks()
        {
            var result = new ArrayList();
            foreach (Page page in Pages)
            {
                var all = new List<Brick>();
                var it = new Native.NestedBrickIterator(page.InnerBricks);
                while (it.MoveNext()) all.Add(it.CurrentBrick);
                for (int i = 0; i < all.Count; i++)
                    for (int j = 0; j < all.Count; j++)
                        if (i != j && IsIntersected(all[i], all[j])) { result.Add(all[i]); break; }
            }
            return result;
        }

        static bool IsIntersected(Brick a, Brick b)
        {
            var ra = new RectangleF(a.Location, a.Size);
            var rb = new RectangleF(b.Location, b.Size);
            return ra.Left < rb.Right && rb.Left < ra.Right && ra.Top < rb.Bottom && rb.Top < ra.Bottom;
        }

        public void ExportToPdf(string path) { ExportToPdf(path, new PdfExportOptions()); }
        public void ExportToPdf(string path, PdfExportOptions options)
        {
            throw new NotSupportedException("PDF export of a report document is not part of the DevExpress stand-in (report rendering needs the vendor library).");
        }

        public void Dispose() { Pages.Clear(); }
    }
}

namespace DevExpress.XtraPrinting.Drawing
{
    public enum DirectionMode { Horizontal, Vertical, ForwardDiagonal, BackwardDiagonal }
}

namespace DevExpress.XtraPrinting.Native
{
    // Walks a brick list depth first: each brick, then its inner bricks, then the next brick.
    public class NestedBrickIterator
    {
        readonly Stack<IEnumerator<Brick>> stack = new Stack<IEnumerator<Brick>>();

        public NestedBrickIterator(IEnumerable<Brick> bricks)
        {
            stack.Push(bricks.GetEnumerator());
        }

        public Brick CurrentBrick { get; private set; }

        public bool MoveNext()
        {
            if (CurrentBrick != null && CurrentBrick.InnerBricks.Count > 0)
                stack.Push(CurrentBrick.InnerBricks.GetEnumerator());
            while (stack.Count > 0)
            {
                if (stack.Peek().MoveNext()) { CurrentBrick = stack.Peek().Current; return true; }
                stack.Pop();
            }
            CurrentBrick = null;
            return false;
        }
    }
}
