/*
 * Holds settings for one column: a name, width, label, index, a set of boolean flags, two strings
 * and an integer F. An instance can start empty, start from a name, or be filled from an
 * Infragistics DataRecord whose cells are looked up by keys equal to the property names. The first
 * two constructors start F at -1.
 */
using System;
using Infragistics.Windows.DataPresenter;

namespace Gltctm99
{
    public class ColumnInfo
    {
        /// <summary>
        /// The setter is private, so only the constructors set ColumnName; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public string ColumnName { get; private set; }
        public double Width { get; set; }
        public string ColumnLabel { get; set; }
        public int Index { get; set; }
        public bool E { get; set; }
        public bool N { get; set; }
        public bool N0 { get; set; }
        public bool N1 { get; set; }
        public bool P0 { get; set; }
        public bool P1 { get; set; }
        public bool Q { get; set; }
        public bool R { get; set; }
        public bool AS { get; set; }
        public bool S { get; set; }
        public string S2 { get; set; }
        public string SF { get; set; }
        public bool NE { get; set; }
        public bool FL { get; set; }
        public bool D { get; set; }
        public int F { get; set; }
        public bool IV { get; set; }
        public bool NF { get; set; }
        public bool HL { get; set; }
        public bool HC { get; set; }
        public bool HR { get; set; }
        public bool I0 { get; set; }

        public ColumnInfo()
        {
            // -1 is F's starting value here and in the name constructor; the DataRecord
            // constructor overwrites it.
            F = -1;
            HR = false; HC = false; HL = false; NF = false; IV = false; D = false; FL = false; NE = false; S = false;
            E = false; N = false; N0 = false; N1 = false; P0 = false; P1 = false; Q = false; R = false; AS = false; I0 = false;
        }

        /// <summary>
        /// Only ColumnName and F are set; flags stay false, Width and Index stay 0, and the strings
        /// stay null.
        /// </summary>
        public ColumnInfo(string name)
        {
            ColumnName = name;
            F = -1;
        }

        /// <summary>
        /// Every property except Index is copied, so the record needs a cell for each key and Index
        /// stays 0. A null cell makes the ToString calls throw, while Convert.ToBoolean turns null
        /// into false. DBNull makes the Convert calls throw InvalidCastException, but its ToString
        /// gives an empty string.
        /// </summary>
        public ColumnInfo(DataRecord dr)
        {
            ColumnName = dr.Cells["ColumnName"].Value.ToString();
            Width = Convert.ToDouble(dr.Cells["Width"].Value);
            ColumnLabel = dr.Cells["ColumnLabel"].Value.ToString();
            E = Convert.ToBoolean(dr.Cells["E"].Value);
            N = Convert.ToBoolean(dr.Cells["N"].Value);
            N0 = Convert.ToBoolean(dr.Cells["N0"].Value);
            N1 = Convert.ToBoolean(dr.Cells["N1"].Value);
            P0 = Convert.ToBoolean(dr.Cells["P0"].Value);
            P1 = Convert.ToBoolean(dr.Cells["P1"].Value);
            Q = Convert.ToBoolean(dr.Cells["Q"].Value);
            R = Convert.ToBoolean(dr.Cells["R"].Value);
            AS = Convert.ToBoolean(dr.Cells["AS"].Value);
            S = Convert.ToBoolean(dr.Cells["S"].Value);
            S2 = dr.Cells["S2"].Value.ToString();
            SF = dr.Cells["SF"].Value.ToString();
            NE = Convert.ToBoolean(dr.Cells["NE"].Value);
            FL = Convert.ToBoolean(dr.Cells["FL"].Value);
            D = Convert.ToBoolean(dr.Cells["D"].Value);
            // F is read through Convert.ToInt16 and then widened to int, so a value of 3 gives F =
            // 3, while 40000 throws OverflowException.
            F = Convert.ToInt16(dr.Cells["F"].Value);
            IV = Convert.ToBoolean(dr.Cells["IV"].Value);
            NF = Convert.ToBoolean(dr.Cells["NF"].Value);
            HR = Convert.ToBoolean(dr.Cells["HR"].Value);
            HC = Convert.ToBoolean(dr.Cells["HC"].Value);
            HL = Convert.ToBoolean(dr.Cells["HL"].Value);
            I0 = Convert.ToBoolean(dr.Cells["I0"].Value);
        }

    }
}
