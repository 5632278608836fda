/*
 * Runs the free field balance list. Run reads the period dates and this menu's command info, picks
 * the table and view names from the command parameter (1, 2 or 3), and shows StartFrm to build
 * preFilter. It then loads the filtered view into dt and shows it in a FormBrowse1 list. F2, F3,
 * F4 and F8 and the matching toolbar commands lead to view, edit, add and delete handlers. These
 * handlers share the static currActionTask as a one-action-at-a-time guard, and all but delete
 * open NewFrm through showWindow. After the list closes, and after each permitted delete, the
 * COTDSD0 procedure runs with @loai_td.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmErrorLib;
using System.Diagnostics;
using SmDefine;
using System.Windows.Controls;
using System.Windows.Threading;
using LorlaNor.SM.FormBrowse1;
using LorlaNor;
using LordeVik;
using SysLib;
namespace COTDSD0
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// The browse list created in Run; every handler and deleteRowByKey dereference it, so they
        /// rely on Run having created it.
        /// </summary>
        public static FormBrowse1 oBrowse;

        /// <summary>
        /// These defaults match command parameter 1. Run reassigns them for parameters 2 and 3;
        /// sqlTableView is queried, and sqlTableName is the table rows are deleted from.
        /// </summary>
        public static string sqlTableName = "cdtd";
        public static string sqlTableView = "v_cdtd";
        /// <summary>
        /// Key columns separated by semicolons. GetCurrKeyValueToString joins the values in this
        /// order, and CreateSqlfilter pairs them back by position.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;ma_kh;ma_td;tk;nam";
        /// <summary>
        /// Display name used in window titles and messages. Run replaces it with a
        /// language-specific text only for parameters 1 to 3.
        /// </summary>
        public static string TableName = "cdtd";
        /// <summary>
        /// Source of the list. Delete replaces it with a copy of its default view, and
        /// Extend_oBrowse_Command reloads it from the view.
        /// </summary>
        public static DataTable dt = new DataTable();

        /// <summary>
        /// Guard against overlapping actions. Handlers return while it is not None, and it goes
        /// back to None in window_Closed, on a permission denial and after a delete.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        public static int M_User_Id = 0;
        public static string ma_tk = "";
        /// <summary>
        /// Neither this default nor any filter StartFrm builds is one character or shorter, so
        /// Run's Length &gt; 1 test sends the query down the WHERE branch.
        /// </summary>
        public static string preFilter = " 1=1 ";
        public static string Ma_dvcs = "";
        public static int CommandParameter = 0;
        /// <summary>
        /// Empty for parameter 1, "2" or "3" otherwise, matching the suffix of the chosen table
        /// names.
        /// </summary>
        public static string loai_td = "";

        /// <summary>
        /// Edit, add and delete are allowed only while M_NGAY_KS is before M_NGAY_KY1, the same
        /// date rule StartFrm's OK checks.
        /// </summary>
        public static DateTime M_NGAY_KY1, M_NGAY_KS;
        public static SqlCommand cmd;
        /// <summary>
        /// The command row for Menu_Id. Run reads parameter, bar/bar2 and VBrowse1/EBrowse1 from
        /// it.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Registration table; StartFrm reads its row 18.
        /// </summary>
        public static DataTable dtRegInfo;
        private string strBrowse = "";

        public override void Run()
        {
            Namespace = "COTDSD0";
            try
            {
                // The casts throw if the system variables are not DateTime values. The catch at
                // the end of Run then logs the error and skips everything after.
                M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KS");

                // Convert.ToInt16 throws for a user id outside the Int16 range, which also ends in
                // the catch.
                M_User_Id = System.Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                                                
                dtRegInfo = StartupBase.SysObj.GetRegInfo();

                // A parameter other than 1, 2 or 3 leaves the default cdtd names, a TableName of
                // "cdtd" and an empty loai_td.
                CommandParameter = System.Convert.ToInt32(CommandInfo["parameter"].ToString());
                                                
                if (CommandParameter == 1)
                {
                    sqlTableName = "cdtd";
                    sqlTableView = "v_cdtd";
                    TableName = M_LAN.Equals("V") ? "so du truong tu do" : "free field balance";
                    loai_td = "";
                }
                else if (CommandParameter == 2)
                {
                    sqlTableName = "cdtd2";
                    sqlTableView = "v_cdtd2";
                    TableName = M_LAN.Equals("V") ? "so du truong tu do 2" : "free field 2 balance";
                    loai_td = "2";
                }
                else if (CommandParameter == 3)
                {
                    sqlTableName = "cdtd3";
                    sqlTableView = "v_cdtd3";
                    TableName = M_LAN.Equals("V") ? "so du truong tu do 3" : "free field 3 balance";
                    loai_td = "3";
                }

                // Blocks until OK hides the dialog or it is closed.
                StartFrm frm = new StartFrm();
                frm.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                frm.ShowDialog();
                // The text box can still be read here because OK only hides the form.
                Ma_dvcs = frm.txtMaDVCS.Text;

                if (preFilter.Length > 1)
                {
                    cmd = new SqlCommand("SELECT * FROM " + sqlTableView + " WHERE " + preFilter);
                }
                else
                {
                    cmd = new SqlCommand("SELECT * FROM " + sqlTableView);

                }
                // The first table of the returned data set becomes dt, the list's source.
                dt = SysObj.ExcuteReader(cmd).Tables[0];

                // The browse column layout comes from the command row, chosen by language.
                if (M_LAN == "V") strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                else strBrowse = CommandInfo["EBrowse1"].ToString().Trim(); 

                oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar"].ToString()); 
                // Each action has a key event and a toolbar command. The toolbar handlers call the
                // key handlers with null arguments, so both paths pass the same checks.
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(v_Xem);

                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
                // Rows in the list are ordered by account, then field code, then customer.
                oBrowse.ObrowseView.Sort = "tk,ma_td,ma_kh";

                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()); oBrowse.frmBrw.LanguageID = "COTDSD0_0"; 
                // Blocks until the list window closes, which the Esc handler triggers.
                oBrowse.ShowDialog();

                // The recalculation runs once per session, with @loai_td equal to the menu
                // parameter (2 or 3), or 1 for the default cdtd table set.
                SqlCommand updateCmd = new SqlCommand();
                updateCmd.CommandText = "exec COTDSD0 @loai_td";
                // Exactly one of the three adds runs: 2 and 3 pass through, and any other value,
                // for example 0 or 5, sends 1.
                if (CommandParameter != 2 && CommandParameter != 3)
                    updateCmd.Parameters.Add("@loai_td", SqlDbType.Int).Value = 1;
                if (CommandParameter == 2)
                    updateCmd.Parameters.Add("@loai_td", SqlDbType.Int).Value = 2;
                if (CommandParameter == 3)
                    updateCmd.Parameters.Add("@loai_td", SqlDbType.Int).Value = 3;
                StartupBase.SysObj.ExcuteNonQuery(updateCmd);    
                // When hosted inside ZalnoVel the host keeps running. Only a standalone process
                // shuts down here.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Any exception in Run, including those raised inside the dialogs, is logged here.
                // The recalculation and the shutdown are then skipped.
                ErrorLog.CatchMessage(ex);
            }
        }
        private void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the list lets Run continue past oBrowse.ShowDialog to the recalculation.
            oBrowse.frmBrw.Close();
        }
        void btnF11_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }
        void oBrowse_F11(object sender, EventArgs e)
        {
            // The summary form opens only while no other action holds the guard.
            if (currActionTask != ActionTask.None)
            {
                return;
            }
            SumFrm frm = new SumFrm();
            frm.sysObj = SysObj;
            frm.ShowDialog();
        }

        private void v_Xem()
        {
            oBrowse_F2(null, null);
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord record = oBrowse.ActiveRecord;
            // Returns when there is no active record or the active record is not a plain data
            // record.
            if (record == null || record.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            if (currActionTask != ActionTask.None)
            {
                return;
            }
            // Set before showWindow. window_Closed clears it when NewFrm closes, and showWindow
            // clears it itself when permission is denied.
            currActionTask = ActionTask.View;
            // The active row's key values joined by ';' in SqlTableKey order, which the opened
            // window can use to find the row.
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

            titleWindow = M_LAN.Equals("V") ? "Xem " + StartUp.TableName : "View " + StartUp.TableName;
            showWindow();
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            // Edit is allowed only while M_NGAY_KS is before M_NGAY_KY1; otherwise only the
            // message is shown.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                Infragistics.Windows.DataPresenter.DataRecord record = oBrowse.ActiveRecord;
                if (record == null || record.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;

                if (currActionTask != ActionTask.None)
                {
                    return;
                }

                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

                titleWindow = M_LAN.Equals("V") ? "Sua " + StartUp.TableName : "Edit " + StartUp.TableName;
                showWindow();
            }
            else
                ExMessageBox.Show(4035, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            // Add needs no active record, only the date rule and a free guard.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (currActionTask != ActionTask.None)
                {
                    return;
                }
                currActionTask = ActionTask.Add;
                titleWindow = M_LAN.Equals("V") ? "Them " + StartUp.TableName : "Add " + StartUp.TableName;
                showWindow();
            }
            else
                ExMessageBox.Show(4040, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                Infragistics.Windows.DataPresenter.DataRecord record = oBrowse.ActiveRecord;
                if (record == null || record.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;

                // The confirmation defaults to No, and the action guard is checked only after Yes.
                if (ExMessageBox.Show(4045, StartupBase.SysObj, "Có chắc chắn xóa không?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (currActionTask != ActionTask.None)
                    {
                        return;
                    }

                    currSqlTableKeyValue = GetCurrKeyValueToString(record, SqlTableKey);

                    currActionTask = ActionTask.Delete;
                    // The permission check for Delete runs here, because delete does not go
                    // through showWindow.
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // dt becomes a copy of its default view, so its row positions follow that
                        // view's sort and filter. deleteRowByKey indexes rows by the active
                        // record's DataItemIndex.
                        dt = dt.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, StartupBase.SysObj);
                        // The guard is released before the recalculation.
                        currActionTask = ActionTask.None;

                        SqlCommand cmd = new SqlCommand();
                        // Runs whenever permission passes, whether or not deleteRowByKey removed a
                        // row; @loai_td follows the same rule as in Run.
                        cmd.CommandText = "exec COTDSD0 @loai_td";
                        if (CommandParameter != 2 && CommandParameter != 3)
                            cmd.Parameters.Add("@loai_td", SqlDbType.Int).Value = 1;
                        if (CommandParameter == 2)
                            cmd.Parameters.Add("@loai_td", SqlDbType.Int).Value = 2;
                        if (CommandParameter == 3)
                            cmd.Parameters.Add("@loai_td", SqlDbType.Int).Value = 3;
                        StartupBase.SysObj.ExcuteNonQuery(cmd);                        
                    }
                    else
                    {
                        ExMessageBox.Show(4050, StartupBase.SysObj, "Không có quyền xóa [" + StartUp.TableName + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
            }
            else 
                ExMessageBox.Show(4055, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
        }

        /// <summary>
        /// Joins the trimmed values of the key columns in SqlTableKey order, each followed by ';'.
        /// Null columns are skipped, so later values move up a position. Example: key "ma_kh;tk"
        /// with values "K1 " and "131" gives "K1;131;", and trimming the end gives "K1;131". A null
        /// record or data item gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] SqlKey;
                SqlKey = SqlTableKey.Split(';');

                string currKeyValue = string.Empty;

                for (int i = 0; i < SqlKey.Length; i++)
                {
                    if ((r.DataItem as DataRowView)[SqlKey[i]] != DBNull.Value)
                        currKeyValue += (r.DataItem as DataRowView)[SqlKey[i]].ToString().Trim() + ";";
                }

                // The final ';' is cut only when the string is longer than 2 characters, so a
                // single one-character value such as "A;" keeps its semicolon.
                if (currKeyValue.Length > 2)
                    currKeyValue = currKeyValue.Substring(0, currKeyValue.Length - 1);

                return currKeyValue;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Pairs key i with value i as "key = 'value'", doubling single quotes, and joins the pairs
        /// with "and". Example: "ma_kh;tk" and "K1;131" give " ma_kh = 'K1' and tk = '131' and",
        /// and cutting the last three characters leaves " ma_kh = 'K1' and tk = '131' ". Fewer
        /// values than keys throws IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] s = _listSqlKey.Split(';');
            string[] v = _listSQlKeyValue.Split(';');

            string filter = "";
            for (int i = 0; i < s.Length; i++)
            {
                filter = filter + " " + s[i] + " = '" + v[i].Replace("'", "''") + "' and";
            }

            if (filter.Length > 3)
            {
                filter = filter.Substring(0, filter.Length - 3);
                return filter;
            }
            else
                return string.Empty;
        }

        //Kiểm tra có được thêm - sửa thông tin trên lưới ko
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Lets a caller open the add or edit window with its own SysObject. The mode is stored
            // first, because showWindow and the permission messages both read currActionTask.
            // Modes other than Add and Edit do nothing when permission passes.
            currActionTask = Mode;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {

                            // Replaces the shared system object, so every later call in this class
                            // uses the caller's object.
                            StartupBase.SysObj = SysObj;
                            // "where 1=0" returns no rows but keeps the view's columns, giving
                            // NewFrm an empty table of the right shape.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + StartUp.sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "Them " + StartUp.TableName : "Add " + StartUp.TableName;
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
                            // Here the current key holds only the customer code, not the full
                            // ';'-joined key used by the browse handlers.
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand parSql = new SqlCommand("select * from " + StartUp.sqlTableView + " where ma_kh=@ma_kh");
                            // The customer code is passed as a parameter rather than joined into
                            // the SQL text. All rows of the view with that ma_kh are loaded.
                            parSql.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(parSql).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "Sua " + StartUp.TableName : "Edit " + StartUp.TableName;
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
                // The message is chosen by the requested mode, and the guard is released
                // afterwards.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(4060, StartupBase.SysObj, "Không có quyền thêm mới [" + StartUp.TableName + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(4065, StartupBase.SysObj, "Không có quyền sửa thông tin [" + StartUp.TableName + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }
        /// <summary>
        /// Deletes the active row from the database first. Only on success does it remove the row
        /// from dt, rebind the grid and pick a nearby record as active.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int visibleIndex = oBrowse.ActiveRecord.Index;
                int indexValue = oBrowse.ActiveRecord.DataItemIndex;
                int Record_Visible_Index = oBrowse.ActiveRecord.VisibleIndex;

                // The database delete receives the table name, the key column list and the dt row
                // at the active record's data index.
                int rs = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[indexValue], SysObj);
                // A result below 1 means no database row was removed, so the table and grid are
                // left as they are.
                if (rs < 1)
                    return;

                dt.Rows[indexValue].Delete();
                // AcceptChanges drops the deleted row, so later row indexes shift down by one.
                dt.AcceptChanges();
                oBrowse.DataGrid.DataSource = dt.DefaultView;

                // Deferred at Background priority so the grid has rebuilt its records from the new
                // source first. Example: deleting visible row 5 of 10 leaves 9, and 9 > 5 selects
                // row 4, the one above. Deleting row 9 of 10 leaves 9, which is not > 9, so the
                // new last row is chosen.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Action)delegate
                {
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > Record_Visible_Index)
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(Record_Visible_Index - 1, 0));
                    }
                    else
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,

                        (System.Action)delegate
                        {
                            // A second deferred pass: if the chosen record is not visible
                            // (VisibleIndex -1), the last filtered record becomes active instead.
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        });

                });
            }
        }

        private void showWindow()
        {
            // Permission is checked against whatever action currActionTask holds.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm frm = new NewFrm();
                frm.Title = titleWindow;
                // View opens read-only; Edit, Print and Add enable editing. Any other mode leaves
                // the form's default state.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Print:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;
                }

                // ShowDialog blocks, and the Closed handler clears the guard before control
                // returns here.
                frm.Closed += new EventHandler(window_Closed);
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Focus goes back to the list only when one exists, which is not the case for a call
            // made before Run has created it.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            // Releases the action guard once NewFrm closes, so a new action can start.
            currActionTask = ActionTask.None;
        }
    }

}
