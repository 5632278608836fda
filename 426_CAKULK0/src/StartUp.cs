/*
 * Runs an accumulated-amount list per unit, account (tk) and ma_ku. Run first loads system options
 * and variables into static fields and shows StartFrm to pick the unit and start date. It then
 * calls the menu's stored procedure with those two values and shows the result in a browse grid
 * sorted by tk, then ma_ku. Grid keys and toolbar commands lead to the view, edit, add and delete
 * handlers. These share the static currActionTask as a busy flag, which window_Closed and the
 * delete path reset. Add and edit open NewFrm through showWindow after the closing-date check;
 * delete runs a parameterized DELETE on lkku and drops the matching cached row.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using SysLib;
using LorlaNor;
using SmDefine;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using System.Windows.Documents;
using System.Data.OleDb;
using FormBrowse1 = LorlaNor.SM.FormBrowse1;
#endregion

namespace CAKULK0
{
    /// <summary>
    /// State lives in static fields, shared by every instance and by the static helpers below.
    /// </summary>
    class StartUp : StartupBase
    { 
        public override void Run()
        {
            #region Param Init
            StartupBase.Namespace = "CAKULK0";
            // CommandInfo is the menu's command row; bar, bar2, store_proc, VBrowse1 and EBrowse1
            // are read from it later, so Menu_Id must already be set.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
            // When the unit table is empty, M_MA_DVCS keeps its current value; StartFrm overwrites
            // it on OK in any case.
            if (SysObj.DmdvcsInfo.Rows.Count > 0)
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            M_ROUND = SysObj.GetSysVar("M_ROUND").ToString();
            M_ROUND_NT = SysObj.GetSysVar("M_ROUND_NT").ToString();
            // Direct casts: these system variables must hold DateTime values, otherwise Run throws
            // before any window appears.
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Takes the first user row; the Int16 conversion throws for ids outside -32768..32767.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            #endregion
            // StartFrm reads M_NGAY_KY1 while loading, so the parameter block above has to run
            // first.
            StartFrm frmStart = new StartFrm();
            frmStart.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (StartupBase.M_LAN != "V")
                frmStart.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            frmStart.ShowDialog();
            // isClose is set by Cancel and by any close; OK only hides the form, so processing
            // continues.
            if (frmStart.isClose) return;

            // The procedure receives the unit and the period start from StartFrm. Its first result
            // set becomes dt, the cached table behind the browse.
            string spName = SysFunc.Cat_Dau(CommandInfo["store_proc"].ToString());
            SqlCommand cmd = new SqlCommand(spName);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = M_MA_DVCS;
            cmd.Parameters.Add("@ngay_ky1", SqlDbType.SmallDateTime).Value = M_NGAY_KY1;
            // The procedure must return at least one result set, or Tables[0] throws.
            dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

            // The browse column layout is taken from VBrowse1 or EBrowse1, depending on the
            // language.
            if (StartupBase.M_LAN == "V")
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            else
                strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

            // Each toolbar command is wired to the same handler as its key: Sua runs F3, Moi runs
            // F4 and Xoa runs F8, so both routes pass the same checks.
            oBrowse.F3 += new FormBrowse1.FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.F2 += new FormBrowse1.FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.Esc += new FormBrowse1.FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

            // The same order, tk then ma_ku, is set on the grid's field layout and on the view's
            // Sort string.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription("tk", System.ComponentModel.ListSortDirection.Ascending, false)); 
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription("ma_ku", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.ObrowseView.Sort = "tk,ma_ku";
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            oBrowse.frmBrw.LanguageID = "CAKULK0Browse";
            // Blocks until the browse closes; Esc closes it through oBrowse_Esc.
            oBrowse.ShowDialog();

            // When not hosted by ZalnoVel, closing the list ends the application.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// View writes nothing, so it skips the closing-date check; it still needs an active record
        /// and no other action in progress.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord currRow = oBrowse.ActiveRecord;
            if (currRow != null)
            {
                if (currActionTask != ActionTask.None)
                    return;
                currActionTask = ActionTask.View;
                // Joins ma_dvcs, tk and ma_ku of the active row, for example "01;3411;K01".
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? "Xem số phát sinh lũy kế" : "View loan accumulative amounts");
                showWindow();
            }
        }
        /// <summary>
        /// Closing the browse ends its ShowDialog in Run, which then shuts the application down
        /// unless ZalnoVel is the host process.
        /// </summary>
        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        /// <summary>
        /// Column layout string for the browse, chosen by language in Run.
        /// </summary>
        private string strBrowse = "";
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (!KiemTraNgayChungTu()) return;// Kiểm tra xem có phải là thao tác trên ngày khóa sổ không
            DataRecord currRow = oBrowse.ActiveRecord;
            if (currRow != null)
            {
                // If another action is open, the key press is ignored; window_Closed sets the flag
                // back to None.
                if (currActionTask != ActionTask.None)
                    return;
                // Set before showWindow, whose permission check and edit-mode switch both read
                // currActionTask.
                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? "Sửa số phát sinh lũy kế" : "Edit loan accumulative amounts");
                showWindow();
            }
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Add needs no active record, only an open period and no other action in progress.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (!KiemTraNgayChungTu()) return; // Kiểm tra xem có phải là thao tác trên ngày khóa sổ không
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? "Thêm số phát sinh lũy kế" : "Add loan accumulative amounts");
            showWindow();
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// Deletes only a real data record, not a group or summary row, and only after the user
        /// answers Yes; No is the default button.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        { 
            if (!KiemTraNgayChungTu()) return; // Kiểm tra xem có phải là thao tác trên ngày khóa sổ không
            DataRecord currRow = oBrowse.ActiveRecord;
            if (currRow != null && currRow.RecordType == RecordType.DataRecord)
            {
                if (ExMessageBox.Show(3880, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Checked after the prompt: if another action is open, answering Yes does
                    // nothing.
                    if (currActionTask != ActionTask.None) return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(currRow, SqlTableKey);
                    currActionTask = ActionTask.Delete;
                    // Permission is checked for the Delete task on this menu; both branches end by
                    // resetting currActionTask.
                    if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
                    { 
                        // The cell values are trimmed because the DELETE compares right-trimmed
                        // columns and the local loop compares trimmed strings.
                        string tk = currRow.Cells["tk"].Value.ToString().Trim();
                        string ma_ku = currRow.Cells["ma_ku"].Value.ToString().Trim();
                        string ma_dvcs = currRow.Cells["ma_dvcs"].Value.ToString().Trim();

                        // The DELETE matches the year (four characters), unit, account and
                        // contract column by column, each right-trimmed. A row is hit only when
                        // all four agree.
                        string valuecomparison = NgayTC.GetYearOfDate(M_NGAY_KY1).ToString();

                        // The year compared is taken from M_NGAY_KY1, the same date passed to the
                        // stored procedure, so it is the year the list was loaded for.
                        string sqlCommand = "DELETE FROM lkku WHERE RTrim(str(nam,4)) = @valuecomparison AND RTrim(ma_dvcs) = @ma_dvcs AND RTrim(tk) = @tk AND RTrim(ma_ku) = @ma_ku";
                        SqlCommand sqlCmd = new SqlCommand(sqlCommand);
                        sqlCmd.Parameters.Add("@valuecomparison", SqlDbType.VarChar).Value = valuecomparison;
                        sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                        sqlCmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                        sqlCmd.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = ma_ku;

                        // The cached row is removed only when the database reports at least one
                        // affected row; with zero, the grid keeps it.
                        if (SysObj.ExcuteNonQuery(sqlCmd) > 0)
                        {
                            // Only the first cached row matching tk, ma_dvcs and ma_ku is removed;
                            // setting i to Count ends the loop right after RemoveAt.
                            for (int i = 0; i < dt.Rows.Count; i++)
                                if (dt.Rows[i]["tk"].ToString().Trim() == tk && dt.Rows[i]["ma_dvcs"].ToString().Trim() == ma_dvcs && dt.Rows[i]["ma_ku"].ToString().Trim() == ma_ku)
                                {
                                    dt.Rows.RemoveAt(i);
                                    i = dt.Rows.Count;
                                }
                        }
                        // No window opens for a delete, so window_Closed never runs and the flag
                        // is reset here.
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(3885, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
            }
        }

        #region CheckFunc
        /// <summary>
        /// Joins the trimmed values of the semicolon-separated key columns, each followed by ';',
        /// then cuts the last ';': "01;3411;K01;" becomes "01;3411;K01". DBNull columns add
        /// nothing, not even a separator. The record's DataItem must be a DataRowView. A null
        /// record or item yields an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] sqlKeyArray = SqlTableKey.Split(new Char[] { ';' });
                string sqlKeyValue = string.Empty;
                for (int i = 0; i < sqlKeyArray.Length; i++)
                {
                    string key = sqlKeyArray[i];
                    if ((r.DataItem as System.Data.DataRowView)[sqlKeyArray[i]] != DBNull.Value)
                        sqlKeyValue += (r.DataItem as System.Data.DataRowView)[sqlKeyArray[i]].ToString().Trim() + ";";
                }
                if (sqlKeyValue.Length > 2)
                    sqlKeyValue = sqlKeyValue.Substring(0, sqlKeyValue.Length - 1);
                return sqlKeyValue;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Pairs keys and values by position into " k = 'v' and" pieces, then cuts the trailing
        /// "and". Example: "ma_dvcs;tk" with "01;3411" gives " ma_dvcs = '01' and tk = '3411' ".
        /// The value list must have at least as many parts as the key list, or indexing throws.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] sqlKeyArray = _listSqlKey.Split(new Char[] { ';' });
            string[] sqlKeyValueArray = _listSQlKeyValue.Split(new Char[] { ';' });
            string whereSql = "";
            for (int i = 0; i < sqlKeyArray.Length; i++)
            {
                string aa = whereSql;
                whereSql = aa + " " + sqlKeyArray[i] + " = '" + sqlKeyValueArray[i] + "' and";
            }
            if (whereSql.Length > 3)
            {
                whereSql = whereSql.Substring(0, whereSql.Length - 3);
                return whereSql;
            }
            else
                return string.Empty;
        }

        public static string sqlTableName = "lkku";
        public static string sqlTableView = "lkku";
        /// <summary>
        /// Key columns in the order GetCurrKeyValueToString joins them.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;tk;ma_ku";
        public static string TableName = "lkku";
        public static string currSqlTableKeyValue = string.Empty;
        /// <summary>
        /// Cached rows for the browse; Run fills it, and Extend_oBrowse_Command replaces it with
        /// its own query.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static FormBrowse1.FormBrowse1 oBrowse; 
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Shared busy flag; None means no view, edit, add or delete is in progress.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static int M_User_Id = 0;
        public static string M_MA_NT0 = "";
        public static string M_ROUND = "";
        public static string M_ROUND_NT = "";
        public static string M_MA_DVCS = "";
        /// <summary>
        /// Period start picked in StartFrm, compared with the closing date M_NGAY_KS by
        /// KiemTraNgayChungTu.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        private static DataRow CommandInfo;
        /// <summary>
        /// Opens the add or edit window for a caller that passes its own SysObject. After the
        /// permission check it adopts that object, loads dt and calls showWindow. Add loads lkku's
        /// columns with no rows; Edit loads the rows whose ma_kh equals the given code. In both
        /// cases the task goes back to None after the window returns or after a logged error.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            // "where 1=0" matches no row, so dt gets lkku's columns and stays
                            // empty.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "thêm mới " : "Add new ";
                            showWindow();
                            // Runs after the modal window returns; window_Closed has already reset
                            // the flag once by then.
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception exc) { SmErrorLib.ErrorLog.CatchMessage(exc); currActionTask = ActionTask.None; }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand sqlCmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            sqlCmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(sqlCmd).Tables[0];
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "sửa thông tin" : "Edit information";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception exc) { SmErrorLib.ErrorLog.CatchMessage(exc); currActionTask = ActionTask.None; }
                        break;
                }
            }
            else
            {
                // Without permission, the message names the refused action, and the task is reset
                // for every mode.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(3890, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(3895, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active grid row's record through ListFunc, then removes it from dt and
        /// rebinds the grid. It reselects a nearby record on two later dispatcher passes. The
        /// active record's DataItemIndex must point into dt's rows.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int backUpdataGridIndex = oBrowse.ActiveRecord.Index;
                int index = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // rs is the number of affected database rows; the cached row is removed only if it
                // is at least one.
                int rs = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[index], SysObj);
                if (rs >= 1)
                {
                    // Delete followed by AcceptChanges removes the row from dt for good instead of
                    // leaving it marked deleted.
                    dt.Rows[index].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                    {
                        // After the grid rebuilds, selects the record at visibleIndex - 1 when
                        // more than visibleIndex filtered records remain, else the last one.
                        // Example: deleting visible row 3 of 10 leaves 9 > 3, so ElementAt(2) is
                        // chosen.
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord =
                                oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex -1);
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord =
                                oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        // The second pass runs after the first selection settles; a chosen record
                        // with no visible position (-1) is swapped for the last filtered record.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord =
                                    oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
                }
            }
        }

        /// <summary>
        /// Checks permission for currActionTask again and opens NewFrm modally: read-only for View,
        /// editable for Edit, Copy and Add. Without permission it shows a message built from the
        /// window title and resets the task. In both cases focus returns to the browse window when
        /// one exists.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                NewFrm f = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        f.EnableEditMode(false); break;
                    case ActionTask.Edit:
                        f.EnableEditMode(true); break;
                    case ActionTask.Copy:
                        f.EnableEditMode(true); break;
                    case ActionTask.Add:
                        f.EnableEditMode(true); break;
                }
                f.Title = titleWindow;
                // Subscribed before ShowDialog so the busy flag is cleared when the modal window
                // closes.
                f.Closed += new EventHandler(window_Closed);
                f.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(3900, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            // oBrowse stays null until Run builds a browse, for example when entering through
            // Extend_oBrowse_Command.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Allows writes only when the period start is strictly after the closing date. With
        /// closing on the last day of a year, a start on the first day of the next year passes. A
        /// start on or before the closing day shows the closed-books message and returns false.
        /// </summary>
        public static bool KiemTraNgayChungTu()
        {
            if (M_NGAY_KY1 <= M_NGAY_KS)
            {
                ExMessageBox.Show(3905, SysObj, "Số liệu đã khóa sổ!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else return true;
        }
        #endregion
    }
}
