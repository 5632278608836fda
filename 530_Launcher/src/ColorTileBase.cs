/*
 * Abstract base for a tile that pairs two image frames with a tint and per-cell buffers, leaving
 * drawing to subclasses through DrawAt. LoadCellData copies the cell size, image size and pixel
 * arrays out of the frames into fields. It then allocates the flag and cell arrays, both sized
 * from the first frame's pixel data. Both frames must be set, and the tint chosen, before it is
 * called.
 */
namespace Launcher
{
    public abstract partial class ColorTileBase
    {
        protected ImageFrame firstFrame;
        protected ImageFrame secondFrame;

        protected byte[] colorBytes;

        protected System.Drawing.Color tint;
        protected bool isVisible;
        protected bool isEnabled;

        protected int frameWidth;
        protected int frameHeight;
        protected int cellWidth;
        protected int cellHeight;

        protected byte[] pixelData;
        protected byte[] secondPixelData;

        internal RefIntSwapHandler palette;

        protected bool[] cellFlags;

        protected byte[] colorComponents;
        protected byte[] bufferData;

        protected IntPair[] cells;

        /// <summary>
        /// Subclasses render the tile at the given point, using the buffers prepared by
        /// LoadCellData.
        /// </summary>
        public abstract void DrawAt(System.Drawing.Point point);

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        public System.Drawing.Color Tint
        {
            get
            {
                return tint;
            }
            set
            {
                tint = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }

        public byte[] ColorBytes
        {
            get
            {
                return colorBytes;
            }
            set
            {
                colorBytes = value;
            }
        }

        public ImageFrame FirstFrame
        {
            get
            {
                return firstFrame;
            }
            set
            {
                firstFrame = value;
            }
        }

        public ImageFrame SecondFrame
        {
            get
            {
                return secondFrame;
            }
            set
            {
                secondFrame = value;
            }
        }

        /// <summary>
        /// Read-only. It stays null until LoadCellData runs, and it returns the array itself, so
        /// callers can change its elements in place.
        /// </summary>
        public IntPair[] Cells
        {
            get
            {
                return cells;
            }
        }

        protected void LoadCellData(System.Drawing.Point point)
        {
            // Stores the tint in B, G, R order. For example, R=10, G=20, B=30 gives {30, 20, 10}.
            // Later Tint changes are not seen here until LoadCellData runs again.
            colorComponents = new byte[]{
                                        (byte)tint.B,
                                        (byte)tint.G,
                                        (byte)tint.R};

            // Cell and image dimensions come only from the first frame. The second frame supplies
            // just its pixel data.
            cellWidth = firstFrame.CellWidth;
            cellHeight = firstFrame.CellHeight;
            pixelData = firstFrame.PixelData;
            secondPixelData = secondFrame.PixelData;
            frameWidth = firstFrame.Image.Width;
            frameHeight = firstFrame.Image.Height;

            // Integer division, so 1200 bytes with a cellHeight of 8 gives 150 entries, and any
            // remainder is dropped. A cellHeight of zero throws DivideByZeroException.
            cellFlags = new bool[pixelData.Length / cellHeight];

            // Has the same length as cellFlags, so one index addresses both. The entries hold
            // default values until something writes them.
            cells = new IntPair[pixelData.Length / cellHeight];
        }
    }
}
