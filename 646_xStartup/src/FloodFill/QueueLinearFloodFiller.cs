using System.Drawing;

namespace xStartup.FloodFill
{
    /// <summary>
    /// This class implements a FloodFill in the typical recursive way
    /// but also using a queue as a stack.
    /// </summary>
    public class QueueLinearFloodFiller : AbstractFloodFiller
    {
        /// <summary>
        /// Ranges wait here until the main loop checks the rows above and below them.
        /// </summary>
        private FloodFillRangeQueue ranges = new FloodFillRangeQueue();
        /// <summary>
        /// Number of fillPosArray entries written during the current fill. Reset at the start of
        /// each fill.
        /// </summary>
        int count_fillPixel = 0;

        /// <summary>
        /// Isolated default constructor
        /// </summary>
        public QueueLinearFloodFiller(AbstractFloodFiller configSource): base(configSource)
        {
        }

        /// <summary>
        /// This function does the flood fill thing
        /// </summary>
        /// <param name="pt">Point to start the filling</param>
        public override void FloodFill(Point pt)
        {
            count_fillPixel = 0;
            watch.Reset();
            watch.Start();

            PrepareForFloodFill(pt);
            // Initial capacity scaled to the image: 800 x 600 gives ((800 + 600) / 2) * 5 = 3500.
            ranges = new FloodFillRangeQueue(((bitmapWidth + bitmapHeight) / 2)*5);

            int offsetX, offsetY;
            //Set the starting point
            offsetX = pt.X;
            // The first three bytes of the start pixel become startColor. The fourth byte, alpha
            // in 32-bit formats, is never compared.
            offsetY = pt.Y;

            //Get block index
            int offset = CoordsToByteIndex(ref offsetX, ref offsetY);
            //Get color of the start point
            startColor = new byte[] { bitmap.Bits[offset], bitmap.Bits[offset + 1], bitmap.Bits[offset + 2] };

            //utility buffers
            bool[] pixels = pixelsChecked;

            //Process at the start point
            LinearFill(ref offsetX, ref offsetY);
            FloodFillRange range;

            //pre-calculate what we can and store the offsets
            int upOffset, downOffset, upY, downY;

            //Start filling
            while (ranges.Count > 0)
            {
                range = ranges.Dequeue();

                // upOffset and downY both address row Y + 1, and downOffset and upY address row Y
                // - 1. Each row test pairs the matching ones.
                upOffset = bitmapWidth * (range.Y + 1) + range.StartX;
                downOffset = bitmapWidth * (range.Y - 1) + range.StartX;
                upY = range.Y - 1;
                downY = range.Y + 1;

                for (int i = range.StartX; i <= range.EndX; i++)
                {
                    int offsetTes = CoordsToByteIndex(ref i, ref upY);
                    // The edge test comes first in each &&, so pixels is not indexed outside the
                    // image on the top and bottom rows. LinearFill reads its arguments but never
                    // writes them, so passing the loop counter by ref does not move it.
                    if (range.Y > 0 && !pixels[downOffset] && CheckPixel(ref offsetTes))
                        LinearFill(ref i, ref upY);

                    offsetTes = CoordsToByteIndex(ref i, ref downY);
                    if (range.Y < bitmapHeight - 1 && !pixels[upOffset]
                        && CheckPixel(ref offsetTes)) LinearFill(ref i, ref downY);

                    upOffset++;
                    downOffset++;
                }
            }
            // Trims the position buffer to the pixels actually recorded.
            FillPosition[] tmpArray = new FillPosition[count_fillPixel];
            for (int i = 0; i < count_fillPixel; i++)
            {
                tmpArray[i] = fillPosArray[i];
            }
            fillPosArray = tmpArray;
            watch.Stop();
        }

        /// <summary>
        /// This is the function doing the real filling.
        /// </summary>
        /// <param name="x">Current X coordinate</param>
        /// <param name="y">Current Y coordinate</param>
        private void LinearFill(ref int x, ref int y)
        {
            // Fills the run through (x, y) that matches startColor and is not yet filled, records
            // each pixel, and queues the run as one range inclusive at both ends.
            byte[] tmpBitmapBits = bitmapBits;
            bool[] tmpPixelsChecked = pixelsChecked;
            FillPosition[] tmpFillPosArray = fillPosArray;
            byte[] tmpByteFillColor = byteFillColor;
            int tmpBitmapPixelFormatSize = bitmapPixelFormatSize;
            int tmpBitmapWidth = bitmapWidth;
            //Set the left x coord
            int xLeft = x;

            //Calculate index
            int byteOffset = CoordsToByteIndex(ref x, ref y);
            int pxIdx = tmpBitmapWidth * y + x;
            Point tmpPoint;
            //Keep looping until end of filling criteria is met
            while (true)
            {
                // Pixel draw
                tmpBitmapBits[byteOffset] = tmpByteFillColor[0];
                // Only the first three bytes are overwritten; the fourth keeps its old value.
                tmpBitmapBits[byteOffset + 1] = tmpByteFillColor[1];
                tmpBitmapBits[byteOffset + 2] = tmpByteFillColor[2];
                tmpPoint = PixelIndexToCoord(pxIdx);
                tmpFillPosArray[count_fillPixel].X = tmpPoint.X;
                tmpFillPosArray[count_fillPixel].Y = tmpPoint.Y;
                count_fillPixel++;
                //Mark pixel as checked
                tmpPixelsChecked[pxIdx] = true;
                //Update screen if slow is true
                if (slow)
                    UpdateScreen.Invoke(ref xLeft, ref y);

                //Swith the point to test to the left
                xLeft--;
                // pxIdx indexes pixelsChecked, which has one entry per pixel, while byteOffset
                // steps through bitmapBits by the pixel size. In the test below, the bounds check
                // runs first, so the arrays are read only for a pixel inside the row.
                pxIdx--;
                byteOffset -= tmpBitmapPixelFormatSize;

                //Check ending conditions
                if (!(xLeft >= 0 &&
                        !tmpPixelsChecked[pxIdx] && CheckPixel(ref byteOffset)))
                {
                    break;
                }
            }
            //Because the test is run on the whole range of pixels, including the x boundary,
            //and it needs to return the boundary to the right coordinate once it is found
            //to not be the right one
            xLeft++;

            //Do the same for pixels to the right of initial pixel and the
            //initial pixel, too. Repeat what was done above but just
            //checking a different boundary
            int xRight = x;
            byteOffset = CoordsToByteIndex(ref x, ref y);
            pxIdx = tmpBitmapWidth * y + x;
            while (true)
            {
                //Pixel draw
                tmpBitmapBits[byteOffset] = tmpByteFillColor[0];
                tmpBitmapBits[byteOffset + 1] = tmpByteFillColor[1];
                tmpBitmapBits[byteOffset + 2] = tmpByteFillColor[2];
                tmpPoint = PixelIndexToCoord(pxIdx);
                tmpFillPosArray[count_fillPixel].X = tmpPoint.X;
                tmpFillPosArray[count_fillPixel].Y = tmpPoint.Y;
                count_fillPixel++;
                //Filling the pixels
                tmpPixelsChecked[pxIdx] = true;
                if (slow)
                    UpdateScreen.Invoke(ref xRight, ref y);
                //Switch the point to test to the right
                xRight++;
                pxIdx++;
                // xRight < width is tested before pixelsChecked and bitmapBits are read.
                byteOffset += tmpBitmapPixelFormatSize;
                //Check ending conditions
                if (!(xRight < tmpBitmapWidth &&
                    !tmpPixelsChecked[pxIdx] && CheckPixel(ref byteOffset)))
                {
                    break;
                }
            }
            // Steps back onto the last filled pixel, so EndX is inclusive like StartX.
            xRight--;

            //Create a new range with the bounderies
            FloodFillRange r = new FloodFillRange(xLeft, xRight, y);
            //Add it, so it gets processed in the main loop
            ranges.Enqueue(ref r);
        }

        /// <summary>
        /// Function to test if that old pixel should be revised to determine if it should
        /// get the new color. Checks the color of the pixel against the start color
        /// and the tolerance array.
        /// </summary>
        /// <param name="px">Test if the pixel should be filled</param>
        /// <returns></returns>
        new protected bool CheckPixel(ref int px)
        {
            // Each channel must lie within startColor ± tolerance, with both ends inclusive. Bytes
            // are promoted to int, so start 10 with tolerance 20 gives a lower bound of -10 with
            // no wraparound.
            return (bitmapBits[px] >= startColor[0] - tolerance[0] && bitmapBits[px] <= (startColor[0] + tolerance[0])
                    && bitmapBits[px + 1] >= (startColor[1] - tolerance[1]) && bitmapBits[px + 1] <= (startColor[1] + tolerance[1])
                    && bitmapBits[px + 2] >= (startColor[2] - tolerance[2])
                    && bitmapBits[px + 2] <= (startColor[2] + tolerance[2]));
        }

        /// <summary>
        /// This function converts the input coordinates into bit indexes for
        /// the destination image. Each pixel has 4 bytes of information(32 bits),
        /// if that changes, so should this function.
        /// </summary>
        /// <param name="x">X coordinate of the pixel to be changed</param>
        /// <param name="y">Y coordinate of the pixel to be changed</param>
        /// <returns></returns>
        new protected int CoordsToByteIndex(ref int x, ref int y)
        {
            // Uses the stride, which may include row padding, rather than width times pixel size.
            // Example: stride 3200, pixel size 4, x 5 and y 2 give 6420.
            return bitmapStride * y + x * bitmapPixelFormatSize;
        }

        /// <summary>
        /// This function converts the input coordinates into a pixel index
        /// for the destination image.
        /// </summary>
        /// <param name="x">X coordinate of the pixel to be changed</param>
        /// <param name="y">Y coordinate of the pixel to be changed</param>
        /// <returns></returns>
        new protected int CoordsToPixelIndex(int x, int y)
        {
            // The pixel index ignores padding and suits arrays with one entry per pixel, such as
            // pixelsChecked.
            return bitmapWidth * y + x;
        }

        new protected Point PixelIndexToCoord(int Index)
        {
            // Inverse of CoordsToPixelIndex: with width 800, index 2405 gives (5, 3).
            return new Point(0, 0)
            {
                X = Index % bitmapWidth,
                Y = Index / bitmapWidth

            };
        }
    }
}
