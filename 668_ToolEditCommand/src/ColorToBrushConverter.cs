/*
 * Turns a bound integer ARGB value into a WPF SolidColorBrush; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace ToolEditCommand
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                System.Drawing.Color color = System.Drawing.Color.Empty;
                try
                {
                    // For example "-65536" is 0xFFFF0000, giving A=255, R=255, G=0, B=0, which is
                    // opaque red; unparsable or null input leaves Color.Empty, whose all-zero
                    // channels give a transparent brush.
                    color = System.Drawing.Color.FromArgb(int.Parse(value.ToString()));
                }
                catch (Exception ex)
                {
                }
                SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
                return brush;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Reached only if building the brush itself throws.
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
