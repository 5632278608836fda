/*
 * Chart element holding a numeric format and a decimal precision as dependency properties, exposed
 * to shared chart code through INumericOptions. Changing either property runs
 * ChartElementHelper.UpdateWithClearDiagramCache, so cached diagram data is rebuilt with the new
 * formatting.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using DevExpress.Wpf.Charts.Native;
using System.Windows.Threading;
using DevExpress.Charts.Native;
using DevExpress.Xpf.Charts.Native;

namespace DevExpress.Wpf.Charts {
	public class NumericOptions : ChartElement, DevExpress.Charts.Native.INumericOptions {
		static NumericOptions() {
			Type ownerType = typeof(NumericOptions);
			FormatProperty = DependencyProperty.Register("Format", typeof(NumericFormat), ownerType, 
				new FrameworkPropertyMetadata(NumericFormat.General, ChartElementHelper.UpdateWithClearDiagramCache));
			// Precision defaults to 2, and WPF runs ValidatePrecision on every value set,
			// rejecting those it refuses.
			PrecisionProperty = DependencyProperty.Register("Precision", typeof(int), ownerType, 
				new FrameworkPropertyMetadata(2, ChartElementHelper.UpdateWithClearDiagramCache),
				ValidatePrecision);
		}
		/// <summary>
		/// Accepts zero and above: 0 passes, -1 is refused.
		/// </summary>
		static bool ValidatePrecision(object value) {
			return (int)value >= 0;
		}
		public static readonly DependencyProperty FormatProperty;
		public static readonly DependencyProperty PrecisionProperty;

		/// <summary>
		/// The enum cast keeps the underlying number, so each NumericFormat member must have the
		/// same value as its NumericOptionsFormat counterpart.
		/// </summary>
		DevExpress.Charts.Native.NumericOptionsFormat DevExpress.Charts.Native.INumericOptions.Format { get { return (DevExpress.Charts.Native.NumericOptionsFormat)Format; } }

		[Description("Gets or sets a value that specifies the formatting applied to numeric values.")]
		public NumericFormat Format {
			get { return (NumericFormat)GetValue(FormatProperty); }
			set { SetValue(FormatProperty, value); }
		}
		[Description("Gets or sets the maximum number of digits displayed to the right of the decimal point.")]
		public int Precision {
			get { return (int)GetValue(PrecisionProperty); }
			set { SetValue(PrecisionProperty, value); }
		}
	}
}
