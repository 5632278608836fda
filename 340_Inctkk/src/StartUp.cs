/*
 * Runs an inventory-count browse screen: Run reads the command row, user and option values from
 * the shared SysObj, shows a StartFrm dialog, queries the view with preFilter into dtBrowse and
 * opens a grid browser over it. Grid keys and toolbar commands route to handlers that set
 * currActionTask and then open NewFrm for view, edit or add, or delete the active row. The static
 * fields are the shared state between these handlers and the forms: the grid handlers return early
 * unless currActionTask is None, and it is reset to None when a form closes or an action ends.
 * After each dialog or delete, UpdateStt renumbers the stt column in sort order.
 */
using SysLib;
using JalroTra;
using System.Data.SqlClient;
using System.Windows;

using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM;
using FormBrowse1 = LorlaNor.SM.FormBrowse1;
using LordeVik;
using System;
using System.Data;
using System.Linq;

using Infragistics.Windows.DataPresenter;

namespace Inctkk
{
    /// <summary>
    /// Khởi động chương trình, điều khiển chường trình
    /// </summary>
    /// 
    class StartUp : StartupBase
    {
        /// <summary>
        /// Deletes go to this table; reads in Run and Extend_oBrowse_Command use the view below.
        /// </summary>
        public static string sqlTableName = "ctvtkk";
        public static string sqlTableView = "v_ctvtkk";

        /// <summary>
        /// Semicolon-separated key columns; GetCurrKeyValueToString and CreateSqlfilter pair
        /// columns and values by position, so the order matters. Run drops dvt_hai from it when
        /// M_2DVT_CK is not "1".
        /// </summary>
        public static string SqlTableKey = "ma_vt;ma_kho;ngay_kk;ma_vv;dvt_hai;lot_nbr";
        public static string SqlTableObjectName = "ten_vt";
        public static string TableName = "ctvtkk";        

        /// <summary>
        /// Replaced in Run, Extend_oBrowse_Command and oBrowse_F8, so other code should read it
        /// after those calls, not hold an old reference.
        /// </summary>
        public static DataTable dtBrowse = new DataTable();
        public static FormBrowse1.FormBrowse1 oBrowse;
        /// <summary>
        /// Set by each action handler and reset to None when it finishes; the grid handlers return
        /// early while it is not None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key values joined by ";" in SqlTableKey order, e.g. "VT01;K1" for key "ma_vt;ma_kho".
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;

        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static string M_User_Name = "";
        public static string M_2DVT_CK = "0";
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// oBrowse_F3, oBrowse_F4 and oBrowse_F8 act only while this date is earlier than
        /// M_NGAY_KY1; otherwise they show a message instead.
        /// </summary>
        public static DateTime M_NGAY_KS;
        public static string ma_kho = "";
        /// <summary>
        /// Its length is over 1 unless replaced, so Run takes the WHERE branch by default.
        /// </summary>
        public static string preFilter = "1=1 ";
        public static SqlCommand cmd;
        /// <summary>
        /// "1" turns on lot handling: lot columns stay visible in the browser and lot_nbr is used
        /// in CreateSqlfilter.
        /// </summary>
        public static string M_QL_LOT_CK = "0";

        private string strBrowse = "";
        private static DataRow CommandInfo;
        public override void Run()
        {
            Namespace = "Inctkk";
            // Row for Menu_Id; its bar/bar2 and VBrowse1/EBrowse1 columns give the title and
            // browser layout.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // M_LAN "V" selects the bar column, any other value selects bar2.
            titleWindow = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Convert.ToInt16 throws OverflowException for user ids outside -32768 to 32767.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            M_QL_LOT_CK = SysObj.GetOption("M_QL_LOT_CK").ToString().Trim();
            M_2DVT_CK = SysObj.GetOption("M_2DVT_CK").ToString().Trim();
            if (M_2DVT_CK != "1") SqlTableKey = "ma_vt;ma_kho;ngay_kk;ma_vv;lot_nbr";

            StartFrm startForm = new StartFrm();
            startForm.Title = titleWindow;
            startForm.ShowDialog();

            // If the start dialog is not confirmed, no query runs and no browser opens.
            if (!startForm.isOk) return;

            // ROW_NUMBER uses the same ordering as the outer ORDER BY, so stt starts as 1..n in
            // display order.
            if (preFilter.Length > 1) cmd = new SqlCommand("select ROW_NUMBER() OVER(ORDER BY ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai) as stt, * FROM " + sqlTableView + " WHERE " + preFilter + "  ORDER BY ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai");
            else cmd = new SqlCommand("select ROW_NUMBER() OVER(ORDER BY ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai) as stt, * from " + sqlTableView + "  ORDER BY ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai");
            
            dtBrowse = SysObj.ExcuteReader(cmd).Tables[0];

            strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();            
            // Same sort as the query and UpdateStt, so grid order and stt stay aligned.
            dtBrowse.DefaultView.Sort = "ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai";

            if (M_QL_LOT_CK != "1")
            {
                // Inserts an "IV:" marker after each lot column name in the layout string, e.g.
                // "lot_nbr:..." becomes "lot_nbr:IV:...".
                strBrowse = strBrowse.Replace("lot_nbr:", "lot_nbr:IV:");
                strBrowse = strBrowse.Replace("ten_lot:", "ten_lot:IV:");
                strBrowse = strBrowse.Replace("ten_lot2:", "ten_lot2:IV:");
            }
            
            // The browser is bound to the DefaultView, so its sort and later edits to dtBrowse
            // show in the grid.
            oBrowse = new FormBrowse1.FormBrowse1(SysObj, dtBrowse.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleWindow;
            // F2 views, F3 or the edit button edits, F4 or the new button adds, F8 or the delete
            // button deletes.
            oBrowse.F2 += new FormBrowse1.FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.frmBrw.LanguageID = "Inctkk_Browse";
            oBrowse.ShowDialog();
            // Shuts the application down once the modal browser closes, unless the current process
            // name is ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Opens the active record read-only; does nothing if no record is selected or another
        /// action is running.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {            
            Infragistics.Windows.DataPresenter.DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;               
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);                
                showWindow();
            }           
        }
        /// <summary>
        /// Entry point for callers outside the browser: sets the mode from Mode, checks permission,
        /// replaces the shared SysObj and dtBrowse, and opens the form. Current_Ma_kh serves both
        /// as the key value and as the ma_kh filter in edit mode.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    switch (Mode)
                    {
                        case ActionTask.Add:
                            JalroTra.StartupBase.SysObj = SysObj;
                            // "where 1=0" returns no rows but keeps the view's columns for the new
                            // record.
                            dtBrowse = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = "thêm mới ";
                            showWindow();
                            // Reset after the modal form returns so later actions are not blocked.
                            currActionTask = ActionTask.None;
                            break;
                        case ActionTask.Edit:
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.Char).Value = Current_Ma_kh;
                            dtBrowse = SysObj.ExcuteReader(cmd).Tables[0];
                            titleWindow = "sửa thông tin";
                            showWindow();
                            currActionTask = ActionTask.None;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                // Without permission, shows a denial message for Add or Edit; other modes show
                // nothing, and the task is reset either way.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(1765, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(1770, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }
        /// <summary>
        /// Opens the active record for editing when the period is still open.
        /// </summary>
        void oBrowse_F3(object sender, System.EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                Infragistics.Windows.DataPresenter.DataRecord r = oBrowse.ActiveRecord;
                if (r != null)
                {
                    if (currActionTask != ActionTask.None) return;
                    currActionTask = ActionTask.Edit;
                    currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);                 
                    showWindow();
                }
            }
            else
            {
                ExMessageBox.Show(1740, SysObj,"Số liệu đã khóa sổ!", "Fast Book 11 .NET", 
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        /// <summary>
        /// Builds the key string from the record's DataRowView. Example: key "ma_vt;ma_kho;lot_nbr"
        /// with values "VT01 ", "K1", DBNull gives "VT01;K1". DBNull columns are skipped, so the
        /// result can have fewer parts than keys. Returns empty when there is no record or data
        /// item.
        /// </summary>
        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] arrListKey = SqlTableKey.Split(';');
                string currKeyValue = string.Empty; ;
                for (int i = 0; i < arrListKey.Length; i++)
                {
                    string currKey = arrListKey[i];
                    if ((r.DataItem as DataRowView)[arrListKey[i]] != DBNull.Value)
                        currKeyValue += (r.DataItem as DataRowView)[arrListKey[i]].ToString().Trim() + ";";
                }
                // Removes the trailing ";" added after the last value.
                if (currKeyValue.Length > 2) currKeyValue = currKeyValue.Substring(0, currKeyValue.Length - 1);
                return currKeyValue;
            }
            else return string.Empty;
        }
        /// <summary>
        /// Turns paired key and value lists into a WHERE clause. Example: keys "ma_vt;ma_kho" and
        /// values "VT'1;K1" give " ma_vt = 'VT''1' and ma_kho = 'K1' " once the final "and" is cut.
        /// Values must have at least as many parts as keys, or the indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] arrListKey = _listSqlKey.Split(';');
            string[] arrListKeyValue = _listSQlKeyValue.Split(';');

            string filter = "";

            for (int i = 0; i < arrListKey.Length; i++)
            {
                switch (arrListKey[i])
                {
                    // nam is written without quotes, as a number.
                    case "nam":
                        filter = filter + " " + arrListKey[i] + " = " + arrListKeyValue[i] + " and";
                        break;
                    // The N prefix makes a Unicode string literal; single quotes are doubled.
                    case "dvt_hai":
                        filter = filter + " " + arrListKey[i] + " = N'" + arrListKeyValue[i].Replace("'", "''") + "' and";
                        break;
                    case "lot_nbr":
                        // With lot handling off, lot_nbr adds no condition at all.
                        if(M_QL_LOT_CK == "1") filter = filter + " " + arrListKey[i] + " = N'" + arrListKeyValue[i].Replace("'", "''") + "' and";
                        break;
                    default:
                        filter = filter + " " + arrListKey[i] + " = '" + arrListKeyValue[i].Replace("'", "''") + "' and";
                        break;
                }
            }
            // Cuts the final "and"; with no conditions the result is empty.
            if (filter.Length > 3)
            {
                filter = filter.Substring(0, filter.Length - 3);
                return filter;
            }
            else return string.Empty;
        }        
        void v_Them()
        {
            oBrowse_F4(null, null);
        }
        #region Delete
        /// <summary>
        /// Deletes the active grid row from the database, then from dt, and reselects a nearby row.
        /// The row is taken from dt by the record's DataItemIndex, so dt must line up with the
        /// grid's data items.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int oldIndex = oBrowse.ActiveRecord.Index;
                int oldDataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // Only a result of 1 or more counts as success and removes the row locally.
                int okFlag = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[oldDataItemIndex], SysObj);

                if (okFlag >= 1)
                {
                    dt.Rows[oldDataItemIndex].Delete();
                    // AcceptChanges removes the deleted row from the table instead of keeping it
                    // marked Deleted.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Queued at Background priority so the grid can rebuild its records first. If
                    // more records remain than visibleIndex, the one before it is chosen:
                    // visibleIndex 5 selects item 4. Otherwise the last record is chosen.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                    {
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                        else oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        // A second pass: if the chosen record is not visible (VisibleIndex -1), it
                        // falls back to the last filtered record.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
                }
            }
        }
        #endregion
        /// <summary>
        /// Opens an empty form for a new record while the period is open and no other action is
        /// running.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Add;               
                showWindow();
            }
            else
            {
                ExMessageBox.Show(1745, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                Infragistics.Windows.DataPresenter.DataRecord r = oBrowse.ActiveRecord;
                if (r == null) return;
                // No is the default answer, so confirming takes an explicit Yes.
                if (ExMessageBox.Show(1750, SysObj, "Có chắc chắn xóa không ?", JalroTra.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, 
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (currActionTask != ActionTask.None) return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                    currActionTask = ActionTask.Delete;
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Copies the sorted view into a new table, so row positions follow the
                        // grid's sort when deleteRowByKey indexes dt.Rows; deleteRowByKey then
                        // binds the grid to this copy.
                        dtBrowse = dtBrowse.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dtBrowse, SysObj);
                        // Renumbers stt so there is no gap where the row was removed.
                        UpdateStt();
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(1755, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        currActionTask = ActionTask.None;
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1760, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #region ShowWindow
        /// <summary>
        /// Checks permission for currActionTask, sets the form title and edit mode to match it, and
        /// shows the form modally. Edit, Copy and Add enable editing; View does not.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm window = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        window.Title = M_LAN.Equals("V") ? "Sua so lieu kiem ke" : "Edit Inventory";
                        window.EnableEditMode(true);
                        break;                    
                    case ActionTask.View:
                        window.Title = M_LAN.Equals("V") ? "Xem so lieu kiem ke" : "View Inventory";
                        window.EnableEditMode(false);                        
                        break;
                    case ActionTask.Copy:
                        window.Title = M_LAN.Equals("V") ? "Them so lieu kiem ke" : "Add Inventory";
                        window.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        window.Title = M_LAN.Equals("V") ? "Them so lieu kiem ke" : "Add Inventory";
                        window.EnableEditMode(true);                        
                        break;
                }    
                // The Closed handler resets currActionTask, so the task is None again once the
                // modal form returns.
                window.Closed += window_Closed;
                window.ShowDialog();

                // Skipped when no browser exists.
                if (oBrowse != null) UpdateStt();
            }
            else
            {
                ExMessageBox.Show(1775, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                // A denied action is reset here because no form opens to reset it.
                currActionTask = ActionTask.None;
            }
            if (oBrowse != null) oBrowse.frmBrw.Focus();
        }
        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Accepts pending changes, re-sorts the grid's view and, at Background priority, writes
        /// stt as 1..n in view order. Example: after deleting the 3rd of 5 rows, the remaining four
        /// get 1 to 4.
        /// </summary>
        void UpdateStt()
        {
            DataView dv = oBrowse.DataGrid.DataSource as DataView;
            dv.Table.AcceptChanges();
            dv.Sort = "ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai";
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(delegate()
            {
                int tt = 1;
                foreach (DataRowView dr in dv) dr["stt"] = tt++;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion
    }
}
