/*
 * Builds the abstract model hierarchy for 2D bar series. Bar2DModel registers the
 * OverlapStackedBars dependency property and derives shared offsets and stacked drawing orders
 * from the positive and negative sections that a subclass supplies. PredefinedBar2DModel stores
 * two sections fixed at construction and always reports loading from resources.
 * SymmetricBar2DModel passes null for the negative section and fixes the drawing order to positive
 * then negative. Because a section may be null, each derived offset treats a missing section as
 * adding nothing, and the stacked order falls back.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;
using DevExpress.Wpf.Charts.Native;
using System.Collections.Generic;
namespace DevExpress.Wpf.Charts {
	public abstract class Bar2DModel : ChartElement {
		#region Dependency Properties
		public static readonly DependencyProperty OverlapStackedBarsProperty;
		#endregion
		#region Static Fields
		internal const Bar2DDrawingOrder DefaultDrawingOrder = Bar2DDrawingOrder.PositiveThenNegative;
		static Bar2DModel() {
			// Defaults to true, and each change of the value is routed through
			// ChartElementHelper.UpdateWithClearDiagramCache.
			OverlapStackedBarsProperty = DependencyProperty.Register("OverlapStackedBars", typeof(bool), typeof(Bar2DModel),
				new FrameworkPropertyMetadata(true, ChartElementHelper.UpdateWithClearDiagramCache));
		}
		public static IEnumerable<Bar2DKind>/*!*/ GetPredefinedKinds() {
			return Native.Bar2DKindList.Instance;
		}
		#endregion
		#region Properties
		protected internal abstract bool ActualInFrontOfAxes { get; }
		protected internal abstract bool ActualLoadFromResources { get; }
		protected internal abstract Bar2DSection ActualPositiveSection { get; }
		protected internal abstract Bar2DSection ActualNegativeSection { get; }
		protected internal abstract Bar2DDrawingOrder ActualDrawingOrder { get; }
		[Description("Returns the name of the model represented by the Bar2DModel.")]
		public abstract string/*!*/ ModelName { get; }
		/// <summary>
		/// Falls back to FromZeroToValue when no positive section is supplied.
		/// </summary>
		internal Bar2DStackedDrawingOrder PositiveStackedDrawingOrder {
			get { return ActualPositiveSection != null ? ActualPositiveSection.ActualStackedDrawingOrder : Bar2DStackedDrawingOrder.FromZeroToValue; }
		}
		/// <summary>
		/// With no negative section, negative bars use the positive order; every
		/// SymmetricBar2DModel passes null for that section, so this fallback applies to it.
		/// </summary>
		internal Bar2DStackedDrawingOrder NegativeStackedDrawingOrder {
			get { return ActualNegativeSection != null ? ActualNegativeSection.ActualStackedDrawingOrder : PositiveStackedDrawingOrder; }
		}
		/// <summary>
		/// Pairs the negative section's bottom offset with the positive section's top offset,
		/// taking the larger and never going below 0. For example, a negative bottom of 3 and a
		/// positive top of 5 give 5.
		/// </summary>
		internal double DomainTopOffset {
			get {
				double result = 0.0;
				if (ActualNegativeSection != null)
					result = Math.Max(ActualNegativeSection.ActualBottomOffset, result);
				if (ActualPositiveSection != null)
					result = Math.Max(ActualPositiveSection.ActualTopOffset, result);
				return result;
			}
		}
		/// <summary>
		/// Crosses the sections the other way from DomainTopOffset, using the negative top and the
		/// positive bottom. With only a positive section whose bottom offset is 0, the result is 0.
		/// </summary>
		internal double DomainBottomOffset {
			get {
				double result = 0.0;
				if (ActualNegativeSection != null)
					result = Math.Max(ActualNegativeSection.ActualTopOffset, result);
				if (ActualPositiveSection != null)
					result = Math.Max(ActualPositiveSection.ActualBottomOffset, result);
				return result;
			}
		}
		/// <summary>
		/// Unlike the domain offsets, this compares bottom with bottom across both sections; the
		/// 0.0 start clips negative offsets and stands in for missing sections.
		/// </summary>
		internal double BottomOffset {
			get {
				double result = 0.0;
				if (ActualNegativeSection != null)
					result = Math.Max(ActualNegativeSection.ActualBottomOffset, result);
				if (ActualPositiveSection != null)
					result = Math.Max(ActualPositiveSection.ActualBottomOffset, result);
				return result;
			}
		}
		/// <summary>
		/// Takes the larger mirror offset of the sections present, or 0 if none are present.
		/// </summary>
		internal double MirrorOffset {
			get {
				double result = 0.0;
				if (ActualNegativeSection != null)
					result = Math.Max(ActualNegativeSection.ActualMirrorOffset, result);
				if (ActualPositiveSection != null)
					result = Math.Max(ActualPositiveSection.ActualMirrorOffset, result);
				return result;
			}
		}
		[Description("Gets or sets a value indicating whether it is necessary to overlap neighboring data points of a Stacked Bar series.")]
		public bool OverlapStackedBars {
			get { return (bool)GetValue(OverlapStackedBarsProperty); }
			set { SetValue(OverlapStackedBarsProperty, value); }
		}
		#endregion
	}
	/// <summary>
	/// Holds the two sections passed to the constructor; either may be null, and the derived
	/// offsets in Bar2DModel allow for that.
	/// </summary>
	public abstract class PredefinedBar2DModel : Bar2DModel {
		readonly PredefinedBar2DSection positiveSection;
		readonly PredefinedBar2DSection negativeSection;
		protected internal override bool ActualLoadFromResources {
			get { return true; }
		}
		protected internal override Bar2DSection ActualPositiveSection {
			get { return positiveSection; }
		}
		protected internal override Bar2DSection ActualNegativeSection {
			get { return negativeSection; }
		}
		public PredefinedBar2DModel(PredefinedBar2DSection positiveSection, PredefinedBar2DSection negativeSection) {
			this.positiveSection = positiveSection;
			this.negativeSection = negativeSection;
		}
	}
	/// <summary>
	/// The negative slot is null, so negative bars take every derived offset and their stacked
	/// order from the positive section alone.
	/// </summary>
	public abstract class SymmetricBar2DModel : PredefinedBar2DModel {
		protected internal override Bar2DDrawingOrder ActualDrawingOrder {
			get { return Bar2DDrawingOrder.PositiveThenNegative; }
		}
		public SymmetricBar2DModel(PredefinedBar2DSection positiveSection) : base(positiveSection, null) {
		}
	}
}
