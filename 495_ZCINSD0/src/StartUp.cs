/*
 * Runs a screen for listing and maintaining opening stock balances, keyed by item, warehouse,
 * project, year and, when option M_2DVT_CK is "1", a second unit. Run reads system variables,
 * options and the user into static fields and shows StartFrm, which can end the run. It then loads
 * the view into the shared table dt and wires browse keys and toolbar buttons to handlers. Every
 * handler checks the static currActionTask, goes ahead only when it is None, sets it, and lets
 * showWindow or the delete path reset it. Adding, editing and deleting are refused unless
 * M_NGAY_KS is earlier than M_NGAY_KY1.
 */
namespace ZCINSD0
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using LordeVik;
    using SmDefine;
    using SmErrorLib;
    using LorlaNor;
    using SysLib;

    /// <summary>
    /// Most state is static, so the event handlers, the lambdas and SelectRecordAfterDelete all
    /// read the same browse window, table and action state.
    /// </summary>
    internal class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Set in Run and read later by the handlers and by the deferred reselection after a
        /// delete.
        /// </summary>
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        /// <summary>
        /// The year of this date is passed to the carry-forward procedure, and the date is compared
        /// with M_NGAY_KS to decide whether balances may still change.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static SqlCommand cmd;
        /// <summary>
        /// Menu row that supplies the window titles (bar, bar2) and the browse column layouts
        /// (VBrowse1, EBrowse1).
        /// </summary>
        private static DataRow CommandInfo;

        private string strBrowse = "";

        public static string sqlTableName = "cdvtvv";
        public static string sqlTableView = "v_cdvtvv";
        /// <summary>
        /// Key columns in the order GetCurrKeyValueToString reads them and CreateSqlfilter pairs
        /// them with values; Run drops dvt_hai unless M_2DVT_CK is "1".
        /// </summary>
        public static string SqlTableKey = "ma_vt;ma_kho;ma_vv;nam;dvt_hai";
        public static string SqlTableObjectName = "ten_vt";
        public static string TableName = "cdvtvv";
        public static string M_2DVT_CK = "0";
        /// <summary>
        /// Replaced by Run, by the delete path and by Extend_oBrowse_Command, so after any of these
        /// it holds only what that step loaded.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Reentry guard: a second action is ignored while this is not None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static string M_User_Name = "";
        public static string ma_kho = "";
        public static string ma_vv = "";
        /// <summary>
        /// The default "1=1 " has length 4, so Run takes the WHERE branch even when no filter was
        /// chosen.
        /// </summary>
        public static string preFilter = "1=1 ";

        public StartUp()
        {
        }

        public override void Run()
        {
            try
            {
                Namespace = "ZCINSD0";
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // M_LAN "V" selects the bar column; any other language selects bar2. Both are
                // passed through Cat_Dau.
                titleWindow = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                // User id and name come from the first row of UserInfo; the id is later passed to
                // the carry-forward procedure.
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                M_2DVT_CK = SysObj.GetOption("M_2DVT_CK").ToString().Trim();
                // With one unit the key has four parts, so key strings and filters leave out
                // dvt_hai.
                if (M_2DVT_CK != "1")
                    SqlTableKey = "ma_vt;ma_kho;ma_vv;nam";

                StartFrm startForm = new StartFrm();
                startForm.Title = titleWindow;
                startForm.ShowDialog();
                // The start form is modal; if it reports isClosed, nothing is loaded and no browse
                // window opens.
                if (startForm.isClosed)
                    return;

                // ROW_NUMBER uses the same order as the ORDER BY, so stt numbers the rows 1, 2, 3…
                // as they appear in the list.
                if (preFilter.Length > 1)
                    cmd = new SqlCommand("select ROW_NUMBER() OVER(order by  ma_dvcs, ma_kho, ma_vt, ma_vv) stt, * FROM " + sqlTableView + " WHERE " + preFilter + " order by ma_dvcs, ma_kho, ma_vt, ma_vv");
                else
                    cmd = new SqlCommand("select ROW_NUMBER() OVER(order by  ma_dvcs, ma_kho, ma_vt, ma_vv) stt, * from " + sqlTableView + " order by ma_dvcs, ma_kho, ma_vt, ma_vv");
                dt = SysObj.ExcuteReader(cmd).Tables[0];

                // Column layout for the grid, picked by language the same way as the title.
                strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
                oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);
                oBrowse.frmBrw.Title = titleWindow;

                // Each function key and its toolbar button end in the same handler, so keyboard
                // and toolbar follow one code path.
                oBrowse.F2 += oBrowse_F2;
                oBrowse.frmBrw.ToolBar.Cm_Xem += ToolBar_Cm_Xem;
                oBrowse.F3 += oBrowse_F3;
                oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;
                oBrowse.F8 += oBrowse_F8;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;
                oBrowse.Esc += oBrowse_Esc;
                oBrowse.frmBrw.LanguageID = "ZCINSD0_4";

                // On closing, when M_KC_TON is "1" and the list has rows, asks a Yes/No question
                // that defaults to No; Yes runs procedure ZCINsd0. Closing goes ahead either way.
                oBrowse.frmBrw.Closing += (s, e) =>
                {
                    if (SysObj.GetSysVar("M_KC_TON").ToString().Trim().Equals("1"))
                    {
                        (s as Form).Activate();
                        if (dt.DefaultView.Count > 0)
                        {
                            if (ExMessageBox.Show(1751, SysObj, "Có kết chuyển số dư theo tồn kho không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                SqlCommand carryCommand = new SqlCommand();
                                // Arguments are the year of M_NGAY_KY1 and the user id; with user
                                // id 7 the text ends in ", 7".
                                carryCommand.CommandText = "exec [ZCINsd0] " + NgayTC.GetYearOfDate(M_NGAY_KY1) + ", " + M_User_Id.ToString();
                                SysObj.ExcuteNonQuery(carryCommand);
                                ExMessageBox.Show(1752, SysObj, "Chương trình thực hiện xong!", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                    }
                };

                // Blocks until the browse window closes, including the closing prompt above.
                oBrowse.ShowDialog();
                // Shutdown happens only when the module runs on its own, not inside the ZalnoVel
                // host.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Any failure during setup or while the browse runs is logged here and ends Run.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ToolBar_Cm_Xem()
        {
            // Called with null arguments, which oBrowse_F2 never reads.
            oBrowse_F2(null, null);
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // With no current row there is nothing to show.
            if (oBrowse.ActiveRecord == null)
                return;
            DataRecord record = oBrowse.ActiveRecord;
            if (record != null)
            {
                if (currActionTask != ActionTask.None)
                    return;
                currActionTask = ActionTask.View;
                // The key string is stored statically so that NewFrm can locate the row.
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                showWindow();
            }
        }

        /// <summary>
        /// Runs the same carry-forward as the closing prompt but without checking M_KC_TON, and
        /// only when the list has rows.
        /// </summary>
        private void btnKC_Click(object sender, RoutedEventArgs e)
        {
            if (dt.DefaultView.Count > 0)
            {
                if (ExMessageBox.Show(1751, SysObj, "Có chắc chắn kết chuyển số dư theo tồn kho không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    SqlCommand carryCommand = new SqlCommand();
                    carryCommand.CommandText = "exec [ZCINsd0] " + NgayTC.GetYearOfDate(M_NGAY_KY1) + ", " + M_User_Id.ToString();
                    SysObj.ExcuteNonQuery(carryCommand);
                    ExMessageBox.Show(1752, SysObj, "Chương trình thực hiện xong!", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private void btnF11_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        private void oBrowse_F11(object sender, EventArgs e)
        {
            // The summary window is not opened while another action is in progress.
            if (currActionTask != ActionTask.None)
                return;
            new SumFrm() { sysObj = SysObj }.ShowDialog();
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            // Equal dates count as locked, so changes need M_NGAY_KS to be strictly earlier.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                DataRecord record = oBrowse.ActiveRecord;
                // Rows whose gia_ton is "3" may not be edited here; a message is shown instead.
                if ((record.DataItem as DataRowView)["gia_ton"].ToString() == "3")
                {
                    ExMessageBox.Show(1735, SysObj, "Vật tư được tính theo giá NTXT, không được sửa tồn ở phần này!", "Contoso Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (record != null)
                {
                    // Only rows of the current unit (ma_dvcs, compared after trimming) may be
                    // edited.
                    if ((record.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() != SysObj.M_ma_dvcs.Trim())
                    {
                        ExMessageBox.Show(2224, SysObj, "Không được sửa tồn kho của mã đvcs khác!", "Contoso Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        if (currActionTask != ActionTask.None)
                            return;
                        currActionTask = ActionTask.Edit;
                        currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                        showWindow();
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1740, SysObj, "Số liệu đã khóa sổ!", "Contoso Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (currActionTask != ActionTask.None)
                    return;
                currActionTask = ActionTask.Add;
                showWindow();
            }
            else
            {
                ExMessageBox.Show(1745, SysObj, "Số liệu đã khóa sổ!", "Contoso Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                DataRecord record = oBrowse.ActiveRecord;
                if (record == null)
                    return;
                // Same gia_ton rule as editing: a row with value "3" cannot be deleted here.
                if ((record.DataItem as DataRowView)["gia_ton"].ToString().Equals("3"))
                {
                    ExMessageBox.Show(1749, SysObj, "Vật tư được tính theo giá NTXT, không xóa được tồn đầu ở phần này!", "Contoso Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (ExMessageBox.Show(1750, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The guard is checked only after the user confirms, so a refused attempt
                    // still shows the prompt.
                    if (currActionTask != ActionTask.None)
                        return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(record, SqlTableKey);
                    currActionTask = ActionTask.Delete;
                    // Permission is checked for Delete; both outcomes set currActionTask back to
                    // None.
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Copies the current view, with its sort and filter, into a new table, and
                        // deleteRowByKey indexes this copy by the record's DataItemIndex.
                        dt = dt.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(1755, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1760, SysObj, "Số liệu đã khóa sổ!", "Contoso Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Joins the trimmed values of the listed key columns with ";". For example "A1 ", "K1",
        /// "P1", 3 gives "A1;K1;P1;3". A DBNull column is left out, so the string then has fewer
        /// parts than there are keys. Returns empty when the record or its item is null.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] keys = SqlTableKey.Split(';');
                string result = string.Empty;
                for (int i = 0; i < keys.Length; i++)
                {
                    object value = (r.DataItem as DataRowView)[keys[i]];
                    if (value != DBNull.Value)
                        result = result + value.ToString().Trim() + ";";
                }
                // Drops the trailing ";" only when the text is longer than 2, so the one-character
                // value "A;" keeps its separator.
                if (result.Length > 2)
                    result = result.Substring(0, result.Length - 1);
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Pairs keys and values by position, so values needs at least as many parts as keys.
        /// Quotes are doubled, and dvt_hai is compared through ISNULL so a null matches an empty
        /// value. For "ma_vt;nam" and "A;1" the result is " ma_vt = 'A' and nam = '1' ".
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] keys = _listSqlKey.Split(';');
            string[] values = _listSQlKeyValue.Split(';');
            string filter = "";
            for (int i = 0; i < keys.Length; i++)
            {
                string value = values[i].Replace("'", "''");
                switch (keys[i])
                {
                    case "nam":
                        filter = filter + " " + keys[i] + " = '" + value + "' and";
                        break;
                    case "dvt_hai":
                        filter = filter + " ISNULL(" + keys[i] + ", '') = N'" + value + "' and";
                        break;
                    default:
                        filter = filter + " " + keys[i] + " = '" + value + "' and";
                        break;
                }
            }
            // Removes the last "and", which leaves a trailing space; input with no keys returns
            // empty.
            if (filter.Length > 3)
                return filter.Substring(0, filter.Length - 3);
            return string.Empty;
        }

        /// <summary>
        /// Lets another screen open the add or edit form directly. It replaces the shared SysObj
        /// and dt and sets IsLoadFromLookUp. Without permission, only Add and Edit show a message.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            // "where 1=0" returns the view's columns with no rows, giving the add
                            // form an empty table of the right shape.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = "thêm mới ";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand command = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            // Edit rows are selected by ma_kh, passed as a Char parameter rather
                            // than joined into the SQL text.
                            command.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(command).Tables[0];
                            titleWindow = "sửa thông tin";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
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
        /// Deletes the database row first, using the table row at the active record's
        /// DataItemIndex. Only when at least one row was deleted does it remove the row locally,
        /// accept the change and rebind the grid.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int deleted = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                if (deleted >= 1)
                {
                    dt.Rows[dataItemIndex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Queued at Background priority so the reselection runs after the grid has
                    // rebuilt its records from the new source.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        SelectRecordAfterDelete(visibleIndex);
                    }));
                }
            }
        }

        /// <summary>
        /// Selects the record just before the deleted one when enough records remain, or the first
        /// when the top row was deleted, otherwise the last. Deleting at visible index 3 with 10
        /// left selects index 2; deleting at index 9 with 9 left selects the last.
        /// </summary>
        private static void SelectRecordAfterDelete(int visibleIndex)
        {
            DataPresenterBase grid = oBrowse.frmBrw.oBrowse;
            if (grid.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                grid.ActiveRecord = grid.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex > 0 ? visibleIndex - 1 : 0);
            else
                grid.ActiveRecord = grid.RecordManager.GetFilteredInDataRecords().LastOrDefault();

            // A second deferred pass: if the chosen record is not visible (VisibleIndex -1), falls
            // back to the last filtered record.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (grid.ActiveRecord != null && grid.ActiveRecord.VisibleIndex == -1)
                    grid.ActiveRecord = grid.RecordManager.GetFilteredInDataRecords().LastOrDefault();
            }));
        }

        /// <summary>
        /// Checks permission for the current action, then opens NewFrm with a title and mode chosen
        /// per action; View is read-only, and Edit, Copy and Add can be edited. Focus always
        /// returns to the browse window afterwards.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm window = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        window.Title = M_LAN.Equals("V") ? "Xem so du, ton kho ban dau chi tiet theo du an" : "Edit balance of materials";
                        window.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        window.Title = M_LAN.Equals("V") ? "Sua so du, ton kho ban dau chi tiet theo du an" : "Edit balance of materials";
                        window.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        window.Title = M_LAN.Equals("V") ? "Them so du, ton kho ban dau chi tiet theo du an" : "Add balance of materials";
                        window.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        window.Title = M_LAN.Equals("V") ? "Them so du, ton kho ban dau chi tiet theo du an" : "Add balance of materials";
                        window.EnableEditMode(true);
                        break;
                }
                // Hooked before ShowDialog, which blocks; the handler resets the guard so later
                // actions can run.
                window.Closed += window_Closed;
                window.ShowDialog();
            }
            else
            {
                // On refusal the guard is reset here, because no window opens and window_Closed
                // will not run.
                ExMessageBox.Show(1775, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
    }
}
