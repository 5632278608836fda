/*
 * Holds one grid column's settings: its name, width, label, position, a set of boolean flags,
 * search fields, and an integer F. An instance can be built empty, from a column name alone, or
 * from an Infragistics DataRecord whose cells are read by fixed key names that match the property
 * names.
 */
using System;
using Infragistics.Windows.DataPresenter;

namespace Gltctm200 {
    public class ColumnInfo {
        /// <summary>
        /// The private setter means only the constructors can assign the name, so a column created
        /// with the parameterless constructor keeps a null ColumnName.
        /// </summary>
        public string ColumnName { get; private set; }
        public double Width { get; set; }
        public string ColumnLabel { get; set; }
        public int Index { get; set; }
        public bool E { get; set; } //Editable
        public bool N { get; set; } //NEGDisableInputIfCTRBalance
        public bool N0 { get; set; } //NEGCTRFrNPSDoNoAllowBalanceLevel0
        public bool N1 { get; set; } //NEGCTRFrNPSDoNoAllowBalanceLevel1
        public bool P0 { get; set; } //ForcePSTT0BalanceForEnteredCTR
        public bool P1 { get; set; } //ForcePSTT1BalanceForEnteredCTR
        public bool Q { get; set; } //QuantityMustBeEntered
        public bool R { get; set; } //QuantityMustNotBeEntered
        public bool AS { get; set; } //IfCTREntered,AllowSTSS
        public bool S { get; set; } //Search Popup
        public string S2 { get; set; } //Search Result Column Name
        public string SF { get; set; } //Search Column Filter;

        public bool NE { get; set; } //NegativeValueNotAllow
        public bool FL { get; set; } //For SlpCurrWgt & SlpPcd Focus and Invalid Color
        public bool D { get; set; } //SetWhenLeaveCell
        /// <summary>
        /// F starts at -1 in the first two constructors, so -1 is what a column holds unless a
        /// DataRecord supplies a value.
        /// </summary>
        public int F { get; set; } //From
        public bool IV { get; set; } //CellInvalidInp
        public bool NF { get; set; } //NEGSearchMgtNoAllowSaleQty
        public bool HL { get; set; } //Highlight When Edit
        public bool HC { get; set; } //Highlight When Copied
        public bool HR { get; set; } //Highlight Invalid Row
        public bool I0 { get; set; } //NoSelectZeroValueOnOpenPopup

        /// <summary>
        /// Every bool assignment here restates the default false; the step that matters is F = -1.
        /// Width and Index stay 0, and the four string properties stay null.
        /// </summary>
        public ColumnInfo() {
            F = -1;
            HR = false;
            HC = false;
            HL = false;
            NF = false;
            IV = false;
            D = false;
            FL = false;
            NE = false;
            S = false;
            E = false;
            N = false;
            N0 = false;
            N1 = false;
            P0 = false;
            P1 = false;
            Q = false;
            R = false;
            AS = false;
            I0 = false;
        }

        /// <summary>
        /// Only the name and F are set; every flag keeps false and Width stays 0.
        /// </summary>
        public ColumnInfo(string name) {
            ColumnName = name;
            F = -1;
        }

        /// <summary>
        /// Cells are looked up by the listed keys, so the record must expose each one. Index is not
        /// read and stays 0. A null Value gives false from Convert.ToBoolean, but the ToString
        /// calls throw on null.
        /// </summary>
        public ColumnInfo(DataRecord dr) {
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
            // Convert.ToInt16 limits F to -32768..32767 before it is widened to int. For example,
            // a cell value of "3" gives 3, and "40000" throws an OverflowException.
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
