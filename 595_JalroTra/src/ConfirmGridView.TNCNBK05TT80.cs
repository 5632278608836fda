using System.Windows;
using System.Windows.Media;

namespace JalroTra
{
    /// <summary>
    /// The frame line a filter window sets on its ConfirmGridView (046_TNCNBK05TT80 FrmLoc:
    /// BorderThickness="1"): a line of that width on each side, drawn in the system's border colour.
    /// </summary>
    public partial class ConfirmGridView
    {
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness",
            typeof(Thickness), typeof(ConfirmGridView),
            new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsRender));

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Thickness t = BorderThickness;
            double w = RenderSize.Width, h = RenderSize.Height;
            if (w <= 0 || h <= 0)
                return;
            Brush brush = SystemColors.ActiveBorderBrush;
            if (t.Left > 0) dc.DrawRectangle(brush, null, new Rect(0, 0, System.Math.Min(t.Left, w), h));
            if (t.Right > 0) dc.DrawRectangle(brush, null, new Rect(System.Math.Max(0, w - t.Right), 0, System.Math.Min(t.Right, w), h));
            if (t.Top > 0) dc.DrawRectangle(brush, null, new Rect(0, 0, w, System.Math.Min(t.Top, h)));
            if (t.Bottom > 0) dc.DrawRectangle(brush, null, new Rect(0, System.Math.Max(0, h - t.Bottom), w, System.Math.Min(t.Bottom, h)));
        }
    }
}
