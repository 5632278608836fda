/*
 * Runs a WPF browse over ctgs rows for one period and unit, and lets the user view, add, edit,
 * copy and delete them, or group ct00 lines under one. Show asks for the filter, loads rows
 * through the Glgsdmctgs stored procedure and opens the main FormBrowse1 modally; keyboard and
 * toolbar handlers then work on the shared dtGlgsdmctgs table and write changes back with SQL
 * built from its columns. Tagging rows (Space, Ctrl+A, Ctrl+U) sets their "tag" column, which the
 * selection helpers read with Select("tag=true") after committing the grid's pending edit. Create
 * opens a second browse of ct00 lines for one stt_ctgs: TaoCTGS links the tagged lines and their
 * counterpart lines, XoaCTGS unlinks them, and SetLot or EmptyLot update the grid to match.
 * Several fields carry state between calls: the filter values from the last edit or add dialog
 * feed GetSelectedEntries1, and Create's arguments feed TaoCTGS and XoaCTGS.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using LorlaNor;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse1;
using JalroTra;
using SmDefine;
using GlgsdmctgsF5 = Glgsctctgs.LedgerDateFilterDialog;



namespace Glgsdmctgs
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Operation codes for Execute and GetSelectedEntries; None skips the closing-date check,
        /// and the other values pick the stored procedure call and the error message.
        /// </summary>
        internal enum Action
        {
            None = 0,
            Create = 4,
            Delete = 8,
            DeleteLot = 16,
        }

   
        /// <summary>
        /// Taken from the M_NGAY_KY1 system variable at the start of Show.
        /// </summary>
        public static DateTime M_ngay_ct0;
        private DataSet dsGlgsdmctgs;
        private DataSet dsF3;
        private DataRow drCommandInfo;
        /// <summary>
        /// Main browse over dtGlgsdmctgs; oBrw below is the second browse over ct00 lines, which
        /// Create opens and then clears.
        /// </summary>
        private FormBrowse1 oBrowse;
        private FormBrowse1 oBrw;
        private DataTable dtInfo;
        private DataTable dtGlgsdmctgs;
        private string[] sFieldArrays;
        /// <summary>
        /// One-row table holding the period that the filter dialog binds to and edits in place.
        /// </summary>
        DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Current period: start and end come from the M_NGAY_CT1 and M_NGAY_CT2 system variables,
        /// get replaced with the filter dialog's choice, and are the defaults for new rows and the
        /// year part of new stt_ctgs ids.
        /// </summary>
        public static DateTime _ngay_ctgs1;
        public static DateTime _ngay_ctgs2;
        private string sIp_gia;
        private string sIp_gia_nt;
        private string sIp_tien;
        private string sIp_tien_nt;
        private string sIp_sl;
        /// <summary>
        /// Set from system options in Show; no other code in this class reads these formatting
        /// settings.
        /// </summary>
        private string sNum_separator;
        /// <summary>
        /// Workstation id from option M_WS_ID; it is the leading part of every id built by
        /// NewStt_ctgs.
        /// </summary>
        private string sWs_id;

        /// <summary>
        /// Set by Create from its arguments and read by TaoCTGS, XoaCTGS, SetLot and ResumFunction,
        /// so those calls act on the entry most recently opened through Create.
        /// </summary>
        private string _stt_ctgs;
        private string _so_lo;
        private DateTime _ngay_lo;
        /// <summary>
        /// Text query built in Show with the filter of that time; Reload runs it again so the grid
        /// keeps the same period and unit.
        /// </summary>
        private string cmdCtgs;
        
        /// <summary>
        /// Filter values copied from the last edit or add dialog; GetSelectedEntries1 uses them to
        /// load the ct00 lines it searches for counterparts.
        /// </summary>
        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;
        private string _listMa_ct = "";
        private string _ma_vv = "";
        private string _tk = "";
        private string _tk_du = "";
        /// <summary>
        /// Line filter used by GetSelectedEntries1: 1 adds no condition, 2 keeps only unlinked
        /// lines, and any other value keeps only lines that already have an stt_ctgs.
        /// </summary>
        private int _loc = 1;
        public static DataTable dtRegInfo;
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Wraps _ma_dvcs_loc, not _ma_dvcs; Show sets it from the filter dialog, while _ma_dvcs
        /// holds the unit used for new rows and ct00 searches.
        /// </summary>
        public static string Ma_dvcs { get => _ma_dvcs_loc; set => _ma_dvcs_loc = value; }

        private static string _ma_dvcs = "";
        /// <summary>
        /// Replaced in Show by the column width that dbo.fsize returns for ctgs.so_lo.
        /// </summary>
        public static int lo_size = 12;
        public StartUp() : base() { }


        static string _ma_dvcs_loc;
        /// <summary>
        /// Entry point: sets the namespace, then opens the browse for the current menu id.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glgsdmctgs";
            Show(StartupBase.Menu_Id);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: "a'b" becomes
        /// "a''b", and null becomes an empty string.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Asks for the period and unit, loads the vouchers through dbo.Glgsdmctgs and opens the
        /// browse modally. Cancelling the filter or getting no data shuts the application down
        /// unless it runs inside ZalnoVel.
        /// </summary>
        private void Show(string id)
        {
            // Read before the command-info check, so these lookups run even when the method
            // returns early below.
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id); //L/Y THONG TIN CUA COMMAND
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            sWs_id = SysObj.GetOption("M_WS_ID").ToString().Trim();

            string ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // Without command info there is no title or field list for the browse, so nothing is
            // shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            // Failures while reading these options are only written to the debug output; the
            // method goes on with whatever values were set.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");

                _ma_dvcs = SysObj.M_ma_dvcs.ToString();

                dtRegInfo = SysObj.GetRegInfo();
            }
            catch (Exception er)
            {
                Debug.WriteLine(er.Message);
            }


            //LOAD DU LIEU CHINH
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            // Runs a scalar query; the cast in FSize assumes dbo.fsize returns an int.
            lo_size = FSize("ctgs", "so_lo");

           
            _ngay_ctgs1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            _ngay_ctgs2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
            // The dialog binds to this single row, so after OK the chosen dates are read back from
            // Rows[0].
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Rows.Add(new object[] { _ngay_ctgs1, _ngay_ctgs2 });

            GlgsdmctgsLoc frmloc = new GlgsdmctgsLoc();
            frmloc.DisplayLanguage = M_LAN;
            frmloc.DataContext = dtFilter;
            frmloc.BindingSysObj = SysObj;
            frmloc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V") frmloc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            SysFunc.LoadIcon(frmloc);
            // A false result means the dialog was cancelled; the application is shut down unless
            // the current process has one specific host name, in which case only this command
            // ends.
            if (frmloc.ShowDialog() == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            else
            {
                _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
                _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
                Ma_dvcs = frmloc.txtMa_dvcs.Text;
                // Writes the chosen period back to the system variables, so other code that reads
                // M_NGAY_CT1 and M_NGAY_CT2 sees the new dates.
                SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
                SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);
                // Stored for Reload only; the first load below goes through the stored procedure.
                // Dates are yyyyMMdd literals and the unit code is matched as a prefix, so "01"
                // also matches "012".
                cmdCtgs = "SELECT CAST(0 AS BIT) tag, ct.stt as stt, ct.ngay_lo, "
                        + "dbo.padl(rtrim(ct.so_lo), dbo.fsize('ctgs', 'so_lo'), ' ') as so_lo, "
                        + "ct.dien_giai,  ct.ngay_ctgs1, ct.ngay_ctgs2, ct.ma_ct_gs,  "
                        + "ct.tk, ct.no_co, '' as no_co_browse, ct.tk_du,  ct.ma_bpht, ct.ma_vv, ct.ma_dvcs,  "
                        + "ct.tien, ct.tien_nt,  ct.ngay_ct1, ct.ngay_ct2,  "
                        + "ct.stt_ctgs, ct.loai, ct.uu_tien,  ct.so_tu_dong, ct.loc, ct.date, ct.time, ct.user_id, ct.user_name,  "
                        + "ct.date0, ct.time0, ct.user_id0, ct.user_name0,  "
                        + "t.ten_tk, t.ten_tk2, t1.ten_tk AS ten_tk_du, t1.ten_tk2 AS ten_tk_du2, "
                        + "v.ten_vv, v.ten_vv2 "
                        + "FROM ctgs AS ct "
                        + "LEFT JOIN dmtk AS t ON ct.tk = t.tk "
                        + "LEFT JOIN dmtk AS t1 ON ct.tk_du = t1.tk "
                        + "LEFT JOIN dmvv AS v ON ct.ma_vv = v.ma_vv "
                        + "WHERE ct.ngay_lo BETWEEN '" + _ngay_ctgs1.ToString("yyyyMMdd") + "' AND '" +_ngay_ctgs2.ToString("yyyyMMdd") + "' AND ct.ma_dvcs LIKE '" + SqlQuote(frmloc.txtMa_dvcs.Text.ToString().Trim()) + "%' "
                        + "ORDER BY ct.uu_tien, ct.ngay_lo, ct.so_lo";
                // Called with no @Type, unlike the other calls to this procedure, and with the
                // unit as a LIKE prefix ending in "%".
                SqlCommand sPar = new SqlCommand("Glgsdmctgs");
                sPar.CommandType = System.Data.CommandType.StoredProcedure;
                sPar.Parameters.Add("@Ngay_ctgs1", System.Data.SqlDbType.SmallDateTime).Value = _ngay_ctgs1;
                sPar.Parameters.Add("@Ngay_ctgs2", System.Data.SqlDbType.SmallDateTime).Value = _ngay_ctgs2;
                sPar.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = frmloc.txtMa_dvcs.Text.Trim() + "%";
                var cmd = SysObj.SqlString(sPar);
                dsGlgsdmctgs = SysObj.ExcuteReader(sPar);
                // An empty result is handled like a cancelled filter: shut down unless inside the
                // host process, otherwise return.
                if (dsGlgsdmctgs == null || dsGlgsdmctgs.Tables.Count == 0)
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                    return;
                }
                else
                {
                    dtGlgsdmctgs = dsGlgsdmctgs.Tables[0];
                    // no_co_browse is filled here on the client: "1" gives the debit label, "2"
                    // the credit label, and anything else, including blank, gives the combined
                    // label. Reload, EditEntries and AddNewEntries repeat this mapping for the
                    // rows they touch.
                    foreach (System.Data.DataRowView dr in dtGlgsdmctgs.DefaultView)
                    {
                        switch (dr["no_co"].ToString().Trim())
                        {
                            case "1":
                                dr["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                                break;
                            case "2":
                                dr["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                                break;
                            default:
                                dr["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                                break;
                        }
                    }
                    // Vbrowse1 or Ebrowse1 is a "|"-separated list; part 0 sets the main browse's
                    // columns and part 1 the columns of the browse that Create opens.
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    if (M_LAN != "V") sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    string cFields = sFieldArrays[0];
                    dtGlgsdmctgs.DefaultView.Sort = "uu_tien,so_lo,ngay_lo";
                    oBrowse = new FormBrowse1(SysObj, dtGlgsdmctgs.DefaultView, cFields);
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                    // These function-key events get the empty handler; in this class the keys act
                    // through frmBrw_PreviewKeyDown.
                    oBrowse.F2 += EmptyEntries;
                    oBrowse.F3 += EmptyEntries;
                    oBrowse.F4 += EmptyEntries;
                    oBrowse.F5 += EmptyEntries;
                    oBrowse.F8 += EmptyEntries;
                    oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                    oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                    oBrowse.frmBrw.ToolBar.Cm_Xem += ToolBar_Cm_Xem;
                    oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                    oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                    SysFunc.LoadIcon(oBrowse.frmBrw);

               
                    // With this mode a tag checkbox change is pushed to the DataRow as soon as the
                    // cell changes or loses focus, so Select("tag=true") can see it.
                    oBrowse.DataGrid.UpdateMode = Infragistics.Windows.DataPresenter.UpdateMode.OnCellChangeOrLostFocus;

                    oBrowse.frmBrw.DisplayLanguage = M_LAN;
                    // Escape is handled by frmBrw_PreviewKeyDown, which closes the window itself.
                    oBrowse.frmBrw.EscToClose = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                    var oToolBar = oBrowse.frmBrw.ToolBar.FindName("tbList");
                    if (oToolBar != null)
                    {
                        System.Windows.Controls.ToolBar ctoolBar = oToolBar as System.Windows.Controls.ToolBar;
                        ((ToolBarButton)ctoolBar.Items[2]).ToolTip = "F5";
                        // Reorders the toolbar by index. Removing item 1 and inserting it at 3
                        // moves it after the next two buttons, since removal shifts later items
                        // down by one; then the item now at 5 moves to 8. This assumes the toolbar
                        // has at least nine items.
                        var item = ctoolBar.Items[1];
                        ctoolBar.Items.Remove(item);
                        ctoolBar.Items.Insert(3, item);
                        item = ctoolBar.Items[5];
                        ctoolBar.Items.Remove(item);
                        ctoolBar.Items.Insert(8, item);
                    }
                    oBrowse.frmBrw.LanguageID = "GlgsdmctgsBrowse";
                    // Modal; Show returns only after the browse closes.
                    oBrowse.ShowDialog();
                    return;
                }
            }
        }

        private void ToolBar_Cm_Xem()
        {
            EditEntries(ActionTask.View);
        }

        /// <summary>
        /// Same action as Ctrl+F4: sends the tagged rows' stt_ctgs list to the stored procedure
        /// with type CREATE.
        /// </summary>
        private void btnThemCTGS_Click(object sender, RoutedEventArgs e)
        {
            Execute(Action.Create, GetSelectedEntries(Action.Create));
        }

        /// <summary>
        /// Same action as Ctrl+F8.
        /// </summary>
        private void btnXoaCTGS_Click(object sender, RoutedEventArgs e)
        {
            DeleteLot();
        }

        /// <summary>
        /// Has no body; it only fills the browse's F2, F3, F4, F5 and F8 events.
        /// </summary>
        void EmptyEntries(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Toolbar Copy, the same as F5.
        /// </summary>
        void ToolBar_Cm_Copy()
        {
            CopyEntries();
        }
        /// <summary>
        /// Toolbar Delete, the same as F8.
        /// </summary>
        void ToolBar_Cm_Xoa()
        {
            Debug.WriteLine("ToolBar_Cm_Xoa");
            DeleteEntries();
        }

        void ToolBar_Cm_Sua()
        {
            EditEntries(ActionTask.Edit);
        }

        void ToolBar_Cm_Moi()
        {
            AddNewEntries(ActionTask.Add);
        }
        /// <summary>
        /// Runs cmdCtgs again and rebinds the grid while keeping the active position. Example: if
        /// record 7 was active and only 5 records come back, record 4, the last one, becomes
        /// active.
        /// </summary>
        private void Reload()
        {
            SqlCommand sPar = new SqlCommand(cmdCtgs);
            sPar.CommandType = System.Data.CommandType.Text;
            dsGlgsdmctgs = SysObj.ExcuteReader(sPar);
            // A failed query leaves the grid bound to its old data.
            if (dsGlgsdmctgs == null || dsGlgsdmctgs.Tables.Count == 0) return;
            int lastIndex = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                lastIndex = oBrowse.DataGrid.ActiveRecord.Index;
            dtGlgsdmctgs = dsGlgsdmctgs.Tables[0];
            // The grid is unbound while no_co_browse is rewritten, then bound again to the new
            // view.
            oBrowse.DataGrid.DataSource = null;
            foreach (System.Data.DataRowView dr in dtGlgsdmctgs.DefaultView)
            {
                switch (dr["no_co"].ToString().Trim())
                {
                    case "1":
                        dr["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                        break;
                    case "2":
                        dr["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                        break;
                    default:
                        dr["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                        break;
                }
            }
            oBrowse.DataGrid.DataSource = dtGlgsdmctgs.DefaultView;
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                // Index -1 is handled by activating the first record.
                if (lastIndex == -1)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                else if (lastIndex < oBrowse.DataGrid.Records.Count)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[lastIndex];
                else oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            }
        }

        void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            oBrowse.DataGrid.Focus();
        }

        /// <summary>
        /// Main browse keys with no modifier: Space toggles the tag, F2 views, F3 edits, F4 adds,
        /// F5 copies, F8 deletes tagged rows. With Ctrl: A tags all, U untags all, F4 creates and
        /// F8 deletes through the stored procedure. e.Handled is never set here.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        SelectEntry();
                        break;
                    case Key.F2:
                        EditEntries(ActionTask.View);
                        break;
                    case Key.F3:
                        EditEntries(ActionTask.Edit);
                        break;
                    case Key.F4:
                        AddNewEntries(ActionTask.Add);
                        break;
                    case Key.F5:
                        CopyEntries();
                        break;
                    case Key.F8:
                        DeleteEntries();
                        break;
                    // Closes the window by hand because EscToClose was set to false in Show.
                    case Key.Escape:
                        (sender as LorlaNor.SM.SMFormBrowse1.FrmBrowse1).Close();
                        break;
                    case Key.F6:
                        break;
                    case Key.F7:
                        break;
                }                
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                    case Key.F4:
                        Execute(Action.Create, GetSelectedEntries(Action.Create));
                        break;
                    case Key.F8:
                        DeleteLot();
                        break;

                }
            }
        }

        /// <summary>
        /// Copies every tagged row into a new period chosen in a date dialog, inserts the copies
        /// into ctgs and appends them to the grid. The dialog's defaults come from the first tagged
        /// row only.
        /// </summary>
        void CopyEntries()
        {
            if (oBrowse.DataGrid.ActiveRecord == null) return;
            DataTable selectedData = SelectedData;
            if (selectedData == null || selectedData.Rows.Count == 0)
            {
                ExMessageBox.Show(1010, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            DataTable lo = new DataTable();
            lo.Columns.Add("ngay_lo", typeof(DateTime));
            lo.Columns.Add("ngay_ct1", typeof(DateTime));
            lo.Columns.Add("ngay_ct2", typeof(DateTime));
            lo.Columns.Add("ngay_lo1", typeof(DateTime));

            DateTime ngay_lo;
            // Adding a day, then a month, then taking the day back off turns a month-end date into
            // the next month's end: 31 Jan gives 1 Feb, 1 Mar, then 28 or 29 Feb; 30 Apr gives 31
            // May. A mid-month date moves one month: 15 Mar gives 15 Apr.
            DateTime ngay_ct1 = (DateTime)selectedData.Rows[0]["ngay_ct1"];
            ngay_ct1 = ngay_ct1.AddDays(1);
            ngay_ct1 = ngay_ct1.AddMonths(1);
            ngay_ct1 = ngay_ct1.AddDays(-1);

            DateTime ngay_ct2 = (DateTime)selectedData.Rows[0]["ngay_ct2"];
            ngay_ct2 = ngay_ct2.AddDays(1);
            ngay_ct2 = ngay_ct2.AddMonths(1);
            ngay_ct2 = ngay_ct2.AddDays(-1);

            // With no ngay_lo on the first row, the new ngay_ct2 is used instead.
            if (selectedData.Rows[0]["ngay_lo"] == null || selectedData.Rows[0]["ngay_lo"] is DBNull)
                ngay_lo = ngay_ct2;
            else ngay_lo = (DateTime)selectedData.Rows[0]["ngay_lo"];
            DateTime ngay_lo1 = ngay_ct2;

            // The fourth column holds ngay_lo plus one month.
            lo.Rows.Add(new object[] { ngay_lo, ngay_ct1, ngay_ct2, ngay_lo.AddMonths(1) });

            GlgsdmctgsF5 frmloc = new GlgsdmctgsF5();
            frmloc.DisplayLanguage = M_LAN;
            frmloc.DataContext = lo;
            frmloc.BindingSysObj = SysObj;
            frmloc.Title = SysFunc.Cat_Dau("Chép c.từ ghi sổ");
            if (M_LAN != "V") frmloc.Title = SysFunc.Cat_Dau("Copy");

            SysFunc.LoadIcon(frmloc);
            // Cancelling the dialog leaves the selected rows and the database unchanged.
            if (frmloc.ShowDialog() == false) { return; }
            foreach (DataRow dr in selectedData.Rows)
            {
                // The blank stt_ctgs makes AddNewRow give each copy a new id. Amounts start at
                // zero, and every date is taken from the dialog row, with ngay_lo set to ngay_ct2.
                dr["stt_ctgs"] = "";
                dr["ngay_ctgs1"] = lo.Rows[0]["ngay_ct1"];
                dr["ngay_ctgs2"] = lo.Rows[0]["ngay_ct2"];
                dr["ngay_lo"] = lo.Rows[0]["ngay_ct2"];
                dr["ngay_ct1"] = lo.Rows[0]["ngay_ct1"];
                dr["ngay_ct2"] = lo.Rows[0]["ngay_ct2"];
                dr["tien"] = dr["tien_nt"] = 0;
                if (selectedData.Columns.Contains("sl_ct_ht")) dr["sl_ct_ht"] = 0;
                // Rows with so_tu_dong "1" get a new so_lo from stt and the new ngay_ct1, as built
                // by GetSo_lo.
                if (dr["so_tu_dong"].ToString() == "1")
                {
                    dr["so_lo"] = GetSo_lo(dr["stt"].ToString(), (DateTime)dr["ngay_ct1"]);
                }
            }

            // AddNewRow sets stt_ctgs on these rows, so the ItemArrays appended below carry the
            // new ids, and their tag stays true.
            AddNewRow(selectedData);
            foreach (DataRow dr in selectedData.Rows)
                dtGlgsdmctgs.Rows.Add(dr.ItemArray);
            dtGlgsdmctgs.AcceptChanges();
            ExMessageBox.Show(1050, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
  
        /// <summary>
        /// Returns the value of dbo.fsize for a table and column; the (int) cast throws if the
        /// scalar comes back as another type or as null.
        /// </summary>
        public static int FSize(string table, string column)
        {
            SqlCommand sPar = new SqlCommand(String.Format("SELECT dbo.fsize('{0}', '{1}')", SqlQuote(table), SqlQuote(column)));
            var o = SysObj.ExcuteScalar(sPar);
            int size = (int)o;
            return size;
        }

        /// <summary>
        /// Flips the active record's tag. A null or DBNull tag becomes false rather than true, so
        /// the first press on such a row leaves it untagged.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
            Infragistics.Windows.DataPresenter.Cell cellTag = rec.Cells["tag"];
            if (cellTag.Value == null || cellTag.Value is DBNull)
                cellTag.Value = false;
            else cellTag.Value = !(bool)cellTag.Value;
        }

        /// <summary>
        /// Update after EndEditMode pushes each cell value into its DataRow, which is what
        /// Select("tag=true") reads.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord rec = oBrowse.DataGrid.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();
            }
        }
        
        /// <summary>
        /// Returns the tagged rows' stt_ctgs values joined by commas, or null when none are tagged
        /// or a row fails the closing-date check. Example: ids "A1" and "B2" build ",A1,B2", and
        /// Substring(1) drops the first comma to give "A1,B2".
        /// </summary>
        private string GetSelectedEntries(Action currAction)
        {
            // Commits the cell still being edited and its record, so a tag just clicked is counted
            // by the Select below.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is DataRecord)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            var records = oBrowse.DataGrid.Records;
            var rows = dtGlgsdmctgs.Rows;
            System.Data.DataRow[] drs = dtGlgsdmctgs.Select("tag=true");
            if (!drs.Any())
            {
                ExMessageBox.Show(1010, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            string entries = "";
            for (int i = 0; i < drs.Length; i++)
            {
                // None skips the check. Otherwise each row's ngay_ct1 and ngay_ct2 must pass
                // CheckValidNgayKs, and the first row that fails stops the whole operation with
                // one message.
                if (currAction != Action.None)
                {
                    if (!SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(drs[i]["ngay_ct1"])) ||
                        !SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(drs[i]["ngay_ct2"])))
                    {
                        switch (currAction)
                        {
                            case Action.Create:
                                ExMessageBox.Show(1015, SysObj, "Đã khóa sổ, không tạo CTGS được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case Action.Delete:
                            case Action.DeleteLot:
                                ExMessageBox.Show(1020, SysObj, "Đã khóa sổ, CTGS [" + drs[i]["so_lo"].ToString().Trim() + "] không xóa được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                        }
                        return null;
                    }
                }
                entries += "," + drs[i]["stt_ctgs"].ToString();
            }
            return entries.Substring(1);
        }

        /// <summary>
        /// Deletes the tagged ctgs rows one by one with a direct DELETE and removes them from the
        /// grid table. The confirmation is asked even when no row is tagged.
        /// </summary>
        private void DeleteEntries()
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is DataRecord)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            System.Data.DataRow[] drs = dtGlgsdmctgs.Select("tag=true").ToArray();
            
            if (ExMessageBox.Show(1025, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            foreach (System.Data.DataRow dr in drs)
            {
                string stt_ctgs = dr["stt_ctgs"].ToString();
                // A row whose stt_ctgs is still used in ct00 stops the loop; rows deleted before
                // it stay deleted, and AcceptChanges is skipped.
                if (IsRegistried(stt_ctgs))
                {
                    ExMessageBox.Show(1125, SysObj, "Đã đăng ký ctgs, không được xóa.", "", MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }
                string cmd = String.Format("DELETE ctgs WHERE stt_ctgs = '{0}'", SqlQuote(stt_ctgs));
                SysObj.ExcuteNonQuery(new SqlCommand(cmd));
                dtGlgsdmctgs.Rows.Remove(dr);
            }
            dtGlgsdmctgs.AcceptChanges();
        }

        /// <summary>
        /// Goes through GetSelectedEntries, so the closing-date check runs, then calls the stored
        /// procedure with type DEL; no direct DELETE on ctgs follows in this path.
        /// </summary>
        private void DeleteLot()
        {
            string entries = GetSelectedEntries(Action.DeleteLot);
            if (entries == null) return;

            Execute(Action.DeleteLot, entries);
        }

        /// <summary>
        /// Writes the tagged rows of both the grid and the table to the debug output so the two can
        /// be compared; the (bool) casts expect every tag to hold a value.
        /// </summary>
        private void CheckSelected()
        {
            var records = oBrowse.DataGrid.Records;
            var rows = dtGlgsdmctgs.Rows;
            foreach (Record rec in records)
            {
                DataRecord dr = rec as DataRecord;
                if ((bool)dr.Cells["tag"].Value)
                    Debug.WriteLine(String.Format("{0}: {1}-[{2}]", dr.Index, dr.Cells["tag"].Value, dr.Cells["so_lo"].Value));
            }

            foreach (System.Data.DataRow dr in rows)
            {
                if ((bool)dr["tag"])
                    Debug.WriteLine(String.Format("{0}-[{1}]", dr["tag"], dr["so_lo"]));
            }
            Debug.WriteLine("Complete check");
        }
        /// <summary>
        /// Opens the detail dialog on a one-row copy of the active record. After OK it saves the
        /// copy with an UPDATE, copies the values back to the grid row, and remembers the dialog's
        /// filter fields for later ct00 searches.
        /// </summary>
        private void EditEntries(ActionTask mode)
        {
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null) return;
            System.Data.DataRowView drv = dr.DataItem as System.Data.DataRowView;
            String stt_ctgs = drv["stt_ctgs"].ToString();

            DataTable selectedData = CurrentRow;
            if (selectedData == null) return;
            // A row with a non-zero tien or tien_nt cannot be opened for editing; viewing it still
            // works.
            if ((((decimal)selectedData.Rows[0]["tien"] != 0) || ((decimal)selectedData.Rows[0]["tien_nt"] != 0)) && mode.ToString().Trim() == "Edit")
            {
                ExMessageBox.Show(1035, SysObj, "Khai báo này không được sửa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.No);
            }
            else
            {
                GlgsdmctgsF3 frmloc = new GlgsdmctgsF3(mode);
                // The dialog is read-only when viewing, or when ct00 already refers to this
                // stt_ctgs.
                frmloc.IsEditMode = (mode != ActionTask.View && !IsRegistried(stt_ctgs));
                frmloc.DisplayLanguage = M_LAN;
                frmloc.DataContext = selectedData;
                frmloc.BindingSysObj = SysObj;
                switch (mode)
                {
                    case ActionTask.View: frmloc.Title = M_LAN == "V" ? "Xem khai bao chung tu ghi so" : "View journal voucher"; break;
                    case ActionTask.Edit: frmloc.Title = M_LAN == "V" ? "Sua khai bao chung tu ghi so" : "Edit journal voucher"; break;
                    case ActionTask.Add: frmloc.Title = M_LAN == "V" ? "Them khai bao chung tu ghi so" : "Add journal voucher"; break;
                    default: frmloc.Title = M_LAN == "V" ? "Them khai bao chung tu ghi so" : "Add journal voucher"; break;
                }
                SysFunc.LoadIcon(frmloc);
                if (frmloc.ShowDialog() == false) { return; }

                // Stamps the last-change date, time and user before saving; the creation stamps
                // (date0 and the others) are left as they are.
                selectedData.Rows[0].SetField<DateTime>("date", DateTime.Now);
                selectedData.Rows[0].SetField<String>("time", DateTime.Now.ToString("HH:mm:ss"));
                selectedData.Rows[0].SetField<Decimal>("user_id", (int)SysObj.UserInfo.Rows[0]["user_id"]);
                selectedData.Rows[0].SetField<String>("user_name", SysObj.UserInfo.Rows[0]["user_name"].ToString());
                // ngay_lo always follows ngay_ct2 when a row is saved.
                selectedData.Rows[0]["ngay_lo"] = selectedData.Rows[0]["ngay_ct2"];

                Save(selectedData);
                object o = selectedData.Rows[0]["ngay_ct2"];
                // If the saved row has no ngay_ct2, the method stops here: the filter fields are
                // not updated and the grid row is not refreshed.
                if (o == null || o is DBNull) return;
                _ngay_ct1 = Convert.ToDateTime(frmloc.txtNgay_ct1.Value);
                _ngay_ct2 = Convert.ToDateTime(frmloc.txtNgay_ct2.Value);
                _listMa_ct = frmloc.txtMa_ct_gs.Text.Trim();
                _ma_vv = frmloc.txtMa_vv.Text.Trim();
                _tk = frmloc.txtTk.Text.Trim();
                _tk_du = frmloc.txtTk_du.Text.Trim();
                _loc = Convert.ToInt16(frmloc.txtLoc.Value);

                // Copying the ItemArray updates the grid row in place; the label is recomputed
                // because the dialog may have changed no_co.
                drv.Row.ItemArray = selectedData.Rows[0].ItemArray;
                switch (drv["no_co"].ToString().Trim())
                {
                    case "1":
                        drv["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                        break;
                    case "2":
                        drv["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                        break;
                    default:
                        drv["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                        break;
                }
                dtGlgsdmctgs.AcceptChanges();
            }
        }
        /// <summary>
        /// Adds one ctgs row through the detail dialog. It is refused when either end of the
        /// current period fails the closing-date check.
        /// </summary>
        private void AddNewEntries(ActionTask mode)
        {
            if (!SysFunc.CheckValidNgayKs(SysObj, _ngay_ctgs1) || !SysFunc.CheckValidNgayKs(SysObj, _ngay_ctgs2))
            {
                ExMessageBox.Show(1045, SysObj, "Đã khóa sổ, không thêm mới CTGS được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Clone gives a table with the same columns and no rows, so the dialog edits a row
            // that is not yet in the grid.
            DataTable crrRow = dtGlgsdmctgs.Clone();
            crrRow.Rows.Add(crrRow.NewRow());
            DataTable selectedData = CurrentRow;
            // Only Copy mode starts from the current row, with amounts cleared. The key handlers
            // pass Add, so the defaults below are used.
            if (selectedData != null && selectedData.Rows.Count > 0 && mode == ActionTask.Copy)
            {
                crrRow.Rows[0].ItemArray = selectedData.Rows[0].ItemArray;
                crrRow.Rows[0]["tien"] = crrRow.Rows[0]["tien_nt"] = crrRow.Rows[0]["sl_ct_ht"] = 0;
            }
            else
            {
                crrRow.Rows[0]["uu_tien"] = 0;
                crrRow.Rows[0]["ngay_ct1"] = _ngay_ctgs1;
                crrRow.Rows[0]["ngay_ct2"] = _ngay_ctgs2;
                crrRow.Rows[0]["ma_dvcs"] = _ma_dvcs;
                crrRow.Rows[0]["no_co"] = "1";
                crrRow.Rows[0]["loc"] = "2";
                crrRow.Rows[0]["so_tu_dong"] = 0;
            }

            GlgsdmctgsF3 frmloc = new GlgsdmctgsF3(mode);
            frmloc.IsEditMode = true;
            frmloc.DisplayLanguage = M_LAN;
            frmloc.DataContext = crrRow;
            frmloc.BindingSysObj = SysObj;
            frmloc.Title = M_LAN == "V" ? "Them khai bao chung tu ghi so" : "Add journal voucher";
            SysFunc.LoadIcon(frmloc);
            if (frmloc.ShowDialog() == false) { return; }

            // New rows get both the creation stamps (…0 columns) and the last-change stamps, plus
            // a new stt_ctgs from NewStt_ctgs.
            crrRow.Rows[0].SetField<DateTime>("date0", DateTime.Now);
            crrRow.Rows[0].SetField<String>("time0", DateTime.Now.ToString("HH:mm:ss"));
            crrRow.Rows[0].SetField<Decimal>("user_id0", (int)SysObj.UserInfo.Rows[0]["user_id"]);
            crrRow.Rows[0].SetField<String>("user_name0", SysObj.UserInfo.Rows[0]["user_name"].ToString());
            crrRow.Rows[0].SetField<DateTime>("date", DateTime.Now);
            crrRow.Rows[0].SetField<String>("time", DateTime.Now.ToString("HH:mm:ss"));
            crrRow.Rows[0].SetField<Decimal>("user_id", (int)SysObj.UserInfo.Rows[0]["user_id"]);
            crrRow.Rows[0].SetField<String>("user_name", SysObj.UserInfo.Rows[0]["user_name"].ToString());
            crrRow.Rows[0].SetField<String>("stt_ctgs", NewStt_ctgs());
            crrRow.Rows[0]["ngay_ctgs1"] = _ngay_ctgs1;
            crrRow.Rows[0]["ngay_ctgs2"] = _ngay_ctgs2;
            crrRow.Rows[0]["ngay_lo"] = crrRow.Rows[0]["ngay_ct2"];

            // The row is inserted into ctgs before it is added to the grid table.
            AddNewRow(crrRow);
            object o = crrRow.Rows[0]["ngay_ct2"];
            if (o == null || o is DBNull) return;
            _ngay_ct1 = Convert.ToDateTime(frmloc.txtNgay_ct1.Value);
            _ngay_ct2 = Convert.ToDateTime(frmloc.txtNgay_ct2.Value);
            _listMa_ct = frmloc.txtMa_ct_gs.Text.Trim();
            _ma_vv = frmloc.txtMa_vv.Text.Trim();
            _tk = frmloc.txtTk.Text.Trim();
            _tk_du = frmloc.txtTk_du.Text.Trim();
            _loc = Convert.ToInt16(frmloc.txtLoc.Value);
            // Unlike EditEntries, this also replaces the unit used for new rows and for
            // GetSelectedEntries1's ct00 search.
            _ma_dvcs = frmloc.txtMa_dvcs.Text.Trim();
            DataRow nr = dtGlgsdmctgs.Rows.Add(crrRow.Rows[0].ItemArray);
            switch (nr["no_co"].ToString().Trim())
            {
                case "1":
                    nr["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                    break;
                case "2":
                    nr["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                    break;
                default:
                    nr["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                    break;
            }
            dtGlgsdmctgs.AcceptChanges();
            // Runs at Background priority so the grid has built a record for the new row before
            // the lookup tries to activate it; FirstOrDefault gives null if none matches.
            this.oBrowse.frmBrw.Dispatcher.BeginInvoke(new System.Action(delegate () { 
              this.oBrowse.DataGrid.ActiveRecord = 
                 this.oBrowse.DataGrid.Records.OfType<Infragistics.Windows.DataPresenter.Record>().FirstOrDefault(x => ((x as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView).Row == nr); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Writes row 0 back with one UPDATE on ctgs keyed by stt_ctgs. Columns holding DBNull,
        /// display-only columns, tag, tien and tien_nt are left out of the SET list.
        /// </summary>
        protected void Save(DataTable data)
        {
            if (data == null || data.Rows.Count == 0) return;
            String stt_ctgs = data.Rows[0]["stt_ctgs"].ToString().Trim();
            String cmd = "";
            String Fields;
            Type t;
            object obj = "";
            for (Int32 i = 0; i < data.Columns.Count; i++)
            {
                Fields = data.Columns[i].ColumnName;
                t = data.Columns[i].DataType;
                obj = data.Rows[0][i];
                // A no_co of "*" is stored as "3".
                if (Fields == "no_co" && obj.ToString().Trim() == "*") obj = "3"; //So lieu hanh toán
                if (obj is DBNull || Fields == "tag" ||
                    Fields == "tien" || Fields == "tien_nt" ||
                    Fields == "ten_tk" || Fields == "ten_tk2" || Fields == "ten_tk_du" || Fields == "ten_tk_du2" ||
                    Fields == "no_co_browse" || Fields == "ten_vv" || Fields == "ten_vv2" || Fields == "stt_tmp") continue;
                else
                {
                    if (t == typeof(DateTime))
                    {
                        // Dates are written with the zh-CN culture's short date pattern, inside
                        // quotes.
                        cmd = cmd + "," + Fields + "='" + ((DateTime)obj).ToString("d", new CultureInfo("zh-CN")) + "'";
                    }
                    else if (t == typeof(Int32) || t == typeof(Decimal) || t == typeof(Double))
                    {
                        // Numeric columns go in unquoted, and a blank value is written as 0.
                        String tmp = obj.ToString().Trim();
                        if (tmp == "") tmp = "0";
                        cmd = cmd + "," + Fields + "=" + tmp;
                    }
                    else
                        cmd = cmd + "," + Fields + "=N'" + SqlQuote(obj.ToString()) + "'";
                }
            }
            // Drops the leading comma. If every column was skipped the string is empty and
            // Substring(1) throws.
            cmd = cmd.Substring(1);
            cmd = String.Format("update {0} set {1} where stt_ctgs = '{2}'", "ctgs", cmd, SqlQuote(stt_ctgs));
            Debug.WriteLine(cmd);
            SqlCommand sPar = new SqlCommand(cmd);
            SysObj.ExcuteNonQuery(sPar);
        }
        /// <summary>
        /// Inserts each row of the table into ctgs with one INSERT per row. tien and tien_nt are
        /// always written as 0, display-only columns are skipped, and columns holding null or
        /// DBNull are left out so they get the table's defaults.
        /// </summary>
        private void AddNewRow(DataTable data)
        {
            if (data == null || data.Rows.Count == 0) return;

            String cmd = "";
            String Fields1 = "", Values = "";

            String Fields;
            Type t;
            object obj = "";

            foreach (DataRow nr in data.Rows)
            {
                Int32 i3 = data.Columns.Count;
                for (int i = 0; i < i3; i++)
                {
                    Fields = data.Columns[i].ColumnName;
                    t = data.Columns[i].DataType;
                    obj = nr[i];
                    // A blank stt_ctgs gets a new id while the first column is handled, so it is
                    // already set when the loop later reaches the stt_ctgs column, as long as that
                    // column is not first.
                    if (nr["stt_ctgs"].ToString() == "") nr["stt_ctgs"] = NewStt_ctgs();
                    if (Fields == "no_co" && obj.ToString().Trim() == "*") obj = "3"; //So lieu hanh toán
                    if (Fields == "tag" ||
                        Fields == "ten_tk" || Fields == "ten_tk2" || Fields == "ten_tk_du"
                        || Fields == "ten_vv" || Fields == "ten_vv2"
                        || Fields == "ten_tk_du2" || Fields == "no_co_browse" || Fields == "stt_tmp") //Các trường này chỉ dùng hiển thị
                    {
                        continue;
                    }
                    else if (Fields == "tien" || Fields == "tien_nt")
                    {
                        Fields1 = Fields1 + "," + Fields;
                        Values = Values + ",0";
                    }
                    else if (obj != null && obj is DBNull == false)
                    {
                        Fields1 = Fields1 + "," + Fields;
                        if (t == typeof(DateTime))
                            Values = Values + ",'" + ((DateTime)obj).ToString("d", new CultureInfo("zh-CN")) + "'";
                        else if (t == typeof(Int32) || t == typeof(Decimal) || t == typeof(Double))
                        {
                            String tmp = obj.ToString().Trim();
                            if (tmp == "") tmp = "0";
                            Values = Values + "," + tmp;
                        }
                        else Values = Values + ",N'" + SqlQuote(obj.ToString()) + "'";
                    }
                }
                // The two lists are reset after each row so the next INSERT starts empty.
                Values = Values.Substring(1);
                Fields1 = Fields1.Substring(1);
                cmd = String.Format("INSERT INTO {0}({1}) VALUES({2})", "ctgs", Fields1, Values);
                Debug.WriteLine(cmd);
                Values = "";
                Fields1 = "";
                SqlCommand sPar = new SqlCommand(cmd);
                SysObj.ExcuteNonQuery(sPar);
            }
        }

        /// <summary>
        /// Builds the next stt_ctgs: sWs_id, the two-digit year of _ngay_ctgs1, then an eight-digit
        /// counter. Example: sWs_id "A" in 2024 gives prefix "A24"; a highest stored counter of 41
        /// gives "A2400000042", and no match gives "A2400000001".
        /// </summary>
        private string NewStt_ctgs()
        {
            string newStt_ctgs = sWs_id + _ngay_ctgs1.ToString("yyyyMMdd").Substring(2, 2);
            // The prefix is compared with the first three characters of stt_ctgs, and the counter
            // is the last eight characters cast to int.
            string cmd = "SELECT CAST(MAX(RIGHT(stt_ctgs, 8)) as INT) FROM ctgs " +
                       " WHERE '" + SqlQuote(sWs_id) + _ngay_ctgs1.ToString("yyyyMMdd").Substring(2, 2) + "' = LEFT(stt_ctgs, 3)";

            System.Data.SqlClient.SqlCommand sPar = new SqlCommand(cmd);
            sPar.CommandType = System.Data.CommandType.Text;
            // The result goes into dsGlgsdmctgs, replacing the DataSet loaded by Show or Reload;
            // the grid stays bound to dtGlgsdmctgs.
            dsGlgsdmctgs = SysObj.ExcuteReader(sPar);
            if (dsGlgsdmctgs == null || dsGlgsdmctgs.Tables.Count == 0 || dsGlgsdmctgs.Tables[0].Rows.Count == 0 ||
                dsGlgsdmctgs.Tables[0].Rows[0][0] is DBNull)
                newStt_ctgs += "00000001";
            else
            {
                newStt_ctgs += String.Format("{0:00000000}",
                    (1 + (int)dsGlgsdmctgs.Tables[0].Rows[0][0]));
            }
            return newStt_ctgs;
        }
        /// <summary>
        /// Returns a one-row copy of the active record in a clone of dtGlgsdmctgs, or null when no
        /// record is active. Changes to the copy reach the grid only when copied back.
        /// </summary>
        public System.Data.DataTable CurrentRow
        {
            get
            {
                DataRecord dr = oBrowse.ActiveRecord;
                if (dr == null) return null;
                else
                {
                    DataTable dt = dtGlgsdmctgs.Clone();
                    dt.Rows.Add((dr.DataItem as DataRowView).Row.ItemArray);
                    return dt;
                }
            }
        }
        /// <summary>
        /// Commits the pending edit, then returns copies of the tagged rows in a table with
        /// dtGlgsdmctgs's columns; the table is empty, not null, when nothing is tagged.
        /// </summary>
        public System.Data.DataTable SelectedData
        {
            get
            {
                if (oBrowse.DataGrid.ActiveCell != null)
                    oBrowse.DataGrid.ActiveCell.EndEditMode();
                if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is DataRecord)
                    (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
                DataTable tmp = dtGlgsdmctgs.Clone();
                if (dtGlgsdmctgs.Select("tag=true").Length > 0)
                    tmp.Merge(dtGlgsdmctgs.Select("tag=true").CopyToDataTable());
                return tmp;
            }
        }
        /// <summary>
        /// Calls dbo.Glgsdmctgs with the comma-joined stt_ctgs list and a type code from the
        /// action, reloads the grid and shows the done message. A null list does nothing.
        /// </summary>
        private void Execute(Action mode, string selectedEntry)
        {
            if (selectedEntry == null) return;
            SqlCommand sPar = new SqlCommand("dbo.Glgsdmctgs");
            sPar.CommandType = System.Data.CommandType.StoredProcedure;
            sPar.Parameters.Add("@Entries", System.Data.SqlDbType.VarChar).Value = selectedEntry;
            switch (mode)
            {
                case Action.Create:
                    sPar.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "CREATE";
                    SysObj.ExcuteNonQuery(sPar);
                    break;
                case Action.Delete:
                    Debug.WriteLine("Action.Delete");
                    // Answering No returns before Reload and the done message.
                    if (ExMessageBox.Show(1055, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    sPar.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(sPar);
                    //Delete ctgs Table
                    String cmd = String.Format("DELETE FROM {0} where dbo.InList(stt_ctgs, '{1}', ',') = 1", "ctgs", SqlQuote(selectedEntry));
                    SqlCommand sPar2 = new SqlCommand(cmd);
                    SysObj.ExcuteNonQuery(sPar2);
                    break;
                case Action.DeleteLot:
                    Debug.WriteLine("Action.DeleteEntries");
                    sPar.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(sPar);
                    break;
            }
            Reload();
            ExMessageBox.Show(1060, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Opens the second browse on the ct00 lines that the procedure returns for one entry with
        /// type GET. It stores the entry, so_lo and ngay_lo for TaoCTGS and XoaCTGS, and calls type
        /// RESUM once the browse closes.
        /// </summary>
        private void Create(string entry, DateTime ngay_lo, string so_lo)
        {
            _stt_ctgs = entry;
            _so_lo = so_lo;
            _ngay_lo = ngay_lo;
            SqlCommand sPar = new SqlCommand("dbo.Glgsdmctgs");
            sPar.CommandType = System.Data.CommandType.StoredProcedure;
            sPar.Parameters.Add("@Entries", System.Data.SqlDbType.VarChar).Value = entry;
            sPar.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "GET";
            dsF3 = SysObj.ExcuteReader(sPar);
            // With no lines the method returns after the message, and RESUM is not called.
            if (dsF3 == null || dsF3.Tables.Count == 0 || dsF3.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1065, SysObj, "Không có bản ghi nào thoả điều kiện lọc!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Uses the second part of the field list read from Vbrowse1 or Ebrowse1 in Show.
            string cFields = sFieldArrays[1];
            oBrw = new FormBrowse1(SysObj, dsF3.Tables[0].DefaultView, cFields);
            oBrw.frmBrw.PreviewKeyDown += brw_PreviewKeyDown;
            oBrw.DataGrid.FieldLayoutInitialized += brw_DataGrid_FieldLayoutInitialized;
            oBrw.F4 += oBrw_F4;
            oBrw.F8 += oBrw_F8;
            SysFunc.LoadIcon(oBrw.frmBrw);
            oBrw.frmBrw.DisplayLanguage = M_LAN;
            // Unlike the main browse, Escape closes this window by itself; brw_PreviewKeyDown also
            // closes it and marks the key handled.
            oBrw.frmBrw.EscToClose = true;
            oBrw.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrw.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            var oToolBar = oBrw.frmBrw.ToolBar.FindName("tbList");
            if (oToolBar != null)
            {
                System.Windows.Controls.ToolBar ctoolBar = oToolBar as System.Windows.Controls.ToolBar;
                var btnNew = ctoolBar.FindName("btnNew");
                if (btnNew != null)
                {
                    ((ToolBarButton)btnNew).Text = "Đăng ký";
                }
                var btnDelete = ctoolBar.FindName("btnDelete");
                if (btnDelete != null)
                {
                    ((ToolBarButton)btnDelete).Text = "Xóa CTGS";
                }
            }
            oBrw.frmBrw.ToolBar.Cm_Moi += oBrw_ToolBar_Cm_Moi;
            oBrw.frmBrw.ToolBar.Cm_Xoa += oBrw_ToolBar_Cm_Xoa;
            oBrw.frmBrw.LanguageID = "GlgsdmctgsCreate";
            // Modal: TaoCTGS and XoaCTGS run while the window is open, and RESUM below runs once
            // for the entry after it closes.
            oBrw.ShowDialog();
            sPar = new SqlCommand("dbo.Glgsdmctgs");
            sPar.CommandType = System.Data.CommandType.StoredProcedure;
            sPar.Parameters.Add("@Entries", System.Data.SqlDbType.VarChar).Value = entry;
            sPar.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "RESUM";
            SysObj.ExcuteNonQuery(sPar);
            // Cleared so the line helpers below do not act on the closed browse.
            oBrw = null;
        }

        private void oBrw_ToolBar_Cm_Moi()
        {
            TaoCTGS();
        }

        private void oBrw_ToolBar_Cm_Xoa()
        {
            XoaCTGS();
        }

        /// <summary>
        /// F8 in the second browse unlinks the tagged lines, the same as its toolbar Delete.
        /// </summary>
        void oBrw_F8(object sender, EventArgs e)
        {
            XoaCTGS();
        }
        private void XoaCTGS()
        {
            // Gets the ids of the tagged lines together with their counterpart lines; null means
            // nothing was tagged.
            string entries = GetSelectedEntries1();
            if (entries == null) return;
            if (ExMessageBox.Show(1070, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.No) == MessageBoxResult.No) return;
            // Clears the link only on the tagged ct00 lines and their counterparts that carry
            // _stt_ctgs. Each id gets its own parameter, so "5,9" gives id IN (@id0,@id1).
            string[] ids = entries.Split(',');
            string cmd = "UPDATE ct00 SET ngay_lo = NULL, so_lo = '', stt_ctgs = ''";
            cmd += " WHERE stt_ctgs = '" + SqlQuote(_stt_ctgs) + "'";
            cmd += string.Format(" AND id IN ({0})", string.Join(",", ids.Select((id, n) => "@id" + n).ToArray()));
            Debug.WriteLine(cmd);
            SqlCommand sPar = new SqlCommand(cmd);
            sPar.CommandType = System.Data.CommandType.Text;
            for (int i = 0; i < ids.Length; i++)
                sPar.Parameters.Add("@id" + i, SqlDbType.VarChar).Value = ids[i];
            SysObj.ExcuteNonQuery(sPar);
            // Updates the grid to match the database instead of reloading it.
            EmptyLot();
            ExMessageBox.Show(1075, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Clears ngay_lo and so_lo on the tagged records of the second browse. The (bool) cast
        /// expects every tag to hold a value.
        /// </summary>
        private void EmptyLot()
        {
            var records = oBrw.DataGrid.Records;
            foreach (Record rec in records)
            {
                DataRecord dr = rec as DataRecord;
                bool tag = (bool)dr.Cells["tag"].Value;
                if (tag)
                {
                    dr.Cells["ngay_lo"].Value = DBNull.Value;
                    dr.Cells["so_lo"].Value = "";
                }
            }
        }

        /// <summary>
        /// Puts the current _ngay_lo and _so_lo on the tagged records, matching what TaoCTGS wrote
        /// to ct00.
        /// </summary>
        private void SetLot()
        {
            var records = oBrw.DataGrid.Records;
            foreach (Record rec in records)
            {
                DataRecord dr = rec as DataRecord;
                bool tag = (bool)dr.Cells["tag"].Value;
                if (tag)
                {
                    dr.Cells["ngay_lo"].Value = _ngay_lo;
                    dr.Cells["so_lo"].Value = _so_lo;
                }
            }
        }

        /// <summary>
        /// Sends type RESUM for the entry that Create last opened, the same call Create makes when
        /// its browse closes.
        /// </summary>
        private void ResumFunction()
        {
            SqlCommand sPar = new SqlCommand("dbo.Glgsdmctgs");
            sPar.CommandType = System.Data.CommandType.StoredProcedure;
            sPar.Parameters.Add("@Entries", System.Data.SqlDbType.VarChar).Value = _stt_ctgs;
            sPar.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "RESUM";
            SysObj.ExcuteNonQuery(sPar);
        }

        /// <summary>
        /// F4 in the second browse links the tagged lines, the same as its toolbar New.
        /// </summary>
        void oBrw_F4(object sender, EventArgs e)
        {
            TaoCTGS();
        }

        /// <summary>
        /// Links the tagged ct00 lines and their counterparts to the current entry, then updates
        /// the grid with SetLot.
        /// </summary>
        private void TaoCTGS()
        {
            string entries = GetSelectedEntries1();
            if (entries == null) return;


            // The comma list becomes a quoted IN list: "5,9" gives id IN ('5','9'); ngay_lo is
            // written as a yyyyMMdd literal.
            string cmd = String.Format("UPDATE ct00 SET ngay_lo = '{0}', so_lo = '{1}', stt_ctgs = '{2}' WHERE id IN ('{3}')", _ngay_lo.ToString("yyyyMMdd"), SqlQuote(_so_lo), SqlQuote(_stt_ctgs), SqlQuote(entries).Replace(",", "','"));
            // Second statement in the same batch: it copies the link from every line already
            // carrying _stt_ctgs to the line with the same stt_rec and stt_rec0 whose tk and tk_du
            // are swapped and whose ps_no and ps_co are swapped.
            cmd += "\nUPDATE a SET stt_ctgs = b.stt_ctgs, ngay_lo = b.ngay_lo, so_lo = b.so_lo FROM ct00 a JOIN (SELECT * FROM ct00 WHERE stt_ctgs = '" + SqlQuote(_stt_ctgs) + "') b ON a.stt_rec = b.stt_rec AND a.tk = b.tk_du AND a.tk_du = b.tk AND a.ps_no = b.ps_co AND a.ps_co = b.ps_no AND a.stt_rec0 = b.stt_rec0";
            Debug.WriteLine(String.Format("\n=========================\n{0}\n======================", cmd));
            SqlCommand sPar = new SqlCommand(cmd);
            sPar.CommandType = System.Data.CommandType.Text;
            SysObj.ExcuteNonQuery(sPar);
            SetLot();
            ExMessageBox.Show(1080, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Makes the tag column of the second browse an editable checkbox and moves focus to the
        /// grid.
        /// </summary>
        void brw_DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.Field fld;
            fld = oBrw.DataGrid.FieldLayouts[0].Fields["tag"];
            fld.Settings.EditAsType = typeof(bool);
            fld.Settings.EditorType = typeof(Infragistics.Windows.Editors.XamCheckEditor);
            fld.Settings.AllowEdit = true;
            oBrw.DataGrid.Focus();
        }

        /// <summary>
        /// Second browse keys: Space toggles the tag, Escape closes, Ctrl+A tags all and Ctrl+U
        /// untags all; Ctrl+F4 and Ctrl+F8 do nothing here.
        /// </summary>
        void brw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
                switch (e.Key)
                {
                    case Key.Space:
                        SelectEntry1();
                        break;
                    case Key.Escape:
                        (sender as LorlaNor.SM.SMFormBrowse1.FrmBrowse1).Close();
                        e.Handled = true;
                        break;
                }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll1(true);
                        break;
                    case Key.U:
                        SelectAll1(false);
                        break;
                    case Key.F4:
                        break;
                    case Key.F8:
                        break;
                }
            }
        }
        /// <summary>
        /// Same toggle as SelectEntry, on the second browse; a null or DBNull tag becomes false.
        /// </summary>
        private void SelectEntry1()
        {
            DataRecord rec = oBrw.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;
            Infragistics.Windows.DataPresenter.Cell cellTag = rec.Cells["tag"];
            if (cellTag.Value == null || cellTag.Value is DBNull)
                cellTag.Value = false;
            else cellTag.Value = !(bool)cellTag.Value;
        }

        /// <summary>
        /// Same as SelectAll, on the second browse.
        /// </summary>
        private void SelectAll1(bool tag)
        {
            for (int i = 0; i < oBrw.DataGrid.Records.Count; i++)
            {
                DataRecord rec = oBrw.DataGrid.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();
            }
        }
        private string GetSelectedEntries1()
        {
            if (oBrw.DataGrid.ActiveCell != null)
                oBrw.DataGrid.ActiveCell.EndEditMode();
            if (oBrw.DataGrid.ActiveRecord != null)
                (oBrw.DataGrid.ActiveRecord as DataRecord).Update();
            DataRow[] drs = dsF3.Tables[0].Select("tag=true");
            if (!drs.Any())
            {
                ExMessageBox.Show(1085, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            String entries = "";
            String explode = "";
            String cmd = "SELECT id, stt_rec, stt_rec0, tk, tk_du, ma_vv, ma_kh, ma_phi, nh_dk";
            // The search uses the filter saved by the last edit or add dialog. Note that _tk is
            // applied to the tk_du column and _tk_du to tk.
            cmd += " FROM ct00 WHERE ngay_ct >= '" + _ngay_ct1.ToString("yyyyMMdd") + "'";
            cmd += " AND ngay_ct <= '" + _ngay_ct2.ToString("yyyyMMdd") + "' ";
            // A comma list of ma_ct values becomes a quoted IN list.
            if (_listMa_ct != "") cmd += " AND ma_ct IN('" + SqlQuote(_listMa_ct).Replace(",", "','") + "')";
            if (_tk != "") cmd += " AND tk_du like '" + SqlQuote(_tk) + "%'";
            // Each comma-separated value becomes a prefix match: "331,131" gives (tk like '331%'
            // OR tk like '131%').
            if (_tk_du != "") cmd += " AND (tk like '" + SqlQuote(_tk_du).Replace(",", "%\' OR tk like \'") + "%')";
            if (_ma_vv != "") cmd += " AND ma_vv = '" + SqlQuote(_ma_vv) + "'";
            if (_ma_dvcs != "") cmd += " AND ma_dvcs LIKE '" + SqlQuote(_ma_dvcs) + "%'";
            if (_loc == 1)
            { }
            else if (_loc == 2)
                cmd += " AND (stt_ctgs = '' OR stt_ctgs IS NULL)";
            else cmd += " AND stt_ctgs != ''";
            Debug.WriteLine(cmd, "GetSelectedEntries1 command");
            SqlCommand sPar = new SqlCommand(cmd);
            sPar.CommandType = System.Data.CommandType.Text;
            // Expects the query to return at least one table; Tables[0] is read with no check.
            DataTable dtCt00 = SysObj.ExcuteReader(sPar).Tables[0];
            for (Int32 i = 0; i < drs.Length; i++)
            {
                explode = "";
                entries += "," + drs[i]["id"].ToString();
                if (dtCt00.Rows.Count > 0)
                {
                    // The tagged line's tk is matched against ct00's tk_du and its tk_du against
                    // tk, which selects the mirror line; nh_dk must match exactly, untrimmed.
                    explode = String.Format("stt_rec = '{0}' AND stt_rec0 = '{1}' AND tk = '{2}' AND tk_du = '{3}' AND nh_dk = '{4}'", drs[i]["stt_rec"].ToString().Trim(), drs[i]["stt_rec0"].ToString().Trim(), drs[i]["tk_du"].ToString().Trim(), drs[i]["tk"].ToString().Trim(), drs[i]["nh_dk"].ToString());
                    DataRow[] arrStt = dtCt00.Select(explode);
                    if (arrStt.Length > 0)
                    {
                        for (int i3 = 0; i3 < arrStt.Length; i3++)
                            entries += "," + arrStt[i3]["id"].ToString();
                    }
                }
            }
            return entries.Substring(1);
        }
        /// <summary>
        /// Like GetSelectedEntries1 but returns only the tagged ids, without counterparts.
        /// </summary>
        private string GetSelectedEntries1_SUM()
        {
            if (oBrw.DataGrid.ActiveCell != null)
                oBrw.DataGrid.ActiveCell.EndEditMode();
            if (oBrw.DataGrid.ActiveRecord != null)
                (oBrw.DataGrid.ActiveRecord as DataRecord).Update();
            DataRow[] drs = dsF3.Tables[0].Select("tag = true");
            if (!drs.Any())
            {
                ExMessageBox.Show(1090, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            String entries = "";
            for (Int32 i = 0; i < drs.Length; i++)
            {
                entries += "," + drs[i]["id"].ToString();
            }
            return entries.Substring(1);
        }

        /// <summary>
        /// Builds so_lo as stt, "/", the two-digit month, then the two-digit year: stt " 12 " with
        /// 5 March 2024 gives "12/0324".
        /// </summary>
        public static string GetSo_lo(string stt, DateTime ngay)
        {
            String new_so_lo = String.Format("{0}/{1}{2}", stt.Trim(), ngay.Month.ToString().PadLeft(2, '0'), ngay.Year.ToString().Substring(2));
            return new_so_lo.Trim();
        }

        /// <summary>
        /// True when any ct00 line carries this stt_ctgs; a null scalar counts as false.
        /// </summary>
        public bool IsRegistried(string stt_ctgs)
        {
            string cmd = @"IF EXISTS(SELECT stt_ctgs FROM ct00 WHERE stt_ctgs = '{0}')
	                            SELECT 1
                            ELSE
	                            SELECT 0";
            cmd = String.Format(cmd, SqlQuote(stt_ctgs));

            object o = SysObj.ExcuteScalar(new SqlCommand(cmd));
            if (o == null) return false;
            return o.ToString() == "1";
        }
    }
}
