/*
 * Pairs a Color with a Name and offers a Brush painted in the current Color.
 */
using System.Windows.Media;

namespace OpenSourceControls
{
    public class ColorViewModel
    {
        private Color color;
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        /// <summary>
        /// Each read builds a new SolidColorBrush from Color, so callers get a fresh instance every
        /// time.
        /// </summary>
        public Brush Brush
        {
            get
            {
                return new SolidColorBrush(this.Color);                
            }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
