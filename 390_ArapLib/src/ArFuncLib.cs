/*
 * Reads a customer's stored balance through the GetSdkh13 procedure, and checks whether a voucher
 * is already linked to payment rows in cttt20 or cttt30. Balance lookups first check the M_CDKH13
 * option: some values skip the query and yield 0, and mode "1" clears the account so the procedure
 * gets an empty tk. IsTt picks which existence queries to run from the voucher code and ma_gd, ORs
 * their results and warns the user on any hit. Every existence query goes through IsExist.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SmErrorLib;
using SysLib;
using System.Data;
using System.Data.SqlClient;
using Sql = JalroTra.Sql;

namespace ArapLib
{
    public class ArFuncLib
    {
        /// <summary>
        /// Ignores SysObj and forwards to the two-argument lookup.
        /// </summary>
        public static double GetSdkh13(SysObject SysObj, string ma_kh, string tk)
        {
            return GetSdkh13(ma_kh, tk);
        }

        /// <summary>
        /// Returns 0 unless M_CDKH13 is "1". A two-argument call binds here rather than to the
        /// overload with the optional ma_ct, because C# prefers the candidate without defaulted
        /// parameters.
        /// </summary>
        public static double GetSdkh13(string ma_kh, string tk)
        {
            if (JalroTra.Sys.Option.M_CDKH13 != "1")
                return 0;
            // Trim throws on a null ma_kh, so callers must pass a string. A blank customer code
            // skips the query.
            if (string.IsNullOrEmpty(ma_kh.Trim()))
                return 0;
            if (JalroTra.Sys.Option.M_CDKH13 == "2" && string.IsNullOrEmpty(tk.Trim()))
                return 0;

            if (JalroTra.Sys.Option.M_CDKH13 == "1")
                tk = "";


            const string commandText = "exec GetSdkh13 @ma_kh, @tk";
            var cmd = new SqlCommand(commandText);
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            var dt = new DataTable();
            try
            {
                var ds = Sql.ExcuteReader(cmd, true);
                // A missing result set, an empty first table or a DBNull du13 all give 0.
                if (ds == null || ds.Tables.Count == 0)
                    return 0;
                dt = ds.Tables[0];

                if (dt.Rows.Count > 0)
                {
                    var value = dt.Rows[0]["du13"];
                    if (value == DBNull.Value)
                        return (double)0;

                    // du13 must arrive as a boxed decimal. Any other type throws
                    // InvalidCastException, which the SqlException handler does not catch.
                    return (double)(decimal)value;
                }
            }
            catch (SqlException sqlException)
            {
                // SQL errors are logged and fall through to return 0, so a failed query reads as a
                // zero balance.
                ErrorLog.CatchMessage(sqlException);
            }

            return 0;
        }

        public static double GetSdkh13(SysObject SysObj, string ma_kh, string tk, string ma_ct = "@")
        {
            return GetSdkh13(ma_kh, tk, ma_ct);
        }

        public static double GetSdkh13(string ma_kh, string tk, string ma_ct = "@")
        {
            // Every option value except "0" reaches the query.
            if (JalroTra.Sys.Option.M_CDKH13 == "0")
                return 0;
            if (string.IsNullOrEmpty(ma_kh.Trim()))
                return 0;
            if (JalroTra.Sys.Option.M_CDKH13 == "2" && string.IsNullOrEmpty(tk.Trim()))
                return 0;

            if (JalroTra.Sys.Option.M_CDKH13 == "1")
                tk = "";


            const string commandText = "exec GetSdkh13 @ma_kh, @tk";
            var cmd = new SqlCommand(commandText);
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            var dt = new DataTable();
            try
            {
                var ds = Sql.ExcuteReader(cmd, true);
                if (ds == null || ds.Tables.Count == 0)
                    return 0;
                dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    var value = dt.Rows[0]["du13"];
                    if (value == DBNull.Value)
                        return 0;
                    var du13 = (double)(decimal)value;
                    // For these voucher codes, an account starting with 3, 4, 5 or 7 gets the
                    // balance negated: du13 1500 with ma_ct "PN1" and tk "331" returns -1500. In
                    // mode "1" tk is already blank, so the prefix test cannot match there, and the
                    // default ma_ct "@" never matches the list.
                    if (new[] { "PN3", "PNA", "PNB", "PNC", "PXF", "PNG", "PN1", "PN2", "BN1", "PC1" }.Any(x => x.Equals(ma_ct)))
                    {
                        if (new[] { "3", "4", "5", "7" }.Any(x => tk.StartsWith(x)))
                            return -du13;
                    }

                    return (double)(decimal)value;
                }
            }
            catch (SqlException sqlException)
            {
                ErrorLog.CatchMessage(sqlException);
            }

            return 0;
        }

        /// <summary>
        /// Returns true and shows a warning when the voucher has linked payment rows. A null
        /// sysObj, an empty stt_rec or an unlisted ma_ct returns false without any query.
        /// </summary>
        public static bool IsTt(SysObject sysObj, string stt_rec, string ma_ct, string ma_gd)
        {
            if (sysObj == null || stt_rec == "")
                return false;
            bool result = false;
            switch (ma_ct)
            {
                case "PT1":
                case "BC1":
                    // ma_gd "4" runs both checks, "1" runs neither, and any other value runs only
                    // the second. Results are ORed, so one hit is enough.
                    if (ma_gd == "4")
                        result |= (DaPb30(sysObj, stt_rec));
                    if (ma_gd != "1")
                        result |= (DaTt20(sysObj, stt_rec));
                    break;

                case "PC1":
                case "BN1":
                    if (ma_gd == "4")
                        result |= (DaPb20(sysObj, stt_rec));
                    if (ma_gd != "1")
                        result |= (DaTt30(sysObj, stt_rec));
                    break;
            }
            if (result)
                ExMessageBox.Show(-10, sysObj, "Không sửa được hoá đơn đã thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

            return result;
        }

        private static bool DaPb20(SysObject sysObj, string stt_rec)
        {
            const string commandText = "SELECT 1 FROM cttt20 WHERE stt_rec_tt = @stt_rec";
            return IsExist(sysObj, commandText, stt_rec);
        }

        private static bool DaTt30(SysObject sysObj, string stt_rec)
        {
            const string commandText = "SELECT 1 FROM cttt30 WHERE stt_rec = @stt_rec";
            return IsExist(sysObj, commandText, stt_rec);
        }

        private static bool DaPb30(SysObject sysObj, string stt_rec)
        {
            // Matches cttt30 rows whose stt_rec_tt equals the stt_rec of any cttt30 row whose
            // stt_rec_pn is the given record.
            const string commandText = "SELECT 1 FROM cttt30 as a JOIN (SELECT stt_rec FROM cttt30 WHERE stt_rec_pn = @stt_rec)" +
                                       " as b  ON a.stt_rec_tt = b.stt_rec";
            return IsExist(sysObj, commandText, stt_rec);
        }

        private static bool DaTt20(SysObject sysObj, string stt_rec)
        {
            const string commandText = "SELECT 1 FROM cttt20 WHERE stt_rec = @stt_rec";
            return IsExist(sysObj, commandText, stt_rec);
        }

        private static bool IsExist(SysObject sysObj, string commandText, string stt_rec)
        {
            var cmd = new SqlCommand(commandText);
            // A null record is sent as an empty string. sysObj plays no part in the query.
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            var ds = Sql.ExcuteReader(cmd);
            // Any row in the first result table counts as a match.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return true;

            return false;
        }
    }
}
