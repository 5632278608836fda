using LorlaNor;
using DalnoLio;
using SmDefine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace Smdmlog4
{
    /// <summary>
    /// Static entry points that turn a master-data change into a row in the list's history table.
    /// WriteF3 maps to Edit, WriteF4 to Add, WriteF6 to Change and WriteF8 to Delete.
    /// </summary>
    public class Dmlog
    {
        private static string sql;

        private static ActionTask[] modes;

        /// <summary>
        /// Ghi log khi đổi không liên quan đến mã
        /// </summary>
        /// <param name="listid"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        public static void WriteF3(string listid, DataRow oldRow, DataRow newRow)
        {
            Write(LogInfo.GetItem(listid), oldRow, newRow, ActionTask.Edit);
        }

        /// <summary>
        /// Ghi log khi đổi không liên quan đến mã
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        public static void WriteF3(LogInfo info, DataRow oldRow, DataRow newRow)
        {
            Write(info, oldRow, newRow, ActionTask.Edit);
        }

        /// <summary>
        /// Lưu log khi thêm mới
        /// </summary>
        /// <param name="listid"></param>
        /// <param name="newRow"></param>
        public static void WriteF4(string listid, DataRow newRow)
        {
            Write(LogInfo.GetItem(listid), null, newRow, ActionTask.Add);
        }

        /// <summary>
        /// Lưu log khi thêm mới
        /// </summary>
        /// <param name="info"></param>
        /// <param name="newRow"></param>
        public static void WriteF4(LogInfo info, DataRow newRow)
        {
            Write(info, null, newRow, ActionTask.Add);
        }

        /// <summary>
        /// Lưu log khi có đổi mã
        /// </summary>
        /// <param name="listid"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        public static void WriteF6(string listid, DataRow oldRow, DataRow newRow)
        {
            Write(LogInfo.GetItem(listid), oldRow, newRow, ActionTask.Change);
        }

        /// <summary>
        /// Lưu log khi có đổi mã
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        public static void WriteF6(LogInfo info, DataRow oldRow, DataRow newRow)
        {
            Write(info, oldRow, newRow, ActionTask.Change);
        }

        /// <summary>
        /// Lưu log khi xóa
        /// </summary>
        /// <param name="listid"></param>
        /// <param name="oldRow"></param>
        public static void WriteF8(string listid, DataRow oldRow)
        {
            Write(LogInfo.GetItem(listid), oldRow, null, ActionTask.Delete);
        }

        /// <summary>
        /// Lưu log khi xóa
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        public static void WriteF8(LogInfo info, DataRow oldRow)
        {
            Write(info, oldRow, null, ActionTask.Delete);
        }

        /// <summary>
        /// Lưu log
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        /// <param name="mode"></param>
        public static void Write(LogInfo info, DataRow oldRow, DataRow newRow, ActionTask mode)
        {
            // Any exception is swallowed, so a logging failure never reaches the caller's save.
            // Each guard below also returns silently: logging off, mode not in modes, no settings,
            // no FIELDS or no CODEFIELD.
            try
            {
                if (!LogInfo.IsWriteLog) return;
                if (!modes.Contains(mode)) return;
                if (info == null) return;
                if (string.IsNullOrEmpty(info.WritLogFields)) return;
                if (string.IsNullOrEmpty(info.CodeField)) return;
                // Only Edit and Change go on to an insert; the other modes end here.
                switch (mode)
                {
                    case ActionTask.Add:
                    case ActionTask.View:
                        break;
                    case ActionTask.Edit:
                        WriteEdit(info, oldRow, newRow);
                        break;
                    case ActionTask.Delete:
                        break;
                    case ActionTask.Change:
                        WriteChangeCode(info, oldRow, newRow);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Lưu log khi sửa
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        private static void WriteEdit(LogInfo info, DataRow oldRow, DataRow newRow)
        {
            if (oldRow == null || newRow == null) return;
            if (!newRow.Table.Columns.Contains(info.CodeField)) return;

            // Only NOTEFIELDS columns present in both rows feed the note.
            string[] flds = info["NOTEFIELDS"].Split(';').Where(x => oldRow.Table.Columns.Contains(x) && newRow.Table.Columns.Contains(x)).ToArray();

            string note = GetChangedContent(flds, oldRow, newRow);
            // An empty note means no NOTEFIELDS column changed, and InsertLog then writes nothing,
            // even if other FIELDS columns did change.
            InsertLog(info.TableName, info.CodeField, info.WritLogFields, oldRow, newRow, "F3", note);
        }

        /// <summary>
        /// Lưu log khi thêm mới
        /// </summary>
        /// <param name="info"></param>
        /// <param name="newRow"></param>
        private static void WriteAdd(LogInfo info, DataRow newRow)
        {
            if (newRow == null) return;
            if (!newRow.Table.Columns.Contains(info.CodeField)) return;

            string[] flds = info.WritLogFields.Split(';').Where(x => newRow.Table.Columns.Contains(x)).ToArray();
            if (flds.Length == 0) return;

            string note = string.Join("\n", flds.Select(x => $"{newRow[x].ToString().Trim()}").ToArray());
        }

        /// <summary>
        /// Lưu log khi thay đổi mã
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        private static void WriteChangeCode(LogInfo info, DataRow oldRow, DataRow newRow)
        {
            if (oldRow == null || newRow == null) return;

            // Same note rule as WriteEdit, but the row is tagged "F6" instead of "F3".
            string[] flds = info["NOTEFIELDS"].Split(';').Where(x => oldRow.Table.Columns.Contains(x) && newRow.Table.Columns.Contains(x)).ToArray();

            string note = GetChangedContent(flds, oldRow, newRow);
            InsertLog(info.TableName, info.CodeField, info.WritLogFields, oldRow, newRow, "F6", note);
        }

        /// <summary>
        /// Lưu log khi xóa
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oldRow"></param>
        private static void WriteDel(LogInfo info, DataRow oldRow)
        {
            if (oldRow == null) return;
            if (!oldRow.Table.Columns.Contains(info.CodeField)) return;

            string[] flds = info.WritLogFields.Split(';').Where(x => oldRow.Table.Columns.Contains(x)).ToArray();
            if (flds.Length == 0) return;

            string note = string.Join("\n", flds.Select(x => $"{oldRow[x].ToString().Trim()}").ToArray());
        }

        /// <summary>
        /// Lấy nội dung thay đổi
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        /// <returns></returns>
        private static string GetChangedContent(string[] fields, DataRow oldRow, DataRow newRow)
        {
            // Values are compared as trimmed text, so trailing spaces are not a change and DBNull
            // equals "". Example: ten_vt going from "Bolt " to "Nut" gives 'ten_vt':'Bolt' =>
            // 'Nut'. Several changes are joined with commas.
            List<string> contents = new List<string>();
            foreach (var fld in fields)
            {
                string oldValue = oldRow[fld].ToString().Trim();
                string newValue = newRow[fld].ToString().Trim();

                if (oldValue == newValue) continue;

                contents.Add($"'{fld}':'{oldValue}' => '{newValue}'");
            }

            string str = string.Join(",", contents.ToArray());
            return str;
        }

        /// <summary>
        /// Thêm date, time, user name log
        /// </summary>
        /// <param name="fieldlist"></param>
        /// <param name="valuelist"></param>
        private static void AddLogTime(List<string> fieldlist, List<string> valuelist)
        {
            // The date is 'yyyyMMdd' text and the time 'HH:mm:ss'. When called from InsertLog the
            // culture is en-US, so ':' is the time separator.
            string now = $"'{DateTime.Now.Date:yyyyMMdd}'";
            string stim = $"'{DateTime.Now.ToString("HH:mm:ss")}'";
            // user_id goes in unquoted. At least one UserInfo row is required.
            string suser_id = $"{StartupBase.SysObj.UserInfo.Rows[0]["user_id"]}";
            string suser_name = $"'{StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim().Replace("'", "''")}'";

            fieldlist.AddRange(new string[] { "date_log", "time_log", "user_id_log", "user_name_log" });
            valuelist.AddRange(new string[] { now, stim, suser_id, suser_name });
        }

        /// <summary>
        /// Hiển thị lịch sử sửa đổi danh mục
        /// </summary>
        /// <param name="listid"></param>
        public static void ShowBrowse(string listid)
        {
            try
            {
                var minfo = LogInfo.GetItem(listid);
                if (minfo.TableName.Trim() == "") return;

                string browse = "";

                // M_LAN "V" picks the Vietnamese layout and anything else the English one. With no
                // layout, no window is shown.
                if (StartupBase.M_LAN == "V") browse = minfo["VBROWSE"].Trim();
                else browse = minfo["EBROWSE"].Trim();
                if (browse == "") return;

                DataTable dt = null;
                // stt numbers the rows newest first, matching the outer ORDER BY.
                string sql = $"SELECT ROW_NUMBER() OVER(ORDER BY date_log DESC, time_log DESC) as stt, * FROM {minfo.TableName} ORDER BY date_log DESC, time_log DESC;";
                var ds = DalnoLio.Sql.ExcuteReader(new SqlCommand(sql));
                dt = ds.Tables[0];

                LorlaNor.SM.FormBrowse.FormBrowse f = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dt.DefaultView, browse);
                f.frmBrw.LanguageID = "Smdmlog4_Brw";
                if (StartupBase.M_LAN == "V") f.frmBrw.Title = SysFunc.Cat_Dau("Xem lịch sử sửa đổi");
                else f.frmBrw.Title = SysFunc.Cat_Dau("View edit history");

                f.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Thực hiện insert log vào bảng tương ứng
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="keyfield"></param>
        /// <param name="fields"></param>
        /// <param name="oldRow"></param>
        /// <param name="newRow"></param>
        /// <param name="func_log"></param>
        /// <param name="ghi_chu_log"></param>
        private static void InsertLog(string tablename, string keyfield, string fields, DataRow oldRow, DataRow newRow, string func_log, string ghi_chu_log)
        {
            // These returns run before the culture swap, so nothing needs restoring. Because the
            // note is required, a row with no noted change is never logged.
            if (string.IsNullOrEmpty(tablename)) return;
            if (oldRow == null) return;
            if (string.IsNullOrEmpty(ghi_chu_log)) return;

            // ToSqlStringValue formats numbers with the current culture. en-US with "." as the
            // decimal point and no group separator makes 1234.5 come out as 1234.5, not 1.234,5 or
            // 1,234.5. The old culture is put back in the finally below.
            var currentCult = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator = "";

            DataColumnCollection columns = oldRow.Table.Columns;
            // Each entry is either "col" or "col=oldcol", and duplicates are dropped. Columns are
            // looked up in the old row's table only, so the new row must have the same column
            // names.
            string[] utflds = fields.Split(';').Distinct().ToArray();
            int nflds = utflds.Length;

            List<string> mfields = new List<string>();
            List<string> mvalues = new List<string>();

            foreach (string utfld in utflds)
            {
                // A field that throws is skipped, and the remaining fields are still logged.
                try
                {
                    string[] flds = utfld.Split('=').Select(x => x.Trim()).ToArray();
                    string ofld = flds[0], fld = ofld;
                    if (!columns.Contains(ofld)) continue;
                    var ovalue = oldRow[ofld];
                    var value = newRow[ofld];
                    // The old column's type sets the literal format for both the old and the new
                    // value.
                    Type dt = columns[ofld].DataType;

                    // In the "a=b" form, a gets the new value and b the old value, with the new
                    // value set to NULL when it is unchanged after trim. Example: "ma_vt=ma_cu" on
                    // a change from X1 to X2 writes ma_vt=N'X2', ma_cu=N'X1'.
                    if (flds.Length > 1)
                    {
                        fld = flds[1];

                        string ss = $"{value}".Trim();
                        string so = $"{ovalue}".Trim();
                        if (ss == so) value = DBNull.Value;

                        mfields.Add(ofld);
                        mvalues.Add(ToSqlStringValue(dt, value));

                        mfields.Add(fld);
                        mvalues.Add(ToSqlStringValue(dt, ovalue));

                        continue;
                    }

                    // Plain entries store the old value, or NULL when it is unchanged. The key
                    // field always keeps its value.
                    string cvalue = "NULL";
                    if (ovalue == null) ovalue = DBNull.Value;
                    if (value == null) value = DBNull.Value;

                    //Khong kiem tra truong keyfield
                    if (ofld != keyfield)
                    {
                        //Neu gia tri truoc bang gia tri sau thi khong luu log
                        if (ovalue.ToString().Trim() == value.ToString().Trim())
                            ovalue = DBNull.Value;
                    }

                    cvalue = ToSqlStringValue(dt, ovalue);

                    mfields.Add(ofld);
                    mvalues.Add(cvalue);
                }
                catch (Exception ex)
                {
                }
            }

            try
            {
                // Returns inside this try still run the finally, so the culture is always
                // restored.
                if (!mfields.Any() || !mvalues.Any()) return;

                //Kiem tra so luong mang
                if (mfields.Count != mvalues.Count) return;

                // Time and user columns go after the data columns, then func_log and ghi_chu_log.
                // Both lists must keep the same length and order, since the INSERT pairs them by
                // position.
                AddLogTime(mfields, mvalues);

                mfields.Add("func_log");
                mvalues.Add("N'" + func_log.Replace("'", "''") + "'");

                mfields.Add("ghi_chu_log");
                mvalues.Add("N'" + ghi_chu_log.Replace("'", "''") + "'");

                string sTruong = string.Join(", ", mfields.ToArray());
                string sgiatri = string.Join(", ", mvalues.ToArray());

                string sql = $"INSERT INTO {tablename}({sTruong}) VALUES ({sgiatri})";

                DalnoLio.Sql.ExcuteNonQuery(new SqlCommand(sql));
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentCult;
            }
        }

        /// <summary>
        /// Syvario gia tri nhap sang sql string
        /// </summary>
        /// <param name="datatype"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToSqlStringValue(Type datatype, object value)
        {
            // null and DBNull become NULL. Dates become 'yyyyMMdd' with the time dropped. int,
            // decimal and double go in bare, with blank text written as 0. Any other type, such as
            // long or bool, becomes N'...' text with quotes doubled, so a'b becomes N'a''b'.
            if (value == null) return "NULL";
            else if (value == DBNull.Value) return "NULL";
            else if (datatype == typeof(DateTime)) return $"'{value:yyyyMMdd}'";
            else if (datatype == typeof(int) || datatype == typeof(decimal) || datatype == typeof(Double))
            {
                string x = value.ToString().Trim();
                if (x == "") x = "0";
                return x;
            }
            else return $"N'{value.ToString().Replace("'", "''")}'";
        }
    }
}
