/*
 * XAML markup extension that returns a new Style derived from BasedOn with the setters and
 * triggers of MergeStyle appended, or BasedOn itself when MergeStyle is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalnoLio
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MergedStylesExtension : MarkupExtension
    {
        public Style BasedOn { get; set; }
        public Style MergeStyle { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if(MergeStyle == null)
                return BasedOn;
            var newStyle = new Style(BasedOn.TargetType, BasedOn);
            MergeWithStyle(newStyle, MergeStyle);
            return newStyle;
        }

        /// <summary>
        /// Recurses into mergeStyle's BasedOn chain first, so the oldest ancestor's setters and
        /// triggers are added before the more derived ones.
        /// </summary>
        static void MergeWithStyle(Style style, Style mergeStyle)
        {
            if (mergeStyle.BasedOn != null)
                MergeWithStyle(style, mergeStyle.BasedOn);

            foreach (var setterBase in mergeStyle.Setters)
                style.Setters.Add(setterBase);

            foreach (var triggerBase in mergeStyle.Triggers)
                style.Triggers.Add(triggerBase);
        }
    }
}
