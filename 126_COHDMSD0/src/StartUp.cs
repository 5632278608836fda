/*
 * Drives an opening-balance maintenance screen for the cdhdm table. Run loads options and system
 * variables into static fields, asks for a date and unit through StartFrm, fetches rows with the
 * menu's stored procedure and shows them in a FormBrowse1 grid. F2, F3, F4 and F8, and the
 * matching toolbar buttons, route to view, edit, add and delete handlers. The static
 * currActionTask lets only one task run at a time: each handler returns unless it is None, sets it
 * before opening NewFrm or deleting, and window_Closed or a refused permission puts it back to
 * None. Edit, add and delete also stop when the lock date is later than the start date.
 */
using System;
using System.Linq;
using SysLib;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Themes;
using System.Windows;
using System.Windows.Threading;
using DalnoLio;
using SmDefine;
using LorlaNor.SM.FormBrowse1;
using LorlaNor;
using SmErrorLib;
using ZalsaNex;

namespace COHDMSD0
{
    class StartUp : StartupBase
    {
        static public FormBrowse1 oBrowse;
        public static DateTime M_NGAY_KY1;       //Ngày chứng từ 
        public static DateTime M_NGAY_KS;        //Ngày khóa sổ
        private string strBrowse = "";
        

        #region Struct...

        public static string sqlTableName = "cdhdm";
        public static string sqlTableView = "cdhdm";
        /// <summary>
        /// Semicolon-separated key columns; GetCurrKeyValueToString follows this order to build
        /// currSqlTableKeyValue.
        /// </summary>
        public static string SqlTableKey = "tk;ma_hdm";
        public static string TableName = "cdhdm";
        /// <summary>
        /// Run builds the browse on this table's default view, so rows removed from it by the
        /// delete handler drop out of the grid; Extend_oBrowse_Command replaces it with a new query
        /// result.
        /// </summary>
        public static DataTable dt = new DataTable();
        private static DataRow CommandInfo;

        /// <summary>
        /// None means no maintenance form or delete is in progress; the F2, F3, F4 and F8 handlers
        /// check it before acting.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;         //Current task
        public static string currSqlTableKeyValue = string.Empty;      //Capture the current selected data
        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        public static int M_User_Id = 0;
        public static string M_MA_NT0 = "";
        public static string M_ROUND = "";
        public static string M_ROUND_NT = "";
        public static string M_IP_TIEN_NT = "";
        public static string M_IP_TIEN = "";
        public static string M_MA_DVCS = "";
        #endregion
        /// <summary>
        /// The system variables must be loaded before StartFrm opens, because the form prefills
        /// from M_NGAY_KY1 and M_MA_DVCS, and the query runs only after the form has returned the
        /// confirmed values.
        /// </summary>
        public override void Run()
        {

            StartupBase.Namespace = "COHDMSD0";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(DalnoLio.StartupBase.SysObj, DalnoLio.StartupBase.Menu_Id);
            //---Khởi tạo systemvar---//
            M_MA_NT0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            // With no unit rows, M_MA_DVCS keeps its current value, empty on first run, so
            // StartFrm shows an empty code.
            if (DalnoLio.StartupBase.SysObj.DmdvcsInfo.Rows.Count > 0)
                M_MA_DVCS = DalnoLio.StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            M_ROUND = DalnoLio.StartupBase.SysObj.GetSysVar("M_ROUND").ToString();
            M_ROUND_NT = DalnoLio.StartupBase.SysObj.GetSysVar("M_ROUND_NT").ToString();
            // Both dates are cast directly, so these system variables must hold DateTime values; a
            // null or any other type throws here.
            M_NGAY_KY1 = (DateTime)DalnoLio.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)DalnoLio.StartupBase.SysObj.GetSysVar("M_NGAY_KS");
            // The first user row's user_id goes through Convert.ToInt16, so it must parse within
            // -32768 to 32767.
            M_User_Id = Convert.ToInt16(DalnoLio.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString().Trim();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString().Trim();

            StartFrm frmStart = new StartFrm();
            frmStart.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            frmStart.ShowDialog();

            // Cancel or closing the form ends Run without loading data or opening the browse.
            if (frmStart.isClose)
                return;

            // The procedure name comes from the menu's command row; it gets the confirmed unit and
            // start date, and its first result table feeds the grid.
            string sqlBrowse = SysFunc.Cat_Dau(CommandInfo["store_proc"].ToString());
            SqlCommand cmd = new SqlCommand(sqlBrowse);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = M_MA_DVCS;
            cmd.Parameters.Add("@ngay_ky1", System.Data.SqlDbType.SmallDateTime).Value = M_NGAY_KY1;

            dt = DalnoLio.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

            // The column layout string is chosen by language: VBrowse1 for "V", EBrowse1
            // otherwise.
            strBrowse = StartupBase.M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(DalnoLio.StartupBase.SysObj, dt.DefaultView, strBrowse);

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            // Each key and its toolbar button share one handler, so both paths pass the same
            // checks.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);

            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

            oBrowse.ObrowseView.Sort = "tk,ma_hdm";

            //Save the form name and localization name of current browse     
            oBrowse.frmBrw.LanguageID = "COHDMSD0_4";

            // Show 
            oBrowse.ShowDialog();

            // Outside the ZalnoVel host, closing the browse ends the application.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }
        // Xem so du
        private void ToolBar_Cm_Xem()
        {
            // The toolbar wrappers pass a null sender and null arguments, which the key handlers
            // never read.
            oBrowse_F2(null, null);
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord r = oBrowse.ActiveRecord;
            if (r == null)
                return;

            // A form or delete already in progress blocks a second one; the flag is cleared again
            // when NewFrm closes.
            if (StartUp.currActionTask != ActionTask.None)
                return;

            StartUp.currActionTask = ActionTask.View;

            // Captures the active row's key, for example "131;HD01", in the shared static field
            // before the form opens.
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem so du ban dau cua cac don hang" : "View bills beginning";
            showWindow();
        }
        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }
        // Sua so du
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            // Edit, add and delete refuse to run when the lock date is later than the start date;
            // viewing skips this check.
            if (!KiemTraNgayChungTu())
                return;

            Infragistics.Windows.DataPresenter.DataRecord r = oBrowse.ActiveRecord;
            if (r == null)
                return;

            if (StartUp.currActionTask != ActionTask.None)
                return;

            StartUp.currActionTask = ActionTask.Edit;

            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sua so du ban dau cua cac don hang" : "Repair bills beginning";
            showWindow();
        }
        // Them so du
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Unlike view and edit, adding needs no active row and leaves currSqlTableKeyValue as it
        /// was.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (!KiemTraNgayChungTu())
                return;

            if (StartUp.currActionTask != ActionTask.None)
                return;

            StartUp.currActionTask = ActionTask.Add;

            titleWindow = StartupBase.M_LAN.Equals("V") ? "Them so du ban dau cua cac don hang" : "Add the first bill period";
            showWindow();
        }
        // Xoa
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// The steps run in this order: lock-date check, a record whose type is DataRecord, user
        /// confirmation, the busy guard, the permission check, the DELETE, then removal of the
        /// first matching row from dt.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (!KiemTraNgayChungTu())
                return;

            Infragistics.Windows.DataPresenter.DataRecord r = oBrowse.ActiveRecord;
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                if (ExMessageBox.Show(1225, DalnoLio.StartupBase.SysObj, "Có chắc chắn xóa không?", DalnoLio.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The busy check comes after the prompt, so a blocked delete still asks the
                    // question first.
                    if (StartUp.currActionTask != ActionTask.None)
                        return;

                    StartUp.currSqlTableKeyValue = StartUp.GetCurrKeyValueToString(r, StartUp.SqlTableKey);

                    StartUp.currActionTask = ActionTask.Delete;

                    // The flag is set to Delete before this check because CheckPermission is given
                    // the current task.
                    if (SysFunc.CheckPermission(DalnoLio.StartupBase.SysObj, StartUp.currActionTask, DalnoLio.StartupBase.Menu_Id))
                    {
                        // Cell values are trimmed to match the RTrim comparisons in the SQL and
                        // the trimmed comparisons on dt below.
                        string tk_vt = r.Cells["tk"].Value.ToString().Trim();
                        string ma_hdm = r.Cells["ma_hdm"].Value.ToString().Trim();
                        string ma_dvcs = r.Cells["ma_dvcs"].Value.ToString().Trim();
                        string ma_kh = r.Cells["ma_kh"].Value.ToString().Trim();
                        // The row is matched column by column: the four-digit year of
                        // M_NGAY_KY1, then the trimmed unit, account, order and customer codes.
                        string nam = NgayTC.GetYearOfDate(M_NGAY_KY1).ToString();
                        String sqlstr = "DELETE FROM CDHDM WHERE RTrim(str(nam,4)) = @nam AND RTrim(ma_dvcs) = @ma_dvcs AND RTrim(tk) = @tk AND RTrim(ma_hdm) = @ma_hdm AND RTrim(ma_kh) = @ma_kh";
                        SqlCommand cmd = new SqlCommand(sqlstr);
                        cmd.Parameters.Add("@nam", System.Data.SqlDbType.VarChar).Value = nam;
                        cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
                        cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk_vt;
                        cmd.Parameters.Add("@ma_hdm", System.Data.SqlDbType.VarChar).Value = ma_hdm;
                        cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                        // The local table is touched only when at least one database row was
                        // deleted; the flag is reset in either case.
                        if (DalnoLio.StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                        {
                            // Matches on account, unit, order and customer but not on year;
                            // setting i to Count ends the loop after the first match, so at most
                            // one row is removed.
                            for (int i = 0; i < StartUp.dt.Rows.Count; i++)
                                if (StartUp.dt.Rows[i]["tk"].ToString().Trim() == tk_vt &&
                                    StartUp.dt.Rows[i]["ma_dvcs"].ToString().Trim() == ma_dvcs &&
                                    StartUp.dt.Rows[i]["ma_hdm"].ToString().Trim() == ma_hdm &&
                                    StartUp.dt.Rows[i]["ma_kh"].ToString().Trim() == ma_kh)
                                {
                                    StartUp.dt.Rows.RemoveAt(i);
                                    i = StartUp.dt.Rows.Count;
                                }
                        }
                        StartUp.currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(130, DalnoLio.StartupBase.SysObj, "Không có quyền xóa [" + StartUp.TableName + "]", DalnoLio.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);

                        StartUp.currActionTask = ActionTask.None;
                    }
                }
            }



        }
        // Lay ma tu browse
        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            // With no record or no bound data item, the key is an empty string.
            if (r == null || r.DataItem == null)
                return "";

            // Reads each column named in SqlTableKey from the row's DataRowView, trims it and
            // appends a semicolon. DBNull columns are skipped entirely, so with tk null the result
            // for "tk;ma_hdm" is only the ma_hdm value. The final semicolon is cut once the string
            // is longer than two characters: "131;HD01;" becomes "131;HD01".
            string[] keyString = SqlTableKey.Split(';');
            string ret = string.Empty;
            for (int i = 0; i < keyString.Length; ++i)
            {
                string name = keyString[i];
                if ((r.DataItem as DataRowView)[keyString[i]] != System.DBNull.Value)
                {
                    ret += (r.DataItem as DataRowView)[keyString[i]].ToString().Trim() + ";";
                }
            }
            if (ret.Length > 2)
                ret = ret.Substring(0, ret.Length - 1);

            return ret;
        }
        /// <summary>
        /// Pairs each key with the value at the same position to build an equality filter, doubling
        /// single quotes in values; the value list needs at least as many parts as the key list.
        /// For keys "tk;ma_hdm" and values "131;O'K" the loop gives " tk = '131' and ma_hdm =
        /// 'O''K' and", and cutting the last three characters leaves " tk = '131' and ma_hdm =
        /// 'O''K' " with a trailing space. A result of three characters or fewer returns empty.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] tKey = _listSqlKey.Split(';');
            string[] tKeyValue = _listSQlKeyValue.Split(';');

            string strUpdate = "";
            for (int i = 0; i < tKey.Length; i++)
            {
                strUpdate = strUpdate + " " + tKey[i] + " = '" + tKeyValue[i].Replace("'", "''")
                    + "' and";
            }

            if (strUpdate.Length > 3)
            {
                strUpdate = strUpdate.Substring(0, strUpdate.Length - 3);
                return strUpdate;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Opens the maintenance form from outside the browse: sets the task, checks permission,
        /// swaps in the given SysObj and reloads dt, then shows NewFrm and resets the task to None
        /// once the modal form returns. Add loads an empty table with the view's columns through
        /// the always-false "where 1=0" filter. Edit loads the rows whose ma_kh equals
        /// Current_Ma_kh and also stores that code as currSqlTableKeyValue. Any exception is logged
        /// and the task reset. A permitted mode other than Add or Edit only sets IsLoadFromLookUp.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            StartUp.currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, StartUp.currActionTask, DalnoLio.StartupBase.Menu_Id))
            {
                StartUp.IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            DalnoLio.StartupBase.SysObj = SysObj;
                            string sqlstring = "select * from " + StartUp.sqlTableView + " where 1=0";   //Do not delete
                            SqlCommand cmd = new SqlCommand(sqlstring);
                            StartUp.dt = SysObj.ExcuteReader(cmd).Tables[0];

                            StartUp.titleWindow = StartupBase.M_LAN.Equals("V") ? "thêm mới " : "add new ";
                            showWindow();
                            StartUp.currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            StartUp.currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            DalnoLio.StartupBase.SysObj = SysObj;
                            StartUp.currSqlTableKeyValue = Current_Ma_kh;
                            string sqlstring = "select * from " + StartUp.sqlTableView + " where ma_kh=@ma_kh";   //Do not delete
                            SqlCommand cmd = new SqlCommand(sqlstring);

                            cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.Char).Value = Current_Ma_kh;

                            StartUp.dt = SysObj.ExcuteReader(cmd).Tables[0];

                            StartUp.titleWindow = StartupBase.M_LAN.Equals("V") ? "sửa thông tin" : "Edit the information";
                            showWindow();
                            StartUp.currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            StartUp.currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                // Refusal messages exist only for Add and Edit, but every mode still ends with the
                // task cleared.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(135, SysObj, "Không có quyền thêm mới [" + StartUp.TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(140, SysObj, "Không có quyền sửa thông tin [" + StartUp.TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                StartUp.currActionTask = ActionTask.None;
            }
        }
        /// <summary>
        /// Deletes the active grid row's data item from the database through ListFunc. On a result
        /// of 1 or more it deletes and accepts that row in dt and rebinds the grid; a result below
        /// 1 leaves everything unchanged.
        /// </summary>
        void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            Record r = oBrowse.ActiveRecord;
            if (r != null)
            {
                int index = r.Index;
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int lastVisibleIndex = r.VisibleIndex;
                int retid = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                if (retid < 1)
                    return;
                dt.Rows[dataItemIndex].Delete();
                dt.AcceptChanges();
                oBrowse.DataGrid.DataSource = dt.DefaultView;

                // Reselection waits at Background priority so the grid can rebuild its records
                // first. If the filtered record count still exceeds the old visible index, the
                // record just before it becomes active: deleting the record at visible index 5 of
                // 12 leaves 11, so index 4 is chosen. Otherwise the last record is chosen. A
                // second deferred pass falls back to the last record if the chosen one has
                // VisibleIndex -1.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > lastVisibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(lastVisibleIndex - 1);
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            (Action)(() =>
                            {
                                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            }));
                    }));
            }
        }

        /// <summary>
        /// Checks permission for the current task, then opens NewFrm modally with a title and edit
        /// mode chosen by task: editing is turned off for View and on for Edit and both add tasks.
        /// window_Closed is attached before ShowDialog so the task resets when the form closes. On
        /// refusal the message quotes titleWindow and the task resets at once. Focus returns to the
        /// browse only once oBrowse has been created.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(DalnoLio.StartupBase.SysObj, StartUp.currActionTask, DalnoLio.StartupBase.Menu_Id))
            {
                NewFrm maintananceForm = new NewFrm();

                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        maintananceForm.Title = StartupBase.M_LAN.Equals("V") ? "Xem so du ban dau cua cac don hang" : "View the balance of the contract";
                        maintananceForm.EnableEditMode(false);
                        maintananceForm._confirmGridview.ButtonType = 1; // was CtrlButtonType.Close
                        break;
                    case ActionTask.Edit:
                        maintananceForm.Title = StartupBase.M_LAN.Equals("V") ? "Sua so du ban dau cua cac don hang" : "Edit the balance of the contract";
                        maintananceForm.EnableEditMode(true);
                        break;
                    case ActionTask.AddNew: // was View_Report (an add path: nothing here sets it)
                        maintananceForm.Title = StartupBase.M_LAN.Equals("V") ? "Them so du ban dau cua cac don hang" : "Add the balance of the contract";
                        maintananceForm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        maintananceForm.Title = StartupBase.M_LAN.Equals("V") ? "Them so du ban dau cua cac don hang" : "Add the balance of the contract";
                        maintananceForm.EnableEditMode(true);
                        break;
                }

                maintananceForm.Closed += new EventHandler(window_Closed);
                maintananceForm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(145, DalnoLio.StartupBase.SysObj, "Không có quyền [" + StartUp.titleWindow.ToLower() + "]", DalnoLio.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());

                StartUp.currActionTask = ActionTask.None;
            }
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// Clears the busy flag however the maintenance form closes, so the next key press is
        /// accepted.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Returns false and shows a message only when the lock date M_NGAY_KS is strictly later
        /// than M_NGAY_KY1; equal dates pass, so a lock date on the start date itself still allows
        /// changes.
        /// </summary>
        public static bool KiemTraNgayChungTu()
        {
            if (M_NGAY_KS > M_NGAY_KY1)
            {
                DalnoLio.ExMessageBox.Show(150, DalnoLio.StartupBase.SysObj, "Số liệu đã khóa sổ!", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Hàm lấy danh mục Ngoại tệ
        /// </summary>
        /// <returns></returns>
        public static DataTable LoadDanhMucNgoaiTe()
        {

            // Returns the code and name columns of dmnt as a table, read through the shared
            // SysObj.
            string sql = "SELECT ma_nt, ten_nt FROM dmnt";
            SqlCommand cmd = new SqlCommand(sql);

            return DalnoLio.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
        }

        public static void HuyHoaDonDauKy()
        {

        }
    }
}
