/*
 * Runs one list screen for the dmnhthue table. Run opens a FrameBrowse grid over it, and its key
 * and toolbar handlers set the shared static currActionTask, currSqlTableKey and titleWindow
 * before showWindow opens newForm as a modal dialog. Each entry point goes ahead only while
 * currActionTask is None, so one action runs at a time. newForm and GetRow read the same static
 * fields, so these must be set before showWindow is called. After the dialog closes, LastEditRow
 * drives the grid reload, and Extend_oBrowse_Command runs the same Add, Edit and View flow without
 * the grid and returns that row's table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmDefine;
using SmReport;
using System.Windows;
using LordeVik;
using LorlaNor.SM.FrameBrowse;

namespace ARNHTHUE
{
    public class StartUp : StartupBase
    {

        /// <summary>
        /// Created by Run; it stays null when only Extend_oBrowse_Command is used, which is why
        /// showWindow checks it before reloading.
        /// </summary>
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        /// <summary>
        /// Command settings row for Menu_Id; it supplies the window title (bar or bar2) and the
        /// report layout (rep_file).
        /// </summary>
        public static DataRow CommandInfo;
        public override void Run()
        {
            try
            {
                Namespace = "ARNHTHUE";

                // M_LAN decides the language of every title and message; any value other than "V"
                // gives English titles and replaces TableName with "tax rate".
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                if (!StartUp.M_LAN.Equals("V")) StartUp.TableName = "tax rate";
                
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(StartupBase.SysObj, sqlTableName);
                // Cat_Dau is applied to the title taken from bar when M_LAN is "V", else from
                // bar2.
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);

                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);

                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.LanguageID = Namespace + "_1";
                // ShowDialog blocks until the browse window closes; an exception thrown during
                // this setup is logged by ErrorLog and not rethrown.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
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



        //F2 - Xem
        private void oBrowse_F2(object sender, EventArgs e)
        {

            // The guard stops a second action from starting while a dialog is open, and it needs a
            // selected row because the key is read from that row's SqlTableKey cell.
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = StartUp.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                showWindow();

            }


        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            // Same guard and key capture as View, but with the Edit task, so showWindow makes the
            // form editable.
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = StartUp.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                showWindow();

            }
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            // Needs no selected row, because GetRow returns only the column shape when the task is
            // Add.
            if (currActionTask == ActionTask.None)
            {
                currActionTask = ActionTask.Add;
                titleWindow = StartUp.M_LAN.Equals("V") ? "Thêm thông tin " + TableName : "Add " + TableName;
                showWindow();
            }
        }

        private void Copy()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                // Copy keeps the selected key so GetRow loads that row's values, but it uses the
                // Add title; newForm then inserts those values as a new row.
                currActionTask = ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = StartUp.M_LAN.Equals("V") ? "Thêm thông tin " + TableName : "Add " + TableName;
                showWindow();
            }
        }


        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // The report data is the browse's full_field list run against the view sqlTableView
            // with no filter, so every row of the view is previewed with the rep_file layout.
            SqlCommand sCmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet dtsReport = StartupBase.SysObj.ExcuteReader(sCmd);
            ReportManager CrReport = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            CrReport.Preview(dtsReport);


        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                // Delete is used both for the permission check and so that GetRow, reached through
                // deleteRowByKey, filters by this key and does not return the empty Add shape.
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                currActionTask = ActionTask.Delete;

                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        // dbo.CheckDeleteListId receives the table name and the key value. A
                        // result above 0 allows deletion after a Yes answer; 0 or less shows
                        // message 2440 and deletes nothing.
                        SqlCommand sCmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                        sCmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sCmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;

                        int ret = (int)StartupBase.SysObj.ExcuteScalar(sCmd);
                        if (ret > 0)
                        {
                            if (ExMessageBox.Show(2435, StartupBase.SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(StartUp.sqlTableName);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(2440, StartupBase.SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(2445, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // The reset and the reload run on every path: deleted, refused, or answered No.
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }


        private void deleteRowByKey(string tableName)
        {

            // Re-reads the full stored row by key so ListFunc gets its values; if GetRow failed
            // (null) or found nothing, nothing is deleted.
            DataTable oldRow = GetRow(tableName);
            if (oldRow != null && oldRow.Rows.Count > 0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, oldRow.Rows[0], StartupBase.SysObj);

        }
        #region RemoteProc
        /// <summary>
        /// Runs Add, Edit or View for a caller that passes its own SysObj and key, and replaces the
        /// static SysObj and M_LAN used by every later step. Other modes open no window. It returns
        /// the table of LastEditRow, which newForm sets on save and clears on View, Cancel and
        /// Escape, or null when that row is null.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            M_LAN = SysObj.GetOption("M_LAN").ToString();
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartUp.SysObj = SysObj;
                            titleWindow = StartUp.M_LAN.Equals("V") ? "Thêm thông tin " + TableName : "Add " + TableName;
                            showWindow();
                            // Each case resets currActionTask to None, even when the dialog threw,
                            // so the browse handlers' guards work again.
                            currActionTask = ActionTask.None;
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
                            StartUp.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;

                            titleWindow = StartUp.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartUp.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;

                            titleWindow = StartUp.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    default:
                        break;

                }
            }
            else
            {
                ExMessageBox.Show(2450, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

            if (LastEditRow == null) return null; else return LastEditRow.Table;
        }

        #endregion
        private void showWindow()
        {

            // Permission is checked again here for currActionTask. A denial shows message 2455 and
            // resets the task to None.
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                // EnableEditMode must run before ShowDialog. View makes the form read-only; Edit,
                // Copy and Add make it editable; any other task leaves the form's default.
                newForm newForm = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        newForm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        newForm.EnableEditMode(true);
                        break;

                    case ActionTask.Copy:
                        newForm.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        newForm.EnableEditMode(true);
                        break;

                    default:
                        break;

                }

                newForm.ShowDialog();
                if (currActionTask != ActionTask.View)
                {
                    // Reloads only when newForm saved a row and the browse grid exists; View,
                    // Cancel and Escape leave LastEditRow null, so the grid stays as it is.
                    if (LastEditRow != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditRow);
                }
            }
            else
            {
                ExMessageBox.Show(2455, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {

            DataTable oldRow = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sqlQuery = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add) sqlQuery += "1=0";
                else
                {

                    DataTable dtbField = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    string[] valueKeys = StartUp.currSqlTableKey.Split(';');
                    string[] tableKeys = StartUp.SqlTableKey.Split(';');
                    for (int i = 0; i < tableKeys.Count(); i++)
                    {
                        if (i > 0) sqlQuery += " and";
                        // Each key column's SQL type comes from the field list, so the parameter
                        // matches the column; rows[0] requires the key name to be in that list.
                        DataRow[] rows = dtbField.Select("name='" + tableKeys[i] + "'");
                        sqlQuery += " " + tableKeys[i] + "=@" + tableKeys[i];
                        // valueKeys must have at least as many parts as tableKeys, or indexing it
                        // throws.
                        cmd.Parameters.Add("@" + tableKeys[i], ListFunc.GetSqlDBType( rows[0]["datatype"].ToString())).Value = valueKeys[i];

                    }

                }
                cmd.CommandText = sqlQuery;
                oldRow = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return oldRow;


        }

        /// <summary>
        /// Table, view, key column and name column for this list; SqlTableKey may hold several
        /// columns joined by ';', as GetRow splits it.
        /// </summary>
        public static string sqlTableName = "dmnhthue";
        public static string sqlTableView = "v_dmnhthue";
        public static string SqlTableKey = "ma_nh";
        public static string SqlTableObjectName = "ten_nh";
        public static string TableName = " nhóm thuế suất thuế GTGT bán ra";
        /// <summary>
        /// Shared with newForm: None means idle, and every entry action checks it before starting.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Row written by newForm's last save; it is used for the grid reload and returned by
        /// Extend_oBrowse_Command.
        /// </summary>
        public static DataRow LastEditRow = null;
    }
}
