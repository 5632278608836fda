/*
 * Holds one color twice, as four byte channels and as a WPF Color; the constructors and SetColor
 * copy each incoming channel into both forms so they match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App
{
    public class ColorChannels
    {
        public ColorChannels()
        {

        }
        /// <summary>
        /// Takes channels in red, green, blue, alpha order, and each byte goes to its own field and
        /// to the same channel of ColorValue.
        /// </summary>
        public ColorChannels(byte red, byte green, byte blue, byte alpha)
        {
            Red = red;
            ColorValue.R = red;
            Green = green;
            ColorValue.G = green;
            Blue = blue;
            ColorValue.B = blue;
            Alpha = alpha;
            ColorValue.A = alpha;
        }

        public ColorChannels(Color sysColor)
        {
            Red = sysColor.R;
            ColorValue.R = Red;
            Green = sysColor.G;
            ColorValue.G = Green;
            Blue = sysColor.B;
            ColorValue.B = Blue;
            Alpha = sysColor.A;
            ColorValue.A = Alpha;
        }

        public void SetColor(Color sysColor)
        {
            Red = sysColor.R;
            ColorValue.R = Red;
            Green = sysColor.G;
            ColorValue.G = Green;
            Blue = sysColor.B;
            ColorValue.B = Blue;
            Alpha = sysColor.A;
            ColorValue.A = Alpha;
        }

        public byte Red, Green, Blue, Alpha;
        /// <summary>
        /// Color is a struct stored in a field, so setting ColorValue.R and the others changes this
        /// field in place; the copy is kept only by the constructors and SetColor.
        /// </summary>
        public Color ColorValue;
    }

}
