/*
 * Runs a fixed-asset list screen. Run reads the menu's command info and shows a start dialog. It
 * then loads rows through the FATSCD_Load stored procedure for the current unit and opens a browse
 * grid with a rebuilt toolbar. Toolbar buttons and function keys lead into showWindow, Xoa or
 * DoiMa. These check permissions, open the detail or change-code dialogs, and reload the grid
 * through LoadData. All state is static and shared: obrowse holds the grid, Menu_type decides
 * whether editing commands are offered, and currActionTask with currSqlTableKey mark the operation
 * in progress.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Smdmlog;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ToolBarButton = JalroTra.ToolBarButton;


namespace FATSCD
{
    /// <summary>
    /// Every handler dereferences the static obrowse, so Run must have built the browse form before
    /// any key, button or callback reaches this class.
    /// </summary>
    public class StartUp : SmVoucherLib.StartUpTrans
    {
        #region Biến

        /// <summary>
        /// sqlTableName names the list for the field-length lookup, the history log and the
        /// closed-period check. ListId selects the list's catalogue row, and sqlTableView is the
        /// source for printing.
        /// </summary>
        public static string sqlTableName = "dmts";
        public static string ListId = "dmts";
        public static string sqlTableCTName = "ctdmts";
        public static string sqlTableCTCTName = "ctctts";
        public static string sqlTableCTBPName = "ctbpts";
        public static string sqlTableView = "v_dmts";
        /// <summary>
        /// SqlTableKey is the grid column read as the record key by Refresh, showWindow, DoiMa and
        /// Xoa, and it is the value matched when reselecting a row after a reload.
        /// </summary>
        public static string SqlTableKey = "so_the_ts";
        public static string ma_ts_old = string.Empty;
        internal static FormBrowse obrowse = null;
        /// <summary>
        /// None means idle. Xoa sets Delete while it runs and resets it at the end, and both DoiMa
        /// and Xoa refuse to start while it is not None.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Key of the record being deleted or recoded, trimmed by DoiMa but stored untrimmed by
        /// Xoa.
        /// </summary>
        public static string currSqlTableKey = string.Empty;

        public static string titleWindow = string.Empty;

 
        public static DataRow LastEditRow = null;
        public static string M_MA_DVCS = "";
        /// <summary>
        /// These defaults are replaced in Run. Ngay_giam becomes the period start date, and
        /// Ngay_tang becomes 12 months later minus one day. For example, a start of 1 January gives
        /// Ngay_tang of 31 December of the same year. Both are passed to FATSCD_Load.
        /// </summary>
        public static DateTime Ngay_tang = DateTime.Today;
        public static DateTime Ngay_giam = DateTime.Today;
        public static bool ischktang = false;
        public static bool ischkgiam = false;
        /// <summary>
        /// Taken from the command's "parameter" column, trimmed and upper-cased, so comparisons
        /// against "KBTS" and "DRILLDOWN" do not depend on case or padding.
        /// </summary>
        public static string Menu_type = "";
        
        public static object ngay_kh;
        private static string Title = "";
        /// <summary>
        /// Cache behind TableFields; it stays null until the first read and is never reset.
        /// </summary>
        public static DataTable _tableFields = null;
        #endregion

        /// <summary>
        /// The order here matters: the command info must be read before the columns and title, the
        /// start dialog must succeed before data loads, and InitFormBrowse must run before the
        /// toolbar and grid are touched.
        /// </summary>
        public override void Run()
        {
            try
            {
                JalroTra.StartupBase.Namespace = this.GetType().Namespace;
                StartUp.M_MA_DVCS = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
                // Period start for today; the loaded range ends one day short of a full year after
                // it.
                Ngay_giam = NgayTC.GetStartDate(DateTime.Today);
                Ngay_tang = Ngay_giam.AddMonths(12).AddDays(-1);
                StartUp.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
                // Menu_type drives IsKBTS, which enables or hides every editing command in the
                // toolbar and key handler.
                StartUp.Menu_type = StartUp.CommandInfo["parameter"].ToString().Trim().ToUpper();
                string columns;
                // The Vietnamese setup uses the Vbrowse1 column list and "bar" title, and the
                // other language uses ebrowse1 and "bar2".
                if (JalroTra.StartupBase.IsVie)
                {
                    columns = StartUp.CommandInfo["Vbrowse1"].ToString().Trim();
                    Title = StartUp.CommandInfo["bar"].ToString();
                }
                else
                {
                    columns = StartUp.CommandInfo["ebrowse1"].ToString().Trim();
                    Title = StartUp.CommandInfo["bar2"].ToString();
                }

                Title = LorlaNor.SysFunc.Cat_Dau(Title);


                StartUp.obrowse = new FormBrowse();
                StartFrm start = new StartFrm();
                start.Title = Title;
                // ShowDialog returns a nullable bool that is cast here. Cancelling the start
                // dialog ends Run without loading data or showing the grid.
                if ((bool)start.ShowDialog() != true) return;

                // Replaces the default of 12 with the actual width of the so_ct column from the
                // list's field table.
                StartUp.So_ctLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "so_ct");

                DataSet dsList = this.LoadData();
                DataTable tbList = dsList.Tables[0];

                // The view and column list must be assigned before InitFormBrowse so the grid is
                // built against them.
                obrowse.ObrowseView = tbList.DefaultView;
                obrowse.BrowseFields = columns; 

                obrowse.InitFormBrowse();

                obrowse.frmBrw.Title = Title;

                // Ctrl+L in the grid reopens the start dialog and reloads through obrowse_CTRL_L.
                obrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(obrowse_CTRL_L);
                obrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                obrowse.DataGrid.GroupByAreaLocation = GroupByAreaLocation.None;

                // One-shot handler that moves focus to the first toolbar button the first time the
                // grid gets focus.
                obrowse.DataGrid.GotFocus += new RoutedEventHandler(datagrid_gotfocus);


                // Runs after InitFormBrowse because it looks up the browse form's named toolbar
                // elements.
                this.InitToolbar();

                obrowse.frmBrw.LanguageID = "FATSCD_brw";
                // Blocks until the browse closes, after which Environment.Exit ends the whole
                // process rather than returning to the caller.
                obrowse.ShowDialog();

                Environment.Exit(0);
            }
            catch (Exception e)
            {

                // Any exception from setup or from the modal browse is passed to the shared error
                // log instead of escaping Run.
                SmErrorLib.ErrorLog.CatchMessage(e);
            }

        }

        void datagrid_gotfocus(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes itself so that later focus changes inside the grid are not
            // pulled back to the toolbar.
            obrowse.DataGrid.GotFocus -= datagrid_gotfocus;
            SetToolbarFocus();
        }

        /// <summary>
        /// btn is item 0 of tbReport, which InitToolbar fills with the New button in KBTS mode and
        /// the View button otherwise. Its focus is queued at Background priority so it runs after
        /// the toolbar has taken focus and finished layout.
        /// </summary>
        void SetToolbarFocus()
        {
            var tbArea = obrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (tbArea == null) return;

            var btn = tbArea.Items[0] as ToolBarButton;   // Nếu bạn chỉ muốn focus tới nút đầu tiên.
            obrowse.frmBrw.ToolBar.Focus();

            tbArea.Dispatcher.BeginInvoke(new Action(() =>
            {
                btn.Focus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Only Ctrl+F4 or keys without modifiers pass the first test. F4 opens New, Ctrl+F4 opens
        /// Copy, F3 opens Edit, F6 opens change-code and F8 deletes, all only when IsKBTS. F2 opens
        /// View in every mode. The key event is not marked handled.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        if (!IsKBTS) return;
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                            this.btnCopy_Click(null, null);
                        else
                            this.btnMoi_Click(null, null);
                        break;
                    case Key.F3:
                        if (!IsKBTS) return;
                        this.btnSua_Click(null, null);
                        break;
                    case Key.F2:
                        this.btnView_Click(null, null);
                        break;
                    case Key.F6:
                        if (!IsKBTS) return;
                        this.btnDoima_Click(null, null);
                        break;
                    case Key.F8:
                        if (!IsKBTS) return;
                        this.btnXoa_Click(null, null);
                        break;
                }
            }

            return;
        }

        /// <summary>
        /// True for menu parameters "KBTS" and "DRILLDOWN". Any other value gives a read-only
        /// browse.
        /// </summary>
        internal static bool IsKBTS
        {
            get
            {
                return Menu_type == "KBTS" || Menu_type == "DRILLDOWN";
            }
        }

        /// <summary>
        /// Hides five built-in buttons and builds custom ones. Edit, copy, delete and change-code
        /// require both IsKBTS and at least one row, while View and the special-character check
        /// require only rows. Export, filter and calculator are taken out of tbReport and
        /// reinserted so they sit at fixed positions among the custom buttons.
        /// </summary>
        private void InitToolbar()
        {

            var toolbar = obrowse.frmBrw.ToolBar;
            (toolbar.FindName("btnRefresh") as Button).Visibility = Visibility.Collapsed;
            (toolbar.FindName("btnEdit") as Button).Visibility = Visibility.Collapsed;
            (toolbar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
            (toolbar.FindName("btnPrint") as Button).Visibility = Visibility.Collapsed; // Hidden built-in printer button
            (toolbar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed; // Hidden built-in fillter menu

            var btnMoi = new ToolBarButton()
            {
                Text = "Mới",
                Text2 = "New",
                Name = "btnMoi",
                ToolTip = "F4",
                ImagePath = @"Images\AddNew.png",
                BorderBrush = null
            };

            btnMoi.Click += new RoutedEventHandler(this.btnMoi_Click);
            btnMoi.IsEnabled = StartUp.IsKBTS;
            var btnSua = new ToolBarButton()
            {
                Text = "Sửa",
                Text2 = "Edit",
                Name = "btnSua",
                ToolTip = "F3",
                ImagePath = @"Images\Edit.png",
                BorderBrush = null,
                IsEnabled = StartUp.IsKBTS && obrowse.ObrowseView.Count > 0
            };
            btnSua.Click += new RoutedEventHandler(this.btnSua_Click);

            var btnCopy = new ToolBarButton()
            {
                Text = "Copy",
                Text2 = "Copy",
                Name = "btnCopy",
                ToolTip = "Ctrl+F4",
                ImagePath = @"Images\Copy.png",
                BorderBrush = null,
                IsEnabled = StartUp.IsKBTS && obrowse.ObrowseView.Count > 0
            };
            btnCopy.Click += new RoutedEventHandler(this.btnCopy_Click);

            var btnView = new ToolBarButton()
            {
                Text = "Xem",
                Text2 = "View",
                Name = "btnView",
                ToolTip = "F2",
                ImagePath = @"Images\View.png",
                BorderBrush = null,
            };
            // With an empty list View starts disabled. UpdateToolbarState re-enables it after a
            // reload that returns rows.
            if (obrowse.ObrowseView.Count == 0)
                btnView.IsEnabled = false;
            btnView.Click += new RoutedEventHandler(this.btnView_Click);

            var btnXoa = new ToolBarButton()
            {
                Text = "Xóa",
                Text2 = "Delete",
                Name = "btnXoa",
                ToolTip = "F8",
                ImagePath = @"Images\Delete.png",
                BorderBrush = null,
                IsEnabled = StartUp.IsKBTS && obrowse.ObrowseView.Count > 0
            };
            btnXoa.Click += new RoutedEventHandler(this.btnXoa_Click);

            var btnLoadDoiMa = new ToolBarButton()
            {
                Text = "Đổi/gộp mã",
                Text2 = "Delete",
                Name = "btnDoima",
                ToolTip = "F6",
                ImagePath = @"Images\Delete.png",
                BorderBrush = null,
                IsEnabled = StartUp.IsKBTS && obrowse.ObrowseView.Count > 0
            };
            btnLoadDoiMa.Click += new RoutedEventHandler(this.btnDoima_Click);
            
            // Enabled in every menu mode because it only inspects data.
            var btnGetChrErr = new ToolBarButton()
            {
                Text = "Kiểm tra ký tự đặc biệt",
                Text2 = "Checking special characters",
                Name = "btnGetChrErr",
                ImagePath = @"Images\Execute.png",
                BorderBrush = null,
                IsEnabled = obrowse.ObrowseView.Count > 0
            };
            btnGetChrErr.Click += new RoutedEventHandler(this.btnGetChrErr_Click);

            // Settings has no caption and shows only its image.
            var btnSetting = new ToolBarButton()
            {
                Text = "",
                Text2 = "",
                Name = "btnSetting",
                ImagePath = @"Images\Option.png",
                BorderBrush = null
            };
            btnSetting.Click += new RoutedEventHandler(btnSetting_Click);

            var btnHistory = new ToolBarButton()
            {
                Text = "Lịch sử sửa đổi",
                Text2 = "Edit history",
                Name = "btnHistory",
                ImagePath = @"Images\ghi no co.jpg",
                BorderBrush = null
            };
            btnHistory.Click += new RoutedEventHandler(btnHistory_Click);

            var tbArea = toolbar.FindName("tbReport") as ToolBar;
            if (tbArea != null)
            {
                var btnExport = toolbar.FindName("btnExport") as ToolBarButton;

                // không bỏ được nút filter/report thì phải vẽ lại text lọc
                var btnFilter = toolbar.FindName("btnFilter") as ToolBarButton;
                var btnCalculator = toolbar.FindName("btnCalculator") as ToolBarButton;

                // Removing the three existing buttons first lets the Insert calls below place them
                // by index. Without this they would stay where the browse form put them.
                tbArea.Items.Remove(btnExport);
                tbArea.Items.Remove(btnFilter);
                tbArea.Items.Remove(btnCalculator);

                // The built-in filter button is kept, so its caption is rewritten here instead.
                btnFilter.Text = "Lọc";


                // fill vào toolbar
                if (IsKBTS)
                {
                    // Editing layout with twelve buttons: New, Edit, Copy, View, Filter, Change
                    // code, Export, Delete, Special characters, History, Calculator, Settings.
                    tbArea.Items.Insert(0, btnMoi);
                    tbArea.Items.Insert(1, btnSua);
                    tbArea.Items.Insert(2, btnCopy);
                    tbArea.Items.Insert(3, btnView);
                    tbArea.Items.Insert(4, btnFilter);
                    tbArea.Items.Insert(5, btnLoadDoiMa);
                    tbArea.Items.Insert(6, btnExport);
                    tbArea.Items.Insert(7, btnXoa);
                    tbArea.Items.Insert(8, btnGetChrErr);
                    tbArea.Items.Insert(9, btnHistory);
                    tbArea.Items.Insert(10, btnCalculator);
                    tbArea.Items.Insert(11, btnSetting);
                    
                }
                else
                {
                    // Read-only layout keeps View, the tools and Settings, and leaves out New,
                    // Edit, Copy, Change code and Delete.
                    tbArea.Items.Insert(0, btnView);
                    tbArea.Items.Insert(1, btnFilter);
                    tbArea.Items.Insert(2, btnExport);
                    tbArea.Items.Insert(3, btnGetChrErr);
                    tbArea.Items.Insert(4, btnHistory);
                    tbArea.Items.Insert(5, btnCalculator);
                    tbArea.Items.Insert(6, btnSetting);
                }
            }
        }

        /// <summary>
        /// Each of these handlers maps one button or key to a single action, and all of them pass
        /// null sender and args when called from the key handler.
        /// </summary>
        private void btnSua_Click(Object sender, RoutedEventArgs e)
        {
            this.showWindow(SmDefine.ActionTask.Edit);
        }

        private void btnCopy_Click(Object sender, RoutedEventArgs e)
        {
            this.showWindow(SmDefine.ActionTask.Copy);
        }

        private void btnView_Click(Object sender, RoutedEventArgs e)
        {
            this.showWindow(SmDefine.ActionTask.View);
        }

        private void btnMoi_Click(Object sender, RoutedEventArgs e)
        {
            this.showWindow(SmDefine.ActionTask.Add);
        }

        private void btnXoa_Click(Object sender, RoutedEventArgs e)
        {
            this.Xoa();
        }

        private void btnDoima_Click(Object sender, RoutedEventArgs e)
        {
            this.DoiMa();
        }

        private void btnGetChrErr_Click(Object sender, RoutedEventArgs e)
        {
            // Passes the list's catalogue row so the check runs against this list's definition.
            LorlaNor.SysFunc.ShowFrmChrErr(ListInfo, null);
        }

        /// <summary>
        /// Loaded on first access from the catalogue row for ListId, keeping the first row
        /// returned, then cached in _listInfo for the rest of the session.
        /// </summary>
        internal static DataRow ListInfo
        {

            get
            {
                if (_listInfo == null)
                    _listInfo = JalroTra.StartupBase.SysObj.GetDmdmInfo(StartUp.ListId).Rows[0];
                return _listInfo;
            }
        }

        /// <summary>
        /// Synchronises the module files, then reads the catalogue row for "dmdm" and calls the
        /// module named in its f3 column in Edit mode. The key argument joins this list's id and
        /// ListId, so an id of 12 gives "12;dmts".
        /// </summary>
        static void btnSetting_Click(Object sender, RoutedEventArgs e)
        {
            JalroTra.StartupBase.SysObj.SynchroFile(new string[] { @".", @".\Lang\Message" }, new string[] { "SMDM.exe", "SMDM.xml" });
            DataRow dmofo = JalroTra.StartupBase.SysObj.GetDmdmInfo("dmdm").Rows[0];
            Object[] args = new Object[] { JalroTra.StartupBase.SysObj, SmDefine.ActionTask.Edit, StartUp.ListInfo["id"].ToString().Trim() + ";" + StartUp.ListId };
            LorlaNor.SysFunc.CallModule(dmofo["f3"].ToString(), args);
        }

        /// <summary>
        /// Any exception from the history browse is discarded, so the list stays open.
        /// </summary>
        static void btnHistory_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                Dmlog.ShowBrowse(sqlTableName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads after the start dialog closes whatever its result, so new dates or settings from
        /// the dialog take effect.
        /// </summary>
        void obrowse_CTRL_L(object sender, EventArgs e)
        {
            StartFrm start = new StartFrm();
            start.Title = Title;
            start.ShowDialog();

            Refresh();
        }

        /// <summary>
        /// Remembers the active record's key, reloads and rebinds the grid, and resets the
        /// row-dependent buttons. It then reselects the record whose key string matches exactly. If
        /// no row matches, for example because it left the date range, no row is reselected and
        /// focus still returns to the toolbar.
        /// </summary>
        private void Refresh()
        {
            DataRecord so_curr = obrowse.ActiveRecord;


            string so_the_ts = "";

            if (so_curr != null)
                so_the_ts = so_curr.Cells[SqlTableKey].Value.ToString();


            DataSet dsList = this.LoadData();
            DataTable tbList = dsList.Tables[0];
            obrowse.DataGrid.DataSource = tbList.DefaultView;

            this.UpdateToolbarState(tbList.DefaultView.Count > 0);

            // Queued at Background priority because the grid's Records are only rebuilt after the
            // new DataSource has been processed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {

                if (so_the_ts != "")
                {

                    foreach (DataRecord rEach in obrowse.DataGrid.Records)
                    {
                        if (rEach.Cells[SqlTableKey].Value.ToString() != so_the_ts)
                            continue;

                        obrowse.DataGrid.ActiveRecord = rEach;
                        break;
                    }
                }

                this.SetToolbarFocus();

            }), DispatcherPriority.Background);


        }

        /// <summary>
        /// Every reload goes through here with the current static dates and unit code. Callers use
        /// only the first result table of the returned DataSet.
        /// </summary>
        private DataSet LoadData()
        {
            SqlCommand had = new SqlCommand("FATSCD_Load");
            had.CommandType = CommandType.StoredProcedure;
            had.Parameters.Add("@ngay_tang", System.Data.SqlDbType.SmallDateTime).Value = Ngay_tang;
            had.Parameters.Add("@ngay_giam", System.Data.SqlDbType.SmallDateTime).Value = Ngay_giam;
            had.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = M_MA_DVCS;
            DataSet hadri = JalroTra.Sql.ExcuteReader(had);
            return hadri;
        }

        /// <summary>
        /// Only the five buttons that need a selected row are toggled. New, Filter, Export, Special
        /// characters, History, Calculator and Settings keep their state.
        /// </summary>
        private void UpdateToolbarState(bool hasitem)
        {
            var tbArea = obrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (tbArea == null) return;

            var buttons = tbArea.Items.Cast<ToolBarButton>();
            foreach (var btn in buttons)
            {
                // Guards against items that are not ToolBarButton, which come out of Cast as null
                // only if the item itself is null.
                if (btn == null)
                    continue;

                switch (btn.Name)
                {
                    case "btnSua":
                    case "btnCopy":
                    case "btnView":
                    case "btnDoima":
                    case "btnXoa":
                        btn.IsEnabled = hasitem;
                        break;
                }
            }
        }

        private void ToolBar_Cm_DoiMa()
        {
            this.DoiMa();
        }

        private void ToolBar_Cm_In()
        {
            this.In();
        }


        /// <summary>
        /// Change-code flow: refuse while another action runs or no row is active, then check Edit
        /// permission, then require the row to belong to the current unit. A closed-period warning
        /// follows before the change dialog opens.
        /// </summary>
        private void DoiMa()
        {
            var record = StartUp.obrowse.ActiveRecord;
            if (StartUp.currActionTask != SmDefine.ActionTask.None || record == null) return;

            if (!LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, SmDefine.ActionTask.Edit, JalroTra.StartupBase.Menu_Id))
            {
                JalroTra.ExMessageBox.Show(1213, "Không có quyền đổi mã!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The row's ma_dvcs is compared after trimming both sides, so padding differences do
            // not block the action.
            if (!(record.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                JalroTra.ExMessageBox.Show(1315, "Không thể đổi mã tài sản của đơn vị khác!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            StartUp.currSqlTableKey = record.Cells[StartUp.SqlTableKey].Value.ToString().Trim();

            // When CheckCanF6 reports activity in a locked period the user must confirm. The
            // question defaults to No, and answering No ends the flow.
            if (!SysFunc.CheckCanF6(sqlTableName, currSqlTableKey))
            {
                if (JalroTra.ExMessageBox.Show(4460, "Mã tài sản đã có phát sinh trong kỳ khóa sổ. Có chắc chắn đổi mã không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            }
            string oMa = record.Cells[StartUp.SqlTableKey].Value.ToString();

            // Both new fields start as copies of the old values; the new code is trimmed and the
            // name comes from ten_ts or ten_ts2 by language.
            frmChangeListId frm = new frmChangeListId(oMa);
            frm.txtOldValue.Text = oMa;
            frm.txtNewValue.Text = oMa.Trim();
            frm.txtNameOldValue.Text = record.Cells[JalroTra.StartupBase.IsVie ? "ten_ts" : "ten_ts2"].Value.ToString().Trim();
            frm.txtNameNewValue.Text = record.Cells[JalroTra.StartupBase.IsVie ? "ten_ts" : "ten_ts2"].Value.ToString().Trim();
            frm.oBrowse = StartUp.obrowse;


            // The grid is reloaded only when the dialog returns true. The active row is not
            // reselected and the toolbar state is not refreshed here.
            if ((bool)frm.ShowDialog() != true) return;
            else
            {
                DataSet dsList = this.LoadData();
                DataTable tbList = dsList.Tables[0];
                obrowse.DataGrid.DataSource = tbList.DefaultView;
            }
        }

        /// <summary>
        /// Prints every row of v_dmts, with no date or unit filter, through the report file named
        /// in the command's rep_file column.
        /// </summary>
        private void In()
        {
            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView);
            DataSet dts = JalroTra.Sql.ExcuteReader(cmd);
            SmReport.ReportManager rm = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, StartUp.CommandInfo["rep_file"].ToString());
            rm.Preview(dts);
        }

        /// <summary>
        /// Delete flow: the row must belong to the current unit and the user needs Delete
        /// permission. CheckValidDeleteTS must allow it and the user must confirm, with No as the
        /// default answer. currActionTask holds Delete throughout and is reset to None at the end.
        /// </summary>
        private void Xoa()
        {
            var record = StartUp.obrowse.ActiveRecord;
            DataRowView closed = record == null ? null : record.DataItem as DataRowView;
            if (StartUp.currActionTask != SmDefine.ActionTask.None || record == null) return;

            if (!closed["ma_dvcs"].ToString().Trim().Equals(JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim()))
            {
                JalroTra.ExMessageBox.Show(1320, "Không thể xóa tài sản của đơn vị khác!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            StartUp.currSqlTableKey = record.Cells[StartUp.SqlTableKey].Value.ToString();
            StartUp.currActionTask = SmDefine.ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, StartUp.currActionTask, JalroTra.StartupBase.Menu_Id))
            {
                // Removing data in databases
                try
                {
                    if (this.CheckValidDeleteTS(StartUp.currSqlTableKey.Trim()))
                    {
                        if (JalroTra.ExMessageBox.Show(1325, "Có chắn chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // Deletes in the database first and only then removes the row from the
                            // bound view, so the grid is not reloaded from the server.
                            Func.DeleteVoucher(StartUp.currSqlTableKey.Trim(), false);

                            closed.Delete();

                            // Recounts the bound view after the local delete, so deleting the last
                            // row disables the row-dependent buttons.
                            this.UpdateToolbarState(((obrowse.DataGrid.DataSource as DataView).Count > 0));
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here; the error goes to the shared log and the
                    // row stays in the grid.
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
            else
                JalroTra.ExMessageBox.Show(1330, "Không có quyền xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// A result of 0 blocks deletion and tells the user to use F6 instead. CheckDeleteListDmts
        /// also returns 0 when its call fails, so a failed check blocks deletion too.
        /// </summary>
        bool CheckValidDeleteTS(string so_the_ts)
        {
            int result = CheckDeleteListDmts(so_the_ts);
            if (result == 0)
            {
                JalroTra.ExMessageBox.Show(4301, "Đã có phát sinh số liệu. Nếu cần xóa thì dùng chức năng F6 - Đổi/Gộp mã", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point for external callers. An empty Menu_type becomes DRILLDOWN, which opens the
        /// form at once on the given key with a DataManager that has no view. In other modes the
        /// form is opened later on the dispatcher using the active grid record, and Current_Ma_tk
        /// is not used. Both paths return null.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SmDefine.ActionTask Mode, string Current_Ma_tk)
        {

            if (string.IsNullOrEmpty(StartUp.Menu_type)) StartUp.Menu_type = "DRILLDOWN";



            if (StartUp.Menu_type == "DRILLDOWN")
            {
                DataManager dm = new DataManager(null, Current_Ma_tk);
                showWindow(Mode, Current_Ma_tk, dm);

                return null;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {

                showWindow(Mode);
            }), DispatcherPriority.Background);

            return null;

        }

        /// <summary>
        /// Edit and Add titles are plain unaccented strings, while the default passes accented text
        /// through Cat_Dau. showWindow lower-cases the result inside the no-permission message.
        /// </summary>
        internal static string GetTitle(SmDefine.ActionTask mode)
        {
            switch (mode)
            {
                case SmDefine.ActionTask.Edit:
                    return JalroTra.StartupBase.IsVie ? @"Sua tai san co dinh" : "Edit fixed asset";
                case SmDefine.ActionTask.Add:
                    return JalroTra.StartupBase.IsVie ? @"Them tai san co dinh" : "Add fixed asset";
                default:
                    return JalroTra.StartupBase.IsVie ? LorlaNor.SysFunc.Cat_Dau(@"Thông tin tài sản") : "Asset information";
            }
        }

        /// <summary>
        /// Checks permission for the requested mode before anything else. It then takes the key of
        /// the active record, or "" if none, and wraps the grid's current view with it for the
        /// detail form.
        /// </summary>
        private void showWindow(SmDefine.ActionTask mode)
        {

            if (!LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, mode, JalroTra.StartupBase.Menu_Id))
            {
                JalroTra.ExMessageBox.Show(1345, "Không có quyền [" + StartUp.GetTitle(mode).ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string so_the_ts = "";
            var record = obrowse.ActiveRecord;
            if (record != null)
                so_the_ts = record.Cells[SqlTableKey].Value.ToString();

            DataManager dataManager = new DataManager((obrowse.DataGrid.DataSource as DataView), so_the_ts);
            showWindow(mode, so_the_ts, dataManager);
        }

        private void showWindow(SmDefine.ActionTask mode, string so_the_ts, DataManager dataManager)
        {
            // Every mode except Add needs a key. An empty key silently opens nothing.
            if (mode != SmDefine.ActionTask.Add && string.IsNullOrEmpty(so_the_ts))
                return;

            FrmMain FormMain = new FrmMain(dataManager, mode);


            // For Edit, the active row is copied into a table cloned from the grid's schema before
            // the form opens. This keeps a before-image that Refresh cannot overwrite.
            DataTable tbOldLog = null;
            if (obrowse != null && mode == SmDefine.ActionTask.Edit)
            {
                DataRecord r = obrowse.ActiveRecord;
                DataRowView closed = r.DataItem as DataRowView;

                DataTable tbTable = (obrowse.DataGrid.DataSource as DataView).Table;
                tbOldLog = tbTable.Clone();
                tbOldLog.Rows.Add(closed.Row.ItemArray);
            }


            FormMain.ShowDialog();

            // The grid reloads only when the form reports a change.
            if (obrowse != null && FormMain.IsChanged)
                Refresh();


            // The second row starts as a copy of the before-image, and only so_the_ts and ten_ts
            // are overwritten from the form's text boxes. The before and after rows are then
            // written to the change log, whether or not the form reported a change.
            if (mode == SmDefine.ActionTask.Edit && tbOldLog != null && tbOldLog.Rows.Count > 0)
            {
                tbOldLog.Rows.Add(tbOldLog.Rows[0].ItemArray);
                tbOldLog.Rows[1]["so_the_ts"] = FormMain.maininfo.txtma_ts.Text.Trim();
                tbOldLog.Rows[1]["ten_ts"] = FormMain.maininfo.txtten_ts.Text.Trim();
                Dmlog.WriteF3(LogInfo.GetItem(sqlTableName), tbOldLog.Rows[0], tbOldLog.Rows[1]);
            }
        }

        /// <summary>
        /// Runs CheckXoaTs for one key and casts the scalar result to int. Any exception is logged
        /// and the method returns 0, the same value as a blocked delete.
        /// </summary>
        public static int CheckDeleteListDmts(string so_the_ts)
        {
            int result = 0;
            try
            {
                // The key is sent as a Char parameter, so the database receives the same key text
                // that Xoa trims before calling.
                SqlCommand cmd = new SqlCommand("exec [CheckXoaTs] @so_the_ts");

                cmd.Parameters.Add("@so_the_ts", System.Data.SqlDbType.Char).Value = so_the_ts;
                result = (int)JalroTra.Sql.ExcuteScalar(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);

            }
            return result;
        }

        /// <summary>
        /// Loaded once per process from the field list for sqlTableName. Run reads it to size the
        /// so_ct column.
        /// </summary>
        public static DataTable TableFields
        {
            get
            {
                if (_tableFields != null) return _tableFields;
                _tableFields = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, sqlTableName);
                return _tableFields;
            }
        }
        /// <summary>
        /// Default width used until Run replaces it with the so_ct column length.
        /// </summary>
        public static int So_ctLength = 12;

        /// <summary>
        /// Cache behind ListInfo; it stays null until the first read.
        /// </summary>
        private static DataRow _listInfo = null;
    }
}
