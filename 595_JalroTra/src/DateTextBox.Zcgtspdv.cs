using System.Windows;

namespace JalroTra
{
    /// <summary>What a DateTextBox holds; DateType is a full date (the box's "{date}" mask).</summary>
    public enum DateTextBoxType
    {
        DateType
    }

    /// <summary>The kind of value filter windows set on a DateTextBox (SmType="DateType").</summary>
    public partial class DateTextBox
    {
        public static readonly DependencyProperty SmTypeProperty = DependencyProperty.Register("SmType",
            typeof(DateTextBoxType), typeof(DateTextBox), new UIPropertyMetadata(DateTextBoxType.DateType));

        public DateTextBoxType SmType
        {
            get { return (DateTextBoxType)GetValue(SmTypeProperty); }
            set { SetValue(SmTypeProperty, value); }
        }
    }
}
