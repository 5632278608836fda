/*
 * A toolbar that routes every button click inside it through one routed Click handler, which
 * dispatches on the button's Name. Depending on the button, the handler raises an event the host
 * subscribed to, sends a simulated key press, or acts directly on the browse frame the toolbar
 * holds. The host is expected to set FrmBrowse and StyleFrmBrowse and subscribe its events before
 * Loaded fires. At Loaded the toolbar hides buttons whose events have no subscriber and casts
 * FrmBrowse to frame, form or form2 according to StyleFrmBrowse. NumberRecord then toggles the
 * record-dependent buttons on or off.
 */
namespace LorlaNor
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Data;
    using LorlaNor.SM.FormRegister;
    using JalroTra;
    using System.Diagnostics;
    using SmDefine;
    using System.Data.SqlClient;
    using System.Windows.Threading;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.Editors;

    public partial class ListToolBar : UserControl
    {
        /// <summary>
        /// Parameterless signature shared by every command event, so a handler gets no sender or
        /// arguments and must read the current record or state from its own host.
        /// </summary>
        public delegate void Execute();
        /// <summary>
        /// ToolBarButton_Click raises each event from its matching button. At Loaded a null Cm_Moi,
        /// Cm_Sua, Cm_Xoa, Cm_In, Cm_Copy, Cm_DoiMa or Cm_History collapses its button, while
        /// Cm_Xem and Cm_SetValue are not checked there.
        /// </summary>
        public event Execute Cm_Xem, Cm_Moi, Cm_Sua, Cm_Xoa, Cm_In, Cm_Copy, Cm_DoiMa, Cm_History, Cm_SetValue;
        /// <summary>
        /// The change callback runs only when the value actually changes, so the default of -1
        /// disables nothing by itself. The buttons keep their XAML state until the host first
        /// assigns a different value.
        /// </summary>
        public static readonly DependencyProperty NumberRecordProperty = DependencyProperty.Register(
                                                                            "NumberRecord",
                                                                            typeof(int),
                                                                            typeof(ListToolBar),
                                                                            new PropertyMetadata(-1, new PropertyChangedCallback(
                                                                                  OnNumberRecordPropertyChanged)));
        public int NumberRecord
        {
            get
            {
                return (int)GetValue(NumberRecordProperty);
            }
            set
            {
                SetValue(NumberRecordProperty, value);
            }
        }
        /// <summary>
        /// Requires all seven named buttons to exist in the XAML, since each FindName result is
        /// used without a null check. btnNew, btnHistory and the other buttons are left untouched.
        /// </summary>
        private static void OnNumberRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ListToolBar tb = (ListToolBar)dependencyObject;
            // Only a positive count enables the buttons. For example, setting NumberRecord to 5
            // enables all seven, while 0 or any negative value disables them.
            if (tb.NumberRecord > 0)
            {
                Button btnEdit = tb.FindName("btnEdit") as Button;
                btnEdit.IsEnabled = true;

                Button btnDelete = tb.FindName("btnDelete") as Button;
                btnDelete.IsEnabled = true;

                Button btnCopy = tb.FindName("btnCopy") as Button;
                btnCopy.IsEnabled = true;

                Button btnView = tb.FindName("btnView") as Button;
                btnView.IsEnabled = true;

                Button btnChange = tb.FindName("btnChange") as Button;
                btnChange.IsEnabled = true;

                Button btnPrint = tb.FindName("btnPrint") as Button;
                btnPrint.IsEnabled = true;

                Button btnSetvalue = tb.FindName("btnSetvalue") as Button;
                btnSetvalue.IsEnabled = true;
            }
            else
            {
                Button btnEdit = tb.FindName("btnEdit") as Button;
                btnEdit.IsEnabled = false;

                Button btnDelete = tb.FindName("btnDelete") as Button;
                btnDelete.IsEnabled = false;

                Button btnCopy = tb.FindName("btnCopy") as Button;
                btnCopy.IsEnabled = false;

                Button btnView = tb.FindName("btnView") as Button;
                btnView.IsEnabled = false;

                Button btnChange = tb.FindName("btnChange") as Button;
                btnChange.IsEnabled = false;

                Button btnPrint = tb.FindName("btnPrint") as Button;
                btnPrint.IsEnabled = false;

                Button btnSetvalue = tb.FindName("btnSetvalue") as Button;
                btnSetvalue.IsEnabled = false;
            }
        }

        /// <summary>
        /// Plain stored values with defaults of 0.3 and false. Neither registration has a change
        /// callback, so setting them triggers no code here.
        /// </summary>
        public static readonly DependencyProperty DisableOpacityProperty = DependencyProperty.Register("DisableOpacity", typeof(double),
                                                        typeof(VoucherToolBar), new UIPropertyMetadata(0.3));
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool),
                                                        typeof(VoucherToolBar), new UIPropertyMetadata(false));

        public double DisableOpacity
        {
            get { return (double)GetValue(DisableOpacityProperty); }
            set { SetValue(DisableOpacityProperty, value); }
        }
        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        /// <summary>
        /// FrmBrowse is typed as object and is only cast at Loaded. Because the casts use 'as',
        /// only the field matching StyleFrmBrowse is assigned, and it becomes null if the object is
        /// of another type.
        /// </summary>
        public object FrmBrowse;
        public int StyleFrmBrowse;
        public LorlaNor.SM.FrameBrowse.FrameBrowse frame;
        public LorlaNor.SM.FormBrowse.FormBrowse form;
        public LorlaNor.SM.FormBrowse2.FormBrowse2 form2;
        /// <summary>
        /// AddHandler on ButtonBase.ClickEvent catches clicks bubbling up from any button in the
        /// toolbar, so one handler serves them all. Wiring Loaded defers the visibility setup until
        /// after the host has had time to subscribe the events.
        /// </summary>
        public ListToolBar()
        {
            InitializeComponent();
            //ToolBarButton_Click
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            this.Loaded += new RoutedEventHandler(ListToolBar_Loaded);
        }

        /// <summary>
        /// Runs at Loaded rather than in the constructor so that event subscriptions and the
        /// StyleFrmBrowse and FrmBrowse assignments made after construction are visible.
        /// btnGetChrErr is hidden first and shown again only for style 1.
        /// </summary>
        void ListToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            Button btnGetChrErr = this.FindName("btnGetChrErr") as Button;
            btnGetChrErr.Visibility = Visibility.Collapsed;

            if (Cm_Moi == null)
            {
                Button btnNew = this.FindName("btnNew") as Button;
                btnNew.Visibility = Visibility.Collapsed;
            }

            if (Cm_Sua == null)
            {
                Button btnEdit = this.FindName("btnEdit") as Button;
                btnEdit.Visibility = Visibility.Collapsed;
            }

            if (Cm_Xoa == null)
            {
                Button btnDelete = this.FindName("btnDelete") as Button;
                btnDelete.Visibility = Visibility.Collapsed;
            }

            if (Cm_In == null)
            {
                Button btnPrint = this.FindName("btnPrint") as Button;
                btnPrint.Visibility = Visibility.Collapsed;
            }

            if (Cm_Copy == null)
            {
                Button btnCopy = this.FindName("btnCopy") as Button;
                btnCopy.Visibility = Visibility.Collapsed;
            }

            if (Cm_DoiMa == null)
            {
                Button btnChange = this.FindName("btnChange") as Button;
                btnChange.Visibility = Visibility.Collapsed;
            }

            if (Cm_History == null)
            {
                Button btnHistory = this.FindName("btnHistory") as Button;
                btnHistory.Visibility = Visibility.Collapsed;
            }

            // Style 1 assigns frame, style 2 assigns form, and style 3 assigns form2. Every style
            // other than 1 collapses btnSetting, so the settings button can only appear alongside
            // a FrameBrowse.
            if (StyleFrmBrowse == 1)
            {
                frame = FrmBrowse as LorlaNor.SM.FrameBrowse.FrameBrowse;
                btnGetChrErr.Visibility = Visibility.Visible;
            }
            else
                if (StyleFrmBrowse == 2)
                {
                    form = FrmBrowse as LorlaNor.SM.FormBrowse.FormBrowse;
                    this.btnSetting.Visibility = Visibility.Collapsed;
                }
                else
                    if (StyleFrmBrowse == 3)
                    {
                        form2 = FrmBrowse as LorlaNor.SM.FormBrowse2.FormBrowse2;
                        this.btnSetting.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.btnSetting.Visibility = Visibility.Collapsed;
                    }
        }

        /// <summary>
        /// OriginalSource is used so the actual clicked Button is found, and non-Button sources are
        /// ignored. Any exception thrown by a branch or a subscriber is logged by the outer catch
        /// instead of propagating.
        /// </summary>
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = e.OriginalSource as Button;
            if (btn == null)
                return;

            try
            {
                switch (btn.Name)
                {
                    case "btnNew":
                        if (Cm_Moi != null)
                            Cm_Moi();
                        break;
                    // For style 1 there must be an active record. Before raising Cm_Sua, the row
                    // behind the grid's active record is passed to CheckExistsdm, and a result of
                    // 0 shows a message and reloads the grid instead of raising the event.
                    case "btnEdit":
                        if (StyleFrmBrowse == 1)
                        {
                            if (frame.ActiveRecord == null)
                                return;
                        }
                        if (Cm_Sua != null)
                        {
                            if (frame != null && frame.CheckExistsdm(((frame.frmBrw.GrdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row) == 0)
                            {
                                ExMessageBox.Show(-470, JalroTra.StartupBase.SysObj, "Mã không tồn tại!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                frame.frmBrw.ReloadData();
                                break;
                            }
                            Cm_Sua();
                        }
                        break;
                    // Runs the same existence check as edit, but only when frame exists and has an
                    // active record. The check runs even if Cm_Xoa has no subscriber.
                    case "btnDelete":
                        if (frame != null && frame.ActiveRecord != null && frame.CheckExistsdm(((frame.frmBrw.GrdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row) == 0)
                        {
                            ExMessageBox.Show(-475, JalroTra.StartupBase.SysObj, "Mã không tồn tại!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            frame.frmBrw.ReloadData();
                            break;
                        }
                        if (Cm_Xoa != null)
                            Cm_Xoa();
                        break;
                    case "btnPrint":
                        if (Cm_In != null)
                            Cm_In();
                        break;
                    // For style 1 the copy is refused unless the grid's active record has
                    // RecordType.DataRecord, so any other record type returns silently.
                    case "btnCopy":
                        if (StyleFrmBrowse == 1)
                        {
                            var drv = frame.frmBrw.GrdBrowse.ActiveRecord;
                            if (drv == null || drv.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                                return;
                        }
                        if (Cm_Copy != null)
                            Cm_Copy();
                        break;
                    case "btnView":
                        if (StyleFrmBrowse == 1)
                        {
                            var drv = frame.frmBrw.GrdBrowse.ActiveRecord;
                            if (drv == null || drv.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                                return;
                        }
                        // Sends an F2 key press rather than raising Cm_Xem, so whatever element
                        // has focus receives and handles the view command.
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                        break;
                    // Remembers the active record's index before raising Cm_DoiMa, then queues a
                    // reselection at Background priority so it runs after pending dispatcher work.
                    // For example, index 7 with 10 records afterwards reselects record 7, with 5
                    // records it falls back to record 0, and with none nothing is selected.
                    case "btnChange":
                        Action ac = null;
                        int irecord = 0;
                        if (StyleFrmBrowse == 1)
                        {
                            var drv = frame.frmBrw.GrdBrowse.ActiveRecord;
                            if (drv == null || drv.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                                return;
                            irecord = drv.Index;
                        }
                        if (Cm_DoiMa != null)
                            Cm_DoiMa();
                        if (StyleFrmBrowse == 1)
                        {
                            frame.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, ac = () =>
                                       {
                                           if (frame.frmBrw.GrdBrowse.Records.Count > irecord)
                                           {
                                               frame.frmBrw.GrdBrowse.ActiveRecord = frame.frmBrw.GrdBrowse.Records[irecord];
                                           }
                                           else
                                               if (frame.frmBrw.GrdBrowse.Records.Count > 0)
                                               {
                                                   frame.frmBrw.GrdBrowse.ActiveRecord = frame.frmBrw.GrdBrowse.Records[0];
                                               }
                                       });
                        }
                        break;
                    // Export, the btnGetChrErr action and help are all sent as simulated key
                    // presses (Ctrl+S, Ctrl+G and F1) to the focused window.
                    case "btnExport":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.S);
                        break;
                    case "btnGetChrErr":
                        WinAPISenkey.SenKey(ModifierKeys.Control, Key.G);
                        break;
                    // Needs both frame and its Listinfo. The module name comes from column f3 of
                    // the first "dmdm" info row and is called with ActionTask.Edit and "id;ma_dm"
                    // built from trimmed values, so an id of " 12 " and ma_dm "KH" give "12;KH".
                    // An empty info table throws, and the outer catch logs it.
                    case "btnSetting":
                        if (this.frame == null || this.frame.Listinfo == null)
                            break;

                            JalroTra.StartupBase.SysObj.SynchroFile(@".", "SMDM.exe");
                            JalroTra.StartupBase.SysObj.SynchroFile(@".\Lang\Message", "SMDM.xml");

                            DataRow info = JalroTra.StartupBase.SysObj.GetDmdmInfo("dmdm").Rows[0];
                            object[] args = new object[] { JalroTra.StartupBase.SysObj, ActionTask.Edit, frame.Listinfo["id"].ToString().Trim() + ";" + frame.Listinfo["ma_dm"].ToString().Trim() };
                            SysFunc.CallModule(info["f3"].ToString(), args);
                        break;
                    case "btnFeedBack":
                        BrowseHelper.CallFeedback();
                        break;

                    // When a host subscribes Cm_SetValue, it replaces the built-in bulk-update
                    // flow below entirely.
                    case "btnSetvalue":
                        if (this.Cm_SetValue != null)
                        {
                            this.Cm_SetValue();
                            return; // huy break
                        }
                        try
                        {
                            LorlaNor.SM.SMFrameBrowse.FrmFrame _frame = frame.frmBrw;

                            // The built-in flow needs a non-empty CanUpdateValueFields list and an
                            // active cell in oBrowse. Otherwise it returns without showing the
                            // dialog.
                            if (_frame.CanUpdateValueFields == null || _frame.CanUpdateValueFields.Length == 0)
                                return;

                            if (_frame.oBrowse.ActiveCell == null)
                                return;

                            Cell cell = _frame.oBrowse.ActiveCell;
                            string headerLabel = cell.Field.Label.ToString();
                            string textValue = "";
                            FieldCollection fields = _frame.oBrowse.FieldLayouts[0].Fields;
                            // The dialog is prefilled with the cell's current value only when the
                            // active cell's field is one of the updatable fields. Otherwise it
                            // starts empty.
                            if (frame.frmBrw.CanUpdateValueFields.Any(x => x == cell.Field.Name))
                                textValue = cell.Value.ToString();

                            FrmSetValue _FrmSetValue = new FrmSetValue(JalroTra.StartupBase.SysObj, headerLabel, textValue);
                            _FrmSetValue.cbField.ItemsProvider = new ComboBoxItemsProvider();
                            // Adds one combo item per updatable field name, using the grid field's
                            // label when the layout has that field and the raw name otherwise.
                            // ValuePath "Value" makes cbField.Value return the field name rather
                            // than the label.
                            foreach (string s in frame.frmBrw.CanUpdateValueFields)
                            {
                                string _field = s;
                                if (fields.Any(x => x.Name == _field))
                                    _FrmSetValue.cbField.ItemsProvider.Items.Add(new ComboBoxDataItem(_field, fields[_field].Label.ToString()));
                                else
                                    _FrmSetValue.cbField.ItemsProvider.Items.Add(new ComboBoxDataItem(_field, _field));
                            }
                            _FrmSetValue.cbField.ValuePath = "Value";
                            // Preselects the active cell's field when it is updatable, and
                            // otherwise selects the first item.
                            if (frame.frmBrw.CanUpdateValueFields.Any(x => x == cell.Field.Name))
                                _FrmSetValue.cbField.Value = cell.Field.Name;
                            else
                                _FrmSetValue.cbField.SelectedIndex = 0;

                            if (_FrmSetValue.ShowDialog() != true)
                                return;

                            // A cancelled dialog or an empty field selection stops here before any
                            // SQL is built.
                            if (_FrmSetValue.cbField.Value == null || _FrmSetValue.cbField.Value.ToString().Trim() == "")
                                return;

                            string table, field, strDefaultFilter;

                            // The WHERE clause is the browse's default filter joined by AND with
                            // its current filter, so the update covers the rows that the default
                            // and current filters select. Table and field names are bracketed with
                            // any ']' doubled, so "ab]c" becomes [ab]]c].
                            table = frame.Listinfo["table_name"].ToString().Trim();
                            field = _FrmSetValue.cbField.Value.ToString();
                            strDefaultFilter = frame.frmBrw.GetCurrentFilter();
                            strDefaultFilter = frame.frmBrw.defaultfilter + " AND " + strDefaultFilter;

                            SqlCommand sqlCmd = new SqlCommand(string.Format(@"UPDATE [{0}] SET [{1}] = @Value WHERE {2} ", table.Replace("]", "]]"), field.Replace("]", "]]"), strDefaultFilter));
                            // The new text is passed as an NVarChar parameter, whatever the target
                            // column's type is.
                            sqlCmd.Parameters.Add("@Value", System.Data.SqlDbType.NVarChar).Value = _FrmSetValue.txtNewValue.Text;
                            JalroTra.StartupBase.SysObj.SqlString(sqlCmd);
                            JalroTra.Sql.ExcuteNonQuery(sqlCmd);

                            // When the grid already filters on the updated field, the first
                            // condition's operator is kept with the new value as its operand, and
                            // any other conditions on that field are dropped. timer_Tick is then
                            // called directly to refresh the browse.
                            RecordFilter rf = frame.frmBrw.oBrowse.FieldLayouts[0].RecordFilters[field];
                            if (rf.Conditions.Count > 0)
                            {
                                ComparisonCondition cc = rf.Conditions[0] as ComparisonCondition;
                                rf.Conditions.Clear();
                                rf.Conditions.Add(new ComparisonCondition(cc.Operator, _FrmSetValue.txtNewValue.Text));
                            }
                            frame.frmBrw.timer_Tick(null, null);
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;

                    case "btnCalculator":
                        Process.Start("calc.exe");
                        break;
                    // When no host handler is subscribed, history falls back to
                    // BrowseHelper.ShowHistory with the current frame, which may be null for
                    // styles other than 1.
                    case "btnHistory":
                        if (Cm_History != null)
                            Cm_History();
                        else
                            LorlaNor.BrowseHelper.ShowHistory(frame);
                        break;
                    case "btnHelp":
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F1);
                        break;
                    default:
                        break;
                }
            }

            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
    }
}
