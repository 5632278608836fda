/*
 * Fills a connected region of pixels whose colors lie within a per-channel tolerance of the seed
 * pixel, using a scanline flood fill. DrawAt reads the seed color and fills the seed's row span
 * with FillLine. It then dequeues filled spans one by one and starts FillLine on matching,
 * unflagged pixels directly above and below each span. FillLine paints each pixel, marks it in
 * cellFlags so it is not filled again, records its coordinates in cells and enqueues the span it
 * covered. The shared cellCount is used at the end to trim cells.
 */
using System.Drawing;

namespace Launcher
{
    public class FloodFillTool : ColorTileBase
    {
        ItemQueue queue = new ItemQueue();
        int cellCount;
        public FloodFillTool(ColorTileBase source) : base(source) { }
        public override void DrawAt(Point point)
        {
            cellCount = 0;
            LoadCellData(point);
            // Capacity is the average frame side times five, so a 200 by 100 frame gives 750
            // entries.
            queue = new ItemQueue((frameWidth + frameHeight) / 2 * 5);
            var startX = point.X;
            var x = startX;
            var startY = point.Y;
            var y = startY;
            var offset = PixelOffset(ref x, ref y);
            // The three bytes at the seed's offset in firstFrame become the reference color that
            // IsMatchingColor compares against.
            bufferData = new byte[] { firstFrame.Bytes[offset], firstFrame.Bytes[offset + 1], firstFrame.Bytes[offset + 2] };
            var flags = cellFlags;
            FillLine(ref x, ref y);
            while (queue.Count > 0)
            {
                var dequeued = queue.Dequeue();
                var line = dequeued;
                // These are the flag indices of the rows below and above the span's first column,
                // and both advance by one per column.
                var candfaktorlaufindex = frameWidth * (line.Z + 1) + line.X;
                var aboveIndex = frameWidth * (line.Z - 1) + line.X;
                var zwfaktorauslesen1 = line.Z - 1;
                var zwfaktorauslesen2 = line.Z + 1;
                for (var column = line.X; column <= line.Y; column++)
                {
                    var aboveOffset = PixelOffset(ref column, ref zwfaktorauslesen1);
                    // The row bound is tested first, so the flag lookup for row -1 is never
                    // reached on the top row.
                    if (line.Z > 0 && !flags[aboveIndex] && IsMatchingColor(ref aboveOffset))
                        FillLine(ref column, ref zwfaktorauslesen1);
                    var belowOffset = PixelOffset(ref column, ref zwfaktorauslesen2);
                    if (line.Z < frameHeight - 1 && !flags[candfaktorlaufindex] && IsMatchingColor(ref belowOffset))
                        FillLine(ref column, ref zwfaktorauslesen2);
                    candfaktorlaufindex++;
                    aboveIndex++;
                }
            }
            // Only the first cellCount entries hold filled pixels, so cells is replaced by a copy
            // of exactly that length.
            var filledCells = new IntPair[cellCount];
            for (var column = 0; column < cellCount; column++)
            {
                filledCells[column] = cells[column];
            }
            cells = filledCells;
        }
        /// <summary>
        /// Paints the pixel at (x, y) without testing its color, then extends left and right while
        /// pixels are in range, unflagged and matching, and enqueues the span as Coordinate(left,
        /// right, y).
        /// </summary>
        void FillLine(ref int x, ref int y)
        {
            var pixels = pixelData;
            var flags = cellFlags;
            var cellList = cells;
            var contwertet = colorComponents;
            var bytesPerPixel = cellHeight;
            var width = frameWidth;
            var left = x;
            var zwert = PixelOffset(ref x, ref y);
            var zwertmask = width * y + x;
            while (true)
            {
                pixels[zwert] = contwertet[0];
                pixels[zwert + 1] = contwertet[1];
                pixels[zwert + 2] = contwertet[2];
                var cellPoint = IndexToPoint(zwertmask);
                var position = cellPoint;
                cellList[cellCount].First = position.X;
                cellList[cellCount].Second = position.Y;
                cellCount++;
                flags[zwertmask] = true;
                if (isEnabled)
                    FillObserver.OnFill(palette, ref left, ref y);
                left--;
                zwertmask--;
                zwert -= bytesPerPixel;
                // Because of short-circuit order, flags and pixels are not read at column -1 once
                // left passes the edge.
                if (left < 0 || flags[zwertmask] || !IsMatchingColor(ref zwert)) break;
            }
            // The loop leaves left one column past the last filled pixel, so this moves it back.
            left++;
            var right = x + 1;
            zwert = PixelOffset(ref right, ref y);
            zwertmask = width * y + right;
            while (right < width && !flags[zwertmask] && IsMatchingColor(ref zwert))
            {
                pixels[zwert] = contwertet[0];
                pixels[zwert + 1] = contwertet[1];
                pixels[zwert + 2] = contwertet[2];
                var cellPoint = IndexToPoint(zwertmask);
                var position = cellPoint;
                cellList[cellCount].First = position.X;
                cellList[cellCount].Second = position.Y;
                cellCount++;
                flags[zwertmask] = true;
                if (isEnabled)
                    FillObserver.OnFill(palette, ref right, ref y);
                right++;
                zwertmask++;
                zwert += bytesPerPixel;
                if (right >= width || flags[zwertmask] || !IsMatchingColor(ref zwert)) break;
            }
            right--;
            var zwpoint = new Coordinate(left, right, y);
            queue.Enqueue(ref zwpoint);
        }
        protected bool IsMatchingColor(ref int offset)
        {
            // Each channel must lie within its colorBytes tolerance of the reference, so with
            // reference 100 and tolerance 10, values from 90 to 110 match.
            return pixelData[offset] >= bufferData[0] - colorBytes[0]
                && pixelData[offset] <= bufferData[0] + colorBytes[0]
                && pixelData[offset + 1] >= bufferData[1] - colorBytes[1]
                && pixelData[offset + 1] <= bufferData[1] + colorBytes[1]
                && pixelData[offset + 2] >= bufferData[2] - colorBytes[2]
                && pixelData[offset + 2] <= bufferData[2] + colorBytes[2];
        }
        protected int PixelOffset(ref int x, ref int y)
        {
            // Here cellWidth acts as the row stride in bytes and cellHeight as bytes per pixel, so
            // with 300 and 3, pixel (2, 1) starts at byte 306.
            return cellWidth * y + x * cellHeight;
        }
        protected int ToIndex(int x, int y)
        {
            return frameWidth * y + x;
        }
        protected Point IndexToPoint(int index)
        {
            var result = default(Point);
            // This is the inverse of ToIndex, so with frameWidth 100, index 250 maps to (50, 2).
            result.X = index % frameWidth;
            result.Y = index / frameWidth;
            return result;
        }
    }
}
