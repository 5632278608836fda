/*
 * Shows a modal browse grid of rows read from the view v_dmbtpbvv for the menu in
 * StartupBase.Menu_Id, and routes its keys and toolbar buttons to view, edit, add and delete
 * actions. Run loads the command row, checks its module code, queries the view, builds the
 * FormBrowse1 and wires the handlers. View, edit and add all go through showWindow, which checks
 * permission and opens NewFrm modally. Delete removes the row in the database and in the local
 * table, then reselects a nearby record. The static currActionTask is shared by these handlers:
 * each starts only while it is None, and it is reset when NewFrm closes, when permission is
 * denied, or when a delete finishes.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using SysLib;
using LorlaNor.SM.FormBrowse1;
using System.Diagnostics;
using JalroTra;
using SmDefine;

namespace COVVKBBTPB
{
    /// <summary>
    /// Nearly all state is static, so the handlers and GetRow read the same values; SysObj,
    /// Menu_Id, M_LAN and Namespace come from StartupBase.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Base table used for deletes; the list itself is read from sqlTableView.
        /// </summary>
        public static string sqlTableName = "dmbtpbvv";
        public static string sqlTableView = "v_dmbtpbvv";
        /// <summary>
        /// Key column names separated by ';'. GetCurrKeyValueToString and GetRow split it, so a
        /// composite key must list its names in the same order as the values in
        /// currSqlTableKeyValue.
        /// </summary>
        public static string SqlTableKey = "id";
        public static string TableName = "dmbtpbvv";
        /// <summary>
        /// Table behind the grid; each delete replaces it with a fresh copy of the grid's view.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Guard for the actions: a handler starts only while this is None, and window_Closed or
        /// the delete path puts it back.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// key cua table dang xu ly cach nhau boi dau chấm phẩy. Ví dụ: ma_nt;so_ct
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static FormBrowse1 oBrowse;
        public static int M_User_Id = 0;
        public static SqlCommand cmd;
        private static DataRow CommandInfo;
        string strBrowse = "";
        
        /// <summary>
        /// The default " 1=1 " has length 5, so Run takes the WHERE branch; a value of length 1 or
        /// less drops the clause.
        /// </summary>
        public static string preFilter = " 1=1 ";
        
        public override void Run()
        {
            StartupBase.Namespace = "COVVKBBTPB";
            try
            {
                // Parsed as a 16-bit integer from the first row of UserInfo.
                M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                // The command row supplies the module code, the browse layouts VBrowse1 and
                // EBrowse1, and the titles bar and bar2.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                if (CommandInfo == null) Application.Current.Shutdown();
                // Only a trimmed module code of "CO2" shows the browse; any other code returns
                // here, first shutting down unless the process is named ZalnoVel.
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("CO2"))    
                {
                    if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown();
                    return;
                }
                if (preFilter.Length > 1)
                {
                    // preFilter is concatenated into the SQL text as a condition; rows are sorted
                    // by stt.
                    cmd = new SqlCommand("SELECT * FROM " + sqlTableView + " WHERE " + preFilter + " order by  stt");
                }
                else
                {
                    cmd = new SqlCommand("SELECT * FROM " + sqlTableView + " order by stt");
                }
                // Tạo DataGrid hiển thị danh sách các record
                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // M_LAN "V" picks the VBrowse1 layout and any other value EBrowse1; the same test
                // further down swaps the title to bar2.
                if (StartupBase.M_LAN == "V") strBrowse = CommandInfo["VBrowse1"].ToString().Trim(); else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
                // The grid is bound to dt.DefaultView, which the delete path later copies into a
                // new table.
                oBrowse = new FormBrowse1(StartupBase.SysObj, dt.DefaultView, strBrowse);
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                // Thiết lập sự kiện cho các phím chức năng trên form browse
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                // Each key and its toolbar button lead to the same action: F2 or Xem views, F3 or
                // Sua edits, F4 or Moi adds, F8 or Xoa deletes, and Esc closes the browse.
                oBrowse.frmBrw.ToolBar.Cm_Xem += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xem);
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(v_Sua);
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(v_Them);
                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);
                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

                if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());//Title
                oBrowse.frmBrw.LanguageID = Namespace + "Browse";
                // Blocks until the browse closes; every action below runs while this call is
                // waiting.
                oBrowse.ShowDialog();
                // When hosted in a process named ZalnoVel the application is left running after
                // the browse closes.
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Setup failures go to ErrorLog.CatchMessage instead of propagating out of Run.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Toolbar events carry no sender or args, so the wrappers pass nulls to the key handlers,
        /// which never read them.
        /// </summary>
        private void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            // Nothing happens unless the active record exists and is of type DataRecord.
            if ((r == null) || (r.RecordType != RecordType.DataRecord)) return;
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.View;
            // Stores the selected row's key, e.g. "15" for id 15, so GetRow, which reads this
            // field, selects the same row.
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            titleWindow = "Xem thông tin " + TableName;
            showWindow();
        }
        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if ((r == null) || (r.RecordType != RecordType.DataRecord)) return;
            if (currActionTask != ActionTask.None) return;
            // Same steps as viewing; only the task, and so the window's edit mode, differs.
            currActionTask = ActionTask.Edit;
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            titleWindow = "Sửa thông tin " + TableName;
            showWindow();
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Adding needs no selected record, so there is no record check and the key field is
            // not set.
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = "Thêm mới một " + TableName;
            showWindow();
        }
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if ((r == null) || (r.RecordType != RecordType.DataRecord)) return;
            // The confirmation defaults to No; the busy check comes only after the user answers
            // Yes.
            if (JalroTra.ExMessageBox.Show(4045, StartupBase.SysObj, "Có chắc chắn xóa không ?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                if (currActionTask != ActionTask.None) return;
                currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                currActionTask = ActionTask.Delete;

                // Delete does not go through showWindow, so permission is checked here; both
                // branches reset the task to None.
                if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    // ToTable copies the rows in the view's current order, so dt.Rows[i] lines up
                    // with position i of the view that deleteRowByKey indexes by DataItemIndex.
                    dt = dt.DefaultView.ToTable();
                    deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);

                    currActionTask = ActionTask.None;
                }
                else
                {
                    JalroTra.ExMessageBox.Show(4050, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]",
                    "Ledgerly Suite .NET", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    currActionTask = ActionTask.None;
                }
            }
        }
        /// <summary>
        /// Joins the values of the key columns with ';' and strips the trailing separator only when
        /// the result is longer than two characters: id 15 gives "15;" then "15", but a
        /// one-character value stays "7;". DBNull columns add nothing; a null record or DataItem
        /// gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if ((r != null) && (r.DataItem != null))
            {
                var keyArr = SqlTableKey.Split(';'); string key = string.Empty;
                for (var i = 0; i < keyArr.Length; i++)
                {
                    if ((r.DataItem as DataRowView)[keyArr[i]] != DBNull.Value)
                        key += (r.DataItem as DataRowView)[keyArr[i]].ToString().Trim() + ";";
                }
                if (key.Length > 2) key = key.Substring(0, key.Length - 1);
                return key;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Builds a text condition from parallel ';' lists: "a;b" with "1;2" first gives " a = '1'
        /// and b = '2' and", and dropping the last three characters leaves " a = '1' and b = '2' ".
        /// Every value is quoted as a string.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] ListSqlKey = _listSqlKey.Split(';');
            string[] ListSqlKeyValue = _listSQlKeyValue.Split(';');
            string filter = "";
            for (var i = 0; i < ListSqlKey.Length; i++)
            {
                filter += " " + ListSqlKey[i] + " = '" + ListSqlKeyValue[i] + "' and";
            }
            if (filter.Length > 3)
            {
                filter = filter.Substring(0, filter.Length - 3);
                return filter;
            }
            return string.Empty;
        }
        /// <summary>
        /// Deletes in the database first; only when ListFunc reports at least one row does it
        /// remove the row from dt, accept the change and rebind the grid.
        /// </summary>
        void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysLib.SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                // Both indexes are read before rebinding, because the grid's records are rebuilt
                // afterwards.
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;

                int nRet = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                if (nRet >= 1)
                {
                    dt.Rows[dataItemIndex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Queued at Background priority so it runs after the grid has built records
                    // from the new DataSource.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() => { 
                            // Picks the record before the deleted position, or the last when that
                            // position is past the end: deleting visible index 3 with 10 left
                            // picks index 2; deleting index 4 of 5 leaves 4, so the last is
                            // picked.
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                            else
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            // A second queued pass moves the selection to the last record if the
                            // chosen one has VisibleIndex -1.
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() => {
                                    if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                }));
                        }));
                }
            }
        }
        /// <summary>
        /// Opens NewFrm modally when the user may perform the current task; otherwise shows a
        /// message built from titleWindow and clears the task. Focus returns to the browse either
        /// way.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id) == true)
            {
                NewFrm f = new NewFrm();
                // Each case sets the title, Vietnamese through Cat_Dau or English when M_LAN is
                // not "V", and the edit mode: view is read-only, the others editable.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        f.Title = LorlaNor.SysFunc.Cat_Dau("Xem khai báo bút toán phân bổ của các dự án");
                        if (StartupBase.M_LAN != "V") f.Title = "View COGS allocation entry definition";
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        f.Title = LorlaNor.SysFunc.Cat_Dau("Sửa khai báo bút toán phân bổ của các dự án");
                        if (StartupBase.M_LAN != "V") f.Title = "Edit COGS allocation entry definition";
                        f.EnableEditMode(true);
                        break;
                    // AddNewFromCurrent (now Copy: a new record from the current one) shares the Add title; no handler in this file sets it.
                    case ActionTask.Copy:
                        f.Title = LorlaNor.SysFunc.Cat_Dau("Thêm khai báo bút toán phân bổ của các dự án");
                        if (StartupBase.M_LAN != "V") f.Title = "Add new COGS allocation entry definition";
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        f.Title = LorlaNor.SysFunc.Cat_Dau("Thêm khai báo bút toán phân bổ của các dự án");
                        if (StartupBase.M_LAN != "V") f.Title = "Add new COGS allocation entry definition";
                        f.EnableEditMode(true);
                        break;
                }
                // Tao su kien ket thuc xu ly task
                f.Closed += new EventHandler(window_Closed);
                // The Closed handler is attached before ShowDialog, which blocks until the window
                // closes; that handler is what frees currActionTask.
                f.ShowDialog();
            }
            else
            {
                JalroTra.ExMessageBox.Show(4070, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]",
                "Ledgerly Suite .NET", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }
        /// <summary>
        /// Clearing the task here lets the next key or button start an action.
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
#region"GetRow"
        /// <summary>
        /// Reads the row of sqlTableName whose key equals currSqlTableKeyValue; r is only tested
        /// for null, and key names come from SqlTableKey.
        /// </summary>
        public static DataTable GetRow(string sqlTableName, DataRecord r)
        {
            DataTable oTable = null;
            SqlCommand sqlCmb = new SqlCommand();
            try
            {
                string sqlString = "select * from " + sqlTableName + " where ";
                if ((r == null) || (string.IsNullOrEmpty(currSqlTableKeyValue)))
                {
                    // "1=0" matches no rows but still returns the table's columns.
                    sqlString += "1=0";
                }
                else
                {
                    DataTable sqlTableFieldList = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    var currvalue = currSqlTableKeyValue.Split(';');
                    var keyName = SqlTableKey.Split(';');
                    for (int i = 0; i < keyName.Count(); i++)
                    {
                        if (i > 0) sqlString += " and";
                        // Each key's SQL type comes from the table's field list, so every key name
                        // must appear there for rule[0] to exist.
                        var rule = sqlTableFieldList.Select("name='" + keyName[i] + "'");
                        // For key "id" and value "15" this builds "select * from <table> where
                        // id=@id" with @id set to "15" under the looked-up type.
                        sqlString += " " + keyName[i] + "=@" + keyName[i];
                        sqlCmb.Parameters.Add("@" + keyName[i], LordeVik.ListFunc.GetSqlDBType(rule[0]["datatype"].ToString())).Value = currvalue[i];
                    }
                }
                sqlCmb.CommandText = sqlString;
                oTable = StartupBase.SysObj.ExcuteReader(sqlCmb).Tables[0];
                
            }
            catch (SqlException e)
            {
                // Only SqlException is caught; oTable then stays null and null is returned.
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
            return oTable;
        }
#endregion
    }
}
