/*
 * Computes a font size that grows with the primary screen's height relative to a 1024x768
 * standard, capped by MaxFontSize, which defaults to 14.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace JalroTra
{
    public class WindowZoom
    {
        private double _maxSize = 14;
        private ZoomSize _originalSize = new ZoomSize();

        public double MaxFontSize
        {
            get
            {
                return this._maxSize;
            }
            set
            {
                this._maxSize = value;
            }
        }

        internal ZoomSize StandardScreenSize
        {
            get
            {
                // A new 1024x768 value is built on each read, so the standard cannot be changed
                // through this property.
                ZoomSize standardsize = new ZoomSize { Width = 1024, Height = 768 };
                return standardsize;
            }
        }

        public void SetOriginalSize(double height, double width)
        {
            this._originalSize.Height = height;
            this._originalSize.Width = width;
        }

        public void ZoomFontSize(Window win, double fonSize)
        {
        }

        public double GetFontSize(double fonSize, double height, double width)
        {
            double fs;
            double Widtharea = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double Heightarea = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            // Adds the height ratio rounded to a whole number. For example, base 10 on a 1080-high
            // screen adds round(1.41) = 1 to give 11, and a 1440-high screen adds 2.
            fs = fonSize + System.Math.Round(Heightarea / this.StandardScreenSize.Height, 0);

            // This keeps the result from dropping below the base size, then clamps it to the
            // maximum. For example, base 13 on a 1440-high screen gives 15, which is returned as
            // 14.
            if (fs < fonSize) return fonSize;
            return fs < _maxSize ? fs : _maxSize;
        }

        public void SetWindowSize(Window win)
        {
        }

        internal struct ZoomSize
        {
            public double Height;
            public double Width;
        }
    }
}
