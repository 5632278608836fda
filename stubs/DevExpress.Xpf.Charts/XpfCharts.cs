// Stand-in for DevExpress charts for WPF, namespace DevExpress.Xpf.Charts (the library's newer name) and the
// XAML namespace http://schemas.devexpress.com/winfx/2008/xaml/charts, written for this project because the
// DevExpress libraries are not available here. Only what the project's code uses.
//
// The project names the chart library by both namespaces, sometimes in one part and on one XAML chart
// (651_CytaVel), and passes charts between them (651 hands a DevExpress.Xpf.Charts.ChartControl to 430's
// ExportImage(DevExpress.Wpf.Charts.ChartControl)). So there is one chart model, in DevExpress.Wpf.Charts,
// and the types here extend it: the XAML namespace maps to this namespace, and its ChartControl is also a
// DevExpress.Wpf.Charts.ChartControl, whose Diagram and Legend accept the diagrams and legends of either name.
// Series here is an interface implemented by this namespace's series classes, because each of them must be
// both a Series of this namespace and the matching DevExpress.Wpf.Charts series class.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;
using W = DevExpress.Wpf.Charts;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/charts", "dxc")]

namespace DevExpress.Xpf.Charts
{
    // Same members and values as the DevExpress.Wpf.Charts enums they stand for.
    public enum NumericFormat { General, Number, Percent }
    public enum PointView { Values, ArgumentAndValues }
    public enum ResolveOverlappingMode { Default, HideOverlapped }

    public class NumericOptions : W.NumericOptions
    {
        public new NumericFormat Format
        {
            get { return (NumericFormat)base.Format; }
            set { base.Format = (W.NumericFormat)value; }
        }
    }

    public class PointOptions : W.PointOptions
    {
        public new PointView PointView
        {
            get { return (PointView)base.PointView; }
            set { base.PointView = (W.PointView)value; }
        }
    }

    public class SeriesLabel : W.SeriesLabel
    {
        public new ResolveOverlappingMode ResolveOverlappingMode
        {
            get { return (ResolveOverlappingMode)base.ResolveOverlappingMode; }
            set { base.ResolveOverlappingMode = (W.ResolveOverlappingMode)value; }
        }
        public void SetVisible(bool visible) { Visible = visible; }
    }

    // The members every series has (see DevExpress.Wpf.Charts.Series, which implements them).
    public interface Series
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        object DataSource { get; set; }
        string ArgumentDataMember { get; set; }
        string ValueDataMember { get; set; }
        W.SeriesLabel Label { get; set; }
        W.PointOptions PointOptions { get; set; }
        bool ShowInLegend { get; set; }
    }

    public class BarSideBySideSeries2D : W.BarSideBySideSeries2D, Series { }
    public class BarSeries3D : W.BarSeries3D, Series { }
    public class LineSeries2D : W.LineSeries2D, Series { }
    public class PieSeries2D : W.PieSeries2D, Series { }
    public class PieSeries3D : W.PieSeries3D, Series { }

    // The series of a diagram seen as this namespace's series; it shares the diagram's collection.
    public class SeriesCollection : IEnumerable<Series>
    {
        readonly W.SeriesCollection items;
        internal SeriesCollection(W.SeriesCollection items) { this.items = items; }

        public int Count { get { return items.Count; } }
        public Series this[int index] { get { return (Series)items[index]; } }
        public void Add(Series series) { items.Add((W.Series)series); }
        public void AddRange(params Series[] series) { foreach (Series s in series) Add(s); }
        public bool Remove(Series series) { return items.Remove((W.Series)series); }
        public void Clear() { items.Clear(); }
        public IEnumerator<Series> GetEnumerator() { foreach (W.Series s in items) yield return (Series)s; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class AxisY2D : W.AxisY2D { }
    public class AxisY3D : W.AxisY3D { }

    public abstract class Diagram : W.Diagram
    {
        protected Diagram() { Series = new SeriesCollection(base.Series); }
        public new SeriesCollection Series { get; private set; }
    }

    public abstract class Diagram2D : Diagram { }
    public abstract class Diagram3D : Diagram { }

    public class XYDiagram2D : Diagram2D
    {
        public W.AxisY2D AxisY { get; set; } = new AxisY2D();
    }

    public class SimpleDiagram2D : Diagram2D { }

    public class XYDiagram3D : Diagram3D
    {
        public W.AxisY3D AxisY { get; set; } = new AxisY3D();
    }

    public class SimpleDiagram3D : Diagram3D { }

    public class Legend : W.Legend { }

    public class ChartControl : W.ChartControl
    {
        public ChartControl() { Legend = new Legend(); }
    }
}

// Namespaces the project imports with `using` but takes no type from: one internal marker each, so they exist.
namespace DevExpress.Xpf.Core { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Printing { internal static class NamespaceMarker { } }
