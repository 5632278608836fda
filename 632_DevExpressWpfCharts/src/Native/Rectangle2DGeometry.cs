/*
 * Stretches a shape drawing as a nine-patch grid. Calculate splits each element geometry by an
 * inner rectangle into corner, edge and centre patches held as Bounds2DData. Arrange then clears
 * and rebuilds the patch transforms to fit a size and location. Corners keep their size, the top
 * and bottom edge patches stretch horizontally, the side edge patches stretch vertically and the
 * centre stretches both ways. Calculate must run before Arrange or any bounds helper, because the
 * nine patch fields are unset until then. DrawContent renders the elements, each given this grid,
 * into a new child visual.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Collections.Generic;
namespace DevExpress.Wpf.Charts.Native {
	public class Rectangle2DGeometry {
		/// <summary>
		/// The height VerticalScale uses when a fixed-height grid has collapsed below its top and
		/// bottom rows.
		/// </summary>
		const double MinHeightInPixels = 1;
		readonly List<Rectangle2DElementGeometry>/*!*/ elementGeometryList;
		Bounds2DData topLeft;
		Bounds2DData top;
		Bounds2DData topRight; 
		Bounds2DData middleLeft;
		Bounds2DData middle;
		Bounds2DData middleRight;
		Bounds2DData bottomLeft;
		Bounds2DData bottom;
		Bounds2DData bottomRight;
		/// <summary>
		/// The union of all element bounds before splitting; the inner rectangle and every patch
		/// corner are measured from it.
		/// </summary>
		Rect initialBounds;
		/// <summary>
		/// Returns null when no shape gives an element geometry, so callers must check the result.
		/// The union starts from an empty rect, so the initial bounds cover only the shapes.
		/// </summary>
		public static Rectangle2DGeometry/*!*/ CreateInstance(List<Shape>/*!*/ shapes, SolidColorBrush targetBrush) {
			List<Rectangle2DElementGeometry> elementGeometryList = new List<Rectangle2DElementGeometry>();
			Rect initialBounds = Rect.Empty;
			foreach (Shape shape in shapes) {
				Rectangle2DElementGeometry elementGeometry = Rectangle2DElementGeometry.CreateInstance(shape, targetBrush);
				if (elementGeometry != null) {
					elementGeometryList.Add(elementGeometry);
					initialBounds.Union(elementGeometry.Initial.Bounds);
				}
			}
			return elementGeometryList.Count != 0 ? new Rectangle2DGeometry(elementGeometryList, initialBounds) : null;
		}
		protected Rect InitialBounds { get { return initialBounds; } }
		public Bounds2DData TopLeft { get { return topLeft; } }
		public Bounds2DData Top { get { return top; } }
		public Bounds2DData TopRight { get { return topRight; } }
		public Bounds2DData MiddleLeft { get { return middleLeft; } }
		public Bounds2DData Middle { get { return middle; } }
		public Bounds2DData MiddleRight { get { return middleRight; } }
		public Bounds2DData BottomLeft { get { return bottomLeft; } }
		public Bounds2DData Bottom { get { return bottom; } }
		public Bounds2DData BottomRight { get { return bottomRight; } }
		protected Rectangle2DGeometry(List<Rectangle2DElementGeometry>/*!*/ elementGeometryList, Rect initialBounds) {
			this.elementGeometryList = elementGeometryList;
			this.initialBounds = initialBounds;
		}
		/// <summary>
		/// Moves the patch centre to the origin and flips it vertically, so later translations
		/// position patch centres directly.
		/// </summary>
		void Align(Bounds2DData/*!*/ data) {
			Point center = MathUtils.CalcCenter(data.Bounds);
			data.AddTransform(new TranslateTransform(-center.X, -center.Y));
			data.AddTransform(new ScaleTransform(1.0, -1.0));
		}
		/// <summary>
		/// Places the rows from the top of a size.Height box toward decreasing y and the columns
		/// left to right across the rounded actual width, each patch translated to its centre, then
		/// moves the whole grid so that location is its centre.
		/// </summary>
		void ArrangeCore(XYDiagram2DDomain/*!*/ domain, Point location, Size size) {
			int barWidth = CalcActualWidth();
			double heightOffset = size.Height / 2.0 - this.top.Bounds.Height / 2.0;
			double topHeightOffset = heightOffset - this.top.Bounds.Height / 2.0 - this.middle.Bounds.Height / 2.0;
			double bottomHeightOffset = topHeightOffset - this.middle.Bounds.Height / 2.0 - this.bottom.Bounds.Height / 2.0;
			double topLeftPointX = -barWidth / 2.0 + this.topLeft.Bounds.Width / 2.0;
			double topPointX = topLeftPointX + this.topLeft.Bounds.Width / 2.0 + this.top.Bounds.Width / 2.0;
			double topRightPointX = topPointX + this.top.Bounds.Width / 2.0 + this.topRight.Bounds.Width / 2.0;
			this.topLeft.AddTransform(new TranslateTransform(topLeftPointX, heightOffset));
			this.top.AddTransform(new TranslateTransform(topPointX, heightOffset));
			this.topRight.AddTransform(new TranslateTransform(topRightPointX, heightOffset));
			this.middleLeft.AddTransform(new TranslateTransform(topLeftPointX, topHeightOffset));
			this.middle.AddTransform(new TranslateTransform(topPointX, topHeightOffset));
			this.middleRight.AddTransform(new TranslateTransform(topRightPointX, topHeightOffset));
			this.bottomLeft.AddTransform(new TranslateTransform(topLeftPointX, bottomHeightOffset));
			this.bottom.AddTransform(new TranslateTransform(topPointX, bottomHeightOffset));
			this.bottomRight.AddTransform(new TranslateTransform(topRightPointX, bottomHeightOffset));
			AddTransform(new TranslateTransform(location.X, location.Y));
		}
		/// <summary>
		/// Runs right after ClearTransform in both Arrange methods; the scaling and placement steps
		/// assume patches centred at the origin.
		/// </summary>
		protected void Align() {
			Align(this.topLeft);
			Align(this.top);
			Align(this.topRight);
			Align(this.middleLeft);
			Align(this.middle);
			Align(this.middleRight);
			Align(this.bottomLeft);
			Align(this.bottom);
			Align(this.bottomRight);
		}
		/// <summary>
		/// Gives the same Transform instance to all nine patches.
		/// </summary>
		protected void AddTransform(Transform transform) {
			this.topLeft.AddTransform(transform);
			this.top.AddTransform(transform);
			this.topRight.AddTransform(transform);
			this.middleLeft.AddTransform(transform);
			this.middle.AddTransform(transform);
			this.middleRight.AddTransform(transform);
			this.bottomLeft.AddTransform(transform);
			this.bottom.AddTransform(transform);
			this.bottomRight.AddTransform(transform);
		}
		protected void ClearTransform() {
			this.topLeft.ClearTransform();
			this.top.ClearTransform();
			this.topRight.ClearTransform();
			this.middleLeft.ClearTransform();
			this.middle.ClearTransform();
			this.middleRight.ClearTransform();
			this.bottomLeft.ClearTransform();
			this.bottom.ClearTransform();
			this.bottomRight.ClearTransform();
		}
		/// <summary>
		/// The drawing comes from CreateDrawing, where a subclass may attach a clip, and each
		/// element draws into it given this grid. The guideline set holds one X guideline and one Y
		/// guideline, each at 0. When supportHitTest is true, the new visual is tagged with
		/// seriesPoint.
		/// </summary>
		protected void DrawContent(DrawingVisual visualHolder, SeriesPoint seriesPoint, bool supportHitTest, bool invertedBrush) {
			DrawingGroup drawing = CreateDrawing();
			foreach (Rectangle2DElementGeometry elementGeometry in elementGeometryList)
				elementGeometry.DrawContent(drawing, this, invertedBrush);
			{
				DrawingVisual visual = new DrawingVisual();
				using (DrawingContext context = visual.RenderOpen()) {
					context.PushGuidelineSet(new GuidelineSet(new double[1], new double[1]));
					context.DrawDrawing(drawing);
					context.Pop();
				}
				visualHolder.Children.Add(visual);
				if (supportHitTest)
					ChartControl.SetHitTestInfo(visual, seriesPoint);
			}
		}
		/// <summary>
		/// Measures the three columns from the current patch bounds and defers to the virtual
		/// overload, which Bar2DGeometry overrides.
		/// </summary>
		protected void HorizontalScale(XYDiagram2DDomain/*!*/ domain, double width) {
			HorizontalScale(domain, width,
					CalcLeftBounds(),
					CalcVerticalMiddleBounds(),
					CalcRightBounds());
		}
		/// <summary>
		/// Only the middle column is scaled, and the side columns keep their width. For example, a
		/// width of 30 with sides of 5 and 5 and a middle of 10 gives scale 2. When the sides
		/// exceed the width, the middle scales to 0. A zero-width middle leaves the grid untouched
		/// and avoids a division by zero.
		/// </summary>
		protected virtual void HorizontalScale(XYDiagram2DDomain/*!*/ domain, double width, Rect leftBounds, Rect middleBounds, Rect rightBounds) {
			if (middleBounds.Width == 0)
				return;
			double offsetsWidth = leftBounds.Width + rightBounds.Width;
			double newWidth = offsetsWidth > width
				? 0 : width - offsetsWidth;
			double scaleX = newWidth / middleBounds.Width;
			ScaleTransform transform = new ScaleTransform(scaleX, 1);
			top.AddTransform(transform);
			middle.AddTransform(transform);
			bottom.AddTransform(transform);
		}
		/// <summary>
		/// Scales the middle row to the height left after the top and bottom rows. For example, a
		/// height of 40, rows of 6 and 4 and a middle of 15 give scaleY 2. A zero-height middle
		/// returns early.
		/// </summary>
		protected void VerticalScale(XYDiagram2DDomain/*!*/ domain, double height, bool isFixedHeight) {
			Rect topBounds = CalcTopBounds();
			Rect middleBounds = CalcHorizontalMiddleBounds();
			Rect bottomBounds = CalcBottomBounds();
			if (middleBounds.Height == 0)
				return;
			double offsetsHeight = topBounds.Height + bottomBounds.Height;
			double newHeight = offsetsHeight > height
				? 0 : height - offsetsHeight;
			double scaleY = newHeight / middleBounds.Height;
			ScaleTransform transform = new ScaleTransform(1, scaleY);
			middleLeft.AddTransform(transform);
			middle.AddTransform(transform);
			middleRight.AddTransform(transform);
			// With a fixed height and a collapsed middle, the caps themselves shrink. delta is how
			// far they exceed the height, which is raised to at least MinHeightInPixels. For
			// example, with caps of 6 and 4 and a height of 5, delta is 5 and the ratio 1.5,
			// giving a top coefficient of (6 − 3.75)/6 = 0.375 and a bottom coefficient of (4 −
			// 2.5/1.5)/4 ≈ 0.583.
			if (isFixedHeight && scaleY == 0) {
				double topCoefficient = 1, bottomCoefficient = 1;
				if (height < MinHeightInPixels)
					height = MinHeightInPixels;
				double delta = offsetsHeight - height;
				// When only one cap exists, it absorbs all of delta. When neither exists, the
				// bottom coefficient is 0 and the top coefficient stays 1.
				if (topBounds.Height != 0 && bottomBounds.Height != 0) {
					double offsetsRatio = topBounds.Height / bottomBounds.Height;
					topCoefficient = (topBounds.Height - (delta / 2.0) * offsetsRatio) / topBounds.Height;
					bottomCoefficient = (bottomBounds.Height - (delta / 2.0) / offsetsRatio) / bottomBounds.Height;
				}
				else if (topBounds.Height == 0)
					bottomCoefficient = bottomBounds.Height != 0 ? (bottomBounds.Height - delta) / bottomBounds.Height : 0;
				else topCoefficient = (topBounds.Height - delta) / topBounds.Height;
				transform = new ScaleTransform(1, topCoefficient);
				topLeft.AddTransform(transform);
				top.AddTransform(transform);
				topRight.AddTransform(transform);
				transform = new ScaleTransform(1, bottomCoefficient);
				bottomLeft.AddTransform(transform);
				bottom.AddTransform(transform);
				bottomRight.AddTransform(transform);
			}
		}
		/// <summary>
		/// Checks the lower bound first, so if left exceeds right, values below left give left and
		/// all others give right.
		/// </summary>
		protected double ClampValue(double value, double left, double right) {
			if (value < left) return left; else if (value > right) return right;
			return value;
		}
		/// <summary>
		/// Each of these six helpers unions one row or one column of patches, using their current
		/// Bounds.
		/// </summary>
		protected Rect CalcTopBounds() {
			Rect bounds = this.topLeft.Bounds;
			bounds.Union(this.top.Bounds);
			bounds.Union(this.topRight.Bounds);
			return bounds;
		}
		protected Rect CalcHorizontalMiddleBounds() {
			Rect bounds = this.middleLeft.Bounds;
			bounds.Union(this.middle.Bounds);
			bounds.Union(this.middleRight.Bounds);
			return bounds;
		}
		protected Rect CalcBottomBounds() {
			Rect bounds = this.bottomLeft.Bounds;
			bounds.Union(this.bottom.Bounds);
			bounds.Union(this.bottomRight.Bounds);
			return bounds;
		}
		protected Rect CalcLeftBounds() {
			Rect bounds = this.topLeft.Bounds;
			bounds.Union(this.middleLeft.Bounds);
			bounds.Union(this.bottomLeft.Bounds);
			return bounds;
		}
		protected Rect CalcVerticalMiddleBounds() {
			Rect bounds = this.top.Bounds;
			bounds.Union(this.middle.Bounds);
			bounds.Union(this.bottom.Bounds);
			return bounds;
		}
		protected Rect CalcRightBounds() {
			Rect bounds = this.topRight.Bounds;
			bounds.Union(this.middleRight.Bounds);
			bounds.Union(this.bottomRight.Bounds);
			return bounds;
		}
		/// <summary>
		/// Sums the three column widths and rounds to an int; both ArrangeCore methods use this as
		/// the bar width, and Bar2DGeometry also uses it for its clip.
		/// </summary>
		protected int CalcActualWidth() {
			Rect leftBounds = CalcLeftBounds();
			return (int)MathUtils.StrongRound(leftBounds.Width + 
				CalcVerticalMiddleBounds().Width + 
				CalcRightBounds().Width);
		}
		protected virtual DrawingGroup CreateDrawing() {
			return new DrawingGroup();
		}
		/// <summary>
		/// Clamps each edge so the inner rect stays inside the initial bounds and right and bottom
		/// never pass left and top. For example, bounds 20 wide with insets of 15 and 10 give left
		/// 15, and right is raised from 10 to 15, so the width is 0.
		/// </summary>
		protected virtual Rect CalcInnerBounds(Thickness thickness) {
			double left = ClampValue(initialBounds.Left + thickness.Left, initialBounds.Left, initialBounds.Right);
			double right = ClampValue(initialBounds.Right - thickness.Right, left, initialBounds.Right);
			double top = ClampValue(initialBounds.Top + thickness.Top, initialBounds.Top, initialBounds.Bottom);
			double bottom = ClampValue(initialBounds.Bottom - thickness.Bottom, top, initialBounds.Bottom);
			return new Rect(left, top, right - left, bottom - top);
		}
		/// <summary>
		/// Splits every element by the inner rect, then builds each patch from two opposite corners
		/// between the outer and inner rectangles. For example, the top patch runs from the inner
		/// left at the initial top to the inner top right.
		/// </summary>
		public void Calculate(Thickness thickness) {
			Rect innerBounds = CalcInnerBounds(thickness);
			foreach (Rectangle2DElementGeometry elementGeometry in elementGeometryList)
				elementGeometry.Split(innerBounds);
			this.topLeft = new Bounds2DData(initialBounds.TopLeft, innerBounds.TopLeft);
			this.top = new Bounds2DData(new Point(innerBounds.Left, initialBounds.Top), innerBounds.TopRight);
			this.topRight = new Bounds2DData(initialBounds.TopRight, innerBounds.TopRight);
			this.middleLeft = new Bounds2DData(new Point(initialBounds.Left, innerBounds.Top), innerBounds.BottomLeft);
			this.middle = new Bounds2DData(innerBounds.TopLeft, innerBounds.BottomRight);
			this.middleRight = new Bounds2DData(innerBounds.TopRight, new Point(initialBounds.Right, innerBounds.Bottom));
			this.bottomLeft = new Bounds2DData(initialBounds.BottomLeft, innerBounds.BottomLeft);
			this.bottom = new Bounds2DData(innerBounds.BottomLeft, new Point(innerBounds.Right, initialBounds.Bottom));
			this.bottomRight = new Bounds2DData(innerBounds.BottomRight, initialBounds.BottomRight);
		}
		/// <summary>
		/// Clears the previous layout and centres the patches, scales both axes, then places them;
		/// the height here is fixed, so the caps may shrink to fit.
		/// </summary>
		public void Arrange(XYDiagram2DDomain domain, Point location, Size size) {
			ClearTransform();
			Align();
			VerticalScale(domain, size.Height, true);
			HorizontalScale(domain, size.Width);
			ArrangeCore(domain, location, size);
		}
		/// <summary>
		/// The plain grid always draws with invertedBrush false.
		/// </summary>
		public virtual void DrawContent(DrawingVisual/*!*/ visualHolder, SeriesPoint seriesPoint, bool supportHitTest) {
			DrawContent(visualHolder, seriesPoint, supportHitTest, false);
		}
	}
}
