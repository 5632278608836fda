/*
 * Shows a browse grid of opening work-in-progress product quantities for the unit's year and
 * month, loaded by the stored procedure named in the menu's command row, and opens NewFrm modally
 * to view, edit, add or copy a row. Shared static state links the steps: Run fills the period and
 * system variables, textCmd holds the reload query, and currActionTask is a one-at-a-time gate
 * that each handler checks for None and then sets, and that window_Closed or the delete path
 * resets. After a successful save or delete the table is requeried, rebound to the grid, and a row
 * is reselected on a deferred dispatcher pass. Static helpers check for an existing record and
 * call the insert/update procedure, and CustomMaskedTextBox restricts editing keys and closes its
 * window on Escape.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;
using SysLib;
using LorlaNor.SM.FormBrowse1;
using SmReport;
using LordeVik;

using JalroTra;
using System.Windows.Threading;
using System.Data.Odbc;

namespace COSXLSX.COTLHT
{
    /// <summary>
    /// Entry point for this screen; Run must execute first because it sets the static fields (user,
    /// period, unit filter, command row) that the other members and the static helpers read.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Single browse window created in Run and used by every handler to read the active record
        /// and rebind data.
        /// </summary>
        public static FormBrowse1 oBrowse;

        /// <summary>
        /// Semicolon-separated key columns; GetCurrKeyValueToString reads them in this order to
        /// build currSqlTableKeyValue, e.g. "L01;SP1".
        /// </summary>
        public static string SqlTableKey = "so_lsx;ma_sp";
        public static string SqlTableObjectName = "ten_sp";
        public static string TableName = "[cosxlsx-cdspdd]";

        private string strBrowse = "";
        private string textCmd = "";

        /// <summary>
        /// Current result of textCmd; it is replaced, not merged, on every reload, so the grid's
        /// DataSource must be rebound to the new DefaultView afterwards.
        /// </summary>
        public static DataTable dt = new DataTable();

        /// <summary>
        /// Gate for modal actions: handlers refuse to start while it is not None, which keeps a
        /// repeated key or button press from opening a second window.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty; //tiêu đề của cửa sổ add or edit
        public static bool IsLoadFromLookUp = false;

        public static int M_User_Id = 0;
        public static string M_GT_PX_DD_YT = "";

        public static string m_loai_yt = "1";
        public static string m_year = "";
        public static string m_month = "0"; // truyen vao store
        public static string M_SO_CT = "";
        public static string M_MA_KH = "";
        public static string M_TK = "";
        public static string M_MA_NT = "";
        public static DateTime M_NGAY_KY1, M_NGAY_KS;
        public static int M_ROUND = 0;

        public static string M_MA_DVCS = "";

        public static string preFilter = "1=1 ";
        public static string filterParameter = "";

        public static string M_IP_TIEN = "";
        public static string M_IP_SL = "";

        private static DataRow CommandInfo;

        ToolBarButton btnCopy;

        public override void Run()
        {
            Namespace = "COSXLSX.COTLHT";

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_MA_KH = SysObj.GetSysVar("M_MA_KH").ToString();
            M_GT_PX_DD_YT = SysObj.GetOption("M_GT_PX_DD_YT").ToString();
            M_TK = SysObj.GetSysVar("M_TK").ToString();
            M_MA_NT = SysObj.GetSysVar("M_MA_NT").ToString();
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            M_User_Id = System.Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_ROUND = (int)SysObj.GetSysVar("M_ROUND");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();

            // Year is taken from the period start M_NGAY_KY1 and fed to both the browse query and
            // the @nam parameters.
            m_year = System.Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1")).Year.ToString();

            // Builds the argument list appended after the procedure name; single quotes in ma_dvcs
            // are doubled so the value stays one SQL string literal, and a null unit becomes ''.
            // Result looks like " @year = Y, @month = 0, @ma_dvcs = 'X'".
            filterParameter = " @year = " + m_year + ",";
            filterParameter += " @month = " + m_month + ",";
            filterParameter += " @ma_dvcs = '" + (SysObj.M_ma_dvcs ?? "").Replace("'", "''") + "'";

            // textCmd is kept in a field because the delete and save paths rerun this exact query
            // to refresh the grid.
            textCmd = "EXEC [" + CommandInfo["Store_Proc"].ToString().Trim() + "]";

            if (filterParameter != "")
            {
                textCmd += filterParameter;
            }

            // Only the first result set of the procedure is used as the grid source.
            dt = SysObj.ExcuteReader(new SqlCommand(textCmd)).Tables[0];

            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            // Browse layout depends on language: "E" selects EBrowse1, anything else VBrowse1; the
            // title uses bar for "V" and bar2 otherwise.
            if (M_LAN == "E") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            //Đăng ký sự kiện

            //F2 - XEM
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);

            //F3 - SỬA
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            // Toolbar commands route to the same F-key handlers with null sender and args, so both
            // paths share one set of checks.
            oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(v_Sua);

            //F4 - THÊM MỚI
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(v_Them);

            //F8 - XÓA
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);

            // The Ctrl+F4 copy shortcut is detected here at window level, in the preview phase
            // before the grid handles the key.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

            //Add Button Copy
            btnCopy = new ToolBarButton { Text = "Copy", Name = "btnCopy", ToolTip = "Ctrl + F4", ImagePath = @"Images\Copy.png", BorderBrush = null };
            btnCopy.Click += new RoutedEventHandler(btnCopy_Click);

            // The Copy button is added only when the toolbar contains an element named tbList;
            // inserted at index 2 it sits after the first two items. Without it Ctrl+F4 still
            // works.
            var tbList = oBrowse.frmBrw.ToolBar.FindName("tbList") as ToolBar;
            if (tbList != null)
            {
                tbList.Items.Insert(2, btnCopy);
            }

            // Initial enable state follows whether the grid has any records.
            SetEnableButtonCopy();

            //Thoát
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            oBrowse.frmBrw.LanguageID = "COSXLSX.COTLHT_2";

            //Hiển thị cửa sổ
            oBrowse.ShowDialog();
            // Closes the whole application when this screen runs as its own process rather than
            // inside the ZalnoVel host.
            if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) Application.Current.Shutdown();

        }

        /// <summary>
        /// Deferred at Background priority so the check runs after the grid has built records for
        /// its current DataSource; an empty grid disables Copy.
        /// </summary>
        private void SetEnableButtonCopy()
        {
            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0)
                    btnCopy.IsEnabled = false;
                else
                    btnCopy.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Uses Keyboard.IsKeyDown for both keys, so the order of pressing Ctrl and F4 does not
        /// matter; setting Handled keeps the key from reaching the grid.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F4) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (currActionTask != SmDefine.ActionTask.None)
                    return;

                currActionTask = SmDefine.ActionTask.Copy;
                titleWindow = M_LAN.Equals("V") ? "Thêm số lượng dở dang ban đầu" : "Add opening WIP product quantity";
                showWindow();

                e.Handled = true;
            }
        }

        #region ---------- BUTTON  F2, F3, F4, F8 ----------

        /// <summary>
        /// View needs an active record; the key of that row is stored in the shared
        /// currSqlTableKeyValue before showWindow opens the form.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord row = oBrowse.ActiveRecord;
            if (row != null)
            {
                if (currActionTask != SmDefine.ActionTask.None)
                    return;

                currActionTask = SmDefine.ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = M_LAN.Equals("V") ? "Xem số lượng dở dang ban đầu" : "View opening WIP product quantity";
                showWindow();
            }
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Same as view but the form opens editable; with no active record nothing happens.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord row = oBrowse.ActiveRecord; ;
            if (row != null)
            {
                if (currActionTask != SmDefine.ActionTask.None)
                    return;

                currActionTask = SmDefine.ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = M_LAN.Equals("V") ? "Sửa số lượng dở dang ban đầu" : "Edit opening WIP product quantity";
                showWindow();
            }
        }

        /// <summary>
        /// Copy records no key here, so currSqlTableKeyValue keeps whatever the last view, edit or
        /// delete stored.
        /// </summary>
        void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;

            currActionTask = SmDefine.ActionTask.Copy;
            titleWindow = M_LAN.Equals("V") ? "Thêm số lượng dở dang ban đầu" : "Add opening WIP product quantity";
            showWindow();
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Add needs no active record and, like Copy, leaves currSqlTableKeyValue untouched.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;

            currActionTask = SmDefine.ActionTask.AddNew; 
            titleWindow = M_LAN.Equals("V") ? "Thêm số lượng dở dang ban đầu" : "Add opening WIP product quantity";
            showWindow();
        }


        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Only records whose RecordType is DataRecord can be deleted; the confirmation is asked
        /// before the action gate is checked, so a No answer leaves the state unchanged.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord activeRecord = oBrowse.ActiveRecord;
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                if (ExMessageBox.Show(2145, SysObj, "Có chắc chắn xóa không ?",
                    SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (currActionTask != SmDefine.ActionTask.None)
                        return;

                    currSqlTableKeyValue = GetCurrKeyValueToString(activeRecord, SqlTableKey);

                    currActionTask = SmDefine.ActionTask.Delete;
                    // Permission is checked with currActionTask already set to Delete; both
                    // outcomes reset the gate to None here, since no window is opened and
                    // window_Closed will not run.
                    if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // These four cell values, together with the unit, year and month, identify
                        // the row for the delete procedure.
                        string ma_bpht = activeRecord.Cells["ma_bpht"].Value.ToString().Trim();
                        string so_lsx = activeRecord.Cells["so_lsx"].Value.ToString().Trim();
                        string ma_sp = activeRecord.Cells["ma_sp"].Value.ToString().Trim();
                        string loai_yt = activeRecord.Cells["loai_yt"].Value.ToString().Trim();

                        SqlCommand cmd = new SqlCommand("[COSXLSX-COTLHT_F8]");//proc delete
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
                        cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                        cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                        cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                        cmd.Parameters.Add("@loai_yt", SqlDbType.Char).Value = loai_yt;
                        cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = m_year;
                        cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = m_month;

                        // Grid refresh happens only when the procedure reports at least one
                        // affected row; otherwise the grid is left as it is.
                        if (SysObj.ExcuteNonQuery(cmd) > 0)
                        {
                            // Position is saved before rebinding so the selection can return to
                            // the same index. Example: with 5 rows and index 4 deleted, 4 rows
                            // remain, 4 > 3, so the last row (index 3) becomes active; deleting
                            // index 1 selects the new row at index 1.
                            int index = oBrowse.DataGrid.ActiveRecord.Index;

                            dt = SysObj.ExcuteReader(new SqlCommand(textCmd)).Tables[0];
                            oBrowse.DataGrid.DataSource = dt.DefaultView;

                            // Deferred so Records reflects the rebound DataSource; an empty grid
                            // is left with no active record.
                            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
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

                        currActionTask = SmDefine.ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(2150, SysObj, "Không có quyền xóa [" + TableName + "]",
                            SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                        currActionTask = SmDefine.ActionTask.None;
                    }

                }
            }
        }

        /// <summary>
        /// Builds the key string from the bound DataRowView: each column in SqlTableKey is trimmed
        /// and joined with ';', and DBNull columns are skipped entirely, so the string then holds
        /// fewer parts. Example: so_lsx "L01 " and ma_sp "SP1" give "L01;SP1;" and then "L01;SP1".
        /// A null record or data item returns an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null)
            {
                if (r.DataItem != null)
                {
                    string[] tmp = SqlTableKey.Split(';');
                    string s = string.Empty;
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        string str = tmp[i];
                        if ((r.DataItem as DataRowView)[tmp[i]] != DBNull.Value)
                            s += (r.DataItem as DataRowView)[tmp[i]].ToString().Trim() + ";";
                    }

                    // The trailing separator is cut only when the string is longer than two
                    // characters.
                    if (s.Length > 2)
                        s = s.Substring(0, s.Length - 1);
                    return s;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns parallel ';' lists of columns and values into an AND condition by pairing entries
        /// by position and dropping the final "and". Example: ("so_lsx;ma_sp", "L01;SP1") gives "
        /// so_lsx = 'L01' and ma_sp = 'SP1' ". More keys than values throws
        /// IndexOutOfRangeException; extra values are ignored.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] _arListSqlKey = _listSqlKey.Split(';');
            string[] _arListSQlKeyValue = _listSQlKeyValue.Split(';');
            string sqlFilter = "";

            for (int i = 0; i < _arListSqlKey.Length; i++)
            {
                sqlFilter += " " + _arListSqlKey[i] + " = '" + _arListSQlKeyValue[i] + "' and";
            }

            if (sqlFilter.Length > 3)
            {
                sqlFilter = sqlFilter.Substring(0, sqlFilter.Length - 3);
                return sqlFilter;
            }

            else return string.Empty;
        }

        /// <summary>
        /// Deletes the active row in the database through ListFunc using the key columns in strKey,
        /// and on success removes it from the local table and rebinds instead of requerying.
        /// Selection is restored in two deferred passes: the first picks a filtered-in record by
        /// the old visible position or else the last one, the second moves to the last record if
        /// the chosen one has VisibleIndex -1.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int index = oBrowse.ActiveRecord.Index;
                int DataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;

                // DataItemIndex, not the grid index, addresses dt.Rows, because sorting or
                // filtering in the grid can change the display order.
                int kq = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[DataItemIndex], SysObj);
                if (kq >= 1)
                {
                    dt.Rows[DataItemIndex].Delete();
                    // AcceptChanges removes the row marked Deleted from the table, so it does not
                    // stay in Rows.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                        else
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        //refresh 
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }));
                }
            }
        }

        /// <summary>
        /// Opens NewFrm modally for the current action after a permission check; View opens
        /// read-only, while Edit, Copy and AddNew open editable. Because ShowDialog blocks,
        /// window_Closed has already reset the gate by the time isok is read.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm fr = new NewFrm();
                fr.Title = SysFunc.Cat_Dau(titleWindow);
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        fr.EnableEditMode(false);
                        break;
                    case SmDefine.ActionTask.Edit:
                        fr.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.Copy:
                        fr.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.AddNew:
                        fr.EnableEditMode(true);
                        break;
                }

                fr.Closed += new EventHandler(window_Closed);
                fr.ShowDialog();

                // isok from the form marks a saved change; only then is the grid requeried and the
                // saved row located by so_lsx, ma_sp, ma_bpht and loai_yt taken from the form's
                // text boxes.
                if (fr.isok)
                {
                    
                    dt = SysObj.ExcuteReader(new SqlCommand(textCmd)).Tables[0];
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    if (dt.DefaultView.Count > 0)
                    {
                        // If no row matches, index stays 0 and the first row is selected.
                        int index = 0;
                        for (int i = 0; i < dt.DefaultView.Count; i++)
                        {
                            if (fr.txtLSX.Text.Trim().ToString().Equals(dt.DefaultView[i]["so_lsx"].ToString().Trim())
                                && fr.txtMaSP.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_sp"].ToString().Trim())
                                && fr.txtMaPX.Text.Trim().ToString().Equals(dt.DefaultView[i]["ma_bpht"].ToString().Trim())
                                && fr.txtLoaiYT.Text.Trim().ToString().Equals(dt.DefaultView[i]["loai_yt"].ToString().Trim()))
                            {
                                index = i;
                                break;
                            }
                        }

                        // Deferred so Records exists for the new source before the selection is
                        // set.
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                        }));
                    }
                    
                    SetEnableButtonCopy();
                }
            }
            else
            {
                ExMessageBox.Show(2155, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]",
                    SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = SmDefine.ActionTask.None;
            }
            // Focus returns to the browse window on every path, including a refused permission.
            oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = SmDefine.ActionTask.None;
        }

        #endregion ---------- BUTTON  F2, F3, F4, F8 ----------

	
        #region --------- Hàm, StorProc bổ sung .. ---------

        /// <summary>
        /// Counts rows in [cosxlsx-cdspdd] matching all six arguments plus the current unit; null
        /// arguments become empty strings. Returns true when the count is above zero. Any failure
        /// is rethrown as a plain Exception whose message is "SQLERROR: " followed by the original
        /// exception text.
        /// </summary>
        public static bool CheckExist(string nam, string thang, string maPX, string lsx, string maSP, string loaiYT)
        {
            string strQuery = "SELECT COUNT(*) FROM [cosxlsx-cdspdd] WHERE nam = @nam AND thang = @thang AND ma_bpht = @ma_bpht AND so_lsx = @so_lsx AND ma_sp = @ma_sp AND loai_yt = @loai_yt AND ma_dvcs = @ma_dvcs ";
            SqlCommand cmd = new SqlCommand(strQuery) { CommandType = CommandType.Text };
            cmd.Parameters.Add("@nam", SqlDbType.VarChar).Value = nam ?? "";
            cmd.Parameters.Add("@thang", SqlDbType.VarChar).Value = thang ?? "";
            cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = maPX ?? "";
            cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = lsx ?? "";
            cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = maSP ?? "";
            cmd.Parameters.Add("@loai_yt", SqlDbType.VarChar).Value = loaiYT ?? "";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs ?? "";
            try
            {
                Object result = SysObj.ExcuteScalar(cmd);
                return int.Parse(result.ToString()) > 0 ? true : false; ;
            }
            catch (Exception ex)
            {
                throw new Exception("SQLERROR: " + ex);
            }
        }

        /// <summary>
        /// Sends one row to [COSXLSX-COTLHT_F3] with the quantities and the shared year, month and
        /// user id; seek and moiSua are passed to the procedure unchanged. Returns what
        /// ExcuteNonQuery returns, and errors are wrapped as in CheckExist.
        /// </summary>
        public static int Them_SuaSoLuongSPDDDauKy(string maPX, string lsx, string maSP, string loaiYT, decimal slDD, decimal tlht, decimal slqd, string seek, string moiSua)
        {
            //Thêm số lượng sản phẩm dở dang ban đầu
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
            cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = M_User_Id;
            cmd.Parameters.Add("@seek", SqlDbType.VarChar).Value = seek;
            cmd.Parameters.Add("@moi_sua", SqlDbType.Char).Value = moiSua;

            try
            {
                
                Int32 returnValue = 0;
                returnValue = SysObj.ExcuteNonQuery(cmd);
                
                return returnValue;
            }
            catch (Exception ex)
            {
                throw new Exception("SQLERROR: " + ex);
            }
        }

        /// <summary>
        /// Walks up the visual tree recursively until it reaches a Window, and returns null when
        /// the chain ends without one. CustomMaskedTextBox uses it to find the window to close.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null) return null;
            if (obj is Window) return obj;
            return GetParent(VisualTreeHelper.GetParent(obj));
        }
        #endregion ...
    }

    /// <summary>
    /// Masked text box that, with no modifier held, blocks Backspace and Delete always and Space
    /// only when read-only; with Ctrl or Shift held these keys pass through to the base class.
    /// </summary>
    public class CustomMaskedTextBox : MaskedTextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        if (this.IsReadOnly)
                        {
                            e.Handled = true;
                            return;
                        }
                        break;
                    case Key.Back:
                    case Key.Delete:
                        e.Handled = true;
                        return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Escape closes the enclosing window on key up; the base handler still runs afterwards.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                DependencyObject Win = StartUp.GetParent(this);
                if (Win != null)
                    ((Window)Win).Close();
            }
            base.OnPreviewKeyUp(e);
        }
    }
}
