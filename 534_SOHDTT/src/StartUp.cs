/*
 * Loads rows from the view v_dmhdtt using a filter chosen in a dialog, shows them in a browse
 * grid, and sends view (F2), edit (F3), add (F4, Ctrl+N), delete (F8) and Esc commands from keys
 * and toolbar to a single modal edit form. The static field currActionTask is the shared guard:
 * each command returns early unless it is None, sets it before the form opens, and it goes back to
 * None when the form closes or permission is refused. currSqlTableKeyValue carries the selected
 * row's key to GetRow and to deletion. Edits and deletes first ask the stored procedure
 * checkDeleteHdtt whether the row may change. Afterwards reload re-runs the query with the saved
 * filter and reselects the row.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Specialized;
using JalroTra;
using System.ComponentModel;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmDefine;
using LordeVik;
using SysLib;
using SmErrorLib;
using Microsoft.Win32;
using SOHDTT.Properties;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using UriKind = System.UriKind;
using FormBrowse1 = LorlaNor.SM.FormBrowse1;


namespace SOHDTT
{
    /// <summary>
    /// SysObj comes from StartupBase, since GetConnection refers to it as
    /// JalroTra.StartupBase.SysObj; most database calls here go through it.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu row from SysFunc.GetCommandInfo that supplies the parameter, the bar/bar2 titles
        /// and the VBrowse/EBrowse grid layouts.
        /// </summary>
        static DataRow CommandInfo;
        public static FormBrowse1.FormBrowse1 oBrowse;

        /// <summary>
        /// Replaced on every load; it holds the last query sent.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Backing table for the grid; reload and deletion replace it and rebind the grid to its
        /// DefaultView.
        /// </summary>
        public static System.Data.DataTable dt = new System.Data.DataTable();
        /// <summary>
        /// Only one action may run at a time: handlers do nothing unless this is None, and
        /// window_Closed or a refused permission sets it back.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;				//Biến dùng để xác định trạng thái của ứng dụng			

        //Các biến theo mô hình chung, có thể không sử dựng đến nhưng KHONG DUOC XOA BO
        public static string sqlTableView = "v_dmhdtt";			//Biến dùng để hiển thị dòng dữ liệu trên bảng
        public static string sqlTableName = "dmhdtt";			//Biến dùng để chứa tên table trong sql, dùng để ghi nhận về server sql        
        public static string TableName = "hóa đơn thay thế";						//Biến dùng để hiển thị tên đối tượng				
        public static string TableName2 = "replacement invoice";
        /// <summary>
        /// Key values of the selected row joined with ';', as built by GetCurrKeyValueToString;
        /// read by GetRow and by deletion.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        /// <summary>
        /// A single key column. The code splits on ';', so a compound key would be written as
        /// "a;b".
        /// </summary>
        public static string SqlTableKey = "id";
        public static string titleWindow = string.Empty;						//Biến dùng để lưu trữ title form thêm sửa xóa vào			  
        public static string titleall = string.Empty;						//Biến dùng để lưu trữ tên chức năng trên menu
        public static string MA_CT = string.Empty;                              //Biến dùng để lưu trữ mã chứng từ
        public static string M_DVCS = string.Empty;                             //Biến dùng để lưu trữ đơn vị CS
        public static string M_MA_KH = string.Empty;                            //Biến dùng để lưu trữ mã khách hàng
        /// <summary>
        /// First key part of the row being edited; reload looks for this value to reselect the row
        /// after the form closes.
        /// </summary>
        public static string _valrec = string.Empty;
        /// <summary>
        /// Compared with stt_rec0 and stt_rec1 in oBrowse_F4 to find the row to activate after an
        /// add.
        /// </summary>
        public static string _rec0 = string.Empty;
        public static string _rec1 = string.Empty;
        /// <summary>
        /// Filter text from the opening dialog, kept so that reload repeats the same WHERE clause.
        /// </summary>
        private string filRefresh = string.Empty;

        /// <summary>
        /// Set by frmBrw_Closing once the grid is empty; after that, later close requests are let
        /// through.
        /// </summary>
        public static bool AllowClose = false;
        public static bool IsLoadFromLookUp = false;

        public static string _Para = string.Empty;
        public static string strBrowse = string.Empty;

        public StartUp()
        {
        }
        public static string M_ma_nt0;
        public static int tableNum;
        /// <summary>
        /// Order of work: read the menu row and options, show the filter dialog, query the view,
        /// pick the grid layout, wire the handlers, then show the grid modally.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "SOHDTT";
            try
            {
                // Menu_Id selects the menu row; the parameter, titles and layout strings below all
                // come from it.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                if (CommandInfo == null)
                    Application.Current.Shutdown(); _Para = CommandInfo["parameter"].ToString();
                frmLoc frmLoc = new frmLoc();
                // Uses bar2 when the language is not "V" and bar otherwise, passed through
                // SysFunc.Cat_Dau.
                titleall = M_LAN != "V" ? SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                frmLoc.Title = titleall;
                frmLoc.ShowDialog();
                // If the dialog was closed without confirming, Run ends before anything is loaded.
                if (frmLoc.isClose) return;
                filRefresh = frmLoc.filter;
                // The dialog's filter text goes straight into the WHERE clause. ROW_NUMBER uses
                // the same order as ORDER BY, so three rows get stt 1, 2, 3 in the order they are
                // shown.
                cmd = new SqlCommand(string.Format("SELECT ROW_NUMBER() OVER(order by  ngay_ct0,so_ct0,ngay_ct1,so_ct1) stt, * FROM {0} WHERE {1} order by  ngay_ct0,so_ct0,ngay_ct1,so_ct1", sqlTableView, frmLoc.filter));

                dt = SysObj.ExcuteReader(cmd).Tables[0];
                // A template value of 0 picks Browse1 and any other number picks Browse2. Text
                // that is not a number makes int.Parse throw, and the outer catch logs it.
                int r = int.Parse(frmLoc.cbMauBaoCao.Value.ToString());
                if (M_LAN == "V") strBrowse = r.Equals(0) ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["VBrowse2"].ToString().Trim();
                else strBrowse = r.Equals(0) ? CommandInfo["EBrowse1"].ToString().Trim() : CommandInfo["EBrowse2"].ToString().Trim();
                // The grid's view is dt.DefaultView; the strBrowse string chosen above decides the
                // layout.
                oBrowse = new FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                /*Gan Event*/
                oBrowse.F2 += new FormBrowse1.FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                // Each toolbar command is paired with the key handler that does the same job: Xem
                // with F2, Sua with F3, Moi with F4, Xoa with F8.
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);
                oBrowse.F3 += new FormBrowse1.FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
                oBrowse.F4 += new FormBrowse1.FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
                oBrowse.F8 += new FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
                oBrowse.Esc += new FormBrowse1.FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
                // Catches Ctrl+N on the browse window as a second way to add.
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "SOHDTT_3";
                // Blocks until the browse window closes. The application then shuts down unless
                // the host process is named ZalnoVel.
                oBrowse.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Any failure during loading is logged and Run simply returns.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The check is an exact match on Control, so Ctrl+Shift+N does not trigger an add.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if(Keyboard.IsKeyDown(Key.N))
                    v_Them();
            }
        }

        private void ToolBar_Cm_Xem()
        {
            // Passes nulls because oBrowse_F2 reads the active record, not the event arguments.
            oBrowse_F2(null, null);
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            // Acts only on real data rows, not on group or summary rows.
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                // Does nothing while another action is still running.
                if (currActionTask != SmDefine.ActionTask.None) return;
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = StartUp.GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Xem thông tin " + TableName;
                showWindow();
            }
        }

        /// <summary>
        /// Cancels the close whenever the grid still has records. An empty grid sets AllowClose, so
        /// that close and later ones go through.
        /// </summary>
        void frmBrw_Closing(object sender, CancelEventArgs e)
        {
            if (AllowClose)
                return;
            if (oBrowse.DataGrid.Records.Count == 0)
            {
                AllowClose = true;
                return;
            }
            e.Cancel = true;
            if (dt.Rows.Count == 0)
            {
                return;
            }

        }
        /// <summary>
        /// Re-queries with filRefresh, rebinds the grid, and activates the row whose key equals
        /// _valrec.
        /// </summary>
        void reload()
        {
            cmd = new SqlCommand(string.Format("SELECT ROW_NUMBER() OVER(order by  ngay_ct0,so_ct0,ngay_ct1,so_ct1) stt, * FROM {0} WHERE {1} order by  ngay_ct0,so_ct0,ngay_ct1,so_ct1", sqlTableView, filRefresh));
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            // Both the inner grid and the wrapper's view are given the new view so that they show
            // the same rows.
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.ObrowseView = dt.DefaultView;
            int n = dt.Rows.Count;
            int i = 0;
            if (n > 0)
            {
                try
                {
                    // Takes the first row whose trimmed key equals _valrec; for keys 5, 7, 9 and
                    // _valrec "7" this gives i = 1. If no row matches, dt.Rows[i] throws once i
                    // passes the end, and the catch activates the first record. Records[i] is
                    // assumed to be in the same order as dt.
                    while (dt.Rows[i][SqlTableKey].ToString().Trim() == _valrec.Trim() == false)
                    {
                        i++;
                    }
                    if (i > dt.Rows.Count)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                    else
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[i] as DataRecord;
                }
                catch
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                }

                oBrowse.DataGrid.Focus();
            }
        }

        /// <summary>
        /// Esc closes the browse window, which lets the modal call in Run return.
        /// </summary>
        void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Sets _valrec before the check so that reload can reselect this row. A row the procedure
        /// blocks gets message 4047 instead of the edit form.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != SmDefine.ActionTask.None) return;
                string a = StartUp.GetCurrKeyValueToString(r, SqlTableKey);
                // Only the first ';' part is kept, which is the whole key when SqlTableKey is
                // "id".
                _valrec = a.Split(';')[0];
                if (checkDeleteUpdate(a) == false)
                {
                    ExMessageBox.Show(4047, SysObj,"Có phát sinh HĐĐT không được sửa!",SysObj.GetSysVar("M_FAST_VER").ToString(),MessageBoxButton.OK ,MessageBoxImage.Question, MessageBoxResult.No);
                }
                else
                {
                    currActionTask = ActionTask.Edit;
                    currSqlTableKeyValue = StartUp.GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                    titleWindow = "Sửa thông tin " + TableName;
                    showWindow();
                    // Runs after the modal form has closed, whether or not anything was saved.
                    reload();
                }
               
            }
        }

        /// <summary>
        /// Passes the first key part to checkDeleteHdtt. It returns true only when the first result
        /// set has at least one row; no tables or no rows give false, which blocks the edit or
        /// delete.
        /// </summary>
        private bool checkDeleteUpdate(string id)
        {
            SqlCommand sqlcmd = new SqlCommand("exec checkDeleteHdtt @id");
            sqlcmd.Parameters.Add("@id",System.Data.SqlDbType.VarChar).Value = id.Split(';')[0];
            var vsbdtt = SysObj.ExcuteReader(sqlcmd);
            if (vsbdtt.Tables.Count.Equals(0)||vsbdtt.Tables[0].Rows.Count.Equals(0))
            {
                return false;
            }
            return true;
        }
        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the add form, then activates a row in the current dt.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != SmDefine.ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = "Thêm mới một " + TableName;
            showWindow();
            int n = dt.Rows.Count;
            int i = 0;
            if (n > 0)
            {
                try
                {
                    // Advances while both stt_rec0 and stt_rec1 differ from _rec0 and _rec1, so it
                    // stops at the first row where either one matches. With no match, the index
                    // runs past the end and the catch picks record 0.
                    while (dt.Rows[i]["stt_rec0"].ToString().Trim() == _rec0 == false && dt.Rows[i]["stt_rec1"].ToString().Trim() == _rec1 == false)
                    {
                        i++;
                    }
                    if (i > dt.Rows.Count)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                    else
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[i] as DataRecord;
                }
                catch
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                }

                oBrowse.DataGrid.Focus();
            }
        }

        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Order: procedure check, confirmation, action guard, permission check, delete, reset.
        /// reload runs after any confirmation answer, including No.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                currSqlTableKeyValue = StartUp.GetCurrKeyValueToString(r, SqlTableKey);
                if (checkDeleteUpdate(currSqlTableKeyValue) == false)
                {
                    ExMessageBox.Show(4046, SysObj, "Có phát sinh HĐĐT không được xóa!", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Question, MessageBoxResult.No);
                    return;
                }
                if (ExMessageBox.Show(4045, SysObj,"Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(),MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)== MessageBoxResult.Yes)
                {
                    // The guard is tested only after the user confirms; a busy action leaves the
                    // method without reloading.
                    if (currActionTask != SmDefine.ActionTask.None) return;
                    currActionTask = ActionTask.Delete;
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Replaces dt with a table built from the current default view.
                        // deleteRowByKey then indexes that table by the active record's
                        // DataItemIndex.
                        dt=dt.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                        currActionTask = SmDefine.ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(4050, SysObj, "Không có quyền xóa [" + TableName + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Warning);
                        currActionTask = SmDefine.ActionTask.None;
                    }
                }
                // Refreshes from the database, so the grid matches the server even when nothing
                // was deleted.
                reload();
            }
        }

        /// <summary>
        /// Joins the trimmed values of each listed key column with ';' and leaves out DBNull
        /// columns. For key "ma;so" with values "A01 " and DBNull the result is "A01". A null
        /// record or data item gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null)

                if (r.DataItem != null)
                {
                    string[] arrSqlKey = SqlTableKey.Split(';');
                    string value = string.Empty;
                    for (int j = 0; j < arrSqlKey.Length; j++)
                    {
                        string field = arrSqlKey[j];
                        // Neu gia tri la DBNULL (O day, DBNULL khac voi null) bo qua
                        if ((r.DataItem as DataRowView)[arrSqlKey[j]] == DBNull.Value)
                        {
                            continue;
                        }
                        value += (r.DataItem as DataRowView)[arrSqlKey[j]].ToString().Trim() + ";";
                    }
                    // Drops the trailing ';' added after the last value.
                    if (value.Length > 0)
                        value = value.Substring(0, value.Length - 1);
                    return value;
                }
            return string.Empty;
        }

        /// <summary>
        /// Builds " key = 'value'" clauses joined with "and", doubling single quotes. For ("ma;so",
        /// "A;O'B") it returns " ma = 'A' and so = 'O''B' ". A value list shorter than the key list
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            var arrsqlKey = _listSqlKey.Split(';');
            var arrsqlValue = _listSQlKeyValue.Split(';');
            var result = "";
            for (int i = 0; i < arrsqlKey.Length; i++)
            {
                result += " " + arrsqlKey[i] + " = '" + arrsqlValue[i].Replace("'", "''") + "' and";
            }
            if (result.Length > 3)
            {
                result = result.Substring(0, result.Length - 3);
                return result;
            }
            return string.Empty;

        }
        /// <summary>
        /// Deletes the active row on the server and then in dt. After that it moves the selection
        /// to a nearby visible row.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, System.Data.DataTable dt, SysLib.SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int index = oBrowse.ActiveRecord.Index;
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int VisibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // A return of 1 or more counts as rows removed on the server; otherwise the local
                // table is left as it was.
                int executionDone = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                if (executionDone >= 1)        // có xóa trên dtb
                {
                    // Delete followed by AcceptChanges removes the row from dt, and so from the
                    // grid bound to its view.
                    dt.Rows[dataItemIndex].Delete();   // xóa trên dt --->  xóa trên oBrowser
                    dt.AcceptChanges();

                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Deferred at Background priority so that the grid has rebuilt its records
                    // first. With VisibleIndex 3 and ten records left, element 2 becomes active;
                    // if there are no more records than VisibleIndex, the last record does.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > VisibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(VisibleIndex - 1, 0));
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        // A second deferral: if the chosen record is not shown (VisibleIndex -1),
                        // the last filtered record is used instead.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            new Action(() =>
                            {
                                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                {
                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                }
                            }
                                )
                        );
                    }));


                }
            }
        }
        /// <summary>
        /// Checks permission for currActionTask, then sets the title by language and edit mode for
        /// the action. View is read-only, and SaveEdit shares Add's titles. A refused permission
        /// shows message 4070 and resets the action.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id) == true)
            {
                newForm f = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        f.Title = "Xem " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V") f.Title = "View " + SysFunc.Cat_Dau(TableName2);
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        f.Title = "Sua " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V") f.Title = "Edit " + SysFunc.Cat_Dau(TableName2);
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.SaveEdit:
                        f.Title = "Them " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V") f.Title = "Add " + SysFunc.Cat_Dau(TableName2);
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        f.Title = "Them " + SysFunc.Cat_Dau(TableName);
                        if (M_LAN != "V") f.Title = "Add " + SysFunc.Cat_Dau(TableName2);
                        f.EnableEditMode(true);
                        break;
                }
                // window_Closed resets currActionTask when the form closes, which frees the guard
                // for the next command.
                f.Closed += new EventHandler(window_Closed);
                f.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None; 
            }
            // Returns focus to the browse window, whether or not the form was shown.
            oBrowse.frmBrw.Focus();

        }

        /// <summary>
        /// Opens a connection to the company database whose connection string the SysObject holds
        /// (as 152_Zccovvkcgv's and 261_SmDelMultiVc's GetConnection). App calls it first, so the
        /// SysObject is fetched here when it is not there yet.
        /// </summary>
        public static SqlConnection GetConnection()
        {
            if (SysObj == null)
                RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // No server: no connection; App then shows its connection message.
            if (SysObj == null)
                return null;
            // The connection is returned already open, and the caller must close it.
            SqlConnection cnn = new SqlConnection(SysObj.M_ConnectString);
            cnn.Open();
            return cnn;
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand sqlcmd = new SqlCommand();
            try
            {
                string sqlcmdText = "select * from " + sqlTableName + " where ";
                if (currActionTask != ActionTask.Add)
                {

                    DataTable tableFields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] arrSqlValue = currSqlTableKeyValue.Split(';');
                    string[] arrSqlKeys = SqlTableKey.Split(';');
                    for (int i = 0; i < arrSqlKeys.Count(); i++)
                    {
                        if (i > 0)
                            sqlcmdText += " and";
                        // row[0] throws when a key column is missing from the field list, and that
                        // exception is not the SqlException caught below.
                        DataRow[] row = tableFields.Select("name='" + arrSqlKeys[i] + "'");
                        sqlcmdText += " " + arrSqlKeys[i] + "=@" + arrSqlKeys[i];
                        sqlcmd.Parameters.Add("@" + arrSqlKeys[i], ListFunc.GetSqlDBType(row[0]["datatype"].ToString())).Value = arrSqlValue[i];
                    }

                }
                else
                    sqlcmdText += "1=0";
                sqlcmd.CommandText = sqlcmdText;
                dt = SysObj.ExcuteReader(sqlcmd).Tables[0];
            }
            catch (SqlException exSql)
            {
                ErrorLog.CatchMessage(exSql);
            }

            return dt;
        }

        /// <summary>
        /// Setting the action back to None here lets the next command run.
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Wraps a value as a SQL literal. The string "O'B" becomes 'O''B', a DateTime becomes
        /// eight digits as year, month and day in quotes, and any other value is its ToString in
        /// quotes with no escaping. A null string throws at Replace.
        /// </summary>
        public static string ConvertDataToSql(object value, Type ValueType)
        {
            string s = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    {
                        s = string.Format("'{0}'", (value as String).Replace("'", "''"));
                        break;
                    };
                case "System.DateTime":
                    {
                        s = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                        break;
                    };

                default:
                    s = string.Format("'{0}'", value);
                    break;
            }
            return s;
        }

    }
}
