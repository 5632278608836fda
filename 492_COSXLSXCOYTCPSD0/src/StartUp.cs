/*
 * Runs a browse screen over opening work-in-progress balances, keyed by production order, product,
 * department and cost element, for the year of the system variable M_NGAY_KY1 and month 0. Run
 * loads rows through a stored procedure into the shared static DataTable dt, binds its view to
 * FormBrowse1, wires the key, toolbar and Ctrl+F4 handlers, and shows the browse modally. The
 * view, edit, add, copy and delete handlers start work only while the static currActionTask is
 * None. showWindow opens NewFrm, reloads dt after a successful save and reselects the saved row,
 * and window_Closed sets the task back to None. The static helpers read m_nam, m_thang and SysObj,
 * so they depend on state that Run sets first.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;

namespace COSXLSX.COYTCPSD0
{
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the VBrowse1 or EBrowse1 text from the command row, chosen by M_LAN in Run and
        /// passed to FormBrowse1.
        /// </summary>
        private String strBrowse = "";

        public static string sqlTableName = "[cosxlsx-cdspytcp]";
        public static string sqlTableView = "[cosxlsx-cdspytcp]";
        /// <summary>
        /// Semicolon-separated key columns that GetCurrKeyValueToString joins in this order. Delete
        /// and CheckDuplicateRows match on a wider key that adds ma_bpht, ma_ytcp, year, month and
        /// unit, so this value alone may not pick out one row.
        /// </summary>
        public static string SqlTableKey = "so_lsx;ma_sp";
        public static string TableName = "CDSPDD";
        /// <summary>
        /// Shared by every method here and replaced wholesale by Run, showWindow and
        /// Extend_oBrowse_Command. Only Run and showWindow rebind the grid to the new table's
        /// DefaultView.
        /// </summary>
        public static DataTable dt = new DataTable();

        /// <summary>
        /// Single-slot guard for the open operation. None means idle, each browse handler returns
        /// early otherwise, and window_Closed, oBrowse_F8 and the failure paths set it back to
        /// None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Filled with the joined key of the active record before View, Edit and Delete;
        /// Extend_oBrowse_Command fills it with the passed ma_kh instead.
        /// </summary>
        public static string currSqlTableKeyValue = String.Empty;
        public static string titleWindow = String.Empty;
        /// <summary>
        /// Set to true by Extend_oBrowse_Command and not reset anywhere in this class.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        public static string filterParameter = "";

        /// <summary>
        /// Run sets the year from M_NGAY_KY1 and fixes the month at 0. The load, delete and save
        /// calls all pass these two values.
        /// </summary>
        public static int m_nam, m_thang;

        public static FormBrowse1 oBrowse;  // Đối tượng dùng duyệt

        /// <summary>
        /// Command row read once in Run. It supplies the browse text (VBrowse1/EBrowse1) and the
        /// window title (bar/bar2).
        /// </summary>
        private static DataRow CommandInfo;

        /// <summary>
        /// Kept after Run so showWindow can re-execute the same load procedure with the same
        /// parameters. oBrowse_F8 and Extend_oBrowse_Command declare local commands with this name,
        /// which hide the field inside those methods.
        /// </summary>
        private SqlCommand sqlCmd;      //sql load danh sách
        ToolBarButton btnCopy;
        #region Excute
        /// <summary>
        /// Sets CommandInfo, m_nam, m_thang, sqlCmd, dt and oBrowse in this order before wiring
        /// handlers. Every handler and static helper reads these values, so they only work once Run
        /// has reached ShowDialog.
        /// </summary>
        public override void Run()
        {
            Namespace = "COSXLSX.COYTCPSD0";

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            // Only the year part of the date is used. Month 0 is passed to the procedure as a
            // fixed value, not taken from the date.
            m_nam = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1")).Year;
            m_thang = 0;

            //Tạo kết nối datasource
            sqlCmd = new SqlCommand("COSXLSX-COYTCPSD0");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_nam;
            sqlCmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_thang;
            sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
            // The first result set of the procedure becomes dt. Its DefaultView is what the browse
            // grid shows.
            dt = Sql.ExcuteReader(sqlCmd).Tables[0];

            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            // Only "E" switches to the English browse text; any other language value keeps
            // VBrowse1.
            if (M_LAN == "E")
                strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse); // Tạo đối tượng dùng duyệt

            // This test is for "V", so every language other than "V" gets bar2. The browse text
            // above picks English only for "E".
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            // F2 views, F3 and the Sua command edit, F4 and Moi add, F8 and Xoa delete, and Esc
            // closes. The toolbar commands call the key handlers with null arguments, which those
            // handlers never read.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);             // Gán sự kiện nhấn F2
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);             // Gán sự kiện nhấn F3
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);             // Gán sự kiện nhấn F4
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);             // Gán sự kiện nhấn F8
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            // Ctrl+F4 is caught at window level in PreviewKeyDown, ahead of the grid's own F4
            // handling.
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

            btnCopy = new ToolBarButton();
            btnCopy.Text = "Copy";
            btnCopy.Name = "btnCopy";
            btnCopy.ToolTip = "Ctrl + F4";
            btnCopy.ImagePath = "Images\\Copy.png";
            btnCopy.BorderBrush = null;
            btnCopy.Click += new System.Windows.RoutedEventHandler(btnCopy_Click);
            // Index 2 puts Copy third among the list toolbar items. If tbList is not found, the
            // button is still created and toggled but never shown.
            System.Windows.Controls.ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbList") as System.Windows.Controls.ToolBar;
            if (tb != null)
                tb.Items.Insert(2, btnCopy);
            // Thiết lập trạng  thái ban đầu cho nút btnCopy
            SetEnableButtonCopy();

            oBrowse.frmBrw.LanguageID = "COSXLSX.COYTCPSD0_2";
            // Blocks until the browse window closes. After that, the application shuts down unless
            // the process is ZalnoVel.
            oBrowse.ShowDialog();  // Mở màn hình dùng duyệt

            //Sau khi kết thúc mới được thoát hệ thống
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        // Thiết lập trạng thái nút btnCopy
        private void SetEnableButtonCopy()
        {
            // Runs at Background priority, below the dispatcher's data-binding and render work, so
            // the record count is read after the grid has taken a new DataSource. Copy is enabled
            // only when at least one record is shown.
            oBrowse.DataGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0)
                    btnCopy.IsEnabled = false;
                else
                    btnCopy.IsEnabled = true;
            }));
        }

        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Both key states are read from Keyboard rather than e.Key, so either Ctrl key held
            // with F4 counts, whatever key raised this event.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F4) && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                // While another task is open, the method returns without setting Handled, so the
                // key keeps travelling.
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Copy;
                // Copy reuses the Add title; only currActionTask tells the two apart for NewFrm
                // and for the permission check.
                titleWindow = M_LAN.Equals("V") ? "Thêm giá trị dở dang ban đầu của sản phẩm theo mã thpbcp" : "Add opening balance of WIP by cost factor";
                showWindow();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same path as Ctrl+F4 in frmBrw_PreviewKeyDown, but reached by a click, so there is no
        /// Handled flag to set.
        /// </summary>
        private void btnCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Copy;
            titleWindow = M_LAN.Equals("V") ? "Thêm giá trị dở dang ban đầu của sản phẩm theo mã thpbcp" : "Add opening balance of WIP by cost factor";
            showWindow();
        }

        // Nếu double click hoặc nhấn F2
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // View needs an active record; the busy check comes only after that.
            Infragistics.Windows.DataPresenter.DataRecord data = oBrowse.ActiveRecord;
            if (data != null)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                // Example: so_lsx "L01" and ma_sp "SP1" give "L01;SP1".
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = M_LAN.Equals("V") ? "Xem giá trị dở dang ban đầu của sản phẩm theo mã thpbcp" : "View opening balance of WIP by cost factor";
                showWindow();
            }
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the browse window ends oBrowse.ShowDialog in Run, which then goes on to the
            // shutdown check.
            oBrowse.frmBrw.Close();
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        // Nếu nhấn F3
        private void oBrowse_F3(object sender, EventArgs e)
        {
            // Same steps as oBrowse_F2, but as Edit, so showWindow turns on edit mode.
            Infragistics.Windows.DataPresenter.DataRecord data = oBrowse.ActiveRecord;
            if (data != null)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = M_LAN.Equals("V") ? "Sửa giá trị dở dang ban đầu của sản phẩm theo mã thpbcp" : "Edit opening balance of WIP by cost factor";
                showWindow();
            }
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        // Nếu nhấn F4: Thêm mới
        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Add needs no active record, unlike View, Edit and Delete.
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = M_LAN.Equals("V") ? "Thêm giá trị dở dang ban đầu của sản phẩm theo mã thpbcp" : "Add opening balance of WIP by cost factor";
            showWindow();
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        // Nếu nhấn F8
        private void oBrowse_F8(object sender, EventArgs e)
        {
            #region Duyệt luôn
            Infragistics.Windows.DataPresenter.DataRecord data = oBrowse.ActiveRecord;
            // The RecordType test limits deletion to real data rows, not other kinds of grid
            // record.
            if (data != null && data.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                // The question defaults to No. The busy check comes after it, so a confirmed
                // delete while another task is open does nothing.
                if (JalroTra.ExMessageBox.Show(2250, SysObj, "Có chắc chắn xóa không ?", ((SysObj.GetSysVar("M_FAST_VER")).ToString()), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (currActionTask != ActionTask.None) return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(data, SqlTableKey);
                    // The task is set to Delete before the permission check so that
                    // CheckPermission judges deletion rights.
                    currActionTask = ActionTask.Delete;

                    if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))//If you have permission to delete
                    {
                        // Codes are read from the grid cells and trimmed. Year, month and unit
                        // come from the static fields, not from the row.
                        String so_lsx = data.Cells["so_lsx"].Value.ToString().Trim();
                        String ma_sp = data.Cells["ma_sp"].Value.ToString().Trim();
                        String ma_ytcp = data.Cells["ma_ytcp"].Value.ToString().Trim();
                        String ma_bpht = data.Cells["ma_bpht"].Value.ToString().Trim();
                        // The delete filter covers year, month, department, order, product and
                        // cost element of the current unit, the same key as CheckDuplicateRows.
                        String query = "nam = @nam ";
                        query += "AND thang = @thang ";
                        query += "AND ma_bpht = @ma_bpht ";
                        query += "AND so_lsx = @so_lsx ";
                        query += "AND ma_sp = @ma_sp ";
                        query += "AND ma_ytcp = @ma_ytcp ";
                        query += "AND ma_dvcs = @ma_dvcs ";

                        string strSQL = "DELETE FROM [cosxlsx-cdspytcp] WHERE "+query;
                        SqlCommand sqlCmd = new SqlCommand(strSQL);
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.Parameters.Add("@nam", SqlDbType.Int).Value = m_nam;
                        sqlCmd.Parameters.Add("@thang", SqlDbType.Int).Value = m_thang;
                        sqlCmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                        sqlCmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                        sqlCmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                        sqlCmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;
                        sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
                        // dt is changed only when the database reports at least one deleted row.
                        // The in-memory match compares just the four code columns, not nam, thang
                        // or ma_dvcs.
                        if (Sql.ExcuteNonQuery(sqlCmd) > 0)
                        {
                            //Xoa trong dataTable

                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (((dt.Rows[i]["ma_bpht"]).ToString().Trim() == ma_bpht) &&
                                    ((dt.Rows[i]["so_lsx"]).ToString().Trim() == so_lsx) &&
                                    ((dt.Rows[i]["ma_sp"]).ToString().Trim() == ma_sp) &&
                                    ((dt.Rows[i]["ma_ytcp"]).ToString().Trim() == ma_ytcp))
                                {
                                    dt.Rows.RemoveAt(i);
                                    // RemoveAt shifts later rows down by one, so stepping i back
                                    // rechecks the same index. Matches at 3 and 4 are both
                                    // removed: after 3 goes, the old 4 sits at 3 and is tested
                                    // next.
                                    i--;
                                }
                            }

                        }
                        // The task is reset whether or not a row was deleted. Copy is re-evaluated
                        // because the table may now be empty.
                        currActionTask = ActionTask.None;
                        SetEnableButtonCopy();
                    }
                    else //If you haven't permission to delete
                    {
                        JalroTra.ExMessageBox.Show(2255, SysObj, "Không có quyền xóa [" + TableName + "]", (SysObj.GetSysVar("M_FAST_VER")).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        // A denied delete also frees the task slot, so the next key press can
                        // start work.
                        currActionTask = ActionTask.None;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Joins the trimmed values of the listed columns, each followed by ";", then drops the
        /// last ";". A null record or DataItem gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] listKey = SqlTableKey.Split(';');
                string result = string.Empty;
                for (int i = 0; i < listKey.Length; i++)
                {
                    string key = listKey[i];
                    // DBNull columns are skipped outright, so positions shift. With so_lsx null
                    // and ma_sp "SP1", the result is "SP1", not ";SP1".
                    if (((r.DataItem as DataRowView)[listKey[i]]) != DBNull.Value)
                        result += (r.DataItem as DataRowView)[listKey[i]].ToString().Trim() + ";";
                }
                // Only results longer than two characters lose the trailing ";". A single
                // one-character value "A" stays "A;".
                if (result.Length > 2)
                    result = result.Substring(0, result.Length - 1);
                return result;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Pairs keys and values by position into quoted equality terms joined by "and". A value
        /// list shorter than the key list throws IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] listKey = _listSqlKey.Split(';');
            string[] listKeyValue = _listSQlKeyValue.Split(';');
            string res = "";
            for (int i = 0; i < listKey.Length; i++)
            {
                res = res + " " + listKey[i] + " = '" + listKeyValue[i] + "' and";
            }
            if (res.Length > 3)
            {
                // Example: keys "so_lsx;ma_sp" and values "L01;SP1" give " so_lsx = 'L01' and
                // ma_sp = 'SP1' and". Cutting the last three characters removes only "and",
                // leaving a trailing space.
                res = res.Substring(0, res.Length - 3); //Xóa ký tự cuối
                return res;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// check SysObj.User có quyền vào chức năng này không, 
        /// nếu có thì gọi extend command, nếu khong thì hiện thông báo
        /// </summary>
        /// <param name="SysObj"></param>
        /// <param name="Mode"></param>
        /// <param name="Current_Ma_kh"></param>
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Unlike the browse handlers, this method overwrites currActionTask with Mode without
            // checking whether another task is open.
            currActionTask = Mode;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // The caller's SysObj is copied into the shared StartupBase field,
                            // which showWindow's permission check and the static helpers read.
                            StartupBase.SysObj = SysObj;
                            // "where 1=0" returns no rows but keeps the view's columns, so dt
                            // becomes an empty table with the right schema for a new entry.
                            dt = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "thêm mới " : "Add";
                            this.showWindow();
                            // showWindow is modal, so this reset runs only after the edit window
                            // has closed.
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        { SmErrorLib.ErrorLog.CatchMessage(ex); currActionTask = ActionTask.None; }
                        break;

                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand sqlCmd = new SqlCommand();
                            // Loads the rows of the view whose ma_kh equals the passed code; the
                            // parameter is sent as Char.
                            sqlCmd.CommandText = "select * from " + sqlTableView + " where ma_kh=@ma_kh";
                            sqlCmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = Sql.ExcuteReader(sqlCmd).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "sửa thông tin" : "Edit";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        { SmErrorLib.ErrorLog.CatchMessage(ex); currActionTask = ActionTask.None; }
                        break;
                }
            }
            else
            {
                // Modes other than Add and Edit show no message here but still get reset to None
                // below.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(2260, SysObj, "Không có quyền thêm mới [" + TableName + "]", (SysObj.GetOption("M_FAST_VER")).ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(2265, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", (SysObj.GetOption("M_FAST_VER")).ToString());
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Xóa 1 dòng trong datatable theo key, và xóa trong database theo key
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="strKey"></param>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        /// <param name="SysObj"></param>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysLib.SysObject SysObj)
        {
            // Deletes the active record in the database through ListFunc and mirrors the change in
            // dt. It then restores a selection near the old position once the grid has rebound.
            int visibleIndex;
            int key2;
            if (oBrowse.ActiveRecord != null)
            {
                visibleIndex = oBrowse.ActiveRecord.Index;
                key2 = oBrowse.ActiveRecord.DataItemIndex;

                int visibleIndex2 = oBrowse.ActiveRecord.VisibleIndex;
                // DataItemIndex picks the row in dt that lies behind the grid record, so dt must
                // still be the table the grid was bound to.
                int result = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[key2], SysObj);

                if (result >= 1)
                {
                    // Delete followed by AcceptChanges removes the row from dt completely rather
                    // than leaving it marked Deleted.
                    dt.Rows[key2].Delete();
                    dt.AcceptChanges();

                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        // Example: deleting visible index 5 of 10 leaves 9 records. Since 9 > 5,
                        // the record at position 4, the one just above, becomes active. Deleting
                        // index 9 leaves 9, which is not more than 9, so the last record is
                        // chosen.
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex2)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex2 - 1);
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            // A second deferred pass runs after the first selection has been
                            // applied. A VisibleIndex of -1 means the chosen record is not shown,
                            // so the last filtered record is chosen instead.
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
                }


            }
        }

        /// <summary>
        /// Xây dựng cửa sổ cập nhật và thực hiện thêm hoặc sửa
        /// </summary>
        private void showWindow()
        {
            // Permission is checked for the current task, so the same method gates View, Edit,
            // Copy and Add.
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                NewFrm window = new NewFrm();
                window.Title = SysFunc.Cat_Dau(titleWindow);

                switch (currActionTask)
                {
                    case ActionTask.View:
                        // View opens NewFrm with editing off; Edit, Copy and Add all turn it on.
                        window.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        window.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        window.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        window.EnableEditMode(true);
                        break;
                }
                // Closed fires whether the user saves or cancels, and its handler frees
                // currActionTask so new work can start.
                window.Closed += new EventHandler(window_Closed);
                window.ShowDialog();

                // Only a true isok reloads. False or null leaves dt and the grid as they were.
                if (window.isok == true)
                {
                    // Reloads with the Run command field sqlCmd, so the same year, month and unit
                    // are read again.
                    dt = Sql.ExcuteReader(sqlCmd).Tables[0];
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    if (dt.DefaultView.Count > 0)
                    {
                        // If none of the rows matches the four codes in the window, index stays 0
                        // and the first record is selected.
                        int index = 0;
                        for (int i = 0; i < dt.DefaultView.Count; i++)
                        {
                            if (window.txtLSX.Text.Trim().ToString().Equals(dt.DefaultView[i]["so_lsx"].ToString().Trim()) &&
                                window.txtMaSP.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_sp"].ToString().Trim()) &&
                                window.txtMaPX.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_bpht"].ToString().Trim()) &&
                                window.txtMaYTCP.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_ytcp"].ToString().Trim()))
                            {
                                index = i;
                                break;
                            }
                        }

                        // The selection is deferred to Background priority so it applies after the
                        // grid has rebuilt its records from the new DataSource.
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as Infragistics.Windows.DataPresenter.DataRecord;
                        }));
                    }
                    SetEnableButtonCopy();
                }
            }
            else
            {
                // The message uses the lower-cased title, and the task is reset because no window
                // was opened to reset it.
                ExMessageBox.Show(2270, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", ((SysObj.GetSysVar("M_FAST_VER")).ToString()));
                currActionTask = ActionTask.None;
            }
            // Focus goes back to the browse window in every case, including refused permission.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// Handler for NewFrm.Closed attached in showWindow. This reset is what lets the next key
        /// or toolbar action start.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Lấy danh mục ngoại tệ
        /// </summary>
        /// <returns></returns>
        public static DataTable LoadDanhMucNgoaiTe()
        {
            // Reads every row of dmnt with its code and two name columns; each call returns a
            // newly read table.
            string strSQL = "SELECT ma_nt, ten_nt, ten_nt2 FROM dmnt";
            DataTable dt = Sql.ExcuteReader(new SqlCommand(strSQL)).Tables[0];
            return dt;
        }

        public static bool CheckDuplicateRows(string nam, string thang, string maPX, string lsx, string maSP, string maYTCP)
        {
            string strSQL = "SELECT COUNT(*) ";
            strSQL += "FROM [cosxlsx-cdspytcp] ";
            // All seven key columns are matched, including the current unit from SysObj.
            strSQL += "WHERE nam = @nam AND thang = @thang AND ma_bpht = @ma_bpht AND so_lsx = @so_lsx AND ma_sp = @ma_sp AND ma_dvcs = @ma_dvcs AND ma_ytcp = @ma_ytcp";
            SqlCommand sqlCmd = new SqlCommand(strSQL);
            sqlCmd.CommandType = CommandType.Text;
            // Null arguments become empty strings rather than DBNull, so a null code matches only
            // rows holding ''. nam and thang are sent as text and compared to the stored values by
            // the server.
            sqlCmd.Parameters.Add("@nam", SqlDbType.VarChar).Value = nam ?? "";
            sqlCmd.Parameters.Add("@thang", SqlDbType.VarChar).Value = thang ?? "";
            sqlCmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = maPX ?? "";
            sqlCmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = lsx ?? "";
            sqlCmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP ?? "";
            sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = (object)SysObj.M_ma_dvcs ?? "";
            sqlCmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = maYTCP ?? "";
            try
            {
                object myObject = Sql.ExcuteScalar(sqlCmd);
                if (Convert.ToInt32(myObject) > 0) return true; else return false;
            }
            catch (SqlException ex)
            { throw new Exception("SQLERROR: " + ex); }
        }

        /// <summary>
        /// Kiểm tra mã yếu tố có phải là đánh dấu CK
        /// </summary>
        /// <param name="maYTCP"></param>
        /// <returns></returns>
        public static bool KiemTraMaYTCP(string maYTCP)
        {
            // The prefix match means "NV" also matches "NV01" and "NV02". With several matches,
            // nothing in the query fixes which row's ddck_ck is read.
            string strSQL = "SELECT ddck_ck FROM [cosxlsx-dmytcp] WHERE ma_ytcp LIKE @ma_ytcp + '%'";
            SqlCommand sqlCmd = new SqlCommand(strSQL);
            sqlCmd.CommandType = CommandType.Text;
            sqlCmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = maYTCP ?? "";

            try
            {
                object myObject = Sql.ExcuteScalar(sqlCmd);
                // True only when a value exists and parses to exactly 1; any other number gives
                // false.
                if (myObject != null && int.Parse(myObject.ToString()) == 1) return true; else return false;
            }
            catch (Exception ex)
            { throw new Exception("SQLERROR: " + ex); }
        }

        /// <summary>
        /// Calls the save procedure with the unit, year, month, codes, both amounts, the current
        /// user id and the moiSua and stt arguments as given. It returns the count reported by
        /// ExcuteNonQuery.
        /// </summary>
        public static int Them_SuaSoDuYTCP(string maPX, string lsx, string maSP, string maYTCP, decimal tienDD, decimal tienDDNT, string moiSua, string stt)
        {
            SqlCommand sqlCmd = new SqlCommand("COSXLSX-COYTCPSD0_F3");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
            // The year and month come from the static fields set in Run, not from the caller.
            sqlCmd.Parameters.Add("@nam", SqlDbType.Int).Value = m_nam;
            sqlCmd.Parameters.Add("@thang", SqlDbType.Int).Value = m_thang;
            sqlCmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = maPX;
            sqlCmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = lsx;
            sqlCmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP;
            sqlCmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = maYTCP;
            sqlCmd.Parameters.Add("@tien_dd", SqlDbType.Decimal).Value = tienDD;
            sqlCmd.Parameters.Add("@tien_dd_nt", SqlDbType.Decimal).Value = tienDDNT;
            // The user id comes from the first row of UserInfo.
            sqlCmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"].ToString();
            sqlCmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = moiSua;
            sqlCmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = stt;
            try
            {
                int m = Sql.ExcuteNonQuery(sqlCmd);
                return m;
            }
            catch (Exception ex)
            { throw new Exception("SQLERROR: " + ex); }
        }

        #endregion Excute

        public static DependencyObject GetParent(DependencyObject obj)
        {
            // Walks up the visual tree one parent at a time and returns the first Window it meets,
            // which may be obj itself. It returns null when obj is null or the walk reaches a root
            // without a Window.
            if (obj == null)
                return null;

            if (obj is System.Windows.Window)
                return obj;

            return GetParent(System.Windows.Media.VisualTreeHelper.GetParent(obj));
        }
    }
}
