/*
 * Drives the tools-and-supplies screen. Run reads the menu's command row, asks for a unit in
 * StartFrm, loads master and detail tables through InitFXCC, and shows them in a two-grid
 * FormBrowse2 whose toolbar depends on Menu_type. When Menu_type is KBCC, add, edit, copy, view,
 * change-code and delete go through showWindow and FrmFXCC, guarded by the shared static
 * currActionTask. Otherwise five sub-browses (transfer, pause, reduce, damage, end) each load rows
 * for the active ma_cc_me and edit through a detached one-row copy before running an UPDATE, a
 * procedure or a DELETE. After a save the main grid is reloaded by oBrowse_CTRL_R and the matching
 * record is reselected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using System.Windows.Data;
using LordeVik;
using SmDefine;
using SmErrorLib;
using JalroTra;
using System.Data.SqlClient;
using SmReport;

namespace FXCC
{
    public partial class StartUp
    {
        /// <summary>
        /// Kept as a field rather than a local because oBrowse_FieldLayoutInitialized gives it
        /// focus later. It stays null outside the KBCC branch, and that handler checks for this.
        /// </summary>
        JalroTra.ToolBarButton btnMoi = null;
        /// <summary>
        /// Holds the last InitFXCC result. Table 0 feeds the main grid and table 1 the detail grid.
        /// Run and oBrowse_CTRL_R both replace it as a whole.
        /// </summary>
        DataSet dscc = new DataSet();
        /// <summary>
        /// ma_dvcs of the first DmdvcsInfo row, trimmed. It stays empty when that table has no
        /// rows.
        /// </summary>
        public static string M_MA_DVCS = "";
        /// <summary>
        /// Upper-cased parameter column of the menu's command row. The value KBCC switches Run and
        /// frmBrw_PreviewKeyDown to the maintenance toolbar and keys; any other value selects the
        /// sub-browse toolbar.
        /// </summary>
        public static string Menu_type = "";
        /// <summary>
        /// Unit code typed in StartFrm. Every InitFXCC reload passes it, so the main grid keeps
        /// showing the unit chosen at start.
        /// </summary>
        public static string Ma_dvcs_loc = "";
        /// <summary>
        /// Pipe-split browse layout taken from vbrowse1 or ebrowse1. Indexes used: 0 and 1 for the
        /// main browse, 2 and 3 for transfer, 4 and 5 for pause, 6 for reduce, 7 for end and 8 for
        /// damage. A string such as a|b|c|d|e|f|g|h|i gives the nine parts the damage browse needs.
        /// </summary>
        public static string[] strbrowse;
        /// <summary>
        /// Date that NewDcts and EditDcts send as the ngay_kh parameter. A null value is sent as
        /// SQL NULL.
        /// </summary>
        public static object ngay_kh;

        /// <summary>
        /// Main entry point, and its order matters. CommandInfo must be read before the title and
        /// browse strings. StartFrm must close before the unit code is read. TableFields must be
        /// filled before So_ctLength is derived from it. Any exception during setup or while the
        /// modal browse runs is logged through ErrorLog, and the method then returns.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "FXCC";

            try
            {
                // Checking Rows.Count first means an empty unit table leaves M_MA_DVCS empty
                // instead of failing on Rows[0].
                if (StartupBase.SysObj.DmdvcsInfo.Rows.Count > 0)
                    M_MA_DVCS = StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();

                // CommandInfo is the command row for the current menu id. Its parameter,
                // menu_copy, bar/bar2, vbrowse1/ebrowse1 and rep_file columns are all read later
                // in this file.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

                Menu_type = CommandInfo["parameter"].ToString().Trim().ToUpper();
                string menu_copy = CommandInfo["menu_copy"].ToString().Trim();

                // When menu_copy names another menu, that menu's two browse layout strings replace
                // this menu's, so both menus share one column layout. If that menu has no command
                // row, this menu keeps its own layout.
                if (menu_copy != "")
                {
                    DataRow rr = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, menu_copy);

                    if (rr != null)
                    {
                        CommandInfo["vbrowse1"] = rr["vbrowse1"];
                        CommandInfo["ebrowse1"] = rr["ebrowse1"];
                    }
                }

                // StartFrm is modal. Its isClose flag means the user backed out, and then nothing
                // is loaded.
                StartFrm frm = new StartFrm();
                frm.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                frm.ShowDialog();
                if (frm.isClose)
                {
                    return;
                }

                // TableFields describes the dmcc columns. So_ctLength is read from it for so_ct,
                // and PadLeftSo_ct pads document numbers to that width.
                TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);

                So_ctLength = ListFunc.GetLengthColumn(TableFields, "so_ct");
                Ma_dvcs_loc = frm.txtMaDonVi.Text.Trim();

                // InitFXCC returns two result sets for the chosen unit: table 0 for the main grid
                // and table 1 for the detail grid. oBrowse_CTRL_R repeats this exact call to
                // refresh.
                SqlCommand cmd = new SqlCommand("EXEC InitFXCC @Ma_dvcs");
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = Ma_dvcs_loc;
                dscc = StartupBase.SysObj.ExcuteReader(cmd);

                DataTable cc = dscc.Tables[0];
                DataTable ctcc = dscc.Tables[1];

                // M_LAN equal to V picks the vbrowse1 layout; any other value picks ebrowse1. The
                // same test chooses between each pair of captions in this file.
                if (M_LAN == "V")
                {
                    strbrowse = CommandInfo["vbrowse1"].ToString().Split('|');
                }
                else
                {
                    strbrowse = CommandInfo["ebrowse1"].ToString().Split('|');
                }

                // Parts 0 and 1 are the main browse's caption list and width list. A layout string
                // without at least one '|' has no part 1, and indexing it throws into the outer
                // catch.
                string caption1 = strbrowse[0];
                string width1 = strbrowse[1];
                // The main browse pairs the master view with the detail view and is given the
                // column name ma_cc_me, the same column that SqlTableKey names.
                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, cc.DefaultView, ctcc.DefaultView, caption1, width1, "ma_cc_me");
                
                // Xoa uses TableName in its no-permission message.
                TableName = M_LAN.Equals("V") ? "tài khoản" : "Account";
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                // This handler is attached to the main grid in both menu types. It rewrites the
                // tien_cl label.
                oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowseCt_FieldLayoutInitialized;

                // F2 (view) and Ctrl+R (reload) are wired in both menu types. The other keys
                // depend on Menu_type below.
                oBrowse.F2 += oBrowse_F2;
                oBrowse.CTRL_R += oBrowse_CTRL_R;

                // PreviewKeyDown sees keys before the browse controls. That is how plain F4 in
                // KBCC mode and the Ctrl+letter shortcuts in the other mode reach their actions.
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

                // The stock buttons are collapsed, not removed. Collapsed buttons keep their slots
                // in Items, so the Insert indexes below count them.
                ToolBar toolBar1 = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                (toolBar1.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (toolBar1.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (toolBar1.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (toolBar1.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (toolBar1.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (toolBar1.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (toolBar1.FindName("btnFilter") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

                // btnXem is used by both branches and is inserted into whichever toolbar layout
                // applies.
                ToolBarButton btnXem  = new ToolBarButton();
                btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
                btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
                btnXem.Name = "btnView";
                btnXem.ToolTip = "F2";
                btnXem.ImagePath = "Images\\View.png";
                btnXem.BorderBrush = null;
                btnXem.Click += btnXem_Click;

                // IsEnabled is bound to the grid's Records.Count through IsEnableConverter. The
                // same binding is repeated for Copy, Edit, Change code and Delete.
                btnXem.SetBinding(Button.IsEnabledProperty, new Binding() { Path = new PropertyPath("Records.Count"), 
                    Source = oBrowse.frmBrw.oBrowse, Converter = new IsEnableConverter() });

                // KBCC is the maintenance mode: add, edit, copy, view, change-code and delete on
                // dmcc records, all through showWindow, FrmFXCC or frmChangeListId.
                if (Menu_type == "KBCC")
                {
                    // F3, F4, F6 and F8 lead to Sua, Them, DoiMa and Xoa through the oBrowse_F*
                    // handlers.
                    oBrowse.F3 += oBrowse_F3;
                    oBrowse.F4 += oBrowse_F4;
                    oBrowse.F6 += oBrowse_F6;
                    oBrowse.F8 += oBrowse_F8;

                    // A second FieldLayoutInitialized handler, added only in this branch, moves
                    // focus to New when the grid has no records.
                    oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowse_FieldLayoutInitialized;

                    btnMoi = new ToolBarButton();
                    btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
                    btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
                    btnMoi.Name = "btnMoi";
                    btnMoi.ToolTip = "F4";
                    btnMoi.ImagePath = "Images\\AddNew.png";
                    btnMoi.BorderBrush = null;
                    btnMoi.Click += btnMoi_Click;

                    ToolBarButton btnCopy = new ToolBarButton();
                    btnCopy.Text = "Copy";
                    btnCopy.Text2 = "Copy";
                    btnCopy.Name = "btnCopy";
                    btnCopy.ToolTip = "Ctrl+F4";
                    btnCopy.ImagePath = "Images\\Copy.png";
                    btnCopy.BorderBrush = null;
                    btnCopy.Click += btnCopy_Click;

                    btnCopy.SetBinding(Button.IsEnabledProperty, new Binding()
                    {
                        Path = new PropertyPath("Records.Count"),
                        Source = oBrowse.frmBrw.oBrowse,
                        Converter = new IsEnableConverter()
                    });

                    ToolBarButton btnSua = new ToolBarButton();
                    btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                    btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
                    btnSua.Name = "btnSua";
                    btnSua.ToolTip = "F3";
                    btnSua.ImagePath = "Images\\Edit.png";
                    btnSua.BorderBrush = null;
                    btnSua.Click += btnSua_Click;

                    btnSua.SetBinding(Button.IsEnabledProperty, new Binding() { Path = new PropertyPath("Records.Count"), 
                        Source = oBrowse.frmBrw.oBrowse, Converter = new IsEnableConverter() });

                    // Change code opens frmChangeListId through DoiMa. F6 reaches the same method.
                    ToolBarButton btnDoima = new ToolBarButton();
                    btnDoima.Text = M_LAN.Equals("V") ? "Đổi mã" : "Change code";
                    btnDoima.Text2 = M_LAN.Equals("V") ? "Đổi mã" : "Change code";
                    btnDoima.Name = "btnFoima";
                    btnDoima.ToolTip = "F6";
                    btnDoima.ImagePath = "Images\\favorites-icon.png";
                    btnDoima.BorderBrush = null;
                    btnDoima.Click += btnDoima_Click;

                    btnDoima.SetBinding(Button.IsEnabledProperty, new Binding() { Path = new PropertyPath("Records.Count"), 
                        Source = oBrowse.frmBrw.oBrowse, Converter = new IsEnableConverter() });

                    ToolBarButton btnXoa = new ToolBarButton();
                    btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
                    btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
                    btnXoa.Name = "btnXoa";
                    btnXoa.ToolTip = "F8";
                    btnXoa.ImagePath = "Images\\Delete.png";
                    btnXoa.BorderBrush = null;
                    btnXoa.Click += btnXoa_Click;

                    btnXoa.SetBinding(Button.IsEnabledProperty, new Binding() { Path = new PropertyPath("Records.Count"), 
                        Source = oBrowse.frmBrw.oBrowse, Converter = new IsEnableConverter() });

                    // The special-character check passes the dmcc table name to ShowFrmChrErr
                    // through btnGetChrErr_Click.
                    ToolBarButton btnGetChrErr = new ToolBarButton();
                    btnGetChrErr.Text = M_LAN.Equals("V") ? "Kiểm tra ký tự đặc biệt" : "Checking special characters";
                    btnGetChrErr.Text2 = M_LAN.Equals("V") ? "Kiểm tra ký tự đặc biệt" : "Checking special characters";
                    btnGetChrErr.Name = "btnGetChrErr";
                    btnGetChrErr.ToolTip = "Ctrl+G";
                    btnGetChrErr.ImagePath = "Images\\Execute.png";
                    btnGetChrErr.BorderBrush = null;
                    btnGetChrErr.Click += btnGetChrErr_Click;

                    // An icon-only button (both texts empty). Through btnSetting_Click it launches
                    // the module named in the dmdm definition row, in Edit mode, for dmcc.
                    ToolBarButton btnSetting = new ToolBarButton();
                    btnSetting.Text = "";
                    btnSetting.Text2 = "";
                    btnSetting.Name = "btnSetting";
                    btnSetting.ImagePath = "Images\\Option.png";
                    btnSetting.BorderBrush = null;
                    btnSetting.Click += btnSetting_Click;

                    // Items are inserted from index 0 upward, so New, Edit, Copy, View and Change
                    // code lead the toolbar in that order. Delete and the character check go to
                    // indexes 6 and 7, counted after those five and the items already present.
                    if (toolBar1 != null)
                    {
                        toolBar1.Items.Insert(0, btnMoi);
                        toolBar1.Items.Insert(1, btnSua);
                        toolBar1.Items.Insert(2, btnCopy);
                        toolBar1.Items.Insert(3, btnXem);
                        toolBar1.Items.Insert(4, btnDoima);

                        toolBar1.Items.Insert(6, btnXoa);
                        toolBar1.Items.Insert(7, btnGetChrErr);
                        // btnSetting goes right after btnCalculator. If btnCalculator is at index
                        // 12, the button lands at 13. If btnCalculator is not found, IndexOf gives
                        // -1 and the button goes to index 0.
                        int position = toolBar1.Items.IndexOf(toolBar1.FindName("btnCalculator")) + 1;
                        toolBar1.Items.Insert(position, btnSetting);
                    }

                    // Each menu type sets its own LanguageID on the browse window: FXCC_2 here and
                    // FXCC_TDCC in the other branch.
                    oBrowse.frmBrw.LanguageID = "FXCC_2";
                }
                else
                {
                    // Non-KBCC mode: the main grid offers no record maintenance. Five buttons open
                    // sub-browses for the active record, and Ctrl+D, T, G and H in
                    // frmBrw_PreviewKeyDown call the transfer, pause, reduce and end handlers.
                    ToolBarButton btnDccc = new ToolBarButton();
                    btnDccc.Text = M_LAN.Equals("V") ? "Điều chuyển bpsd" : "Transfer of tools";
                    btnDccc.Text2 = M_LAN.Equals("V") ? "Điều chuyển bpsd" : "Transfer of tools";
                    btnDccc.Name = "btnDccc";
                    btnDccc.ToolTip = "Ctrk + D";
                    btnDccc.ImagePath = "Images\\View.png";
                    btnDccc.BorderBrush = null;
                    btnDccc.Click += btnDccc_Click;

                    ToolBarButton btnTamdung = new ToolBarButton();
                    btnTamdung.Text = M_LAN.Equals("V") ? "Tạm dừng p.bổ" : "Pause of tools";
                    btnTamdung.Text2 = M_LAN.Equals("V") ? "Tạm dừng p.bổ" : "Pause of tools";
                    btnTamdung.Name = "btnTamdung";
                    btnTamdung.ToolTip = "Ctrk + T";
                    btnTamdung.ImagePath = "Images\\View.png";
                    btnTamdung.BorderBrush = null;
                    btnTamdung.Click += btnTamdung_Click;

                    ToolBarButton btnGiamcc = new ToolBarButton();
                    btnGiamcc.Text = M_LAN.Equals("V") ? "Khai báo giảm cc" : "Reduced of tools";
                    btnGiamcc.Text2 = M_LAN.Equals("V") ? "Khai báo giảm cc" : "Reduced of tools";
                    btnGiamcc.Name = "btnGiamcc";
                    btnGiamcc.ToolTip = "Ctrl + G";
                    btnGiamcc.ImagePath = "Images\\View.png";
                    btnGiamcc.BorderBrush = null;
                    btnGiamcc.Click += btnGiamcc_Click;

                    ToolBarButton btnHongcc = new ToolBarButton();
                    btnHongcc.Text = M_LAN.Equals("V") ? "Khai báo hỏng cc" : "Damage of tools";
                    btnHongcc.Text2 = M_LAN.Equals("V") ? "Khai báo hỏng cc" : "Damage of tools";
                    btnHongcc.Name = "btnHongcc";
                    btnHongcc.ToolTip = "Ctrl + G";
                    btnHongcc.ImagePath = "Images\\View.png";
                    btnHongcc.BorderBrush = null;
                    btnHongcc.Click += btnHongcc_Click;

                    ToolBarButton btnThoicc = new ToolBarButton();
                    btnThoicc.Text = M_LAN.Equals("V") ? "Thôi p.bổ" : "End of tools";
                    btnThoicc.Text2 = M_LAN.Equals("V") ? "Thôi p.bổ" : "End of tools";
                    btnThoicc.Name = "btnThoicc";
                    btnThoicc.ToolTip = "Ctrk + H";
                    btnThoicc.ImagePath = "Images\\View.png";
                    btnThoicc.BorderBrush = null;
                    btnThoicc.Click += btnThoicc_Click;

                    if (toolBar1 != null)
                    {
                        // View comes first, followed by the five sub-browse buttons in the order
                        // Transfer, Pause, Reduce, Damage, End.
                        toolBar1.Items.Insert(0, btnXem);
                        toolBar1.Items.Insert(1, btnDccc);
                        toolBar1.Items.Insert(2, btnTamdung);
                        toolBar1.Items.Insert(3, btnGiamcc);
                        toolBar1.Items.Insert(4, btnHongcc);
                        toolBar1.Items.Insert(5, btnThoicc);
                    }

                    oBrowse.frmBrw.LanguageID = "FXCC_TDCC";
                }
                // Blocks until the browse closes, and every toolbar and key handler below runs
                // during this wait. Afterwards the whole WPF application is shut down, unless the
                // current process has the one name tested next.
                oBrowse.ShowDialog();

                // Khong tat app
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;

                // Tat app
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Setup failures and exceptions that escape the modal browse are logged here. In
                // that case the shutdown step after the browse is skipped.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The check is deferred with BeginInvoke at Background priority, so it runs after the
        /// higher-priority layout and render work queued on the dispatcher, once Records reflects
        /// the bound data. With records present, focus is left to the grid. With none, it goes to
        /// New, if that button exists.
        /// </summary>
        private void oBrowse_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                    return;

                if (btnMoi != null)
                    btnMoi.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Synchronizes SMDM.exe and its message file. It then reads the list-definition row for
        /// dmcc and the one for dmdm itself. The dmdm row's f3 column names the module that
        /// CallModule launches with Edit mode and an argument such as 57;dmcc when the dmcc row's
        /// id is 57. Both lookups take Rows[0]. Any exception, including an empty lookup, is caught
        /// and the click ends with no message.
        /// </summary>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StartupBase.SysObj.SynchroFile(".", "SMDM.exe");
                StartupBase.SysObj.SynchroFile(@".\Lang\Message", "SMDM.xml");

                DataRow dv = StartupBase.SysObj.GetDmdmInfo(sqlTableName).Rows[0];
                DataRow dv1 = StartupBase.SysObj.GetDmdmInfo("dmdm").Rows[0];

                object[] arg = { StartupBase.SysObj, ActionTask.Edit, dv["id"].ToString().Trim() + ";" + sqlTableName };
                LorlaNor.SysFunc.CallModule(dv1["f3"].ToString(), arg);
            }
            catch(Exception ex1)
            {
            }
        }

        /// <summary>
        /// Builds a one-column table only to get a row shaped with a table_name column. It sets
        /// that column to dmcc and passes the row to ShowFrmChrErr. The row is never added to the
        /// table.
        /// </summary>
        private void btnGetChrErr_Click(object sender, RoutedEventArgs e)
        {
            DataTable t = new DataTable();
            t.Columns.Add("table_name", typeof(string));
            DataRow r = t.NewRow();
            r["table_name"] = sqlTableName;
            LorlaNor.SysFunc.ShowFrmChrErr(r, null);
        }

        /// <summary>
        /// Shortcuts depend on Menu_type. In KBCC mode only an unmodified F4 is intercepted. In the
        /// other mode, Control plus D, T, G or H calls the transfer, pause, reduce or end handler
        /// with null sender and arguments, which those handlers do not read.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Menu_type == "KBCC")
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    switch (e.Key)
                    {
                        case Key.F4:
                            Them();
                            // Handled stops the same F4 press from being processed again by the
                            // controls below.
                            e.Handled = true;
                            break;
                    }
                }
            }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    switch (e.Key)
                    {
                        case Key.E:
                            break;
                        case Key.F:
                            break;
                        case Key.D:
                            btnDccc_Click(null, null);
                            break;
                        case Key.T:
                            btnTamdung_Click(null, null);
                            break;
                        case Key.G:
                            btnGiamcc_Click(null, null);
                            break;
                        case Key.H:
                            btnThoicc_Click(null, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Attached to the main grid in Run. It looks for a tien_cl field in the first field layout
        /// and replaces the token &amp;lessandequal in its label with &lt;=, so a label written as
        /// Tien &amp;lessandequal 1 shows Tien &lt;= 1. Layouts without that field are left as they
        /// are.
        /// </summary>
        void oBrowseCt_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            Style style = new Style(typeof(CustomTextBox));
            XamDataGrid curr = sender as XamDataGrid;

            if (curr.FieldLayouts[0].Fields.Any(x => x.Name == "tien_cl"))
                curr.FieldLayouts[0].Fields["tien_cl"].Label = curr.FieldLayouts[0].Fields["tien_cl"].Label.ToString().Replace("&lessandequal", "<=");
        }

        /// <summary>
        /// Reloads both grids from InitFXCC for Ma_dvcs_loc and tries to reselect the record with
        /// the same ma_cc_me. The key is captured only when sender is not null, that is, when the
        /// browse raises Ctrl+R itself. Internal callers pass null, so the key stays empty, and
        /// those callers choose the active record themselves afterwards. New DataViews are bound,
        /// so earlier DataRowView references no longer belong to what the grids show.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string ma_cc_me = "";

            if (sender != null)
            {
                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                {
                    DataRecord curr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                    DataRowView R = curr.DataItem as DataRowView;
                    ma_cc_me = R["ma_cc_me"].ToString();
                }
            }

            SqlCommand cmd = new SqlCommand("EXEC InitFXCC @Ma_dvcs");
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = Ma_dvcs_loc;
            dscc = StartupBase.SysObj.ExcuteReader(cmd);

            DataTable cc = dscc.Tables[0];
            DataTable ctcc = dscc.Tables[1];

            // Both grids get views over the fresh tables. dscc is replaced as well, so the tables
            // loaded in Run are no longer referenced here.
            oBrowse.frmBrw.oBrowse.DataSource = cc.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = ctcc.DefaultView;

            // Scans the top-level records and compares ma_cc_me text exactly, without trimming.
            // Records whose DataItem is not a DataRowView are skipped.
            var maincode1 = oBrowse.frmBrw.oBrowse.Records.FirstOrDefault(x =>
            {
                DataRecord curr = x as DataRecord;
                DataRowView R = curr.DataItem as DataRowView;

                if (R == null)
                    return false;

                if (R["ma_cc_me"].ToString() == ma_cc_me)
                    return true;

                return false;
            }
            );

            if (maincode1 != null)
                oBrowse.frmBrw.oBrowse.ActiveRecord = maincode1;

        }

        /// <summary>
        /// Opens the End sub-browse for the active main record. InitFXCC_thoi returns rows for that
        /// ma_cc_me, shown with the field list in strbrowse[7]. The title appends the key and the
        /// name, ten_cc when M_LAN is V and ten_cc2 otherwise, for example ": CC01 - Drill". F2, F3
        /// and F8 and the Edit, View and Delete buttons lead to EditThoicc and DelThoicc.
        /// oBrowseThoicc is set for the dialog's lifetime and cleared after it closes.
        /// </summary>
        private void btnThoicc_Click(object sender, RoutedEventArgs e)
        {
            // Without an active main record there is nothing to load, so the click is ignored.
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            string ma_cc_me = "";

            DataRecord curr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            ma_cc_me = R["ma_cc_me"].ToString();

            SqlCommand cmd = new SqlCommand("EXEC InitFXCC_thoi @Ma_cc_me");
            cmd.Parameters.Add("@Ma_cc_me", SqlDbType.NVarChar).Value = ma_cc_me;
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            DataTable cc = ds.Tables[0];

            // Part 7 of the layout string holds the End browse's field list. The Reduce and Damage
            // browses use parts 6 and 8.
            string browseFields = strbrowse[7];

            oBrowseThoicc = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, cc.DefaultView, browseFields);
            oBrowseThoicc.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Thôi p.bổ" : "End of tools");

            string ten_cc = R["ten_cc"].ToString();
            string ten_cc2 = R["ten_cc2"].ToString();

            if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                oBrowseThoicc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc.Trim());
            else
                oBrowseThoicc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc2.Trim());

            // The same stock buttons, this time including btnCalculator, are collapsed. Edit, View
            // and Delete are then inserted at indexes 0, 1 and 2.
            ToolBar toolBar1 = oBrowseThoicc.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            (toolBar1.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnCalculator") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            oBrowseThoicc.F2 += oBrowseThoicc_F2;
            oBrowseThoicc.F3 += oBrowseThoicc_F3;
            oBrowseThoicc.F8 += oBrowseThoicc_F8;

            ToolBarButton btnXem = new ToolBarButton();
            btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Name = "btnView";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = "Images\\View.png";
            btnXem.BorderBrush = null;
            btnXem.Click += oBrowseThoicc_btnXem_Click;

            ToolBarButton btnMoi = new ToolBarButton();
            btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += oBrowseThoicc_btnMoi_Click;

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png";
            btnSua.BorderBrush = null;
            btnSua.Click += oBrowseThoicc_btnSua_Click;

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png";
            btnXoa.BorderBrush = null;
            btnXoa.Click += oBrowseThoicc_btnXoa_Click;

            if (toolBar1 != null)
            {
                toolBar1.Items.Insert(0, btnSua);
                toolBar1.Items.Insert(1, btnXem);
                toolBar1.Items.Insert(2, btnXoa);
            }

            oBrowseThoicc.frmBrw.LanguageID = "FXCC_brw_Thoicc";

            // Modal. oBrowseThoicc is reset to null after the dialog closes, so the next click
            // builds a fresh browse, and the Thoicc methods are reachable only while it is open.
            oBrowseThoicc.ShowDialog();
            oBrowseThoicc = null;
        }

        private void btnDoima_Click(object sender, RoutedEventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Each button handler forwards to the matching F-key handler with null arguments, so a
        /// click and its key run the same code: Edit to F3, View to F2, New to F4, Delete to F8.
        /// </summary>
        void oBrowseThoicc_btnSua_Click(object sender, RoutedEventArgs e)
        {
            oBrowseThoicc_F3(null, null);
        }

        void oBrowseThoicc_btnXem_Click(object sender, RoutedEventArgs e)
        {
            oBrowseThoicc_F2(null, null);
        }

        void oBrowseThoicc_btnMoi_Click(object sender, RoutedEventArgs e)
        {
            oBrowseThoicc_F4(null, null);
        }

        void oBrowseThoicc_btnXoa_Click(object sender, RoutedEventArgs e)
        {
            oBrowseThoicc_F8(null, null);
        }

        /// <summary>
        /// F2 opens the row read-only and F3 opens it for editing, both through EditThoicc. F4
        /// leads to NewThoicc and F8 to DelThoicc.
        /// </summary>
        void oBrowseThoicc_F2(object sender, EventArgs e)
        {
            EditThoicc(ActionTask.View);
        }

        void oBrowseThoicc_F3(object sender, EventArgs e)
        {
            EditThoicc(ActionTask.Edit);
        }

        void oBrowseThoicc_F4(object sender, EventArgs e)
        {
            NewThoicc();
        }

        void oBrowseThoicc_F8(object sender, EventArgs e)
        {
            DelThoicc();
        }

        /// <summary>
        /// Needs at least one record, and the active record must be a real data row; its ma_cc cell
        /// is read. FrmThoicc then gets a blank one-row clone of the grid's table as DataContext.
        /// When the dialog closes, the method returns.
        /// </summary>
        private void NewThoicc()
        {
            if (oBrowseThoicc.frmBrw.oBrowse.Records.Count == 0)
                return;

            if (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseThoicc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            string ma_cc = (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells["ma_cc"].Value.ToString();

            FrmThoicc frm = new FrmThoicc();

            DataView dv = oBrowseThoicc.frmBrw.oBrowse.DataSource as DataView;
            DataTable dt = dv.Table;
            // Clone copies only the schema. The new row starts with column defaults, and the
            // grid's table is not touched while the dialog is open.
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();
            newTable.Rows.Add(_row);

            frm.DataContext = newTable.DefaultView;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm thôi p.bổ");

            if (M_LAN != "V")
                frm.Title = "Add";

            bool? dl = frm.ShowDialog();

            // Cancel or a window closed without a result gives false or null, and both end the
            // method here.
            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }
        }

        /// <summary>
        /// Edits the active End row through a detached copy. The row's values go into a one-row
        /// clone, and FrmThoicc edits that clone with the live row passed as ActiveRow. Only after
        /// OK in a non-View mode are audit stamps set, the UPDATE run and the values copied back,
        /// so Cancel leaves the grid unchanged. The Add and Copy cases only set a title; the
        /// callers here pass View or Edit.
        /// </summary>
        private void EditThoicc(ActionTask mode)
        {
            if (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseThoicc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseThoicc.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            DataView dv = oBrowseThoicc.frmBrw.oBrowse.DataSource as DataView;
            DataTable dt = dv.Table;
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();

            // ItemArray copies values by position. The clone has the same column order, so each
            // value lands in its own column.
            _row.ItemArray = R.Row.ItemArray;
            newTable.Rows.Add(_row);

            FrmThoicc frm = new FrmThoicc();
            frm.ActiveRow = R;

            frm.DataContext = newTable.DefaultView;

            switch (mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm thôi p.bổ");
                    if (M_LAN != "V")
                        frm.Title = "Add end tools";
                    break;
                case ActionTask.Edit:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa thôi p.bổ");
                    if (M_LAN != "V")
                        frm.Title = "Edit end tools";
                    break;
                case ActionTask.View:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem thôi p.bổ");
                    if (M_LAN != "V")
                        frm.Title = "View end tools";
                    break;
            }

            frm.Mode = mode;

            bool? dl = frm.ShowDialog();

            // A false or missing dialog result ends the edit with nothing saved.
            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }

            if (mode == ActionTask.View)
                return;

            object ma_cc = R["ma_cc"];
            // Stamps the thoi and giam audit columns on the copy before the UPDATE reads them. As
            // a result, @Date and @Time below carry today's date and the current time.
            UpdateThoiGiamInfo(_row);

            // Sets the end date and the reason, then the audit columns. Each *_0 column keeps its
            // first value and is filled only while it is NULL, empty or 0. The plain date, time
            // and user columns are overwritten on every save, and the giam and thoi sets both
            // receive the same @Date, @Time and @User_id.
            string cmd2 = @"UPDATE ctdmcc SET ngay_kh1 = @Ngay_kh1,
                                    ly_do_thoi = @Ly_do_thoi,
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id        
                                 WHERE id = @Id";

            SqlCommand cmd1 = new SqlCommand(cmd2);
            cmd1.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = _row["ngay_kh1"];
            cmd1.Parameters.Add("@Ly_do_thoi", SqlDbType.NVarChar).Value = _row["ly_do_thoi"];
            // date_thoi and time_thoi were just set by UpdateThoiGiamInfo, so these parameters
            // hold the current date and HH:mm:ss time.
            cmd1.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = _row["date_thoi"];
            cmd1.Parameters.Add("@Time", SqlDbType.VarChar).Value = _row["time_thoi"];
            // The user id is taken from the first row of UserInfo, as in every save in this file.
            cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd1.Parameters.Add("@Id", SqlDbType.Int).Value = _row["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd1);

            // Copying the values back and then calling AcceptChanges makes the grid show the saved
            // values with no pending row state.
            R.Row.ItemArray = _row.ItemArray;
            dt.AcceptChanges();
        }

        /// <summary>
        /// Asks Yes/No with No as the default. On Yes it clears the end-related fields on the live
        /// row and restamps the audit columns. It then sends an UPDATE that sets ngay_kh1 to NULL
        /// and ly_do_thoi to empty, together with the audit stamps. The row stays in the grid; only
        /// its values change.
        /// </summary>
        private void DelThoicc()
        {
            if (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseThoicc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseThoicc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseThoicc.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            if (ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?", "Thông báo",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            // These writes go directly to the grid's DataRowView, so the grid shows the cleared
            // values before the database call.
            R["ma_giam_cc"] = "";
            R["ngay_giam"] = DBNull.Value;
            R["ngay_kh1"] = DBNull.Value;
            R["so_ct"] = "";
            R["ly_do_thoi"] = "";
            UpdateThoiGiamInfo(R.Row);

            string cmd0 = @"UPDATE ctdmcc SET ngay_kh1 = NULL, ly_do_thoi = '',
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id--,
                                                        --date_giam0 = NULL, time_giam0 = NULL, user_id_giam0 = NULL,
                                                        --date_giam = NULL, time_giam = NULL, user_id_giam = NULL
                                                     WHERE id = @Id";

            var cmd = new SqlCommand(cmd0);

            // After UpdateThoiGiamInfo, date_giam and time_giam equal date_thoi and time_thoi, so
            // this passes the current date and time.
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = R["date_giam"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = R["time_giam"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = R["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        private void UpdateThoiccStt()
        {
        }

        /// <summary>
        /// Same shape as the End browse. InitFXCC_giam loads rows for the active ma_cc_me, and the
        /// field list comes from strbrowse[6]. F2, F3, F4 and F8 and the New, Edit, View and Delete
        /// buttons lead to EditGiamcc, NewGiamcc and DelGiamcc. oBrowseGiamcc is set only while the
        /// dialog is open.
        /// </summary>
        private void btnGiamcc_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            string ma_cc_me = "";

            DataRecord curr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            ma_cc_me = R["ma_cc_me"].ToString();

            SqlCommand cmd = new SqlCommand("EXEC InitFXCC_giam @Ma_cc_me");
            cmd.Parameters.Add("@Ma_cc_me", SqlDbType.NVarChar).Value = ma_cc_me;
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            DataTable cc = ds.Tables[0];

            // Part 6 of the layout string is this browse's field list. Fewer than seven parts
            // makes this index throw.
            string browseFields = strbrowse[6];

            oBrowseGiamcc = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, cc.DefaultView, browseFields);
            oBrowseGiamcc.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Giảm cc" : "End of tools");

            string ten_cc = R["ten_cc"].ToString();
            string ten_cc2 = R["ten_cc2"].ToString();

            if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                oBrowseGiamcc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc.Trim());
            else
                oBrowseGiamcc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc2.Trim());

            ToolBar toolBar1 = oBrowseGiamcc.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            (toolBar1.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnCalculator") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            oBrowseGiamcc.F2 += oBrowseGiamcc_F2;
            oBrowseGiamcc.F3 += oBrowseGiamcc_F3;
            oBrowseGiamcc.F4 += oBrowseGiamcc_F4;
            oBrowseGiamcc.F8 += oBrowseGiamcc_F8;

            ToolBarButton btnXem = new ToolBarButton();
            btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Name = "btnView";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = "Images\\View.png";
            btnXem.BorderBrush = null;
            btnXem.Click += oBrowseGiamcc_btnXem_Click;

            ToolBarButton btnMoi = new ToolBarButton();
            btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += oBrowseGiamcc_btnMoi_Click;

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png";
            btnSua.BorderBrush = null;
            btnSua.Click += oBrowseGiamcc_btnSua_Click;

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png";
            btnXoa.BorderBrush = null;
            btnXoa.Click += oBrowseGiamcc_btnXoa_Click;

            if (toolBar1 != null)
            {
                // Toolbar order: New, Edit, View, Delete.
                toolBar1.Items.Insert(0, btnMoi);
                toolBar1.Items.Insert(1, btnSua);
                toolBar1.Items.Insert(2, btnXem);
                toolBar1.Items.Insert(3, btnXoa);
            }

            oBrowseGiamcc.frmBrw.LanguageID = "FXCC_brw_Giamcc";

            oBrowseGiamcc.ShowDialog();
            oBrowseGiamcc = null;
        }

        void oBrowseGiamcc_btnSua_Click(object sender, RoutedEventArgs e)
        {
            oBrowseGiamcc_F3(null, null);
        }

        void oBrowseGiamcc_btnXem_Click(object sender, RoutedEventArgs e)
        {
            oBrowseGiamcc_F2(null, null);
        }

        void oBrowseGiamcc_btnMoi_Click(object sender, RoutedEventArgs e)
        {
            oBrowseGiamcc_F4(null, null);
        }

        void oBrowseGiamcc_btnXoa_Click(object sender, RoutedEventArgs e)
        {
            oBrowseGiamcc_F8(null, null);
        }

        void oBrowseGiamcc_F2(object sender, EventArgs e)
        {
            EditGiamcc(ActionTask.View);
        }

        void oBrowseGiamcc_F3(object sender, EventArgs e)
        {
            EditGiamcc(ActionTask.Edit);
        }

        void oBrowseGiamcc_F4(object sender, EventArgs e)
        {
            NewGiamcc();
        }

        void oBrowseGiamcc_F8(object sender, EventArgs e)
        {
            DelGiamcc();
        }

        /// <summary>
        /// Needs a real, active data row in the Reduce grid and reads its ma_cc. It then opens
        /// FrmGiamcc over a blank one-row clone of the grid's table. When the dialog closes, the
        /// method returns.
        /// </summary>
        private void NewGiamcc()
        {
            if (oBrowseGiamcc.frmBrw.oBrowse.Records.Count == 0)
                return;

            if (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            string ma_cc = (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells["ma_cc"].Value.ToString();

            FrmGiamcc frm = new FrmGiamcc();

            DataView dv = oBrowseGiamcc.frmBrw.oBrowse.DataSource as DataView;
            DataTable dt = dv.Table;
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();
            newTable.Rows.Add(_row);

            frm.DataContext = newTable.DefaultView;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng ccdc");

            if (M_LAN != "V")
                frm.Title = "Add";

            bool? dl = frm.ShowDialog();

            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }
        }

        /// <summary>
        /// A tool already declared damaged (ngay_hong set) is refused with a message. Otherwise the
        /// active row is copied into a one-row clone and FrmGiamcc edits that copy. After OK in a
        /// non-View mode, the reduce code, date, document number, reason and audit stamps are
        /// written to ctdmcc by id and copied back to the grid row. EditHongcc applies the mirror
        /// rule on ngay_giam.
        /// </summary>
        private void EditGiamcc(ActionTask mode)
        {
            if (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            // DBNull means there is no damage date. Any value blocks the edit.
            if (R["ngay_hong"] != DBNull.Value)
            {
                ExMessageBox.Show(2014, StartupBase.SysObj, "Thẻ công cụ đã được khai báo hỏng!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            else
            {
                DataView dv = oBrowseGiamcc.frmBrw.oBrowse.DataSource as DataView;
                DataTable dt = dv.Table;
                DataTable newTable = dt.Clone();
                DataRow _row = newTable.NewRow();

                _row.ItemArray = R.Row.ItemArray;
                newTable.Rows.Add(_row);

                FrmGiamcc frm = new FrmGiamcc();
                frm.ActiveRow = R;

                frm.DataContext = newTable.DefaultView;

                switch (mode)
                {
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm khai báo giảm ccdc");
                        if (M_LAN != "V")
                            frm.Title = "Add reduced tools";
                        break;
                    case ActionTask.Edit:
                        frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa khai báo giảm ccdc");
                        if (M_LAN != "V")
                            frm.Title = "Edit reduced tools";
                        break;
                    case ActionTask.View:
                        frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem khai báo giảm ccdc");
                        if (M_LAN != "V")
                            frm.Title = "View reduced tools";
                        break;
                }

                frm.Mode = mode;

                bool? dl = frm.ShowDialog();

                if (!dl.GetValueOrDefault() || !dl.HasValue)
                {
                    return;
                }

                if (mode == ActionTask.View)
                    return;

                object ma_cc = R["ma_cc"];
                UpdateThoiGiamInfo(_row);

                // Besides the reduce fields, the UPDATE stamps both the giam and the thoi audit
                // columns and keeps the first-time values in the *_0 columns.
                string cmd2 = @"UPDATE ctdmcc SET ma_giam_cc = @Ma_giam_cc,
                                    ngay_giam = @Ngay_giam, ngay_kh1 = @Ngay_kh1,
                                    so_ct_giam = @So_ct_giam, ly_do_giam = @Ly_do_giam,
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id        
                                 WHERE id = @Id";

                SqlCommand cmd1 = new SqlCommand(cmd2);
                // Codes and the document number go as VarChar and the reason as NVarChar. The
                // dates go as SmallDateTime, so a DBNull in the row becomes SQL NULL.
                cmd1.Parameters.Add("@Ma_giam_cc", SqlDbType.VarChar).Value = _row["ma_giam_cc"];
                cmd1.Parameters.Add("@Ngay_giam", SqlDbType.SmallDateTime).Value = _row["ngay_giam"];
                cmd1.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = _row["ngay_kh1"];
                cmd1.Parameters.Add("@So_ct_giam", SqlDbType.VarChar).Value = _row["so_ct_giam"];
                cmd1.Parameters.Add("@Ly_do_giam", SqlDbType.NVarChar).Value = _row["ly_do_giam"];
                cmd1.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = _row["date_giam"];
                cmd1.Parameters.Add("@Time", SqlDbType.VarChar).Value = _row["time_giam"];
                cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                cmd1.Parameters.Add("@Id", SqlDbType.Int).Value = _row["id"];

                StartupBase.SysObj.ExcuteNonQuery(cmd1);

                // The copy's values, including the new stamps, replace the live row. AcceptChanges
                // then clears its modified state.
                R.Row.ItemArray = _row.ItemArray;
                dt.AcceptChanges();
            }
        }

        /// <summary>
        /// After a Yes/No prompt with No as the default, clears the reduce fields both on the live
        /// row and in ctdmcc. ma_giam_cc and so_ct_giam become empty, ngay_giam and ngay_kh1 become
        /// NULL, and the reasons become empty. The audit stamps are refreshed rather than cleared.
        /// </summary>
        private void DelGiamcc()
        {
            if (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseGiamcc.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            if (ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?", "Thông báo",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            R["ma_giam_cc"] = "";
            R["ngay_giam"] = DBNull.Value;
            R["ngay_kh1"] = DBNull.Value;
            R["so_ct_giam"] = "";
            R["ly_do_giam"] = "";
            UpdateThoiGiamInfo(R.Row);

            string cmd0 = @"UPDATE ctdmcc SET ma_giam_cc = '',
                                                        ngay_giam = NULL, ngay_kh1 = NULL,
                                                        so_ct_giam = '', ly_do_giam = '',
                                                        ly_do_thoi = '',
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id--,
                                                        --date_giam0 = NULL, time_giam0 = NULL, user_id_giam0 = NULL,
                                                        --date_giam = NULL, time_giam = NULL, user_id_giam = NULL
                                                     WHERE id = @Id";

            var cmd = new SqlCommand(cmd0);

            // date_giam and time_giam were just stamped by UpdateThoiGiamInfo, so these parameters
            // hold the current date and time.
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = R["date_giam"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = R["time_giam"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = R["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        private void UpdateGiamccStt()
        {
        }

        /// <summary>
        /// Damage browse. InitFXCC_hong loads rows for the active ma_cc_me, shown with the field
        /// list in strbrowse[8]. Edit, View and Delete are on the toolbar, and F2, F3 and F8 lead
        /// to EditHongcc and DelHongcc. oBrowseHongcc is cleared once the dialog closes.
        /// </summary>
        private void btnHongcc_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            string ma_cc_me = "";

            DataRecord curr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            ma_cc_me = R["ma_cc_me"].ToString();

            SqlCommand cmd = new SqlCommand("EXEC InitFXCC_hong @Ma_cc_me");
            cmd.Parameters.Add("@Ma_cc_me", SqlDbType.NVarChar).Value = ma_cc_me;
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            DataTable cc = ds.Tables[0];

            // Part 8 is the last layout part used, so the damage browse needs at least nine parts.
            string browseFields = strbrowse[8];

            oBrowseHongcc = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, cc.DefaultView, browseFields);
            oBrowseHongcc.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Hỏng cc" : "Damage of tools");

            string ten_cc = R["ten_cc"].ToString();
            string ten_cc2 = R["ten_cc2"].ToString();

            if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                oBrowseHongcc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc.Trim());
            else
                oBrowseHongcc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc2.Trim());

            ToolBar toolBar1 = oBrowseHongcc.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            (toolBar1.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnCalculator") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            oBrowseHongcc.F2 += oBrowseHongcc_F2;
            oBrowseHongcc.F3 += oBrowseHongcc_F3;
            oBrowseHongcc.F8 += oBrowseHongcc_F8;

            ToolBarButton btnXem = new ToolBarButton();
            btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Name = "btnView";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = "Images\\View.png";
            btnXem.BorderBrush = null;
            btnXem.Click += oBrowseHongcc_btnXem_Click;

            ToolBarButton btnMoi = new ToolBarButton();
            btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += oBrowseHongcc_btnMoi_Click;

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png";
            btnSua.BorderBrush = null;
            btnSua.Click += oBrowseHongcc_btnSua_Click;

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png";
            btnXoa.BorderBrush = null;
            btnXoa.Click += oBrowseHongcc_btnXoa_Click;

            if (toolBar1 != null)
            {
                toolBar1.Items.Insert(0, btnSua);
                toolBar1.Items.Insert(1, btnXem);
                toolBar1.Items.Insert(2, btnXoa);
            }

            oBrowseHongcc.frmBrw.LanguageID = "FXCC_brw_Hongcc";

            oBrowseHongcc.ShowDialog();
            oBrowseHongcc = null;
        }

        void oBrowseHongcc_btnSua_Click(object sender, RoutedEventArgs e)
        {
            oBrowseHongcc_F3(null, null);
        }

        void oBrowseHongcc_btnXem_Click(object sender, RoutedEventArgs e)
        {
            oBrowseHongcc_F2(null, null);
        }

        void oBrowseHongcc_btnMoi_Click(object sender, RoutedEventArgs e)
        {
            oBrowseHongcc_F4(null, null);
        }

        void oBrowseHongcc_btnXoa_Click(object sender, RoutedEventArgs e)
        {
            oBrowseHongcc_F8(null, null);
        }

        void oBrowseHongcc_F2(object sender, EventArgs e)
        {
            EditHongcc(ActionTask.View);
        }

        void oBrowseHongcc_F3(object sender, EventArgs e)
        {
            EditHongcc(ActionTask.Edit);
        }

        void oBrowseHongcc_F4(object sender, EventArgs e)
        {
            NewHongcc();
        }

        void oBrowseHongcc_F8(object sender, EventArgs e)
        {
            DelHongcc();
        }

        /// <summary>
        /// Needs a real, active data row in the Damage grid and reads its ma_cc. It then opens
        /// FrmHongcc over a blank one-row clone of the grid's table. When the dialog closes, the
        /// method returns.
        /// </summary>
        private void NewHongcc()
        {
            if (oBrowseHongcc.frmBrw.oBrowse.Records.Count == 0)
                return;

            if (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseHongcc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            string ma_cc = (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells["ma_cc"].Value.ToString();

            FrmHongcc frm = new FrmHongcc();

            DataView dv = oBrowseHongcc.frmBrw.oBrowse.DataSource as DataView;
            DataTable dt = dv.Table;
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();
            newTable.Rows.Add(_row);

            frm.DataContext = newTable.DefaultView;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng ccdc");

            if (M_LAN != "V")
                frm.Title = "Add";

            bool? dl = frm.ShowDialog();

            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }
        }

        /// <summary>
        /// Mirror of EditGiamcc with the roles swapped. A row that already has a reduce date
        /// (ngay_giam) is refused with a message. Otherwise the damage code, date, document number
        /// and reason are edited on a copy and saved to ctdmcc by id, with UpdateThoihongInfo
        /// stamping the hong and thoi audit columns.
        /// </summary>
        private void EditHongcc(ActionTask mode)
        {
            if (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseHongcc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseHongcc.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            // DBNull means the tool has not been reduced. Any reduce date stops the damage edit.
            if (R["ngay_giam"] != DBNull.Value)
            {
                ExMessageBox.Show(2013, StartupBase.SysObj, "Thẻ công cụ đã được khai báo giảm!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            else
            {
                DataView dv = oBrowseHongcc.frmBrw.oBrowse.DataSource as DataView;
                DataTable dt = dv.Table;
                DataTable newTable = dt.Clone();
                DataRow _row = newTable.NewRow();

                _row.ItemArray = R.Row.ItemArray;
                newTable.Rows.Add(_row);

                FrmHongcc frm = new FrmHongcc();
                frm.ActiveRow = R;

                frm.DataContext = newTable.DefaultView;

                switch (mode)
                {
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm khai báo hỏng ccdc");
                        if (M_LAN != "V")
                            frm.Title = "Add damage tools";
                        break;
                    case ActionTask.Edit:
                        frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa khai báo hỏng ccdc");
                        if (M_LAN != "V")
                            frm.Title = "Edit damage tools";
                        break;
                    case ActionTask.View:
                        frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem khai báo hỏng ccdc");
                        if (M_LAN != "V")
                            frm.Title = "View damage tools";
                        break;
                }

                frm.Mode = mode;

                bool? dl = frm.ShowDialog();

                if (!dl.GetValueOrDefault() || !dl.HasValue)
                {
                    return;
                }

                if (mode == ActionTask.View)
                    return;

                object ma_cc = R["ma_cc"];
                // UpdateThoihongInfo refreshes the hong audit columns, and the UPDATE below reads
                // @Date and @Time from date_hong and time_hong.
                UpdateThoihongInfo(_row);

                string cmd2 = @"UPDATE ctdmcc SET ma_hong_cc = @Ma_hong_cc,
                                    ngay_hong = @Ngay_hong, ngay_kh1 = @Ngay_kh1,
                                    so_ct_hong = @So_ct_hong, ly_do_hong = @Ly_do_hong,
                                    date_hong0 = CASE WHEN date_hong0 IS NULL THEN @Date ELSE date_hong0 END, 
                                    time_hong0 = CASE WHEN ISNULL(time_hong0, '') = '' THEN @Time ELSE time_hong0 END, 
                                    user_id_hong0 = CASE WHEN ISNULL(user_id_hong0, 0) = 0 THEN @User_id ELSE user_id_hong0 END,
                                    date_hong = @Date, time_hong = @Time, user_id_hong = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id        
                                 WHERE id = @Id";

                SqlCommand cmd1 = new SqlCommand(cmd2);
                cmd1.Parameters.Add("@Ma_hong_cc", SqlDbType.VarChar).Value = _row["ma_hong_cc"];
                cmd1.Parameters.Add("@Ngay_hong", SqlDbType.SmallDateTime).Value = _row["ngay_hong"];
                cmd1.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = _row["ngay_kh1"];
                cmd1.Parameters.Add("@So_ct_hong", SqlDbType.VarChar).Value = _row["so_ct_hong"];
                cmd1.Parameters.Add("@Ly_do_hong", SqlDbType.NVarChar).Value = _row["ly_do_hong"];
                cmd1.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = _row["date_hong"];
                cmd1.Parameters.Add("@Time", SqlDbType.VarChar).Value = _row["time_hong"];
                cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                cmd1.Parameters.Add("@Id", SqlDbType.Int).Value = _row["id"];

                StartupBase.SysObj.ExcuteNonQuery(cmd1);

                R.Row.ItemArray = _row.ItemArray;
                dt.AcceptChanges();
            }
        }

        /// <summary>
        /// After a Yes/No prompt with No as the default, clears the damage code, date, document
        /// number and reason on the live row and in ctdmcc, and sets ngay_kh1 to NULL. The hong and
        /// thoi audit stamps are refreshed with the current date, time and user.
        /// </summary>
        private void DelHongcc()
        {
            if (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseHongcc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseHongcc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseHongcc.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            if (ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?", "Thông báo",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            R["ma_hong_cc"] = "";
            R["ngay_hong"] = DBNull.Value;
            R["ngay_kh1"] = DBNull.Value;
            R["so_ct_hong"] = "";
            R["ly_do_hong"] = "";
            UpdateThoihongInfo(R.Row);

            string cmd0 = @"UPDATE ctdmcc SET ma_hong_cc = '',
                                                        ngay_hong = NULL, ngay_kh1 = NULL,
                                                        so_ct_hong = '', ly_do_hong = '',
                                                        ly_do_thoi = '',
                                    date_hong0 = CASE WHEN date_hong0 IS NULL THEN @Date ELSE date_hong0 END, 
                                    time_hong0 = CASE WHEN ISNULL(time_hong0, '') = '' THEN @Time ELSE time_hong0 END, 
                                    user_id_hong0 = CASE WHEN ISNULL(user_id_hong0, 0) = 0 THEN @User_id ELSE user_id_hong0 END,
                                    date_hong = @Date, time_hong = @Time, user_id_hong = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id--,
                                                        --date_hong0 = NULL, time_hong0 = NULL, user_id_hong0 = NULL,
                                                        --date_hong = NULL, time_hong = NULL, user_id_hong = NULL
                                                     WHERE id = @Id";

            var cmd = new SqlCommand(cmd0);

            // date_hong and time_hong were just stamped by UpdateThoihongInfo, so this passes the
            // current date and time.
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = R["date_hong"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = R["time_hong"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = R["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        private void UpdateHongccStt()
        {
        }

        /// <summary>
        /// The Pause browse is a two-grid FormBrowse2. InitFXCC_tamdung returns the tool rows
        /// (table 0) and the pause periods (table 1), shown with captions and widths from
        /// strbrowse[4] and [5] and with ma_cc as the key argument. New, Edit, View and Delete act
        /// on the periods in the lower grid; New takes ma_cc from the upper grid.
        /// </summary>
        private void btnTamdung_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            string ma_cc_me = "";

            DataRecord curr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            ma_cc_me = R["ma_cc_me"].ToString();

            SqlCommand cmd = new SqlCommand("EXEC InitFXCC_tamdung @Ma_cc_me");
            cmd.Parameters.Add("@Ma_cc_me", SqlDbType.NVarChar).Value = ma_cc_me;
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            DataTable cc = ds.Tables[0];
            DataTable ctcc = ds.Tables[1];
            // Periods are ordered by tool, then by start date and end date. UpdateTamdungStt
            // numbers the rows in this order.
            ctcc.DefaultView.Sort = "ma_cc, ngay_thoi_kh1, ngay_thoi_kh2";

            string caption1 = strbrowse[4];
            string width1 = strbrowse[5];

            oBrowseTamdung = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, cc.DefaultView, ctcc.DefaultView, caption1,
                width1, "ma_cc");

            oBrowseTamdung.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Tạm dừng p.bổ" : "Pause of tools");

            string ten_cc = R["ten_cc"].ToString();
            string ten_cc2 = R["ten_cc2"].ToString();

            if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                oBrowseTamdung.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc.Trim());
            else
                oBrowseTamdung.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc2.Trim());

            ToolBar toolBar1 = oBrowseTamdung.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            (toolBar1.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnCalculator") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            oBrowseTamdung.F2 += oBrowseTamdung_F2;
            oBrowseTamdung.F3 += oBrowseTamdung_F3;
            oBrowseTamdung.F4 += oBrowseTamdung_F4;
            oBrowseTamdung.F8 += oBrowseTamdung_F8;

            ToolBarButton btnXem = new ToolBarButton();
            btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Name = "btnView";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = "Images\\View.png";
            btnXem.BorderBrush = null;
            btnXem.Click += oBrowseTamdung_btnXem_Click;

            ToolBarButton btnMoi = new ToolBarButton();
            btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += oBrowseTamdung_btnMoi_Click;

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png";
            btnSua.BorderBrush = null;
            btnSua.Click += oBrowseTamdung_btnSua_Click;

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png";
            btnXoa.BorderBrush = null;
            btnXoa.Click += oBrowseTamdung_btnXoa_Click;

            if (toolBar1 != null)
            {
                toolBar1.Items.Insert(0, btnMoi);
                toolBar1.Items.Insert(1, btnSua);
                toolBar1.Items.Insert(2, btnXem);
                toolBar1.Items.Insert(3, btnXoa);
            }

            oBrowseTamdung.frmBrw.LanguageID = "FXCC_brw_tamdung";

            oBrowseTamdung.ShowDialog();
            oBrowseTamdung = null;
        }

        void oBrowseTamdung_btnSua_Click(object sender, RoutedEventArgs e)
        {
            oBrowseTamdung_F3(null, null);
        }

        void oBrowseTamdung_btnXem_Click(object sender, RoutedEventArgs e)
        {
            oBrowseTamdung_F2(null, null);
        }

        void oBrowseTamdung_btnMoi_Click(object sender, RoutedEventArgs e)
        {
            oBrowseTamdung_F4(null, null);
        }

        void oBrowseTamdung_btnXoa_Click(object sender, RoutedEventArgs e)
        {
            oBrowseTamdung_F8(null, null);
        }

        void oBrowseTamdung_F2(object sender, EventArgs e)
        {
            EditTamdung(ActionTask.View);
        }

        void oBrowseTamdung_F3(object sender, EventArgs e)
        {
            EditTamdung(ActionTask.Edit);
        }

        void oBrowseTamdung_F4(object sender, EventArgs e)
        {
            NewTamdung();
        }

        void oBrowseTamdung_F8(object sender, EventArgs e)
        {
            DelTamdung();
        }

        /// <summary>
        /// Needs a real data row active in the upper grid; its ma_cc owns the new period.
        /// FrmTamdung gets a blank clone of the detail table plus the full detail table as Source.
        /// On OK, the dates and the reason go to FXCC_Them_thoi_cc with loai set to 1. The rows it
        /// returns are appended to the detail table, accepted and renumbered, and the last one
        /// becomes the lower grid's active record.
        /// </summary>
        private void NewTamdung()
        {
            if (oBrowseTamdung.frmBrw.oBrowse.Records.Count == 0)
                return;

            if (oBrowseTamdung.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseTamdung.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseTamdung.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            string ma_cc = (oBrowseTamdung.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells["ma_cc"].Value.ToString();

            FrmTamdung frm = new FrmTamdung();

            // The clone is taken from the lower grid's table, because a new period is a detail
            // row.
            DataView dv = oBrowseTamdung.frmBrw.oBrowseCt.DataSource as DataView;
            DataTable dt = dv.Table;
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();
            newTable.Rows.Add(_row);

            frm.DataContext = newTable.DefaultView;
            frm.Source = dt;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng ccdc");

            if (M_LAN != "V")
                frm.Title = "Add";

            bool? dl = frm.ShowDialog();

            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }

            // Begin Putdata
            object ngay_thoi_kh1 = frm.txtngay_thoi_kh1.Value;
            object ngay_thoi_kh2 = frm.txtngay_thoi_kh2.Value;

            // A cleared date box gives null. DBNull is substituted because an ADO.NET parameter
            // whose Value is null counts as not supplied, whereas DBNull sends SQL NULL.
            if (ngay_thoi_kh1 == null)
                ngay_thoi_kh1 = DBNull.Value;

            if (ngay_thoi_kh2 == null)
                ngay_thoi_kh2 = DBNull.Value;

            string cmd01 = @"EXEC FXCC_Them_thoi_cc @ma_cc, @loai, @ngay1, @Ngay2, @Ly_do, @User_id";

            SqlCommand cmd1 = new SqlCommand(cmd01);
            cmd1.Parameters.Add("@ma_cc", SqlDbType.VarChar).Value = ma_cc;
            cmd1.Parameters.Add("@loai", SqlDbType.VarChar).Value = "1";
            cmd1.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = ngay_thoi_kh1;
            cmd1.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = ngay_thoi_kh2;
            cmd1.Parameters.Add("@Ly_do", SqlDbType.NVarChar).Value = frm.txtLy_do_thoi.Text;
            cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd1);
            // Clear empties the clone that served as DataContext. Merge then loads the procedure's
            // first result set into it, and MissingSchemaAction.Ignore drops any column the detail
            // table does not have.
            newTable.Clear();
            newTable.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);

            // If the procedure returns no row, there is nothing to show and the grid is left as it
            // was.
            if (newTable.Rows.Count == 0)
                return;

            var newRow = default(DataRow);

            // Rows are added by value through ItemArray, so newRow is the copy inside the detail
            // table. After the loop it holds the last row added.
            foreach (DataRow r in newTable.Rows)
                newRow = dt.Rows.Add(r.ItemArray);

            // AcceptChanges marks the added rows unchanged, and UpdateTamdungStt then renumbers
            // stt in view order.
            dt.AcceptChanges();
            UpdateTamdungStt();

            if (newRow == null)
                return;

            // The grid record is found by reference to newRow. Any confirms it exists, and
            // FirstOrDefault then returns the same record so it can be activated.
            if (oBrowseTamdung.frmBrw.oBrowseCt.Records.Any(x => 
            {
                    DataRecord curr = x as DataRecord;
                    DataRowView R = curr.DataItem as DataRowView;

                    if (R == null)
                        return false;

                    if (ReferenceEquals(R.Row, newRow))
                        return true;

                    return false;
            }
            ))
            {
                var r = oBrowseTamdung.frmBrw.oBrowseCt.Records.FirstOrDefault(x =>
                {
                    DataRecord curr = x as DataRecord;
                    DataRowView R = curr.DataItem as DataRowView;

                    if (R == null)
                        return false;

                    if (ReferenceEquals(R.Row, newRow))
                        return true;

                    return false;
                }
                );

                oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord = r;
            }
        }

        /// <summary>
        /// Edits the active period row of the lower grid. The form is filled from the row's dates
        /// and reason, not from a cloned DataContext. After OK in a non-View mode, the values and
        /// the date, time, user_id and user_name stamps are written directly onto the live row.
        /// dmccthoikc is then updated by id and stt is renumbered. Cancel leaves the row untouched.
        /// </summary>
        private void EditTamdung(ActionTask mode)
        {
            if (oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord is SummaryRecord ||
                oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            DataView dv = oBrowseTamdung.frmBrw.oBrowseCt.DataSource as DataView;
            DataTable dt = dv.Table;
            string ma_cc = R["ma_cc"].ToString();

            FrmTamdung frm = new FrmTamdung();
            frm.Source = dt;
            frm.ActiveRow = R;

            frm.txtngay_thoi_kh1.Value = R["ngay_thoi_kh1"];
            frm.txtngay_thoi_kh2.Value = R["ngay_thoi_kh2"];
            frm.txtLy_do_thoi.Text = R["ly_do_thoi"].ToString();

            switch (mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng p.bổ");
                    if (M_LAN != "V")
                        frm.Title = "Add pause depreciation";
                    break;
                case ActionTask.Edit:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa tạm dừng p.bổ");
                    if (M_LAN != "V")
                        frm.Title = "Edit pause depreciation";
                    break;
                case ActionTask.View:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem tạm dừng p.bổ");
                    if (M_LAN != "V")
                        frm.Title = "View pause depreciation";
                    break;
            }

            frm.Mode = mode;

            bool? dl = frm.ShowDialog();

            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }

            if (mode == ActionTask.View)
                return;

            object ngay_thoi_kh1 = frm.txtngay_thoi_kh1.Value;
            object ngay_thoi_kh2 = frm.txtngay_thoi_kh2.Value;

            // As in NewTamdung, an empty date box becomes DBNull so the SmallDateTime parameter
            // sends SQL NULL.
            if (ngay_thoi_kh1 == null)
                ngay_thoi_kh1 = DBNull.Value;

            if (ngay_thoi_kh2 == null)
                ngay_thoi_kh2 = DBNull.Value;

            // Written to the live DataRowView before the UPDATE, so the grid shows the edit before
            // the database call is made.
            R["ngay_thoi_kh1"] = ngay_thoi_kh1;
            R["ngay_thoi_kh2"] = ngay_thoi_kh2;
            R["ly_do_thoi"] = frm.txtLy_do_thoi.Text.Trim();

            R["date"] = DateTime.Now.Date;
            // The time is stored as 24-hour HH:mm:ss text, which matches the VarChar @Time
            // parameter.
            R["time"] = DateTime.Now.ToString("HH:mm:ss");
            R["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            R["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            // The first statement rewrites the period and its audit fields by id. The second
            // updates dmcc.ngay_kh1 only when @loai equals 2.
            string cmd1 = @"UPDATE dmccthoikc SET loai_thoi_kh = @loai, ngay_thoi_kh1 = @ngay1, ngay_thoi_kh2 = @Ngay2,
                    ly_do_thoi = @Ly_do,
                    date = @Date, time = @Time, user_id = @User_id, user_name = @User_name WHERE id = @Id;
                    
                    IF @loai = '2' 
                        UPDATE dmcc SET ngay_kh1 =  @Ngay1 WHERE ma_cc = @ma_cc";

            SqlCommand cmd2 = new SqlCommand(cmd1);
            cmd2.Parameters.Add("@ma_cc", SqlDbType.VarChar).Value = ma_cc;
            cmd2.Parameters.Add("@loai", SqlDbType.VarChar).Value = "1";
            cmd2.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = ngay_thoi_kh1;
            cmd2.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = ngay_thoi_kh2;
            cmd2.Parameters.Add("@Ly_do", SqlDbType.NVarChar).Value = frm.txtLy_do_thoi.Text;
            cmd2.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = R["date"];
            cmd2.Parameters.Add("@Time", SqlDbType.VarChar).Value = R["time"];
            cmd2.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd2.Parameters.Add("@User_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
            cmd2.Parameters.Add("@Id", SqlDbType.Int).Value = R["id"];
            StartupBase.SysObj.ExcuteNonQuery(cmd2);

            // The view is sorted by the period dates, so an edited date can move the row.
            // Renumbering keeps stt in step with the new order.
            UpdateTamdungStt();
        }

        /// <summary>
        /// After a Yes/No prompt with No as the default, deletes the active period from dmccthoikc
        /// by id and then marks the DataRowView deleted. UpdateTamdungStt renumbers the rest, and
        /// its AcceptChanges removes the deleted row from the table.
        /// </summary>
        private void DelTamdung()
        {
            if (oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord is SummaryRecord ||
                oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseTamdung.frmBrw.oBrowseCt.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            if (ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?", "Thông báo",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            string cmd1 = "DELETE dmccthoikc WHERE id = @Id";

            var cmd = new SqlCommand(cmd1);
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = R["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);

            R.Delete();
            UpdateTamdungStt();
        }

        /// <summary>
        /// Assigns stt values 1, 2, 3 and so on in the detail view's current sort. Deleted rows are
        /// not in the default view, so after the second of three periods is deleted, the remaining
        /// two become 1 and 2. It returns without changes when no Pause browse is open or its lower
        /// grid has no source. AcceptChanges commits the numbering in memory only; nothing is
        /// written to the database here.
        /// </summary>
        private void UpdateTamdungStt()
        {
            if (oBrowseTamdung == null || oBrowseTamdung.frmBrw.oBrowseCt.DataSource == null)
                return;

            int i = 1;

            DataView dv = oBrowseTamdung.frmBrw.oBrowseCt.DataSource as DataView;

            foreach (DataRowView r in dv)
            {
                r["stt"] = i++;
            }

            dv.Table.AcceptChanges();
        }

        /// <summary>
        /// Transfer browse. InitFXCC_dccc returns the tool row and its department assignment rows,
        /// shown with captions and widths from strbrowse[2] and [3]. The detail view sorts cc0
        /// descending and then ngay_kh, so rows with cc0 of 1 come first. SetRowColorByTag shows
        /// those rows in bold black, and EditDcts and DelDcts refuse to edit or delete them.
        /// </summary>
        private void btnDccc_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            string ma_cc_me = "";

            DataRecord curr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            ma_cc_me = R["ma_cc_me"].ToString();

            SqlCommand cmd = new SqlCommand("EXEC InitFXCC_dccc @Ma_cc_me");
            cmd.Parameters.Add("@Ma_cc_me", SqlDbType.NVarChar).Value = ma_cc_me;
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            DataTable cc = ds.Tables[0];
            DataTable ctcc = ds.Tables[1];
            // cc0 descending puts 1 before 0, and within each group the rows run by ngay_kh.
            ctcc.DefaultView.Sort = "cc0 DESC, ngay_kh";

            string caption1 = strbrowse[2];
            string width1 = strbrowse[3];

            oBrowseDccc = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, cc.DefaultView, ctcc.DefaultView, caption1,
                width1, "ma_cc");

            oBrowseDccc.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Điều chuyển bộ phận sử dụng" : "Transfer using department");

            string ten_cc = R["ten_cc"].ToString();
            string ten_cc2 = R["ten_cc2"].ToString();

            if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                oBrowseDccc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc.Trim());
            else
                oBrowseDccc.frmBrw.Title += string.Format(": {0} - {1}", ma_cc_me.Trim(), ten_cc2.Trim());

            // F2 and the View button go to EditDcts in View mode. F3, F4 and F8 are wired further
            // down to EditDcts in Edit mode, NewDcts and DelDcts.
            oBrowseDccc.F2 += oBrowseDccc_F2;

            ToolBar toolBar1 = oBrowseDccc.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            (toolBar1.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            (toolBar1.FindName("btnCalculator") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            ToolBarButton btnXem = new ToolBarButton();
            btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Name = "btnView";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = "Images\\View.png";
            btnXem.BorderBrush = null;
            btnXem.Click += oBrowseDccc_btnXem_Click;

            oBrowseDccc.F3 += oBrowseDccc_F3;
            oBrowseDccc.F4 += oBrowseDccc_F4;
            oBrowseDccc.F8 += oBrowseDccc_F8;

            ToolBarButton btnMoi = new ToolBarButton();
            btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += oBrowseDccc_btnMoi_Click;

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png";
            btnSua.BorderBrush = null;
            btnSua.Click += oBrowseDccc_btnSua_Click;

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png";
            btnXoa.BorderBrush = null;
            btnXoa.Click += oBrowseDccc_btnXoa_Click;

            if (toolBar1 != null)
            {
                toolBar1.Items.Insert(0, btnMoi);
                toolBar1.Items.Insert(1, btnSua);
                toolBar1.Items.Insert(2, btnXem);
                toolBar1.Items.Insert(3, btnXoa);
            }

            oBrowseDccc.frmBrw.LanguageID = "FXCC_brw_dccc";

            if (Menu_type != "KBCC")
                ContextHelp.SetHelpId(oBrowseDccc.frmBrw, "FXCC_brw_TDCC");

            // Only cc0 equal to the text 1 matches. ArrValue could list several ';'-separated
            // values, and each would become its own trigger.
            SetRowColorByTag(oBrowseDccc.frmBrw.oBrowseCt, "cc0", "1", Color.FromRgb(0, 0, 0), true);

            oBrowseDccc.ShowDialog();
            oBrowseDccc = null;
        }

        /// <summary>
        /// Same numbering as UpdateTamdungStt, for the Transfer lower grid. Because cc0 sorts
        /// first, cc0 values 1, 0, 0 get stt 1, 2, 3.
        /// </summary>
        private void UpdateDcccStt()
        {
            if (oBrowseDccc == null || oBrowseDccc.frmBrw.oBrowseCt.DataSource == null)
                return;

            int i = 1;

            DataView dv = oBrowseDccc.frmBrw.oBrowseCt.DataSource as DataView;

            foreach (DataRowView r in dv)
            {
                r["stt"] = i++;
            }

            dv.Table.AcceptChanges();
        }

        void oBrowseDccc_btnSua_Click(object sender, RoutedEventArgs e)
        {
            oBrowseDccc_F3(null, null);
        }

        void oBrowseDccc_btnXem_Click(object sender, RoutedEventArgs e)
        {
            oBrowseDccc_F2(null, null);
        }

        void oBrowseDccc_btnMoi_Click(object sender, RoutedEventArgs e)
        {
            oBrowseDccc_F4(null, null);
        }

        void oBrowseDccc_btnXoa_Click(object sender, RoutedEventArgs e)
        {
            oBrowseDccc_F8(null, null);
        }

        void oBrowseDccc_F2(object sender, EventArgs e)
        {
            EditDcts(ActionTask.View);
        }

        void oBrowseDccc_F3(object sender, EventArgs e)
        {
            EditDcts(ActionTask.Edit);
        }

        void oBrowseDccc_F4(object sender, EventArgs e)
        {
            NewDcts();
        }

        void oBrowseDccc_F8(object sender, EventArgs e)
        {
            DelDcts();
        }

        /// <summary>
        /// Adds a department transfer for the active tool in the upper grid. A blank clone of the
        /// detail table is prefilled with the tool's sl_cc, and FrmDccc edits it with the tool row
        /// as ActiveRow. On OK the values go to FXCC_Them_dccc; the returned rows are merged,
        /// appended, accepted and renumbered, and the last one is activated, as in NewTamdung.
        /// </summary>
        private void NewDcts()
        {
            if (oBrowseDccc.frmBrw.oBrowse.Records.Count == 0)
                return;

            if (oBrowseDccc.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseDccc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseDccc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            DataRowView dv2 = (oBrowseDccc.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView;
            string ma_cc = dv2["ma_cc"].ToString();

            FrmDccc frm = new FrmDccc();

            DataView dv = oBrowseDccc.frmBrw.oBrowseCt.DataSource as DataView;
            DataTable dt = dv.Table;
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();
            // sl_cc is copied from the tool row, so the form opens with that quantity filled in.
            _row["sl_cc"] = dv2["sl_cc"];
            newTable.Rows.Add(_row);

            frm.DataContext = newTable.DefaultView;
            frm.ActiveRow = dv2;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm điều chuyển ccdc");

            if (M_LAN != "V")
                frm.Title = "Add";

            bool? dl = frm.ShowDialog();

            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }

            // Begin Putdata

            object _ngay_kh = ngay_kh;

            // The date comes from the static ngay_kh field, not from the form. A null value
            // becomes DBNull so the SmallDateTime parameter sends SQL NULL.
            if (_ngay_kh == null)
                _ngay_kh = DBNull.Value;

            // ma_cc and ngay_kh are written into the clone as well; the procedure call below reads
            // them from the locals.
            _row["ma_cc"] = ma_cc;
            _row["ngay_kh"] = _ngay_kh;

            // The procedure receives the tool, the date, the department and accounts chosen in the
            // form, the quantity, the note and the user id. Its first result set holds the rows to
            // add to the grid.
            string cmd01 = "EXEC FXCC_Them_dccc @ma_cc, @ngay_kh, @Ma_bpcc, @Sl_cc,@Tk_cc, @Tk_kh, @Tk_cp, @Ma_phi, @Ma_bpht, @Ma_vv, @Ghi_chu, @User_id";

            SqlCommand cmd1 = new SqlCommand(cmd01);
            cmd1.Parameters.Add("@ma_cc", SqlDbType.VarChar).Value = ma_cc;
            cmd1.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = _ngay_kh;
            cmd1.Parameters.Add("@Ma_bpcc", SqlDbType.VarChar).Value = _row["ma_bpcc"];
            // sl_cc is sent as Decimal, the codes and accounts as VarChar, and ghi_chu as
            // NVarChar.
            cmd1.Parameters.Add("@Sl_cc", SqlDbType.Decimal).Value = _row["sl_cc"];
            cmd1.Parameters.Add("@Tk_cc", SqlDbType.VarChar).Value = _row["tk_cc"];
            cmd1.Parameters.Add("@Tk_kh", SqlDbType.VarChar).Value = _row["tk_kh"];
            cmd1.Parameters.Add("@Tk_cp", SqlDbType.VarChar).Value = _row["tk_cp"];
            cmd1.Parameters.Add("@Ma_phi", SqlDbType.VarChar).Value = _row["ma_phi"];
            cmd1.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = _row["ma_bpht"];
            cmd1.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = _row["ma_vv"];
            cmd1.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = _row["ghi_chu"];
            cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd1);
            newTable.Clear();
            newTable.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);

            // An empty result leaves the lower grid unchanged.
            if (newTable.Rows.Count == 0)
                return;

            var newRow = default(DataRow);

            foreach (DataRow r in newTable.Rows)
                newRow = dt.Rows.Add(r.ItemArray);

            // AcceptChanges marks the added rows unchanged, and UpdateDcccStt renumbers stt with
            // cc0 rows first.
            dt.AcceptChanges();
            UpdateDcccStt();

            if (newRow == null)
                return;

            // The record is found by reference to the last added row, and it becomes the lower
            // grid's active record.
            if (oBrowseDccc.frmBrw.oBrowseCt.Records.Any(x =>
            {
                DataRecord curr = x as DataRecord;
                DataRowView R1 = curr.DataItem as DataRowView;

                if (R1 == null)
                    return false;

                if (ReferenceEquals(R1.Row, newRow))
                    return true;

                return false;
            }
            ))
            {
                var r = oBrowseDccc.frmBrw.oBrowseCt.Records.FirstOrDefault(x =>
                {
                    DataRecord curr = x as DataRecord;
                    DataRowView R1 = curr.DataItem as DataRowView;

                    if (R1 == null)
                        return false;

                    if (ReferenceEquals(R1.Row, newRow))
                        return true;

                    return false;
                }
                );

                oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord = r;
            }
        }

        /// <summary>
        /// Works on the active detail row of the Transfer browse. Real data records must be active
        /// in both grids, because the tool row becomes the form's ActiveRow and supplies ma_cc.
        /// Rows with cc0 of 1 can be viewed but not edited. After OK in Edit mode, the copy gets
        /// date, time, user_id and user_name stamps, ctbpcc is updated by id, the values are copied
        /// back and stt is renumbered.
        /// </summary>
        private void EditDcts(ActionTask mode)
        {
            if (oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseDccc.frmBrw.oBrowse.ActiveRecord == null)
                return;
            if (oBrowseDccc.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowseDccc.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            // Check Active record die not? must part of record
            if (oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord is SummaryRecord ||
                oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord is FilterRecord)
                return;

            string ma_cc = (oBrowseDccc.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells["ma_cc"].Value.ToString();

            DataRecord curr = oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;
            DataView dv = oBrowseDccc.frmBrw.oBrowseCt.DataSource as DataView;
            DataTable dt = dv.Table;

            // cc0 is trimmed before the comparison, so 1 followed by spaces also counts. View mode
            // passes this check.
            if (R["cc0"].ToString().Trim() == "1" && mode == ActionTask.Edit)
            {
                ExMessageBox.Show(12003, StartupBase.SysObj, "Không được sửa phần thông tin gốc ở phần này!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                return;
            }

            // The dialog edits a detached copy, so Cancel or View leaves the grid row unchanged.
            DataTable newTable = dt.Clone();
            DataRow _row = newTable.NewRow();
            _row.ItemArray = R.Row.ItemArray;
            newTable.Rows.Add(_row);

            FrmDccc frm = new FrmDccc();

            frm.DataContext = newTable.DefaultView;
            frm.ActiveRow = (oBrowseDccc.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView;
            frm.Mode = mode;

            frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa điều chuyển ccdc");
            if (M_LAN != "V")
                frm.Title = "Edit";

            // The Edit title is set first and replaced when the mode is View.
            if (mode == ActionTask.View)
            {
                frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem điều chuyển ccdc");
                if (M_LAN != "V")
                    frm.Title = "View";
            }

            bool? dl = frm.ShowDialog();

            if (!dl.GetValueOrDefault() || !dl.HasValue)
            {
                return;
            }

            // Begin Putdata

            if (mode == ActionTask.View)
                return;

            object _ngay_kh = ngay_kh;

            if (_ngay_kh == null)
                _ngay_kh = DBNull.Value;

            // Putting data in heree....

            _row["date"] = DateTime.Now.Date;
            // The stamps go on the copy. ItemArray carries them to the grid row after the UPDATE.
            _row["time"] = DateTime.Now.ToString("HH:mm:ss");
            _row["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            _row["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            // The saved ngay_kh comes from _ngay_kh, which, as in NewDcts, is read from the static
            // ngay_kh field.
            var cmd = new SqlCommand("UPDATE ctbpcc SET ngay_kh = @ngay_kh, " +
                    "ma_bpcc = @Ma_bpcc, " +
                    "tk_cc = @Tk_cc,tk_kh = @Tk_kh,tk_cp = @Tk_cp," +
                    "ma_phi = @Ma_phi,ma_bpht = @Ma_bpht,ma_vv = @Ma_vv," +
                    "ghi_chu = @Ghi_chu, sl_cc = @Sl_cc," +
                    "date = @Date, time = @Time, user_id = @User_id WHERE id = @Id");

            cmd.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = _ngay_kh;
            cmd.Parameters.Add("@Ma_bpcc", SqlDbType.VarChar).Value = _row["ma_bpcc"];
            cmd.Parameters.Add("@Tk_cc", SqlDbType.VarChar).Value = _row["tk_cc"];
            cmd.Parameters.Add("@Tk_kh", SqlDbType.VarChar).Value = _row["tk_kh"];
            cmd.Parameters.Add("@Tk_cp", SqlDbType.VarChar).Value = _row["tk_cp"];
            cmd.Parameters.Add("@Ma_phi", SqlDbType.VarChar).Value = _row["ma_phi"];
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = _row["ma_bpht"];
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = _row["ma_vv"];
            cmd.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = _row["ghi_chu"];
            cmd.Parameters.Add("@Sl_cc", SqlDbType.Decimal).Value = _row["sl_cc"];
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = _row["date"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = _row["time"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = _row["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);

            // The copy replaces the live row, AcceptChanges clears its modified state, and
            // renumbering follows any change in sort position.
            R.Row.ItemArray = _row.ItemArray;
            dt.AcceptChanges();
            UpdateDcccStt();
        }

        /// <summary>
        /// Refuses rows whose cc0 text is exactly 1 (no trimming here), then asks Yes/No with No as
        /// the default. On Yes it deletes the ctbpcc row by id and marks the grid row deleted.
        /// UpdateDcccStt then renumbers the rest and commits the removal in the table.
        /// </summary>
        private void DelDcts()
        {
            if (oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord is SummaryRecord ||
                oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord is FilterRecord)
                return;

            DataRecord curr = oBrowseDccc.frmBrw.oBrowseCt.ActiveRecord as DataRecord;
            DataRowView R = curr.DataItem as DataRowView;

            if (R["cc0"].ToString().Equals("1"))
            {
                ExMessageBox.Show(975, StartupBase.SysObj, "Không được xóa phần thông tin gốc ở phần này!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                return;
            }

            if (ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?", "Thông báo",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            string cmd1 = "DELETE ctbpcc WHERE id = @Id";

            var cmd = new SqlCommand(cmd1);
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = R["id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);

            R.Delete();

            UpdateDcccStt();
        }

        /// <summary>
        /// Stamps the same current date, HH:mm:ss time, user id and user name into both the thoi
        /// and the giam audit columns of r. The *_0 columns keep the first stamp: each is filled
        /// only when it is DBNull, blank text or a user id that parses to 0. The plain columns take
        /// new values on every save. The SQL UPDATEs apply the same first-value rule on the server.
        /// </summary>
        private void UpdateThoiGiamInfo(DataRow r)
        {
            r["date_thoi"] = r["date_giam"] = DateTime.Now.Date;
            r["time_thoi"] = r["time_giam"] = DateTime.Now.ToString("HH:mm:ss");
            r["user_id_thoi"] = r["user_id_giam"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            r["user_name_thoi"] = r["user_name_giam"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            if (r["date_giam0"] == null || r["date_giam0"] == DBNull.Value) r["date_giam0"] = r["date_giam"];
            if (r["time_giam0"] == null || r["time_giam0"].ToString().Trim() == "") r["time_giam0"] = r["time_giam"];
            // Parsedecimal turns DBNull, whose text is empty, into 0, so a missing user id counts
            // as unset.
            if (r["user_id_giam0"] == null || Parsedecimal(r["user_id_giam0"], 0) == 0) r["user_id_giam0"] = r["user_id_giam"];
            if (r["user_name_giam0"] == null || r["user_name_giam0"].ToString().Trim() == "") r["user_name_giam0"] = r["user_name_giam"];

            if (r["date_thoi0"] == null || r["date_thoi0"] == DBNull.Value) r["date_thoi0"] = r["date_thoi"];
            if (r["time_thoi0"] == null || r["time_thoi0"].ToString().Trim() == "") r["time_thoi0"] = r["time_thoi"];
            if (r["user_id_thoi0"] == null || Parsedecimal(r["user_id_thoi0"], 0) == 0) r["user_id_thoi0"] = r["user_id_thoi"];
            if (r["user_name_thoi0"] == null || r["user_name_thoi0"].ToString().Trim() == "") r["user_name_thoi0"] = r["user_name_thoi"];
        }

        /// <summary>
        /// Same stamping rule as UpdateThoiGiamInfo, applied to the hong and thoi column sets. It
        /// is used by EditHongcc and DelHongcc.
        /// </summary>
        private void UpdateThoihongInfo(DataRow r)
        {
            r["date_thoi"] = r["date_hong"] = DateTime.Now.Date;
            r["time_thoi"] = r["time_hong"] = DateTime.Now.ToString("HH:mm:ss");
            r["user_id_thoi"] = r["user_id_hong"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            r["user_name_thoi"] = r["user_name_hong"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            if (r["date_hong0"] == null || r["date_hong0"] == DBNull.Value) r["date_hong0"] = r["date_hong"];
            if (r["time_hong0"] == null || r["time_hong0"].ToString().Trim() == "") r["time_hong0"] = r["time_hong"];
            if (r["user_id_hong0"] == null || Parsedecimal(r["user_id_hong0"], 0) == 0) r["user_id_hong0"] = r["user_id_hong"];
            if (r["user_name_hong0"] == null || r["user_name_hong0"].ToString().Trim() == "") r["user_name_hong0"] = r["user_name_hong"];

            if (r["date_thoi0"] == null || r["date_thoi0"] == DBNull.Value) r["date_thoi0"] = r["date_thoi"];
            if (r["time_thoi0"] == null || r["time_thoi0"].ToString().Trim() == "") r["time_thoi0"] = r["time_thoi"];
            if (r["user_id_thoi0"] == null || Parsedecimal(r["user_id_thoi0"], 0) == 0) r["user_id_thoi0"] = r["user_id_thoi"];
            if (r["user_name_thoi0"] == null || r["user_name_thoi0"].ToString().Trim() == "") r["user_name_thoi0"] = r["user_name_thoi"];
        }

        /// <summary>
        /// Chuyển một obj về kiểu số, nếu lỗi thì trả về giá trị mặc định
        /// </summary>
        public decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            // When obj is null, the text of defaultvalue itself is parsed. decimal.TryParse uses
            // the current culture and writes 0 to ret when the text does not parse. Every caller
            // here passes 0, so DBNull, whose text is empty, yields 0.
            decimal ret = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out ret);

            return ret;
        }

        /// <summary>
        /// Thin forwarding handlers. Toolbar clicks, the ToolBar_Cm_* commands and the F-key
        /// handlers all end in Copy, Sua, Xem, Them, Xoa, DoiMa or In, so each action's guards live
        /// in a single method.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Copy();
        }

        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            Sua();
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            Xem();
        }

        private void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            Them();
        }

        private void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            Xoa();
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void ToolBar_Cm_In()
        {
            In();
        }

        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        void ToolBar_Cm_Moi()
        {
            Them();
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            Xem();
        }

        /// <summary>
        /// Opens the active dmcc record read-only in FrmFXCC. currActionTask acts as a busy flag:
        /// any value other than None makes the method return at once, and showWindow resets it to
        /// None when the dialog closes. currSqlTableKey takes the record's ma_cc_me cell
        /// (SqlTableKey) without trimming.
        /// </summary>
        private void Xem()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau("Thông tin công cụ") : "Asset information";
            showWindow();

        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit is allowed only for records whose ma_dvcs equals the current unit M_ma_dvcs, both
        /// trimmed; other records get a message. The old key is kept in ma_cc_me_old before the
        /// dialog opens. If LastEditRow is set after showWindow, the main grid is reloaded and the
        /// record with that row's ma_cc_me is reselected.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            if (!((oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() ==
                StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1310, StartupBase.SysObj, "Không thể sửa công cụ của đơn vị khác!",
                        "Ledgerline",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return;
            }

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            currActionTask = ActionTask.Edit;
            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Sua dorsarel cu dung cu" : "Edit tool & supply";

            ma_cc_me_old = (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_cc_me"].ToString().Trim();
            showWindow();

			if (LastEditRow != null)
            {
                // Reloads with a null sender, so no key is captured there. The record is then
                // picked below by the trimmed ma_cc_me of LastEditRow.
                oBrowse_CTRL_R(null, null);

                var maincode1 =
                    oBrowse.frmBrw.oBrowse.Records.FirstOrDefault(
                        x =>
                        {
                            DataRecord curr = x as DataRecord;
                            DataRowView R = curr.DataItem as DataRowView;

                            if (R == null)
                                return false;

                            if (R["ma_cc_me"].ToString().Trim() == LastEditRow["ma_cc_me"].ToString().Trim())
                                return true;

                            return false;
                        }
                        );

                if (maincode1 != null)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = maincode1;
			}
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Adds a new dmcc record. currSqlTableKey is the active data record's key when there is
        /// one and empty otherwise; showWindow loads with an empty key for Add either way.
        /// Afterwards the grid is reloaded and the saved record is selected, as in Sua.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None)
                return;

            currActionTask = ActionTask.Add;

            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null &&
                !(oBrowse.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord))
            {
                // Check Active record die not? must part of record
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            }
            else
                currSqlTableKey = "";

            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Them dorsarel cu dung cu" : "Add tool & supply";
            showWindow();

            if (LastEditRow != null)
            {
                oBrowse_CTRL_R(null, null);

                var maincode1 =
                    oBrowse.frmBrw.oBrowse.Records.FirstOrDefault(
                        x =>
                        {
                            DataRecord curr = x as DataRecord;
                            DataRowView R = curr.DataItem as DataRowView;

                            if (R == null)
                                return false;

                            if (R["ma_cc_me"].ToString().Trim() == LastEditRow["ma_cc_me"].ToString().Trim())
                                return true;
                            
                            return false;
                        }
                        );

                if (maincode1 != null)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = maincode1;
            }
        }

        /// <summary>
        /// Loads the active record as the source of a copy. showWindow blanks its key, several
        /// dates, the reduce fields and the child keys before FrmFXCC opens, so the form starts
        /// with the source values but no key. The grid is reloaded and the saved record selected
        /// afterwards.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Them dorsarel cu dung cu" : "Add tool & supply";
            showWindow();

            if (LastEditRow != null)
            {
                oBrowse_CTRL_R(null, null);

                var maincode1 =
                    oBrowse.frmBrw.oBrowse.Records.FirstOrDefault(
                        x =>
                        {
                            DataRecord curr = x as DataRecord;
                            DataRowView R = curr.DataItem as DataRowView;

                            if (R == null)
                                return false;

                            if (R["ma_cc_me"].ToString().Trim() == LastEditRow["ma_cc_me"].ToString().Trim())
                                return true;

                            return false;
                        }
                        );

                if (maincode1 != null)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = maincode1;
            }
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Change-code flow. After the busy check it requires Edit permission on the menu and a
        /// record of the current unit. It then opens frmChangeListId with the old key and the name
        /// filled into both the old and the new boxes, and hands it oBrowse. This method does not
        /// set currActionTask and does not reload the grid after the dialog.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.ActiveRecord == null)
                return;

            if (!LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.Edit, StartupBase.Menu_Id))
            {
                ExMessageBox.Show(1213, StartupBase.SysObj, "Không có quyền đổi mã!", "Xac nhan nhap lieu",
                                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (!((oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() ==
                StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1315, StartupBase.SysObj, "Không thể đổi mã công cụ của đơn vị khác!",
                        "Ledgerline",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return;
            }

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            // oldValue keeps the raw cell text for the old-key box and the dialog constructor. The
            // new-key box starts with the trimmed text.
            string oldValue = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            frmChangeListId wdChangeListId = new frmChangeListId(sqlTableName, oldValue);

            wdChangeListId.txtOldValue.Text = oldValue;
            wdChangeListId.txtNewValue.Text = oldValue.Trim();
            wdChangeListId.txtNameOldValue.Text = oBrowse.ActiveRecord.Cells["ten_cc"].Value.ToString().Trim();
            wdChangeListId.txtNameNewValue.Text = oBrowse.ActiveRecord.Cells["ten_cc"].Value.ToString().Trim();
            wdChangeListId.oBrowse = oBrowse;

            wdChangeListId.ShowDialog();
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Prints every row of v_dmcc (sqlTableView) through ReportManager, using the report file
        /// named in CommandInfo's rep_file column, and opens a preview.
        /// </summary>
        private void In()
        {
            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView);
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            ReportManager io = new ReportManager(StartupBase.SysObj, SmVoucherLib.StartUpTrans.CommandInfo["rep_file"].ToString());
            io.Preview(ds);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Delete flow: busy check, a real data record, same unit, Delete permission,
        /// CheckValidDeletecc, then a Yes/No prompt with No as the default. On Yes, FXCC-Delete
        /// removes the record, the grid is reloaded and the same position is reselected, clamped to
        /// the end. With 5 records and the last (index 4) deleted, the reload has 4, so index 3 is
        /// activated. currActionTask returns to None at the end, including after a logged
        /// SqlException.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None)
                return;

            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            // Check Active record die not? must part of record
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is SummaryRecord ||
                oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;

            if (!((oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() ==
                StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                ExMessageBox.Show(1320, StartupBase.SysObj, "Không thể xóa công cụ của đơn vị khác!",
                        "Ledgerline",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return;
            }

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    if (CheckValidDeletecc(currSqlTableKey.Trim()))
                    {
                        if (ExMessageBox.Show(1325, StartupBase.SysObj, "Có chắn chắn xóa không?", "",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // The index is read before the delete, because the reload replaces all
                            // records.
                            int index = oBrowse.ActiveRecord.Index;

                            DeleteVoucher(currSqlTableKey.Trim());
                            
                            oBrowse_CTRL_R(null, null);

							if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                            {
								if (index >= oBrowse.frmBrw.oBrowse.Records.Count)
                                    index = oBrowse.frmBrw.oBrowse.Records.Count - 1;

                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
							}
                        }
                    }
                }
                catch (SqlException rr)
                {
                    ErrorLog.CatchMessage(rr);
                }
                }
                else
                {
                ExMessageBox.Show(1330, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]!", "",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// A result of 0 from CheckDeleteListdmcc means the record must not be deleted: a message
        /// is shown and false is returned. CheckDeleteListdmcc also returns 0 when its call throws,
        /// so a failed check refuses the delete as well.
        /// </summary>
        private bool CheckValidDeletecc(string ma_cc_me)
        {
            int i;
            i = CheckDeleteListdmcc(ma_cc_me);
            if (i == 0) 
				{
                    ExMessageBox.Show(1335, StartupBase.SysObj, "Đã có phát sinh không được xóa!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
				}
            return true;
        }
        /// <summary>
        /// Same test without a message. A nonzero result gives true; 0, including a failed call,
        /// gives false.
        /// </summary>
        public static bool CheckValidEditcc(string ma_cc_me)
        {
            int i;
            i = CheckDeleteListdmcc(ma_cc_me);
            if (i == 0) return false;
            return true;
        }

        /// <summary>
        /// Entry point for callers outside this browse, such as a lookup. It sets currActionTask
        /// from Mode, replaces StartupBase.SysObj with the caller's SysObj, sets IsLoadFromLookUp,
        /// and opens FrmFXCC through showWindow for Add, for Edit with Current_Ma_tk as the key, or
        /// for View, which also refreshes TableFields. Other modes only pass the permission check.
        /// It returns the table LastEditRow belongs to, or null when LastEditRow is not set.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_tk)
        {
            currActionTask = Mode;

            // Permission is checked here and again inside showWindow.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Them dorsarel cu dung cu" : "Add tool & supply";
                            showWindow();
                            break;

                        }
                        catch (Exception exx1)
                        {
                            ErrorLog.CatchMessage(exx1);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_tk;
                            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Sua dorsarel cu dung cu" : "Edit tool & supply";
                            showWindow();
                            break;

                        }
                        catch (Exception exx1)
                        {
                            ErrorLog.CatchMessage(exx1);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_tk;
                            TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                            titleWindow = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Thong tin dorsarel cu" : "asset information";
                            showWindow();
                            break;

                        }
                        catch (Exception exx1)
                        {
                            ErrorLog.CatchMessage(exx1);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(1340, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                 MessageBoxButton.OK, MessageBoxImage.Asterisk);

                currActionTask = ActionTask.None;
            }

            // When showWindow set LastEditRow, its Table is table 0 of DsTrans, so the caller
            // receives the saved header data.
            if (LastEditRow == null)
                return null;
            return LastEditRow.Table;
        }

        /// <summary>
        /// Loads the record for currActionTask into the shared SmVoucherLib.StartUpTrans.DsTrans
        /// with LoadFXCC, then shows FrmFXCC modally. Missing data is handled by mode: View ends
        /// silently, Edit shows a message, Add and Copy continue. After the dialog, LastEditRow is
        /// set when the first row of table 0's DefaultView has a non-empty ma_cc_me. currActionTask
        /// returns to None on every normal exit, which releases the busy guard in the main-grid
        /// actions.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                SqlCommand inp = new SqlCommand("exec [LoadFXCC] @ma_cc_me");
                // Add passes an empty key; every other mode passes currSqlTableKey.
                inp.Parameters.Add("@ma_cc_me", SqlDbType.Char).Value = currActionTask == ActionTask.Add ? "" : currSqlTableKey;
                SmVoucherLib.StartUpTrans.DsTrans = SmVoucherLib.DataProvider.FillCommand(StartupBase.SysObj, inp);

                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                {
                    if (currActionTask == ActionTask.View)
                    {
                        currActionTask = ActionTask.None;
                        return;
                    }
                    else if (currActionTask == ActionTask.Edit)
                    {
                        ExMessageBox.Show(1234, StartupBase.SysObj, "Số liệu không hợp lệ!", "",
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        currActionTask = ActionTask.None;

                        return;
                    }
                }

                // Copy keeps the loaded values but blanks the key, the ngay_kh1, ngay_khc and
                // ngay_giam dates, and the reduce code, document number and reason. It assigns the
                // current unit and user name and clears ma_cc_me in child tables 1 and 2, so
                // nothing in DsTrans still carries the source key.
                if (currActionTask == ActionTask.Copy)
                {
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ma_cc_me"] = "";
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ngay_kh1"] = DBNull.Value;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ngay_khc"] = DBNull.Value;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ngay_giam"] = DBNull.Value;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ma_giam_cc"] = DBNull.Value;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["so_ct"] = DBNull.Value;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ly_do_giam"] = DBNull.Value;

                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

                    for (int ii = 0; ii < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Count; ii++)
                    {
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows[ii]["ma_cc_me"] = "";
                    }

                    for (int ii = 0; ii < SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Count; ii++)
                    {
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows[ii]["ma_cc_me"] = "";
                    }
                }

                FrmFXCC frmTrans = new FrmFXCC(currActionTask);
                frmTrans.Title = titleWindow;

                try
                {
                    // Any exception from the dialog is swallowed, so the state reset below still
                    // runs.
                    frmTrans.ShowDialog();
                }
                catch (Exception ex)
                { }

                if (currActionTask == ActionTask.View)
                {
                    currActionTask = ActionTask.None;
                }
                else
                {
                    // Only a non-empty key sets LastEditRow. An empty key leaves LastEditRow as it
                    // was.
                    if (!String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["ma_cc_me"].ToString()))
                    {
                        LastEditRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                    }

                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                ExMessageBox.Show(1345, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        // Check delete listdmcc
        public static int CheckDeleteListdmcc(string ma_cc_me)
        {
            // Runs CheckXoacc and casts its scalar to int. 0 is both the not-deletable answer and
            // the fallback when the call or the cast throws, because errors are logged and i keeps
            // its initial 0.
            int i = 0;
            try
            {
                SqlCommand outp = new SqlCommand("exec [CheckXoacc] @ma_cc_me");
                outp.Parameters.Add("@ma_cc_me", SqlDbType.Char).Value = ma_cc_me;
                i = (int)(StartupBase.SysObj.ExcuteScalar(outp));
            }
            catch (Exception rr)
            {
                ErrorLog.CatchMessage(rr);
            }
            return i;
        }

        // Check khieu hao
        public static int Checkkhcc(string ma_cc_me)
        {
            // Counts Ctkhcc rows whose ma_cc_me matches the argument with LIKE. A value without %
            // or _ matches exactly; a value containing them matches as a pattern. Errors are
            // logged and give 0.
            int i = 0;
            try
            {
                var cmd = new SqlCommand(@"Select COUNT(1) FROM Ctkhcc WHERE ma_cc_me LIKE @ma_cc_me");

                cmd.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = ma_cc_me;
                i = (int)(StartupBase.SysObj.ExcuteScalar(cmd));
            }
            catch (Exception rr)
            {
                ErrorLog.CatchMessage(rr);
            }
            return i;
        }

        /// <summary>
        /// Xoá cả bản ghi
        /// </summary>
        /// <param name="ma_cc_me"></param>
        public static void DeleteVoucher(string ma_cc_me)
        {
            // Calls the FXCC-Delete procedure (the brackets allow the hyphen in the name) with the
            // key as a Char parameter declared with size 8. Xoa reloads the grid afterwards.
            SqlCommand baseu = new SqlCommand("exec [FXCC-Delete] @ma_cc_me");
            baseu.Parameters.Add("@ma_cc_me", SqlDbType.Char, 8).Value = ma_cc_me;
            StartupBase.SysObj.ExcuteNonQuery(baseu);
        }

        /// <summary>
        /// Replaces the grid's DataRecordCellAreaStyle with a new style based on the existing one,
        /// or on the Office2k7Blue theme's default when none is set, so earlier setters still
        /// apply. Each ';'-separated value in ArrValue becomes a DataTrigger on
        /// Record.DataItem.&lt;ColumnTag&gt;; a match sets the foreground to color and, when IsBold
        /// is true, the weight to bold. ColumnTag cc0 with ArrValue 1;2 gives two triggers, for cc0
        /// values 1 and 2.
        /// </summary>
        public static void SetRowColorByTag(XamDataGrid obrowse, string ColumnTag, string ArrValue, Color color, bool IsBold)
        {
            // Style setting for color by key

            Style settingstyle = obrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style coloringstyle = new Style(typeof(DataRecordCellArea));

            if (settingstyle == null)
            {
                coloringstyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                coloringstyle.BasedOn = settingstyle;
            }

            Binding bidding = new Binding(@"Record.DataItem." + ColumnTag);
            // RelativeSource Self starts the binding at the DataRecordCellArea itself, so the path
            // runs through its Record to the row's data item.
            bidding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

            string[] arrArrValue = ArrValue.Split(';');
            DataTrigger[] bdatatrigger = new DataTrigger[arrArrValue.Length];

            for (int i = 0; i < arrArrValue.Length; i++)
            {
                bdatatrigger[i] = new DataTrigger();

                bdatatrigger[i].Binding = bidding;
                // All triggers share one Binding object; only the compared Value differs between
                // them.
                bdatatrigger[i].Value = arrArrValue[i];

                Setter bcolor = new Setter()
                {
                    Property = System.Windows.Controls.Control.ForegroundProperty,
                    Value = new SolidColorBrush(color)
                };

                Setter boldtext = new Setter()
                {
                    Property = System.Windows.Controls.Control.FontWeightProperty,
                    Value = FontWeights.Bold
                };


                bdatatrigger[i].Setters.Add(bcolor);


                if (IsBold)
                {
                    bdatatrigger[i].Setters.Add(boldtext);
                }

                coloringstyle.Triggers.Add(bdatatrigger[i]);
            }

            try
            {
                // A failure to assign the style is logged, and the method returns normally.
                obrowse.FieldLayoutSettings.DataRecordCellAreaStyle = coloringstyle;
            }
            catch (Exception rr)
            {
                ErrorLog.CatchMessage(rr);
            }
        }

        /// <summary>
        /// Right-aligns a document number to So_ctLength. null or DBNull gives empty text.
        /// Otherwise trailing spaces are trimmed and spaces are added on the left, so 123 followed
        /// by two spaces becomes nine spaces and 123 at length 12. Text already longer than
        /// So_ctLength comes back unchanged, because PadLeft never shortens.
        /// </summary>
        public static string PadLeftSo_ct(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            return value.ToString().TrimEnd().PadLeft(So_ctLength);
        }
    }
}
