/*
 * Holds one pixel as separate Blue, Green, Red and Alpha bytes together with a WPF Color carrying
 * the same values. Constructors and SetColor write both at once so the two stay equal; a later
 * direct change to a byte field or to color is not copied to the other.
 */
using System;
using System.Windows.Media;

namespace xStartup
{
    public class PixelColor
    {
        public Byte Blue;
        public Byte Green;
        public Byte Red;
        public Byte Alpha;


        /// <summary>
        /// A struct field, so the color.A, color.B and similar assignments here change this field
        /// itself.
        /// </summary>
        public Color color;
       
        public PixelColor()
        {
            this.Blue = this.Green = this.Red = this.Alpha = 0;
            color = new Color();
            color.A = color.B = color.G = color.R = 0;
        }

        public PixelColor(Byte _Blue, Byte _Green, Byte _Red, Byte _Alpha)
        {
            color = new Color();
            this.Blue = color.B = _Blue;
            this.Green = color.G =_Green;
            this.Red =  color.R =_Red;
            this.Alpha =color.A= _Alpha;
        }

        public PixelColor(Color color)
        {
            this.color = color;
            this.Blue = color.B;
            this.Green =  color.G;
            this.Red =  color.R;
            this.Alpha =  color.A= color.A;
        }

        /// <summary>
        /// Copies all four channels into both the byte fields and color.
        /// </summary>
        public void SetColor(Color _color)
        {
            this.Blue = color.B = _color.B;
            this.Green = color.G = _color.G;
            this.Red = color.R = _color.R;
            this.Alpha = color.A = _color.A;
        }
    }
}
