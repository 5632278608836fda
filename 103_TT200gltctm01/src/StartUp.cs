/*
 * Static entry points that open Qd15gltctm01F for a row of TT200gltctmMau and write the result to
 * the database through SysObj: F2 views, F3 edits, F4 adds and F8 deletes. F2, F3 and F4 store the
 * row, its DataView and the mode in static fields, which IsExitsStt, UpdateStt and UploadStt read
 * later, so one of them must run before those helpers. The dialog edits a copy of the row in a
 * cloned table. Only on OK are the values copied back and an UPDATE or INSERT built from the
 * copy's columns, with identity columns left out and values passed as @v<ordinal> parameters.
 */
using System;
using System.Globalization;
using JalroTra;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;
using LorlaNor;
using SmDefine;
using SysLib;
using System.Data;
using System.Diagnostics;

namespace TT200gltctm01
{
    public class StartUp
    {
        /// <summary>
        /// Read from the M_LAN option on each entry point; "V" selects the first title of each
        /// pair, and any other value selects the second.
        /// </summary>
        public static string M_LAN = "V";
        /// <summary>
        /// The grid's view, scanned by IsExitsStt and UpdateStt.
        /// </summary>
        public static DataView source = null;
        /// <summary>
        /// The row the dialog was opened for. IsExitsStt skips it in Edit mode, and UploadStt takes
        /// mau and page from it.
        /// </summary>
        public static DataRowView currentItem = null;
        public static ActionTask editMode = ActionTask.None;

        public static CultureInfo enusCulture = new CultureInfo("en-US");

        static StartUp()
        {
            try
            {
                enusCulture.NumberFormat.NumberDecimalSeparator = ".";
                enusCulture.NumberFormat.NumberGroupSeparator = ",";
                enusCulture.DateTimeFormat.DateSeparator = "-";
            }
            catch (Exception)
            {

            }

        }

        private static SysObject sysObj;

        public static SysObject SysObj
        {
            get { return StartUp.sysObj; }
            set { StartUp.sysObj = value; }
        }

        /// <summary>
        /// Shows the dialog read-only and writes nothing back. It still sets editMode, currentItem
        /// and source, so an OK in the dialog runs the stt check against this row's view.
        /// </summary>
        public static void F2(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm01F f = new Qd15gltctm01F();
            SysFunc.LoadIcon(f);
            f.Title = ((M_LAN == "V") ? "Xem chi tieu" : "View item");
            editMode = mode;
            currentItem = item;
            source = item.DataView;
            // Clone copies only the schema. Adding the ItemArray gives a separate row, so edits
            // made in the dialog reach the grid row only when they are copied back.
            DataTable t = source.Table.Clone();
            t.Rows.Add(item.Row.ItemArray);
            f.DataContext = t.DefaultView[0];

            f.IsReadOnly = true;
            f.ShowDialog();

        }

        public static void F3(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm01F f = new Qd15gltctm01F();
            SysFunc.LoadIcon(f);
            f.Title = ((M_LAN == "V") ? "Sua chi tieu" : "Edit item");
            editMode = mode;
            currentItem = item;
            source = item.DataView;
            DataTable t = source.Table.Clone();
            t.Rows.Add(item.Row.ItemArray);
            f.DataContext = t.DefaultView[0];

            f.IsReadOnly = false;
            if (f.ShowDialog())
            {
                // The SET list takes values from the edited copy, while the WHERE parameters come
                // from the untouched original row, so a changed stt still finds the stored record.
                string query = GetUpdateCommandString("TT200gltctmMau", t.Columns, t.Rows[0]);
                query += " WHERE mau=@mau AND page=@page AND stt=@stt";
                Debug.WriteLine(query);
                SqlCommand command = new SqlCommand(query);
                AddValueParameters(command, t.Columns, t.Rows[0]);
                command.Parameters.AddWithValue("@mau", item["mau"]);
                command.Parameters.AddWithValue("@page", item["page"]);
                command.Parameters.AddWithValue("@stt", item["stt"]);
                sysObj.ExcuteNonQuery(command);
                // The grid row takes the edited values only after the UPDATE has run.
                item.Row.ItemArray = t.Rows[0].ItemArray;
            }
            // Runs on cancel too, so the row ends in the Unchanged state either way.
            item.DataView.Table.AcceptChanges();

        }

        public static void F4(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm01F f = new Qd15gltctm01F();
            SysFunc.LoadIcon(f);
            f.Title = ((M_LAN == "V") ? "Them chi tieu" : "Add item");
            // Defaults are written to the grid row before the copy is made, so the dialog opens
            // with them. Other modes keep whatever the row already holds.
            if (mode == ActionTask.Input)
            {
                item["lay_am"] = 0;
                item["bold"] = 0;
                item["in_ck"] = 1;
                item["dorsarel_no"] = 0;
                item["tien0"] = 0;
                item["tien"] = 0;
                item["taisan"] = 0;
                item["kind"] = 2;
            }



            editMode = mode;
            currentItem = item;
            source = item.DataView;
            DataTable t = source.Table.Clone();
            t.Rows.Add(item.Row.ItemArray);
            f.DataContext = t.DefaultView[0];

            f.IsReadOnly = false;
            if (f.ShowDialog())
            {
                // Unlike F3, the grid row is updated and accepted before the INSERT is sent.
                item.Row.ItemArray = t.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                string query = GetInsertCommandString("TT200gltctmMau", t.Columns, t.Rows[0]);
                Debug.WriteLine(query);
                SqlCommand command = new SqlCommand(query);
                AddValueParameters(command, t.Columns, t.Rows[0]);
                sysObj.ExcuteNonQuery(command);
            }
            else
                item.Delete();
        }
        
        public static void F8(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();

            // Returns without doing anything on No, which is also the default button.
            if (ExMessageBox.Show(1060, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            string query = "DELETE TT200gltctmMau WHERE mau=@mau AND page=@page AND stt=@stt";
            Debug.WriteLine(query);
            SqlCommand command = new SqlCommand(query);
            command.Parameters.AddWithValue("@mau", item["mau"]);
            command.Parameters.AddWithValue("@page", item["page"]);
            command.Parameters.AddWithValue("@stt", item["stt"]);
            sysObj.ExcuteNonQuery(command);

            // The grid row is removed only after the DELETE has run.
            item.Delete();
        }

        /// <summary>
        /// Returns true when a row in source already has this stt. In Input or Add mode any match
        /// counts. In Edit mode the edited row is ignored, compared by reference with currentItem.
        /// In any other mode the result is false. A missing stt reads as 0 through ToDec, and any
        /// exception, including a null source, yields false.
        /// </summary>
        public static bool IsExitsStt(decimal stt)
        {
            try
            {
                foreach (DataRowView item in source)
                {
                    decimal acc = ToDec(item["stt"]);
                    if (acc == stt)
                    {
                        if (editMode == ActionTask.Input || editMode == ActionTask.Add) return true;
                        if (editMode == ActionTask.Edit && item != currentItem) return true;
                    }
                }

            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Shifts the other rows' stt values around the target, issuing UploadStt for each moved
        /// row and updating the view in step. In Add mode every row at or above the target moves up
        /// one; with target 3, rows at 3 and 5 become 4 and 6. In Edit mode from 2 to 4, rows 3 and
        /// 4 become 2 and 3; from 4 to 2, rows 2 and 3 become 3 and 4. An equal target moves
        /// nothing. The requested stt is returned unchanged.
        /// </summary>
        public static decimal UpdateStt(decimal stt)
        {
            decimal ret = 0;
            decimal oldStt = stt;
            switch (editMode)
            {
                case ActionTask.Add:
                    foreach (DataRowView item in source)
                    {
                        ret = ToDec(item["stt"]);
                        if (ret >= stt)
                        {
                            UploadStt(ret, ret + 1);
                            item["stt"] = ++ret;
                        }
                    }
                    break;
                case ActionTask.Edit:
                    decimal currentStt = ToDec(currentItem["stt"]);
                    if (stt > currentStt)
                    {
                        foreach (DataRowView item in source)
                        {
                            ret = ToDec(item["stt"]);
                            if (ret > currentStt && ret <= stt)
                            {
                                UploadStt(ret, ret - 1);
                                item["stt"] = --ret;
                            }
                        }
                    }
                    else
                        foreach (DataRowView item in source)
                        {
                            ret = ToDec(item["stt"]);
                            if (ret < currentStt && ret >= stt)
                            {
                                UploadStt(ret, ret + 1);
                                item["stt"] = ++ret;
                            }
                        }
                    break;
                default:
                    break;
            }
            return oldStt;
        }
        /// <summary>
        /// Null or DBNull gives 0. Anything else is unboxed directly, so it must be a boxed
        /// decimal.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            return (decimal)value;
        }

        /// <summary>
        /// Scoped to currentItem's mau and page, so it depends on F3 or F4 having set currentItem.
        /// </summary>
        public static void UploadStt(decimal oldStt, decimal newStt)
        {
            string query = "UPDATE TT200gltctmMau SET stt = @newStt WHERE mau=@mau AND page=@page AND stt=@oldStt";
            Debug.WriteLine(query);
            SqlCommand command = new SqlCommand(query);
            command.Parameters.AddWithValue("@mau", currentItem["mau"]);
            command.Parameters.AddWithValue("@page", currentItem["page"]);
            command.Parameters.AddWithValue("@oldStt", oldStt);
            command.Parameters.AddWithValue("@newStt", newStt);
            SysObj.ExcuteNonQuery(command);
        }

        #region Sql chec

        private static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            SqlCommand command;
            string colNames, colValues;
            colNames = colValues = "";
            command = new SqlCommand();

            DataSet cols = SysObj.ExcuteReader(new SqlCommand(
                @"SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (cols != null && cols.Tables.Count > 0 && cols.Tables[0].Rows.Count > 0)
            {
                // Rows.Find needs a primary key, so the identity-name column becomes the key. The
                // guard on the loop test repeats this condition, so Find runs only after the key
                // has been set.
                cols.Tables[0].PrimaryKey = new DataColumn[] { cols.Tables[0].Columns[0] };
            }
            foreach (DataColumn col in columns)
            {
                if ((cols != null && cols.Tables.Count > 0 && cols.Tables[0].Rows.Count > 0) && cols.Tables[0].Rows.Find(col.ColumnName) != null) continue;//Đây là primary key -> ko add vào
                colNames += "," + col.ColumnName;
                colValues += "," + col.ColumnName + "=@v" + col.Ordinal;
            }
            return string.Format("\nUPDATE {0} SET {1}", tableName, colValues.Substring(1));
        }

        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string colNames, colValues;
            colNames = colValues = "";

            DataSet cols = SysObj.ExcuteReader(new SqlCommand(
                @"SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (cols != null && cols.Tables.Count > 0 && cols.Tables[0].Rows.Count > 0)
            {
                cols.Tables[0].PrimaryKey = new DataColumn[] { cols.Tables[0].Columns[0] };
            }
            foreach (DataColumn col in columns)
            {
                if ((cols != null && cols.Tables.Count > 0 && cols.Tables[0].Rows.Count > 0) && cols.Tables[0].Rows.Find(col.ColumnName) != null) continue;//Đây là primary key -> ko add vào
                colNames += "," + col.ColumnName;
                colValues += ",@v" + col.Ordinal;
            }
            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, colNames.Substring(1), colValues.Substring(1));
        }

        /// <summary>
        /// Adds one parameter per column, including identity columns the builders skipped, which
        /// stay unreferenced in the SQL text. DateTime values are cut to their date part, so any
        /// time of day is dropped.
        /// </summary>
        private static void AddValueParameters(SqlCommand command, DataColumnCollection columns, DataRow row)
        {
            foreach (DataColumn col in columns)
            {
                object value = row[col];
                if (value == null) value = DBNull.Value;
                else if (value is DateTime) value = ((DateTime)value).Date;
                command.Parameters.AddWithValue("@v" + col.Ordinal, value);
            }
        }

        private static string GetSqlValue(Type colType, object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (colType == typeof(DateTime)) return "'" + ((DateTime)value).ToString("MMM dd yyyy", enusCulture) + "'";
            if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                decimal d;
                if (colType == typeof(int))
                    d = (int)value;
                else
                    d = Convert.ToDecimal(value);
                string dv = d.ToString(enusCulture).Trim();
                if (dv == "") dv = "0";
                return dv;
            }
            return "N'" + value.ToString().Replace("'", "''") + "'";
        }
        #endregion
    }
}
