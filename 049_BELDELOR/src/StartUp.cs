/*
 * Browses and maintains rows of the lkvv table, keyed by ma_dvcs, tk and ma_vv. Run loads options,
 * dates and the user from SysObj, asks StartFrm for ma_dvcs and tk, fills the static table dt
 * through the menu's stored procedure and shows it in a modal FormBrowse1. The view, edit, add and
 * delete handlers share the static currActionTask as a guard: each returns unless it is None, and
 * it goes back to None when an action ends or NewFrm closes. The edit, add and delete handlers
 * first refuse work when M_NGAY_KY1 is on or before the lock date M_NGAY_KS.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;
using System.Windows.Threading;
using SmDefine;
using LorlaNor.SM.FormBrowse1;
using SysLib;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;

namespace BELDELOR
{
    class StartUp : JalroTra.StartupBase
    {
        #region Init
        public static string sqlTableName = "lkvv";
        public static string sqlTableView = "lkvv";
        /// <summary>
        /// Key columns in order, separated by ';'. GetCurrKeyValueToString follows this order, so a
        /// row's key string reads ma_dvcs;tk;ma_vv.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;tk;ma_vv";
        public static string TableName = "lkvv";

        /// <summary>
        /// Row table shared by the whole class: Run fills it, the browse is built on its
        /// DefaultView, and the delete handler removes rows from it so they leave the view as well.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// None means no action is open; the handlers refuse to start another one until it is None
        /// again.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key string of the row being viewed, edited or deleted, as built by
        /// GetCurrKeyValueToString.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static string M_User_name = string.Empty;
        public static string M_MA_NT0 = "";
        public static string M_ROUND = "";
        public static string M_ROUND_NT = "";
        public static string M_MA_DVCS = "";
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        /// <summary>
        /// Run reads M_NGAY_KY1 and the lock date M_NGAY_KS from system variables;
        /// KiemTraNgayChungTu compares the two.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        /// <summary>
        /// Menu row loaded at the start of Run. Its columns bar, bar2, store_proc, VBrowse1 and
        /// EBrowse1 give the titles, the procedure name and the browse layouts.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// tài khoản
        /// </summary>
        public static string m_tk = "";
        #endregion

        #region Run
        private string strBrowse = "";
        public override void Run()
        {
            Namespace = "BELDELOR";

            #region Initialize Data
            #region GetInfo
            // Must come first: every later read of titles, the procedure and the layouts goes
            // through this row, found by the Menu_Id set at startup.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            #endregion

            //Lấy Ngoại tệ
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();

            //Lấy DVCS
            if (SysObj.DmdvcsInfo.Rows.Count > 0)
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();

            //Lấy độ làm tròn
            M_ROUND = SysObj.GetSysVar("M_ROUND").ToString();
            M_ROUND_NT = SysObj.GetSysVar("M_ROUND_NT").ToString();

            //Lấy ngày khóa sổ
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // Direct casts: both system variables must hold DateTime values, or the cast throws
            // and the exception reaches the handler in App before any form is shown.
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

            //Lấy UserId
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_User_name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            #endregion

            #region
            //Hiển thị Form lọc, chọn Đvcs và Ngày Ky1
            StartFrm startFrm = new StartFrm();

            // Titles use the menu's first caption; any M_LAN other than "V" switches to bar2.
            startFrm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V")
                startFrm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            // Modal. On OK, StartFrm has written M_MA_DVCS and m_tk back here. On cancel or close,
            // isClose is true and Run ends without querying.
            startFrm.ShowDialog();

            //Kiểm tra thông tin tham số Form lọc.
            if (startFrm.isClose)
                return;
            #endregion

            //Lay thong tin pro get data browse
            string _exec_str = LorlaNor.SysFunc.Cat_Dau(CommandInfo["store_proc"].ToString());
            // The procedure named by the menu row receives ma_dvcs, tk and M_NGAY_KY1; its first
            // result table becomes dt.
            SqlCommand _command = new SqlCommand(_exec_str);
            _command.CommandType = CommandType.StoredProcedure;
            #region Select Store
            /*/-----------Phục vụ Store-----------*/
            _command.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = M_MA_DVCS;
            _command.Parameters.Add("@tk", SqlDbType.VarChar).Value = m_tk;
            _command.Parameters.Add("@ngay_ky1", SqlDbType.SmallDateTime).Value = M_NGAY_KY1;
            /*-----------------------------------*/
            #endregion

            dt = SysObj.ExcuteReader(_command).Tables[0];

            // Column layout for FormBrowse1, chosen by language like the titles.
            if (M_LAN == "V")
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            #region Select oBrowse
            // Built on dt.DefaultView, so rows later removed from dt also leave the view the grid
            // shows.
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

            //Command Event
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            // Keys and toolbar buttons lead to the same actions: F2 view, F3 or Cm_Sua edit, F4 or
            // Cm_Moi add, F8 or Cm_Xoa delete. Esc closes the browse window.
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            // Rows sort by tk, then ma_vv, both ascending, in the grid and, below, in the view.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription("tk", ListSortDirection.Ascending, false));
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription("ma_vv", ListSortDirection.Ascending, false));

     
            oBrowse.ObrowseView.Sort = "tk,ma_vv";

            if (M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            oBrowse.frmBrw.LanguageID = "COVVLK0Browse";
            #endregion

            // All editing happens inside this modal call, through the handlers wired above.
            oBrowse.ShowDialog();

            // The browse is modal, so this line runs only after it closes. The application shuts
            // down unless it is hosted by ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
        }

        /// <summary>
        /// View needs an active record but no lock-date check, so rows at or before M_NGAY_KS can
        /// still be opened, with edit mode off.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord _record = oBrowse.ActiveRecord;
            if (_record != null)
            {
                // With another action still open the key press is ignored; the view window's
                // Closed handler resets the guard.
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = LorlaNor.SysFunc.Cat_Dau("Xem số phát sinh lũy kế");
                showWindow();
            }
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        /// <summary>
        /// Toolbar buttons pass nulls for sender and event data; the key handlers do not use
        /// either.
        /// </summary>
        private void v_Sua()
        {
            oBrowse_F3(null,null);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            // The lock-date check runs first, so at or before M_NGAY_KS nothing else happens, even
            // without an active record.
            if (!KiemTraNgayChungTu()) return;
            DataRecord _record = oBrowse.ActiveRecord;
            if (_record != null)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = LorlaNor.SysFunc.Cat_Dau("Sửa số phát sinh lũy kế");
                showWindow();
            }
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Adding needs no active record, so only the lock date and the guard are checked before
        /// the window opens.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (!KiemTraNgayChungTu()) return;
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = LorlaNor.SysFunc.Cat_Dau("Thêm số phát sinh lũy kế");
            showWindow();
            
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Only records of type DataRecord can be deleted, so other record types such as group-by
        /// rows are ignored, and only after a Yes; the message box defaults to No.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (!KiemTraNgayChungTu()) return;
            DataRecord _record = oBrowse.ActiveRecord;

            if (_record != null && _record.RecordType == RecordType.DataRecord)
                if (JalroTra.ExMessageBox.Show(3880, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The guard is checked after the confirmation; with another action open,
                    // nothing is deleted.
                    if (currActionTask != ActionTask.None) return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(_record, SqlTableKey);
                    currActionTask = ActionTask.Delete;
                    // Permission is checked here rather than in showWindow, since deleting opens
                    // no form.
                    if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Cell values are trimmed because the SQL below and the table search both
                        // compare trimmed text.
                        string _tk = _record.Cells["tk"].Value.ToString().Trim();
                        string _ma_vv = _record.Cells["ma_vv"].Value.ToString().Trim();
                        string _ma_dvcs = _record.Cells["ma_dvcs"].Value.ToString().Trim();

                        // The values must match the SQL expression below. That expression compares
                        // the four-digit year and the trimmed unit, account and project one by one.
                        string _keys = LorlaNor.NgayTC.GetYearOfDate(M_NGAY_KY1).ToString();

                        // Only the row for the year of M_NGAY_KY1 is deleted; rows with the same
                        // ma_dvcs, tk and ma_vv in other years stay.
                        string _exer = "DELETE FROM lkvv WHERE RTrim(str(nam,4)) = @keys AND RTrim(ma_dvcs) = @ma_dvcs AND RTrim(tk) = @tk AND RTrim(ma_vv) = @ma_vv";

                        SqlCommand _excm = new SqlCommand(_exer);
                        _excm.Parameters.Add("@keys", SqlDbType.VarChar).Value = _keys;
                        _excm.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
                        _excm.Parameters.Add("@tk", SqlDbType.VarChar).Value = _tk;
                        _excm.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = _ma_vv;

                        // dt changes only when the database reports at least one deleted row, so
                        // when none was deleted the grid stays as it was.
                        if (SysObj.ExcuteNonQuery(_excm) > 0)
                        {
                            // Removes the first matching row from dt. Setting i to Count ends the
                            // loop at once, so only one row goes even if several match.
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (dt.Rows[i]["tk"].ToString().Trim() == _tk && dt.Rows[i]["ma_dvcs"].ToString().Trim() == _ma_dvcs && dt.Rows[i]["ma_vv"].ToString().Trim() == _ma_vv)
                                {
                                    dt.Rows.RemoveAt(i);
                                    i = dt.Rows.Count;
                                }
                            }
                        }
                        
                        // Reset in both permission branches so the next action is not blocked.
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        JalroTra.ExMessageBox.Show(3885, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
        }

        #region Index
        /// <summary>
        /// Joins the row's values for each key column, in order, each trimmed and followed by ';',
        /// skipping columns that hold DBNull. E.g. keys "ma_dvcs;tk;ma_vv" with "01 ", "1111" and
        /// "VV1" give "01;1111;VV1". Returns empty when there is no record or data item; the data
        /// item is read as a DataRowView.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] _sqlkeys = SqlTableKey.Split(';');
                string sqlkeyvalue = string.Empty;
                for (int i = 0; i < _sqlkeys.Length; i++)
                {
                    string k = _sqlkeys[i];
                    if ((r.DataItem as DataRowView)[_sqlkeys[i]] != DBNull.Value)
                        sqlkeyvalue += (r.DataItem as DataRowView)[_sqlkeys[i]].ToString().Trim() + ";";
                }
                // Drops the ';' after the last value when the string is longer than two
                // characters.
                if (sqlkeyvalue.Length > 2)
                    sqlkeyvalue = sqlkeyvalue.Substring(0, sqlkeyvalue.Length - 1);
                return sqlkeyvalue;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Builds an equality filter from key and value lists split on ';', paired by position,
        /// with single quotes in values doubled. E.g. "ma_dvcs;tk" with "01;O'B" gives " ma_dvcs =
        /// '01' and tk = 'O''B' " once the last "and" is cut. The value list needs at least as many
        /// parts as the key list.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            
            
                //Tạo filter
            string _listkey = _listSqlKey;
            string[] _filterKey = _listkey.Split(new char[]{';'});
            string _listkeyvalue = _listSQlKeyValue;
            string[] _filterKeyValue = _listkeyvalue.Split(new char[] { ';' });
            string _sqlfilter = "";
            for (int i = 0; i < _filterKey.Length; i++)
            {
                _sqlfilter= _sqlfilter + " " + _filterKey[i] + " = '" + _filterKeyValue[i].Replace("'", "''") + "' and";
            }
            // Each pair adds well over three characters, so this cuts only the final "and" and
            // leaves the space before it.
            if (_sqlfilter.Length > 3)
            {
                _sqlfilter = _sqlfilter.Substring(0, _sqlfilter.Length - 3);
                return _sqlfilter;
            }
            else return string.Empty;
            
        }
        #endregion

        /// <summary>
        /// Lets another caller open the add or edit window with its own SysObj, which replaces the
        /// shared one. Permission is checked for the given mode. On refusal, add and edit show a
        /// message and the mode is reset.
        /// </summary>
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;

                            // where 1=0 returns no rows but all columns, so dt becomes an empty
                            // table shaped like sqlTableView for the new record.
                            string sql_rp = "select * from " + sqlTableView + " where 1=0";

                            SqlCommand cmd_rp = new SqlCommand(sql_rp);

                            dt = SysObj.ExcuteReader(cmd_rp).Tables[0];

                            titleWindow = "thêm mới ";
                            showWindow();
                            // Reset after showWindow returns, whether or not the window was shown.
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;

                            string sql_rp = "select * from " + sqlTableView + " where ma_kh=@ma_kh";

                            SqlCommand cmd_rp = new SqlCommand(sql_rp);

                            cmd_rp.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;

                            dt = SysObj.ExcuteReader(cmd_rp).Tables[0];


                            titleWindow = "sửa thông tin";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                switch (currActionTask)
                {
                    case (ActionTask.Add):
                        JalroTra.ExMessageBox.Show(3890, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case (ActionTask.Edit):
                        JalroTra.ExMessageBox.Show(3895, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;

                }
                currActionTask = ActionTask.None;
            }
        }
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int _currentIndex = oBrowse.ActiveRecord.Index;
                int _iIndex = oBrowse.ActiveRecord.DataItemIndex;
                int _visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int _iResult = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[_iIndex], SysObj);
                if (_iResult < 1) return;
                dt.Rows[_iIndex].Delete();
                dt.AcceptChanges();
                oBrowse.DataGrid.DataSource = dt.DefaultView;


                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > _visibleIndex)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(_visibleIndex - 1);
                    else
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    }));
                }));
               
            }
        }

        /// <summary>
        /// Opens NewFrm modally for currActionTask after a permission check on this menu. It takes
        /// no arguments: callers set currActionTask, titleWindow and, for view or edit,
        /// currSqlTableKeyValue before calling.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm sF = new NewFrm();
                // View turns edit mode off and the other listed actions turn it on. With M_LAN "V"
                // the caller's Vietnamese title stands; otherwise a fixed English one replaces it.
                switch (currActionTask)
                {
                    case (ActionTask.View):
                        sF.EnableEditMode(false);
                        if (M_LAN != "V") titleWindow = "View";
                        break;
                    case (ActionTask.Edit):
                        sF.EnableEditMode(true);
                        if (M_LAN != "V") titleWindow = "Edit";
                        break;
                    case (ActionTask.Copy):
                        sF.EnableEditMode(true);
                        if (M_LAN != "V") titleWindow = "New";
                        break;
                    case (ActionTask.Add):
                        sF.EnableEditMode(true);
                        if (M_LAN != "V") titleWindow = "New";
                        break;

                }
                sF.Title = titleWindow;
                // Closed resets currActionTask, releasing the guard for the next action.
                sF.Closed += new EventHandler(window_Closed);
                sF.ShowDialog();
            }
            else
            {
                // No window will close on this path, so the guard is reset here instead.
                JalroTra.ExMessageBox.Show(3900, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            // Focus goes back to the browse after either branch, once the modal window is gone.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            #region Resetting the value to the default.

            currActionTask = ActionTask.None;

         #endregion
        }

        /// <summary>
        /// Returns false and shows a message when M_NGAY_KY1 is on or before the lock date
        /// M_NGAY_KS, equal dates included; otherwise returns true.
        /// </summary>
        public static bool KiemTraNgayChungTu()
        {
            if (M_NGAY_KY1 <= M_NGAY_KS)
            {
                JalroTra.ExMessageBox.Show(3905, SysObj, "Số liệu đã khóa sổ!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }
        #endregion
    }
}

namespace COHDMSD0.Converter
{
    /// <summary>
    /// Gives true when neither of two bound numbers is above zero, and false when either one is.
    /// E.g. 0 and 5 give false; 0 and 0, or -1 and 0, give true.
    /// </summary>
    internal class NumericFocusConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Before either binding has a value, returns true instead of parsing.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return true;

            // Parsed from text with the current culture, so text that is not a number throws a
            // FormatException.
            decimal o_clk_mn_nt = decimal.Parse(values[0].ToString());
            decimal o_ck_mn_nt = decimal.Parse(values[1].ToString());
            if (o_clk_mn_nt > 0 || o_ck_mn_nt > 0) return false;
            return true;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; ConvertBack always throws.
            throw new System.NotSupportedException();
        }
        #endregion

    }
}
