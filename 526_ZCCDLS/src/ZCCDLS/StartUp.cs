/*
 * Shows the rows of a database view in a list window where the user can view, add, edit, refresh
 * and delete records using keys and toolbar buttons. Run reads the system dates, the user id and
 * the menu's command row, loads the view into the shared static table, builds the list with a
 * language-dependent layout and title, wires the handlers, then blocks in ShowDialog. The handlers
 * share static state: currActionTask keeps one operation at a time and is reset to None when a
 * dialog closes or a delete ends, and currSqlTableKeyValue holds the active row's key values
 * joined with ';'. Add, edit and delete run only while M_NGAY_KS is earlier than M_NGAY_KY1.
 */
using System;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using System.Data;
using LorlaNor;
using LorlaNor.SM;
using FormBrowse1 = LorlaNor.SM.FormBrowse1;
using JalroTra;
using SmDefine;
using SysLib;
using System.Diagnostics;
using SmErrorLib;
using Infragistics.Windows.Input;


namespace ZCCDLS
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Grid layout string taken from the command row: the VBrowse1 column when the language is
        /// "V", otherwise EBrowse1.
        /// </summary>
        private string strBrowse="";
        public static FormBrowse1.FormBrowse1 oBrowse;
        public static string sqlTableName = "zccdls";     // Bảng gốc
        public static string sqlTableView = "v_zccdls";  // View
        /// <summary>
        /// Key columns separated by ';'. This order sets the order of the values in
        /// currSqlTableKeyValue and in the filter built by CreateSqlfilter.
        /// </summary>
        public static string SqlTableKey = "ngay_ct;ma_vv";   //Khóa chính
        public static string TableName = "zccdls";

        /// <summary>
        /// Replaced on each load, refresh and delete, so the grid's data source is assigned again
        /// after each replacement.
        /// </summary>
        public static DataTable dt = new DataTable();
       
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;

        /// <summary>
        /// Guard state: each handler returns early unless this is None, so a second key press
        /// cannot open a second operation while one is running.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;

        public static System.Data.SqlClient.SqlCommand cmd;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static string M_IP_TIEN = string.Empty;
        private static DataRow CommandInfo;
        public override void Run()
        {
            Namespace = "ZCCDLS";
            try
            {
                // The casts throw if these system variables are not dates. The exception is caught
                // and logged below, and the list is never shown.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row for this menu there are no layout or title columns to read,
                // so the application is shut down.
                if (CommandInfo == null)
                    Application.Current.Shutdown();

                cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + sqlTableView);
                dt = SysObj.ExcuteReader(cmd).Tables[0];

                if (M_LAN == "V")
                    strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                else
                    strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

                oBrowse = new FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse); 
            
             
                ((Window)oBrowse.frmBrw).Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                // Keys and toolbar buttons share handlers: F2 view, F3 or Edit, F4 or New, F5
                // refresh, F8 or Delete, and Esc to close.
                oBrowse.F2 += new FormBrowse1.FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FormBrowse1.FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
                
                oBrowse.F4 += new FormBrowse1.FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
                oBrowse.F5 += new FormBrowse1.FormBrowse1.GridKeyUp_F5(oBrowse_F5);

                oBrowse.F8 += new FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

                oBrowse.Esc += new FormBrowse1.FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

                // Extra refresh button with a caption chosen by language. It calls the same code
                // as F5.
                var newButton = new ToolBarButton
                {
                    Text = StartupBase.M_LAN.Equals("V") ? "Làm mới" : "Refresh",
                    Name = "btnRefresh",
                    ToolTip = "F5",
                    ImagePath = "Images\\Refresh.png",
                    BorderBrush = null
                };
                newButton.Click += new RoutedEventHandler(btnF5_Click);
                var toolbarList = oBrowse.frmBrw.ToolBar.FindName("tbList") as System.Windows.Controls.ToolBar;
                if (toolbarList != null)
                {
                    // Index 0 puts the button first. If no toolbar named tbList is found, the
                    // button is not added.
                    toolbarList.Items.Insert(0, newButton);
                }

                // Same sort order that the refresh reapplies after reloading, so the rows appear
                // in the same order either way.
                oBrowse.ObrowseView.Sort = "ngay_ct,ma_vv,so_ct";
                // For any language other than "V", the title from the bar column set above is
                // replaced by the one from bar2.
                if (StartupBase.M_LAN != "V")
                    ((Window)oBrowse.frmBrw).Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "ZCCDLSBrowse";
                // Blocks until the list window closes, for example through Esc.
                oBrowse.ShowDialog();
                // When running inside ZalnoVel, the host keeps running after the list closes. Any
                // other host process is shut down.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception erry)
            {
                ErrorLog.CatchMessage(erry);
            }
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Only a real data row can be viewed. A null active record or another record type does
            // nothing.
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Xem thông tin " + TableName;
                showWindow();
            }
        }
        private void btnF5_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F5(null, null);
        }
        /// <summary>
        /// Reloads the whole view into a new table, applies the sort and binds it again. If any
        /// rows came back, the first one becomes active so the keys have a target.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e)
        {
            cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + sqlTableView);
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            dt.DefaultView.Sort = "ngay_ct,ma_vv,so_ct";
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

            oBrowse.ObrowseView.Sort = "ngay_ct,ma_vv,so_ct";

            if (dt.DefaultView.Count > 0)
            {
                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
            }

        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the window ends the ShowDialog call in Run, which then reaches the shutdown
            // check.
            oBrowse.frmBrw.Close();
        }
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            // The books count as closed unless M_NGAY_KS is strictly earlier than M_NGAY_KY1. When
            // the two dates are equal, editing is refused.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                DataRecord r = oBrowse.ActiveRecord;
                if (r != null && r.RecordType == RecordType.DataRecord)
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
                ExMessageBox.Show(4035, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Add;
                titleWindow = "Thêm mới một " + TableName;
                showWindow();
            }
            else
            {
                ExMessageBox.Show(4040, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
                DataRecord r = oBrowse.ActiveRecord;
                if (r != null && r.RecordType == RecordType.DataRecord)
                {
                    // The confirmation defaults to No, so pressing Enter without choosing does not
                    // delete.
                    if (ExMessageBox.Show(4045, SysObj, "Có chắc chắn xóa không ?",
                        SysObj.GetSysVar("M_FAST_VER").ToString(),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Delete opens no dialog, so nothing resets the guard on close. Both
                        // branches below set it back to None themselves.
                        if (currActionTask != ActionTask.None) return;
                        currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                        currActionTask = ActionTask.Delete;
                        if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                        {
                            // ToTable copies the rows in the view's current order, so a record's
                            // DataItemIndex in the bound view lines up with its position in
                            // dt.Rows, which deleteRowByKey indexes.
                            dt = dt.DefaultView.ToTable();
                            deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                            currActionTask = ActionTask.None;
                        }
                        else
                        {
                            ExMessageBox.Show(4050, SysObj, "Không có quyền xóa [" + TableName + "]",
                                "Fast Book 11 .NET", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                            currActionTask = ActionTask.None;
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(4055, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Joins the trimmed key column values of the record with ';' and drops the trailing
        /// separator. Example: key "ngay_ct;ma_vv" with values "A " and "B" gives "A;B;", which
        /// becomes "A;B". A DBNull column adds nothing, so later values move forward. A result of
        /// two characters or fewer keeps its trailing ';'.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] keys = SqlTableKey.Split(';');
                string rt = string.Empty;

                for (int i = 0; i < keys.Length; i++)
                {
                    string key = keys[i];
                    if (!((r.DataItem as System.Data.DataRowView)[keys[i]] is System.DBNull))
                        rt += ((r.DataItem as System.Data.DataRowView)[keys[i]]).ToString().Trim() + ";";
                }
                if (rt.Length > 2)
                    rt = rt.Substring(0, rt.Length - 1);
                return rt;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Builds a WHERE fragment by pairing keys and values by position, with single quotes
        /// doubled. Example: "a;b" and "1;O'K" give " a = '1' and b = 'O''K' ". Fewer values than
        /// keys throws an index error.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] listSqlKey = _listSqlKey.Split(';');
            string[] listSQlKeyValue = _listSQlKeyValue.Split(';');
            string sqlfilter = "";
            for (int i = 0; i < listSqlKey.Length; i++)
                sqlfilter += " " + listSqlKey[i] + " = '" + listSQlKeyValue[i].Replace("'", "''") + "' and";

            if (sqlfilter.Length > 3)
            {
                sqlfilter = sqlfilter.Substring(0, sqlfilter.Length - 3);
                return sqlfilter;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Deletes from the database first. Only when at least one row was affected is the local
        /// row removed and the grid bound again.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int currRowIndex = oBrowse.ActiveRecord.Index;
                int currDataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // Uses the row at the active record's data index, not the key argument, to pick
                // what to delete.
                int delSuccess = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[currDataItemIndex], SysObj);
                if (delSuccess >= 1)
                {
                    dt.Rows[currDataItemIndex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;


                    // Reselection is deferred to Input priority so it runs after the grid has
                    // rebuilt its records. If enough filtered records remain, the record above the
                    // deleted one is chosen (visible index 3 selects element 2; index 0 stays 0).
                    // Otherwise the last one is chosen.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(delegate ()
                    {
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        // A second pass at Background priority: if the chosen record ended up
                        // hidden (VisibleIndex -1), the last filtered record is chosen instead.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));


                }
            }

        }

        private void showWindow()
        {
            // The permission is checked for whichever task the caller set. Without it the guard is
            // reset here and titleWindow is used only in the refusal message.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm newFrm  = new NewFrm();
                
                switch (currActionTask)
                {
                    case ActionTask.View:
                        newFrm.Title = "Xem so du cuoi ky tien tam ung cua cac du an";
                        if (M_LAN != "V")
                            newFrm.Title = "View";
                        // View opens the form read-only. Edit and both add tasks enable editing.
                        newFrm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        newFrm.Title = "Sua so du cuoi ky tien tam ung cua cac du an";
                        if (M_LAN != "V")
                            newFrm.Title = "Edit";
                        newFrm.EnableEditMode(true);
                        break;
                    case ActionTask.AddNew:
                        newFrm.Title = "Them so du cuoi ky tien tam ung cua cac du an";
                        if (M_LAN != "V")
                            newFrm.Title = "New";
                        newFrm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        newFrm.Title = "Them so du cuoi ky tien tam ung cua cac du an";
                        if (M_LAN != "V")
                            newFrm.Title = "New";
                        newFrm.EnableEditMode(true);
                        break;
                }

                // Handler attached before the modal show so that closing the form always releases
                // the guard.
                newFrm.Closed += new EventHandler(window_Closed);
                newFrm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(4070, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]",
                    "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Focus returns to the list after the dialog or the refusal message.
            oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            // Clears the guard so the next view, edit or add can start.
            currActionTask = ActionTask.None;
        }
    }
}
