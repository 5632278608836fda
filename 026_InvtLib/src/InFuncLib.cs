/*
 * Reads stock balances from stored procedures through Sql.ExcuteReader, passing warehouse, item,
 * job and unit codes as parameters. GetListTon13 returns the rows of numbered procedure 2 of
 * GetTon13. GetTon13 returns the ton13 value of the first row of the main procedure as a decimal.
 * The 2DVT pair queries GetTon13-2DVT with two units and a type code taken from system options.
 * The shorter overloads pass empty strings for the job and the unit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SysLib;
using Sql = JalroTra.Sql;

namespace InvtLib {
    public class InFuncLib {

        public static DataTable GetListTon13(SysObject SysObj, string ma_kho, string ma_vt, string ma_vv) {
            // Runs the same query as the five-argument overload with an empty unit.
            return GetListTon13(SysObj, ma_kho, ma_vt, ma_vv, "");
        }
        public static DataTable GetListTon13(SysObject SysObj, string ma_kho, string ma_vt, string ma_vv, string dvt) {
            // The ";2" suffix calls the second numbered procedure in the GetTon13 group, not the
            // one GetTon13 runs.
            SqlCommand cmd = new SqlCommand("exec [GetTon13];2 @ma_kho, @ma_vt, @ma_vv, @Dvt");
            cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = ma_kho;
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
            cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = dvt;
            DataTable dt = new DataTable();
            try {
                // Only SqlException is caught and logged, and any other exception reaches the
                // caller.
                dt = Sql.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0) {
                    return dt;
                }
            }
            catch (System.Data.SqlClient.SqlException ex) {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // Null comes back both for an empty result and for a failed query, so callers must
            // check for null.
            return null;
        }

        /// <summary>
        /// The item's stock in the warehouse with no job and no unit given, as a decimal.
        /// </summary>
        public static decimal GetTon13(SysObject SysObj, string ma_kho, string ma_vt) {
            // The cast unboxes the decimal that the five-argument overload returns, so it cannot
            // fail.
            return (decimal)GetTon13(SysObj, ma_kho, ma_vt, "", "");
        }
        public static object GetTon13(SysObject SysObj, string ma_kho, string ma_vt, string ma_vv) {
            return GetTon13(SysObj, ma_kho, ma_vt, ma_vv, "");
        }
        public static object GetTon13(SysObject SysObj, string ma_kho, string ma_vt, string ma_vv, string dvt)
        {
            // Stays 0 when there are no rows, when the query throws a SqlException, or when ton13
            // does not parse. A zero balance therefore looks the same as a failure, and a DBNull
            // value becomes the empty string and yields 0.
            decimal ton = 0;
            SqlCommand cmd = new SqlCommand("exec [GetTon13] @ma_kho, @ma_vt, @ma_vv, @Dvt");
            cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = ma_kho;
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
            cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = dvt;
            DataTable dt = new DataTable();
            try
            {
                dt = Sql.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is read, and any others are ignored.
                    decimal.TryParse(dt.Rows[0]["ton13"].ToString(), out ton);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return ton;
        }

        public static object GetTon13_2DVT(SysObject SysObj, string ma_kho, string ma_vt, string ma_vv, string dvt, string dvt2) {
            // The option value is sent as @Type, a Char parameter.
            string Type = JalroTra.Sys.Option.M_TON_KHO13_2DVT;
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("exec [GetTon13-2DVT] @Ma_kho, @Ma_vt, @Ma_vv, @Dvt, @Dvt2, @Type");
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = ma_kho;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = ma_vt;
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = ma_vv;
            cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = dvt;
            cmd.Parameters.Add("@Dvt2", SqlDbType.NVarChar).Value = dvt2;
            cmd.Parameters.Add("@Type", SqlDbType.Char).Value = Type;
            // There is no try/catch here, unlike GetTon13, so SQL errors reach the caller.
            DataSet ds = Sql.ExcuteReader(cmd);
            // When the procedure returns no result set, an empty DataTable with no columns is
            // returned rather than null.
            if (ds.Tables.Count > 0)
                return ds.Tables[0];
            else
                return dt;
        }

        public static object GetListTon13_2DVT(SysObject SysObj, string ma_kho, string ma_vt, string ma_vv, string dvt, string dvt2) {
            string Type = JalroTra.Sys.Option.M_TON_KHO13_2DVT;
            DataTable dt = new DataTable();
            // Calls numbered procedure 2 of the GetTon13-2DVT group, with the same parameters and
            // the same empty-table fallback as GetTon13_2DVT.
            SqlCommand cmd = new SqlCommand("exec [GetTon13-2DVT];2 @Ma_kho, @Ma_vt, @Ma_vv, @Dvt, @Dvt2, @Type");
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = ma_kho;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = ma_vt;
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = ma_vv;
            cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = dvt;
            cmd.Parameters.Add("@Dvt2", SqlDbType.NVarChar).Value = dvt2;
            cmd.Parameters.Add("@Type", SqlDbType.Char).Value = Type;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables.Count > 0)
                return ds.Tables[0];
            else
                return dt;
        }
    }
}
