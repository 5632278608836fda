#region Using

using System;
using System.Collections.Generic;
using System.Linq;

using JalroTra;
using System.Data;

#endregion
namespace FA11Einvoice
{
    /// <summary>
    /// Error Dictionary subroutine
    /// </summary>
    public sealed class Dmferr
    {
        private static DataTable dic = null;

        private static DataTable Dic
        {
            get
            {
                // The table is read on first use and kept for the process lifetime, so later
                // changes to dmferr are not seen.
                if (dic == null)
                {
                    DataSet ds = Sql.ExcuteReader(
                        "SELECT RTRIM(code) as code, " +
                            "messagetext, " +
                            "messagetext2 " +
                        "FROM dmferr a " +
                        "ORDER BY a.code");
                    dic = ds.Tables[0];
                    dic.DefaultView.Sort = "code";
                }

                return dic;
            }
        }

        /// <summary>
        /// Get error message from Dmferr base on error code
        ///
        /// If error code null or empty or not found, use default message.
        /// </summary>
        /// <param name="code">error code</param>
        /// <param name="defmsg">default message</param>
        /// <returns></returns>
        public static string GetMessage(string code, string defmsg)
        {
            // A whitespace-only code passes here and is looked up as "".
            if (string.IsNullOrEmpty(code)) return defmsg;

            code = code.Trim();
            // Both sides are trimmed and compared case-sensitively. The view is scanned in order,
            // so the first of any duplicate codes wins.
            DataRowView row = Dic.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["code"].ToString().Trim() == code);
            if (row == null) return defmsg;

            // Any language other than "V" gets messagetext2.
            if (StartupBase.M_LAN == "V")
            {
                return row["messagetext"].ToString().Trim();
            }
            else
            {
                return row["messagetext2"].ToString().Trim();
            }
        }
    }
}
