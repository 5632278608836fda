using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalroTra
{
    /// <summary>
    /// The frame of a ConfirmGridView: a border line of BorderThickness drawn round it in
    /// BorderBrush, and Padding between that line and the rows.
    /// </summary>
    public partial class ConfirmGridView
    {
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding",
            typeof(Thickness), typeof(ConfirmGridView),
            new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness",
            typeof(Thickness), typeof(ConfirmGridView),
            new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush",
            typeof(Brush), typeof(ConfirmGridView),
            new FrameworkPropertyMetadata(SystemColors.ActiveBorderBrush, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        private Thickness Frame()
        {
            Thickness p = Padding, b = BorderThickness;
            return new Thickness(p.Left + b.Left, p.Top + b.Top, p.Right + b.Right, p.Bottom + b.Bottom);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Thickness f = Frame();
            double w = f.Left + f.Right, h = f.Top + f.Bottom;
            Size size = base.MeasureOverride(new Size(Math.Max(0, constraint.Width - w), Math.Max(0, constraint.Height - h)));
            return new Size(size.Width + w, size.Height + h);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Thickness f = Frame();
            base.ArrangeOverride(new Size(Math.Max(0, arrangeSize.Width - f.Left - f.Right), Math.Max(0, arrangeSize.Height - f.Top - f.Bottom)));
            if (f.Left != 0 || f.Top != 0)
            {
                foreach (UIElement element in InternalChildren)
                {
                    FrameworkElement child = element as FrameworkElement;
                    if (child == null) continue;
                    Rect slot = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot(child);
                    slot.Offset(f.Left, f.Top);
                    child.Arrange(slot);
                }
            }
            return arrangeSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Thickness b = BorderThickness;
            Brush brush = BorderBrush;
            if (brush == null) return;
            double w = ActualWidth, h = ActualHeight;
            if (b.Left > 0) dc.DrawRectangle(brush, null, new Rect(0, 0, Math.Min(b.Left, w), h));
            if (b.Right > 0) dc.DrawRectangle(brush, null, new Rect(Math.Max(0, w - b.Right), 0, Math.Min(b.Right, w), h));
            if (b.Top > 0) dc.DrawRectangle(brush, null, new Rect(0, 0, w, Math.Min(b.Top, h)));
            if (b.Bottom > 0) dc.DrawRectangle(brush, null, new Rect(0, Math.Max(0, h - b.Bottom), w, Math.Min(b.Bottom, h)));
        }
    }
}
