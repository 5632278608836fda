/*
 * Runs an opening-balance materials screen. It reads the command row, dates and user values, then
 * shows StartFrm. Unless that form reports it was closed, it loads rows from v_cdvtvv filtered by
 * preFilter into a FormBrowse1 grid. Function keys and toolbar buttons lead to view, edit, add,
 * delete and summary actions. The static currActionTask acts as a single-action guard: an action
 * starts only while it is None, and window_Closed or the delete path sets it back. After the grid
 * closes it runs "exec INSD0" and shuts the application down unless the host process is named
 * ZalnoVel.
 */
using System;
using System.Data;
using System.Windows;
using LorlaNor;
using JalroTra;
using System.Windows.Controls;
using Infragistics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using LorlaNor.SM.FormBrowse1;
using LordeVik;
using System.Data.SqlClient;
using System.Diagnostics;
using SmErrorLib;
using System.Linq;

namespace INSD0
{
    class StartUp : StartupBase
    {
        #region khai bao bien
        public static string sqlTableName = "cdvtvv";
        public static string sqlTableView = "v_cdvtvv";
        /// <summary>
        /// Semicolon-separated key columns. Their order matters because GetCurrKeyValueToString and
        /// CreateSqlfilter pair key names with values by position. Run drops dvt_hai when M_2DVT_CK
        /// is not "1".
        /// </summary>
        public static string SqlTableKey = "ma_vt;ma_kho;nam;dvt_hai";
        public static string SqlTableObjectName = "ten_vt";
        public static string TableName = "cdvtvv";
        /// <summary>
        /// Rows shown in the browse grid. The delete path replaces it with a view-ordered copy, and
        /// Extend_oBrowse_Command replaces it with its own query result.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static string M_2DVT_CK = "0";
        /// <summary>
        /// Read from the options on every access, not cached, and trimmed.
        /// </summary>
        public static string M_GIA_TB_NT { get { return Convert.ToString(SysObj.GetOption("M_GIA_TB_NT")).Trim(); } }

        /// <summary>
        /// Guard shared by every handler. A new action is refused while this is anything but None.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None; //Default
        /// <summary>
        /// Key values of the record being acted on, joined with ';' in SqlTableKey order, as
        /// GetCurrKeyValueToString builds them.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        public static FormBrowse1 oBrowse;
        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static int M_User_Id = 0;
        public static string M_User_Name = "";
        public static string ma_kho = "";
        public static SqlCommand cmd;
        /// <summary>
        /// The default "1=1 " is longer than one character, so Run takes the WHERE branch unless
        /// this is set to something shorter.
        /// </summary>
        public static string preFilter = "1=1 ";

        /// <summary>
        /// Command row for Menu_Id. It supplies the window title (bar/bar2) and the grid layout
        /// (VBrowse1/EBrowse1).
        /// </summary>
        private static DataRow CommandInfo;
        private string strBrowse = "";
        #endregion

        public override void Run()
        {

            StartupBase.Namespace = "INSD0";

            CommandInfo = SysFunc.GetCommandInfo(SysObj,StartupBase.Menu_Id);
            // M_LAN "V" selects the bar column and any other value selects bar2. Either way the
            // text passes through SysFunc.Cat_Dau.
            titleWindow = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) :
                                                SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Convert.ToInt16 throws OverflowException if user_id is outside the Int16 range.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_User_Name = (SysObj.UserInfo.Rows[0]["user_name"].ToString());
            M_2DVT_CK = ((SysObj.GetOption("M_2DVT_CK")).ToString()).Trim();
            // With M_2DVT_CK not "1", records are keyed by ma_vt, ma_kho and nam only, so every
            // later key string has three parts.
            if (M_2DVT_CK != "1")
                SqlTableKey = "ma_vt;ma_kho;nam";

            StartFrm frmStart = new StartFrm();
            frmStart.Title = titleWindow;            

            frmStart.ShowDialog();
            // If StartFrm reports it was closed, nothing is loaded and the application keeps
            // running.
            if (frmStart.isClosed) return;

            if (preFilter.Length > 1)
            {
                // IDENTITY numbers the rows into #tmp in ma_dvcs, ma_kho, ma_vt order. Both
                // statements go in one batch, so the temporary table still exists for the second
                // SELECT, which returns the rows ordered by stt.
                cmd = new SqlCommand("select IDENTITY(INT,1,1) as stt, * INTO #tmp FROM " + sqlTableView + " WHERE " + preFilter + " ORDER BY ma_dvcs, ma_kho, ma_vt; SELECT * FROM #tmp ORDER BY stt");
            }
            else
            {
                cmd = new SqlCommand("select IDENTITY(INT,1,1) as stt, * INTO #tmp from " + sqlTableView + " ORDER BY ma_dvcs, ma_kho, ma_vt; SELECT * FROM #tmp ORDER BY stt");
            }
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            // The grid layout string is picked by language, the same way as the title.
            strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleWindow;

            // Toolbar buttons share the key handlers: Cm_Sua calls the F3 handler, Cm_Moi the F4
            // handler and Cm_Xoa the F8 handler, so each rule is checked once.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);

            oBrowse.F11 += new FormBrowse1.GridKeyUp_F11(oBrowse_F11);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
            
            oBrowse.frmBrw.LanguageID = "INSD0_4";
            // Blocks until the browse window closes, for example through Esc. Only then does the
            // INSD0 procedure run.
            oBrowse.ShowDialog();            
            SqlCommand sqlCmd = new SqlCommand();
            sqlCmd.CommandText = "exec INSD0";
            SysObj.ExcuteNonQuery(sqlCmd);
            // The application is shut down only when the process is not ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();

        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        // nút F2
        void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                // Viewing needs an active record and no action already in progress.
                if (currActionTask != SmDefine.ActionTask.None) return;
                currActionTask = SmDefine.ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                showWindow();
            }
        }

        /// <summary>
        /// Forwards to the F11 handler with null arguments, which it does not read.
        /// </summary>
        private void btnF11_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }
        // nút esc
        void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closing the browse window ends the ShowDialog call in Run, which then runs the
            // closing steps there.
            oBrowse.frmBrw.Close();
        }
        
        void oBrowse_F11(object sender, EventArgs e)
        {
            // The summary form opens only while no other action is running. It is given the shared
            // SysObj.
            if (currActionTask != SmDefine.ActionTask.None) return;
            SumFrm frm = new SumFrm();
            frm.sysObj = StartupBase.SysObj;
            frm.ShowDialog();
          
        }

        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            // Editing is allowed only while M_NGAY_KS is earlier than M_NGAY_KY1. Otherwise a
            // message is shown and nothing changes.
            if (StartUp.M_NGAY_KS < StartUp.M_NGAY_KY1)
            {
                DataRecord r = oBrowse.ActiveRecord;
                if (r != null)
                {
                    // A row with gia_ton "3" is refused here. This handler reads the cell, while
                    // the F8 handler reads the same column from the DataRowView.
                    if (r.Cells["gia_ton"].Value.ToString() == "3")
                    {
                        ExMessageBox.Show(1735, StartupBase.SysObj, "Vật tư được tính theo giá NTXT, không được sửa tồn ở phần này!", "Accounting Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    else
                    if ((r.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                    {
                        ExMessageBox.Show(2224, StartupBase.SysObj, "Không được sửa tồn kho của mã đvcs khác!", "Accounting Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    else
                    {
                        // The busy check comes after the row checks, so the messages above can
                        // appear even while another action is running.
                        if (currActionTask != SmDefine.ActionTask.None) return;
                        currActionTask = SmDefine.ActionTask.Edit;
                        currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                        showWindow();
                    }

                }
            }
            else ExMessageBox.Show(1740, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Accounting Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            // Adding uses the same date rule as editing but needs no selected record.
            if (StartUp.M_NGAY_KS < StartUp.M_NGAY_KY1)
            {
                if (currActionTask != SmDefine.ActionTask.None) return;
                currActionTask = SmDefine.ActionTask.Add;
                showWindow();
            }
            else ExMessageBox.Show(1745, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Accounting Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            if (StartUp.M_NGAY_KS < StartUp.M_NGAY_KY1)
            {
                DataRecord r = oBrowse.ActiveRecord;
                // Deleting needs an active record. The date rule and the gia_ton "3" rule match
                // the F3 handler.
                if (r == null) return;
                    if ((r.DataItem as DataRowView)["gia_ton"].ToString().Equals("3"))
                    {
                        ExMessageBox.Show(1749, StartupBase.SysObj, "Vật tư được tính theo giá NTXT, không xóa được tồn đầu ở phần này!", "Accounting Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // The confirmation defaults to No, so only an explicit Yes reaches the
                        // delete.
                        if (ExMessageBox.Show(1750, StartupBase.SysObj
                                    , "Có chắc chắn xóa không ?"
                                    , StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString()
                                    , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // The busy guard is checked only after the user confirms.
                            if (currActionTask != SmDefine.ActionTask.None) return;
                            currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey); ;
                            currActionTask = SmDefine.ActionTask.Delete;

                            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
                            {
                                // Copies the rows in the view's current sort and filter order, so
                                // deleteRowByKey's dt.Rows[DataItemIndex] points at the row the
                                // grid shows as active.
                                dt = dt.DefaultView.ToTable();
                                deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                                // No window was opened for a delete, so the guard is cleared here
                                // rather than by window_Closed. INSD0 then runs again as after the
                                // browse closes.
                                currActionTask = SmDefine.ActionTask.None;
                                using (SqlCommand sqlCmd = new SqlCommand())
                                {
                                    sqlCmd.CommandText = "exec INSD0";
                                    SysObj.ExcuteNonQuery(sqlCmd);
                                }
                            }
                            else
                            {
                                ExMessageBox.Show(1755, StartupBase.SysObj
                                                 , "Không có quyền xóa [" + StartUp.TableName + "]"
                                                 , StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString()
                                                 , MessageBoxButton.OK, MessageBoxImage.Warning);
                                // A refused delete also clears the guard, so later actions are not
                                // blocked.
                                currActionTask = SmDefine.ActionTask.None;
                            }
                        }
                    }   
            }
            else ExMessageBox.Show(1760, StartupBase.SysObj, "Số liệu đã khóa sổ!", "Accounting Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Reads each key column from the record's DataRowView, trims it and joins the values with
        /// ';'. For example, keys ma_vt;ma_kho;nam with values "A1 ", "K1", 7 give "A1;K1;7". A
        /// DBNull column is skipped entirely, so the result then has fewer parts than the key list.
        /// A null record or data item returns an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] arrSqlTableKey = SqlTableKey.Split(new char[] { ';' });

                string returnString = string.Empty;
                for (int i = 0; i < arrSqlTableKey.Length; i++)
                {
                    string tmp = arrSqlTableKey[i];
                    if ((r.DataItem as DataRowView)[arrSqlTableKey[i]] == System.DBNull.Value) { continue; }
                    returnString += (r.DataItem as DataRowView)[arrSqlTableKey[i]].ToString().Trim() + ";";
                }
                // Strips the trailing ';'. A single one-character value gives "X;", whose length
                // is 2, so it keeps the ';'.
                if (returnString.Length > 2)
                    returnString = returnString.Substring(0, returnString.Length - 1);//gt:10;gio:18:35

                return returnString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a SQL condition by pairing the i-th key with the i-th value and doubling single
        /// quotes. For example, keys ma_vt;nam with values A'1;7 give " ma_vt = 'A''1' and nam =
        /// '7' ". The value list must have at least as many parts as the key list, or indexing
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] arrSqlTableKey = _listSqlKey.Split(new char[] { ';' });
            string[] arrSqlTableKeyValue = _listSQlKeyValue.Split(new char[] { ';' });
            string SqlFilter = "";

            for (int i = 0; i < arrSqlTableKey.Length; i++)
            {
                switch (arrSqlTableKey[i])
                {
                    case "nam":
                        SqlFilter += " " + arrSqlTableKey[i] + " = '" + arrSqlTableKeyValue[i].Replace("'", "''") + "' and";
                        break;
                    case "dvt_hai":
                        // dvt_hai is written as an N'' Unicode literal. The other keys use plain
                        // quoted literals.
                        SqlFilter += " " + arrSqlTableKey[i] + " = N'" + arrSqlTableKeyValue[i].Replace("'", "''") + "' and";
                        break;
                    default:
                        SqlFilter += " " + arrSqlTableKey[i] + " = '" + arrSqlTableKeyValue[i].Replace("'", "''") + "' and";
                        break;
                }
            }
            if (SqlFilter.Length > 3)
            {
                // Cuts the last three characters, "and", from the final clause and leaves its
                // trailing space.
                SqlFilter = SqlFilter.Substring(0, SqlFilter.Length - 3);
                return SqlFilter;
            }
            return string.Empty;
        }

        //nút tra cứu trên main (lookup button)
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                
                    IsLoadFromLookUp = true;

                    switch (Mode)
                    {
                        case SmDefine.ActionTask.Add:
                            
                    try
                    {
                        #region Case: SmDefine.ActionTask.Add:                        
                                StartupBase.SysObj = SysObj;
                                // WHERE 1=0 returns no rows, only the view's columns, so the add
                                // window starts from an empty table with the right schema.
                                dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                                titleWindow = "thêm mới ";
                                showWindow();
                                currActionTask = SmDefine.ActionTask.None;
                                
                         #endregion
                    
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        currActionTask = SmDefine.ActionTask.None;
                       
                    }
                    break;
                        case SmDefine.ActionTask.Edit:

                    try
                    {
                        #region Case: SmDefine.ActionTask.Edit:                        
                                StartupBase.SysObj = SysObj;
                                // The passed code becomes the current key value itself rather than
                                // a value built from SqlTableKey.
                                currSqlTableKeyValue = Current_Ma_kh;
                                SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                                // The code is sent as a Char parameter, not pasted into the SQL
                                // text.
                                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                                dt = SysObj.ExcuteReader(cmd).Tables[0];
                                titleWindow = "sửa thông tin";
                                showWindow();
                                currActionTask = SmDefine.ActionTask.None;                        
                            #endregion
                       
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        currActionTask = SmDefine.ActionTask.None;
                        
                    }
                    break;

                    }
            }
            else
            {
                // On refusal, only Add and Edit show a message. Any mode still sets the guard
                // back.
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        ExMessageBox.Show(1765, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case SmDefine.ActionTask.Edit:
                        ExMessageBox.Show(1770, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                currActionTask = SmDefine.ActionTask.None;
            }

        }

        /// <summary>
        /// Finds the row by the active record's DataItemIndex in dt, which is the view-ordered
        /// copy. It asks ListFunc to delete that row from tableName using strKey. Only when the
        /// call returns 1 or more is the row also removed from dt and the grid rebound.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysLib.SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int rindex = oBrowse.ActiveRecord.Index;
                int index = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int res = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[index], SysObj);
                if (res >= 1)// xóa ở table gốc
                {
                    dt.Rows[index].Delete();
                    // AcceptChanges removes the deleted row from the table, so the rebound view no
                    // longer lists it.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Deferred at Background priority so the grid has rebuilt its records first.
                    // If more records remain than the old visible index, the one just above is
                    // selected. For example, deleting visible index 4 of 10 leaves 9, so index 3
                    // is chosen. Deleting the last (index 9) leaves 9, which is not more than 9,
                    // so the last record is chosen.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                    {                        
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                        else oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        
                        // A second deferred pass. If the chosen record ended up not displayed
                        // (VisibleIndex -1), it falls back to the last filtered record.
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
        /// Opens NewFrm for the current action after a permission check. It sets the title by mode
        /// and language, and only View is read-only. The form's Closed event clears the guard. A
        /// refusal clears it at once instead.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                NewFrm frm = new NewFrm();
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        {
                            frm.Title = M_LAN.Equals("V") ? "Xem so du vat tu ban dau" : "View balance of materials";
                            frm.EnableEditMode(false);
                        } break;
                    case SmDefine.ActionTask.Edit:
                        {
                            frm.Title = M_LAN.Equals("V") ? "Sua so du vat tu ban dau" : "Edit balance of materials";
                            frm.EnableEditMode(true);
                        } break;
                    case SmDefine.ActionTask.Copy:
                        {
                            frm.Title = M_LAN.Equals("V") ? "Them so du vat tu ban dau" : "Add balance of materials";
                            frm.EnableEditMode(true);
                        } break;
                    case SmDefine.ActionTask.Add:
                        {
                            frm.Title = M_LAN.Equals("V") ? "Them so du vat tu ban dau" : "Add balance of materials";
                            frm.EnableEditMode(true);
                        } break;
                }
                // This handler is what lets the next action start once the detail form closes.
                frm.Closed += new EventHandler(window_Closed);
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1775, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = SmDefine.ActionTask.None;
            }
            // oBrowse is null when this is reached through Extend_oBrowse_Command before Run has
            // created the grid.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = SmDefine.ActionTask.None;
        }
    }
}
