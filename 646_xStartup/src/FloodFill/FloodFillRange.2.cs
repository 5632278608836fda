namespace xStartup.FloodFill
{
    /// <summary>
    /// This struct holds the information about a linear fill range.
    /// </summary>
    public struct FloodFillRange
    {
        /// <summary>
        /// Vertical position of the range
        /// </summary>
        public int Y;
        /// <summary>
        /// Left boundary
        /// </summary>
        public int StartX;
        /// <summary>
        /// Right boundary 
        /// </summary>
        public int EndX;

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="start">Left boundary</param>
        /// <param name="end">Right boundary</param>
        /// <param name="y">Vertical position</param>
        public FloodFillRange(int start, int end, int y)
        {
            // Start and end are both inclusive, and the filler visits StartX through EndX. The
            // argument order (start, end, y) differs from the field order.
            StartX = start;
            EndX = end;
            Y = y;
        }
    }
}
