/*
 * Runs the project list screen: it opens a browse grid over the project table and maps function
 * keys and toolbar buttons to view, edit, add, copy, change code, print and delete. When the grid
 * closes, it recomputes the parent and child flags. Static fields carry state between the browse
 * handlers, the modal edit form and the static helpers. Most handlers refuse to start while
 * currActionTask is not None, set the action, key and title, then call showWindow. GetRow and
 * deleteRowByKey read currActionTask and currSqlTableKey, so those must be set before the calls.
 * Extend_oBrowse_Command lets another screen open the same form without the grid and get the
 * edited rows back in LastEditTable.
 */
using SysLib;
using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;

using SmErrorLib;
using DalnoLio;
using ZalsaNex;
using Sql = DalnoLio.Sql;
using ListFunc = LordeVik.ListFunc;
using SmDefine;
using LorlaNor;
using SmReport4;

using LorlaNor.SM.FrameBrowse;

namespace COVV
{
    /// <summary>
    /// The fields are static, so every instance and the static helpers share one action state, one
    /// current key and one browse reference.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// This is the physical table used for permission checks, deletes, code changes and key
        /// lookups. Only In reads sqlTableView.
        /// </summary>
        public static string sqlTableName = "dmvv";
        public static string sqlTableView = "v_dmvv";
        public static string SqlTableKey = "ma_vv";
        public static string SqlTableObjectName = "ten_vv";
        /// <summary>
        /// This is only the default; Run replaces it with the Vietnamese or English noun that M_LAN
        /// selects.
        /// </summary>
        public static string TableName = "dự án";

        //Biến này được  sử dụng bởi button "Add.." trong màn hình
        //Xác định trạng thái:Add,Edit,View 
        public static ActionTask currActionTask = ActionTask.None;

        //Sử dụng cho trường hợp IsLoadFromLookUp=false
        public static string currSqlTableKey = string.Empty;

        //Biến này sử dụng đưa vào tiêu đề của màn hình
        public static string titleWindow = string.Empty;

        // Biến này mặc định là false
        // Trong trường hợp là true 
        // thì chương trình được load từ màn hình khác
        public static bool IsLoadFromLookUp = false;

        // Sử dụng để trả về giá trị
        public static DataTable LastEditTable = null;

        // Thông tin dòng lệnh
        public static DataRow CommandInfo;

        /// <summary>
        /// This stays null when the form is opened only through Extend_oBrowse_Command, which is
        /// why showWindow checks it before reloading the grid.
        /// </summary>
        public static FrameBrowse oBrowse;

        /// <summary>
        /// Builds the browse, wires its events and blocks on it. After the browse is closed, it
        /// rebuilds the hierarchy flags.
        /// </summary>
        public override void Run()
        {
            // Set first, before any lookups that depend on this module's identity.
            Namespace = "COVV";
            try
            {

                // M_LAN "V" selects Vietnamese; any other value gives English.
                TableName = M_LAN.Equals("V") ? "dự án" : "project";

                // Command info comes from the menu id. If none is found, the application is asked
                // to shut down.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                    Application.Current.Shutdown();
                
                // Kiểm tra ma_phan_he
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("CO2"))
                {
                    // When the subsystem code is not CO2, the app shuts down unless the current
                    // process is named ZalnoVel. In both cases Run returns without showing the
                    // grid.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                // The grid layout comes from the browse definition "dmvv0".
                oBrowse = new FrameBrowse(SysObj, "dmvv0");

                (oBrowse.frmBrw as Window).Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // For any language other than "V", the window title is replaced with the second
                // title column.
                if (M_LAN != "V")
                    (oBrowse.frmBrw as Window).Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // The key map is F2 view, F3 edit, F4 add, Ctrl+F4 copy, F6 change code, F7 print
                // and F8 delete.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);

                //Them function F6
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);

                //Them function F8 
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                //Add ToolBar
                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                // Toolbar buttons call the same methods as the keys, so they share the same
                // guards.
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_In += ToolBar_Cm_In;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += ToolBar_Cm_DoiMa;

                (oBrowse.frmBrw as JalroTra.Form).LanguageID = "COVVBrowse";

                // This call is modal, so the UPDATE below runs once, after the user leaves the
                // grid.
                oBrowse.ShowDialog();

                // Every row is first reset to is_ma_vv_me=0, vv_ct=1. Then each row named as
                // ma_vv_me by another row gets 1 and 0. Example: B.ma_vv_me='A' turns A into 1/0,
                // while B keeps 0/1.
                Sql.ExcuteNonQuery("UPDATE dmvv SET is_ma_vv_me = 0,vv_ct = 1;UPDATE a SET is_ma_vv_me = 1,vv_ct = 0 FROM dmvv a JOIN dmvv b ON a.ma_vv = b.ma_vv_me");
            }
            catch (System.Exception Exc)
            {
                // Errors are logged and not rethrown, so Run always returns normally.
                ErrorLog.CatchMessage(Exc);
            }

        }

        private void oBrowse_Ctrl_F4(Object sender, EventArgs e)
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

        /// <summary>
        /// View needs a selected record and no action in progress.
        /// </summary>
        private void oBrowse_F2(Object sender, EventArgs e)
        {
            //Xem thông tin
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            else
            {
                currActionTask = ActionTask.View;
                // The key is trimmed because GetRow binds it as a parameter value in its lookup.
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? ("Xem thông tin " + TableName) : ("View " + TableName + " information");
                showWindow();
            }
        }
        private void oBrowse_F3(Object sender, EventArgs e)
        {
            Sua();
        }
        private void Sua()
        {
            //Sửa 
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            else
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? ("Sửa thông tin " + TableName) : ("Edit " + TableName + " information");
                showWindow();
            }
        }
        private void oBrowse_F4(Object sender, EventArgs e)
        {
            Them();
        }
        private void Them()
        {
            if (currActionTask != ActionTask.None)
                return;
            else
            {
                currActionTask = ActionTask.Add;
                // Add works without a selection. The key is filled only when the active record is
                // a data row; otherwise it is empty. GetRow ignores it in Add mode anyway.
                currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
                titleWindow = M_LAN.Equals("V") ? ("Thêm " + TableName) : ("Add new " + TableName);
                showWindow();
            }
        }
        private void Copy()
        {
            //Copy
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            else
            {
                // Copy uses the Add title but keeps its own mode, so GetRow loads the source row
                // by key instead of returning an empty table.
                currActionTask = ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? ("Thêm " + TableName) : ("Add new " + TableName);
                showWindow();
            }
        }
        private void oBrowse_F6(Object sender, EventArgs e)
        {
            // Đổi mã
            DoiMa();
        }
        private void DoiMa()
        {
            // Đổi mã
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            else
            {
                // Cắt khoảng cách
                var ActiveRecord = oBrowse.ActiveRecord;
                // The trimmed code is written back into the grid cell, because ChangeListID reads
                // the cell again and must see the same value.
                ActiveRecord.Cells[SqlTableKey].Value = ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                // When CheckCanF6 returns false, the user must confirm; No is the default button
                // and cancels.
                if (!SysFunc.CheckCanF6(sqlTableName, currSqlTableKey))
                {
                    if (ExMessageBox.Show(4460, "Mã dự án đã có phát sinh trong kỳ khóa sổ. Có chắc chắn đổi mã không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                }

                var TableNameUpper = M_LAN.Equals("V") ? ("Doi/Gop ma " + TableName) : ("Change/Combine " + TableName + " code");
                // Element [1] holds a column name at this point; ChangeListID replaces it with
                // that cell's value.
                var TitleAndName = new string[] { TableNameUpper, M_LAN.Equals("V") ? "ten_vv" : "ten_vv2" }; // [1] tên tiếp đầu ngữ tiếng việt hoặc tiếng anh

                // DoiMa never sets currActionTask, so the guard only stops it while another action
                // is open.
                ChangeListID(sqlTableName, oBrowse, SqlTableKey, TitleAndName);
            }
        }

        private void oBrowse_F7(Object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // The column list is taken from the browse definition's full_field and selected from
            // the view.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = $"select {SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString())} from {sqlTableView}";
            DataSet ds = Sql.ExcuteReader(cmd);

            ReportManager oRep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            // The grid's current data and the query result go to DSCopyWithFilter by reference.
            // The returned dataset is previewed with the report file from the command info.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            oRep.Preview(ds);
        }

        private void oBrowse_F8(Object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            else
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                // Delete is set before the permission check because CheckPermission is given the
                // action. It also makes GetRow filter by key later.
                currActionTask = ActionTask.Delete;
                if ((LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id)))
                {
                    try
                    {
                        // Because the parameter name comes from SqlTableKey, the procedure
                        // receives @ma_dm (the table name) and @ma_vv (the code).
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                        int Temp = (int)Sql.ExcuteScalar(cmd);

                        // Any row in dmvvvv whose ma_vv_gt equals the code blocks deletion,
                        // whatever CheckDeleteListId returned.
                        SqlCommand cmd2 = new SqlCommand("SELECT 1 FROM dmvvvv WHERE ma_vv_gt = @ma_vv_gt");
                        cmd2.Parameters.Add("@ma_vv_gt", SqlDbType.NVarChar).Value = currSqlTableKey;
                        var dt = Sql.ExcuteReader(cmd2);
                        if (dt.Tables[0].Rows.Count > 0)
                        {
                            ExMessageBox.Show(4301, "Đã có phát sinh số liệu. Nếu cần xóa thì dùng chức năng F6 - Đổi/Gộp mã", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // This early return skips the reset and reload at the end of the
                            // method, so the state is cleared here.
                            currActionTask = ActionTask.None;
                            return;
                        }

                        // A result above 0 allows deletion after confirmation; 0 or less shows the
                        // "already has data" message.
                        if (Temp > 0)
                        {
                            if (ExMessageBox.Show(3675, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                deleteRowByKey(sqlTableName);
                        }
                        else
                            ExMessageBox.Show(4301, "Đã có phát sinh số liệu. Nếu cần xóa thì dùng chức năng F6 - Đổi/Gộp mã", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch (SqlException error)
                    {
                        ErrorLog.CatchMessage(error);
                    }
                }
                else
                {
                    ExMessageBox.Show(3685, "Không có quyền xóa [" + TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // The state reset and grid reload run after a deletion, a refusal or a logged SQL
                // error.
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }
        private void deleteRowByKey(string tableName)
        {
            // The row is read again from the database by key, and the first row is passed to the
            // delete helper. Nothing happens if no row is found.
            DataTable dataTable = GetRow(tableName);
            if (dataTable != null && dataTable.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dataTable.Rows[0], StartupBase.SysObj);
        }

        #region "Extend oBrowse"

        //Function tới màn hình browse lookup
        //Hàm này được gọi lại trên màn macro có trường call look up
        //'Thủ tục dùng chung cho các màn mở từ browse khác, được gọi lại trên các màn lookup
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {            
            // LastEditTable is static and is cleared here, so the caller receives only what this
            // call's form left in it.
            currActionTask = Mode;
            LastEditTable = null;
            if ((LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id)))
            {
                // The flag is set to true here and not set back in this method.
                IsLoadFromLookUp = true;
                try
                {
                    // The caller's system object replaces the shared one for everything that
                    // follows.
                    StartupBase.SysObj = SysObj;
                    currSqlTableKey = Current_Ma_kh.Trim();
                    // Delete and other modes leave titleWindow as it was before this call.
                    switch (Mode)
                    {
                        case ActionTask.Add:
                            titleWindow = M_LAN.Equals("V") ? ("Thêm " + TableName) : ("Add new " + TableName);
                            break;
                        case ActionTask.Copy:
                            titleWindow = M_LAN.Equals("V") ? ("Thêm " + TableName) : ("Add new " + TableName);
                            break;
                        case ActionTask.Edit:
                            titleWindow = M_LAN.Equals("V") ? ("Sửa thông tin " + TableName) : ("Edit " + TableName + " information");
                            break;
                        case ActionTask.View:
                            titleWindow = M_LAN.Equals("V") ? ("Xem thông tin " + TableName) : ("View " + TableName + " information");
                            break;
                    }
                    showWindow();
                }
                catch (System.Exception Exc)
                {
                    ErrorLog.CatchMessage(Exc);
                }
            }
            else
            {
                ExMessageBox.Show(3690, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // The result is null when permission is refused or when the form left nothing in
            // LastEditTable.
            return LastEditTable;
        }

        //Bắt đầu gọi màn hình
        private void showWindow()
        {            
            //Kiểm tra cách gọi có hợp lệ từ quyền Menu là ai(Admin) 
            if ((LorlaNor.SysFunc.CheckPermission(SysObj,currActionTask, Menu_Id)))
            {
                // The form is read-only only for View; Edit, Copy and Add enable editing.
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
                }
                // This call is modal; the code below runs after the form closes.
                newForm.ShowDialog();
                // View never changes data, so no reload is needed.
                if (currActionTask == ActionTask.View)
                    return;
                // The grid is reloaded at the first edited row only if the user did not cancel,
                // the form produced rows, and a grid exists.
                if (!newForm.IsCancel && LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(3695, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        #endregion
        /// <summary>
        /// Builds "select * from &lt;table&gt; where ..." for the current key, or an empty result
        /// in Add mode. On an SqlException it logs the error and returns null.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tempTable = null;
            SqlCommand sqlCommand = new SqlCommand();
            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                // The condition 1=0 returns no rows but keeps the table's columns, which Add mode
                // needs.
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    // The column list supplies each key's SQL type, so the parameter is bound with
                    // the column's real type.
                    DataTable tableField = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    string[] keyValues;
                    string[] keys;
                    keyValues = currSqlTableKey.Split(';');
                    keys = SqlTableKey.Split(';');
                    // With SqlTableKey "a;b" and currSqlTableKey "1;2", this builds " a=@a and
                    // b=@b" with @a="1" and @b="2". With the single key ma_vv it builds "
                    // ma_vv=@ma_vv".
                    for (int i = 0; i < keys.Count(); i++)
                    {
                        if (i > 0)
                            sql += " and";
                        var row = tableField.Select("name='" + keys[i] + "'");
                        sql += " " + keys[i] + "=@" + keys[i];
                        sqlCommand.Parameters.Add("@" + keys[i], ListFunc.GetSqlDBType(row[0]["datatype"].ToString())).Value = keyValues[i];
                    }
                }
                sqlCommand.CommandText = sql;
                tempTable = Sql.ExcuteReader(sqlCommand).Tables[0];
            }
            catch (SqlException error)
            {
                ErrorLog.CatchMessage(error);
            }
            return tempTable;
        }

        /// <summary>
        /// Checks a project code against the hierarchy by code prefix. It shows a message and
        /// returns false when the code nests wrongly.
        /// </summary>
        public static bool CheckMavvMe(string old_ma_vv, string new_ma_vv, string ma_vv_me)
        {
            if (string.IsNullOrEmpty(ma_vv_me))
            {
                // With no parent code, it counts other codes that are a prefix of the new code or
                // start with it. Example: existing A1 and new A12 gives a count of 1 and a
                // rejection.
                var cmd = new SqlCommand(string.Format("select count(*) from dmvv where (@new_ma_vv like (rtrim({0})+'%') or {0} like @new_ma_vv+'%') and {0} <> @new_ma_vv", SqlTableKey));
                cmd.Parameters.Add("@new_ma_vv", SqlDbType.NVarChar).Value = new_ma_vv ?? string.Empty;
                // When the code is being changed, the row's old code is excluded so it does not
                // conflict with itself.
                if (!string.IsNullOrEmpty(old_ma_vv) && old_ma_vv != new_ma_vv)
                {
                    cmd.CommandText += string.Format(" and {0} <> @old_ma_vv", SqlTableKey);
                    cmd.Parameters.Add("@old_ma_vv", SqlDbType.NVarChar).Value = old_ma_vv;
                }
                var result = Convert.ToInt32(Sql.ExcuteScalar(cmd));
                if (result > 0)
                {
                    ExMessageBox.Show(3611, "Dự án lồng nhau hoặc khai báo không đúng dự án mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            else
            {
                // A declared parent must be a literal prefix of the new code. Example: parent A1
                // with new B12 is rejected here.
                if (!new_ma_vv.StartsWith(ma_vv_me))
                {
                    ExMessageBox.Show(3612, "Khai báo không đúng mã dự án mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // The length limit leaves only codes that are prefixes of the new code, and
                // sorting descending puts the longest prefix first. Example: existing A and A1
                // with new A12 gives A1.
                var cmd = new SqlCommand(string.Format("select TOP 1 ma_vv from dmvv where (@new_ma_vv like (rtrim({0})+'%') or {0} like @new_ma_vv+'%') and {0} <> @new_ma_vv AND LEN(ma_vv) <= LEN(@new_ma_vv) ORDER BY ma_vv desc", SqlTableKey));
                cmd.Parameters.Add("@new_ma_vv", SqlDbType.NVarChar).Value = new_ma_vv;
                var dt = Sql.ExcuteReader(cmd);
                var last_parent = string.Empty;
                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                    last_parent = dt.Tables[0].Rows[0]["ma_vv"].ToString().Trim();
                // The nearest existing prefix must be exactly the declared parent. Declaring A for
                // A12 when A1 exists fails.
                if (string.IsNullOrEmpty(last_parent) || !last_parent.Equals(ma_vv_me))
                {
                    ExMessageBox.Show(3611, "Dự án lồng nhau hoặc khai báo không đúng dự án mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
               
            }

            return true;
        }
        /// <summary>
        /// The parameters hide the static fields with the same names, so this method works only on
        /// its arguments. It needs Edit permission.
        /// </summary>
        public static bool ChangeListID(string ListId, FrameBrowse oBrowse, string SqlTableKey, string[] TitleAndName)
        {
            if (oBrowse.ActiveRecord == null)
                return false;
            else if ((LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj,ActionTask.Edit, Menu_Id)))
            {
                string currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                if (TitleAndName.Length > 1)
                    TitleAndName[1] = oBrowse.ActiveRecord.Cells[TitleAndName[1].Trim()].Value.ToString().Trim();

                frmChangeListId frmDoiMa = new frmChangeListId(ListId, currSqlTableKey, TitleAndName);
                // Both text boxes start with the current code, so the user edits the new value
                // starting from the old one.
                frmDoiMa.txtOldValue.Text = currSqlTableKey;
                frmDoiMa.txtNewValue.Text = currSqlTableKey;
                frmDoiMa.oBrowse = oBrowse;

                // The method returns the dialog's result as a plain bool; the browse reference set
                // above is given to the form before it opens.
                return frmDoiMa.ShowDialog().Value;
            }
            else
            {
                ExMessageBox.Show(1213, "Không có quyền đổi mã!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }
    }
}
