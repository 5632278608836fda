using System;
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// The row spacing that filter windows set on a GridLayout.
    /// </summary>
    public partial class GridLayout
    {
        #region GridLayoutRowSpacing
        /// <summary>
        /// Vertical space, in pixels, left between two neighbouring rows. The rows keep the sizes
        /// their definitions give; the layout adds the gaps below them.
        /// </summary>
        public static readonly DependencyProperty GridLayoutRowSpacingProperty = DependencyProperty.Register(
            "GridLayoutRowSpacing", typeof(double), typeof(GridLayout),
            new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double GridLayoutRowSpacing
        {
            get { return (double)GetValue(GridLayoutRowSpacingProperty); }
            set { SetValue(GridLayoutRowSpacingProperty, value); }
        }

        private double RowGaps()
        {
            double gap = GridLayoutRowSpacing;
            int rows = RowDefinitions.Count;
            return gap > 0 && rows > 1 ? gap * (rows - 1) : 0;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            PlaceChildren();
            double gaps = RowGaps();
            if (gaps == 0)
                return base.MeasureOverride(constraint);
            Size size = base.MeasureOverride(new Size(constraint.Width, Math.Max(0, constraint.Height - gaps)));
            return new Size(size.Width, size.Height + gaps);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double gaps = RowGaps();
            if (gaps == 0)
                return base.ArrangeOverride(arrangeSize);
            base.ArrangeOverride(new Size(arrangeSize.Width, Math.Max(0, arrangeSize.Height - gaps)));
            // Each child is moved down by one gap for every row above it, and a child that spans
            // rows also covers the gaps between them.
            double gap = GridLayoutRowSpacing;
            int last = RowDefinitions.Count - 1;
            foreach (UIElement element in InternalChildren)
            {
                FrameworkElement child = element as FrameworkElement;
                if (child == null) continue;
                Rect slot = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot(child);
                int row = Math.Min(Grid.GetRow(child), last);
                int span = Math.Min(Grid.GetRowSpan(child), last - row + 1);
                child.Arrange(new Rect(slot.X, slot.Y + row * gap, slot.Width, slot.Height + (span - 1) * gap));
            }
            return arrangeSize;
        }
        #endregion
    }

    /// <summary>A row of a GridLayout, set by its Height like any RowDefinition.</summary>
    public class GridLayoutRow : RowDefinition
    {
    }

    /// <summary>A column of a GridLayout, set by its Width like any ColumnDefinition.</summary>
    public class GridLayoutColumn : ColumnDefinition
    {
    }

    /// <summary>
    /// A background cell placed over rows and columns of a GridLayout (Grid.Row, Grid.Column and
    /// the spans), drawn in front of or behind the other children by its ZIndex.
    /// </summary>
    public class GridLayoutCell : Border
    {
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.Register(
            "ZIndex", typeof(int), typeof(GridLayoutCell), new PropertyMetadata(0, OnZIndexChanged));

        public int ZIndex
        {
            get { return (int)GetValue(ZIndexProperty); }
            set { SetValue(ZIndexProperty, value); }
        }

        private static void OnZIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Panel.SetZIndex((UIElement)d, (int)e.NewValue);
        }
    }
}
