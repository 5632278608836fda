/*
 * Scales a font size to the primary screen's height, using 768 (from a 1024x768 reference) as the
 * base and MaxFontSize, 14 by default, as the cap. SetOriginalSize stores a height and width in a
 * private ZoomSize.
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
              get { return _maxSize; }
              set { _maxSize = value;}
        }

        #region standard of screen size
        internal ZoomSize StandardScreenSize { get { return new ZoomSize() { Width = 1024, Height = 768 }; } }
        #endregion

        #region internal struct

        internal struct ZoomSize
        {
            public Double Height;
            public Double Width;
        }
        #endregion
        public void SetOriginalSize(double height,double width)
        {
            _originalSize.Height = height;
            _originalSize.Width = width;
        }

        public void ZoomFontSize(Window win, double fonSize)
        {
        }
        /// <summary>
        /// Adds the screen height divided by 768 to fonSize, rounding half to even, then caps the
        /// result at MaxFontSize. For example, 1080/768 is about 1.41 and rounds to 1, so 12
        /// becomes 13.
        /// </summary>
        public double GetFontSize(double fonSize, double height, double width)
        {
            double newFontSize;
            var resoution = Screen.PrimaryScreen.Bounds;
            var ResWidth = resoution.Width;
            var ResHeight = Screen.PrimaryScreen.Bounds.Height;

            newFontSize = fonSize + Math.Round(ResHeight / StandardScreenSize.Height,0);
            if (newFontSize < fonSize) { return fonSize; }
            if (newFontSize >= _maxSize) { return _maxSize; }
            return newFontSize;
        }
        public void SetWindowSize(Window win)
        {
           
        }
    }
}
