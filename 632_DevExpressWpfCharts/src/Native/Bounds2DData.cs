/*
 * Keeps a fixed rectangle built from two corner points and a growing group of transforms. Bounds
 * reports that rectangle after all transforms added so far, applied in the order they were added.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows;

namespace DevExpress.Wpf.Charts.Native {
	public class Bounds2DData {
		Rect bounds;
		TransformGroup transform = new TransformGroup();
		public Transform Transform { get { return transform; } }
		public Rect Bounds { get { return transform.TransformBounds(bounds); } }
		public Bounds2DData(Point p1, Point p2) {
			bounds = new Rect(p1, p2);
		}
		public void AddTransform(Transform transform) {
			this.transform.Children.Add(transform);
		}
		/// <summary>
		/// Replaces the group rather than emptying it, so a Transform read earlier still holds the
		/// old children.
		/// </summary>
		public void ClearTransform() {
			transform = new TransformGroup();
		}
	}
}
