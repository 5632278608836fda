/*
 * Static view, edit, add and delete actions for one row of the TT99gltctmMau template table, shown
 * in the FrmGltctm2 dialog. Each dialog action stores the row's view, the mode and the row in
 * static fields. IsExitsma_so later reads those fields to check codes for duplicates, so they
 * always describe the most recent call. The dialog edits a one-row copy of the table rather than
 * the row itself. Only when the dialog returns true are the values copied back and written to the
 * database with SQL text built by the two command-string helpers. Stored records are located by
 * mau, page and ma_so.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using JalroTra;
using Gltctm99.Dialogs;
  
namespace Gltctm99.Models
{
    public class Gltctm2
    {
        /// <summary>
        /// These three fields are shared by every caller; F2, F3 and F4 overwrite them, and
        /// IsExitsma_so reads them.
        /// </summary>
        public static DataView source = null;
        public static SmDefine.ActionTask editMode = SmDefine.ActionTask.View;
        public static DataRowView currentItem = null;

        /// <summary>
        /// F2: view
        /// </summary>
        public static void F2(SmDefine.ActionTask mode, DataRowView item)
        {
            FrmGltctm2 frmGltctm2 = new FrmGltctm2();
            SysFunc.LoadIcon(frmGltctm2);
            frmGltctm2.Title = StartupBase.M_LAN == "V" ? "Xem chi tieu" : "View item";

            source = item.DataView;
            editMode = mode;
            currentItem = item;

            // Clone copies only the schema; adding the row's values to it gives a detached copy,
            // so the dialog can change values without touching the original row until it is
            // confirmed.
            DataTable table = item.DataView.Table.Clone();
            table.Rows.Add(item.Row.ItemArray);
            frmGltctm2.DataContext = table.DefaultView[0];
            frmGltctm2.IsReadOnly = true;
            frmGltctm2.ShowDialog();
        }

        /// <summary>
        /// F3: edit
        /// </summary>
        public static void F3(SmDefine.ActionTask mode, DataRowView item)
        {
            FrmGltctm2 frmGltctm2 = new FrmGltctm2();
            SysFunc.LoadIcon(frmGltctm2);
            frmGltctm2.Title = StartupBase.M_LAN == "V" ? "Sua chi tieu" : "Edit item";

            source = item.DataView;
            editMode = mode;
            currentItem = item;

            DataTable table = item.DataView.Table.Clone();
            table.Rows.Add(item.Row.ItemArray);
            frmGltctm2.DataContext = table.DefaultView[0];
            frmGltctm2.IsReadOnly = false;
            if (frmGltctm2.ShowDialog() == true)
            {
                //update database table TT99gltctmMau where mau='38' and page ='2' and ma_so='6'
                string cmdText = GetUpdateCommandString("TT99gltctmMau", table.Columns, table.Rows[0]);
                // The SET list covers every non-identity column; the key values in the WHERE
                // clause come from item, which still holds the old values at this point.
                cmdText += " WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
                SqlCommand sqlCommand = new SqlCommand(cmdText);
                sqlCommand.Parameters.AddWithValue("@mau", item["mau"]);
                sqlCommand.Parameters.AddWithValue("@page", item["page"]);
                sqlCommand.Parameters.AddWithValue("@ma_so", item["ma_so"]);
                // The row is copied back only after the key parameters have been read, so a
                // changed ma_so still matches the stored record.
                StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
    
                //update object, chú ý không dùng item = table.DefaultView[0];
                item.Row.ItemArray = table.Rows[0].ItemArray;
            }
            // This runs whether or not the dialog was confirmed, and marks every row of the whole
            // table as unchanged.
            item.DataView.Table.AcceptChanges();
        }

        /// <summary>
        /// F4: new
        /// </summary>
        public static void F4(SmDefine.ActionTask mode, DataRowView item)
        {
            FrmGltctm2 frmGltctm2 = new FrmGltctm2();
            SysFunc.LoadIcon(frmGltctm2);
            frmGltctm2.Title = StartupBase.M_LAN == "V" ? "Them chi tieu" : "Add item";

            // Defaults are filled only in Add mode; other modes, such as Copy, keep the values
            // already in the row.
            if (mode == SmDefine.ActionTask.Add)
            {
                item["lay_am"] = 1;
                item["bold"] = 0;
                item["in_ck"] = 1;
                item["ket_xuat"] = 1;
                item["dorsarel_tru"] = 1;
                item["dorsarel_no"] = 0;
                item["tien0"] = 0;
                item["tien"] = 0;
                item["taisan"] = 1;
                item["kind"] = 1;
                item["no_co"] = 1;
                item["dau_cuoi"] = 1;
                item["giam_tru"] = 0;
                item["chi_tiet"] = 0;
                item["hien_chi_tiet"] = 0;
                item["chapter"] = 1;
                item["cach_sd"] = 1;
                item["tang_giam"] = 0; 
            }
            source = item.DataView;
            editMode = mode;
            currentItem = item;

            DataTable table = item.DataView.Table.Clone();
            table.Rows.Add(item.Row.ItemArray);

            frmGltctm2.DataContext = table.DefaultView[0];
            frmGltctm2.IsReadOnly = false;
            // On confirm, the row takes the dialog's values and an INSERT of every non-identity
            // column is sent; on cancel, the passed row is deleted from its view.
            if (frmGltctm2.ShowDialog() == true)
            {
                //update added row
                item.Row.ItemArray = table.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();

                //insert new record
                string cmdText = GetInsertCommandString("TT99gltctmMau", table.Columns, table.Rows[0]);
                // The INSERT text embeds the values as literals produced by GetSqlValue rather
                // than as parameters.
                StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(cmdText));
            }
            else
                item.Delete();   
        }

        /// <summary>
        /// F8: delete
        /// </summary>
        public static void F8(SmDefine.ActionTask mode, DataRowView item)
        {
            // Answering No cancels; otherwise the stored record is deleted by mau, page and ma_so
            // before the row is removed from the view.
            if (ExMessageBox.Show(1060, StartupBase.SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            string cmdText = "DELETE TT99gltctmMau WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
            SqlCommand sqlCommand = new SqlCommand(cmdText);
            sqlCommand.Parameters.AddWithValue("@mau", item["mau"]);
            sqlCommand.Parameters.AddWithValue("@page", item["page"]);
            sqlCommand.Parameters.AddWithValue("@ma_so", item["ma_so"]);
            StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            // DataRow deletion removes a row in the Added state outright and marks any other row
            // as Deleted.
            item.Delete();
        }

        /// <summary>
        /// Create a SqlCommand.CommandText string for updating a record
        /// </summary>
        /// <param name="tableName">table name to update</param>
        /// <param name="columns">columns to update (colType, colName)</param>
        /// <param name="row">row used to fill values</param>
        /// <returns>updating string for updating values without where</returns>
        /// <example>
        /// UPDATE tableName SET column1=value1, ..., columnN=valueN
        /// </example>
        private static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string colNames, values;
            colNames = values = "";

            #region Kiểm tra ID
            // Asks SQL Server for the identity columns of the table and makes their names the key
            // of the result, so Rows.Find can test each column name below.
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandText = "SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @tableName";
            sqlCommand.Parameters.AddWithValue("@tableName", tableName);
            DataSet dataSet = StartupBase.SysObj.ExcuteReader(sqlCommand);
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                dataSet.Tables[0].PrimaryKey = new DataColumn[] { dataSet.Tables[0].Columns[0] };
            #endregion

            foreach (DataColumn column in columns)
            {
                #region Bỏ qua nếu là ID
                // Identity columns are left out because SQL Server generates their values and
                // rejects explicit updates.
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Rows.Find(column.ColumnName) != null)
                    continue;
                #endregion

                colNames += "," + column.ColumnName;
                // Entries build up as ",tien=0,bold=1"; the leading comma is removed when the
                // statement is formatted.
                values += "," + column.ColumnName + "=" + GetSqlValue(column.DataType, row[column.ColumnName]);
            }

            return string.Format("\nUPDATE {0} SET {1}", tableName, values.Substring(1));
        }

        /// <summary>
        /// Create a SqlCommand.CommandText string for adding a new record
        /// </summary>
        /// <param name="tableName">table name to update</param>
        /// <param name="columns">columns to update (colType, colName)</param>
        /// <param name="row">row used to fill values</param>
        /// <returns>inserting string for adding the record</returns>
        /// <example>
        /// INSERT INTO tableName (column1,...,columnN) VALUES(value1,...,valueN)
        /// </example>
        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string colNames, values;
            colNames = values = "";

            #region Kiểm tra ID
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandText = "SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @tableName";
            sqlCommand.Parameters.AddWithValue("@tableName", tableName);
            DataSet dataSet = StartupBase.SysObj.ExcuteReader(sqlCommand);
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                dataSet.Tables[0].PrimaryKey = new DataColumn[] { dataSet.Tables[0].Columns[0] };
            #endregion

            foreach (DataColumn column in columns)
            {
                #region Bỏ qua nếu là ID
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Rows.Find(column.ColumnName) != null)
                    continue;
                #endregion

                colNames += "," + column.ColumnName;
                // Names and values are appended in the same pass, so the nth name always lines up
                // with the nth value.
                values += "," + GetSqlValue(column.DataType, row[column.ColumnName]);
            }

            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, colNames.Substring(1), values.Substring(1));
        }


        /// <summary>
        /// GetSqlValue
        /// </summary>
        private static string GetSqlValue(Type colType, object value)
        {
            // NULL is produced for null and DBNull. Dates are quoted in en-US "MMM dd yyyy" form,
            // and numbers are written unquoted with the en-US decimal point, so 1234.5 stays
            // 1234.5. Other values become N-quoted Unicode literals with single quotes doubled, so
            // a'b becomes N'a''b'.
            if (value == null || value is DBNull)
                return "NULL";
            else if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";
            else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                decimal v;
                // An int column's value is unboxed as int, while decimal and double values go
                // through Convert.ToDecimal.
                if (colType == typeof(int))
                    v = (decimal)(int)value;
                else
                    v = Convert.ToDecimal(value);
                string ret = v.ToString(StartUp.enusCulture).Trim();
                if (ret == "")
                    ret = "0";
                return ret;
            }
            else
                return "N'" + value.ToString().Replace("'", "''") + "'";
        }



        
        /// <summary>
        /// IsExitsma_so
        /// </summary>
        /// <param name="ma_so"></param>
        /// <returns></returns>
        public static bool IsExitsma_so(string ma_so)
        {
            try
            {
                // Compares each row's trimmed ma_so with the argument as given. In Add or Copy
                // mode any match counts; in Edit mode, matches on currentItem are ignored. View
                // mode never reports a match, and a null source or any error returns false.
                foreach (DataRowView item in source)
                {
                    if (item["ma_so"].ToString().Trim() == ma_so)
                    {
                        if (editMode == SmDefine.ActionTask.Add || editMode == SmDefine.ActionTask.Copy)
                            return true;
                        if (editMode == SmDefine.ActionTask.Edit && item != currentItem)
                            return true;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }       
    }
}
