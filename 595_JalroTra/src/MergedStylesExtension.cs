/*
 * XAML markup extension that returns a Style built on BasedOn, with the setters and triggers of
 * MergeStyle and of MergeStyle's own BasedOn chain added.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace JalroTra
{
    [MarkupExtensionReturnTypeAttribute(typeof(Style))]
    public class MergedStylesExtension : MarkupExtension
    {
        public Style BasedOn { get; set; }
        public Style MergeStyle { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Without MergeStyle, the BasedOn style itself is returned rather than a copy. When
            // MergeStyle is set, BasedOn must also be set, because its TargetType is read.
            if (null == MergeStyle) return BasedOn;
            var result = new Style(BasedOn.TargetType, BasedOn);
            MergeWithStyle(result, MergeStyle);
            return result;
        }

        private static void MergeWithStyle(Style style, Style mergeStyle)
        {
            // Recursing first means ancestor setters and triggers are added before those of the
            // more derived style.
            if (mergeStyle.BasedOn != null) MergeWithStyle(style, mergeStyle.BasedOn);
            foreach (var s in mergeStyle.Setters)
                style.Setters.Add(s);
            foreach (var s in mergeStyle.Triggers)
                style.Triggers.Add(s);
        }
    }
}
