using System;
using System.Windows;

namespace JalroTra
{
    /// <summary>
    /// Padding: the space left between the edge of a ConfirmGridView and its rows (a filter window
    /// sets Padding="0,0,2,0").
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

        protected override Size MeasureOverride(Size constraint)
        {
            Thickness p = Padding;
            double w = p.Left + p.Right, h = p.Top + p.Bottom;
            Size size = base.MeasureOverride(new Size(Math.Max(0, constraint.Width - w), Math.Max(0, constraint.Height - h)));
            return new Size(size.Width + w, size.Height + h);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Thickness p = Padding;
            base.ArrangeOverride(new Size(Math.Max(0, arrangeSize.Width - p.Left - p.Right), Math.Max(0, arrangeSize.Height - p.Top - p.Bottom)));
            if (p.Left != 0 || p.Top != 0)
            {
                // The rows are laid out from the top-left corner; each child is moved in by the padding.
                foreach (UIElement element in InternalChildren)
                {
                    FrameworkElement child = element as FrameworkElement;
                    if (child == null) continue;
                    Rect slot = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot(child);
                    slot.Offset(p.Left, p.Top);
                    child.Arrange(slot);
                }
            }
            return arrangeSize;
        }
    }
}
