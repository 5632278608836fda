using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SysLib;

namespace LorlaNor
{
    /// <summary>
    /// Shared helpers of the modules (SmLib4.SysFunc and SmLib.SysFunc are older names of this
    /// class): numbers and text, dates, the menu row and rights of the current user, codes of the
    /// catalogues, and starting other modules. The browse-grid helpers are in SysFunc.Grid.cs.
    /// </summary>
    public static partial class SysFunc
    {
        /// <summary>
        /// Voucher codes whose drill-down opens the receipt of the row (stt_rec_pn) instead of
        /// the row's own voucher (BrowseHelper); empty until a caller sets it around a dialog.
        /// </summary>
        public static string[] Ma_ct_pn = new string[0];

        public static string AppPath { get { return Sys.Env.AppPath; } }

        public static string M_LAN { get { return StartupBase.M_LAN; } }

        #region Text and numbers
        /// <summary>Removes the Vietnamese accents ("Đường" gives "Duong").</summary>
        public static string Cat_Dau(string str)
        {
            return JalroTra.ControlLib.ControlFunction.Cat_Dau(str);
        }

        /// <summary>
        /// Rounds half away from zero, as amounts are rounded. A negative digits count rounds to
        /// tens, hundreds...: Round(1250m, -2) gives 1300.
        /// </summary>
        public static decimal Round(decimal value, int digits)
        {
            if (digits >= 0) return Math.Round(value, Math.Min(digits, 28), MidpointRounding.AwayFromZero);
            decimal factor = 1;
            for (int i = 0; i < -digits; i++) factor *= 10;
            return Math.Round(value / factor, MidpointRounding.AwayFromZero) * factor;
        }

        public static decimal Round(decimal value)
        {
            return Round(value, 0);
        }

        public static double Round(double value, int digits)
        {
            if (digits >= 0) return Math.Round(value, Math.Min(digits, 15), MidpointRounding.AwayFromZero);
            double factor = Math.Pow(10, -digits);
            return Math.Round(value / factor, MidpointRounding.AwayFromZero) * factor;
        }

        public static double Round(double value)
        {
            return Round(value, 0);
        }

        /// <summary>
        /// The number in obj, read in the current culture and then the invariant one; blank or
        /// unreadable text gives defaultvalue.
        /// </summary>
        public static decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            if (obj == null || obj is DBNull) return defaultvalue;
            if (obj is decimal) return (decimal)obj;
            if (obj is IConvertible && !(obj is string))
            {
                try { return Convert.ToDecimal(obj, CultureInfo.InvariantCulture); }
                catch (Exception) { return defaultvalue; }
            }
            string s = obj.ToString().Trim();
            decimal result;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out result)) return result;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) return result;
            return defaultvalue;
        }

        public static decimal Parsedecimal(object obj)
        {
            return Parsedecimal(obj, 0);
        }

        /// <summary>Decimals of a number format such as "#,##0.00" (2).</summary>
        public static int GetFormatDecimal(object format)
        {
            return SysObject.GetFormatDecimal(format == null ? "" : format.ToString());
        }

        /// <summary>
        /// The date written with the format, in the culture named (or the current one), as the
        /// report labels print it.
        /// </summary>
        public static string GetDateString(DateTime date, string formatinput, string culture)
        {
            CultureInfo ci = string.IsNullOrEmpty(culture) ? CultureInfo.CurrentCulture : new CultureInfo(culture);
            return date.ToString(formatinput, ci);
        }

        public static string GetDateString(DateTime date, string formatinput)
        {
            return GetDateString(date, formatinput, null);
        }

        /// <summary>
        /// A file name made of the text: characters that Windows refuses in a file name
        /// (\ / : * ? " &lt; &gt; | and control characters) are dropped and runs of blanks become one.
        /// </summary>
        public static string RemoveSpecialCharacter(string str)
        {
            if (str == null) return "";
            var sb = new StringBuilder();
            foreach (char c in str)
                if (c >= ' ' && "\\/:*?\"<>|".IndexOf(c) < 0) sb.Append(c);
            return string.Join(" ", sb.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// RemoveSpecialCharacter on the text without its accents, so the name is plain ASCII.
        /// </summary>
        public static string DeleteSpecialCharacter(string str)
        {
            return RemoveSpecialCharacter(str == null ? "" : Cat_Dau(str));
        }

        public static string DeleteSpecialCharacter(SysObject SysObj, string str)
        {
            return DeleteSpecialCharacter(str);
        }

        /// <summary>
        /// The characters of the code that the system variable M_CHR_ERR forbids, each once, in
        /// their order in the code; "" when the code is clean.
        /// </summary>
        public static string CheckInValidCode(SysObject SysObj, string TextInput)
        {
            object v = SysObj.GetSysVar2("M_CHR_ERR");
            return InvalidChars(TextInput, v == null ? "" : v.ToString());
        }

        public static string CheckInValidCode(string TextInput)
        {
            return CheckInValidCode(StartupBase.SysObj, TextInput);
        }

        internal static string InvalidChars(string text, string forbidden)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(forbidden)) return "";
            var found = new StringBuilder();
            foreach (char c in text)
                if (forbidden.IndexOf(c) >= 0 && found.ToString().IndexOf(c) < 0) found.Append(c);
            return found.ToString();
        }

        /// <summary>
        /// Checks a Vietnamese tax code: ten digits whose last one is the check digit
        /// 10 - (31,29,23,19,17,13,7,5,3 weighted sum of the first nine) mod 11, optionally followed
        /// by a three-digit branch number ("0100109106" or "0100109106-001").
        /// </summary>
        public static bool CheckSumMaSoThue(string mst)
        {
            if (string.IsNullOrEmpty(mst)) return false;
            string s = mst.Trim();
            string main = s, branch = "";
            int dash = s.IndexOf('-');
            if (dash >= 0) { main = s.Substring(0, dash); branch = s.Substring(dash + 1); if (branch.Length != 3) return false; }
            else if (s.Length == 13) { main = s.Substring(0, 10); branch = s.Substring(10); }
            if (main.Length != 10 || !(main + branch).All(char.IsDigit)) return false;
            int[] w = { 31, 29, 23, 19, 17, 13, 7, 5, 3 };
            int sum = 0;
            for (int i = 0; i < 9; i++) sum += w[i] * (main[i] - '0');
            int check = 10 - sum % 11;
            return check < 10 && check == main[9] - '0';
        }

        /// <summary>
        /// An identity number (CMND 9 digits or CCCD 12 digits); a blank one is accepted, since
        /// the field is optional.
        /// </summary>
        public static bool ValidateCmnd(string so_cmnd)
        {
            if (string.IsNullOrEmpty(so_cmnd) || so_cmnd.Trim() == "") return true;
            string s = so_cmnd.Trim();
            return (s.Length == 9 || s.Length == 12) && s.All(char.IsDigit);
        }
        #endregion

        #region Closing dates
        /// <summary>The date falls after the book-closing date (system variable M_NGAY_KS).</summary>
        public static bool CheckValidNgayKs(SysObject SysObj, DateTime? ngay_ct)
        {
            if (!ngay_ct.HasValue) return false;
            DateTime? ks = SysDate(SysObj, "M_NGAY_KS");
            return !ks.HasValue || ngay_ct.Value.Date > ks.Value.Date;
        }

        public static bool CheckValidNgayKs(DateTime? ngay_ct)
        {
            return CheckValidNgayKs(StartupBase.SysObj, ngay_ct);
        }

        public static bool CheckValidNgayKs(DateTime? ngay_ct, string ma_ct)
        {
            return CheckValidNgayKs(StartupBase.SysObj, ngay_ct, ma_ct);
        }

        /// <summary>
        /// The date falls after the closing date of the voucher type: dmctks.ngay_ks, else
        /// dmct.ngay_ks (the closing by voucher set in SmNamKSKy). No date set passes.
        /// </summary>
        public static bool CheckValidNgayKs(SysObject SysObj, DateTime? ngay_ct, string ma_ct)
        {
            if (!ngay_ct.HasValue) return false;
            var cmd = new SqlCommand("SELECT ISNULL(b.ngay_ks, a.ngay_ks) FROM dmct a LEFT JOIN dmctks b ON a.ma_ct = b.ma_ct WHERE a.ma_ct = @ma_ct");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = (ma_ct ?? "").Trim();
            object v = SysObj.ExcuteScalar(cmd);
            return v == null || v is DBNull || ngay_ct.Value.Date > Convert.ToDateTime(v).Date;
        }

        /// <summary>
        /// As the three-argument form; parameter, when not blank, limits the rule to the dmctks
        /// row of that parameter.
        /// </summary>
        public static bool CheckValidNgayKs(SysObject SysObj, DateTime? ngay_ct, string ma_ct, string parameter)
        {
            if (string.IsNullOrEmpty(parameter)) return CheckValidNgayKs(SysObj, ngay_ct, ma_ct);
            if (!ngay_ct.HasValue) return false;
            var cmd = new SqlCommand("SELECT ngay_ks FROM dmctks WHERE ma_ct = @ma_ct AND LTRIM(RTRIM(ISNULL(parameter, ''))) = @parameter");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = (ma_ct ?? "").Trim();
            cmd.Parameters.Add("@parameter", SqlDbType.NVarChar).Value = parameter.Trim();
            object v = SysObj.ExcuteScalar(cmd);
            return v == null || v is DBNull || ngay_ct.Value.Date > Convert.ToDateTime(v).Date;
        }

        /// <summary>The date is not before the opening date of the books (M_NGAY_MS).</summary>
        public static bool CheckValidNgayMs(SysObject SysObj, DateTime? ngay_ct)
        {
            if (!ngay_ct.HasValue) return false;
            DateTime? ms = SysDate(SysObj, "M_NGAY_MS");
            return !ms.HasValue || ngay_ct.Value.Date >= ms.Value.Date;
        }

        public static bool CheckValidNgayMs(DateTime? ngay_ct)
        {
            return CheckValidNgayMs(StartupBase.SysObj, ngay_ct);
        }

        private static DateTime? SysDate(SysObject SysObj, string name)
        {
            object v = SysObj.GetSysVar(name);
            if (v == null || v is DBNull || v.ToString().Trim() == "") return null;
            if (v is DateTime) return (DateTime)v;
            DateTime d;
            return DateTime.TryParse(v.ToString(), out d) ? d : (DateTime?)null;
        }

        /// <summary>
        /// A code may be renamed (F6) freely when no period is closed (M_NGAY_KS unset) or when it
        /// has no postings: dbo.CheckDeleteListId, the catalogues' check before a delete, gives a
        /// positive count for a code that has none. Otherwise its postings may lie in the closed
        /// period and the caller asks the user to confirm.
        /// </summary>
        public static bool CheckCanF6(string sqlTableName, string code)
        {
            if (!SysDate(StartupBase.SysObj, "M_NGAY_KS").HasValue) return true;
            var cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @value");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
            cmd.Parameters.Add("@value", SqlDbType.Char).Value = code;
            return Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmd)) > 0;
        }
        #endregion

        #region Menu rows and rights
        /// <summary>The row of SysObj.CommandInfo for the menu id, or null.</summary>
        public static DataRow GetCommandInfo(SysObject SysObj, string Menu_id)
        {
            if (SysObj == null || SysObj.CommandInfo == null || Menu_id == null) return null;
            string id = Menu_id.Trim();
            return SysObj.CommandInfo.Rows.Cast<DataRow>().FirstOrDefault(r => r["menu_id"].ToString().Trim() == id);
        }

        public static DataRow GetCommandInfo(string Menu_id)
        {
            return GetCommandInfo(StartupBase.SysObj, Menu_id);
        }

        /// <summary>
        /// The menu row of a voucher type (CommandInfo.ma_ct), the one of menu_id when it serves
        /// that type, else the first; it holds the browse strings (Vbrowse1...) and sp_post.
        /// </summary>
        public static DataRow GetStringBrowse(SysObject SysObj, string ma_ct, string menu_id, string lan)
        {
            if (SysObj.CommandInfo == null || !SysObj.CommandInfo.Columns.Contains("ma_ct")) return null;
            string code = (ma_ct ?? "").Trim();
            var rows = SysObj.CommandInfo.Rows.Cast<DataRow>().Where(r => r["ma_ct"].ToString().Trim().Equals(code, StringComparison.OrdinalIgnoreCase)).ToList();
            return rows.FirstOrDefault(r => r["menu_id"].ToString().Trim() == (menu_id ?? "").Trim()) ?? rows.FirstOrDefault();
        }

        /// <summary>
        /// The user may do the action in the menu: administrators may do all; otherwise the menu
        /// id must be in the user's r_add (Add, Copy, Save), r_edit (Edit, EditSDD, Change), r_del (Delete) or
        /// r_read (View, ViewLog, Print) list. Other actions need an administrator.
        /// </summary>
        public static bool CheckPermission(SysObject sysObj, ActionTask currActionTask, string menu_id)
        {
            if (sysObj == null || sysObj.UserInfo == null || sysObj.UserInfo.Rows.Count == 0) return false;
            DataRow user = sysObj.UserInfo.Rows[0];
            if (user["is_admin"].ToString().Trim() == "1") return true;
            string column;
            switch (currActionTask)
            {
                case ActionTask.Add:
                case ActionTask.AddNew:
                case ActionTask.Save:
                case ActionTask.Copy: column = "r_add"; break;
                case ActionTask.Edit:
                case ActionTask.EditSDD:
                case ActionTask.AddOrDelete:
                case ActionTask.Change: column = "r_edit"; break;
                case ActionTask.Delete: column = "r_del"; break;
                case ActionTask.View:
                case ActionTask.ViewLog:
                case ActionTask.Print: column = "r_read"; break;
                default: return false;
            }
            if (!user.Table.Columns.Contains(column)) return false;
            string id = (menu_id ?? "").Trim();
            return user[column].ToString().Split('/').Any(x => x.Trim() == id);
        }

        public static bool CheckPermission(ActionTask currActionTask, string menu_id)
        {
            return CheckPermission(StartupBase.SysObj, currActionTask, menu_id);
        }
        #endregion

        #region Codes of catalogues
        private static readonly Dictionary<string, List<string>> reservedCodes = new Dictionary<string, List<string>>();

        /// <summary>
        /// The next code of the catalogue: the highest code of its table (dmdm.table_name, key
        /// column dmdm.value) increased, skipping codes handed out in this process and not yet
        /// saved or rolled back.
        /// </summary>
        public static string GetNewMadm(SysObject SysObj, string ma_dm)
        {
            DataTable info = SysObj.GetDmdmInfo(ma_dm);
            if (info == null || info.Rows.Count == 0) return "";
            string table = info.Rows[0]["table_name"].ToString().Trim();
            string column = info.Rows[0]["value"].ToString().Trim();
            if (table == "" || column == "") return "";
            var cmd = new SqlCommand(string.Format("SELECT MAX([{0}]) FROM [{1}]", column.Replace("]", "]]"), table.Replace("]", "]]")));
            object last = SysObj.ExcuteScalar(cmd);
            string key = ma_dm.Trim().ToLower();
            List<string> reserved;
            if (!reservedCodes.TryGetValue(key, out reserved)) reservedCodes[key] = reserved = new List<string>();
            string code = last == null || last is DBNull ? "" : last.ToString().Trim();
            do { code = NextCode(code); } while (reserved.Contains(code));
            code = IncreaseCode(SysObj, code, column, table, null, false);
            reserved.Add(code);
            return code;
        }

        public static string GetNewMadm(string ma_dm)
        {
            return GetNewMadm(StartupBase.SysObj, ma_dm);
        }

        /// <summary>Gives back the codes GetNewMadm handed out for the catalogue.</summary>
        public static void RollbackMadm(SysObject SysObj, string ma_dm)
        {
            reservedCodes.Remove((ma_dm ?? "").Trim().ToLower());
        }

        /// <summary>
        /// The first code after the current one that the table does not hold yet, counting on
        /// the digits at its end ("KH009" gives "KH010", or "KH011" when KH010 exists); "" when
        /// nothing is free.
        /// </summary>
        public static string IncreaseCode(SysObject _sysObj, string _currentValue, string _columnID, string _tableName, string filter)
        {
            return IncreaseCode(_sysObj, _currentValue, _columnID, _tableName, filter, true);
        }

        public static string IncreaseCode(SysObject _sysObj, string _currentValue, string _columnID, string _tableName)
        {
            return IncreaseCode(_sysObj, _currentValue, _columnID, _tableName, null, true);
        }

        public static string IncreaseCode(string _currentValue, string _columnID, string _tableName)
        {
            return IncreaseCode(StartupBase.SysObj, _currentValue, _columnID, _tableName, null, true);
        }

        private static string IncreaseCode(SysObject sysObj, string value, string column, string table, string filter, bool first)
        {
            string code = first ? NextCode(value ?? "") : value;
            string sql = string.Format("SELECT COUNT(1) FROM [{0}] WHERE [{1}] = @code", table.Trim().Replace("]", "]]"), column.Trim().Replace("]", "]]"));
            if (!string.IsNullOrEmpty(filter)) sql += " AND (" + filter + ")";
            for (int i = 0; i < 1000; i++)
            {
                var cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = code;
                if (Convert.ToInt32(sysObj.ExcuteScalar(cmd)) == 0) return code;
                code = NextCode(code);
            }
            return "";
        }

        /// <summary>
        /// The code with the number at its end increased and kept at its width: "A09" gives
        /// "A10", "A99" gives "A100", "AB" gives "AB1".
        /// </summary>
        internal static string NextCode(string code)
        {
            code = (code ?? "").Trim();
            int i = code.Length;
            while (i > 0 && char.IsDigit(code[i - 1])) i--;
            string digits = code.Substring(i);
            if (digits == "") return code + "1";
            string next = (decimal.Parse(digits) + 1).ToString(CultureInfo.InvariantCulture);
            return code.Substring(0, i) + next.PadLeft(digits.Length, '0');
        }

        /// <summary>
        /// True when the new code is already used by another row of the table, or nests with
        /// one (one code begins with the other).
        /// </summary>
        public static bool CheckStringContain(SysObject SysObj, string TableName, string TableKey, string Value_new, string Value_old)
        {
            string table = TableName.Trim().Replace("[", "").Replace("]", "");
            string sql = string.Format("SELECT COUNT(1) FROM [{0}] WHERE LTRIM(RTRIM([{1}])) <> @old AND (LTRIM(RTRIM([{1}])) = @new OR LTRIM(RTRIM([{1}])) LIKE @newlike ESCAPE '\\' OR @new LIKE REPLACE(REPLACE(REPLACE(LTRIM(RTRIM([{1}])), '\\', '\\\\'), '%', '\\%'), '_', '\\_') + '%' ESCAPE '\\')",
                table, TableKey.Trim().Replace("]", "]]"));
            var cmd = new SqlCommand(sql);
            string v = (Value_new ?? "").Trim();
            cmd.Parameters.Add("@new", SqlDbType.NVarChar).Value = v;
            cmd.Parameters.Add("@old", SqlDbType.NVarChar).Value = (Value_old ?? "").Trim();
            cmd.Parameters.Add("@newlike", SqlDbType.NVarChar).Value = v.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[") + "%";
            return Convert.ToInt32(SysObj.ExcuteScalar(cmd)) > 0;
        }

        public static bool CheckStringContain(string TableName, string TableKey, string Value_new, string Value_old)
        {
            return CheckStringContain(StartupBase.SysObj, TableName, TableKey, Value_new, Value_old);
        }

        /// <summary>CheckStringContain on the key column of the catalogue (dmdm.value).</summary>
        public static bool CheckStringContain(SysObject SysObj, string TableName, string TableKeyValue)
        {
            DataTable info = SysObj.GetDmdmInfo(TableName);
            if (info == null || info.Rows.Count == 0) return false;
            return CheckStringContain(SysObj, info.Rows[0]["table_name"].ToString(), info.Rows[0]["value"].ToString(), TableKeyValue, "");
        }

        /// <summary>
        /// Fills the search column of the rows: the accent-free, lower-case text of the
        /// catalogue's search fields (dmdm.field_search), so a search finds "Đường" by "duong".
        /// </summary>
        public static void SetStrSearch(SysObject sysObj, string table_name, ref DataTable tb)
        {
            DataTable table = tb;
            if (table == null || !table.Columns.Contains("search")) return;
            DataTable info = sysObj.GetDmdmInfo(table_name);
            string fields = info != null && info.Rows.Count > 0 && info.Columns.Contains("field_search") ? info.Rows[0]["field_search"].ToString() : "";
            string[] cols = fields.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => table.Columns.Contains(x)).ToArray();
            if (cols.Length == 0) cols = table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(string) && c.ColumnName != "search").Select(c => c.ColumnName).ToArray();
            foreach (DataRow r in table.Rows)
            {
                if (r.RowState == DataRowState.Deleted) continue;
                string text = string.Join(" ", cols.Select(c => r[c].ToString().Trim()).Where(x => x != ""));
                r["search"] = Cat_Dau(text).ToLower();
            }
        }

        public static void SetStrSearch(string table_name, ref DataTable tb)
        {
            SetStrSearch(StartupBase.SysObj, table_name, ref tb);
        }

        /// <summary>The next number of a voucher book: its format (transform) and number.</summary>
        public static DataTable GetNewSoct(string ma_qs)
        {
            var cmd = new SqlCommand("SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = (ma_qs ?? "").Trim();
            return StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
        }

        /// <summary>The report templates (dmmaubc) of a report code.</summary>
        public static DataSet GetMauBC(string ma_maubc)
        {
            var cmd = new SqlCommand("SELECT * FROM dmmaubc WHERE ma_maubc = @ma_maubc");
            cmd.Parameters.Add("@ma_maubc", SqlDbType.VarChar).Value = (ma_maubc ?? "").Trim();
            return StartupBase.SysObj.ExcuteReader(cmd);
        }

        /// <summary>The payment method (dmthck.ma_tt) of a payment term; "" when unknown.</summary>
        public static string GetMaHTTT(string ma_thck)
        {
            if (string.IsNullOrEmpty(ma_thck) || ma_thck.Trim() == "") return "";
            var cmd = new SqlCommand("SELECT ma_tt FROM dmthck WHERE ma_thck = @ma_thck");
            cmd.Parameters.Add("@ma_thck", SqlDbType.VarChar).Value = ma_thck.Trim();
            object v = StartupBase.SysObj.ExcuteScalar(cmd);
            return v == null || v is DBNull ? "" : v.ToString().Trim();
        }

        /// <summary>
        /// Records on the server that a saved voucher used the payment term ma_thck, through the
        /// procedure of the same name (as the voucher's InsertCustInvFromVchr runs its own); a blank
        /// term records nothing.
        /// </summary>
        public static void PhatSinhHTTT(string ma_thck)
        {
            if (string.IsNullOrEmpty(ma_thck) || ma_thck.Trim() == "") return;
            var cmd = new SqlCommand("EXEC [dbo].[PhatSinhHTTT] @ma_thck");
            cmd.Parameters.Add("@ma_thck", SqlDbType.VarChar).Value = ma_thck.Trim();
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>The customer's e-invoice flag (dmkh.sd_hddt_yn) for a new voucher.</summary>
        public static object suDungHDDT(string ma_kh)
        {
            var cmd = new SqlCommand("SELECT sd_hddt_yn FROM dmkh WHERE ma_kh = @ma_kh");
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = (ma_kh ?? "").Trim();
            object v = StartupBase.SysObj.ExcuteScalar(cmd);
            return v == null || v is DBNull ? (object)0 : v;
        }

        /// <summary>
        /// The invoice (voucher type ma_ct, row stt_rec_hdb) belongs to the customer; an invoice
        /// not found passes.
        /// </summary>
        public static bool CheckCusCodeF5(string ma_ct, string stt_rec_hdb, string ma_kh)
        {
            var cmd = new SqlCommand("SELECT m_phdbf FROM dmct WHERE ma_ct = @ma_ct");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = (ma_ct ?? "").Trim();
            object table = StartupBase.SysObj.ExcuteScalar(cmd);
            if (table == null || table is DBNull || table.ToString().Trim() == "") return true;
            cmd = new SqlCommand(string.Format("SELECT ma_kh FROM [{0}] WHERE stt_rec = @stt_rec", table.ToString().Trim().Replace("]", "]]")));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = (stt_rec_hdb ?? "").Trim();
            object kh = StartupBase.SysObj.ExcuteScalar(cmd);
            return kh == null || kh is DBNull || kh.ToString().Trim().Equals((ma_kh ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The registration details of a tax code (key and value rows), or null.</summary>
        public static DataTable getInfoMST(string mst)
        {
            return Sys.Func.GetMstInfo(mst);
        }
        #endregion

        #region Windows
        public static void LoadIcon(Window form)
        {
            JalroTra.Form.LoadIcon(form);
        }

        public static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            return JalroTra.Form.FindChild<T>(parent, name);
        }

        /// <summary>The mouse position on the screen, in pixels.</summary>
        public static Point GetMousePosition()
        {
            System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
            return new Point(p.X, p.Y);
        }

        private static readonly Dictionary<object, Dictionary<string, object>> savedControls = new Dictionary<object, Dictionary<string, object>>();

        /// <summary>
        /// Keeps the values of the named input controls of a filter window that is being hidden
        /// (text, check state, selected item, editor value).
        /// </summary>
        public static void SetControl(Window form)
        {
            if (form == null) return;
            var values = new Dictionary<string, object>();
            foreach (var fe in NamedInputs(form))
            {
                if (fe is System.Windows.Controls.Primitives.ToggleButton) values[fe.Name] = ((System.Windows.Controls.Primitives.ToggleButton)fe).IsChecked;
                else if (fe is System.Windows.Controls.TextBox) values[fe.Name] = ((System.Windows.Controls.TextBox)fe).Text;
                else if (fe is System.Windows.Controls.Primitives.Selector) values[fe.Name] = ((System.Windows.Controls.Primitives.Selector)fe).SelectedIndex;
                else if (fe is Infragistics.Windows.Editors.ValueEditor) values[fe.Name] = ((Infragistics.Windows.Editors.ValueEditor)fe).Value;
            }
            savedControls[form] = values;
        }

        /// <summary>Puts back the values SetControl kept for the window.</summary>
        public static void GetControl(Window form)
        {
            Dictionary<string, object> values;
            if (form == null || !savedControls.TryGetValue(form, out values)) return;
            foreach (var fe in NamedInputs(form))
            {
                object v;
                if (!values.TryGetValue(fe.Name, out v)) continue;
                if (fe is System.Windows.Controls.Primitives.ToggleButton) ((System.Windows.Controls.Primitives.ToggleButton)fe).IsChecked = (bool?)v;
                else if (fe is System.Windows.Controls.TextBox) ((System.Windows.Controls.TextBox)fe).Text = (string)v;
                else if (fe is System.Windows.Controls.Primitives.Selector) ((System.Windows.Controls.Primitives.Selector)fe).SelectedIndex = (int)v;
                else if (fe is Infragistics.Windows.Editors.ValueEditor) ((Infragistics.Windows.Editors.ValueEditor)fe).Value = v;
            }
        }

        private static IEnumerable<FrameworkElement> NamedInputs(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                var fe = child as FrameworkElement;
                if (fe == null) continue;
                if (!string.IsNullOrEmpty(fe.Name) && (fe is System.Windows.Controls.Control)) yield return fe;
                foreach (var inner in NamedInputs(fe)) yield return inner;
            }
        }
        #endregion

        #region Starting modules
        /// <summary>
        /// Runs a module method named "File.exe;Namespace.Type;Method" (the f2/f3/f4 of dmdm) with
        /// the parameters, after bringing the file up to date, and returns what it returns.
        /// </summary>
        public static object CallModule(SysObject SysObj, string StrExecute, object[] parameters)
        {
            try
            {
                string[] parts = StrExecute.Split(';');
                string path = SysObj.M_StartUp_Path;
                if (!path.EndsWith("\\")) path += "\\";
                SysObj.SynchroFile(".", parts[0].Trim());
                SysObj.SynchroFile(@".\Lang\Message", parts[0].Trim().Replace(".exe", ".xml").Replace(".dll", ".xml"));
                Assembly assembly = Assembly.LoadFile(path + parts[0].Trim());
                Type type = assembly.GetType(parts[1].Trim());
                MethodInfo method = type.GetMethod(parts[2].Trim());
                object instance = method.IsStatic ? null : Activator.CreateInstance(type);
                string old = StartupBase.Namespace;
                StartupBase.Namespace = Path.GetFileNameWithoutExtension(parts[0].Trim());
                try { return method.Invoke(instance, parameters); }
                finally { StartupBase.Namespace = old; }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return null;
        }

        /// <summary>Runs the method of a module BrowseHelper loaded and kept (drill-down).</summary>
        public static object CallModule(Module module, object[] parameters)
        {
            try
            {
                return module.theMethod.Invoke(module.theMethod.IsStatic ? null : module.obj, parameters);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return null;
        }

        public static object CallModule(string StrExecute, object[] parameters)
        {
            return CallModule(StartupBase.SysObj, StrExecute, parameters);
        }

        /// <summary>
        /// Starts a module program as its own process with the arguments (the menu id first), the
        /// way the shell starts a module outside its host.
        /// </summary>
        public static void CallModule(string StrExecute, string[] parameters, string AppPath, string ProcessName, SysObject SysObj)
        {
            try
            {
                string file = StrExecute.Split(';')[0].Trim();
                SysObj.SynchroFile(".", file);
                SysObj.SynchroFile(@".\Lang\Message", Path.ChangeExtension(file, ".xml"));
                var info = new ProcessStartInfo(Path.Combine(AppPath, file), string.Join(" ", (parameters ?? new string[0]).Select(Quote)));
                info.WorkingDirectory = AppPath;
                info.UseShellExecute = true;
                Process.Start(info);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallModule(string StrExecute, string[] parameters, string AppPath, string ProcessName)
        {
            CallModule(StrExecute, parameters, AppPath, ProcessName, StartupBase.SysObj);
        }

        private static string Quote(string arg)
        {
            if (arg == null) return "\"\"";
            return arg.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0 || arg == "" ? "\"" + arg.Replace("\"", "\\\"") + "\"" : arg;
        }

        /// <summary>
        /// Opens the voucher stt_rec in the program of its voucher type: the menu of CommandInfo
        /// with that ma_ct (its dmprocess program first), if the user may view it.
        /// </summary>
        public static void EditVoucherFromBrowse(SysObject SysObj, string Ma_ct, string Stt_rec, string AppPath, string ProcessName)
        {
            EditVoucher2(Ma_ct, Stt_rec, "", "", ProcessName);
        }

        public static void EditVoucherFromBrowse(string Ma_ct, string Stt_rec, string ProcessName)
        {
            EditVoucher2(Ma_ct, Stt_rec, "", "", ProcessName);
        }

        /// <summary>Opens the vouchers whose stt_rec are listed (comma-separated) for editing.</summary>
        public static void EditVoucher(string Ma_ct, string Stt_recs, string ProcessName)
        {
            EditVoucher2(Ma_ct, Stt_recs, "", "", ProcessName);
        }

        public static void EditVoucher(string Ma_ct, string Stt_recs)
        {
            EditVoucher2(Ma_ct, Stt_recs, "", "", StartupBase.SysObj.M_ProcessName);
        }

        /// <summary>
        /// As EditVoucher, with the menu id and program given (blank ones are found from the
        /// voucher type).
        /// </summary>
        public static void EditVoucher2(string Ma_ct, string Stt_recs, string Menu_id, string Procedure, string ProcessName)
        {
            try
            {
                SysObject sysObj = StartupBase.SysObj;
                string ma_ct = (Ma_ct ?? "").Trim();
                string menu_id = (Menu_id ?? "").Trim();
                string procedure = (Procedure ?? "").Trim();
                if (menu_id == "" && sysObj.CommandInfo.Columns.Contains("ma_ct"))
                {
                    DataRow r = sysObj.CommandInfo.Rows.Cast<DataRow>().FirstOrDefault(x => x["ma_ct"].ToString().Trim().Equals(ma_ct, StringComparison.OrdinalIgnoreCase));
                    if (r == null) return;
                    menu_id = r["menu_id"].ToString().Trim();
                    if (procedure == "") procedure = r["procedure"].ToString().Trim();
                }
                if (menu_id == "") return;
                string byProcess = Sys.Data.Dmprocess.GetProcedure(menu_id);
                if (!string.IsNullOrEmpty(byProcess) && (Procedure ?? "").Trim() == "") procedure = byProcess;
                if (procedure == "" || !CheckPermission(sysObj, ActionTask.View, menu_id)) return;
                CallModule(procedure, new[] { menu_id, (Stt_recs ?? "").Trim() }, sysObj.M_StartUp_Path, ProcessName, sysObj);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
    }
}
