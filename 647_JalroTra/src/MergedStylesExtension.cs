/*
 * Builds a Style in XAML that copies BasedOn and appends MergeStyle's setters and triggers. The
 * setters and triggers of MergeStyle's own BasedOn chain come first. Without MergeStyle, BasedOn
 * itself is returned.
 */
using System;
using System.Windows.Markup;
using System.Windows;

namespace JalroTra
{
	[MarkupExtensionReturnType(typeof(System.Windows.Style))]
	public class MergedStylesExtension : MarkupExtension
	{
		public Style BasedOn { get; set; }

		public Style MergeStyle { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (this.MergeStyle == null) return this.BasedOn;

			var style = new Style(this.BasedOn.TargetType, this.BasedOn);
			MergeWithStyle(style, this.MergeStyle);
			return style;
		}

		private static void MergeWithStyle(Style style, Style mergeStyle)
		{
			if (mergeStyle.BasedOn != null)
			{
				// Recursing before adding keeps the deepest base first, so the merge style's own
				// setters come last.
				MergeWithStyle(style, mergeStyle.BasedOn);
			}
			foreach (SetterBase setter in mergeStyle.Setters)
			{
				style.Setters.Add(setter);
			}
			foreach (TriggerBase trigger in mergeStyle.Triggers)
			{
				style.Triggers.Add(trigger);
			}
		}
	}
}
