// Stand-in for DevExpress charts for WPF, namespace DevExpress.Wpf.Charts (the library's older name),
// written for this project because the DevExpress libraries are not available here. Only what the
// project's code uses. The chart model (diagram, series, labels, options, legend) holds what the code sets;
// the chart control has no template, so nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Wpf.Charts
{
    public enum NumericFormat { General, Number, Percent }
    public enum PointView { Values, ArgumentAndValues }
    public enum ResolveOverlappingMode { Default, HideOverlapped }

    public class NumericOptions
    {
        int precision = 2;
        public NumericFormat Format { get; set; } = NumericFormat.General;
        // Digits after the decimal point; zero or more.
        public int Precision
        {
            get { return precision; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value", "Precision cannot be negative.");
                precision = value;
            }
        }
    }

    // How a point is shown in labels and legend items: what it shows, a text pattern, the value format.
    public class PointOptions
    {
        public PointView PointView { get; set; } = PointView.Values;
        public string Pattern { get; set; } = "";
        public NumericOptions ValueNumericOptions { get; set; } = new NumericOptions();
    }

    public class SeriesLabel
    {
        public bool Visible { get; set; } = true;
        public ResolveOverlappingMode ResolveOverlappingMode { get; set; } = ResolveOverlappingMode.Default;
    }

    public abstract class Series
    {
        public string Name { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; } = "";
        public string ValueDataMember { get; set; } = "";
        public SeriesLabel Label { get; set; }
        public PointOptions PointOptions { get; set; } = new PointOptions();
        public bool ShowInLegend { get; set; } = true;
    }

    public abstract class XYSeries : Series
    {
        public Brush Brush { get; set; }
    }

    // How bars are drawn.
    public abstract class Bar2DModel { }
    public class Quasi3DBar2DModel : Bar2DModel { }

    public abstract class BarSeries2D : XYSeries
    {
        public double BarWidth { get; set; }
        public Bar2DModel Model { get; set; }
    }

    public class BarSideBySideSeries2D : BarSeries2D { }
    public class BarSeries3D : XYSeries { }

    public class LineSeries2D : XYSeries
    {
        public bool MarkerVisible { get; set; } = true;
    }

    public abstract class PieSeries : Series
    {
        double holeRadiusPercent;
        // Radius of the hole in the middle, in percent of the pie's radius; 0 draws a full pie.
        public double HoleRadiusPercent
        {
            get { return holeRadiusPercent; }
            set
            {
                if (value < 0 || value > 100) throw new ArgumentOutOfRangeException("value", "HoleRadiusPercent must be between 0 and 100.");
                holeRadiusPercent = value;
            }
        }
        public PointOptions LegendPointOptions { get; set; }
    }

    public class PieSeries2D : PieSeries { }
    public class PieSeries3D : PieSeries { }

    public class SeriesCollection : Collection<Series>
    {
        public void AddRange(params Series[] series)
        {
            foreach (Series s in series) Add(s);
        }
        protected override void InsertItem(int index, Series item)
        {
            if (item == null) throw new ArgumentNullException("item");
            base.InsertItem(index, item);
        }
        protected override void SetItem(int index, Series item)
        {
            if (item == null) throw new ArgumentNullException("item");
            base.SetItem(index, item);
        }
    }

    public abstract class Axis
    {
        public NumericOptions NumericOptions { get; set; } = new NumericOptions();
    }

    public class AxisY2D : Axis { }
    public class AxisY3D : Axis { }

    // The area a chart draws its series in.
    public abstract class Diagram : Control
    {
        public SeriesCollection Series { get; } = new SeriesCollection();
    }

    public abstract class Diagram2D : Diagram { }
    public abstract class Diagram3D : Diagram { }

    public class XYDiagram2D : Diagram2D
    {
        public AxisY2D AxisY { get; set; } = new AxisY2D();
    }

    public class SimpleDiagram2D : Diagram2D { }

    public class XYDiagram3D : Diagram3D
    {
        public AxisY3D AxisY { get; set; } = new AxisY3D();
    }

    public class SimpleDiagram3D : Diagram3D { }

    public class Legend : Control
    {
        // Space between the legend and the diagram.
        public Thickness IndentFromDiagram { get; set; }
    }

    public class ChartControl : Control
    {
        public static readonly DependencyProperty DiagramProperty =
            DependencyProperty.Register("Diagram", typeof(Diagram), typeof(ChartControl), new PropertyMetadata(null));
        public static readonly DependencyProperty LegendProperty =
            DependencyProperty.Register("Legend", typeof(Legend), typeof(ChartControl), new PropertyMetadata(null));

        // A chart starts with a legend, so code can show or hide it without creating one.
        public ChartControl() { Legend = new Legend(); }

        public Diagram Diagram
        {
            get { return (Diagram)GetValue(DiagramProperty); }
            set { SetValue(DiagramProperty, value); }
        }

        public Legend Legend
        {
            get { return (Legend)GetValue(LegendProperty); }
            set { SetValue(LegendProperty, value); }
        }
    }
}
