/*
 * Runs a record-maintenance module. It reads system variables and options, shows a start dialog to
 * choose a unit code, and runs a stored procedure with that code. It then loads rows from a view
 * into a static DataTable and shows them in a browse window. Keys and toolbar commands open an
 * entry window to view, edit or add, or delete the active row; a final procedure runs once
 * browsing ends. State lives in static fields, and currActionTask is a busy guard: handlers start
 * work only while it is None.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using LorlaNor;
using SmDefine;
using LordeVik;
using SmErrorLib;
using SysLib;
using LorlaNor.SM.FormBrowse1;
using JalroTra;
using System.Data;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;

namespace Arsd0
{
    class StartUp : StartupBase
    {
        #region Variables

        public static string sqlTableName = "cdkh";
        public static string sqlTableView = "v_cdkh";
        /// <summary>
        /// Semicolon-separated key column names; GetCurrKeyValueToString and CreateSqlfilter split
        /// on ';', so this order sets the order of the joined key values.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;ma_kh;tk;nam";
        public static string SqlTableObjectName = "ten_kh";
        public static string TableName = "cdkh";
        /// <summary>
        /// Rows behind the browse grid. Run fills it, the delete path replaces it with a copy of
        /// its default view, and Extend_oBrowse_Command replaces it with an empty or ma_kh-filtered
        /// result.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Shared busy flag for every handler; it must be returned to None after each action, or
        /// later commands are silently ignored.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;

        public static int M_User_Id = 0;
        public static string ma_tk = "";
        /// <summary>
        /// Inserted verbatim after WHERE when longer than one character; the default "1=1 " has
        /// length 4, so it takes the WHERE branch and keeps every row.
        /// </summary>
        public static string preFilter = "1=1 ";
        public static string M_MA_DVCS = "";
        public static string TenDVCS = "";
        public static DateTime M_NGAY_KY1, M_NGAY_KS;
        public static FormBrowse1 oBrowse;
        public static SqlCommand cmd;
        /// <summary>
        /// Menu row read in Run; bar/bar2 give window titles and VBrowse1/EBrowse1 give the browse
        /// layout, with the choice made by M_LAN being "V" or not.
        /// </summary>
        private static DataRow CommandInfo;
        #endregion

        #region Run Function

        string strBrowse = "";
        public static string M_TK_DU0 = string.Empty;
        public static string M_MA_NT0 = string.Empty;

        public override void Run()
        {
            Namespace = "Arsd0";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // The user id text is parsed as a 16-bit integer, so a non-numeric value or one above
            // 32767 throws here before any window opens.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_TK_DU0 = SysObj.GetOption("M_TK_DU0").ToString();
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
            StartFrm startFrm = new StartFrm();
            startFrm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            startFrm.ShowDialog();
            // Closing the start dialog returns before any database work and skips the shutdown at
            // the end.
            if (startFrm.isClose)
            {
                return;
            }

            M_MA_DVCS = startFrm.txtma_dvcs.Text.Trim();
            TenDVCS = startFrm.lbTenDVCS.Text.Trim();

            // Runs before the browse query, passing the M_TK_DU0 option, the unit code typed in
            // the start dialog and the current user id.
            SqlCommand comman = new SqlCommand("Exec Glsd0_UpdateTK @M_TK_DU0, @ma_dvcs,@User_id");
            comman.Parameters.Add("@M_TK_DU0", SqlDbType.NVarChar, 4000).Value = M_TK_DU0;
            comman.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = startFrm.txtma_dvcs.Text.Trim();
            comman.Parameters.Add("@User_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"];
            SysObj.ExcuteNonQuery(comman);

            if (preFilter.Length > 1)
            {
                // stt is an IDENTITY column filled while the rows are copied into #tmp, and the
                // second SELECT returns them ordered by it.
                cmd =
                    new SqlCommand("SELECT IDENTITY(INT,1,1) as stt, * INTO #tmp FROM " + sqlTableView + " WHERE " + preFilter +
                                   " ORDER BY ma_dvcs,tk,ma_kh; SELECT * FROM #tmp ORDER BY stt");
            }
            else
            {
                cmd =
                    new SqlCommand("SELECT IDENTITY(INT,1,1) as stt, * INTO #tmp FROM " + sqlTableView +
                                   " ORDER BY ma_dvcs,tk,ma_kh; SELECT * FROM #tmp ORDER BY stt");
            }


            // Only the first table of the returned set is used as the grid's data.
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            // F2 views; F3 and the toolbar edit command edit; F4 and the toolbar new command add;
            // F8 and the toolbar delete command delete; Esc closes the browse window.
            oBrowse.F2 += oBrowse_F2;
            oBrowse.F3 += oBrowse_F3;
            oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;
            oBrowse.F8 += oBrowse_F8;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;
            oBrowse.Esc += oBrowse_Esc;
            oBrowse.frmBrw.LanguageID = "Arsd0_4";
            // Blocks until the browse window closes; only then does the procedure below run and
            // the application may shut down.
            oBrowse.ShowDialog();

            SqlCommand rp = new SqlCommand();
            rp.CommandText = "exec Arsd0";
            SysObj.ExcuteNonQuery(rp);

            // The application shuts down only when it is not hosted in a process named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens the active row read-only, doing nothing when no row is active or another action is
        /// running.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Kiểm tra xem có đang chọn dòng nào trên datagrid hay không, nếu không bỏ qua
            DataRecord r = oBrowse.ActiveRecord;
            if (r == null) return;

            // Nếu task hiện tại đang làm khác none thì bỏ qua (xử lý chống double click)
            if (currActionTask != ActionTask.None) return;
            // Set before showWindow so its permission check sees View; window_Closed, or
            // showWindow itself on denial, sets it back to None.
            currActionTask = ActionTask.View;

            // Lấy giá trị khóa chính trong mẫu tin browse hiện tại
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            showWindow();
        }

        private void btnF11_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        /// <summary>
        /// Opens SumFrm with the shared SysObj while no action is running; unlike the other
        /// handlers it does not set currActionTask.
        /// </summary>
        private void oBrowse_F11(object sender, EventArgs e)
        {

            // Nếu task hiện tại đang làm khác none thì bỏ qua (xử lý chống double click)
            if (currActionTask != ActionTask.None) return;
            SumFrm f = new SumFrm();
            f.sysObj = SysObj;
            f.ShowDialog();
        }

        /// <summary>
        /// Toolbar commands reuse the key handlers with null sender and args, which those handlers
        /// never read.
        /// </summary>
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            // Edit, add and delete are allowed only when M_NGAY_KS is strictly earlier than
            // M_NGAY_KY1; equal dates count as locked and show the lock message below.
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                // Kiểm tra xem có đang chọn dòng nào trên datagrid hay không, nếu không bỏ qua
                DataRecord r = oBrowse.ActiveRecord;
                if (r == null) return;

                // Nếu task hiện tại đang làm khác none thì bỏ qua (xử lý chống double click)
                if (currActionTask != ActionTask.None) return;
                // Set before reading the key so a second click during this call is rejected by the
                // check above.
                currActionTask = ActionTask.Edit;

                // Lấy giá trị khóa chính trong mẫu tin browse hiện tại
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                showWindow();
            }
            else
            {
                ExMessageBox.Show(1910, SysObj, String.Format("Đã khóa nhập liệu đến hết ngày [{0}]!",
                               M_NGAY_KS.ToShortDateString()),
                          "Ledger Suite 11 .NET",
                          MessageBoxButton.OK,
                          MessageBoxImage.Asterisk);
            }
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Add needs no active row and reads no key, so currSqlTableKeyValue keeps whatever an
            // earlier action left in it.
            if (M_NGAY_KS < M_NGAY_KY1)
            {

                // Nếu task hiện tại đang làm khác none thì bỏ qua (xử lý chống double click)
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Add;

                showWindow();
            }
            else
            {
                ExMessageBox.Show(1915, SysObj, String.Format("Đã khóa nhập liệu đến hết ngày [{0}]!",
                              M_NGAY_KS.ToShortDateString()),
                         "Ledger Suite 11 .NET",
                         MessageBoxButton.OK,
                         MessageBoxImage.Asterisk);
            }
        }

        private void v_Xoa()
        {

            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Asks for confirmation, checks the busy flag and delete permission, deletes the row in
        /// the database and the grid, then reruns the final procedure.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                DataRecord r = oBrowse.ActiveRecord;
                // Only real data rows can be deleted; any other record type in the grid, or no
                // active record, returns without a prompt.
                if (r == null || r.RecordType != RecordType.DataRecord) return;

                // No is the default button, so pressing Enter does not delete.
                if (
                    ExMessageBox.Show(1920, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo,
                                      MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.Yes)
                {

                    // Nếu task hiện tại đang làm khác none thì bỏ qua (xử lý chống double click)
                    if (currActionTask != ActionTask.None) return;

                    // Lấy giá trị khóa hiện tại và xác nhận xoa databasebase
                    currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                    // Set to Delete so CheckPermission checks delete rights; both branches below
                    // put it back to None.
                    currActionTask = ActionTask.Delete;

                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Update Grid: Copy từ RecordCollection (BindingList<Biding.Business.<DAL.> về DataTable để tác động UI
                        dt = dt.DefaultView.ToTable();
                        // dt was just replaced by a copy of its default view, so its row order
                        // matches that view; this lets deleteRowByKey find the row by the active
                        // record's DataItemIndex.
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);

                        // Update DAtabase & Update Grid
                        currActionTask = ActionTask.None;
                        // Runs after every permitted delete, whether or not a database row was
                        // actually removed.
                        SqlCommand rp = new SqlCommand();
                        rp.CommandText = "exec Arsd0";
                        SysObj.ExcuteNonQuery(rp);

                    }
                    else
                    {
                        ExMessageBox.Show(1925, SysObj, "Không có quyền xóa [" + TableName + "]",
                                          SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK,
                                          MessageBoxImage.Warning);
                        currActionTask = ActionTask.None;
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1930, SysObj, String.Format("Đã khóa nhập liệu đến hết ngày [{0}]!",
                              M_NGAY_KS.ToShortDateString()),
                         "Ledger Suite 11 .NET",
                         MessageBoxButton.OK,
                         MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Function

        /// <summary>
        /// Joins the active row's values for each key column in SqlTableKey order, trimmed and
        /// separated by ';'. Example: values 01, KH1, 131 and 5 for the four keys give
        /// "01;KH1;131;5". Columns holding DBNull are skipped entirely, with no empty slot. Returns
        /// an empty string when the record or its data item is null.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] listSqlKey = SqlTableKey.Split(';');
                string rs = string.Empty;

                for (int i = 0; i < listSqlKey.Length; i++)
                {
                    string Current_KeyName = listSqlKey[i];
                    if ((r.DataItem as System.Data.DataRowView)[listSqlKey[i]] != DBNull.Value)
                        rs = rs +
                             (r.DataItem as System.Data.DataRowView)[listSqlKey[i]].ToString().Trim() +
                             ";";
                }

                // Drops the trailing ';' only when the text is longer than 2 characters; a single
                // one-character value such as "A;" keeps its separator.
                if (rs.Length > 2)
                {
                    rs = rs.Substring(0, rs.Length - 1);
                    return rs;
                }
                return rs;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a WHERE fragment pairing each key name with the value at the same position,
        /// doubling single quotes. Example: keys "a;b" and values "1;x'y" give " a = '1' and b =
        /// 'x''y' ". The final "and" is removed, leaving a trailing space. Fewer values than keys
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] listSqlKey = _listSqlKey.Split(';');
            string[] listSQlKeyValue = _listSQlKeyValue.Split(';');

            string rs = "";

            for (int i = 0; i < listSqlKey.Length; i++)
            {
                rs = rs + " " + listSqlKey[i] + " = '" + listSQlKeyValue[i].Replace("'", "''") + "' and";
            }

            if (rs.Length > 3)
            {
                rs = rs.Substring(0, rs.Length - 3);
                return rs;
            }
            return string.Empty;
        }

        // Them moi, hieu chinh tu LookupEdit or Textbox Text Change, Them moi & hieu chinh tu text change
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

                            // Writes the passed object into the shared static, so showWindow and
                            // the entry window use it.
                            StartUp.SysObj = SysObj;
                            // The 1=0 filter returns no rows, only the view's columns, giving the
                            // entry window an empty table to add into.
                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where 1=0");
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            // showWindow blocks on ShowDialog, so the reset below runs only after
                            // the entry window closes.
                            showWindow(); // Neu Task = new & EditNen thi Load tu Grid, neu la lookup gui danh sach khac
                            currActionTask = ActionTask.None;

                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and the flag is cleared, so a failure here does
                            // not block later commands.
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }

                        break;

                    case ActionTask.Edit:
                        try
                        {

                            StartUp.SysObj = SysObj;
                            // Here the key value is the plain ma_kh passed in, not a
                            // semicolon-joined key as in the browse handlers.
                            currSqlTableKeyValue = Current_Ma_kh;

                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            showWindow(); // Neu Task = new & EditNen thi Load tu Grid, neu la lookup gui danh sach khac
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
                //--- Nếu không đủ quyền thì thông báo
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        // These denial messages take their caption from GetOption("M_FAST_VER"),
                        // while the browse handlers read it with GetSysVar.
                        ExMessageBox.Show(1935, SysObj, "Không có quyền thêm mới [" + TableName + "]",
                                          SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(1940, SysObj, "Không có quyền sửa thông tin [" + TableName + "]",
                                          SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active browse row, first in the database and then in dt, and moves the
        /// selection to a nearby row.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int selected_index = oBrowse.ActiveRecord.Index;
                int DataItemIndex = oBrowse.ActiveRecord.DataItemIndex;

                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // The database delete uses the DataRow at DataItemIndex in dt. The local row is
                // removed and the grid rebound only when the call reports at least one affected
                // row.
                int i = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[DataItemIndex], SysObj);
                if (i >= 1)
                {
                    dt.Rows[DataItemIndex].Delete();
                    // AcceptChanges removes the row marked Deleted from dt before dt's view is
                    // bound to the grid again.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                    // Background priority lets the grid rebuild its records after rebinding before
                    // a new active record is chosen.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                       new Action(() =>
                       {
                           // If more rows remain than the old visible index, the row above the
                           // deleted one is selected, clamped to the first. Example: deleting
                           // index 3 of 10 leaves 9 rows, so index 2 is chosen; deleting index 0
                           // selects the new first row. Otherwise the last row is selected.
                           if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                               oBrowse.frmBrw.oBrowse.ActiveRecord = (Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                           else
                               oBrowse.frmBrw.oBrowse.ActiveRecord = (Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                           // A second pass falls back to the last row when the chosen record ended
                           // up not visible (VisibleIndex -1).
                           oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                              new Action(() =>
                              {
                                  if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                      oBrowse.frmBrw.oBrowse.ActiveRecord = (Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                              }));
                       }));
                }

            }
        }

        /// <summary>
        /// Opens the entry window for the current task if the user has permission; otherwise shows
        /// a denial message and clears the task. In both cases focus then returns to the browse
        /// window.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm uf = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:

                        // With M_LAN "V" a fixed title is used; otherwise a verb is put before the
                        // lowercased bar2 text of the menu row.
                        uf.Title = M_LAN.Equals("V") ? "Xem so du ban dau cua cac khach hang" : "View " + CommandInfo["bar2"].ToString().ToLower();
                        uf.EnableEditMode(false);
                        (uf._confirmGridview as ConfirmGridView).ButtonType = 0; // was ConfirmGridView.ButtonTypeEnum.None (OK + Cancel)
                        break;

                    case ActionTask.Edit:
                        uf.Title = M_LAN.Equals("V") ? "Sua so du ban dau cua cac khach hang" : "Edit " + CommandInfo["bar2"].ToString().ToLower();
                        uf.EnableEditMode(true);
                        break;

                    case ActionTask.Copy:
                        uf.Title = M_LAN.Equals("V") ? "Them so du ban dau cua cac khach hang" : "Add " + CommandInfo["bar2"].ToString().ToLower();
                        uf.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        uf.Title = M_LAN.Equals("V") ? "Them so du ban dau cua cac khach hang" : "Add " + CommandInfo["bar2"].ToString().ToLower();
                        uf.EnableEditMode(true);
                        break;
                }
                // Subscribed before the modal ShowDialog, so currActionTask returns to None
                // whenever the entry window closes.
                uf.Closed += window_Closed;
                uf.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1945, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]",
                                                        SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }

            // oBrowse stays null when this runs through Extend_oBrowse_Command before Run has
            // built the browse window.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Counts ma_dvcs values in dmdvcs; COUNT of a column skips NULLs, and the scalar result is
        /// parsed from its text form.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand Comm = new SqlCommand();
            Comm.CommandType = CommandType.Text;
            Comm.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int Result = int.Parse(StartupBase.SysObj.ExcuteScalar(Comm).ToString());
            return Result;
        }
        #endregion
    }
}
