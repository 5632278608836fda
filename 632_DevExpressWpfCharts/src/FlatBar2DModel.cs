/*
 * Flat bar model: a symmetric model drawn behind the axes, built from one section read from the
 * Flat XAML resource, with stacked bars drawn from zero to value.
 */
using System.Windows;
using System.Windows.Media.Animation;
using DevExpress.Wpf.Charts.Native;
namespace DevExpress.Wpf.Charts {
	public class FlatBar2DModel : SymmetricBar2DModel {
		protected internal override bool ActualInFrontOfAxes { get { return false; } }
		public override string/*!*/ ModelName {
			get { return "Flat Bar"; }
		}
		public FlatBar2DModel() : base(new PredefinedBar2DSection("Bar2D/Flat.xaml", new Thickness(5, 4, 5, 0), 0, 0, 0, 0, 10, Bar2DStackedDrawingOrder.FromZeroToValue)) { }
	}
}
