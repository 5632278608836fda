/*
 * Steel column model: symmetric and drawn behind the axes, with its single section read from the
 * SteelColumn XAML resource and stacked from zero to value.
 */
using System.Windows;
using DevExpress.Wpf.Charts.Native;
namespace DevExpress.Wpf.Charts {
	public class SteelColumnBar2DModel : SymmetricBar2DModel {
		protected internal override bool ActualInFrontOfAxes { get { return false; } }
		public override string/*!*/ ModelName {
			get { return "Steel Column"; }
		}
		public SteelColumnBar2DModel() : base(new PredefinedBar2DSection("Bar2D/SteelColumn.xaml", new Thickness(3, 20, 3, 0), 0, 0, 0, 32, 6, Bar2DStackedDrawingOrder.FromZeroToValue)) { }
	}
}
