/*
 * Paints a connected region of similar colour from a seed point, using a scanline flood fill. Draw
 * samples the seed colour. FillSpan paints the horizontal run through a pixel, marks each pixel in
 * rowFlags, appends its coordinates to cells and queues the run as (left, right, row). Draw then
 * dequeues runs and starts FillSpan from each matching, unvisited pixel directly above or below.
 * Once the queue is empty, cells is shortened to the pixels actually found.
 */
using System.Drawing;

namespace App {
    /// <summary>
    /// Schlichtes Region Growing: Auswählen eines Ausgangspunktes (z.B. mit der Maus), "wachsen" bis
    /// ein vorgegebenes Kriterium außerhalb des Wertebereichs, der vom Ausgangspunkt ausgehend aufgefächert wird, liegt
    /// </summary>
    public class ScanlineFillEffect : BitmapRenderer {

        private EntryQueue _spanQueue = new EntryQueue();
        private int _foundCount = 0;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent"></param>
        public ScanlineFillEffect(BitmapRenderer parent) :            
            base(parent) {
        }

        /// <summary>
        /// Segmentierung im Bild mit Hilfe eines Ausgangspunkts
        /// </summary>
        /// <param name="startPoint">Ausgangspunkt für die Segmentierung</param>
        public override void Draw(Point startPoint) {
            _foundCount = 0;
            Configure(startPoint);
            // The queue is rebuilt on each call with (columnCount + unitCount) / 2 * 5, for
            // example 2800 for a 640 by 480 image.
            _spanQueue = new EntryQueue((columnCount + unitCount) / 2 * 5);

            int x = startPoint.X;
            int y = startPoint.Y;
            int curIndex = GetByteOffset(ref x, ref y);
            bool[] visited;
            Triplet span;
            int below, above, rowAbove, rowBelow, posVars, col;

            // The three seed channels are read once here, and every later IsSimilarColor call
            // compares against them.
            spareBytes = new byte[] { primaryInfo.Pixels[curIndex], primaryInfo.Pixels[curIndex + 1], primaryInfo.Pixels[curIndex + 2] };
            visited = rowFlags;
            FillSpan(ref x, ref y);

            while (_spanQueue.Count > 0) {
                span = _spanQueue.Dequeue();
                // below and above are rowFlags indices of the span's first column in the
                // neighbouring rows, and they advance in step with col.
                below = columnCount * (span.Third + 1) + span.First;
                above = columnCount * (span.Third - 1) + span.First;
                rowAbove = span.Third - 1;
                rowBelow = span.Third + 1;

                for (col = span.First; col <= span.Second; col++) {
                    posVars = GetByteOffset(ref col, ref rowAbove);
                    // The row bound and visited tests come before IsSimilarColor, so an offset
                    // outside the image is never read and no pixel is filled twice.
                    if (span.Third > 0 && !visited[above] && IsSimilarColor(ref posVars)) {
                        FillSpan(ref col, ref rowAbove);
                    }

                    posVars = GetByteOffset(ref col, ref rowBelow);
                    if (span.Third < unitCount - 1 && !visited[below] && IsSimilarColor(ref posVars)) {
                        FillSpan(ref col, ref rowBelow);
                    }

                    below++;
                    above++;
                }
            }

            // cells is replaced by an array holding exactly the _foundCount coordinates collected.
            Pair[] result = new Pair[_foundCount];
            for (int i = 0; i < _foundCount; i++) {
                result[i] = cells[i];
            }
            cells = result;
        }

        /// <summary>
        /// Fills the run containing (x, y) and queues it. The seed pixel is painted without a
        /// colour test, so callers must check it first, and found needs room for every filled
        /// pixel.
        /// </summary>
        private void FillSpan(ref int x, ref int y) {
            byte[] target = rawBytes;
            bool[] visited = rowFlags;
            Pair[] found = cells;
            byte[] fillColor = channelBytes;
            int step = pixelHeight;
            int width = columnCount;

            int left = x;
            int curIndex = GetByteOffset(ref x, ref y);
            int pixelIndex = width * y + x;
            Point tempPoint;

            do {
                target[curIndex] = fillColor[0];
                target[curIndex + 1] = fillColor[1];
                target[curIndex + 2] = fillColor[2];
                tempPoint = IndexToPoint(pixelIndex);
                found[_foundCount].First = tempPoint.X;
                found[_foundCount].Second = tempPoint.Y;
                _foundCount++;
                visited[pixelIndex] = true;
                if (isCompressed) {
                    InstanceHolder0762.Mark(colorTable, ref left, ref y);
                }
                // When left reaches -1, the bounds test ends the loop before pixelIndex, which now
                // points into the previous row, is used.
                left--;
                pixelIndex--;
                curIndex -= step;
            } while (left >= 0 && !visited[pixelIndex] && IsSimilarColor(ref curIndex));
            // Undoes the last decrement so that left is the leftmost filled column.
            left++;

            // The right pass starts one pixel to the right of the seed, which the left pass already painted.
            int right = x + 1;
            curIndex = GetByteOffset(ref x, ref y) + step;
            pixelIndex = width * y + x + 1;

            while (right < width && !visited[pixelIndex] && IsSimilarColor(ref curIndex)) {
                target[curIndex] = fillColor[0];
                target[curIndex + 1] = fillColor[1];
                target[curIndex + 2] = fillColor[2];
                tempPoint = IndexToPoint(pixelIndex);
                found[_foundCount].First = tempPoint.X;
                found[_foundCount].Second = tempPoint.Y;
                _foundCount++;
                visited[pixelIndex] = true;
                if (isCompressed) {
                    InstanceHolder0762.Mark(colorTable, ref right, ref y);
                }
                right++;
                pixelIndex++;
                curIndex += step;
            }
            // right is now the rightmost filled column, or x when nothing to the right matched.
            right--;

            Triplet span = new Triplet(left, right, y);
            _spanQueue.Enqueue(ref span);
        }

        protected bool IsSimilarColor(ref int index) {
            // Each channel must lie within plus or minus payload of the seed value; with a seed of
            // 100 and a tolerance of 10, values 90 to 110 pass.
            return rawBytes[index] >= (spareBytes[0] - payload[0]) && rawBytes[index] <= (spareBytes[0] + payload[0]) &&
                rawBytes[index + 1] >= (spareBytes[1] - payload[1]) && rawBytes[index + 1] <= (spareBytes[1] + payload[1]) &&
                rawBytes[index + 2] >= (spareBytes[2] - payload[2]) && rawBytes[index + 2] <= (spareBytes[2] + payload[2]);
        }   

        protected int GetByteOffset(ref int x, ref int y) {
            // Row-major byte offset, with pixelWidth bytes per row and pixelHeight bytes per
            // column step.
            return pixelWidth * y + x * pixelHeight;
        }

        protected int GetPixelIndex(int x, int y) {
            return columnCount * y + x;
        }

        protected Point IndexToPoint(int index) {
            Point temp = new Point();
            temp.X = 0;
            // Converts a row-major pixel index back to coordinates; with columnCount 640, index
            // 1283 gives (3, 2).
            temp.X += index % columnCount;
            temp.Y = 0;
            temp.Y += index / columnCount;
            return temp;
        }
    }


}
