/*
 * Lets the user view, edit, add or delete TT99gltctmMau rows through the FrmGltctm6 dialog. Before
 * opening it, each dialog method records the row's view, the action and the row in static fields
 * used by IsExitsma_so, then binds the dialog to a copy in a cloned table. A true dialog result
 * copies the edits back and runs an UPDATE or INSERT built by the private helpers; deletion
 * confirms first and then uses the mau, page and ma_so key.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmDefine;
using LorlaNor;

namespace Gltctm99.Models
{
    public class Gltctm6
    {
        /// <summary>
        /// Shared static state that each F2, F3 or F4 call replaces, so it always reflects the
        /// latest dialog opened.
        /// </summary>
        public static DataView source = null;
        public static ActionTask editMode = ActionTask.None;
        public static DataRowView currentItem = null;

        /// <summary>
        /// Scans source for a row whose trimmed ma_so equals the untrimmed argument. Add and Copy
        /// report any match, Edit ignores a match on currentItem (compared by reference), and any
        /// other mode reports none. An exception, for example with source null, makes the result
        /// false.
        /// </summary>
        public static bool IsExitsma_so(string ma_so)
        {
            try
            {
                foreach (DataRowView row in source)
                    if (row["ma_so"].ToString().Trim() == ma_so)
                    {
                        if (editMode == ActionTask.Add || editMode == ActionTask.Copy)
                            return true;
                        if (editMode == ActionTask.Edit && row != currentItem)
                            return true;
                    }
            }
            catch (Exception) { }
            return false;
        }

        public static void F2(ActionTask mode, DataRowView item)
        {
            Dialogs.FrmGltctm6 frm = new Dialogs.FrmGltctm6();
            SysFunc.LoadIcon(frm);
            frm.Title = StartupBase.M_LAN == "V" ? "Xem chi tieu" : "View item";
            source = item.DataView;
            editMode = mode;
            currentItem = item;

            // The cloned table holds a single copied row, so changes in the read-only dialog could
            // never reach item.
            DataTable tbl = item.DataView.Table.Clone();
            tbl.Rows.Add(item.Row.ItemArray);
            frm.DataContext = tbl.DefaultView[0];
            frm.IsReadOnly = true;
            frm.ShowDialog();
        }

        public static void F3(ActionTask mode, DataRowView item)
        {
            Dialogs.FrmGltctm6 frm = new Dialogs.FrmGltctm6();
            SysFunc.LoadIcon(frm);
            frm.Title = StartupBase.M_LAN == "V" ? "Sua chi tieu" : "Edit item";
            source = item.DataView;
            editMode = mode;
            currentItem = item;

            DataTable tbl = item.DataView.Table.Clone();
            tbl.Rows.Add(item.Row.ItemArray);
            frm.DataContext = tbl.DefaultView[0];
            frm.IsReadOnly = false;

            // The UPDATE's key parameters come from item while it still holds the old values, so
            // editing mau, page or ma_so rewrites the existing record rather than missing it.
            if (frm.ShowDialog())
            {
                String sql = GetUpdateCommandString("TT99gltctmMau", tbl.Columns, tbl.Rows[0]);
                sql += " WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
                SqlCommand command = new SqlCommand(sql);
                command.Parameters.AddWithValue("@mau", item["mau"].ToString());
                command.Parameters.AddWithValue("@page", item["page"].ToString());
                command.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());
                StartupBase.SysObj.ExcuteNonQuery(command);
                item.Row.ItemArray = tbl.Rows[0].ItemArray;
            }
            // This runs whether or not the dialog was confirmed, so the whole table ends up with
            // no pending changes.
            item.DataView.Table.AcceptChanges();
        }

        public static void F4(ActionTask mode, DataRowView item)
        {
            Dialogs.FrmGltctm6 frm = new Dialogs.FrmGltctm6();
            SysFunc.LoadIcon(frm);
            frm.Title = StartupBase.M_LAN == "V" ? "Them chi tieu" : "Add item";

            // Defaults are applied only for Add; a Copy shows the values already in the row.
            if (mode == ActionTask.Add)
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

            DataTable tbl = item.DataView.Table.Clone();
            tbl.Rows.Add(item.Row.ItemArray);
            frm.DataContext = tbl.DefaultView[0];
            frm.IsReadOnly = false;

            // Confirming writes the copy into item and accepts it before the INSERT; cancelling
            // deletes item.
            if (frm.ShowDialog())
            {
                item.Row.ItemArray = tbl.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                String sql = GetInsertCommandString("TT99gltctmMau", tbl.Columns, tbl.Rows[0]);
                StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(sql));
            }
            else item.Delete();
        }

        public static void F8(ActionTask mode, DataRowView item)
        {
            // Any result but No proceeds to the delete.
            if (ExMessageBox.Show(1060, StartupBase.SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            string sql = "DELETE TT99gltctmMau WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
            SqlCommand command = new SqlCommand(sql);
            command.Parameters.AddWithValue("@mau", item["mau"].ToString());
            command.Parameters.AddWithValue("@page", item["page"].ToString());
            command.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());

            // The database delete runs before item is deleted in the local table.
            StartupBase.SysObj.ExcuteNonQuery(command);
            item.Delete();
        }

        /// <summary>
        /// Builds the SET list from every column except those SQL Server reports as identity
        /// columns of tableName; WHERE is added by the caller. For example, tien holding 5 and mau
        /// holding A yield tien=5 and mau=N'A'.
        /// </summary>
        private static String GetUpdateCommandString(String tableName, DataColumnCollection columns, DataRow row)
        {
            String lstCols = "", lstUpdate = "";

            SqlCommand command = new SqlCommand();
            DataSet dsIdentityCol = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            // Keying the result table on its name column is what lets Rows.Find look up each
            // column name, ignoring case by default.
            if (dsIdentityCol != null && dsIdentityCol.Tables.Count > 0 && dsIdentityCol.Tables[0].Rows.Count > 0)
                dsIdentityCol.Tables[0].PrimaryKey = new DataColumn[] { dsIdentityCol.Tables[0].Columns[0] };
            foreach (DataColumn column in columns)
            {
                if (dsIdentityCol != null && dsIdentityCol.Tables.Count > 0 && dsIdentityCol.Tables[0].Rows.Count > 0
                    && dsIdentityCol.Tables[0].Rows.Find(column.ColumnName) != null) continue; 
                lstCols += "," + column.ColumnName;
                lstUpdate += "," + column.ColumnName + "=" + GetSqlValue(column.DataType, row[column.ColumnName]);
            }

            // The first comma is cut by Substring(1), which throws when no column remained.
            return String.Format("\nUPDATE {0} SET {1}", tableName, lstUpdate.Substring(1));
        }

        /// <summary>
        /// Applies the same identity filtering, appending column names and literals together so
        /// both INSERT lists stay aligned; SQL Server supplies any identity value.
        /// </summary>
        private static String GetInsertCommandString(String tableName, DataColumnCollection columns, DataRow row)
        {
            String lstCols = "", lstValues = "";

            SqlCommand command = new SqlCommand();
            DataSet dsIdentityCol = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (dsIdentityCol != null && dsIdentityCol.Tables.Count > 0 && dsIdentityCol.Tables[0].Rows.Count > 0)
                dsIdentityCol.Tables[0].PrimaryKey = new DataColumn[] { dsIdentityCol.Tables[0].Columns[0] };
            foreach (DataColumn column in columns)
            {
                if (dsIdentityCol != null && dsIdentityCol.Tables.Count > 0 && dsIdentityCol.Tables[0].Rows.Count > 0
                    && dsIdentityCol.Tables[0].Rows.Find(column.ColumnName) != null) continue; 
                lstCols += "," + column.ColumnName;
                lstValues += "," + GetSqlValue(column.DataType, row[column.ColumnName]);
            }

            return String.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, lstCols.Substring(1), lstValues.Substring(1));
        }

        /// <summary>
        /// Maps a value to a T-SQL literal by column type. NULL is used for null or DBNull. Dates
        /// are quoted as month abbreviation, two-digit day and year, dropping the time. Int32,
        /// Decimal and Double are written as decimal in StartUp.enusCulture, so 0.25 stays 0.25.
        /// Other types become N'' strings with single quotes doubled.
        /// </summary>
        private static String GetSqlValue(Type colType, Object value)
        {
            if (value == null || value is DBNull) return "NULL";
            else if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";
            else if (colType == typeof(Int32) || colType == typeof(Decimal) || colType == typeof(Double))
            {
                // An Int32 is unboxed directly, while Decimal and Double go through
                // Convert.ToDecimal, which throws for values decimal cannot hold, such as NaN.
                Decimal number = colType == typeof(Int32) ? (Decimal)(Int32)value : Convert.ToDecimal(value);
                String result = number.ToString(StartUp.enusCulture).Trim();
                if (result == "") result = "0";
                return result;
            }
            else return "N'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}
