/*
 * Runs the asset-type list screen: a browse grid over the table dmplts whose keys and toolbar
 * buttons open view, add, copy and edit dialogs, delete rows and print a report. The current mode,
 * the selected key and the window caption live in static fields that every action shares. Each
 * grid or toolbar action sets these fields and then calls showWindow, which checks permission and
 * opens newForm. GetRow builds its query from the same fields. External callers use
 * Extend_oBrowse_Command, which gets back whatever LastEditTable holds once the dialog closes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

using SmDefine;
using DalnoLio;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;
using Sql = DalnoLio.Sql;
using SmErrorLib;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using SmReport4;
using SysLib;

namespace FAPLTS
{
    /// <summary>
    /// Builds on StartupBase, which supplies SysObj (set explicitly in Extend_oBrowse_Command),
    /// along with Menu_Id and IsVie used throughout.
    /// </summary>
    public class StartUp : StartupBase
    {

        /// <summary>
        /// Base table name, used by the browse, the delete check, deleteRowByKey and GetRow.
        /// </summary>
        public static string sqlTableName = "dmplts";

        /// <summary>
        /// View the print query reads from, instead of the base table.
        /// </summary>
        public static string sqlTableView = "v_dmplts";

        /// <summary>
        /// Key column name. GetRow splits it on ';', so a compound key is written as "col1;col2"
        /// and paired by position with the values in currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_loai";

        public static string SqlTableObjectName = "ten_loai";

        /// <summary>
        /// The zero value means idle. View, edit, add, copy and delete start only while it is zero.
        /// </summary>
        public static ActionTask currActionTask = 0;

        /// <summary>
        /// Key of the record being acted on. For compound keys, the values are joined with ';' in
        /// the same order as SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = string.Empty;

        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Cleared by Extend_oBrowse_Command before the dialog opens. showWindow reloads the grid
        /// on its first row when it is non-null.
        /// </summary>
        public static DataTable LastEditTable = null;

        /// <summary>
        /// Menu command row. Its "bar"/"bar2" column supplies the browse title and "rep_file" the
        /// report file.
        /// </summary>
        public static DataRow CommandInfo;

        public static string TableName;

        /// <summary>
        /// Static so that the static GetRow and every handler reach the same browse.
        /// </summary>
        public static FrameBrowse oBrowse;

        /// <summary>
        /// Builds and shows the browse as a modal window. Any exception during setup or display is
        /// logged rather than rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "FAPLTS";

            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                oBrowse = new FrameBrowse(SysObj, sqlTableName);

                // Vietnamese sessions take the title from "bar", all others from "bar2".
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[(IsVie) ? "bar" : "bar2"].ToString());

                TableName = (IsVie) ? "loại tài sản" : "assets type";

                // Key map: F2 view, F3 edit, F4 add, Ctrl+F4 copy, F7 print, F8 delete.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                // Toolbar buttons route to the same private methods as the keys, so both paths
                // behave identically.
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(this.ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(this.ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(this.ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(this.ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(this.ToolBar_Cm_Copy);

                oBrowse.frmBrw.LanguageID = "FAPLTS_1";

                // Blocks until the browse is closed.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void ToolBar_Cm_In()
        {
            In();
        }

        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        void ToolBar_Cm_Moi()
        {
            Them();
        }

        /// <summary>
        /// Opens the selected row read-only, but only while no other action is in progress.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = (IsVie) ? "Xem thông tin " + TableName : "View " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edits the selected row. Requires an idle state and a selected record.
        /// </summary>
        private void Sua()
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = (IsVie) ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add needs no selected row. The current key, or an empty string, is passed on, but GetRow
        /// ignores the key in Add mode.
        /// </summary>
        private void Them()
        {
            if (currActionTask == 0)
            {
                currActionTask = ActionTask.Add;
                currSqlTableKey = oBrowse.ActiveRecord != null
                                      ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim()
                                      : string.Empty;
                titleWindow = ((IsVie) ? "Thêm " : "Add new ") + TableName;
                showWindow();
            }
        }

        /// <summary>
        /// Uses the same caption as Add, but in Copy mode GetRow loads the source row by the
        /// selected key instead of returning an empty table.
        /// </summary>
        private void Copy()
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = ((IsVie) ? "Thêm " : "Add new ") + TableName;
                showWindow();
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Prints the whole list without checking or changing currActionTask. The selected columns
        /// come from the browse's "full_field" setting.
        /// </summary>
        private void In()
        {
            var cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet _DataSet = Sql.ExcuteReader(cmd);
            var rep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // The grid's full data and the query result go to SysFunc.DSCopyWithFilter for table
            // index 0 before the report previews that data set.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref _DataSet, 0);
            rep.Preview(_DataSet);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Deletion runs in this order: permission check, then a server-side usage check, then user
        /// confirmation, then the delete itself.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                // Delete mode is set before the permission check because CheckPermission reads the
                // current task, and before deleteRowByKey so that GetRow takes its key-lookup
                // branch.
                currActionTask = ActionTask.Delete;
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        // The second parameter is named after the key column, for example
                        // "@ma_loai".
                        var cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                        int result = (int)Sql.ExcuteScalar(cmd);
                        // A positive result allows deletion. Otherwise the row is reported as
                        // already used and is kept.
                        if (result > 0)
                        {
                            // The confirmation dialog defaults to No.
                            if (ExMessageBox.Show(840, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                  MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(845, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(850, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // Whatever the outcome, the state returns to idle and the grid reloads.
                currActionTask = 0;
                oBrowse.frmBrw.ReloadData();
            }
        }

        /// <summary>
        /// Re-reads the row through GetRow and deletes it only if it still exists. A missing row or
        /// a query error deletes nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            var tb = GetRow(tableName);
            if (tb != null && tb.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, tb.Rows[0], SysObj);
        }

        /// <summary>
        /// Lets code outside the browse open the dialog in a given mode for key Current_Ma_kh. It
        /// does not require the idle state that the grid actions check. It returns LastEditTable,
        /// which stays null when permission is denied or showWindow throws. Modes other than the
        /// four handled open nothing.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditTable = null;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // Replaces the shared StartupBase.SysObj with the caller's, so the
                            // later permission checks and GetRow use it.
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = ((IsVie) ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            // A failure returns the mode to None so that the shared state is not
                            // left mid-action.
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = ((IsVie) ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = (IsVie) ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                currSqlTableKey = Current_Ma_kh;
                                titleWindow = (IsVie) ? "Xem thông tin " + TableName : "View " + TableName + " information";
                                showWindow();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(855, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

            return LastEditTable;
        }

        /// <summary>
        /// Checks permission again for the current mode. View opens the form read-only. Edit, Copy
        /// and Add open it editable.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                var myForm = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        {
                            myForm.EnableEditMode(false);
                        }
                        break;
                    case ActionTask.Edit:
                        {
                            myForm.EnableEditMode(true);
                        }
                        break;
                    case ActionTask.Copy:
                        {
                            myForm.EnableEditMode(true);
                        }
                        break;
                    case ActionTask.Add:
                        {
                            myForm.EnableEditMode(true);
                        }
                        break;
                }

                myForm.ShowDialog();
                // After a view, no reload is needed.
                if (currActionTask == ActionTask.View) return;
                // The grid is reloaded on the saved row only when the dialog was not cancelled, a
                // result table exists and a browse has been opened by Run.
                if (!myForm.IsCancel && LastEditTable != null && oBrowse != null)
                {
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                }
            }
            else
            {
                ExMessageBox.Show(860, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Returns the record for the current key, or an empty table with the table's columns in
        /// Add mode. Returns null if the query raises a SqlException.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tb = null;
            var cmd = new SqlCommand();
            try
            {
                string sqlQuery = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    // The always-false "1=0" returns no rows but still carries the column layout,
                    // which serves as the template for a new record.
                    sqlQuery = sqlQuery + "1=0";
                    cmd.CommandText = sqlQuery;
                    tb = Sql.ExcuteReader(cmd).Tables[0];
                }
                else
                {
                    var myTable = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // Key values are paired with key columns by index. For example, SqlTableKey
                    // "ma_loai" and currSqlTableKey "TS01" produce "where ma_loai=@ma_loai" with
                    // @ma_loai set to "TS01".
                    var arKey = currSqlTableKey.Split(';');

                    var arrCondition = SqlTableKey.Split(';');
                    for (int i = 0; i < arrCondition.Count(); i++)
                    {
                        // From the second key column onward, conditions are joined with "and".
                        if (i > 0) sqlQuery = sqlQuery + " and";
                        // Finds the column in the table's field list so the parameter gets the
                        // SqlDbType that matches its "datatype".
                        var dr = myTable.Select("name='" + arrCondition[i] + "'");
                        sqlQuery = sqlQuery + " " + arrCondition[i] + "=@" + arrCondition[i];
                        cmd.Parameters.Add("@" + arrCondition[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = arKey[i];
                    }

                    cmd.CommandText = sqlQuery;
                    tb = Sql.ExcuteReader(cmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return tb;
        }
    }
}
