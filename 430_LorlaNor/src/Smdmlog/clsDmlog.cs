/*
 * Records a master-data row's earlier values in a per-list log table when the row is edited (F3)
 * or its code is changed (F6), and shows that log in a browse window. LogInfo keeps a static cache
 * of per-list settings, each a dictionary of strings: log table name, code field, fields to store,
 * fields to compare, and browse column layouts. Dmlog's WriteF entry points all go through Write,
 * which checks the M_WRITE_DMLOG switch and the settings. It then builds a text summary of the
 * changed fields and has InsertLog insert one parameterized row of old values, log time, user,
 * function key and summary. Write and ShowBrowse catch every exception, so a logging or browsing
 * failure does not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmDefine;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using System.Threading;
using System.Globalization;

namespace Smdmlog
    {
    /// <summary>
    /// Settings for one list, looked up by upper-case trimmed list id through GetItem.
    /// </summary>
    public class LogInfo
        {
        /// <summary>
        /// Shared by all callers for the life of the process, so a setting changed on a cached
        /// instance is seen by every later GetItem for that id.
        /// </summary>
        private static Dictionary<string, LogInfo> List = new Dictionary<string, LogInfo>();
        /// <summary>
        /// "NONE" marks that the system variable has not been read yet; IsWriteLog replaces it on
        /// first access.
        /// </summary>
        private static string _writedmlog = "NONE";
        /// <summary>
        /// Setting names such as LISTCODE or TABLENAME map to string values; a name never set reads
        /// as "".
        /// </summary>
        private Dictionary<string, string> Properties = new Dictionary<string, string>();

        /// <summary>
        /// Only "DMVT" and "DMVT0" get predefined settings. For any other code every property stays
        /// "", so Write returns at its FIELDS check and ShowBrowse at its TableName check.
        /// </summary>
        public LogInfo(string ma_dm)
            {
            string _ma_dm = ma_dm.ToUpper().Trim();
            switch (_ma_dm)
                {
                case "DMVT":
                case "DMVT0":
                    InitDmvt(ma_dm);
                    return;
                }
            }

        private LogInfo()
            {

            }

        /// <summary>
        /// For example, "Dmvt" becomes "DMVT" and is built once on first use. Later calls return
        /// the same cached instance.
        /// </summary>
        public static LogInfo GetItem(string listid)
            {
            listid = listid.ToUpper().Trim();
            if (!List.Any(x => x.Key == listid))
                List.Add(listid, new LogInfo(listid));
            return List[listid];
            }

        /// <summary>
        /// The key is ListCode as stored, with no upper-casing, and the first entry for a key wins.
        /// GetItem finds an added entry only if its ListCode is already upper-case and trimmed;
        /// otherwise GetItem builds a new instance with no settings.
        /// </summary>
        public static void AddItem(LogInfo info)
            {
            string listid = info.ListCode;
            if (List.Any(x => x.Key == listid))
                {
                return;
                }
            List.Add(listid, info);
            }

        public static LogInfo Dmvt
            {
            get
                {
                return GetItem("Dmvt");
                }
            }

        /// <summary>
        /// NOTEFIELDS are the columns compared for the change summary, and FIELDS are the columns
        /// whose old values InsertLog stores. VBROWSE/EBROWSE hold ';'-separated column specs with
        /// ':'-separated parts that are passed unchanged to FormBrowse.
        /// </summary>
        private void InitDmvt(string listid)
            {
            SetValue("LISTCODE", listid);
            SetValue("CODEFIELD", "ma_vt");
            SetValue("TABLENAME", "dmvtlog");
            SetValue("NOTEFIELDS", "ma_vt;ten_vt;ten_vt2;dvt;dvt_hai");
            SetValue("FIELDS", "ma_vt;ten_vt;ten_vt2;dvt;dvt_hai;date;time;user_id;user_name");
            SetValue("VBROWSE", "date_log:80:h=Ngày sửa:D;time_log:80:h=Giờ sửa;user_name_log:100:h=Người sửa;ma_vt:100:h=Mã vật tư cũ;ten_vt:250:h=Tên vật tư cũ;dvt:60:h=Đvt cũ;dvt_hai:60:h=Đvt2 cũ");
            SetValue("EBROWSE", "date_log:80:h=Modified date:D;time_log:80:h=Modified time;user_name_log:100:h=User modified;ma_vt:100:h=Old item code;ten_vt2:250:h=Old item name;dvt:60:h=Old UOM;dvt_hai:60:h=Old UOM 2");
            }

        /// <summary>
        /// Sets only LISTCODE and FIELDS. CodeField must also be set before Write logs anything,
        /// and TableName before InsertLog inserts.
        /// </summary>
        public LogInfo(string ma_dm, string writelogfields)
            {
            this.SetValue("LISTCODE", ma_dm);
            this.SetValue("FIELDS", writelogfields);
            }

        public string TableName
            {
            get
                {
                return this.GetValue("TABLENAME");
                }
            set
                {
                this.SetValue("TABLENAME", value);
                }
            }
        
        public string ListCode
            {
            get
                {
                return this.GetValue("LISTCODE");
                }
            set
                {
                this.SetValue("LISTCODE", value);
                }
            }

        public string CodeField
            {
            get
                {
                return this.GetValue("CODEFIELD");
                }
            set
                {
                this.SetValue("CODEFIELD", value);
                }
            }

        public string WritLogFields
            {
            get
                {
                return this.GetValue("FIELDS");
                }
            set
                {
                this.SetValue("FIELDS", value);
                }
            }

        /// <summary>
        /// Gives access to settings that have no named property, such as info["NOTEFIELDS"].
        /// </summary>
        public string this[string name]
            {
            get
                {
                return this.GetValue(name);
                }
            set
                {
                this.SetValue(name, value);
                }
            }

        /// <summary>
        /// Returns "" rather than throwing for an unknown name, which is why callers test values
        /// with IsNullOrEmpty or compare with "".
        /// </summary>
        public string GetValue(string name)
            {
            if (!Properties.Any(x => x.Key == name))
                return "";
            return Properties[name];
            }

        /// <summary>
        /// Adds the name the first time and overwrites it afterwards.
        /// </summary>
        public void SetValue(string name, string value)
            {
            if (!Properties.Any(x => x.Key == name))
                Properties.Add(name, value);
            else
                Properties[name] = value;
            }

        /// <summary>
        /// Reads M_WRITE_DMLOG once and caches the trimmed text, so later changes to the system
        /// variable are not seen here. Logging is on only when that text is exactly "1".
        /// </summary>
        public static bool IsWriteLog
            {
            get
                {

                if (LogInfo._writedmlog == "NONE")
                    LogInfo._writedmlog = StartupBase.SysObj.GetSysVar("M_WRITE_DMLOG").ToString().Trim();
                return (LogInfo._writedmlog == "1");
                }
            }
        }

    public class Dmlog
        {
        private static string sql = @"INSERT INTO dmlog(table_name,changed_code,changed_content,func,date,time,user_id,user_name)
		                                    VALUES(@table_name,@changed_code,@changed_content,@func,@date,@time,@user_id,@user_name)";
        /// <summary>
        /// Modes Write accepts; any other ActionTask returns at once.
        /// </summary>
        private static ActionTask[] modes = new ActionTask[] { ActionTask.Add, ActionTask.View, ActionTask.Edit ,ActionTask.Delete, ActionTask.Change};
 
        /// <summary>
        /// Logs an edit; both rows are needed, since WriteEdit returns when either is null.
        /// </summary>
        public static void WriteF3(LogInfo info,DataRow oldRow,DataRow newRow)
            {
            Write(info, oldRow, newRow, ActionTask.Edit);
            }

        public static void WriteF4(LogInfo info, DataRow newRow)
            {
            Write(info, null, newRow, ActionTask.Add);
            }

        /// <summary>
        /// Logs a code change; the old row supplies the values that are stored.
        /// </summary>
        public static void WriteF6(LogInfo info, DataRow oldRow, DataRow newRow)
            {
            Write(info, oldRow, newRow, ActionTask.Change);
            }

        public static void WriteF8(LogInfo info, DataRow oldRow)
            {
            Write(info, oldRow, null, ActionTask.Delete);
            }

        /// <summary>
        /// The global switch is tested first, before any settings are read. A null info returns
        /// quietly instead of throwing.
        /// </summary>
        public static void Write(LogInfo info,DataRow oldRow,DataRow newRow,ActionTask mode)
            {
            try
                {
                // Only Edit (F3) and Change (F6) lead to a log row. Add, View and Delete pass these
                // checks but write nothing.
                if (!LogInfo.IsWriteLog) return;
                if (!modes.Contains(mode)) return;
                if (info == null) return;
                if (string.IsNullOrEmpty(info.WritLogFields)) return;
                if (string.IsNullOrEmpty(info.CodeField)) return;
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
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Requires the code field in the new row's columns. Only NOTEFIELDS present in both tables
        /// are compared. If NOTEFIELDS is unset, Split yields a single "" that matches no column,
        /// so the summary is empty but a row is still inserted.
        /// </summary>
        private static void WriteEdit(LogInfo info,DataRow oldRow,DataRow newRow)
            {
            if (oldRow == null || newRow == null) return;
            if (!newRow.Table.Columns.Contains(info.CodeField)) return;
            string[] changedFields = info["NOTEFIELDS"]
                    .Split(';')
                    .Where(x => oldRow.Table.Columns.Contains(x) && newRow.Table.Columns.Contains(x))
                    .ToArray();
            string changedcontent = GetChangedContent(changedFields, oldRow, newRow);
            InsertLog(info.TableName, info.CodeField, info.WritLogFields, oldRow, newRow, "F3", changedcontent);
            }

        private static void WriteAdd(LogInfo info,DataRow newRow)
            {
            if (newRow == null) return;
            if (!newRow.Table.Columns.Contains(info.CodeField)) return;
            string[] items = info.WritLogFields.Split(';')
                .Where(x => newRow.Table.Columns.Contains(x))
                .ToArray();
            if (items.Length == 0) return;
            var newItem = String.Join("\n", items.Select(x => string.Format("{0}", newRow[x].ToString().Trim())).ToArray());
            }

        /// <summary>
        /// Same as WriteEdit except that the code field is not checked in the new row, and the row
        /// is tagged "F6".
        /// </summary>
        private static void WriteChangeCode(LogInfo info,DataRow oldRow,DataRow newRow)
            {
            if (oldRow == null || newRow == null) return;
            string[] changedFields = info["NOTEFIELDS"]
                    .Split(';')
                    .Where(x => oldRow.Table.Columns.Contains(x) && newRow.Table.Columns.Contains(x))
                    .ToArray();
            string changedcontent = GetChangedContent(changedFields, oldRow, newRow);
            InsertLog(info.TableName, info.CodeField, info.WritLogFields, oldRow, newRow, "F6", changedcontent);
            }

        private static void WriteDel(LogInfo info, DataRow oldRow)
            {
            if (oldRow == null) return;
            if (!oldRow.Table.Columns.Contains(info.CodeField)) return;
            var items = info.WritLogFields.Split(';')
                .Where(x => oldRow.Table.Columns.Contains(x))
                .ToArray();
            if (items.Length == 0) return;
            var oldItem = String.Join("\n", items.Select(x => string.Format("{0}", oldRow[x].ToString().Trim())).ToArray());
            }

        /// <summary>
        /// Compares trimmed text, so whitespace-only differences are ignored, and DBNull equals an
        /// empty string. For example, ten_vt "A" changed to "A1" with dvt unchanged gives
        /// "'ten_vt':'A' =&gt; 'A1'". If nothing differs, the result is "".
        /// </summary>
        private static string GetChangedContent(string[] fields,DataRow oldRow,DataRow newRow )
            {
            List<string> lChange = new List<string>();
            foreach (String field in fields)
                {
                string oldValue = oldRow[field].ToString().Trim();
                string newValue = newRow[field].ToString().Trim();

                if (oldValue != newValue)
                    {
                    lChange.Add(
                         string.Format("'{0}':'{1}' => '{2}'", field, oldValue, newValue)
                        );
                    }
                }
            var str_change = String.Join(",", lChange.ToArray());
            return str_change;
            }

        /// <summary>
        /// These four values are SQL literal text, not parameters, and are joined straight into the
        /// VALUES list. The date is quoted yyyyMMdd, the time is quoted HH:mm:ss, and single quotes
        /// in the user name are doubled. user_id is placed unquoted. The first row of UserInfo is
        /// used.
        /// </summary>
        private static void AddLogTime(List<string> fieldlist, List<string> valuelist)
            {
            string date_log = string.Format("'{0:yyyyMMdd}'", DateTime.Now.Date);
            string time_log = string.Format("'{0}'", DateTime.Now.ToString("HH:mm:ss"));
            string user_id_log = string.Format("{0}", StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);
            string user_name_log = string.Format("'{0}'", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim().Replace("'", "''"));
            fieldlist.AddRange(new string[] { "date_log", "time_log", "user_id_log", "user_name_log" });
            valuelist.AddRange(new string[] { date_log, time_log, user_id_log, user_name_log });
            }

        /// <summary>
        /// Loads the list's entire log table and shows it in a modal dialog. It returns silently
        /// when the list has no table name or no column spec for the current language.
        /// </summary>
        public static void ShowBrowse(string listid)
            {
            try
                {
                LogInfo _info = LogInfo.GetItem(listid);
                if (_info.TableName.Trim() == "") return;
                string stringfileds = "";
                if (StartupBase.M_LAN == "V")
                    stringfileds = _info["VBROWSE"].Trim();
                else
                    stringfileds = _info["EBROWSE"].Trim();
                if (stringfileds == "") return;
                DataTable browseTable = null;
                // The table name from the settings is formatted directly into the query text.
                string sqlcommand = string.Format("SELECT * FROM {0}", _info.TableName);
                DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sqlcommand));
                browseTable = ds.Tables[0];
                FormBrowse browse = new FormBrowse(StartupBase.SysObj, browseTable.DefaultView, stringfileds);
                browse.frmBrw.LanguageID = "Smdmlog_Brw";
                if (StartupBase.M_LAN == "V")
                    browse.frmBrw.Title = SysFunc.Cat_Dau("Xem lịch sử sửa đổi");
                else
                    browse.frmBrw.Title = SysFunc.Cat_Dau("View edit history");
                browse.ShowDialog();
                }
            catch (Exception)
                {
                }
            }

        private static void InsertLog(string tablename, string keyfield, string fields, DataRow oldRow, DataRow newRow, string func_log, string ghi_chu_log)
            {
            if (String.IsNullOrEmpty(tablename)) return;
            if (oldRow == null) return;
            // Values are formatted under en-US with '.' as the decimal separator and no grouping
            // separator; the finally block restores the caller's culture.
            var oldCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator = "";
            DataColumnCollection cols = oldRow.Table.Columns;
            string[] fieldsArray = fields.Split(';');
            int countfield = fieldsArray.Length;
            List<string> fieldlist = new List<string>();
            List<string> valuelist = new List<string>();
            SqlCommand command = new SqlCommand();
            object oldValue;
            object newValue;
            Type oldType;
            // Reset per field so that an unchanged field is sent as NULL.
            object _value = DBNull.Value;
            string _param = "";
            foreach (String field in fieldsArray)
                {
                // Each field has its own catch, so a failing field is skipped. If newRow is null,
                // every field fails here, nothing is collected, and the method returns from the
                // next block.
                try
                    {
                    // Fields missing from the old row's table are skipped without using up a
                    // parameter number.
                    if (!cols.Contains(field)) continue;
                    oldValue = oldRow[field];
                    newValue = newRow[field];
                    oldType = cols[field].DataType;
                    _value = DBNull.Value;

                    if (oldValue == null) oldValue = DBNull.Value;
                    if (newValue == null) newValue = DBNull.Value;
                    // The key field always keeps its old value, even when unchanged, so every log
                    // row identifies its record.
                    if (field != keyfield)
                        {
                        if (oldValue.ToString().Trim() == newValue.ToString().Trim())
                            oldValue = DBNull.Value;
                        }
                    if (!(oldValue is DBNull))
                        {                        
                        // Dates are stored as yyyyMMdd text, numbers as they are, and any other
                        // type as its string form.
                        if (oldType == typeof(DateTime))
                            _value = String.Format("{0:yyyyMMdd}", oldValue);
                        else if (oldType == typeof(int) || oldType == typeof(decimal) || oldType == typeof(double))
                            {
                            _value = oldValue;
                            }
                        else
                            _value = oldValue.ToString();
                        }

                    // Parameter names follow the count of fields already added, so they run @p0,
                    // @p1, … without gaps.
                    _param = "@p" + fieldlist.Count.ToString();
                    command.Parameters.AddWithValue(_param, _value);
                    fieldlist.Add(field);
                    valuelist.Add(_param);
                    }
                catch (Exception e1)
                    {
                    }
                }
            try
                {
                // If no field was collected, no row is inserted.
                if (!fieldlist.Any() || !valuelist.Any()) return;
                if (fieldlist.Count != valuelist.Count) return;
                // Log time and user columns go after the field columns, followed by func_log and
                // ghi_chu_log.
                AddLogTime(fieldlist, valuelist);
                fieldlist.Add("func_log");
                valuelist.Add("@func_log");
                command.Parameters.AddWithValue("@func_log", func_log);
                fieldlist.Add("ghi_chu_log");
                valuelist.Add("@ghi_chu_log");
                command.Parameters.AddWithValue("@ghi_chu_log", ghi_chu_log);
                string fieldsString = String.Join(", ", fieldlist.ToArray());
                string valueString = String.Join(", ", valuelist.ToArray());
                // The result looks like INSERT INTO dmvtlog(ma_vt, ten_vt, date_log, time_log,
                // user_id_log, user_name_log, func_log, ghi_chu_log) VALUES (@p0, @p1, '…', '…',
                // id, '…', @func_log, @ghi_chu_log).
                string sqlcommand = string.Format("INSERT INTO {0}({1}) VALUES ({2})", tablename, fieldsString, valueString); ;
                command.CommandText = sqlcommand;
                StartupBase.SysObj.ExcuteNonQuery(command);
                }
            catch (Exception e1)
                {
                }
            finally
                {
                // Runs even when the insert throws, so the thread's culture is always put back.
                Thread.CurrentThread.CurrentCulture = oldCulture;
                }
            }

        }

    }
