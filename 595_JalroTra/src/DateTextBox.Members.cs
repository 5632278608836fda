using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalroTra
{
    /// <summary>
    /// Members filter windows set on a DateTextBox: the colour of its border line and whether its
    /// hover label (tool tip) shows.
    /// </summary>
    public partial class DateTextBox
    {
        /// <summary>The brush of the box's border line ("Gray", "#FF78B0D4" ...).</summary>
        public static readonly DependencyProperty VorderLineStyleProperty = DependencyProperty.Register("VorderLineStyle",
            typeof(Brush), typeof(DateTextBox), new UIPropertyMetadata(null, OnVorderLineStyleChanged));

        public Brush VorderLineStyle
        {
            get { return (Brush)GetValue(VorderLineStyleProperty); }
            set { SetValue(VorderLineStyleProperty, value); }
        }

        private static void OnVorderLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                ((DateTextBox)d).BorderBrush = (Brush)e.NewValue;
            else
                d.ClearValue(BorderBrushProperty);
        }

        /// <summary>Visible shows the box's label (its tool tip) on hover; Hidden or Collapsed does not.</summary>
        public static readonly DependencyProperty LabelVisibilityProperty = DependencyProperty.Register("LabelVisibility",
            typeof(Visibility), typeof(DateTextBox), new UIPropertyMetadata(Visibility.Visible, OnLabelVisibilityChanged));

        public Visibility LabelVisibility
        {
            get { return (Visibility)GetValue(LabelVisibilityProperty); }
            set { SetValue(LabelVisibilityProperty, value); }
        }

        private static void OnLabelVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolTipService.SetIsEnabled(d, (Visibility)e.NewValue == Visibility.Visible);
        }
    }
}
