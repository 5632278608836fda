using System.Collections.Generic;
using System.Data;
using System.Linq;
using SysLib;

namespace LoginSecurity
{
    public class SecurityBase
    {
        // The right a letter asks for, as the userinfo column that lists the menu ids holding it
        // ("I", in: print).
        private static readonly Dictionary<string, string> RightColumns = new Dictionary<string, string>
        {
            { "I", "r_print" }
        };

        /// <summary>
        /// The signed-in user may use the menu command with the right: an administrator may use
        /// all; otherwise the menu id must be in the user's list for that right (ids split by '/').
        /// No user, or a right with no list, is refused.
        /// </summary>
        public static bool CheckCommand(SysObject sysObj, string menu_id, string right)
        {
            if (sysObj == null || sysObj.UserInfo == null || sysObj.UserInfo.Rows.Count == 0) return false;
            DataRow user = sysObj.UserInfo.Rows[0];
            if (user.Table.Columns.Contains("is_admin") && user["is_admin"].ToString().Trim() == "1") return true;
            string column;
            if (!RightColumns.TryGetValue((right ?? "").Trim().ToUpper(), out column) || !user.Table.Columns.Contains(column))
                return false;
            string id = (menu_id ?? "").Trim();
            return user[column].ToString().Split('/').Any(x => x.Trim() == id);
        }
    }
}
