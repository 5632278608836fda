/*
 * Turns a packed 32-bit ARGB integer into a WPF SolidColorBrush for one-way bindings, accepting
 * any value whose text parses as an int; converting back is not supported.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Threading;
using System.Windows.Data;
using System.Globalization;

namespace xStartup
{
    public class ColorToBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                System.Drawing.Color c = System.Drawing.Color.Empty;

                // If parsing fails, including on a null value, c stays Color.Empty, whose channels
                // are all zero, so the brush is fully transparent. For example, "-16777216" is
                // 0xFF000000, which gives A=255 and R=G=B=0, opaque black.
                try { c = System.Drawing.Color.FromArgb(int.Parse(value.ToString())); }
                catch (Exception ex) { }

                SolidColorBrush b = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
                return b;
            }
            catch (Exception ex)
            {
                // Any other failure is shown to the user, and white is returned.
                MessageBoxResult result = MessageBox.Show(ex.Message);
                return System.Windows.Media.Brushes.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
