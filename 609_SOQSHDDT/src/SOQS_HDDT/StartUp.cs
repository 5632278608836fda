/*
 * Runs a browse-and-edit screen for the dmqs_einvoice table. Run shows a filter dialog, loads the
 * matching rows (numbered by ma_qs) into a grid window, and wires function keys and toolbar
 * commands to the view, edit, add and delete handlers. All state is kept in static fields, so this
 * class and the detail window frmNew share the loaded table, the selected key value and the
 * current action. currActionTask works as a guard: a handler does nothing unless it is View, a
 * handler sets it before opening frmNew, and closing that window sets it back to View. Edits and
 * deletes are refused when IsPhatSinh finds a matching row in dmscthddt, and after a delete reload
 * reruns the saved query and selects a row again.
 */
using System;
using System.Linq;
using LorlaNor;
using JalroTra;
using SysLib;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using LorlaNor.SM.FormBrowse1;
using System.Windows.Controls;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;

namespace SOQS_HDDT
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu row read in Run. Its bar and bar2 columns give the window titles, and VBrowse1 or
        /// EBrowse1 give the grid column layout for Vietnamese or for any other language.
        /// </summary>
        private static DataRow CommandInfo;
        public static FormBrowse1 oBrowse;
        /// <summary>
        /// cmd and dt hold the last browse query and its result. dt is the source of the grid view
        /// and is replaced on every reload and before a delete.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Each handler returns early unless this is View. It becomes View again through
        /// window_Closed, after a delete, or when a permission check fails.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.View;
        public static string sqlTableView = "dmqs_einvoice";
        /// <summary>
        /// Deletes and GetRow use sqlTableName, while the browse query reads sqlTableView. Both
        /// name the same table here.
        /// </summary>
        public static string sqlTableName = "dmqs_einvoice";
        public static string TableName = "quyển sổ hóa đơn điện tử";
        public static string TableName2 = "Declare the electronic invoice book";
        /// <summary>
        /// Key values of the selected row joined with ';' in SqlTableKey order, for example
        /// "QS01;5". GetRow splits it again to match each key column.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        /// <summary>
        /// Composite key. Its order must match the parts of currSqlTableKeyValue, and reload
        /// compares only its first column (ma_qs) with _val.
        /// </summary>
        public static string SqlTableKey = "ma_qs;ma_ncc";
        public static string titleWindow = string.Empty;
        public static string titleall = string.Empty;
        /// <summary>
        /// reload makes the first row whose ma_qs equals this trimmed value the active record.
        /// </summary>
        public static string _val = string.Empty;
        public static bool AllowClose = false;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// WHERE clause returned by the filter dialog. It is kept so that reload can run the same
        /// query again.
        /// </summary>
        private static string filRefresh = string.Empty;
        public static int ma_ncc = 0;
        /// <summary>
        /// Suppliers with status 1 and is_qshddt 1, loaded once in Run.
        /// </summary>
        public static System.Data.DataTable tbncc = new DataTable();
        public static string strBrowse = string.Empty;

        /// <summary>
        /// The order of steps matters. The menu row must be read before titles and the grid layout
        /// are built, and the filter dialog must finish before the query, because its filter
        /// becomes the WHERE clause.
        /// </summary>
        public override void Run()
        {
            Namespace = "SOQS_HDDT";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                tbncc = SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand("SELECT * FROM v_dmncc where [status] = 1 and is_qshddt = 1")).Tables[0];
                if (CommandInfo == null) Application.Current.Shutdown();
                frmLoc frm = new frmLoc();
                titleall = M_LAN != "V" ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                frm.Title = titleall;
                frm.ShowDialog();
                // When the dialog is closed without confirming, nothing is loaded and Run ends
                // here.
                if (frm.isClose)
                    return;
                filRefresh = frm.filter;
                // ROW_NUMBER adds stt as a running number in ma_qs order. The filter text is
                // inserted into the SQL exactly as the dialog returned it.
                cmd = new SqlCommand(string.Format("SELECT ROW_NUMBER() OVER(order by  ma_qs) stt, * FROM {0} WHERE {1} order by  ma_qs", sqlTableView, filRefresh));
                dt = SysObj.ExcuteReader(cmd).Tables[0];
                strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();

                oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);

                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Each action can be reached two ways: the grid key event (F2 view, F3 edit, F4
                // add, F8 delete) and the matching toolbar command. The toolbar wrappers call the
                // same handler with null arguments.
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);

                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

                // Adds a Ctrl+N shortcut for adding a row, next to F4.
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

                if (M_LAN != "V")
                {
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                oBrowse.frmBrw.LanguageID = Namespace + "_" + "1";
                // ShowDialog blocks until the browse window closes. After that, the whole
                // application shuts down unless the current process is named ZalnoVel.
                oBrowse.ShowDialog();

                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Any exception during setup, including a failed query, goes to ErrorLog and Run
                // ends.
                ErrorLog.CatchMessage(ex);
            }
        }
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl must be the only modifier held, so Ctrl+Shift+N does not start an add.
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.N))
                    v_Them();
            }
        }

        private void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            // Only real data rows count, so with a group or header row active nothing happens.
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.View)
                   
                    return;

                currActionTask = ActionTask.View;

                // The key value is saved before the window opens, because frmNew reads it through
                // GetRow.
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

                titleWindow = "Xem thông tin " + TableName;
                showWindow();
            }
        }
        private void frmBrw_Closing(object sender, CancelEventArgs e)
        {
            if (AllowClose)
            {
                
                return;
            }
            if (oBrowse.DataGrid.Records.Count == 0)
            {
                AllowClose = true;
                
                return;
            }
            else
            {
                e.Cancel = true;
            }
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

            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.View)
                   
                    return;
                // The ten_qs value is passed to IsPhatSinh as the serial number. ma_ncc comes back
                // as a single value with no ';' because only one key is asked for.
                var ten_qs = GetCurrKeyValueToString(r, "ten_qs");
                var ma_ncc = GetCurrKeyValueToString(r, "ma_ncc");
                var ma_qs = GetCurrKeyValueToString(r, "ma_qs");
                // IsPhatSinh returns false when dmscthddt already has a row for this book, and
                // then editing is refused.
                if (!IsPhatSinh(ten_qs, ma_ncc, ma_qs))
                {
                    ExMessageBox.Show(60, SysObj, "Đã có phát sinh không được sửa!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Set before showWindow so that the permission check and frmNew both see Edit.
                currActionTask = ActionTask.Edit;

                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                
                titleWindow = "Sửa thông tin " + TableName;
                showWindow();
            }
        }
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Adding needs no selected record, because GetRow returns an empty table with the
            // right columns when the action is Add.
            if (currActionTask != ActionTask.View)

                return;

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
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                // The delete permission is checked first. If it is refused, a message is shown and
                // the state is reset to View.
                if (SysFunc.CheckPermission(SysObj, ActionTask.Delete, Menu_Id))
                {
                    var ten_qs = GetCurrKeyValueToString(r, "ten_qs");
                    var ma_ncc = GetCurrKeyValueToString(r, "ma_ncc");
                    var ma_qs = GetCurrKeyValueToString(r, "ma_qs");
                    if (!IsPhatSinh(ten_qs, ma_ncc, ma_qs))
                    {
                        ExMessageBox.Show(61, SysObj, "Đã có phát sinh không được xóa!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // The confirmation box defaults to No.
                    if (ExMessageBox.Show(4045, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (currActionTask != ActionTask.View)
                            
                            return;

                        currActionTask = ActionTask.Delete;

                        // dt is rebuilt from its default view so its row order equals the order
                        // the grid is bound to. deleteRowByKey depends on this, because it indexes
                        // dt by the active record's DataItemIndex.
                        dt = dt.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);

                        currActionTask = ActionTask.View;
                        // After a delete, reload reruns the saved query and replaces dt, the grid
                        // source and the selection.
                        reload();
                    }
                }
                else
                {
                    ExMessageBox.Show(4050, SysObj, "Không có quyền xóa [" + TableName + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    currActionTask = ActionTask.View;
                }
            }
        }
        /// <summary>
        /// hàm dùng trong các hàm thuộc FormBrowse để lấy giá trị khóa hiện hành
        /// </summary>
        /// <param name="r">
        /// biến DataRecord r là dòng hiện hành của oBrowse
        /// </param>
        /// <param name="SqlTableKey">
        /// các khóa cách nhau bằng dấu chấm phẩy ;
        /// bạn cho biến toàn cục SqlTableKey của Class mã nguồn của menu
        /// cũng được
        /// </param>
        public static String GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            // Returns an empty string when there is no record or the record has no data item.
            if (r != null && r.DataItem != null)
            {
                var Keys = SqlTableKey.Split(';');

                string ret = string.Empty;

                for (int i = 0; i < Keys.Length; i++)
                {
                    // A key column holding DBNull is skipped with no placeholder. With
                    // "ma_qs;ma_ncc" and a null ma_ncc the result is "QS01", one part shorter than
                    // the key list.
                    if (!((r.DataItem as DataRowView)[Keys[i]] == DBNull.Value))
                        ret += (r.DataItem as DataRowView)[Keys[i]].ToString().Trim() + ";";
                }
                // Removes the trailing separator, so "QS01;5;" becomes "QS01;5".
                if (ret.Length > 0)
                    ret = ret.Substring(0, ret.Length - 1);
                return ret;
            }
            else
                return string.Empty;
        }
        /// <param name="_listSqlKey">
        /// các khóa cách nhau bằng dấu chấm phẩy ;
        /// bạn cho biến toàn cục SqlTableKey của Class mã nguồn của menu
        /// cũng được
        /// </param>
        /// <param name="_listSQlKeyValue">
        /// biến Sql trả về từ hàm GetCurrKeyValueToString
        /// </param>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            // For example, ("ma_qs;ma_ncc", "QS01;5") builds " ma_qs = 'QS01' and ma_ncc = '5'
            // and". Cutting the last three characters leaves " ma_qs = 'QS01' and ma_ncc = '5' "
            // with a trailing space. Apostrophes in values are doubled. If the value list has
            // fewer parts than the key list, indexing throws.
            string[] _sqlKey = _listSqlKey.Split(';');
            string[] _sqlKeyValue = _listSQlKeyValue.Split(';');

            string _stringSql = "";
            for (int i = 0; i < _sqlKey.Length; i++)
                _stringSql += " " + _sqlKey[i] + " = " + "'" + _sqlKeyValue[i].Replace("'", "''") + "'" + " and";
            if (_stringSql.Length > 3)
            {
                _stringSql = _stringSql.Substring(0, _stringSql.Length - 3);
                return _stringSql;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// The database row is removed through ListFunc, using the dt row at the active record's
        /// DataItemIndex. Only when at least one row is reported deleted is the local row deleted,
        /// accepted and rebound.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {

                int yindex = oBrowse.ActiveRecord.DataItemIndex;

                // The visible position is captured before the rebind, because the grid rebuilds
                // its record objects from the new source.
                var visibleIndex = oBrowse.ActiveRecord.VisibleIndex;

                int result = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, (DataRow)(dt.Rows[yindex]), SysObj);
                if (result >= 1)
                {
                    dt.Rows[yindex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                        // Background priority lets the grid rebuild its records before a record is
                        // selected. Example: deleting visible row 3 of 10 leaves 9 filtered
                        // records; 9 > 3, so index 2 (the row above) becomes active. Deleting the
                        // last visible row selects the new last row.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                            else
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                // A second pass: if the chosen record is not displayed
                                // (VisibleIndex -1), the last filtered record is used instead.
                                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            }
                            ));
                        }
                        ));
                }
            }
        }

        /// <summary>
        /// The permission check uses currActionTask, so a caller must set it before calling. The
        /// title depends on the action and the language, and only View opens frmNew read-only.
        /// ShowDialog blocks until frmNew closes, and focus returns to the browse window in both
        /// branches.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                frmNew frmN = new frmNew();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmN.Title = "Xem " + LorlaNor.SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                        {
                            frmN.Title = "View " + LorlaNor.SysFunc.Cat_Dau(TableName2);
                        }
                        frmN.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmN.Title = "Sua " + LorlaNor.SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                        {
                            frmN.Title = "Edit " + LorlaNor.SysFunc.Cat_Dau(TableName2);
                        }
                        frmN.EnableEditMode(true);
                        break;
                    case ActionTask.WinSave:
                        frmN.Title = "Them " + LorlaNor.SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                        {
                            frmN.Title = "Add " + LorlaNor.SysFunc.Cat_Dau(TableName2);
                        }
                        frmN.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmN.Title = "Them " + LorlaNor.SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V")
                        {
                            frmN.Title = "Add " + LorlaNor.SysFunc.Cat_Dau(TableName2);
                        }
                        frmN.EnableEditMode(true);
                        break;
                    default:
                        break;
                }

                // window_Closed sets the action back to View, which lets the next key press
                // through the guards.
                frmN.Closed += window_Closed;
                frmN.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Resetting here matters, because otherwise every later action would return early.
                currActionTask = ActionTask.View;
            }
            oBrowse.frmBrw.Focus();
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tb = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sql = "select * from " + sqlTableName + " where ";

                // "1=0" returns no rows but keeps the table's columns, which gives an add form an
                // empty table with the right schema.
                if (currActionTask == ActionTask.Add)
                {
                    sql += "1=0";
                }
                else
                {
                    // Each key's SQL type comes from the table's field list. If a key name is not
                    // in that list, drs[0] throws IndexOutOfRangeException, which this catch does
                    // not handle.
                    DataTable tbfields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    string[] arrKeyValue = currSqlTableKeyValue.Split(';');
                    string[] arrKey = SqlTableKey.Split(';');
                    for (int i = 0; i < arrKey.Length; i++)
                    {
                        if (i > 0)
                            sql += " and";
                        DataRow[] drs = tbfields.Select("name='" + arrKey[i] + "'");
                        // With both keys this builds " ma_qs=@ma_qs and ma_ncc=@ma_ncc", with
                        // parameters filled in order from currSqlTableKeyValue.
                        sql += " " + arrKey[i] + "=@" + arrKey[i];
                        cmd.Parameters.Add("@" + arrKey[i], ListFunc.GetSqlDBType(drs[0]["datatype"].ToString())).Value = arrKeyValue[i];
                    }
                }
                cmd.CommandText = sql;

                tb = SysObj.ExcuteReader(cmd).Tables[0];

            }
            catch (SqlException ex)
            {
                // Only SqlException is caught. tb then stays null and the caller receives null.
                ErrorLog.CatchMessage(ex);
            }

            return tb;
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.View;
        }
        /// <summary>
        /// Turns a value into a quoted SQL literal by its full type name. "O'Neil" becomes
        /// 'O''Neil', a DateTime becomes its yyyyMMdd text in quotes, and any other type, including
        /// nullable types, becomes its ToString text in quotes, so 5 becomes '5'.
        /// </summary>
        public static string ConvertDataToSql(object value, Type ValueType)
        {
            string s = "";

            switch (ValueType.ToString())
            {
                case "System.String":
                    s = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    s = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    s = string.Format("'{0}'", value);
                    break;
            }

            return s;
        }
        public static void reload()
        {
            // Reruns the same query as Run with the saved filter, so the grid shows current
            // database contents.
            cmd = new SqlCommand(string.Format("SELECT ROW_NUMBER() OVER(order by  ma_qs) stt, * FROM {0} WHERE {1} order by  ma_qs", sqlTableView, filRefresh));
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            // Both the inner grid source and ObrowseView are pointed at the new view.
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.ObrowseView = dt.DefaultView;
            int _records = dt.Rows.Count;
            int count = 0;
            // When the result is empty, no record is selected and focus is not moved.
            if (_records > 0)
            {
                try
                {
                    // A linear search for _val in the first key column. If no row matches, the
                    // index runs past the end and throws, and the catch selects the first record.
                    // The matching index is then used directly as the grid record index.
                    while (!dt.Rows[count][SqlTableKey.Split(';')[0]].ToString().Trim().Equals(_val.Trim()))
                    {
                        count++;
                    }
                    if (count > dt.Rows.Count)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                    else
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[count] as DataRecord;
                }
                catch
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                }

                oBrowse.DataGrid.Focus();
            }
        }
        /// <summary>
        /// Returns true when no dmscthddt row matches the given serial, the supplier with ';'
        /// removed, and the template (mau_hd) of book ma_qs in v_dmqshddt. Null arguments are sent
        /// as DBNull, and under default ANSI null settings "= NULL" matches nothing, so the result
        /// is true.
        /// </summary>
        private static bool IsPhatSinh(string so_seri,string ma_ncc,string ma_qs)
        {
            var sql = "SELECT 1 FROM dmscthddt WHERE so_seri_hddt = @so_seri AND ma_ncc = REPLACE(@ma_ncc,';','')\r\n"+
                "AND mau_hddt = (SELECT mau_hd FROM v_dmqshddt WHERE ma_qs = @ma_qs)";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@so_seri", (object)so_seri ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ma_ncc", (object)ma_ncc ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ma_qs", (object)ma_qs ?? DBNull.Value);
                var dt = SysObj.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0)
                    return false;
                else
                    return true;
        }
    }
}
