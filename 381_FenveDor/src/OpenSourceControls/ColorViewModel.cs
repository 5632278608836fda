/*
 * Pairs a Color with a display Name and returns a new SolidColorBrush of that color on each read.
 */
using System.Windows.Media;

namespace OpenSourceControls
{
    public class ColorViewModel
    {
        public Color Color { get; set; }

        public Brush Brush
        {
            get { return new SolidColorBrush(Color); }
        }

        public string Name { get; set; }
    }
}
