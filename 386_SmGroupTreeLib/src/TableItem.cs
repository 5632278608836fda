/*
 * Grouping keys for LINQ GroupBy over DataRows. Each key reduces a row to a string, one column's
 * value for the tree key or several joined by tabs for the group key, and Equals, GetHashCode and
 * CompareTo act on that string, so equal values share a group and OrderBy sorts by it. Each key
 * also holds a detached new row of the source table with the key columns copied, ftag 1 and empty
 * fsort, which Sum fills with the group's totals and returns as its summary row.
 */
using System;
using System.Data;
using System.Linq;
using DalnoLio;

namespace SmGroupTreeLib
{
    class TableTreeItem : IComparable
    {
        public DataRow Data { get; set; }
        private string Value = "";
        
        public TableTreeItem(DataRow data, string col)
        {
            // NewRow only creates the row; it stays outside data.Table until copied elsewhere.
            Data = data.Table.NewRow();
            Data[col] = data[col];
            Data["ftag"] = 1;
            Data["fsort"] = "";
            
            Value = string.Format("{0}", data[col]);
        }

        /// <summary>
        /// Zeroes, then accumulates each field over the group. The stored 0 is converted to the
        /// column's type and then unboxed as decimal, so sum columns must be decimal-typed.
        /// </summary>
        public DataRow Sum(System.Linq.IGrouping<TableTreeItem, DataRow> items, string[] fields)
        {
            
            foreach (var s in fields)
                Data[s] = 0;

            foreach (var item in items)
            {
                foreach (var f in fields)
                    Data[f] = (decimal)Data[f] + Sys.Data.ToDec(item[f]);
            }
            return Data;
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return Value.CompareTo("");
            return Value.CompareTo(obj.ToString());
        }

        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object obj)
        {
            // A null argument counts as the empty string, so a key with an empty value equals
            // null.
            if (obj == null) return Value.Equals("");
            return Value.Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }


    class TableGroupItem : IComparable
    {
        public DataRow Data { get; set; }
        private string Value="";
        
        public TableGroupItem(DataRow data, string[] fields)
        {
            Data = data.Table.NewRow();
            foreach (var s in fields)
                Data[s] = data[s];
            Data["ftag"] = 1;
            Data["fsort"] = "";
            // Tabs keep combinations apart: ("A","BC") gives "A\tBC" and ("AB","C") gives "AB\tC".
            Value = string.Join("\t", fields.Select(x => string.Format("{0}", data[x])).ToArray());
        }

        public DataRow Sum(System.Linq.IGrouping<TableGroupItem, DataRow> items,string[] fields)
        {
            foreach (var s in fields)
                Data[s] = 0;

            foreach (var item in items)
            {
                foreach (var f in fields)
                    Data[f] = (decimal)Data[f] + Sys.Data.ToDec(item[f]);
            }
            return Data;
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return Value.CompareTo("");
            return Value.CompareTo(obj.ToString());
        }

        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return Value.Equals("");
            return Value.Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
