/*
 * Runs one menu command. Run reads system variables and the settings row for Menu_Id, and stops
 * unless ma_phan_he is CO2. It then shows StartFrm to fill preFilter and g_nam, loads matching
 * rows of v_cdvvgd into dt and shows them in a FormBrowse1 grid. View, edit, add and delete arrive
 * from a function key or a toolbar command, and all pass through currActionTask, a shared gate
 * that lets one action run at a time and returns to None when it ends. From the grid, edit, add
 * and delete are refused for years closed by M_NGAY_KS; the first three open NewFrm through
 * showWindow.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;

using System.ComponentModel;

using System.Diagnostics;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;

using System.Security;
using System.Windows.Markup;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SysLib;
using LorlaNor;
using SmDefine;
using LorlaNor.SM.FormBrowse1;
using SmReport;
using LordeVik;
using SmErrorLib;

namespace COVVGDSD1
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// The browse created by Run. The view, edit, delete and reselection code all read its
        /// ActiveRecord.
        /// </summary>
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        public static string sqlTableName = "cdvvgd";
        public static string sqlTableView = "v_cdvvgd";
        /// <summary>
        /// Key columns separated by ';'. GetCurrKeyValueToString joins the values in this order,
        /// and deleteRowByKey hands the list to the database delete.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs;ma_gd;ma_vv;nam";
        public static string TableName = "cdvvgd";
        public static string key_dk_ck_kc = "1";
        /// <summary>
        /// Rows shown in the browse. Run fills it, oBrowse_F8 replaces it with a copy in view order
        /// before deleting, and Extend_oBrowse_Command reloads it.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static bool AllowClose = false;
        /// <summary>
        /// Gate for grid actions: a handler returns at once unless this is None. window_Closed, or
        /// the handler itself, sets it back to None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        /// <summary>
        /// WHERE condition written by StartFrm. It starts as " 1=1 " so every later condition can
        /// be appended with "and".
        /// </summary>
        public static string preFilter = " 1=1 ";
        public static SqlCommand cmd;
        /// <summary>
        /// Settings row for Menu_Id. The code reads bar, bar2, VBrowse1, EBrowse1 and ma_phan_he
        /// from it.
        /// </summary>
        private static DataRow CommandInfo;
        public static string Ma_dvcs = "";
        public static int g_nam = DateTime.Now.Year;
        private string strBrowse = "";

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "COVVGDSD1";

            try
            {
                // The casts and the user_id conversion throw if a value is missing or of another
                // type, and Convert.ToInt16 also throws above 32767. The catch at the end logs any
                // of these through ErrorLog.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null) Application.Current.Shutdown();
                //Kiểm tra option ma_phan_he trong menu phải = CO2
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("CO2")) { Application.Current.Shutdown(); return; }

                //Get Filter form
                StartFrm frmStart = new StartFrm();
                if (M_LAN != "V") frmStart.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                else frmStart.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Blocks until StartFrm is hidden by OK; Cancel and Escape close it and shut the
                // application down instead.
                frmStart.ShowDialog();
                Ma_dvcs = SysObj.M_ma_dvcs.Trim();

                // SELECT INTO numbers the rows with IDENTITY in ma_dvcs, ma_vv, ma_gd order and
                // returns no result set, so Tables[0] is the second SELECT. For example, three
                // matching rows come back with stt 1, 2 and 3.
                if (preFilter.Length > 1)
                    cmd = new SqlCommand("SELECT IDENTITY(INT,1,1) as stt, * INTO #tmp FROM " + sqlTableView + " WHERE " + preFilter + " and dk_ck_kc = 1 ORDER BY ma_dvcs,ma_vv,ma_gd; SELECT * FROM #tmp ORDER BY stt");
                else
                    cmd = new SqlCommand("SELECT IDENTITY(INT,1,1) as stt, * INTO #tmp FROM " + sqlTableView + " WHERE dk_ck_kc = 1 ORDER BY ma_dvcs,ma_vv,ma_gd; SELECT * FROM #tmp ORDER BY stt");
                dt = SysObj.ExcuteReader(cmd).Tables[0];

                // The layout string passed to FormBrowse1 follows the language: VBrowse1 when
                // M_LAN is "V", otherwise EBrowse1.
                if (M_LAN == "V") strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
                oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Each action is bound to both a grid key and a toolbar command. The toolbar
                // handlers call the key handlers with null arguments, so both paths run the same
                // checks.
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);

                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;

                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;

                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;

                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                else oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                oBrowse.frmBrw.LanguageID = Namespace + "Browse";
                // Modal: Run stays here until the browse closes, for instance through Esc and
                // oBrowse_Esc.
                oBrowse.ShowDialog();

                // When not hosted in ZalnoVel, closing the browse ends the application.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }
        /// <summary>
        /// Only real data records count, not group or header rows. Nothing happens while another
        /// action holds currActionTask, and the row's key is stored in currSqlTableKeyValue before
        /// showWindow opens the view.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord dr = oBrowse.ActiveRecord;
            if (dr != null && dr.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                showWindow();
            }
        }

        private void frmBrw_Closing(object sender, CancelEventArgs e)
        {
            if (AllowClose == true) return;


            if (oBrowse.DataGrid.Records.Count == 0)
            {
                AllowClose = true;
            }
            else
            {
                e.Cancel = true;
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
        /// Closed-year rule: blocked when g_nam is before the year of M_NGAY_KS, or is that year and
        /// that date is in December. E.g. a close date of 31/12/2023 blocks 2023 and earlier;
        /// 30/11/2023 blocks 2022 and earlier.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            //kiem tra khóa sổ
            if (g_nam < M_NGAY_KS.Year || (g_nam == M_NGAY_KS.Year && M_NGAY_KS.Month == 12))
            {
                ExMessageBox.Show(4035, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Uses the same record and gate checks as oBrowse_F2, but opens the window in Edit
                // mode.
                DataRecord dr = oBrowse.ActiveRecord;
                if (dr != null && dr.RecordType == RecordType.DataRecord)
                {
                    if (currActionTask != ActionTask.None) return;
                    currActionTask = ActionTask.Edit;
                    currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                    showWindow();
                }
            }
        }

        private void v_Them()
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            // Applies the same closed-year rule as oBrowse_F3, tested on g_nam.
            if (g_nam < M_NGAY_KS.Year || (g_nam == M_NGAY_KS.Year && M_NGAY_KS.Month == 12))
            {
                //kiem tra khóa sổ
                ExMessageBox.Show(4040, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Adding needs no selected row, so only the gate is checked.
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Add;
                showWindow();
            }
        }

        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            // Applies the same closed-year rule as oBrowse_F3.
            if (g_nam < M_NGAY_KS.Year || (g_nam == M_NGAY_KS.Year && M_NGAY_KS.Month == 12))
            {
                //kiem tra khóa sổ
                ExMessageBox.Show(4055, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                DataRecord dr = oBrowse.ActiveRecord;
                if (dr != null && dr.RecordType == RecordType.DataRecord)
                {

                    // Asks first, with No as the default answer; the gate is tested only after a
                    // Yes.
                    if (ExMessageBox.Show(4045, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (currActionTask != ActionTask.None) return;
                        currSqlTableKeyValue = GetCurrKeyValueToString(dr, SqlTableKey);
                        currActionTask = ActionTask.Delete;
                        // Delete permission is checked here directly, because delete does not pass
                        // through showWindow.
                        if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                        {
                            // Rebuilds dt from its DefaultView so its row order matches the view
                            // shown in the grid; deleteRowByKey then picks the row by the record's
                            // DataItemIndex.
                            dt = dt.DefaultView.ToTable();
                            deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);

                            currActionTask = ActionTask.None;
                        }
                        else
                        {
                            //kiem tra quyen xoa
                            ExMessageBox.Show(4050, SysObj, "Không có quyền xóa [" + TableName + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Warning);
                            currActionTask = ActionTask.None;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the trimmed values of the key columns with ';' in key order; for example, ma_dvcs
        /// '01 ', ma_gd 'G1', ma_vv 'V1' and nam 2024 give '01;G1;V1;2024'. DBNull columns are left
        /// out, and a null record or data item gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] arrSqlKey = SqlTableKey.Split(';');
                string strKeyValue = string.Empty;
                foreach (var item in arrSqlKey)
                {
                    if (!(r.DataItem as DataRowView)[item].Equals(DBNull.Value))
                    {
                        strKeyValue += (r.DataItem as DataRowView)[item].ToString().Trim() + ";";
                    }
                }

                if (strKeyValue.Length > 2)
                {
                    strKeyValue = strKeyValue.Substring(0, strKeyValue.Length - 1);
                }
                return strKeyValue;
            }
            else
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Pairs each key with the value at the same position, doubling quotes in the value, and
        /// joins the pairs with "and". For example, keys 'ma_dvcs;nam' with values '01;2024' give "
        /// ma_dvcs = '01' and nam = '2024' ". There must be at least as many values as keys, or the
        /// indexer throws IndexOutOfRangeException.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] arrKey = _listSqlKey.Split(';');
            string[] arrKeyValue = _listSQlKeyValue.Split(';');

            string strSqlFilter = "";
            for (int i = 0; i < arrKey.Length; ++i)
                strSqlFilter += " " + arrKey[i] + " = '" + arrKeyValue[i].Replace("'", "''") + "' and";

            if (strSqlFilter.Length > 3)
            {
                // Cuts off the final "and"; the space before it stays.
                strSqlFilter = strSqlFilter.Substring(0, strSqlFilter.Length - 3);
                return strSqlFilter;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens the edit window without using the browse. It checks permission for Mode on
        /// Menu_Id, sets IsLoadFromLookUp, replaces StartupBase.SysObj with the object passed in,
        /// and reloads dt before showWindow.
        /// </summary>
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;

            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            // The condition 1=0 returns the view's columns with no rows, giving an
                            // empty table to add into.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = "Thêm mới ";
                            showWindow();

                            // showWindow is modal, so the gate is reset only after the window has
                            // closed.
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
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            // The code is passed as a SqlCommand parameter rather than
                            // concatenated into the text.
                            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            titleWindow = "Sửa thông tin";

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
                // Without permission, only Add and Edit show a message; the gate is reset for
                // every mode.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(4060, JalroTra.StartupBase.SysObj, "Không có quyền thêm mới [" + TableName + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(4065, JalroTra.StartupBase.SysObj, "Không có quyền sửa thông tin [" + TableName + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;

                }

                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active record's row in the database first, and changes dt and the grid only
        /// when at least one database row was affected. The record's positions are read up front
        /// because rebinding the grid replaces its records.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int index = oBrowse.ActiveRecord.Index;
                Int32 dit = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;

                Int32 soRowTacDong = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dit], SysObj);

                if (soRowTacDong >= 1)
                {
                    dt.Rows[dit].Delete();
                    // AcceptChanges removes the deleted row from dt, so the DefaultView bound next
                    // no longer contains it.
                    dt.AcceptChanges();
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Reselection is queued at Background priority so it runs after the grid has
                    // rebuilt its records from the new source. It picks the row above the deleted
                    // one: deleting visible row 3 of 11 selects row 2 of the 10 left. When fewer
                    // rows remain than that position, the last row is taken.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                            else
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                            // A second pass, queued the same way, falls back to the last row if
                            // the chosen record is not visible (VisibleIndex -1).
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                }
                                ));
                        }));
                }
            }
        }

        /// <summary>
        /// Checks permission for the current action, then opens NewFrm modally with a title and
        /// edit mode for that action. Copy and Add are set up alike, and View is read-only with
        /// ButtonType 1. Titles use the fixed text when M_LAN is "V", otherwise a prefix plus bar2.
        /// </summary>
        void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm n = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        n.Title = LorlaNor.SysFunc.Cat_Dau("Xem thông tin giá trị nghiệm thu theo giai đoạn");
                        if (M_LAN != "V") n.Title = "View " + LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                        n.EnableEditMode(false);
                        n._confirmGridview.ButtonType = 1;
                        break;

                    case ActionTask.Edit:
                        n.Title = LorlaNor.SysFunc.Cat_Dau("Sửa thông tin giá trị nghiệm thu theo giai đoạn");
                        if (M_LAN != "V") n.Title = "Edit " + LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                        n.EnableEditMode(true);
                        break;

                    case ActionTask.Copy:
                        n.Title = LorlaNor.SysFunc.Cat_Dau("Thêm giá trị nghiệm thu theo giai đoạn");
                        if (M_LAN != "V") n.Title = "Add new " + LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                        n.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        n.Title = LorlaNor.SysFunc.Cat_Dau("Thêm giá trị nghiệm thu theo giai đoạn");
                        if (M_LAN != "V") n.Title = "Add new " + LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                        n.EnableEditMode(true);
                        break;
                }

                // window_Closed resets currActionTask when the form closes, freeing the gate for
                // the next action.
                n.Closed += new EventHandler(window_Closed);
                n.ShowDialog();
            }
            else
            {
                // On refusal the gate is reset here, since no window will close to do it.
                ExMessageBox.Show(4070, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

            // The null check covers calls made before Run has created the browse.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
    }




}
