/*
 * Drives the screen for opening unfinished-product quantities. Run reads system variables, asks
 * for the year through StartFrm, executes the menu's stored procedure with year and month, and
 * shows the first result table in a FormBrowse1 grid. Grid keys and toolbar buttons open NewFrm to
 * view, edit or add, or delete a row through a second stored procedure and then remove it from the
 * shared DataTable. The static currActionTask allows one action at a time: handlers return while
 * it is not None, and it is reset when NewFrm closes, when permission is denied, or after a
 * permitted delete. Static helpers run the existence check and the insert/update procedure with
 * the chosen m_year and m_month.
 */
#region

using System;
using System.Data;
using System.Linq;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SysLib;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse1;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using System.Diagnostics;
using SmReport;
using System.Windows;
using System.Windows.Threading;
using System.Data.SqlTypes;
using LorlaNor;

using LordeVik;
#endregion

namespace COSXLT.COTLHT
{
    class StartUp : StartupBase
    {
        #region Defendership of Variables

        //Câu lệnh Sql

        public static string SqlTableKey = "ma_px;ma_sp";
        public static string SqlTableObjectName = "ten_sp";
        /// <summary>
        /// Appears in the delete-permission message.
        /// </summary>
        public static string TableName = "[cosxlt-cdspdd]";
        /// <summary>
        /// Filled by Run from the first result table and edited in place by the delete handler; the
        /// grid shows its DefaultView.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Guards against overlapping actions; None means idle.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        string strBrowse = "";
        public static bool IsLoadFromLookUp = false;
        public static Int32 M_User_Id = 0;
        public static string M_GT_PX_DD_YT = "";
        public static string m_loai_yt = "1";

        public static string m_year = "";
        public static string m_month = "0";

        public static string M_SO_CT = "";
        public static string M_MA_KH = "";
        public static string M_TK = "";
        public static string M_MA_NT = "";
        public static Int32 M_ROUND = 0;
        public static string M_MA_DVCS = "";

        /// <summary>
        /// Starts as an always-true condition so clauses can be appended with AND, as StartFrm's
        /// Escape handler does.
        /// </summary>
        public static string preFilter = "1=1 ";
        public static string filterParameter = "";

        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;

        #endregion

        /// <summary>
        /// Row describing Menu_Id; supplies the window titles, the stored-procedure name and the
        /// browse layout names.
        /// </summary>
        private static DataRow CommandInfo;

        public override void Run()
        {
            Namespace = "COSXLT.COTLHT";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_MA_KH = SysObj.GetSysVar("M_MA_KH").ToString();
            M_GT_PX_DD_YT = SysObj.GetOption("M_GT_PX_DD_YT").ToString();
            M_TK = SysObj.GetSysVar("M_TK").ToString();
            M_MA_NT = SysObj.GetSysVar("M_MA_NT").ToString();
            // These casts require GetSysVar to return a boxed DateTime here and a boxed int for
            // M_ROUND, or they throw InvalidCastException.
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // user_id must fit in a 16-bit integer or the conversion throws OverflowException.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_ROUND = (int)SysObj.GetSysVar("M_ROUND");

            StartFrm frmStart = new StartFrm();
            // M_LAN "V" picks the bar column and any other value picks bar2; the same rule picks
            // the browse layout below.
            frmStart.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString()); // hien thi tieu de form
            frmStart.ShowDialog();
            // Cancel, Escape or closing the prompt ends Run before any data is loaded.
            if (frmStart.isClose) return;

            // Example: procedure name P and year 2024 give "EXEC [P] @year = 2024, @month = 0";
            // with no parameter text the procedure runs without arguments.
            String _sql = "EXEC [" + CommandInfo["Store_Proc"].ToString().Trim() + "]";
            if (filterParameter != "")
            {
                _sql += filterParameter;
            }

            // Only the first result set is kept.
            dt = SysObj.ExcuteReader(new SqlCommand(_sql)).Tables[0];
            
            strBrowse = CommandInfo[M_LAN.Equals("V") ? "VBrowse1" : "EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString()); // hien thi tieu de form

            // Keys and toolbar buttons share handlers: F3 and Sua edit, F4 and Moi add, F8 and Xoa
            // delete; the toolbar routes pass null sender and arguments.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);    // hien thong tin do
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);    // hien cua so sua
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);    // hien cua so them
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);    // hien cua so xoa
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);    // out form
            // The grid field layout and the DataView are both sorted by ma_px, ma_sp, loai_yt so
            // the shown order matches the view.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_px", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_sp", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("loai_yt", System.ComponentModel.ListSortDirection.Ascending, false));
            oBrowse.ObrowseView.Sort = "ma_px,ma_sp,loai_yt";

            // Resolves to "COSXLT.COTLHT_2".
            oBrowse.frmBrw.LanguageID = Namespace + "_2";
            // This blocks until the browse form closes. Outside the host process named ZalnoVel,
            // closing it ends the application.
            oBrowse.ShowDialog();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();

        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs a selected record, and a press while another action is open is
            // ignored.
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None)
                    return;
                currActionTask = ActionTask.View;
                // Stores the selected row's key text, such as "PX1;SP01".
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem số lượng spdd ban đầu" : "Fix the number of unfinish begin period";
                showWindow();
            }
        }

        void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the browse window lets Run's ShowDialog return.
            oBrowse.frmBrw.Close();
        }

        void v_Sua()
        {
            this.oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None)
                    return;
                // Set before showWindow so the permission check and the edit mode both use Edit.
                currActionTask = ActionTask.Edit;

                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa số lượng spdd ban đầu" : "Fix the number of unfinish begin period";
                showWindow();
            }
        }

        void v_Them()
        {
            this.oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            // Adding does not need a selected record and leaves currSqlTableKeyValue as it was.
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm số lượng spdd ban đầu" : "Add the number of unfinish begin period";
            showWindow();
        }

        void v_Xoa()
        {
            this.oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            // Only data records qualify, not group or summary rows, and the confirmation defaults
            // to No.
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                if (ExMessageBox.Show(3215, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Checked after the user confirms; if another action is open, nothing is
                    // deleted.
                    if (currActionTask != ActionTask.None)
                        return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                    currActionTask = ActionTask.Delete;

                    if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
                    {
                        // The cell values are trimmed so they match the trimmed comparison used to
                        // find the row in dt below.
                        String s_ma_px = r.Cells["ma_px"].Value.ToString().Trim();
                        String s_ma_sp = r.Cells["ma_sp"].Value.ToString().Trim();
                        String s_loai_yt = r.Cells["loai_yt"].Value.ToString().Trim();

                        SqlCommand cmd = new SqlCommand("[COSXLT-COTLHT_F8]");
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add("@ma_px", SqlDbType.VarChar).Value = s_ma_px;
                        cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = s_ma_sp;
                        cmd.Parameters.Add("@loai_yt", SqlDbType.Char).Value = s_loai_yt;
                        // Year and month come from the static strings chosen in StartFrm and are
                        // sent as decimal parameters.
                        cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_year;
                        cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_month;

                        // The local row is removed only when the procedure reports at least one
                        // affected row; otherwise dt and the grid stay unchanged.
                        if (SysObj.ExcuteNonQuery(cmd) > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Removes the first row whose trimmed ma_px, ma_sp and loai_yt all
                                // match; break stops after one removal.
                                if (dt.Rows[i]["ma_px"].ToString().Trim() == s_ma_px && dt.Rows[i]["ma_sp"].ToString().Trim() == s_ma_sp && dt.Rows[i]["loai_yt"].ToString().Trim() == s_loai_yt)
                                {
                                    dt.Rows.RemoveAt(i);
                                    break;
                                }
                            }
                        }

                        // Reset here and in the denial branch so later actions are allowed again.
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(3220, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
            }
        }

        //Syvario tu danh sach cac tham so cua co so du lieu vao session "" trung gian de su dung cho Update, delete, merge Sql
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            // Returns an empty string when there is no record or no bound item.
            if (r != null && r.DataItem != null)
            {
                String[] ListSqlKey = SqlTableKey.Split(';');
                String strSqlValue = String.Empty;

                for (int i = 0; i < ListSqlKey.Length; i++)
                {
                    // Null key columns are skipped, so the result then has fewer parts than the
                    // key list.
                    if (!(r.DataItem as DataRowView)[ListSqlKey[i]].Equals(DBNull.Value))
                    {
                        strSqlValue += (r.DataItem as DataRowView)[ListSqlKey[i]].ToString().Trim() + ";";
                    }
                }

                // Drops the trailing separator: "PX1;SP01;" becomes "PX1;SP01", while a result of
                // two characters or fewer, such as "A;", keeps it.
                if (strSqlValue.Length > 2)
                    strSqlValue = strSqlValue.Substring(0, strSqlValue.Length - 1);

                return strSqlValue;
            }
            return string.Empty;
        }

        //Tao dieu kien loc Sql tu danh sach khoa
        public static string CreateSqlfilter(String _listSqlKey, String _listSQlKeyValue)
        {
            string sql;
            // Pairs keys and values by position, so the value list needs at least as many parts as
            // the key list or indexing throws. Example: keys "ma_px;ma_sp" with values "PX1;SP01"
            // build " ma_px = 'PX1' and ma_sp = 'SP01' and", and removing the last three
            // characters leaves " ma_px = 'PX1' and ma_sp = 'SP01' ".
            string[] arrSQlKey = _listSqlKey.Split(';');
            string[] arrSQLKeyValue = _listSQlKeyValue.Split(';');
            int i;
            sql = "";
            for (i = 0; i < arrSQlKey.Length; i++)
            {
                sql += " " + arrSQlKey[i] + " = '" + arrSQLKeyValue[i] + "' and";
            }

            if (sql.Length > 3)
            {
                sql = sql.Substring(0, sql.Length - 3);
                return sql;
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes the active record's row in the database through ListFunc, then removes it
        /// locally, rebinds the grid and reselects a nearby record.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                // DataItemIndex addresses dt.Rows, while VisibleIndex is the position shown in the
                // grid and is used to pick the next selection.
                int dataIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int ret = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataIndex], SysObj);
                if (ret >= 1)
                {
                    // Delete followed by AcceptChanges removes the row from dt outright rather
                    // than leaving it marked as deleted.
                    dt.Rows[dataIndex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                    // Selection is deferred to Background priority so the grid has processed the
                    // rebind first. Example: deleting the record at visible index 5 with more than
                    // 5 filtered records left selects element 4, the one that was above it;
                    // otherwise the last record is selected.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        (System.Action)(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                            else
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                            // A second deferred pass moves the selection to the last record if the
                            // chosen one ended up not visible, with VisibleIndex -1.
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                (System.Action)(() =>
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
            // Permission is checked for the action held in currActionTask against Menu_Id.
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                NewFrm frmNew = new NewFrm();
                frmNew.Title = LorlaNor.SysFunc.Cat_Dau(titleWindow); // hien thi tieu de form
                // View opens read-only; Edit, UpdateList and Add open editable; any other value
                // leaves the form's default mode.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmNew.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.UpdateList:
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmNew.EnableEditMode(true);
                        break;
                }

                // Subscribed before ShowDialog so that closing the form resets currActionTask.
                frmNew.Closed += new EventHandler(window_Closed);
                frmNew.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(3225, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                // The reset is needed here because no form will close to do it.
                currActionTask = ActionTask.None;
            }
            // Focus returns to the browse window in both branches.
            oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// ma_px and ma_sp must match exactly. Null arguments become empty strings. Any error is rethrown
        /// with the "SQLERROR: " prefix and the full exception text.
        /// </summary>
        public static bool CheckExist(string nam, string thang, string maPX, string maSP, string loaiYT)
        {
            String _sql = "SELECT COUNT(*) FROM [cosxlt-cdspdd] WHERE nam = @nam AND thang = @thang"
                + " AND ma_px = @ma_px AND ma_sp = @ma_sp AND loai_yt = @loai_yt";
            // Debug.WriteLine is compiled only into debug builds.
            Debug.WriteLine(_sql, "Check");
            SqlCommand cmd = new SqlCommand(_sql);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@nam", SqlDbType.VarChar).Value = nam ?? "";
            cmd.Parameters.Add("@thang", SqlDbType.VarChar).Value = thang ?? "";
            cmd.Parameters.Add("@ma_px", SqlDbType.VarChar).Value = maPX ?? "";
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP ?? "";
            cmd.Parameters.Add("@loai_yt", SqlDbType.VarChar).Value = loaiYT ?? "";
            try
            {
                object count = StartupBase.SysObj.ExcuteScalar(cmd);
                // The scalar is parsed through its text, so any numeric count type works; a count
                // of 0 gives false.
                return Int32.Parse(count.ToString()) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("SQLERROR: " + ex);
            }
        }
        /// <summary>
        /// Inserts or updates one row through the [COSXLT-COTLHT_F3] procedure and returns the
        /// affected-row count it reports; seek and moiSua are passed through unchanged.
        /// </summary>
        public static int Them_SuaSoLuongSPDDDauKy(string maPX, string maSP, string loaiYT, decimal slDD, decimal tlht, decimal slqd, string seek, string moiSua)
        {
            SqlCommand cmd = new SqlCommand("[COSXLT-COTLHT_F3]");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@ma_px", SqlDbType.VarChar).Value = maPX;
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP;
            cmd.Parameters.Add("@loai_yt", SqlDbType.VarChar).Value = loaiYT;
            cmd.Parameters.Add("@sl_dd", SqlDbType.Decimal).Value = slDD;
            cmd.Parameters.Add("@tl_ht", SqlDbType.Decimal).Value = tlht;
            cmd.Parameters.Add("@sl_qd", SqlDbType.Decimal).Value = slqd;
            // Year and month are taken from StartFrm's choice, not from the caller.
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_year;
            cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_month;
            cmd.Parameters.Add("@seek", SqlDbType.VarChar).Value = seek;
            cmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = moiSua;

            try
            {
                int values = 0;

                values = StartupBase.SysObj.ExcuteNonQuery(cmd);

                return values;
            }
            catch (Exception ex)
            {
                // The caught exception is kept only as text after the "SQLERROR: " prefix; it is
                // not attached as InnerException.
                throw new Exception("SQLERROR: " + ex);
            }
        }
    }
}
