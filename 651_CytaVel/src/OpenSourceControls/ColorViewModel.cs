/*
 * Pairs a WPF color with a name and exposes the color as a solid brush.
 */
using System.Windows.Media;

namespace OpenSourceControls
{
    public class ColorViewModel
    {
        #region Properties

        public Color Color { get; set; }

        public Brush Brush
        {
            get
            {
                // Each read builds a new brush from the current Color.
                return new SolidColorBrush(this.Color);
            }
        }

        public string Name { get; set; }

        #endregion Properties
    }
}
