/*
 * Holds the non-empty selected cells of one record, in the order the grid's selection returned
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;


namespace DalnoLio
{
    public sealed class RowMatrix : IEnumerable<Cell>
    {
        private List<Cell> cells = new List<Cell>();

        internal RowMatrix()
        {
            
        }
        internal RowMatrix(Cell cell)
        {
            cells.Add(cell);
        }
        internal void Add(Cell cell)
        {
            cells.Add(cell);
        }


        public IEnumerator<Cell> GetEnumerator()
        {
            foreach (Cell cell in cells) yield return cell;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (Cell cell in cells) yield return cell;
        }
    }
}
