/*
 * Static helpers for a list of report rows: F2 views, F3 edits, F4 adds or copies, and F8 deletes
 * a row of table TT99gltctmMau. Before F2, F3 and F4 open FrmGltctm7, each stores the row's view,
 * the mode and the row in the shared static fields, which IsExitsma_so reads for its
 * duplicate-code check. The dialog is bound to a copy of the row in a cloned table, so F3 and F4
 * write edits to the real row only when the dialog returns true. SQL text for update and insert is
 * built column by column by GetUpdateCommandString, GetInsertCommandString and GetSqlValue.
 */
using System.Data;
using System.Data.SqlClient;

namespace Gltctm99.Models
{
    public class Gltctm7
    {
        /// <summary>
        /// These fields are shared by every call: the last F2, F3 or F4 call overwrites them, so
        /// they describe only the most recent dialog.
        /// </summary>
        public static DataView source = null;
        public static SmDefine.ActionTask editMode = SmDefine.ActionTask.None;
        public static DataRowView currentItem = null;
        /// <summary>
        /// Returns true when another row already has this code. In Add or Copy any match counts.
        /// In Edit, the row being edited is ignored. Other modes and any exception give false.
        /// </summary>
        public static bool IsExitsma_so(string ma_so)
        {
            try
            {
                foreach (DataRowView item in source)
                {
                    // Only the stored value is trimmed, so the caller must pass a trimmed code:
                    // "A1 " in the list matches "A1" but not " A1".
                    if (item["ma_so"].ToString().Trim() == ma_so)
                    {
                        if (editMode == SmDefine.ActionTask.Add || editMode == SmDefine.ActionTask.Copy)
                            return true;
                        if (editMode == SmDefine.ActionTask.Edit && item != currentItem)
                            return true;
                    }
                }
            }
            catch (System.Exception) { }
            return false;
        }

        public static void F2(SmDefine.ActionTask mode, DataRowView item)
        {
            var c = new Dialogs.FrmGltctm7();
            LorlaNor.SysFunc.LoadIcon(c);
            c.Title = JalroTra.StartupBase.M_LAN == "V" ? "Xem chi tieu" : "View item";
            source = item.DataView;
            editMode = mode;
            currentItem = item;
            // The clone copies the schema without rows. Adding the ItemArray gives the dialog a
            // detached copy, so nothing done in the view dialog touches the list.
            var t = item.DataView.Table.Clone();
            t.Rows.Add(item.Row.ItemArray);
            c.DataContext = t.DefaultView[0];
            c.IsReadOnly = true;
            c.ShowDialog();
        }

        public static void F3(SmDefine.ActionTask mode, DataRowView item)
        {
            var c = new Dialogs.FrmGltctm7();
            LorlaNor.SysFunc.LoadIcon(c);
            c.Title = JalroTra.StartupBase.M_LAN == "V" ? "Sua chi tieu" : "Edit item";
            source = item.DataView;
            editMode = mode;
            currentItem = item;
            var t = item.DataView.Table.Clone();
            t.Rows.Add(item.Row.ItemArray);
            c.DataContext = t.DefaultView[0];
            c.IsReadOnly = false;
            if (c.ShowDialog())
            {
                string strSql = GetUpdateCommandString(
                    "TT99gltctmMau",
                    t.Columns,
                    t.Rows[0]
                    );
                // The WHERE clause uses the original item's key values, not the edited copy, so
                // the statement still targets the old row after a change to ma_so, mau or page.
                strSql += " WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
                var cmd = new SqlCommand(strSql);
                cmd.Parameters.AddWithValue("@mau", item["mau"].ToString());
                cmd.Parameters.AddWithValue("@page", item["page"].ToString());
                cmd.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
                item.Row.ItemArray = t.Rows[0].ItemArray;
            }
            // AcceptChanges runs whether or not the dialog was confirmed and marks every row in
            // the table as unchanged.
            item.DataView.Table.AcceptChanges();
        }

        public static void F4(SmDefine.ActionTask mode, DataRowView item)
        {
            var c = new Dialogs.FrmGltctm7();
            LorlaNor.SysFunc.LoadIcon(c);
            c.Title = JalroTra.StartupBase.M_LAN == "V" ? "Them chi tieu" : "Add item";
            // Defaults are set only in Add mode. Copy keeps the values already in the supplied
            // row.
            if (mode == SmDefine.ActionTask.Add)
            {
                item["lay_am"] = 0;
                item["bold"] = 0;
                item["in_ck"] = 1;
                item["ket_xuat"] = 1;
                item["dorsarel_no"] = 0;
                item["tien0"] = 0;
                item["tien"] = 0;
                item["taisan"] = 0;
                item["kind"] = 1;
            }
            source = item.DataView;
            editMode = mode;
            currentItem = item;
            var t = item.DataView.Table.Clone();
            t.Rows.Add(item.Row.ItemArray);                       
            c.DataContext = t.DefaultView[0];
            c.IsReadOnly = false;
            if (c.ShowDialog())
            {
                // Values are copied back and accepted before the INSERT, which is built from the
                // copy rather than from the list row.
                item.Row.ItemArray = t.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                string strSql = GetInsertCommandString(
                    "TT99gltctmMau",
                    t.Columns,
                    t.Rows[0]
                    );
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(strSql));
            }
            else
            {
                // Cancel removes the row the caller supplied, so an added or copied row does not
                // stay in the list unsaved.
                item.Delete();
            }
        }

        public static void F8(SmDefine.ActionTask mode, DataRowView item)
        {
            // The default button is No, and answering No returns before anything is deleted.
            if (JalroTra.ExMessageBox.Show(1060, JalroTra.StartupBase.SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question,
                System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return;
            string strSql = "DELETE TT99gltctmMau WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
            var cmd = new SqlCommand(strSql);
            cmd.Parameters.AddWithValue("@mau", item["mau"].ToString());
            cmd.Parameters.AddWithValue("@page", item["page"].ToString());
            cmd.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
            // The local row is deleted after the SQL DELETE runs. No AcceptChanges follows here.
            item.Delete();
        }

        #region GetUpdateCommandString
        private static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string v = "";
            // Reads the names of the target table's identity columns from SQL Server's catalog
            // views. Making the name column the primary key lets Rows.Find look up a column by its
            // name.
            var cmd = new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @tableName");
            cmd.Parameters.AddWithValue("@tableName", tableName);
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                ds.Tables[0].PrimaryKey = new[] { ds.Tables[0].Columns[0] };
            foreach (DataColumn col in columns)
            {
                // Identity columns are left out because SQL Server rejects updates to them.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows.Find(col.ColumnName) != null)
                {
                    // Khong lam gi
                }
                else
                {
                    v += "," + col.ColumnName + "=" + GetSqlValue(col.DataType, row[col.ColumnName]);
                }

            }
            // Example: string columns mau, page and ma_so give "UPDATE TT99gltctmMau SET
            // mau=N'..',page=N'..',ma_so=N'..'", with Substring(1) dropping the leading comma. At
            // least one non-identity column is required, since Substring(1) on an empty string
            // throws.
            return "\n" + string.Format("UPDATE {0} SET {1}", tableName, v.Substring(1));

        }
        #endregion GetUpdateCommandString

        #region GetInsertCommandString
        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string f, v;
            f = v = "";
            var cmd = new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @tableName");
            cmd.Parameters.AddWithValue("@tableName", tableName);
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                ds.Tables[0].PrimaryKey = new[] { ds.Tables[0].Columns[0] };
            foreach (DataColumn col in columns)
            {
                // Identity columns are skipped because INSERT cannot set them unless
                // IDENTITY_INSERT is on.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows.Find(col.ColumnName) != null)
                {
                    // Khong lam gi
                }
                else
                {
                    f += "," + col.ColumnName;
                    v += "," + GetSqlValue(col.DataType, row[col.ColumnName]);
                }

            }
            // f and v grow in the same column order, so the nth name lines up with the nth value.
            return "\n" + string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, f.Substring(1), v.Substring(1));
        }
        #endregion GetInsertCommandString

        #region GetSqlValue
        private static string GetSqlValue(System.Type colType, object value)
        {
            // Null and DBNull both become the unquoted SQL keyword NULL.
            if (value == null || value is System.DBNull)
                return "NULL";
            // Dates are written as quoted text (month abbreviation, day, year) using
            // StartUp.enusCulture, so the text does not depend on the current thread culture.
            if (colType == typeof(System.DateTime))
                return "'" + ((System.DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";
            // int, decimal and double values are converted to decimal and printed unquoted with
            // StartUp.enusCulture; for example, int 12 gives 12.
            if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                decimal dVal;
                if (colType == typeof(int))
                    dVal = (int)value;
                else
                    dVal = System.Convert.ToDecimal(value);
                string s = dVal.ToString(StartUp.enusCulture).Trim();
                if (s == "") s = "0";
                return s;
            }
            // Every other type becomes an N-prefixed Unicode literal with single quotes doubled,
            // so O'Ha becomes N'O''Ha' and a bool true becomes N'True'.
            return "N'" + value.ToString().Replace("'", "''") + "'";
        }
        #endregion GetSqlValue
    }
}
