/*
 * Shows a browse grid over the dmvv table, keyed by ma_vv, and lets the user view, edit, add,
 * copy, re-key, print and delete rows from function keys or toolbar buttons. Each action checks
 * the shared static currActionTask is None, stores the active row's key in currSqlTableKey, sets
 * titleWindow and calls showWindow, which checks permission and opens newForm modally, then
 * reloads the grid from LastEditTable. GetRow turns currSqlTableKey into a parameterized select,
 * and CheckMavvMe validates a code against its parent code by prefix. Extend_oBrowse_Command opens
 * the same form from a lookup and returns LastEditTable. When the browse closes, Run recomputes
 * every row's is_ma_vv_me flag.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.SqlClient;

using System.Windows;
using JalroTra;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using SysLib;
using SmReport;
using FrameBrowse = LorlaNor.SM.FrameBrowse;
using Sql = JalroTra.Sql;

namespace ZCCOVV
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu row for Menu_Id, loaded in Run; its ma_phan_he, bar, bar2 and rep_file columns are
        /// read in this class.
        /// </summary>
        public static DataRow CommandInfo;
        public static string sqlTableName = "dmvv"; //ten bang trong sql
        public static string sqlTableView = "v_dmvv"; //ten view
        public static string SqlTableKey = "ma_vv"; //field value dung de xac dinh khi query
        public static string SqlTableObjectName = "ten_vv";//field value dung de hien thi voi user
        /// <summary>
        /// Replaced in Run by a label chosen from M_LAN, so this initial value only lasts until Run
        /// starts.
        /// </summary>
        public static string TableName = "dự án, công trình"; //tai-lieu co nhieu ten goi boi tot gay su~ hieu lam => hay goi no bang ten mo ta
        /// <summary>
        /// Shared guard for the browse actions: each one returns at once unless this is None, so
        /// only one action can be in progress at a time.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// GetRow splits this on ';' and pairs each part by position with the names in SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = String.Empty; // neu = String.Empty se la them
        public static string titleWindow = String.Empty; // tieu de cua ban nhap lieu
        /// <summary>
        /// Created in Run; showWindow tests it for null before reloading the grid.
        /// </summary>
        public static FrameBrowse.FrameBrowse oBrowse;
        /// <summary>
        /// Set to true by Extend_oBrowse_Command; nothing in this class sets it back to false.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Cleared by Extend_oBrowse_Command, read by showWindow to reload the grid from its first
        /// row, and returned to the lookup caller.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static string M_ma_nt0;
        /// <summary>
        /// When this is anything other than "1", CheckMavvMe also runs the database checks for
        /// overlapping codes.
        /// </summary>
        public static string M_CHECK_LONG = string.Empty;

        public override void Run()
        {
            Namespace = "ZCCOVV";
            try
            {
                // M_LAN "V" selects the Vietnamese label; any other value selects the English one.
                TableName = (M_LAN.Equals("V")) ? "dự án" : "project";
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Options and CommandInfo are loaded before the checks below, and CheckMavvMe
                // later relies on M_CHECK_LONG set here.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_CHECK_LONG = JalroTra.Sys.Option["M_CHECK_LONG"].ToString().Trim();
                // With no command row for this menu, the whole application shuts down instead of
                // opening the browse.
                if (CommandInfo == null)
                {
                    Application.Current.Shutdown();
                    return;
                }
                // Only a command whose trimmed ma_phan_he is exactly "CO2" may continue; any other
                // module code also shuts the application down.
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("CO2"))
                {
                    Application.Current.Shutdown();
                    return;
                }

                oBrowse = new FrameBrowse.FrameBrowse(SysObj, "dmvv0");
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                
                // For a non-"V" language the title from bar replaced just above is overwritten
                // with bar2.
                if ( M_LAN != "V")
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                /*--------------- Gan command F key -----------------*/
                oBrowse.F2 += new FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                // The key bindings are F2 for view, F3 for Sua, F4 for Them, Ctrl+F4 for Copy, F6
                // for DoiMa, F7 for In and F8 for Xoa.
                oBrowse.F3 += new FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                /*------------------ gan command cho  nut tren toolbar---------------*/
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                // The toolbar buttons call the same methods as the keys, so both paths go through
                // the same currActionTask and permission checks.
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = "ZCCOVVBrowse";
                // ShowDialog blocks until the browse closes, so the flag update below runs only
                // after the user has finished.
                oBrowse.ShowDialog();

                // Sets is_ma_vv_me to 0 on every row, then to 1 on each row whose ma_vv is another
                // row's ma_vv_me; with A as parent of A01, A gets 1 and A01 gets 0.
                SysObj.ExcuteNonQuery(new SqlCommand("UPDATE dmvv SET is_ma_vv_me = 0;UPDATE a SET is_ma_vv_me = 1 FROM dmvv a JOIN dmvv b ON a.ma_vv = b.ma_vv_me"));

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so Run ends normally after a failure.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        //---------------------------------------------------------------
        #region Buttons and F keys
        //---------------------------------------------------------------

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

        void oBrowse_F2(object sender, EventArgs e)
        {
            // A second action while one is running is ignored rather than queued.
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            // Trim strips padding from the key value, since the key is later bound as a Char
            // parameter.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        private void Sua()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            // Counts rows that name this row as their ma_vv_me, meaning the rows that have it as
            // parent.
            string sSql = string.Format("select count(*) from {0} where ma_vv_me = @ma_vv_me", sqlTableName);
            SqlCommand scCount = new SqlCommand(sSql);
            scCount.Parameters.Add("@ma_vv_me", SqlDbType.Char).Value = currSqlTableKey;
            int count = Convert.ToInt32(SysObj.ExcuteScalar(scCount));
            // If the row has children, the user must confirm, and the default answer is No;
            // answering No resets currActionTask so the browse accepts new actions.
            if (count > 0 && JalroTra.ExMessageBox.Show(3674, SysObj, string.Concat("Dự án [", currSqlTableKey, "] có dự án con, có sửa không?"), "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                currActionTask = ActionTask.None; return;
            } 
            showWindow();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;

            // On Add, the active row's key is still recorded when it is a data record; with no
            // active record or a non-data record the key stays empty. GetRow ignores the key in
            // Add mode.
            bool ok = oBrowse.ActiveRecord != null && ((DataRecord)oBrowse.ActiveRecord).RecordType == RecordType.DataRecord;
            currSqlTableKey = (ok) ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : String.Empty;
            titleWindow = (M_LAN.Equals("V")) ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }
        private void Copy()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            // Copy skips the child check that Sua runs and uses the same title as Add.
            currActionTask = ActionTask.Copy;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }
        private void DoiMa()
        {
            // DoiMa never sets currActionTask; it only reads it as a guard.
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            // Changing a code is allowed by the Edit permission; there is no separate right for
            // it.
            if (!CheckPermission(ActionTask.Edit, Menu_Id))
            {
                ExMessageBox.Show(1213, "Không có quyền đổi mã!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            // Only rows with no children can be re-keyed.
            if (CheckIsVvMe(currSqlTableKey.Trim()) > 0)
            {
                JalroTra.ExMessageBox.Show(3240, SysObj, "Không phải dự án chi tiết không đổi được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        
            DataRecord row = oBrowse.ActiveRecord;
            // The grid cell is trimmed in place before its value is read as the old value.
            row.Cells[SqlTableKey].Value = row.Cells[SqlTableKey].Value.ToString().Trim();
            String oldValue = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            string ten_vv = oBrowse.ActiveRecord.Cells[(M_LAN.Equals("V"))?"ten_vv":"ten_vv2"].Value.ToString().Trim();
            // The parent code comes from the row's underlying DataRowView, not from a grid cell.
            string ten_cha = ((DataRowView)oBrowse.ActiveRecord.DataItem)["ma_vv_me"].ToString().Trim();
            frmChangeListId f = new frmChangeListId(SysObj, oldValue, ten_cha, ten_vv);
            f.txtOldValue.Text = oldValue;
            f.txtNewValue.Text = oldValue;
            f.oBrowse = oBrowse;
            f.Title = (M_LAN.Equals("V")) ? "Doi ma du an" : "Change project code";

            f.ShowDialog();
        }

        private Boolean CheckPermission(ActionTask action, string menuId)
        {
            return SysFunc.CheckPermission(SysObj, action, menuId);
        }
        /// <summary>
        /// Returns how many rows have ma_vv as their ma_vv_me; if the query fails it logs the error
        /// and returns 0, the same result as having no children.
        /// </summary>
        public static int CheckIsVvMe(string ma_vv)
        {
            int rows = 0;
            try
            {
                SqlCommand sc = new SqlCommand("select count(*) from dmvv where ma_vv_me = @ma_vv");
                sc.Parameters.Add("@ma_vv", SqlDbType.Char).Value = ma_vv;
                rows = (int) SysObj.ExcuteScalar(sc);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return rows;
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            SqlCommand sqlCom = new SqlCommand();
            // Selects the browse's field list from the view v_dmvv rather than from the base
            // table.
            sqlCom.CommandText = "select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView;
            DataSet dsReport = SysObj.ExcuteReader(sqlCom);
            ReportManager rpManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // Copy du lieu tu grid vao.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsReport, 0);
            rpManager.Preview(dsReport);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            // The key is captured before the state changes so both the stored procedure and the
            // child count use it.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            currActionTask = ActionTask.Delete;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // The key's parameter name is built from SqlTableKey, so it is @ma_vv here; a
                    // result above 0 lets the delete go ahead, while 0 takes the refusal branch
                    // below.
                    SqlCommand sc = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    sc.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                    sc.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    int rows = (int)SysObj.ExcuteScalar(sc);
                    if (rows > 0)
                    {
                        //Kiểm tra xem có dự án con không
                        sc.CommandText = string.Format("select count(*) from {0} where ma_vv_me = @{1}", sqlTableName, SqlTableKey);
                        int count = Convert.ToInt32(SysObj.ExcuteScalar(sc));
                        if (count > 0)
                        {
                            ExMessageBox.Show(3678, SysObj, string.Concat("Dự án [", currSqlTableKey,"] đã có dự án con, không được xóa!"),
                                 "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else if (JalroTra.ExMessageBox.Show(3675, SysObj, "Có chắc chắn xóa không?",
                             "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            deleteRowByKey(sqlTableName);

                        }
                    }
                    else
                    {
                        ExMessageBox.Show(3680, SysObj, "Đã có phát sinh không được xóa!",
                             "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(3685, SysObj, "Không có quyền xóa [" + TableName + "]!",
                             "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Runs on every branch, whether the row was deleted, refused or not permitted, so the
            // browse is always released and refreshed.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        private void deleteRowByKey(string tableName)
        {
            // currActionTask is Delete at this point, so GetRow builds a keyed select rather than
            // the empty Add query.
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first matching row is passed on for deletion.
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
            }
        }
        /// <summary>
        /// Lúc gọi lookupedit sẽ tự hiển thị form xem 
        /// Hàm cần sửa tableName, SqlTableKey, SqlTableObjectName, SqlTableKey
        /// Current_Ma_kh: key của bản ghi cần hiển thị khi gọi
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Mode becomes the shared action state, so the permission check and newForm see the
            // lookup's mode.
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    // Replaces the shared SysObj with the caller's object for every later call in
                    // this class.
                    StartupBase.SysObj = SysObj;
                    // A null Current_Ma_kh makes Trim throw; the catch below logs it, resets
                    // currActionTask and the method returns a null LastEditTable.
                    currSqlTableKey = Current_Ma_kh.Trim();
                    // Modes other than the four below leave titleWindow as it was from the
                    // previous action.
                    switch (Mode)
                    {
                        case ActionTask.Add:
                            titleWindow = (M_LAN.Equals("V")) ? "Thêm " + TableName : "Add new " + TableName;
                            break;
                        case ActionTask.Copy:
                            titleWindow = (M_LAN.Equals("V")) ? "Thêm " + TableName : "Add new " + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = (M_LAN.Equals("V")) ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case ActionTask.View:
                            titleWindow = (M_LAN.Equals("V")) ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }
                    showWindow();
                    // Returns whatever LastEditTable holds once the modal form has closed; it
                    // stays null unless something sets it during showWindow.
                    return LastEditTable;
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    currActionTask = ActionTask.None;
                }

            }
            else
            {
                ExMessageBox.Show(3690, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                             "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }
        private void showWindow()
        {
            // Permission is checked again for the current action, so callers that already checked
            // still pass through here.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm f = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        // View opens the form read-only; Edit, Copy and Add open it editable.
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        f.EnableEditMode(true);
                        break; case ActionTask.Copy:
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        f.EnableEditMode(true);
                        break;
                }
                f.ShowDialog();

                
                // A read-only view changes nothing, so the grid is not reloaded.
                if (currActionTask == ActionTask.View) return;
                // Only the first row of LastEditTable is passed to ReloadData.
                if (LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(3695, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                             "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }


        #endregion
        /// <summary>
        /// Returns an empty table with the table's columns for Add, the rows matching
        /// currSqlTableKey otherwise, or null if the SQL fails.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable curr_Row = null;


            SqlCommand sc = new SqlCommand();

            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                // WHERE 1=0 never matches, so Add gets the column layout without any data.
                if (currActionTask == ActionTask.Add) sql = sql + "1=0";
                else
                {
                    // The field list supplies each key column's datatype, so each parameter gets a
                    // matching SQL type.
                    DataTable dtField = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    // Values and names are paired by position; with SqlTableKey "ma_vv" and key
                    // "A01" the query is "select * from dmvv where ma_vv=@ma_vv" with @ma_vv set
                    // to "A01", and two keys "a;b" with "1;2" give "a=@a and b=@b".
                    string[] v = currSqlTableKey.Split(';');
                    string[] k = SqlTableKey.Split(';');
                    int count = k.Count();
                    for (int i = 0; i < count; i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] row = dtField.Select("name='" + k[i] + "'");
                        sql = sql + " " + k[i] + "=@" + k[i];
                        sc.Parameters.Add("@" + (k[i]), ListFunc.GetSqlDBType(row[0]["datatype"].ToString())).Value = v[i];
                    }
                }
                sc.CommandText = sql;
                curr_Row = (DataTable)SysObj.ExcuteReader(sc).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return curr_Row;
        }

        /// <summary>
        /// kiểm tra dự án có nằm trong dự án mẹ
        /// </summary>
        public static Boolean CheckMavvMe(string old_ma_vv, string new_ma_vv, string ma_vv_me)
        {
            // With no parent declared, the new code must not overlap any other code as a prefix in
            // either direction, unless M_CHECK_LONG is "1".
            if (String.IsNullOrEmpty(ma_vv_me))
            {
                if (M_CHECK_LONG != "1")
                {
                    // Counts other codes that are a prefix of the new code, or that start with it;
                    // for example an existing "A" rejects a new top-level "A01".
                    string sqlCheckAllData = string.Format("select count(*) from dmvv where (@new_ma_vv like (rtrim({0})+'%') or {0} like @new_ma_vv + '%') and {0} <> @new_ma_vv", SqlTableKey);
                    SqlCommand scCheckAllData = new SqlCommand();
                    scCheckAllData.Parameters.Add("@new_ma_vv", SqlDbType.VarChar).Value = new_ma_vv ?? string.Empty;
                    // On a rename, the row's old code is excluded so that it does not count as an
                    // overlap with itself.
                    if (!String.IsNullOrEmpty(old_ma_vv) && old_ma_vv != new_ma_vv)
                    {
                        sqlCheckAllData = string.Concat(sqlCheckAllData, string.Format(" and {0} <> @old_ma_vv", SqlTableKey));
                        scCheckAllData.Parameters.Add("@old_ma_vv", SqlDbType.VarChar).Value = old_ma_vv;
                    }
                    scCheckAllData.CommandText = sqlCheckAllData;
                    int countAllData = Convert.ToInt32(SysObj.ExcuteScalar(scCheckAllData));
                    if (countAllData > 0)
                    {
                        ExMessageBox.Show(3611, SysObj, "Dự án lồng nhau hoặc khai báo không đúng dự án mẹ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    } 
                }
                
            }
            else
            {
                // With a parent, the new code must start with the parent code using an ordinal
                // comparison, so parent "A01" accepts "A01001" and rejects "A02001".
                if (!new_ma_vv.StartsWith(ma_vv_me, StringComparison.InvariantCulture))
                {
                    ExMessageBox.Show(3612, SysObj, "Khai báo không đúng mã dự án mẹ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (M_CHECK_LONG != "1")
                {
                    // Among overlapping codes no longer than the new one, meaning its prefixes,
                    // descending order picks the longest. For existing A and A01 with a new code
                    // A01001, it picks A01.
                    string sqlCheckAllData = string.Format("select TOP 1 ma_vv from dmvv where (@new_ma_vv like (rtrim({0})+'%') or {0} like @new_ma_vv + '%') and {0} <> @new_ma_vv AND LEN(ma_vv) <= LEN(@new_ma_vv) ORDER BY ma_vv desc", SqlTableKey);
                    SqlCommand scCheckAllData = new SqlCommand(sqlCheckAllData);
                    scCheckAllData.Parameters.Add("@new_ma_vv", SqlDbType.VarChar).Value = new_ma_vv;
                    DataSet reader = Sql.ExcuteReader(scCheckAllData);
                    string ma_vv = string.Empty;
                    if (reader.Tables.Count > 0 && reader.Tables[0].Rows.Count > 0) ma_vv = reader.Tables[0].Rows[0]["ma_vv"].ToString().Trim();
                    // The longest existing prefix must be exactly the declared parent; in the
                    // A01001 example a declared parent of "A" fails because A01 sits between them,
                    // and finding no prefix at all also fails.
                    if (string.IsNullOrEmpty(ma_vv) || !ma_vv.Equals(ma_vv_me))
                    {
                        ExMessageBox.Show(3611, "Dự án lồng nhau hoặc khai báo không đúng dự án mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    } 
                }
            }
            return true;
        }
    }
}
