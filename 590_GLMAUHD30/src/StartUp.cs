/*
 * Runs a list screen for one table. Run reads the user id and options, builds a browse frame, and
 * wires its function keys and toolbar buttons to handlers for view, edit, add, copy and delete.
 * Those handlers share static state: the pending action, the selected key and the window title.
 * Each of them returns at once while another action is pending. showWindow checks permission for
 * the pending action, opens the form, and reloads the grid from LastEditTable when the form
 * reports success. GetRow builds a parameterized select for the current key, and
 * Extend_oBrowse_Command opens the same form for callers outside the browse.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using LordeVik;
using SmReport;
using SysLib;
using Sql = JalroTra.Sql;

namespace GLMAUHD30
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// These static fields are shared by every handler and by the static GetRow, and they
        /// outlive a single call. A currActionTask left at anything but None blocks every guarded
        /// handler.
        /// </summary>
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;
        public static int M_User_Id;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;

        /// <summary>
        /// sqlTableName is used for queries and deletes, and sqlTableView for printing. SqlTableKey
        /// may list several key columns separated by ';', which GetRow pairs by position with
        /// currSqlTableKey.
        /// </summary>
        public static string sqlTableName = "dmmauhd30";
        public static string sqlTableView = "dmmauhd30";
        public static string SqlTableKey = "kh_mau_hd";
        public static string SqlTableObjectName = "ghi_chu";
        public static string TableName = "ký hiệu mẫu hóa đơn";
        /// <summary>
        /// None means idle. The handlers set it before opening a window, and Xoa and a denied
        /// permission set it back.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static DataTable LastEditTable = null;

        public StartUp()
        {
        }

        public override void Run()
        {
            try
            {
                // int.Parse throws on a non-numeric user id. That failure, or any other before
                // ShowDialog, is caught and logged below, and the browse is then not shown.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // CommandInfo supplies the caption ("bar") and, for printing, the report file
                // ("rep_file").
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, "dmmauhd30_0");
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = "GLMAUHD30_01";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

        private void ToolBar_Cm_In()
        {
            In();
        }

        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs an active record and an idle state, as do editing, copying and
            // deleting.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = "Xem thông tin " + TableName;
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = "Sửa thông tin " + TableName;
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            // Adding needs no selection. It carries the key of the active record when that record
            // is a data record, and an empty key otherwise.
            currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord
                ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim()
                : "";
            titleWindow = "Thêm thông tin " + TableName;
            showWindow();
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = "Thêm " + TableName;
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        private void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            // Hands the key change to SysFunc with the table, browse and key column. No action
            // state is set here.
            SysFunc.ChangeListID(SysObj, sqlTableName, oBrowse, SqlTableKey);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // Prints every row of sqlTableView, using the columns listed in the browse's
            // full_field setting. There is no check of the pending action.
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = Sql.ExcuteReader(cmd);
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            report.Preview(ds);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // The parameter name is built from SqlTableKey, so for this table the call is
                    // dbo.CheckDeleteListId @ma_dm, @kh_mau_hd, with both values passed as char.
                    SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    // A result above zero means the entry is not in use and may be deleted; zero
                    // or less refuses it. The cast requires the procedure to return an int.
                    int count = (int)Sql.ExcuteScalar(cmd);
                    if (count > 0)
                    {
                        if (ExMessageBox.Show(SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // The delete re-reads the row through GetRow. This works because
                            // currActionTask is Delete, not Add, so GetRow filters by the key.
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Reached after a delete, a refusal, a denied permission or a logged SqlException. The
            // screen returns to idle and the grid is refreshed.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        private void deleteRowByKey(string tableName)
        {
            // GetRow gives null if its query failed and an empty table if the key matches nothing.
            // In either case nothing is deleted.
            DataTable table = GetRow(tableName);
            if (table != null && table.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, table.Rows[0], SysObj);
        }

        /// <summary>
        /// Entry point for opening the dialog from a lookup. It clears LastEditTable on entry and
        /// returns it as the dialog left it.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // The mode is stored before the permission check so that showWindow and GetRow see it.
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    // Replaces the shared SysObj with the caller's, so later code reading
                    // StartupBase.SysObj uses it.
                    StartupBase.SysObj = SysObj;
                    currSqlTableKey = Current_Ma_kh.Trim();
                    switch (Mode)
                    {
                        case ActionTask.Add:
                        case ActionTask.Copy:
                            titleWindow = "Thêm " + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = "Sửa thông tin " + TableName;
                            break;
                        case ActionTask.View:
                            titleWindow = "Xem thông tin " + TableName;
                            break;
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
                ExMessageBox.Show(SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        private void showWindow()
        {
            // Permission is checked here because the browse handlers set the action without
            // checking it.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm form = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        form.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        form.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        form.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        form.EnableEditMode(true);
                        break;
                }
                form.ShowDialog();
                // A viewed record needs no reload. Otherwise the grid is refreshed at the first
                // row of LastEditTable, but only if the form set isOk, LastEditTable was filled
                // and a browse exists; oBrowse stays null until Run has executed.
                if (currActionTask == ActionTask.View) return;
                if (LastEditTable != null && oBrowse != null && form.isOk)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Resetting to None keeps the denied action from blocking later ones.
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable result = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                // For Add, the condition 1=0 returns no rows but the table's full column layout.
                if (currActionTask == ActionTask.Add)
                {
                    sql += "1=0";
                    cmd.CommandText = sql;
                    result = Sql.ExcuteReader(cmd).Tables[0];
                }
                else
                {
                    DataTable fields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // Keys are paired by position: key names "a;b" with values "1;2" give "where
                    // a=@a and b=@b". Each parameter's SqlDbType comes from that column's datatype
                    // in the field list.
                    string[] keyValues = currSqlTableKey.Split(new char[] { ';' });
                    string[] keyNames = SqlTableKey.Split(new char[] { ';' });
                    for (int i = 0; i < keyNames.Length; i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] fieldRows = fields.Select("name='" + keyNames[i] + "'");
                        sql = sql + " " + keyNames[i] + "=@" + keyNames[i];
                        cmd.Parameters.Add("@" + keyNames[i], ListFunc.GetSqlDBType(fieldRows[0]["datatype"].ToString())).Value = keyValues[i];
                    }
                }
                cmd.CommandText = sql;
                result = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here. The method then returns whatever result holds,
                // which is null if no query completed.
                ErrorLog.CatchMessage(ex);
            }
            return result;
        }
    }
}
