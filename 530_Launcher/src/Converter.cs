/*
 * Supports WPF binding and colour handling. ColorChannels keeps a colour both as four byte
 * channels and as a Color value, writing each pair together. ValueFormatConverter prefixes a bound
 * value with the application folder, and LanTextConverter picks one of two bound strings by the
 * current language setting. Both converters are one-way and throw on ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using JalroTra;

namespace Launcher
{
    public class ColorChannels
    {
        #region Color Constructor
        /// <summary>
        /// These channel fields mirror Value; every constructor and SetColor assign each pair in
        /// one chained statement so they stay equal.
        /// </summary>
        public byte Alpha;
        public byte Red;
        public byte Green;
        public byte Blue;
        public Color Value;

        /// <summary>
        /// 생성자
        /// </summary>
        public ColorChannels()
        {
            Alpha = 0;
            Red = 0;
            Green = 0;
            Blue = 0;
            Value = new Color();
            Value.A = 0;
            Value.R = 0;
            Value.G = 0;
            Value.B = 0;
        }

        /// <summary>
        /// 인자값 생성자
        /// </summary>
        /// <param name="aAlpha"></param>
        /// <param name="aRed"></param>
        /// <param name="aGreen"></param>
        /// <param name="aBlue"></param>
        public ColorChannels(byte aAlpha, byte aRed, byte aGreen, byte aBlue)
        {
            Value = new Color();
            Value.A = Alpha = aAlpha;
            Value.R = Red = aRed;
            Value.G = Green = aGreen;
            Value.B = Blue = aBlue;
        }

        /// <summary>
        /// 인자값 생성자
        /// </summary>
        /// <param name="color"></param>
        public ColorChannels(Color color)
        {
            // Value is a struct field and starts as default(Color) here, so assigning the four
            // channels fully sets it.
            Value.A = Alpha = color.A;
            Value.R = Red = color.R;
            Value.G = Green = color.G;
            Value.B = Blue = color.B;
        }

        #endregion

        public void SetColor(Color color)
        {
            // Chained assignment writes the byte to both places, e.g. a color with A=255 sets
            // Alpha and Value.A to 255.
            Value.A = Alpha = color.A;
            Value.R = Red = color.R;
            Value.G = Green = color.G;
            Value.B = Blue = color.B;
        }
    }

    class ValueFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            string result = "";
            // The parameter comes from the binding's ConverterParameter; any text other than Edit
            // or Delete yields an empty string.
            switch (parameter.ToString())
            {
                case "Edit":
                    // An empty value is replaced by the [D] marker, so an empty string becomes
                    // ApplicationFolder followed by [D].
                    result = string.Format("{0}{1}", StartupApplication.ApplicationFolder, string.IsNullOrEmpty(value.ToString()) ? "[D]" : value.ToString());
                    break;
                case "Delete":
                    result = string.Format("{0}{1}", StartupApplication.ApplicationFolder, string.IsNullOrEmpty(value.ToString()) ? "[D]" : value.ToString());
                    break;
             }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class LanTextConverter : IMultiValueConverter
    {
        private string result = "";

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                // Skips the lookup when the first value is DBNull or not yet resolved by the
                // binding.
                if (values[0] != DBNull.Value && values[0] != DependencyProperty.UnsetValue)
                {
                    switch(StartupBase.M_LAN)
                    {
                        // Under ko-KR the first bound value is shown and every other language uses
                        // the second, so the binding must supply both in that order.
                        case "ko-KR":
                            result = values[0] == null ? "" : values[0].ToString();
                            break;
                        default :
                            result = values[1] == null ? "" : values[1].ToString();
                            break;

                    }
                }
            }

            return this.result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
