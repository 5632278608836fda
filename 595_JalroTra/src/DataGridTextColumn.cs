using System.Windows;
using System.Windows.Data;

namespace JalroTra
{
    /// <summary>
    /// A column of an AutoCompleteTextBox's search list as filter windows declare it in
    /// AutoCompleteTextBox.SelectItems (046_TNCNBK05TT80 FrmLoc): its caption, the field it shows
    /// (a Binding) and its width.
    /// </summary>
    public class DataGridTextColumn : DependencyObject
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string), typeof(DataGridTextColumn), new PropertyMetadata(string.Empty));

        /// <summary>The caption of the column.</summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width",
            typeof(double), typeof(DataGridTextColumn), new PropertyMetadata(double.NaN));

        /// <summary>The width of the column in pixels.</summary>
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>The field the column shows ({Binding ma_ns}).</summary>
        public BindingBase Binding { get; set; }

        /// <summary>The name of the field the Binding names ("ma_ns"), or "" when it names none.</summary>
        public string FieldName
        {
            get
            {
                Binding binding = Binding as Binding;
                return binding != null && binding.Path != null ? binding.Path.Path : string.Empty;
            }
        }
    }
}
