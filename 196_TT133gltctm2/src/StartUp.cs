using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using LorlaNor;
using SysLib;
using JalroTra;
using SmDefine;

namespace TT133gltctm2
{
    /// <summary>
    /// Entry points the template editor (Gltctm15Edit) calls by reflection with (SysObj, mode,
    /// row): F2 views, F3 edits, F4 adds, F8 deletes a line of TT133gltctmMau through the
    /// Qd15gltctm02F form, in the manner of the family's 302_TT133gltctmTSCDTTT and
    /// 103_TT200gltctm01 StartUp. IsExitsma_so reads the view, mode and row stored here.
    /// </summary>
    public class StartUp
    {
        private const string TableName = "TT133gltctmMau";
        public static string M_LAN = "V";
        public static SysObject SysObj { get; set; }
        public static DataView source = null;
        public static ActionTask editMode = ActionTask.None;
        public static DataRowView currentItem = null;

        /// <summary>
        /// True when another row of the view already holds this code (in Input and Add any row
        /// counts, in Edit every row but the one being edited).
        /// </summary>
        public static bool IsExitsma_so(string ma_so)
        {
            try
            {
                foreach (DataRowView drv in source)
                {
                    if (drv["ma_so"].ToString().Trim() == ma_so)
                    {
                        if (editMode == ActionTask.Input || editMode == ActionTask.Add) return true;
                        if (editMode == ActionTask.Edit && drv != currentItem) return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static Qd15gltctm02F NewForm(SysObject sysObj, ActionTask mode, DataRowView item, string title, string title2, out DataTable dt)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            Qd15gltctm02F f = new Qd15gltctm02F();
            SysFunc.LoadIcon(f);
            f.Title = M_LAN == "V" ? title : title2;
            f.Mode = mode;
            source = item.DataView;
            editMode = mode;
            currentItem = item;
            // The form edits a one-row copy, so cancelling leaves the grid row untouched.
            dt = item.DataView.Table.Clone();
            dt.Rows.Add(item.Row.ItemArray);
            f.DataContext = dt.DefaultView[0];
            return f;
        }

        public static void F2(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            DataTable dt;
            Qd15gltctm02F f = NewForm(sysObj, mode, item, "Xem chi tieu", "View item", out dt);
            f.IsReadOnly = true;
            f.ShowDialog();
        }

        public static void F3(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            DataTable dt;
            Qd15gltctm02F f = NewForm(sysObj, mode, item, "Sua chi tieu", "Edit item", out dt);
            f.IsReadOnly = false;
            if (f.ShowDialog())
            {
                // The WHERE uses the grid row's original keys, so a changed code updates the same line.
                string strSql = GetUpdateCommandString(dt.Columns) + " WHERE mau=@mau AND page=@page AND ma_so=@ma_so";
                Debug.WriteLine(strSql);
                SqlCommand cmd = new SqlCommand(strSql);
                AddValueParameters(cmd, dt.Columns, dt.Rows[0]);
                cmd.Parameters.AddWithValue("@mau", item["mau"]);
                cmd.Parameters.AddWithValue("@page", item["page"]);
                cmd.Parameters.AddWithValue("@ma_so", item["ma_so"]);
                sysObj.ExcuteNonQuery(cmd);
                item.Row.ItemArray = dt.Rows[0].ItemArray;
            }
            item.DataView.Table.AcceptChanges();
        }

        public static void F4(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            // Defaults apply only to Input (F4); a copy (Add) keeps the copied values.
            if (mode == ActionTask.Input)
            {
                item["lay_am"] = 0;
                item["bold"] = 0;
                item["in_ck"] = 1;
                item["ket_xuat"] = 1;
                item["kind"] = 1;
            }
            DataTable dt;
            Qd15gltctm02F f = NewForm(sysObj, mode, item, "Them chi tieu", "Add item", out dt);
            f.IsReadOnly = false;
            if (f.ShowDialog())
            {
                item.Row.ItemArray = dt.Rows[0].ItemArray;
                item.DataView.Table.AcceptChanges();
                string strSql = GetInsertCommandString(dt.Columns);
                Debug.WriteLine(strSql);
                SqlCommand cmd = new SqlCommand(strSql);
                AddValueParameters(cmd, dt.Columns, dt.Rows[0]);
                sysObj.ExcuteNonQuery(cmd);
            }
            else item.Delete();
        }

        public static void F8(SysObject sysObj, ActionTask mode, DataRowView item)
        {
            SysObj = sysObj;
            M_LAN = sysObj.GetOption("M_LAN").ToString();
            if (ExMessageBox.Show(1060, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No) return;
            SqlCommand cmd = new SqlCommand("DELETE " + TableName + " WHERE mau=@mau AND page=@page AND ma_so=@ma_so");
            cmd.Parameters.AddWithValue("@mau", item["mau"]);
            cmd.Parameters.AddWithValue("@page", item["page"]);
            cmd.Parameters.AddWithValue("@ma_so", item["ma_so"]);
            sysObj.ExcuteNonQuery(cmd);
            item.Delete();
        }

        /// <summary>
        /// The identity columns of the table, which are neither inserted nor updated.
        /// </summary>
        private static DataTable IdentityColumns()
        {
            SqlCommand cmd = new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @table");
            cmd.Parameters.AddWithValue("@table", TableName);
            DataSet ds = SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0) return null;
            ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };
            return ds.Tables[0];
        }

        private static string GetUpdateCommandString(DataColumnCollection columns)
        {
            DataTable ids = IdentityColumns();
            string colValues = "";
            foreach (DataColumn col in columns)
            {
                if (ids != null && ids.Rows.Find(col.ColumnName) != null) continue;
                colValues += ",[" + col.ColumnName + "]=@v" + col.Ordinal;
            }
            return string.Format("UPDATE {0} SET {1}", TableName, colValues.Substring(1));
        }

        private static string GetInsertCommandString(DataColumnCollection columns)
        {
            DataTable ids = IdentityColumns();
            string colNames = "", colValues = "";
            foreach (DataColumn col in columns)
            {
                if (ids != null && ids.Rows.Find(col.ColumnName) != null) continue;
                colNames += ",[" + col.ColumnName + "]";
                colValues += ",@v" + col.Ordinal;
            }
            return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName, colNames.Substring(1), colValues.Substring(1));
        }

        private static void AddValueParameters(SqlCommand command, DataColumnCollection columns, DataRow row)
        {
            foreach (DataColumn col in columns)
            {
                object value = row[col];
                if (value == null) value = DBNull.Value;
                command.Parameters.AddWithValue("@v" + col.Ordinal, value);
            }
        }
    }
}
