/*
 * Runs a modal master-detail browse screen over two result tables from a stored procedure, where
 * the user can add, copy, view, edit and delete rows from toolbar buttons and function keys. Run
 * reads the period start date and menu row, then CallGridVouchers(true, ...) fills the shared
 * DataSourceReport, builds the FormBrowse2 window, wires its handlers and blocks in ShowDialog.
 * Each action handler reads the main grid's active record and then either opens a FrmCapNhat
 * dialog or runs SQL deletes. Afterwards it moves the selection by searching
 * DataSourceReport.Tables[0]. Refreshes rerun the static cmd from first load, so that load must
 * have built it first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Threading;

using System.Data.SqlClient;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

using SmErrorLib;
using LorlaNor;
using SmDefine;
using SmReport;
using JalroTra;


using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse2;

namespace COSXLSX.CODDNVL
{
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Menu row for Menu_Id, whose store_proc, VBrowse1, EBrowse1, bar and bar2 columns give
        /// the procedure name, grid titles and window title. Run opens nothing when it is null.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// The one browse window. Every handler goes through it, so each needs the first load to
        /// have assigned it.
        /// </summary>
        public static FormBrowse2 oBrowse;
        public static DateTime M_ngay_ct0, M_ngay_ks, M_NGAY_KY1;
        /// <summary>
        /// Public static mode flag. It holds Add, Copy, View or Edit while an update dialog is open
        /// and returns to None when the dialog closes.
        /// </summary>
        public static ActionTask _currentTask = ActionTask.None;
        public static FrmLoc _frmLoc;
        
        /// <summary>
        /// Holds tbMain, tbDetail and tag_Relation. Both load paths add tbMain first, which makes
        /// Tables[0] the main table used by the post-dialog lookups.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Stored so SetEnableButtonCopy can toggle it after loads and actions.
        /// </summary>
        static ToolBarButton btnCopy;

        public static int M_ROUND = 0;
        /// <summary>
        /// nYear holds the year of M_NGAY_KY1. Refreshes pass it with nKy, but the refresh path
        /// does not read either.
        /// </summary>
        public static int nYear, nKy;
        public static string sMalsx,sMaytcp;
        public override void Run()
        {
            StartupBase.Namespace = "COSXLSX.CODDNVL";
            try
            {
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                // This cast needs the stored value to be a boxed DateTime. Any other type throws
                // into the catch below and the screen is never shown.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // A null command row ends Run without opening anything.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo != null)
                {
                    nYear = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1")).Year;
                    // The first load always requests period 0 of the start date's year.
                    CallGridVouchers(true, Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1")).Year, 0);
                }
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return;
        }

        /// <summary>
        /// With isFirstLoad true, builds cmd from nam and ky, creates oBrowse, and returns only
        /// after the window closes. With false, reruns the stored cmd, ignoring nam and ky, and
        /// swaps fresh tables into the open window. Either way DataSourceReport ends holding
        /// tbMain, tbDetail and tag_Relation, and the Copy button update is queued. Exceptions go
        /// to ErrorLog.CatchMessage and are not rethrown.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, int nam,int ky)
        {
            try
            {
                if (isFirstLoad)
                {
                    string mainTitle = "", detailTitle = "";
                    string[] procedureName = CommandInfo["store_proc"].ToString().Split('|');
                    // The whole store_proc value is the command text. The procedure receives the
                    // year, the period and SysObj.M_ma_dvcs.
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;

                    // The result needs at least two tables: the first for the main grid and the
                    // second for the detail grid. Copy makes tables that are independent of
                    // dsReport, which is disposed when the block ends. They can then be added to
                    // DataSourceReport, since a DataTable may belong to only one DataSet.
                    using (DataSet dsReport = SysObj.ExcuteReader(cmd))
                    {
                        DataTable tbMain, tbDetail;
                        tbMain = dsReport.Tables[0].Copy();
                        tbDetail = dsReport.Tables[1].Copy();
                        
                        tbMain.TableName = "tbMain";
                        tbDetail.TableName = "tbDetail";

                        // Relations are cleared before tables because a DataSet will not drop a
                        // table that a relation still uses. The clearing also lets a repeated
                        // first load add tbMain and tbDetail without a duplicate-name error.
                        DataSourceReport.Relations.Clear();
                        DataSourceReport.Tables.Clear();
                        DataSourceReport.Tables.Add(tbMain);
                        DataSourceReport.Tables.Add(tbDetail);

                        DataColumn parentColumn = tbMain.Columns["tag"];
                        DataColumn childColumns = tbDetail.Columns["tag"];
                        string relationalName = "tag_Relation";
                        // Joins main and detail rows on tag. With createConstraints false there is
                        // no unique or foreign key constraint, so tag may repeat in tbMain and
                        // orphan detail rows are allowed.
                        DataRelation relation = new DataRelation(relationalName, parentColumn, childColumns, false);
                        DataSourceReport.Relations.Add(relation);

                        // The first two '|'-separated parts become the grid titles, so
                        // "Main|Detail" yields Main and Detail. Without a '|', arrayTitle[1]
                        // throws IndexOutOfRangeException. EBrowse1 applies only when M_LAN is
                        // exactly E.
                        string[] arrayTitle = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                        if (M_LAN == "E")
                            arrayTitle = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        mainTitle = arrayTitle[0];
                        detailTitle = arrayTitle[1];
                        // Receives both tables' DefaultViews and the tag column that links them.
                        oBrowse = new FormBrowse2(SysObj, tbMain.DefaultView, tbDetail.DefaultView, mainTitle, detailTitle, "tag");

                        oBrowse.Esc += new FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);
                        oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                        oBrowse.F2 += new FormBrowse2.GridKeyUp_F2(oBrowse_F2);
                        oBrowse.F3 += new FormBrowse2.GridKeyUp_F3(oBrowse_F3);
                        oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);
                        oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);
                        // The detail grid has its own key handler, so F3, F4 and F8 pressed there
                        // act on the main grid's active record.
                        oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += new KeyEventHandler(oBrowseCt_PreviewKeyDown);

                        // Main grid cells cannot be edited in place; changes go through the update
                        // dialog.
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                        // The window title uses bar only for M_LAN V and bar2 for anything else. A
                        // language that is neither V nor E therefore pairs VBrowse1 grid titles
                        // with the bar2 window title.
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                        (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = System.Windows.Visibility.Collapsed;
                        (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = System.Windows.Visibility.Collapsed;
                        (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = System.Windows.Visibility.Collapsed;
                        (oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button).Visibility = System.Windows.Visibility.Collapsed;
                        (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = System.Windows.Visibility.Collapsed;
                        (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = System.Windows.Visibility.Collapsed;


                        // These five buttons stand in for the six built-in ones hidden above. Each
                        // one's ToolTip shows its shortcut key.
                        ToolBarButton btnMoi = new ToolBarButton();
                        btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
                        btnMoi.Name = "btnMoi";
                        btnMoi.ToolTip = "F4";

                        btnMoi.ImagePath = "Images\\AddNew.png";
                        btnMoi.BorderBrush = null;
                        btnMoi.Click += btnMoi_Click;

                        // Ctrl+F4 is detected in the window-level preview, before the grids see
                        // the key.
                        oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                        btnCopy = new ToolBarButton();
                        btnCopy.Text = "Copy";
                        btnCopy.Name = "btnCopy";
                        btnCopy.ToolTip = "Ctrl + F4";
                        btnCopy.ImagePath = "Images\\Copy.png";
                        btnCopy.BorderBrush = null;
                        btnCopy.Click += btnCopy_Click;

                        ToolBarButton btnXem = new ToolBarButton();
                        btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
                        btnXem.Name = "btnXem";
                        btnXem.ToolTip = "F2";
                        btnXem.ImagePath = "Images\\View.png";
                        btnXem.BorderBrush = null;
                        btnXem.Click += btnXem_Click;

                        ToolBarButton btnSua = new ToolBarButton();
                        btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                        btnSua.Name = "btnSua";
                        btnSua.ToolTip = "F3";
                        btnSua.ImagePath = "Images\\Edit.png";
                        btnSua.BorderBrush = null;
                        btnSua.Click += btnSua_Click;

                        ToolBarButton btnXoa = new ToolBarButton();
                        btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
                        btnXoa.Name = "btnXoa";
                        btnXoa.ToolTip = "F8";
                        btnXoa.ImagePath = "Images\\Delete.png";
                        btnXoa.BorderBrush = null;
                        btnXoa.Click += btnXoa_Click;

                        // Inserting at indexes 0 to 4 puts btnMoi, btnSua, btnCopy, btnXem and
                        // btnXoa in front of the existing items. If tbReport is missing, the
                        // buttons exist but are never shown.
                        ToolBar toolbar = (oBrowse.frmBrw.ToolBar.FindName("tbReport") as System.Windows.Controls.ToolBar);
                        if (toolbar != null)
                        {
                            toolbar.Items.Insert(0, btnMoi);
                            toolbar.Items.Insert(1, btnSua);
                            toolbar.Items.Insert(2, btnCopy);
                            toolbar.Items.Insert(3, btnXem);
                            toolbar.Items.Insert(4, btnXoa);
                        }
                    }
                }
                else
                {
                    // Refresh path. Each Contains check lets it proceed when the relation or a
                    // table is absent. The relation goes first, because a table that a relation
                    // still references cannot be removed.
                    if (DataSourceReport.Relations.Contains("tag_Relation"))
                        DataSourceReport.Relations.Remove("tag_Relation");
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    // Reruns the first-load command with its original parameter values.
                    using (DataSet dsReport = SysObj.ExcuteReader(cmd))
                    {
                        DataTable tblMain = dsReport.Tables[0].Copy();
                        tblMain.TableName = "tbMain";

                        // Each grid and its FormBrowse2 view switch to the new table's
                        // DefaultView. The open window shows fresh data and keeps its handlers
                        // without being rebuilt.
                        oBrowse.frmBrw.oBrowse.DataSource = tblMain.DefaultView;
                        oBrowse.ObrowseView = tblMain.DefaultView;
                        DataSourceReport.Tables.Add(tblMain);

                        DataTable tblDetail = dsReport.Tables[1].Copy();
                        tblDetail.TableName = "tbDetail";

                        oBrowse.frmBrw.oBrowseCt.DataSource = tblDetail.DefaultView;
                        oBrowse.ObrowseViewCt = tblDetail.DefaultView;
                        DataSourceReport.Tables.Add(tblDetail);

                        // Rebuilds tag_Relation on the new tables so DataSourceReport keeps its
                        // first-load shape.
                        DataColumn parentColumn = tblMain.Columns["tag"];
                        DataColumn childColumns = tblDetail.Columns["tag"];
                        string relationalName = "tag_Relation";
                        DataRelation relation = new DataRelation(relationalName, parentColumn, childColumns, false);
                        DataSourceReport.Relations.Add(relation);
                    }
                }

                // Runs after either path so the Copy button follows the newly loaded row count.
                SetEnableButtonCopy();
                if (isFirstLoad)
                {
                    // Background priority means the focus call runs inside ShowDialog's message
                    // loop after the window has loaded and rendered.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.Focus();
                    }));

                    oBrowse.frmBrw.LanguageID = "COSXLSX.CODDNVL_2";
                    // Returns only when the browse window closes. All action handlers run while
                    // this call is blocked.
                    oBrowse.ShowDialog();
                    // When not hosted in ZalnoVel, closing this screen ends the whole
                    // application.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        /// <summary>
        /// Queues the check at Background priority so DataGrid.Records is read after the grid has
        /// absorbed a new data source. Zero records disables Copy and one or more enables it.
        /// </summary>
        static void SetEnableButtonCopy()
        {
            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0)
                    btnCopy.IsEnabled = false;
                else
                    btnCopy.IsEnabled = true;
            }));
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads live keyboard state, not e.Key, so the test passes whenever F4 and either Ctrl
            // key are held together.
            if (Keyboard.IsKeyDown(Key.F4))
            {
                if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    // Marked handled before V_Copy opens its modal dialog, so the key stops
                    // tunnelling to the grids.
                    e.Handled = true;
                    V_Copy();
                }
            }
        }

        static void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            V_Copy();
        }

        /// <summary>
        /// Opens the update dialog in Copy mode, seeded from the active main record, then selects
        /// the row that matches the dialog's final values. With no data record selected, the seeds
        /// stay empty strings. Only the mode flag distinguishes this from V_Moi.
        /// </summary>
        static void V_Copy()
        {

            _currentTask = ActionTask.Copy;
            DataRecord selectRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            Record currentRecord = oBrowse.frmBrw.oBrowse.ActiveRecord;
            string key = string.Empty;
            string ma_xn = string.Empty, so_ct = string.Empty, ngay_ct = string.Empty, voucher_no = string.Empty;

            int i_viindex = 0;
            if (selectRecord != null && selectRecord.RecordType == RecordType.DataRecord)
            {
                i_viindex = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                // Joins four columns with '_': ma_bpht PX1, so_lsx L01, ma_sp SP1 and ma_ytcp Y1
                // make "PX1_L01_SP1_Y1".
                key = selectRecord.Cells["ma_bpht"].Value.ToString() + '_' + selectRecord.Cells["so_lsx"].Value.ToString() + '_' + selectRecord.Cells["ma_sp"].Value.ToString()+ '_' +selectRecord.Cells["ma_ytcp"].Value.ToString();

                // Seeds are positional: ngay_ct holds ma_sp and voucher_no holds ma_ytcp, whatever
                // their names suggest.
                ma_xn = selectRecord.Cells["ma_bpht"].Value.ToString();
                so_ct = selectRecord.Cells["so_lsx"].Value.ToString();
                ngay_ct = selectRecord.Cells["ma_sp"].Value.ToString();
                voucher_no = selectRecord.Cells["ma_ytcp"].Value.ToString();
            }

            // The trailing true is used for Add, Copy and Edit; only View passes false.
            FrmCapNhat f = new FrmCapNhat(key, ma_xn, so_ct, ngay_ct, voucher_no, true);
            f.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Thêm NVL dở dang cho sản phẩm ban đầu" : "Add opening WIP material for products");
            f.ShowDialog();
            // The earlier index is thrown away. The search starts at 0, which is also the fallback
            // when nothing matches.
            i_viindex = 0;
            _currentTask = ActionTask.None;

            SetEnableButtonCopy();
            // Nothing here reloads data, so the search covers whatever tbMain holds when the
            // dialog closes. Only so_lsx, ma_sp and ma_bpht are compared, so rows that differ only
            // in ma_ytcp resolve to the first one.
            if (DataSourceReport.Tables[0].DefaultView.Count > 0) // Syvario den phieu vua them
            {
                for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                {
                    if (f.txtLSx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["so_lsx"].ToString().Trim())
                    && f.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim())
                    && f.txtMaPX.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_bpht"].ToString().Trim()))
                    {
                        i_viindex = i;
                        break;
                    }
                }
                // Treats grid record i as view row i, which holds only while the grid keeps
                // DefaultView order. The queued lambda reads i_viindex after the loop has set it.
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[i_viindex] as DataRecord;
                }));
            }
            // Ket thuc syvario den phieu vua them
        }

        static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();
        }

        /// <summary>
        /// The Edit and Delete buttons check FormBrowse2's ActiveRecord first. The F-key handlers
        /// skip this and rely on the checks inside the V_ methods.
        /// </summary>
        static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            V_Sua();
        }

        static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }

        static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            V_Xoa();
        }

        /// <summary>
        /// Add mode seeds the dialog from the active main record just as V_Copy does, so a new
        /// entry starts from the selected row's values when one is selected.
        /// </summary>
        public static void V_Moi()
        {
            _currentTask = ActionTask.Add;
            DataRecord selectRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            Record currentRecord = oBrowse.frmBrw.oBrowse.ActiveRecord;
            string key = string.Empty;
            string ma_xn = string.Empty, so_ct = string.Empty, ngay_ct = string.Empty, voucher_no = string.Empty;

            int i_viindex = 0;
            if (selectRecord != null && selectRecord.RecordType == RecordType.DataRecord)
            {
                i_viindex = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                key = selectRecord.Cells["ma_bpht"].Value.ToString() + '_' + selectRecord.Cells["so_lsx"].Value.ToString() + '_' + selectRecord.Cells["ma_sp"].Value.ToString() + '_' + selectRecord.Cells["ma_ytcp"].Value.ToString();
                ma_xn = selectRecord.Cells["ma_bpht"].Value.ToString();
                so_ct = selectRecord.Cells["so_lsx"].Value.ToString();
                ngay_ct = selectRecord.Cells["ma_sp"].Value.ToString();
                voucher_no = selectRecord.Cells["ma_ytcp"].Value.ToString();
            }

            FrmCapNhat f = new FrmCapNhat(key, ma_xn, so_ct, ngay_ct, voucher_no, true);
            f.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Thêm NVL dở dang cho sản phẩm ban đầu" : "Add opening WIP material for products");
            f.ShowDialog();
            _currentTask = ActionTask.None;

            i_viindex = 0;
            SetEnableButtonCopy();
            // Same lookup as after Copy: the first main row whose so_lsx, ma_sp and ma_bpht equal
            // the dialog's txtLSx, txtMaSp and txtMaPX text, otherwise row 0.
            if (DataSourceReport.Tables[0].DefaultView.Count > 0) // Syvario den phieu vua them
            {
                for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                {
                    if (f.txtLSx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["so_lsx"].ToString().Trim())
                    && f.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim())
                    && f.txtMaPX.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_bpht"].ToString().Trim()))
                    {
                        i_viindex = i;
                        break;
                    }
                }
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[i_viindex] as DataRecord;
                }));
            }
            // Ket thuc syvario den phieu vua them
        }

        /// <summary>
        /// View mode runs only with an active data record and passes false as the last argument.
        /// Afterwards it just refocuses the main grid, leaving the selection and the Copy button as
        /// they were.
        /// </summary>
        public static void V_Xem()
        {

            _currentTask = ActionTask.View;
            DataRecord selectRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            Record currentRecord = oBrowse.frmBrw.oBrowse.ActiveRecord;
            string key = string.Empty;
            string ma_xn = string.Empty, so_ct = string.Empty, ngay_ct = string.Empty, voucher_no = string.Empty;

            if (selectRecord != null && selectRecord.RecordType == RecordType.DataRecord)
            {
                int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                key = selectRecord.Cells["ma_bpht"].Value.ToString() + '_' + selectRecord.Cells["so_lsx"].Value.ToString() + '_' + selectRecord.Cells["ma_sp"].Value.ToString() + '_' + selectRecord.Cells["ma_ytcp"].Value.ToString();

                ma_xn = selectRecord.Cells["ma_bpht"].Value.ToString();
                so_ct = selectRecord.Cells["so_lsx"].Value.ToString();
                ngay_ct = selectRecord.Cells["ma_sp"].Value.ToString();
                voucher_no = selectRecord.Cells["ma_ytcp"].Value.ToString();
                FrmCapNhat f = new FrmCapNhat(key, ma_xn, so_ct, ngay_ct, voucher_no, false);
                f.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Xem NVL do dang cho san pham ban dau" : "View opening WIP material for products");
                f.ShowDialog();
                _currentTask = ActionTask.None;
                oBrowse.frmBrw.oBrowse.Focus();
            }
        }

        /// <summary>
        /// Edit mode needs an active data record. After the dialog it reselects the matching main
        /// row like the add paths do, but it leaves the Copy button alone.
        /// </summary>
        public static void V_Sua()
        {
            _currentTask = ActionTask.Edit;
            DataRecord selectRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            Record currentRecord = oBrowse.frmBrw.oBrowse.ActiveRecord;
            string key = string.Empty;
            string ma_xn = string.Empty, so_ct = string.Empty, ngay_ct = string.Empty, voucher_no = string.Empty;

            if (selectRecord != null && selectRecord.RecordType == RecordType.DataRecord)
            {
                int i_viindex = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                key = selectRecord.Cells["ma_bpht"].Value.ToString() + '_' + selectRecord.Cells["so_lsx"].Value.ToString() + '_' + selectRecord.Cells["ma_sp"].Value.ToString() + '_' + selectRecord.Cells["ma_ytcp"].Value.ToString();

                ma_xn = selectRecord.Cells["ma_bpht"].Value.ToString();
                so_ct = selectRecord.Cells["so_lsx"].Value.ToString();
                ngay_ct = selectRecord.Cells["ma_sp"].Value.ToString();
                voucher_no = selectRecord.Cells["ma_ytcp"].Value.ToString();
                FrmCapNhat f = new FrmCapNhat(key, ma_xn, so_ct, ngay_ct, voucher_no, true);
                f.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Sua NVL do dang cho san pham ban dau" : "Edit opening WIP material for products");
                f.ShowDialog();
                _currentTask = ActionTask.None;
                // Drops the row's own index, so the selection falls back to row 0 when the edited
                // keys match no row.
                i_viindex = 0;
                if (DataSourceReport.Tables[0].DefaultView.Count > 0) // Syvario den phieu vua sua
                {
                    for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                    {
                        if (f.txtLSx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["so_lsx"].ToString().Trim())
                        && f.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim())
                        && f.txtMaPX.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_bpht"].ToString().Trim()))
                        {
                            i_viindex = i;
                            break;
                        }
                    }
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[i_viindex] as DataRecord;
                    }));
                }
                // Ket thuc syvario den phieu vua sua
            }
        }

        /// <summary>
        /// Once the user answers Yes to a prompt that defaults to No, deletes the active record's
        /// rows from both tables. The filter uses the four key columns plus SysObj.M_ma_dvcs. It
        /// then reloads the grid and selects a neighbouring row.
        /// </summary>
        public static void V_Xoa()
        {
            string so_lsx = string.Empty, ma_sp = string.Empty, voucher_no = string.Empty, ma_xn = string.Empty;

            DataRecord selectRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (selectRecord != null && selectRecord.RecordType == RecordType.DataRecord
                && ExMessageBox.Show(1710, SysObj, "Có chắc chắn xóa không?", "Fast Accounting 11 .NET", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes
            )
            {

                ma_xn = selectRecord.Cells["ma_bpht"].Value.ToString();
                so_lsx = selectRecord.Cells["so_lsx"].Value.ToString();
                ma_sp = selectRecord.Cells["ma_sp"].Value.ToString();
                voucher_no = selectRecord.Cells["ma_ytcp"].Value.ToString();

                // Local to this method, so the static cmd used for refreshes is unaffected.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Delete [cosxlsx-cdvtsx] Where ma_bpht = @ma_bpht AND so_lsx = @Malsx and ma_sp = @Masp and ma_ytcp = @Ma_ytcp and ma_dvcs = @ma_dvcs";
                cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_xn;
                cmd.Parameters.Add("@Malsx", SqlDbType.VarChar).Value = so_lsx;
                cmd.Parameters.Add("@Masp", SqlDbType.VarChar).Value = ma_sp;
                cmd.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = voucher_no;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
                SysObj.ExcuteNonQuery(cmd);

                // A second, separate call with the same five-value filter. If it throws, the first
                // delete has already been carried out.
                SqlCommand cmd2 = new SqlCommand();
                cmd2.CommandText = "Delete [cosxlsx-cdvtsxph] Where ma_bpht = @ma_bpht AND so_lsx = @Malsx and ma_sp = @Masp and ma_ytcp = @Ma_ytcp and ma_dvcs = @ma_dvcs";
                cmd2.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_xn;
                cmd2.Parameters.Add("@Malsx", SqlDbType.VarChar).Value = so_lsx;
                cmd2.Parameters.Add("@Masp", SqlDbType.VarChar).Value = ma_sp;
                cmd2.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = voucher_no;
                cmd2.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = SysObj.M_ma_dvcs;
                SysObj.ExcuteNonQuery(cmd2);

                // Taken before the reload, while the deleted record is still listed in the grid.
                int row = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
                // Reruns the stored command; the refresh path ignores nYear and nKy.
                CallGridVouchers(false, nYear,nKy);
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Worked cases. Deleting visible row 3 of 10 leaves 9; since 9 > 3, index 2,
                    // the row above, becomes active. Deleting row 0 gives Math.Max(-1, 0) = 0, the
                    // new first row. Deleting row 9 of 10 leaves 9; 9 > 9 fails, so the last
                    // record is chosen. An empty grid gets null from LastOrDefault.
                    if (
                        oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > row
                    )
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(row - 1, 0));
                    else
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        // A further queued pass selects the last record again when the active
                        // record from the first pass has VisibleIndex -1.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null &&
                                oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1
                            )
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }
                }));

                // Queued behind the reselection above at the same priority, so it counts the
                // reloaded records.
                SetEnableButtonCopy();
            }
        }

        /// <summary>
        /// F3 edits, F4 adds and F8 deletes from the detail grid, all acting on the main grid's
        /// active record. The event is left unhandled, so the key continues on.
        /// </summary>
        static void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3) // Sua
            {
                V_Sua();
            }
            else if (e.Key == Key.F4)// Moi
            {
                V_Moi();
            }
            else if (e.Key == Key.F8)
            {
                V_Xoa();
            }
        }

        /// <summary>
        /// Each FormBrowse2 key event calls its V_ method directly: F8 deletes, F2 views, F3 edits
        /// and F4 adds.
        /// </summary>
        static void oBrowse_F8(object sender, EventArgs e)
        {
            V_Xoa();
        }

        static void oBrowse_F2(object sender, EventArgs e)
        {
            V_Xem();
        }

        static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }

        static void oBrowse_F4(object sender, EventArgs e)
        {
            V_Moi();
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Ctrl+R reruns the first-load command; the refresh path does not read these arguments.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, nYear,nKy);
        }

        /// <summary>
        /// Climbs the visual tree one recursive call per parent and returns the first Window,
        /// possibly obj itself. It returns null for a null obj or when the top is reached without
        /// finding a Window.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {

            if (obj == null)
                return null;
            if (obj is Window)
                return obj;
            return GetParent(VisualTreeHelper.GetParent(obj));
        }
    }
}
