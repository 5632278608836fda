using System;
using System.Data;
using System.Linq;
using DalnoLio;
using LorlaNor;
using SmDefine;

namespace SmcbnvLib
{
    /// <summary>
    /// Helpers shared by the notify items: who may see a row, opening an item's menu, the text
    /// shown for a reminder and the quarterly report deadline.
    /// </summary>
    internal static class NotifyHelper
    {
        /// <summary>
        /// Marks each row the user may see with can_view "OK" (any other value hides it): the user
        /// must have read permission on the row's menu_id; a "CT" or "1LAN" row may also be seen
        /// through another menu of the same ma_ct, as Chungtu.Drilldown opens it. A can_view the
        /// procedure already returned is kept as a further condition. A table without menu_id is
        /// left as it is.
        /// </summary>
        internal static void CheckPermission(string loai, DataTable tbl)
        {
            if (tbl == null || !tbl.Columns.Contains("menu_id")) return;
            bool hadCanView = tbl.Columns.Contains("can_view");
            if (hadCanView && tbl.Columns["can_view"].DataType != typeof(string)) return;
            if (!hadCanView) tbl.Columns.Add("can_view", typeof(string));
            tbl.Columns["can_view"].ReadOnly = false;
            bool byVoucher = (loai == "CT" || loai == "1LAN") && tbl.Columns.Contains("ma_ct");

            foreach (DataRow r in tbl.Rows)
            {
                if (hadCanView && r["can_view"].ToString().Trim() != "OK") continue;
                string menu_id = r["menu_id"].ToString().Trim();
                bool ok = CanView(menu_id)
                          || (byVoucher && CanViewVoucher(r["ma_ct"].ToString().Trim(), menu_id));
                r["can_view"] = ok ? "OK" : "";
            }
        }

        private static bool CanView(string menu_id)
        {
            return menu_id != "" && SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, menu_id);
        }

        private static bool CanViewVoucher(string ma_ct, string menu_id)
        {
            if (ma_ct == "" || StartupBase.SysObj == null || StartupBase.SysObj.CommandInfo == null) return false;
            return StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>()
                .Where(a => !menu_id.Equals(a["menu_id"].ToString().Trim(), StringComparison.OrdinalIgnoreCase)
                            && ma_ct.Equals(a["ma_ct"].ToString().Trim(), StringComparison.OrdinalIgnoreCase))
                .Any(a => CanView(a["menu_id"].ToString().Trim()));
        }

        /// <summary>
        /// Opens the program of the item's menu (its menu_id), if the user may view it, the way
        /// Chungtu.Drilldown opens a voucher's menu. Any error is swallowed, so a click never
        /// throws.
        /// </summary>
        internal static void CallMenu(ICbnv item)
        {
            try
            {
                if (item == null) return;
                string menu_id = item["menu_id"];
                if (!CanView(menu_id)) return;

                DataRow drInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, menu_id);
                if (drInfo == null) return;
                string procedure = drInfo["procedure"].ToString().Trim();
                if (procedure == "") return;

                string mod = "ZalnoVel" + (Sys.Data.ToBool(drInfo["x86"]) ? "86" : "");
                SysFunc.CallModule(procedure, new string[] { menu_id }, Sys.Env.AppPath, mod, StartupBase.SysObj);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The text a reminder shows: its notify text from the database, or its name when that
        /// text is empty.
        /// </summary>
        internal static string GetText(string name, string text)
        {
            return string.IsNullOrEmpty(text) ? name : text;
        }

        /// <summary>
        /// The quarterly report deadline of the current quarter: the 30th of the quarter's first
        /// month (Jan 30, Apr 30, Jul 30, Oct 30), as the monthly one is the 20th of the current
        /// month (Nhacviec "GTTHANG").
        /// </summary>
        internal static DateTime GetHanBCQuy(DateTime today)
        {
            int firstMonth = (today.Month - 1) / 3 * 3 + 1;
            return new DateTime(today.Year, firstMonth, 30);
        }
    }
}
