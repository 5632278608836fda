/*
 * Runs a fixed-asset list screen. Run first shows StartFrm to pick a unit code, then opens a
 * FrameBrowse over dmts filtered to that unit. Add, edit, copy, delete and change-code keys and
 * toolbar commands are wired only when the menu parameter is "KBTS". The actions share static
 * state: currActionTask lets only one action run at a time, currSqlTableKey holds the selected
 * so_the_ts, and titleWindow holds the dialog caption. showWindow loads the record through
 * LoadFATS into StartUpTrans.DsTrans, opens FrmFATS, then refreshes the browse or stores
 * LastEditRow. Extend_oBrowse_Command drives the same dialog from outside the browse.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using JalroTra;
using LorlaNor.SM.FrameBrowse;
using SmVoucherLib;
using System.Windows.Input;
using Sysfunc = LorlaNor.SysFunc;
using LordeVik;
using SmReport;

namespace GALMEVAN
{
    public class StartUp : StartUpTrans
    {
        public static string sqlTableName = "dmts";
        public static string sqlTableCTName = "ctdmts";
        public static string sqlTableCTCTName = "ctctts";
        public static string sqlTableCTBPName = "ctbpts";
        public static string sqlTableView = "v_dmts";
        public static string SqlTableKey = "so_the_ts";
        public static string SqlTableObjectName = "ten_tk0";

        /// <summary>
        /// Set by Sua to the trimmed so_the_ts of the row being edited, just before showWindow
        /// opens the dialog.
        /// </summary>
        public static string ma_ts_old = string.Empty;
        public static object ngay_kh;

        /// <summary>
        /// Guard shared by every action. Each one returns early unless this is None. showWindow,
        /// Xoa and the failure paths set it back to None afterwards.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey   = string.Empty;
        public static string titleWindow       = string.Empty;
        public static string TableName;
        public static bool IsLoadFromLookUp   = false;
        /// <summary>
        /// Set by showWindow when there is no browse (the Extend_oBrowse_Command path) and the
        /// saved row has a so_the_ts. Them reloads the browse on it, and Extend_oBrowse_Command
        /// returns its table.
        /// </summary>
        public static DataRow LastEditRow     = null;
        /// <summary>
        /// Seeded in Run from the first DmdvcsInfo row, then overwritten by StartFrm when the user
        /// presses OK.
        /// </summary>
        public static string M_MA_DVCS = "";

        /// <summary>
        /// Trimmed, upper-cased "parameter" of the menu command. "KBTS" enables the editing keys;
        /// any other value leaves a view-only browse with its own help ids.
        /// </summary>
        public static string Menu_type = "";
        
        public static FrameBrowse oBrowse;
        
        public override void Run()
        {
            StartupBase.Namespace = "GALMEVAN";
            try
            {
                // Only set when at least one unit row exists; otherwise the prompt starts with "".
                if (StartupBase.SysObj.DmdvcsInfo.Rows.Count > 0)
                    M_MA_DVCS = StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();

                CommandInfo = Sysfunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                Menu_type = CommandInfo["parameter"].ToString().Trim().ToUpper();

                StartFrm frm = new StartFrm();

                frm.Title = Sysfunc.Cat_Dau(M_LAN.Equals("V")
                    ? CommandInfo["bar"].ToString()
                    : CommandInfo["bar2"].ToString());
                frm.ShowDialog();

                // The user cancelled or closed the prompt. When running standalone, Form_Closed
                // has already requested application shutdown.
                if (frm.isClose)
                {
                    return;
                }
                
                // Replaces the default of 12 with the so_ct length that ListFunc reports for
                // TableFields. PadLeftSo_ct pads to this width.
                So_ctLength = ListFunc.GetLengthColumn(TableFields, "so_ct");
                string filter;
                if (!frm.txtMaDonVi.Text.Trim().Equals(""))
                {
                    // Single quotes are doubled so the code can sit inside the SQL literal; for
                    // example A'B becomes ma_dvcs = 'A''B'.
                    filter = "ma_dvcs = '" + frm.txtMaDonVi.Text.Trim().Replace("'", "''") + "'";
                    oBrowse = new FrameBrowse(StartupBase.SysObj, sqlTableName, filter);
                    // The same filter is stored in Listinfo and set as the browse form's default
                    // filter.
                    oBrowse.Listinfo["filter"] = filter;
                    if (!string.IsNullOrEmpty(filter))
                        oBrowse.frmBrw.defaultfilter = filter;
                }
                else
                    oBrowse = new FrameBrowse(StartupBase.SysObj, sqlTableName);

                // Used only to name the table in the delete-permission message.
                TableName = M_LAN.Equals("V") ? "tài khoản" : "Account";

                oBrowse.frmBrw.Title = Sysfunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());

                // F2 (view) is wired for every menu type; the other keys and toolbar commands
                // follow only under "KBTS".
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);

                if (Menu_type == "KBTS")
                {
                    oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                    oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                    oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                    oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                    oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                    oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                    oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                    oBrowse.frmBrw.ToolBar.Cm_DoiMa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_DoiMa);
                }


                // Hides the item at index 5 of the "tbList" toolbar. The cast needs the found
                // element to be a ToolBar with at least six items.
                var uieTool = oBrowse.frmBrw.ToolBar.FindName("tbList");
                if (uieTool != null)
                {
                    System.Windows.Controls.ToolBar toolbar = uieTool as System.Windows.Controls.ToolBar;
                    (toolbar.Items[5] as UIElement).Visibility = Visibility.Collapsed;
                }

                oBrowse.frmBrw.LanguageID = "FATS_2";
                
                if(Menu_type != "KBTS")
                    ContextHelp.SetHelpId(oBrowse.frmBrw, "FATS_brw_TDTS");
                
                // Blocks until the browse is closed; all editing happens inside the handlers
                // during this call.
                oBrowse.ShowDialog();

                // When hosted in ZalnoVel the host keeps running. Standalone, closing the browse
                // ends the application.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                // Any exception raised while setting up or showing the browse is logged, and Run
                // then returns.
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Plain F4 with no modifier keys opens Add. Marking it handled stops the key from routing
        /// further; Ctrl+F4 has a modifier, so it still reaches the Ctrl_F4 copy handler.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        {
                            Them();
                            e.Handled = true;
                            return;
                        }
                }
            }
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        
        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }
        private void ToolBar_Cm_In()
        {
            In();
        }
        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        private void ToolBar_Cm_Sua()
        {
            Sua();
        }
        private void ToolBar_Cm_Moi()
        {
            Them();
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Ignored while another action is running or when no row is selected.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.View;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            titleWindow = M_LAN.Equals("V") ? Sysfunc.Cat_Dau("Thông tin tài sản") : "Asset information";

            showWindow();
            // After the view dialog closes, _f2 runs one more short modal cycle.
            _f2();
        }
        private void _f2()
        {
            // Opens a zero-size window at -1000,-1000 that closes itself from its Loaded event at
            // Background priority. ShowDialog therefore returns once the dispatcher has processed
            // that queued close.
            Window w1 = new Window();
            w1.Width = 0;
            w1.Height = 0;
            w1.Left = -1000;
            w1.Top = -1000;
            w1.Loaded += delegate (object sender, RoutedEventArgs e)
            {
                w1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    w1.Close();
                }));
            }; 
            w1.ShowDialog();
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            // Only rows whose trimmed ma_dvcs equals the current unit M_ma_dvcs can be edited;
            // other rows get message 1310 and nothing opens.
            if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1310, StartupBase.SysObj, "Không thể sửa tài sản của đơn vị khác!", "Fast Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            currActionTask = ActionTask.Edit;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = M_LAN.Equals("V") ? "Sua tai san co dinh" : "Edit fixed asset";

            // Read from the bound DataRowView rather than the grid cell; the trimmed value is kept
            // as the key before editing.
            ma_ts_old = (oBrowse.ActiveRecord.DataItem as DataRowView)["so_the_ts"].ToString().Trim();

            showWindow();
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Them repeats this check, so the guard here only skips the call.
            if (currActionTask.Equals(ActionTask.None)) Them();
        }
        private void Them()
        {
            if (!currActionTask.Equals(ActionTask.None))
                return;

            currActionTask = ActionTask.Add;

            // Add keeps the selected key, or "" when nothing is selected. showWindow sends "" to
            // LoadFATS for Add in either case.
            if (oBrowse.ActiveRecord != null)
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            else
                currSqlTableKey = "";

            titleWindow = M_LAN.Equals("V") ? "Them tai san co dinh" : "Add fixed asset";

            showWindow();

            // Only non-null after a lookup-path save stored a row with no browse present; the
            // browse is then reloaded on that row.
            if (LastEditRow != null)
                oBrowse.frmBrw.ReloadData(LastEditRow);
        }

        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            // showWindow sees Copy and clears the loaded record's identity fields before the
            // dialog opens, so saving creates a new asset.
            currActionTask = ActionTask.Copy;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = M_LAN.Equals("V") ? "Them tai san co dinh" : "Add fixed asset";

            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }
        private void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            // Changing a code needs Edit permission on the menu; the unit check that follows
            // matches the one in Sua.
            if (!Sysfunc.CheckPermission(StartupBase.SysObj, ActionTask.Edit, StartupBase.Menu_Id))
            {
                ExMessageBox.Show(1213, StartupBase.SysObj, "Không có quyền đổi mã!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1315, StartupBase.SysObj, "Không thể đổi mã tài sản của đơn vị khác!", "Fast Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            // The untrimmed cell value goes to the constructor and the old-value box, while the
            // new-value box starts trimmed. Both name boxes show ten_ts or ten_ts2, depending on
            // M_LAN.
            string currSqlTableKey_DoiMa = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            frmChangeListId frm = new frmChangeListId(sqlTableName, currSqlTableKey_DoiMa)
            {
                oBrowse = StartUp.oBrowse,
                txtOldValue = { Text = currSqlTableKey_DoiMa },
                txtNewValue = { Text = currSqlTableKey_DoiMa.Trim() },
                txtNameOldValue = { Text = oBrowse.ActiveRecord.Cells[M_LAN.Equals("V") ? "ten_ts" : "ten_ts2"].Value.ToString().Trim() },
                txtNameNewValue = { Text = oBrowse.ActiveRecord.Cells[M_LAN.Equals("V") ? "ten_ts" : "ten_ts2"].Value.ToString().Trim() }
            };
            frm.ShowDialog();
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        private void In()
        {
            // Prints every row of v_dmts, without the browse's unit filter, using the report file
            // named in the command's rep_file.
            SqlCommand sql = new SqlCommand("select * from " + sqlTableView);

            DataSet ds = Sql.ExcuteReader(sql);

            ReportManager rm = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            rm.Preview(ds);
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1320, StartupBase.SysObj, "Không thể xóa tài sản của đơn vị khác!", "Fast Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The key is captured and the task set to Delete before the permission check, so
            // CheckPermission tests delete rights.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            currActionTask = ActionTask.Delete;

            if (Sysfunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    // CheckValidDeleteTS blocks the delete when usage exists. The confirmation
                    // defaults to No, so only an explicit Yes calls DeleteVoucher.
                    if (CheckValidDeleteTS(currSqlTableKey.Trim()))
                    {
                        if (ExMessageBox.Show(1325, StartupBase.SysObj, "Có chắn chắn xóa không?", "",
                                              MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                            MessageBoxResult.Yes)
                            DeleteVoucher(currSqlTableKey.Trim());
                    }              }
                catch (SqlException sql)
                {
                    ErrorLog.CatchMessage(sql);
                }            }
            else
            {
                ExMessageBox.Show(1330, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Reset and reload run on every path (denied, blocked, declined or deleted), so the
            // browse always shows current data.
            currActionTask = ActionTask.None;

            oBrowse.frmBrw.ReloadData();
        }
        private bool CheckValidDeleteTS(string so_the_ts)
        {
            // CheckDeleteListDmts also returns 0 when the call fails, so a failed check blocks the
            // delete the same way as recorded usage.
            int i = CheckDeleteListDmts(so_the_ts);
            if (i == 0)
            {
                ExMessageBox.Show(1335, StartupBase.SysObj , "Đã có phát sinh không được xóa!","",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_tk)
        {
            // Called from outside the browse. It forces "KBTS" and takes the caller's mode as the
            // current task before checking permission.
            Menu_type = "KBTS";
            currActionTask = Mode;
            if (Sysfunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                // Marks that the dialog was opened from a lookup rather than from this module's
                // browse.
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // The caller's SysObj replaces the shared one, so showWindow's
                            // permission check and LoadFATS query both use it.
                            StartupBase.SysObj = SysObj;
                            titleWindow = M_LAN.Equals("V") ? "Them tai san co dinh" : "Add fixed asset";
                            showWindow();
                        }
                        catch (Exception e)
                        {
                            ErrorLog.CatchMessage(e);
                            // On failure the task goes back to None so later actions are not
                            // blocked by the guard.
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;

                            // For Edit and View the caller's key selects the record; for Add,
                            // currSqlTableKey is ignored because showWindow sends "".
                            currSqlTableKey = Current_Ma_tk;

                            titleWindow = M_LAN.Equals("V") ? "Sua tai san co dinh" : "Edit fixed asset";
                            showWindow();
                        }
                        catch (Exception e)
                        {
                            ErrorLog.CatchMessage(e);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;

                            currSqlTableKey = Current_Ma_tk;

                            titleWindow = M_LAN.Equals("V")
                                ? "Thong tin tai san"
                                : "asset information";
                            showWindow();
                        }
                        catch (Exception e)
                        {
                            ErrorLog.CatchMessage(e);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                // Permission denied for the requested mode: show message 1340 and reset the task.
                ExMessageBox.Show(1340, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Returns the table of the last row saved through the lookup path, or null if none has
            // been stored.
            if (LastEditRow == null) return null;
            else return LastEditRow.Table;
        }

        private void showWindow()
        {
            // Permission is checked again here for the current task, so even callers that skipped
            // their own check are covered.
            if (Sysfunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                // LoadFATS fills StartUpTrans.DsTrans. Tables 0, 1 and 2 are used below, and the
                // dialog reads the shared dataset.
                var command = new SqlCommand("exec [LoadFATS] @so_the_ts");

                command.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = currActionTask == ActionTask.Add
                                                                                 ? ""
                                                                                 : currSqlTableKey;

                StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, command);

                // Copy keeps the loaded values but clears the key in the header (table 0) and in
                // every row of tables 1 and 2. It also nulls the depreciation dates, decrease
                // fields, quantity and so_ct, and sets the unit and user_name0 to the current unit
                // and user. This needs at least one header row.
                if (ActionTask.Copy.Equals(currActionTask))
                {
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["so_the_ts"] = "";
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["ngay_kh1"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["ngay_khc"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["ngay_giam"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["ma_giam_ts"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["tong_sl"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["so_ct"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["ly_do_giam"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    StartUpTrans.DsTrans.Tables[0].Rows[0]["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].Rows.Count; i++)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows[i]["so_the_ts"] = "";
                    }
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].Rows.Count; i++)
                    {
                        StartUpTrans.DsTrans.Tables[2].Rows[i]["so_the_ts"] = "";
                    }
                }

                FrmFATS frm = new FrmFATS(currActionTask)
                                  {
                                      Title = titleWindow
                                  };
                frm.ShowDialog();

                
                // View saves nothing, so only the guard is reset.
                if (ActionTask.View.Equals(currActionTask))
                {
                    currActionTask = ActionTask.None;
                }
                else
                {
                    // After Add, Edit or Copy, a non-empty so_the_ts on the first header row means
                    // a key is present. With a browse open it is reloaded on that row; without
                    // one, the row is kept in LastEditRow. For a copy whose key stays "", neither
                    // happens.
                    if (oBrowse != null && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["so_the_ts"].ToString()))
                    {
                        oBrowse.frmBrw.ReloadData(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row);
                    }
                    else if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["so_the_ts"].ToString()))
                    {
                        LastEditRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                    }
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                // Permission denied: show message 1345 and free the guard without opening the
                // dialog.
                ExMessageBox.Show(1345, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

        }
        
        #region row execute SP

        /// <summary>
        /// Runs CheckXoaTs and casts its scalar to int. Any error, including a failed cast, is
        /// logged and 0 is returned, which callers read as "cannot delete".
        /// </summary>
        public static int CheckDeleteListDmts(string so_the_ts)
        {
            int i = 0;
            try
            {
                SqlCommand cmd =
                    new SqlCommand("exec [CheckXoaTs] @so_the_ts");
                cmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = so_the_ts;
                i = (int)Sql.ExcuteScalar(cmd);
            }
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
            return i;
        }

        /// <summary>
        /// Counts Ctkhts rows using LIKE, so % or _ in the value act as wildcards. Errors are
        /// logged and 0 is returned.
        /// </summary>
        public static int CheckKHTS(string so_the_ts)
        {
            int i = 0;
            try
            {
                SqlCommand cmd =
                    new SqlCommand("Select COUNT(1) FROM Ctkhts WHERE so_the_ts LIKE @so_the_ts");
                cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;
                i = (int)Sql.ExcuteScalar(cmd);
            }
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
            return i;
        }

        public static DataTable _tableFields = null;
        /// <summary>
        /// Loaded once from the dmts field list on first access and then cached; setting
        /// _tableFields to null forces a reload.
        /// </summary>
        public static DataTable TableFields
        {
            get
            {
                if (_tableFields != null) return _tableFields;
                _tableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                return _tableFields;
            }
        }


        /// <summary>
        /// Default width until Run replaces it with the so_ct column length.
        /// </summary>
        public static int So_ctLength = 12;


        public static void DeleteVoucher(string so_the_ts)
        {
            SqlCommand cmd = new SqlCommand("exec [FATS-Delete] @so_the_ts, @isDel");
            cmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = so_the_ts;
            cmd.Parameters.Add("@isDel", SqlDbType.Int).Value = 1;
            if (currActionTask == ActionTask.Edit) cmd.Parameters["@isDel"].Value = 0;
            
            Sql.ExcuteNonQuery(cmd);
        }

        public static String PadLeftSo_ct(object value)
        {
            // Null or DBNull gives "". Otherwise trailing spaces are trimmed and the value is
            // right-aligned to So_ctLength; with 12, "45  " becomes ten spaces plus "45". Longer
            // values are left unchanged.
            return (value == null || value == DBNull.Value) ? "" : value.ToString().TrimEnd().PadLeft(So_ctLength);
        }
        #endregion
    }
}
