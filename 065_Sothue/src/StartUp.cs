/*
 * Runs the tax list: a browse window over dmthue93 whose keys and toolbar buttons start add, edit,
 * copy, view, delete and print actions. Each action stores its mode in the static currActionTask,
 * along with the selected key in currSqlTableKey and a window title. showWindow then opens
 * newForm, which reads those statics to load and save one row. The mode also acts as a busy flag:
 * handlers return while it is not None, and showWindow resets it to None after the dialog closes.
 * Extend_oBrowse_Command opens the same dialog for outside callers and returns the saved row's
 * table.
 */
using System;
using System.Data;
using System.Linq;
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;

namespace Sothue
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Table that the browse lists and that inserts, updates and deletes are written to.
        /// </summary>
        public static string sqlTableName = "dmthue93"; //Trường hợp View không có Key từ bảng là (dmthue93) Bảng thao tác
        /// <summary>
        /// View read by newForm when loading a row and by printing.
        /// </summary>
        public static string sqlTableView = "v_dmthue93"; //Trường hợp View (v_dmthue93) view để hiển thị ở Grid
        /// <summary>
        /// Key column list; GetRow splits it on ';' and pairs each part with the same position in
        /// currSqlTableKey, so a composite key "a;b" takes values written as "x;y".
        /// </summary>
        public static string SqlTableKey = "ma_thue"; //Trường hợp View không có Key từ bảng là (ma_thue)
        public static string SqlTableObjectName = "ten_thue";
        /// <summary>
        /// Label spliced into titles and messages; Run switches it to English when the language is
        /// not "V".
        /// </summary>
        public static string TableName = "thuế";
        /// <summary>
        /// Current dialog mode, shared with newForm; None means no dialog is open, which lets the
        /// next action start.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// Key value of the row being viewed, edited, copied or deleted, as read by GetRow.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        static public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Row saved by newForm, or null until a save succeeds; showWindow reloads the grid on it
        /// and Extend_oBrowse_Command returns its table.
        /// </summary>
        public static DataRow LastEditRow = null;
        /// <summary>
        /// Menu command row for Menu_Id, which supplies the title columns and the report file.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// ShowDialog blocks until the browse closes, so the handlers below run during that call;
        /// any exception from setup or from the dialog is logged instead of propagating.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Sothue";
            try
            {
                if (!StartupBase.M_LAN.Equals("V")) TableName = "tax rate";
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);

                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(sqlTableName);
                // The title comes from column bar or bar2 depending on the language and is passed
                // through Cat_Dau.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Keys and toolbar buttons share one method per action; for example, F3 and the
                // edit button both call Sua.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);

                oBrowse.frmBrw.LanguageID = "Sothue_brw";
                oBrowse.ShowDialog();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        void oBrowse_Ctrl_F4(object sender, EventArgs e) { Copy(); }
        void ToolBar_Cm_Copy() { Copy(); }

        void ToolBar_Cm_In() { In(); }

        void ToolBar_Cm_Xoa() { Xoa(); }

        void ToolBar_Cm_Sua() { Sua(); }

        void ToolBar_Cm_Moi() { Them(); }

        /// <summary>
        /// Opens the selected row read-only; it needs a selected row and is ignored while another
        /// action is in progress.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }
        void oBrowse_F3(object sender, EventArgs e) { Sua(); }
        /// <summary>
        /// Opens the selected row for editing under mode AddOrDelete, which newForm saves as an
        /// update of the existing record.
        /// </summary>
        void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.AddOrDelete;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }
        void oBrowse_F4(object sender, EventArgs e) { Them(); }
        /// <summary>
        /// Starts a new record under mode Edit, which GetRow answers with an empty table and
        /// newForm saves as an insert; it needs no selected row.
        /// </summary>
        void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Edit;
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }
        /// <summary>
        /// Loads the selected row as a template; newForm sets its id to -1 and saves it as an
        /// insert.
        /// </summary>
        void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }
        void oBrowse_F7(object sender, EventArgs e) { In(); }
        /// <summary>
        /// Selects the browse's full_field columns from the view and loads the report named by
        /// rep_file. It passes the grid's data and dsReport by ref to DSCopyWithFilter before the
        /// preview.
        /// </summary>
        void In()
        {
            SqlCommand sqlCommand = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            var dsReport = Sql.ExcuteReader(sqlCommand);
            SmReport4.ReportManager oReport = new SmReport4.ReportManager(CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsReport, 0);
            oReport.Preview(dsReport);
        }

        void oBrowse_F8(object sender, EventArgs e) { Xoa(); }
        /// <summary>
        /// Deletes the selected row after a permission check and a Yes/No prompt that defaults to
        /// No; the mode is cleared and the grid reloaded whatever the answer.
        /// </summary>
        void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            // Key and mode are set before the check because GetRow, called by deleteRowByKey,
            // reads both.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(currActionTask, StartupBase.Menu_Id))
            {
                if (ExMessageBox.Show(1035, "Có chắc chắn xóa không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes) deleteRowByKey(sqlTableName);
            }
            else ExMessageBox.Show(1045, "Không có quyền xóa [" + TableName + "]!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            currActionTask = ActionTask.None;

            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// Re-reads the row from the write table by the current key, since mode Delete takes
        /// GetRow's keyed branch, and deletes it only if found; a failed query or empty result
        /// deletes nothing.
        /// </summary>
        void deleteRowByKey(string tableName)
        {
            var row = GetRow(tableName);
            if (row != null && row.Rows.Count > 0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, row.Rows[0]);
        }
        /// <summary>
        /// Opens the dialog with the mode and key passed in instead of taken from the grid. Returns
        /// the table holding the saved row, or null after a cancel, a refused permission or no
        /// save. Clearing LastEditRow first keeps an earlier save from being returned.
        /// </summary>
        public DataTable Extend_oBrowse_Command(ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditRow = null;
            if (SysFunc.CheckPermission(currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Edit:
                        try
                        {
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            showWindow();
                        }
                        catch (Exception ex) { ErrorLog.CatchMessage(ex); currActionTask = ActionTask.None; }
                        break;
                    case ActionTask.AddOrDelete:
                        try
                        {
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex) { ErrorLog.CatchMessage(ex); currActionTask = ActionTask.None; }
                        break;
                    case ActionTask.View:
                        try
                        {
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            showWindow();
                        }
                        catch (Exception ex) { ErrorLog.CatchMessage(ex); currActionTask = ActionTask.None; }
                        break;
                    case ActionTask.Copy:
                        try
                        {
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            showWindow();
                        }
                        catch (Exception ex) { ErrorLog.CatchMessage(ex); currActionTask = ActionTask.None; }
                        break;
                    // Any other mode, such as Delete or None, opens nothing.
                    default:
                        currActionTask = ActionTask.None;
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(1050, "Không có quyền [" + titleWindow.ToLower() + "]!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // By this point showWindow has already reset the mode to None.
            if (LastEditRow == null) return null;
            else return LastEditRow.Table;
        }

        /// <summary>
        /// Opens newForm after a permission check. View mode gets a read-only form and the other
        /// three modes an editable one. After a non-view dialog closes with OK and a saved row, the
        /// browse reloads on that row. Always ends with the mode set to None so the next action can
        /// start.
        /// </summary>
        void showWindow()
        {
            if (SysFunc.CheckPermission(currActionTask, StartupBase.Menu_Id))
            {
                newForm wnd = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View: wnd.EnableEditMode(false); break;
                    case ActionTask.AddOrDelete: wnd.EnableEditMode(true); break;
                    case ActionTask.Copy: wnd.EnableEditMode(true); break;
                    case ActionTask.Edit: wnd.EnableEditMode(true); break;
                }
                wnd.ShowDialog();
                // After a successful OK, newForm has already set the mode to None, so this test
                // passes for saves, while a View dialog keeps View and skips the reload.
                if (currActionTask != ActionTask.View)
                {
                    if (wnd.IsCancel == false && LastEditRow != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditRow);
                }
            }
            else ExMessageBox.Show(1055, "Không có quyền [" + titleWindow.ToLower() + "]!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            currActionTask = ActionTask.None;
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable newDataTable = null;
            SqlCommand cmd = new SqlCommand();
            // Get data -> newDataTable (dmthue93)
            try
            {
                string query = "select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Edit)//Trường hợp thêm mới
                {
                    query += "1=0";
                }
                else
                {
                    DataTable sqlFieldList = ListFunc.GetSqlTableFieldList(sqlTableName);
                    string[] currSqlTableKeyArray = currSqlTableKey.Split(';');
                    string[] sqlTableKeyAttay = SqlTableKey.Split(';');
                    for (int i = 0; i < sqlTableKeyAttay.Count(); i++)
                    {
                        if (i > 0) query += " and";
                        // The field-list row for this column supplies the data type of the
                        // parameter.
                        DataRow[] fieldDic = sqlFieldList.Select("name='" + sqlTableKeyAttay[i] + "'");
                        query += " " + sqlTableKeyAttay[i] + "=@" + sqlTableKeyAttay[i];

                        cmd.Parameters.Add("@" + sqlTableKeyAttay[i], ListFunc.GetSqlDBType(fieldDic[0]["datatype"].ToString())).Value = currSqlTableKeyArray[i];
                    }
                }
                cmd.CommandText = query;
                newDataTable = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex) { ErrorLog.CatchMessage(ex); }
            return newDataTable;
        }

        /// <summary>
        /// Returns the first row ordered by loai_nh and then ma_nh, both descending, or null on
        /// SqlException.
        /// </summary>
        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable newDataTable = null;
            // Get data -> newDataTable (dmthue93)
            try
            {
                string query = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = query;
                    newDataTable = Sql.ExcuteReader(cmd).Tables[0];
                }
            }
            catch (SqlException ex) { ErrorLog.CatchMessage(ex); }
            return newDataTable;
        }
    }
}
