/*
 * Runs the tax-group catalogue: Run opens a browse window over dmthue90 and wires function keys
 * and toolbar commands to view, edit, add, copy, print and delete. State is shared through static
 * fields: an action checks that currActionTask is None, sets the mode, the selected record's key
 * and the title, then showWindow checks permission and opens newForm, which reads those same
 * fields, and finally resets the mode to None. GetRow turns SqlTableKey and currSqlTableKey into a
 * parameterised WHERE clause, or an empty result for Add. Extend_oBrowse_Command lets another
 * caller drive the same dialog and receive the saved row's table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace Pothue
{
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Base table written by saves and deletes; sqlTableView is the view used to load the
        /// form's row and the print data.
        /// </summary>
        public static string sqlTableName = "dmthue90";
        public static string sqlTableView = "v_dmthue90";

        /// <summary>
        /// Key column names, ';'-separated if there is more than one; currSqlTableKey holds the
        /// matching values in the same order, and GetRow pairs them by index.
        /// </summary>
        public static string SqlTableKey = "ma_thue";
        public static string SqlTableObjectName = "ten_thue";
        public static string TableName = "thuế";
        /// <summary>
        /// Mode shared with newForm; None means idle, and every browse action except printing
        /// returns early unless it is None.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Row saved by newForm's last OK; showWindow reloads the browse at it and
        /// Extend_oBrowse_Command returns its table.
        /// </summary>
        public static DataRow LastEditRow = null;

        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;

        /// <summary>
        /// Menu record for Menu_Id; it supplies the title columns bar and bar2 and the report file
        /// name rep_file.
        /// </summary>
        public static DataRow CommandInfo;

        #region Overrides of StartupBase

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Pothue";

            try
            {
                // TableName appears in titles and messages, so it is switched before any window
                // opens.
                if (!JalroTra.StartupBase.M_LAN.Equals("V"))
                    TableName = "tax rate";

                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(JalroTra.StartupBase.SysObj, sqlTableName);
                (oBrowse.frmBrw as Window).Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_In += ToolBar_Cm_In;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;

                oBrowse.frmBrw.LanguageID = "Pothue_brw";
                // Modal, so Run returns only when the browse closes.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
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

        void oBrowse_F2(object sender, EventArgs e)
        {
            // F2 opens the selected record read-only; like Edit, Copy and Delete, it needs an
            // active grid row.
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = SmDefine.ActionTask.View;
            
            // The key value comes from the grid cell named by SqlTableKey; GetRow later uses it to
            // reload the full record.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            
            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Xem thông tin {TableName}" : $"View {TableName} information";

            showWindow();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
           Sua();
        }

        void Sua()
        {
           if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = SmDefine.ActionTask.Edit;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Sửa thông tin {TableName}" : $"Edit {TableName} information";

            showWindow();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add needs no selected row, since GetRow returns an empty schema for it.
        /// </summary>
        void Them()
        {
            if (currActionTask != SmDefine.ActionTask.None) return;

            currActionTask = SmDefine.ActionTask.Add;

            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Thêm {TableName}" : $"Add new {TableName}";

            showWindow();
        }

        void Copy()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = SmDefine.ActionTask.Copy;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            // Copy gets the Add title because newForm saves it as a new record.
            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Thêm {TableName}" : $"Add new {TableName}";

            showWindow();
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Reads every browse field from the view, passes the browse's current data together with
        /// that result, by reference, to DSCopyWithFilter, then previews the report named in
        /// rep_file; unlike the other actions it neither checks nor changes currActionTask.
        /// </summary>
        void In()
        {
            var sqlCmd = new SqlCommand(string.Format("select {0} from {1}", LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()), sqlTableView));
            var result = JalroTra.Sql.ExcuteReader(sqlCmd);

            var oReport =
                    new SmReport.ReportManager(JalroTra.StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref result, 0);
            oReport.Preview(result);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        void Xoa()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;

            // The key is captured and the mode set to Delete before the permission check, which
            // tests that mode, and before GetRow, which builds a key filter for any mode but Add.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = SmDefine.ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, currActionTask, JalroTra.StartupBase.Menu_Id))
            {
                // The confirmation defaults to No; only an explicit Yes deletes.
                if (JalroTra.ExMessageBox.Show(1035, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    deleteRowByKey(sqlTableName);
            }
            else
            {
                JalroTra.ExMessageBox.Show(1045, "Không có quyền xóa [" + TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // The mode is reset and the browse reloaded whether the row was deleted, the user
            // declined, or permission was denied.
            currActionTask = SmDefine.ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        private void deleteRowByKey(string tableName)
        {
            // Reads the record from the base table rather than the view, and deletes only when
            // that lookup found a row; a null result after a SQL error skips the delete.
            var rows = GetRow(tableName);

            if (rows != null && rows.Rows.Count > 0)
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, rows.Rows[0], JalroTra.StartupBase.SysObj);
        }

        /// <summary>
        /// Opens the form from outside the browse in the given mode, for the record whose key is
        /// Current_Ma_kh, using the caller's SysObj; returns LastEditRow's table, or null when
        /// LastEditRow is null, as after a View.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            // Permission is checked here and again inside showWindow, which also resets the mode
            // to None afterwards.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, JalroTra.StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    // Add uses no key; Edit, View and Copy store Current_Ma_kh in currSqlTableKey
                    // for GetRow, and showWindow reloads the browse only when oBrowse is set.
                    case SmDefine.ActionTask.Add://Them
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Thêm {TableName}" : $"Add new {TableName}";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case SmDefine.ActionTask.Edit://Sua
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;

                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Sửa thông tin {TableName}" : $"Edit {TableName} information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case SmDefine.ActionTask.View://Xem
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Xem thông tin {TableName}" : $"View {TableName} information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case SmDefine.ActionTask.Copy://Copy
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? $"Thêm {TableName}" : $"Add new {TableName}";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;

                }
            }
            else
            {
                JalroTra.ExMessageBox.Show(1050, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }
            return LastEditRow == null ? null : LastEditRow.Table;
        }

        private void showWindow()
        {

            // The check uses the mode set by the caller, so currActionTask must be assigned before
            // this is called.
            if (LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, currActionTask, JalroTra.StartupBase.Menu_Id))
            {
                // newForm reads currActionTask, currSqlTableKey and titleWindow in its constructor
                // and Loaded handler, so they must be set before it is created.
                newForm frm = new newForm();

                switch (currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;

                    case SmDefine.ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;

                    case SmDefine.ActionTask.View:
                        frm.EnableEditMode(false);
                        break;

                    case SmDefine.ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;
                }
                frm.ShowDialog();

                // After OK on Add, Edit or Copy the mode is already None, so this test passes; a
                // View never reloads, and a cancelled dialog keeps IsCancel true and skips the
                // reload.
                if (currActionTask != SmDefine.ActionTask.View)
                {
                    if (!frm.IsCancel && LastEditRow != null && oBrowse != null)
                            oBrowse.frmBrw.ReloadData(LastEditRow);
                }
            }
            else
            {
                JalroTra.ExMessageBox.Show(1055, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Returns the shared mode to idle in both branches, including after a denied
            // permission.
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Builds select * over the given table or view; in Add the condition 1=0 returns no rows
        /// but the full column schema, to which newForm adds a row.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable result = null;

            var sqlCmd = new SqlCommand();

            try
            {
                string sqlCommandText = "select * from " + sqlTableName + " where ";

                if (currActionTask == SmDefine.ActionTask.Add)
                {
                    sqlCommandText += "1=0";
                }
                else
                {
                    var tableFields = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, sqlTableName);

                    // Keys and values are paired by index: keys "k1;k2" with values "A;B" give
                    // where k1=@k1 and k2=@k2, with @k1 = A and @k2 = B, each typed from the
                    // column's datatype in the field list.
                    var valuesOfKey = currSqlTableKey.Split(';');
                    var keys = SqlTableKey.Split(';');

                    for (int i = 0; i < keys.Count(); i++)
                    {
                        if (i > 0)
                            sqlCommandText += " and";
                        var oKeyInfo = tableFields.Select("name='" + keys[i] + "'");
                        sqlCommandText += " " + keys[i] + "=@" + keys[i];

                        sqlCmd.Parameters.Add("@" + keys[i],
                                   LordeVik.ListFunc.GetSqlDBType(oKeyInfo[0]["datatype"].ToString())).Value = valuesOfKey[i];
                    }
                }

                sqlCmd.CommandText = sqlCommandText;
                // Only SqlException is caught and logged, after which null is returned, so callers
                // must handle a null table.
                result = JalroTra.Sql.ExcuteReader(sqlCmd).Tables[0];
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the top row of the table ordered by loai_nh and then ma_nh, both descending, or
        /// null after a SQL error.
        /// </summary>
        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable result = null;

            try
            {
                string sqlCommandText = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (var sqlCmd = new SqlCommand())
                {
                    sqlCmd.CommandText = sqlCommandText;
                    result = JalroTra.Sql.ExcuteReader(sqlCmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return result;
        }

        #endregion
    }
}
