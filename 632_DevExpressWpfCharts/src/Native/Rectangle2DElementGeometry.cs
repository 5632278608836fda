/*
 * Cuts a filled shape's outline into a three-by-three grid of pieces around a rectangle, so that
 * each piece can be transformed on its own and then redrawn as one fill. CreateInstance flattens
 * the shape's geometry and mixes its fill with a target brush. Split must run before DrawContent,
 * because it fills the nine piece geometries from the outline. DrawContent gives each non-empty
 * piece the transform of the matching piece of a Rectangle2DGeometry, merges the pieces and adds
 * one GeometryDrawing. Split appends to the pieces, so calling it twice duplicates them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DevExpress.Wpf.Charts.Native {
	public class Rectangle2DElementGeometry {
		public static Rectangle2DElementGeometry CreateInstance(Shape shape, SolidColorBrush targetBrush) {
			// Flattening turns curves into line segments, so each figure can be handled as a
			// polygon of points.
			PathGeometry geometry = ShapeExtractor.ExtractGeometry(shape).GetFlattenedPathGeometry();
			// Without a fill or geometry there is nothing to draw, and callers get null instead of
			// an instance.
			if (shape.Fill == null || geometry == null)
				return null;
			Brush brush = ColorUtils.NormalizeGradients(shape.Fill);
			brush = ColorUtils.MixBrush(brush, targetBrush);
			return new Rectangle2DElementGeometry(geometry, brush);
		}
		/// <summary>
		/// The nine grid pieces, empty until Split adds figures to them.
		/// </summary>
		PathGeometry top = new PathGeometry();
		PathGeometry topLeft = new PathGeometry();
		PathGeometry topRight = new PathGeometry();
		PathGeometry middle = new PathGeometry();
		PathGeometry middleLeft = new PathGeometry();
		PathGeometry middleRight = new PathGeometry();
		PathGeometry bottom = new PathGeometry();
		PathGeometry bottomLeft = new PathGeometry();
		PathGeometry bottomRight = new PathGeometry();
		PathGeometry initial;
		readonly Brush brush;
		public Geometry Initial { get { return initial; } }
		public Geometry TopLeft { get { return topLeft; } }
		public Geometry Top { get { return top; } }
		public Geometry TopRight { get { return topRight; } }
		public Geometry MiddleLeft { get { return middleLeft; } }
		public Geometry Middle { get { return middle; } }
		public Geometry MiddleRight { get { return middleRight; } }
		public Geometry BottomLeft { get { return bottomLeft; } }
		public Geometry Bottom { get { return bottom; } }
		public Geometry BottomRight { get { return bottomRight; } }
		Rectangle2DElementGeometry(PathGeometry initial, Brush brush) {
			this.initial = initial;
			this.brush = brush;
		}
		/// <summary>
		/// Merges the pieces in row order, top-left to bottom-right, into one path used for a
		/// single fill.
		/// </summary>
		PathGeometry GetGeometry() {
			PathGeometry pathGeometry = new PathGeometry();
			pathGeometry.AddGeometry(topLeft);
			pathGeometry.AddGeometry(top);
			pathGeometry.AddGeometry(topRight);
			pathGeometry.AddGeometry(middleLeft);
			pathGeometry.AddGeometry(middle);
			pathGeometry.AddGeometry(middleRight);
			pathGeometry.AddGeometry(bottomLeft);
			pathGeometry.AddGeometry(bottom);
			pathGeometry.AddGeometry(bottomRight);
			return pathGeometry;
		}
		/// <summary>
		/// An empty list gives an empty geometry; otherwise one closed, unstroked polygon starting
		/// at the first point.
		/// </summary>
		PathGeometry MakeGeometry(List<Point> points) {
			PathGeometry geometry = new PathGeometry();
			if (points.Count > 0) {
				PolyLineSegment segment = new PolyLineSegment(points, false);
				PathFigure figure = new PathFigure();
				figure.StartPoint = points[0];
				figure.Segments.Add(segment);
				figure.IsClosed = true;
				geometry.Figures.Add(figure);
			}
			return geometry;
		}
		/// <summary>
		/// Walks every polygon edge, including the closing edge from the last point back to the
		/// first. Points with smaller Y go to the top list, larger Y to the bottom, and points
		/// exactly on y go to both. Where an edge strictly crosses y, the crossing point is added
		/// to both lists, so each half stays a closed polygon. Example: square
		/// (0,0),(10,0),(10,10),(0,10) split at y=5 gives top (0,0),(10,0),(10,5),(0,5) and bottom
		/// (10,5),(10,10),(0,10),(0,5).
		/// </summary>
		void SplitPointsVertical(double y, List<Point> points, out List<Point> topPoints, out List<Point> bottomPoints) {
			topPoints = new List<Point>();
			bottomPoints = new List<Point>();
			if (points.Count == 0) {
				return;
			}
			for (int i = 0; i < points.Count; i++) {
				Point p1 = points[i];
				Point p2 = points[i == points.Count - 1 ? 0 : i + 1];
				if (p1.Y < y) {
					topPoints.Add(p1);
				} else if (p1.Y > y) {
					bottomPoints.Add(p1);
				} else {
					topPoints.Add(p1);
					bottomPoints.Add(p1);
				}
				if ((p1.Y < y && p2.Y > y) || (p1.Y > y && p2.Y < y)) {
					Point intersectionPoint;
					// Reached only when the edge strictly crosses y, so it cannot run parallel to
					// the horizontal line through (0,y) and (1,y).
					MathUtils.CalcLinesIntersection(p1, p2, new Point(0, y), new Point(1, y), false, out intersectionPoint);
					topPoints.Add(intersectionPoint);
					bottomPoints.Add(intersectionPoint);
				}
			}
		}
		/// <summary>
		/// Same walk as SplitPointsVertical, but against the vertical line at x, giving left and
		/// right halves.
		/// </summary>
		void SplitPointsHorizontal(double x, List<Point> points, out List<Point> leftPoints, out List<Point> rightPoints) {
			leftPoints = new List<Point>();
			rightPoints = new List<Point>();
			if (points.Count == 0) {
				return;
			}
			for (int i = 0; i < points.Count; i++) {
				Point p1 = points[i];
				Point p2 = points[i == points.Count - 1 ? 0 : i + 1];
				if (p1.X < x) {
					leftPoints.Add(p1);
				} else if (p1.X > x) {
					rightPoints.Add(p1);
				} else {
					leftPoints.Add(p1);
					rightPoints.Add(p1);
				}
				if ((p1.X < x && p2.X > x) || (p1.X > x && p2.X < x)) {
					Point intersectionPoint;
					MathUtils.CalcLinesIntersection(p1, p2, new Point(x, 0), new Point(x, 1), false, out intersectionPoint);
					leftPoints.Add(intersectionPoint);
					rightPoints.Add(intersectionPoint);
				}
			}
		}
		/// <summary>
		/// Each figure is cut first along the top and bottom edges of bounds into three bands, then
		/// each band along the left and right edges, giving nine point lists. Each list becomes one
		/// figure of the matching piece, and an empty list adds an empty geometry.
		/// </summary>
		public void Split(Rect bounds) {
			foreach (PathFigure figure in initial.Figures) {
				List<Point> points = ShapeExtractor.ExtractPoints(figure);
				List<Point> topPoints, middlePoints, bottomPoints, tlPoints, tPoints, trPoints, mlPoints, mPoints, mrPoints, blPoints, bPoints, brPoints;
				SplitPointsVertical(bounds.Top, points, out topPoints, out middlePoints);
				// The input list is read through the points parameter, so overwriting middlePoints
				// through out leaves that input intact.
				SplitPointsVertical(bounds.Bottom, middlePoints, out middlePoints, out bottomPoints);
				SplitPointsHorizontal(bounds.Left, topPoints, out tlPoints, out tPoints);
				SplitPointsHorizontal(bounds.Right, tPoints, out tPoints, out trPoints);
				SplitPointsHorizontal(bounds.Left, middlePoints, out mlPoints, out mPoints);
				SplitPointsHorizontal(bounds.Right, mPoints, out mPoints, out mrPoints);
				SplitPointsHorizontal(bounds.Left, bottomPoints, out blPoints, out bPoints);
				SplitPointsHorizontal(bounds.Right, bPoints, out bPoints, out brPoints);
				topLeft.AddGeometry(MakeGeometry(tlPoints));
				top.AddGeometry(MakeGeometry(tPoints));
				topRight.AddGeometry(MakeGeometry(trPoints));

				middleLeft.AddGeometry(MakeGeometry(mlPoints));
				middle.AddGeometry(MakeGeometry(mPoints));
				middleRight.AddGeometry(MakeGeometry(mrPoints));

				bottomLeft.AddGeometry(MakeGeometry(blPoints));
				bottom.AddGeometry(MakeGeometry(bPoints));
				bottomRight.AddGeometry(MakeGeometry(brPoints));
			}
		}
		/// <summary>
		/// Only pieces that received figures take a transform from rectangleGeometry; empty ones
		/// are skipped. The merged geometry is filled with the mixed brush and no pen.
		/// </summary>
		public void DrawContent(DrawingGroup drawingGroup, Rectangle2DGeometry rectangleGeometry, bool invertedBrush) {
			if (!topLeft.IsEmpty())
				topLeft.Transform = rectangleGeometry.TopLeft.Transform;
			if (!top.IsEmpty())
				top.Transform = rectangleGeometry.Top.Transform;
			if (!topRight.IsEmpty())
				topRight.Transform = rectangleGeometry.TopRight.Transform;
			if (!middleLeft.IsEmpty())
				middleLeft.Transform = rectangleGeometry.MiddleLeft.Transform;
			if (!middle.IsEmpty())
				middle.Transform = rectangleGeometry.Middle.Transform;
			if (!middleRight.IsEmpty())
				middleRight.Transform = rectangleGeometry.MiddleRight.Transform;
			if (!bottomLeft.IsEmpty())
				bottomLeft.Transform = rectangleGeometry.BottomLeft.Transform;
			if (!bottom.IsEmpty())
				bottom.Transform = rectangleGeometry.Bottom.Transform;
			if (!bottomRight.IsEmpty())
				bottomRight.Transform = rectangleGeometry.BottomRight.Transform;
			Geometry geometry = GetGeometry();
			// Mirrors the brush vertically about the centre of the merged bounds, so a gradient
			// runs upside down without moving the shape.
			if (invertedBrush) {
				Point center = MathUtils.CalcCenter(geometry.Bounds);
				brush.Transform = new ScaleTransform(1, -1, center.X, center.Y);
			}
			drawingGroup.Children.Add(new GeometryDrawing(brush, null, geometry));
		}
	}
}
