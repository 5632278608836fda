// Stand-in for the open-source WPF control OpenSourceControls.ComboColorPicker, written for this
// project because no registry serves it: a working ComboBox of the named colours (System.Windows.
// Media.Colors, in the order of typeof(Colors).GetProperties(), the order CytaVel's StartUp.Get_MauCot
// turns a stored number back into a colour). Each item shows a swatch and the colour's name.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OpenSourceControls
{
    public class ComboColorPicker : ComboBox
    {
        private static readonly PropertyInfo[] NamedColors = typeof(Colors).GetProperties();

        public ComboColorPicker()
        {
            foreach (PropertyInfo property in NamedColors)
            {
                Color color = (Color)property.GetValue(null, null);
                StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
                panel.Children.Add(new Rectangle { Width = 24, Height = 12, Margin = new Thickness(0, 0, 6, 0), Fill = new SolidColorBrush(color), Stroke = Brushes.Gray });
                panel.Children.Add(new TextBlock { Text = property.Name, VerticalAlignment = VerticalAlignment.Center });
                Items.Add(new ComboBoxItem { Content = panel, Tag = color, ToolTip = property.Name });
            }
        }

        /// <summary>
        /// The chosen colour as its number in the list of named colours (null when none); setting a
        /// number, or a Color, chooses that colour.
        /// </summary>
        public new object SelectedItem
        {
            get { return SelectedIndex >= 0 ? (object)SelectedIndex : null; }
            set
            {
                if (value is int)
                    SelectedIndex = (int)value >= 0 && (int)value < Items.Count ? (int)value : -1;
                else if (value is Color)
                    SelectedColor = (Color)value;
                else
                    SelectedIndex = -1;
            }
        }

        /// <summary>The chosen colour (Transparent when none); setting it chooses the first named colour equal to it.</summary>
        public Color SelectedColor
        {
            get { return SelectedIndex >= 0 ? (Color)((ComboBoxItem)Items[SelectedIndex]).Tag : Colors.Transparent; }
            set
            {
                ComboBoxItem item = Items.Cast<ComboBoxItem>().FirstOrDefault(i => (Color)i.Tag == value);
                SelectedIndex = item == null ? -1 : Items.IndexOf(item);
            }
        }
    }
}
