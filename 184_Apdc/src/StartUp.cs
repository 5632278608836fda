/*
 * Entry point for a voucher module: Run reads system variables and the menu's command row, asks
 * for a unit and customer in a start dialog, loads the matching vouchers into a shared DataTable
 * and shows them in a browse grid until it closes. Keyboard, toolbar and mouse handlers on that
 * grid open a detail window for view, edit or add, or delete a voucher. The static currActionTask
 * works as a busy flag: each handler proceeds only while it is Save, sets its own mode, and the
 * detail window's Closed event sets it back to Save. The query command, the table and the browse
 * are static, so RefreshData can reload after a delete.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using SmVoucherLib;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse1;
using SysLib;
using SmErrorLib;
using LordeVik;

using SmDefine;
namespace Apdc
{
    class StartUp:StartupBase
    {
        public static string sqlPHTableName = "";
        public static string sqlNonUpdatePH = "stt_rec;row_id";

        public static string sqlCTTableName = "";
        public static string sqlNonUpdateCT = "stt_rec;stt_rec0";

        public static string sqlTableView = "";
        public static string SqlTableKey = "stt_rec";
        
        public static string parameter = "";
        /// <summary>
        /// Shared result set behind the browse; RefreshData and Extend_oBrowse_Command replace it,
        /// and the F2, F3 and F4 handlers clone its schema for the detail window.
        /// </summary>
        public static DataTable dt = new DataTable();
        
        public static string titleWindow = "";
        /// <summary>
        /// Save means no action is running; every other value makes the grid handlers return at
        /// once.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.Save;
        public static string preFilter = "";

        public static string strBrowse="";

        public static string Ma_dvcs = "";
        public static string Ma_kh = "";


        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;


        public static string M_IP_TIEN_NT = "#,0.00";
        public static string M_IP_TIEN = "#,0";

        public static string M_Ma_nt0 = "VND";

        public static int M_ROUND_TY_GIA = 10;
        public static int M_ROUND_TY_GIAF = 2;
        public static DateTime M_ngay_ct0;
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static DateTime M_NGAY_MS;
        public static string Ma_ct = "DMO";

        public static string ma_ct = "";
        public static string du_dieu_chinh = "0";
        public static string menu_id_parent = "";

        /// <summary>
        /// Kept after Run so RefreshData can re-run the same filtered query.
        /// </summary>
        public static SqlCommand cmd;
        private static DataRow CommandInfo;
        public static DateTime M_NGAY_KS;
        public override void Run()
        {
            // Set before any other step so the base class knows this module's namespace.
            StartUp.Namespace = "Apdc";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // If the system variable does not parse, TryParse leaves the rounding field at 0, not
            // at its initial value.
            int.TryParse(SysObj.GetSysVar("M_ROUND_TY_GIA").ToString(), out M_ROUND_TY_GIA);
            int.TryParse(SysObj.GetSysVar("M_ROUND_TY_GIAF").ToString(), out M_ROUND_TY_GIAF);
            M_NGAY_MS = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");   
            

            // Semicolon-separated menu parameter, positionally split: "DMO;1;X" gives ma_ct "DMO",
            // du_dieu_chinh "1" and menu_id_parent "X"; missing trailing parts keep their
            // defaults. Split always returns at least one element, so ma_ct is always assigned,
            // even to an empty string.
            parameter = CommandInfo["parameter"].ToString();
            string[] array_Parameter = parameter.Split(';');
            if (array_Parameter.Length >= 1)
            {
                ma_ct = array_Parameter[0];
            }
            if (array_Parameter.Length >= 2)
            {
                du_dieu_chinh = array_Parameter[1];
            }
            if (array_Parameter.Length >= 3)
            {
                menu_id_parent = array_Parameter[2];
            }

            preFilter = " du_dieu_chinh = " + du_dieu_chinh;

            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            if (M_IP_TIEN_NT == null)
                M_IP_TIEN_NT = "";

            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            if (M_IP_TIEN == null)
                M_IP_TIEN = "";

            M_Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

           
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");          

            // The start dialog runs before any query; closing it with isClose set leaves Run
            // without loading data or showing the browse.
            StartFrm frm = new StartFrm();

            
            frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            frm.ShowDialog();
            if (frm.isClose)
            {
                return;
            }

            // Only "DMO" maps to tables and a view; any other ma_ct leaves sqlTableView empty, so
            // the query below has no source name.
            switch (ma_ct)
            {
                case "DMO":
                    sqlPHTableName = "phdmo";
                    sqlCTTableName = "ctdmo";       
                    sqlTableView = "v_apdcdmo";
                    break;
            }

            // ROW_NUMBER gives a running id in the same ngay_ct, so_ct order that the grid sorts
            // on below.
            cmd = new SqlCommand("SELECT ROW_NUMBER() OVER(ORDER BY ngay_ct,so_ct) as id, * FROM " + sqlTableView + " WHERE du_dieu_chinh = @du_dieu_chinh ORDER BY ngay_ct,so_ct");
            cmd.Parameters.Add("@du_dieu_chinh", SqlDbType.VarChar).Value = du_dieu_chinh;

            dt = SysObj.ExcuteReader(cmd).Tables[0];


            DataRow commandInfoRow = CommandInfo;
            // When a parent menu id is given, the browse column layout comes from that menu's
            // command row, while the window titles still use this menu's row.
            if (!string.IsNullOrEmpty(menu_id_parent))
            {
                commandInfoRow = SysFunc.GetCommandInfo(SysObj, menu_id_parent);
            }                       
            
            // M_LAN equal to "V" selects the VBrowse1 layout; any other value selects EBrowse1.
            switch (M_LAN)
            {
                case "V":
                    strBrowse = commandInfoRow["VBrowse1"].ToString().Trim();
                    break;
                default:
                    strBrowse = commandInfoRow["EBrowse1"].ToString().Trim();
                    break;
            }

            Ma_dvcs = frm.Ma_dvcs;
            Ma_kh = frm.Ma_kh;


            oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);
           
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());           
           
            // F2, F3, F4 and F8 and the Sua, Moi and Xoa toolbar commands all route into the same
            // view, edit, add and delete handlers.
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
            oBrowse.frmBrw.PreviewMouseLeftButtonDown += frmBrw_PreviewMouseLeftButtonDown;

            oBrowse.DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct", ListSortDirection.Ascending, false));
            oBrowse.DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("so_ct", ListSortDirection.Ascending, false));

            oBrowse.frmBrw.LanguageID = "Apdc_2";
            // Blocks until the browse closes; the application then shuts down, so Run is the whole
            // lifetime of the module.
            oBrowse.ShowDialog();
            Application.Current.Shutdown();

        }


        /// <summary>
        /// Turns a single left click on an so_ct cell into a view action when drill-down type "1"
        /// is configured; double clicks, other drill-down types, other controls and other columns
        /// fall through to the grid.
        /// </summary>
        void frmBrw_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
                return;
            if (BrowseHelper.DrillDownType != "1")
                    return;
            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                    return;
            CellValuePresenter c = (CellValuePresenter)BrowseHelper.FindAncestor(e.OriginalSource as DependencyObject);
            if (c == null)
                    return;
            object item = c.Record.DataItem;
            var fieldName = c.Field.Name;
            var sourceType = e.OriginalSource.GetType().ToString();
            if (fieldName == "so_ct")
            {
                // Marking the event handled stops the grid's own click handling; the clicked
                // record is made active first because oBrowse_F2 reads the active record.
                e.Handled = true;
                oBrowse.frmBrw.oBrowse.ActiveRecord = c.Record;
                oBrowse_F2(null, null);
            }
        }
        /// <summary>
        /// Entry for showing one voucher by its stt_rec in view mode, with a SysObject passed in
        /// from outside; only View is handled, and a failed permission check resets the mode to
        /// Save.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                switch (Mode)
                {
                    case ActionTask.View:
                        try
                        {
                            StartUp.SysObj = SysObj;
                            

                            // Reads the fixed v_apdcdmo view regardless of ma_ct, and replaces the
                            // shared dt with this single-voucher result.
                            SqlCommand cmd = new SqlCommand("SELECT ROW_NUMBER() OVER(ORDER BY ngay_ct,so_ct) as id, * FROM v_apdcdmo WHERE stt_rec = @Stt_rec ORDER BY ngay_ct,so_ct");
                            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "Xem so du ban dau tra truoc tien hang cua ncc" : "Opening payment in advance";
                            showWindow(dt);
                            // Reset after the modal window returns so later grid actions are not
                            // blocked.
                            currActionTask = ActionTask.Save;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                currActionTask = ActionTask.Save;
            }
        }

        #region FORM BROWSE - MOUSE & BUTTON - CLICK EVENT

        
        void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord activeRecord = oBrowse.ActiveRecord;
            // Group or summary rows are ignored; only a real data record can be viewed.
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.Save)
                    return;
                string sttRec = (activeRecord.DataItem as DataRowView)["stt_rec"].ToString();

                currActionTask = ActionTask.View;
                // In the "V" caption the first word of bar is dropped: "X Y Z" becomes " Y Z",
                // then "y z", giving "Xem y z".
                titleWindow = M_LAN.Equals("V") ? "Xem " + CommandInfo["bar"].ToString().Substring(CommandInfo["bar"].ToString().IndexOf(' ')).Trim().ToLower() : "View " + CommandInfo["bar2"].ToString().Trim().ToLower();


                DataRowView dataRow = (activeRecord.DataItem as DataRowView);   // get current row information
                // Clone copies only the schema, and the row's values are added as a new row, so
                // the detail window works on a detached one-row copy rather than the row the grid
                // shows.
                DataTable currTable = dt.Clone();
                object[] currValueRow = dataRow.Row.ItemArray;
                currTable.Rows.Add(currValueRow);
                showWindow(currTable);
            }
        }

        /// <summary>
        /// Re-runs the stored query and rebinds both the browse's view and its grid to the new
        /// table, so the grid reflects inserts and deletes made elsewhere.
        /// </summary>
        public static void RefreshData()
        {
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            oBrowse.ObrowseView = dt.DefaultView;
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
        }

        void ToolBar_Cm_Sua()
        {
            oBrowse_F3(null, null);
        }
        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord activeRecord = oBrowse.ActiveRecord;
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                if (currActionTask != ActionTask.Save)
                    return;
                string sttRec = (activeRecord.DataItem as DataRowView)["stt_rec"].ToString();

                // A result of 1 from CheckPhanBo means the voucher is referenced by a payment, and
                // editing is refused before any mode change.
                if (CheckPhanBo(sttRec) == 1)
                {
                    ExMessageBox.Show(1000, SysObj, "Không được sửa hóa đơn đã được thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                currActionTask = ActionTask.Edit;
                titleWindow = M_LAN.Equals("V") ? "Sửa " + CommandInfo["bar"].ToString().Substring(CommandInfo["bar"].ToString().IndexOf(' ')).Trim().ToLower() : "Edit " + CommandInfo["bar2"].ToString().Trim().ToLower();

                DataRowView dataRow = (activeRecord.DataItem as DataRowView);   // get current row information
                DataTable currTable = dt.Clone();
                object[] currValueRow = dataRow.Row.ItemArray;
                currTable.Rows.Add(currValueRow);
                showWindow(currTable);
            }
        }

        void ToolBar_Cm_Moi()
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Builds a one-row table with dt's schema, seeds keys and defaults, and opens it in add
        /// mode.
        /// </summary>
        void oBrowse_F4(object sender, System.EventArgs e)
        {
            if (currActionTask != ActionTask.Save)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = M_LAN.Equals("V") ? "Thêm " + CommandInfo["bar"].ToString().Substring(CommandInfo["bar"].ToString().IndexOf(' ')).Trim().ToLower() : "Add " + CommandInfo["bar2"].ToString().Trim().ToLower();

            DataTable newRow = dt.Clone();
            newRow.Rows.Add(newRow.NewRow());     // Add new DataRow
            // A new stt_rec comes from DataProvider.NewTrans using ma_ct and the M_WS_ID option;
            // stt_rec0 starts at "1".
            newRow.Rows[0]["stt_rec"] = DataProvider.NewTrans(SysObj, ma_ct,SysObj.GetOption("M_WS_ID").ToString());
            newRow.Rows[0]["stt_rec0"] = "1";
            // Unit and customer come from the start dialog, so every new voucher belongs to the
            // pair chosen at startup.
            newRow.Rows[0]["ma_dvcs"] = Ma_dvcs;
            newRow.Rows[0]["ma_kh"] = Ma_kh;
            newRow.Rows[0]["ma_nt"] = "";

            newRow.Rows[0]["t_tien"] = 0;
            newRow.Rows[0]["t_tien_nt1"] =0;
            

            showWindow(newRow);

        }

        void ToolBar_Cm_Xoa()
        {
            oBrowse_F8(null, null);
        }
        void oBrowse_F8(object sender, System.EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            DataRecord activeRecord = oBrowse.ActiveRecord;
            DateTime ngay_ct = (DateTime)(activeRecord.DataItem as DataRowView)["ngay_ct"];
            // Deleting runs in this order: payment check, Yes/No confirmation, busy check,
            // permission check, then the stored procedure and a reload.
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                string sttRec = (activeRecord.DataItem as DataRowView)["stt_rec"].ToString();

                if (CheckPhanBo(sttRec) == 1)
                {
                    ExMessageBox.Show(1005, SysObj, "Không được xóa hóa đơn đã được thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (ExMessageBox.Show(1730, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (currActionTask != ActionTask.Save)
                        return;
                    currActionTask = ActionTask.Delete;
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Chooses the row to select after reload: deleting row 3 selects row 2,
                        // while deleting row 0 selects the new row 0.
                        int index = activeRecord.Index;
                        if (index > 0)
                        {
                            index = index - 1;
                        }
                                                
                        // The key is read from the record before RefreshData replaces the table it
                        // belongs to.
                        DeleteVoucher((activeRecord.DataItem as DataRowView)["stt_rec"].ToString());
                        
                        RefreshData();
                        // The selection is posted at Background priority so it runs after the grid
                        // has processed the new data source; with no rows left nothing is
                        // selected.
                        if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Background,
                                                             (Action)(() => oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index]));
                        currActionTask = ActionTask.Save;
                        
                        
                    }
                    else
                    {
                        ExMessageBox.Show(1735, SysObj, "Không có quyền xóa ", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.Save;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes through the DeleteVoucher procedure with ma_ct trimmed to 3 characters and
        /// stt_rec to 11; any exception is logged and not rethrown, so callers continue and reload
        /// either way.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[DeleteVoucher] @cMa_ct,@stt_rec");
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        
        /// <summary>
        /// Opens the modal detail window on dtSource after a permission check for the current mode;
        /// without permission it shows a message and resets the mode to Save.
        /// </summary>
        void showWindow(DataTable dtSource)
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
               
                              
                NewFrm frm = new NewFrm();

                // View mode switches the confirm buttons to type 1 and below turns edit mode off;
                // every other mode opens editable.
                if (currActionTask == ActionTask.View) // if mode is View then confirm mode buttons will be like that
                    frm._confirmGridview.ButtonType = 1;
                // reset value items
                if (dtSource.Rows.Count > 0)
                {
                    // Only the first row in view order is normalised: so_ct is trimmed and
                    // du_dieu_chinh is stamped with this menu's value, so saved records keep the
                    // mode the browse filters on.
                    if (dtSource.Columns.Contains("so_ct"))
                        dtSource.DefaultView[0]["so_ct"] = dtSource.DefaultView[0]["so_ct"].ToString().Trim();


                    dtSource.DefaultView[0]["du_dieu_chinh"] = du_dieu_chinh;
                }

                frm.DataContext = dtSource.DefaultView;
                frm.FormInEditMode.IsEditMode = (currActionTask == ActionTask.View) ? false : true;

                frm.Title = SysFunc.Cat_Dau(titleWindow);
                // The Closed handler is what returns currActionTask to Save after the window.
                frm.Closed += window_Closed;
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1740, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.Save;
            }
            // Returns focus to the browse after the modal window or the message, if the browse
            // exists yet.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();
        }

        void window_Closed(object sender, EventArgs e)
        {
             currActionTask = ActionTask.Save;
        }

        /// <summary>
        /// Asks the CheckEditVouchertt procedure about stt_rec against table "cttt20" and returns
        /// its scalar as an int; the callers treat 1 as blocked.
        /// </summary>
        public static int CheckPhanBo(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec, @tablename");
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
            cmd.Parameters.Add("@tablename", SqlDbType.VarChar).Value = "cttt20";
            int kq = (int)SysObj.ExcuteScalar(cmd);
            return kq;
        }
        #endregion
    }   
}
