/*
 * Holds the grid cells picked for a running total, shared through the static Collections instance.
 * Sum and DisplaySumString convert each cell value with Sys.Data.TryToDec.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using System.Windows;
 

namespace DalnoLio
{
    public sealed class SumSet
    {
        #region Variables
       public static SumSet Collections = new SumSet();
        List<Cell> list = new List<Cell>();
      

        #endregion
        #region Properties

        public int Count { get { return list.Count; } }

        #endregion
        #region Public Methods
        public void Clear()
        {
            // Each cell's Tag is reset to false before the list is emptied.
            foreach (Cell cell in list)cell.Tag = false;
            list.Clear();
        }
        internal void Add(Cell item)
        {
            list.Add(item);
        }
        internal void SetItems(Cell[] cells)
        {
            list.Clear();
            list.AddRange(cells);
        }
        public decimal Sum()
        {
            return list.Select(x => Sys.Data.TryToDec(x.Value)).Sum();
        }
        public string DisplaySumString()
        {
            decimal[] v = list.Select(x => Sys.Data.TryToDec(x.Value)).ToArray();
            decimal kq = v.Sum();
            string s = string.Join(" + ", v.Select(x => {
                // Terms show up to four decimals, with trailing zeros and a bare separator
                // trimmed. 1234.50 gives "1,234.5", while 0 formats as ".0", trims to "" and
                // becomes "0".
                string s1 = string.Format("{0:#,#.0###}", x).TrimEnd('0').TrimEnd(',').TrimEnd('.');
                if (s1 == "") s1 = "0";
                return s1;
            
            }).ToArray());
            string sum = string.Format("{0:#,#.0###}", kq).TrimEnd('0').TrimEnd(',').TrimEnd('.');
            try
            {
                // M_SUM_RANGE_FORMAT receives the total as {0} and the joined terms as {1}; if
                // formatting throws, the plain total is kept.
                sum = string.Format(Sys.Var.M_SUM_RANGE_FORMAT, sum, s);
            }
            catch (Exception) { }
            // A zero total trims to empty and is shown as "0".
            if (sum== "") sum = "0";
            return sum;
        }
        public override string ToString()
        {
            return string.Format("Count = {0}", Count);
        }
        #endregion
    }
}
