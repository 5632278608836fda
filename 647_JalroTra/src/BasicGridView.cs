/*
 * A XamDataGrid subclass that loads shared style dictionaries, swaps Infragistics operator and
 * filter labels for localized text when StartupBase.M_LAN is "V", and adds keyboard, summary and
 * filter behavior on top of the base grid. The constructor wires the Loaded, Unloaded and
 * PreviewKeyDown handlers; Loaded then applies layout settings and snapshots summaries, and
 * Unloaded undoes that wiring under certain focus conditions. When IsFilterExcelStyle is set,
 * three handlers work as a chain: the filter combo gets a checkbox style, its item list gets an
 * "all" entry, and a pipe-separated value becomes OR conditions. The nested FilterMemvar carries
 * record filters from a replaced field layout to the new first layout when AoutResetFilter is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra.ControlLib;

namespace  JalroTra
{
    public class BasicGridView : XamDataGrid
    {
        /// <summary>
        /// Shallow copy of the first field layout's summary definitions, taken in Loaded. The
        /// summary-picker close handler uses it to put these exact instances back, and Unloaded
        /// drops it.
        /// </summary>
        private SummaryDefinition[] arrSummary = null;
        /// <summary>
        /// Static, so it is shared by every grid in the process, and each constructor overwrites it
        /// for its language. The excel-style populating handler both inserts an item with this text
        /// and removes any existing item that matches it.
        /// </summary>
        public static string SpecialFilterOperand_All_DisplayContent = "(All)";
        public delegate void ExEvent(object sender, DependencyPropertyChangedEventArgs e);
        public bool AllowDrillDown { get; set; }
        /// <summary>
        /// When true, FieldLayouts_CollectionChanged hands layout changes to memvar so filters are
        /// carried over to a regenerated layout; when false, layouts are replaced without that
        /// carry-over.
        /// </summary>
        public bool AoutResetFilter { get; set; }

        /// <summary>
        /// Read only inside Loaded, so changing it after the grid has loaded has no effect until
        /// the next Loaded. The default is false.
        /// </summary>
        public static readonly DependencyProperty IsFilterExcelStyleProperty =
           DependencyProperty.Register("IsFilterExcelStyle",
                typeof(bool),
                typeof(BasicGridView), new UIPropertyMetadata(false));

        public bool IsFilterExcelStyle
        {
            get { return (bool)GetValue(IsFilterExcelStyleProperty); }
            set { SetValue(IsFilterExcelStyleProperty, value); }
        }

        /// <summary>
        /// -1 means no explicit width. Loaded turns -1 into 45 when a RecordSelectorStyle is set,
        /// and any value other than -1 becomes the first layout's RecordSelectorExtent.
        /// </summary>
        public static readonly DependencyProperty RSWidthLoadProperty =
          DependencyProperty.Register("RSWidthLoad",
               typeof(Int32),
               typeof(BasicGridView), new UIPropertyMetadata(-1));

        public Int32 RSWidthLoad
        {
            get { return (Int32)GetValue(RSWidthLoadProperty); }
            set { SetValue(RSWidthLoadProperty, value); }
        }

        /// <summary>
        /// When true, Unloaded skips its whole teardown and every handler stays attached.
        /// </summary>
        public static readonly DependencyProperty MissUnloadProperty =
            DependencyProperty.Register("MissUnload",
            typeof(Boolean),
            typeof(BasicGridView), new UIPropertyMetadata(false));

        public Boolean MissUnload
        {
            get { return (Boolean)GetValue(MissUnloadProperty); }
            set { SetValue(MissUnloadProperty, value); }
        }

        /// <summary>
        /// Raised from OnPropertyChanged whenever DataSource changes, before the base class
        /// processes the change.
        /// </summary>
        public event ExEvent DataSourceChanged;
        public delegate void ExEvent2(object sender);
        /// <summary>
        /// Raised by CallRecordFilterChanged and at the end of the excel-style RecordFilterChanged
        /// handler.
        /// </summary>
        public event ExEvent2 FilterChanged;

        private CultureInfo culInfo;
        /// <summary>
        /// One store per grid, created with the field, so filters saved from one layout stay
        /// available for the next layout.
        /// </summary>
        private FilterMemvar memvar = new FilterMemvar();
        /// <summary>
        /// The constructor adds the three style dictionaries before anything calls FindResource.
        /// The group-prefix and ComboCheckBox styles are looked up by key later, so a key that
        /// cannot be resolved makes FindResource throw.
        /// </summary>
        public BasicGridView()
        {
            ControlFunction.AddResource(this, "/SmStyle;component/BasicGridViewStyles.xaml");
            ControlFunction.AddResource(this, "/SmStyle;component/BasicGridViewExpress.xaml");
            ControlFunction.AddResource(this, "/SmStyle;component/DataGridViewStyles.xaml");

            // The comparison is null-safe and case-sensitive, and it happens once per
            // construction. SetCustomizedString is called on the Customizer types rather than on
            // this grid, so these labels apply across the process and are not scoped to this one
            // control.
            if (StartupBase.M_LAN != null && StartupBase.M_LAN.Equals("V"))
            {
                Infragistics.Windows.Editors.Resources.Customizer.SetCustomizedString("LMSG_ValueConstraint_CannotConvert", "Dữ liệu không đúng định dạng!");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_Equals", "Bằng");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_NotEquals", "Không bằng");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_LessThan", "Nhỏ hơn");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_LessThanOrEqualTo", "Nhỏ hơn hay bằng");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_GreaterThan", "Lớn hơn");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_GreaterThanOrEqualTo", "Lớn hơn hay bằng");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_Contains", "Chứa");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_DoesNotContain", "Không chứa");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_Top", "Lớn nhất (số dòng)");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_TopPercentile", "Lớn nhất (%)");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_Bottom", "Nhỏ nhất (số dòng)");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_BottomPercentile", "Nhỏ nhất (%)");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_Like", "Như");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_NotLike", "Không như");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_Match", "Phù hợp");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_DoesNotMatch", "Không phù hợp");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_StartsWith", "Bắt đầu");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_DoesNotStartWith", "Không bắt đầu");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_EndsWith", "Kết thúc");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ComparisonOperator_DoesNotEndWith", "Không kết thúc");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Top_DisplayContent", "{0} giá trị lớn nhất");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_TopPercentile_DisplayContent", "{0}% giá trị lớn nhất");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Bottom_DisplayContent", "{0} giá trị nhỏ nhất");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_BottomPercentile_DisplayContent", "{0}% giá trị nhỏ nhất");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Tomorrow_DisplayContent", "Ngày mai");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Today_DisplayContent", "Hôm nay");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Yesterday_DisplayContent", "Hôm qua");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_NextWeek_DisplayContent", "Tuần sau");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_ThisWeek_DisplayContent", "Tuần này");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_LastWeek_DisplayContent", "Tuần trước");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_NextMonth_DisplayContent", "Tháng sau");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_ThisMonth_DisplayContent", "Tháng này");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_LastMonth_DisplayContent", "Tháng trước");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_NextQuarter_DisplayContent", "Quý sau");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_ThisQuarter_DisplayContent", "Quý này");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_LastQuarter_DisplayContent", "Quý trước");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_NextYear_DisplayContent", "Năm sau");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_ThisYear_DisplayContent", "Năm này");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_LastYear_DisplayContent", "Năm trước");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_YearToDate_DisplayContent", "Năm đến ngày");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Quarter_DisplayContent", "Quý {0}");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_Blanks_DisplayContent", "(Trống)");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_NonBlanks_DisplayContent", "(Không trống)");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_AboveAverage_DisplayContent", "Trung bình trên");
                Infragistics.Windows.Resources.Customizer.SetCustomizedString("SpecialFilterOperand_BelowAverage_DisplayContent", "Trung bình dưới");
                // This value is the static "all" text that the populating handler matches and
                // inserts, so it must be set before any filter dropdown opens.
                SpecialFilterOperand_All_DisplayContent = "(Tất cả)";
                Infragistics.Windows.DataPresenter.Resources.Customizer.SetCustomizedString("GroupByArea_Prompt1", "");
                Infragistics.Windows.DataPresenter.Resources.Customizer.SetCustomizedString("GroupByArea_Prompt2", "Kéo một trường vào đây để nhóm theo trường đó.");
                // Both language branches expand the group-by area and set Prompt1 the same way;
                // only the Vietnamese branch also sets Prompt2.
                this.IsGroupByAreaExpanded = true;
            }
            else
            {
                SpecialFilterOperand_All_DisplayContent = "(All)";
                Infragistics.Windows.DataPresenter.Resources.Customizer.SetCustomizedString("GroupByArea_Prompt1", "");
                this.IsGroupByAreaExpanded = true;
            }

            // Fixed to en-us whatever M_LAN holds, so culture-sensitive formatting and parsing
            // inside the grid follow en-us even when the labels are localized.
            this.Language = XmlLanguage.GetLanguage("en-us");
            // Subscribed in the constructor, before any data source is bound, so the first layout
            // Add is already seen by memvar.
            this.FieldLayouts.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.FieldLayouts_CollectionChanged);

            // An anonymous handler attached to every grid, whatever IsFilterExcelStyle is. It
            // removes only the first item whose text equals that exact string, including its two
            // trailing spaces, and then stops scanning. Because it is anonymous it cannot be
            // detached, and it runs before the excel-style populating handler, which Loaded
            // subscribes later.
            this.RecordFilterDropDownPopulating += delegate(object s, RecordFilterDropDownPopulatingEventArgs e)
            {
                bool isTrue = false;
                for (int i = 0; i < e.DropDownItems.Count && !isTrue; i++)
                {
                    var v = e.DropDownItems[i];
                    if (v.DisplayText == "(Custom)  ")
                    {
                        e.DropDownItems.Remove(v);
                        isTrue = true;
                    }
                }
            };
            // Unloaded detaches these three named handlers; once Loaded has been detached,
            // reloading the grid no longer reruns its setup.
            this.Loaded += new RoutedEventHandler(BasicGridView_Loaded);
            this.Unloaded += new RoutedEventHandler(BasicGridView_Unloaded);
            this.PreviewKeyDown += new KeyEventHandler(BasicGridView_PreviewKeyDown);

            this.Theme = "Office2k7Blue";
        }
        /// <summary>
        /// Lets outside code raise FilterChanged without a real filter change; nothing is raised
        /// when there are no subscribers.
        /// </summary>
        public void CallRecordFilterChanged()
        {
            if (FilterChanged != null)
            {
                FilterChanged(this);
            }
        }
        /// <summary>
        /// The group prefix style is applied while at least one group exists and removed when
        /// grouping is cleared. This happens before base.OnGrouped runs.
        /// </summary>
        protected override void OnGrouped(GroupedEventArgs args)
        {
            if (args.Groups.Length > 0)
            {
                FieldLayoutSettings.HeaderPrefixAreaStyle = FindResource("StyleHeaderPrefixAreaForGroup") as Style;
            }
            else
            {
                FieldLayoutSettings.HeaderPrefixAreaStyle = null;
            }
            base.OnGrouped(args);
        }
        /// <summary>
        /// The prefix style is reset only when it is the same instance returned for the group key,
        /// so a style set by a caller survives a data source swap.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataSourceProperty)
            {
                if (FieldLayoutSettings.HeaderPrefixAreaStyle == FindResource("StyleHeaderPrefixAreaForGroup") as Style)
                {
                    FieldLayoutSettings.HeaderPrefixAreaStyle = null;
                }
                if (DataSourceChanged != null)
                {
                    DataSourceChanged(this, e);
                }
                // The active cell is cleared so no cell from the old source stays active. Focus is
                // pulled back to the grid only if it was already inside it.
                ActiveCell = null;
                if (this.IsKeyboardFocusWithin || this.IsKeyboardFocused)
                {
                    this.Focus();
                }
            }
            base.OnPropertyChanged(e);
        }
        /// <summary>
        /// Defaults to true; PreviewKeyDown checks it to decide whether typing starts edit mode.
        /// </summary>
        bool _modeKeyPress = true;
        public bool StartEditModeOnKeyPress
        {
            get { return _modeKeyPress; }
            set { _modeKeyPress = value; }
        }
        /// <summary>
        /// The handler has two independent parts. The arrow-key part runs only with no modifier
        /// held. The start-edit part runs whatever modifiers are held, as long as
        /// StartEditModeOnKeyPress is true. The check on the runtime type name turns off the
        /// automatic commit and start-edit for a subclass named DataGridView.
        /// </summary>
        private void BasicGridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        {
                            if (this.GetType().Name != "DataGridView")
                            {
                                if (this.ActiveCell != null)
                                {
                                    // AllowEdit is a nullable bool, and "== true" treats null (not
                                    // set) the same as false.
                                    if (this.ActiveCell.Field.Settings.AllowEdit == true)
                                    {
                                        // Commits the edit before the arrow moves the caret.
                                        // Leaving Handled false lets the grid still perform its
                                        // normal navigation for the key.
                                        this.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                                        e.Handled = false;
                                    }
                                }
                            }
                            if (this.ActiveCell != null)
                            {
                                // The record is selected and activated only when the cell is not
                                // in edit mode, so arrows inside an open editor keep editing.
                                if (!this.ActiveCell.IsInEditMode)
                                {
                                    this.ActiveCell.Record.IsSelected = true;
                                    this.ActiveCell.Record.IsActive = true;
                                }
                            }
                        }
                        break;
                    default:
                        break;

                }
            }
            if (this.StartEditModeOnKeyPress)
            {

                if (this.GetType().Name != "DataGridView")
                {
                    if (this.ActiveCell != null)
                    {
                        if (this.ActiveCell.Field.Settings.AllowEdit == true)
                        {
                            // Key.D0 to Key.Z is one run of the Key enum that covers the digit and
                            // letter keys. OemMinus and Oem2 are checked through
                            // Keyboard.IsKeyDown, so they count while held even if e.Key is
                            // another key. For example, pressing A on an editable cell starts edit
                            // mode during the preview phase, so that keystroke reaches the editor.
                            if ((e.Key >= Key.D0 && e.Key <= Key.Z) ||
                                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                                e.Key == Key.Subtract || Keyboard.IsKeyDown(Key.OemMinus) || Keyboard.IsKeyDown(Key.Oem2))
                            {
                                this.ExecuteCommand(DataPresenterCommands.StartEditMode);
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Runs only when the user actually changed summaries and a snapshot exists. For each
        /// snapshot entry on the closed field, it looks for the first definition in the first
        /// layout with the same source field and an equal calculator, then replaces that definition
        /// with the snapshot instance. The inner break stops after one swap per snapshot entry.
        /// </summary>
        private void BasicGridView_SummarySelectionControlClosed(object sender, SummarySelectionControlClosedEventArgs e)
        {
            if (e.SummariesChanged && arrSummary != null && arrSummary.Length > 0)
            {
                var s = arrSummary;
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i].SourceFieldName.Equals(e.Field.Name))
                    {
                        for (int j = 0; j < this.FieldLayouts[0].SummaryDefinitions.Count; j++)
                        {
                            if (this.FieldLayouts[0].SummaryDefinitions[j].SourceFieldName.Equals(s[i].SourceFieldName) &&
                                this.FieldLayouts[0].SummaryDefinitions[j].Calculator.Equals(s[i].Calculator))
                            {
                                this.FieldLayouts[0].SummaryDefinitions.Remove(this.FieldLayouts[0].SummaryDefinitions[j]);
                                this.FieldLayouts[0].SummaryDefinitions.Add(s[i]);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Everything here is skipped in the designer. At run time it runs on every Loaded event,
        /// as long as the handler is still attached.
        /// </summary>
        private void BasicGridView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.FieldLayoutSettings.AllowDelete = false;
                //Task 01/12/2015 - Xử lý độ rộng cột stt luôn luôn hiển thị rõ trong xamGrid
                if (this.FieldLayoutSettings.RecordSelectorStyle != null && RSWidthLoad == -1)
                {
                    // Example: with a RecordSelectorStyle set and RSWidthLoad still at -1, the
                    // width becomes 45 and the next block sets the first layout's extent to 45. A
                    // value of 30 set by the caller is kept as 30.
                    RSWidthLoad = 45;
                }

                if (this.FieldLayouts.Count > 0 && RSWidthLoad != -1)
                {
                    this.FieldLayouts[0].Settings.RecordSelectorExtent = RSWidthLoad;
                }

                // Only the first layout's summaries are copied, and the copy holds the same
                // definition objects, not clones. The close handler is attached only when there is
                // something to restore.
                if (this.FieldLayouts.Count > 0 && this.FieldLayouts[0].SummaryDefinitions.Count > 0)
                {
                    arrSummary = new SummaryDefinition[this.FieldLayouts[0].SummaryDefinitions.Count];
                    this.FieldLayouts[0].SummaryDefinitions.CopyTo(arrSummary, 0);
                    this.SummarySelectionControlClosed +=new EventHandler<SummarySelectionControlClosedEventArgs>(BasicGridView_SummarySelectionControlClosed);
                }

                // The check runs only for a DataView source with fields declared in markup
                // (AutoGenerateFields false). It lists every declared field that has no matching
                // column in the view's table.
                if (this.DataSource != null)
                {
                    if (this.DataSource is System.Data.DataView)
                    {
                        if (this.FieldLayouts.Count > 0 && this.FieldLayouts[0].Fields.Count > 0)
                        {
                            if (this.FieldLayoutSettings.AutoGenerateFields == false)
                            {
                                System.Data.DataTable dt = (this.DataSource as System.Data.DataView).Table;
                                string strFields = "";
                                foreach (Infragistics.Windows.DataPresenter.Field field in this.FieldLayouts[0].Fields)
                                {
                                    if (!dt.Columns.Contains(field.Name))
                                    {
                                        // The names are joined with ';'. For example, missing
                                        // fields A and B give "A;B", shown as "GridName: A;B don't
                                        // exists.".
                                        strFields += ((String.IsNullOrEmpty(strFields)) ? "" : ";") + field.Name;
                                    }
                                }
                                if (!String.IsNullOrEmpty(strFields))
                                {
                                    MessageBox.Show(this.Name + ": " + strFields + " don't exists.");
                                }
                            }
                        }
                    }
                }

                //Task 06/05/2015 - Lọc excel style    
                if (IsFilterExcelStyle)
                {
                    // Each handler is removed before it is added, so repeated Loaded events leave
                    // exactly one subscription of each.
                    this.RecordFilterDropDownOpening -= BasicGridView_RecordFilterDropDownOpening;
                    this.RecordFilterDropDownPopulating -= BasicGridView_RecordFilterDropDownPopulating;
                    this.RecordFilterChanged -= BasicGridView_RecordFilterChanged;
                    this.RecordFilterDropDownOpening += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordFilterDropDownOpeningEventArgs>(BasicGridView_RecordFilterDropDownOpening);
                    this.RecordFilterDropDownPopulating += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordFilterDropDownPopulatingEventArgs>(BasicGridView_RecordFilterDropDownPopulating);
                    this.RecordFilterChanged += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordFilterChangedEventArgs>(BasicGridView_RecordFilterChanged);
                }

                this.EditModeStarted += new EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs>((s, a) =>
                {
                    if (a.Cell.Record.RecordType == RecordType.FilterRecord)
                    {
                        // The exact type is compared, so a subclass of XamComboEditor does not
                        // match. This applies only to cells of the filter record.
                        CellValuePresenter cellValue = CellValuePresenter.FromCell(a.Cell);
                        if (cellValue.Editor.GetType().Equals(typeof(XamComboEditor)))
                        {
                            // Xử lý để editor có nhiều item thì trigger mới chạy
                            XamComboEditor xce = (cellValue.Editor as XamComboEditor) as XamComboEditor;
                            // The open-then-close toggle happens only while Tag is unset. The
                            // other handlers read Tag as the list of CheckBoxInCombo items, and
                            // once it holds that list the toggle is skipped.
                            if (xce.Tag == null)
                            {
                                xce.IsDropDownOpen = true;
                                xce.IsDropDownOpen = false;
                            }
                        }
                    }
                });

                // These grouping settings are reapplied on every load and override any values set
                // in markup.
                FieldSettings.GroupByMode = FieldGroupByMode.Value;
                FieldLayoutSettings.HeaderPlacementInGroupBy = HeaderPlacementInGroupBy.OnTopOnly;
            }
        }

        /// <summary>
        /// Finds the XamComboEditor that contains the focused element and, for string fields only,
        /// gives it the ComboCheckBox style, a 300-pixel dropdown width and the key and close
        /// handlers. Non-string fields keep the default filter editor.
        /// </summary>
        private void BasicGridView_RecordFilterDropDownOpening(object sender,
                                    RecordFilterDropDownOpeningEventArgs e)
        {
            var xce = Utilities.GetAncestorFromType(Keyboard.FocusedElement as DependencyObject, typeof(XamComboEditor), false) as XamComboEditor;
            if (xce != null && e.Field.DataType.Equals(typeof(string)))
            {
                var style = FindResource("ComboCheckBox") as Style;
                xce.Style = style;
                xce.KeyDown += new KeyEventHandler(xce1_KeyDown);
                xce.MaxDropDownWidth = 300;
                xce.DropDownClosed += new EventHandler<RoutedEventArgs>(xce1_DropDownClosed);
            }
        }
        /// <summary>
        /// Works only once Tag holds the checkbox list. The commit is queued at Background
        /// priority, so it runs after the dropdown has finished closing; this applies the selected
        /// value to the filter.
        /// </summary>
        private void xce1_DropDownClosed(object sender, RoutedEventArgs e)
        {
            if ((sender as XamComboEditor).Tag != null)
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    }),
                    DispatcherPriority.Background);
        }

        /// <summary>
        /// Any key pressed in the combo unchecks every item in the Tag list, so typed text starts
        /// from an empty selection.
        /// </summary>
        private void xce1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((sender as XamComboEditor).Tag != null)
            {
                List<CheckBoxInCombo> enumerate = (sender as XamComboEditor).Tag as List<CheckBoxInCombo>;

                foreach (var item in enumerate)
                {
                    item.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// For string fields, it removes the blank and non-blank items in both languages and any
        /// earlier "all" item, then inserts a fresh "all" item at the top. Example: [(Blanks),
        /// (NonBlanks), A, B] becomes [(All), A, B].
        /// </summary>
        private void BasicGridView_RecordFilterDropDownPopulating(object sender,
                                            RecordFilterDropDownPopulatingEventArgs e)
        {

            if (e.Field.DataType.Equals(typeof(string)))
            {

                // The index advances only when an item is kept, because Remove shifts the next
                // item into slot i.
                for (int i = 0; i < e.DropDownItems.Count; )
                {
                    FilterDropDownItem a = e.DropDownItems[i];
                    if (((a as ComboBoxDataItem).DisplayText == "(Blanks)") || ((a as ComboBoxDataItem).DisplayText == "(NonBlanks)")
                     || ((a as ComboBoxDataItem).DisplayText == "(Trống)") || ((a as ComboBoxDataItem).DisplayText == "(Không trống)") ||
                     ((a as ComboBoxDataItem).DisplayText == SpecialFilterOperand_All_DisplayContent))
                    {
                        e.DropDownItems.Remove(a);
                    }
                    else
                    {
                        i++;
                    }
                }
                // Inserted after the removal loop, so there is exactly one "all" item and it is
                // always first.
                e.DropDownItems.Insert(0, new FilterDropDownItem(new ComparisonCondition(), SpecialFilterOperand_All_DisplayContent));

            }

        }
        /// <summary>
        /// Exits early, without raising FilterChanged, unless the first record in view is the
        /// filter record and a cell is active. For a string column, it splits the filter cell's
        /// value on '|' into one condition per piece, keeps the operator of the first existing
        /// condition and joins them with Or. Example: "A|B" with Equals becomes Equals A OR Equals
        /// B.
        /// </summary>
        private void BasicGridView_RecordFilterChanged(object sender,
                                    RecordFilterChangedEventArgs e)
        {
            FilterRecord fr;
            if ((sender as BasicGridView).GetRecordsInView(true)[0] is FilterRecord)
                fr = (sender as BasicGridView).GetRecordsInView(true)[0] as FilterRecord;
            else
                return;
            Cell cl = (sender as BasicGridView).ActiveCell;
            if (cl == null) return;
            if (cl.Field.DataType.Equals(typeof(string)))
            {
                for (int i = 0; i < fr.Cells.Count; i++)
                {
                    if (fr.Cells[i].Value != null)
                        if (!String.IsNullOrEmpty(fr.Cells[i].Value.ToString()))
                            if (fr.Cells[i].Field.Name == cl.Field.Name)
                            {
                                String Value = fr.Cells[i].Value.ToString();
                                // This string is set through the Customizer type, so the label
                                // follows the most recent filter value set on any grid.
                                Infragistics.Windows.Resources.Customizer.SetCustomizedString("ConditionGroup_Description", Value);

                                RecordFilter rf = fr.Cells[i].RecordFilter;
                                // The operator is read before Clear, because Clear discards the
                                // condition it comes from. The first condition must be a
                                // ComparisonCondition for this cast to work.
                                ComparisonOperator co = (rf.Conditions[0] as ComparisonCondition).Operator;
                                rf.Conditions.Clear();

                                foreach (String s1 in Value.Split('|'))
                                {
                                    rf.Conditions.Add(new ComparisonCondition(co, s1));
                                }
                                var x = (CellValuePresenter.FromCell(fr.Cells[i]).Editor as XamComboEditor) as XamComboEditor;
                                // Moves the caret to the end of the combo text so further typing
                                // appends to the value.
                                x.SelectionStart = x.Text.Length;
                                rf.Conditions.LogicalOperator = LogicalOperator.Or;
                            }
                }

            }
            // Raised for every filter change that got past the early exits, including changes to
            // columns that are not strings.
            if (FilterChanged != null)
            {
                FilterChanged(this);
            }

        }
        /// <summary>
        /// Teardown runs only when MissUnload is false and all of these hold: a focused element
        /// exists, its type name is not TabItemEx, it is not inside a XamTabControl, and
        /// ControlFunction.IsTabChanged returns false. If there is no focused element, nothing is
        /// torn down.
        /// </summary>
        private void BasicGridView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (MissUnload == false)
            {
                if (((System.Windows.Input.Keyboard.FocusedElement != null) && !System.Windows.Input.Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx"))
                && (JalroTra.ControlLib.ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) == null)
                && !JalroTra.ControlLib.ControlFunction.IsTabChanged(this))
                {
                    this.arrSummary = null;
                    this.culInfo = null;
                    // Only the named handlers are removed. The anonymous
                    // RecordFilterDropDownPopulating and EditModeStarted handlers and the
                    // FieldLayouts subscription stay attached, since there is nothing to name them
                    // by.
                    this.SummarySelectionControlClosed -= BasicGridView_SummarySelectionControlClosed;
                    this.Unloaded -= BasicGridView_Unloaded;
                    this.PreviewKeyDown -= this.BasicGridView_PreviewKeyDown;
                    this.Loaded -= this.BasicGridView_Loaded;
                    if (IsFilterExcelStyle)
                    {
                        RecordFilterDropDownOpening -=
                                        BasicGridView_RecordFilterDropDownOpening;
                        RecordFilterDropDownPopulating -=
                                                    BasicGridView_RecordFilterDropDownPopulating;
                        RecordFilterChanged -=
                                                BasicGridView_RecordFilterChanged;
                    }
                    // Clearing Resources also drops the three dictionaries added in the
                    // constructor, so later FindResource calls on this grid no longer find those
                    // style keys. The forced collection runs around a wait for pending finalizers.
                    this.Resources.Clear();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Layout changes reach memvar only while AoutResetFilter is true; otherwise they are
        /// ignored here.
        /// </summary>
        private void FieldLayouts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (AoutResetFilter)
            {
                memvar.OnCollectionChanged(sender as FieldLayoutCollection, e);
            }
        }

        /// <summary>
        /// Keeps the non-empty record filters of the current layout and reapplies them, matched by
        /// field name, to the first layout after a new one is added.
        /// </summary>
        class FilterMemvar
        {
            /// <summary>
            /// References to the old layout's RecordFilter objects, taken at the last non-Add
            /// change. An Add does not clear this list.
            /// </summary>
            private List<RecordFilter> RecordFilters = new List<RecordFilter>();
            /// <summary>
            /// The layout whose filters are saved on the next non-Add collection change. Only an
            /// Add updates it.
            /// </summary>
            private FieldLayout currentLayout;

            /// <summary>
            /// Any non-Add action (Remove, Reset and so on) snapshots currentLayout's filters, and
            /// an Add reapplies them. Example: a filter Name Equals "X" on layout L1 is saved when
            /// L1 is removed; when L2 is added, L2 gets a Name filter with Equals "X".
            /// </summary>
            public void OnCollectionChanged(FieldLayoutCollection fieldlayouts, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (fieldlayouts == null) return;

                XamDataGrid xamDataGrid = fieldlayouts.DataPresenter as XamDataGrid;

                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    // With nothing saved, an Add only records the new first layout as current.
                    if (!RecordFilters.Any())
                    {
                        currentLayout = xamDataGrid.FieldLayouts[0];
                        return;
                    }

                    foreach (RecordFilter rf in RecordFilters)
                    {
                        // Filters with no Field are skipped because the name match below needs
                        // one.
                        if (rf.Field == null) continue;
                        RecordFilter tempRf = new RecordFilter(rf.Field);

                        // An existing filter on the same field name in the new layout is reused;
                        // otherwise a new filter built from the saved Field is added to the
                        // layout.
                        if (xamDataGrid.FieldLayouts[0].RecordFilters.Any(x => x.Field.Name == rf.Field.Name))
                        {
                            tempRf = xamDataGrid.FieldLayouts[0].RecordFilters[rf.Field.Name];
                        }
                        else
                        {
                            xamDataGrid.FieldLayouts[0].RecordFilters.Add(tempRf);
                        }

                        // The target's conditions are cleared first so reapplying does not
                        // duplicate them. The saved logical operator is copied over before the
                        // conditions.
                        tempRf.Conditions.Clear();
                        tempRf.Conditions.LogicalOperator = rf.Conditions.LogicalOperator;

                        foreach (ICondition condition in rf.Conditions)
                        {
                            if (condition is ComparisonCondition)
                            {
                                // A ComparisonCondition is rebuilt from its Operator and Value.
                                // Any other condition type is added as the same instance, so the
                                // old filter and the new filter share it.
                                tempRf.Conditions.Add(
                                    new ComparisonCondition(
                                        (condition as ComparisonCondition).Operator,
                                        (condition as ComparisonCondition).Value));
                            }
                            else
                            {
                                tempRf.Conditions.Add(condition);
                            }
                        }
                    }
                    // The first layout always becomes current after an Add, whether or not any
                    // filters were reapplied.
                    currentLayout = xamDataGrid.FieldLayouts[0];
                    return;
                }
                // A non-Add change that comes before any Add has no layout to snapshot, so it does
                // nothing.
                if (currentLayout == null) return;
                // Only filters with at least one condition are kept, and the new snapshot replaces
                // the old one.
                RecordFilter[] filters = currentLayout.RecordFilters.Where(x => x.Conditions.Any()).ToArray();
                RecordFilters.Clear();
                RecordFilters.AddRange(filters);
            }
        }
    }
}
