/*
 * Runs the list screen for the invoice issuance declaration table dmqs, keyed by ma_qs. Run builds
 * a FrameBrowse grid, wires function keys and toolbar commands to the view, add, edit, copy and
 * delete handlers, and shows the grid modally. The handlers share static state. currActionTask
 * works as a guard that refuses a new action while it isn't None, and currSqlTableKey carries the
 * selected key into showWindow and GetRow. Extend_oBrowse_Command opens the same edit form for a
 * given key from outside the grid. Deletion asks CheckDeleteListId first, then removes the main
 * row and the linked dmuserqs and cthhd rows.
 */
using System;
using System.Linq;
using LorlaNor.SM.FrameBrowse;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using SmDefine;
using JalroTra;
using LordeVik;
using SysLib;
using SmReport;
namespace SOKBPH
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// The table that edits and deletes act on. M_Ma_dm is the list id passed to FrameBrowse,
        /// and sqlTableView is the view used for printing and for Edit/View reads.
        /// </summary>
        public static string sqlTableName = "dmqs";
        public static string M_Ma_dm = "dmqshddt";
        public static string sqlTableView = "v_dmqshddt";
        /// <summary>
        /// May list several key columns separated by ';', because GetRow splits it and pairs each
        /// part with the matching part of currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_qs";
        public static string SqlTableObjectName = "ten_qs";
        public static string TableName = "khai báo phát hành hóa đơn";
        public static string TableName2 = "declaration of invoice issuance";
        
        /// <summary>
        /// Every browse action returns at once unless this is None. Xoa and the failure paths in
        /// this class set it back to None.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;  //ActionTask
        public static string currSqlTableKey = string.Empty;                                 //Khoa Item dang thao tac
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// This class only reads it: when it is non-null after the edit form closes, the grid is
        /// reloaded with it.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static bool IsCancel = true;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        public static System.Data.DataRow CommandInfo;
        public override void Run()
        {
            Namespace = "SOKBPH";
            try
            {
                // Read first, because the window title and TableName below both depend on the
                // language.
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, M_Ma_dm);
                // The bar or bar2 column of the command info supplies the title, depending on
                // whether the language is "V".
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                TableName = M_LAN.Equals("V") ? "khai báo phát hành hóa đơn" : "declaration of invoice issuance";
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                // Key map: F2 views, F3 edits, F4 adds, Ctrl+F4 copies and F8 deletes. The toolbar
                // new, edit, delete and copy commands reach the same methods.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.LanguageID = "SOKBPH_2";
                
                // Blocks until the user closes the browse window. Any exception during setup or
                // while it is shown is logged.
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

        private void Copy()
        {
            // Copy needs an idle state and a real data row, not a group or summary record, as the
            // source.
            if (currActionTask != ActionTask.None ||
                oBrowse.ActiveRecord == null) return;

            if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

            currActionTask = ActionTask.Copy;

            // The source row's key is trimmed and passed on, so the form can start from that
            // record while showWindow titles it as an add.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
            showWindow();
            if (LastEditRow != null)
            {
                oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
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


        #region Browse functions
      

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None ||
                oBrowse.ActiveRecord == null) return;

            if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

            IsCancel = true;
            currActionTask = ActionTask.View;
            // Unlike Copy and Add, this key is not trimmed.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName2;
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask != ActionTask.None ||
                oBrowse.ActiveRecord == null) return;

            if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

            IsCancel = true;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " info";
            showWindow();
        }
        /// <summary>
        /// Moves entries in dmuserqs from oldQs to newQs. Both values are trimmed.
        /// </summary>
        public static void UpdateDmuserqs(string newQs,string oldQs)
        {
            try
            {
                // Re-points every dmuserqs row from the old code to the new one. Any failure,
                // including a null argument, is logged and swallowed.
                SqlCommand sql = new SqlCommand("Update dmuserqs set ma_qs = @newQs where ma_qs = @oldQs");
                sql.Parameters.Add("@newQs", SqlDbType.VarChar).Value = newQs.Trim();
                sql.Parameters.Add("@oldQs", SqlDbType.VarChar).Value = oldQs.Trim();
                SysObj.ExcuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            IsCancel = true;
            currActionTask = ActionTask.Add;
            // Add works even with no active record. The current key is then "", otherwise it is
            // the selected row's trimmed key.
            currSqlTableKey = oBrowse.ActiveRecord != null ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim():  "";
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
         {
             DoiMa();
         }

         private void DoiMa()
         {
             if (currActionTask != ActionTask.None ||
                 oBrowse.ActiveRecord == null) return;

             // Key renaming is delegated to ChangeListID, which gets the table name, the grid and
             // the key column.
             SysFunc.ChangeListID(SysObj, sqlTableName, oBrowse, SqlTableKey);
         }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // The select list comes from the browse list's full_field setting, read from the view.
            // ds is then passed by reference to DSCopyWithFilter together with the grid's data,
            // and whatever ds holds afterwards is what the report named by rep_file previews.
            SqlCommand sql = new SqlCommand("select " + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = SysObj.ExcuteReader(sql);
            ReportManager rpManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds);

            rpManager.Preview(ds);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None ||
                 oBrowse.ActiveRecord == null) return;
             if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
             
             IsCancel = true;
             bool mber=false ;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            // The task is set before the permission check, because CheckPermission is asked about
            // the Delete task.
            currActionTask = ActionTask.Delete;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // The key parameter is named after SqlTableKey, so here it becomes @ma_qs. A
                    // result above zero means deletion is allowed, and zero or less shows the
                    // "already used" message.
                    SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey + ", @notvalue");
                    cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    cmd.Parameters.Add("@notvalue", SqlDbType.VarChar).Value = "cthhd";
                    int result = (int)SysObj.ExcuteScalar(cmd);
                    if (result > 0)
                    {
                        if (ExMessageBox.Show(741, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            mber = true;
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(745, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                 ExMessageBox.Show(750, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Always reset, whatever branch ran, so later actions are not blocked. The grid
            // reloads only when the user confirmed the delete.
            currActionTask = ActionTask.None;
            if(mber)     oBrowse.frmBrw.ReloadData();
        }

        private void deleteRowByKey(string tableName)
        {
            try
            {
                // GetRow sees currActionTask as Delete, not Add, so it filters on currSqlTableKey
                // instead of returning an empty table.
                DataTable dtRow = GetRow(tableName);
                if (dtRow.Rows.Count > 0)
                {
                    // After the main row is removed, one command clears the dmuserqs and cthhd
                    // rows with the same ma_qs. Nothing happens if no row matched the key.
                    ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtRow.Rows[0], SysObj);
                    SqlCommand cdl = new SqlCommand("Delete from dmuserqs where ma_qs = @ma_qs;DELETE FROM cthhd WHERE  ma_qs = @ma_qs");
                    cdl.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = dtRow.Rows[0]["ma_qs"].ToString();
                    SysObj.ExcuteNonQuery(cdl);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion Browse function

        /// <summary>
        /// Entry used by other modules: it reloads the language and takes the caller's SysObj.
        /// oBrowse may never have been created here, which is why showWindow checks it before
        /// reloading.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode,string Current_Ma_qs)
        {
            M_LAN = SysObj.GetOption("M_LAN").ToString();
            currActionTask = Mode;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                DataTable tbl = null;

                if (Mode == ActionTask.Edit || Mode == ActionTask.View)
                {
                    currSqlTableKey = Current_Ma_qs;

                    // For Edit and View the current key must be set before GetRow, because GetRow
                    // builds its filter from currSqlTableKey.
                    tbl = GetRow(sqlTableView);
                }
                
                // Marks that the form was opened from outside the browse grid. Nothing in this
                // class resets it.
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:

                        try
                        {
                            // The static SysObj is replaced, so showWindow and GetRow run against
                            // the caller's connection.
                            StartUp.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
                            showWindow();
                         
                        }
                        catch (Exception ex)
                        {

                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                      
                        break;

                    case ActionTask.Copy:

                        try
                        {
                            StartUp.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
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
                            StartUp.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Modify information of " + TableName2;
                            showWindow();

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
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View information of " + TableName2;
                            showWindow();

                        }
                        catch (Exception ex)
                        {

                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }

                        break;
                }
            }
            else
            {
                ExMessageBox.Show(755, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

       

        private void showWindow()
        {
            // Permission is checked again here, so the toolbar and key paths are also covered, not
            // only Extend_oBrowse_Command.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {                
                newForm dlg = new newForm();

                // View opens the form read-only, while Edit, Copy and Add open it editable.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        dlg.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        dlg.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        dlg.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        dlg.EnableEditMode(true);
                        break;

                }
                dlg.ShowDialog();

                // A view changes nothing, so the grid is not reloaded.
                if (currActionTask == ActionTask.View)         // view
                {
                    return;
                }

                if (LastEditRow != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditRow);
            }
            else
            {

                ExMessageBox.Show(760, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable ret = null;

            SqlCommand cmd = new SqlCommand();

            try
            {
                // Example: with key "Q1" and SqlTableKey "ma_qs" this builds "select * from dmqs
                // where ma_qs=@ma_qs", with the parameter typed from the column's datatype. For
                // Add the filter is "1=0", which returns the table's columns with no rows.
                string sql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    sql += "1=0";
                }
                else
                {
                    DataTable tblField = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] key = currSqlTableKey.Split(';');
                    string[] strPK = StartUp.SqlTableKey.Split(';');
                    for (int i = 0; i < strPK.Count(); i++)
                    {
                        if (i > 0) sql += " and";

                        // Each key column must appear in the table's field list, and
                        // currSqlTableKey must have at least as many ';' parts as SqlTableKey.
                        DataRow[] foundRows = tblField.Select("name='" + strPK[i] + "'");
                        sql += " " + strPK[i] + "=@" + strPK[i];
                        cmd.Parameters.Add("@" + strPK[i], ListFunc.GetSqlDBType(foundRows[0]["datatype"].ToString())).Value = key[i];
                    }
                }
                cmd.CommandText = sql;

                ret = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // Null when a SqlException was logged, so callers that read Rows on the result will
            // fail.
            return ret;
        }
    }
}
