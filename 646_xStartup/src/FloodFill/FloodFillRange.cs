/*
 * Provides a first-in, first-out queue of FloodFillRange values on a growable array, plus two
 * small value structs: a horizontal span on one row, and a single point. Enqueue appends at head +
 * size and grows the array when the tail reaches its end. Dequeue advances head and clears the
 * slot it leaves, so the space before head is reclaimed only when the array grows.
 */
using System;
using System.Windows;

namespace xStartup.FloodFill
{
    class FloodFillRangeQueue
    {
        FloodFillRange[] array;
        /// <summary>
        /// Live items occupy array[head] through array[head + size - 1], oldest first.
        /// </summary>
        int size, head;

        public FloodFillRangeQueue()
            : this(10000)
        {
        }

        public FloodFillRangeQueue(int initialSize)
        {
            array = new FloodFillRange[initialSize];
            head = 0;
            size = 0;
        }

        public int Count
        {
            get { return size; }
        }

        public FloodFillRange First
        {
            // Reads the oldest item without removing it; this is meaningful only while Count is
            // above zero.
            get { return array[head]; }
        }

        public void Enqueue(ref FloodFillRange r)
        {
            // expand array, if required
            if (size + head == array.Length)
            {
                // Doubles the length and copies the live items to index 0. For example, with 10000
                // slots, head 4000 and size 6000, the new array has 20000 slots and items at
                // 0..5999.
                FloodFillRange[] tmp = new FloodFillRange[2 * array.Length];
                Array.Copy(array, head, tmp, 0, size);
                array = tmp;
                head = 0;
            }
            array[head + size++] = r;
        }

        public FloodFillRange Dequeue()
        {
            // On an empty queue, the method returns a zeroed range (0, 0, 0) and leaves the state
            // unchanged.
            FloodFillRange r = new FloodFillRange();

            if (size > 0)
            {
                r = array[head];
                // Clears the vacated slot before head moves past it.
                array[head] = new FloodFillRange();
                ++head;
                --size;
            }

            return r;
        }
    }

    /// <summary>
    /// Saved offset start and end X at Y
    /// </summary>
    public struct FloodFillRange
    {
        public int StartX;
        public int EndX;
        public int Y;

        public FloodFillRange(int startX, int endX, int y)
        {
            this.StartX = startX;
            this.EndX = endX;
            this.Y = y;
        }
    }

    /// <summary>
    /// A position
    /// </summary>
    public struct FillPosition
    {
        public int X;
        public int Y;

        public FillPosition(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
