/*
 * Flat glass bar model: symmetric and drawn behind the axes, with its single section read from the
 * FlatGlass XAML resource and stacked from zero to value.
 */
using System.Windows;
using System.Windows.Media.Animation;
using DevExpress.Wpf.Charts.Native;
namespace DevExpress.Wpf.Charts {
	public class FlatGlassBar2DModel : SymmetricBar2DModel {
		protected internal override bool ActualInFrontOfAxes { get { return false; } }
		public override string/*!*/ ModelName {
			get { return "Flat Glass Bar"; }
		}
		public FlatGlassBar2DModel() : base(new PredefinedBar2DSection("Bar2D/FlatGlass.xaml", new Thickness(5, 5, 5, 0), 0, 0, 0, 0, 10, Bar2DStackedDrawingOrder.FromZeroToValue)) { }
	}
}
