/*
 * Lets a user browse rows of table ctgs for a date range and unit-code prefix picked in a filter
 * dialog, tag rows, and then register, view, edit, copy or delete them. Show runs the filter and
 * loads the rows through stored procedure Glgsctctgs. It then builds the main grid oBrowse and
 * wires keys and toolbar commands to handlers. Most handlers join the tagged rows' stt_ctgs values
 * into a comma list and pass it to a stored procedure or SQL. They then patch the bound rows in
 * place rather than reloading. EditEntries and Create open a second grid, oBrw over dsF3, of ct00
 * lines for one entry, first storing that entry's values in shared fields that CreateCTGS,
 * DeleteCTGS and GetSelectedEntries1 read while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using JalroTra;
using LorlaNor.SM.FormBrowse1;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.SMFormBrowse1;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;

namespace Glgsctctgs
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// One-row table bound to the filter dialog; Show seeds row 0 with the stored range and
        /// reads the edited values back from the same row after the dialog closes.
        /// </summary>
        private DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// First-period date, loaded in Show from system variable M_NGAY_KY1.
        /// </summary>
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Holds the last query result; NewStt_ctgs also overwrites it with its scalar query, so
        /// its contents are only meaningful right after a load.
        /// </summary>
        private DataSet dsGlgsctctgs;
        /// <summary>
        /// Lines shown in the detail grid oBrw; GetSelectedEntries1, GetSelectedEntries1_SUM and
        /// DeleteCTGS read table 0, so it must be the table that oBrw displays.
        /// </summary>
        private DataSet dsF3;
        private DataRow drCommandInfo;
        /// <summary>
        /// oBrowse is the main browse for the whole session; oBrw is the detail window opened by
        /// EditEntries or Create and set back to null once it closes.
        /// </summary>
        private FormBrowse1 oBrowse, oBrw;
        /// <summary>
        /// dtGlgsctctgs is bound to the main grid through its DefaultView and is replaced by
        /// btnRefresh_Click and Reload, so references to old rows go stale after either.
        /// </summary>
        private DataTable dtInfo, dtGlgsctctgs;
        public static DataTable TableFields;
        /// <summary>
        /// Pipe-separated layout specs from the command info: part 0 feeds the main grid, 1 the
        /// edit grid, 2 the view grid and 3 the detail grid, so the spec needs at least four parts.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Date range chosen in the filter; it bounds the loads and sets the defaults and the year
        /// digits used by AddNewEntries and NewStt_ctgs.
        /// </summary>
        public static DateTime _ngay_ctgs1, _ngay_ctgs2;
        private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        private string sWs_id;
        /// <summary>
        /// Entry currently open in the detail window; CreateCTGS stamps _stt_ctgs, _ngay_lo and
        /// _so_lo onto the ct00 lines it links.
        /// </summary>
        private string _stt_ctgs, _so_lo;
        private DateTime _ngay_lo;
        private string cmdCtgs;
        /// <summary>
        /// Criteria of the open entry, taken from its row in EditEntries or from the form in
        /// AddNewEntries; GetSelectedEntries1 filters ct00 by _ngay_ct1, _ngay_ct2 and _ma_dvcs.
        /// </summary>
        private DateTime _ngay_ct1, _ngay_ct2;
        private string _listMa_ct = "", _ma_vv = "", _ma_bpht = "", _tk = "", _tk_du = "";
        private int _loc = 1;
        /// <summary>
        /// Starts as "VND" and is replaced by option M_MA_NT0 when Show runs.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public static DataTable dtRegInfo;
        public static DateTime M_NGAY_DONG_SO;
        /// <summary>
        /// True while the dien_giai cell is active, so frmBrw_PreviewKeyDown lets Space reach the
        /// text instead of toggling the tag.
        /// </summary>
        public bool isDienGialCellActive = false;
        /// <summary>
        /// Stored-procedure command built in Show; btnRefresh_Click reruns it with the same
        /// parameter values.
        /// </summary>
        public static SqlCommand mainCmd = null;

        /// <summary>
        /// Layout spec for the main grid (part 0 of sFieldArrays), reused when btnRefresh_Click
        /// rebuilds the field layout.
        /// </summary>
        private string fields;

        /// <summary>
        /// Entry point: sets the namespace and opens the screen for the menu id.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glgsctctgs";
            Show(Menu_Id);
        }


        /// <summary>
        /// Independent of the Ma_dvcs property below: _ma_dvcs is filled from SysObj.M_ma_dvcs,
        /// then from an edited row or form, while Ma_dvcs keeps the unit text typed into the
        /// filter.
        /// </summary>
        private static string _ma_dvcs = "";
        public static string Ma_dvcs { get; set; }

        /// <summary>
        /// Width of ctgs.so_lo from dbo.fsize; keeps 12 until Show replaces it.
        /// </summary>
        public static int lo_size = 12;
        /// <summary>
        /// Reads options, runs the filter dialog and loads the rows. It then builds and shows the
        /// main browse modally, so the call returns only after the browse closes. It exits early
        /// when command info is missing, the filter is cancelled or the load returns nothing.
        /// </summary>
        void Show(string id)
        {
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            sWs_id = SysObj.GetOption("M_WS_ID").ToString().Trim();
            string m_ten_gd = ((object)SysObj.GetOption("M_TEN_GD")).ToString();
            string m_ten_ktt = ((object)SysObj.GetOption("M_TEN_KTT")).ToString();
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            // Without command info there are no titles or layouts to use, so the screen quietly
            // does not open.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            TableFields = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, "ctgs");
            // A failing option read is only logged; the fields it would have set remain null and
            // loading continues.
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
            catch (Exception ex) { Debug.WriteLine(ex.Message); }

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            lo_size = FSize("ctgs", "so_lo");
            _ngay_ctgs1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            _ngay_ctgs2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
            // Columns are typed DateTime so the dialog edits dates and Convert.ToDateTime reads
            // them back without parsing text.
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Rows.Add(new object[] { _ngay_ctgs1, _ngay_ctgs2 });

            GlgsctctgsLoc filter = new GlgsctctgsLoc();
            filter.DataContext = dtFilter;
            filter.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            // Languages other than "V" use Title2; the same switch between Title/Title2 and
            // Vbrowse1/Ebrowse1 is repeated throughout.
            if (M_LAN != "V") filter.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            // Outside the host process named ZalnoVel this module is the whole application, so
            // cancelling shuts it down. Inside the host only this module returns.
            if (!filter.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }

            _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
            _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
            Ma_dvcs = filter.txtMa_dvcs.Text;
            // Writing the range back to the system variables makes it the default the next time
            // the filter opens.
            SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
            SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);

            // Used only by Reload. The tag column is a BIT 0, so every row arrives untagged. so_lo
            // is padded by dbo.padl to the width dbo.fsize reports, and no_co_browse is an empty
            // column filled in code below. The join to dmtk twice supplies account names for tk
            // and tk_du.
            cmdCtgs = @"SELECT CAST(0 AS BIT) tag, ct.stt as stt, ct.ngay_lo, dbo.padl(rtrim(ct.so_lo), dbo.fsize('ctgs', 'so_lo'), ' ') as so_lo, ct.dien_giai, 
ct.ngay_ctgs1, ct.ngay_ctgs2, ct.ma_ct_gs, 
ct.tk, ct.no_co, '' as no_co_browse, ct.tk_du, 
ct.ma_bpht, ct.ma_vv, ct.ma_dvcs, 
ct.tien, ct.tien_nt, 
ct.ngay_ct1, ct.ngay_ct2, 
ct.stt_ctgs, ct.loai, ct.uu_tien, 
ct.so_tu_dong, ct.loc, ct.date, ct.time, ct.user_id, ct.user_name, 
ct.date0, ct.time0, ct.user_id0, ct.user_name0, 
t.ten_tk, t.ten_tk2, t1.ten_tk AS ten_tk_du, t1.ten_tk2 AS ten_tk_du2, v.ten_vv, v.ten_vv2
FROM ctgs AS ct
LEFT JOIN dmtk AS t ON ct.tk = t.tk 
LEFT JOIN dmtk AS t1 ON ct.tk_du = t1.tk 
LEFT JOIN dmvv AS v ON ct.ma_vv = v.ma_vv
WHERE ct.ngay_lo BETWEEN '" + _ngay_ctgs1.ToString("yyyyMMdd") + "' AND '" + _ngay_ctgs2.ToString("yyyyMMdd") + @"' 
AND ct.ma_dvcs LIKE @Ma_dvcs
ORDER BY ct.uu_tien, ct.ngay_lo, ct.so_lo";

            mainCmd = new SqlCommand("Glgsctctgs");
            mainCmd.CommandType = CommandType.StoredProcedure;
            mainCmd.Parameters.Add("@Ngay_ctgs1", SqlDbType.SmallDateTime).Value = _ngay_ctgs1;
            mainCmd.Parameters.Add("@Ngay_ctgs2", SqlDbType.SmallDateTime).Value = _ngay_ctgs2;
            // The trailing % turns the unit code into a LIKE prefix: "A" matches every unit
            // starting with A, and an empty box gives "%", which matches every unit.
            mainCmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = filter.txtMa_dvcs.Text.Trim() + "%";
            string sqlString = SysObj.SqlString(mainCmd);

            dsGlgsctctgs = SysObj.ExcuteReader(mainCmd);

            // A failed load ends the screen the same way a cancelled filter does.
            if (dsGlgsctctgs == null || dsGlgsctctgs.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            dtGlgsctctgs = dsGlgsctctgs.Tables[0];

            // Maps no_co to a display label: "1" gives the debit label, "2" the credit label, and
            // anything else, blank included, the combined label. btnRefresh_Click and Reload
            // repeat this switch, so the three must be kept alike.
            foreach (DataRowView rv in dtGlgsctctgs.DefaultView)
            {
                switch (rv["no_co"].ToString().Trim())
                {
                    case "1":
                        rv["no_co_browse"] = (M_LAN == "V" ? "Nợ" : "Debit");
                        break;
                    case "2":
                        rv["no_co_browse"] = (M_LAN == "V" ? "Có" : "Credit");
                        break;
                    default:
                        rv["no_co_browse"] = (M_LAN == "V" ? "Nợ và có" : "Debit and credit");
                        break;
                }

            }
            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            if (M_LAN != "V") sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            // Only part 0 is used here; later parts are read by the view, edit and detail windows.
            fields = sFieldArrays[0];
            dtGlgsctctgs.DefaultView.Sort = "uu_tien,so_lo,ngay_lo";
            oBrowse = new FormBrowse1(SysObj, dtGlgsctctgs.DefaultView, fields);
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);
            oBrowse.DataGrid.CellActivating += new EventHandler<CellActivatingEventArgs>(DataGrid_CellActivating);
            // With OnRecordChange a cell edit reaches the DataRow only when the record changes, so
            // the handlers commit pending edits before reading the tag column.
            oBrowse.DataGrid.UpdateMode = UpdateMode.OnRecordChange;
            // The F2, F3, F4 and F8 events get an empty handler; those keys are acted on in
            // frmBrw_PreviewKeyDown instead.
            oBrowse.F2 += EmptyEntries;
            oBrowse.F3 += EmptyEntries;
            oBrowse.F4 += EmptyEntries;
            oBrowse.F8 += EmptyEntries;
            oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
            oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
            oBrowse.frmBrw.ToolBar.Cm_Xem += ToolBar_Cm_Xem;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
            oBrowse.DataGrid.UpdateMode = UpdateMode.OnRecordChange;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            // Rearranges the toolbar by position: item 0 is relabelled, item 1 is moved to index
            // 3, item 5 to index 8, and the new refresh button is inserted at 0, shifting all the
            // others by one. Indices are counted after each removal, and Insert(8) needs at least
            // eight remaining items.
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbList");
            if (obj != null)
            {
                ToolBar tbList = obj as ToolBar;
                ((ToolBarButton)tbList.Items[0]).Text = "Đăng ký";
                ((ToolBarButton)tbList.Items[0]).Text2 = "Registry";
                ((ToolBarButton)tbList.Items[2]).ToolTip = "F5";

                var item = tbList.Items[1];
                tbList.Items.Remove(item);
                tbList.Items.Insert(3, item);

                item = tbList.Items[5];
                tbList.Items.Remove(item);
                tbList.Items.Insert(8, item);

                ToolBarButton btnRefresh = new ToolBarButton();
                btnRefresh.Name = "btnCtrlR";
                btnRefresh.Text = "Làm mới";
                btnRefresh.ToolTip = "Ctrl+F5";
                btnRefresh.ImagePath = @"Images\Refresh.png";
                btnRefresh.BorderBrush = System.Windows.Media.Brushes.Transparent;
                btnRefresh.Click += new RoutedEventHandler(btnRefresh_Click);
                tbList.Items.Insert(0, btnRefresh);
            }

            oBrowse.frmBrw.LanguageID = "GlgsctctgsBrowse";
            // Blocks until the user closes the browse.
            oBrowse.ShowDialog();
        }
        /// <summary>
        /// Reruns mainCmd with the parameters fixed in Show, so later changes to Ma_dvcs are not
        /// picked up. It swaps in a new table, which drops all tags, then rebuilds the field layout
        /// and summaries for it. Reload, by contrast, uses cmdCtgs and keeps the active row
        /// position.
        /// </summary>
        void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            dsGlgsctctgs = SysObj.ExcuteReader(mainCmd);
            if (dsGlgsctctgs == null || dsGlgsctctgs.Tables.Count == 0) return;
            dtGlgsctctgs = dsGlgsctctgs.Tables[0];
            foreach (DataRowView rv in dtGlgsctctgs.DefaultView)
            {
                switch (rv["no_co"].ToString().Trim())
                {
                    case "1":
                        rv["no_co_browse"] = (M_LAN == "V" ? "Nợ" : "Debit");
                        break;
                    case "2":
                        rv["no_co_browse"] = (M_LAN == "V" ? "Có" : "Credit");
                        break;
                    default:
                        rv["no_co_browse"] = (M_LAN == "V" ? "Nợ và có" : "Debit and credit");
                        break;
                }

            }
            // The old layout is cleared and a new one built from fields, because the new table
            // replaces the grid's data source.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fields, dtGlgsctctgs);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fields);
            oBrowse.frmBrw.oBrowse.DataSource = dtGlgsctctgs.DefaultView;
            // Summaries are cleared and recomputed so totals reflect the newly loaded rows.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// F2 view: commits pending edits, moves the active cell from tag to uu_tien, gathers the
        /// tagged rows and shows what dbo.Glgsctctgs_xem returns for their stt_ctgs list in a
        /// read-only browse laid out by part 2 of sFieldArrays.
        /// </summary>
        void ToolBar_Cm_Xem()
        {
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataRecord activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.Field.Name == "tag")
                oBrowse.DataGrid.ActiveCell = activeRecord.Cells["uu_tien"];

            // Tags are compared as text: a true bool prints as "True", while false or DBNull do
            // not match, so untouched rows count as untagged.
            DataRowView[] rows = (oBrowse.DataGrid.DataSource as DataView).Cast<DataRowView>().Where(x => x["tag"].ToString().Trim() == "True").ToArray();
            if (rows == null || rows.Length == 0)
            {
                ExMessageBox.Show(1085, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Tagged rows with stt_ctgs "X1" and "X2" give "X1,X2", the list format every stored
            // procedure here receives.
            string entries = String.Join(",", rows.Select(x => x["stt_ctgs"].ToString().Trim()).ToArray());
            SqlCommand cmd = new SqlCommand("dbo.Glgsctctgs_xem");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entries;
            DataSet ds = SysObj.ExcuteReader(cmd);

            string xfields = sFieldArrays[2];
            FormBrowse brw = new FormBrowse(SysObj, ds.Tables[0].DefaultView, xfields);
            // F5 in the view window opens the source-document detail for its active row through
            // b_F5.
            brw.F5 += b_F5;
            brw.frmBrw.LanguageID = "GlgsctctgsXem";
            if (M_LAN == "V") brw.frmBrw.Title = "Xem dang ky chung tu ghi so";
            if (M_LAN != "V") brw.frmBrw.Title = "View registry journal voucher";
            brw.ShowDialog();
        }
        /// <summary>
        /// Opens the lines of Glgsctctgs_xem_ct for the active entry of the view window, laid out
        /// by part 3 of sFieldArrays; nothing happens without an active record or with a blank
        /// stt_ctgs.
        /// </summary>
        private void b_F5(object sender, EventArgs e)
        {
            FormBrowse f = sender as FormBrowse;
            if (f.ActiveRecord == null)
                return;
            DataRecord activeRecord = f.ActiveRecord as DataRecord;
            DataRowView dv = activeRecord.DataItem as DataRowView;
            string stt_ctgs = dv["stt_ctgs"].ToString().Trim();
            string so_lo = dv["so_lo"].ToString().Trim();
            if (stt_ctgs.Length == 0)
                return;

            SqlCommand cmd = new SqlCommand("Glgsctctgs_xem_ct");
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value=stt_ctgs;
            cmd.CommandType = CommandType.StoredProcedure;
            DataSet ds = SysObj.ExcuteReader(cmd);

            string xfields = sFieldArrays[3];

            FormBrowse brw = new FormBrowse(SysObj, ds.Tables[0].DefaultView, xfields);
            brw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết chứng từ gốc của CTGS so " + so_lo);
            if (M_LAN != "V") brw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of " + so_lo);
            brw.frmBrw.LanguageID = "GlgsctctgsXemDetail";
            brw.ShowDialog();
        }



        /// <summary>
        /// GetSelectedEntries returns null when nothing is tagged or a period is locked, and
        /// Execute then does nothing.
        /// </summary>
        private void btnThemCTGS_Click(object sender, RoutedEventArgs e)
        {
            Execute(Action.Create, GetSelectedEntries(Action.Create));
        }
        /// <summary>
        /// Runs the lock-checked lot deletion through DeleteLot.
        /// </summary>
        private void btnXoaCTGS_Click(object sender, RoutedEventArgs e)
        {
            DeleteLot();
        }
        /// <summary>
        /// Selects the branch taken by Execute and the message shown by GetSelectedEntries; None
        /// makes GetSelectedEntries skip the locked-period check.
        /// </summary>
        internal enum Action : int
        {
            None = 0
            , Create = 4
            , Delete = 8
            , DeleteLot = 16
        }
        /// <summary>
        /// No-op handler for the browse's F-key events.
        /// </summary>
        private void EmptyEntries(object sender, EventArgs e)
        { }
        /// <summary>
        /// Starts AddNewEntries in Copy mode, which prefills the form from the active row.
        /// </summary>
        private void ToolBar_Cm_Copy()
        {
            AddNewEntries(SmDefine.ActionTask.Copy);
        }
        /// <summary>
        /// The toolbar delete runs the same path as F8.
        /// </summary>
        private void ToolBar_Cm_Xoa()
        {
            Debug.WriteLine("ToolBar_Cm_Xoa");
            DeleteEntries();
        }
        /// <summary>
        /// The toolbar edit runs the same path as F3.
        /// </summary>
        private void ToolBar_Cm_Sua()
        {
            EditEntries(SmDefine.ActionTask.Edit);
        }
        /// <summary>
        /// F4 register. With one tagged row it makes that row active and opens EditEntries. With
        /// several, it stops if any is already linked in ct00 or any ngay_lo falls in a locked
        /// period, all before touching the database. Otherwise it runs Glgsctctgs_Reg and
        /// Glgsctctgs_Update, and copies the returned totals into the rows.
        /// </summary>
        private void ToolBar_Cm_Moi()
        {
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataRecord activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.Field.Name == "tag")
            {
                oBrowse.DataGrid.ActiveCell = activeRecord.Cells["uu_tien"];
            }
            DataRowView[] rows = (oBrowse.DataGrid.DataSource as DataView).Cast<DataRowView>().Where(x => x["tag"].ToString().Trim() == "True").ToArray();
            if (rows == null || rows.Length == 0)
            {
                ExMessageBox.Show(1085, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (rows.Length == 1)
            {
                // The record is found by comparing its DataItem with the tagged DataRowView by
                // reference; EditEntries then reads its own tagged rows again.
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records.FirstOrDefault(x => (x as DataRecord).DataItem == rows[0]);
                EditEntries(SmDefine.ActionTask.Edit);
                return;
            }

            string entries = String.Join(",", rows.Select(x => x["stt_ctgs"].ToString().Trim()).ToArray());
            if (IsRegistried(entries))
            {
                ExMessageBox.Show(1125, SysObj, "Phải xóa các chứng từ đã đăng ký trước khi đăng ký!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            foreach (DataRowView rv in rows)
            {
                // Every row is checked before anything is written, so one locked date stops the
                // whole batch.
                if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(rv["ngay_lo"])))
                {
                    ExMessageBox.Show(2001, SysObj, "Đã khóa sổ, không sửa CTGS được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            SqlCommand cmd = new SqlCommand("dbo.Glgsctctgs_Reg");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entries;
            SysObj.ExcuteNonQuery(cmd);
            cmd = new SqlCommand("Glgsctctgs_Update");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entries;
            DataSet ds = SysObj.ExcuteReader(cmd);

            // Sorting by stt_ctgs lets FindRows search on that key; an entry the procedure did not
            // return gets zero amounts and zero count.
            DataView dv = ds.Tables[0].DefaultView;
            dv.Sort = "stt_ctgs";
            foreach (DataRowView r in rows)
            {
                UpdateEditInfo(r);
                r["tag"] = false;
                DataRowView[] chois = dv.FindRows(r["stt_ctgs"].ToString());
                if (chois.Any())
                {
                    r["tien"] = chois[0]["tien"];
                    r["tien_nt"] = chois[0]["tien_nt"];
                    r["sl_ct_ht"] = chois[0]["sl_ct_ht"];
                }
                else
                    r["tien"] = r["tien_nt"] = r["sl_ct_ht"] = 0;
            }
            ExMessageBox.Show(1060, SysObj, "Đã đăng ký xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
        }
        /// <summary>
        /// Reruns cmdCtgs with the unit prefix from Ma_dvcs, rebinds the grid and restores the
        /// active row by index, clamped to the new count. For example, if row 7 was active and five
        /// rows come back, row 4 becomes active.
        /// </summary>
        void Reload()
        {
            SqlCommand cmd = new SqlCommand(cmdCtgs);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (Ma_dvcs ?? "").Trim() + "%";
            dsGlgsctctgs = SysObj.ExcuteReader(cmd);
            if (dsGlgsctctgs == null || dsGlgsctctgs.Tables.Count == 0)
                return;
            // Stays 0 when no record was active, so the first row is selected again; an index of
            // -1 is also mapped to the first row.
            int currRec = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                currRec = oBrowse.DataGrid.ActiveRecord.Index;
            dtGlgsctctgs = dsGlgsctctgs.Tables[0];
            // The grid is detached while the no_co_browse labels are filled and reattached
            // afterwards.
            oBrowse.DataGrid.DataSource = null;
            foreach (DataRowView rv in dtGlgsctctgs.DefaultView)
            {
                switch (rv["no_co"].ToString().Trim())
                {
                    case "1":
                        rv["no_co_browse"] = (M_LAN == "V" ? "Nợ" : "Debit");
                        break;
                    case "2":
                        rv["no_co_browse"] = (M_LAN == "V" ? "Có" : "Credit");
                        break;
                    default:
                        rv["no_co_browse"] = (M_LAN == "V" ? "Nợ và có" : "Debit and credit");
                        break;
                }

            }
            oBrowse.DataGrid.DataSource = dtGlgsctctgs.DefaultView;
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                if (currRec == -1)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                else if (currRec >= oBrowse.DataGrid.Records.Count)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                else
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[currRec];
            }
        }
        /// <summary>
        /// Gives the main grid's dien_giai column the CustomTextBox editor, which
        /// DataGrid_EditModeEnded uses to decide what to save.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            oBrowse.DataGrid.FieldLayouts[0].Fields["dien_giai"].Settings.EditorType = typeof(CustomTextBox);
        }
        /// <summary>
        /// Saves a changed cell edited with CustomTextBox straight to ctgs for the row's stt_ctgs,
        /// with the value bound as NVarChar. Other editors, tag toggles among them, return before
        /// any SQL runs. Leaving dien_giai first clears isDienGialCellActive so Space toggles tags
        /// again.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.Field.Name == "dien_giai") isDienGialCellActive = false;
            if (!(e.Editor is CustomTextBox) || !e.Cell.IsDataChanged)
                return;
            DataRowView dv = e.Cell.Record.DataItem as DataRowView;
            string stt_ctgs = dv["stt_ctgs"].ToString().Trim();

            string cmdString = "UPDATE ctgs SET {0} = @Value WHERE stt_ctgs = @Stt_ctgs";
            // The column name comes from the grid field and is formatted into the SQL text; only
            // the value and key are bound as parameters.
            cmdString = string.Format(cmdString, e.Cell.Field.Name);
            Debug.WriteLine(cmdString);
            SqlCommand cmd = new SqlCommand(cmdString);
            cmd.Parameters.Add("@Value", SqlDbType.NVarChar).Value = e.Editor.Value;
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value = stt_ctgs;
            SysObj.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Tracks whether dien_giai is the cell being entered, for the Space handling in
        /// frmBrw_PreviewKeyDown.
        /// </summary>
        void DataGrid_CellActivating(object sender, CellActivatingEventArgs e)
        {
            isDienGialCellActive = e.Cell.Field.Name == "dien_giai";
        }

        /// <summary>
        /// Key map of the main browse. Without modifiers: Space toggles the tag unless dien_giai is
        /// active, F2 views, F3 edits, F4 registers, F8 deletes and Escape closes. With Ctrl: A
        /// tags every row, U untags every row, R refreshes. e.Handled is never set, so keys still
        /// reach the grid.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        if (!isDienGialCellActive) SelectEntry();
                        break;
                    case Key.F2:
                        ToolBar_Cm_Xem();
                        break;
                    case Key.F3:
                        ToolBar_Cm_Sua();
                        break;
                    case Key.F4:
                        ToolBar_Cm_Moi();
                        break;
                    case Key.F8:
                        DeleteEntries();
                        break;
                    case Key.Escape:
                        (sender as FrmBrowse1).Close();
                        break;
                    case Key.F5:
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
                    case Key.R:
                        // btnRefresh_Click ignores its arguments, so a null event argument is
                        // accepted.
                        btnRefresh_Click(oBrowse, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the active row into the next period after the user confirms dates in a dialog,
        /// then inserts it into ctgs. Each date goes forward one day, one month and back one day,
        /// which moves month ends to month ends. For example, 31 Jan becomes 1 Feb, then 1 Mar,
        /// then 28 or 29 Feb; 1 Jan becomes 1 Feb.
        /// </summary>
        void CopyEntries()
        {
            if (oBrowse.DataGrid.ActiveRecord == null) return;
            DataTable data = dtGlgsctctgs.Clone();
            DataRowView dv = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView);
            data.Rows.Add(dv.Row.ItemArray);
            DataTable dtCopy = new DataTable();
            dtCopy.Columns.Add("ngay_lo", typeof(DateTime));
            dtCopy.Columns.Add("ngay_ct1", typeof(DateTime));
            dtCopy.Columns.Add("ngay_ct2", typeof(DateTime));
            dtCopy.Columns.Add("ngay_lo1", typeof(DateTime));
            DateTime ngay_lo;
            DateTime tmpNgay_ct1 = ((DateTime)data.Rows[0]["ngay_ct1"]).AddDays(1).AddMonths(1).AddDays(-1);
            DateTime tmpNgay_ct2 = ((DateTime)data.Rows[0]["ngay_ct2"]).AddDays(1).AddMonths(1).AddDays(-1);
            // A missing ngay_lo falls back to the shifted ngay_ct2; the dialog's fourth column
            // proposes ngay_lo one month later.
            if (data.Rows[0]["ngay_lo"] == null || data.Rows[0]["ngay_lo"] is DBNull)
                ngay_lo = tmpNgay_ct2;
            else
                ngay_lo = (DateTime)data.Rows[0]["ngay_lo"];
            DateTime tmpNgay_lo1 = tmpNgay_ct2;
            dtCopy.Rows.Add(new object[] { ngay_lo, tmpNgay_ct1, tmpNgay_ct2, ngay_lo.AddMonths(1) });

            LedgerDateFilterDialog f3 = new LedgerDateFilterDialog();
            f3.DataContext = dtCopy;
            f3.Title = LorlaNor.SysFunc.Cat_Dau("Chép chứng từ ghi sổ");
            if (M_LAN != "V") f3.Title = LorlaNor.SysFunc.Cat_Dau("Copy");
            if (!f3.ShowDialog()) return;

            // A blank stt_ctgs makes AddNewRow assign a new number. ngay_lo is set to the new
            // ngay_ct2 rather than the dialog's ngay_lo, and the amounts restart at zero. Rows
            // with so_tu_dong "1" get a fresh so_lo from GetSo_lo.
            foreach (DataRow r in data.Rows)
            {
                r["stt_ctgs"] = "";
                r["ngay_ctgs1"] = dtCopy.Rows[0]["ngay_ct1"];
                r["ngay_ctgs2"] = dtCopy.Rows[0]["ngay_ct2"];
                r["ngay_lo"] = dtCopy.Rows[0]["ngay_ct2"];
                r["ngay_ct1"] = dtCopy.Rows[0]["ngay_ct1"];
                r["ngay_ct2"] = dtCopy.Rows[0]["ngay_ct2"];
                r["tien"] = r["tien_nt"] = 0;
                if (r["so_tu_dong"].ToString() == "1")
                {
                    r["so_lo"] = GetSo_lo(r["stt"].ToString(), (DateTime)r["ngay_ct1"]);
                }

            }
            // The row is inserted into ctgs first; AcceptChanges then leaves the grid copy
            // Unchanged rather than Added.
            AddNewRow(data);
            dtGlgsctctgs.Rows.Add(data.Rows[0].ItemArray);
            dtGlgsctctgs.AcceptChanges();
        }


        /// <summary>
        /// Returns the width that dbo.fsize reports for table.column; unboxing to int throws
        /// InvalidCastException if the scalar is DBNull or another type.
        /// </summary>
        public static int FSize(string table, string column)
        {
            SqlCommand cmd = new SqlCommand("SELECT dbo.fsize(@Table, @Column)");
            cmd.Parameters.Add("@Table", SqlDbType.VarChar).Value = (object)table ?? DBNull.Value;
            cmd.Parameters.Add("@Column", SqlDbType.VarChar).Value = (object)column ?? DBNull.Value;
            int col_len = (int)SysObj.ExcuteScalar(cmd);
            return col_len;
        }
        /// <summary>
        /// Space handler: flips the tag of the active data row after moving the active cell from
        /// tag to uu_tien; the (bool) cast throws if the tag holds DBNull.
        /// </summary>
        void SelectEntry()
        {
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || (dr as Record).RecordType != RecordType.DataRecord) return;
            if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.Field.Name == "tag")
            {
                oBrowse.DataGrid.ActiveCell = dr.Cells["uu_tien"];
            }
            DataRowView dv = dr.DataItem as DataRowView;
            bool isSelected = (bool)dv["tag"];
            dv["tag"] = !isSelected;
        }
        /// <summary>
        /// Sets the tag column of every grid row to the given value through the shared helper.
        /// </summary>
        void SelectAll(bool tag)
        {
            LorlaNor.SysFunc.DataGridSetAllValueColumn(oBrowse.DataGrid, tag);
        }
        /// <summary>
        /// Collects the selected entries, checking that their periods are not locked
        /// </summary>
        /// <returns>Comma-separated IDs of the selected entries, or null</returns>
        private string GetSelectedEntries(Action currAction)
        {
            // Pending edits are committed first so that Select("tag=true") sees the latest ticks.
            // The first row whose ngay_ct1 or ngay_ct2 is locked stops everything with a message
            // matched to the action. The result is built as ",a,b" and returned as "a,b"; unlike
            // the other lists here, stt_ctgs is not trimmed.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is DataRecord) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            RecordCollectionBase records = oBrowse.DataGrid.Records;
            DataRowCollection rows = dtGlgsctctgs.Rows;
            DataRow[] selectedRows = dtGlgsctctgs.Select("tag=true");
            if (!selectedRows.Any())
            {
                ExMessageBox.Show(1010, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            string rtnValue = "";
            for (int i = 0; i < selectedRows.Length; i++)
            {
                if (currAction != Action.None)
                {
                    if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(selectedRows[i]["ngay_ct1"])) || !LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(selectedRows[i]["ngay_ct2"])))
                    {
                        switch (currAction)
                        {
                            case Action.Create:
                                ExMessageBox.Show(1015, SysObj, "Đã khóa sổ, không tạo CTGS được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case Action.Delete:
                            case Action.DeleteLot:
                                ExMessageBox.Show(1020, SysObj, "Đã khóa sổ, CTGS [" + selectedRows[i]["so_lo"].ToString().Trim() + "] không xóa được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                        }
                        return null;
                    }
                }
                rtnValue += "," + selectedRows[i]["stt_ctgs"].ToString();
            }
            return rtnValue.Substring(1);
        }
        /// <summary>
        /// F8 and toolbar delete. After a confirmation that defaults to No, Glgsctctgs_del receives
        /// the tagged list. The rows stay in the grid but are untagged, get fresh audit fields and
        /// have amounts and count set to zero.
        /// </summary>
        private void DeleteEntries()
        {
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataRecord activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.Field.Name == "tag")
            {
                oBrowse.DataGrid.ActiveCell = activeRecord.Cells["uu_tien"];
            }
            DataRowView[] rows = (oBrowse.DataGrid.DataSource as DataView).Cast<DataRowView>().Where(x => x["tag"].ToString().Trim() == "True").ToArray();
            if (rows == null || rows.Length == 0)
            {
                ExMessageBox.Show(1085, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ExMessageBox.Show(1025, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            string entries = String.Join(",", rows.Select(x => x["stt_ctgs"].ToString().Trim()).ToArray());
            SqlCommand cmd = new SqlCommand("Glgsctctgs_del");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entries;
            SysObj.ExcuteNonQuery(cmd);
            string so_lo = "";
            for (int i = 0; i < rows.Length; i++)
            {
                DataRowView r = rows[i];
                string stt_ctgs = r["stt_ctgs"].ToString();
                r["tag"] = false;
                UpdateEditInfo(r);
                r["tien"] = r["tien_nt"] = 0;
                r["sl_ct_ht"] = 0;
            }
        }
        /// <summary>
        /// Lot deletion: the locked-period check in GetSelectedEntries runs, then Execute's
        /// DeleteLot branch, which asks no confirmation.
        /// </summary>
        private void DeleteLot()
        {
            string selectedEntry = GetSelectedEntries(Action.DeleteLot);
            if (selectedEntry == null) return;
            Execute(Action.DeleteLot, selectedEntry);
        }
        /// <summary>
        /// Writes the tagged rows, as seen by the grid and by the table, to the debug output so the
        /// two views of the tag can be compared.
        /// </summary>
        private void CheckSelected()
        {
            RecordCollectionBase records = oBrowse.DataGrid.Records;
            DataRowCollection rows = dtGlgsctctgs.Rows;
            foreach (Record record in records)
            {
                DataRecord r = record as DataRecord;
                if ((bool)r.Cells["tag"].Value)
                    Debug.WriteLine(string.Format("{0}: {1}-[{2}]", r.Index, r.Cells["tag"].Value, r.Cells["so_lo"].Value));
            }
            foreach (DataRow r in rows)
            {
                if ((bool)(r["tag"]))
                    Debug.WriteLine(string.Format("{0}-[{1}]", r["tag"], r["so_lo"]));
            }
            Debug.WriteLine("Complete check");
        }
        /// <summary>
        /// F3 edit: opens the ct00 lines of the first tagged entry only; other tagged rows are
        /// ignored. The entry's key, lot and criteria go into the shared fields before the window
        /// opens, because its F4, F8 and toolbar handlers read them. After the window closes,
        /// Glgsctctgs_Update refreshes that row's totals.
        /// </summary>
        private void EditEntries(SmDefine.ActionTask mode)
        {
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataRecord activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.Field.Name == "tag")
            {
                oBrowse.DataGrid.ActiveCell = activeRecord.Cells["uu_tien"];
            }
            DataRowView[] rows = (oBrowse.DataGrid.DataSource as DataView).Cast<DataRowView>().Where(x => x["tag"].ToString().Trim() == "True").ToArray();
            if (rows == null || rows.Length == 0)
            {
                ExMessageBox.Show(1085, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (rows.Length >= 1) 
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records.FirstOrDefault(x => (x as DataRecord).DataItem == rows[0]);
            DataRowView r = rows[0];
            _stt_ctgs = r["stt_ctgs"].ToString();
            // The DateTime cast throws if the entry has no ngay_lo.
            _ngay_lo = (DateTime)r["ngay_lo"];
            _so_lo = r["so_lo"].ToString();

            if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, _ngay_lo))
            {
                ExMessageBox.Show(2001, SysObj, "Đã khóa sổ, không sửa CTGS được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The edit window uses part 1 of the layout spec, the same as Create.
            string xfields = sFieldArrays[1];
            SqlCommand cmd = new SqlCommand("Glgsctctgs_Sua");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value = _stt_ctgs;
            dsF3 = SysObj.ExcuteReader(cmd);

            oBrw = new FormBrowse1(SysObj, dsF3.Tables[0].DefaultView, xfields);
            // In the detail window Ctrl+F4 sets IsBrw_Keydown, which oBrw_F4 requires before it
            // links lines.
            oBrw.frmBrw.PreviewKeyDown += brw_PreviewKeyDown;
            oBrw.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(brw_DataGrid_FieldLayoutInitialized);
            oBrw.F4 += new FormBrowse1.GridKeyUp_F4(oBrw_F4);
            oBrw.F8 += new FormBrowse1.GridKeyUp_F8(oBrw_F8);
            oBrw.frmBrw.Title = "Sua dang ky chung tu ghi so";
            if (M_LAN != "V") oBrw.frmBrw.Title = "Edit registry journal voucher";

            // Relabels the new and delete buttons and moves export to the end of the toolbar.
            object obj = oBrw.frmBrw.ToolBar.FindName("tbList");
            if (obj != null)
            {
                ToolBar tbList = obj as ToolBar;
                object btnNew = tbList.FindName("btnNew");
                if (btnNew != null)
                {
                    (btnNew as ToolBarButton).Text = "Đăng ký";
                }
                object btnDel = tbList.FindName("btnDelete");
                if (btnDel != null)
                {
                    (btnDel as ToolBarButton).Text = "Xóa";
                }
                var btnExport = tbList.FindName("btnExport");
                if (btnExport != null)
                {
                    tbList.Items.Remove(btnExport);
                    tbList.Items.Add(btnExport);
                }

            }

            oBrw.frmBrw.ToolBar.Cm_Moi += oBrw_ToolBar_Cm_Moi;
            oBrw.frmBrw.ToolBar.Cm_Xoa += oBrw_ToolBar_Cm_Xoa;

            // Set before ShowDialog because GetSelectedEntries1 uses these values while the window
            // is open.
            _ngay_ct1 = Convert.ToDateTime(r["ngay_ct1"]);
            _ngay_ct2 = Convert.ToDateTime(r["ngay_ct2"]);
            _listMa_ct = r["ma_ct_gs"].ToString().Trim();
            _ma_vv = r["ma_vv"].ToString().Trim();
            _ma_bpht = r["ma_bpht"].ToString().Trim();
            _tk = r["tk"].ToString().Trim();
            _tk_du = r["tk_du"].ToString().Trim();
            // Convert.ToInt16 throws FormatException on a blank loc.
            _loc = Convert.ToInt16(r["loc"].ToString().Trim());
            // Overwrites the shared unit code with the entry's own, which GetSelectedEntries1 then
            // uses as its LIKE prefix.
            _ma_dvcs = r["ma_dvcs"].ToString().Trim();
            oBrw.frmBrw.LanguageID = "GlgsctctgsCreate";
            oBrw.ShowDialog();


            // Runs only after the edit window has closed, so the totals reflect whatever lines
            // were linked or released there.
            cmd = new SqlCommand("Glgsctctgs_Update");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = _stt_ctgs;
            DataSet ds = SysObj.ExcuteReader(cmd);

            DataView dv = ds.Tables[0].DefaultView;
            dv.Sort = "stt_ctgs";
            // Only one entry is sent, so the first returned row is taken; an empty result zeroes
            // the totals.
            if (dv.Count > 0)
            {
                r["tien"] = dv[0]["tien"];
                r["tien_nt"] = dv[0]["tien_nt"];
                r["sl_ct_ht"] = dv[0]["sl_ct_ht"];
            }
            else
                r["tien"] = r["tien_nt"] = r["sl_ct_ht"] = 0;

            oBrw = null;
        }

        /// <summary>
        /// Key handler for a grid sender: every key first commits edits and clears the active cell.
        /// Ctrl+A and Ctrl+U set all tags on that grid, and any other Ctrl key returns after the
        /// commit.
        /// </summary>
        private void sua_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            XamDataGrid frmO = sender as XamDataGrid;
            System.Data.DataView dataV = frmO.DataSource as System.Data.DataView;
            frmO.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            frmO.ActiveCell = null;
            bool b = false;
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
            {
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        b = true;
                        break;
                    case Key.U:
                        b = false;
                        break;
                    default:
                        return;
                }
                LorlaNor.SysFunc.DataGridSetAllValueColumn(frmO, b);
                if (frmO.ActiveCell != null)
                    frmO.ActiveCell.DataPresenter.UpdateLayout();
            }
        }

        /// <summary>
        /// Adds a ctgs row through the entry form. It stops first if either filter date is locked.
        /// In Copy mode with an active row the form starts from that row's values, otherwise from
        /// defaults. When the dialog is confirmed it stamps both audit sets with the current user
        /// and time, assigns stt_ctgs and inserts the row.
        /// </summary>
        private void AddNewEntries(SmDefine.ActionTask mode)
        {
            if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, _ngay_ctgs1) || !LorlaNor.SysFunc.CheckValidNgayKs(SysObj, _ngay_ctgs2))
            {
                ExMessageBox.Show(1045, SysObj, "Đã khóa sổ, không thêm mới CTGS được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // A clone keeps the grid table's schema so the finished row can be added to
            // dtGlgsctctgs by ItemArray.
            DataTable newRow = dtGlgsctctgs.Clone();
            newRow.Rows.Add(newRow.NewRow());
            DataTable currRow = CurrentRow;
            if (currRow != null && currRow.Rows.Count > 0 && mode == SmDefine.ActionTask.Copy)
            {
                newRow.Rows[0].ItemArray = currRow.Rows[0].ItemArray;
            }
            else
            {
                newRow.Rows[0]["uu_tien"] = 0;
                newRow.Rows[0]["ngay_ct1"] = _ngay_ctgs1;
                newRow.Rows[0]["ngay_ct2"] = _ngay_ctgs2;
                newRow.Rows[0]["ma_dvcs"] = _ma_dvcs;
                newRow.Rows[0]["no_co"] = "1";
                newRow.Rows[0]["loc"] = "2";
                newRow.Rows[0]["so_tu_dong"] = 0;
            }

            GeneralLedgerVoucherForm f3 = new GeneralLedgerVoucherForm(mode);
            f3.IsEditMode = true;
            f3.DataContext = newRow;
            f3.Title = "Them dang ky chung tu ghi so";
            if (M_LAN != "V") f3.Title = "Add journal voucher";
            if (!f3.ShowDialog()) return;
            newRow.Rows[0].SetField<DateTime>("date2", DateTime.Now);
            newRow.Rows[0].SetField<string>("time2", DateTime.Now.ToString("HH:mm:ss"));
            newRow.Rows[0].SetField<decimal>("user_id2", (int)SysObj.UserInfo.Rows[0]["user_id"]);
            newRow.Rows[0].SetField<string>("user_name2", SysObj.UserInfo.Rows[0]["user_name"].ToString());
            newRow.Rows[0].SetField<DateTime>("date1", DateTime.Now);
            newRow.Rows[0].SetField<string>("time1", DateTime.Now.ToString("HH:mm:ss"));
            newRow.Rows[0].SetField<decimal>("user_id1", (int)SysObj.UserInfo.Rows[0]["user_id"]);
            newRow.Rows[0].SetField<string>("user_name1", SysObj.UserInfo.Rows[0]["user_name"].ToString());
            // Assigning the number here means AddNewRow sees a filled stt_ctgs and does not
            // generate a second one.
            newRow.Rows[0].SetField<string>("stt_ctgs", NewStt_ctgs());
            newRow.Rows[0]["ngay_ctgs1"] = _ngay_ctgs1;
            newRow.Rows[0]["ngay_ctgs2"] = _ngay_ctgs2;
            // The lot date is always the end of the entry's source range.
            newRow.Rows[0]["ngay_lo"] = newRow.Rows[0]["ngay_ct2"];
            AddNewRow(newRow);
            object obj = newRow.Rows[0]["ngay_ct2"];
            // The insert has already run at this point; an empty ngay_ct2 only skips saving the
            // criteria and adding the row to the grid table.
            if (obj == null || obj is DBNull) return;
            _ngay_ct1 = Convert.ToDateTime(f3.txtNgay_ct1.Value);
            _ngay_ct2 = Convert.ToDateTime(f3.txtNgay_ct2.Value);
            _listMa_ct = f3.txtMa_ct_gs.Text.Trim();
            _ma_vv = f3.txtMa_vv.Text.Trim();
            _tk = f3.txtTk.Text.Trim();
            _tk_du = f3.txtTk_du.Text.Trim();
            _loc = Convert.ToInt16(f3.txtLoc.Value);
            _ma_dvcs = f3.txtMa_dvcs.Text.Trim();
            dtGlgsctctgs.Rows.Add(newRow.Rows[0].ItemArray);
        }
        protected void Save(DataTable data)
        {
            if (data == null || data.Rows.Count == 0) return;
            string stt_ctgs = data.Rows[0]["stt_ctgs"].ToString().Trim();
            string cmdString1 = "";
            string colName;
            Type colType;
            object colVal = "";
            SqlCommand cmd = new SqlCommand();
            int colCount = data.Columns.Count;
            for (int i = 0; i < colCount; i++)
            {
                colName = data.Columns[i].ColumnName;
                colType = data.Columns[i].DataType;
                colVal = data.Rows[0][i];
                if (colVal == null || colVal is DBNull || colName == "tag" || colName == "tien" || colName == "tien_nt" || colName == "ten_tk" || colName == "ten_tk2" || colName == "ten_tk_du" || colName == "ten_tk_du2" || colName == "no_co_browse" || colName == "ten_vv" || colName == "ten_vv2" || colName == "stt_tmp") continue;
                string paramName = "@p" + i;
                if (colType == typeof(DateTime))
                    cmd.Parameters.AddWithValue(paramName, ((DateTime)colVal).Date);
                else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(Double))
                    cmd.Parameters.AddWithValue(paramName, colVal);
                else
                    cmd.Parameters.AddWithValue(paramName, colVal.ToString());
                cmdString1 += "," + colName + "=" + paramName;
            }

            cmdString1 = cmdString1.Substring(1);
            cmdString1 = string.Format("update {0} set {1} where stt_ctgs = @Stt_ctgs",
                "ctgs", cmdString1);
            Debug.WriteLine(cmdString1);
            cmd.CommandText = cmdString1;
            cmd.Parameters.AddWithValue("@Stt_ctgs", stt_ctgs);
            SysObj.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Inserts each row of data into ctgs. Display-only columns are skipped, tien and tien_nt
        /// are written as a literal 0, and null values are left out of the column list. A blank
        /// stt_ctgs is given a new number from NewStt_ctgs.
        /// </summary>
        private void AddNewRow(DataTable data)
        {
            if (data == null || data.Rows.Count == 0) return;
            string cmdString1 = "";
            string columns = "";
            string values = "";
            string colName;
            Type colType;
            object colVal = "";
            foreach (DataRow r in data.Rows)
            {
                SqlCommand cmd = new SqlCommand();
                int colCount = data.Columns.Count;
                for (int i = 0; i < colCount; i++)
                {
                    colName = data.Columns[i].ColumnName;
                    colType = data.Columns[i].DataType;
                    colVal = r[i];
                    if (r["stt_ctgs"].ToString() == "") r["stt_ctgs"] = NewStt_ctgs();
                    if (colName == "tag" || colName == "ten_tk" || colName == "ten_tk2" || colName == "ten_tk_du" || colName == "ten_tk_du2" || colName == "no_co_browse" || colName == "ten_vv" || colName == "ten_vv2" || colName == "stt_tmp") continue;
                    else if (colName == "tien" || colName == "tien_nt") { columns += "," + colName; values += ",0"; }
                    else if (colVal != null && !(colVal is DBNull))
                    {
                        columns += "," + colName;
                        string paramName = "@p" + i;
                        values += "," + paramName;
                        if (colType == typeof(DateTime))
                            cmd.Parameters.AddWithValue(paramName, ((DateTime)colVal).Date);
                        else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(Double))
                            cmd.Parameters.AddWithValue(paramName, colVal);
                        else
                            cmd.Parameters.AddWithValue(paramName, colVal.ToString());
                    }
                }
                // The first comma is dropped, and both lists are cleared after each statement so
                // the next row starts empty.
                values = values.Substring(1); columns = columns.Substring(1);
                cmdString1 = string.Format("INSERT INTO {0}({1}) VALUES({2})",
                "ctgs", columns, values);

                Debug.WriteLine(cmdString1);
                values = ""; columns = "";
                cmd.CommandText = cmdString1;
                SysObj.ExcuteNonQuery(cmd);
            }
        }
        /// <summary>
        /// Builds the key as the workstation id plus two year digits of _ngay_ctgs1, then an
        /// eight-digit counter. "yyyyMMdd".Substring(2, 2) takes the year's last two digits:
        /// 2024-03-05 gives "24". The counter is one past the largest last-eight-digit value among
        /// keys whose first three characters equal the prefix, so a maximum of 41 yields
        /// "00000042", and no match yields "00000001". LEFT(stt_ctgs, 3) can only equal a
        /// three-character prefix.
        /// </summary>
        private string NewStt_ctgs()
        {
            string stt_ctgs = sWs_id + _ngay_ctgs1.ToString("yyyyMMdd").Substring(2, 2);
            string cmdString1 = "SELECT CAST(MAX(RIGHT(stt_ctgs, 8)) as INT) FROM ctgs " +
                             " WHERE @Prefix = LEFT(stt_ctgs, 3)";
            SqlCommand cmd = new SqlCommand(cmdString1);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Prefix", SqlDbType.VarChar).Value = stt_ctgs;
            dsGlgsctctgs = SysObj.ExcuteReader(cmd);
            if (dsGlgsctctgs == null || dsGlgsctctgs.Tables.Count == 0 || dsGlgsctctgs.Tables[0].Rows.Count == 0 || dsGlgsctctgs.Tables[0].Rows[0][0] is DBNull)
                stt_ctgs += "00000001";
            else
                stt_ctgs += string.Format("{0:00000000}", 1 + (int)dsGlgsctctgs.Tables[0].Rows[0][0]);
            return stt_ctgs;
        }
        /// <summary>
        /// Copy of the active main-grid row in a new one-row table with the grid's schema, or null
        /// when no record is active.
        /// </summary>
        public DataTable CurrentRow
        {
            get
            {
                DataRecord dr = oBrowse.ActiveRecord;
                if (dr == null)
                    return null;
                DataTable rtnData = dtGlgsctctgs.Clone();
                rtnData.Rows.Add((dr.DataItem as DataRowView).Row.ItemArray);
                return rtnData;
            }
        }
        /// <summary>
        /// Commits pending edits, then copies all tagged rows into a table with the grid's schema;
        /// the Length check avoids CopyToDataTable, which throws on an empty sequence.
        /// </summary>
        public DataTable SelectedData
        {
            get
            {
                if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
                if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is DataRecord) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
                DataTable rtnData = dtGlgsctctgs.Clone();
                if (dtGlgsctctgs.Select("tag=true").Length > 0)
                    rtnData.Merge(dtGlgsctctgs.Select("tag=true").CopyToDataTable());
                return rtnData;
            }
        }
        private void Execute(Action mode, string selectedEntry)
        {
            if (selectedEntry == null) return;
            SqlCommand cmd = new SqlCommand("dbo.Glgsctctgs");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = selectedEntry;
            switch (mode)
            {
                case Action.Create:
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "CREATE";
                    SysObj.ExcuteNonQuery(cmd);
                    break;
                case Action.Delete:
                    Debug.WriteLine("Action.Delete");
                    if (ExMessageBox.Show(1055, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(cmd);
                   
                    string cmdString = string.Format("DELETE FROM {0} where dbo.InList(stt_ctgs, @Entries, ',') = 1", "ctgs");
                    SqlCommand cmd1 = new SqlCommand(cmdString);
                    cmd1.Parameters.Add("@Entries", SqlDbType.VarChar).Value = selectedEntry;
                    SysObj.ExcuteNonQuery(cmd1);
                    break;
                case Action.DeleteLot:
                    Debug.WriteLine("Action.DeleteEntries");
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(cmd);
                    break;
            }
            Reload();
            ExMessageBox.Show(1060, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        private void Create(string entry, DateTime ngay_lo, string so_lo)
        {
            _stt_ctgs = entry;
            _so_lo = so_lo;
            _ngay_lo = ngay_lo;
            SqlCommand cmd = new SqlCommand("dbo.Glgsctctgs");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entry;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "GET";
            dsF3 = SysObj.ExcuteReader(cmd);
            if (dsF3 == null || dsF3.Tables.Count == 0 || dsF3.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1065, SysObj, "Không có bản ghi nào thoả điều kiện lọc!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string xfields = sFieldArrays[1];
            oBrw = new FormBrowse1(SysObj, dsF3.Tables[0].DefaultView, xfields);
            oBrw.frmBrw.PreviewKeyDown += brw_PreviewKeyDown;
            oBrw.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(brw_DataGrid_FieldLayoutInitialized);
            oBrw.F4 += new FormBrowse1.GridKeyUp_F4(oBrw_F4);
            oBrw.F8 += new FormBrowse1.GridKeyUp_F8(oBrw_F8);
            oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            object obj = oBrw.frmBrw.ToolBar.FindName("tbList");
            if (obj != null)
            {
                ToolBar tbList = obj as ToolBar;
                object btnNew = tbList.FindName("btnNew");
                if (btnNew != null)
                    (btnNew as ToolBarButton).Text = "Đăng ký";
                object btnDel = tbList.FindName("btnDelete");
                if (btnDel != null)
                    (btnDel as ToolBarButton).Text = "Xóa CTGS";
            }

            oBrw.frmBrw.ToolBar.Cm_Moi += oBrw_ToolBar_Cm_Moi;
            oBrw.frmBrw.ToolBar.Cm_Xoa += oBrw_ToolBar_Cm_Xoa;
            oBrw.frmBrw.LanguageID = "GlgsctctgsCreate";
            oBrw.ShowDialog();

            cmd = new SqlCommand("dbo.Glgsctctgs");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entry;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "RESUM";
            SysObj.ExcuteNonQuery(cmd);
            oBrw = null;
        }
        /// <summary>
        /// Toolbar new in the detail window links the tagged lines to the open entry.
        /// </summary>
        void oBrw_ToolBar_Cm_Moi()
        {
            CreateCTGS();
        }
        /// <summary>
        /// Toolbar delete in the detail window releases the tagged lines.
        /// </summary>
        void oBrw_ToolBar_Cm_Xoa()
        {
            DeleteCTGS();
        }
        /// <summary>
        /// F8 in the detail window releases lines without checking IsBrw_Keydown, unlike oBrw_F4.
        /// </summary>
        void oBrw_F8(object sender, EventArgs e)
        {
            DeleteCTGS();
        }
        private void DeleteCTGS()
        {
            string selectedEntry = GetSelectedEntries1();
            if (selectedEntry == null) return;
            if (ExMessageBox.Show(1070, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            // Set null for fields ngay_lo, so_lo and stt_ctgs
            string[] ids = selectedEntry.Split(',');
            string cmdString = @"UPDATE ct00 SET ngay_lo = NULL, so_lo = '', stt_ctgs = ''";
            cmdString += string.Format(@" WHERE stt_ctgs = @Stt_ctgs AND id IN ({0})", string.Join(",", ids.Select((id, n) => "@Id" + n).ToArray()));
            SqlCommand cmd = new SqlCommand(cmdString);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value = (object)_stt_ctgs ?? "";
            for (int i = 0; i < ids.Length; i++)
                cmd.Parameters.Add("@Id" + i, SqlDbType.VarChar).Value = ids[i];
            SysObj.ExcuteNonQuery(cmd);

            // Relies on the main grid's active record, which EditEntries sets to the entry being
            // edited; with no active record this dereferences null.
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;
            UpdateEditInfo(dv);
            foreach (DataRow r in dsF3.Tables[0].Rows) r["tag"] = false;
            dsF3.AcceptChanges();
            ExMessageBox.Show(1075, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Blanks ngay_lo and so_lo on the tagged rows of the detail grid only; nothing is written
        /// to the database here.
        /// </summary>
        private void EmptyLot()
        {
            RecordCollectionBase records = oBrw.DataGrid.Records;
            foreach (Record record in records)
            {
                DataRecord r = record as DataRecord;
                if ((bool)r.Cells["tag"].Value)
                {
                    r.Cells["ngay_lo"].Value = DBNull.Value;
                    r.Cells["so_lo"].Value = "";
                }
            }
            return;
        }
        /// <summary>
        /// Writes the open entry's _ngay_lo and _so_lo into the tagged rows of the detail grid
        /// only, without a database write.
        /// </summary>
        private void SetLot()
        {
            RecordCollectionBase records = oBrw.DataGrid.Records;
            foreach (Record record in records)
            {
                DataRecord r = record as DataRecord;
                if ((bool)r.Cells["tag"].Value)
                {
                    r.Cells["ngay_lo"].Value = _ngay_lo;
                    r.Cells["so_lo"].Value = _so_lo;
                }
            }
            return;
        }
        /// <summary>
        /// Sends RESUM for the open entry, the same call Create makes after its window closes.
        /// </summary>
        private void ResumFunction()
        {
            SqlCommand cmd = new SqlCommand("dbo.Glgsctctgs");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = _stt_ctgs;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "RESUM";
            SysObj.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// brw_PreviewKeyDown resets IsBrw_Keydown on every key and sets it only for Ctrl+F4 or
        /// Ctrl+F8, so a plain F4 does not link lines.
        /// </summary>
        void oBrw_F4(object sender, EventArgs e)
        {
            if (!IsBrw_Keydown) return;
            CreateCTGS();
        }
        /// <summary>
        /// Replaces the open entry's set of lines with the tagged ones in one batch. The first
        /// statement releases every ct00 line carrying _stt_ctgs, and the second links the selected
        /// ids with _ngay_lo and _so_lo. Untagged lines linked before are released. Running the
        /// statements in the other order would clear the new links as well.
        /// </summary>
        private void CreateCTGS()
        {
            string selectedEntry = GetSelectedEntries1();
            if (selectedEntry == null) return;
            string[] ids = selectedEntry.Split(',');
            string cmdString = @"
UPDATE ct00 SET ngay_lo = NULL, so_lo = '', stt_ctgs = '' WHERE stt_ctgs = @Stt_ctgs";
            cmdString += string.Format(@"
UPDATE ct00 SET ngay_lo = @Ngay_lo, so_lo = @So_lo, stt_ctgs = @Stt_ctgs WHERE id IN ({0})", string.Join(",", ids.Select((id, n) => "@Id" + n).ToArray()));
            SqlCommand cmd = new SqlCommand(cmdString);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value = (object)_stt_ctgs ?? "";
            cmd.Parameters.Add("@Ngay_lo", SqlDbType.SmallDateTime).Value = _ngay_lo.Date;
            cmd.Parameters.Add("@So_lo", SqlDbType.VarChar).Value = (object)_so_lo ?? "";
            for (int i = 0; i < ids.Length; i++)
                cmd.Parameters.Add("@Id" + i, SqlDbType.VarChar).Value = ids[i];
            SysObj.ExcuteNonQuery(cmd);

            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;
            UpdateEditInfo(dv);
            ExMessageBox.Show(1080, SysObj, "Đã đăng ký xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Sets the last-change fields (date1, time1, user_id1, user_name1) to today and the
        /// current user on both the row and ctgs. The ...2 fields are filled only when empty, so
        /// they keep their first value. In SQL the CASE treats NULL and, through ISNULL, blank text
        /// as empty; in the row only DBNull counts. date1 is DateTime.Today, so it carries no time.
        /// </summary>
        private void UpdateEditInfo(DataRowView r)
        {
            r["date1"] = DateTime.Today;
            r["time1"] = DateTime.Now.ToString("HH:mm:ss");
            r["user_id1"] = SysObj.UserInfo.Rows[0]["user_id"];
            r["user_name1"] = SysObj.UserInfo.Rows[0]["user_name"];
            if (r["date2"] == DBNull.Value) r["date2"] = r["date1"];
            if (r["time2"] == DBNull.Value) r["time2"] = r["time1"];
            if (r["user_id2"] == DBNull.Value) r["user_id2"] = r["user_id1"];
            if (r["user_name2"] == DBNull.Value) r["user_name2"] = r["user_name1"];
            string cmdString = @"UPDATE ctgs SET date1 = @Date1, time1 = @Time1, user_id1 = @User_id1, user_name1 = @User_name1,";
            cmdString += @"date2 = CASE WHEN date2 IS NULL THEN @Date1 ELSE date2 END, ";
            cmdString += @"time2 = CASE WHEN ISNULL(time2, '') = '' THEN @Time1 ELSE time2 END,";
            cmdString += @"user_id2 = CASE WHEN ISNULL(user_id2, '') = '' THEN @User_id1 ELSE user_id2 END,";
            cmdString += @"user_name2 = CASE WHEN ISNULL(user_name2, '') = '' THEN @User_name1 ELSE user_name2 END";
            cmdString += @" WHERE stt_ctgs = @Stt_ctgs";
            SqlCommand cmd = new SqlCommand(cmdString);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Date1", SqlDbType.SmallDateTime).Value = r["date1"];
            cmd.Parameters.Add("@Time1", SqlDbType.VarChar).Value = r["time1"];
            cmd.Parameters.Add("@User_id1", SqlDbType.Int).Value = r["user_id1"];
            cmd.Parameters.Add("@User_name1", SqlDbType.NVarChar).Value = r["user_name1"];
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value = r["stt_ctgs"].ToString();
            SysObj.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Makes the detail grid's tag column an editable check box and dien_giai an editable
        /// CustomTextBox, then focuses the grid so keys reach brw_PreviewKeyDown.
        /// </summary>
        void brw_DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field cField = oBrw.DataGrid.FieldLayouts[0].Fields["tag"];
            cField.Settings.EditAsType = typeof(bool);
            cField.Settings.EditorType = typeof(XamCheckEditor);
            cField.Settings.AllowEdit = true;

            Field dgField = oBrw.DataGrid.FieldLayouts[0].Fields["dien_giai"];
            dgField.Settings.EditAsType = typeof(string);
            dgField.Settings.EditorType = typeof(CustomTextBox);
            dgField.Settings.AllowEdit = true;
            oBrw.DataGrid.Focus();
        }
        /// <summary>
        /// Set only by Ctrl+F4 or Ctrl+F8 in the detail window and checked by oBrw_F4; shared
        /// across instances because it is static.
        /// </summary>
        public static bool IsBrw_Keydown = false;
        /// <summary>
        /// Detail window keys: Space toggles the tag, Escape closes and marks the key handled,
        /// Ctrl+A and Ctrl+U tag or untag all.
        /// </summary>
        void brw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            IsBrw_Keydown = false;
            if (Keyboard.Modifiers == ModifierKeys.None)
                switch (e.Key)
                {
                    case Key.Space:
                        SelectEntry1();
                        break;
                    case Key.Escape:
                        (sender as FrmBrowse1).Close();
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
                        IsBrw_Keydown = true;
                        break;
                    case Key.F8:
                        IsBrw_Keydown = true;
                        break;
                }
            }
        }
        /// <summary>
        /// Toggles the tag of the active detail row; a DBNull tag becomes false, so on such a row
        /// the first Space leaves it unticked and the second ticks it.
        /// </summary>
        void SelectEntry1()
        {
            DataRecord dr = oBrw.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || (dr as Record).RecordType != RecordType.DataRecord) return;
            Cell cell = dr.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }
        /// <summary>
        /// Sets every tag in the detail grid through the shared helper.
        /// </summary>
        void SelectAll1(bool tag)
        {
            LorlaNor.SysFunc.DataGridSetAllValueColumn(oBrw.DataGrid, tag);
        }

        /// <summary>
        /// Returns ids of the tagged detail lines plus ids of matching ct00 lines. Matches are
        /// loaded for the same documents, inside _ngay_ct1.._ngay_ct2, with the _ma_dvcs prefix.
        /// Each tagged row's tk_du is compared with tk, its tk with tk_du and its ps_no with ps_co,
        /// together with stt_rec, stt_rec0 and nh_dk. ma_vv and ma_bpht are matched only when the
        /// row has them. Returns null when nothing is tagged.
        /// </summary>
        private string GetSelectedEntries1()
        {
            if (oBrw.DataGrid.ActiveCell != null) oBrw.DataGrid.ActiveCell.EndEditMode();
            if (oBrw.DataGrid.ActiveRecord != null) (oBrw.DataGrid.ActiveRecord as DataRecord).Update();
            DataRow[] selectedRows = dsF3.Tables[0].Select("tag=true");
            if (!selectedRows.Any())
            {
                ExMessageBox.Show(1085, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            string entries = String.Join(",", selectedRows.Select(x => x["stt_rec"].ToString().Trim()).ToArray());
            string rtnValue = "";
            string wClause1 = "";
            string strCmd1 = @"SELECT id, stt_rec, stt_rec0, tk, tk_du, ISNULL(ma_vv, '') as ma_vv, ma_kh, ma_phi, nh_dk, ISNULL(ma_bpht, '') as ma_bpht,ps_co";
            strCmd1 += " FROM ct00 WHERE 1 = 1";
            strCmd1 += " AND ngay_ct >= @Ngay_ct1";
            strCmd1 += " AND ngay_ct <= @Ngay_ct2 ";
            strCmd1 += " AND ma_dvcs LIKE @Ma_dvcs";
            strCmd1 += " AND dbo.InList(stt_rec, @Entries, ',') = 1";
            Debug.WriteLine(strCmd1, "GetSelectedEntries1 command");
            SqlCommand cmd1 = new SqlCommand(strCmd1); cmd1.CommandType = CommandType.Text;
            cmd1.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd1.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd1.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmd1.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entries;
            DataTable dt2 = SysObj.ExcuteReader(cmd1).Tables[0];
            // A culture with "." as decimal separator and no grouping prints 1234.5 as "1234.5",
            // the form DataTable.Select expects.
            CultureInfo culture = new CultureInfo("en-us"); culture.NumberFormat.NumberDecimalSeparator = "."; culture.NumberFormat.NumberGroupSeparator = "";
            for (int i = 0; i < selectedRows.Length; i++)
            {
                rtnValue += "," + selectedRows[i]["id"].ToString();
                if (dt2.Rows.Count > 0)
                {
                    wClause1 = !string.IsNullOrEmpty(selectedRows[i]["ma_vv"].ToString().Trim()) ? string.Format(" AND ma_vv = '{0}'", selectedRows[i]["ma_vv"].ToString().Trim()) : "";
                    string ma_bpht1 = !string.IsNullOrEmpty(selectedRows[i]["ma_bpht"].ToString().Trim()) ? string.Format(" AND ma_bpht = '{0}'", selectedRows[i]["ma_bpht"].ToString().Trim()) : "";
                    string wClause2 = string.Format("stt_rec = '{0}' AND stt_rec0 = '{1}' AND tk = '{2}' AND tk_du = '{3}' AND nh_dk = '{4}' AND ps_co = {5} ",
                        selectedRows[i]["stt_rec"].ToString().Trim(), selectedRows[i]["stt_rec0"].ToString().Trim(), selectedRows[i]["tk_du"].ToString().Trim(), selectedRows[i]["tk"].ToString().Trim(),
                        selectedRows[i]["nh_dk"].ToString(), ((decimal)selectedRows[i]["ps_no"]).ToString(culture));
                    if (wClause1.Length > 0) wClause2 += wClause1;
                    if (ma_bpht1.Length > 0) wClause2 += ma_bpht1;
                    DataRow[] selrow2 = dt2.Select(wClause2);
                    if (selrow2.Length > 0)
                    {
                        for (int j = 0; j < selrow2.Length; j++) rtnValue += "," + selrow2[j]["id"].ToString();
                    }
                }
            }
            return rtnValue.Substring(1);
        }
        /// <summary>
        /// Commits edits and returns only the ids of the tagged detail rows, without looking up
        /// matching lines; null when nothing is tagged.
        /// </summary>
        private string GetSelectedEntries1_SUM()
        {
            if (oBrw.DataGrid.ActiveCell != null) oBrw.DataGrid.ActiveCell.EndEditMode();
            if (oBrw.DataGrid.ActiveRecord != null) (oBrw.DataGrid.ActiveRecord as DataRecord).Update();
            DataRow[] selectedRows = dsF3.Tables[0].Select("tag = true");
            if (!selectedRows.Any())
            {
                ExMessageBox.Show(1090, SysObj, "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            string rtnValue = "";
            for (int i = 0; i < selectedRows.Length; i++)
            {
                rtnValue += "," + selectedRows[i]["id"].ToString();
            }
            return rtnValue.Substring(1);
        }
        /// <summary>
        /// Create so_lo
        /// </summary>
        /// <param name="stt">stt</param>
        /// <param name="ngay">ngay_ct1</param>
        /// <returns>stt/tháng năm</returns>
        public static string GetSo_lo(string stt, DateTime ngay)
        {
            // Trims stt and appends the two-digit month and the year's last two digits: " 5 " on
            // 2024-03-01 gives "5/0324". Substring(2) assumes a four-digit year.
            string rtnValue = string.Format("{0}/{1}{2}", stt.Trim(), ngay.Month.ToString().PadLeft(2, '0'), ngay.Year.ToString().Substring(2));
            return rtnValue.Trim();
        }
        /// <summary>
        /// Check if a reg is registried
        /// </summary>
        /// <param name="stt_ctgs"></param>
        /// <returns></returns>
        public bool IsRegistried(string stt_ctgs)
        {
            // Yields 1 when any ct00 line already carries one of the listed stt_ctgs values; a
            // null list is sent as an empty string, and a null scalar counts as not registered.
            string cmdString = @"IF EXISTS(SELECT stt_ctgs FROM ct00 WHERE dbo.InList(stt_ctgs, @Entries, ',') = 1)
	                            SELECT 1
                            ELSE
	                            SELECT 0";
            SqlCommand cmd = new SqlCommand(cmdString);
            cmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = stt_ctgs ?? "";
            object obj = SysObj.ExcuteScalar(cmd);
            if (obj == null) return false;
            return obj.ToString() == "1";
        }

    }
}
