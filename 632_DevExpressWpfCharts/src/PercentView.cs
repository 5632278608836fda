/*
 * Declares the attached PercentOptions property, read and written on PointOptions through the
 * static accessors. Any change runs ChartElementHelper.ChangeOwnerAndUpdate.
 */
using System.Windows;
using DevExpress.Wpf.Charts.Native;

namespace DevExpress.Wpf.Charts {
	public class PercentView : DependencyObject {
		static PercentView() {
			PercentOptionsProperty = DependencyProperty.RegisterAttached("PercentOptions", typeof(PercentOptions), typeof(PercentView),
				new FrameworkPropertyMetadata(ChartElementHelper.ChangeOwnerAndUpdate));
		}
		public static readonly DependencyProperty PercentOptionsProperty;
		/// <summary>
		/// Design tools show this attached property only on types marked with PercentViewAttribute.
		/// </summary>
		[AttachedPropertyBrowsableWhenAttributePresent(typeof(PercentViewAttribute))]
		public static PercentOptions GetPercentOptions(PointOptions pointOptions) {
			return (PercentOptions)pointOptions.GetValue(PercentOptionsProperty);
		}
		public static void SetPercentOptions(PointOptions pointOptions, PercentOptions value) {
			pointOptions.SetValue(PercentOptionsProperty, value);
		}
	}
}
