/*
 * Runs a browse window over the dmdvcs table and routes its keys and toolbar commands to view,
 * add, copy, edit, delete, print and code-change actions. Run fills static state that every
 * handler reads later: the options, the menu's command row and the FrameBrowse instance. So Run
 * must come first. View, edit, add and copy share one path: they set currActionTask,
 * currSqlTableKey and titleWindow, then showWindow checks permission, opens FrmNew and reloads the
 * grid from LastEditTable. Deletion and code changes call stored procedures instead.
 * Extend_oBrowse_Command lets a caller open the same entry form directly and get LastEditTable
 * back.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using SmReport;
using LordeVik;
using JalroTra;

namespace GLDVCS
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// GetRow treats SqlTableKey as a ';'-separated list of key columns, so with this single
        /// name it builds one condition.
        /// </summary>
        public static string sqlTableName = "dmdvcs";
        public static string sqlTableView = "v_dmdvcs";
        public static string SqlTableKey = "ma_dvcs";
        public static string SqlTableObjectName = "ten_dvcs";
        public static string TableName = "đơn vị cơ sở";
        /// <summary>
        /// Cat_Dau is applied once, when the type is initialized, so Run has to overwrite
        /// TableName_CatDau together with TableName when the language is not "V".
        /// </summary>
        public static string TableName_CatDau = SysFunc.Cat_Dau(TableName);

        /// <summary>
        /// currActionTask doubles as a busy flag: each action handler returns at once unless it is
        /// None. Xoa and a refused permission in showWindow or Extend_oBrowse_Command set it back
        /// to None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key of the record being acted on, held as text; GetRow splits it on ';' in step with
        /// SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;

        public static DataRow CommandInfo;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;

        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Read after the entry form closes, both to reload the grid and as the return value of
        /// Extend_oBrowse_Command.
        /// </summary>
        public static DataTable LastEditTable = null;

        /// <summary>
        /// Run Program
        /// </summary>
        public override void Run()
        {
            Namespace = "GLDVCS";
            try
            {
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                // When M_LAN is not "V", titles and messages use "unit" instead of the Vietnamese
                // name.
                if (M_LAN != "V")
                {
                    TableName = "unit";
                    TableName_CatDau = "unit";
                }

                // CommandInfo is the menu's command row; this class reads its title, title2 and
                // rep_file columns.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // The title2 column replaces title for languages other than "V".
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F8 deletes and F6 changes the code.
                // The toolbar buttons call the same methods, so each action has a single
                // implementation.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);

                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = "GLDVCSBrowse";
                // ShowDialog blocks until the browse closes, and all actions run from its handlers
                // in that time. Any exception during setup is logged, not rethrown.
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

        private void ToolBar_Cm_In()
        {
            In();
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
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

        //Xem
        void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs a selected row. The key is read from its SqlTableKey cell untrimmed,
            // while Them and Copy trim it.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View unit information";
            showWindow();
        }
        //Sửa
        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit uit code";
            showWindow();
        }

        //Thêm
        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        /// <summary>
        /// Add works with or without a selected row: the selected key, trimmed, goes into
        /// currSqlTableKey, or an empty string when nothing is selected. GetRow ignores the key in
        /// Add mode.
        /// </summary>
        void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            if (oBrowse.ActiveRecord != null) currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            else currSqlTableKey = "";
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "New unit code";
            showWindow();
        }

        /// <summary>
        /// Copy differs from Them in needing a selected row and in the mode it sets; the window
        /// title is the same.
        /// </summary>
        void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "New unit code";
            showWindow();
        }

        //Đổi mã
        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// The second array element starts as a column name, ten_dvcs or ten_dvcs2 depending on
        /// language. ChangeListID replaces it with that column's value from the active row, so the
        /// dialog shows the record's name.
        /// </summary>
        void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            string title = M_LAN.Equals("V") ? "Doi ma " + SysFunc.Cat_Dau(TableName) : "Change " + TableName + " code";
            string[] titleAndName = new string[] { title, M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2" };
            ChangeListID(sqlTableName, SqlTableKey, titleAndName);
        }

        /// <summary>
        /// Changing a code is gated by Edit permission. Both text boxes start with the trimmed old
        /// code, so the dialog's own check rejects OK until the code is altered. The method returns
        /// the dialog's result, which is true once a change has run.
        /// </summary>
        public static bool ChangeListID(string ListId, string SqlTableKey, string[] TitleAndName)
        {
            if (oBrowse.ActiveRecord == null) return false;
            if (!LorlaNor.SysFunc.CheckPermission(SysObj, ActionTask.Edit, Menu_Id))
            {
                ExMessageBox.Show(1213, SysObj, "Không có quyền đổi mã!",
                       "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            string oldValue = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            if (TitleAndName.Length > 1)
                TitleAndName[1] = oBrowse.ActiveRecord.Cells[TitleAndName[1].Trim()].Value.ToString().Trim();

            frmChangeListId oForm = new frmChangeListId(SysObj, ListId, oldValue, TitleAndName);
            oForm.txtOldValue.Text = oldValue;
            oForm.txtNewValue.Text = oldValue;
            oForm.oBrowse = oBrowse;
            return oForm.ShowDialog().Value;
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Builds the select list from the browse's full_field setting and queries the whole
        /// v_dmdvcs view. It then hands the grid's loaded data and that dataset to DSCopyWithFilter
        /// under the table name "Table". Last, it previews them with the menu's rep_file report.
        /// </summary>
        void In()
        {
            SqlCommand sqlComm = new SqlCommand("select "
                    + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString())
                    + " from " + sqlTableView);
            DataSet ds = Sql.ExcuteReader(sqlComm);
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            rpt.Preview(ds);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Delete mode is set before the permission check and before GetRow runs inside
        /// deleteRowByKey. Whatever the outcome, the mode returns to None and the grid reloads at
        /// the end, so a refused or failed delete leaves no busy state behind.
        /// </summary>
        void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // CheckDeleteListId gets the list name and the key. A result above zero allows
                    // the delete after a Yes, with No as the default button; zero or less shows a
                    // refusal message instead.
                    SqlCommand sqlComm = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    sqlComm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                    sqlComm.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;

                    int result = (int)Sql.ExcuteScalar(sqlComm);

                    if (result > 0)
                    {
                        if (ExMessageBox.Show(835, SysObj, "Có chắc chắn xóa không?",
                        "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(840, SysObj, "Đã có phát sinh không được xóa!",
                           "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here; the reset below still runs after it.
                    ErrorLog.CatchMessage(ex);
                }
            }
            else ExMessageBox.Show(845, SysObj, "Không có quyền xóa [" + TableName + "]!",
                         "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);

            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// Calls GetRow while currActionTask is Delete, so the key condition is used, and deletes
        /// by SqlTableKey only when a row came back. A missing row or a failed query, which gives
        /// null, deletes nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
        }

        /// <summary>
        /// Entry point for callers outside the browse: it takes their SysObj and key, checks
        /// permission for the requested mode and opens the same form as the browse actions.
        /// LastEditTable is cleared first so a table left from an earlier edit is not returned.
        /// Modes other than Add, Copy, Edit and View open nothing.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditTable = null;

            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // Each case replaces the shared StartupBase.SysObj with the caller's,
                            // and it stays in effect for later calls.
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "New unit code";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "New unit code";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit unit code";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Xem thong tin " + TableName : "View unit information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(850, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                   "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
            // Returned as it stands after the form closes, or null when permission is refused.
            return LastEditTable;
        }

        /// <summary>
        /// Checks permission again, which means twice for calls through Extend_oBrowse_Command.
        /// View opens the form read-only and the other modes editable.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                FrmNew oForm = new FrmNew();
#region 
                switch (currActionTask)
                {
                    case ActionTask.View:
                        oForm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        oForm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        oForm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        oForm.EnableEditMode(true);
                        break;
                }

#endregion 

                oForm.ShowDialog();

                // View ends here. Other modes reload the grid with LastEditTable's first row only
                // if the form was not cancelled, LastEditTable is set and a browse exists; that
                // table must hold at least one row.
                if (currActionTask == ActionTask.View) return;
                if (!oForm.IsCancel && LastEditTable != null
                    && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(855, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                       "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                // On refusal the mode goes back to None so the next action can start.
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Get Record from Sql Database
        /// </summary>
        /// <param name="sqlTableName"></param>
        /// <returns></returns>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand sqlComm = new SqlCommand();
            try
            {
                string strComm = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    strComm += "1=0";
                }
                else
                {
                    DataTable sqlFieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] arrSqlTableKeyValue = currSqlTableKey.Split(';');
                    string[] arrSqlTableKeyName = SqlTableKey.Split(';');
                    for (int k = 0; k < arrSqlTableKeyName.Count(); k++)
                    {
                        if (k > 0) strComm += " and";
                        DataRow[] drField = sqlFieldList.Select("name='" + arrSqlTableKeyName[k] + "'");
                        strComm += " " + arrSqlTableKeyName[k] + "=@" + arrSqlTableKeyName[k];
                        sqlComm.Parameters.Add(
                           "@" + arrSqlTableKeyName[k],
                           ListFunc.GetSqlDBType(drField[0]["datatype"].ToString())).Value = arrSqlTableKeyValue[k];
                    }
                }

                sqlComm.CommandText = strComm;
                dt = Sql.ExcuteReader(sqlComm).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }
    }
}
