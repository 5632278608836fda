/*
 * Turns a bound image file name into a path under the images folder of Startup.AppPath, and uses
 * No_Image.png when the name is empty.
 */
using System;
using System.Windows.Data;

namespace xStartup
{
    class PathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            string s = "";
            // Both recognised parameters build the same path. Any other parameter returns an empty
            // string, and a null parameter throws on ToString.
            switch (parameter.ToString())
            {
                case "Button_Menu":
                    s = string.Format(@"{0}/images/{1}", Startup.AppPath, string.IsNullOrEmpty(value.ToString()) ? "No_Image.png" : value.ToString());
                    break;
                case "Image_InActive":
                    s = string.Format(@"{0}/images/{1}", Startup.AppPath, string.IsNullOrEmpty(value.ToString()) ? "No_Image.png" : value.ToString());
                    break;
            }

            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
