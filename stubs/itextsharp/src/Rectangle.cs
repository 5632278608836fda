// Stand-in for iTextSharp 5 (iTextSharp.text.Rectangle), written for this project because the
// library is not available here.
namespace iTextSharp.text
{
    /// <summary>A rectangle in PDF points, given by its lower-left and upper-right corners.</summary>
    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = llx;
            Bottom = lly;
            Right = urx;
            Top = ury;
        }

        public float Left { get; private set; }
        public float Bottom { get; private set; }
        public float Right { get; private set; }
        public float Top { get; private set; }
        public float Width { get { return Right - Left; } }
        public float Height { get { return Top - Bottom; } }
    }
}
