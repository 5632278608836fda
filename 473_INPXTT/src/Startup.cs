/*
 * Runs a browse-and-edit screen over records returned by the GetPxTT stored procedure. Run reads
 * system options and the menu row, shows a filter dialog, runs the procedure with the chosen flag,
 * table number and filter text, and binds the first result table to a FormBrowse1 grid.
 * F2/F3/F4/F8 and the matching toolbar commands go to the view, edit, add and delete handlers.
 * These check and set the shared static currActionTask so that only one action runs at a time, and
 * window_Closed resets it when the modal newForm closes. Edit and delete first call
 * checkDeleteUpdate, and both finish with reload, which re-runs the query and reselects the row
 * keyed by _valrec.
 */
namespace INPXTT
{
    using System;
    using System.Linq;
    using System.Data.SqlClient;
    using System.Data;
    using System.Windows;
    using SmDefine;
using JalroTra;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse1;
    using LordeVik;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.DataPresenter.Events;
    using System.Windows.Input;
    using System.Windows.Threading;
    using SmErrorLib;

    /// <summary>
    /// Phan nay la Interface
    /// </summary>
    public class StartUp : StartupBase
    {

        #region -- Variable --

        /// <summary>
        /// Both are static and are replaced by Run and reload; dt is the table bound to the grid,
        /// and oBrowse_F4 and oBrowse_F8 read it directly.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        public static DataTable dt = new DataTable();
        private string filRefresh = string.Empty;
        private int IsChecked = 0;

        /// <summary>
        /// Form danh sach
        /// </summary>
        public static FormBrowse1 oBrowse;

        /// <summary>
        /// Hanh dong hien tai la them moi, sua doi, ...
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// View cua SQL Server
        /// </summary>
        public static string sqlTableView = "v_dmpxtt";

        /// <summary>
        /// Ten table cua SQL Server
        /// </summary>
        public static string sqlTableName = "dmpxtt";
        /// <summary>
        /// Ten bang theo ngon ngu hien tai, mac dinh la Viet Nam
        /// </summary>
        public static string TableName = "phiếu xuất thay thế";
        /// <summary>
        /// TableName in en
        /// </summary>
        public static string TableName2 = "replacement issue";


        /// <summary>
        /// Bien luu khoa cua ban ghi hien tai
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;


        /// <summary>
        /// Ten khoa chinh cua sqlTableName
        /// </summary>
        public static string SqlTableKey = "id";

        /// <summary>
        /// Khoa theo ngon ngu
        /// </summary>
        public static string titleWindow = string.Empty;

        /// <summary>
        /// Gop tktk và cht
        /// </summary>
        public static string titleall = string.Empty;
        /// <summary>
        /// Ma chung tuCR
        /// </summary>
        public static string MA_CT = string.Empty;

        /// <summary>
        /// Don vi co so dang truy xuat vào hien tai
        /// Han chu y: don vi tso nay phai duoc phpan quey xuat vao chung tu, trong truong ma_dvcs  cua chung tu
        /// </summary>
        public static string M_DVCS = string.Empty;


        /// <summary>
        /// bien luu id ban ghi
        /// </summary>
        public static string _valrec = string.Empty;
        /// <summary>
        /// Compared against the stt_rec0 and stt_rec1 columns in oBrowse_F4 to choose which grid
        /// row becomes active after an add.
        /// </summary>
        public static string _rec0 = string.Empty;
        public static string _rec1 = string.Empty;
        public static bool AllowClose = false;
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Tham so doi tuong goi tu Lookup
        /// </summary>
        public static string _Para = string.Empty;

        /// <summary>
        /// Column layout string taken from CommandInfo by language and report template, then handed
        /// to FormBrowse1.
        /// </summary>
        public static string strBrowse = string.Empty;

        public static int tableNum;

        public static string M_ma_nt0;

        #endregion

        /// <summary>
        /// These defaults hold only until Run overwrites them from system options; int.Parse throws
        /// on non-numeric option text, which lands in Run's catch block.
        /// </summary>
        public static int M_EDIT_DC_TT = 0;
        public static int M_TT_AD_HDDT = 1;
        public static string M_DATABASE_VERSION = string.Empty;

        #region -- Start Form --

        /// <summary>
        /// Menu row looked up by Menu_Id; it supplies the parameter, the bar/bar2 captions and the
        /// VBrowse1/2 and EBrowse1/2 layouts.
        /// </summary>
        private static DataRow CommandInfo;


        /// <summary>
        /// Order matters here: read the options and menu row, get the filter, load the data, build
        /// the grid, wire the handlers, and only then show the grid modally.
        /// </summary>
        public override void Run()
        {

            #region Main

            StartupBase.Namespace = "INPXTT";

            try
            {
                //Lay thong tin tu menu_id
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_EDIT_DC_TT = int.Parse(SysObj.GetOption("M_EDIT_DC_TT").ToString().Trim());
                M_TT_AD_HDDT = int.Parse(SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim());
                M_DATABASE_VERSION = SysObj.GetSysVar("M_DATABASE_VERSION").ToString().Trim();

                if (CommandInfo == null) Application.Current.Shutdown();

                //--- Luu _Para phuc vu Lookup Detail
                _Para = CommandInfo["parameter"].ToString();

                // Syvario Bar neu dang Tieng Viet hay tieng anh
                if (M_LAN != "V")
                    titleall = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                else
                    titleall = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                // Chon Loc
                frmLoc locForm = new frmLoc();
                // If the filter dialog reports isClose, Run returns without loading data or
                // showing the grid.
                locForm.Title = titleall;
                locForm.ShowDialog();
                if (locForm.isClose) return;
                filRefresh = locForm.filter;

                // IsChecked is a nullable bool, so a null state leaves the flag at 0 just like
                // false.
                if (locForm.ChkChi_cl_ck.IsChecked == true)
                    IsChecked = 1;

                // Tao Table tu dong
                cmd = new SqlCommand("EXEC [GetPxTT] @IsChecked, @Table, @Advance");
                cmd.Parameters.Add("@IsChecked", SqlDbType.Int).Value = IsChecked;
                cmd.Parameters.Add("@Table", SqlDbType.Int).Value = tableNum;
                cmd.Parameters.Add("@Advance", SqlDbType.NVarChar).Value = locForm.filter;
                // Only the first result set returned by the procedure is used.
                dt = Sql.ExcuteReader(cmd).Tables[0];

                //Lay cau truy van(Query)
                int i = int.Parse(locForm.cbMauBaoCao.Value.ToString());
                // A template value of 0 selects the Browse1 layout and any other number selects
                // Browse2, each in the current language's V or E column.
                if (M_LAN == "V")
                    strBrowse = i == 0 ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["VBrowse2"].ToString().Trim();
                else
                    strBrowse = i == 0 ? CommandInfo["EBrowse1"].ToString().Trim() : CommandInfo["EBrowse2"].ToString().Trim();

                //Goi FormBrowse1
                oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar" ]. ToString());

                /*F2 , F3 , F4 , F8*/

                //Xem
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                // Each action is wired twice, once to a grid key event and once to a toolbar
                // command. Both reach the same handler, so the two entry points behave the same.
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);

                //Sua
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

                //Them
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

                //Xoa
                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

                // Adds the Ctrl+N shortcut for adding a record; see frmBrw_PreviewKeyDown.
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

                // Syvario Bar neu dang Tieng Viet hay tieng anh
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                //Neu co Screen_Caption thi Override Caption cua FormBrowse1
                oBrowse.frmBrw.LanguageID = "INPXTT_3";

                // ShowDialog blocks until the browse window closes, and the process then exits
                // with code 0.
                oBrowse.ShowDialog();

                Environment.Exit(0);

            }
            catch (Exception ex)
            {
                // Any exception during setup is logged, and Run returns.
                ErrorLog.CatchMessage(ex);
            }

            #endregion

        }

        /// <summary>
        /// The modifiers must equal Control exactly, so Ctrl+Shift+N does not trigger an add; N
        /// must also be held down at that moment.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.N))
                {
                    v_Them();
                }
            }

        }

        /// <summary>
        /// Toolbar commands pass no arguments, so the key handler is called with nulls; oBrowse_F2
        /// does not use them.
        /// </summary>
        void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }

        #endregion

        #region -- Action : Open Window --

        /// <summary>
        /// Xem thong tin
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            // Acts only when the active record is a real data row, not another record type such as
            // a group header.
            DataRecord activeRecord = oBrowse.ActiveRecord;
            if(activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                // Leaves the call when another action is still open, because every handler shares
                // the static currActionTask.
                if (currActionTask != ActionTask.None) return;

                currActionTask = ActionTask.View;

                currSqlTableKeyValue = StartUp.GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Xem thông tin " + TableName;
                showWindow();
            }
        }

        /// <summary>
        /// Re-runs GetPxTT with the saved flag and filter, rebinds both the grid's DataSource and
        /// ObrowseView to the new view, and then makes the row whose key equals _valrec active. For
        /// example, if _valrec is "15" and row 3 has id 15, k stops at 3 and grid record 3 becomes
        /// active. If no row matches, indexing runs past the last row and throws, and the catch
        /// selects record 0.
        /// </summary>
        void reload()
        {
            // Tao Table tu dong
            cmd = new SqlCommand("EXEC [GetPxTT] @IsChecked, @Table, @Advance");
            cmd.Parameters.Add("@IsChecked", SqlDbType.Int).Value = IsChecked;
            cmd.Parameters.Add("@Table", SqlDbType.Int).Value = tableNum;
            cmd.Parameters.Add("@Advance", SqlDbType.NVarChar).Value = filRefresh;
            dt = Sql.ExcuteReader(cmd).Tables[0];

            dt = Sql.ExcuteReader(cmd).Tables[0];

            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.ObrowseView = dt.DefaultView;

            int numrows = dt.Rows.Count;

            int k = 0;
            // With an empty result, no record is made active and the grid does not get focus.
            if (numrows > 0)
            {
                try
                {
                    while (!dt.Rows[k][SqlTableKey].ToString().Trim().Equals(_valrec.Trim()))
                    {
                        k++;
                    }
                    if (k > dt.Rows.Count)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                    else
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[k] as DataRecord;
                }
                catch
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                }
                oBrowse.DataGrid.Focus();
            }

        }

        /// <summary>
        /// Toolbar entry for edit; it follows the same path as the F3 key.
        /// </summary>
        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord activeRecord = oBrowse.ActiveRecord;
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.None) return;

                // The key string may hold several values joined by ';'. Only the first is kept in
                // _valrec so that reload can find the edited row again.
                string id = GetCurrKeyValueToString(activeRecord, SqlTableKey);
                _valrec = id.Split(';')[0];

                // A failed check shows a message and returns before currActionTask is set, so the
                // screen stays free for other actions.
                if (!checkDeleteUpdate(id))
                {
                    ExMessageBox.Show(4047, "Có phát sinh HĐĐT không được sửa!", MessageBoxButton.OK, MessageBoxImage.Question, MessageBoxResult.No);
                    return;
                }

                currActionTask = ActionTask.Edit;

                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Sửa thông tin " + TableName;
                showWindow();

                // showWindow blocks until the edit form closes, so this reload picks up whatever
                // that form saved.
                reload();
            }
        }
        /// <summary>
        /// Returns true only when the procedure yields at least one row. No result set or an empty
        /// one gives false, which blocks both edit and delete. Only the first ';' segment of the
        /// key is sent, as VarChar.
        /// </summary>
        bool checkDeleteUpdate(string id)
        {
            var cmd = new SqlCommand("exec [checkDeletePxtt] @id");
            cmd.Parameters.Add("@id", SqlDbType.VarChar).Value = id.Split(';')[0];
            var dt = Sql.ExcuteReader(cmd);
            if (dt.Tables.Count == 0 || dt.Tables[0].Rows.Count == 0) return false;
            return true;
        }
        /// <summary>
        /// Xu ly viec them moi 1 ban ghi
        /// </summary>
        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Unlike view and edit, add needs no active record. After the form closes, the loop stops
        /// at the first row where stt_rec0 equals _rec0 or stt_rec1 equals _rec1, because it
        /// continues only while both differ. If nothing matches, it runs past the end and the catch
        /// selects record 0.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.Add;
            titleWindow = "Thêm mới một " + TableName;
            showWindow();

            int numrows = dt.Rows.Count;

            int k = 0;
            if (numrows > 0)
            {
                try
                {
                    while (!dt.Rows[k]["stt_rec0"].ToString().Trim().Equals(_rec0) && !dt.Rows[k]["stt_rec1"].ToString().Trim().Equals(_rec1))
                    {
                        k++;
                    }
                    if (k > dt.Rows.Count)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                    else
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[k] as DataRecord;
                }
                catch
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                }
                oBrowse.DataGrid.Focus();
            }


        }

        /// <summary>
        /// Ham thuc hien xoa 1 hoac nhieu ban ghi
        /// </summary>
        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// The order is: eligibility check, confirmation, action guard, permission check, then
        /// delete. reload runs on every path once a data record is active, including when the user
        /// answers No.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord activeRecord = oBrowse.ActiveRecord;
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                currSqlTableKeyValue = GetCurrKeyValueToString(activeRecord, SqlTableKey);
                if (!checkDeleteUpdate(currSqlTableKeyValue))
                {
                    ExMessageBox.Show(4046, "Có phát sinh HĐĐT không được xóa!", MessageBoxButton.OK, MessageBoxImage.Question, MessageBoxResult.No);
                    return;
                }
                if (ExMessageBox.Show(4045, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The guard comes after the confirmation box, so a busy state is discovered
                    // only after the user has said Yes.
                    if (currActionTask != ActionTask.None) return;

                    currActionTask = ActionTask.Delete;

                    // currActionTask must already be Delete here because CheckPermission is asked
                    // about that action. Both branches reset it to None afterwards.
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // ToTable copies the rows in the view's current sort and filter order.
                        // This keeps the row index used in deleteRowByKey pointing at the record
                        // the grid shows as active.
                        dt = dt.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);

                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(4050, "Không có quyền xóa [" + TableName + "]", MessageBoxButton.OK, MessageBoxImage.Warning);
                        currActionTask = ActionTask.None;
                    }
                }
                reload();
            }
        }

        #endregion

        #region -- Core Function --

        /// <summary>
        /// Syvario key list thanh String de thao tac
        /// Cac key phai ngan cach nhau dau ';'
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            // Builds a ';'-joined string from the listed key columns and skips DBNull values. For
            // example, key "id" with value " 12 " gives "12;", whose length 3 is over 2, so the
            // trailing ';' is cut to give "12". A one-character value "5" gives "5;" of length 2,
            // which is kept as is; callers that split on ';' and take element 0 still get "5". A
            // null record or data item returns an empty string.
            if (r != null && r.DataItem != null)
            {
                string[] strKeyList = SqlTableKey.Split(';');
                string strKeyValue = string.Empty;

                for (int i = 0; i < strKeyList.Length; i++)
                {
                    if (((r.DataItem as System.Data.DataRowView)[strKeyList[i]]) != System.DBNull.Value)
                        strKeyValue = strKeyValue + ((r.DataItem as System.Data.DataRowView)[strKeyList[i]]).ToString().Trim() + ";";

                }

                if (strKeyValue.Length > 2) strKeyValue = strKeyValue.Substring(0, strKeyValue.Length - 1);

                return strKeyValue;
            }
            else
                return string.Empty;

        }

        /// <summary>
        /// Deletes the database row through ListFunc, using the row at the active record's
        /// DataItemIndex. Only when at least one row is reported deleted does it remove that row
        /// from dt, accept the change and rebind the grid.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysLib.SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int visibleIndex = oBrowse.ActiveRecord.Index;
                int activeIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex2 = oBrowse.ActiveRecord.VisibleIndex;
                int result = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[activeIndex], SysObj);

                if (result >= 1)
                {
                    dt.Rows[activeIndex].Delete();
                    dt.AcceptChanges();

                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Runs at Background priority so the grid can rebuild its records after the
                    // DataSource change before one is selected. For example, removing visible
                    // index 4 of 10 leaves 9 records; since 9 > 4, element 3 becomes active.
                    // Removing index 9 leaves 9 records, 9 > 9 fails, and the last record is
                    // chosen.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                    {
                        //if the last row is not selected, use next
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex2)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex2 - 1, 0));

                        //else use previous
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        // A second background pass: if the chosen record ended up hidden
                        // (VisibleIndex -1), the last filtered record is selected instead.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
                }
            }
        }


        /// <summary>
        /// Thuc hien load form nay len
        /// </summary>
        private void showWindow()
        {

            // Opens newForm only if the current action is permitted. Without permission, a message
            // names titleWindow and currActionTask goes back to None, since no Closed event will
            // run to reset it.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                //Goi newFrrom de xu ly yeu cua
                newForm frmModal = new newForm();

                // Load and Add get the same title and both enable editing. A language other than V
                // replaces the Vietnamese title with an English one built from TableName2.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmModal.Title = "Xem " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                            frmModal.Title = "View " + SysFunc.Cat_Dau(TableName2);
                        frmModal.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        frmModal.Title = "Sua " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                            frmModal.Title = "Edit " + SysFunc.Cat_Dau(TableName2);
                        frmModal.EnableEditMode(true);
                        break;

                    case ActionTask.Load:
                        frmModal.Title = "Them " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                            frmModal.Title = "Add " + SysFunc.Cat_Dau(TableName2);

                        frmModal.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        frmModal.Title = "Them " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                            frmModal.Title = "Add " + SysFunc.Cat_Dau(TableName2);
                        frmModal.EnableEditMode(true);
                        break;

                }

                // The handler is attached before the modal call so that closing the form always
                // clears currActionTask.
                frmModal.Closed += new EventHandler(window_Closed);

                //Thuc hien Show Newform
                frmModal.ShowDialog();

            }
            else
            {
                ExMessageBox.Show(4070, "Không có quyền [" + titleWindow.ToLower() + "]", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }

            // Returns focus to the browse window in both the permitted and the refused case.
            oBrowse.frmBrw.Focus();

        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable ret = null;
            SqlCommand sql = new SqlCommand();

            try
            {
                string strSql = "select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    strSql = strSql + "1=0";
                }
                else
                {
                    DataTable dt = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] strKeyValue = currSqlTableKeyValue.Split(';');
                    string[] strKeyList = SqlTableKey.Split(';');

                    for (int i = 0; i < strKeyList.Count(); i++)
                    {
                        if (i > 0) strSql = strSql + " and";

                        //Lay kieu du lieu
                        DataRow[] drArray = dt.Select("name='" + strKeyList[i] + "'");

                        strSql = strSql + " " + strKeyList[i] + "=@" + strKeyList[i];
                        // The parameter's SQL type comes from the key's datatype in the table's
                        // field list, so every key column must appear in that list for drArray[0]
                        // to exist.
                        sql.Parameters.Add("@" + strKeyList[i], LordeVik.ListFunc.GetSqlDBType(drArray[0]["datatype"].ToString())).Value = strKeyValue[i];
                    }
                }

                sql.CommandText = strSql;
                ret = Sql.ExcuteReader(sql).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return ret;
        }

        /// <summary>
        /// Cap nhat currActionTask = 0
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            // Runs when the modal form closes, which lets the next view, edit, add or delete
            // start.
            currActionTask = ActionTask.None;
        }

        #endregion

        /// <summary>
        /// Turns a value into SQL literal text based on its declared type. Strings are quoted with
        /// single quotes doubled, so O'Brien becomes 'O''Brien'.
        /// </summary>
        public static string ConvertDataToSql(object value, Type ValueType)
        {
            string ret = "";

            switch (ValueType.ToString())
            {
                case "System.String":
                    ret = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    // A null or DBNull date returns the bare word NULL, unquoted; any other date
                    // is quoted in the yyyyMMdd format.
                    if (value != null && value != DBNull.Value)
                    {
                        ret = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    }
                    else
                        return "NULL";
                    break;

                default:
                    // All other types are quoted as their ToString text, so a number 5 becomes
                    // '5'.
                    ret = string.Format("'{0}'", value);
                    break;
            }

            return ret;
        }
    }
}
