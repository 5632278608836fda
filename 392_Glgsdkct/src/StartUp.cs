/*
 * Runs a WPF module over the ctgs table. Show reads system options and the period stored in the
 * system variables, lets the user confirm the period and unit in a filter dialog, then lists that
 * period's ctgs rows in a FormBrowse1 grid where rows are tagged with Space, Ctrl+A and Ctrl+U.
 * Edit, add, copy and delete actions write ctgs through built SQL or the dbo.Glgsdkct stored
 * procedure, and Reload then re-runs the stored list query. After a row is added or edited with a
 * period end, Create opens a second modal grid over ct00 lines returned by the procedure's GET
 * call, where tagged lines and their counterpart lines gain or lose the row's stt_ctgs, so_lo and
 * ngay_lo. The edit dialog's filters and the row's lot values sit in instance fields that the
 * second grid's handlers read, so they must be set before Create runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using JalroTra;
using LorlaNor;
using LorlaNor.SM.SMFormBrowse1;
using LorlaNor.SM.FormBrowse1;
using GlgsdkctF5 = Glgsctctgs.LedgerDateFilterDialog;

namespace Glgsdkct
{
    /// <summary>
    /// Entry class derived from StartupBase; Run starts the module, and the other members work from
    /// the two grids that Show and Create open.
    /// </summary>
    public class StartUp: JalroTra.StartupBase
    {
        #region Information variables

        /// <summary>
        /// Filled in Show from the M_NGAY_KY1 system variable.
        /// </summary>
        public static DateTime M_ngay_ct0;

        #endregion

        #region Class variables

        /// <summary>
        /// dsGlgsdkct holds the last result read through SysObj, which may be the main list or the
        /// stt_ctgs maximum from NewStt_ctgs; dsF3 holds the ct00 lines of the Create grid, and
        /// GetSelectedEntries1 reads their tags.
        /// </summary>
        DataSet dsGlgsdkct, dsF3;
        /// <summary>
        /// Menu row from GetCommandInfo; Title/Title2 give window titles and Vbrowse1/Ebrowse1 the
        /// sort fields, so Show stops when the row is missing.
        /// </summary>
        DataRow drCommandInfo;
        /// <summary>
        /// Pipe-separated parts of Vbrowse1 (Ebrowse1 outside Vietnamese); part 0 sorts the main
        /// grid and part 1 the Create grid, so the string needs at least two parts before Create
        /// runs.
        /// </summary>
        string[] sFieldArrays;
        /// <summary>
        /// dtGlgsdkct is the table behind the main grid; every tag lookup and selection copy reads
        /// it, and Reload replaces it.
        /// </summary>
        DataTable dtInfo, dtGlgsdkct;
        /// <summary>
        /// Single-row table bound to the filter dialog, holding the period the user picks.
        /// </summary>
        DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// oBrowse is the main list; oBrw is the Create grid, which exists only while Create runs
        /// and is set to null afterwards.
        /// </summary>
        FormBrowse1 oBrowse, oBrw;
        /// <summary>
        /// Period of the listed ctgs rows; it is written back to M_NGAY_CT1/M_NGAY_CT2 and used for
        /// new rows and for new stt_ctgs prefixes.
        /// </summary>
        public static DateTime _ngay_ctgs1, _ngay_ctgs2;
        /// <summary>
        /// sWs_id becomes the first part of every new stt_ctgs; the other strings are read from
        /// options in Show.
        /// </summary>
        string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator, sWs_id;
        /// <summary>
        /// Static unit code: Show sets it from SysObj, AddNewEntries overwrites it with the
        /// dialog's unit, and GetSelectedEntries1 filters ct00 by it as a prefix. EditEntries
        /// leaves whatever value is current.
        /// </summary>
        static string _ma_dvcs = "";
        string sMa_dvcs_loc = "";
        #endregion

        #region Process variables
        /// <summary>
        /// _stt_ctgs, _so_lo and _ngay_lo describe the ctgs row that Create opened, and TaoCTGS,
        /// XoaCTGS, SetLot and ResumFunction apply them. cmdCtgs is the main list query that Reload
        /// reuses.
        /// </summary>
        string _stt_ctgs, _so_lo, cmdCtgs;
        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 bound the ct00 lines that GetSelectedEntries1 reads; both come
        /// from the edit dialog before Create runs.
        /// </summary>
        DateTime _ngay_lo, _ngay_ct1, _ngay_ct2;
        /// <summary>
        /// Filters copied from the edit dialog: a comma list of ma_ct, one ma_vv, a tk prefix and a
        /// comma list of tk_du prefixes. An empty string drops that filter.
        /// </summary>
        string _listMa_ct= "", _ma_vv = "", _tk = "", _tk_du = "";
        /// <summary>
        /// Line filter: 1 keeps every ct00 line, 2 keeps only lines with no stt_ctgs, and any other
        /// value keeps only lines that have one.
        /// </summary>
        int _loc = 1;
        #endregion
        public StartUp()
        {

        }
         public static string Ma_nt0 = "VND";
         public static DataTable dtRegInfo;
         /// <summary>Width of ctgs.so_lo (dbo.fsize); GlgsdkctF3 pads so_lo to it, as 488 and 621 do.</summary>
         public static int lo_size = 12;

        #region Khởi–động

        /// <summary>
        /// Records the namespace on StartupBase, then opens the module for the menu id the host
        /// supplied.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Glgsdkct";

            Show(JalroTra.StartupBase.Menu_Id);
        }

        /// <summary>
        /// Reads options and system variables, asks for the period and unit, loads the list and
        /// blocks in the main grid until it closes. A missing command row returns at once with no
        /// window; a cancelled filter dialog or an empty read shuts the application down when not
        /// hosted, and otherwise just returns.
        /// </summary>
        void Show(string id)
        {
                  
            #region Setting variables

            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            sWs_id = SysObj.GetOption("M_WS_ID").ToString().Trim();
            string Ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string Ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // The three GetOption reads above run before this check, so they happen even when the
            // menu row is absent.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;


            // A failure in any of these reads is only written to the debug output; the fields
            // after the failing read keep their earlier values.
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
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
           

            #endregion

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(System.DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(System.DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            // Reads the declared width of ctgs.so_lo through dbo.fsize into the static lo_size,
            // overwriting the default of 12.
            lo_size = (int)SysObj.ExcuteScalar(new SqlCommand("SELECT dbo.fsize('ctgs', 'so_lo')"));

            // The dialog starts from the period last stored in the system variables.
            _ngay_ctgs1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            _ngay_ctgs2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");

            // The dialog binds to these column names, and the row is read back after the dialog
            // closes.
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(System.DateTime)), new DataColumn("ngay_ct2", typeof(System.DateTime)) });
            dtFilter.Rows.Add(new object[] { _ngay_ctgs1, _ngay_ctgs2 });
            
            GlgsdkctLoc frmLoc = new GlgsdkctLoc();
            frmLoc.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            frmLoc.DataContext = dtFilter;
            frmLoc.BindingSysObj = SysObj;
            frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V") frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(frmLoc);

            if (frmLoc.ShowDialog() == false)
            {
                // Outside the host process "ZalnoVel", cancelling ends the application. Inside
                // the host, only this module returns.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            // The chosen period is stored back so the next run starts from it.
            _ngay_ctgs1 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct1"]);
            _ngay_ctgs2 = Convert.ToDateTime(dtFilter.Rows[0]["ngay_ct2"]);
            SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
            SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);

            sMa_dvcs_loc = frmLoc.txtMa_dvcs.Text.ToString().Trim();
            // Dates enter the text as yyyyMMdd literals, which SQL Server reads the same under any
            // language setting. The unit is a parameter matched as a prefix, so an empty unit
            // matches any non-null code. tag starts false on every row and is the selection flag,
            // stt_tmp is only a sort key, and the ten_* columns come from the joins; Save and
            // AddNewRow never write any of them.
            cmdCtgs = "SELECT CAST(0 AS BIT) tag, ct.stt, [dbo].[PADL](rtrim(stt), dbo.fsize('ctgs', 'stt'), ' ') as stt_tmp, ct.ngay_lo, ct.so_lo, ct.dien_giai, " +
                        " ct.ngay_ctgs1, ct.ngay_ctgs2, ct.ma_ct_gs, " +
                        " ct.tk, ct.no_co, ct.tk_du, " +
                        " ct.ma_bpht, ct.ma_vv, ct.ma_dvcs, " +
                        " ct.tien, ct.tien_nt, " +
                        " ct.ngay_ct1, ct.ngay_ct2, " +
                        " ct.stt_ctgs, ct.loai, ct.uu_tien, " +
                        " ct.so_tu_dong, ct.loc, ct.date, ct.time, ct.user_id, " +
                        " ct.date0, ct.time0, ct.user_id0, " +
                        " t.ten_tk, t.ten_tk2, t1.ten_tk AS ten_tk_du, t1.ten_tk2 AS ten_tk_du2, v.ten_vv, v.ten_vv2 " +
                        " FROM ctgs AS ct " +
                        " LEFT JOIN dmtk AS t ON ct.tk = t.tk " +
                        " LEFT JOIN dmtk AS t1 ON ct.tk_du = t1.tk " +
                        " LEFT JOIN dmvv AS v ON ct.ma_vv = v.ma_vv " +
                        " WHERE ct.ngay_ctgs1 = '" + _ngay_ctgs1.ToString("yyyyMMdd") + "' " +
                        " AND ct.ngay_ctgs2 = '" + _ngay_ctgs2.ToString("yyyyMMdd") + "' " +
                        " AND ct.ma_dvcs LIKE @ma_dvcs + '%'"+   
                        " ORDER BY  stt_tmp, ct.ngay_lo, ct.so_lo";

            SqlCommand acmd = new SqlCommand(cmdCtgs);
            acmd.CommandType = CommandType.Text;
            acmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = sMa_dvcs_loc;

            dsGlgsdkct = SysObj.ExcuteReader(acmd);

            // With no table to show, this takes the same host check as the cancel path.
            if (dsGlgsdkct == null || dsGlgsdkct.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            dtGlgsdkct = dsGlgsdkct.Tables[0];
            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            if (M_LAN != "V") sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            string orderBy = sFieldArrays[0];

            oBrowse = new FormBrowse1(SysObj, dtGlgsdkct.DefaultView, orderBy);

            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);

            // The grid's own F3/F4/F5/F8 events go to an empty handler because
            // frmBrw_PreviewKeyDown handles those keys, so each action runs once.
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(EmptyEntries);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(EmptyEntries);
            oBrowse.F5 += new FormBrowse1.GridKeyUp_F5(EmptyEntries);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(EmptyEntries);

            // The toolbar commands reach the same actions as the keys: new, edit, copy and delete.
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
            oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);


            // Edits in a record are written to the row when the active record changes; the
            // selection helpers also call Update themselves so that a tag just set still counts.
            oBrowse.DataGrid.UpdateMode = UpdateMode.OnRecordChange;
            oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            // Escape is handled in frmBrw_PreviewKeyDown, which closes the window itself.
            oBrowse.frmBrw.EscToClose = false;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            #region [13Nov13-GLGSDKCT_KHAC_MA_CT] 
            // Tạo thêm 2 nút Tạo CTGS + Xoá CTGS
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbList");
            // The two extra buttons are inserted at positions 6 and 7, so the toolbar must already
            // hold at least six items. When tbList is not found, Ctrl+F4 and Ctrl+F8 still work.
            if (obj != null)
            {
                ToolBar bar = obj as ToolBar;
                (bar.Items[2] as ToolBarButton).ToolTip = "F5"; // F5: sửa -> đăng ký CTGS

                // Tạo (F4) CTGS
                #region ================== Create Button 1: Tạo CTGS ===================
                ToolBarButton btn1 = new ToolBarButton();
                btn1.Name = "btnCtrlF4";
                btn1.Text = "Tạo CTGS";
                btn1.ToolTip = "Ctrl+F4";
                btn1.ImagePath = "Images\\AddNew.png";
                btn1.BorderBrush = Brushes.Transparent;
                btn1.Click += new RoutedEventHandler(btnThemCTGS_Click);
                bar.Items.Insert(6, btn1);
                #endregion

                // Xoá (F8) CTGS
                #region ================== Create Button 2: Xóa CTGS ===================
                ToolBarButton btn2 = new ToolBarButton();
                btn2.Name = "btnCtrlF8";
                btn2.Text = "Xóa CTGS";
                btn2.ToolTip = "Ctrl+F8";
                btn2.ImagePath = "Images\\Delete.png";
                btn2.BorderBrush = Brushes.Transparent;
                btn2.Click += new RoutedEventHandler(btnXoaCTGS_Click);
                bar.Items.Insert(7, btn2);
                #endregion
            }
            #endregion

            // ShowDialog blocks, so Show returns only when the main list closes.
            oBrowse.frmBrw.LanguageID = "GlgsdkctBrowse";
            oBrowse.ShowDialog();
        }
        #endregion

        #region Sự kiện các button tren toolbar vs ctrl trên từng ctf
        /// <summary>
        /// Does the same as Ctrl+F4: GetSelectedEntries returns null when nothing is tagged or a
        /// period is locked, and Execute then does nothing.
        /// </summary>
        void btnThemCTGS_Click(object sender, RoutedEventArgs e)
        {
            Execute(Action.Create,GetSelectedEntries(Action.Create));   
        }
        /// <summary>
        /// Does the same as Ctrl+F8.
        /// </summary>
        void btnXoaCTGS_Click(object sender, RoutedEventArgs e)
        {
            DeleteLot();
        }

        /// <summary>
        /// Absorbs the grid's function-key events.
        /// </summary>
        private void EmptyEntries(object sender, EventArgs e)
        { }

        void ToolBar_Cm_Copy()
        {
            CopyEntries();
        }

        void ToolBar_Cm_Xoa()
        {
            Debug.WriteLine("ToolBar_Cm_Xoa");
            DeleteEntries();
        }

        void ToolBar_Cm_Sua()
        {
            EditEntries();
        }

        void ToolBar_Cm_Moi()
        {
            AddNewEntries();
        }
        #endregion

        /// <summary>
        /// Re-runs cmdCtgs with the current unit and rebinds the grid, keeping the cursor near its
        /// old place. A failed read leaves both the old table and the grid untouched.
        /// </summary>
        void Reload()
        {
            SqlCommand acmd = new SqlCommand(cmdCtgs);
            acmd.CommandType = CommandType.Text;
            acmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = sMa_dvcs_loc;
            dsGlgsdkct = SysObj.ExcuteReader(acmd);
            if (dsGlgsdkct == null || dsGlgsdkct.Tables.Count == 0)
                return;

            // The position is taken before rebinding because the grid is cleared below.
            int oldIndex = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                oldIndex = oBrowse.DataGrid.ActiveRecord.Index;
            dtGlgsdkct = dsGlgsdkct.Tables[0];

            oBrowse.DataGrid.DataSource = null;
            oBrowse.DataGrid.DataSource = dtGlgsdkct.DefaultView;
            // The old index is clamped: with 10 records and an old index of 12, the last record
            // (index 9) becomes active, and -1 falls back to the first record.
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                if (oldIndex == -1)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                else if (oldIndex >= oBrowse.DataGrid.Records.Count)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                else
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oldIndex];
            }
        }

        #region Chương trình

        #region Browse event handlers

        /// <summary>
        /// Moves keyboard focus into the grid once its field layout is built.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            oBrowse.DataGrid.Focus();
        }

        /// <summary>
        /// Keys with no modifier run single actions, and Ctrl keys work on the tag column or call
        /// the stored procedure; any other modifier combination is ignored. e.Handled is never set
        /// here, so the key continues on to the grid.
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

                    case Key.F3:
                        EditEntries();
                        break;

                    case Key.F4:
                        AddNewEntries();
                        break;

                    case Key.F5:
                        CopyEntries();
                        break;

                    case Key.F8:
                        DeleteEntries();
                        break;

                    // EscToClose is false on this window, so this is the only Escape path; the
                    // cast expects the sender to be the FrmBrowse1 window.
                    case Key.Escape:
                        (sender as FrmBrowse1).Close();
                        break;

                    // F6 and F7 are caught and do nothing.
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

                    // Ctrl+F4 sends the tagged stt_ctgs list to the procedure with CREATE. Ctrl+F8
                    // goes through DeleteLot, which runs DEL but keeps the ctgs rows.
                    case Key.F4:
                        Execute(Action.Create, GetSelectedEntries(Action.Create));
                        break;

                    case Key.F8:
                        DeleteLot();
                        break;
                }
            }
        }

        #endregion

        #region Browse button actions

        /// <summary>
        /// Copies the tagged ctgs rows into a period the user confirms, inserts the copies and
        /// reloads. SelectedData returns detached copies, so the changes below never touch the rows
        /// in the grid.
        /// </summary>
        void CopyEntries()
        {
            DataTable copiedRow = SelectedData;
            if (copiedRow == null || copiedRow.Rows.Count == 0)
            {
                ExMessageBox.Show(1010, SysObj,
                        "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!",
                         "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Four dates bound to the copy dialog: ngay_lo, the new period start and end, and
            // ngay_lo1, one month after ngay_lo.
            DataTable info = new DataTable();
            info.Columns.Add("ngay_lo", typeof(DateTime));
            info.Columns.Add("ngay_ct1", typeof(DateTime));
            info.Columns.Add("ngay_ct2", typeof(DateTime));
            info.Columns.Add("ngay_lo1", typeof(DateTime));
            DateTime FromDate, ngay_ct2;
            // Only the first tagged row sets the defaults. Adding a day, then a month, then
            // removing a day moves a month end to the end of the next month: from the last day of
            // a 30-day month, +1 day gives the 1st of the next month, +1 month the 1st of the
            // month after, and -1 day that month's last day.
            ngay_ct2 = (DateTime)copiedRow.Rows[0]["ngay_ct2"];
            ngay_ct2 = ngay_ct2.AddDays(1);
            ngay_ct2 = ngay_ct2.AddMonths(1);
            ngay_ct2 = ngay_ct2.AddDays(-1);
            // Without a ngay_lo, the default falls back to the computed end date.
            if (copiedRow.Rows[0]["ngay_lo"] == null || copiedRow.Rows[0]["ngay_lo"] is DBNull)
                FromDate = ngay_ct2;
            else
                FromDate = (DateTime)copiedRow.Rows[0]["ngay_lo"];
            DateTime ToDate;
            ToDate = ngay_ct2;
            // The default period starts on the first day of the current month, not of the copied
            // period.
            info.Rows.Add(new object[] { FromDate, new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), ngay_ct2, FromDate.AddMonths(1) });

            GlgsdkctF5 frmF5 = new GlgsdkctF5();
            frmF5.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            frmF5.DataContext = info;
            frmF5.BindingSysObj = SysObj;
            frmF5.Title = LorlaNor.SysFunc.Cat_Dau("Chép chứng từ ghi sổ");
            if (M_LAN != "V") frmF5.Title = LorlaNor.SysFunc.Cat_Dau("Copy");
            LorlaNor.SysFunc.LoadIcon(frmF5);

            if (frmF5.ShowDialog() == false)
                return;

            // Each copy gets an empty stt_ctgs so that AddNewRow numbers it anew. It takes the
            // dialog's period as both its ngay_ctgs and its ngay_ct range, ends its lot on the
            // period end, and has its amounts set to zero.
            foreach (DataRow crow in copiedRow.Rows)
            {
                crow["stt_ctgs"] = "";
                crow["ngay_ctgs1"] = info.Rows[0]["ngay_ct1"];
                crow["ngay_ctgs2"] = info.Rows[0]["ngay_ct2"];

                crow["ngay_lo"] = info.Rows[0]["ngay_ct2"];
                crow["ngay_ct1"] = info.Rows[0]["ngay_ct1"];
                crow["ngay_ct2"] = info.Rows[0]["ngay_ct2"];

                crow["tien"] = crow["tien_nt"] = 0;
                // Only rows whose so_tu_dong is 1 get a recomputed so_lo; the others keep the
                // copied one.
                if (crow["so_tu_dong"].ToString() == "1")
                {// 19Nov13-GLGSDKCT_KHAC_MA_CT:  số lô phải tách  số và ngày
                    crow["so_lo"] = GetSo_lo(crow["stt"].ToString(), (DateTime)crow["ngay_ct1"]);
                }
            }
            AddNewRow(copiedRow);

            // When the copies land after the current period, the list moves to the new period so
            // that they are shown. The rebuilt query has no unit clause and sorts by stt directly.
            if (Convert.ToDateTime(info.Rows[0]["ngay_ct2"]) > _ngay_ctgs2)
            {
                _ngay_ctgs1 = Convert.ToDateTime(info.Rows[0]["ngay_ct1"]);
                SysObj.SetSysvar("M_NGAY_CT1", _ngay_ctgs1);
                _ngay_ctgs2 = Convert.ToDateTime(info.Rows[0]["ngay_ct2"]);
                SysObj.SetSysvar("M_NGAY_CT2", _ngay_ctgs2);

                 cmdCtgs = "SELECT CAST(0 AS BIT) tag, ct.stt, ct.ngay_lo, ct.so_lo, ct.dien_giai, " +
                    " ct.ngay_ctgs1, ct.ngay_ctgs2, ct.ma_ct_gs, " +
                    " ct.tk, ct.no_co, ct.tk_du, " +
                    " ct.ma_bpht, ct.ma_vv, ct.tien, ct.tien_nt, ct.ma_dvcs, " +
                    " ct.ngay_ct1, ct.ngay_ct2, " +
                    " ct.stt_ctgs, ct.loai, ct.uu_tien, " +
                    " ct.so_tu_dong, ct.loc, ct.date, ct.time, ct.user_id, " +
                    " ct.date0, ct.time0, ct.user_id0, " +
                    " t.ten_tk, t.ten_tk2, t1.ten_tk AS ten_tk_du, t1.ten_tk2 AS ten_tk_du2, v.ten_vv, v.ten_vv2 " +
                    " FROM ctgs AS ct " +
                    " LEFT JOIN dmtk AS t ON ct.tk = t.tk " +
                    " LEFT JOIN dmtk AS t1 ON ct.tk_du = t1.tk " +
                    " LEFT JOIN dmvv AS v ON ct.ma_vv = v.ma_vv " +
                    " WHERE ct.ngay_ctgs1 = '" + _ngay_ctgs1.ToString("yyyyMMdd") + "' " +
                    " AND ct.ngay_ctgs2 = '" + _ngay_ctgs2.ToString("yyyyMMdd") + "' "+                   
                    " ORDER BY ct.stt, ct.ngay_lo, ct.so_lo";
            }
            // Reload runs whichever cmdCtgs is now stored.
            Reload();
            ExMessageBox.Show(1050, SysObj,
                        "Chương trình đã thực hiện xong!",
                         "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Space toggles the tag of the active data record. A null or DBNull tag becomes false, not
        /// true, so such a row needs a second Space to be tagged.
        /// </summary>
        void SelectEntry()
        {
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord)
                return;

            Cell currCell = dr.Cells["tag"];
            if (currCell.Value == null || currCell.Value is DBNull)
                currCell.Value = false;
            else
                currCell.Value = !(bool)currCell.Value;
        }

        /// <summary>
        /// Sets every record's tag, ending the edit and committing each record so the DataTable
        /// holds the change before a later Select("tag=true"). The cast expects every top-level
        /// record to be a DataRecord.
        /// </summary>
        void SelectAll(bool tag)
        {
            DataRecord dr;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                dr = oBrowse.DataGrid.Records[i] as DataRecord;
                dr.Cells["tag"].Value = tag;
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }

        #endregion

        /// <summary>
        /// Tagged rows as a new table with the schema of dtGlgsdkct. It first ends any cell edit
        /// and commits the active record so that a tag just set counts. With no tags it returns an
        /// empty table, never null.
        /// </summary>
        public DataTable SelectedData
        {
            get
            {
                // kết thúc chỉnh sửa 
                if (oBrowse.DataGrid.ActiveCell != null)
                    oBrowse.DataGrid.ActiveCell.EndEditMode();
                if ((oBrowse.DataGrid.ActiveRecord != null) && (oBrowse.DataGrid.ActiveRecord is DataRecord))
                    (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

                // Clone gives the columns without rows, and merging CopyToDataTable's result adds
                // copies, so callers can change them freely. The guard is needed because
                // CopyToDataTable throws on an empty sequence.
                DataTable dt = dtGlgsdkct.Clone();

                if (dtGlgsdkct.Select("tag=true").Length > 0)
                    dt.Merge(dtGlgsdkct.Select("tag=true").CopyToDataTable());

                return dt;
            }
        }



        /// <summary>
        /// Builds a comma list of the tagged rows' stt_ctgs; for stt_ctgs values A and B the result
        /// is "A,B". It shows a message and returns null when nothing is tagged or, for any action
        /// but None, when a tagged row has ngay_ct1 or ngay_ct2 in a locked period.
        /// </summary>
        string GetSelectedEntries(Action currAction)
        {
            // kết thúc chỉnh sửa 
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if ((oBrowse.DataGrid.ActiveRecord != null) && (oBrowse.DataGrid.ActiveRecord is DataRecord))
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            RecordCollectionBase recs = oBrowse.DataGrid.Records;
            DataRowCollection rows = dtGlgsdkct.Rows;
            DataRow[] foundRows = dtGlgsdkct.Select("tag=true");

            if (!foundRows.Any())
            {
                ExMessageBox.Show(1010, SysObj,
                        "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!",
                         "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            string selectedEntries = "";
            for (int rIndex = 0; rIndex < foundRows.Length; rIndex++)
            {
                // The check stops at the first locked row and returns no entries, so a partly
                // locked selection is rejected as a whole.
                if (currAction != Action.None)
                {
                    if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(foundRows[rIndex]["ngay_ct1"])) ||
                        !LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(foundRows[rIndex]["ngay_ct2"]))
                        )
                    {
                        switch (currAction)
                        {
                            case Action.Create:
                                ExMessageBox.Show(1015, SysObj,
                                            "Đã khóa sổ, không tạo CTGS được!",
                                             "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;

                            case Action.Delete:
                            case Action.DeleteLot:
                                ExMessageBox.Show(1020, SysObj,
                                            "Đã khóa sổ, CTGS [" + foundRows[rIndex]["so_lo"].ToString().Trim() + "] không xóa được!",
                                             "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                        }
                        return null;
                    }
                }
                // Each entry gets a leading comma; Substring(1) below drops the first one, and at
                // least one row is known to exist here.
                selectedEntries += "," + foundRows[rIndex]["stt_ctgs"].ToString();
            }

            return selectedEntries.Substring(1);
        }

        /// <summary>
        /// Deletes the tagged rows only when every one has zero tien and tien_nt; a single nonzero
        /// amount blocks the whole selection. With no tags, rowCheck is empty and
        /// GetSelectedEntries shows its own message.
        /// </summary>
        void DeleteEntries()
        {
            DataTable copiedRow = SelectedData;
            DataRow[] rowCheck = copiedRow.Select("tien <> 0 OR tien_nt <> 0");

            if (rowCheck.Length == 0)
            {
                string copiedEntries = GetSelectedEntries(Action.Delete);
                if (copiedEntries == null)
                    return;
                Execute(Action.Delete, copiedEntries);
            }
            else
            {
                ExMessageBox.Show(1027, SysObj,
                              "Khai báo này không được xóa!",
                              "", MessageBoxButton.OK, MessageBoxImage.Question);
            }
        }

        /// <summary>
        /// Runs the procedure's DEL step for the tagged rows, with no confirmation and without
        /// removing the ctgs rows themselves.
        /// </summary>
        void DeleteLot()
        {
            string copiedEntries = GetSelectedEntries(Action.DeleteLot);
            if (copiedEntries == null)
                return;
            Execute(Action.DeleteLot, copiedEntries);
        }

        /// <summary>
        /// Writes the tagged rows of the grid and of dtGlgsdkct to the debug output, so the two
        /// views of the tag can be compared.
        /// </summary>
        void CheckSelected()
        {
            RecordCollectionBase recs = oBrowse.DataGrid.Records;
            DataRowCollection rows = dtGlgsdkct.Rows;
            DataRecord drow;
            foreach (Record v in recs)
            {
                drow = v as DataRecord;
                if ((bool)drow.Cells["tag"].Value)
                    Debug.WriteLine(string.Format("{0}: {1}-[{2}]", drow.Index, drow.Cells["tag"].Value, drow.Cells["so_lo"].Value));
            }
            foreach (DataRow drow1 in rows)
            {
                if ((bool)drow1["tag"])
                    Debug.WriteLine(string.Format("{0}-[{1}]", drow1["tag"], drow1["so_lo"]));
            }
            Debug.WriteLine("Complete check");
        }

        /// <summary>
        /// Edits the active row, not the tagged ones, in GlgsdkctF3, saves it, then opens Create
        /// for it. A locked period or a nonzero amount shows a message and stops.
        /// </summary>
        void EditEntries()
        {
            // CurrentRow is a detached one-row copy, so a cancelled dialog leaves the grid row as
            // it was.
            DataTable selectedData = CurrentRow;

            if (selectedData == null) return;
            if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(selectedData.Rows[0]["ngay_ct1"])) ||
                   !LorlaNor.SysFunc.CheckValidNgayKs(SysObj, Convert.ToDateTime(selectedData.Rows[0]["ngay_ct2"]))
                   )
            {
                ExMessageBox.Show(1030, SysObj,
                                  "Đã khóa sổ, CTGS [" + selectedData.Rows[0]["so_lo"].ToString().Trim() + "] không sửa được!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if ((decimal)selectedData.Rows[0]["tien"] != 0 || (decimal)selectedData.Rows[0]["tien_nt"] != 0)
            {
                ExMessageBox.Show(1035, SysObj,
                                  "Khai báo này không được sửa!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.No);
            }
            else
            {
                GlgsdkctF3 frmF3 = new GlgsdkctF3();
                frmF3.IsEditMode = true;
                frmF3.DisplayLanguage = JalroTra.StartupBase.M_LAN;
                frmF3.DataContext = selectedData;
                frmF3.BindingSysObj = SysObj;
                frmF3.Title = LorlaNor.SysFunc.Cat_Dau("Sửa đăng ký chứng từ ghi sổ");
                if (M_LAN != "V") frmF3.Title = LorlaNor.SysFunc.Cat_Dau("Edit journal voucher");
                LorlaNor.SysFunc.LoadIcon(frmF3);

                if (frmF3.ShowDialog() == false)
                    return;

                // Modification stamp; user_id is always written as 1.
                selectedData.Rows[0].SetField<DateTime>("date", DateTime.Now);
                selectedData.Rows[0].SetField<string>("time", DateTime.Now.ToString("HH:mm:ss"));
                selectedData.Rows[0].SetField<decimal>("user_id", 1);

                // The lot date follows the period end chosen in the dialog.
                selectedData.Rows[0]["ngay_lo"] = selectedData.Rows[0]["ngay_ct2"];

                Save(selectedData);

                // Create needs a lot date; without ngay_ct2, the saved row is not followed by the
                // line grid and the list is not reloaded.
                object obj = selectedData.Rows[0]["ngay_ct2"];
                if (obj == null || obj is DBNull) return;

                // GetSelectedEntries1 filters ct00 by these fields, so they must be set before
                // Create opens the grid.
                _ngay_ct1 = Convert.ToDateTime(frmF3.txtNgay_ct1.Value);
                _ngay_ct2 = Convert.ToDateTime(frmF3.txtNgay_ct2.Value);
                _listMa_ct = frmF3.txtMa_ct_gs.Text.Trim();
                _ma_vv = frmF3.txtMa_vv.Text.Trim();
                _tk = frmF3.txtTk.Text.Trim();
                _tk_du = frmF3.txtTk_du.Text.Trim();
                _loc = Convert.ToInt16(frmF3.txtLoc.Value);
                // Create blocks until its grid closes, and Reload then shows any change.
                Create(selectedData.Rows[0]["stt_ctgs"].ToString(), (DateTime)obj, selectedData.Rows[0]["so_lo"].ToString());
                Reload();
            }
        }

        /// <summary>
        /// Adds a ctgs row for the current period. The period must be open; the user fills
        /// GlgsdkctF3, the row is stamped, numbered and inserted, and Create then opens the line
        /// grid for it.
        /// </summary>
        void AddNewEntries()
        {
            if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, _ngay_ctgs1) ||
                   !LorlaNor.SysFunc.CheckValidNgayKs(SysObj, _ngay_ctgs2)
                   )
            {
                ExMessageBox.Show(1045, SysObj,
                                  "Đã khóa sổ, không thêm mới CTGS được!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {

                // Defaults for a new row: zero priority, the current period as the ngay_ct range,
                // the current unit, no_co 1, loc 2 and so_tu_dong 0.
                DataTable dt = dtGlgsdkct.Clone();
                dt.Rows.Add(dt.NewRow());
                dt.Rows[0]["uu_tien"] = 0;
                dt.Rows[0]["ngay_ct1"] = _ngay_ctgs1;
                dt.Rows[0]["ngay_ct2"] = _ngay_ctgs2;
                dt.Rows[0]["ma_dvcs"] = _ma_dvcs;
                dt.Rows[0]["no_co"] = "1";
                dt.Rows[0]["loc"] = "2";
                dt.Rows[0]["so_tu_dong"] = 0;

                GlgsdkctF3 frmF3 = new GlgsdkctF3();
                frmF3.IsEditMode = true;
                frmF3.DisplayLanguage = JalroTra.StartupBase.M_LAN;
                frmF3.DataContext = dt;
                frmF3.BindingSysObj = SysObj;
                frmF3.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                if (M_LAN != "V") frmF3.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
                LorlaNor.SysFunc.LoadIcon(frmF3);

                if (frmF3.ShowDialog() == false)
                    return;

                // Both the creation and modification stamps are set, and user ids are written as
                // 1.
                dt.Rows[0].SetField<DateTime>("date0", DateTime.Now);
                dt.Rows[0].SetField<string>("time0", DateTime.Now.ToString("HH:mm:ss"));
                dt.Rows[0].SetField<decimal>("user_id0", 1);

                dt.Rows[0].SetField<DateTime>("date", DateTime.Now);
                dt.Rows[0].SetField<string>("time", DateTime.Now.ToString("HH:mm:ss"));
                dt.Rows[0].SetField<decimal>("user_id", 1);

                // The number is read from the table just before the insert.
                dt.Rows[0].SetField<string>("stt_ctgs", NewStt_ctgs());

                // ngay_ctgs1/2 always take the listed period, even if the dialog changed
                // ngay_ct1/2, so the new row belongs to the current list.
                dt.Rows[0]["ngay_ctgs1"] = _ngay_ctgs1;
                dt.Rows[0]["ngay_ctgs2"] = _ngay_ctgs2;

                dt.Rows[0]["ngay_lo"] = dt.Rows[0]["ngay_ct2"];

                AddNewRow(dt);

                object obj = dt.Rows[0]["ngay_ct2"];
                if (obj == null || obj is DBNull) return;

                _ngay_ct1 = Convert.ToDateTime(frmF3.txtNgay_ct1.Value);
                _ngay_ct2 = Convert.ToDateTime(frmF3.txtNgay_ct2.Value);
                _listMa_ct = frmF3.txtMa_ct_gs.Text.Trim();
                _ma_vv = frmF3.txtMa_vv.Text.Trim();
                _tk = frmF3.txtTk.Text.Trim();
                _tk_du = frmF3.txtTk_du.Text.Trim();
                _loc = Convert.ToInt16(frmF3.txtLoc.Value);
                // Unlike in EditEntries, the unit typed in the dialog also replaces the static
                // _ma_dvcs that GetSelectedEntries1 uses.
                _ma_dvcs = frmF3.txtMa_dvcs.Text.Trim();
                Create(dt.Rows[0]["stt_ctgs"].ToString(), (DateTime)obj, dt.Rows[0]["so_lo"].ToString());
                Reload();
            }
        }
        /// <summary>
        /// Writes the first row of data back to ctgs by stt_ctgs as one UPDATE. Only columns with a
        /// value are set, so DBNull columns keep their stored value; tien, tien_nt, the tag, the
        /// sort key and the joined name columns are never written.
        /// </summary>
        protected void Save(DataTable data)
        {
            if (data == null || data.Rows.Count == 0)
                return;

            string entry = data.Rows[0]["stt_ctgs"].ToString().Trim();
            string str = "";
            string name;
            Type type;
            object val = "";
            SqlCommand acmd = new SqlCommand();
            int rowCount = data.Columns.Count;
            for (int colIndex = 0; colIndex < rowCount; colIndex++)
            {
                name = data.Columns[colIndex].ColumnName;
                type = data.Columns[colIndex].DataType;
                val = data.Rows[0][colIndex];

                if (val is DBNull ||
                    name == "tag" ||
                    name == "tien" ||
                    name == "tien_nt" ||
                    name == "ten_tk" ||
                    name == "ten_tk2" ||
                    name == "ten_tk_du" ||
                    name == "ten_tk_du2" ||
                    name == "ten_vv" ||
                    name == "ten_vv2" ||
                    name == "stt_tmp"
                    )
                    continue;
                // Parameters are named by column index, so the names stay unique: column 5 becomes
                // "@p5". Dates are cut to their date part, numbers keep their type, and everything
                // else is sent as NVarChar text.
                str += "," + name + "=@p" + colIndex;
                if (type == typeof(DateTime))
                    acmd.Parameters.Add("@p" + colIndex, SqlDbType.DateTime).Value = ((DateTime)val).Date;
                else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                    acmd.Parameters.AddWithValue("@p" + colIndex, val);
                else
                    acmd.Parameters.Add("@p" + colIndex, SqlDbType.NVarChar).Value = val.ToString();
            }

            // Drops the leading comma of the first pair.
            str = str.Substring(1);
            str = string.Format("update {0} set {1} where stt_ctgs = @stt_ctgs", "ctgs", str);
            Debug.WriteLine(str);
            acmd.Parameters.Add("@stt_ctgs", SqlDbType.VarChar).Value = entry;
            acmd.CommandText = str;
            SysObj.ExcuteNonQuery(acmd);
        }

        /// <summary>
        /// Inserts each row of data into ctgs as its own INSERT. Unlike Save, it always inserts
        /// tien and tien_nt as a literal 0, and it leaves out DBNull columns so they get whatever
        /// the table gives omitted columns.
        /// </summary>
        private void AddNewRow(DataTable data)
        {
            if (data == null || data.Rows.Count == 0)
                return;

            string sqlCommand = "";
            string sqlName = "";
            string sqlVal = "";

            string name;
            Type type;
            object val = "";
            int rowCount;

            foreach (DataRow currrow in data.Rows)
            {
                SqlCommand acmd = new SqlCommand();
                rowCount = data.Columns.Count;

                for (int colIndex = 0; colIndex < rowCount; colIndex++)
                {
                    name = data.Columns[colIndex].ColumnName;
                    type = data.Columns[colIndex].DataType;
                    val = currrow[colIndex];
                    // A row with an empty stt_ctgs is numbered on the first column pass, so the
                    // stt_ctgs value read later in the same row already holds the new number.
                    // Earlier rows are inserted before the next call reads the maximum, so copies
                    // sharing a prefix get consecutive numbers.
                    if (currrow["stt_ctgs"].ToString() == "") currrow["stt_ctgs"] = NewStt_ctgs();
                    if (name == "tag" ||
                            name == "ten_tk" ||
                            name == "ten_tk2" ||
                            name == "ten_tk_du" ||
                            name == "ten_tk_du2" ||
                            name == "ten_vv" ||
                            name == "ten_vv2" ||
                            name == "stt_tmp")
                        continue;
                    else if (name == "tien" || name == "tien_nt")
                    {
                        sqlName += "," + name;
                        sqlVal += ",0";
                    }
                    else if (val != null && !(val is DBNull))
                    {
                        sqlName += "," + name;
                        sqlVal += ",@p" + colIndex;
                        if (type == typeof(System.DateTime))
                            acmd.Parameters.Add("@p" + colIndex, SqlDbType.DateTime).Value = ((DateTime)val).Date;
                        else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                            acmd.Parameters.AddWithValue("@p" + colIndex, val);
                        else
                            acmd.Parameters.Add("@p" + colIndex, SqlDbType.NVarChar).Value = val.ToString();
                    }
                }
                // The name and value lists are cleared after each row so the next INSERT starts
                // empty.
                sqlVal = sqlVal.Substring(1);
                sqlName = sqlName.Substring(1);

                sqlCommand = string.Format("INSERT INTO {0}({1}) VALUES({2})", "ctgs", sqlName, sqlVal);
                Debug.WriteLine(sqlCommand);
                sqlVal = "";
                sqlName = "";
                acmd.CommandText = sqlCommand;
                SysObj.ExcuteNonQuery(acmd);
            }
        }

        /// <summary>
        /// Builds a number from the workstation id, the last two digits of the year of _ngay_ctgs1,
        /// and an eight-digit counter one above the largest counter under that prefix. With a
        /// one-character id A, year digits yy and a stored maximum of 41, the result is
        /// Ayy00000042; with no match it ends in 00000001.
        /// </summary>
        private string NewStt_ctgs()
        {
            string stt_ctgs;
            stt_ctgs = "";
            stt_ctgs = sWs_id + _ngay_ctgs1.ToString("yyyyMMdd").Substring(2, 2);

            // LEFT(stt_ctgs, 3) compares three characters, so the prefix matches only when sWs_id
            // is one character long. RIGHT(stt_ctgs, 8) must be numeric for the cast to succeed.
            string cmdStt = "SELECT CAST(MAX(RIGHT(stt_ctgs, 8)) as INT) FROM ctgs " +

                                    " WHERE @prefix = LEFT(stt_ctgs, 3)";

            SqlCommand acmd = new SqlCommand(cmdStt);
            acmd.CommandType = CommandType.Text;
            acmd.Parameters.Add("@prefix", SqlDbType.VarChar).Value = sWs_id + _ngay_ctgs1.ToString("yyyyMMdd").Substring(2, 2);

            // The result lands in dsGlgsdkct, replacing the last list read; the grid stays bound
            // to dtGlgsdkct, which this does not touch.
            dsGlgsdkct = SysObj.ExcuteReader(acmd);
            if (dsGlgsdkct == null || dsGlgsdkct.Tables.Count == 0 || dsGlgsdkct.Tables[0].Rows.Count == 0 || dsGlgsdkct.Tables[0].Rows[0][0] is DBNull)
                stt_ctgs += "00000001";
            else
                stt_ctgs += String.Format("{0:00000000}", 1 + (int)dsGlgsdkct.Tables[0].Rows[0][0]);
            return stt_ctgs;
        }

        #endregion

        #region Thuộc tính quyền truy cập

        /// <summary>
        /// The active record of the main browse as a one-row table with the columns of dtGlgsdkct,
        /// or null when no record is active. ItemArray gives a copy of the values, so edits to this
        /// row stay apart from the grid until saved.
        /// </summary>
        public DataTable CurrentRow
        {
            get
            {
                DataRecord currRecord = oBrowse.ActiveRecord;
                if (currRecord == null)
                    return null;

                else
                {
                    DataTable dtView = dtGlgsdkct.Clone();
                    dtView.Rows.Add((currRecord.DataItem as DataRowView).Row.ItemArray);
                    return dtView;
                }
            }
        }
        #endregion

        #region Chương trình GLGS_CT00

        /// <summary>
        /// None skips the period-lock check in GetSelectedEntries; the other values choose the
        /// procedure's mode in Execute.
        /// </summary>
        internal enum Action { None = 0, Create = 4, Delete = 8, DeleteLot = 16 };

        /// <summary>
        /// Runs dbo.Glgsdkct on a comma list of stt_ctgs, then reloads and reports completion. A
        /// null list, which GetSelectedEntries returns on any refusal, ends the call with no
        /// effect.
        /// </summary>
        void Execute(Action mode, string selectedEntry)
        {
            if (selectedEntry == null)
                return;

            SqlCommand acmd = new SqlCommand("dbo.Glgsdkct");
            acmd.CommandType = CommandType.StoredProcedure;
            acmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = selectedEntry;

            switch (mode)
            {
                // CREATE runs without a confirmation.
                case Action.Create:
                    acmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "CREATE";
                    SysObj.ExcuteNonQuery(acmd);
                    break;

                // Delete asks first, with No as the default. It runs the procedure's DEL step
                // before removing the ctgs rows themselves, which dbo.InList matches against the
                // same comma list.
                case Action.Delete:
                    Debug.WriteLine("Action.Delete");
                    if (ExMessageBox.Show(1055, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                    acmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(acmd);


                    string sqlCommand = string.Format("DELETE FROM {0} where dbo.InList(stt_ctgs, @Entries, ',') = 1", "ctgs");
                    SqlCommand acmd1 = new SqlCommand(sqlCommand);
                    acmd1.Parameters.Add("@Entries", SqlDbType.VarChar).Value = selectedEntry;
                    SysObj.ExcuteNonQuery(acmd1);
                    break;

                // DeleteLot runs only the DEL step and leaves the ctgs rows in place.
                case Action.DeleteLot:
                    Debug.WriteLine("Action.DeleteEntries");
                    acmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(acmd);
                    break;
            }
            // Every mode reaches this except a declined Delete, which returns before the reload.
            Reload();
            ExMessageBox.Show(1060, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Opens the line grid for one ctgs row, whose lines come from the procedure's GET mode.
        /// The row's stt_ctgs, so_lo and ngay_lo are stored first so the grid's handlers can apply
        /// them. When the grid closes, the procedure runs RESUM for the same entry and oBrw is
        /// dropped; with no lines, a message shows and the method returns before RESUM.
        /// </summary>
        void Create(string entry, DateTime ngay_lo, string so_lo)
        {
            _stt_ctgs = entry;
            _so_lo = so_lo;
            _ngay_lo = ngay_lo;

            SqlCommand acmd = new SqlCommand("dbo.Glgsdkct");
            acmd.CommandType = CommandType.StoredProcedure;

            acmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entry;
            acmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "GET";
            dsF3 = SysObj.ExcuteReader(acmd);
            if (dsF3 == null || dsF3.Tables.Count == 0 || dsF3.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1065, SysObj,
                                  "Không có bản ghi nào thoả điều kiện lọc!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Needs a second part in Vbrowse1/Ebrowse1.
            string orderBy = sFieldArrays[1];

            oBrw = new FormBrowse1(SysObj, dsF3.Tables[0].DefaultView, orderBy);

            oBrw.frmBrw.PreviewKeyDown += new KeyEventHandler(brw_PreviewKeyDown);
            oBrw.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(brw_DataGrid_FieldLayoutInitialized);

            // F4 and F8 in this grid assign or release the tagged lines through TaoCTGS and
            // XoaCTGS.
            oBrw.F4 += new FormBrowse1.GridKeyUp_F4(oBrw_F4);
            oBrw.F8 += new FormBrowse1.GridKeyUp_F8(oBrw_F8);

            LorlaNor.SysFunc.LoadIcon(oBrw.frmBrw);

            oBrw.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            // Unlike the main list, Escape can close this grid directly.
            oBrw.frmBrw.EscToClose = true;
            oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            #region [21Nov13-GLGSDKCT_KHAC_MA_CT] Đổi tên Thêm thành Đăng ký và Xoá cho hợp lý hơn
            object obj = oBrw.frmBrw.ToolBar.FindName("tbList");
            if (obj != null)
            {
                ToolBar bar = obj as ToolBar;
                // Only the captions change; the buttons keep their Cm_Moi and Cm_Xoa commands,
                // which are wired just below.
                object btnNew = bar.FindName("btnNew");
                if (btnNew != null)
                {
                    (btnNew as ToolBarButton).Text = "Đăng ký";
                }
                object btnDel = bar.FindName("btnDelete");
                if (btnDel != null)
                {
                    (btnDel as ToolBarButton).Text = "Xóa CTGS";
                }
            }
            #endregion

            oBrw.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(oBrw_ToolBar_Cm_Moi);
            oBrw.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(oBrw_ToolBar_Cm_Xoa);

            oBrw.frmBrw.LanguageID = "GlgsdkctCreate";
            // Blocks until the user closes the grid; the RESUM call below runs after every change
            // made inside it.
            oBrw.ShowDialog();
            acmd = new SqlCommand("dbo.Glgsdkct");
            acmd.CommandType = CommandType.StoredProcedure;
            acmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = entry;
            acmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "RESUM"; // đánh dấu chưa hạch toán
            SysObj.ExcuteNonQuery(acmd);
            oBrw = null;
        }

        #region Thêm xoá CTGS
        /// <summary>
        /// The New button of the line grid assigns the tagged lines to the ctgs row.
        /// </summary>
        void oBrw_ToolBar_Cm_Moi()
        {
            TaoCTGS();
        }

        /// <summary>
        /// The Delete button of the line grid releases the tagged lines.
        /// </summary>
        void oBrw_ToolBar_Cm_Xoa()
        {
            XoaCTGS();
        }
        #endregion



        #region Browse event handlers

        /// <summary>
        /// F8 in the line grid releases the tagged lines.
        /// </summary>
        void oBrw_F8(object sender, EventArgs e)
        {
            XoaCTGS();
        }

        /// <summary>
        /// After a confirmation, clears stt_ctgs, so_lo and ngay_lo on the tagged ct00 lines and
        /// their counterparts, then clears the lot columns in the grid to match.
        /// </summary>
        void XoaCTGS()
        {
            string selectedEntries = GetSelectedEntries1();
            if (selectedEntries == null) return;
            if (ExMessageBox.Show(1070, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            // The UPDATE releases only the tagged ct00 lines and their counterparts that carry
            // _stt_ctgs.
            string sqlCommand = "UPDATE ct00 SET ngay_lo = NULL, so_lo = '', stt_ctgs = ''";

            // Each id gets its own parameter, so "5,9" gives id IN (@id0,@id1).
            string[] ids = selectedEntries.Split(',');
            // Lines assigned to another ctgs row are left alone because stt_ctgs must also equal
            // _stt_ctgs; a duplicate id in the list does no harm inside IN.
            sqlCommand += string.Format(" WHERE stt_ctgs = @stt_ctgs AND id IN ({0})", string.Join(",", ids.Select((id, n) => "@id" + n).ToArray()));
            Debug.WriteLine(sqlCommand);
            SqlCommand acmd = new SqlCommand(sqlCommand);
            acmd.CommandType = CommandType.Text;
            acmd.Parameters.Add("@stt_ctgs", SqlDbType.VarChar).Value = _stt_ctgs;
            for (int i = 0; i < ids.Length; i++)
                acmd.Parameters.Add("@id" + i, SqlDbType.VarChar).Value = ids[i];
            SysObj.ExcuteNonQuery(acmd);
            // The grid is updated in place instead of reading dsF3 again.
            EmptyLot();
            ExMessageBox.Show(1075, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Mirrors the release in the grid: tagged records lose ngay_lo and so_lo. Their tags stay
        /// set, and stt_ctgs in the grid is not changed.
        /// </summary>
        void EmptyLot()
        {
            RecordCollectionBase recs = oBrw.DataGrid.Records;
            DataRecord dr;
            foreach (Record r in recs)
            {
                dr = r as DataRecord;
                if ((bool)dr.Cells["tag"].Value)
                {
                    dr.Cells["ngay_lo"].Value = DBNull.Value;
                    dr.Cells["so_lo"].Value = "";
                }
            }
        }

        /// <summary>
        /// Mirrors TaoCTGS in the grid: tagged records show the current row's ngay_lo and so_lo.
        /// </summary>
        void SetLot()
        {
            RecordCollectionBase recs = oBrw.DataGrid.Records;
            DataRecord dr;
            foreach (Record r in recs)
            {
                dr = r as DataRecord;
                if ((bool)dr.Cells["tag"].Value)
                {
                    dr.Cells["ngay_lo"].Value = _ngay_lo;
                    dr.Cells["so_lo"].Value = _so_lo;
                }
            }
        }

        /// <summary>
        /// Runs the procedure's RESUM mode for the ctgs row that Create stored, the same call
        /// Create makes when its grid closes.
        /// </summary>
        void ResumFunction()
        {
            SqlCommand acmd = new SqlCommand("dbo.Glgsdkct");
            acmd.CommandType = CommandType.StoredProcedure;
            acmd.Parameters.Add("@Entries", SqlDbType.VarChar).Value = _stt_ctgs;
            acmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "RESUM"; // đánh dấu chưa hạch toán
            SysObj.ExcuteNonQuery(acmd);
        }

        void oBrw_F4(object sender, EventArgs e)
        {
            TaoCTGS();
        }

        /// <summary>
        /// Assigns the tagged lines, plus the counterparts that GetSelectedEntries1 found, to the
        /// ctgs row, then updates the grid.
        /// </summary>
        void TaoCTGS()
        {
            string selectedEntries = GetSelectedEntries1();
            if (selectedEntries == null)
                return;

            // Each id is quoted after any single quote is doubled: "5,9" becomes id IN ('5','9').
            string sqlCommand = string.Format("UPDATE ct00 SET ngay_lo = @ngay_lo, so_lo = @so_lo, stt_ctgs = @stt_ctgs WHERE id IN ('{0}')", 
                selectedEntries.Replace("'", "''").Replace(",", "','"));
            // A second statement in the same batch copies the new values onto counterpart lines,
            // which share stt_rec and stt_rec0 with a line now carrying @stt_ctgs but have
            // tk/tk_du and ps_no/ps_co swapped. Counterparts are set this way even when they were
            // not in the id list.
            sqlCommand += @"
UPDATE a SET stt_ctgs = b.stt_ctgs, ngay_lo = b.ngay_lo, so_lo = b.so_lo FROM ct00 a JOIN (SELECT * FROM ct00 WHERE stt_ctgs = @stt_ctgs) b ON a.stt_rec = b.stt_rec AND a.tk = b.tk_du AND a.tk_du = b.tk AND a.ps_no = b.ps_co AND a.ps_co = b.ps_no AND a.stt_rec0 = b.stt_rec0";

            Debug.WriteLine(string.Format("\n=========================\n{0}\n======================", sqlCommand));
            SqlCommand acmd = new SqlCommand(sqlCommand);
            acmd.CommandType = CommandType.Text;
            // The lot date is sent without its time, and a null lot number or stt_ctgs is sent as
            // empty text.
            acmd.Parameters.Add("@ngay_lo", SqlDbType.DateTime).Value = _ngay_lo.Date;
            acmd.Parameters.Add("@so_lo", SqlDbType.NVarChar).Value = _so_lo ?? "";
            acmd.Parameters.Add("@stt_ctgs", SqlDbType.VarChar).Value = _stt_ctgs ?? "";
            SysObj.ExcuteNonQuery(acmd);
            SetLot();
            ExMessageBox.Show(1080, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Makes the tag field of the line grid an editable check box, so lines can be tagged with
        /// the mouse as well as with Space; the layout must contain a tag field.
        /// </summary>
        void brw_DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field fieldSelected = oBrw.DataGrid.FieldLayouts[0].Fields["tag"];
            fieldSelected.Settings.EditAsType = typeof(bool);
            fieldSelected.Settings.EditorType = typeof(Infragistics.Windows.Editors.XamCheckEditor);
            fieldSelected.Settings.AllowEdit = true;
            oBrw.DataGrid.Focus();
        }

        /// <summary>
        /// Escape closes the window and marks the key handled. Ctrl+F4 and Ctrl+F8 are caught and
        /// do nothing here.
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
                        break;

                    case Key.F8:
                        break;
                }
            }
        }
        #endregion

        #region Browse button actions
        /// <summary>
        /// The same toggle as SelectEntry, on the line grid.
        /// </summary>
        void SelectEntry1()
        {
            DataRecord dr = oBrw.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord)
                return;

            Cell currCell = dr.Cells["tag"];
            if (currCell.Value == null || currCell.Value is DBNull)
                currCell.Value = false;
            else
                currCell.Value = !(bool)currCell.Value;
        }

        /// <summary>
        /// The same as SelectAll, on the line grid.
        /// </summary>
        void SelectAll1(bool tag)
        {
            DataRecord dr;
            for (int i = 0; i < oBrw.DataGrid.Records.Count; i++)
            {
                dr = oBrw.DataGrid.Records[i] as DataRecord;
                dr.Cells["tag"].Value = tag;
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }

        /// <summary>
        /// Returns the ids of the tagged lines, each followed by the ids of its counterpart lines,
        /// or shows a message and returns null when nothing is tagged. Counterparts are read from
        /// ct00 with the filters stored from the edit dialog.
        /// </summary>
        string GetSelectedEntries1()
        {
            // kết thúc chỉnh sửa 
            if (oBrw.DataGrid.ActiveCell != null)
                oBrw.DataGrid.ActiveCell.EndEditMode();
            // Ends the edit and commits the active record so a tag just set reaches dsF3.
            if ((oBrw.DataGrid.ActiveRecord != null))
                (oBrw.DataGrid.ActiveRecord as DataRecord).Update();

            DataRow[] foundRows = dsF3.Tables[0].Select("tag=true");

            if (!foundRows.Any())
            {
                ExMessageBox.Show(1085, SysObj,
                        "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!",
                         "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            string str2 = "";
            string tam = "";
            SqlCommand acmd = new SqlCommand();
            acmd.CommandType = CommandType.Text;
            // Dates enter as yyyyMMdd literals; every other filter is a parameter.
            string sql1 = "SELECT id, stt_rec, stt_rec0, tk, tk_du, ma_vv, ma_kh, ma_phi, nh_dk";
            sql1 = sql1 + " FROM ct00 WHERE ngay_ct >= '" + _ngay_ct1.ToString("yyyyMMdd") + "'" +
                 " AND ngay_ct <= '" + _ngay_ct2.ToString("yyyyMMdd") + "' ";

            // ma_ct values are comma separated, with one parameter each: "A,B" gives ma_ct
            // IN(@ma_ct0,@ma_ct1).
            if (_listMa_ct != "")
            {
                string[] listMa_ct = _listMa_ct.Split(',');
                string inList = "";
                for (int i = 0; i < listMa_ct.Length; i++)
                {
                    inList += ",@ma_ct" + i;
                    acmd.Parameters.Add("@ma_ct" + i, SqlDbType.VarChar).Value = listMa_ct[i];
                }
                sql1 = sql1 + " AND ma_ct IN(" + inList.Substring(1) + ")";
            }

            // The tk filter is matched as a prefix against the tk_du column.
            if (_tk != "")
            {
                sql1 = sql1 + " AND tk_du like @tk + '%'";
                acmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = _tk;
            }

            // tk_du is a comma list of prefixes matched against the tk column and joined with OR;
            // Substring(4) removes the leading " OR ". For "X,Y" the clause is (tk like @tk_du0 +
            // '%' OR tk like @tk_du1 + '%').
            if (_tk_du != "")
            {
                string[] listTk_du = _tk_du.Split(',');
                string likeList = "";
                for (int i = 0; i < listTk_du.Length; i++)
                {
                    likeList += " OR tk like @tk_du" + i + " + '%'";
                    acmd.Parameters.Add("@tk_du" + i, SqlDbType.VarChar).Value = listTk_du[i];
                }
                sql1 = sql1 + " AND (" + likeList.Substring(4) + ")";
            }

            if (_ma_vv != "")
            {
                sql1 = sql1 + " AND ma_vv = @ma_vv";
                acmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = _ma_vv;
            }

            // The static unit is matched as a prefix.
            if (_ma_dvcs != "") // 27Nov13-GLGSDKCT_KHAC_MA_CT
            {
                sql1 = sql1 + " AND ma_dvcs LIKE @ma_dvcs + '%'";
                acmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
            }

            // _loc chooses which lines count: 1 adds no clause, 2 keeps only lines without
            // stt_ctgs, and any other value keeps only lines that have one.
            if (_loc == 1) ;
            else if (_loc == 2) sql1 += " AND (stt_ctgs = '' OR stt_ctgs IS NULL)";
            else sql1 += " AND stt_ctgs != ''";

            Debug.WriteLine(sql1, "GetSelectedEntries1 command");
            acmd.CommandText = sql1;
            // The whole candidate set is read once, and each tagged line is then matched against
            // it in memory.
            DataTable tam2 = SysObj.ExcuteReader(acmd).Tables[0];

            for (int rIndex = 0; rIndex < foundRows.Length; rIndex++)
            {
                // Every tagged id is added, whether or not a counterpart is found.
                str2 = str2 + "," + foundRows[rIndex]["id"].ToString();

                if (tam2.Rows.Count > 0)
                {
                    // A counterpart shares stt_rec, stt_rec0 and nh_dk with the tagged line and
                    // has tk and tk_du swapped, so a tagged line with tk X and tk_du Y matches
                    // lines with tk Y and tk_du X. A tagged id 5 matched by id 6 yields "5,6", and
                    // if both are tagged an id appears twice.
                    tam = string.Format("stt_rec = '{0}' AND stt_rec0 = '{1}' AND tk = '{2}' AND tk_du = '{3}' AND nh_dk = '{4}'", 
                        foundRows[rIndex]["stt_rec"].ToString().Trim(),
                        foundRows[rIndex]["stt_rec0"].ToString().Trim(),
                        foundRows[rIndex]["tk_du"].ToString().Trim(),
                        foundRows[rIndex]["tk"].ToString().Trim(),
                        foundRows[rIndex]["nh_dk"].ToString());

                    DataRow[] foundRows1 = tam2.Select(tam);
                    if (foundRows1.Length > 0)
                    {
                        for (int i1 = 0; i1 < foundRows1.Length; i1++)
                            str2 = str2 + "," + foundRows1[i1]["id"].ToString();
                    }
                }
            }
            // At least one tagged id exists here, so the leading comma can be dropped.
            return str2.Substring(1);
        }

        /// <summary>
        /// The same selection as GetSelectedEntries1 without the counterpart lookup: only the
        /// tagged ids, comma separated.
        /// </summary>
        string GetSelectedEntries1_SUM()
        {
            // kết thúc chỉnh sửa 
            if (oBrw.DataGrid.ActiveCell != null)
                oBrw.DataGrid.ActiveCell.EndEditMode();
            if ((oBrw.DataGrid.ActiveRecord != null))
                (oBrw.DataGrid.ActiveRecord as DataRecord).Update();

            DataRow[] foundRows = dsF3.Tables[0].Select("tag = true");

            if (!foundRows.Any())
            {
                ExMessageBox.Show(1090, SysObj,
                        "Phải đánh dấu các CTGS trước khi thực hiện chức năng này!",
                         "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            string str2 = "";
            for (int rIndex = 0; rIndex < foundRows.Length; rIndex++)
            {
                str2 = str2 + "," + foundRows[rIndex]["id"].ToString();
            }
            return str2.Substring(1);
        }

        #endregion

        #region Hỗ trợ

        /// <summary>
        /// Builds a lot number from the trimmed stt, a slash, the two-digit month and the last two
        /// digits of the year: stt "7" with a month-3 date gives "7/03" followed by those year
        /// digits.
        /// </summary>
        public static string GetSo_lo(String stt, DateTime ngay)
        {
            string so_lo = string.Format("{0}/{1}{2}", stt.Trim(), ngay.Month.ToString().PadLeft(2, '0'), ngay.Year.ToString().Substring(2));
            return so_lo;
        }

        #endregion

        #endregion


    }
}
