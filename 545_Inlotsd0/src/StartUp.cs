/*
 * Runs a browse-and-maintain screen over rows of v_cdvtvv keyed by ma_vt, ma_kho, lot_nbr, nam
 * and, optionally, dvt_hai. Run loads command info and system values into static fields and shows
 * StartFrm to get preFilter. It then queries the view into dt and opens a FormBrowse1 grid whose
 * F2, F3, F4 and F8 keys and matching toolbar buttons lead to view, edit, add and delete handlers.
 * The static currActionTask is a guard that all these handlers share: each returns early unless it
 * is None. Record keys pass between the grid and the handlers as one semicolon-joined string.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using SmDefine;
using System.Windows.Threading;
using JalroTra;
using LorlaNor.SM.FormBrowse1;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using Inlotsd0.Properties;

namespace Inlotsd0
{
    class StartUp : StartupBase
    {
        public static string sqlTableName = "cdvtvv";
        public static string sqlTableView = "v_cdvtvv";
        /// <summary>
        /// Run removes dvt_hai from this list when the M_2DVT_CK option is not "1". The key strings
        /// used for view, edit and delete then have four parts instead of five.
        /// </summary>
        public static string SqlTableKey = "ma_vt;ma_kho;lot_nbr;nam;dvt_hai";
        public static string SqlTableObjectName = "ten_vt";
        public static string TableName = "cdvtvv";
        public static string M_2DVT_CK = "0";

        /// <summary>
        /// The grid is bound to dt.DefaultView. A delete replaces dt with a copy built from that
        /// view.
        /// </summary>
        public static DataTable dt = new DataTable();

        public static FormBrowse1 oBrowse;
        /// <summary>
        /// A handler goes ahead only while this is None, so a second window or delete cannot start
        /// while one is in progress. It is reset when NewFrm closes, on a permission refusal, or
        /// after a delete finishes.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;

        public static int M_User_Id = 0;
        public static string M_User_Name = "";

        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        string strBrowse = "";
        public static string ma_kho = "";
        public static string lot_nbr = "";
        /// <summary>
        /// Both the initial value and the value StartFrm writes begin with a 1=1 term, so every
        /// further condition can be appended with AND.
        /// </summary>
        public static string preFilter = "1=1 ";
        public static string M_GIA_TB_NT;

        public static SqlCommand cmd;
        static DataRow CommandInfo;
        public override void Run()
        {
            try
            {
                Namespace = "Inlotsd0";

                // Menu_Id must be set before Run is called. The command row it selects supplies
                // the window title, the grid layout and the permission checks.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                titleWindow = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // These are read before StartFrm opens, because its Loaded handler shows
                // M_NGAY_KY1 and its OK handler takes the year filter from it.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                // Convert.ToInt16 throws for a user id outside the Int16 range. Such an exception
                // ends in the catch below and is passed to ErrorLog.
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                M_2DVT_CK = SysObj.GetOption("M_2DVT_CK").ToString().Trim();
                M_GIA_TB_NT = SysObj.GetOption("M_GIA_TB_NT").ToString().Trim();
                if (M_2DVT_CK != "1") SqlTableKey = "ma_vt;ma_kho;lot_nbr;nam";
                StartFrm oStart = new StartFrm();
                oStart.Title = titleWindow;
                oStart.ShowDialog();
                // Only StartFrm's OK handler sets IsOK. Closing the form any other way leaves it
                // false, and Run ends without querying.
                if (oStart.IsOK == false) return;

                // ROW_NUMBER adds an stt column numbered 1, 2, 3 in the same order as the result
                // rows. UpdateStt renumbers it after edits and deletes.
                if (preFilter.Length > 1) cmd = new SqlCommand("select ROW_NUMBER() OVER(order by  ma_dvcs, ma_kho, ma_vt, lot_nbr) stt, * FROM " + sqlTableView + " WHERE " + preFilter + " order by ma_dvcs, ma_kho, ma_vt, lot_nbr");
                else cmd = new SqlCommand("select ROW_NUMBER() OVER(order by  ma_dvcs, ma_kho, ma_vt, lot_nbr) stt, * from " + sqlTableView + " order by ma_dvcs, ma_kho, ma_vt, lot_nbr");
                dt = SysObj.ExcuteReader(cmd).Tables[0];

                // The grid layout string comes from the command row: VBrowse1 for language V,
                // EBrowse1 otherwise.
                strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
                oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);

                oBrowse.frmBrw.Title = titleWindow;

                // Each toolbar button reaches the same handler as its function key, because the
                // toolbar methods call the key handler with null arguments.
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.frmBrw.ToolBar.Cm_Xem += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xem);
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(v_Sua);
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(v_Them);
                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);
                ToolBar tbr = oBrowse.frmBrw.ToolBar.FindName("tbList") as ToolBar;
                oBrowse.frmBrw.LanguageID = "Inlotsd0_Brw";

                // ShowDialog blocks until the browse window closes. All editing happens through
                // the handlers while it is open.
                oBrowse.ShowDialog();

                // When hosted by a process named ZalnoVel, the application is left running.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        private void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                // The key of the active record is stored before showWindow runs, so it is in place
                // while NewFrm is open.
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                showWindow();
            }
        }

        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Editing is refused with a message in four cases: M_NGAY_KS is not earlier than
        /// M_NGAY_KY1, gia_ton is "3", the row's ma_dvcs differs from SysObj.M_ma_dvcs, or
        /// ton_kho_vv is "1" or ma_vv is not blank. Only a row that passes all four checks opens in
        /// edit mode.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                DataRecord oRow = oBrowse.ActiveRecord;
                DataRowView oDrv = oRow.DataItem as DataRowView;
                if (oDrv["gia_ton"].ToString() == "3")
                {
                    ExMessageBox.Show(1735, SysObj, "Vật tư được tính theo giá NTXT, không được sửa tồn ở phần này!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                    if (oRow != null)
                {
                    if (oDrv["ma_dvcs"].ToString().Trim() != SysObj.M_ma_dvcs.Trim())
                    {
                        ExMessageBox.Show(2224, SysObj, "Không được sửa tồn kho của mã đvcs khác!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    else
                    {
                        DataRowView drv = oRow.DataItem as DataRowView;
                        if (drv["ton_kho_vv"].ToString().Trim() == "1" || drv["ma_vv"].ToString().Trim() != "")
                        {
                            ExMessageBox.Show(24, SysObj, "Vật tư có theo dõi theo dự án, không được sửa ở phần này!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        else
                        {

                            if (currActionTask != ActionTask.None) return;
                            currActionTask = ActionTask.Edit;
                            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                            showWindow();
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1740, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Adding needs no selected row, so only the date check and the guard apply. No key is
        /// captured, and currSqlTableKeyValue keeps whatever the last view, edit or delete stored.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Add;
                showWindow();
            }
            else
            {
                ExMessageBox.Show(1745, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Deleting uses the date, gia_ton and ton_kho_vv/ma_vv checks. It then asks for
        /// confirmation, with No as the default answer.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (M_NGAY_KS < M_NGAY_KY1)
            {
                DataRecord r = oBrowse.ActiveRecord;

                if (r != null)
                {
                    if ((r.DataItem as DataRowView)["gia_ton"].ToString().Equals("3"))
                    {
                        ExMessageBox.Show(1749, SysObj, "Vật tư được tính theo giá NTXT, không xóa được tồn đầu ở phần này!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    else
                    {
                        DataRowView drv = (r.DataItem as DataRowView);
                        if (drv["ton_kho_vv"].ToString().Trim() == "1" || drv["ma_vv"].ToString().Trim() != "")
                        {
                            ExMessageBox.Show(294, SysObj, "Vật tư có theo dõi theo dự án, không được xóa tồn đầu ở phần này!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        else
                        {
                            if (ExMessageBox.Show(1750, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                if (currActionTask != ActionTask.None) return;

                                currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                                // currActionTask is set to Delete before the permission check,
                                // because CheckPermission is passed it as the action to check.
                                currActionTask = ActionTask.Delete;
                                if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                                {
                                    // Rebuilding dt from its default view puts the rows in the
                                    // grid's order, so the active record's DataItemIndex points to
                                    // the same row in dt.
                                    dt = dt.DefaultView.ToTable();
                                    deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                                    UpdateStt();
                                    // The guard is cleared here because a delete opens no window
                                    // whose Closed event would reset it.
                                    currActionTask = ActionTask.None;
                                }
                                else
                                {
                                    ExMessageBox.Show(1755, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    currActionTask = ActionTask.None;
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                ExMessageBox.Show(1760, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        /// <summary>
        /// Joins the trimmed values of the listed columns with semicolons, skipping DBNull values,
        /// and then drops the trailing semicolon. For example, columns ma_vt;ma_kho holding "VT1 "
        /// and "K01" give "VT1;K01". Returns an empty string when the record or its data item is
        /// null.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] arrKey = SqlTableKey.Split(';');
                string currKeyValue = string.Empty;

                for (int i = 0; i < arrKey.Length; i++)
                {
                    string f = arrKey[i];
                    if (!((r.DataItem as DataRowView)[arrKey[i]] == DBNull.Value)) currKeyValue += (r.DataItem as DataRowView)[arrKey[i]].ToString().Trim() + ";";
                }
                // Only a result longer than two characters loses its last semicolon, so a single
                // one-character value comes back as "A;".
                if (currKeyValue.Length > 2) currKeyValue = currKeyValue.Substring(0, currKeyValue.Length - 1);
                return currKeyValue;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Pairs each key column with the value at the same position in the value list. nam is
        /// written as an unquoted number. dvt_hai is compared through ISNULL against a Unicode
        /// literal, so a NULL column matches an empty value. All other columns are compared as
        /// quoted text with single quotes doubled. Keys "ma_vt;nam" and values "VT1;5" give " ma_vt
        /// = 'VT1' and nam = 5 ". The value list needs at least as many entries as the key list, or
        /// indexing sqlKeyValue throws.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string listSqlKey = _listSqlKey;
            string[] sqlKey = listSqlKey.Split(';');

            string listSqlKeyValue = _listSQlKeyValue;
            string[] sqlKeyValue = listSqlKeyValue.Split(';');

            string sqlfilter = "";

            for (int i = 0; i < sqlKey.Length; i++)
            {
                string field = sqlKey[i];


                switch (field)
                {
                    case "nam":
                        sqlfilter += " " + sqlKey[i] + " = " + sqlKeyValue[i] + " and";
                        break;
                    case "dvt_hai":
                        sqlfilter += " ISNULL(" + sqlKey[i] + ", '') = N'" + sqlKeyValue[i].Replace("'", "''") + "' and";
                        break;

                    default:
                        sqlfilter += " " + sqlKey[i] + " = '" + sqlKeyValue[i].Replace("'", "''") + "' and";
                        break;
                }

            }

            // The last three characters are the trailing "and" left by the loop.
            if (sqlfilter.Length > 3)
            {
                sqlfilter = sqlfilter.Substring(0, sqlfilter.Length - 3);
                return sqlfilter;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Deletes the row behind the active grid record from the database, then from dt, and
        /// rebinds the grid. Afterwards, on the dispatcher, it runs the INSD13 procedure for that
        /// row's ma_kho, ma_vt and the year of M_NGAY_KY1, then selects a nearby record.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysLib.SysObject SysObj)
        {
            
            if (oBrowse.ActiveRecord != null)
            {

                int activeIndex = oBrowse.ActiveRecord.Index;
                int activeDataItemIndex = oBrowse.ActiveRecord.DataItemIndex;
                int? visibleIndex = oBrowse.ActiveRecord.VisibleIndex; 
                int rs = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[activeDataItemIndex], SysObj);

                // dt and the grid change only when the database call reports at least one affected
                // row. Otherwise the grid stays as it was.
                if (rs >= 1)
                {
                    DataRow dRow = dt.Rows[activeDataItemIndex];
                    // ma_kho and ma_vt are read before Delete, because a deleted DataRow's current
                    // values can no longer be accessed.
                    string ma_kho = dRow["ma_kho"].ToString().Trim();
                    string ma_vt = dRow["ma_vt"].ToString().Trim();
                    dt.Rows[activeDataItemIndex].Delete();
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Queued at Background priority, so it runs after the grid has processed the
                    // new data source.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    System.Data.SqlClient.SqlCommand cmd = new SqlCommand("INSD13");
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@MaKho", System.Data.SqlDbType.NVarChar).Value = ma_kho;
                    cmd.Parameters.Add("@MaVt", System.Data.SqlDbType.NVarChar).Value = ma_vt;
                    cmd.Parameters.Add("@Nam", System.Data.SqlDbType.NVarChar).Value = M_NGAY_KY1.Year;
                    SysObj.ExcuteNonQuery(cmd);
                    // If the deleted record had visible index 3 and ten filtered records remain,
                    // the one at position 2, just above it, becomes active. If three or fewer
                    // remain, the last one is chosen. Index 0 stays at 0 through Math.Max.
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max((int)visibleIndex - 1, 0));
                    else oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    // A second queued pass runs after the selection is applied. If the chosen
                    // record is not visible (VisibleIndex -1), the last filtered record is
                    // selected instead.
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
        /// Checks permission for currActionTask, then opens NewFrm modally. Its title and edit mode
        /// depend on the task: read-only for View, editable for Edit, Add and Copy. Its Closed
        /// handler resets the guard, and after the dialog returns UpdateStt renumbers the grid. On
        /// refusal the guard is reset here, since no window opens. Focus returns to the browse
        /// window in both cases.
        /// </summary>
        private void showWindow()
        {
            bool OK = LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id);

            if (OK)
            {
                NewFrm f = new NewFrm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        f.Title = M_LAN.Equals("V") ? "Xem so du, ton kho theo lo" : "Edit balance of item";
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        f.Title = M_LAN.Equals("V") ? "Sua so du, ton kho theo lo" : "Edit balance of item";
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        f.Title = M_LAN.Equals("V") ? "Them so du, ton kho theo lo" : "Add balance of item";
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        f.Title = M_LAN.Equals("V") ? "Them so du, ton kho theo lo" : "Add balance of item";
                        f.EnableEditMode(true);
                        break;
                }

                f.Closed += new EventHandler(window_Closed);

                f.ShowDialog();

                UpdateStt();
            }
            else
            {
                ExMessageBox.Show(1775, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Commits pending changes and sorts the grid's view by ma_dvcs, ma_kho, ma_vv, ma_vt and
        /// dvt_hai. Then, at Background priority, it writes 1, 2, 3 and so on into stt in that
        /// sorted order. The sort includes ma_vv, which the query in Run does not order by, so the
        /// numbering can differ from the one first loaded.
        /// </summary>
        private void UpdateStt()
        {
            DataView dv = (oBrowse.DataGrid.DataSource as DataView);
            // AcceptChanges runs first, so rows added or deleted while the edit window was open
            // are committed before they are numbered.
            dv.Table.AcceptChanges();
            dv.Sort = "ma_dvcs, ma_kho, ma_vv, ma_vt, dvt_hai";
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                int stt = 1;
                foreach (DataRowView dr in dv)
                    dr["stt"] = stt++;
            }), DispatcherPriority.Background);
        }
    }
}
