/*
 * Runs a catalog screen for the loai_yt records: Run builds a FrameBrowse grid and wires grid keys
 * and toolbar buttons to view, add, copy, edit and delete actions. Each action stores the mode in
 * currActionTask and the selected key in currSqlTableKey, then calls showWindow, which checks
 * permission and opens newForm. GetRow reads those same static fields to build its select, so they
 * must be set before it runs. Extend_oBrowse_Command lets other callers open the same form for a
 * given key and mode without the grid, and returns LastEditTable. Deletion goes through a
 * permission check, a server-side usage check and a confirmation.
 */
using System;
using System.Linq;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using SysLib;
using SmDefine;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LordeVik;
using SmErrorLib;
using SmReport;

namespace COSXLSX.COLOAIYT
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// sqlTableName is used for row reads and deletes, sqlTableView for printing, and sqlMaDM
        /// is the catalog code given to FrameBrowse and to CheckDeleteListId.
        /// </summary>
        static public  string sqlTableName = "[cosxlsx-dmloaiyt]";
        static public  string sqlTableView = "[v_cosxlsx-dmloaiyt]";
        static public  string sqlMaDM      = "dmloaiyt0";
        /// <summary>
        /// May hold several column names separated by ';'; GetRow pairs each name with the matching
        /// ';'-separated part of currSqlTableKey.
        /// </summary>
        static public string SqlTableKey = "loai_yt";
        static public string SqlTableObjectName = "ghi_chu";

        /// <summary>
        /// Shared state across handlers, showWindow and GetRow; currActionTask also decides whether
        /// GetRow filters by key or returns no rows.
        /// </summary>
        static public ActionTask currActionTask = ActionTask.None;
        static public string currSqlTableKey = string.Empty;
        static public string titleWindow = string.Empty;

        /// <summary>
        /// IsLoadFromLookUp is set to true only by Extend_oBrowse_Command, which also clears
        /// LastEditTable and returns it to its caller.
        /// </summary>
        static public bool IsLoadFromLookUp = false;
        static public DataTable LastEditTable = null;
        static public DataRow CommandInfo;
        static public string TableName;

        static public FrameBrowse oBrowse;

        
        
        public override void Run()
        {

            StartupBase.Namespace = "COSXLSX.COLOAIYT";
            
            try
            {
                // M_LAN "V" selects the Vietnamese label, any other value the English one;
                // TableName feeds window titles and permission messages.
                TableName = (M_LAN.Equals("V") ? "danh mục nhóm ytcp cùng mức tỷ lệ hoàn thành" : "factor type");
                // CommandInfo supplies the window title columns (bar or bar2 by language) and the
                // rep_file report name used by In.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                oBrowse = new FrameBrowse(SysObj, sqlMaDM);
                oBrowse.frmBrw.Title =LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ?CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());
                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F8 deletes; the toolbar buttons
                // below route to the same methods.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.LanguageID = "COSXLSX.COLOAIYT_1";
                // ShowDialog blocks until the grid is closed; any exception during setup or while
                // it is open is logged and not rethrown.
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

            // The mode is set before the null check, so with no active record currActionTask stays
            // View even though no window opens.
            currActionTask = ActionTask.View;
            if (oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            // With M_LAN other than "V" this yields "View factor type information"; the Vietnamese
            // title has no suffix.
            titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " : "View ") + TableName+ (M_LAN.Equals("V") ? "" :" information");

            showWindow();

        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
       private void Sua()
        {

            currActionTask = ActionTask.Edit;
            if (oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " : "Edit ") + TableName+(M_LAN.Equals("V") ? "" :" information");

            showWindow();

        }
        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
            
        }

        private void Them()
        {
            currActionTask = ActionTask.Add;

            // Add needs no selection; the key is copied only from a real data record, otherwise it
            // is empty, and GetRow ignores the key for Add anyway.
            currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord ?
                oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";

            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;

            showWindow();
        }
        private void Copy()
        {
            // Copy uses the Add title but keeps the Copy mode, so GetRow loads the selected row
            // instead of an empty one.
            currActionTask = ActionTask.Copy;
            if (oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;

            showWindow();

        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();

        }

        private void DoiMa()
        {
            currActionTask = ActionTask.Change;
            if (oBrowse.ActiveRecord == null) return;

            // The key is trimmed inside the grid cell itself so that ChangeListID, which reads
            // from oBrowse, sees the trimmed value.
            oBrowse.ActiveRecord.Cells[SqlTableKey].Value = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            SysFunc.ChangeListID(SysObj, sqlTableName, oBrowse, SqlTableKey);
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            
                In();
            
        }
        private void In()
        {
            // Selects the fields parsed from the grid's full_field list from the view, filters
            // that data against all grid data, then previews it with the report named in
            // CommandInfo.
            SqlCommand sqlIn = new SqlCommand("select " + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet dsIn = SysObj.ExcuteReader(sqlIn);
            ReportManager repIn = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsIn, 0);
            repIn.Preview(dsIn);
        }
        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            currActionTask = ActionTask.Delete;
            if (oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    // The procedure receives the catalog code and the key; a positive scalar
                    // allows deletion after confirmation, zero or less shows the cannot-delete
                    // message and returns.
                    SqlCommand sqlCheck = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    sqlCheck.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlMaDM;
                    sqlCheck.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    int checkResult = (Int32)SysObj.ExcuteScalar(sqlCheck);
                    if (checkResult > 0)
                    {
                        if (ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                        {
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(1815, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu"
                            , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        return;
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here; after logging, flow continues to the reset
                    // and reload below.
                    ErrorLog.CatchMessage(ex);
                }
                

            }
            else
            {
                ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu"
                            , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            // Reached after a delete, a declined confirmation or a logged SQL error, but not after
            // the denied or cannot-delete messages, which return early.
            currActionTask = ActionTask.None;       
            oBrowse.frmBrw.ReloadData();
        }

        private void deleteRowByKey(string tableName)
        {
            // currActionTask is Delete here, so GetRow filters by key; only the first returned row
            // is deleted, and nothing happens on null or no rows.
            DataTable tempDt = GetRow(tableName);

            if (tempDt != null && tempDt.Rows.Count > 0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, tempDt.Rows[0], SysObj);
        }

        /// <summary>
        /// Returns null when permission is denied, and otherwise whatever LastEditTable holds after
        /// the form closes, which stays null unless set while the dialog is open.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Mode :  0-none , 1-View  , 2-Add  , 3-Edit  , 4-Copy  , 5-Delete , 6-Change ListID
            currActionTask = Mode;
            LastEditTable = null;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    // Replaces the shared SysObj with the caller's, so showWindow and GetRow run
                    // against it.
                    StartupBase.SysObj = SysObj;

                    currSqlTableKey = Current_Ma_kh.Trim();

                    // Only Add, Copy, Edit and View set a title; other modes keep the previous
                    // titleWindow.
                    switch (Mode)
                    {
                        case ActionTask.Add:
                        case ActionTask.Copy:
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " : "Edit ") + TableName + (M_LAN.Equals("V") ? "" : " information");
                            break;
                        case ActionTask.View:
                            titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " : "View ") + TableName + (M_LAN.Equals("V") ? "" : " information"); ;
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
                // The switch has not run on this path, so the message shows the earlier
                // titleWindow, which is empty if none was set before.
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu"
                            , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            
            return LastEditTable;
        }
        private void showWindow()
        {
            // Permission is checked for the current mode; the form is read-only for View and
            // editable for Edit, Copy and Add, while other modes leave its default.
            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm win_NewForm = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        win_NewForm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        win_NewForm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        win_NewForm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        win_NewForm.EnableEditMode(true);
                        break;
                }

                win_NewForm.ShowDialog();

                // View never reloads the grid, since nothing can change.
                if (currActionTask == ActionTask.View) return;

                // Reloads the grid at the first row of LastEditTable only when the form was not
                // cancelled and a table exists; oBrowse is null when entered through
                // Extend_oBrowse_Command without Run.
                if (!win_NewForm.IsCancel && LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu"
                            , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Static, and reads currActionTask, currSqlTableKey and SysObj rather than parameters, so
        /// callers must set them first.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dtResult = null;
            SqlCommand sqlCommand = new SqlCommand();
            try
            {
                string sqlCommandText = @"select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    // "1=0" returns the table's columns with no rows, giving the form an empty
                    // structure for a new record.
                    sqlCommandText += "1=0";
                }
                else
                {
                    DataTable dtTableStruc = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    // Example: keys "loai_yt" and value "A01" give "select * from
                    // [cosxlsx-dmloaiyt] where loai_yt=@loai_yt"; keys "a;b" with "1;2" give "a=@a
                    // and b=@b". The value must have at least as many parts as there are key
                    // names.
                    string[] arrValue = currSqlTableKey.Split(';');
                    string[] arrSqlTableKey = SqlTableKey.Split(';');
                    for (int i = 0; i < arrSqlTableKey.Count(); i++)
                    {
                        if (i > 0) sqlCommandText += " and";
                        // The column's datatype from the table's field list picks the SqlDbType,
                        // so every key name must appear in that list.
                        DataRow[] r = dtTableStruc.Select("name='" + arrSqlTableKey[i] + "'");

                        sqlCommandText += " " + arrSqlTableKey[i] + "=@" + arrSqlTableKey[i];
                        sqlCommand.Parameters.Add("@" + arrSqlTableKey[i],
                                                ListFunc.GetSqlDBType(r[0]["datatype"].ToString()))
                            .Value = arrValue[i];
                    }
                }

                sqlCommand.CommandText = sqlCommandText;
                dtResult = SysObj.ExcuteReader(sqlCommand).Tables[0];
            }
            catch (SqlException ex)
            {
                // On a SqlException the error is logged and null is returned, which deleteRowByKey
                // checks before deleting.
                ErrorLog.CatchMessage(ex);
            }

            return dtResult;

        }
    }
}
