/*
 * Abstract base for per-label data that keeps the SeriesLabel it was made for. It also offers two
 * checks: whether a Border adds nothing around its content, and whether a point's label has text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Charts.Native;
using DevExpress.Charts.Native;

namespace DevExpress.Wpf.Charts.Native {
	public abstract class SeriesLabelData {
		/// <summary>
		/// True only when both transforms equal Transform.Identity and all four margins and border
		/// thicknesses are zero.
		/// </summary>
		public static bool IsSimpleBorder(Border border) { 
			return border.LayoutTransform == Transform.Identity && border.RenderTransform == Transform.Identity &&
				border.Margin.Left == 0 && border.Margin.Top == 0 && border.Margin.Right == 0 && border.Margin.Bottom == 0 &&
				border.BorderThickness.Left == 0 && border.BorderThickness.Top == 0 && border.BorderThickness.Right == 0 && border.BorderThickness.Bottom == 0;
		}
		readonly SeriesLabel label;
		protected SeriesLabel Label { get { return label; } }
		public SeriesLabelData(SeriesLabel label) {
			this.label = label;
		}
		/// <summary>
		/// Content that is not a SeriesLabelItem counts as empty, as does null or empty text.
		/// </summary>
		public bool TextIsEmpty(PointGeometry pointGeometry) {
			SeriesLabelItem content = pointGeometry.LabelContentPresenter.Content as SeriesLabelItem;
			if (content == null)
				return true;
			if (!String.IsNullOrEmpty(content.Text))
				return false;
			return true;
		}
	}
}
