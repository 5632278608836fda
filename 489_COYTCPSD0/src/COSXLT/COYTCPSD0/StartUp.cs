/*
 * Lists and maintains cost-factor balance rows keyed by ma_px, ma_sp and ma_ytcp for the year in
 * m_nam. Run reads the menu command row and shows StartFrm. If StartFrm was not closed, Run loads
 * rows through a stored procedure into the static dt, shows them in a FormBrowse1 grid and waits
 * until that grid closes. The key and toolbar handlers store the pending action in currActionTask,
 * the selected key in currSqlTableKeyValue and a title, then showWindow opens NewFrm modally.
 * currActionTask is cleared when that form closes, so only one action runs at a time. The delete
 * and Them_SuaSoDuYTCP use m_nam and m_thang, so they depend on Run having set them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmReport;
using SysLib;
using Window = System.Windows.Window;
using System.Windows.Threading;
using LordeVik;
using System.Diagnostics;

namespace COSXLT.COYTCPSD0
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Year and month shared by the load, delete and save calls; Run sets the year from the
        /// M_NGAY_CT1 system date and the month to 0.
        /// </summary>
        public static int m_nam = 0, m_thang = 0;
        private String strBrowse = "";
        public static string sqlTableName = "[cosxlt-cdspytcp]";
        public static string sqlTableView = "[cosxlt-cdspytcp]";
        /// <summary>
        /// Semicolon-separated key column names; GetCurrKeyValueToString splits them to build
        /// currSqlTableKeyValue.
        /// </summary>
        public static string SqlTableKey = "ma_px;ma_sp";
        /// <summary>
        /// Used only in the permission-denied messages.
        /// </summary>
        public static  string TableName = "CDSPDD";
        /// <summary>
        /// Rows shown in the grid: Run fills it, the delete removes rows from it, and
        /// Extend_oBrowse_Command replaces it.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static FormBrowse1 oBrowse;
        /// <summary>
        /// Pending action; the key handlers return early unless it is None, which blocks a second
        /// action while one is open.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key values of the selected row, joined by ';' in SqlTableKey order.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set true only by Extend_oBrowse_Command and not reset in this class.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Menu command row for Menu_Id; it supplies the window titles and the browse layouts.
        /// </summary>
        private static DataRow CommandInfo;

        public static string filterParameter = "";

        public override void Run()
        {
            Namespace = "COSXLT.COYTCPSD0";
            // This must run before the title and browse setup, which read the columns bar, bar2,
            // VBrowse1 and EBrowse1 from this row.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            // The cast expects M_NGAY_CT1 to hold a DateTime; only its year is kept.
            m_nam = ((DateTime)SysObj.GetSysVar("M_NGAY_CT1")).Year;
            m_thang = 0;

            StartFrm frmStart = new StartFrm();

            frmStart.Title = SysFunc.Cat_Dau(((M_LAN.Equals("V")) ? CommandInfo["bar"] : CommandInfo["bar2"]).ToString());

            frmStart.ShowDialog();

            // When isClose is true, nothing is loaded and no grid is shown.
            if (frmStart.isClose == true) return;

            // The stored procedure gets the year and month as decimals, and its first result table
            // becomes dt.
            SqlCommand sql = new SqlCommand("COSXLT-COYTCPSD0");
            sql.CommandType = CommandType.StoredProcedure;
            sql.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_nam;
            sql.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_thang;
            
            dt = StartupBase.SysObj.ExcuteReader(sql).Tables[0];
            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
          
            // The layout is VBrowse1 unless the language is E.
            if (StartupBase.M_LAN == "E") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            
            // The browse receives dt.DefaultView, a live view, so rows later removed from dt also
            // leave the view.
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(
                ((M_LAN.Equals("V")) ? CommandInfo["bar"] : CommandInfo["bar2"]).ToString());

            // F2 views; F3 and the Edit button edit; F4 and the New button add; F8 and the Delete
            // button delete; Esc closes.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
          
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
    
            //Sắp xếp lạ thông tin dựa vào ma_px, ma_sp
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_px", System.ComponentModel.ListSortDirection.Ascending, false));
            // Both the grid's field layout and the underlying view are sorted, so the displayed
            // order and the view order agree on ma_px, then ma_sp.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_sp", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.ObrowseView.Sort = "ma_px,ma_sp";

            oBrowse.frmBrw.LanguageID = "COSXLT.COYTCPSD0_2";
        
            // Modal: Run stays here until Esc or the user closes the browse.
            oBrowse.ShowDialog();

            // Shut down only when running as its own process; when hosted by ZalnoVel, closing
            // the list must leave the host running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                App.Current.Shutdown();
        }

        /// <summary>
        /// Opens the active row read-only; it does nothing when no data row is active or another
        /// action is pending.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord as DataRecord;
            if(r != null) {
                if (currActionTask != ActionTask.None) return;

                currActionTask = ActionTask.View;
                // With ma_px 'PX1' and ma_sp 'SP2', this yields 'PX1;SP2'.
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

                titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem số dư yếu tố chi phí" : "View cost factor balance";

                showWindow();
            }
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            ((Window)oBrowse.frmBrw).Close();
        }

        /// <summary>
        /// Routes the toolbar Edit button into the F3 path; F3 never reads the null sender and
        /// args.
        /// </summary>
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Takes the same path as F2, but NewFrm opens editable.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord as DataRecord;
            if (r != null) {
                if (currActionTask != ActionTask.None) return;

                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

                titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa số dư yếu tố chi phí" : "Edit cost factor balance";

                showWindow();
            }
        }

        /// <summary>
        /// Routes the toolbar New button into the F4 path.
        /// </summary>
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Adding needs no active row, so it checks only the pending action and leaves
        /// currSqlTableKeyValue as it was.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            
            currActionTask = ActionTask.Add;
            titleWindow =StartupBase.M_LAN.Equals("V") ?  "Thêm số dư yếu tố chi phí" : "Add cost factor balance";
            showWindow();
        }
        
        /// <summary>
        /// Routes the toolbar Delete button into the F8 path.
        /// </summary>
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Deletes the active row after a confirmation and a permission check, first from the
        /// database and then from dt.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r == null) {
                return;
            }

            // Records other than plain data rows, such as group rows, are ignored.
            if (r.RecordType != RecordType.DataRecord) {
                return;
            }

            // The question defaults to No, so only an explicit Yes continues.
            if (ExMessageBox.Show(3320, SysObj, "Có chắc chắn xóa không ?",
                SysObj.GetSysVar("M_FAST_VER").ToString(),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) {
                return;
            }

            if (currActionTask != ActionTask.None) return;

            currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
            currActionTask = ActionTask.Delete;
           
            // Permission is checked for Delete after the key is recorded; a denial shows a message
            // and clears the pending action.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {

                String ma_px = ((r.Cells["ma_px"].Value).ToString()).Trim();
                String ma_sp = ((r.Cells["ma_sp"].Value).ToString()).Trim();
                String ma_ytcp = ((r.Cells["ma_ytcp"].Value).ToString()).Trim();
                // Rows are matched on year, month and all three codes, so only that ma_ytcp of the
                // ma_px/ma_sp pair is removed, not every cost factor of the pair.
                String where = "nam = @nam ";
                where += "AND thang = @thang ";
                where += "AND ma_px = @ma_px ";
                where += "AND ma_sp = @ma_sp ";
                where += "AND ma_ytcp = @ma_ytcp ";

                string sqlDelete = "DELETE FROM [cosxlt-cdspytcp] WHERE " + where;
                SqlCommand commandDelete = new SqlCommand(sqlDelete);
                commandDelete.CommandType = CommandType.Text;
                commandDelete.Parameters.Add("@nam", SqlDbType.Int).Value = m_nam;
                commandDelete.Parameters.Add("@thang", SqlDbType.Int).Value = m_thang;
                commandDelete.Parameters.Add("@ma_px", SqlDbType.VarChar).Value = ma_px;
                commandDelete.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                commandDelete.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;

                // Local rows are removed only when the database reports at least one deleted row;
                // both sides are trimmed, as the codes were when they were read.
                if (SysObj.ExcuteNonQuery(commandDelete) > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i]["ma_px"].ToString().Trim() == ma_px &&
                            dt.Rows[i]["ma_sp"].ToString().Trim() == ma_sp &&
                            dt.Rows[i]["ma_ytcp"].ToString().Trim() == ma_ytcp)
                        {
                            dt.Rows.RemoveAt(i);
                        }
                    }
                }
                currActionTask = ActionTask.None;
                
            } else
            {
                ExMessageBox.Show(3325, SysObj, "Không có quyền xóa [" + TableName +  "]", SysObj.GetSysVar("M_FAST_VER").ToString(),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                currActionTask = ActionTask.None;
            }
        }

        #region Dùng cho việc nhảy đến cửa sổ sửa

        /// <summary>
        /// Returns an empty string for a null record or one without a data item. Null key columns
        /// are skipped, so the result can hold fewer values than SqlTableKey has names.
        /// </summary>
        public static string GetCurrKeyValueToString(
           DataRecord r,
           string SqlTableKey)
        {
            if (r == null) return string.Empty;

            if (r != null && r.DataItem == null) return string.Empty;

            string[] listSqlKey = SqlTableKey.Split(';');
            string listSqlKeyValue = string.Empty;

            for (int i = 0; i < listSqlKey.Length; i++) {
                // The data item is read as a DataRowView and indexed by column name.
                if ((r.DataItem as DataRowView)[listSqlKey[i]] == DBNull.Value) {
                    continue;
                }
                listSqlKeyValue += (r.DataItem as DataRowView)[listSqlKey[i]].ToString().Trim() + ";";
            }

            // Drops the trailing ';', so 'PX1;SP2;' becomes 'PX1;SP2'; a result of two characters
            // or fewer, such as 'A;', keeps it.
            if(listSqlKeyValue.Length > 2) {           
                listSqlKeyValue = listSqlKeyValue.Substring(0, listSqlKeyValue.Length - 1);
            }
            return listSqlKeyValue;
        }

        /// <summary>
        /// Pairs key names with values by position into an equality filter: keys 'ma_px;ma_sp' and
        /// values 'PX1;SP2' give " ma_px = 'PX1' and ma_sp = 'SP2' ".
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] lstKey = _listSqlKey.Split(';');
            string[] lstKeyValue=_listSQlKeyValue.Split(';');
            string sqlKey = "";
            // Each key needs a value at the same index; fewer values throw
            // IndexOutOfRangeException.
            for (int i = 0; i < lstKey.Length; i++)
            {
                sqlKey=sqlKey+" "+lstKey[i]+" = '"+lstKeyValue[i]+"' and";
            }
            if (sqlKey.Length > 3)
            {
                // Cutting three characters removes the final 'and' and leaves a trailing space.
                sqlKey = sqlKey.Substring(0, sqlKey.Length - 3);
                return sqlKey;
            }
            return string.Empty;
        }
        #endregion

        #region Cửa sổ thêm sửa xóa
        /// <summary>
        /// Opens the add or edit form on a SysObject from the caller, without the browse; it
        /// replaces the shared SysObj and dt before showWindow runs.
        /// </summary>
        public void Extend_oBrowse_Command(
            SysObject SysObj,
            ActionTask Mode,
            string Current_Ma_kh)
        {
            currActionTask = Mode;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id)) {
                IsLoadFromLookUp = true;

                switch (Mode) {
                    case ActionTask.Add: {
                            try {
                                StartupBase.SysObj = SysObj;

                                // The false condition returns only the column layout, so dt starts
                                // with no rows.
                                dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];

                                titleWindow = StartupBase.M_LAN.Equals("V") ?
                                    "thêm mới " : "Add";

                                showWindow();

                                // This runs only after the modal form returns, clearing the action
                                // for later calls.
                                currActionTask = ActionTask.None;
                            } catch (Exception ex) {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;
                    case ActionTask.Edit: {
                            try {
                                StartupBase.SysObj = SysObj;

                                // Current_Ma_kh serves both as the stored key string and as the
                                // query filter.
                                currSqlTableKeyValue = Current_Ma_kh;

                                SqlCommand sql = new SqlCommand(
                                     "select * from " + sqlTableView + " where ma_kh=@ma_kh");

                                sql.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                                
                                dt = SysObj.ExcuteReader(sql).Tables[0];
                                
                                titleWindow = StartupBase.M_LAN.Equals("V") ?
                                    "sửa thông tin" : "Edit";

                                showWindow();

                                currActionTask = ActionTask.None;
                            } catch (Exception ex) {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;
                }
            } else {
                // A denial message exists only for Add and Edit; the action is cleared in every
                // case.
                switch (currActionTask) {
                    case ActionTask.Add:
                        ExMessageBox.Show(3330, SysObj, "Không có quyền thêm mới [" + TableName + "]",
                            SysObj.GetOption("M_FAST_VER").ToString());
                        break;

                    case ActionTask.Edit:
                        ExMessageBox.Show(3335, SysObj, "Không có quyền sửa thông tin [" + TableName + "]",
                            SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }

                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active row's record through ListFunc, removes it from dt, rebinds the grid,
        /// then reselects a nearby record.
        /// </summary>
        private void deleteRowByKey(
            string tableName,
            string strKey,
            String key,
            DataTable dt,
            SysObject SysObj)
        {
            if (oBrowse.ActiveRecord == null) {
                return;
            }

            // Both indexes are read before the delete and the rebind change the grid's records.
            var dtIndex = oBrowse.ActiveRecord.DataItemIndex;
            var visibleIndex = oBrowse.ActiveRecord.VisibleIndex;

            int result = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dtIndex], SysObj);
            // A result below 1 leaves dt and the grid untouched.
            if (result < 1) {
                return;
            }

            // Delete followed by AcceptChanges removes the row from dt outright instead of leaving
            // it marked Deleted.
            dt.Rows[dtIndex].Delete();
            dt.AcceptChanges();

            oBrowse.DataGrid.DataSource = dt.DefaultView;

            // Background priority defers the reselection until the dispatcher has handled the
            // rebinding work.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
                () => {
                    // For example, when the deleted row was at visible position 5 and eight
                    // filtered records remain, element 4 is selected; with five or fewer left, the
                    // last record is selected.
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex) {
                        oBrowse.frmBrw.oBrowse.ActiveRecord =
                                oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                    } else {
                        oBrowse.frmBrw.oBrowse.ActiveRecord =
                            oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    }

                    // Khi xóa có nhiều truonwg hợp K tìm được bản ghi trong
                    // DataRecords => ta hiển thị bản ghi cuối cùng của nó.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
                        () => {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null
                                && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1) {
                                oBrowse.frmBrw.oBrowse.ActiveRecord =
                                        oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            }
                        }
                    ));
                }
            ));
        }

        /// <summary>
        /// Opens NewFrm modally for the pending action. The form is read-only only for View; other
        /// actions not listed keep the form's default mode. The Closed handler clears
        /// currActionTask.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id)) {
                NewFrm frmNew = new NewFrm();

                frmNew.Title = SysFunc.Cat_Dau(titleWindow);

                switch (currActionTask) {
                    case ActionTask.View:
                        frmNew.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        frmNew.EnableEditMode(true);
                        break;

                    case ActionTask.Copy:
                        frmNew.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        frmNew.EnableEditMode(true);
                        break;
                }
                frmNew.Closed += new EventHandler(window_Closed);
                frmNew.ShowDialog();
            } else {
                ExMessageBox.Show(3340, SysObj,
                   "Không có quyền [" + titleWindow.ToLower() + "]",
                    SysObj.GetSysVar("M_FAST_VER").ToString());

                // A denied action is cleared here because no form will close to clear it.
                currActionTask = ActionTask.None;
            }
            // oBrowse is null when Extend_oBrowse_Command runs before Run has created the browse.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// Runs when NewFrm closes, freeing the key handlers for the next action.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        #endregion

        #region Các query không tường minh
        /// <summary>
        /// Hàm này Query "mã ngoại tệ" -> Trả về bảng ngoại tệ.
        /// </summary>
        public static DataTable LoadDanhMucNgoaiTe()
        {
            // Returns the code and both name columns of every dmnt row, from the first result
            // table.
            string strSQL = "SELECT ma_nt, ten_nt, ten_nt2 FROM dmnt";
            return SysObj.ExcuteReader(new SqlCommand(strSQL)).Tables[0];
        }

        /// <summary>
        /// ma_px, ma_sp and ma_ytcp must match exactly.
        /// </summary>
        public static bool CheckDuplicateRows(
            string nam, string thang, string maPX, string maSP, string maYTCP)
        {
            string query = "SELECT COUNT(*) ";
            query += "FROM [cosxlt-cdspytcp] ";
            query += "WHERE nam = @nam AND thang = @thang AND ma_px = @ma_px AND ma_sp = @ma_sp AND ma_ytcp = @ma_ytcp";

            SqlCommand command = new SqlCommand(query);
            command.CommandType = CommandType.Text;
            // Year and month arrive as strings; a null one becomes DBNull, while null codes become
            // empty strings.
            command.Parameters.Add("@nam", SqlDbType.VarChar).Value = (object)nam ?? DBNull.Value;
            command.Parameters.Add("@thang", SqlDbType.VarChar).Value = (object)thang ?? DBNull.Value;
            command.Parameters.Add("@ma_px", SqlDbType.VarChar).Value = maPX ?? string.Empty;
            command.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP ?? string.Empty;
            command.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = maYTCP ?? string.Empty;

            try
            {
                // COUNT(*) returns an int, so the cast holds; any count above zero means a
                // matching row exists.
                int result = (int)SysObj.ExcuteScalar(command);
                return (result > 0);
            }
            catch (SqlException sqlexc)
            {
                // Only SqlException is wrapped, into a plain Exception whose message holds the
                // full exception text; other exceptions pass through unchanged.
                throw new Exception("SQLERROR: " + sqlexc);
            }
        }

        // Kiểm tra xem yếu tố chi phí nào là dở dang cuối kỳ (ddck_ck trong bảng [cosxlt-dmytcp] - 
        //field này save giá trị 0/1, 1 la` dở dang cuối kỳ
        public static bool KiemTraMaYTCP(string maYTCP)
        {
            // The code is matched exactly, so the scalar read returns the flag of that cost factor.
            string query = "SELECT ddck_ck FROM [cosxlt-dmytcp] WHERE ma_ytcp = @ma_ytcp";
            SqlCommand command = new SqlCommand(query);
            command.CommandType = CommandType.Text;
            command.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = maYTCP ?? string.Empty;

            try
            {
                object result = SysObj.ExcuteScalar(command);
                // No matching row gives null and false; only a value whose text parses to 1 gives
                // true.
                if (result != null && int.Parse(result.ToString()) == 1)
                {
                    return true;
                }
                return false;
            }
            catch (Exception sqlexc)
            {
                // Every exception is caught and rethrown wrapped, including a failed int.Parse.
                throw new Exception("SQLERROR: " + sqlexc);
            }
        }

        /// <summary>
        /// Saves one balance through the stored procedure COSXLT-COYTCPSD0_F3 for the current m_nam
        /// and m_thang. moiSua and stt are passed through unchanged, and the count that
        /// ExcuteNonQuery reports is returned.
        /// </summary>
        public static int Them_SuaSoDuYTCP(string maPX, string maSP, string maYTCP,
            decimal tienDD, decimal tienDDNT, string moiSua, string stt)
        {
            SqlCommand sqlCmd = new SqlCommand("COSXLT-COYTCPSD0_F3");

            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@nam", SqlDbType.Int).Value = m_nam;
            sqlCmd.Parameters.Add("@thang", SqlDbType.Int).Value = m_thang;
            sqlCmd.Parameters.Add("@ma_px", SqlDbType.VarChar).Value = maPX;
            sqlCmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP;
            sqlCmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = maYTCP;
            sqlCmd.Parameters.Add("@tien_dd", SqlDbType.Decimal).Value = tienDD;
            sqlCmd.Parameters.Add("@tien_dd_nt", SqlDbType.Decimal).Value = tienDDNT;
            sqlCmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = moiSua;
            sqlCmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = stt;

            try
            {
                int result = SysObj.ExcuteNonQuery(sqlCmd);
                return result;
            }
            catch (Exception sqlexc)
            {
                // Any failure is rethrown as an Exception whose message starts with SQLERROR.
                throw new Exception("SQLERROR: " + sqlexc);
            }
        }
        #endregion
    }
}
