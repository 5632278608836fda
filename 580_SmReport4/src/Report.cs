using System;
using System.Collections.Generic;
using System.Data;
using DalnoLio;
using SysLib;

namespace SmReport4
{
    /// <summary>
    /// The v4 report settings (written from its callers; no copy of it is in the tree).
    /// Properties is the one store SmReport.Report.Properties (LorlaNor, which the v4 modules use as
    /// SmLib4): the filter windows put M_NAM, M_THANG1... in it and the browse helper reads them
    /// from there for the report titles. Printing holds the values the print calls pass on
    /// (M_MA_DVCS); a value nobody set reads as "".
    /// </summary>
    public class Report
    {
        public static SmReport.Report Properties
        {
            get { return SmReport.Report.Properties; }
        }

        public static readonly Values Printing = new Values();

        /// <summary>Named values of the print calls; a name never set reads as "".</summary>
        public class Values
        {
            private readonly Dictionary<string, string> values = new Dictionary<string, string>();

            public string this[string name]
            {
                get { return GetValue(name); }
                set { SetValue(name, value); }
            }

            public string GetValue(string name)
            {
                string value;
                return name != null && values.TryGetValue(name, out value) ? value : "";
            }

            public void SetValue(string name, string value)
            {
                values[name] = value ?? "";
            }
        }

        /// <summary>
        /// Print-by-company licence check, the v4 twin of SmReport.Report.Checker with the same
        /// rule, reading the session of the v4 modules (DalnoLio.StartupBase.SysObj). A licence
        /// issued per unit (company) lets a voucher be printed only in the unit it belongs to. Only
        /// a verified licence that is not per unit lifts that limit; when no verified licence can
        /// be read, the limit stays.
        /// </summary>
        public static class Checker
        {
            /// <summary>True when printing is limited to the current unit.</summary>
            public static bool IsLicByUnit()
            {
                try
                {
                    SysObject sysObj = StartupBase.SysObj;
                    if (sysObj == null) return true;
                    return IsLicByUnit(sysObj.GetLicState(), sysObj.GetRegInfo());
                }
                catch (Exception)
                {
                    return true;
                }
            }

            /// <summary>
            /// True when every voucher of the data (its first table, column ma_dvcs) may be printed
            /// here; false when one belongs to another unit under a per-unit limit, or when the
            /// licence or the data cannot be read.
            /// </summary>
            public static bool IsValidUnit2Print(DataSet data)
            {
                try
                {
                    SysObject sysObj = StartupBase.SysObj;
                    if (sysObj == null) return false;
                    return IsValidUnit2Print(data, IsLicByUnit(sysObj.GetLicState(), sysObj.GetRegInfo()), sysObj.M_ma_dvcs);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // The registration table is verified (SysObject.GetRegInfo gives null otherwise) and row 12
            // holds the licence flag "true"; bit 0 of the licence state marks a per-unit licence.
            internal static bool IsLicByUnit(int licState, DataTable regInfo)
            {
                bool licensed = regInfo != null && regInfo.Rows.Count > 12 && regInfo.Columns.Count > 1
                    && regInfo.Rows[12][1].ToString().Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                return !licensed || licState == 1;
            }

            internal static bool IsValidUnit2Print(DataSet data, bool licByUnit, string unit)
            {
                if (!licByUnit) return true;
                if (data == null || data.Tables.Count == 0 || !data.Tables[0].Columns.Contains("ma_dvcs") || string.IsNullOrEmpty(unit))
                    return false;
                foreach (DataRow row in data.Tables[0].Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    if (row["ma_dvcs"].ToString().Trim() != unit.Trim()) return false;
                }
                return true;
            }
        }
    }
}
