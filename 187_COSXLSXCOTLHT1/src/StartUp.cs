/*
 * Runs a module that browses closing work-in-progress product quantities and lets the user view,
 * add, copy, edit and delete them. Run checks the menu command, loads system variables, shows a
 * start form, then executes the command's stored procedure into the shared table dt and shows it
 * in a browse grid. Keys and toolbar buttons all go through one shared currActionTask flag, so
 * only one action runs at a time; showWindow opens the detail form, and window_Closed clears the
 * flag. After each save or delete the same command text is run again, and the grid's active row is
 * restored on a background dispatcher pass. A masked text box subclass blocks some editing keys
 * and closes its window on Escape.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SysLib;
// Thêm cho browse
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using JalroTra;
using System.Linq;
using LordeVik;
using System.Reflection.Emit;
using Infragistics.Windows.Editors;
using System.Windows.Threading;
using Infragistics.Windows.Licensing;
using Sm;
using System.Windows.Controls;
using SmDefine;

namespace COSXLSX.COTLHT1
{
    /// <summary>
    /// Entry class; most state is static so the detail form and helper methods can read the period,
    /// user, key settings and action flag without a reference to this instance.
    /// </summary>
    class StartUp : StartupBase
    {
        // Tham số về Form BRowser
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;

        // Tham số toàn cục
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// First-period date from system variable M_NGAY_KY1, loaded in Run.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        /// <summary>
        /// The command's metadata row for Menu_Id; it supplies the module code, titles (bar/bar2),
        /// stored procedure name and browse layouts (VBrowse1/EBrowse1).
        /// </summary>
        static DataRow CommandInfo;
        string strBrowse = "";

        /// <summary>
        /// Stored-procedure command text built once in Run and run again after every successful
        /// save or delete to refresh the grid.
        /// </summary>
        string textCmd;
        ToolBarButton btnCopy;

        /// <summary>
        /// Control order: validate command → load system variables → modal start form → query →
        /// build browse → wire handlers → modal browse → optional shutdown.
        /// </summary>
        public override void Run()
        {
            Namespace = "COSXLSX.COTLHT1";

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null) Application.Current.Shutdown();


            // The command must belong to module COSXLSX; any other module code ends the
            // application here.
            if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("COSXLSX"))
            {
                Application.Current.Shutdown();
                return;
            }

            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_ROUND = (int)SysObj.GetSysVar("M_ROUND");
            // Takes the same system variable as M_NGAY_KY1, so both fields start with the same
            // value.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();

            StartFrm viewStartupWindow = new StartFrm();
            viewStartupWindow.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            viewStartupWindow.ShowDialog();
            // If the start form was closed without confirming, Run returns before any query and
            // also skips the shutdown check at the end.
            if (viewStartupWindow.isClose) return;


            // Appends the unit code as a quoted literal; single quotes are doubled so a value such
            // as O'B becomes 'O''B' inside the SQL text.
            filterParameter += ", @ma_dvcs = '" + (SysObj.M_ma_dvcs ?? "").Replace("'", "''") + "'";

            // The procedure name is wrapped in brackets so names containing characters such as '-'
            // still parse.
            textCmd = "EXEC [" + CommandInfo["Store_Proc"].ToString().Trim() + "]";
            if (filterParameter != "")
                textCmd += filterParameter;


            dt = StartUp.SysObj.ExcuteReader(new SqlCommand(textCmd)).Tables[0];
            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            // Language "E" switches to the English browse layout; any other language code keeps
            // the Vietnamese one.
            if (M_LAN == "E") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            // Title is the command caption plus period and year from the start form, e.g. ", kỳ:
            // 3/2024" style text built from txtKy and txtNam.
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ", kỳ: " : CommandInfo["bar2"].ToString() + ", period: ") + viewStartupWindow.txtKy.Text + "/" + viewStartupWindow.txtNam.Text;

            // F2 views, F3 or the toolbar Edit button edits, F4 or New adds, F8 or Delete removes;
            // each toolbar command just calls its key handler with null arguments.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            // Ctrl+F4 for Copy is caught at window level because the grid's key events offer only
            // F2/F3/F4/F8.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

            // Tạo mới btnCopy
            btnCopy = new ToolBarButton();
            btnCopy.Text = "Copy";
            btnCopy.Name = "btnCopy";
            btnCopy.ToolTip = "Ctrl + F4";
            btnCopy.ImagePath = "Images\\Copy.png";
            btnCopy.BorderBrush = null;
            btnCopy.Click += new RoutedEventHandler(btnCopy_Click);
            // Chèn thêm nút vào toolbar
            ToolBar tbList = (oBrowse.frmBrw.ToolBar.FindName("tbList")) as ToolBar;
            if (tbList != null)
            {
                // Position 2 puts Copy just after the first two built-in toolbar items; if tbList
                // is not found the button is never shown, although its Ctrl+F4 shortcut still
                // works.
                tbList.Items.Insert(2, btnCopy);
            }
            // Check dòng 0 thì tắt enable btnCopy
            SetEnableButtonCopy();

            // Language resource key for the browse window, which is then shown modally until the
            // user closes it.
            oBrowse.frmBrw.LanguageID = "COSXLSX.COTLHT1_2";
            oBrowse.ShowDialog();

            // Outside a host process named ZalnoVel, closing the browse ends the application.
            // Inside it, the host keeps running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Copy needs an existing row, so the button is disabled whenever the grid has no records.
        /// </summary>
        void SetEnableButtonCopy()
        {
            // Phải delay việc check row 0 đến lúc nó thực sự render xong grid
            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            (Action)(() =>
                            {
                                // Runs at Background priority so the grid has generated its
                                // records from the new data source before Count is read; read at
                                // once it could still show the old count.
                                if (oBrowse.DataGrid.Records.Count == 0)
                                    btnCopy.IsEnabled = false;
                                else
                                    btnCopy.IsEnabled = true;
                            }));
        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads live keyboard state instead of e.Key, so either Ctrl key held together with F4
            // triggers Copy.
            if ((Keyboard.IsKeyDown(Key.F4) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))))
            {
                // Another action is still open; ignore the key so only one detail window exists at
                // a time.
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Copy;
                // Copy reuses the Add title; NewFrm tells it apart from Add by currActionTask.
                titleWindow = M_LAN.Equals("V") ? "Thêm số lượng spdd cuối kỳ" : "Add closing WIP product quantity";
                showWindow();
                // Marks the key as handled so the browse window does not also act on F4.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same path as Ctrl+F4: set the Copy action and open the detail window. Unlike Add, it
        /// skips the period-lock check.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Copy;
            titleWindow = M_LAN.Equals("V") ? "Thêm số lượng spdd cuối kỳ" : "Add closing WIP product quantity";
            showWindow();
        }
        // Start FUNCTION
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // View needs an active row; with none, nothing happens and the action flag stays None.
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                // Stores the row's key values (e.g. "L01;SP1") so the detail form can load that
                // record.
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = M_LAN.Equals("V") ? "Xem số lượng spdd cuối kỳ" : "View closing WIP product quantity";
                showWindow();
            }
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Edit order: need an active row, no other action open, and a period that passes
        /// checkValid, before the flag is set; a failed check leaves the flag at None.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None) return;
                if (!checkValid()) return;
                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = M_LAN.Equals("V") ? "Sửa số lượng spdd cuối kỳ" : "Edit closing WIP product quantity";
                showWindow();
            }

        }


        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Add needs no selected row, but the working period must still be open.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            if (!checkValid()) return;
            currActionTask = ActionTask.Add;
            titleWindow = M_LAN.Equals("V") ? "Thêm số lượng spdd cuối kỳ" : "Add closing WIP product quantity";
            showWindow();
        }

        /// <summary>
        /// Decides whether the working year/month (m_year, m_month) lies after the ledger lock date
        /// read from the first row of dmstt. The year must be at least the lock year; in the lock
        /// year itself the month must be greater than the lock period. Example: lock date in period
        /// 6 of year Y gives month 6 of Y rejected, month 7 of Y accepted, any month of Y+1
        /// accepted. An empty year is rejected.
        /// </summary>
        private bool checkValid()
        {
            //lay gia tri ngay khoa so
            SqlCommand check = new SqlCommand(" Select * from dmstt");
            DataTable dtKS = SysObj.ExcuteReader(check).Tables[0];
            DateTime ngayKSDau = Convert.ToDateTime(dtKS.Rows[0]["ngay_ks"]);

            // GetYearOfDate and GetPeriodOfDate turn the lock date into year and period numbers;
            // m_year must hold numeric text, since int.Parse is called on it.
            if (String.IsNullOrEmpty(m_year) || int.Parse(m_year) < NgayTC.GetYearOfDate(ngayKSDau))
            {
                ExMessageBox.Show(3266, SysObj, "Năm phải lớn hơn hoặc bằng năm khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (int.Parse(m_year) == NgayTC.GetYearOfDate(ngayKSDau))
            {
                if (dtKS != null && dtKS.Rows.Count > 0)
                {
                    if (int.Parse(m_month) <= NgayTC.GetPeriodOfDate(ngayKSDau))
                    {
                        ExMessageBox.Show(3389, SysObj, "Năm và kỳ phải lớn hơn năm và kỳ khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
            }
            return true;
        }


        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Delete flow: confirm first, then the busy flag and period check, then permission, then
        /// the stored procedure; if the user says No nothing else runs.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;

            // Only real data records can be deleted; group or summary rows are ignored.
            if ((r != null) && (r.RecordType == RecordType.DataRecord))
            {

                if (ExMessageBox.Show(2205, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString()
                                                        , MessageBoxButton.YesNo, MessageBoxImage.Question
                                                        , MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Checked only after the Yes answer, so a busy state still shows the
                    // confirmation before nothing happens.
                    if (currActionTask != ActionTask.None) return;
                    if (!checkValid()) return;
                    currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                    currActionTask = ActionTask.Delete;
                    if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // The four row values plus unit, year and month identify the record to
                        // delete in the stored procedure.
                        string ma_bpht = r.Cells["ma_bpht"].Value.ToString().Trim();
                        string lsx = r.Cells["so_lsx"].Value.ToString().Trim();
                        string ma_sp = r.Cells["ma_sp"].Value.ToString().Trim();
                        string loai_yt = r.Cells["loai_yt"].Value.ToString().Trim();

                        SqlCommand cmd = new SqlCommand("[COSXLSX-COTLHT_F8]");
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
                        cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                        cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = lsx;
                        cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                        cmd.Parameters.Add("@loai_yt", SqlDbType.Char).Value = loai_yt;
                        // m_year and m_month are strings sent as Decimal parameters, so they must
                        // hold numeric text when the command runs.
                        cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_year;
                        cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_month;

                        // Refresh only when the procedure reports affected rows; with 0 the grid
                        // is left as it was.
                        if (SysObj.ExcuteNonQuery(cmd) > 0)
                        {
                            // Remember the position before reloading so the cursor stays near
                            // where the deleted row was.
                            int index = oBrowse.DataGrid.ActiveRecord.Index;
                            dt = StartUp.SysObj.ExcuteReader(new SqlCommand(textCmd)).Tables[0];
                            oBrowse.DataGrid.DataSource = dt.DefaultView;
                            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            (Action)(() =>
                            {
                                // If the old index still exists, select the row that moved into
                                // it; otherwise select the last row. Example: deleting index 4 of
                                // 5 rows leaves 4 rows, so index 3 is chosen; an empty grid
                                // selects nothing.
                                if (index <= oBrowse.DataGrid.Records.Count - 1)
                                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
                                else
                                {
                                    if (oBrowse.DataGrid.Records.Count > 0)
                                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                                }
                            }));
                            SetEnableButtonCopy();
                        }
                        // The action is cleared here whatever the procedure returned, because no
                        // detail window is opened whose Closed event would clear it.
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(2210, SysObj, "Không có quyền xóa [" + TableName.ToString() + "]", SysObj.GetSysVar("M_FAST_VER").ToString()
                            , MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
            }
        }
        // Dung cho hien thi xoa, sua
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            // Builds a ';'-joined string of the record's key column values in SqlTableKey order,
            // trimmed. Example: so_lsx "L01 ", ma_sp "SP1" gives "L01;SP1". Null columns are
            // skipped, so the output can hold fewer parts than there are keys; a null record or
            // item gives an empty string.
            if (r != null && r.DataItem != null)
            {
                string[] SqlTableKeyArr = SqlTableKey.Split(';');
                string sqlFilter = string.Empty;

                for (int i = 0; i < SqlTableKeyArr.Length; i++)
                {
                    string str = SqlTableKeyArr[i];
                    if ((r.DataItem as DataRowView)[SqlTableKeyArr[i]] != DBNull.Value)
                        sqlFilter += ((r.DataItem as DataRowView)[SqlTableKeyArr[i]]).ToString().Trim() + ";";
                }
                // Removes the trailing ';' only when the text is longer than 2 characters, so a
                // single one-character value stays as "A;".
                if (sqlFilter.Length > 2)
                    sqlFilter = sqlFilter.Substring(0, sqlFilter.Length - 1);
                return sqlFilter;
            }
            else return string.Empty;
        }

        // FUNCTION: Create SQL Filter by SqlTableKey & SqlTableKeyValue
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            // Turns matching key and value lists into a WHERE fragment. Example: "so_lsx;ma_sp"
            // with "L01;SP1" gives " so_lsx = 'L01' and ma_sp = 'SP1' ". The value list must have
            // at least as many parts as the key list, or the index goes out of range.
            string[] SqlTableKeyArr = _listSqlKey.Split(';');
            string[] SqlTableKeyValueArr = _listSQlKeyValue.Split(';');
            string sqlFilter = "";
            for (int i = 0; i < SqlTableKeyArr.Length; i++)
            {
                sqlFilter += " " + SqlTableKeyArr[i] + " = '" + SqlTableKeyValueArr[i] + "' and";
            }

            if (sqlFilter.Length > 3)
            {
                // Cuts the final "and"; the space before it stays in the result.
                sqlFilter = sqlFilter.Substring(0, sqlFilter.Length - 3);
                return sqlFilter;
            }
            else return string.Empty;
        }


        /// <summary>
        /// Result set currently shown in the grid; it is replaced each time textCmd is run again.
        /// </summary>
        public static System.Data.DataTable dt = new System.Data.DataTable();
        /// <summary>
        /// Single shared busy flag: set by each action handler, cleared by window_Closed, after
        /// delete, or when permission is denied.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        /// <summary>
        /// Working year and month as text; the year starts empty, which checkValid rejects until
        /// another form sets it.
        /// </summary>
        public static string m_year = "";
        public static string m_month = "0";
        public static int M_ROUND;
        public static string M_MA_DVCS = "";
        /// <summary>
        /// Key column names separated by ';'; their order fixes the order of values in
        /// currSqlTableKeyValue.
        /// </summary>
        public static string SqlTableKey = "so_lsx;ma_sp";
        public static string SqlTableObjectName = "ten_sp";
        public static string preFilter = "1=1 ";
        /// <summary>
        /// Table name shown in the delete-permission message.
        /// </summary>
        public static string TableName = "[cosxlsx-cdspdd]";
        public static string filterParameter = "";
        public static string M_IP_SL = "";

        // FUNCTION: Add, Edit, Delete, View
        private void showWindow()
        {
            // Permission is checked against the specific action (view, add, edit, copy) for this
            // menu.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                // Create window instance
                NewFrm window = new NewFrm();
                window.Title = LorlaNor.SysFunc.Cat_Dau(titleWindow);

                // Switch case add, edit, delete
                switch (currActionTask)
                {
                    case ActionTask.View:
                        // View opens read-only; every other action shown opens editable.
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

                // Add ClosedEvent to Re-enable Menu
                window.Closed += new EventHandler(window_Closed);

                // Show Window
                window.ShowDialog();
                // nếu true thì bind lại browse
                if (window.isok)
                {
                    // After a save, run the command again and find the saved row by workshop,
                    // order, product and cost type taken from the form's text boxes.
                    dt = SysObj.ExcuteReader(new SqlCommand(textCmd)).Tables[0];
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    if(dt.DefaultView.Count > 0)
                    {
                        int currentIndex = 0;
                        for (int i = 0; i < dt.DefaultView.Count; i++)
                        {
                            if (window.txtLSX.Text.Trim().ToString().Equals(dt.DefaultView[i]["so_lsx"].ToString().Trim()) && window.txtMaSP.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_sp"].ToString().Trim())
                            && window.txtMaPX.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_bpht"].ToString().Trim()) && window.txtLoaiYT.Text.Trim().ToString().Equals(dt.DefaultView[i]["loai_yt"].ToString().Trim()))
                            {
                                // If no row matches, currentIndex stays 0 and the first row
                                // becomes active.
                                currentIndex = i;
                                break;
                            }
                        }
                        // Deferred to Background priority so the grid has built its records from
                        // the new source before Records[currentIndex] is read.
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                (Action)(() =>
                                                                {
                                                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[currentIndex] as DataRecord;
                                                                }));
                    }
                    SetEnableButtonCopy();
                }
            }
            else
            {
                ExMessageBox.Show(2215, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                // No window opens, so no Closed event will fire; the flag must be cleared here.
                currActionTask = ActionTask.None;
            }
            // Return keyboard focus to the browse window after the dialog or message.
            oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }


        /// <summary>
        /// Counts rows in the quantity table for the given year, month, workshop, order, product,
        /// cost type and the current unit, and returns true if at least one exists. Null arguments
        /// are sent as empty strings. Any database or parse error is rethrown with the prefix
        /// "SQLERROR: " and the full original exception text.
        /// </summary>
        public static bool CheckExist(string nam, string thang, string maPX, string lsx, string maSP, string loaiYT)
        {
            string sql;
            sql = "SELECT COUNT(*) FROM [cosxlsx-cdspdd] " +
                  "WHERE nam = @nam AND thang = @thang" +
                  " AND ma_bpht = @ma_bpht AND so_lsx = @so_lsx AND ma_sp = @ma_sp AND loai_yt = @loai_yt" +
                  " AND ma_dvcs = @ma_dvcs ";


            SqlCommand cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@nam", SqlDbType.VarChar).Value = nam ?? "";
            cmd.Parameters.Add("@thang", SqlDbType.VarChar).Value = thang ?? "";
            cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = maPX ?? "";
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = lsx ?? "";
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP ?? "";
            cmd.Parameters.Add("@loai_yt", SqlDbType.VarChar).Value = loaiYT ?? "";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs ?? "";

            try
            {
                object val;
                val = SysObj.ExcuteScalar(cmd);
                return (int.Parse(val.ToString()) > 0);
            }
            catch (Exception ex)
            {
                throw new Exception("SQLERROR: " + ex);
            }

        }


        /// <summary>
        /// Saves one closing WIP quantity through stored procedure COSXLSX-COTLHT_F3 for the
        /// current unit, year and month, returning the affected row count. The seek and moiSua
        /// values are passed through to the procedure unchanged. Errors are rethrown with the
        /// "SQLERROR: " prefix.
        /// </summary>
        public static int Them_SuaSoLuongSPDDCuoiKy(string maPX, string lsx, string maSP, string loaiYT, decimal slDD, decimal tlht, decimal slqd, string seek, string moiSua)
        {
            SqlCommand cmd = new SqlCommand("[COSXLSX-COTLHT_F3]");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
            cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = maPX;
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = lsx;
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP;
            cmd.Parameters.Add("@loai_yt", SqlDbType.VarChar).Value = loaiYT;
            cmd.Parameters.Add("@sl_dd", SqlDbType.Decimal).Value = slDD;
            cmd.Parameters.Add("@tl_ht", SqlDbType.Decimal).Value = tlht;
            cmd.Parameters.Add("@sl_qd", SqlDbType.Decimal).Value = slqd;
            cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_year;
            cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_month;
            // M_User_Id is an int sent as a VarChar parameter, so it travels as its text form.
            cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = M_User_Id;
            cmd.Parameters.Add("@seek", SqlDbType.VarChar).Value = seek;
            cmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = moiSua;
            try
            {
                int rs = 0;

                rs = SysObj.ExcuteNonQuery(cmd);
                return rs;
            }
            catch (Exception ex)
            {
                throw new Exception("SQLERROR: " + ex);
            }
        }


        //----------------------------------------------------------------------------
        //Xử lí lấy cha cho popup
        public static DependencyObject GetParent(DependencyObject obj)
        {
            // Walks up the visual tree until it reaches a Window; returns null if the element has
            // no Window ancestor, for example when it is not yet in a visual tree.
            if (obj == null) return null;

            if (obj is Window) return obj;

            return GetParent(VisualTreeHelper.GetParent(obj));
        }
        //----------------------------------------------------------------------------
        // Xóa row theo key
        private void deleteRowByKey(string tableName, string strKey, string key, System.Data.DataTable dt, SysLib.SysObject SysObj)
        {
            // Deletes the active row in the database through ListFunc, then removes it from the
            // local table and rebinds, instead of running the full query again.
            if (oBrowse.ActiveRecord != null)
            {
                // get index
                int index = oBrowse.ActiveRecord.Index;
                // DataItemIndex points into the source table, unlike Index, which is the grid
                // position; the table row must be taken by DataItemIndex.
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                // backup visibleIndex
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // xóa dòng
                int result = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                // Only a positive delete count changes the local table; otherwise the grid stays
                // as it was.
                if (result >= 1)
                {
                    dt.Rows[dataItemIndex].Delete();
                    // AcceptChanges removes the Deleted row for good so the rebound view no longer
                    // counts it.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // set lại record cũ
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        (Action)(() =>
                        {
                            // nếu có dòng
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                                // nếu ko
                            else
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            // A second pass after the first selection: if the chosen record ends
                            // up hidden (VisibleIndex -1), fall back to the last filtered record.
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                (Action)(() =>
                                                                {
                                                                    if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                                                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                                                }));
                        }));
                }
            }
        }
    }

    /// <summary>
    /// Masked editor that blocks some editing keys and closes its host window on Escape.
    /// </summary>
    public class CustomMaskedTextBox : MaskedTextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only unmodified keys are filtered; Ctrl, Shift or Alt combinations go to the base
            // editor.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Space)
                {
                    // Space is swallowed only in read-only mode; in edit mode it reaches the
                    // editor.
                    if (IsReadOnly == true)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    // Backspace and Delete are always swallowed when no modifier is held, so they
                    // never reach the base editor.
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // Nếu nhấn phím Esc thì Exit khỏi Form
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                DependencyObject parent;
                // Finds the window that contains this editor; the base key-up handler still runs
                // after Close.
                parent = StartUp.GetParent(this);
                if (parent != null)
                {
                    (parent as Window).Close();
                }
            }
            base.OnPreviewKeyUp(e);
        }

    }
}
