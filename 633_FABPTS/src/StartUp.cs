/*
 * Runs a maintenance screen for the "dmbpts" list: Run opens a browse grid and routes function
 * keys and toolbar buttons to view, edit, add, copy, change-code, print and delete actions. Most
 * actions share static state: currActionTask blocks a new action while it is not None,
 * currSqlTableKey carries the selected record's key, and titleWindow carries the dialog title.
 * showWindow checks permission, opens newForm in the chosen mode and reloads the grid from
 * LastEditTable afterwards. GetRow builds the keyed select that both the dialog path and deletion
 * rely on. Extend_oBrowse_Command lets another module open the same dialog without the grid and
 * get the edited row back.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Data.SqlClient;
using SysLib;
using JalroTra;
using SmDefine;
using SmReport;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using LordeVik;
using System.Linq;
namespace FABPTS
{
    public class StartUp : StartupBase
    {
        //-----------------Setting default here--------------------
        public static string sqlTableName = "dmbpts";
        /// <summary>
        /// Read only by the print query; edits and deletes use sqlTableName.
        /// </summary>
        public static string sqlTableView = "v_dmbpts";
        /// <summary>
        /// May list several key columns separated by ';'. GetRow pairs each one, by position, with
        /// the matching part of currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_bpts";
        public static string SqlTableObjectName = "ten_bpts";
        /// <summary>
        /// Overwritten in Run and in Extend_oBrowse_Command according to M_LAN. It feeds the dialog
        /// titles and the denial messages.
        /// </summary>
        public static string TableName = "bộ phận sử dụng tài sản cố định";
        /// <summary>
        /// Menu row loaded in Run. It supplies the title from "bar" or "bar2" and the report file
        /// from "rep_file", so In needs Run to have run first.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// This class only sets it to null. A non-null value after the dialog closes is used as the
        /// saved row: its first row repositions the grid, and Extend_oBrowse_Command returns it.
        /// </summary>
        public static System.Data.DataTable LastEditTable = null;
        /// <summary>
        /// Guard shared by the grid handlers, which return early unless it is None. GetRow and
        /// showWindow also read it to choose the query and the form mode.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Key of the record being acted on, with ';' between parts for multi-column keys. It is
        /// empty when adding with no selected row.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set true only by Extend_oBrowse_Command; nothing in this file reads it.
        /// </summary>
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Created only by Run. It stays null when entry is through Extend_oBrowse_Command, which
        /// is why showWindow checks it before reloading.
        /// </summary>
        public static FrameBrowse oBrowse;

        /// <summary>
        /// CommandInfo must be loaded before the title line reads it. Handlers are wired before
        /// ShowDialog, which blocks until the browse window closes. Any exception from setup or
        /// from the dialog is logged rather than rethrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "FABPTS";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                // M_LAN "V" picks the "bar" column; any other language picks "bar2".
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
                StartUp.TableName = M_LAN == "V" ? "bộ phận sử dụng tài sản cố định" : "fixed assets using department";
                SysFunc.LoadIcon(oBrowse.frmBrw);

                // Keys and toolbar commands call the same private methods, so both paths share one
                // guard and one permission check.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);

                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = StartupBase.Namespace + "_1";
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
        void ToolBar_Cm_DoiMa()
        {
            DoiMa();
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
        /// View needs an idle state and a selected row; the key is taken untrimmed.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = SmDefine.ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = (StartupBase.M_LAN == "V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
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
            titleWindow = (StartupBase.M_LAN == "V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add is allowed with no selected row. The key captured here does not affect loading,
        /// because GetRow ignores the key in Add mode.
        /// </summary>
        void Them()
        {
            if (currActionTask != SmDefine.ActionTask.None) return;
            currActionTask = SmDefine.ActionTask.Add;
            if (oBrowse.ActiveRecord != null)
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            else currSqlTableKey = "";
            titleWindow = ((StartupBase.M_LAN == "V") ? "Thêm " : "Add new ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Copy uses the Add title but keeps Copy mode, so GetRow loads the source row by this key
        /// rather than returning an empty table.
        /// </summary>
        void Copy()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = SmDefine.ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = ((StartupBase.M_LAN == "V") ? "Thêm " : "Add new ") + TableName;
            showWindow();
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }
        /// <summary>
        /// Does not change currActionTask. Before the grid, table and key column are handed to
        /// SysFunc.ChangeListID, the key cell is trimmed in place. The fields array passes the
        /// title and the name column for the current language: "ten_bpts" or "ten_bpts2".
        /// </summary>
        void DoiMa()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) return;
            DataRecord dr = oBrowse.ActiveRecord;
            dr.Cells[StartUp.SqlTableKey].Value = dr.Cells[StartUp.SqlTableKey].Value.ToString().Trim();
            string title = (StartupBase.M_LAN == "V") ? "Doi ma " + StartUp.TableName : "Change " + StartUp.TableName + " code";
            string[] fields = { title, M_LAN == "V" ? "ten_bpts" : "ten_bpts2" };
            SysFunc.ChangeListID(SysObj, StartUp.sqlTableName, oBrowse, StartUp.SqlTableKey, fields);
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        /// <summary>
        /// Ignores the action guard. It selects the browse's full_field columns from every row of
        /// the view, passes that result with the grid's current data to SysFunc.DSCopyWithFilter
        /// under the table name "Table", and previews the report named in CommandInfo.
        /// </summary>
        void In()
        {
            SqlCommand sqlCommand = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = SysObj.ExcuteReader(sqlCommand);
            ReportManager reportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            reportManager.Preview(ds);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Sets the key before the mode. The mode must be Delete when the permission check runs and
        /// when deleteRowByKey calls GetRow.
        /// </summary>
        void Xoa()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null) 
                return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = SmDefine.ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // The stored procedure receives the list name and the key and returns an int.
                    // A positive value lets deletion go ahead; zero or less shows the message that
                    // transactions already exist.
                    SqlCommand sqlCommand = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                    sqlCommand.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                    sqlCommand.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                    int result = (int)SysObj.ExcuteScalar(sqlCommand);
                    if (result > 0)
                    {
                        // The confirmation defaults to No, so only an explicit Yes deletes.
                        if (ExMessageBox.Show(315, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            deleteRowByKey(sqlTableName);
                    }
                    else   
                         ExMessageBox.Show(320, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (SqlException ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
            else ExMessageBox.Show(325, SysObj, "Không có quyền xóa [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Reached after success, refusal, denial or a caught SqlException. The guard is freed
            // and the grid reloads in every such case.
            currActionTask = SmDefine.ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// GetRow runs in Delete mode here, so it takes the keyed branch. Only the first matching
        /// row is deleted, and nothing happens if the query failed (null) or found no row.
        /// </summary>
        void deleteRowByKey(string tableName)
        {
            DataTable cTable = GetRow(tableName);
            if (cTable != null && cTable.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, cTable.Rows[0], SysObj);

        }

        //======================================HÀM PUBLIC ----VÔ CÙNG QUAN TRỌNG=============================
        public DataTable Extend_oBrowse_Command(SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_Tg_Ts)
        {
            // Entry point for other modules: sets the mode, clears the result, checks permission,
            // and adopts the caller's SysObj into the static StartupBase.SysObj, which every later
            // call then uses. A mode other than Add, Copy, Edit or View opens nothing and returns
            // null.
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                // Replaces the accented title set in Run with an unaccented one for this path.
                TableName = M_LAN == "V" ? "bo phan su dung tai san co dinh" : "fixed assets using department";
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    // Add and Copy build the same title and differ only in mode: in GetRow, Add
                    // yields an empty table and Copy loads the row for Current_Ma_Tg_Ts.
                    case SmDefine.ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_Tg_Ts;
                            titleWindow = ((M_LAN == "V") ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case SmDefine.ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_Tg_Ts;
                            titleWindow = ((M_LAN == "V") ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case SmDefine.ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_Tg_Ts;
                            titleWindow = (M_LAN == "V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case SmDefine.ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_Tg_Ts;
                            titleWindow = (M_LAN == "V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(330, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }

            // LastEditTable is cleared at the start, so a denied or cancelled call returns null.
            return LastEditTable;
        }

        //---------------------------Hàm showWindow----------------------------
        private void showWindow()
        {
            // The permission check repeats here for the grid path; on the Extend_oBrowse_Command
            // path this is a second check. Every mode except View opens the form editable.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {

                newForm TableNameForm = new newForm(); // dialog Form

                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        // Khai bao cho View

                        TableNameForm.EnableEditMode(false);

                        break;
                    case SmDefine.ActionTask.Edit:
                        // Khai bao cho Edit
                        TableNameForm.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.Copy:
                        // Khai bao cho Copy
                        TableNameForm.EnableEditMode(true);

                        break;
                    case SmDefine.ActionTask.Add:
                        // Khai bao cho Add
                        TableNameForm.EnableEditMode(true);

                        break;
                }

                // Modal: the code below runs only after the form closes.
                TableNameForm.ShowDialog();

                // View never reloads the grid, even if LastEditTable is set.
                if (currActionTask == SmDefine.ActionTask.View)
                    return;
                // oBrowse is null on the Extend_oBrowse_Command path, so the result is left for
                // the caller and no grid is touched.
                if (LastEditTable != null && oBrowse != null)
                {
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                }
            }
            else
            {
                ExMessageBox.Show(335, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Resetting the guard lets the grid accept the next action after a denial.
                currActionTask = SmDefine.ActionTask.None;
            }
        }
        //---------------------------Hết hàm showWindow------------------------

        public static DataTable GetRow(string sqlTableName)
        {
            // Returns null if a SqlException is logged. Other exceptions, such as a key with fewer
            // ';' parts than SqlTableKey has columns, are not caught here.
            DataTable dt = null;
            SqlCommand sqlCommand = new SqlCommand();
            try
            {
                string condition = "select * from " + sqlTableName + " where ";
                // "where 1=0" returns no rows but keeps the full column layout, which gives Add a
                // typed empty table.
                if (currActionTask == SmDefine.ActionTask.Add)
                {
                    condition += "1=0";
                    sqlCommand.CommandText = condition;

                    dt = SysObj.ExcuteReader(sqlCommand).Tables[0];
                }
                else
                {
                    // Field list of the table, used only to find each key column's SQL type.
                    DataTable table = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    string[] arrayKey = currSqlTableKey.Split(';');
                    string[] arrayTableKey = SqlTableKey.Split(';');
                    // Example: SqlTableKey "ma_bpts" with key "BP01" gives "select * from dmbpts
                    // where ma_bpts=@ma_bpts" with @ma_bpts = "BP01". Keys "a;b" and "x;y" give
                    // "where a=@a and b=@b".
                    for (int i = 0; i < arrayTableKey.Count(); i++)
                    {
                        if (i > 0) condition += " and";
                        DataRow[] foundRows = table.Select("name='" + arrayTableKey[i] + "'");
                        condition += " " + arrayTableKey[i] + "=@" + arrayTableKey[i];
                        // foundRows[0] assumes the key column appears in the field list. Its
                        // "datatype" picks the parameter's SqlDbType through
                        // ListFunc.GetSqlDBType.
                        sqlCommand.Parameters.Add("@" + arrayTableKey[i], ListFunc.GetSqlDBType(foundRows[0]["datatype"].ToString())).Value = arrayKey[i];
                    }
                }

                sqlCommand.CommandText = condition;
                dt = SysObj.ExcuteReader(sqlCommand).Tables[0];
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return dt;

        }

        /// <summary>
        /// Climbs the visual tree one parent at a time. It returns the first Window found, or null
        /// when the chain ends without one.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;
            if (obj is Window)
                return obj;
            return GetParent(VisualTreeHelper.GetParent(obj));
        }
    }
}
