using System;
using System.Windows;
using Infragistics.Windows.Editors;

namespace JalroTra
{
    public partial class NumericTextBox
    {
        public static readonly DependencyProperty MaxDecimalProperty = DependencyProperty.Register("MaxDecimal", typeof(int),
            typeof(NumericTextBox), new UIPropertyMetadata(-1, OnMaxDecimalChanged));

        /// <summary>
        /// The most decimals the box takes (-1: as its Mask says). 0 makes it a whole-number box.
        /// </summary>
        public int MaxDecimal
        {
            get { return (int)GetValue(MaxDecimalProperty); }
            set { SetValue(MaxDecimalProperty, value); }
        }

        private static void OnMaxDecimalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox box = (NumericTextBox)d;
            int max = (int)e.NewValue;
            string mask = box.Mask;
            if (max < 0 || string.IsNullOrEmpty(mask)) return;
            int dot = mask.IndexOf('.');
            int end = mask.IndexOf('}');
            if (dot < 0 || end < dot) return;
            int decimals;
            if (!int.TryParse(mask.Substring(dot + 1, end - dot - 1), out decimals) || decimals <= max) return;
            // SetCurrentValue keeps the Format binding that drives Mask.
            box.SetCurrentValue(XamMaskedEditor.MaskProperty,
                max == 0 ? mask.Substring(0, dot) + mask.Substring(end) : mask.Substring(0, dot + 1) + max + mask.Substring(end));
        }
    }
}
