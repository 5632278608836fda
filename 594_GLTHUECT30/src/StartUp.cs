/*
 * Loads a list of input VAT invoice rows through a configured stored procedure and shows them in a
 * browse grid, where add, copy, edit and delete each prepare data and open an entry form. The
 * static constructor reads options once. Run then loads the command row and voucher-type row that
 * CallBrowse later reads, so CallBrowse depends on Run having set them. All handlers share the
 * static tables dt (the grid's source) and dtWithFilter (the working copy given to the entry
 * form), the browse object oBrowse, and currActionTask. currActionTask keeps a second action from
 * starting while one is running, and each handler sets it back to None when it finishes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using Microsoft.Win32;
using SysLib;
using LorlaNor;
using GLTHUECT30;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using LordeVik;
using SmDefine;
using SmErrorLib;
using System.Linq;

namespace GLTHUECT30
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Set by CallBrowse from the voucher type's m_phdbf column; deleteRowByKey uses it as the
        /// table to delete from.
        /// </summary>
        public static string sqlTableName = "";
        public static string SqlTableKey = "stt_rec"; // nhieu Key noi voi nhau boi dau ;
        public static string NonUpdateKey = "row_id"; // nhieu truong noi voi nhau boi dau ;
        private static string strBrowse = "";
        public static int M_ROUND;
        public static int M_ROUND_NT;
        public static int M_ROUND_GIA;
        public static int M_ROUND_GIA_NT;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_IP_SL;
        public static string M_DC_THUE_CK;
        public static string M_MAU_THUE_CK;
        public static string FAST_VER;
        public static string M_WS_ID;
        public static string M_MST_CHECK;
        public static string M_ma_ms = string.Empty;
        /// <summary>
        /// Grid data source loaded by CallBrowse and rebuilt on delete; dtWithFilter is refreshed
        /// from it whenever the entry form closes without changes.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Working table whose default view is narrowed to one voucher or to newly added rows
        /// before the entry form opens; it is replaced by a fresh copy of dt after a delete or an
        /// unchanged form.
        /// </summary>
        public static DataTable dtWithFilter = new DataTable();
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        public static DateTime M_ngay_ct0;
        public static int M_User_Id;
        public static string M_CHK_HD_VAO;
        
        #region Events
        /// <summary>
        /// Re-entry guard: handlers return at once when this is not None, and they reset it in
        /// finally blocks.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;
        public static DateTime Ngay1 = new DateTime();
        public static DateTime Ngay2 = new DateTime();
        public static bool IsLoadFromLookUp = false;
        public static string ma_tk = "";
        public static string Ma_ct = "";

        // Danh sach ma chung tu phat sinh thue dau vao
        public static string ma_ctList = "PN1;PN2;PNA;PC1;BN1;PXF;PK1;PN9";


        #endregion
        public static SqlCommand cmd;
        private static DataRow CommandInfo;
        private static DataRow ChungTuInfo;
        public static string preFilter = "1=1 "; // The preFilter bien nay dung de loc du lieu theo cac tien loc. VD preFilter = "stt_rec like '000000000__2__'"
        public static string M_Ma_nt0 = "";
        public static System.Data.DataTable dtRegInfo = null;

        /// <summary>
        /// Runs once, before the class is first used. Any exception while connecting the remote
        /// object or reading these options is discarded, so later code may find some of these
        /// fields still unset.
        /// </summary>
        static StartUp()
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                // Only the text before the first semicolon is kept, so an option value of "a;b"
                // yields "a".
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString().Split(';')[0];
                M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
                M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_Ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // lay Reg Info
                dtRegInfo = SysObj.GetRegInfo();
            }
            catch (Exception) {;}
        }

        public static string M_ma_dvcs_loc = "";
        public static int Nam_loc = 0;
        public static int Thang1_loc = 0;
        public static int Thang2_loc = 0;
        
        #region Sys_Variables
        /// <summary>
        /// Loads the menu command row for Menu_Id and reads rounding and option settings into
        /// statics. It then finds the voucher-type row for the command's ma_ct and shows the start
        /// form modally. The Int16 conversions throw if a stored value is outside that range.
        /// </summary>
        public override void Run()
        {
            Namespace = "GLTHUECT30";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_ROUND = Convert.ToInt16(SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_NT"));
            M_ROUND_GIA = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_GIA"));
            M_ROUND_GIA_NT = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_GIA_NT"));
            M_DC_THUE_CK = SysObj.GetOption("M_DC_THUE_CK").ToString();
            M_MAU_THUE_CK = SysObj.GetOption("M_MAU_THUE_CK").ToString();
            M_WS_ID = SysObj.GetOption("M_WS_ID").ToString().Trim();
            M_ma_ms = SysObj.GetOption("M_MA_MS").ToString().Trim();
            FAST_VER = SysObj.GetSysVar("M_FAST_VER").ToString().Trim();
            M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");
            // The user id comes from the first row of UserInfo and is stamped on rows created by
            // oBrowse_F4.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_MST_CHECK = SysObj.GetOption("M_MST_CHECK").ToString().Trim();
            M_CHK_HD_VAO = SysObj.GetOption("M_CHK_HD_VAO").ToString();
            // Ma_ct is the only voucher code this module lets users edit or delete; oBrowse_F3 and
            // oBrowse_F8 compare each row's ma_ct against it.
            Ma_ct = CommandInfo["ma_ct"].ToString().Trim();
            // ChungTuInfo supplies m_phdbf and v_phdbf to CallBrowse, so it must be loaded before
            // the browse opens.
            ChungTuInfo = DataLoader.GetSqlFieldValue(SysObj, "dmct", "ma_ct", Ma_ct);
            StartFrm x = new StartFrm();
            x.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            // The title comes from bar when M_LAN is "V" and from bar2 in every other case;
            // CallBrowse applies the same rule.
            if (M_LAN != "V") x.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            x.ShowDialog();
            // When not hosted in ZalnoVel, closing the start form ends the whole application.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }
        #endregion

        #region Browse

        /// <summary>
        /// Ctrl+F4 on the browse window starts a copy of the highlighted row.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control) Copy();
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            Copy();
        }

        private static void ToolBar_Cm_Copy()
        {
            Copy();
        }

        /// <summary>
        /// Duplicates the highlighted data row into dtWithFilter and opens the entry form in Copy
        /// mode. Nothing happens when no data record is active, for example on a group-by row.
        /// </summary>
        static void Copy()
        {
            try
            {
                if (currActionTask != ActionTask.None) return;
                currActionTask = ActionTask.Copy;
                DataRecord r = oBrowse.ActiveRecord;
                DataRow newRow = dtWithFilter.NewRow();
                DataRowView rowView = r != null ? r.DataItem as DataRowView : null;

                if (r != null
                   && r.RecordType == RecordType.DataRecord
                   )
                {
                    // Every column value is copied, stt_rec included, so the new row starts as an
                    // exact duplicate of the source.
                    newRow.ItemArray = rowView.Row.ItemArray;
                    // Pending changes are committed first so that, once the copy is added, it is
                    // the only row in Added state. With ten committed rows and one earlier Added
                    // row, that row becomes Unchanged and the Added filter below shows exactly one
                    // row.
                    dtWithFilter.AcceptChanges();
                    dtWithFilter.Rows.Add(newRow);
                    dtWithFilter.DefaultView.RowFilter = string.Empty;
                    // Clearing RowFilter and filtering on Added leaves dtWithFilter.DefaultView
                    // holding only the new row.
                    dtWithFilter.DefaultView.RowStateFilter = System.Data.DataViewRowState.Added;


                    titleWindow = "Them hoa don GTGT dau vao";
                    // The position is taken from dtWithFilter but applied to the grid's record
                    // list after the form closes. The count check keeps it from going out of
                    // range.
                    int indexCurrentRecord = dtWithFilter.Rows.IndexOf(newRow);
                    showWindow();
                    // Queued at Background priority so that renumbering and reselection run after
                    // the grid has processed any updates from the closed form.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        UpdateStt(oBrowse.frmBrw.oBrowse.DataSource as DataView);
                        if (oBrowse.frmBrw.oBrowse.Records.Count > indexCurrentRecord)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[indexCurrentRecord];
                    }));

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        

        /// <summary>
        /// Fetches the voucher list and opens the browse form modally. The procedure name comes
        /// from the command row and is placed in the command text. The view name v_phdbf and
        /// preFilter are bound as parameters. The first result table becomes dt, and dtWithFilter
        /// starts as a copy of it.
        /// </summary>
        public static void CallBrowse()
        {
            // Load ds chung tu
            string storeProc = CommandInfo["store_proc"].ToString().Trim();
            sqlTableName = ChungTuInfo["m_phdbf"].ToString().Trim();
            string tbPh = ChungTuInfo["v_phdbf"].ToString().Trim();
            
            cmd = new SqlCommand("exec " + storeProc + " @tbPh,@advFilter");
            cmd.Parameters.Add("@tbPh", SqlDbType.VarChar).Value = tbPh;
            cmd.Parameters.Add("@advFilter",SqlDbType.NVarChar).Value = preFilter;
           
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            dtWithFilter = dt.Copy();
            // The column layout string is VBrowse1 when M_LAN is "V" and EBrowse1 otherwise.
            if (M_LAN == "V") strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.AllowModifyVoucher = false;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            // Wiring routes edit to oBrowse_F3 from F3, the Edit button and double-click. Add goes
            // to oBrowse_F4 from F4 and the New button. Delete goes to oBrowse_F8 from F8 and the
            // Delete button. Copy is reached from F5, the Copy button and Ctrl+F4.
            oBrowse.F3 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.frmBrw.oBrowse.MouseDoubleClick += (s, e) =>
            {
                // A double-click opens the editor only when it lands inside a record's cell area
                // and the active record is a data row, so clicks on headers, scrollbars or group
                // rows are ignored.
                if (Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true) == null)
                {
                    return;
                }

                if (oBrowse.frmBrw.oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                {
                    return;
                }

                oBrowse_F3(null, null);
            };

            oBrowse.F4 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

            oBrowse.F8 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.F5 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F5(oBrowse_F5);
            oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

            oBrowse.frmBrw.LanguageID = "GLTHUECT30Browse";
            oBrowse.ShowDialog();   
        }

        /// <summary>
        /// Hides grid columns that the tax options make irrelevant. ten_vt shows only when
        /// M_DC_THUE_CK is "2" or "3", and dia_chi only when it is "1" or "3". kh_mau_hd and
        /// so_seri0 show only when M_MAU_THUE_CK is "1". With M_DC_THUE_CK set to "1", ten_vt is
        /// hidden and dia_chi stays visible.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid dg = sender as Infragistics.Windows.DataPresenter.XamDataGrid;

            // Kiểm tra xem có kê khai theo dòng hàng hay không 
            //(Nếu số kê khai = 2 hay 3) thì ẩn hoặc hiện cột
            if (!(M_DC_THUE_CK == "2" || M_DC_THUE_CK == "3"))
            {
                // The Any check guards the indexer, because looking up a field name missing from
                // the layout would fail. Width 0 is set together with Collapsed.
                if (dg.FieldLayouts[0].Fields.Any(x => x.Name == "ten_vt"))
                {
                    dg.FieldLayouts[0].Fields["ten_vt"].Visibility = System.Windows.Visibility.Collapsed;
                    dg.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0);
                }
            }
            if (!(M_DC_THUE_CK == "1" || M_DC_THUE_CK == "3"))
            {
                if (dg.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi"))
                {
                    dg.FieldLayouts[0].Fields["dia_chi"].Visibility = System.Windows.Visibility.Collapsed;
                    dg.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0);
                }
            }
            if (M_MAU_THUE_CK != "1")
            {
                if (dg.FieldLayouts[0].Fields.Any(x => x.Name == "kh_mau_hd"))
                {
                    dg.FieldLayouts[0].Fields["kh_mau_hd"].Visibility = System.Windows.Visibility.Collapsed;
                    dg.FieldLayouts[0].Fields["kh_mau_hd"].Width = new FieldLength(0);
                }
                if (dg.FieldLayouts[0].Fields.Any(x => x.Name == "so_seri0"))
                {
                    dg.FieldLayouts[0].Fields["so_seri0"].Visibility = System.Windows.Visibility.Collapsed;
                    dg.FieldLayouts[0].Fields["so_seri0"].Width = new FieldLength(0);
                }
            }
        }

        static void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Opens the entry form in Edit mode for the highlighted voucher. A row whose ma_ct differs
        /// from the module's Ma_ct gets message 3015 instead.
        /// </summary>
        static void oBrowse_F3(object sender, EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                if (currActionTask != ActionTask.None) return;
                int indexCurrentRecord = oBrowse.ActiveRecord.Index;

                string[] maCtList = ma_ctList.Split(';');

                DataRecord r = oBrowse.ActiveRecord;
                string ma_ctCurr = (r.DataItem as DataRowView)["ma_ct"].ToString().Trim();

                if (Ma_ct == ma_ctCurr )
                {
                    currActionTask = ActionTask.Edit;
                    string sttPhieu = (r.DataItem as DataRowView)["stt_rec"].ToString().Trim();
                    // The filter selects every line sharing the voucher's stt_rec, so a voucher
                    // stored as several lines is edited as a whole. An stt_rec of X gives "stt_rec
                    // = 'X'".
                    dtWithFilter.DefaultView.RowFilter = "stt_rec = '" + sttPhieu + "'"; ;
                    showWindow();
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        UpdateStt(oBrowse.frmBrw.oBrowse.DataSource as DataView);
                        // Reselects the record at its position before editing, after the grid has
                        // refreshed.
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[indexCurrentRecord];
                    }));

                }
                else
                {
                    ExMessageBox.Show(3015, SysObj, "Chứng từ thuế GTGT, không được phép sửa trong phần này!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }


                    
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        static void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Any modifier key makes this return, so Ctrl+F4 is left to Copy; the New button also goes
        /// through this check.
        /// </summary>
        static void oBrowse_F4(object sender, EventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None) return;
            try
            {                
                if (currActionTask != ActionTask.None) return;             
                
                // Builds a blank invoice line with zeroed amounts and empty codes. It is dated to
                // the current year and month and stamped with the unit, workstation, user and time
                // both as creator and as last modifier. The line is numbered "001".
                currActionTask = ActionTask.Add;
                DataRecord r = oBrowse.ActiveRecord;
                DataRow CurDR = dtWithFilter.NewRow();
                CurDR["nam"] = DateTime.Today.Year;
                CurDR["thang"] = DateTime.Today.Month;
                CurDR["So_luong"] = 0;
                CurDR["Gia"] = 0;
                CurDR["T_Tien"] = 0;
                CurDR["Thue_suat"] = 0;
                CurDR["T_Thue"] = 0;

                CurDR["ma_dvcs"] = SysObj.M_ma_dvcs;
                CurDR["ws_id"] = M_WS_ID;
                CurDR["mau_bc"] = 3;
                CurDR["stt_rec0"] = "001";

                CurDR["ma_ct"] = Ma_ct;

                CurDR["ma_nt"] = "";

                CurDR["ty_giaf"] = 0;

                CurDR["ma_vv"] = "";
                CurDR["ma_kho"] = "";
                
                CurDR["gia_nt"] = 0;
                CurDR["t_tien_nt"] = 0;
                CurDR["t_thue_nt"] = 0;

                CurDR["ma_kh2"] = "";
                CurDR["ghi_chu"] = "";

                CurDR["date"] = CurDR["date0"] = DateTime.Now.Date;
                CurDR["time"] = CurDR["time0"] = DateTime.Now.ToString("HH:mm:ss");


                CurDR["user_id"] = CurDR["user_id0"] = M_User_Id;
                CurDR["user_name"] = CurDR["user_name0"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                CurDR["status"] = 1;
                CurDR["ma_thue"] = "";
                CurDR["ma_gd"] = "";
                CurDR["ma_hd"] = "";
                CurDR["ma_ku"] = "";
                CurDR["ma_hdm"] = "";
                CurDR["ten_vv"] = "";
                CurDR["ten_vv2"] = "";
                CurDR["ten_kh"] = "";
                CurDR["dia_chi"] = "";
                CurDR["ma_so_thue"] = "";
                CurDR["ten_vt"] = "";
                CurDR["ma_ms"] = M_ma_ms;

                // These overwrite the empty ma_nt and zero ty_giaf set above, giving the base
                // currency and its rate for today. GetRates returns 0 when the lookup fails.
                CurDR["ma_nt"] = M_MA_NT0;
                CurDR["ty_giaf"] = GetRates(M_MA_NT0, DateTime.Now.Date);

                // Lay tk no, tk co theo ma ct, o day thi lay tk_thue_no va tk_du 
                if (r != null)
                {
                    // The debit tax account and counter account are copied from the highlighted
                    // row as defaults; with no active record they stay at the column default.
                    System.Data.DataRowView rowView = r.DataItem as System.Data.DataRowView;
                    if (rowView != null)
                    {
                        CurDR["tk_thue_no"] = rowView["tk_thue_no"].ToString().Trim();
                        CurDR["tk_du"] = rowView["tk_du"].ToString().Trim();
                    }
                }

                // As in Copy, committing first leaves the new row as the only Added row, so the
                // Added filter shows just it.
                dtWithFilter.AcceptChanges();
                dtWithFilter.Rows.Add(CurDR);
                dtWithFilter.DefaultView.RowFilter = string.Empty;
                dtWithFilter.DefaultView.RowStateFilter = System.Data.DataViewRowState.Added;

                titleWindow = "Them hoa don GTGT dau vao";
                int indexCurrentRecord = dtWithFilter.Rows.IndexOf(CurDR);
                showWindow();
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    UpdateStt(oBrowse.frmBrw.oBrowse.DataSource as DataView);
                    if (oBrowse.frmBrw.oBrowse.Records.Count > indexCurrentRecord)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[indexCurrentRecord];
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Writes 1, 2, 3 and so on into stt in the view's current order; a view of three rows gets
        /// 1 to 3, and an empty view is left alone. The values are written to the underlying rows.
        /// </summary>
        private static void UpdateStt(System.Data.DataView tbl)
        {
            int stt = 1;
            foreach (System.Data.DataRowView rView in tbl)
            {
                rView["stt"] = stt++;
            }
        }

        static void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Deletes the highlighted voucher after a delete-permission check, a ma_ct match and a
        /// confirmation that defaults to No. Rows are renumbered afterwards even when nothing was
        /// deleted.
        /// </summary>
        static void oBrowse_F8(object sender, EventArgs e)
        {
            try
            {
                DataRecord r = oBrowse.ActiveRecord;
                if (r != null)
                {
                    if (currActionTask != ActionTask.None) return;

                    // Builds the key from the stt_rec column before the checks, so the value is
                    // ready for deleteRowByKey.
                    currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                    currActionTask = ActionTask.Delete;

                    if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        string[] maCtList = ma_ctList.Split(';');

                        string ma_ctCurr = (r.DataItem as DataRowView)["ma_ct"].ToString().Trim();

                        if (Ma_ct == ma_ctCurr)
                        {
                            if (ExMessageBox.Show(3020, SysObj, "Có chắc chắn xóa không ?"
                                , "Ledger Desk 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                // Materialising the default view gives a table whose row order
                                // matches the grid's data source, which deleteRowByKey indexes
                                // with the record's DataItemIndex.
                                dt = dt.DefaultView.ToTable();
                                deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                                currActionTask = ActionTask.None;
                            }
                         }
                        else
                        {
                            ExMessageBox.Show(3025, SysObj, "Chứng từ thuế GTGT này không được phép xóa trong phần này!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(3030, SysObj, "Không có quyền xóa! ", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }

                UpdateStt(oBrowse.frmBrw.oBrowse.DataSource as DataView);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }
#endregion
        #region Data_Access
        /// <summary>
        /// Joins the trimmed values of each key column named in SqlTableKey with semicolons and
        /// drops the trailing one. Null values are skipped entirely. A key "stt_rec" holding "X1 "
        /// yields "X1". A result of two characters or fewer, such as "A;", keeps its separator. A
        /// null record or data item gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] sqlTableKeyArr = SqlTableKey.Split(';');
                string keyValue = string.Empty;
                
                for (int i = 0; i < sqlTableKeyArr.Length; i++)
                {
                    string sqlTableKey = sqlTableKeyArr[i];
                    if ((r.DataItem as System.Data.DataRowView)[sqlTableKeyArr[i]] != DBNull.Value)
                        keyValue += (r.DataItem as System.Data.DataRowView)[sqlTableKeyArr[i]].ToString().Trim() + ';';
                }
                if (keyValue.Length > 2) keyValue = keyValue.Substring(0, keyValue.Length - 1);
                return keyValue;
            }
            else
                return string.Empty;
        }
        //----------
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            // Produces "k1 = 'v1' and k2 = 'v2'" with single quotes in values doubled. Keys "a;b"
            // with values "1;O'K" give " a = '1' and b = 'O''K' ". The value list must have at
            // least as many parts as the key list, or indexing throws.
            string[] _SqlKeyArr = _listSqlKey.Split(';');
            string[] _SqlKeyValueArr = _listSQlKeyValue.Split(';');
            string _Filterstring = "";
            for (int i = 0; i < _SqlKeyArr.Length; i++)
            {
                _Filterstring += " " + _SqlKeyArr[i] + " = '" + _SqlKeyValueArr[i].Replace("'", "''") + "' and";
            }
            if (_Filterstring.Length > 3)
            {
                // Cuts the final "and", leaving a trailing space; input that yields three
                // characters or fewer returns empty.
                _Filterstring = _Filterstring.Substring(0, _Filterstring.Length - 3);
                return _Filterstring;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Deletes the active record's row in the database first, passing the row itself for its
        /// key values. The local data is changed only when at least one row was affected; otherwise
        /// it returns with dt untouched.
        /// </summary>
        private static void deleteRowByKey(string tableName, string strKey, string key, System.Data.DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                int indexCurrentRecord = oBrowse.ActiveRecord.Index;
                int Index = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int rValue = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[Index], SysObj);
                if (rValue < 1) return;

                dt.Rows[Index].Delete();
                // AcceptChanges removes the deleted row from dt, and the grid is rebound to the
                // new dt's view.
                dt.AcceptChanges();

                dtWithFilter = dt.Copy();

                oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                // Restores selection at the same visible position among the filtered-in records,
                // or the last record when that position is gone. Deleting the fifth of five
                // visible rows gives visibleIndex 4 and a new count of 4, so the last row is
                // chosen.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex);
                    else
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    // Queued again so that it runs after the first selection is processed; a
                    // selected record that ended up not displayed (VisibleIndex -1) is replaced by
                    // the last filtered-in record.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                     {
                         if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                             oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                     }));
                }));
            }
        }  
        #endregion
        #region Show_Forms
        /// <summary>
        /// Opens the entry form modally in the mode given by currActionTask, or shows message 3045
        /// when permission is denied. Titles switch to English when M_LAN is not "V". Focus then
        /// returns to the browse window.
        /// </summary>
        private static void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm x = new NewFrm();

                switch (currActionTask)
                {
                    case ActionTask.View: // Xem                    
                        x.EnableEditMode(false);                        
                        break;

                    case ActionTask.Edit:
                        x.Title = "Sua hoa don GTGT dau vao";
                        if (M_LAN != "V") x.Title = "Edit";
                        x.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                    case ActionTask.Copy:
                        x.Title = "Them hoa don GTGT dau vao";
                        if (M_LAN != "V") x.Title = "New";
                        x.EnableEditMode(true);
                        break;
                }
                x.ShowDialog();

                currActionTask = ActionTask.None;
                // When the form reports no changes, dtWithFilter is rebuilt from dt, discarding
                // the added row or the row filter used to open the form.
                if (!x.IsChanged)
                {
                    dtWithFilter = dt.Copy();
                }
            }
            else
            {
                ExMessageBox.Show(3045, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }

        #endregion
        #region Hàm dùng chung
        /// <summary>
        /// Asks CheckExistsHDVao whether an input invoice with this number, series, date and tax
        /// code is already recorded, passing stt_rec as well. The result is true only when the
        /// scalar is exactly 1. The unboxing cast throws if the result is not a boxed int.
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand cmd1 = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            cmd1.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd1.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            cmd1.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            cmd1.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            cmd1.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            int rown = (int)SysObj.ExcuteScalar(cmd1);
            if (rown == 1) return true;
            else return false;
        }

        /// <summary>
        /// Reads the exchange rate from the scalar function GetRates for a three-character currency
        /// code and a date sent as eight yyyyMMdd digits. DBNull becomes 0, and any exception is
        /// logged and also gives 0.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = String.Format("{0:yyyyMMdd}", _ngay);
                var obj = SysObj.ExcuteScalar(cmd);
                decimal rValue = Convert.ToDecimal(obj.Equals(DBNull.Value) ? 0 : obj);

                return rValue;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return 0;
        }
      
        #endregion
    }
}
