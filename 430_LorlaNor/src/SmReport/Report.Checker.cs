using System;
using System.Data;
using JalroTra;
using SysLib;

namespace SmReport
{
    public partial class Report
    {
        /// <summary>
        /// Print-by-company licence check, written from its callers (the print dialogs of the voucher
        /// modules). A licence issued per unit (company) lets a voucher be printed only in the unit it
        /// belongs to. Only a verified licence that is not per unit lifts that limit; when no verified
        /// licence can be read, the limit stays.
        /// </summary>
        public static class Checker
        {
            /// <summary>
            /// True when printing is limited to the current unit.
            /// </summary>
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
