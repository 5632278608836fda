/*
 * Runs a browse-and-maintain screen over the "dmkho" table, one record per "ma_kho" key. Run opens
 * the FrameBrowse grid and wires its function keys and toolbar commands to handlers for view,
 * edit, add, copy, change code, print and delete. All of these share the static fields below: a
 * handler records the task and the key in currActionTask and currSqlTableKey, then showWindow
 * opens newForm, which reads them. Extend_oBrowse_Command is a second entry point that runs the
 * same add, copy, edit and view flow from a lookup and hands back the table of LastEditRow. GetRow
 * builds the parameterised select used for delete and edit checks.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using JalroTra;
using SmReport;
using SmDefine;
using Infragistics.Windows.DataPresenter;

namespace Inkho
{
    /// <summary>
    /// Static state is shared by every instance and by newForm, so only one task can be in progress
    /// per process.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// List identifier passed to FrameBrowse; sqlTableName is the table that is edited and
        /// deleted from, and sqlTableView is the view that In reads for printing.
        /// </summary>
        public static string sqlTableListName = "dmkho0";
        public static string sqlTableName = "dmkho";
        public static string sqlTableView = "v_dmkho";
        /// <summary>
        /// GetRow splits this on ';' and pairs each part with the same-position part of
        /// currSqlTableKey, so a composite key is written as "col1;col2".
        /// </summary>
        public static string SqlTableKey = "ma_kho";
        public static string SqlTableObjectName = "ten_kho";
        /// <summary>
        /// Works as a busy flag: every grid handler returns early unless this is None, so a second
        /// key press cannot open another form while a task is open.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static string TableName;
        public static DataRow CommandInfo;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Read after the form closes. When it is non-null, the grid reloads with it and
        /// Extend_oBrowse_Command returns its Table.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// Shows the browse grid modally and logs any exception thrown while building it or while
        /// it is open.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Inkho";
            try
            {
                string _fromString = "";

                // The grid is limited to the current unit only when the user's row has a non-empty
                // ma_dvcs. The filter value comes from M_ma_dvcs, not from that row.
                if (StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim() != "")
                    _fromString = string.Format("ma_dvcs = '{0}'", StartupBase.SysObj.M_ma_dvcs);

                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(StartupBase.SysObj,
                    sqlTableListName, _fromString);

                // The window title takes CommandInfo's "bar" column when M_LAN is "V" and "bar2"
                // otherwise, passed through SysFunc.Cat_Dau.
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) :
                    SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                TableName = M_LAN.Equals("V") ? "kho hàng" : "site";

                // Each key and toolbar event is routed to the same helper as its counterpart, so
                // F3 and Cm_Sua behave the same, as do F4 and Cm_Moi, Ctrl+F4 and Cm_Copy, and so
                // on.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);

                oBrowse.frmBrw.LanguageID = "Inkho_1";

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

        void ToolBar_Cm_In()
        {
            In();
        }

        void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        /// <summary>
        /// View needs a selected record. The key is taken untrimmed, unlike in Copy and Them.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            StartUp.currActionTask = ActionTask.View;
            StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();

        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit needs a selected record and an idle task. showWindow then checks permission and
        /// resets the task to None if it is refused.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            StartUp.currActionTask = ActionTask.Edit;
            StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add works without a selected record. When the active record is a real data row, not a
        /// group or summary row, its trimmed key is passed on as currSqlTableKey.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            StartUp.currActionTask = ActionTask.Add;
            if (!(oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord))
            {
                StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString().Trim();
            }
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        /// <summary>
        /// Copy uses the same "add" title as Them but sets ActionTask.Copy, so showWindow still
        /// opens the form in edit mode.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            StartUp.currActionTask = ActionTask.Copy;
            StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Changing the code is allowed only for rows whose ma_dvcs matches the current unit after
        /// trimming. Otherwise message 1620 is shown.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(StartupBase.SysObj.M_ma_dvcs.Trim()))
                {
                    ExMessageBox.Show(1620, StartupBase.SysObj, "Không thể đổi kho của đơn vị khác!", "Ledger Pro 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    DataRecord recAdd = oBrowse.ActiveRecord;
                    // Trims the key in the grid cell itself before SysFunc.ChangeListID reads it
                    // from oBrowse.
                    recAdd.Cells[SqlTableKey].Value = recAdd.Cells[SqlTableKey].Value.ToString().Trim();
                    string _titleWindow = M_LAN.Equals("V") ? "Doi ma " + TableName : "Change " + TableName + " code";
                    // The second entry names the column to show beside the code: "ten_kho" when
                    // M_LAN is "V", "ten_kho2" otherwise.
                    string[] columnTitleName = { _titleWindow, M_LAN.Equals("V") ? "ten_kho" : "ten_kho2" };

                    SysFunc.ChangeListID(StartupBase.SysObj, sqlTableName, oBrowse, SqlTableKey, columnTitleName);
                }
            }
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Selects the browse's "full_field" columns from the view. The grid's current data and
        /// that dataset (by reference) go through SysFunc.DSCopyWithFilter before the report from
        /// CommandInfo "rep_file" is previewed.
        /// </summary>
        private void In()
        {
            SqlCommand frmSqlStr = new SqlCommand("select " +
                                    SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) +
                                    " from " + sqlTableView);

            DataSet frmDS = StartupBase.SysObj.ExcuteReader(frmSqlStr);
            ReportManager reportManager = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref frmDS);
            reportManager.Preview(frmDS);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Order matters: first the unit check, then the permission check, then a usage check by
        /// stored procedure, then user confirmation, and only then the delete. The task is set to
        /// Delete before the permission check, which looks up that task.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1625, StartupBase.SysObj, "Không thể xóa kho của đơn vị khác!", "Ledger Pro 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString();
            StartUp.currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(StartupBase.SysObj, StartUp.currActionTask, StartupBase.Menu_Id) == true)
            {
                SqlCommand frmSqlStr;
                try
                {
                    // The parameter is named after SqlTableKey, so with "ma_kho" the text is "exec
                    // dbo.CheckDeleteListId @ma_dm, @ma_kho", and the procedure receives the table
                    // name "dmkho" and the key.
                    frmSqlStr = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                    frmSqlStr.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                    frmSqlStr.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value =
                        StartUp.currSqlTableKey;
                    // A result above zero leads to message 1635 and no delete. Zero or less leads
                    // to a confirmation whose default button is No.
                    int iRetValue = (int)StartupBase.SysObj.ExcuteScalar(frmSqlStr);
                    if (iRetValue <= 0)
                    {
                        if (ExMessageBox.Show(1630, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            this.deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(1635, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException exSQL) { ErrorLog.CatchMessage(exSQL); }
            }
            else
            {
                ExMessageBox.Show(1640, SysObj, "Không có quyền xóa [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Runs on every path past the first two checks, including refused permission and a
            // logged SqlException, so the busy flag is always cleared and the grid refreshed.
            StartUp.currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// Re-reads the row through GetRow. Because currActionTask is Delete at this point, GetRow
        /// selects by key rather than returning an empty schema. Nothing is deleted if no row comes
        /// back.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable lastEditedRow = StartUp.GetRow(tableName);
            if (lastEditedRow != null && lastEditedRow.Rows.Count > 0)
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, lastEditedRow.Rows[0], SysObj);
        }

        #region Frames requests
        // Frame command extend
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, 
            string Current_Ma_kho)
        {
            // Sets the shared task and clears LastEditRow first, so a null return means no row was
            // saved in this call. The permission check below reads this task.
            currActionTask = Mode;
            LastEditRow = null;

            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id) == true)
            {
                // Set once the permission check passes, and not reset anywhere in this class.
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // Every case replaces the shared SysObj with the caller's before
                            // anything that reads StartupBase.SysObj runs.
                            StartupBase.SysObj = SysObj;
                            StartUp.currSqlTableKey = Current_Ma_kho;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            showWindow();

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            StartUp.currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            StartUp.currSqlTableKey = Current_Ma_kho;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            StartUp.currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                             StartUp.currSqlTableKey = Current_Ma_kho;
                            // GetRow runs with the task Edit, so it selects the row by
                            // Current_Ma_kho instead of returning an empty table.
                            DataTable lastEditedRow = StartUp.GetRow(sqlTableName);
                            // Rows[0] assumes the key exists in the table. An exception from a
                            // missing row is caught below, logged, and the task reset.
                            if (!lastEditedRow.Rows[0]["ma_dvcs"].ToString().Trim().Equals(SysObj.M_ma_dvcs.Trim()))
                            {
                                ExMessageBox.Show(1615, SysObj, "Không thể sửa kho của đơn vị khác!", "Ledger Pro 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                StartUp.currActionTask = ActionTask.None;
                                return null;
                            }
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            StartUp.currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            StartUp.currSqlTableKey = Current_Ma_kho;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            StartUp.currActionTask = ActionTask.None;
                        }
                        break;
                }

            }
            else
            {
                ExMessageBox.Show(1645, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                StartUp.currActionTask = ActionTask.None;
            }
         
            // Returns the whole DataTable that owns the saved row, not the row itself.
            if (LastEditRow == null)
                return null;
            return LastEditRow.Table;
        }

        /// <summary>
        /// Permission is checked against the current task. When it is refused, the task is reset
        /// here; when it is granted, the task is left as set.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id) == true)
            {
                newForm frmNew = new newForm();
                // Only these four tasks set the edit mode; any other task opens the form without
                // calling EnableEditMode.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmNew.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmNew.EnableEditMode(true);
                        break;
                }

                frmNew.ShowDialog();
                // Viewing never reloads the grid.
                if (currActionTask == ActionTask.View) return;


                // oBrowse is null when the code is reached only through Extend_oBrowse_Command
                // without Run, so the reload is skipped in that case.
                if (!frmNew.IsCancel && StartUp.LastEditRow != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(StartUp.LastEditRow);
            }
            else
            {
                ExMessageBox.Show(1650, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                StartUp.currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// For Add, the select ends in "where 1=0", which returns the table's columns with no rows.
        /// For other tasks, the key columns are matched as parameters. A SqlException is logged and
        /// null is returned.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable aEditTable = null;
            SqlCommand frmSqlStr = new SqlCommand();
            try
            {
                string selectStatment = "select * from " + sqlTableName + " where ";
                if (StartUp.currActionTask == ActionTask.Add)
                {
                    selectStatment += "1=0";
                    frmSqlStr.CommandText = selectStatment;
                    aEditTable = SysObj.ExcuteReader(frmSqlStr).Tables[0];
                }
                else
                {
                    DataTable pTable = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    // Example: with SqlTableKey "ma_kho" and currSqlTableKey "K01", the text
                    // becomes "select * from dmkho where ma_kho=@ma_kho" with @ma_kho set to
                    // "K01". With "a;b" and "1;2", it becomes " a=@a and b=@b".
                    string[] sqlTableKeyValue = StartUp.currSqlTableKey.Split(';');
                    string[] sqlTableKey = SqlTableKey.Split(';');

                    for (int i = 0; i < sqlTableKey.Count(); i++)
                    {
                        if (i > 0) selectStatment += " and";
                        // Each key column is looked up in the table's field list so that its
                        // parameter takes the column's SqlDbType. A key name missing from that
                        // list makes gRow empty, and gRow[0] then throws an exception that is not
                        // a SqlException and so is not caught here.
                        DataRow[] gRow = pTable.Select("name='" + sqlTableKey[i] + "'");
                        selectStatment += " " + sqlTableKey[i] + "=@" + sqlTableKey[i];
                        frmSqlStr.Parameters.Add("@" + sqlTableKey[i], LordeVik.ListFunc.GetSqlDBType(gRow[0]["datatype"].ToString())).Value = sqlTableKeyValue[i];
                    }
                }
                frmSqlStr.CommandText = selectStatment;
                aEditTable = SysObj.ExcuteReader(frmSqlStr).Tables[0];
            }
            catch (SqlException exSql)
            {
                ErrorLog.CatchMessage(exSql);
            }
            return aEditTable;
        }

        #endregion End of Frames requests


    }
}
