/*
 * Static actions for rows of the TT99gltctmMau template table: F2 views a row, F3 edits it, F4
 * adds it and F8 deletes it. F2, F3 and F4 store the source view, mode and row in static fields
 * that IsExitsma_so reads when FrmGltctm4 validates OK. Each then binds the dialog to a one-row
 * copy of the row. After confirmation the copy is written back and saved with SQL built from the
 * table's columns. Identity columns are skipped, and values are passed as @c<ordinal> parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Gltctm99.Dialogs;
using JalroTra;
using SmDefine;
using LorlaNor;

namespace Gltctm99.Models
{
    public class Gltctm4
    {
        // Xác định sử lý đưa giá trị cột vào string mang tên columnName
        private static string GetSqlValue(Type colType, Object value)
        {
            // Null and DBNull both become the bare literal NULL.
            if (value == null || value is DBNull) return "NULL";

            // Dates are written as month abbreviation, day and year in the enusCulture and wrapped
            // in quotes.
            if (colType == typeof(DateTime)) return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";

            if (colType == typeof(Int32) || colType == typeof(Decimal) || colType == typeof(Double))
            {
                Decimal dValue;
                // Int32 values are widened to Decimal so all numbers format through one path.
                if (colType == typeof(Int32)) dValue = (Int32)value;
                else dValue = (Decimal)value;

                var v = dValue.ToString(StartUp.enusCulture).Trim();
                if (v == "") v = "0";
                return v;
            }

            // Other values become Unicode N'' literals with single quotes doubled, e.g. it's
            // becomes N'it''s'.
            return "N'" + value.ToString().Replace("'", "''") + "'";
        }

        // Gan gia tri cac cot vao tham so cua cau lenh
        private static void AddColumnParameters(SqlCommand cmd, DataColumnCollection columns, DataRow row)
        {
            foreach (DataColumn col in columns)
            {
                var value = row[col.ColumnName];
                // Dates are reduced to midnight, so any time of day is not stored.
                if (value is DateTime) value = ((DateTime)value).Date;
                // Parameter names follow column ordinals, e.g. the column at ordinal 2 becomes
                // @c2, matching the names the insert and update builders emit.
                cmd.Parameters.AddWithValue("@c" + col.Ordinal, value ?? DBNull.Value);
            }
        }

        // Tao cau lenh update
        private static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string strKeys, strColumns;
            strKeys = strColumns = "";
            var sql = new SqlCommand();

            // Looks up the table's identity column names by table name alone.
            var identityCmd = new SqlCommand(
                                  "SELECT c.Name FROM sys.identity_columns c " +
                                  "JOIN sys.Objects o ON c.object_id = o.object_id " +
                                  "WHERE o.Name = @tableName");
            identityCmd.Parameters.AddWithValue("@tableName", tableName);
            var ds = StartupBase.SysObj.ExcuteReader(identityCmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };

            foreach (DataColumn col in columns)
            {
                // Identity columns are left out, since SQL Server does not allow them to be set in
                // an UPDATE.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 &&
                    ds.Tables[0].Rows.Find(col.ColumnName) != null)
                    continue;
                strKeys += "," + col.ColumnName;
                strColumns += "," + col.ColumnName + "=@c" + col.Ordinal;
            }

            // Substring(1) drops the leading comma, so at least one non-identity column is needed.
            // For columns mau (0) and ma_so (1) this gives UPDATE T SET mau=@c0,ma_so=@c1 with no
            // WHERE; the caller appends one.
            return string.Format("\nUPDATE {0} SET {1}", tableName, strColumns.Substring(1));
        }

        // Tao cau lenh insert
        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string strKeys, strColumns;
            strKeys = strColumns = "";
            var sql = new SqlCommand();

            var identityCmd = new SqlCommand(
                                  "SELECT c.Name FROM sys.identity_columns c " +
                                  "JOIN sys.Objects o ON c.object_id = o.object_id " +
                                  "WHERE o.Name = @tableName");
            identityCmd.Parameters.AddWithValue("@tableName", tableName);
            var ds = StartupBase.SysObj.ExcuteReader(identityCmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };

            foreach (DataColumn col in columns)
            {
                // Identity columns are skipped so the database generates their values.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 &&
                    ds.Tables[0].Rows.Find(col.ColumnName) != null)
                    continue;
                strKeys += "," + col.ColumnName;
                strColumns += ",@c" + col.Ordinal;
            }

            // For columns mau (0) and ma_so (1) this gives INSERT INTO T (mau,ma_so) VALUES
            // (@c0,@c1).
            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, strKeys.Substring(1), strColumns.Substring(1));
        }

        
        public static bool IsExitsma_so(string ma_so)
        {
            try
            {
                // Depends on source, editMode and currentItem having been set by the F method that
                // opened the dialog. The row being edited still holds its old code because the
                // dialog works on a copy.
                foreach (DataRowView v in source)
                {
                    if (v["ma_so"].ToString().Trim() == ma_so)
                    {
                        // Other modes never report a duplicate.
                        if (editMode == ActionTask.Add || editMode == ActionTask.Copy) return true;
                        // The current row is excluded by reference comparison.
                        if (editMode == ActionTask.Edit && v != currentItem) return true;
                    }

                }
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static void F2(ActionTask mode, DataRowView item)
        {
            var frm = new FrmGltctm4();
            SysFunc.LoadIcon(frm);
            frm.Title = StartupBase.M_LAN == "V" ? "Xem chi tieu" : "View item";

            source = item.DataView;
            editMode = mode;
            currentItem = item;
            // Clone copies only the schema, so the dialog edits a separate row and the original
            // stays unchanged until it is confirmed.
            var table = item.DataView.Table.Clone();
            table.Rows.Add(item.Row.ItemArray);
            frm.DataContext = table.DefaultView[0];

            frm.IsReadOnly = true;

            // The dialog result is not used, so viewing never saves.
            frm.ShowDialog();
        }

        public static void F3(ActionTask mode, DataRowView item)
        {
            var frm = new FrmGltctm4();
            SysFunc.LoadIcon(frm);
            frm.Title = StartupBase.M_LAN == "V" ? "Sua chi tieu" : "Edit item";

            source = item.DataView;
            editMode = mode;
            currentItem = item;
            var table = item.DataView.Table.Clone();
            table.Rows.Add(item.Row.ItemArray);
            frm.DataContext = table.DefaultView[0];

            frm.IsReadOnly = false;


            if (frm.ShowDialog()) //Neu co du lieu
            {
                var strSqlSentence = GetUpdateCommandString("TT99gltctmMau", table.Columns, table.Rows[0]);
                // The key parameters come from the original item rather than the edited copy, so a
                // changed ma_so still locates the stored record.
                strSqlSentence += " WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
                var cmd = new SqlCommand(strSqlSentence);
                AddColumnParameters(cmd, table.Columns, table.Rows[0]);
                cmd.Parameters.AddWithValue("@mau", item["mau"]);
                cmd.Parameters.AddWithValue("@page", item["page"]);
                cmd.Parameters.AddWithValue("@ma_so", item["ma_so"]);
                StartupBase.SysObj.ExcuteNonQuery(cmd);

                // Edits reach the in-memory row only after the database update has been issued.
                item.Row.ItemArray = table.Rows[0].ItemArray;
            }
            // Runs whether or not OK was pressed, leaving the table marked unchanged.
            item.DataView.Table.AcceptChanges();
        }

        public static void F4(ActionTask mode, DataRowView item)
        {
            var frm = new FrmGltctm4();
            SysFunc.LoadIcon(frm);
            frm.Title = StartupBase.M_LAN == "V" ? "Them chi tieu" : "Add item";

            // Defaults are set only for Add and are written before cloning so the dialog shows
            // them; Copy keeps the copied values.
            if (mode == ActionTask.Add) //Neu la them thi gan gia tri cho cac truong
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
            var table = item.DataView.Table.Clone();
            table.Rows.Add(item.Row.ItemArray);
            frm.DataContext = table.DefaultView[0];

            frm.IsReadOnly = false;

            if (frm.ShowDialog()) //Neu co du lieu
            {
                // Here the in-memory row is updated and accepted before the insert is sent.
                item.Row.ItemArray = table.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                var strCmd = GetInsertCommandString("TT99gltctmMau", table.Columns, table.Rows[0]);
                var cmd = new SqlCommand(strCmd);
                AddColumnParameters(cmd, table.Columns, table.Rows[0]);
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            else item.Delete();

        }

        public static void F8(ActionTask mode, DataRowView item)
        {
            // The default button is No, and only a No answer aborts the delete.
            MessageBoxResult msr = ExMessageBox.Show(1060, StartupBase.SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (msr == MessageBoxResult.No) return;

            // Rows are identified by the composite of mau, page and ma_so; the view row is deleted
            // after the database delete.
            var cmd = new SqlCommand("DELETE TT99gltctmMau WHERE mau=@mau AND page=@page AND ma_so=@ma_so");
            cmd.Parameters.AddWithValue("@mau", item["mau"]);
            cmd.Parameters.AddWithValue("@page", item["page"]);
            cmd.Parameters.AddWithValue("@ma_so", item["ma_so"]);
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            item.Delete();
        }

        /// <summary>
        /// The shared state below is overwritten by each F2, F3 or F4 call, so it describes only
        /// the most recently opened dialog.
        /// </summary>
        public static DataView source = null;
        public static ActionTask editMode = 0;
        public static DataRowView currentItem = null;
    }
}
