/*
 * Lays out a bar drawn as a nine-patch Rectangle2DGeometry between a zero point and a value on an
 * XY diagram. Arrange is the entry point. It resets the transforms, centres each patch, stretches
 * the middle row to the segment height and scales the columns to the argument width. It then
 * places the patches around the bar centre and stores a clip rectangle, which CreateDrawing
 * applies later, so Arrange must run before DrawContent. Negative bars are centred on the opposite
 * side of the zero point from positive ones. invertedModel flips the whole bar and selects the
 * non-inverted brush.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Collections.Generic;
namespace DevExpress.Wpf.Charts.Native {
	public class Bar2DGeometry : Rectangle2DGeometry {
		readonly bool negativeBar;
		readonly bool invertedModel;
		readonly double topOffset;
		readonly double bottomOffset;
		readonly double paddingsStretchingWidth;
		readonly double minWidth;
		Rect clippingBounds;
		/// <summary>
		/// Collects element geometries the same way as the base CreateInstance, but also passes the
		/// offsets and flags on to the bar.
		/// </summary>
		public static Bar2DGeometry/*!*/ CreateInstance(List<Shape>/*!*/ shapes, double topOffset, double bottomOffset, double paddingsStretchingWidth, double minWidth, bool negativeBar, bool invertedModel, SolidColorBrush targetBrush) {
			List<Rectangle2DElementGeometry> elementGeometryList = new List<Rectangle2DElementGeometry>();
			Rect initialBounds = Rect.Empty;
			foreach (Shape shape in shapes) {
				Rectangle2DElementGeometry elementGeometry = Rectangle2DElementGeometry.CreateInstance(shape, targetBrush);
				if (elementGeometry != null) {
					elementGeometryList.Add(elementGeometry);
					initialBounds.Union(elementGeometry.Initial.Bounds);
				}
			}
			return elementGeometryList.Count != 0 ? new Bar2DGeometry(elementGeometryList, initialBounds, topOffset, bottomOffset, paddingsStretchingWidth, minWidth, negativeBar, invertedModel) : null;
		}
		Bar2DGeometry(List<Rectangle2DElementGeometry>/*!*/ elementGeometryList, Rect initialBounds, double topOffset, double bottomOffset, 
			double paddingsStretchingWidth, double minWidth, bool negativeBar, bool invertedModel) : base(elementGeometryList, initialBounds) {
			this.topOffset = topOffset;
			this.bottomOffset = bottomOffset;
			this.negativeBar = negativeBar;
			this.invertedModel = invertedModel;
			this.paddingsStretchingWidth = paddingsStretchingWidth;
			this.minWidth = minWidth;
		}
		/// <summary>
		/// Below paddingsStretchingWidth the side columns shrink as well as the middle, each by the
		/// factor width / paddingsStretchingWidth. For example, with a stretching width of 10, a
		/// width of 6 and a left column of 5, delta is −4 and scaleX is (5 − 4·5/10)/5 = 0.6. A
		/// zero-width column, or a stretching width of 0 or less, gets scale 0. At or above the
		/// threshold, the base class scales only the middle column.
		/// </summary>
		protected override void HorizontalScale(XYDiagram2DDomain/*!*/ domain, double width, Rect leftBounds, Rect middleBounds, Rect rightBounds) {
			if (width < this.paddingsStretchingWidth) {
				double delta = width - this.paddingsStretchingWidth;
				double scaleX = leftBounds.Width > 0 && this.paddingsStretchingWidth > 0
						? (leftBounds.Width + delta * leftBounds.Width / this.paddingsStretchingWidth) / leftBounds.Width : 0;
				ScaleTransform transform = new ScaleTransform(scaleX, 1);
				TopLeft.AddTransform(transform);
				MiddleLeft.AddTransform(transform);
				BottomLeft.AddTransform(transform);
				// The middle width is whatever the stretching width leaves after both side
				// columns, rather than middleBounds.Width, so the middle column gets the same
				// ratio as the sides.
				double middleBoundsWidth = this.paddingsStretchingWidth - leftBounds.Width - rightBounds.Width;
				scaleX = middleBoundsWidth > 0 && this.paddingsStretchingWidth > 0
						? (middleBoundsWidth + delta * middleBoundsWidth / this.paddingsStretchingWidth) / middleBoundsWidth : 0;
				transform = new ScaleTransform(scaleX, 1);
				Top.AddTransform(transform);
				Middle.AddTransform(transform);
				Bottom.AddTransform(transform);
				scaleX = rightBounds.Width > 0 && this.paddingsStretchingWidth > 0
						? (rightBounds.Width + delta * rightBounds.Width / this.paddingsStretchingWidth) / rightBounds.Width : 0;
				transform = new ScaleTransform(scaleX, 1);
				TopRight.AddTransform(transform);
				MiddleRight.AddTransform(transform);
				BottomRight.AddTransform(transform);
			}
			else 
				base.HorizontalScale(domain, width, leftBounds, middleBounds, rightBounds);
		}
		/// <summary>
		/// Places the rows from the top of a barHeight-tall box toward decreasing y, and the
		/// columns left to right across the rounded actual width, aiming each translation at a
		/// patch centre. For example, with barHeight 20, top row 4, middle 12 and bottom 4, the row
		/// centres are 8, 0 and −8.
		/// </summary>
		void ArrangeCore(XYDiagram2DDomain/*!*/ domain, double argument, int yOffset, int barHeight, int overlapping, double barWidth, int fixedOffset) {
			int barWidthActual = CalcActualWidth();
			double heightOffset = barHeight / 2.0 - this.Top.Bounds.Height / 2.0;
			double topHeightOffset = heightOffset - this.Top.Bounds.Height / 2.0 - this.Middle.Bounds.Height / 2.0;
			double bottomHeightOffset = topHeightOffset - this.Middle.Bounds.Height / 2.0 - this.Bottom.Bounds.Height / 2.0;
			double topLeftPointX = -barWidthActual / 2.0 + this.TopLeft.Bounds.Width / 2.0;
			double topPointX = topLeftPointX + this.TopLeft.Bounds.Width / 2.0 + this.Top.Bounds.Width / 2.0;
			double topRightPointX = topPointX + this.Top.Bounds.Width / 2.0 + this.TopRight.Bounds.Width / 2.0;
			this.TopLeft.AddTransform(new TranslateTransform(topLeftPointX, heightOffset));
			this.Top.AddTransform(new TranslateTransform(topPointX, heightOffset));
			this.TopRight.AddTransform(new TranslateTransform(topRightPointX, heightOffset));
			this.MiddleLeft.AddTransform(new TranslateTransform(topLeftPointX, topHeightOffset));
			this.Middle.AddTransform(new TranslateTransform(topPointX, topHeightOffset));
			this.MiddleRight.AddTransform(new TranslateTransform(topRightPointX, topHeightOffset));
			this.BottomLeft.AddTransform(new TranslateTransform(topLeftPointX, bottomHeightOffset));
			this.Bottom.AddTransform(new TranslateTransform(topPointX, bottomHeightOffset));
			this.BottomRight.AddTransform(new TranslateTransform(topRightPointX, bottomHeightOffset));
			// The flip comes before the final translate, so it mirrors the bar about its own
			// centre and not about the diagram origin.
			if (this.invertedModel) {
				ScaleTransform transform = new ScaleTransform(1.0, -1.0);
				AddTransform(transform);
			}
			Point location = CalcBoundsCenter(domain, argument, yOffset, barHeight, overlapping, barWidthActual, fixedOffset);
			AddTransform(new TranslateTransform(location.X, location.Y));
		}
		/// <summary>
		/// Here barWidth is in pixels, because CalcBoundsCenter passes the patch width. Both edges
		/// are snapped, and their midpoint becomes the centre, so the bar sits on the same rounded
		/// edges that Arrange uses for its width.
		/// </summary>
		double CalcActualArgument(XYDiagram2DDomain domain, double argument, double barWidth) {
			Point pt = domain.GetDiagramPoint(argument, 0, false);
			double left = MathUtils.StrongRound(pt.X - barWidth / 2 + 0.5);
			double right = MathUtils.StrongRound(pt.X + barWidth / 2 + 0.5);
			return (left + right) / 2.0;
		}
		/// <summary>
		/// Moves the value end away from the zero point by topOffset: it subtracts for negative
		/// bars and adds for positive bars, matching the side each kind of bar lies on.
		/// </summary>
		double GetValuePointY(XYDiagram2DDomain domain, double argument, double value) {
			Point pt = domain.GetRoundedDiagramPoint(argument, value, false);
			return negativeBar ? pt.Y - topOffset : pt.Y + topOffset;
		}
		/// <summary>
		/// Always measures at value 0, then pushes the zero end back past the zero point by
		/// bottomOffset, so the bar length includes both section offsets.
		/// </summary>
		double GetZeroPointY(XYDiagram2DDomain domain, double argument, double value) {
			Point pt = domain.GetRoundedDiagramPoint(argument, 0, false);
			return negativeBar ? pt.Y + bottomOffset : pt.Y - bottomOffset;
		}
		/// <summary>
		/// Truncates the distance and adds one, so coinciding ends still give a height of 1. For
		/// example, a positive bar with zero Y 200, value Y 150, top offset 2 and bottom offset 3
		/// gives ends at 197 and 152, so the height is 45 + 1 = 46.
		/// </summary>
		int CalcHeight(XYDiagram2DDomain domain, double argument, double value) {
			double barZeroPointY = GetZeroPointY(domain, argument, 0);
			double barValuePointY = GetValuePointY(domain, argument, value);
			return (int)Math.Abs(barValuePointY - barZeroPointY) + 1;
		}
		/// <summary>
		/// Applies no section offsets: this is the raw pixel distance from zero to lowValue, the
		/// point where this stacked segment begins.
		/// </summary>
		int CalcYOffset(XYDiagram2DDomain domain, double argument, double value) {
			Point pt = domain.GetRoundedDiagramPoint(argument, 0, false);
			int result = (int)Math.Abs(domain.GetRoundedDiagramPoint(argument, value, false).Y - pt.Y);
			return result;
		}
		/// <summary>
		/// Uses the same centre as the patches but with overlapping set to 0, so the clip is
		/// exactly barHeight tall, at the place the segment would have without any overlap.
		/// </summary>
		Rect CalcClippingBounds(XYDiagram2DDomain domain, double argument, int yOffset, int barHeight, double barWidth, int fixedOffset) {
			int barWidthActual = CalcActualWidth();
			Point location = CalcBoundsCenter(domain, argument, yOffset, barHeight, 0, barWidthActual, fixedOffset);
			Rect result = new Rect(location.X - barWidthActual / 2.0, location.Y - barHeight / 2.0, barWidthActual, barHeight);
			return result;
		}
		/// <summary>
		/// X is the snapped argument centre plus fixedOffset. Y starts at the offset zero point and
		/// steps across yOffset, half the bar and any overlapping toward the bar's side. Negative
		/// bars step one extra pixel.
		/// </summary>
		Point CalcBoundsCenter(XYDiagram2DDomain domain, double argument, int yOffset, int barHeight, int overlapping, int barWidth, int fixedOffset) {
			double centerX = CalcActualArgument(domain, argument, barWidth) + fixedOffset;
			double centerY = GetZeroPointY(domain, argument, 0);
			if (negativeBar) {
				centerY -= barHeight / 2.0 + yOffset + overlapping +1;
			} else 
				centerY += barHeight / 2.0 + yOffset + overlapping;
			return new Point(centerX, centerY);
		}
		/// <summary>
		/// For a negative bar in a model that is not inverted, the top and bottom thicknesses swap,
		/// so the inset given as Top stays at the value end once the bar lies on the other side of
		/// zero. Inverted models are flipped whole in ArrangeCore and keep the thicknesses as
		/// given.
		/// </summary>
		protected override Rect CalcInnerBounds(Thickness thickness) {
			double left = ClampValue(InitialBounds.Left + thickness.Left,
				InitialBounds.Left, InitialBounds.Right);
			double right = ClampValue(InitialBounds.Right - thickness.Right,
				left, InitialBounds.Right);
			
			double topOffset = negativeBar && !invertedModel ? thickness.Bottom : thickness.Top;
			double bottomOffset = negativeBar && !invertedModel ? thickness.Top : thickness.Bottom;
			double top = ClampValue(InitialBounds.Top + topOffset,
				InitialBounds.Top, InitialBounds.Bottom);
			double bottom = ClampValue(InitialBounds.Bottom - bottomOffset,
				top, InitialBounds.Bottom);
			return new Rect(left, top, right - left, bottom - top);
		}
		/// <summary>
		/// Clips to the rectangle from the last Arrange; before any Arrange, clippingBounds is a
		/// zero-size rect at the origin.
		/// </summary>
		protected override DrawingGroup CreateDrawing() {
			DrawingGroup drawing = base.CreateDrawing();
			drawing.ClipGeometry = new RectangleGeometry(clippingBounds);
			return drawing;
		}
		/// <summary>
		/// lowValue and highValue bound one stacked segment, and maxValue is the top of the whole
		/// stack. With stretch set, the segment is lengthened by the top row's height, but only as
		/// far as maxValue's height. For example, with a high height of 50, a max of 52 and a top
		/// row of 4, 54 exceeds 52, so overlapping becomes 2.
		/// </summary>
		public void Arrange(XYDiagram2DDomain/*!*/ domain, double argument, double lowValue, double highValue,
				double maxValue, double barWidth, int fixedOffset, bool stretch, Bar2DStackedDrawingOrder drawingOrder) {
			ClearTransform();
			Align();
			int overlapping = stretch ? (int)Top.Bounds.Height : 0;
			int yOffset = CalcYOffset(domain, argument, lowValue);
			int barHeight = CalcHeight(domain, argument, highValue);
			int maxBarHeight = CalcHeight(domain, argument, maxValue);
			if (barHeight + overlapping > maxBarHeight)
				if (stretch)
					overlapping = maxBarHeight - barHeight;
			// Heights are measured from zero, so subtracting yOffset leaves just this segment. For
			// example, 50 − 30 gives 20.
			barHeight = barHeight - yOffset;
			VerticalScale(domain, barHeight + overlapping, false);
			// The stretched height is already applied, so flipping the sign only moves the centre
			// shift in CalcBoundsCenter to the other side.
			if (drawingOrder == Bar2DStackedDrawingOrder.FromValueToZero)
				overlapping = -overlapping;
			// Converts both edges from argument units into diagram X and rounds them to pixels, so
			// the width is a whole number of pixels.
			Point actualArgumentLeft = domain.GetDiagramPoint(argument - barWidth / 2.0, 0, false);
			Point actualArgumentRight = domain.GetDiagramPoint(argument + barWidth / 2.0, 0, false);
			double left = MathUtils.StrongRound(actualArgumentLeft.X + 0.5);
			double right = MathUtils.StrongRound(actualArgumentRight.X + 0.5);
			HorizontalScale(domain, right - left);
			ArrangeCore(domain, argument, yOffset, barHeight, overlapping, barWidth, fixedOffset);
			this.clippingBounds = CalcClippingBounds(domain, argument, yOffset, barHeight, barWidth, fixedOffset);
		}
		/// <summary>
		/// Passes invertedBrush as !invertedModel, whereas the base class always passes false.
		/// </summary>
		public override void DrawContent(DrawingVisual/*!*/ visualHolder, SeriesPoint seriesPoint, bool supportHitTest) {
			DrawContent(visualHolder, seriesPoint, supportHitTest, !invertedModel);
		}
		/// <summary>
		/// A zero-height segment gives an empty rect. Y is the raw pixel distance from zero to
		/// lowValue, not a diagram coordinate, and the height is CalcHeight(highValue) minus that
		/// distance, never below 0.
		/// </summary>
		public Rect CalculateValidRectangleForLabel(XYDiagram2DDomain domain, double argument, double lowValue, double highValue, double barWidth, int fixedOffset) {
			if (lowValue == highValue)
				return Rect.Empty;
			Point actualArgumentLeft = domain.GetDiagramPoint(argument - barWidth / 2.0, 0, false);
			Point actualArgumentRight = domain.GetDiagramPoint(argument + barWidth / 2.0, 0, false);
			double left = MathUtils.StrongRound(actualArgumentLeft.X + 0.5),
				right = MathUtils.StrongRound(actualArgumentRight.X + 0.5);
			Point location = new Point(left + fixedOffset, CalcYOffset(domain, argument, lowValue));
			Rect result = new Rect(location, new Size(right - left, Math.Max(0, CalcHeight(domain, argument, highValue) - (int)location.Y)));
			return result;
		}
	}
}
