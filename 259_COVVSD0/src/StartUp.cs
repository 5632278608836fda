/*
 * Runs a browse screen for opening balances in the `v_cdvv` view and a balance carry-forward
 * action. `Run` reads system dates and the user id, then stops unless the menu's module is CO2. It
 * loads the filtered view into the static `dt` and wires grid keys and toolbar commands to the
 * view, edit, add and delete handlers. It shows the browse modally and runs `exec COVVSD0` after
 * it closes. The static `currActionTask` lets only one view, edit, add or delete run at a time;
 * edits, adds and deletes run only while `M_NGAY_KS` is earlier than `M_NGAY_KY1`.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse1;
using LorlaNor;
using SmDefine;
using SysLib;
using LordeVik;
using SmErrorLib;
namespace COVVSD0
{
    class StartUp : StartupBase
    {
        public override void Run()
        {
            StartupBase.Namespace = "COVVSD0";
            try
            {
                // Both dates come from system variables; the handlers compare them to decide
                // whether records may still be changed.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                // The command row for the current menu supplies the module code, window titles and
                // the browse column layouts used below.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null) System.Windows.Application.Current.Shutdown();
                // Only the CO2 module continues; any other module returns here, and the
                // application shuts down unless the process is named ZalnoVel.
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("CO2"))
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        System.Windows.Application.Current.Shutdown();
                    return;
                }
                StartFrm frm = new StartFrm() ;
                // For a language other than V the start form title comes from the `bar2` column
                // instead of its default.
                if (M_LAN != "V") frm.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()) ;
                frm.ShowDialog();
                Ma_dvcs = frm.txtMaDVCS.Text;
                // With the default `preFilter` of " 1=1 " (length 5) a WHERE clause is appended;
                // an empty or one-character filter selects the whole view.
                if (preFilter.Length > 1)
                { cmd = new SqlCommand("SELECT * FROM " + sqlTableView+" WHERE "+preFilter); }
                else
                { cmd = new SqlCommand("SELECT * FROM " + sqlTableView); }
                // The result goes into the static `dt`, which every handler below reads and some
                // replace.
                dt = SysObj.ExcuteReader(cmd).Tables[0];
                // Language V takes the layout from `VBrowse1`, any other language from `EBrowse1`.
                if (M_LAN == "V") strBrowse = CommandInfo["VBrowse1"].ToString().Trim(); else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
                oBrowse = new FormBrowse1(SysObj, dt.DefaultView,strBrowse);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                //Init event listener
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                // Each toolbar command calls a wrapper that invokes the matching key handler with
                // null arguments, so keys and buttons share one code path.
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

                // thêm nút F11
                btnF11 = new ToolBarButton();
                btnF11.Text = "Kết chuyển";
                btnF11.Name = "btnKetSyvario";
                btnF11.ImagePath = "Images\\Next.png";
                btnF11.BorderBrush = null;
                btnF11.Click += new System.Windows.RoutedEventHandler(btnF11_Click);
                // The button starts disabled when the loaded view is empty; the click handler also
                // returns early when `dt` has no rows.
                if (dt.DefaultView.Count == 0) btnF11.IsEnabled = false;
                // If the toolbar has no element named `tbList`, the button is created but never
                // shown.
                System.Windows.Controls.ToolBar tbList = oBrowse.frmBrw.ToolBar.FindName("tbList") as System.Windows.Controls.ToolBar;
                if (tbList != null)
                {
                    tbList.Items.Add(btnF11);
                }

                
                // Rows are ordered by account, then `ma_vv`, then customer.
                oBrowse.ObrowseView.Sort = "tk,ma_vv,ma_kh";
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "COVVSD0Browse";
                // Modal call, so the steps after it run only once the browse window has closed.
                oBrowse.ShowDialog();
                SqlCommand updateCmd = new SqlCommand();
                // This procedure runs once after the browse closes whether or not anything
                // changed; the delete path also runs it after each removal.
                updateCmd.CommandText = "exec COVVSD0";
                SysObj.ExcuteNonQuery(updateCmd);
                // The application shuts down only when this is not running inside the ZalnoVel
                // host process.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Holds the browse column layout string chosen by language in `Run`.
        /// </summary>
        private string strBrowse = "";

        public static string sqlTableName = "cdvv";
        public static string sqlTableView = "v_cdvv";
        /// <summary>
        /// Five key columns joined by ';'. Their order matters: `GetCurrKeyValueToString` emits
        /// values in this order and `CreateSqlfilter` pairs keys with values by position.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;ma_kh;ma_vv;tk;nam";
        public static string TableName = "cdvv";
        public static DataTable dt = new DataTable();
        public static bool AllowClose = false;
        /// <summary>
        /// Acts as a one-operation gate: handlers return early unless it is None. It is reset by
        /// `window_Closed`, after a delete, or on a failed permission check.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Holds the semicolon-joined key values of the row being viewed, edited or deleted.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static FormBrowse1 oBrowse;
        public static DateTime M_NGAY_KY1; // ngay_ky1
        public static DateTime M_NGAY_KS;
        public static string ma_tk = "";
        public static SqlCommand cmd;
        /// <summary>
        /// Appended as a WHERE condition in `Run` when longer than one character.
        /// </summary>
        public static string preFilter = " 1=1 ";
        public static string Ma_dvcs = "";

        private static  DataRow CommandInfo ;
        public static ToolBarButton btnF11;
        #region "Sự kiện trên button F11"
        void ToolBar_Cm_Xem()
        {
            // View has no sender or event data, so it reuses the F2 handler.
            oBrowse_F2(null, null);
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            // Acts only on real data rows, so a group header or other non-data record is ignored;
            // it also does nothing while another action is pending.
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Xem thông tin " + TableName;
                showWindow();
            }
        }
        
        /// <summary>
        /// Cancels a close while the grid still has records and defers the carry-forward prompt at
        /// Background priority so the Closing event finishes first. After the prompt it sets
        /// `AllowClose` and closes again. That second pass goes through because `AllowClose` is
        /// true. An empty grid closes at once.
        /// </summary>
        void frmBrw_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!AllowClose)
            {
                if (oBrowse.DataGrid.Records.Count == 0)
                {
                    AllowClose = true;
                }
                else
                {
                    e.Cancel = true;
                    if (dt.Rows.Count == 0) return;

                    if (dt.Rows.Count > 0)
                    { (sender as System.Windows.Window).Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        (sender as System.Windows.Window).Activate();
                        // The default answer is No, so pressing Enter does not start the
                        // carry-forward.
                        if (ExMessageBox.Show(4075, StartupBase.SysObj, "Có chắc chắn kết chuyển số dư theo khách hàng không?", "Ledger Suite", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                        {
                            SqlCommand cmd = new SqlCommand();
                            cmd.CommandText = "Exec [ZcCovvsd0_cdkhvv] @nam, @user_id, @user_name";
                            // The procedure takes the year of the period start date plus the
                            // current user's id and name.
                            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = NgayTC.GetYearOfDate(M_NGAY_KY1);
                            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
                            cmd.Parameters.Add("@user_name", SqlDbType.Char).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            StartupBase.SysObj.ExcuteNonQuery(cmd);
                            ExMessageBox.Show(4076, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "Ledger Suite .NET", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                        // Set whatever the answer, so choosing No still lets the window close.
                        AllowClose = true;
                        (sender as System.Windows.Window).Close();
                    }));
                    }
                }
            }
            
        }

        void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        /// <summary>
        /// Runs the same confirmation and carry-forward procedure as the closing path but leaves
        /// the browse open.
        /// </summary>
        void btnF11_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (dt.Rows.Count == 0) return;
            if (ExMessageBox.Show(4075, StartupBase.SysObj, "Có chắc chắn kết chuyển số dư theo khách hàng không?", "Ledger Suite", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec [ZcCovvsd0_cdkhvv] @nam, @user_id, @user_name";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = NgayTC.GetYearOfDate(M_NGAY_KY1);
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
                cmd.Parameters.Add("@user_name", SqlDbType.Char).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                StartupBase.SysObj.ExcuteNonQuery(cmd);
                ExMessageBox.Show(4076, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "Ledger Suite .NET", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

            }
        }
        
        /// <summary>
        /// Opens the summary form modally, unless another action is already in progress.
        /// </summary>
        void oBrowse_F11(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            SumFrm frm = new SumFrm();
            frm.sysObj = StartupBase.SysObj ;
            frm.ShowDialog(); 
        }
        #endregion

        void v_Sua()
        {
            // Edit has no sender or event data, so it reuses the F3 handler.
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            // Changes are allowed only while the closing date is earlier than the period start; an
            // equal or later closing date shows the locked-data message.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    if (currActionTask != ActionTask.None) return;
                    currActionTask = ActionTask.Edit;
                    currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                    titleWindow = "Sửa thông tin " + TableName;
                    showWindow();
                }
            }
            else
            {
                ExMessageBox.Show(4035, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        void v_Them()
        {
            // Add has no sender or event data, so it reuses the F4 handler.
            oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Add;
                titleWindow = "Thêm mới một " + TableName;
                // `showWindow` shows its form modally, so the check below runs after the add form
                // has closed.
                showWindow();
                // This only ever disables the button; it is never re-enabled here.
                if (dt.DefaultView.Count == 0) btnF11.IsEnabled = false;
            }
            else
            {
                ExMessageBox.Show(4040, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        void v_Xoa()
        {
            // Delete has no sender or event data, so it reuses the F8 handler.
            oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    // The confirmation comes before the permission check, and its caption is the
                    // `M_FAST_VER` system variable.
                    if (ExMessageBox.Show(4045, StartupBase.SysObj, "Có chắc chắn xóa không ?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        DataRecord r = oBrowse.ActiveRecord;
                        // Even after confirmation, the delete is abandoned if another action is
                        // still pending.
                        if (currActionTask != ActionTask.None) return;
                        currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                        currActionTask = ActionTask.Delete;
                        if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
                        {
                            // Copies the current view into a new table in view order, so row
                            // positions in `dt` line up with the grid's data item indexes that
                            // `deleteRowByKey` uses.
                            dt = dt.DefaultView.ToTable();
                            deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, StartupBase.SysObj);
                            // The gate is released directly because no form is opened on this
                            // path.
                            currActionTask = ActionTask.None;
                            // update
                            SqlCommand cmd = new SqlCommand();
                            // Reruns the same procedure used after the browse closes, once per
                            // successful delete.
                            cmd.CommandText = "exec COVVSD0";
                            StartupBase.SysObj.ExcuteNonQuery(cmd);
                            if (dt.DefaultView.Count == 0) btnF11.IsEnabled = false;
                        }
                        else
                        {
                            ExMessageBox.Show(4050, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            currActionTask = ActionTask.None;
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(4055, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns the row's key values joined by ';' in `SqlTableKey` order. Null columns are
        /// skipped, so later values shift left. For example, values A, K1, V1, T1, N give
        /// "A;K1;V1;T1;N". A null record or data item gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            
            if (r != null)
            {
                if (r.DataItem != null)
                {
                    string[] arrTableKey = SqlTableKey.Split(';');
                    string listKeyValue = string.Empty;
                    foreach (string s in arrTableKey)
                    {
                        if ((r.DataItem as DataRowView)[s] != DBNull.Value)
                            listKeyValue = listKeyValue + ((r.DataItem as DataRowView)[s]).ToString().Trim() + ";";
                    }
                    // Drops the trailing ';' only when the string is longer than 2 characters; a
                    // single one-character value stays as "A;".
                    if (listKeyValue.Length > 2)
                        listKeyValue = listKeyValue.Substring(0, listKeyValue.Length - 1);
                    return listKeyValue;
                }
                else
                    return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds an AND-joined equality filter by pairing keys and values by position, doubling
        /// single quotes in values. Keys "ma_kh;tk" with values "K'1;T1" give " ma_kh = 'K''1' and
        /// tk = 'T1' ". Fewer values than keys throws an index error; extra values are ignored.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] lsTableKey = _listSqlKey.Split(';');
            string[] lsTableKeyValue = _listSQlKeyValue.Split(';');
            string ww = "";
            for (int i = 0; i < lsTableKey.Length; i++)
            {
                ww = ww + " " + lsTableKey[i] + " = '" + lsTableKeyValue[i].Replace("'", "''") + "' and";
            }
            if (ww.Length > 3)
            {
                // Removes the final "and", leaving a trailing space.
                ww = ww.Substring(0, ww.Length - 3);
                return ww;
            }
            else
            { return string.Empty; }
        }

        /// <summary>
        /// Opens the add or edit form for a caller-supplied system object after a permission check
        /// for the requested mode. It sets `IsLoadFromLookUp`, and the gate is reset once the form
        /// returns or loading fails.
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
                            // The `1=0` condition returns the view's columns with no rows, so the
                            // add form gets an empty table with the right schema.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = "Thêm mới ";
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
                            // Here the current key value is the customer code alone, not the
                            // five-part key used by the browse handlers.
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            titleWindow = "Sửa thông tin";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Shows a mode-specific no-permission message; any other mode passes silently
                // before the gate is reset.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(4060, StartupBase.SysObj, "Không có quyền thêm mới ["+TableName+"]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(4065, StartupBase.SysObj, "Không có quyền sửa thông tin [" + TableName + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    default:
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the selected row in the database through `ListFunc` using the row at the
        /// record's data item index. Only on a result of 1 or more does it remove the row locally
        /// and rebind the grid, then reselect a neighbouring record.
        /// </summary>
        private void deleteRowByKey(String tableName, String strKey, String key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord == null) return;

            int index = oBrowse.ActiveRecord.Index;
            int DataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
            int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;

            int result = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[DataItemIndex], SysObj);
            if (result >= 1)
            {
                dt.Rows[DataItemIndex].Delete();
                // `AcceptChanges` removes the deleted row from the table instead of leaving it
                // marked Deleted, so the rebound view no longer shows it.
                dt.AcceptChanges();
                oBrowse.DataGrid.DataSource = dt.DefaultView;

                // Runs at Background priority so the grid has rebuilt its records first. If enough
                // records remain, the one before the old visible position is selected: after
                // deleting at visible index 3 with 6 records left, index 2 is chosen. Otherwise
                // the last record is selected.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                {
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                    else
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                    // A second deferred pass falls back to the last record when the chosen one
                    // turned out hidden (visible index -1).
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                    {
                        if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    }));
                }));
            }
        }

        /// <summary>
        /// Checks permission again for the current mode and opens the detail form modally with a
        /// title and edit mode matching that mode: View is read-only, while Edit, Copy and Add are
        /// editable. Without permission it shows a message and resets the gate.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                NewFrm frm = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.Title = "Xem so du ban dau cua cac du an, dorsarel trinh";
                        // Any language other than V replaces the long title with a short English
                        // one.
                        if (M_LAN != "V") frm.Title = "View";
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.Title = "Sua so du ban dau cua cac du an, dorsarel trinh";
                        if (M_LAN != "V") frm.Title = "Edit";
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.Title = "Them so du ban dau cua cac du an, dorsarel trinh";
                        if (M_LAN != "V") frm.Title = "New";
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.Title = "Them so du ban dau cua cac du an, dorsarel trinh";
                        if (M_LAN != "V") frm.Title = "New";
                        frm.EnableEditMode(true);
                        break;
                    default:
                        break;
                }
                // The closing handler releases the gate, so the next action can start once this
                // form closes.
                frm.Closed+=new EventHandler(window_Closed);
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Returns focus to the browse window after the form or message, when a browse exists.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }
        /// <summary>
        /// Resets the shared action gate when the detail form closes.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
    }
}
