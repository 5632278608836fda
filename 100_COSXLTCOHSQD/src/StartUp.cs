/*
 * Runs a maintenance screen for the [cosxlt-dmhssp] table. Run loads the command settings for
 * Menu_Id, shows StartFrm, fills a static DataTable from the command's stored procedure and shows
 * it in a FormBrowse1 grid. Keys and toolbar buttons lead to add, edit, delete and a
 * coefficient-copy action; add and edit open NewFrm through showWindow, and delete goes through
 * deleteRowByKey. The static currActionTask works as a busy flag shared by the handlers: they
 * return early unless it is None, and it is reset when NewFrm closes, when permission is refused
 * or after a delete. Extend_oBrowse_Command opens the same add and edit forms for callers outside
 * the grid.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SysLib;

namespace COSXLT.COHSQD
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// SqlTableKey lists the key columns separated by ';'. GetCurrKeyValueToString and
        /// CreateSqlfilter both walk it in this order, so key value strings must list their values
        /// in the same order.
        /// </summary>
        public static string sqlTableName = "[cosxlt-dmhssp]", sqlTableView = "[v_cosxlt-dmhssp]";
        public static string SqlTableKey = "ma_sp;nam";
        public static string SqlTableObjectName = "ten_sp";
        public static string TableName = "[cosxlt-dmhssp]";
        public static DataTable dt = new DataTable();
        public static FormBrowse1 oBrowse;
        /// <summary>
        /// Shared busy state: any value other than None makes the action handlers ignore new
        /// requests.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static string ma_sp = "";
        public static string M_MA_DVCS = "";
        public static SqlCommand cmd = new SqlCommand();
        public static string preFilter = "1=1 ";
        public static DateTime M_NGAY_KY1, M_NGAY_KS;
        /// <summary>
        /// Row describing the current menu command. Its bar/bar2, store_proc and VBrowse1/EBrowse1
        /// columns supply the title, the data procedure and the grid layout.
        /// </summary>
        private static DataRow CommandInfo;
        public static decimal nam;

        public override void Run()
        {
            Namespace = "COSXLT.COHSQD";

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // The title comes from bar in Vietnamese mode (M_LAN "V") and from bar2 otherwise.
            titleWindow = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

            // The value goes through Convert.ToInt16, so a user_id outside the Int16 range throws
            // OverflowException and aborts Run.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

            StartFrm sf = new StartFrm() { Title = titleWindow };
            sf.ShowDialog();

            // This runs after StartFrm closes, so whatever nam holds at that point is the value
            // passed to the stored procedure as @Nam.
            cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Nam";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            dt = SysObj.ExcuteReader(cmd).Tables[0];

            // The browse layout string defaults to the Vietnamese one and is replaced by the
            // English one when M_LAN is "E".
            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            if (M_LAN.Equals("E"))
                strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            //Set Event for Browse: 
            //F3, F4, F8
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleWindow;
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(v_Sua);

            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(v_Them);

            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);

            oBrowse.frmBrw.KeyDown += new KeyEventHandler(frmBrw_KeyDown);

            ToolBarButton btnF10 = new ToolBarButton();
            btnF10.Text = "Chuyển định mức";
            btnF10.Name = "btnTong";
            btnF10.ToolTip = "F10";
            btnF10.ImagePath = @"Images\PreView.png";
            btnF10.BorderBrush = null;
            btnF10.Click += new RoutedEventHandler(btnF10_Click);

            // The F10 button is added only if the toolbar contains an element named tbList;
            // otherwise the action is still reachable through the F10 key.
            System.Windows.Controls.ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbList") as System.Windows.Controls.ToolBar;

            if (tb != null)
            {
                tb.Items.Add(btnF10);

            }


            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            oBrowse.frmBrw.LanguageID = "COSXLT.COHSQD_4";
            oBrowse.ShowDialog();
            // When hosted inside ZalnoVel the host stays alive; standalone, closing the browse
            // ends the application.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                App.Current.Shutdown();
        }

        void frmBrw_KeyDown(object sender, KeyEventArgs e)
        {
            // WPF reports F10 as a system key, so it is read from SystemKey rather than Key.
            // Ctrl+N, with the left Ctrl key only, opens the add form like F4.
            if (e.SystemKey == Key.F10)
                oBrowse_F10(sender, e);
            else if (e.Key == Key.N && Keyboard.IsKeyDown(Key.LeftCtrl))
                oBrowse_F4(sender, e);
        }

        void btnF10_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F10(null, null);
        }

        void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        void oBrowse_F10(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;

            KetSyvario kc = new KetSyvario();
            kc.sysObj = SysObj;
            kc.ShowDialog();
            if (KetSyvario.flag == true)
            {
                string column1 = "he_so";
                string column2 = "he_so";

                if (KetSyvario.tuKy < 10)
                    column1 = "he_so0";

                if (KetSyvario.sangKy < 10)
                    column2 = "he_so0";

                column1 += KetSyvario.tuKy.ToString();
                column2 += KetSyvario.sangKy.ToString();

                string strSQLConmmand = "update [cosxlt-dmhssp] set " + column2 + " = " + column1;
                strSQLConmmand += " where nam = @nam";

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = strSQLConmmand;
                cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;                

                // The dialog closes before the update runs. Grid cells are refreshed in memory
                // only when the update reports at least one affected row; each record's column1
                // value is then copied into column2, so the grid matches the database without a
                // reload.
                kc.Close();
                if (SysObj.ExcuteNonQuery(cmd) > 0)
                {
                    for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
                    {
                        DataRecord dt = oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                        dt.Cells[column2].Value = dt.Cells[column1].Value;
                    }
                }
            }
        }

        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Edit works only on the active grid record. It stores that record's key string in
        /// currSqlTableKeyValue before showWindow opens NewFrm.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord != null)
            {
                if (currActionTask != ActionTask.None) return;

                currActionTask = ActionTask.Edit;

                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);

                NotifyStr = M_LAN.Equals("V") ? "Sửa khai báo hệ số quy đổi sản phẩm" : "Edit";
                titleWindow = SysFunc.Cat_Dau(NotifyStr);

                showWindow();
            }
        }

        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Add needs no selected record; it only claims the busy flag and opens the form.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.Add;

            NotifyStr = M_LAN.Equals("V") ? "Thêm khai báo hệ số quy đổi sản phẩm" : "Add";
            titleWindow = SysFunc.Cat_Dau(NotifyStr);

            showWindow();
        }

        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            // The confirmation comes first and defaults to No. The active record and the busy flag
            // are checked only after the user answers Yes.
            if (ExMessageBox.Show(2965, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                if (oBrowse.ActiveRecord != null)
                {
                    if (currActionTask != ActionTask.None) return;

                    currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                    currActionTask = ActionTask.Delete;

                    // On refusal the flag is reset here; on success it is reset after
                    // deleteRowByKey returns, whether or not a row was removed.
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Replaces dt with a copy of its default view's rows, in view order.
                        // deleteRowByKey then indexes this copy with the active record's
                        // DataItemIndex.
                        dt = dt.DefaultView.ToTable();
                        deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);

                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(2684, SysObj, "Không có quyền xóa!", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        currActionTask = ActionTask.None;
                    }
                }
        }

        /// <summary>
        /// Builds the record's key string by reading each SqlTableKey column from the underlying
        /// DataRowView, trimming it and joining the values with ';'. Example: ma_sp "SP01 " and nam
        /// 2024 give "SP01;2024;", and the trailing separator is cut to give "SP01;2024". DBNull
        /// columns are skipped. A null record or null data item yields an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] sqlTblKeySplit = SqlTableKey.Split(';');
                string resultStr = string.Empty;
                for (int i = 0; i < sqlTblKeySplit.Length; i++)
                {
                    if ((r.DataItem as DataRowView)[sqlTblKeySplit[i]] != DBNull.Value)
                        resultStr += (r.DataItem as DataRowView)[sqlTblKeySplit[i]].ToString().Trim() + ";";
                }

                if (resultStr.Length > 2) resultStr = resultStr.Substring(0, resultStr.Length - 1);

                return resultStr;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Turns parallel key and value lists into a WHERE clause fragment and doubles any single
        /// quotes inside the values. Example: keys "ma_sp;nam" with values "SP'1;2024" give " ma_sp
        /// = 'SP''1' and nam = '2024' " once the final "and" is cut. The value list needs at least
        /// as many parts as the key list, or the indexing throws.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string Filter;
            string[] SqlKey = _listSqlKey.Split(';');
            string[] SQlKeyValue = _listSQlKeyValue.Split(';');
            Filter = "";
            for (int i = 0; i < SqlKey.Length; i++)
            {
                Filter = Filter + " " + SqlKey[i] + " = '" + SQlKeyValue[i].Replace("'", "''") + "' and";
            }
            if (Filter.Length > 3)
            {
                Filter = Filter.Substring(0, Filter.Length - 3);
                return Filter;

            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Lets outside callers open the add or edit form directly, after a permission check for
        /// Mode. Add loads an empty table with the view's columns (where 1=0). Edit loads the rows
        /// matching Current_Ma_kh, which must be a ';'-separated value string in SqlTableKey order.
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
                            StartUp.SysObj = SysObj;
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "thêm mới " : "Add ";

                            showWindow();

                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }

                        break;

                    case ActionTask.Edit:
                        try
                        {
                            StartUp.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;

                            SqlCommand selectCmd = new SqlCommand("select * from " + sqlTableView + " where " + CreateSqlfilter(SqlTableKey, Current_Ma_kh));

                            selectCmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(selectCmd).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "sửa thông tin" : "Edit";

                            showWindow();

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
                // Only Add and Edit have a refusal message; the flag is reset for every mode.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(2990, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;

                    case ActionTask.Edit:
                        ExMessageBox.Show(2995, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }

                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active record's row from the database first, and changes the local table
        /// only if at least one row was deleted. After the rebind, the selection is restored in
        /// work queued at Background priority, so it runs after pending work of higher priority.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj) //strKey phân cách bằng ';'
        {
            if (oBrowse.ActiveRecord != null)
            {
                int index;

                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                index = oBrowse.ActiveRecord.Index;
                int dataItemIndex = oBrowse.ActiveRecord.DataItemIndex;

                int n = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataItemIndex], SysObj);
                if (n < 1)
                    return;

                dt.Rows[dataItemIndex].Delete();
                dt.AcceptChanges();

                oBrowse.DataGrid.DataSource = dt.DefaultView;

                // Selects the record just above the deleted position, clamped to the first record.
                // Example: deleting visible row 5 with 8 rows left selects element 4. If the
                // position is past the end, the last record is chosen.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (visibleIndex < oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count())
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                    else
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                    // A second background pass falls back to the last record if the chosen one
                    // turned out not to be visible (VisibleIndex -1).
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    }));
                }));
            }
        }

        /// <summary>
        /// Opens NewFrm for the current action after a permission check. The title is set for Edit,
        /// Save and Add, and View opens read-only. window_Closed resets the flag, or this method
        /// resets it when permission is refused. In both cases focus returns to the browse window
        /// when it exists.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm NFrm = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        NFrm.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        NFrm.Title = titleWindow; NFrm.EnableEditMode(true);
                        break;

                    case ActionTask.Save:
                        NFrm.Title = titleWindow; NFrm.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        NFrm.Title = titleWindow; NFrm.EnableEditMode(true);
                        break;
                }
                NFrm.Closed += new EventHandler(window_Closed);
                NFrm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(3000, SysObj, "Không có quyền [" + NotifyStr.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        private string strBrowse = "";
        private string NotifyStr = string.Empty;
    }
}
