/*
 * Plain value types grouping three or two integers. ItemQueue stores Coordinate values and returns
 * a default Coordinate when dequeuing from an empty queue.
 */
using System.Windows;

namespace Launcher
{
    public struct Coordinate {
        public int X;
        public int Y;
        public int Z;
        public Coordinate(int x, int y, int z) {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    public struct IntPair {
        public int First;
        public int Second;
        public IntPair(int first, int second) {
            this.First = first;
            this.Second = second;
        }
    }

}
