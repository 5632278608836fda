/*
 * Views, edits, adds and deletes rows of TT99gltctmMau that a grid shows through a DataView. The
 * dialog is bound to a detached copy of the row, so a cancelled dialog leaves the grid row as it
 * was. F2, F3 and F4 store the mode, the row and its view in shared static fields. IsExitsStt,
 * UpdateStt and UploadStt read those fields, so they only work after one of those methods has
 * opened its dialog. UpdateStt keeps stt values gap-free by shifting neighbouring rows in both
 * memory and the database.
 */
using System;
using System.Windows;
using System.Data;
using LorlaNor;
using SmDefine;
using Gltctm99.Dialogs;
using System.Data.SqlClient;

namespace Gltctm99.Models
{
    public class Gltctm1
    {
        /// <summary>
        /// Shared state written by F2, F3 and F4 and read by the stt helpers; a later call
        /// overwrites it.
        /// </summary>
        public static DataView source = null;
        public static DataRowView currentItem = null;
        public static ActionTask editMode = default(ActionTask);

        public static void F2(ActionTask mode, DataRowView item)
        {
            FrmGltctm1 frm = new FrmGltctm1();
            SysFunc.LoadIcon(frm);
            frm.Title = JalroTra.StartupBase.M_LAN == "V" ? "Xem chi tieu" : "View item";
            editMode = mode; currentItem = item; source = item.DataView;
            // Clone copies the schema only, so the dialog edits a detached one-row copy rather
            // than the grid row.
            DataTable tbl = source.Table.Clone();
            tbl.Rows.Add(item.Row.ItemArray);
            frm.DataContext = tbl.DefaultView[0];
            frm.IsReadOnly = true;
            frm.ShowDialog();
        }

        public static void F3(ActionTask mode, DataRowView item)
        {
            FrmGltctm1 frm = new FrmGltctm1();
            SysFunc.LoadIcon(frm);
            frm.Title = JalroTra.StartupBase.M_LAN == "V" ? "Sua chi tieu" : "Edit item";
            editMode = mode; currentItem = item; source = item.DataView;
            DataTable tbl = source.Table.Clone(); tbl.Rows.Add(item.Row.ItemArray);
            frm.DataContext = tbl.DefaultView[0]; frm.IsReadOnly = false;

            // The dialog's own ShowDialog returns a bool here, true when the user confirms.
            if(frm.ShowDialog())
            {
                string commandText = GetUpdateCommandString("TT99gltctmMau", tbl.Columns, tbl.Rows[0]);
                // The key values come from the original item, so the database row is found even if
                // the dialog changed mau, page or stt.
                commandText += " WHERE mau=@mau AND page=@page AND stt=@stt";
                SqlCommand cmd = new SqlCommand(commandText);
                AddValueParameters(cmd, tbl.Columns, tbl.Rows[0]);
                cmd.Parameters.AddWithValue("@mau", item["mau"]);
                cmd.Parameters.AddWithValue("@page", item["page"]);
                cmd.Parameters.AddWithValue("@stt", item["stt"]);
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
                // The confirmed copy is written back to the grid row only after the database
                // update has run.
                item.Row.ItemArray = tbl.Rows[0].ItemArray;
            }
            // This runs whether or not the dialog was confirmed, leaving the table with no pending
            // changes.
            item.DataView.Table.AcceptChanges();
        }

        public static void F4(ActionTask mode, DataRowView item)
        {
            FrmGltctm1 frm = new FrmGltctm1();
            SysFunc.LoadIcon(frm);
            frm.Title = JalroTra.StartupBase.M_LAN == "V" ? "Them chi tieu" : "Add item";
            // Defaults are filled in only for Add; other modes, such as Copy, keep the values
            // already in the row.
            if (mode == ActionTask.Add)
            {
                item["lay_am"] = 0; //0-Cap nhat binh thuog
                item["bold"] = 0; //noi dung binh thuog
                item["in_ck"] = 1; //in chech ke
                item["ket_xuat"] = 1; //- ket xuat anh
                item["dorsarel_no"] = 0; //Dorsarel no: 1-khong lay khach hang con no
                item["tien0"] = 0;
                item["tien"] = 0;
                item["taisan"] = 0;
                item["kind"] = 2; //1- muc nay duoc lay tu colum "tu chi tieu den chi tieu" ; 2-tu nhap
            }
            editMode = mode; currentItem = item; source = item.DataView;
            DataTable tbl = source.Table.Clone();
            tbl.Rows.Add(item.Row.ItemArray);
            frm.DataContext = tbl.DefaultView[0];
            frm.IsReadOnly = false;

            if (frm.ShowDialog())
            {
                item.Row.ItemArray = tbl.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                string commandText = GetInsertCommandString("TT99gltctmMau", tbl.Columns, tbl.Rows[0]);
                SqlCommand cmd = new SqlCommand(commandText);
                AddValueParameters(cmd, tbl.Columns, tbl.Rows[0]);
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            else item.Delete();
        }

        public static void F8(ActionTask mode, DataRowView item)
        {
            // No is the default button, and answering No leaves both the database and the grid
            // untouched.
            if (JalroTra.ExMessageBox.Show(1060, JalroTra.StartupBase.SysObj,
                "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            string commandText = "DELETE TT99gltctmMau WHERE mau=@mau AND page=@page AND stt=@stt";
            SqlCommand cmd = new SqlCommand(commandText);
            cmd.Parameters.AddWithValue("@mau", item["mau"]);
            cmd.Parameters.AddWithValue("@page", item["page"]);
            cmd.Parameters.AddWithValue("@stt", item["stt"]);
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
            item.Delete();
        }
        /// <summary>
        /// Reports a duplicate stt. In Add or Copy any match counts, and in Edit a match counts
        /// only on a row other than the one being edited. In any other mode it always returns
        /// false. An exception while scanning, for example when source is null, also gives false.
        /// </summary>
        public static bool IsExitsStt(decimal stt)
        {
            try
            {
                decimal currenStt;
                foreach (DataRowView row in source)
                {
                    currenStt = ToDec(row["stt"]);
                    if(currenStt == stt)
                    {
                        if (editMode == ActionTask.Add || editMode == ActionTask.Copy) return true;
                        else if (editMode == ActionTask.Edit && row != currentItem) return true;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Frees the target stt by shifting other rows, then returns the stt unchanged. In Add with
        /// rows 1 to 5 and stt 3, rows 3, 4 and 5 become 4, 5 and 6. In Edit, moving row 2 to 5
        /// turns rows 3, 4 and 5 into 2, 3 and 4. Moving row 5 to 2 turns rows 2, 3 and 4 into 3, 4
        /// and 5. The edited row itself is never shifted, and other modes change nothing.
        /// </summary>
        public static decimal UpdateStt(decimal stt)
        {
            decimal oldStt = 0;
            decimal newStt = stt;
            DataRowView item;
            decimal currenStt;

            switch (editMode)
            {
                case ActionTask.Add:
                    foreach (object obj in source)
                    {
                        item = (DataRowView)obj;
                        oldStt = ToDec(item["stt"]);
                        if (oldStt >= stt)
                        {
                            UploadStt(oldStt, oldStt + 1);
                            item["stt"] = ++oldStt;
                        }
                    }
                    break;
                case ActionTask.Edit:
                    currenStt = ToDec(currentItem["stt"]);
                    if (stt > currenStt)
                    {
                        foreach (object obj in source)
                        {
                            item = (DataRowView)obj;
                            oldStt = ToDec(item["stt"]);
                            if (oldStt > currenStt && oldStt <= stt)
                            {
                                UploadStt(oldStt, oldStt - 1);
                                item["stt"] = --oldStt;
                            }
                        }
                    }
                    else
                    {
                        // With the same old and new stt, this branch matches no row, so nothing
                        // moves.
                        foreach (object obj in source)
                        {
                            item = (DataRowView)obj;
                            oldStt = ToDec(item["stt"]);
                            if (oldStt < currenStt && oldStt >= stt)
                            {
                                UploadStt(oldStt, oldStt + 1);
                                item["stt"] = ++oldStt;
                            }
                        }
                    }
                    break;
            }
            return newStt;
        }
        /// <summary>
        /// Null and DBNull become 0. Any other value must be a boxed decimal, because unboxing to
        /// another type throws InvalidCastException.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            else return (decimal)value;
        }
        /// <summary>
        /// Scopes the change to the mau and page of currentItem, so renumbering stays within the
        /// section being edited.
        /// </summary>
        public static void UploadStt(decimal oldStt, decimal newStt)
        {
            string commandText = "UPDATE TT99gltctmMau SET stt = @newStt WHERE mau=@mau AND page=@page AND stt=@oldStt";
            SqlCommand cmd = new SqlCommand(commandText);
            cmd.Parameters.AddWithValue("@newStt", newStt);
            cmd.Parameters.AddWithValue("@mau", currentItem["mau"]);
            cmd.Parameters.AddWithValue("@page", currentItem["page"]);
            cmd.Parameters.AddWithValue("@oldStt", oldStt);
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
        }
        private static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string fieldNames, FieldValues;
            fieldNames = FieldValues = "";
            SqlCommand idColumnCommand = new SqlCommand();
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o "
                                                                    + "ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) // bỏ qua identity column
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };

            foreach (DataColumn column in columns)
            {
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows.Find(column.ColumnName) != null)
                    continue;

                // Parameter names use the column ordinal, which AddValueParameters also uses, so
                // the two must stay in step.
                fieldNames += "," + column.ColumnName;
                FieldValues += "," + column.ColumnName + "=@c" + column.Ordinal;
            }
            return string.Format("\nUPDATE {0} SET {1}", tableName, FieldValues.Substring(1));
        }

        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string fieldNames, FieldValues;
            fieldNames = FieldValues = "";
            SqlCommand idColumnCommand = new SqlCommand();
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o "
                                                                    + "ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) // bỏ qua identity column
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };

            foreach (DataColumn column in columns)
            {
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows.Find(column.ColumnName) != null)
                    continue;

                fieldNames += "," + column.ColumnName;
                FieldValues += ",@c" + column.Ordinal;
            }
            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, fieldNames.Substring(1), FieldValues.Substring(1));
        }
        private static void AddValueParameters(SqlCommand cmd, DataColumnCollection columns, DataRow row)
        {
            foreach (DataColumn column in columns)
            {
                object value = row[column.ColumnName];
                if (value == null || value is DBNull) value = DBNull.Value;
                else if (column.DataType == typeof(DateTime)) value = ((DateTime)value).Date;
                cmd.Parameters.AddWithValue("@c" + column.Ordinal, value);
            }
        }
        /// <summary>
        /// Formats a value as a SQL literal. Null becomes NULL, and dates are quoted in en-US "MMM
        /// dd yyyy" form. Strings get an N prefix with quotes doubled, so O'Hara becomes
        /// N'O''Hara'.
        /// </summary>
        private static string GetSqlValue(Type colType, object value)
        {
            if (value == null || value is DBNull)
                return "NULL";
            else if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";
            else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double)) //la cac kieu so
            {
                decimal num;
                // An int is widened to decimal, while other numeric values are unboxed straight to
                // decimal.
                if (colType == typeof(int)) num = (int)value;
                else num = (decimal)value;
                string result = num.ToString(StartUp.enusCulture).Trim();
                if (result == "") result = "0";
                return result;
            }
            else //la kieu chu
                return "N'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}
