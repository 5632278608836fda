/*
 * Runs the item group (dmnhvt) catalogue screen. Run asks for a group type through InnhvtLoc,
 * opens a FrameBrowse grid filtered to that type, and wires function keys and toolbar commands to
 * view, add, edit, copy, delete, code change and print. The view, add, edit and copy actions store
 * their mode in the static currActionTask and the selected record's composite key in
 * currSqlTableKey, then showWindow checks permission and opens FrmNhvt modally; GetRow and
 * deleteRowByKey read the same statics, so these must be set first. Extend_oBrowse_Command opens
 * those dialogs for lookups, and closing the browse runs Update_loaicay_dmnhvt.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Infragistics.Windows.DataPresenter;

using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;

using SmDefine;
using SmErrorLib;
using SmReport4;
using ZalsaNex;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Innhvt
{
    /// <summary>
    /// All state is held in static fields, so the browse, the action methods and lookup calls
    /// through Extend_oBrowse_Command share one current action, key and edited row.
    /// </summary>
    public class StartUp : StartupBase
    {
        #region variables

        public static string SqlTableName = "dmnhvt";
        public static string sqlTableView = "v_dmnhvt";
        /// <summary>
        /// Composite key column list in a fixed order. strKeyValue, GetRow and checkNhVtCoPS all
        /// split on ';' and expect loai_nh first and ma_nh second.
        /// </summary>
        public static string SqlTableKey = "loai_nh;ma_nh";
        public static string TableName = string.Empty;
        /// <summary>
        /// Mode of the action in progress. Actions set it before calling showWindow or deleting,
        /// and reset it to None afterwards; DoiMa refuses to run unless it is None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key values of the target row joined with ';' in SqlTableKey order, e.g. "1;VT01"; GetRow
        /// turns them into a WHERE clause.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Row the grid is repositioned on after a save or code change; showWindow reloads only
        /// when it is not null.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static DataTable LastEditTable = null;
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse = null;
        public static int M_User_Id = 0;

        /// <summary>
        /// Group type chosen at startup or passed by Extend_oBrowse_SetProperties. It filters the
        /// browse and is the loai_nh parameter in DoiMa.
        /// </summary>
        public static string loai_nh = null;

        #endregion

        #region StartUp

        public override void Run()
        {
            Namespace = "Innhvt";

            try
            {
                // Reads the user id from the first row of UserInfo; an empty table or non-numeric
                // value throws and is logged by the catch below, ending Run.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                oBrowse = new FrameBrowse(SqlTableName);

                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);

                #region Phân loại nhóm
                // Group type selection comes first because the browse filter depends on the chosen
                // loai_nh.
                Innhvt.InnhvtLoc iorder = new InnhvtLoc();

                // CommandInfo column "bar" holds the Vietnamese title and "bar2" the other
                // language, chosen by M_LAN.
                iorder.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                iorder.ShowDialog();

                // Closing the selection dialog ends Run without opening the browse or running
                // UpdateTree.
                if (iorder.isClose) return;

                loai_nh = iorder.txtloai.Value.ToString().Trim();
                #endregion

                // Single quotes are doubled so the value stays one SQL literal, e.g. O'X becomes
                // loai_nh = 'O''X'.
                oBrowse = new FrameBrowse(SysObj, SqlTableName, "loai_nh = '" + loai_nh.Replace("'", "''") + "'");

                TableName = M_LAN.Equals("V") ? "nhóm vật tư" : "item group";

                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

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

                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                InitToolbar();
                oBrowse.frmBrw.LanguageID = "Innhvt_2";
                // Modal call; everything after it runs only when the browse window has closed.
                oBrowse.ShowDialog();

                // Runs the procedure once per session, after all edits made in the browse.
                UpdateTree();
            }
            catch (Exception _e)
            {
                ErrorLog.CatchMessage(_e);
            }
        }
        #endregion

        /// <summary>
        /// Adds a "Phân nhóm" button to the list toolbar. If tbList cannot be found the toolbar is
        /// left unchanged.
        /// </summary>
        private void InitToolbar()
        {
            ListToolBar list_toolbar = oBrowse.frmBrw.ToolBar;
            System.Windows.Controls.ToolBar tbList = list_toolbar.FindName("tbList") as System.Windows.Controls.ToolBar;

            if (tbList == null) return;

            ToolBarButton tb = new ToolBarButton();

            tb.Text = "Phân nhóm";
            tb.Text2 = "Subgroup";

            tb.ToolTip = "Ctrl-F6";
            tb.Name = "btnPn";
            tb.ImagePath = "Images\\research.png";
            tb.BorderBrush = null;
            tb.Click += new RoutedEventHandler(btnPn_Click);

            // The new button is inserted at the export button's index, so it lands just before it;
            // this relies on btnExport being an item of tbList.
            System.Windows.Controls.Button btnExport = (System.Windows.Controls.Button)tbList.FindName("btnExport");
            int index = tbList.Items.IndexOf(btnExport);
            tbList.Items.Insert(index, tb);
        }
        private void btnPn_Click(object sender, RoutedEventArgs e)
        {
            PhanNhom();
        }

        internal static void UpdateTree()
        {
            Sql.ExcuteNonQuery(new SqlCommand("EXEC Update_loaicay_dmnhvt"), true);
        }
        #region Event GridKeyUp

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }
        #endregion

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F6 opens the same FrmDMPhanNhom dialog as the toolbar button, matching the
            // tooltip set in InitToolbar.
            if (e.Key == Key.F6 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                FrmDMPhanNhom dm_phan_nhom = new FrmDMPhanNhom();
                dm_phan_nhom.ShowDialog();
            }

        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        private void ToolBar_Cm_In()
        {
            In();
        }
        #region Event GridKeyUp
        /// <summary>
        /// F2 opens the record read-only; with no active record nothing happens.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.View;
            currSqlTableKey = strKeyValue();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";

            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        #endregion

        #region Action
        /// <summary>
        /// Add does not require an active record; the key is still computed, giving ";;" when
        /// nothing is selected, and GetRow ignores it for Add.
        /// </summary>
        void Them()
        {
            currActionTask = ActionTask.Add;
            currSqlTableKey = strKeyValue();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

            showWindow();
        }

        void Sua()
        {
            if (oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";

            showWindow();
        }

        /// <summary>
        /// Delete order: blocked if items still use the group, then permission, then a confirmation
        /// whose default is No. currActionTask is reset to None on every exit path.
        /// </summary>
        void Xoa()
        {
            if (oBrowse.ActiveRecord == null) return;

            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;

            // checkNhVtCoPS needs the key as "type;code", which strKeyValue produces here.
            if (checkNhVtCoPS(currSqlTableKey))
            {
                ExMessageBox.Show(1690, "Đã có phát sinh không được xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                return;
            }

            // CheckPermission receives ActionTask.Delete, set just above.
            if (SysFunc.CheckPermission(currActionTask, Menu_Id))
            {
                //Delete
                if (ExMessageBox.Show(1695, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // deleteRowByKey re-reads the row through GetRow using currSqlTableKey and the
                    // Delete mode set earlier in this method.
                    deleteRowByKey(SqlTableName);
                    oBrowse.frmBrw.ReloadData();

                    // When the deletion empties the filtered grid, the highest loai_nh/ma_nh row
                    // of the whole table is fetched and passed to ReloadData.
                    if (oBrowse.frmBrw.dt.Rows.Count == 0)
                    {
                        DataTable temp = GetLastRow(SqlTableName);
                        if (temp.Rows.Count > 0)
                        {
                            oBrowse.frmBrw.ReloadData(temp.Rows[0]);
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1700, "Không có quyền xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            currActionTask = ActionTask.None;

        }

        /// <summary>
        /// Copy uses the same "add" title as Them but keeps ActionTask.Copy, so the form opens in
        /// edit mode with the source row's key available in currSqlTableKey.
        /// </summary>
        void Copy()
        {
            if (oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

            showWindow();
        }

        void PhanNhom()
        {
            FrmDMPhanNhom ins = new FrmDMPhanNhom();
            ins.ShowDialog();
        }

        private void In()
        {
            // Selects the fields named in the browse's full_field setting from the view v_dmnhvt.
            SqlCommand sqlCM = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);

            DataSet ds = Sql.ExcuteReader(sqlCM);
            // Sorts the default view by group type then code before the grid data is merged in.
            ds.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";
            ReportManager reportManager = new ReportManager(CommandInfo["rep_file"].ToString());
            // The grid's full data set and the report dataset go to DSCopyWithFilter before
            // preview, so the report is built from what the browse holds.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            reportManager.Preview(ds);
        }

        #endregion

        #region Tools

        /// <summary>
        /// Builds the key string of the active record in SqlTableKey order. Earlier parts keep
        /// their raw value plus ';', and only the last is trimmed: loai_nh "1" and ma_nh "VT01 "
        /// give "1;VT01". With no active record each key adds ';', giving ";;".
        /// </summary>
        string strKeyValue()
        {
            string[] arr = SqlTableKey.Split(';');
            string val = string.Empty;
            string str = string.Empty;

            for (int i = 0; i < arr.Count(); i++)
            {
                str = arr[i];
                if (oBrowse.ActiveRecord != null)
                {
                    if (i == arr.Count() - 1)
                        val += oBrowse.ActiveRecord.Cells[str].Value.ToString().Trim();
                    else
                        val = val + oBrowse.ActiveRecord.Cells[str].Value.ToString() + ";";
                }
                else
                {
                    val += ";";
                }
            }

            return val;
        }

        /// <summary>
        /// Returns true when any item in dmvt references the group. The first key part picks the
        /// column: 1 → nh_vt1, 2 → nh_vt2, 3 → nh_vt3; e.g. "2;VT01" counts rows with nh_vt2 =
        /// 'VT01'.
        /// </summary>
        public static bool checkNhVtCoPS(string values)    
        {
            int count = 0;

            int flag = 0;

            string cfield = string.Empty;

            string strvalues = string.Empty;

            string[] strArray = new string[2];

            strvalues = values;

            strArray = strvalues.Split(';');

            // int.Parse runs before the try, so a non-numeric type part throws to the caller.
            flag = int.Parse(strArray[0].ToString());

            cfield = strArray[1].ToString().Trim();

            // An empty code part means nothing can reference it, so no query is run.
            if (cfield == "")
                return false;

            try
            {
                SqlCommand sqlCM = new SqlCommand();

                if (flag == 1)
                {
                    sqlCM.CommandText = "select count(ma_vt) from dmvt where nh_vt1 = @ma_nh";
                    sqlCM.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = cfield;
                }
                if (flag == 2)
                {
                    sqlCM.CommandText = "select count(ma_vt) from dmvt where nh_vt2 = @ma_nh";
                    sqlCM.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = cfield;
                }
                if (flag == 3)
                {
                    sqlCM.CommandText = "select count(ma_vt) from dmvt where nh_vt3 = @ma_nh";
                    sqlCM.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = cfield;
                }

                // If the query fails the error is logged and count stays 0, so the method reports
                // the group as unused.
                count = int.Parse(Sql.ExcuteScalar(sqlCM).ToString());
            }
            catch (Exception _e)
            {
                ErrorLog.CatchMessage(_e);
            }

            if (count > 0)
            {
                return true;
            }

            return false;
            
        }

        /// <summary>
        /// Looks up the current row by key first and deletes only when it exists; a null or empty
        /// result does nothing.
        /// </summary>
        public void deleteRowByKey(string tableName)
        {
            DataTable dtTemp = GetRow(tableName);
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtTemp.Rows[0]);
            }
        }

        #endregion

        #region Extend_oBrowse Command

        /// <summary>
        /// Parses lookup options of the form "name=value;name=value". Items without '=' are
        /// skipped, and only loai_nh is used; for "loai_nh=2" loai_nh becomes "2".
        /// </summary>
        public void Extend_oBrowse_SetProperties(ActionTask Mode, string properties)
        {
            // Phân tích tham số open form
            if (string.IsNullOrEmpty(properties)) return;

            string[] props = properties.Split(';');

            foreach (string item in props)
            {
                if (string.IsNullOrEmpty(item)) continue;

                // Ex: ItemIndex=08;field_search=tencost
                string[] objs = item.Split('\x3d');
                // Split on '=' makes a value containing '=' keep only its first part in objs[1].
                if (objs.Length < 2) continue;

                switch (objs[0])
                {
                    case "loai_nh":
                        loai_nh = objs[1];
                        break;
                }
            }
        }

        /// <summary>
        /// Entry point for opening the dialog from a lookup without the browse. The permission
        /// check here comes before showWindow's own check. The return value is LastEditTable, which
        /// this class does not assign itself.
        /// </summary>
        public DataTable Extend_oBrowse_Command(ActionTask Mode, string curr_ma_nhvt)
        {
            currActionTask = Mode;

            if (SysFunc.CheckPermission(currActionTask, Menu_Id))
            {
                TableName = StartupBase.M_LAN.Equals("V") ? "nhom vat tu" : "item group";
               
                // Marks that the dialog is opened from a lookup rather than from the browse grid.
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    // Add keeps whatever currSqlTableKey holds, because GetRow ignores the key in
                    // Add mode.
                    case ActionTask.Add:
                        try
                        {
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception _e)
                        {
                            ErrorLog.CatchMessage(_e);
                        }
                        break;

                    // Copy, Edit and View take their key from curr_ma_nhvt, which must be
                    // "type;code" in SqlTableKey order for GetRow to match.
                    case ActionTask.Copy:
                        try
                        {
                            currSqlTableKey = curr_ma_nhvt;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception _e)
                        {
                            ErrorLog.CatchMessage(_e);
                        }
                        break;

                    case ActionTask.Edit:
                        try
                        {
                            currSqlTableKey = curr_ma_nhvt;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";

                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception _e)
                        {
                            ErrorLog.CatchMessage(_e);
                        }
                        break;

                    case ActionTask.View:
                        try
                        {
                            currSqlTableKey = curr_ma_nhvt;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";

                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception _e)
                        {
                            ErrorLog.CatchMessage(_e);
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(1705, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }


            return LastEditTable;

        }

        /// <summary>
        /// Opens FrmNhvt for the mode in currActionTask after a permission check. View opens
        /// read-only and returns without reloading; the other modes open editable, and after a
        /// dialog that was not cancelled the grid reloads on LastEditRow.
        /// </summary>
        private void showWindow()
        {

            if (SysFunc.CheckPermission(currActionTask, Menu_Id))
            {
                FrmNhvt frm = new FrmNhvt();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;
                }

                frm.ShowDialog();

                if (currActionTask == ActionTask.View) { currActionTask = ActionTask.None; return; }

                // oBrowse is null when no browse was created, as with a lookup call before Run, so
                // the reload is skipped then.
                if (!frm.IsCancel && LastEditRow != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditRow);
                currActionTask = ActionTask.None;

            }
            else
            {
                // A denied permission shows a message with the current title lower-cased and
                // clears the action.
                ExMessageBox.Show(1650, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        #endregion

        #region Sql command
        /// <summary>
        /// Returns the row selected by currSqlTableKey, or in Add mode an empty table with the
        /// schema only. currSqlTableKey must have at least as many parts as SqlTableKey.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand sqlComm = new SqlCommand();

            try
            {
                string sqlSelect;
                sqlSelect = "select * from " + sqlTableName + " where ";
                if (currActionTask==ActionTask.Add)
                {
                    // 1=0 matches no row, so only the column layout is returned.
                    sqlSelect = sqlSelect + "1=0";    //neu la them moi thi de sqlCommand ko tra ve dong nao
                    sqlComm.CommandText = sqlSelect;
                    dt = Sql.ExcuteReader(sqlComm).Tables[0];
                }
                else
                {
                    var sqlTableFields = ListFunc.GetSqlTableFieldList(sqlTableName);
                    string[] krSqlValues = currSqlTableKey.Split(';');
                    string[] krSqlTableKeys = SqlTableKey.Split(';');
                    for (int index = 0; index < krSqlTableKeys.Count(); index++)
                    {
                        if (index > 0) sqlSelect = sqlSelect + " and";
                        // Each key column's SQL type comes from the table's field list, so that
                        // list must contain every key name or rows[0] fails.
                        var rows = sqlTableFields.Select("name='" + krSqlTableKeys[index] + "'");
                        // For the default key this builds "select * from dmnhvt where
                        // loai_nh=@loai_nh and ma_nh=@ma_nh".
                        sqlSelect = sqlSelect + " " + krSqlTableKeys[index] + "=@" + krSqlTableKeys[index];
                        sqlComm.Parameters.Add("@" + krSqlTableKeys[index], ListFunc.GetSqlDBType(rows[0]["datatype"].ToString())).Value = krSqlValues[index];
                    }
                }
                sqlComm.CommandText = sqlSelect;
                dt = Sql.ExcuteReader(sqlComm).Tables[0];

                
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here; other errors reach the caller, and after a
                // caught one dt may be null.
                ErrorLog.CatchMessage(e);
            }
            
            return dt;
        }

        /// <summary>
        /// Returns the row with the highest loai_nh then ma_nh from the whole table, not only the
        /// current group type; Xoa uses it to reposition an empty grid.
        /// </summary>
        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable dt = null;
            try
            {
                var sqlSelect = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";

                using (SqlCommand sqlComm = new SqlCommand())
                {
                    sqlComm.CommandText = sqlSelect;
                    dt = Sql.ExcuteReader(sqlComm).Tables[0];
                }

            }
            catch (SqlException e)
            {
                ErrorLog.CatchMessage(e);
            }

            return dt;
        }
        #endregion

        #region Other
        public void frm_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }



        /// <summary>
        /// Changes or merges the code of the active group through frmChangeListId. It runs only
        /// when no other action is in progress and the active record maps to a data row.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItemIndex == -1) return;

            DataRecord rec = oBrowse.ActiveRecord;
            // Trims the code held in the grid cell itself before passing it on as the old code.
            rec.Cells["ma_nh"].Value = rec.Cells["ma_nh"].Value.ToString().Trim();

            string old_ma = oBrowse.ActiveRecord.Cells["ma_nh"].Value.ToString();
            frmChangeListId frm = new frmChangeListId(SqlTableName, old_ma);

            frm.Title = SysFunc.Cat_Dau(IsVie ? "Doi/Gop ma " + TableName : "Change/Combine " + TableName + " code");
            // Both name labels show the name in the current language: ten_nh when IsVie, otherwise
            // ten_nh2.
            frm.lblName.Text = frm.lblName2.Text = rec.Cells[IsVie ? "ten_nh" : "ten_nh2"].Value.ToString().Trim();

            // Any result other than true, including a closed dialog, leaves the grid as it is.
            if (frm.ShowDialog() != true) return;

            // Re-reads the row under its new code within the current group type so the grid can
            // move to it; loai_nh falls back to an empty string when not set.
            SqlCommand sqlCM = new SqlCommand(string.Format("SELECT * FROM {0} WHERE loai_nh = @loai_nh AND ma_nh = @ma_nh", SqlTableName));
            sqlCM.Parameters.AddWithValue("@loai_nh", loai_nh ?? string.Empty);
            sqlCM.Parameters.AddWithValue("@ma_nh", frm.txtNewValue.Text.Trim());
            DataSet ds = Sql.ExcuteReader(sqlCM);

            // When no row has the new code nothing is reloaded and LastEditRow is left unchanged.
            if (ds.Tables[0].Rows.Count == 0) return;

            LastEditRow = ds.Tables[0].Rows[0];
            oBrowse.frmBrw.ReloadData(LastEditRow);

        }
        #endregion
    }
}
