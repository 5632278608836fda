/*
 * Shows a browse grid over the dmbpht table and turns its toolbar buttons and grid keys (F2 view,
 * F3 edit, F4 add, Ctrl+F4 copy, F8 delete) into actions. Each action handler starts only when
 * currActionTask is None, stores the task, the active row's key and a window title in shared
 * static fields, and then calls showWindow, which checks permission and opens newForm. GetRow and
 * Getbphtct read those same static fields to decide whether to load an existing record or return
 * an empty table. Delete goes through a usage check and a confirmation, then removes the record
 * from dmbpht and its rows from dmbppx. Extend_oBrowse_Command lets an outside caller open the
 * same dialog for a given key and get back LastEditTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

using JalroTra;

using Infragistics.Windows.DataPresenter;

using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using LordeVik;
using SysLib;
using SmDefine;
using SmErrorLib;


namespace SMBPHT
{
    /// <summary>
    /// Entry point run by the host through StartupBase, which supplies SysObj, Menu_Id and M_LAN.
    /// </summary>
    public class StartUp : StartupBase
    {
        //Biến mapping với bảng cần thao tác
        public static string sqlTableName = "dmbpht";
        public static string sqlTableView = "v_dmbpht";
        /// <summary>
        /// May hold several column names joined by ';'; GetRow splits it and pairs each name with
        /// the matching ';'-separated part of currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_bpht";
        public static string SqlTableObjectName = "ten_bpht";

        /// <summary>
        /// Acts as a busy flag: every toolbar and key handler does nothing unless this is None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Set to null before a lookup-driven dialog opens; showWindow reloads the grid from its
        /// first row, and Extend_oBrowse_Command returns it.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static DataRow CommandInfo;
        public static string TableName;

        // Biến giao diện
        public static FrameBrowse oBrowse;

        public override void Run()
        {
            Namespace = "SMBPHT";
        
            try
            {

                // M_LAN "V" selects the Vietnamese label; any other value gives the English one,
                // and this label is built into every dialog title and message.
                TableName = M_LAN.Equals("V") ? "bộ phận hạch toán" : "GL department";

                // The menu's command row supplies the browse title, taken from column "bar" in
                // Vietnamese or "bar2" otherwise.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, "dmbpht0");
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? (CommandInfo["bar"].ToString()) : (CommandInfo["bar2"].ToString()));


                // Each action is wired twice, to a toolbar button and to a grid key, and both
                // routes end in the same handler.
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                /////
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                /////
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                /////
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                /////
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);

                oBrowse.frmBrw.LanguageID = "SMBPHT_1";

                // Blocks until the browse window closes; every handler below runs while this
                // dialog is open.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region ToolBar

        private void ToolBar_Cm_Copy()
        {
            copy();
        }
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            copy();
        }
        /// <summary>
        /// Same steps as Them except for the task stored, so the dialog can tell a copy from a
        /// plain add.
        /// </summary>
        private void copy()
        {
            if (currActionTask == ActionTask.None)
            {

                currActionTask = ActionTask.Copy;

                // Group or summary rows give no key, so an empty key is stored and the dialog
                // opens without a source record.
                if ((oBrowse.ActiveRecord != null) && (oBrowse.ActiveRecord.RecordType == RecordType.DataRecord))
                    currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                else currSqlTableKey = "";

                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName;

                showWindow();

            }
        }
        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void ToolBar_Cm_Xem()
        {
            // Same steps as oBrowse_F2; only an active record is required, not a data record.
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ";

                showWindow();
            }
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ";

                showWindow();
            }
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        private void Sua()
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ";

                showWindow();
            }
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        private void Them()
        {
            if (currActionTask == ActionTask.None)
            {
                currActionTask = ActionTask.Add;

                if ((oBrowse.ActiveRecord != null) && (oBrowse.ActiveRecord.RecordType == RecordType.DataRecord))
                    currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                else currSqlTableKey = "";

                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName;

                showWindow();

            }
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            SqlCommand SqlCmd;
            int SqlCount;

            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                // The key kept here is what GetRow later uses to find the row to delete.
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

                { currActionTask = ActionTask.Delete; }

                // Permission is checked for the Delete task before any database work.
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        // The procedure receives the table name, the key value and "dmbppx" as
                        // @notvalue, and returns a count read as an int.
                        SqlCmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey + ", @notvalue");
                        SqlCmd.Parameters.Add("@ma_dm", System.Data.SqlDbType.VarChar).Value = sqlTableName;
                        SqlCmd.Parameters.Add("@" + SqlTableKey, System.Data.SqlDbType.VarChar).Value = currSqlTableKey;
                        SqlCmd.Parameters.Add("@notvalue", System.Data.SqlDbType.VarChar).Value = "dmbppx";

                        SqlCount = (int)SysObj.ExcuteScalar(SqlCmd);
                        // A count of zero or less lets the delete go ahead after a Yes/No prompt
                        // whose default is No; a positive count blocks it.
                        if (SqlCount <= 0)
                        {
                            if (ExMessageBox.Show(75, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                // currActionTask is Delete here, not Add, so GetRow filters by the
                                // stored key instead of returning an empty table.
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(80, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                    
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(85, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                { currActionTask = ActionTask.None; }

                // Reloads the grid whether or not a row was removed.
                oBrowse.frmBrw.ReloadData();
            }

        }

        /// <summary>
        /// Deletes nothing when GetRow returns null or no rows.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable tbInRow = GetRow(tableName);
            if (tbInRow != null && tbInRow.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, tbInRow.Rows[0], SysObj);
                // Removes the linked dmbppx rows, matched on ma_bpht with the same header row.
                ListFunc.deleteRowInDatabaseByKey("dmbppx", "ma_bpht", tbInRow.Rows[0], SysObj);//xoa bo phan thanh dorsarel tru
            }
        }



        /// <summary>
        /// Unlike the toolbar handlers, this sets the task from Mode without checking that none is
        /// running.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    // The caller's SysObj replaces the shared one, so GetRow and Getbphtct query
                    // through it afterwards.
                    StartupBase.SysObj = SysObj;
                    currSqlTableKey = Current_Ma_kh.Trim();

                    switch (Mode)
                    {
                        case ActionTask.Add:
                        // Add and Copy share a title; for other modes, such as Delete, the title
                        // stays as set before.
                        case ActionTask.Copy: titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName; break;
                        case ActionTask.Edit: titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information "; break;
                        case ActionTask.View: titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information "; break;

                    }

                    showWindow();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(90, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        #endregion

        /// <summary>
        /// Permission is checked again here, so both the toolbar route and the lookup route go
        /// through this check.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm oform = new newForm();
                switch (currActionTask)
                {
                    // Only View opens the form read-only; Edit, Copy and Add make it editable.
                    case ActionTask.View: oform.EnableEditMode(false); break;
                    case ActionTask.Edit: oform.EnableEditMode(true); break;
                    case ActionTask.Copy: oform.EnableEditMode(true); break;
                    case ActionTask.Add: oform.EnableEditMode(true); break;
                }

                oform.ShowDialog();

                // A view never changes data, so the grid is not reloaded.
                if (currActionTask == ActionTask.View) return;
                // oBrowse is null when the dialog was opened only through Extend_oBrowse_Command,
                // so the reload is skipped then.
                if (!((newForm)oform).IsCancel && LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(95, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }




        #region Xu ly lay du lieu
        /// <summary>
        /// The parameter hides the static field of the same name, so callers choose the table to
        /// read.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tbEdit = null;
            SqlCommand SqlCmd = new SqlCommand();

            try
            {
                string sqlStr = "select * from " + sqlTableName + " where ";

                // "1=0" returns no rows but keeps the table's columns, giving an empty record for
                // Add.
                if (currActionTask == ActionTask.Add)
                {
                    sqlStr += "1=0";
                }
                else
                {
                    DataTable tbInfo = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    // Example: SqlTableKey "ma_bpht" and key "BP01" give "select * from dmbpht
                    // where ma_bpht=@ma_bpht" with @ma_bpht = "BP01".
                    string[] keys = currSqlTableKey.Split(';');
                    string[] sqlKeys = SqlTableKey.Split(';');
                    for (int i = 0; i < sqlKeys.Count(); i++)
                    {


                        if (i > 0) sqlStr += " and";
                        // The column's SQL type comes from the table's field list, so each
                        // parameter matches its column type.
                        DataRow[] drInfo = tbInfo.Select("name='" + sqlKeys[i] + "'");

                        sqlStr += " " + sqlKeys[i] + "=@" + sqlKeys[i];
                        SqlCmd.Parameters.Add("@" + sqlKeys[i], ListFunc.GetSqlDBType(drInfo[0]["datatype"].ToString())).Value = keys[i];
                    }
                }

                SqlCmd.CommandText = sqlStr;

                DataSet ds = StartupBase.SysObj.ExcuteReader(SqlCmd);

                tbEdit = ds.Tables[0];
                // Trailing spaces are removed from the key only when exactly one row is found.
                if (tbEdit.Rows.Count == 1) tbEdit.Rows[0][SqlTableKey] = tbEdit.Rows[0][SqlTableKey].ToString().Trim();

            }
            catch (SqlException ex)
            {
                // On SqlException the method returns null, so callers must check for it.
                ErrorLog.CatchMessage(ex);
            }

            return tbEdit;
        }
        /// <summary>
        /// Loads the dmbppx rows for one ma_bpht; for Add it returns an empty table with the dmbppx
        /// columns.
        /// </summary>
        public static DataTable Getbphtct(string ma_bp)
        {
            DataTable tbEdit = null;
            SqlCommand SqlCmd = new SqlCommand();

            try
            {
                string sqlStr = "select * from dmbppx where ";

                if (currActionTask == ActionTask.Add)
                {
                    sqlStr += "1=0";
                }
                else
                {
                    sqlStr = sqlStr + "ma_bpht = @ma_bpht";
                    // A null code becomes an empty string, so the query runs and returns no rows
                    // instead of failing.
                    SqlCmd.Parameters.Add("@ma_bpht", System.Data.SqlDbType.VarChar).Value = ma_bp ?? "";

                }

                SqlCmd.CommandText = sqlStr;

                DataSet ds = StartupBase.SysObj.ExcuteReader(SqlCmd);

                tbEdit = ds.Tables[0];

            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return tbEdit;
        }

        #endregion
    }
}
