/*
 * Entry points that open the item form to view, edit or add a row of TT133gltctmMau, or delete
 * one, and write the result through SysObject. Each entry point first stores the connection
 * object, language, source view, mode and current row in static fields, and the form's save check
 * reads them back. The form edits a one-row copy of the row. Only when the dialog is confirmed is
 * the copy written back and an UPDATE or INSERT built from every non-identity column. Deletion
 * asks for confirmation and removes the row by mau, page and ma_so.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Globalization;
using LorlaNor;
using SysLib;
using JalroTra;

namespace TT133gltctmTSCDTTT
{
    public class StartUp
    {
        public static string M_LAN = "V";
        public static SysObject SysObj { get; set; }
        public static CultureInfo enusCulture;
        public static DataView source = null;
        public static SmDefine.ActionTask editMode = 0;
        public static DataRowView currentItem = null;
        /// <summary>
        /// Builds an en-US culture with '.' as the decimal separator and ',' as the group
        /// separator, which GetSqlValue uses so literals do not depend on the user's locale; any
        /// failure here is swallowed.
        /// </summary>
        static StartUp()
        {
            try
            {
                enusCulture = new CultureInfo("en-US");
                enusCulture.NumberFormat.NumberDecimalSeparator = ".";
                enusCulture.NumberFormat.NumberGroupSeparator = ",";
                enusCulture.DateTimeFormat.DateSeparator = "-";
            }
            catch (Exception ex) { }
        }

         /// <summary>
         /// Returns true if the code is already in the source view. In Edit with rows A ("01") and
         /// B ("02"), changing A to "02" finds B and returns true, while keeping "01" matches only
         /// A, which is currentItem, so it returns false. The stored code is trimmed but the
         /// argument is not, so the caller trims it. Any exception, such as a null source, yields
         /// false.
         /// </summary>
         public static bool IsExitsma_so(string ma_so)
        {
            try
            {
                foreach (DataRowView drv in source)
	            {
                    if (drv["ma_so"].ToString().Trim() == ma_so)
                    {
                        // In Input and Add the row passed in is in the same view, so a match on
                        // that row's own code also counts.
                        if (editMode == SmDefine.ActionTask.Input || editMode == SmDefine.ActionTask.Add) return true;
                        if (editMode == SmDefine.ActionTask.Edit)
                            if ((DataRowView)drv != currentItem) return true;
                    }
                } 
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        /// <summary>
        /// View only: edits in the form touch the copy alone and are discarded, and nothing is
        /// saved.
        /// </summary>
        public static void F2(SysObject sysObj, SmDefine.ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm04F f = new Qd15gltctm04F();
            SysFunc.LoadIcon(f);
            f.Title = M_LAN == "V" ? "Xem chi tieu" : "View item";

            source = item.DataView;
            editMode = mode;
            currentItem = item;

            // Clone copies only the schema. Adding the row's ItemArray gives a one-row table whose
            // view row becomes the form's DataContext, so edits stay off the source row until they
            // are copied back.
            DataTable dt = item.DataView.Table.Clone();
            dt.Rows.Add(item.Row.ItemArray);
            f.DataContext = dt.DefaultView[0];

            f.IsReadOnly = true;
            f.ShowDialog();

        }
        public static void F3(SysObject sysObj, SmDefine.ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm04F f = new Qd15gltctm04F();
            SysFunc.LoadIcon(f);
            f.Title = M_LAN == "V" ? "Sua chi tieu" : "Edit item";

            source = item.DataView;
            editMode = mode;
            currentItem = item;

            DataTable dt = item.DataView.Table.Clone();
            dt.Rows.Add(item.Row.ItemArray);
            f.DataContext = dt.DefaultView[0];

            f.IsReadOnly = false;
            if (f.ShowDialog())
            {
                string strSql = GetUpdateCommandString("TT133gltctmMau", dt.Columns, dt.Rows[0]);
                // The key parameters come from item, which still holds its old values, so the
                // record is found even if ma_so was changed in the copy.
                strSql = strSql + " WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
                Debug.WriteLine(strSql);
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.Parameters.AddWithValue("@mau", item["mau"]);
                cmd.Parameters.AddWithValue("@page", item["page"]);
                cmd.Parameters.AddWithValue("@ma_so", item["ma_so"]);
                sysObj.ExcuteNonQuery(cmd);
                // The copy is written back into the source row only after the UPDATE has been
                // sent.
                item.Row.ItemArray = dt.Rows[0].ItemArray;
            }
            // AcceptChanges runs whether or not the dialog was confirmed.
            item.DataView.Table.AcceptChanges();
        }
        public static void F4(SysObject sysObj, SmDefine.ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm04F f = new Qd15gltctm04F();
            SysFunc.LoadIcon(f);
            f.Title = M_LAN == "V" ? "Them chi tieu" : "Add item";

            // Defaults apply only to Input (F4); a copy (Add) keeps the copied values. kind 1
            // opens the form in account mode.
            if (mode == SmDefine.ActionTask.Input)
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

            DataTable dt = item.DataView.Table.Clone();
            dt.Rows.Add(item.Row.ItemArray);
            f.DataContext = dt.DefaultView[0];

            f.IsReadOnly = false;
            if (f.ShowDialog())
            {
                // Here the copy is written back and accepted before the INSERT is sent, the
                // reverse of F3's order.
                item.Row.ItemArray = dt.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                string strSql = GetInsertCommandString("TT133gltctmMau", dt.Columns, dt.Rows[0]);
                Debug.WriteLine(strSql);
                sysObj.ExcuteNonQuery(new SqlCommand(strSql));
            }
            else item.Delete();
        }
        public static void F8(SysObject sysObj, SmDefine.ActionTask mode, DataRowView item)
        {
            SysObj =sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            // Returns unless the user answers Yes; No is the default button.
            if (ExMessageBox.Show(1060, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No) return;
            string strSql = "DELETE TT133gltctmMau WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
            Debug.WriteLine(strSql);
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.AddWithValue("@mau", item["mau"]);
            cmd.Parameters.AddWithValue("@page", item["page"]);
            cmd.Parameters.AddWithValue("@ma_so", item["ma_so"]);
            sysObj.ExcuteNonQuery(cmd);
            // The local row is deleted after the DELETE is sent, with no AcceptChanges here.
            item.Delete();
        }

        /// <summary>
        /// Builds "UPDATE table SET col=value,..." from every column of the copy except identity
        /// columns. Identity columns are found by querying sys.identity_columns, and that result is
        /// keyed by name so Rows.Find can test each column. For example, a decimal bold of 1 adds
        /// "bold=1", and a string ma_so of A'1 adds "ma_so=N'A''1'". The caller appends the WHERE
        /// clause.
        /// </summary>
        private static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string strColumns = "", strValues = "";
            //Get identity columns
            SqlCommand cmd = new SqlCommand();
            DataSet ds = SysObj.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };
            foreach (DataColumn column in columns)
            {
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows.Find(column.ColumnName) != null) continue;
                strColumns = strColumns + "," + column.ColumnName;
                strValues = strValues + "," + column.ColumnName + "=" + GetSqlValue(column.DataType, row[column.ColumnName]);
            }
            return string.Format("\nUPDATE {0} SET {1}", tableName, strValues.Substring(1));
        }

        /// <summary>
        /// Skips identity columns the same way as the update builder, but builds matching column
        /// and value lists, so identity columns are left for the database to fill.
        /// </summary>
        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string strColumns = "", strValues = "";
            //Get identity columns
            SqlCommand cmd = new SqlCommand();
            DataSet ds = SysObj.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };
            foreach (DataColumn column in columns)
            {
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows.Find(column.ColumnName) != null) continue;
                strColumns = strColumns + "," + column.ColumnName;
                strValues = strValues + "," + GetSqlValue(column.DataType, row[column.ColumnName]);
            }				
            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, strColumns.Substring(1), strValues.Substring(1));
        }

        /// <summary>
        /// Null and DBNull become NULL, and dates become quoted "MMM dd yyyy" text in en-US. Int
        /// values are cast and other numeric values go through Convert.ToDecimal, then print
        /// without grouping, so 1234.5 becomes 1234.5. Anything else becomes an N'...' literal with
        /// single quotes doubled.
        /// </summary>
        private static string GetSqlValue(Type colType, object value)
        {
            if (value == null || value is DBNull)
                return "NULL";
            if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";
            if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                decimal result;
                if (colType == typeof(int)) result = (int)value;
                else result = Convert.ToDecimal(value);

                string val = result.ToString(StartUp.enusCulture).Trim();
                if (val == "") val = "0";
                return val;
            }
            else return "N'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}
