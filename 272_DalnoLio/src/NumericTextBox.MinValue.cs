using System.Windows;
using Infragistics.Windows.Editors;

namespace DalnoLio
{
    public partial class NumericTextBox
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal?),
            typeof(NumericTextBox), new UIPropertyMetadata(null, OnMinValueChanged));

        /// <summary>
        /// The smallest value the box accepts; a smaller one fails validation. Null: no lower limit.
        /// </summary>
        public decimal? MinValue
        {
            get { return (decimal?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox box = (NumericTextBox)d;
            ValueConstraint vc = box.ValueConstraint ?? new ValueConstraint();
            vc.MinInclusive = (decimal?)e.NewValue;
            box.ValueConstraint = vc;
        }
    }
}
