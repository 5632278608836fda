// Stand-in for DevExpress XtraReports report controls (DevExpress.XtraReports.UI), written for this
// project because the DevExpress libraries are not available here. Only what the project's code uses.
// The control tree, bindings and settings are held as set; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
    public class PrintOnPageEventArgs : EventArgs
    {
        public PrintOnPageEventArgs(int pageIndex, int pageCount) { PageIndex = pageIndex; PageCount = pageCount; }
        public int PageIndex { get; private set; }
        public int PageCount { get; private set; }
    }

    public delegate void PrintOnPageEventHandler(object sender, PrintOnPageEventArgs e);

    // Names of report-script handlers attached to a control's events.
    public class XRControlEvents
    {
        public string OnBeforePrint { get; set; } = "";
        public string OnPrintOnPage { get; set; } = "";
    }

    public class XRBinding
    {
        public XRBinding(string propertyName, object dataSource, string dataMember)
            : this(propertyName, dataSource, dataMember, "") { }
        public XRBinding(string propertyName, object dataSource, string dataMember, string formatString)
        {
            PropertyName = propertyName;
            DataSource = dataSource;
            DataMember = dataMember;
            FormatString = formatString ?? "";
        }
        public string PropertyName { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public string FormatString { get; set; }
    }

    public class XRBindingCollection : IEnumerable<XRBinding>
    {
        readonly List<XRBinding> items = new List<XRBinding>();
        internal XRBindingCollection() { }

        public int Count { get { return items.Count; } }
        public XRBinding this[int index] { get { return items[index]; } }
        // The binding of the given control property, or null when that property is not bound.
        public XRBinding this[string propertyName]
        {
            get { return items.Find(b => string.Equals(b.PropertyName, propertyName, StringComparison.Ordinal)); }
        }

        public void Add(XRBinding binding)
        {
            if (binding == null) throw new ArgumentNullException("binding");
            items.Add(binding);
        }
        public void AddRange(XRBinding[] bindings) { foreach (XRBinding b in bindings) Add(b); }
        public void Remove(XRBinding binding) { items.Remove(binding); }
        public void Clear() { items.Clear(); }
        public IEnumerator<XRBinding> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    // Child controls; adding a control makes this collection's owner its Parent.
    public class XRControlCollection : CollectionBase
    {
        readonly XRControl owner;
        internal XRControlCollection(XRControl owner) { this.owner = owner; }

        public XRControl this[int index] { get { return (XRControl)List[index]; } }
        public int Add(XRControl control) { return List.Add(control); }
        public void AddRange(XRControl[] controls) { foreach (XRControl c in controls) Add(c); }
        public void Insert(int index, XRControl control) { List.Insert(index, control); }
        public void Remove(XRControl control) { List.Remove(control); }
        public bool Contains(XRControl control) { return List.Contains(control); }
        public int IndexOf(XRControl control) { return List.IndexOf(control); }

        // Controls with the given name (case-insensitive), searching nested controls when asked.
        public XRControl[] Find(string name, bool searchAllChildren)
        {
            var found = new List<XRControl>();
            FindInto(this, name, searchAllChildren, found);
            return found.ToArray();
        }
        static void FindInto(XRControlCollection controls, string name, bool deep, List<XRControl> found)
        {
            foreach (XRControl c in controls)
            {
                if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) found.Add(c);
                if (deep) FindInto(c.Controls, name, true, found);
            }
        }

        protected override void OnValidate(object value)
        {
            if (!(value is XRControl)) throw new ArgumentException("Only report controls can be added.", "value");
            base.OnValidate(value);
        }
        protected override void OnInsertComplete(int index, object value)
        {
            var control = (XRControl)value;
            if (control.Parent != null && control.Parent != owner) control.Parent.Controls.Remove(control);
            control.Parent = owner;
        }
        protected override void OnRemoveComplete(int index, object value) { ((XRControl)value).Parent = null; }
        protected override void OnClear() { foreach (XRControl c in InnerList) c.Parent = null; }
        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            ((XRControl)oldValue).Parent = null;
            ((XRControl)newValue).Parent = owner;
        }
    }

    public class XRControl : Component
    {
        Font font;

        public XRControl()
        {
            Controls = new XRControlCollection(this);
            DataBindings = new XRBindingCollection();
        }

        public string Name { get; set; } = "";
        public virtual string Text { get; set; } = "";
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public XRControl Parent { get; internal set; }
        public XRControlCollection Controls { get; private set; }
        public XRBindingCollection DataBindings { get; private set; }
        public XRControlEvents Scripts { get; } = new XRControlEvents();

        // A control without its own font uses its parent's.
        public Font Font
        {
            get { return font ?? (Parent != null ? Parent.Font : SystemFonts.DefaultFont); }
            set { font = value; }
        }
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;
        public Color BorderColor { get; set; } = Color.Black;
        public float BorderWidth { get; set; } = 1;
        public BorderSide Borders { get; set; }
        public PaddingInfo Padding { get; set; }
        public TextAlignment TextAlignment { get; set; } = TextAlignment.TopLeft;
        public string StyleName { get; set; } = "";
        public string XlsxFormatString { get; set; } = "";

        public float LeftF { get; set; }
        public float TopF { get; set; }
        public float WidthF { get; set; }
        public float HeightF { get; set; }
        public PointF LocationF
        {
            get { return new PointF(LeftF, TopF); }
            set { LeftF = value.X; TopF = value.Y; }
        }
        public SizeF SizeF
        {
            get { return new SizeF(WidthF, HeightF); }
            set { WidthF = value.Width; HeightF = value.Height; }
        }

        // The report at the top of this control's parent chain.
        public XtraReport RootReport
        {
            get
            {
                XRControl c = this;
                while (c.Parent != null) c = c.Parent;
                return c as XtraReport;
            }
        }

        // Depth-first search of the nested controls for the first one with the given name.
        public XRControl FindControl(string name, bool ignoreCase)
        {
            StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (XRControl c in Controls)
            {
                if (string.Equals(c.Name, name, cmp)) return c;
                XRControl inner = c.FindControl(name, ignoreCase);
                if (inner != null) return inner;
            }
            return null;
        }

        // Raised while a report document is built; the stand-in does not build documents.
        public event PrintEventHandler BeforePrint;
        public event PrintOnPageEventHandler PrintOnPage;
    }

    public class XRSummary
    {
        public string FormatString { get; set; } = "";
    }

    public class XRLabel : XRControl
    {
        public XRSummary Summary { get; } = new XRSummary();
    }

    public class XRTableCell : XRLabel { }
    public class XRCheckBox : XRControl { }
    public class XRLine : XRControl { }
    public class XRBarCode : XRControl { }

    public class XRRichText : XRControl
    {
        public string Rtf { get; set; } = "";
        public string Html { get; set; } = "";
    }

    // Typed view of a control's child collection (table rows, row cells): same storage, same parents.
    public class XRTypedControlCollection<T> : IEnumerable<T> where T : XRControl
    {
        readonly XRControlCollection controls;
        internal XRTypedControlCollection(XRControlCollection controls) { this.controls = controls; }
        public int Count { get { return controls.Count; } }
        public T this[int index] { get { return (T)controls[index]; } }
        public int Add(T item) { return controls.Add(item); }
        public void AddRange(T[] items) { foreach (T item in items) controls.Add(item); }
        public void Remove(T item) { controls.Remove(item); }
        public void Clear() { controls.Clear(); }
        public IEnumerator<T> GetEnumerator() { foreach (XRControl c in controls) yield return (T)c; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class XRTableRow : XRControl
    {
        public XRTableRow() { Cells = new XRTypedControlCollection<XRTableCell>(Controls); }
        public XRTypedControlCollection<XRTableCell> Cells { get; private set; }

        // Replaces the row's cells with the given ones.
        public void SetCellRange(params XRTableCell[] cells)
        {
            Cells.Clear();
            Cells.AddRange(cells);
        }
    }

    public class XRTable : XRControl
    {
        public XRTable() { Rows = new XRTypedControlCollection<XRTableRow>(Controls); }
        public XRTypedControlCollection<XRTableRow> Rows { get; private set; }
    }

    public class SubreportBase : XRControl
    {
        public XtraReport ReportSource { get; set; }
    }

    // A subreport whose report comes from ReportSource or, when that is not set, from a layout file.
    public class XRSubreport : SubreportBase
    {
        public string ReportSourceUrl { get; set; } = "";
    }

    public class XRControlStyle
    {
        public string Name { get; set; } = "";
        public PaddingInfo Padding { get; set; }
    }

    public class PivotGridAppearance
    {
        public Font Font { get; set; } = SystemFonts.DefaultFont;
    }

    public class PivotGridAppearances
    {
        public PivotGridAppearance Cell { get; } = new PivotGridAppearance();
        public PivotGridAppearance CustomTotalCell { get; } = new PivotGridAppearance();
        public PivotGridAppearance FieldHeader { get; } = new PivotGridAppearance();
        public PivotGridAppearance FieldValue { get; } = new PivotGridAppearance();
        public PivotGridAppearance FieldValueGrandTotal { get; } = new PivotGridAppearance();
        public PivotGridAppearance FieldValueTotal { get; } = new PivotGridAppearance();
        public PivotGridAppearance FilterSeparator { get; } = new PivotGridAppearance();
        public PivotGridAppearance GrandTotalCell { get; } = new PivotGridAppearance();
        public PivotGridAppearance HeaderGroupLine { get; } = new PivotGridAppearance();
        public PivotGridAppearance Lines { get; } = new PivotGridAppearance();
        public PivotGridAppearance TotalCell { get; } = new PivotGridAppearance();
    }

    public class PivotGridStyles
    {
        public XRControlStyle CellStyle { get; set; }
    }

    public class XRPivotGrid : XRControl
    {
        public PivotGridAppearances Appearance { get; } = new PivotGridAppearances();
        public PivotGridStyles Styles { get; } = new PivotGridStyles();
    }

    public class CalculatedField
    {
        public string Name { get; set; } = "";
        public string Expression { get; set; } = "";
    }

    public enum BandKind { DetailReport }

    public abstract class Band : XRControl
    {
        public abstract BandKind BandKind { get; }
    }

    public class DetailReportBand : Band
    {
        public override BandKind BandKind { get { return BandKind.DetailReport; } }
        public object DataSource { get; set; }
        public string DataMember { get; set; } = "";
    }
}
