/*
 * Runs a WPF edit form for one header row in StartUp.DsNS.Tables[0] and two child grids: GrdCt,
 * bound to Tables[4], and GrdSubCt, bound to Tables[1]. GrdCt's amount columns are built at load
 * time from the semicolon-separated code list in Tables[3] and the lookup rows in Tables[5]. The
 * static FormTrans.currActionTask set in the constructor decides in FormTrans_Loaded which
 * defaults, read-only fields and toolbar buttons apply, and the shared IsInEditMode object drives
 * the form's IsEditMode binding. Editing a salary cell recomputes the generated columns from the
 * percentage held in each column's Tag. V_Nhan validates, expands each GrdCt row into one row per
 * a_ code and saves through DataProvider; closing while editing asks first and lets V_Huy discard
 * a new record.
 */
namespace TNCNDmNs
{
    #region Using
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using DalnoLio;
    using SmDefine;
    using SmErrorLib;
    using LorlaNor;
    using SmReport4;
    using SmVcLib4;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    #endregion
    public partial class FrmFATS : SmVcLib4.FormTrans
    {
        #region Khai báo
        /// <summary>
        /// Toolbar button names that setReadOnlyToolbar leaves enabled; every other button in the
        /// toolbar panel is disabled in Add, Copy and Edit mode.
        /// </summary>
        private readonly string CALCULATOR_BUTTON_NAME = "btnCalculator";
        private readonly string SAVE_BUTTON_NAME = "btnSave";
        private readonly string CANCEL_BUTTON_NAME = "btnCancel";
        /// <summary>
        /// Static, so every open instance shares these objects; they are fetched from FormMain's
        /// resources in FormTrans_Loaded, and IsInEditMode.Value is bound one-way to
        /// IsEditModeProperty, which OnClosing reads.
        /// </summary>
        public static DalnoLio.CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Holds the display format text for amounts in the _nt columns, copied from
        /// Sys.Option.M_IP_TIEN_NT on load.
        /// </summary>
        public static DalnoLio.CodeValueBindingObject FormatTienNT;
        public static DalnoLio.CodeValueBindingObject FormatTien;
        #endregion Khai báo
        /// <summary>
        /// The action task is stored in the static FormTrans.currActionTask, which
        /// FormTrans_Loaded, V_Huy and V_Nhan all branch on, so it must be set before the Loaded
        /// event fires.
        /// </summary>
        public FrmFATS(SmDefine.ActionTask acTask)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FormTrans_Loaded);
            // Marks the form as closing so that V_Huy, when reached from OnClosing, does not call
            // Close again.
            this.Closing += (s, e) => { IsClosing = true; };
            FormTrans.currActionTask = acTask;
            // The Cancel button only calls Close; the prompt to discard changes comes from
            // OnClosing.
            ToolBarButton Cancel = (ToolBarButton)Toolbar.FindName(CANCEL_BUTTON_NAME);
            Cancel.Click += new RoutedEventHandler(BtnCancel_Click);
        }

        #region Action
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Close raises OnClosing, which asks before discarding when the form is in edit mode;
            // marking the event handled keeps the click from reaching other handlers.
            Close();
            e.Handled = true;
        }
        /// <summary>
        /// Must run after the base form has filled StartUp.DsNS; it assumes Tables[0] has a first
        /// row in its DefaultView and Tables[3] has at least one row. Any exception is logged and
        /// the form stays open with whatever has been set up so far.
        /// </summary>
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsInEditMode = (DalnoLio.CodeValueBindingObject)this.FormMain.FindResource("IsInEditMode");
                FormatTienNT = (DalnoLio.CodeValueBindingObject)this.FormMain.FindResource("FormatTienNT");
                FormatTien = (DalnoLio.CodeValueBindingObject)this.FormMain.FindResource("FormatTien");
                // Copies the amount format options into the shared objects so templates bound to
                // them show the configured formats.
                FormatTien.Text = Sys.Option.M_IP_TIEN;
                FormatTienNT.Text = Sys.Option.M_IP_TIEN_NT;
                Binding bindingIsInEditMode = new Binding("Value")
                {
                    Source = IsInEditMode,
                    Mode = BindingMode.OneWay
                };
                // After this binding, setting IsInEditMode.Value is the only way the form's
                // IsEditMode changes in this code.
                this.SetBinding(IsEditModeProperty, bindingIsInEditMode);

                // Trims the key column of the first header row so later lookups by this key do not
                // depend on padding.
                if (StartUp.DsNS.Tables[0].Rows.Count > 0)
                    StartUp.DsNS.Tables[0].Rows[0][StartUp.SqlTableKey] = StartUp.DsNS.Tables[0].Rows[0][StartUp.SqlTableKey].ToString().Trim();

                // A new record gets the current unit and the default muc_gt from options;
                // muc_gt_nt is defaulted only when StartUp.M_THUE_TNCN_NT is 1.
                if (FormTrans.currActionTask == SmDefine.ActionTask.Add)
                {
                    StartUp.DsNS.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    StartUp.DsNS.Tables[0].DefaultView[0]["muc_gt"] = Sys.Option["M_MUC_GT"];
                    if (StartUp.M_THUE_TNCN_NT == 1)
                        StartUp.DsNS.Tables[0].DefaultView[0]["muc_gt_nt"] = Sys.Option["M_MUC_GT_NT"];
                }
                GrdLayout00.DataContext = StartUp.DsNS.Tables[0].DefaultView;

                // Tables[3].Rows[0][0] holds a list such as "a_01; a_02; b_01"; each entry is
                // trimmed before use, and the two-character prefix selects which salary column it
                // belongs to.
                string[] arrGt = StartUp.DsNS.Tables[3].Rows[0][0].ToString().Split(';');
                Infragistics.Windows.DataPresenter.Field fieldGt;
                // With StartUp.M_THUE_TNCN_NT equal to 1 the _nt columns and all b_ columns are
                // added first, so they appear left of the base salary columns added below.
                if (StartUp.M_THUE_TNCN_NT == 1)
                {
                    fieldGt = new Infragistics.Windows.DataPresenter.Field("luong_thang_nt");
                    fieldGt.Settings.LabelTextAlignment = TextAlignment.Center;
                    if (StartupBase.M_LAN.Equals("V")) fieldGt.Label = "Lương tháng n.tệ";
                    else fieldGt.Label = "FC salary";
                    fieldGt.Width = new FieldLength(130);
                    // The _nt columns use the TemplateTienNT editor style, which shares the
                    // FormatTienNT object set above.
                    fieldGt.Settings.EditorStyle = (Style)GrdCt.FindResource("TemplateTienNT");
                    GrdCt.FieldLayouts[0].Fields.Add(fieldGt);

                    fieldGt = new Infragistics.Windows.DataPresenter.Field("luong_nt");
                    fieldGt.Settings.LabelTextAlignment = TextAlignment.Center;
                    if (StartupBase.M_LAN.Equals("V")) fieldGt.Label = "Lương đóng bảo hiểm n.tệ";
                    else fieldGt.Label = "FC salary";
                    fieldGt.Width = new FieldLength(130);
                    fieldGt.Settings.EditorStyle = (Style)GrdCt.FindResource("TemplateTienNT");
                    GrdCt.FieldLayouts[0].Fields.Add(fieldGt);

                    if (arrGt.Length != 0)
                    {
                        foreach (string itemGt in arrGt)
                        {
                            // Only b_ entries are handled in this pass; for "b_01" the lookup uses
                            // code "01" against Tables[5].ma_gt.
                            if (itemGt.Trim().StartsWith("b_"))
                            {
                                // LIKE with no wildcard in the code behaves as an equality match;
                                // the code text is placed directly inside the quoted filter.
                                DataRow[] dr = StartUp.DsNS.Tables[5].Select("ma_gt LIKE '" + itemGt.Trim().Substring(2) + "'");
                                // A column is added only when exactly one Tables[5] row matches; a
                                // missing code or a duplicate code leaves the column out.
                                if (dr.Length == 1)
                                {
                                    fieldGt = new Infragistics.Windows.DataPresenter.Field(itemGt.Trim());
                                    fieldGt.Settings.LabelTextAlignment = TextAlignment.Center;
                                    if (StartupBase.M_LAN.Equals("V")) 
                                        fieldGt.Label = dr[0]["ten_gt"].ToString().Trim() + " n.tệ";
                                    else fieldGt.Label = "FC " + dr[0]["ten_gt2"].ToString().Trim().ToLower();
                                    // The ty_le value stored in Tag is read back in
                                    // GrdCt_EditModeEnded as the percentage applied to luong_nt.
                                    fieldGt.Tag = dr[0]["ty_le"];
                                    fieldGt.Width = new FieldLength(130);
                                    fieldGt.Settings.EditorStyle = (Style)GrdCt.FindResource("TemplateTienNT");
                                    GrdCt.FieldLayouts[0].Fields.Add(fieldGt);
                                }
                            }
                        }
                    }

                }
                else
                {
                    // Without the _nt option the muc_gt_nt controls and the tien_gt_nt column in
                    // GrdSubCt are hidden rather than removed.
                    tbl_muc_gt_nt.Visibility = Visibility.Collapsed;
                    txtmuc_gt_nt.Visibility = Visibility.Collapsed;
                    GrdSubCt.FieldLayouts[0].Fields["tien_gt_nt"].Visibility = Visibility.Collapsed;
                }

                // The base salary columns and a_ columns are always added, whatever the option
                // value.
                fieldGt = new Infragistics.Windows.DataPresenter.Field("luong_thang");
                fieldGt.Settings.LabelTextAlignment = TextAlignment.Center;
                if (StartupBase.M_LAN.Equals("V")) fieldGt.Label = "Lương tháng";
                else fieldGt.Label = "Salary";
                fieldGt.Width = new FieldLength(130);
                fieldGt.Settings.EditorStyle = (Style)GrdCt.FindResource("TemplateTien");
                GrdCt.FieldLayouts[0].Fields.Add(fieldGt);
                fieldGt = new Infragistics.Windows.DataPresenter.Field("luong");
                fieldGt.Settings.LabelTextAlignment = TextAlignment.Center;
                if (StartupBase.M_LAN.Equals("V")) fieldGt.Label = "Lương đóng bảo hiểm";
                else fieldGt.Label = "Salary";
                fieldGt.Width = new FieldLength(130);
                fieldGt.Settings.EditorStyle = (Style)GrdCt.FindResource("TemplateTien");
                GrdCt.FieldLayouts[0].Fields.Add(fieldGt);

                if (arrGt.Length != 0)
                {
                    foreach (string itemGt in arrGt)
                    {
                        // Same lookup as for b_ entries, but a_ columns use the base amount
                        // template, Vietnamese or English names without a suffix, and luong as the
                        // base in GrdCt_EditModeEnded.
                        if (itemGt.Trim().StartsWith("a_"))
                        {
                            DataRow[] dr = StartUp.DsNS.Tables[5].Select("ma_gt LIKE '" + itemGt.Trim().Substring(2) + "'");
                            if (dr.Length == 1)
                            {
                                fieldGt = new Infragistics.Windows.DataPresenter.Field(itemGt.Trim());
                                fieldGt.Settings.LabelTextAlignment = TextAlignment.Center;
                                if (StartupBase.M_LAN.Equals("V")) fieldGt.Label = dr[0]["ten_gt"].ToString().Trim();
                                else fieldGt.Label = dr[0]["ten_gt2"].ToString().Trim();
                                fieldGt.Tag = dr[0]["ty_le"];
                                fieldGt.Width = new FieldLength(130);
                                fieldGt.Settings.EditorStyle = (Style)GrdCt.FindResource("TemplateTien");
                                GrdCt.FieldLayouts[0].Fields.Add(fieldGt);
                            }
                        }
                    }
                }

                // Data sources are assigned only after all runtime fields exist in
                // FieldLayouts[0], so the generated columns bind to Tables[4] columns with the
                // same names.
                GrdCt.DataSource = StartUp.DsNS.Tables[4].DefaultView;
                GrdSubCt.DataSource = StartUp.DsNS.Tables[1].DefaultView;

                switch (FormTrans.currActionTask)
                {
                    // View mode leaves editing off; the print button is disabled by a call queued
                    // at ApplicationIdle, so it runs after work already queued at higher priority.
                    case ActionTask.View:
                        IsInEditMode.Value = false;
                        SmVcLib4.ToolBarButton btnPrint = Toolbar.FindName("btnPrint") as ToolBarButton;
                        btnPrint.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (System.Action)delegate
                        {
                            btnPrint.IsEnabled = false;
                            btnPrint.Opacity = 0.3;
                        });
                        break;
                    case ActionTask.Edit:
                        {
                            IsInEditMode.Value = true;
                            // When CheckDeleteListDmns returns 0 for the current ma_ns, the code
                            // is locked and focus goes to the name; any other result leaves ma_ns
                            // editable and focused.
                            if (StartUp.CheckDeleteListDmns(StartUp.DsNS.Tables[0].DefaultView[0]["ma_ns"].ToString()) == 0)
                            {
                                txtma_ns.IsReadOnly = true;
                                txtten_ns.Focus();
                            }
                            else
                            {
                                txtma_ns.IsReadOnly = false;
                                txtma_ns.Focus();
                            }
                            setReadOnlyToolbar();
                        }
                        break;
                    case ActionTask.Copy:
                        IsInEditMode.Value = true;
                        txtma_ns.Focus();
                        // Queued at Background so txtma_dvcs has finished loading; SearchInit
                        // resolves the unit code, and the names are copied only when a matching
                        // row is found.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate
                        {
                            txtma_dvcs.SearchInit();
                            if (txtma_dvcs.RowResult != null)
                            {
                                StartUp.DsNS.Tables[0].DefaultView[0]["ten_dvcs"] = txtma_dvcs.RowResult["ten_dvcs"];
                                StartUp.DsNS.Tables[0].DefaultView[0]["ten_dvcs2"] = txtma_dvcs.RowResult["ten_dvcs2"];
                            }
                        });
                        setReadOnlyToolbar();
                        break;
                    case ActionTask.Add:
                        IsInEditMode.Value = true;
                        txtma_ns.Focus();
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate
                        {
                            txtma_dvcs.SearchInit();
                            if (txtma_dvcs.RowResult != null)
                            {
                                StartUp.DsNS.Tables[0].DefaultView[0]["ten_dvcs"] = txtma_dvcs.RowResult["ten_dvcs"];
                                StartUp.DsNS.Tables[0].DefaultView[0]["ten_dvcs2"] = txtma_dvcs.RowResult["ten_dvcs2"];
                            }
                        });
                        setReadOnlyToolbar();
                        break;
                }

                // A text made only of spaces is reset to an empty string.
                if (string.IsNullOrEmpty(txtbpns.Text.Trim()))
                {
                    txtbpns.Text = "";
                }

                // Runs last, after all runtime columns and labels have been created.
                ChangeLanguage();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Only ToolBarButton objects that are direct children of the toolbar's StackPanel are
        /// checked; buttons other than save, calculator and cancel are disabled and dimmed to 0.3
        /// opacity.
        /// </summary>
        private void setReadOnlyToolbar()
        {
            var pnParent = Toolbar.Content as StackPanel;
            if (pnParent != null)
            {
                ToolBarButton btmControl = null; string sTagTemp = null;
                foreach (object itemChil in pnParent.Children)
                {
                    if (itemChil is ToolBarButton)
                    {
                        btmControl = itemChil as ToolBarButton;
                        sTagTemp = btmControl.Name;
                        if (sTagTemp != SAVE_BUTTON_NAME
                           && sTagTemp != CALCULATOR_BUTTON_NAME
                          && sTagTemp != CANCEL_BUTTON_NAME)
                        {
                            btmControl.IsEnabled = false;
                            btmControl.Opacity = 0.3;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs for every close, including the one started by the Cancel button. Outside edit mode
        /// the close goes ahead with no question; in edit mode the user's answer alone decides
        /// whether the form closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            IsClosing = true;
            if (this.IsEditMode == true)
            {
                if (Keyboard.IsKeyDown(Key.Escape))
                    e.Cancel = true;

                // With No as the default answer, the form stays open unless the user explicitly
                // confirms; Yes runs V_Huy before letting the close proceed.
                if (ExMessageBox.Show(1175, "Hủy bỏ các thay đổi?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    V_Huy();
                    e.Cancel = false;
                }
                else
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Discards the current edit. For Add or Copy, the record with the current stt_rec is
        /// removed through StartUp.DeleteVoucher, and the header row is reset to a fresh NewRow's
        /// default values by copying its ItemArray.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (FormTrans.currActionTask == SmDefine.ActionTask.Copy || FormTrans.currActionTask == SmDefine.ActionTask.Add)
            {
                StartUp.DeleteVoucher(StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"].ToString());
                StartUp.DsNS.Tables[0].DefaultView[0].Row.ItemArray = StartUp.DsNS.Tables[0].NewRow().ItemArray;
            }
            FormTrans.currActionTask = SmDefine.ActionTask.None;
            // IsClosing is true when reached from OnClosing, so Close is called only when V_Huy is
            // used outside a close in progress.
            if (!IsClosing) Close();
        }
        /// <summary>
        /// Adds a blank Tables[4] row linked to the header by stt_rec; being appended, it becomes
        /// the last GrdCt record that the key handlers activate.
        /// </summary>
        private void NewRowctgtk()
        {
            DataRow drNew = StartUp.DsNS.Tables[4].NewRow();
            drNew["stt_rec"] = StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"];
            StartUp.DsNS.Tables[4].Rows.Add(drNew);
        }
        /// <summary>
        /// Adds a Tables[1] row linked by stt_rec, with tien_gt defaulted from M_MUC_GT_PT and
        /// tien_gt_nt from M_MUC_GT_NT_PT only when StartUp.M_THUE_TNCN_NT is 1.
        /// </summary>
        private void NewRowctnpt()
        {
            DataRow drNew = StartUp.DsNS.Tables[1].NewRow();
            drNew["stt_rec"] = StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"];
            drNew["tien_gt"] = Sys.Option["M_MUC_GT_PT"];
            if (StartUp.M_THUE_TNCN_NT == 1)
                drNew["tien_gt_nt"] = Sys.Option["M_MUC_GT_NT_PT"];
            StartUp.DsNS.Tables[1].Rows.Add(drNew);
        }
        #region Grid 
        /// <summary>
        /// Returns true after adding the row itself through NewRowctgtk; also called directly from
        /// the F8 handler with null arguments.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowctgtk();
            return true;
        }
        /// <summary>
        /// Recomputes the generated columns of the edited GrdCt row when a salary cell leaves edit
        /// mode.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                string[] arrGt = StartUp.DsNS.Tables[3].Rows[0][0].ToString().Split(';');
                // Skips the work outside edit mode, when no cell is active, when the active record
                // index is past the view's end, or while Tables[4] holds rows still marked
                // Deleted.
                if (IsEditMode && GrdCt.ActiveCell != null
                              && StartUp.DsNS.Tables[4].DefaultView.Count > GrdCt.ActiveRecord.Index
                              && StartUp.DsNS.Tables[4].GetChanges(DataRowState.Deleted) == null)
                {
                    switch (e.Cell.Field.Name)
                    {
                        // Changes to the ngay_hl1 and ngay_hl2 dates trigger no recalculation.
                        case "ngay_hl1":
                        case "ngay_hl2":
                            break;
                        // For each b_ column present in the grid, the cell becomes luong_nt times
                        // the column's Tag percentage, rounded with M_ROUND_NT; for example 2,000
                        // with a Tag of 8 gives 160.
                        case "luong_nt":
                            decimal luong_nt = default(decimal);
                            luong_nt = (e.Editor as DalnoLio.NumericTextBox).nValue;
                            for (int i = 0; i < arrGt.Length; i++)
                            {
                                if (arrGt[i].Trim().StartsWith("b_")
                                    && GrdCt.FieldLayouts[0].Fields.Any(f => f.Name == arrGt[i].Trim()))
                                {
                                    decimal tl_gt = 0;
                                    // A Tag that does not parse as a decimal leaves that column's
                                    // cell unchanged.
                                    if (decimal.TryParse(GrdCt.FieldLayouts[0].Fields[arrGt[i].Trim()].Tag.ToString(), out tl_gt))
                                    {
                                        e.Cell.Record.Cells[arrGt[i].Trim()].Value =
                                            LorlaNor.SysFunc.Round(luong_nt * tl_gt / 100, StartUpTrans.M_ROUND_NT);
                                    }
                                }
                            }
                            break;
                        // Same recalculation for a_ columns from luong, rounded with M_ROUND; for
                        // example 10,000,000 with a Tag of 10.5 gives 1,050,000.
                        case "luong":
                            decimal luong = default(decimal);
                            luong = (e.Editor as DalnoLio.NumericTextBox).nValue;
                            for (int i = 0; i < arrGt.Length; i++)
                            {
                                if (arrGt[i].Trim().StartsWith("a_")
                                    && GrdCt.FieldLayouts[0].Fields.Any(f => f.Name == arrGt[i].Trim()))
                                {
                                    decimal tl_gt = 0;
                                    if (decimal.TryParse(GrdCt.FieldLayouts[0].Fields[arrGt[i].Trim()].Tag.ToString(), out tl_gt))
                                    {
                                        e.Cell.Record.Cells[arrGt[i].Trim()].Value =
                                            LorlaNor.SysFunc.Round(luong * tl_gt / 100, StartUpTrans.M_ROUND);
                                    }
                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Validates and saves the record. Any early return keeps the form open in edit mode; only
        /// full success clears IsInEditMode and closes, so OnClosing then closes without asking.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // Commits row states first, so each row deleted later in this method is marked
                // Deleted and drops out of its DefaultView, and only visible rows reach
                // DefaultView.ToTable.
                StartUp.DsNS.Tables[0].AcceptChanges();
                StartUp.DsNS.Tables[1].AcceptChanges();
                StartUp.DsNS.Tables[4].AcceptChanges();

                if (IsInEditMode.Value)
                {
                    bool queryExit = false;
                    // Pushes any pending GrdCt cell edit into Tables[4] before the data is
                    // checked.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // If focus is in an auto-complete box whose parent control reports an invalid
                    // value through CheckLostFocus, the save stops there.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(DalnoLio.TextBoxAutoComplete)))
                    {
                        var tmpControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (tmpControl.ParentControl != null)
                            if (!tmpControl.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                    }
                    // An empty ma_ns sets queryExit without returning, so the character check and
                    // duplicate check below still run, but the later checks guarded by queryExit
                    // are skipped.
                    if (string.IsNullOrEmpty(StartUp.DsNS.Tables[0].DefaultView[0]["ma_ns"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1180, "Chưa vào mã nhân viên!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        txtma_ns.Focus();
                        queryExit = true;
                    }

                    if (txtma_ns.Text.Trim() != String.Empty)
                    {
                        // CheckInValidCode returns the characters it rejects as a non-empty
                        // string, which is shown in the message before the save stops.
                        string strInValid = SysFunc.CheckInValidCode(txtma_ns.Text.Trim());
                        if (strInValid != "")
                        {
                            ExMessageBox.Show(2220, "Mã không được chứa các ký tự [" + strInValid + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_ns.SelectAll();
                            txtma_ns.Focus();
                            return;
                        }
                    }

                    // For anything other than Edit, ma_ns_old is cleared, so the duplicate check
                    // compares against no earlier code.
                    if (!(FormTrans.currActionTask == ActionTask.Edit)) StartUp.ma_ns_old = "";
                    if (LorlaNor.SysFunc.CheckStringContain(StartUp.sqlTableName, StartUp.SqlTableKey, txtma_ns.Text.Trim(), StartUp.ma_ns_old.Trim()))
                    {
                        ExMessageBox.Show(1190, "Mã đã có hoặc lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        txtma_ns.Focus();
                        queryExit = true;
                        return;
                    }

                    if (!queryExit && string.IsNullOrEmpty(StartUp.DsNS.Tables[0].DefaultView[0]["ten_ns"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1195, "Chưa vào tên nhân viên!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        txtten_ns.Focus();
                        queryExit = true;
                    }
                    // M_MST_CHECK controls the ma_so_thue checksum: "0" skips it, "2" blocks the
                    // save on failure, and any other value only shows the warning and continues.
                    if (!queryExit && !string.IsNullOrEmpty(txtma_so_thue.Text.Trim()))
                    {
                        if (!StartUpTrans.M_MST_CHECK.Equals("0"))
                        {
                            if (!SysFunc.CheckSumMaSoThue(txtma_so_thue.Text))
                            {
                                ExMessageBox.Show(1186, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                if (StartUpTrans.M_MST_CHECK.Equals("2"))
                                {
                                    TabInfo.SelectedIndex = 0;
                                    txtma_so_thue.Focus();
                                    queryExit = true;
                                    return;
                                }
                            }
                        }
                    }

                    if (!queryExit)
                    {
                        // Rows in Tables[4] without ngay_hl1 are dropped before the detail rows
                        // are built.
                        if (StartUp.DsNS.Tables[4].DefaultView.Count > 0)
                        {
                            foreach (DataRowView rowView in StartUp.DsNS.Tables[4].DefaultView)
                            {
                                if (rowView.Row["ngay_hl1"] == DBNull.Value)
                                {
                                    StartUp.DsNS.Tables[4].Rows.Remove(rowView.Row);
                                    StartUp.DsNS.Tables[4].AcceptChanges();
                                }
                            }
                        }

                        // Rows with both ma_npt and ho_ten blank are collected into an array
                        // first, because deleting them changes the view being enumerated.
                        var rowGt = StartUp.DsNS.Tables[1].DefaultView
                                                .Cast<DataRowView>()
                                                .Where(x => (x["ma_npt"].ToString().Trim() == "" && x["ho_ten"].ToString().Trim() == ""))
                                                .ToArray();
                        foreach (var x in rowGt)
                            x.Delete();

                        if (StartUp.DsNS.Tables[1].DefaultView.Count > 0)
                        {
                            // Index i in the DefaultView is used directly as the GrdSubCt record
                            // index, which lines up because GrdSubCt is bound to this view.
                            for (int i = 0; i < StartUp.DsNS.Tables[1].DefaultView.Count; i++)
                            {
                                var rowGt2 = StartUp.DsNS.Tables[1].DefaultView[i];
                                // A remaining row needs ma_npt or ho_ten2; the first row failing
                                // this is focused on its ma_npt cell, and the save stops.
                                if (string.IsNullOrEmpty(rowGt2.Row["ma_npt"].ToString().Trim()) && string.IsNullOrEmpty(rowGt2.Row["ho_ten2"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(1191, "Chưa vào mã người phụ thuộc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    TabInfo.SelectedIndex = 2;
                                    GrdSubCt.ActiveRecord = GrdSubCt.Records[i];
                                    GrdSubCt.ActiveCell = (GrdSubCt.Records[i] as DataRecord).Cells["ma_npt"];
                                    GrdSubCt.Focus();
                                    queryExit = true;
                                    return;
                                }

                                if (!string.IsNullOrEmpty(rowGt2["ma_so_thue"].ToString().Trim()))
                                {
                                    if (!StartUpTrans.M_MST_CHECK.Equals("0"))
                                    {
                                        if (!SysFunc.CheckSumMaSoThue(rowGt2["ma_so_thue"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(1187, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            if (StartUpTrans.M_MST_CHECK.Equals("2"))
                                            {
                                                TabInfo.SelectedIndex = 2;
                                                GrdSubCt.ActiveRecord = GrdSubCt.Records[i];
                                                GrdSubCt.ActiveCell = (GrdSubCt.Records[i] as DataRecord).Cells["ma_so_thue"];
                                                GrdSubCt.Focus();
                                                queryExit = true;
                                                return;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                    if (!queryExit)
                    {
                        // Builds the detail table with Tables[2]'s schema: one row for each GrdCt
                        // row and each a_ code. Two GrdCt rows and codes "a_01;a_02" give four
                        // rows with key_gt 1, 1, 2, 2.
                        DataTable tabGtgtk = StartUp.DsNS.Tables[2].Clone();
                        string[] arrGt = StartUp.DsNS.Tables[3].Rows[0][0].ToString().Split(';');
                        for (int i = 0; i < StartUp.DsNS.Tables[4].DefaultView.Count; i++)
                        {
                            DataRowView rowGT = StartUp.DsNS.Tables[4].DefaultView[i];
                            for (int j = 0; j < arrGt.Length; j++)
                            {
                                if (arrGt[j].Trim().StartsWith("a_"))
                                {
                                    decimal tien_gt_nt = default(decimal);
                                    decimal tien_gt = default(decimal);
                                    // tien_gt_nt is read from the b_ column paired with the a_
                                    // code, so for "a_01" it is "b_01"; these parsed locals are
                                    // not used further, because the stored amounts are copied
                                    // directly from the row.
                                    if (StartUp.M_THUE_TNCN_NT == 1)
                                        decimal.TryParse(rowGT["b_" + arrGt[j].Trim().Substring(2)].ToString(), out tien_gt_nt);
                                    decimal.TryParse(rowGT[arrGt[j].Trim()].ToString(), out tien_gt);
                                    DataRow crow = tabGtgtk.NewRow();
                                    crow["stt_rec"] = StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"];
                                    crow["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                                    // key_gt is the one-based position of the source row in the
                                    // Tables[4] view, which groups the amounts of one row
                                    // together.
                                    crow["key_gt"] = i + 1;
                                    crow["ma_ns"] = StartUp.DsNS.Tables[0].DefaultView[0]["ma_ns"];
                                    crow["ngay_hl1"] = rowGT["ngay_hl1"];
                                    crow["ngay_hl2"] = rowGT["ngay_hl2"];
                                    crow["ma_gt"] = arrGt[j].Trim().Substring(2);
                                    crow["luong_thang_nt"] = rowGT["luong_thang_nt"];
                                    crow["luong_thang"] = rowGT["luong_thang"];
                                    crow["luong_nt"] = rowGT["luong_nt"];
                                    crow["luong"] = rowGT["luong"];
                                    crow["tien_gt"] = rowGT[arrGt[j].Trim()];
                                    if (StartUp.M_THUE_TNCN_NT == 1) crow["tien_gt_nt"] = rowGT["b_" + arrGt[j].Trim().Substring(2)];
                                    else crow["tien_gt_nt"] = 0;
                                    tabGtgtk.Rows.Add(crow);
                                }
                            }
                        }
                        // Each Tables[1] row is stamped with the header's unit, ma_ns, ma_bpns and
                        // stt_rec, and stt is its zero-based position in the view.
                        for (int i = 0; i < StartUp.DsNS.Tables[1].DefaultView.Count; i++)
                        {
                            DataRowView rowGt3 = StartUp.DsNS.Tables[1].DefaultView[i];
                            rowGt3["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                            rowGt3["ma_ns"] = StartUp.DsNS.Tables[0].DefaultView[0]["ma_ns"];
                            rowGt3["ma_bpns"] = StartUp.DsNS.Tables[0].DefaultView[0]["ma_bpns"];
                            rowGt3["stt_rec"] = StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"];
                            rowGt3["stt"] = i;
                        }
                        StartUp.DsNS.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                        // Creator name, id, date and time are written only for Add or Copy; the
                        // modifier fields below are refreshed on every save.
                        if (FormTrans.currActionTask == ActionTask.Copy || FormTrans.currActionTask == ActionTask.Add)
                        {
                            StartUp.DsNS.Tables[0].DefaultView[0]["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            StartUp.DsNS.Tables[0].DefaultView[0]["user_id0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                            StartUp.DsNS.Tables[0].DefaultView[0]["date0"] = System.DateTime.Now.Date;
                            StartUp.DsNS.Tables[0].DefaultView[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                        }
                        StartUp.DsNS.Tables[0].DefaultView[0]["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        StartUp.DsNS.Tables[0].DefaultView[0]["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                        StartUp.DsNS.Tables[0].DefaultView[0]["date"] = System.DateTime.Now.Date;
                        StartUp.DsNS.Tables[0].DefaultView[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");

                        // When the header has a search column, SetStrSearch fills it on a detached
                        // copy of the header row, and the result is copied back before saving.
                        if (StartUp.DsNS.Tables[0].Columns.Contains("search"))
                        {
                            DataTable tmp = StartUp.DsNS.Tables[0].DefaultView.ToTable();
                            LorlaNor.SysFunc.SetStrSearch(StartUp.sqlTableName, ref tmp);
                            StartUp.DsNS.Tables[0].DefaultView[0]["search"] = tmp.Rows[0]["search"].ToString().Trim();
                        }

                        // Saves in a fixed order: the header by SqlTableKey, then the built detail
                        // table, then the Tables[1] rows, both by stt_rec. The first failure shows
                        // its message and returns, leaving the form in edit mode.
                        if (!DataProvider.UpdateDataTable(StartUp.sqlTableName, StartUp.SqlTableKey, StartUp.DsNS.Tables[0].DefaultView.ToTable(), StartUp.SqlTableKey))
                        {
                            ExMessageBox.Show(781, StartupBase.MesSave, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (!DataProvider.UpdateCtTable(StartUp.sqlTableCTName, tabGtgtk, StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1265, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (!DataProvider.UpdateCtTable(StartUp.sqlTableCTCTName, StartUp.DsNS.Tables[1].DefaultView.ToTable(), StartUp.DsNS.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1270, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // Clearing edit mode before Close makes OnClosing close at once without
                        // the discard prompt.
                        IsInEditMode.Value = false;
                        FormTrans.currActionTask = SmDefine.ActionTask.None;
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Returns the decimal parsed from obj's text; a null obj parses the default's own text, so
        /// Parsedecimal(null, 5) returns 5.
        /// </summary>
        public decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+N in edit mode appends a Tables[4] row and activates the last record, which is
            // the new row.
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowctgtk();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }
        /// <summary>
        /// In edit mode, F4 appends a row and F8 deletes the active row after confirmation.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    // Edit mode is started first so a focused auto-complete box can be validated;
                    // an invalid value cancels adding the row.
                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        var tmpControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                        AutoCompleteTextBox parentControl = tmpControl.ParentControl;
                        if (!parentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                    NewRowctgtk();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    // Puts the cursor on ngay_hl1 of the new row, the column whose absence later
                    // drops the row on save.
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ngay_hl1"];
                    break;
                case Key.F8:
                    {
                        // No is the default answer, so the row is kept unless deletion is
                        // confirmed.
                        if (ExMessageBox.Show(1275, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            return;
                        }
                        var currRecord = GrdCt.ActiveRecord as DataRecord;
                        if (currRecord != null)
                        {
                            int indexItemActive = 0;
                            int currFieldIndex = 0;
                            Cell currCell = GrdCt.ActiveCell;
                            indexItemActive = currRecord.Index;
                            if (currRecord.Index == 0)
                            {
                                // Deleting the only row first adds a blank one through
                                // GrdCt_AddNewRecord, so the grid still has a row afterwards.
                                if (GrdCt.Records.Count == 1)
                                    GrdCt_AddNewRecord(null, null);
                            }
                            else if (currRecord.Index == GrdCt.Records.Count - 1)
                            {
                                indexItemActive = currRecord.Index - 1;
                            }
                            currFieldIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                            // Drops the pending cell edit before the row is removed from the
                            // table.
                            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                            if (currFieldIndex >= 0)
                            {
                                // Removing the row and then accepting changes leaves Tables[4]
                                // with no rows marked Deleted, which GrdCt_EditModeEnded requires
                                // before it recalculates; afterwards the last remaining record is
                                // made active.
                                StartUp.DsNS.Tables[4].Rows.Remove((currRecord.DataItem as DataRowView).Row);
                                StartUp.DsNS.Tables[4].AcceptChanges();
                                if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// After a grid deletion, GrdCt's pending edit is committed, and focus moves to the third
        /// tab and GrdSubCt on a Background-priority call.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate
            {
                TabInfo.SelectedIndex = 2;
                GrdSubCt.Focus();
            });
        }
        /// <summary>
        /// The selection is deferred to Background priority so it is applied after the focus change
        /// has been processed, and only while the NumericTextBox is in edit mode.
        /// </summary>
        private void Numeric_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate
            {
                try
                {
                    if (sender != null && (sender as DalnoLio.NumericTextBox).IsInEditMode)
                        (sender as DalnoLio.NumericTextBox).SelectAll();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            });
        }
        #endregion 
        /// <summary>
        /// Only clears Cancel when editing is off; in edit mode the value set elsewhere is left as
        /// it is.
        /// </summary>
        private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsInEditMode.Value)
                e.Cancel = false;
        }
        #region textbox
         private void txtttp_GotFocus(object sender, RoutedEventArgs e)
        {
            // Deferred to Background priority so the full text is selected after focus handling
            // completes.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate
            {
                (sender as TextBox).SelectAll();
            });
        }
        #endregion textbox
        #region metverfi
        /// <summary>
        /// The names are cleared first so a code with no match leaves them empty, then filled from
        /// RowResult when the lookup found a row.
        /// </summary>
        private void txtbpns_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StartUp.DsNS.Tables[0].DefaultView[0]["ten_bpns"] = "";
            StartUp.DsNS.Tables[0].DefaultView[0]["ten_bpns2"] = "";
            if (txtbpns.RowResult != null)
            {
                StartUp.DsNS.Tables[0].DefaultView[0]["ten_bpns"] = txtbpns.RowResult["ten_bpns"];
                StartUp.DsNS.Tables[0].DefaultView[0]["ten_bpns2"] = txtbpns.RowResult["ten_bpns2"];
            }
        }

        #endregion metverfi
        #region GroupSub
        /// <summary>
        /// Same role as GrdCt_AddNewRecord, but for Tables[1] through NewRowctnpt.
        /// </summary>
        private bool GrdSubCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowctnpt();
            return true;
        }
        /// <summary>
        /// Ends edit mode on GrdCt, then focuses the save button on a Background-priority call.
        /// </summary>
        private void GrdSubCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            });
        }
        #endregion
        private void GrdSubCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+N in edit mode appends a Tables[1] row with its defaults and activates it.
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowctnpt();
                GrdSubCt.ActiveRecord = GrdSubCt.Records[GrdSubCt.Records.Count - 1];
            }
        }
        /// <summary>
        /// Mirrors GrdCt_KeyUp for GrdSubCt: F4 adds a row focused on ma_npt, F8 removes the active
        /// row after confirmation.
        /// </summary>
        private void GrdSubCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    GrdSubCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        var tmpControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                        AutoCompleteTextBox parentControl = tmpControl.ParentControl;
                        if (!parentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                    NewRowctnpt();
                    GrdSubCt.ActiveRecord = GrdSubCt.Records[GrdSubCt.Records.Count - 1];
                    GrdSubCt.ActiveCell = (GrdSubCt.ActiveRecord as DataRecord).Cells["ma_npt"];
                    break;
                case Key.F8:
                    {
                        if (ExMessageBox.Show(1275, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            return;
                        }
                        var currRecord = GrdSubCt.ActiveRecord as DataRecord;
                        if (currRecord != null)
                        {
                            int indexItemActive = 0;
                            int currFieldIndex = 0;
                            Cell currCell = GrdSubCt.ActiveCell;
                            indexItemActive = currRecord.Index;
                            // Unlike GrdCt, deleting the only row adds no replacement, so GrdSubCt
                            // can end up empty.
                            if (currRecord.Index == 0)
                            {
                            }
                            else if (currRecord.Index == GrdSubCt.Records.Count - 1)
                            {
                                indexItemActive = currRecord.Index - 1;
                            }
                            currFieldIndex = GrdSubCt.ActiveCell == null ? 0 : GrdSubCt.ActiveCell.Field.Index;
                            GrdSubCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                            if (currFieldIndex >= 0)
                            {
                                // Removing and then accepting changes takes the row out of
                                // Tables[1] completely before the last remaining record is
                                // activated.
                                StartUp.DsNS.Tables[1].Rows.Remove((currRecord.DataItem as DataRowView).Row);
                                StartUp.DsNS.Tables[1].AcceptChanges();
                                if (GrdSubCt.Records.Count > 0) GrdSubCt.ActiveRecord = GrdSubCt.Records[GrdSubCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// An empty value is set to "1"; when focus has left the control, the second tab is shown
        /// and txtgiam_tru is focused once the dispatcher is idle, after the tab switch.
        /// </summary>
        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtstatus.Text)) txtstatus.Value = "1";
            if (!txtstatus.IsFocusWithin)
            {
                TabInfo.SelectedIndex = 1;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (System.Action)delegate
                {
                    txtgiam_tru.Focus();
                });
            }
        }
        /// <summary>
        /// An empty value becomes "1"; the value "2" sets both muc_gt and muc_gt_nt to zero.
        /// </summary>
        private void txtdoi_tuong_cu_tru_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtdoi_tuong_cu_tru.Text)) txtdoi_tuong_cu_tru.Value = "1";
            if (txtdoi_tuong_cu_tru.Text.Equals("2"))
            {

                txtmuc_gt.Value = 0;
                txtmuc_gt_nt.Value = 0;
            }
        }
        /// <summary>
        /// Like the other LostFocus handlers below, this only replaces an empty text with "1".
        /// </summary>
        private void txtthue_ck_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtthue_ck.Text)) txtthue_ck.Value = "1";
        }
        private void txtKhu_kt_ck_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKhu_kt_ck.Text)) txtKhu_kt_ck.Value = "1";
        }
        private void txtuq_qt_ck_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtuq_qt_ck.Text)) txtuq_qt_ck.Value = "1";
        }
        private void txthdld3thang_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txthdld3thang.Text)) txthdld3thang.Value = "1";
        }
        private void txtgiam_tru_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtgiam_tru.Text)) txtgiam_tru.Value = "1";
        }

        #endregion Action

        #region Property
        /// <summary>
        /// Registered with an empty string as its default value.
        /// </summary>
        public static readonly DependencyProperty ten_tg_tsProperty =
         DependencyProperty.Register("ten_tg_ts", typeof(string), typeof(FrmFATS), new UIPropertyMetadata(""));

        /// <summary>
        /// Selects all text at once, unlike txtttp_GotFocus, which defers the selection.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).SelectAll();
        }
        #endregion Property

    }

}
