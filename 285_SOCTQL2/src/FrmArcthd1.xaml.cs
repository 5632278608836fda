/*
 * Drives a voucher form over the shared dataset SmVoucherLib.StartUpTrans.DsTrans. Table 0 holds
 * voucher headers and table 1 their detail lines, linked by stt_rec. The static index iRow picks a
 * header row. Navigation, add, edit, cancel, delete, browse and save each show one voucher by
 * setting matching stt_rec RowFilters on both tables' default views, which the header layout and
 * the detail grid are bound to. V_Moi and V_Sua snapshot data into DsVitual, and V_Huy restores
 * from it. V_Nhan validates the header and every detail range, writes both tables, updates
 * per-line records and calls a posting procedure; approval sets ngay_duyet, after which edit,
 * delete and approve stay disabled.
 */
using JalroTra;
using JalroTra.ControlLib;
using SmErrorLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
namespace SOCTQL2
{
    /// <summary>
    /// Interaction logic for FrmArcthd1.xaml
    /// </summary>
    public partial class FrmArcthd1 : SmVoucherLib.FormTrans
    {
        #region Binding Property
        /// <summary>
        /// Có đang ở trạng thái Edit hay không
        /// </summary>
        CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Flag taken from FormMain's resources in the Loaded handler and set to true there when
        /// M_LAN is "V". It is null until that handler has run.
        /// </summary>
        CodeValueBindingObject Voucher_Lan0;
        #endregion
        #region Private Varibles
        /// <summary>
        /// Toolbar button that gets a new caption on load and is used for approval. Its enabled
        /// state is forced off once the current voucher has an approval date.
        /// </summary>
        JalroTra.ToolBarButton btnCopy;
        /// <summary>
        /// Found by name on load. SetToolBar_IsEnabled returns early while btnEdit is still null,
        /// so toolbar checks made before loading do nothing.
        /// </summary>
        JalroTra.ToolBarButton btnEdit, btnDelete;
        #endregion
        /// <summary>
        /// iRow is the table 0 index of the voucher on screen. OldiRow keeps the previous index
        /// while a new voucher is being added, so cancel can return there. Both are static, so
        /// every instance of this form shares them.
        /// </summary>
        public static int iRow = 0, OldiRow = 0;// dong hien thoi
        /// <summary>
        /// After V_Moi this is a full copy of DsTrans. After V_Sua it holds only the current header
        /// row and its detail lines, which is what the Edit branch of V_Huy reads back.
        /// </summary>
        DataSet DsVitual; // dataset chứa tạm thông tin cách nhập dữ liệu cũ để khi huỷ thì có thể trả về dữ liệu cũ

        //Khởi tạo form
        public FrmArcthd1()
        {
            // Called before InitializeComponent, so it is in place before the XAML and its
            // bindings are built.
            DalnoLio.BindingErrorTraceListener.SetTrace();
            InitializeComponent();


            // Language and system object are set here, before Loaded, so the lookups made at load
            // time already see them.
            LanguageProvider.Language = SmVoucherLib.StartUpTrans.M_LAN;
            BindingSysObj = StartupBase.SysObj;
            // Data binding and toolbar wiring wait for Loaded, because the toolbar buttons and the
            // FormMain resources are looked up there.
            this.Loaded += new RoutedEventHandler(FrmSoctql2_Loaded);

            // The toolbar is rechecked whenever the base form leaves edit mode, so the
            // approval-date rule is applied again afterwards.
            this.EditModeEnded += FrmArcthd1_EditModeEnded;
        }

        void FrmArcthd1_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            SetToolBar_IsEnabled();
        }
        /// <summary>
        /// Picks the starting voucher, binds data and edit mode, trims the context menu and wires
        /// the toolbar checks, in that order. Any exception stops the remaining steps and is only
        /// logged.
        /// </summary>
        void FrmSoctql2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currActionTask = SmDefine.ActionTask.View;
                // Row 0 of the header table is never the target of navigation while other rows
                // exist. The form opens on the last row, also when there is only one.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0) iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                // Both flags are resources found through FormMain. The casts throw if these keys
                // hold objects of another type.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");

                #region set binding
                // One-way binding from IsInEditMode.Value to the base IsEditMode property. Setting
                // IsInEditMode.Value elsewhere in this form is what switches edit mode; changes to
                // the target never flow back.
                System.Windows.Data.Binding Binding_1 = new Binding("Value");
                Binding_1.Source = IsInEditMode;
                Binding_1.Mode = System.Windows.Data.BindingMode.OneWay;
                this.SetBinding(SmVoucherLib.FormTrans.IsEditModeProperty, Binding_1);
                #endregion

                GrdHd.Lan = SmVoucherLib.StartUpTrans.M_LAN;
                this.M_LAN = SmVoucherLib.StartUpTrans.M_LAN;

                // With no header rows nothing is filtered and LoadData is skipped, so the layout
                // and grid stay unbound.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // StartUp.DataFilter gets the stt_rec of the row at iRow, which is the last
                    // row at this point. LoadData then binds the views.
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    this.LoadData();
                    Voucher_Lan0.Value = this.M_LAN.Trim().Equals("V");
                }
                TabInfo.SelectedIndex = 0;

                this.SetFocusToolbar();
                // Context-menu entries at positions 2 to 10 of this button are hidden by index, so
                // this depends on the menu order. Position 3 is cast as a Separator and the others
                // as MenuItem; an entry of another type makes the cast give null and the call
                // throw.
                JalroTra.ToolBarButton btnVoucherConextMenu = Toolbar.FindName("btnVoucherConextMenu") as JalroTra.ToolBarButton;
                ((btnVoucherConextMenu).ContextMenu.Items[2] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[3] as Separator).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[4] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[5] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[6] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[7] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[8] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[9] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                ((btnVoucherConextMenu).ContextMenu.Items[10] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;

                // All three buttons must exist under these names. Each one's IsEnabledChanged is
                // routed to SetToolBar_IsEnabled, so any re-enabling by other code is checked
                // again against the approval date.
                btnCopy = Toolbar.FindName("btnCopy") as JalroTra.ToolBarButton;
                btnEdit = Toolbar.FindName("btnEdit") as JalroTra.ToolBarButton;
                btnDelete = Toolbar.FindName("btnDelete") as JalroTra.ToolBarButton;
                // The copy button keeps its name but gets a new caption. V_Copy in this form
                // carries out approval, not a copy.
                btnCopy.Text = "Duyệt";
                btnEdit.IsEnabledChanged += new DependencyPropertyChangedEventHandler(toolBar_IsEnabledChanged);
                btnDelete.IsEnabledChanged += new DependencyPropertyChangedEventHandler(toolBar_IsEnabledChanged);
                btnCopy.IsEnabledChanged += new DependencyPropertyChangedEventHandler(toolBar_IsEnabledChanged);
                // First pass, so the approval state of the opened voucher applies at once.
                SetToolBar_IsEnabled();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Runs on every enabled-state change of btnEdit, btnDelete and btnCopy.
        /// SetToolBar_IsEnabled only ever turns buttons off, so the change it causes can trigger it
        /// once more, but that second pass finds nothing to alter and the chain stops.
        /// </summary>
        void toolBar_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetToolBar_IsEnabled();
        }
        /// <summary>
        /// Combines each button's current IsEnabled with the rule that the voucher in table 0's
        /// view has no ngay_duyet, that is, the value is DBNull. Example: Edit is enabled and
        /// ngay_duyet holds a date, so Edit becomes false; with DBNull, Edit keeps its state. It
        /// never sets a button to true.
        /// </summary>
        void SetToolBar_IsEnabled()
        {
            // The buttons are assigned in the Loaded handler. Earlier calls, for example from
            // EditModeEnded, return here.
            if (btnEdit == null) return;

            System.Diagnostics.Debug.WriteLine(btnDelete.IsEnabled, "SetToolBar_IsEnabled");
            // The update is queued at Background priority. It runs after pending higher-priority
            // dispatcher work, not inside the IsEnabledChanged notification itself.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // DefaultView[0] is the voucher picked by the current RowFilter. With an empty
                // view this index throws inside the queued action.
                object Ngay_duyet = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_duyet"];
                btnEdit.IsEnabled = btnEdit.IsEnabled && Ngay_duyet is DBNull;
                btnDelete.IsEnabled = btnDelete.IsEnabled && Ngay_duyet is DBNull;
                btnCopy.IsEnabled = btnCopy.IsEnabled && Ngay_duyet is DBNull;
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }
        /// <summary>
        /// Binds the header layout to table 0's default view and the detail grid to table 1's.
        /// Because the bindings target the views, every later RowFilter change switches what both
        /// show without rebinding.
        /// </summary>
        private void LoadData()
        {
            this.GrdLayout00.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            this.GrdHd.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;
        }
        /// <summary>
        /// Moves to the first voucher, skipping index 0 whenever at least two rows exist. With 5
        /// rows iRow becomes 1; with 1 row it becomes 0. With no rows, Rows[0] throws.
        /// </summary>
        private void V_Dau()
        {
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                iRow = 1;
                
            }
            else
            {
                iRow = 0;
                
            }
            // Both views filter on the header's stt_rec, so header fields and detail lines stay on
            // the same voucher. The key is placed between single quotes in the filter text.
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
        }
        /// <summary>
        /// Steps back one row but never below index 1, matching V_Dau. At iRow 1 nothing changes.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow--;
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            }
        }
        /// <summary>
        /// Steps forward while a later row exists. At the last index the filters are left as they
        /// are.
        /// </summary>
        private void V_Sau()
        {
            if (iRow < (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1))
            {
                iRow++;
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            }
        }
        /// <summary>
        /// Jumps to the last header row, the same row the form opens on.
        /// </summary>
        private void V_Cuoi()
        {
            iRow = (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1);
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
        }
        /// <summary>
        /// Starts a new voucher. The data provider issues a new stt_rec for this voucher type and
        /// workstation, and only a non-empty key leads to new rows and edit mode. An empty key
        /// changes nothing except currActionTask, which is already Add.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                string stt_rec = SmVoucherLib.DataProvider.NewTrans(StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.Ws_Id);
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Add;
                if (!String.IsNullOrEmpty(stt_rec))
                {
                    // Focus is queued at Input priority, so it runs after this method has switched
                    // the form into edit mode below.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() => { txtten_cqthue.Focus(); }));


                    // The whole dataset is copied before the new rows are added, so the snapshot
                    // holds the state before this voucher existed.
                    DsVitual = SmVoucherLib.StartUpTrans.DsTrans.Copy();
                    // The header row gets only the key, the voucher type and today's date; its
                    // other columns keep the defaults NewRow gives them.
                    DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr["stt_rec"] = stt_rec;
                    dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                    dr["ngay_lct"] = DateTime.Now.Date;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    // One detail line numbered "001" is created with the header. NewRowCtHD
                    // continues the numbering from it.
                    DataRow dr2 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
                    dr2["stt_rec"] = stt_rec;
                    dr2["stt_rec0"] = "001";
                    dr2["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                    dr2["sua_ma_qs"] = 0;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dr2);
                    // Both views now show only the new voucher.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    // The previous position is kept for cancel. The new header was appended, so
                    // its index is the last one.
                    OldiRow = iRow;
                    iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    // Switches the form into edit mode through the binding set up on load.
                    IsInEditMode.Value = true;
                    SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Add;
                    TabInfo.SelectedIndex = 0;
                    

                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Approval flow behind btnCopy. When StartUp.CheckDuyet returns any row, approval cannot
        /// go ahead: the first row's mau_hd is shown in the message and nothing else happens.
        /// </summary>
        private void V_Copy()
        {
            DataTable duyet = StartUp.CheckDuyet();
            if (duyet.Rows.Count > 0)
            {
                // khong duyet duoc
                ExMessageBox.Show(1650, StartupBase.SysObj, "Mẫu hóa đơn [" + duyet.Rows[0]["mau_hd"].ToString().Trim() + "] không tồn tại, không duyệt được!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // No approval for a voucher with a blank key, or one whose ngay_duyet already has a
            // value.
            if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            if (!String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_duyet"].ToString().Trim())) return;

            // The approval dialog is modal, and its result is handled in the Closed handler when
            // it closes.
            FrmARCTHD1Copy _formcopy = new FrmARCTHD1Copy();
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
        }
        /// <summary>
        /// Applies approval only if the dialog set isCopy. The date and number are read from static
        /// members of FrmARCTHD1Copy, so they are whatever that dialog last stored.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            FrmARCTHD1Copy frmDuyet = sender as FrmARCTHD1Copy;
            if (frmDuyet.isCopy)
            {
                // A No answer, which is also the default button, ends here. Nothing is written and
                // the toolbar refresh below is skipped.
                if (ExMessageBox.Show(1655, StartupBase.SysObj, "Có chắc chắn duyệt không?", "Duyet", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                // The values go into the in-memory header first, so the form shows them. The
                // stored procedure then writes the same values for this stt_rec.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_duyet"] = FrmARCTHD1Copy.ngay_ct;
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_vbd"] = FrmARCTHD1Copy.so_vbd;
                System.Data.SqlClient.SqlCommand cmUp = new System.Data.SqlClient.SqlCommand("dbo.[SoCtQL2-Duyet]");
                cmUp.CommandType = System.Data.CommandType.StoredProcedure;
                cmUp.Parameters.Add("@Stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                cmUp.Parameters.Add("@Ngay_duyet", System.Data.SqlDbType.SmallDateTime).Value = FrmARCTHD1Copy.ngay_ct;
                cmUp.Parameters.Add("@So_vbd", System.Data.SqlDbType.NVarChar).Value = FrmARCTHD1Copy.so_vbd;
                StartupBase.SysObj.ExcuteNonQuery(cmUp);
            }
            // Rechecked in the other cases. Once ngay_duyet is set, edit, delete and approve are
            // disabled.
            SetToolBar_IsEnabled();
        }
        /// <summary>
        /// Enters edit mode on the current voucher. When table 0 has no rows it only reports that
        /// there is no data.
        /// </summary>
        private void V_Sua()
        {
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count == 0) ExMessageBox.Show(1660, StartupBase.SysObj, "Không có dữ liệu!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() => { txtten_cqthue.Focus(); }));
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Edit;

                // The snapshot is built with ToTable on the filtered views. DsVitual table 0 row 0
                // is the current header and table 1 holds only its detail lines; V_Huy rebuilds
                // the voucher from these.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                IsInEditMode.Value = true;
            }
        }
        /// <summary>
        /// Cancels editing. Edit mode is turned off first, which lets V_Xoa (it returns while in
        /// edit mode) remove a voucher that was being added. Without a snapshot, or with no header
        /// rows, nothing is restored.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (DsVitual != null && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                // The branch follows the task set when editing began: Edit restores the snapshot,
                // while Add and Copy drop the new voucher.
                switch (SmVoucherLib.FormTrans.currActionTask)
                {
                    case SmDefine.ActionTask.Edit:
                        SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.View;
                        // The key is taken before the filters change, because DefaultView[0] will
                        // then point at another row.
                        string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // The views move to row 0's voucher while the edited voucher's rows are
                        // removed and reinserted, so the bound controls never sit on a removed
                        // row.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            // All detail lines now stored for the edited voucher are removed,
                            // including lines added during editing. The saved lines are merged
                            // back below.
                            DataRow[] arrDr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow dr in arrDr)
                            {
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                            }
                        }
                        // The edited header is replaced in place. It is removed at iRow, and a new
                        // row holding the snapshot values is inserted at the same index, so table
                        // 0's order and the meaning of iRow stay the same.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow row = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
                        row.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iRow);
                        // The filters return to the restored voucher before its detail lines come
                        // back.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        // Brings the snapshot's detail rows, all carrying this voucher's stt_rec,
                        // back into table 1, so the grid shows the lines from before the edit.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);

                        break;
                    case SmDefine.ActionTask.Add:
                    case SmDefine.ActionTask.Copy:
                        // V_Xoa deletes the voucher the views show, which is the new one, from the
                        // database and from both tables.
                        V_Xoa();

                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            // The position saved when the new voucher was started replaces the
                            // iRow that V_Xoa left. Example: the form is on row 3, adding gives
                            // iRow 7 of 8 rows, and cancel removes row 7 and returns to row 3.
                            iRow = OldiRow;
                            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        }

                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Deletes the voucher in the views from the database and from both tables, then selects a
        /// nearby voucher. Nothing happens while in edit mode or when the current key is blank.
        /// </summary>
        private void V_Xoa()
        {
            if (IsInEditMode.Value) return;
            if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Delete;
            try
            {

                // Deletion is refused when StartUp.CheckExistTBPH finds a record for any detail
                // line's ma_qs. The message is shown once, for the first such line, and the method
                // returns.
                for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {

                    if (StartUp.CheckExistTBPH(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(1665, StartupBase.SysObj, "Đã có thông báo mất hủy nên không được xóa!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Delete;
                string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // The database delete comes first; the in-memory rows are removed only after it
                // returns.
                StartUp.DeleteVoucher(stt_rec);
                // The views move to row 0's voucher before rows are removed, so they do not sit on
                // a removed row.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                // The header is found by key rather than by iRow, and detail lines are removed by
                // key as well.
                DataRow[] rowsDel = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Remove(rowsDel[0]);
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] arrDr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr in arrDr)
                    {
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                    }
                }
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Keeps iRow in range: it drops by one only when it was past the new last
                    // index. Example: with 5 rows and iRow 4, the delete leaves 4 rows and iRow
                    // becomes 3. With iRow 2 it stays 2 and now shows the voucher that followed.
                    iRow = (iRow > SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? iRow - 1 : iRow;
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors from the database delete or the row removal are logged, and the task
                // reset below still runs.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            //dat lai trang thai de tranh loi khi xoa record cuoi cung trong danh sach xong thi nhan move last (F9)
            SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.None;
        }
        /// <summary>
        /// Shows a browse list of vouchers and moves to the record left active when it closes.
        /// </summary>
        private void V_Xem()
        {
            SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.View;
            string tableName, fieldNames;
            // The browse table and field list come from CommandInfo as "table|fields". Language V
            // uses the Vbrowse1 entry; any other language uses Ebrowse1.
            if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
            {
                tableName = SmVoucherLib.StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                fieldNames = SmVoucherLib.StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[1];
            }
            else
            {
                tableName = SmVoucherLib.StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                fieldNames = SmVoucherLib.StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[1];
            }

            // The browse uses a copy of table 0 without row 0, so row 0 never appears in the list,
            // matching the navigation methods.
            DataTable dtTp = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Copy();
            dtTp.Rows.RemoveAt(0);

            // The list shows the header copy with table 1's view as details, linked by stt_rec.
            SmVoucherLib.FormView frm = new SmVoucherLib.FormView(StartupBase.SysObj, dtTp.DefaultView, SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, tableName, fieldNames, "stt_rec");
            frm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V")
                                                    ? SmVoucherLib.StartUpTrans.CommandInfo["bar"].ToString()
                                                    : SmVoucherLib.StartUpTrans.CommandInfo["bar2"].ToString());

            // The so_luong column is totalled in the browse.
            frm.ListFieldSum = "so_luong";
            frm.frmBrw.LanguageID = ("SOCTQL2_4");
            frm.ShowDialog();


            // An active record after closing selects a voucher; without one, the current voucher
            // stays.
            if (frm.DataGrid.ActiveRecord != null)
            {
                int i = ((frm.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)).Index;

                if (i >= 0)
                {
                    DataRowView drvSelected = (frm.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
                    string valueStr = drvSelected["stt_rec"].ToString();
                    // The index in the copy plus one gives the index in table 0, because the copy
                    // lacks row 0. Example: the third listed voucher has copy index 2, so iRow
                    // becomes 3.
                    iRow = dtTp.Rows.IndexOf(drvSelected.Row) + 1;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + valueStr + "'";
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + valueStr + "'";

                }
            }
        }
        /// <summary>
        /// Opens the search dialog with the startup filter id and view; nothing is done here after
        /// it closes.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.View;
                FrmTim3 frm = new FrmTim3(StartupBase.SysObj, SmVoucherLib.StartUpTrans.filterId, SmVoucherLib.StartUpTrans.filterView);
                LorlaNor.SysFunc.LoadIcon(frm);
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Queues focus on the toolbar's save button at Background priority, so it runs after the
        /// current input handling. It is used after grid records are deleted.
        /// </summary>
        public void ExSetFocusToolBar()
        {
            try
            {
                JalroTra.ToolBarButton btnMoi = Toolbar.FindName("btnSave") as JalroTra.ToolBarButton;
                Action _act = () => btnMoi.Focus();
                btnMoi.Dispatcher.BeginInvoke(DispatcherPriority.Background, _act);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Returns what decimal.TryParse writes: the parsed value, or zero when the text does not
        /// parse. defaultvalue is only the text parsed when obj is null, so a null obj gives
        /// defaultvalue back.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal decimalvalue = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out decimalvalue);
            return decimalvalue;
        }
        /// <summary>
        /// Saves the current voucher. Checks run in order, and each failure shows a message,
        /// focuses the field or grid cell and returns before any save. Until every line passes,
        /// only the per-line check procedure reaches the database.
        /// </summary>
        private void V_Nhan()
        {
            try
            {

                // Pending detail changes are accepted and the grid's open cell edit is committed,
                // so the checks read the values just typed.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);

                if (string.IsNullOrEmpty(txtten_cqthue.Text.Trim().ToString()))
                {
                    ExMessageBox.Show(1670, StartupBase.SysObj, "Chưa vào tên cơ quan thuế!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtten_cqthue.Focus();
                    return;
                }
                // The tax-code checksum runs only when a code is entered, and option M_MST_CHECK
                // controls it: 0 skips it, 1 warns and lets saving continue, and any other value
                // blocks saving.
                if (txtMa_so_thue_cq.Text.Trim() != "")
                {
                    string m_mst_check = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
                    if (!m_mst_check.Equals("0"))
                        if (!LorlaNor.SysFunc.CheckSumMaSoThue(txtMa_so_thue_cq.Text.Trim()))
                            if (m_mst_check.Equals("1"))
                                ExMessageBox.Show(1675, StartupBase.SysObj, "Mã số thuế đơn vị chủ quản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            else
                            {
                                ExMessageBox.Show(1680, StartupBase.SysObj, "Mã số thuế đơn vị chủ quản không hợp lệ, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                this.txtMa_so_thue_cq.SelectAll();
                                this.txtMa_so_thue_cq.Focus();
                                return;
                            }
                }
                // An empty date control gives default(DateTime), which counts as missing.
                DateTime dtp = txtNgay_lct.dValue;
                if (dtp == new DateTime())
                {
                    ExMessageBox.Show(1685, StartupBase.SysObj, "Chưa vào ngày lập!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_lct.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(txtso_ct.Text.Trim().ToString()))
                {
                    ExMessageBox.Show(1690, StartupBase.SysObj, "Chưa nhập số thông báo phát hành hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtso_ct.Focus();
                    return;
                }

                // Lines already accepted in this save, used to find overlaps between lines of the
                // same voucher. _book is one object reused for every line, and a copy of it is
                // stored for each line.
                List<Book> _lstSaveBook = new List<Book>();
                Book _book = new Book();
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        // Template and series are trimmed and written back, so the saved values
                        // and the overlap checks use the trimmed text.
                        _book.Mau = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["mau_hd"].ToString().Trim();
                        _book.Ky_hieu = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["kh_hd"].ToString().Trim();
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["mau_hd"] = _book.Mau;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["kh_hd"] = _book.Ky_hieu;
                        if (string.IsNullOrEmpty(_book.Ky_hieu))
                        {
                            ExMessageBox.Show(1710, StartupBase.SysObj, "Chưa vào ký hiệu mẫu hóa đơn, không lưu được!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["kh_hd"];
                            GrdHd.Focus();
                            return;
                        }
                        // CheckKHHD checks the series format and shows its own message, so only
                        // the focus is set here.
                        if (!CheckKHHD(_book.Ky_hieu.Trim(), SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["mau_tu_in"].ToString()))
                        {
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["kh_hd"];
                            GrdHd.Focus();
                            return;
                        }
                        // tu_so must be filled, at most 7 characters long and at least 1. den_so
                        // follows the same rules below.
                        if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tu_so"].ToString()))
                        {
                            ExMessageBox.Show(1715, StartupBase.SysObj, "Chưa vào từ số, không lưu được!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tu_so"];
                            GrdHd.Focus();
                            return;
                        }
                        else
                        {
                            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tu_so"].ToString().Trim().Length > 7)
                            {
                                ExMessageBox.Show(1720, StartupBase.SysObj, "Từ số không được nhiều hơn 7 ký tự!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tu_so"];
                                GrdHd.Focus();
                                return;
                            }
                        }
                        // The cell value is cast straight to decimal, so the column must hold
                        // decimal values.
                        decimal _tuso = (decimal)SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tu_so"];
                        _book.Tu_so = _tuso;
                        if (_tuso < 1)
                        {
                            ExMessageBox.Show(1725, StartupBase.SysObj, "Từ số phải lớn hơn 0!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tu_so"];
                            GrdHd.Focus();
                            return;
                        }
                        if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["den_so"].ToString()))
                        {
                            ExMessageBox.Show(1730, StartupBase.SysObj, "Chưa vào đến số, không lưu được!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["den_so"];
                            GrdHd.Focus();
                            return;
                        }
                        else
                        {
                            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["den_so"].ToString().Trim().Length > 7)
                            {
                                ExMessageBox.Show(1735, StartupBase.SysObj, "Đến số không được nhiều hơn 7 ký tự!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["den_so"];
                                GrdHd.Focus();
                                return;
                            }
                        }
                        decimal _densd = (decimal)SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["den_so"];
                        _book.Den_so = _densd;
                        if (_densd < 1)
                        {
                            ExMessageBox.Show(1740, StartupBase.SysObj, "Đến số phải lớn hơn 0!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["den_so"];
                            GrdHd.Focus();
                            return;
                        }

                        // The range must increase. tu_so 10 with den_so 10 fails, and 10 with 11
                        // passes. Both values are parsed as int here.
                        if (int.Parse(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tu_so"].ToString()) >= int.Parse(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["den_so"].ToString()))
                        {
                            ExMessageBox.Show(1745, StartupBase.SysObj, "Từ số phải nhỏ hơn đến số!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tu_so"];
                            GrdHd.Focus();
                            return;
                        }
                        if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ngay_bd"].ToString()))
                        {
                            ExMessageBox.Show(1750, StartupBase.SysObj, "Chưa vào ngày bắt đầu sử dụng, không lưu được!", "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ngay_bd"];
                            GrdHd.Focus();
                            return;
                        }
                        // Overlap within this save: any earlier line with the same template and
                        // series whose den_so is at least this line's tu_so. Example: 1–50 then
                        // 30–80 is rejected because 50 ≥ 30, while 1–50 then 51–80 passes. A later
                        // line with a lower range, such as 60–80 then 1–10, is rejected too.
                        if (_lstSaveBook.Any(x => x.Mau == _book.Mau && x.Ky_hieu == _book.Ky_hieu && x.Den_so >= _book.Tu_so))
                        {
                            ExMessageBox.Show(1775, StartupBase.SysObj, string.Format("Kiểm tra lại từ số, đến số của ký hiệu hóa đơn [{0}], số chứng từ khai báo bị trùng!", _book.Ky_hieu), "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tu_so"];
                            GrdHd.Focus();
                            return;
                        }
                        _lstSaveBook.Add(_book.Copy());

                        // Checks each line in the database against ranges already issued for the
                        // same template and series, passing this voucher's stt_rec. Any returned
                        // row is a conflict, and its tu_so and den_so are shown.
                        System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand("dbo.[SoCtQL2-Check]");
                        cm.CommandType = System.Data.CommandType.StoredProcedure;
                        cm.Parameters.Add("@Stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        cm.Parameters.Add("@Mau", System.Data.SqlDbType.NVarChar).Value = _book.Mau;
                        cm.Parameters.Add("@Kh_hd", System.Data.SqlDbType.NVarChar).Value = _book.Ky_hieu;
                        cm.Parameters.Add("@So1", System.Data.SqlDbType.Int).Value = _book.Tu_so;
                        cm.Parameters.Add("@So2", System.Data.SqlDbType.Int).Value = _book.Den_so;
                        var _cheked = StartupBase.SysObj.ExcuteReader(cm);
                        if (_cheked != null && _cheked.Tables.Count > 0 && _cheked.Tables[0].Rows.Count > 0)
                        {

                            ExMessageBox.Show(1780, StartupBase.SysObj, string.Format("Kiểm tra lại từ số, đến số của ký hiệu hóa đơn [{0}]. Đã phát hành từ số [{1}] đến số [{2}]!", _book.Ky_hieu, _cheked.Tables[0].Rows[0]["tu_so"].ToString().Trim(), _cheked.Tables[0].Rows[0]["den_so"].ToString().Trim()), "Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = (GrdHd.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tu_so"];
                            GrdHd.Focus();
                            return;
                        }
                    }
                }

                // A blank unit code is filled from option M_MA_DVCS before the header is written.
                if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();


                // The current header is copied into a one-row table with table 0's schema and
                // written to the table named by DmctInfo m_phdbf, keyed by stt_rec.
                DataTable _row2 = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Clone();
                _row2.Rows.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                SmVoucherLib.DataProvider.UpdateDataTable(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", _row2, "stt_rec;row_id");

                // Every line of the voucher gets the voucher type and sua_ma_qs 1 before it is
                // copied into a table with table 1's schema.
                DataTable _row1 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Clone();
                foreach (DataRowView item in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    item["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                    item["sua_ma_qs"] = 1;
                    _row1.Rows.Add(item.Row.ItemArray);
                }

                // The detail table name is the first ;-separated entry of m_ctdbf. This runs after
                // the header write; on failure the message is shown and edit mode stays on.
                if (!SmVoucherLib.DataProvider.UpdateCtTable(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_ctdbf"].ToString().Split(';')[0], _row1, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                {
                    ExMessageBox.Show(1785, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }



                // Each line's range goes to StartUp.UpdateDMQS with its ma_qs, mau_san fixed to
                // "1", the start date without its time part, and the ten_dn_in and mst_dn_in
                // values.
                for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    string sMa_QS = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_qs"].ToString();

                    string sMau_san = "1";
                    int iSoTu = int.Parse(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tu_so"].ToString());
                    int iSoDen = int.Parse(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["den_so"].ToString());
                    // ngay_bd is parsed from its text form, so DateTime.Parse must read it under
                    // the current culture.
                    DateTime dNgayBD = DateTime.Parse(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ngay_bd"].ToString());
                    DateTime dNgayDN = dNgayBD.Date;
                    string sTen_DN = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ten_dn_in"].ToString();
                    string sMST_DN = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["mst_dn_in"].ToString();

                    StartUp.UpdateDMQS(sMa_QS, sMau_san, iSoTu, iSoDen, dNgayDN, sTen_DN, sMST_DN);


                }


                // GetiRow gives the position in table 0 where the saved voucher belongs. When that
                // differs from iRow, the row is moved there.
                int iNewRow = base.GetiRow(SmVoucherLib.StartUpTrans.DsTrans.Tables[0], SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());

                if (iRow != iNewRow)
                {
                    DataRow _currRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                    DataRow row = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
                    row.ItemArray = _currRow.ItemArray;
                    // A copy is inserted and the original removed. Moving down, the insert goes at
                    // iNewRow + 1, because the original still sits above and removing it shifts
                    // the copy up by one. Example: iRow 2 and iNewRow 5 insert at 6, remove row 2,
                    // and the copy ends at 5. Moving up inserts at iNewRow directly.
                    if (iRow > iNewRow)
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iNewRow);
                    else
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iNewRow + 1);

                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                    // The copy keeps the same stt_rec, so the filtered views still show this
                    // voucher after the original is removed.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Remove(_currRow);

                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                    iRow = iNewRow;
                }

                // Posting procedure for this voucher and user. The first table it returns supplies
                // ma_qs for the detail lines.
                System.Data.SqlClient.SqlCommand cm1 = new System.Data.SqlClient.SqlCommand("dbo.[SoCtQL2-Post]");
                cm1.CommandType = System.Data.CommandType.StoredProcedure;
                cm1.Parameters.Add("@Stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                cm1.Parameters.Add("@user_id",System.Data.SqlDbType.Int).Value =SmVoucherLib.StartUpTrans.M_User_Id;
                var head = StartupBase.SysObj.ExcuteReader(cm1);
                if(head.Tables.Count>0){
                    for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        // GetQs matches on template, series, tu_so and den_so, and gives an empty
                        // string when no row matches.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_qs"]=GetQs(head.Tables[0],SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]);
                    }
                }

                // Edit mode ends and the task returns to View only after all writes have run. An
                // exception is logged and leaves the form in edit mode.
                IsInEditMode.Value = false;
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.View;

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Opens the print dialog modally.
        /// </summary>
        private void V_In()
        {

            FrmIn frmin = new FrmIn();
            frmin.ShowDialog();
        }
        /// <summary>
        /// Appends a detail line to the current voucher with the next stt_rec0. The highest
        /// existing stt_rec0 is parsed as a number, so "003" gives "004". An empty grid, a voucher
        /// with no lines, or a value that does not parse gives "001".
        /// </summary>
        private void NewRowCtHD()
        {
            DataRow row = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
            row["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            int a = 0, b = 0;
            if (this.GrdHd.Records.Count > 0)
            {
                // Max compares strings, so its order matches numeric order only while all values
                // have the same width, as the three-digit format gives up to 999.
                string _row0day = (from x in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                   where x.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                   select x.Field<string>("stt_rec0")).Max();
                if (_row0day != null)
                    int.TryParse(_row0day.ToString(), out b);
            }
            a = b;
            a++;
            // Three-digit format: 1 becomes "001", and values from 1000 up get four digits.
            row["stt_rec0"] = string.Format("{0:000}", a);
            row["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
            row["sua_ma_qs"] = 0;
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(row);
        }
        /// <summary>
        /// Returns the ma_qs of the result row that matches this line on trimmed mau_hd and kh_hd
        /// and on equal tu_so and den_so, or an empty string when none matches. Both sides' tu_so
        /// and den_so are cast to decimal, so those columns must hold decimals.
        /// </summary>
        private string GetQs(DataTable data, DataRowView value)
        {
            foreach (DataRow dr in data.Rows)
            {
                var mau_hd = value["mau_hd"].ToString().Trim();
                var mau_hd_ = dr["mau_hd"].ToString().Trim();
                if (mau_hd.ToString() != mau_hd_.ToString() ) continue;
                mau_hd = value["kh_hd"].ToString().Trim();
                mau_hd_ = dr["kh_hd"].ToString().Trim();
                if (mau_hd.ToString() != mau_hd_.ToString()) continue;
                var tu_so = value["tu_so"];
                var tu_so_ = dr["tu_so"];
                if ((decimal)tu_so != (decimal)tu_so_) continue;
                var den_so = (decimal)value["den_so"];
                var den_so_ = (decimal)dr["den_so"];
                if ((decimal)den_so != (decimal)den_so_) continue;
                return dr["ma_qs"].ToString();
            }
            return "";
        }
        /// <summary>
        /// After grid records are deleted, focus moves to the save button.
        /// </summary>
        private void GrdCtHD_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            ExSetFocusToolBar();
        }
        /// <summary>
        /// Appends a line to the table for the grid's add-new event and reports true.
        /// </summary>
        private bool GrdCtHD_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCtHD();
            return true;
        }
        /// <summary>
        /// Ctrl+N appends a line and activates the last grid record, only in edit mode. The key
        /// state is read from Keyboard rather than from the event arguments.
        /// </summary>
        private void GrdCtHD_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.N)
                && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                NewRowCtHD();
                GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
            }


        }
        /// <summary>
        /// Works only in edit mode. F4 appends a line and puts the cursor in its first cell; F8
        /// deletes the active line after a confirmation whose default is No.
        /// </summary>
        private void GrdCtHD_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.F4:
                    NewRowCtHD();
                    GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
                    GrdHd.ActiveCell = (GrdHd.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells[0];
                    break;
                case System.Windows.Input.Key.F8:
                    if (ExMessageBox.Show(1790, StartupBase.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // Deleting the only line first appends a new empty one, so the voucher keeps
                    // at least one line in the grid.
                    Infragistics.Windows.DataPresenter.DataRecord rowMain = GrdHd.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    #region Fix kỹ thuật khi xoá dòng chi tiết gần như chi tiết có 1 dòng duy nhất
                    if (rowMain != null)
                    {
                        int iIndex = 0;
                        int iFieldIndex = 0;
                        Infragistics.Windows.DataPresenter.Cell currCel = GrdHd.ActiveCell;
                        iIndex = rowMain.Index;
                        if (rowMain.Index == 0)
                        {
                            if (GrdHd.Records.Count == 1)
                                GrdCtHD_AddNewRecord(null, null);
                        }
                        else
                            if (rowMain.Index == GrdHd.Records.Count - 1)
                        {
                            iIndex = rowMain.Index - 1;
                        }
                        // Any open cell edit is discarded before the row is removed, so no
                        // half-edited value is committed into the row being deleted.
                        iFieldIndex = GrdHd.ActiveCell == null ? 0 : GrdHd.ActiveCell.Field.Index;
                        GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (iFieldIndex >= 0)
                        {
                            // The row is taken from the grid record's own data item, whatever the
                            // order of table 1's filtered view.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove((rowMain.DataItem as DataRowView).Row);
                            // AcceptChanges makes the removal final in table 1, and then the last
                            // remaining record becomes active.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            if (GrdHd.Records.Count > 0)
                                GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
                        }
                    }
                    #endregion
                    break;
            }
        }
        /// <summary>
        /// While editing, fills dependent cells of the same record when a detail cell edit ends.
        /// </summary>
        private void GrdHd_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Cell.Field.Name)
            {
                
                case "mau_hd":
                    if (e.Editor.Value == null) return;
                    // After a template is picked, the lookup's selected row supplies both invoice
                    // type names, the series and the mau_tu_in flag that CheckKHHD later reads.
                    // When nothing was selected the cells are left alone.
                    var _ta = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    if (_ta.RowResult != null)
                    {
                        e.Cell.Record.Cells["loai_hd"].Value = _ta.RowResult["ten_loai_hd_thue"];
                        e.Cell.Record.Cells["loai_hd2"].Value = _ta.RowResult["ten_loai_hd_thue2"];
                        e.Cell.Record.Cells["kh_hd"].Value = _ta.RowResult["ky_hieu_mau_hd"];
                        e.Cell.Record.Cells["mau_tu_in"].Value = _ta.RowResult["mau_tu_in"];
                    }
                    break;
                case "tu_so":
                case "den_so":
                    // so_luong is the inclusive count of the range, so tu_so 1 and den_so 50 give
                    // 50. A value that does not parse counts as 0, so den_so 50 alone gives 51.
                    decimal i = 0, j = 0;
                    decimal.TryParse(e.Cell.Record.Cells["tu_so"].Value.ToString(), out i);
                    decimal.TryParse(e.Cell.Record.Cells["den_so"].Value.ToString(), out j);
                    e.Cell.Record.Cells["so_luong"].Value = (j - i) + 1;
                    break;
            }

                

        }
        /// <summary>
        /// Language strings are delegated to StartUp.GetLanguageString.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }
        /// <summary>
        /// In the note box, Alt+Enter inserts a line break at the caret and moves the caret after
        /// it. Enter alone moves focus to the save button. Both mark the key as handled.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return) && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt)))
            {
                TextBox txt = (sender) as TextBox;
                txt.SelectedText = Environment.NewLine;
                txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                txt.SelectionLength = 0;
                e.Handled = true;
            }
            else
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
                {
                    JalroTra.ToolBarButton btnMoi = Toolbar.FindName("btnSave") as JalroTra.ToolBarButton;
                    btnMoi.Focus();
                    e.Handled = true;
                }
        }
        /// <summary>
        /// Checks a series against the layout described in its message and shows that message
        /// itself on failure. Only six-character values are matched: two letters from the listed
        /// set, a slash, a digit 1–9, a digit 0–9, then P when mau_tu_in is "0" or T when it is
        /// "1". Example: "AB/12P" passes for "0", while "AB/02P" fails because its first digit is
        /// 0.
        /// </summary>
        public bool CheckKHHD(string strkh_hd, string mau_tu_in)
        {
            if (strkh_hd.Length == 6)
            {
                string str = "";
                if (mau_tu_in == "0")
                {
                    str = "(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\\/[1-9]{1}[0-9]{1}[p|P]{1}$)";
                }
                else
                    if (mau_tu_in == "1")
                {
                    str = "(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\\/[1-9]{1}[0-9]{1}[t|T]{1}$)";
                }

                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(str);
                if (!r.IsMatch(strkh_hd))
                {
                    ExMessageBox.Show(1795, StartupBase.SysObj, "Ký hiệu hoá đơn có dạng AA/XYZ\nTrong đó:\nAA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY\nX là chữ số từ 1 đến 9\nY là chữ số từ 0 đến 9\nZ là T (tự in) hoặc P (in sẵn)", "Ledger 11.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            else
            {
                ExMessageBox.Show(1805, StartupBase.SysObj, "Ký hiệu hoá đơn có dạng AA/XYZ\nTrong đó:\nAA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY\nX là chữ số từ 1 đến 9\nY là chữ số từ 0 đến 9\nZ là T (tự in) hoặc P (in sẵn)", "Ledger 11.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;

            }

            return true;

        }
    }
}
