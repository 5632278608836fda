/*
 * Run loads system variables and the command row for Menu_Id, then splits that row's parameter
 * into ma_ct, du_dieu_chinh and menu_id_parent. It shows StartFrm to collect a unit and customer,
 * then loads the view rows for du_dieu_chinh into the static dt and shows them in a FormBrowse1
 * grid. Function keys, toolbar buttons and single clicks on so_ct route to the view, edit, add and
 * delete handlers. The view, edit and add handlers copy one row into a separate table and open
 * NewFrm through showWindow. The static currActionTask is the shared guard: most handlers do
 * nothing unless it is None, and it is reset when NewFrm closes or a delete finishes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor.SM.FormBrowse1;
using SmDefine;
using LorlaNor;
using SmVoucherLib;
using SmErrorLib;
using System.Diagnostics;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;
namespace Ardc
{
    internal class StartUp : StartupBase
    {
        public static FormBrowse1 oBrowse;
        public static DateTime M_ngay_ct0;
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static DateTime M_NGAY_MS;

        /// <summary>
        /// The table and view names stay empty until Run's switch on ma_ct fills them in.
        /// </summary>
        public static string sqlPHTableName = "", sqlNonUpdatePH = "stt_rec;row_id", sqlCTTableName = "", sqlNonUpdateCT = "stt_rec;stt_rec0", sqlTableView = "", SqlTableKey = "stt_rec";
        public static string parameter = "";
        /// <summary>
        /// Run builds the browse query and stores it here, and RefreshData re-executes this same
        /// command, so Run must have set it first.
        /// </summary>
        public static SqlCommand cmd;
        private static System.Data.DataRow CommandInfo;
        public static System.Data.DataTable dt = new System.Data.DataTable();
        public static string titleWindow = "";
        /// <summary>
        /// This holds the action currently in progress. Handlers check it for None before starting
        /// another one, which keeps a second dialog from opening while one is already active.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string preFilter = "";

        public static string strBrowse = "";

        public static string Ma_dvcs = "";
        public static string Ma_kh = "";
        public static DateTime M_NGAY_KS;

        public static string M_IP_TIEN_NT = "#,0.00";
        public static string M_IP_TIEN = "#,0";
        public static string M_Ma_nt0 = "VND";
        public static int M_ROUND_TY_GIA = 10, M_ROUND_TY_GIAF = 2;
        public override void Run()
        {
            Namespace = "Ardc";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // If the value does not parse, TryParse writes 0 into the field, which replaces the
            // defaults of 10 and 2.
            int.TryParse(SysObj.GetSysVar("M_ROUND_TY_GIA").ToString(), out M_ROUND_TY_GIA);
            int.TryParse(SysObj.GetSysVar("M_ROUND_TY_GIAF").ToString(), out M_ROUND_TY_GIAF);
            // These are direct casts, so they throw if the system variable is not a DateTime.
            M_NGAY_MS = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            parameter = CommandInfo["parameter"].ToString();
            // For example, the parameter "CMO;1;X" gives ma_ct "CMO", du_dieu_chinh "1" and
            // menu_id_parent "X". Parts that are missing leave their fields at their previous
            // values.
            string[] parse = parameter.Split(';');
            if (parse.Length >= 1)
                ma_ct = parse[0];
            if (parse.Length >= 2)
                du_dieu_chinh = parse[1];
            if (parse.Length >= 3)
                menu_id_parent = parse[2];
            preFilter = " du_dieu_chinh = " + du_dieu_chinh;
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            M_Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

            StartFrm startFrm = new StartFrm();
            startFrm.BindingSysObj = SysObj;
            // The title uses the bar column when M_LAN is "V" and the bar2 column otherwise.
            startFrm.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            startFrm.ShowDialog();
            // If the start form is closed without continuing, Run returns without loading
            // anything, and App then shuts down.
            if (startFrm.isClose)
                return;
            #region ===Process
            // Only "CMO" sets the table and view names; any other code leaves them unchanged.
            switch (ma_ct)
            {
                case "CMO":
                    sqlPHTableName = "phcmo";
                    sqlCTTableName = "ctcmo";
                    sqlTableView = "v_ardccmo";
                    break;
            }
            // ROW_NUMBER adds an id column numbered in date and voucher-number order.
            // du_dieu_chinh is passed as a parameter, while the view name is joined into the text.
            cmd = new SqlCommand("SELECT ROW_NUMBER() OVER(ORDER BY ngay_ct,so_ct) as id, * FROM " + sqlTableView + " WHERE du_dieu_chinh = @du_dieu_chinh ORDER BY ngay_ct,so_ct");
            cmd.Parameters.AddWithValue("@du_dieu_chinh", du_dieu_chinh);
            dt = SysObj.ExcuteReader(cmd).Tables[0];

            // The browse column layout comes from the parent menu's row when menu_id_parent is
            // set, and from this menu's own row otherwise.
            DataRow rowRef = CommandInfo;
            if (!String.IsNullOrEmpty(menu_id_parent))
            {
                rowRef = SysFunc.GetCommandInfo(SysObj, menu_id_parent);
            }
            switch (M_LAN)
            {
                case "V": strBrowse = rowRef["VBrowse1"].ToString().Trim(); break;
                default: strBrowse = rowRef["EBrowse1"].ToString().Trim(); break;
            }
            // These values are kept so that oBrowse_F4 can prefill new rows; they do not filter
            // the query above.
            StartUp.Ma_dvcs = startFrm.Ma_dvcs;
            StartUp.Ma_kh = startFrm.Ma_kh;

            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
            oBrowse.frmBrw.PreviewMouseLeftButtonDown += frmBrw_PreviewMouseLeftButtonDown;
            // The default grid sort, by date and then number, matches the ORDER BY of the query.
            oBrowse.DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct", ListSortDirection.Ascending, false));
            oBrowse.DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("so_ct", ListSortDirection.Ascending, false));
            oBrowse.frmBrw.LanguageID = "Ardc_2";
            // ShowDialog blocks until the browse window closes, and the whole application then
            // exits.
            oBrowse.ShowDialog();
            Application.Current.Shutdown();
            #endregion

        }

        #region DrillDown
        /// <summary>
        /// Opens a read-only view when the user single-clicks a so_ct cell, and only when
        /// BrowseHelper.DrillDownType is "1". Double clicks and clicks on other controls or fields
        /// fall through to the grid. Marking the event handled stops the grid's own click
        /// processing, and making the clicked record active lets oBrowse_F2 pick it up.
        /// </summary>
        void frmBrw_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1) return;
            if (BrowseHelper.DrillDownType != "1")
                return;
            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                return;
            CellValuePresenter c = (CellValuePresenter)BrowseHelper.FindAncestor(e.OriginalSource as DependencyObject);
            if (c == null) return;
            DataRowView dr = (c as DataItemPresenter).Record.DataItem as DataRowView;
            string fieldName = (c as DataItemPresenter).Field.Name;
            string gridControlName = e.OriginalSource.GetType().ToString();
            if (fieldName == "so_ct")
            {
                e.Handled = true;
                oBrowse.frmBrw.oBrowse.ActiveRecord = c.Record;
                oBrowse_F2(null, null);
            }
        }
        #endregion

        #region Command
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                switch (Mode)
                {
                    case ActionTask.View:
                        try
                        {
                            Ardc.StartUp.SysObj = SysObj;
                            SqlCommand cmd = new SqlCommand("SELECT ROW_NUMBER() OVER(ORDER BY ngay_ct,so_ct) as id, * FROM v_ardccmo WHERE stt_rec = @Stt_rec ORDER BY ngay_ct,so_ct");
                            cmd.Parameters.Add("@Stt_rec", System.Data.SqlDbType.Char).Value = Current_Ma_kh;
                            Ardc.StartUp.dt = SysObj.ExcuteReader(cmd).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "Xem so du ban dau nhan truoc tien hang" : "View Deposit opening balance";
                            showWindow(dt);
                            currActionTask = ActionTask.None;

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
            }
            else currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Shows the active record read-only. Only real data records are handled, not group rows.
        /// The title drops everything before the first space of bar, so "1. Abc def" becomes "Xem
        /// abc def". Clone copies only the schema and ItemArray copies the values, so NewFrm works
        /// on a detached one-row table and not on the browse row.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord dr = oBrowse.ActiveRecord;
            if (dr != null && dr.RecordType == RecordType.DataRecord)//It is to prevent Data Group to run in here
            {
                if (currActionTask != ActionTask.None) return;
                string stt_rec = (dr.DataItem as System.Data.DataRowView)["stt_rec"].ToString();

                currActionTask = ActionTask.View;
                titleWindow = M_LAN.Equals("V") ? "Xem " + CommandInfo["bar"].ToString().Substring(CommandInfo["bar"].ToString().IndexOf(' ')).Trim().ToLower() : "View " + CommandInfo["bar2"].ToString().Trim().ToLower();
                System.Data.DataRowView drv = dr.DataItem as System.Data.DataRowView;
                System.Data.DataTable _dt = dt.Clone();
                _dt.Rows.Add(drv.Row.ItemArray);
                showWindow(_dt);
            }
        }

        /// <summary>
        /// refesh datasource
        /// </summary>
        public static void RefreshData()
        {
            // The query is run again and its result replaces dt outright. Both the wrapper's view
            // and the inner grid are pointed at the new view, so the grid shows the fresh rows.
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            oBrowse.ObrowseView = dt.DefaultView;
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
        }

        void ToolBar_Cm_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Opens the active record for editing. If CheckPhanBo returns 1 for its key, edit is
        /// refused with message 1000 and currActionTask is left at None.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord dr = oBrowse.ActiveRecord;
            if (dr != null && dr.RecordType == RecordType.DataRecord)//It is to prevent Data Group to run in here
            {
                if (currActionTask != ActionTask.None) return;
                string stt_rec = (dr.DataItem as System.Data.DataRowView)["stt_rec"].ToString();

                if (CheckPhanBo(stt_rec) == 1)
                {
                    ExMessageBox.Show(1000, SysObj, "Không được sửa hóa đơn đã được thanh toán!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }

                currActionTask = ActionTask.Edit;
                titleWindow = M_LAN.Equals("V") ? "Sửa " + CommandInfo["bar"].ToString().Substring(CommandInfo["bar"].ToString().IndexOf(' ')).Trim().ToLower() : "Edit " + CommandInfo["bar2"].ToString().Trim().ToLower();
                System.Data.DataRowView drv = dr.DataItem as System.Data.DataRowView;
                System.Data.DataTable _dt = dt.Clone();
                _dt.Rows.Add(drv.Row.ItemArray);
                showWindow(_dt);
            }
        }
        void ToolBar_Cm_Moi()
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Opens an empty record for adding. The new row gets a fresh key from
        /// DataProvider.NewTrans, built from ma_ct and the workstation option M_WS_ID. Line number
        /// "1", the unit and customer chosen in StartFrm, an empty currency and zero totals are
        /// filled in before showWindow.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = M_LAN.Equals("V") ? "Thêm " + CommandInfo["bar"].ToString().Substring(CommandInfo["bar"].ToString().IndexOf(' ')).Trim().ToLower() : "Add " + CommandInfo["bar2"].ToString().Trim().ToLower();
            System.Data.DataTable _dt = dt.Clone();
            _dt.Rows.Add(_dt.NewRow());
            _dt.Rows[0]["stt_rec"] = DataProvider.NewTrans(SysObj, ma_ct, SysObj.GetOption("M_WS_ID").ToString());
            _dt.Rows[0]["stt_rec0"] = "1";
            _dt.Rows[0]["ma_dvcs"] = Ma_dvcs;
            _dt.Rows[0]["ma_kh"] = Ma_kh;
            _dt.Rows[0]["ma_nt"] = "";
            _dt.Rows[0]["t_tien"] = 0;
            _dt.Rows[0]["t_tien_nt1"] = 0;
            showWindow(_dt);
        }

        void ToolBar_Cm_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// Deletes the active record. Deletion is blocked if CheckPhanBo returns 1, and otherwise
        /// it needs a Yes to the confirmation and delete permission. The busy check comes after the
        /// confirmation, so a prompt can appear even while another action is running.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)//delete action
        {
            if (oBrowse.ActiveRecord == null) return;
            DataRecord dr = oBrowse.ActiveRecord;
            DateTime _ngay_ct = (DateTime)(dr.DataItem as DataRowView)["ngay_ct"];
            if (dr != null && dr.RecordType == RecordType.DataRecord)//It is to prevent Data Group to run in here
            {
                string stt_rec = (dr.DataItem as System.Data.DataRowView)["stt_rec"].ToString();

                if (CheckPhanBo(stt_rec) == 1)
                {
                    ExMessageBox.Show(1005, SysObj, "Không được xóa hóa đơn đã được thanh toán!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }

                if (ExMessageBox.Show(1730, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                {
                    if (currActionTask != ActionTask.None) return;
                    currActionTask = ActionTask.Delete;
                    #region [Deleting]
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // This keeps the position one above the deleted row, with 0 staying at 0.
                        // For example, deleting record 5 selects record 4 of the refreshed list.
                        int index = dr.Index;
                        if (index > 0) index -= 1;
                        DeleteVoucher((dr.DataItem as System.Data.DataRowView)["stt_rec"].ToString());
                        RefreshData();
                        if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                             {
                                 oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
                             }));
                        currActionTask = ActionTask.None;
                    }
                    else
                    {
                        ExMessageBox.Show(1735, SysObj, "Không có quyền xóa ", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// use delete
        /// </summary>
        /// <param name="_stt_rec">key of the voucher to delete</param>
        public static void DeleteVoucher(string _stt_rec)
        {
            // Calls the DeleteVoucher stored procedure with the three-character voucher code and
            // the eleven-character key. Errors are only logged, so the caller's refresh still runs
            // after a failed delete.
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[DeleteVoucher] @cMa_ct,@stt_rec");
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Checks permission for currActionTask again before opening NewFrm. The first row gets a
        /// trimmed so_ct and is stamped with the current du_dieu_chinh. The form is in edit mode
        /// for every action except View. Its Closed handler resets currActionTask. If permission is
        /// refused, message 1740 is shown and the action is reset at once. In both cases focus
        /// returns to the browse window afterwards.
        /// </summary>
        void showWindow(DataTable dtSource)
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm frmNew = new NewFrm();
                if (currActionTask == ActionTask.View) frmNew._confirmGridview.ButtonType = 1; // was ConfirmGridView.EnumButtonType.Close (one button)
                frmNew.BindingSysObj = SysObj;
                if (dtSource.Rows.Count > 0)
                {
                    if (dtSource.Columns.Contains("so_ct"))
                        dtSource.DefaultView[0]["so_ct"] = dtSource.DefaultView[0]["so_ct"].ToString().Trim();
                    dtSource.DefaultView[0]["du_dieu_chinh"] = du_dieu_chinh;
                }
                frmNew.DataContext = dtSource.DefaultView;
                frmNew.FormInEditMode.IsEditMode = currActionTask != ActionTask.View;
                frmNew.Title = SysFunc.Cat_Dau(titleWindow);
                frmNew.Closed += new EventHandler(window_Closed);
                frmNew.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1740, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString()); currActionTask = ActionTask.None;
            }
            if (oBrowse != null) oBrowse.frmBrw.Focus();
        }
        void window_Closed(object sender, EventArgs e)
        {
            // Clearing the action here is what lets the next key or toolbar command run.
            currActionTask = ActionTask.None;
        }
        #endregion
        /// <summary>
        /// Runs CheckEditVouchertt for the key against the table name "cttt20". Callers treat 1 as
        /// a block on edit and delete. The unboxing cast throws if the procedure returns no value
        /// or a non-int value.
        /// </summary>
        public static int CheckPhanBo(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand(@"exec [dbo].[CheckEditVouchertt] @stt_rec, @tablename");
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
            cmd.Parameters.Add("@tablename", System.Data.SqlDbType.VarChar).Value = "cttt20";
            var scal = (int)StartupBase.SysObj.ExcuteScalar(cmd);
            return scal;
        }
        /// <summary>
        /// Run fills ma_ct, du_dieu_chinh and menu_id_parent from the command parameter.
        /// du_dieu_chinh defaults to "0"; it filters the browse query and is written into every row
        /// that showWindow opens.
        /// </summary>
        public static string Ma_ct = "CMO", ma_ct = "", du_dieu_chinh = "0", menu_id_parent = "";
    }
}
