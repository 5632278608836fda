/*
 * Runs a browse-and-edit screen over the cdntxt rows. Run reads the command info and session
 * variables, shows StartFrm, loads v_cdntxt into the shared DataTable and hands it to a
 * FormBrowse1 grid. That grid's function keys and toolbar buttons are wired to the view, edit,
 * add, delete and sum handlers. Every member shares static state, and currActionTask works as a
 * one-operation-at-a-time guard: the key handlers return early unless it is None, and the edit
 * paths set it before showWindow opens NewFrm, with window_Closed or the failure paths putting it
 * back. Edit, add and delete are allowed only while M_NGAY_KS is earlier than M_NGAY_KY1. A delete
 * removes the row from the database and the grid, lowers the matching cdvt balances and calls
 * INSD0NTXT_Update with the removed amounts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using SmDefine;
using LordeVik;
using SysLib;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using System.Diagnostics;
using LorlaNor;
using SmErrorLib;
using Microsoft.Win32;
using LorlaNor.SM.FormBrowse1;
namespace INSD0NTXT
{
    class StartUp : StartupBase
    {
        public static string sqlTableName = "cdntxt";
        public static string sqlTableView = "v_cdntxt";
        public static string SqlTableKey = "stt_rec_nt";
        public static string SqlTableObjectName = "ten_vt";
        public static string TableName = "cdntxt";
        /// <summary>
        /// Rows behind the grid. Run fills it, the delete path swaps it for a detached copy of the
        /// current view, and Extend_oBrowse_Command reloads it for its own mode.
        /// </summary>
        public static DataTable dt = new DataTable();

        /// <summary>
        /// Guard shared by all handlers: None means idle. Any other value blocks new view, edit,
        /// add, delete and sum requests until it is reset.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// Semicolon-joined key of the record being handled, built by GetCurrKeyValueToString.
        /// Extend_oBrowse_Command sets it from its caller's value instead.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static FormBrowse1 oBrowse;
        public static int M_User_Id = 0;
        public static string M_User_Name = "";
        public static string ma_kho = "";
        /// <summary>
        /// Inserted as-is into the WHERE clause of Run's load query. Its starting value is " 1=1 ",
        /// which has a length of 5.
        /// </summary>
        public static string preFilter = " 1=1 ";
        public static string Ma_ct = "PNZ";
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static SqlCommand cmd;
        /// <summary>
        /// Row returned by GetCommandInfo for Menu_Id. Run reads the window title and the browse
        /// layout strings from it.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Expects SysObj and Menu_Id to be set before it runs, as App does. If StartFrm reports it
        /// was closed, it returns before any data is loaded.
        /// </summary>
        public override void Run()
        {
            Namespace = "INSD0NTXT";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Column bar is used when M_LAN is "V"; any other language code uses bar2.
            titleWindow = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            StartFrm startFrm = new StartFrm();
            startFrm.Title = titleWindow;
            startFrm.ShowDialog();
            if (startFrm.isClosed)
                return;
            // Any filter longer than one character takes the WHERE branch, so the default " 1=1 "
            // always does. Both queries order rows by ngay_ct, so_ct, ma_kho.
            if (preFilter.Length > 1)
                cmd = new SqlCommand("select * FROM " + sqlTableView + " WHERE " + preFilter + " order by ngay_ct, so_ct,ma_kho");
            else
                cmd = new SqlCommand("select * from " + sqlTableView + " order by ngay_ct ,so_ct,ma_kho");
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            // Layout string for the grid columns: VBrowse1 when M_LAN is "V", otherwise EBrowse1.
            strBrowse = (StartupBase.M_LAN.Equals("V")) ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleWindow;

            // Add event
            oBrowse.F2 += oBrowse_F2;
            oBrowse.F3 += oBrowse_F3;
            // Toolbar edit, new and delete commands go through v_Sua, v_Them and v_Xoa to the F3,
            // F4 and F8 handlers. Both routes therefore share the same date gate, guard and
            // permission checks.
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

            oBrowse.F4 += oBrowse_F4;
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

            oBrowse.F8 += oBrowse_F8;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

            oBrowse.F11 += oBrowse_F11;

            // Extra toolbar button that runs the same sum handler as the F11 key.
            ToolBarButton btnF11 = new ToolBarButton()
            {
                Text = M_LAN.Equals("V") ? "Tính tổng" : "Sum",
                Name = "btnTong",
                ToolTip = "F11",
                ImagePath = @"Images\PreView.png",
                BorderBrush = null
            };
            btnF11.Click += btnF11_Click;

            // The button is added only if the browse toolbar contains an element named tbList;
            // otherwise it is silently left out.
            System.Windows.Controls.ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbList") as System.Windows.Controls.ToolBar;
            if (tb != null) tb.Items.Add(btnF11);

            oBrowse.Esc += oBrowse_Esc;
            oBrowse.frmBrw.LanguageID = "INSD0NTXT_4";
            // Modal, so the lines below run only after the browse window closes.
            oBrowse.ShowDialog();
            // The application is shut down only when this is not running inside the ZalnoVel
            // host.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Read-only view: it needs a selected record and an idle guard. The mode is set before
        /// showWindow checks permission for it.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.View;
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
        /// Opens SumFrm without setting currActionTask. The guard only stops the sum while another
        /// operation is open; the sum itself never blocks other operations.
        /// </summary>
        private void oBrowse_F11(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            SumFrm sf = new SumFrm();
            sf.sysObj = StartupBase.SysObj;
            sf.ShowDialog();
            return;
        }
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        /// <summary>
        /// Edit is allowed only while M_NGAY_KS is earlier than M_NGAY_KY1. Otherwise a message is
        /// shown and no record or guard check happens.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (oBrowse.ActiveRecord == null)
                    return;
                if (currActionTask != ActionTask.None)
                    return;
                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                showWindow();
            }
            else
            {
                ExMessageBox.Show(1800, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Add needs no selected record, so it skips the ActiveRecord check that view and edit
        /// make.
        /// </summary>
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
                ExMessageBox.Show(1805, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// The steps run in this order: date gate, then a Yes/No confirmation with No as the
        /// default, then the record and guard checks. The prompt therefore appears even when no row
        /// is selected.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (ExMessageBox.Show(1810, StartupBase.SysObj, "Có chắc chắn xóa không ?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (oBrowse.ActiveRecord == null)
                        return;
                    // Only plain data rows are deleted; any other kind of grid record ends the
                    // handler.
                    if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                    if (currActionTask != ActionTask.None)
                        return;
                    string m_ma_kho = string.Empty;
                    string m_ma_vt = string.Empty;
                    decimal m_so_luong = 0m;
                    decimal m_tien = 0m;
                    decimal m_tien_nt = 0m;
                    decimal m_nam = 0;
                    // The warehouse, item, year and amounts are captured first because the row is
                    // gone once deleteRowByKey succeeds. decimal.Parse throws if any of these
                    // cells is empty or not numeric.
                    m_ma_kho = oBrowse.ActiveRecord.Cells["ma_kho"].Value.ToString().Trim();
                    m_ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
                    // The year is read from the underlying DataRowView rather than from a grid
                    // cell.
                    m_nam = decimal.Parse((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["nam"].ToString());
                    m_so_luong = decimal.Parse(oBrowse.ActiveRecord.Cells["so_luong"].Value.ToString());
                    m_tien = decimal.Parse(oBrowse.ActiveRecord.Cells["tien"].Value.ToString());
                    m_tien_nt = decimal.Parse(oBrowse.ActiveRecord.Cells["tien_nt"].Value.ToString());
                    currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

                    // The mode is set before CheckPermission because the check is made for this
                    // task.
                    currActionTask = ActionTask.Delete;
                    if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
                    {
                        dt = dt.DefaultView.ToTable(); // hàm để bỏ filter krì đóng form
                        // deleteRowByKey indexes dt.Rows by the record's DataItemIndex, so it runs
                        // on the table just rebuilt from the view.
                        int rowCountBefore = dt.Rows.Count;
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                        // An unchanged row count means the database delete reported no rows. The
                        // cdvt update and the procedure call are then skipped, and the guard is
                        // released.
                        if (dt.Rows.Count == rowCountBefore)
                        {
                            currActionTask = ActionTask.None;
                            return;
                        }
                        SqlCommand cmd = new SqlCommand();
                        // The first statement subtracts the deleted row's quantity and amounts
                        // from the cdvt balance for the same year, warehouse and item. The second
                        // removes every cdvt row, in any year, warehouse or item, whose three
                        // balances are all zero.
                        cmd.CommandText = "UPDATE cdvt SET ton00 = ton00 - @so_luong, du00 = du00-@tien, du_nt00 = du_nt00-@tien_nt " +
                                          "WHERE nam = @nam AND ma_kho LIKE @ma_kho AND ma_vt LIKE @ma_vt; DELETE cdvt WHERE ton00=0 AND du00=0 AND du_nt00=0";
                        cmd.Parameters.Add("@so_luong", SqlDbType.Float).Value = m_so_luong;
                        cmd.Parameters.Add("@tien", SqlDbType.Float).Value = m_tien;
                        cmd.Parameters.Add("@tien_nt", SqlDbType.Float).Value = m_tien_nt;
                        cmd.Parameters.Add("@nam", SqlDbType.Float).Value = m_nam;
                        cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = m_ma_kho;
                        cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = m_ma_vt;

                        SysObj.ExcuteNonQuery(cmd);
                        // The guard is released once cdvt is updated, before INSD0NTXT_Update is
                        // called.
                        currActionTask = ActionTask.None;

                        using (SqlCommand cmdUpdDauKy = new SqlCommand())
                        {
                            // The procedure gets zero for the new quantity and amounts and the
                            // deleted row's values as the old ones, plus the current date, time
                            // and user id.
                            cmdUpdDauKy.CommandText = "Exec INSD0NTXT_Update @ma_kho, @ma_vt, @so_luong, @tien, @tien_nt, @so_luong_old, @tien_old, @tien_nt_old, @date, @time, @user_id";
                            cmdUpdDauKy.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = m_ma_kho;
                            cmdUpdDauKy.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = m_ma_vt;
                            cmdUpdDauKy.Parameters.Add("@so_luong", SqlDbType.Decimal).Value = 0;
                            cmdUpdDauKy.Parameters.Add("@tien", SqlDbType.Decimal).Value = 0;
                            cmdUpdDauKy.Parameters.Add("@tien_nt", SqlDbType.Decimal).Value = 0;
                            cmdUpdDauKy.Parameters.Add("@so_luong_old", SqlDbType.Decimal).Value = m_so_luong;
                            cmdUpdDauKy.Parameters.Add("@tien_old", SqlDbType.Decimal).Value = m_tien;
                            cmdUpdDauKy.Parameters.Add("@tien_nt_old", SqlDbType.Decimal).Value = m_tien_nt;
                            cmdUpdDauKy.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            // TimeOfDay.ToString() looks like "14:05:09.1234567"; taking the first
                            // 8 characters keeps "14:05:09".
                            cmdUpdDauKy.Parameters.Add("@time", SqlDbType.VarChar).Value = DateTime.Now.TimeOfDay.ToString().Substring(0, 8);
                            cmdUpdDauKy.Parameters.Add("@user_id", SqlDbType.Char).Value = M_User_Id.ToString();

                            SysObj.ExcuteNonQuery(cmdUpdDauKy);
                        }
                    }
                    else
                    {
                        // When permission is refused, nothing is deleted and the guard returns to
                        // None.
                        ExMessageBox.Show(1815, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        currActionTask = ActionTask.None;
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1820, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Joins the trimmed values of the ';'-separated key columns with ';'. Columns holding
        /// DBNull are skipped, so later values move forward. For key "stt_rec_nt" with value "A1 ",
        /// the loop builds "A1;", whose length 3 is over 2, so the result is "A1". A one-character
        /// value such as "5" gives "5;", which keeps its separator. A null record or one with no
        /// DataItem returns an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] lstSqlKeyValue = SqlTableKey.Split(';');
                string returnKey = string.Empty;
                for (int i = 0; i < lstSqlKeyValue.Length; i++)
                {
                    string key = lstSqlKeyValue[i];
                    if (!(r.DataItem as DataRowView)[lstSqlKeyValue[i]].Equals(DBNull.Value))
                        returnKey += (r.DataItem as DataRowView)[lstSqlKeyValue[i]].ToString().Trim() + ";";
                }
                if (returnKey.Length > 2) returnKey = returnKey.Substring(0, returnKey.Length - 1);
                return returnKey;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds an SQL condition from matching ';'-separated key and value lists, doubling single
        /// quotes in each value. The value list must have at least as many parts as the key list,
        /// or the indexing throws. For "stt_rec_nt" and "A1", the loop builds " stt_rec_nt = 'A1'
        /// and" and then drops the last three characters.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] lstKey = _listSqlKey.Split(';');
            string[] lstValue = _listSQlKeyValue.Split(';');
            string Sqlfilter = "";
            for (int i = 0; i < lstKey.Length; i++)
                Sqlfilter += " " + lstKey[i] + " = '" + lstValue[i].Replace("'", "''") + "' and";
            if (Sqlfilter.Length > 3)
            {
                Sqlfilter = Sqlfilter.Substring(0, Sqlfilter.Length - 3);
                return Sqlfilter;
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens the add or edit form from outside the browse. It takes over the caller's SysObj
        /// and sets IsLoadFromLookUp. It overwrites currActionTask without checking whether it is
        /// idle. Modes other than Add and Edit pass the permission check but do nothing.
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
                            // The always-false condition returns no rows but keeps the view's
                            // column layout, giving an empty table for a new entry.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = "thêm mới ";
                            showWindow();
                            currActionTask = ActionTask.None;

                        }
                        catch (Exception exMsg)
                        {
                            ErrorLog.CatchMessage(exMsg);
                            currActionTask = ActionTask.None;
                        }
                        break;

                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            // In edit mode the rows are picked by ma_kh, and the same value
                            // becomes currSqlTableKeyValue.
                            SqlCommand m_SqlCommand = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            m_SqlCommand.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(m_SqlCommand).Tables[0];
                            titleWindow = "sửa thông tin";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception exMsg)
                        {
                            ErrorLog.CatchMessage(exMsg);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                // A refused permission shows a message only for Add or Edit; the mode is reset in
                // every case.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(1825, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(1830, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active grid record from the database through ListFunc, and then from dt. If
        /// ListFunc reports fewer than one affected row, dt is left untouched, which the caller
        /// detects through the row count.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {

            if (oBrowse.ActiveRecord != null)
            {
                int dataRecord_Index = oBrowse.ActiveRecord.Index;
                int dataRecord_DataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int result = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataRecord_DataItemIndex], SysObj);
                if (result < 1) return;

                // AcceptChanges makes the Delete final, so the row leaves dt.Rows and the caller's
                // count drops by one.
                dt.Rows[dataRecord_DataItemIndex].Delete();
                dt.AcceptChanges();

                // Rebinding to the new view refreshes the grid before a new record is selected.
                oBrowse.DataGrid.DataSource = dt.DefaultView;

                // set something for  visibleIndex == -1
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {

                        // Posted at Background priority so it runs after the grid has rebound. It
                        // picks the record just above the deleted one. For example, deleting the
                        // row at visible index 3 with 10 rows left selects element 2. Deleting the
                        // last row at visible index 9 leaves 9 rows, which is not more than 9, so
                        // the last record is taken.
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex > 0 ? visibleIndex - 1 : 0);
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        // A second deferred pass catches a selected record that is not visible
                        // (VisibleIndex of -1) and moves the selection to the last filtered
                        // record.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1) // khi xoa nguyen database
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
            }

        }

        /// <summary>
        /// Checks permission for the current mode and opens NewFrm modally, with a title and edit
        /// state chosen by the mode. NewFrm is built without arguments, so currActionTask and
        /// currSqlTableKeyValue must be set before this call. If permission is refused, the guard
        /// is reset here, because no window will close to reset it.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                NewFrm frmNew = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmNew.Title = (StartupBase.M_LAN.Equals("V") ? "Xem so du vat tu ton kho nhap truoc xuat truoc" : "Edit balance of materials");
                        // View opens the same form with edit mode turned off.
                        frmNew.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmNew.Title = (StartupBase.M_LAN.Equals("V") ? "Sua o du vat tu ton kho nhap truoc xuat truoc" : "Edit balance of materials");
                        frmNew.EnableEditMode(true);
                        break;
                    // Change gets the same title and edit state as Add.
                    case ActionTask.Change:
                        frmNew.Title = (StartupBase.M_LAN.Equals("V") ? "Them so du vat tu ton kho nhap truoc xuat truoc" : "Add balance of materials");
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmNew.Title = (StartupBase.M_LAN.Equals("V") ? "Them so du vat tu ton kho nhap truoc xuat truoc" : "Add balance of materials");
                        frmNew.EnableEditMode(true);
                        break;
                }

                // The Closed handler resets the guard. Because ShowDialog blocks, this happens
                // before showWindow returns.
                frmNew.Closed += window_Closed;
                frmNew.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1835, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            // Focus goes back to the browse window whether or not the form was opened; this is
            // skipped when no browse exists, as on the Extend_oBrowse_Command path before Run.
            if (oBrowse != null) oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// Ends every operation opened through showWindow, so the browse handlers accept input
        /// again.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Layout string passed to FormBrowse1, read from the VBrowse1 or EBrowse1 column in Run.
        /// </summary>
        string strBrowse = "";
    }
}
