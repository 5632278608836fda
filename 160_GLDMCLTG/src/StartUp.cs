/*
 * Runs a browse-and-edit screen over the dmcltg table for one year. Run loads the command info and
 * system variables, shows StartFrm to get the year and copy flag, runs the command's stored
 * procedure and opens a FormBrowse1 grid over the result. Grid keys and toolbar buttons lead to
 * the view, edit, add and delete handlers. These share the static currActionTask as a busy flag:
 * each handler stops early unless it is None, and it returns to None when the detail window
 * closes, permission is refused or a delete ends. GetSTT, SetActionNew and CheckStt work on the
 * same shared dt and oBrowse.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using LordeVik;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SysLib;

namespace GLDMCLTG
{
	class StartUp : StartupBase
	{
        /// <summary>
        /// Shared browse form, set in Run; the static helpers read its grid, so they must not be
        /// called before Run creates it.
        /// </summary>
        public static FormBrowse1 oBrowse;
		/// <summary>
		/// Key columns of the table
		/// </summary>
		public static string SqlTableKey = "stt;ten_bt";

        public static string SqlTableObjectName = "ten_sp";

		/// <summary>
		/// Appears only in the message shown when delete permission is refused.
		/// </summary>
		public static string TableName = "dmcltg";

		/// <summary>
		/// table contain data filled in the grid view
		/// </summary>
		public static DataTable dt = new DataTable();



		/// <summary>
		/// current action task
		/// </summary>
		public static ActionTask currActionTask = ActionTask.None;

		/// <summary>
		/// keyvalue of the selected row
		/// </summary>
		public static string currSqlTableKeyValue = string.Empty;

		public static string titleWindow = string.Empty;

        public static int M_User_Id = 0;

        /// <summary>
        /// Loaded from system variables in Run; StartFrm's Escape handler uses M_NGAY_KY1 to build
        /// a date and year condition.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static string M_DS_TK_CLTG_DAO = "";
        public static string m_loai_yt = "1";
        public static string m_year = "";
        public static string m_month = "0";
        public static string M_SO_CT = "";
        public static string M_MA_DVCS = "";

		/// <summary>
		/// Starts as an always-true condition so StartFrm's Escape handler can append " AND ..."
		/// clauses to it.
		/// </summary>
		public static string preFilter = "1=1 ";

		private static DataRow CommandInfo;

		public static string filterParameter = "";

		private string strBrowse = "";

		/// <summary>
		/// The run.
		/// </summary>
		public override void Run()
		{
			// NAMESPACE của các tham số
			Namespace = "GLDMCLTG";

			// lay ra CommandInfo
			CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_DS_TK_CLTG_DAO = SysObj.GetOption("M_DS_TK_CLTG_DAO").ToString();
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Convert.ToInt16 throws an OverflowException for user ids above 32767. The row index
            // also fails if UserInfo has no rows.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

			// chạy cửa sổ filter đầu tiên
            
            var frmStart = new StartFrm();
			// Title, grid layout and detail titles use the "bar"/"VBrowse1" variants when M_LAN is
			// "V", and "bar2"/"EBrowse1" otherwise.
			frmStart.Title =SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
			if (M_LAN != "V")
				frmStart.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
			frmStart.ShowDialog();
			// Cancel, Escape and closing the window all set isClose, so Run returns without
			// opening the browse. OK only hides the dialog, which ends ShowDialog with isClose
			// still false.
			if (frmStart.isClose)
				return;
			// mở browse
			string sSQL = "EXEC [" + CommandInfo["Store_Proc"].ToString().Trim() + "]";
			// With the year 2024 and copy checked, the statement becomes "EXEC [proc] @nam = @nam,
			// @IsCopy = 1", and @nam is bound to "2024" below.
			if (filterParameter != "")
			    sSQL += filterParameter;

			var browseCommand = new SqlCommand(sSQL);
			if (filterParameter != "")
			    browseCommand.Parameters.AddWithValue("@nam", m_year);

			// The first result table replaces dt and becomes the grid's data through its default
			// view.
			dt = SysObj.ExcuteReader(browseCommand).Tables[0];
			strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
			if (M_LAN != "V")
			    strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            
            // F2 and the Copy button open view, F3 and Sua open edit, F4 and Moi open add, and F8
            // and Xoa delete.
            oBrowse.F2 += oBrowse_F2;
            oBrowse.frmBrw.ToolBar.Cm_Copy += v_Xem;
            oBrowse.F3 += oBrowse_F3;
            oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;
            oBrowse.F8 += oBrowse_F8;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;
            oBrowse.Esc += oBrowse_Esc;
            // Sorts on the same two columns that make up SqlTableKey.
            oBrowse.ObrowseView.Sort = "stt,ten_bt";
            oBrowse.frmBrw.LanguageID = "GLDMCLTGBrowse"; 

            // Blocks until the browse window closes, for example through the Esc handler below.
            oBrowse.ShowDialog();

            // When hosted inside ZalnoVel, the host application must keep running. Only a
            // standalone run shuts down here.
            if (
                !System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals(
                    "ZalnoVel"))
            {
                System.Windows.Application.Current.Shutdown();
            }
		}

        void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the browse window ends the ShowDialog in Run, which then decides whether to
            // shut down.
            oBrowse.frmBrw.Close();
        }

        /// <summary>
        /// thiết lập sự kiện view
        /// </summary>
        void v_Xem()
        {
            oBrowse_F2(null, null);
        }

        /// <summary>
        /// Needs an active record. It stores the record's joined key and opens the detail window
        /// read-only, unless another action is still running.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord dtrec = oBrowse.ActiveRecord;
            if (dtrec != null)
            {
                if (currActionTask != ActionTask.None)
                    return;
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Xem thông tin bút toán CLTG cuối kỳ";
                if (M_LAN != "V")
                    titleWindow = "View";
                showWindow();
            }
        }

        /// <summary>
        /// thiết lập sự kiện edit
        /// </summary>
        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Same as view, except currActionTask is Edit, so the detail window opens editable.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord dtrec = oBrowse.ActiveRecord;
            if (dtrec != null)
            {
                if (currActionTask != ActionTask.None)
                    return; 
                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = "Sửa thông tin bút toán CLTG cuối kỳ";
                if (M_LAN != "V")
                    titleWindow = "Edit";
                showWindow();
            }
        }

        /// <summary>
        /// thiết lập sự kiện new
        /// </summary>
        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Add needs no selected row and stores no key; the detail window starts without a record
        /// to load.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = "Thêm bút toán CLTG cuối kỳ";
            if (M_LAN != "V")
                titleWindow = "New";
            showWindow();
        }

        /// <summary>
        /// thiết lập sự kiện xóa
        /// </summary>
        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Order of steps: the row must be a data record, the user must confirm, no other action
        /// may be running, and delete permission is checked. Only then is GLDMCLTG_F8 called with
        /// the row's stt and the current year.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord dtrec = oBrowse.ActiveRecord;
            if (dtrec != null)
            {
                if (dtrec.RecordType == RecordType.DataRecord)
                {
                    if (
                        ExMessageBox.Show(685, SysObj, "Có chắc chắn xóa không ?", "", MessageBoxButton.YesNo,
                                           MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (currActionTask != ActionTask.None)
                            return;
                        currSqlTableKeyValue = GetCurrKeyValueToString(dtrec, SqlTableKey);
                        currActionTask = ActionTask.Delete;
                        if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                        {
                            string strStt = dtrec.Cells["stt"].Value.ToString().Trim();
                            SqlCommand sqlComm = new SqlCommand("GLDMCLTG_F8");
                            sqlComm.CommandType = CommandType.StoredProcedure;
                            // int.Parse throws a FormatException if the stt cell does not hold an
                            // integer.
                            sqlComm.Parameters.Add("@stt", SqlDbType.VarChar).Value = int.Parse(strStt);
                            sqlComm.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_year;
                            try
                            {
                                string mess = SysObj.ExcuteScalar(sqlComm).ToString();
                                // Any scalar other than "-1" is shown as a month that still has
                                // entries, and the row stays in the grid.
                                if (mess != "-1")
                                {
                                    ExMessageBox.Show(690, SysObj, "Số liệu bút toán tháng [" + mess + "] vẫn tồn tại, không xóa được!", "", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                                    currActionTask = ActionTask.None;
                                    return;
                                }
                                (dtrec.DataItem as DataRowView).Delete();
                                dt.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                // The task is reset before the rethrow so later handlers are not
                                // blocked; the new message holds the whole original exception
                                // text.
                                currActionTask = ActionTask.None;
                                throw new Exception("SQLERROR: " + ex);
                            }
                            currActionTask = ActionTask.None;
                        }
                        else
                        {
                            ExMessageBox.Show(695, SysObj, "Không có quyền xóa [" + TableName + "]", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            currActionTask = ActionTask.None;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// lay ra KeyValue cua mot dong dang chon
        /// </summary>
        /// <param name="r"></param>
        /// <param name="SqlTableKey"></param>
        /// <returns></returns>
        static public string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if ((r != null) && (r.DataItem != null))
            {
                string[] strs = SqlTableKey.Split(';');
                string str = string.Empty;
                for (int i = 0; i < strs.Length; ++i)
                {
                    if ((r.DataItem as DataRowView)[strs[i]] != DBNull.Value)
                        str += (r.DataItem as DataRowView)[strs[i]].ToString().Trim() + ";";
                }
                if (str.Length > 2)
                    str = str.Substring(0, str.Length - 1);
                return str;
            }
            return string.Empty;
        }
        /// <summary>
        /// Hàm tạo SQLfilter theo 2 chuỗi tham số truyền vào
        /// </summary>
        /// <param name="_listSqlKey"></param>
        /// <param name="_listSQlKeyValue"></param>
        /// <returns></returns>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] listSqlKey = _listSqlKey.Split(';');
            string[] listSqlKeyValue = _listSQlKeyValue.Split(';');
            string sqlFilter = "";
            for (int i = 0; i < listSqlKey.Length; i++)
            {
                sqlFilter = sqlFilter + " " + listSqlKey[i] + " = " + "'" + listSqlKeyValue[i] + "' and";
            }
            if (sqlFilter.Length > 3)
            {
                sqlFilter = sqlFilter.Substring(0, sqlFilter.Length - 3);
                return sqlFilter;
            }
            return string.Empty;
        }

        /// <summary>
        /// Thuc thi xoa row trong grid
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="strKey"></param>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        /// <param name="SysObj"></param>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                // lưu lại vị trí của dòng bị xóa
                int record_index = oBrowse.ActiveRecord.Index; // index trong grid
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex; // index trong dataTable
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex; // index hiển thị
                int n = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                if (n >= 1)
                {
                    dt.Rows[dataItemIndex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Runs at background priority so the grid has rebuilt its records before one
                    // is selected. It picks the record just before the old visible position while
                    // enough records remain, otherwise the last one.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(delegate()
                    {
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        // A second background pass replaces a selection that ended up hidden
                        // (VisibleIndex -1) with the last filtered record.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
                }
            }
        }

        /// <summary>
        /// Hiển thị cửa sổ data
        /// </summary>
        private void showWindow()
        {
            // Permission is checked for the current action, so view, edit and add can each be
            // refused on their own. A refusal resets currActionTask here, because window_Closed is
            // never attached.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                var newFrm = new NewFrm();

                newFrm.Title = SysFunc.Cat_Dau(titleWindow);
                // View opens the form read-only; Edit and Add open it editable. Any other task
                // leaves the form's default mode.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        newFrm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        newFrm.EnableEditMode(true);
                        break;
                    // Repair, the older name of Edit, was a second label with the same body as the Edit case above.
                    case ActionTask.Add:
                        newFrm.EnableEditMode(true);
                        break;
                }
                // window_Closed resets currActionTask once the modal form closes, which allows the
                // next action to start.
                newFrm.Closed += window_Closed;
                newFrm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(700, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "");
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// Khi window đóng thì xác nhận thay đổi dữ liệu trên browse
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            // A view makes no changes, so only edit and add results are accepted into dt.
            if (currActionTask != ActionTask.View)
            {
                dt.AcceptChanges();
            }
            currActionTask = ActionTask.None;
        }

        public static int GetSTT()
        {
            // ISNULL turns an empty year into 0, so the first number for a year is 1; a year whose
            // highest stt is 7 gets 8.
            var sqlComm = new SqlCommand("SELECT ISNULL(MAX(stt),'0') FROM dmcltg WHERE nam = @nam");
            sqlComm.Parameters.AddWithValue("@nam", m_year);

            try
            {
                var execute = SysObj.ExcuteScalar(sqlComm);
                // A null scalar also gives 1. Any failure, including a conversion failure, is
                // rethrown with the "SQLERROR: " prefix.
                if (execute == null)
                    return 1;
                var z = Convert.ToInt32(execute);
                return z + 1;
            }
            catch (Exception ex)
            {
                throw new Exception(@"SQLERROR: " + ex);
            }

        }

        /// <summary>
        /// Copies the values of a saved row into dt. The given row must have no more values than dt
        /// has columns, because the ItemArray assignment throws otherwise.
        /// </summary>
        public static void SetActionNew(DataRow row)
        {
            DataRowView r;
            // An empty view gets the row added and accepted directly. Otherwise a new row is
            // created through the view and its values are overwritten.
            if (dt.DefaultView.Count == 0)
            {
                dt.Rows.Add(row.ItemArray);
                dt.AcceptChanges();
                r = dt.DefaultView[0];
            }
            else
            {
                r = dt.DefaultView.AddNew();
                r.Row.ItemArray = row.ItemArray;
            }
            // Selection is deferred to background priority so the grid has created a record for
            // the new item before it is made active.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() => oBrowse.DataGrid.ActiveDataItem = r), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns false and warns if any row in the grid's table already has this stt. While
        /// editing, the active row itself is skipped, so keeping its own number passes.
        /// </summary>
        public static bool CheckStt(decimal stt)
        {
            DataPresenterBase oDataPresenter = oBrowse.frmBrw.oBrowse;
            DataRow ro = null;
            if (oDataPresenter.ActiveRecord != null && (oDataPresenter.ActiveRecord as DataRecord).DataItem != null)
                ro =
                    ((oDataPresenter.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            var data = (oDataPresenter).DataSource as DataView;
            var qqq =
                data.Table.Rows.Cast<DataRow>().Any(
                    x => !(currActionTask == ActionTask.Edit && x == ro) && JalroTra.Sys.Data.ToDec(x["stt"]) == stt);
            if (qqq)
            {
                ExMessageBox.Show(670, SysObj, "Stt đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }
	}
}
