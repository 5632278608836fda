/*
 * Runs a sale-invoice browse screen from start to finish. Run loads the menu command row and the
 * dmtthaihd table, then shows the FrmLoc filter dialog and copies its values into static filter
 * fields. LoadData then calls the SOImexInv_LoadData stored procedure with those filters. On the
 * first load it builds the master/detail FormBrowse2 grid, wires the key, drill-down and toolbar
 * handlers, and shows the grid modally. Later loads (Ctrl+L with new filters, Ctrl+R, or after a
 * FrmMain dialog returns true) reuse the same statics and only swap the grid's data sources, while
 * Reload refreshes a single invoice in place. Rows are selected through a boolean "chon" column,
 * which delete and XML download both read. All state is static, so handlers assume LoadData(true)
 * has already initialized obrowse.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using SeldaVia;
using SmVcLib4;
using SOImexInv.Componentes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using ExMessageBox = DalnoLio.ExMessageBox;
using Sql = DalnoLio.Sql;
using Sys = DalnoLio.Sys;
using SysFunc = LorlaNor.SysFunc;

namespace SOImexInv
{
    public class StartUp : DalnoLio.StartupBase
    {
        /// <summary>
        /// Shared browse form that every handler reads the grid through. Its frmBrw and DataGrid
        /// are usable only after InitFormBrowse runs inside LoadData(true).
        /// </summary>
        internal static FormBrowse2 obrowse = new FormBrowse2();
        public static SmDefine.ActionTask currActionTask = default(SmDefine.ActionTask);
        /// <summary>
        /// Set in Run from the command row's bar or bar2 column after Cat_Dau, and applied to the
        /// browse window on first load.
        /// </summary>
        static string Title = "";
        public static DataTable _tableFields = null;
        /// <summary>
        /// Menu command row for Menu_Id. It supplies the window title columns and the
        /// vbrowse1/ebrowse1 caption pair used on first load.
        /// </summary>
        static DataRow CommandInfo = null;
        public static string TempPath = Path.GetTempPath();
        /// <summary>
        /// Loaded once in Run with every row of dmtthaihd ordered by stt, and exposed publicly.
        /// </summary>
        public static DataTable dmtthaihd = null;
        internal static string Ma_dvcs = "";
        /// <summary>
        /// Holds "0" until a filter dialog is confirmed, after which it holds the trimmed text of
        /// the status combo's value.
        /// </summary>
        internal static string Trang_thai_hd ="0";
        /// <summary>
        /// Backing cache for Dmnt; it stays null until the first read.
        /// </summary>
        private static DataTable _dmnt = null;

        /// <summary>
        /// Filter values shared by LoadData and Reload, so a Reload repeats the last confirmed
        /// filter. A null date is sent as DBNull, and the text fields hold trimmed dialog text.
        /// </summary>
        public static DateTime? Ngay_ct1;
        public static DateTime? Ngay_ct2;
        internal static string So_ct1;
        internal static string So_ct2;
        internal static string Kh_mau_hd;
        internal static string So_seri;
        internal static string Mst_mua;
        internal static string Ma_kh_mua;
        /// <summary>
        /// Replaced with a new command on each LoadData call; several other methods declare a local
        /// of the same name that shadows it.
        /// </summary>
        private static SqlCommand cmdQuery;

        /// <summary>
        /// Cancelling the filter dialog returns without loading anything. LoadData(true) blocks
        /// inside the browse ShowDialog, so Environment.Exit runs only after the browse window
        /// closes. Any exception along the way goes to ErrorLog.CatchMessage.
        /// </summary>
        public override void Run()
        {
            try
            {
                DalnoLio.StartupBase.Namespace = "SOImexInv";
                // Loaded before Title and before LoadData, which both index into this row.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(DalnoLio.StartupBase.Menu_Id);
                dmtthaihd = Sql.ExcuteReader("SELECT * FROM dmtthaihd ORDER BY stt").Tables[0];

                Ma_dvcs = DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim();
                DalnoLio.StartupBase.Ma_ct = "HDV";
                Title = SysFunc.Cat_Dau((CommandInfo[DalnoLio.StartupBase.IsVie ? "bar" : "bar2"]).ToString().Trim());
                FrmLoc frm = new FrmLoc();
                if (frm.ShowDialog() != true) return;
                // Both dates are reset first so an emptied date box clears the previous value; for
                // example, filling only the first date leaves Ngay_ct2 null, which is later sent
                // as DBNull.
                Ngay_ct1 = Ngay_ct2 = null;
                if (frm.txtNgay_ct1.Value != null) Ngay_ct1 = (DateTime)frm.txtNgay_ct1.Value;
                if (frm.txtNgay_ct2.Value != null) Ngay_ct2 = (DateTime)frm.txtNgay_ct2.Value;
                So_ct1 = frm.txtSo_ct1.Text.Trim();
                So_ct2 = frm.txtSo_ct2.Text.Trim();
                Ma_dvcs = frm.txtMa_dvcs.Text.Trim();
                Kh_mau_hd = frm.txtKh_mau_hd.Text.Trim();
                So_seri = frm.txtSo_seri.Text.Trim();
                Mst_mua = frm.txtMst_mua.Text.Trim();
                Ma_kh_mua = frm.txtMa_kh.Text.Trim();
                Trang_thai_hd = frm.cbTrang_thai_hd.Value.ToString().Trim();

                // The rounding settings are copied into StartUpTrans before any data loads.
                // Convert.ToInt32 throws on a non-numeric variable, and the catch block logs it.
                StartUpTrans.M_ROUND = Convert.ToInt32(Sys.Var["M_ROUND"]);
                StartUpTrans.M_ROUND_NT = Convert.ToInt32(Sys.Var["M_ROUND_NT"]);
                StartUpTrans.M_ROUND_GIA = Convert.ToInt32(Sys.Var["M_ROUND_GIA"]);
                StartUpTrans.M_ROUND_GIA_NT = Convert.ToInt32(Sys.Var["M_ROUND_GIA_NT"]);

                LoadData(true);
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs every time a field layout initializes. It gives so_ct_kt in the first layout a
        /// read-only editor built on BrowseHelper.LinkVcCellStyle, and assumes that field exists in
        /// that layout.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            var dataGrid = sender as XamDataGrid;

            var so_vcStyle = new Style(typeof(XamTextEditor), BrowseHelper.LinkVcCellStyle);
            so_vcStyle.Setters.Add(new Setter(XamTextEditor.IsReadOnlyProperty, true));
            dataGrid.FieldLayouts[0].Fields["so_ct_kt"].Settings.EditorStyle = so_vcStyle;
        }

        /// <summary>
        /// Registered through DrillDownFunc.Registry. so_ct_kt, link_tracuu and any unlisted field
        /// end with e.Handle set to true, while ma_kh, ma_vt and ma_nt return early with e.Handle
        /// false.
        /// </summary>
        private static void DrillDown(Object sender, DrillDownArgs e)
        {
            switch (e.Field.Name)
            {
                case "so_ct_kt":
                    {
                        DataRowView rv = e.Record.DataItem as DataRowView;
                        var stt_rec = rv["stt_rec_kt"].ToString().Trim();
                        var ma_ct = rv["ma_ct_kt"].ToString().Trim();
                        // Opens the linked voucher only when stt_rec_kt is non-blank; a blank
                        // value does nothing but still counts as handled.
                        if (stt_rec != "")
                            SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);

                        break;
                    }
                case "link_tracuu":
                    {
                        string url = e.Record.Cells["link_tracuu"].Value.ToString().Trim();
                        Uri uri;
                        // Only absolute http or https addresses are launched; relative text or any
                        // other scheme, such as file, is ignored silently.
                        if (!string.IsNullOrEmpty(url)
                            && Uri.TryCreate(url, UriKind.Absolute, out uri)
                            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                            System.Diagnostics.Process.Start(uri.AbsoluteUri);
                        break;
                    }
                case "ma_kh":
                case "ma_vt":
                case "ma_nt":
                    e.Handle = false;
                    return;
            }

            e.Handle = true;
        }

        /// <summary>
        /// Focuses the toolbar, then defers focus on its first item to Background priority so it
        /// runs after pending layout work. After InitToolbar that first item is the refresh button.
        /// </summary>
        private static void SetToolbarFocus()
        {
            var tbReport = obrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (tbReport == null) return;
            var btn = tbReport.Items[0] as ToolBarButton;
            obrowse.frmBrw.ToolBar.Focus();
            tbReport.Dispatcher.BeginInvoke(new Action(() =>
            {
                btn.Focus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Uses unmodified F2 for view, F8 for delete and Space to toggle the active row, plus
        /// Ctrl+A to select all and Ctrl+U to clear. e.Handled is never set, so the keys still
        /// reach the grid.
        /// </summary>
        private static void FrmBrw_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F2:
                        btnView_Click(null, null);
                        break;
                    case Key.F8:
                        btnXoa_Click(null, null);
                        break;
                    case Key.Space:
                        SelectOne();
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Touches only records that pass the grid's current filter, so hidden rows keep their
        /// "chon" value. It returns early when the grid has no records.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            if (obrowse.DataGrid.Records.Count == 0) return;

            var result = obrowse.DataGrid.RecordManager.GetFilteredInDataRecords();
            foreach (DataRecord record in result)
            {
                DataRowView dr = record.DataItem as DataRowView;
                dr["chon"] = tag;
            }
        }

        private static void SelectOne()
        {
            if (obrowse.DataGrid.ActiveRecord == null) return;
            DataRecord dataRecord = obrowse.DataGrid.ActiveRecord as DataRecord;
            // Skips a missing data item and the filter row, which is a DataRecord but not an
            // invoice.
            if (dataRecord == null || dataRecord.DataItem == null || dataRecord is FilterRecord) return;
            DataRowView dataRowView = dataRecord.DataItem as DataRowView;
            bool currValue = (bool)dataRowView["chon"];
            dataRowView["chon"] = !currValue;
        }

        /// <summary>
        /// Builds the custom buttons and hides Edit, Detail and Option. It removes the stock
        /// Refresh, Export, Print, Calculator and Filter items, then reinserts everything at fixed
        /// indexes so these items come before any remaining original ones.
        /// </summary>
        private static void InitToolbar()
        {
            var toolBar = obrowse.frmBrw.ToolBar;

            var tbReport = toolBar.FindName("tbReport") as ToolBar;
            if (tbReport != null)
            {
                #region  Khai báo button

                // View and Note are enabled only when the view has rows at build time;
                // LoadData(false) later updates View through UpdateToolbarState.
                ToolBarButton btnXem = new ToolBarButton()
                {
                    Text = "Xem",
                    Text2 = "View",
                    Name = "btnView",
                    ToolTip = "F2",
                    ImagePath = @"Images\View.png",
                    BorderBrush = null,
                    IsEnabled = (obrowse.ObrowseView.Count > 0)
                };
                btnXem.Click += btnView_Click;


                ToolBarButton btnNote = new ToolBarButton()
                {
                    Text = "Ghi chú",
                    Text2 = "Note",
                    Name = "btnNote",
                    ToolTip = "F4",
                    ImagePath = @"Images\AddNew.png",
                    BorderBrush = null,
                    IsEnabled = (obrowse.ObrowseView.Count > 0)
                };
                btnNote.Click += btnNote_Click;

                ToolBarButton btnXoa = new ToolBarButton()
                {
                    Text = "Xóa",
                    Text2 = "Delete",
                    Name = "btnXoa",
                    ToolTip = "F8",
                    ImagePath = @"Images\Delete.png",
                    BorderBrush = null
                };
                btnXoa.Click += btnXoa_Click;

                ToolBarButton btnXuly = new ToolBarButton()
                {
                    Text = "Xử lý",
                    Text2 = "Action",
                    Name = "btnXuly",
                    ToolTip = "F3",
                    ImagePath = @"Images\flash.png",
                    BorderBrush = null,
                    ContextMenu = new Componentes.ActionMenu()
                };
                btnXuly.Click += btnXuly_Click;

                ToolBarButton btnTaiXML = new ToolBarButton()
                {
                    Text = "Tải XML",
                    Text2 = "Download XML",
                    Name = "btnTaiXML",
                    ImagePath = @"Images\hinh49.jpg",
                    BorderBrush = null
                };
                btnTaiXML.Click += btnTaiXML_Click;

                ToolBarButton btnTaoChungTu = new ToolBarButton()
                {
                    Text = "Lập c.từ",
                    Text2 = "Create Voucher",
                    Name = "btnTaoChungTu",
                    ImagePath = @"Images\Edit.png",
                    BorderBrush = null,
                    ContextMenu = new Componentes.VoucherMenu()
                };
                // Shares btnXuly_Click, so this button also just opens its own context menu, here
                // a VoucherMenu.
                btnTaoChungTu.Click += btnXuly_Click;

                var btnSua = toolBar.FindName("btnEdit") as Button;
                btnSua.Visibility = Visibility.Collapsed;
                var btnCopy = toolBar.FindName("btnDetail") as Button;
                btnCopy.Visibility = Visibility.Collapsed;
                var btnOption = toolBar.FindName("btnOption") as Button;
                btnOption.Visibility = Visibility.Collapsed;

                var btnRefresh = toolBar.FindName("btnRefresh") as ToolBarButton;
                var btnExport = toolBar.FindName("btnExport") as ToolBarButton;
                var btnPrint = toolBar.FindName("btnPrint") as ToolBarButton;
                var btnCalculator = toolBar.FindName("btnCalculator") as ToolBarButton;
                var btnFilter = toolBar.FindName("btnFilter") as ToolBarButton;

                tbReport.Items.Remove(btnExport);
                tbReport.Items.Remove(btnCalculator);
                tbReport.Items.Remove(btnPrint);
                tbReport.Items.Remove(btnFilter);
                btnFilter.Text = "Tìm";

                btnPrint.IsEnabled = (obrowse.ObrowseView.Count > 0);
                if (btnRefresh != null)
                {
                    tbReport.Items.Remove(btnRefresh);
                }

                #endregion
                // Resulting order: Refresh, Note, Delete, Print, View, Find, Action, Download XML,
                // Create Voucher, Export, Calculator.
                tbReport.Items.Insert(0, btnRefresh);
                tbReport.Items.Insert(1, btnNote);
                tbReport.Items.Insert(2, btnXoa);
                tbReport.Items.Insert(3, btnPrint);
                tbReport.Items.Insert(4, btnXem);
                tbReport.Items.Insert(5, btnFilter);
                tbReport.Items.Insert(6, btnXuly);
                tbReport.Items.Insert(7, btnTaiXML);
                tbReport.Items.Insert(8, btnTaoChungTu);
                tbReport.Items.Insert(9, btnExport);
                tbReport.Items.Insert(10, btnCalculator);
            }
        }

        /// <summary>
        /// Opens the sender's own context menu. A null or non-Button sender does nothing.
        /// </summary>
        private static void btnXuly_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            btn.ContextMenu.IsOpen = true;
        }

        private static void btnView_Click(object sender, RoutedEventArgs e)
        {
            showWindow(SmDefine.ActionTask.View);
        }

        /// <summary>
        /// The Note button opens FrmMain in Edit mode, so it needs Edit permission.
        /// </summary>
        private static void btnNote_Click(object sender, RoutedEventArgs e)
        {
            showWindow(SmDefine.ActionTask.Edit);
        }

        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Repeats Run's filter capture but reloads into the open browse with LoadData(false).
        /// Cancelling keeps the current data and filters.
        /// </summary>
        private static void obrowse_CTRL_L(Object sender, EventArgs e)
        {
            FrmLoc frm = new FrmLoc();
            if (frm.ShowDialog() != true) return;
            Ngay_ct1 = Ngay_ct2 = null;
            if (frm.txtNgay_ct1.Value != null) Ngay_ct1 = (DateTime)frm.txtNgay_ct1.Value;
            if (frm.txtNgay_ct2.Value != null) Ngay_ct2 = (DateTime)frm.txtNgay_ct2.Value;
            So_ct1 = frm.txtSo_ct1.Text.Trim();
            So_ct2 = frm.txtSo_ct2.Text.Trim();
            Ma_dvcs = frm.txtMa_dvcs.Text.Trim();
            Kh_mau_hd = frm.txtKh_mau_hd.Text.Trim();
            So_seri = frm.txtSo_seri.Text.Trim();
            Mst_mua = frm.txtMst_mua.Text.Trim();
            Ma_kh_mua = frm.txtMa_kh.Text.Trim();
            Trang_thai_hd = frm.cbTrang_thai_hd.Value.ToString().Trim();
            LoadData(false);
        }

        /// <summary>
        /// Reloads with the filters already stored.
        /// </summary>
        private static void oBrowse_CTRL_R(Object sender, EventArgs e)
        {
            LoadData(false);
        }

        /// <summary>
        /// Enables or disables the items named btnView, btnPrint, btnSua and btnCopy based on
        /// whether any rows exist; all other buttons are left as they are.
        /// </summary>
        private static void UpdateToolbarState(bool hasitem)
        {
            var tbReport = obrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (tbReport == null) return;
            foreach (ToolBarButton btn in tbReport.Items)
            {
                if (btn == null) continue;
                switch (btn.Name)
                {
                    case "btnSua":
                    case "btnCopy":
                    case "btnView":
                    case "btnPrint":
                        btn.IsEnabled = hasitem;
                        break;
                }
            }
        }

        /// <summary>
        /// Commits the active edit first so a just-clicked checkbox reaches its row. It then
        /// refuses when nothing is selected, when any selected row belongs to another unit than the
        /// logged-in one, or when IsHtkt reports any selected invoice as posted. Only after those
        /// checks does it ask for confirmation.
        /// </summary>
        private static void Xoa()
        {
            obrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var selected = obrowse.DataGrid.DataSource.Cast<DataRowView>().Where(x => (bool)x["chon"]).ToArray();
            if (selected.Length == 0)
            {
                DalnoLio.ExMessageBox.Show(1233, "Chưa chọn hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            string ma_dvcs = DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim();
            if(selected.Any(x => x["ma_dvcs"].ToString().Trim() != ma_dvcs))
            {
                DalnoLio.ExMessageBox.Show(322, "Hóa đơn không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Builds an unquoted list for IsHtkt; for example, ids 12 and 15 give "12,15".
            string lstId = string.Join(",",selected.Select(x=> x["id_hd"].ToString()).ToArray());
            if (IsHtkt(lstId))
            {
                ExMessageBox.Show(StartupBase.M_LAN.Equals("V") ? "Hóa đơn đã được hạch toán kế toán, không được xóa." : "Invoices have been recorded, cannot be deleted", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }

            if (ExMessageBox.Show(8002, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No) == MessageBoxResult.No) return;

            // Each id is quoted, so ids 12 and 15 become "('12','15')" for SOImexInv_DelBulk. Rows
            // are deleted from the grid view before the procedure runs.
            List<string> lstId_1 = new List<string>();
            foreach (var record in selected)
            {
                lstId_1.Add($"'{record["id_hd"]}'");
                record.Delete();
            }

            string command = "(" + string.Join(",", lstId_1) + ")";
            SqlCommand cmdQuery = new SqlCommand("dbo.SOImexInv_DelBulk @Id_hd_list");
            cmdQuery.Parameters.Add("@Id_hd_list", SqlDbType.VarChar).Value = command;

            Sql.ExcuteNonQuery(cmdQuery);
            // Renumbering is deferred to Background so it runs after the grid has processed the
            // deletions; for example, deleting the second of three rows leaves stt values 1 and 2.
            obrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataView dt = obrowse.DataGrid.DataSource as DataView;
                if (dt.Count == 0) return;
                int stt = 1;
                foreach (DataRowView rowView in dt)
                {
                    rowView["stt"] = stt++;
                }
            }), DispatcherPriority.Background);
        }

        #region DinhKemHddr
        /// <summary>
        /// Asks Hddr_GetFileToDownload for the file row of the given id and type. It builds a local
        /// path under AppPath\Hddr from file_name and lets Hddr.SynchroFile align that file with
        /// hash_code. It returns "" when no row comes back, and any exception is swallowed,
        /// returning whatever path was already set, so callers check File.Exists.
        /// </summary>
        public static string DownloadFile(string id_hd, string type)
        {
            string filePath = "";
            try
            {
                SqlCommand cmdQuery = new SqlCommand("EXEC dbo.Hddr_GetFileToDownload @Id_hd, @Type");
                cmdQuery.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                cmdQuery.Parameters.Add("@Type", SqlDbType.VarChar).Value = type;
                DataSet dataSet = Sql.ExcuteReader(cmdQuery);
                if (dataSet.Tables[0].Rows.Count == 0) return filePath;
                DataRow row = dataSet.Tables[0].Rows[0];
                filePath = Path.Combine(Sys.Env.AppPath, "Hddr", row["file_name"].ToString());
                string hash_code = row["hash_code"].ToString();
                Hddr.SynchroFile((int)row["id"], filePath, hash_code);
            }
            catch (Exception)
            {
            }
            return filePath;
        }

        /// <summary>
        /// Returns true when the procedure's scalar is non-null and not blank. A missing result
        /// gives false, and a DBNull result also gives false because its text is empty.
        /// </summary>
        internal static bool IsHtkt(string lstId)
        {
            SqlCommand cmdQuery = new SqlCommand("EXEC SOImexInv_IsHtkt @LstId");
            cmdQuery.Parameters.Add("@LstId", SqlDbType.VarChar).Value = lstId;
            var result = Sql.ExcuteScalar(cmdQuery);
            return result != null && result.ToString().Trim() != "";
        }

        /// <summary>
        /// View and any mode other than Edit or Add fall through to the information title.
        /// </summary>
        internal static string GetTitle(SmDefine.ActionTask mode)
        {
            switch (mode)
            {
                case SmDefine.ActionTask.Edit:
                    return StartupBase.IsVie ? "Sua hoa don dau ra" : "Edit sale invoice";
                case SmDefine.ActionTask.Add:
                    return StartupBase.IsVie ? "Them hoa don dau ra" : "Add sale invoice";
                default:
                    return StartupBase.IsVie ? "Thong tin hoa don dau ra" : "Sale invoice information";
            }
        }

        /// <summary>
        /// Checks permission for the requested mode before reading the active row's id_hd. With no
        /// active record the id stays "", which the overload rejects for every mode except Add.
        /// </summary>
        private static void showWindow(SmDefine.ActionTask mode)
        {
            if (!SysFunc.CheckPermission(mode, StartupBase.Menu_Id))
            {
                ExMessageBox.Show(1345, $"Không có quyền [{GetTitle(mode).ToLower()}]!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var id_hd = "";
            if (obrowse.ActiveRecord != null)
            {
                var rec = obrowse.ActiveRecord;
                var drv = rec.DataItem as DataRowView;
                id_hd = drv["id_hd"].ToString();
            }

            showWindow(mode, id_hd);
        }

        private static void showWindow(SmDefine.ActionTask mode, string id_hd)
        {
            if (mode != SmDefine.ActionTask.Add && string.IsNullOrEmpty(id_hd)) return;

            var frmMain = new FrmMain(id_hd, mode)
            {
                Title = GetTitle(mode)
            };

            // The list reloads only when FrmMain returns true; a cancelled dialog leaves the grid
            // untouched.
            if (frmMain.ShowDialog() != true) return;
            LoadData(false);
        }

        /// <summary>
        /// Returns "" when the scalar is null; otherwise it returns the scalar's text.
        /// </summary>
        public static string GetToken(string user)
        {
            SqlCommand cmdQuery = new SqlCommand("EXEC SOImexInv_GetToken @User");
            cmdQuery.Parameters.Add("@User", SqlDbType.VarChar).Value = user;
            object scalar = Sql.ExcuteScalar(cmdQuery);
            if (scalar == null) return "";
            return scalar.ToString();
        }
        /// <summary>
        /// Shows a warning dialog with only an OK button at the given size, and returns the button
        /// result. LoadData uses it at 440 by 50 for its notice.
        /// </summary>
        internal static MessageBoxResult Show(string msg, double width, double height)
        {
            DalnoLio.MsgDialog msgDialog = new DalnoLio.MsgDialog(msg, Sys.Var.M_FAST_VER);
            msgDialog.SetMessageIcon(MessageBoxImage.Warning);
            msgDialog.SetMessageButton(MessageBoxButton.OK, StartupBase.M_LAN);
            msgDialog.SetMessageDefaultButton(MessageBoxResult.OK);
            msgDialog.SetSize(width, height);
            msgDialog.ShowDialog();
            return msgDialog.ButtonResult;
        }

        /// <summary>
        /// Queries on first access and reuses the result afterward. Nothing clears the cache, so it
        /// reflects the table as it was at that first read.
        /// </summary>
        public static DataTable Dmnt
        {
            get
            {
                if (_dmnt != null) return _dmnt;
                _dmnt = GetDmnt();
                return _dmnt;
            }
        }

        /// <summary>
        /// Returns every dmnt row plus two constant columns: ma_nt0 from M_MA_NT0 and read_num_type
        /// from the M_READ_NUM option. Copy detaches the table from its DataSet before it is
        /// renamed TableNTInfo.
        /// </summary>
        public static DataTable GetDmnt()
        {
            var cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            return dt;
        }

        private static void btnTaiXML_Click(object sender, RoutedEventArgs e)
        {
            DownloadXML();
        }

        /// <summary>
        /// Commits any pending edit and clears the active cell so a pending checkbox change is
        /// stored in "chon" before selected rows are read. Cancelling the folder dialog does
        /// nothing.
        /// </summary>
        private static void DownloadXML()
        {
            // 1. Commit Grid 
            obrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Infragistics.Windows.DataPresenter.Cell cell = obrowse.DataGrid.ActiveCell;
            obrowse.DataGrid.ActiveCell = null;

            // 2. Lấy danh sách được chọn
            var dt = obrowse.DataGrid.DataSource as DataView;
            var selected = dt.Cast<DataRowView>().Where(x => (bool)x["chon"]).ToArray();
            if (selected.Length == 0)
            {
                DalnoLio.ExMessageBox.Show(1233, "Chưa chọn hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // 3. Chọn thư mục lưu
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (StartupBase.IsVie) dialog.Description = "Chọn thư mục để lưu file XML";
                else dialog.Description = "Select folder to save XML files";

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string destFolder = dialog.SelectedPath;

                    var progressWindow = new Componentes.ProgressWindow();
                    progressWindow.Show();

                    int total = selected.Length;
                    int processed = 0;

                    foreach (var rv in selected)
                    {
                        // Type "1" is requested here, while F7 asks Hddv for type "2".
                        string tempFilePath = DownloadFile(rv["id_hd"].ToString().Trim(), "1");

                        if (!string.IsNullOrEmpty(tempFilePath) && File.Exists(tempFilePath))
                        {
                            // Rename for easy reading: MST_SOCT_NGAY.xml
                            string fileName = $"{rv["mst_ban"]?.ToString()}_{rv["so_ct0"].ToString().Trim()}_{((DateTime)rv["ngay_ct0"]).ToString("ddMMyyyy")}.xml";
                            string destPath = Path.Combine(destFolder, fileName);

                            File.Copy(tempFilePath, destPath, true);
                        }

                        // Invoices with no local file are skipped but still counted, so the
                        // progress bar always reaches the total.
                        processed++;
                        progressWindow.UpdateProgress(processed, total);
                        // DoEvents lets the progress window repaint, since the loop runs on the UI
                        // thread.
                        System.Windows.Forms.Application.DoEvents();
                    }

                    progressWindow.Close();
                    DalnoLio.ExMessageBox.Show(170, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        /// <summary>
        /// Opens the active invoice's type "2" file with the shell's default handler. When no file
        /// path comes back, it loads the voucher through SOImexInv_LoadVc and renders it with
        /// InvoiceHelper.DisplayInvoice, logging any error.
        /// </summary>
        private static void Obrowse_F7(Object sender, EventArgs e)
        {
            string id_hd = GetId_hd();
            if (id_hd == "") return;
            string fileLink = Hddv.DownloadFile(id_hd, "2");
            if (string.IsNullOrEmpty(fileLink))
            {
                try
                {
                    SqlCommand cmdQuery = new SqlCommand("EXEC SOImexInv_LoadVc @Id_hd");
                    cmdQuery.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                    DataSet rulStructure = Sql.ExcuteReader(cmdQuery);

                    InvoiceHelper.DisplayInvoice(rulStructure);
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else System.Diagnostics.Process.Start(fileLink);
        }

        /// <summary>
        /// Returns "" when no record is active, which callers treat as "do nothing".
        /// </summary>
        private static string GetId_hd()
        {
            if (obrowse.ActiveRecord == null) return "";
            var rec = obrowse.ActiveRecord;
            DataRowView rv = rec.DataItem as DataRowView;
            var id_hd = rv["id_hd"].ToString().Trim();
            return id_hd;
        }
        #endregion
        public static void LoadData(bool IsFirstLoad)
        {
            cmdQuery = new SqlCommand("SOImexInv_LoadData");
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = Ngay_ct1.HasValue ? Ngay_ct1 : (object)DBNull.Value;
            cmdQuery.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = Ngay_ct2.HasValue ? Ngay_ct2 : (object)DBNull.Value;

            cmdQuery.Parameters.Add("@So_ct1", SqlDbType.VarChar).Value = So_ct1;
            cmdQuery.Parameters.Add("@So_ct2", SqlDbType.VarChar).Value = So_ct2;
            cmdQuery.Parameters.Add("@Kh_mau_hd", SqlDbType.VarChar).Value = Kh_mau_hd;
            cmdQuery.Parameters.Add("@So_seri", SqlDbType.VarChar).Value = So_seri;
            cmdQuery.Parameters.Add("@Mst_mua", SqlDbType.VarChar).Value = Mst_mua;
            cmdQuery.Parameters.Add("@Ma_kh_mua", SqlDbType.VarChar).Value = Ma_kh_mua;
            cmdQuery.Parameters.Add("@Trang_thai_hd", SqlDbType.VarChar).Value = Trang_thai_hd;
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmdQuery.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = "";
            DataSet dataSet = Sql.ExcuteReader(cmdQuery);
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                System.Environment.Exit(0);
                return;
            }

            DataTable dtMain = dataSet.Tables[0];
            DataTable dtDetail = dataSet.Tables[1];
            dtMain.TableName = "tbPh";
            dtDetail.TableName = "tbCt";

            DataColumn parentColumn = dtMain.Columns["id_hd"];
            DataColumn childColumn = dtDetail.Columns["id_hd"];
            string relationName = "Stt_rec_Relation";
            // The final false creates no constraints, so detail rows whose id_hd has no header do
            // not raise an error.
            DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
            dataSet.Relations.Add(relation);
            
            // Handlers are wired only on the first load; repeating this on reloads would subscribe
            // them again and run each action several times.
            if (IsFirstLoad)
            {
                // The caption text is split on '|', so for example "Invoices|Lines" gives the
                // master and detail captions. It needs at least one '|'.
                string[] captions = (CommandInfo[StartupBase.IsVie ? "vbrowse1" : "ebrowse1"]).ToString().Trim().Split('|');
                string captionMaster = captions[0];
                string captionDetail = captions[1];
                obrowse.InitFormBrowse(dtMain.DefaultView, dtDetail.DefaultView, captionMaster, captionDetail, "id_hd");
                obrowse.SetActiveRecord();
                obrowse.frmBrw.Title = Title;
                obrowse.F7 += Obrowse_F7;
                obrowse.CTRL_L += obrowse_CTRL_L;
                obrowse.CTRL_R += oBrowse_CTRL_R;

                obrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;
                obrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                obrowse.DataGrid.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.None;

                DrillDownFunc.Registry(new DrillDownHandler(DrillDown));
                BrowseHelper.SetFieldVcno("so_ct_kt;link_tracuu");
                InitToolbar();

                // Deferred to ApplicationIdle so the option is read and the notice appears after
                // the browse window is up. The notice shows only when Sys.Env.UseHddr is false.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    obrowse.M_EXVIEW_OPTION = Sys.Option["M_EXVIEW_OPTION"].ToString().Trim();
                    if (!Sys.Env.UseHddr)
                    {
                        string msg = "Đây là chức năng dùng thử, chương trình chỉ cho phép lấy dữ liệu hóa đơn đầu ra trong 3 tháng. Để không gián đoạn khi hết số liệu được phép dùng thử, cần liên hệ Contoso để mua bổ sung chức năng này.";
                        if (!StartupBase.IsVie)
                        {
                            msg = "This is a trial function, you are only to get invoice data for 3 months. To avoid interruption when the trial expired, you need to contact Contoso to purchase this additional function.";
                        }
                        Show(msg, 440, 50);
                    }
                }), DispatcherPriority.ApplicationIdle);
            }
            else
            {
                // Remembers the active invoice so it can be reselected after the data source is
                // swapped.
                string id_hd = "";
                if (obrowse.ActiveRecord != null)
                {
                    var rec = obrowse.ActiveRecord;
                    var drv = rec.DataItem as DataRowView;
                    id_hd = drv["id_hd"].ToString();
                }
                // Shows only the remembered invoice's details at first. With no active record the
                // filter is id_hd = '', which matches no rows.
                dtDetail.DefaultView.RowFilter = string.Format("id_hd = '{0}'", id_hd);
                obrowse.frmBrw.oBrowse.DataSource = dtMain.DefaultView;
                obrowse.frmBrw.oBrowseCt.DataSource = dtDetail.DefaultView;
                obrowse.UpdateSumaryFields();
                UpdateToolbarState(dtMain.DefaultView.Count > 0);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (id_hd != "")
                    {
                        // Runs at Background priority, after the grid has rebuilt its records.
                        // FirstOrDefault yields null when the invoice is no longer in the result,
                        // which clears the active record.
                        var record = obrowse.DataGrid.Records.FirstOrDefault(x =>
                        {
                            var rowView = (x as DataRecord).DataItem as DataRowView;
                            return rowView["id_hd"].ToString() == id_hd;
                        });
                        obrowse.DataGrid.ActiveRecord = record;
                    }
                    SetToolbarFocus();
                }), DispatcherPriority.Background);
            }

            // ShowDialog blocks here until the browse window closes, which is what lets Run exit
            // right afterward.
            if (IsFirstLoad)
            {
                obrowse.frmBrw.LanguageID = "SOImexInv_brw";
                obrowse.ShowDialog();
            }
        }

        /// <summary>
        /// Runs the same procedure with the stored filters but a single id, then overwrites that
        /// invoice's header row in the current table and renumbers stt in view order. It also
        /// replaces the invoice's detail rows. It returns without changes when there is no result,
        /// no header row, or the id is not in the current table.
        /// </summary>
        internal static void Reload(string id_hd)
        {
            SqlCommand cmdQuery = new SqlCommand("SOImexInv_LoadData");
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = Ngay_ct1.HasValue ? Ngay_ct1 : (object)DBNull.Value;
            cmdQuery.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = Ngay_ct2.HasValue ? Ngay_ct2 : (object)DBNull.Value;
            cmdQuery.Parameters.Add("@So_ct1", SqlDbType.VarChar).Value = So_ct1;
            cmdQuery.Parameters.Add("@So_ct2", SqlDbType.VarChar).Value = So_ct2;
            cmdQuery.Parameters.Add("@Kh_mau_hd", SqlDbType.VarChar).Value = Kh_mau_hd;
            cmdQuery.Parameters.Add("@So_seri", SqlDbType.VarChar).Value = So_seri;
            cmdQuery.Parameters.Add("@Mst_mua", SqlDbType.VarChar).Value = Mst_mua;
            cmdQuery.Parameters.Add("@Ma_kh_mua", SqlDbType.VarChar).Value = Ma_kh_mua;
            cmdQuery.Parameters.Add("@Trang_thai_hd", SqlDbType.VarChar).Value = Trang_thai_hd;
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmdQuery.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
            DataSet dataSet = Sql.ExcuteReader(cmdQuery);
            if (dataSet == null || dataSet.Tables.Count == 0)
                return;

            DataTable dtMain = dataSet.Tables[0];
            DataTable dtDetail = dataSet.Tables[1];
            dtMain.TableName = "tbPh";
            dtDetail.TableName = "tbCt";
            if (dtMain.Rows.Count == 0)
                return;
            var currentView = obrowse.frmBrw.oBrowse.DataSource as DataView;
            var currentViewDetail = obrowse.frmBrw.oBrowseCt.DataSource as DataView;
            var currentTable = currentView.Table;
            var currentTableDetail = currentViewDetail.Table;

            // A separate view sorted on id_hd is needed because FindRows searches by the sort key.
            DataView dv1 = new DataView(currentTable);
            dv1.Sort = "id_hd";
            DataRowView[] rs = dv1.FindRows(id_hd);
            if (rs.Length == 0) return;
            // Assigning ItemArray requires the procedure's header columns to match the current
            // table's columns in count and order.
            rs[0].Row.ItemArray = dtMain.Rows[0].ItemArray;
            var stt = 1;
            foreach (DataRowView rowView in currentView)
                rowView["stt"] = stt++;

            // Old detail rows for this invoice are deleted before the merge so that it does not
            // leave duplicates behind.
            var ar_detail = currentTableDetail.Rows.Cast<DataRow>().Where(x => x["id_hd"].ToString() == id_hd).ToArray();
            foreach (var row in ar_detail)
                row.Delete();

            // preserveChanges true keeps the pending deletions, and MissingSchemaAction.Ignore
            // drops columns the current table lacks.
            currentTableDetail.Merge(dtDetail, true, MissingSchemaAction.Ignore);
            // AcceptChanges removes the deleted rows for good and marks the updated rows as
            // unchanged.
            currentTable.AcceptChanges();
            currentTableDetail.AcceptChanges();
        }
    }
}
