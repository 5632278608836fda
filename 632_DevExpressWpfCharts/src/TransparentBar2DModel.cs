/*
 * Transparent bar model: symmetric and drawn behind the axes, but stacked from value to zero. Its
 * static constructor sets DefaultStyleKey to its own type, so a style keyed by that type applies
 * to it.
 */
using System;
using System.Windows;
using DevExpress.Wpf.Charts.Native;
namespace DevExpress.Wpf.Charts {
	public class TransparentBar2DModel : SymmetricBar2DModel {
		static TransparentBar2DModel() {
			 Type type = typeof(TransparentBar2DModel);
			 FrameworkContentElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
		}
		protected internal override bool ActualInFrontOfAxes { get { return false; } }
		public override string/*!*/ ModelName {
			get { return "Transparent Bar"; }
		}
		public TransparentBar2DModel() : base(new PredefinedBar2DSection("Bar2D/Transparent.xaml", new Thickness(1, 1, 1, 0), 0, 0, 0, 0, 2, Bar2DStackedDrawingOrder.FromValueToZero)) { }
	}
}
