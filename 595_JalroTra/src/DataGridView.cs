/*
 * Turns a data-presenter grid into a keyboard-driven entry grid. When IsVoucher is true, the
 * Loaded handler attaches key, focus, edit-mode, selection, activation and deletion handlers, and
 * Unloaded detaches them unless focus only moved to a tab header or into a tab control. Enter and
 * Tab move to the next visible editable cell, through XamDataGrid_EditModeEnded and
 * NextCellAllowEdit or through the key-up handler, and at the end of the last row they ask
 * AddNewRecord for a new row; Up and Down move within the same column. A NotEmptyField cell left
 * empty either asks the user whether to keep entering or removes its row from the DataView source,
 * and RecordDelete is then raised later through the dispatcher. Flags such as IsAsk, NextField,
 * AllowNext, IsKeyDown, IsAlt and IsCalledEditMode carry state between the key-down, edit-end,
 * deactivation and key-up handlers, so the order in which those events fire matters.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Documents.Excel;
using System.IO;
using System.Windows.Data;
using Microsoft.Win32;
using JalroTra.ControlLib;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Windows.Media.Animation;
using SmErrorLib;
using System.ComponentModel;
using System.Data.Common;
namespace JalroTra
{
    public partial class DataGridView : BasicGridView
    {
        #region Declare Var

        #region Properties String
        /// <summary>
        /// Syntax Ngôn ngữ
        /// V : Tiếng Việt
        /// E : Tiếng Anh
        /// </summary>
        public string Lan
        {
            get { return (string)GetValue(LanProperty); }
            set { SetValue(LanProperty, value); }
        }
        public static readonly DependencyProperty LanProperty = DependencyProperty.Register("Lan", typeof(string), typeof(DataGridView), new UIPropertyMetadata("V"));

        /// <summary>
        /// Backing field for OldValueOfCell. DataGridView_CellActivating fills it with the text of
        /// the cell that just became active, and IsCurrentActiveCellValueChanged compares the
        /// active cell's current text against it.
        /// </summary>
        private string oldValueOfCell;
        public string OldValueOfCell { get { return oldValueOfCell; } set { oldValueOfCell = value; } }
        #endregion
        #region Properties Bool
        /// <summary>
        /// Read by DataGridView_Loaded to decide whether the editing and navigation handlers are
        /// attached at all. When it is false, DataGridView_Unloaded returns before detaching
        /// anything, including the per-field PropertyChanged handlers that Loaded attaches for
        /// every grid.
        /// </summary>
        public bool IsVoucher
        {
            get { return (bool)GetValue(IsVoucherProperty); }
            set { SetValue(IsVoucherProperty, value); }
        }
        public static readonly DependencyProperty IsVoucherProperty = DependencyProperty.Register("IsVoucher", typeof(bool), typeof(DataGridView), new UIPropertyMetadata(false));
        #endregion
        #region Properties Int
        /// <summary>
        /// Index of the current record, -1 by default. The setter stores the new value and makes
        /// that record active when it lies between 0 and Records.Count - 1. The ActiveRecord check
        /// runs after the store, so it compares against the new value and skips activation when
        /// that record is already active. Because this is a CLR setter, the logic runs only for
        /// assignments through the property and not for bindings or direct SetValue calls.
        /// </summary>
        public int RecordNo
        {
            get { return (int)GetValue(RecordNoProperty); }
            set
            {
                if (value == RecordNo) return;
                SetValue(RecordNoProperty, value);

                // Example: with 3 records, RecordNo = 2 activates Records[2], while RecordNo = 5
                // is stored but the active record stays where it is.
                if (value >= 0 && value < Records.Count)
                {
                    if (ActiveRecord != null && ActiveRecord.Index == RecordNo) return;
                    this.ActiveRecord = Records[value];
                }
            }
        }
        public static readonly DependencyProperty RecordNoProperty = DependencyProperty.Register("RecordNo", typeof(int), typeof(DataGridView), new PropertyMetadata(-1));

        /// <summary>
        /// Index of the current field, -1 by default. Unlike RecordNo, negative values are ignored
        /// entirely. After the store, and only when there are records, the cell with that index in
        /// the active record becomes the active cell.
        /// </summary>
        public int ColumnNo
        {
            get { return (int)GetValue(ColumnNoProperty); }
            set
            {
                if (value < 0 || value == ColumnNo) return;
                SetValue(ColumnNoProperty, value);
                if (Records.Count > 0)
                {
                    // Compares against the value just stored, so the setter does not reactivate a
                    // cell that already belongs to that field index. This is what lets
                    // XamDataGrid_SelectedItemsChanged assign ColumnNo without moving the grid.
                    if (ActiveCell != null && ActiveCell.Field.Index == ColumnNo) return;
                    if (ActiveRecord != null)
                        this.ActiveCell = (ActiveRecord as DataRecord).Cells[value];
                }
            }
        }
        public static readonly DependencyProperty ColumnNoProperty = DependencyProperty.Register("ColumnNo", typeof(int), typeof(DataGridView), new PropertyMetadata(-1));
        #endregion
        #region Properties Form
        /// <summary>
        /// Resolves the hosting window with Window.GetWindow on every read and casts it to Form.
        /// The result is null when the grid is not in a window. The setter ignores its value, so
        /// FormParentProperty has no effect on what this getter returns.
        /// </summary>
        public Form FormParent
        {
            get
            {
                return (Form)Window.GetWindow(this);
            }
            set { }
        }
        public static readonly DependencyProperty FormParentProperty =
            DependencyProperty.Register("FormParent", typeof(Form), typeof(DataGridView), new UIPropertyMetadata(null));

        #endregion
        #region Event
        /// <summary>
        /// Raised to ask the host for a new row: when Enter or Tab runs past the last visible field
        /// of the last record, and when focus enters an empty grid. A true return means a record
        /// now exists at the next index, and the callers then activate its first cell. Some callers
        /// pass a null sender or null args, so handlers must accept both.
        /// </summary>
        public event AddNewRecordHandle AddNewRecord;

        /// <summary>
        /// Raised by XamDataGrid_SelectedItemsChanged after RecordNo has been updated to the active
        /// cell's record index, and only when that index changed.
        /// </summary>
        public event RecordChangedHandle RecordChanged;

        /// <summary>
        /// Raised by XamDataGrid_SelectedItemsChanged after ColumnNo has been updated to the active
        /// cell's field index, and only when that index changed.
        /// </summary>
        public event ColumnChangedHandle ColumnChanged;
        /// <summary>
        /// Raised after a row has been deleted from the DataView source. Each caller queues it with
        /// Dispatcher.BeginInvoke and passes null event args, so handlers run after the current
        /// input or focus event has completed.
        /// </summary>
        public event RecordsDeleteHandle RecordDelete;
        /// <summary>
        /// Raised when a cell edit ends. For cells hosting an auto-complete editor it fires only
        /// when the value changed and passes CheckLostFocus. DataGridView_CellDeactivating can
        /// raise it with synthesized args when the edit-end path has not done so since the cell was
        /// activated.
        /// </summary>
        public event PreEditModeEnded PreviewEditModeEnded;

        /// <summary>
        /// The boolean result tells the caller whether a record now follows the current one, so it
        /// is safe to activate the cell at index + 1.
        /// </summary>
        public delegate bool AddNewRecordHandle(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e);
        /// <summary>
        /// ColumnChangedHandle and RecordChangedHandle both receive the selection args of the
        /// SelectedItemsChanged event that triggered them.
        /// </summary>
        public delegate void ColumnChangedHandle(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e);
        public delegate void PreEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e);
        public delegate void RecordChangedHandle(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e);
        public delegate void RecordsDeleteHandle(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e);

        #endregion
        #endregion
        #region Contructor

        /// <summary>
        /// Only Loaded and Unloaded are attached here. The other handlers depend on IsVoucher, a
        /// dependency property that may be assigned after construction, so they are attached in
        /// DataGridView_Loaded.
        /// </summary>
        public DataGridView()
        {
            try
            {
                Loaded += new RoutedEventHandler(DataGridView_Loaded);
                Unloaded += new RoutedEventHandler(DataGridView_Unloaded);
             
                // With deferred scrolling, records move into view when the scroll thumb is
                // released, and scroll tips are shown while dragging.
                ScrollingMode = ScrollingMode.DeferredWithScrollTips;
                // Lets DataGridView_Loaded perform its one-time IsVoucher setup on the first load
                // only.
                isLoaded = false;
            }
            catch (Exception Exc)
            { ErrorLog.CatchMessage(Exc); }

        }

        #endregion

        #region Function
        /// <summary>
        /// Last cell that passed DataGridView_CellActivating on a record with a real index.
        /// DataGridView_PreviewLostKeyboardFocus does nothing until this is set, and it reads its
        /// IsDataChanged flag.
        /// </summary>
        private Cell OldActiveCell;
        /// <summary>
        /// Name of the active field at the moment Enter or Tab is pressed. The key-up handler
        /// prompts about an empty required cell only when the active field is still this one,
        /// meaning the key press has not already moved to another field.
        /// </summary>
        string CurrentFieldFocus="";
        /// <summary>
        /// Cleared by XamDataGrid_EditModeEnded after it has already moved on for Enter or Tab, so
        /// the matching key-up skips its own navigation. DataGridView_PreviewKeyUp sets it back to
        /// true when it finishes.
        /// </summary>
        public bool AllowNext = true;
        /// <summary>
        /// Starts as true and is cleared whenever an edit starts. NextCellAllowEdit sets it back to
        /// true before it shows its prompt. While it is true, DataGridView_CellDeactivating deletes
        /// an empty required row without asking.
        /// </summary>
        bool IsAsk = true;
        /// <summary>
        /// Guards the IsVoucher setup in DataGridView_Loaded. The per-field loop after that block
        /// is not guarded and runs on every Loaded.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// DataGridView_Unloaded : Sự kiện DataGridView_Unloaded: Hủy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		 private void DataGridView_Unloaded(object sender, RoutedEventArgs e)
        {

            // Returns without detaching when nothing has keyboard focus or the focused element's
            // type is named TabItemEx. isLoaded stays true after the first load, so a later reload
            // would not reattach the voucher handlers; detaching on a tab switch would leave the
            // grid without them.
            if (Keyboard.FocusedElement == null || Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx")) return;

            // Non-voucher grids return here. Focus inside a XamTabControl, or a change reported by
            // ControlFunction.IsTabChanged, is also treated as a tab switch and keeps the handlers
            // attached.
            if (!IsVoucher || ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(XamTabControl)) != null) return;
            if (ControlFunction.IsTabChanged(this)) return;
            // Each removal mirrors an addition in DataGridView_Loaded with the same method.
            // DataGridView_PreviewKeyUp is attached to KeyUp there as well, so it is removed from
            // KeyUp here.
            this.PreviewKeyDown -= new KeyEventHandler(DataGridView_PreviewKeyDown);
            KeyUp -= new KeyEventHandler(DataGridView_PreviewKeyUp);
            EditModeStarted -= new EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs>(DataGridView_EditModeStarted);
            EditModeEnded -= new EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs>(XamDataGrid_EditModeEnded);

            PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(DataGridView_PreviewGotKeyboardFocus);
            SelectedItemsChanged -= new EventHandler<Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs>(XamDataGrid_SelectedItemsChanged);
            PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(DataGridView_PreviewLostKeyboardFocus);
            RecordsDeleting -= new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordsDeletingEventArgs>(DataGridView_RecordsDeleting);
            CellActivating -= new EventHandler<Infragistics.Windows.DataPresenter.Events.CellActivatingEventArgs>(DataGridView_CellActivating);
            CellDeactivating -= new EventHandler<Infragistics.Windows.DataPresenter.Events.CellDeactivatingEventArgs>(DataGridView_CellDeactivating);
            MouseLeftButtonDown -= new MouseButtonEventHandler(DataGridView_MouseLeftButtonDown);
            // Walks the same first field layout as DataGridView_Loaded, so every field that got
            // field_PropertyChanged loses it again.
            foreach (Field f in this.FieldLayouts[0].Fields)
                f.PropertyChanged -= new PropertyChangedEventHandler(field_PropertyChanged);
            // Removing Loaded and Unloaded as well makes this teardown final for the instance: a
            // later re-entry into the visual tree does not run the setup again.
            Loaded -= new RoutedEventHandler(DataGridView_Loaded);
            Unloaded -= new RoutedEventHandler(DataGridView_Unloaded);

            // IsClosing is set before Close so that oFind_Closing lets the window really close
            // instead of collapsing it. The Closing handler is then removed and the reference
            // dropped, so a later Ctrl+F would build a new window.
            if (oFind != null)
            {
                oFind.IsClosing = true;
                oFind.Close();
                oFind.Closing -= new System.ComponentModel.CancelEventHandler(oFind_Closing);
                oFind = null;
            }
        }


         /// <summary>
         /// DataGridView_Loaded : Sự Kiện Load
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
		 private void DataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Design-time hosts get none of the runtime wiring, sizing or Tag default.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // The voucher handlers and grid settings are applied at most once per instance,
            // because isLoaded is set right after this block.
            if (IsVoucher && !isLoaded)
            {

                // DataGridView_PreviewKeyDown and DataGridView_PreviewKeyUp work as a pair. The
                // key-down side sets IsKeyDown and records CurrentFieldFocus and NextField, and
                // the key-up side acts only when IsKeyDown is set. The key-up method is attached
                // to the bubbling KeyUp event, so it does not run when an earlier handler,
                // including OnKeyUp, marks the key-up handled.
                this.PreviewKeyDown += new KeyEventHandler(DataGridView_PreviewKeyDown);
                KeyUp += new KeyEventHandler(DataGridView_PreviewKeyUp);
                EditModeEnded += new EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs>(XamDataGrid_EditModeEnded);
                EditModeStarted += new EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs>(DataGridView_EditModeStarted);
                PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(DataGridView_PreviewGotKeyboardFocus);
                this.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.None;
                SelectedItemsChanged += new EventHandler<Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs>(XamDataGrid_SelectedItemsChanged);
                PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(DataGridView_PreviewLostKeyboardFocus);
                RecordsDeleting += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordsDeletingEventArgs>(DataGridView_RecordsDeleting);
                CellActivating += new EventHandler<Infragistics.Windows.DataPresenter.Events.CellActivatingEventArgs>(DataGridView_CellActivating);
                CellDeactivating += new EventHandler<Infragistics.Windows.DataPresenter.Events.CellDeactivatingEventArgs>(DataGridView_CellDeactivating);
                MouseLeftButtonDown += new MouseButtonEventHandler(DataGridView_MouseLeftButtonDown);

                // Gives each cell field a fixed height of 23, creates cell containers lazily,
                // makes label clicks do nothing and turns off field moving. The navigation code
                // below addresses cells by Field.Index within FieldLayouts[0].
                this.FieldSettings.Height = new FieldLength(23);
                this.CellContainerGenerationMode = Infragistics.Windows.DataPresenter.CellContainerGenerationMode.LazyLoad;
                this.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.Nothing;
                this.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.None;
                this.FieldLayoutSettings.AllowFieldMoving = Infragistics.Windows.DataPresenter.AllowFieldMoving.No;
            }
            // Set for every grid, voucher or not, so a later Loaded never repeats the voucher
            // setup.
            isLoaded = true;
            // Runs on every Loaded. Visible fields with an explicit width get a CellMaxWidth of
            // 480, all others get 0. GetLastIndexVisibleField ignores fields whose resolved
            // maximum width is 0, so this loop decides which column counts as the row end for
            // Enter and Tab.
            foreach (Field f in this.FieldLayouts[0].Fields)
            {
                if (f.Visibility == Visibility.Visible && f.Width.HasValue)
                    f.Settings.CellMaxWidth = 480;
                else
                    f.Settings.CellMaxWidth = 0;
                // field_PropertyChanged keeps CellMaxWidth in step with later visibility changes
                // of the field.
                f.PropertyChanged += new PropertyChangedEventHandler(field_PropertyChanged);
            }

            // Tag doubles as an on/off switch for entry behaviour: most validation, prompting and
            // auto-edit paths act only when Tag is the boolean true. An unset and unbound Tag
            // defaults to true here, while an explicit value or a binding is left in place.
            if (Tag == null && BindingOperations.GetBinding(this, DataGridView.TagProperty) == null)
                Tag = true;
        }
        /// <summary>
        /// Clearing IsAsk means that once the user has started an edit, leaving an empty required
        /// cell through deactivation shows the Yes/No prompt instead of deleting the row at once.
        /// </summary>
        private void DataGridView_EditModeStarted(object sender, Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs e)
        {
            IsAsk = false;
        }

        /// <summary>
        /// Find window created on the first Ctrl+F and reused afterwards. Its Closing handler hides
        /// it rather than closing it until DataGridView_Unloaded sets IsClosing.
        /// </summary>
        public FrmFind oFind;

        /// <summary>
        /// Cancels a close that was not started through IsClosing and collapses the window instead,
        /// so the same instance and its search text survive for the next Ctrl+F.
        /// </summary>
        private void oFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!oFind.IsClosing)
            {
                e.Cancel = true;
                oFind.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// F4 is blocked when the focused input fails CheckLostFocus. That input is either a
        /// TextBoxAutoComplete, checked through its ParentControl, or a cell whose
        /// ControlHostEditor hosts an AutoCompleteTextBox. Otherwise F4 first commits the cell edit
        /// with EndEditModeAndAcceptChanges and then goes to the base handler. The same gate is
        /// repeated in the three key overrides that follow.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {

                // The type comparisons are exact, so subclasses of TextBoxAutoComplete,
                // CellValuePresenter or ControlHostEditor take the normal path without the
                // CheckLostFocus gate.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox Txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!Txt.CheckLostFocus())
                        e.Handled = true;
                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter p = Keyboard.FocusedElement as CellValuePresenter;
                    if (p.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox Txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (!Txt.CheckLostFocus())
                            e.Handled = true;
                    }
                }

            }


            // A blocked key also skips base.OnPreviewKeyDown, so the grid's own F4 handling never
            // sees it.
            if (!e.Handled)
            {
                if (e.Key == Key.F4)
                    ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Same F4 gate as OnPreviewKeyDown, applied to the tunnelling key-up. No command runs
        /// here; only base.OnPreviewKeyUp is skipped when the value is not acceptable.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox Txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!Txt.CheckLostFocus())
                        e.Handled = true;
                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter p = Keyboard.FocusedElement as CellValuePresenter;
                    if (p.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox Txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (!Txt.CheckLostFocus())
                            e.Handled = true;
                    }
                }

            }

            if (!e.Handled)
                base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// Repeats the F4 gate for the bubbling key-down, so the base grid's handling is skipped
        /// while the auto-complete value fails CheckLostFocus.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {

            if (e.Key == Key.F4)
            {

                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox Txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!Txt.CheckLostFocus())
                        e.Handled = true;
                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter p = Keyboard.FocusedElement as CellValuePresenter;
                    if (p.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox Txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (!Txt.CheckLostFocus())
                            e.Handled = true;
                    }
                }

            }

            if (!e.Handled)
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Repeats the F4 gate for the bubbling key-up. Marking it handled here also keeps
        /// DataGridView_PreviewKeyUp, which is attached to KeyUp with +=, from receiving that
        /// key-up.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox Txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!Txt.CheckLostFocus())
                        e.Handled = true;
                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter p = Keyboard.FocusedElement as CellValuePresenter;
                    if (p.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox Txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (!Txt.CheckLostFocus())
                            e.Handled = true;
                    }
                }

            }

            if (!e.Handled)
                base.OnKeyUp(e);


        }

        /// <summary>
        /// Reacts only to Visibility changes. Showing a field sets CellMaxWidth to 480 without
        /// checking Width, unlike DataGridView_Loaded. Hiding a field sets 0, which takes it out of
        /// GetLastIndexVisibleField's reach.
        /// </summary>
        private void field_PropertyChanged(object s, PropertyChangedEventArgs a)
        {
            if (a.PropertyName.Equals("Visibility"))
            {
                if ((s as Field).Visibility == System.Windows.Visibility.Visible)
                    (s as Field).Settings.CellMaxWidth = 480;
                else
                    (s as Field).Settings.CellMaxWidth = 0;
            }
        }

        /// <summary>
        /// Before the base raises EditModeStarted, a text editor whose type is named ExTextEditor
        /// or XamTextEditor and has no ValueConstraint gets one. Its MaxLength comes from
        /// StartupBase.SysObj.GetDatabaseFieldLength for the lower-cased field name. An editor that
        /// already has a constraint keeps it, so a reused editor is not reconfigured.
        /// </summary>
        protected override void OnEditModeStarted(Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {

                if (args.Editor.GetType().Name.Equals("ExTextEditor") || args.Editor.GetType().Name.Equals("XamTextEditor"))
                {
                    if (args.Editor.ValueConstraint == null)
                    {
                        ValueConstraint t = new ValueConstraint();
                        t.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength(args.Cell.Field.Name.ToLower());
                        args.Editor.ValueConstraint = t;
                    }
                }
            }

            // Runs in design mode too, so EditModeStarted is raised, and with it
            // DataGridView_EditModeStarted clears IsAsk, for every edit.
            base.OnEditModeStarted(args);

        }
        /// <summary>
        /// Reset on each cell activation and set once PreviewEditModeEnded has been raised.
        /// DataGridView_CellDeactivating checks it so that it does not raise the event again when
        /// XamDataGrid_EditModeEnded already did for the same visit.
        /// </summary>
        bool IsCalledEditMode = false;
        /// <summary>
        /// Snapshots the cell as it becomes active: its text into OldValueOfCell, the cell into
        /// OldActiveCell, and the IsDataChanged and OldValue of a hosted AutoCompleteTextBox or
        /// ComboBox2Dvt. XamDataGrid_EditModeEnded later compares against those values to decide
        /// whether anything changed. Failures are logged through ErrorLog and do not cancel
        /// activation.
        /// </summary>
        private void DataGridView_CellActivating(object sender, Infragistics.Windows.DataPresenter.Events.CellActivatingEventArgs e)
        {
            try
            {
                // A null cell, or a cell on a record whose index is -1, cannot be activated: the
                // else branch cancels the activation.
                if (e.Cell != null && e.Cell.Record.Index != -1)
                {
                    CellValuePresenter p = CellValuePresenter.FromCell(e.Cell);
                    if (p != null)
                    {
                        if (p.Value != null)
                            OldValueOfCell = p.Value.ToString();
                    }
                    // Stored whether or not the cell has a presenter, so
                    // DataGridView_PreviewLostKeyboardFocus can check IsDataChanged on it later.
                    OldActiveCell = e.Cell;
                    

                    // A new visit starts with PreviewEditModeEnded not yet raised.
                    IsCalledEditMode = false;
                    if (p != null && p.Editor.GetType().Name.Equals("ControlHostEditor"))
                    {
                        AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (txt != null)
                        {
                            txt.IsDataChanged = false;
                            txt.OldValue = txt.Text;
                            // When a lookup row exists and its FieldValue column differs from the
                            // text, both compared trimmed, SearchInit is called. Example:
                            // RowResult value "A01 " and text "A02" calls SearchInit, while text
                            // "A01" does not.
                            if (txt.RowResult != null)
                            {
                                if (txt.Text.Trim() != txt.RowResult[txt.FieldValue].ToString().Trim())
                                    txt.SearchInit();
                            }
                        }
                    }
                    // ComboBox2Dvt editors get the same change tracking, with OldValue taken from
                    // DisplayText.
                    if (p != null && p.Editor.GetType().Name.Equals("ComboBox2Dvt"))
                    {
                        ComboBox2Dvt cb = (p.Editor as ComboBox2Dvt);
                        cb.IsDataChanged = false;
                        cb.OldValue = cb.DisplayText;
                    }
                    if (p != null && p.Field.GetType().Equals(typeof(NotEmptyField)))
                        this.ScrollInfo.SetHorizontalOffset(0);
                }
                else
                {
                    // Cancelling keeps the previous cell active when the target is null or its
                    // record index is -1.
                    e.Cancel = true;
                }

            }
            catch (Exception Exc)
            { ErrorLog.CatchMessage(Exc); }
        }

        /// <summary>
        /// A left click while a cell is active ends edit mode and commits the record, so a pending
        /// value is saved before the click moves activation elsewhere.
        /// </summary>
        private void DataGridView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ActiveCell != null)
                ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
        }

        /// <summary>
        /// Validates the cell being left, when Tag is set. An empty, editable required cell, with
        /// the form visible and Tag true, either removes the active row or cancels the deactivation
        /// and restarts editing. Other cells with an auto-complete editor whose input changed, is
        /// empty where that is not allowed, or has no lookup row, get their lookup retried;
        /// deactivation is cancelled while CheckLostFocus fails, and on success
        /// PreviewEditModeEnded is raised once per visit. Exceptions are logged through ErrorLog.
        /// </summary>
        private void DataGridView_CellDeactivating(object sender, Infragistics.Windows.DataPresenter.Events.CellDeactivatingEventArgs e)
        {
            try
            {
                // ActiveRecord is needed because the deletion below addresses the DataView by
                // ActiveRecord.Index.
                if (e.Cell != null && ActiveRecord != null && e.Cell.Record.Index != -1)
                {
                    CellValuePresenter p = CellValuePresenter.FromCell(e.Cell);
                    // Every check needs a presenter and a non-null Tag; the required-cell branch
                    // also needs Tag to be the boolean true.
                    if (p != null && Tag != null)
                    {
                        if (FormParent.IsVisible == true
                            && e.Cell.Field.GetType().Equals(typeof(NotEmptyField))
                            && string.IsNullOrEmpty(e.Cell.Value.ToString().Trim())
                            && Tag is bool && (bool)Tag == true)
                        {
                            CellValuePresenter p2 = CellValuePresenter.FromCell(e.Cell);
                            if (p2 != null)
                            {
                                bool IsReadonly = false;
                                // Read-only state comes from the hosted AutoCompleteTextBox when
                                // there is one and from the cell editor otherwise. Empty required
                                // cells that are read-only are let go without a prompt.
                                if (p2.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {

                                    AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                    if (txt != null)
                                        IsReadonly = txt.IsReadOnly;
                                }
                                else
                                    IsReadonly = p2.Editor.IsReadOnly;
                                if (!IsReadonly)
                                {
                                    // While IsAsk is still true the prompt is skipped and the row
                                    // is deleted at once. After an edit has started, the Yes/No
                                    // prompt is shown; its default is No, and No deletes the row.
                                    if (IsAsk || ExMessageBox.Show(-30, StartupBase.SysObj, "Có nhập tiếp không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    {
                                        DataRecord dr = e.Cell.Record as DataRecord;
                                        // The DataView row is taken by ActiveRecord.Index, so the
                                        // grid's record order must match the view's order for the
                                        // right row to be removed.
                                        if (dr.Index >= 0)
                                        {
                                            (DataSource as System.Data.DataView)[ActiveRecord.Index].Row.Delete();
                                            // RecordDelete is queued at SystemIdle priority, so
                                            // handlers see the grid after the deletion and the
                                            // deactivation have been processed. The handler then
                                            // returns without touching the cell again.
                                            if (RecordDelete != null)
                                                Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => RecordDelete(sender, null)));
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Answering Yes keeps the user in the empty cell:
                                        // deactivation is cancelled, the editor re-enters edit
                                        // mode, and a hosted auto-complete gets IsShowGrid set.
                                        e.Cancel = true;
                                        p.Editor.StartEditMode();
                                        if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                                        {
                                            AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                            if (txt != null)
                                                txt.IsShowGrid = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                        {
                            AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                            // The auto-complete is checked when its data changed since activation,
                            // when it is empty while AllowEmty is false, or when it has no lookup
                            // row.
                            if (txt != null && Tag != null && (txt.IsDataChanged || ((!txt.AllowEmty && string.IsNullOrEmpty(txt.Text.Trim())) || txt.RowResult == null)))
                            {
                                // The lookup is repeated only when Enter and Tab are not held,
                                // because those keys are handled by DataGridView_PreviewKeyDown,
                                // XamDataGrid_EditModeEnded and the key-up handler.
                                if (Tag is bool && (bool)Tag == true && !Keyboard.IsKeyDown(Key.Enter) && !Keyboard.IsKeyDown(Key.Tab))
                                {
                                    txt.SearchInit();
                                    if (txt.RowResult != null)
                                    {

                                        // When the input still fails CheckLostFocus but the lookup
                                        // produced a non-null value and the box is editable, the
                                        // text is replaced by that value. It is trimmed when empty
                                        // or wrong values are allowed and kept as is otherwise.
                                        // Example: a value of "K01  " becomes "K01" with AllowEmty
                                        // and stays "K01  " without it.
                                        if (!txt.CheckLostFocus()
                                            && !txt.IsReadOnly
                                            && !txt.RowResult[txt.FieldValue].Equals(DBNull.Value))
                                        {
                                            if (txt.AllowEmty || txt.AllowWrong)
                                                txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                            else
                                                txt.Text = txt.RowResult[txt.FieldValue].ToString();
                                        }
                                    }
                                }
                                // If the input still fails after that, cancelling the deactivation
                                // keeps the cell active until the value is acceptable.
                                if (!txt.CheckLostFocus())
                                    e.Cancel = true;
                                else
                                {
                                    txt.IsShowGrid = false;
                                    // PreviewEditModeEnded is raised with synthesized,
                                    // accepted-change args only if XamDataGrid_EditModeEnded has
                                    // not already raised it since activation, and IsCalledEditMode
                                    // then blocks a repeat.
                                    if (!IsCalledEditMode)
                                    {
                                        if (PreviewEditModeEnded != null)
                                            PreviewEditModeEnded(sender, new Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs(e.Cell, p.Editor, true));
                                        IsCalledEditMode = true;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            { ErrorLog.CatchMessage(Exc); }

        }
       

        /// <summary>
        /// Handles focus arriving from outside the grid, as judged by ControlFunction.IsRelated on
        /// the old focus. An empty grid with Tag true asks AddNewRecord for a first row. When the
        /// left mouse button is not pressed and no record is active, the first cell of the first
        /// record becomes active.
        /// </summary>
        private void DataGridView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            bool IsRelated = ControlFunction.IsRelated(this, e.OldFocus as DependencyObject);
            if (!IsRelated)
            {
                if (this.Records.Count == 0 && Tag != null && Tag is bool && (bool)Tag == true)
                {
                    // AddNewRecord gets a null sender and null args here, and its result is
                    // ignored; the later checks use the updated Records.Count.
                    if (AddNewRecord != null)
                        AddNewRecord(null, null);
                }

                // Only keyboard-driven focus places the cell. A mouse click is left to pick its
                // own cell.
                if (Mouse.LeftButton == MouseButtonState.Released)
                {
                    if (ActiveRecord == null && Records.Count > 0)
                    {
                        Cell CurCell = ActiveCell;
                        if (CurCell == null || CurCell.Record.Index == -1)
                        {
                            DataRecord dr2 = Records[0] as DataRecord;
                            // A first record without cells cannot take an active cell, so the
                            // handler stops.
                            if (dr2.Cells.Count == 0) return;
                            this.ActiveCell = dr2.Cells[0];
                        }
                    }
                }
            }

           
        }
        /// <summary>
        /// Set by DataGridView_PreviewKeyDown when Tab ends an edit, so XamDataGrid_EditModeEnded
        /// moves on even if Tab is no longer reported as held. It is cleared there once used.
        /// </summary>
        bool NextField = false;
        private void DataGridView_RecordsDeleting(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletingEventArgs e)
        {
            // Deletions from the grid skip the built-in confirmation prompt; the prompts in this
            // class handle empty required rows instead.
            e.DisplayPromptMessage = false;
        }

        /// <summary>
        /// Runs as focus leaves the grid or moves between its elements. It first replaces a changed
        /// auto-complete value from its lookup row, unless focus is moving into that control's own
        /// parts, and stops if the new focus is related to the grid. It then commits the edit and
        /// applies the empty-required-cell prompt. Finally it can cancel the focus change when the
        /// active cell's auto-complete input fails CheckLostFocus.
        /// </summary>
        private void DataGridView_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Any focus loss clears the Alt latch, so a later Enter or Tab key-up is not held back
            // by it.
            IsAlt = false;
            // Nothing is checked before any cell has been activated, or when focus is going
            // nowhere.
            if (e.NewFocus == null || OldActiveCell == null) return;
            

            AutoCompleteTextBox txt = null;


            bool IsRelated = ControlFunction.IsRelated(this, e.NewFocus as DependencyObject);
           

            // The presenter of the cell losing focus is either the old focus element itself or the
            // CellValuePresenter that ControlFunction.GetCellValuePresenter finds for it.
            CellValuePresenter cell = (e.OldFocus.GetType().Name.Equals("CellValuePresenter")) ? e.OldFocus as CellValuePresenter : ControlFunction.GetCellValuePresenter(e.OldFocus as DependencyObject);

            if (OldActiveCell.IsDataChanged)
            {
                // Only changed, non-required auto-complete cells are corrected here; required
                // cells are handled by the prompt further down.
                if (cell != null && cell.Editor.GetType().Name.Equals("ControlHostEditor") && !cell.Field.GetType().Equals(typeof(NotEmptyField)))
                {
                    txt = (cell.Editor as ControlHostEditor).GetAutoCompleteControl();

                    DependencyObject newfocus = (DependencyObject)e.NewFocus;
                    // Focus moving into the auto-complete's search grid, its output text, its
                    // search buttons, its refresh link or anything related to schGrid is part of
                    // using that control, so the value is left alone.
                    if (newfocus!=null && txt != null && newfocus != txt.schGrid && newfocus != txt.TextInOutput && newfocus != txt.btnSearchThem && newfocus != txt.btnSearchSua && newfocus != txt.btnSearchChon
                        && newfocus != txt.btnSearchXem && newfocus != txt.btnSearchField && newfocus != txt.hprefresh && !ControlFunction.IsRelated(txt.schGrid, newfocus))
                        if (txt.RowResult != null)
                        {
                            // Same correction as in DataGridView_CellDeactivating: an unacceptable
                            // editable input takes the non-null lookup value, trimmed when empty
                            // or wrong values are allowed.
                            if (!txt.CheckLostFocus()
                                && !txt.IsReadOnly
                                && !txt.RowResult[txt.FieldValue].Equals(DBNull.Value))
                            {
                                if (txt.AllowEmty || txt.AllowWrong)
                                    txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                else
                                    txt.Text = txt.RowResult[txt.FieldValue].ToString();
                            }

                        }

                }
            }

            // Focus moving to an element related to the grid ends processing here. The commit and
            // validation below apply only when focus leaves the grid.
            if (IsRelated)
                return;



            // Without a cell presenter, or for a record with index -1, there is nothing to commit
            // or validate.
            if (cell == null || cell.Record.Index == -1)
                return;

            // The pending edit is committed before the emptiness check, so the check sees the
            // value that was just typed.
            this.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            if (FormParent.IsVisible == true
                       && cell.Field.GetType().Equals(typeof(NotEmptyField))
                       && string.IsNullOrEmpty(cell.Value.ToString().Trim()))
            {
                bool IsReadonly = false;
                if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                {

                    txt = (cell.Editor as ControlHostEditor).GetAutoCompleteControl();
                    if (txt != null)
                        IsReadonly = txt.IsReadOnly;
                }
                else
                    IsReadonly = cell.Editor.IsReadOnly;
                if (!IsReadonly)
                {
                    // Yes cancels the focus change and queues StartEditMode at Background
                    // priority, after the current focus change has settled. A hosted auto-complete
                    // also gets IsShowGrid set on the dispatcher, and a one-time PreviewTextInput
                    // handler on its output box swallows the next text input.
                    if (ExMessageBox.Show(-35, StartupBase.SysObj, "Có nhập tiếp không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        e.Handled = true;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => cell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode)));
                        if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                        {
                            txt = (cell.Editor as ControlHostEditor).GetAutoCompleteControl();
                            if (txt != null)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txt.IsShowGrid = true));
                                txt.TextInOutput.PreviewTextInput += new TextCompositionEventHandler(TextInOutput_PreviewTextInput);
                            }
                        }

                    }
                    else
                    {
                        (DataSource as System.Data.DataView)[ActiveRecord.Index].Row.Delete();
                        // The row has already been removed from the DataView by
                        // ActiveRecord.Index. RecordDelete follows at SystemIdle priority, and the
                        // handler returns without the active-cell check below.
                        if (RecordDelete != null)
                            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => RecordDelete(sender, null)));
                        return;
                    }
                }
            }
            // The final check concerns the cell that is active now, which is not necessarily the
            // one that lost focus.
            if (ActiveCell == null)
                return;
            CellValuePresenter current = CellValuePresenter.FromCell(ActiveCell);
            if (current.Editor.GetType().Name.Equals("ControlHostEditor"))
            {
                txt = (current.Editor as ControlHostEditor).GetAutoCompleteControl();
                if (txt != null)
                {
                    // As in the other paths, the lookup runs only with Tag true and neither Enter
                    // nor Tab held. Here SearchInit is called only after the input has failed
                    // CheckLostFocus on an editable box with a non-null lookup value, and the text
                    // is then taken from the refreshed RowResult.
                    if (Tag != null && Tag is bool && (bool)Tag == true && !Keyboard.IsKeyDown(Key.Enter) && !Keyboard.IsKeyDown(Key.Tab))
                    {
                        if (txt.RowResult != null)
                        {
                            if (!txt.CheckLostFocus()
                                && !txt.IsReadOnly
                                && !txt.RowResult[txt.FieldValue].Equals(DBNull.Value))
                            {
                                txt.SearchInit();
                                if (txt.RowResult != null)
                                {
                                    if (txt.AllowEmty || txt.AllowWrong)
                                        txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                    else
                                        txt.Text = txt.RowResult[txt.FieldValue].ToString();
                                }
                            }
                        }
                    }
                    // Input that is still invalid keeps focus in the grid: marking the change
                    // handled cancels it, and the output box turns red.
                    if (!txt.CheckLostFocus())
                    {
                        e.Handled = true;
                        txt.TextInOutput.Background = Brushes.Red;
                        // When focus was heading for a tab header, the tab that holds this grid,
                        // found through GetTabItemEx, is selected again in its XamTabControl.
                        if (e.NewFocus.GetType().Equals(typeof(TabItemEx)))
                        {
                            XamTabControl x = ControlFunction.GetParentControl(this, typeof(XamTabControl)) as XamTabControl;
                            if (x != null)
                            {
                                TabItemEx t = GetTabItemEx(this);
                                if (t != null)
                                    x.SelectedItem = t;
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Walks up from the grid's logical parent and continues through visual parents. It returns
        /// the first TabItemEx, or subclass, that is the logical parent of a Grid, or subclass, met
        /// on the way, and null when the walk reaches the root. Example: grid inside a Grid inside
        /// a TabItemEx returns that tab item; a Border between that Grid and the TabItemEx means
        /// the Grid does not qualify.
        /// </summary>
        public static TabItemEx GetTabItemEx(DataGridView drv)
        {
            DependencyObject parent = drv.Parent;
            while (parent != null)
            {
                if (parent.GetType().IsSubclassOf(typeof(Grid)) || parent.GetType().Equals(typeof(Grid)))
                {
                    DependencyObject p = (parent as Grid).Parent;
                    if (p != null && (p.GetType().IsSubclassOf(typeof(TabItemEx)) || p.GetType().Equals(typeof(TabItemEx))))
                        return p as TabItemEx;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// TextInOutput_PreviewTextInput : Sự kiện TextInOutput_PreviewTextInput: Huỷ sự kiện cài đặt chứa dữ liệu tới TextBoxAutoComplete Output
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextInOutput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Swallows exactly one text input on the box it was attached to and then unsubscribes
            // itself.
            e.Handled = true;
            (sender as TextBoxAutoComplete).PreviewTextInput -= new TextCompositionEventHandler(TextInOutput_PreviewTextInput);
        }

        /// <summary>
        /// Set at the end of every DataGridView_PreviewKeyDown and cleared by
        /// DataGridView_PreviewKeyUp, which ignores key-ups whose key-down was not seen by this
        /// grid, such as one that went to another window.
        /// </summary>
        bool IsKeyDown = false;
        /// <summary>
        /// Prepares Enter and Tab navigation, starts editing when a letter or digit is typed, and
        /// handles Ctrl+E (Excel export) and Ctrl+F (find). For Tab in edit mode it ends the edit,
        /// but for a hosted auto-complete only when the value passes CheckLostFocus. The actual
        /// move to another cell happens in XamDataGrid_EditModeEnded or DataGridView_PreviewKeyUp.
        /// </summary>
        private void DataGridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified Enter or Tab with an active cell records the field name.
            // DataGridView_PreviewKeyUp compares it later to tell whether the key already moved to
            // another field.
            if ((e.Key == Key.Enter || e.Key == Key.Tab) && Keyboard.Modifiers == ModifierKeys.None && ActiveCell != null)
            {

                CurrentFieldFocus = ActiveCell.Field.Name;
                // Tab in edit mode sets NextField and ends the edit with accepted changes, so
                // XamDataGrid_EditModeEnded continues to the next editable cell.
                if (ActiveCell.IsInEditMode && e.Key == Key.Tab)
                {
                    NextField = false;
                    CellValuePresenter p = CellValuePresenter.FromCell(ActiveCell);
                    if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                    {
                        AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (txt != null && txt.CheckLostFocus())
                        {
                            // A missing lookup row, or one whose FieldValue differs from the text
                            // after trimming, leads to SearchInit before the commit.
                            if (txt.RowResult == null || txt.Text.Trim() != txt.RowResult[txt.FieldValue].ToString().Trim())
                                txt.SearchInit();
                            NextField = true;
                            ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                        }
                    }
                    else
                    {
                        NextField = true;
                        ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    }
                }

            }
            // An unmodified Tab is always marked handled here, so the default Tab focus move does
            // not run and the key-up handler decides where to go.
            if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None)
                e.Handled = true;
             // The Alt latch is set here and cleared one second after an Alt key-up, or when focus
             // leaves. While it is set, Enter and Tab key-ups do not navigate.
             if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                 IsAlt = true;
            if (Tag != null && Tag is bool && (bool)Tag == true)
            {
                // With Tag true, a letter, digit, numpad digit or Subtract key starts edit mode so
                // the keystroke goes into the cell. OemMinus and Oem2 are tested with
                // Keyboard.IsKeyDown instead of e.Key, so they count whenever they are held during
                // any key-down.
                if ((e.Key >= Key.A && e.Key <= Key.Z) || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Subtract || Keyboard.IsKeyDown(Key.OemMinus) || Keyboard.IsKeyDown(Key.Oem2))
                {

                    this.ExecuteCommand(DataPresenterCommands.StartEditMode);

                }
            }
            // Modifiers must be exactly Control, so Ctrl+Shift+E or Ctrl+Shift+F does nothing
            // here.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.E:
                        string appPath = Assembly.GetExecutingAssembly().Location;
                        appPath = System.IO.Path.GetDirectoryName(appPath); 
                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.Title = "Save a file";
                        // Filter index 1 saves as .xls and index 2 as .xlsx.
                        // GridViewExporterControl.Export receives this grid and the chosen file
                        // name only after the dialog is confirmed with a non-empty name.
                        dlg.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
                        if (dlg.ShowDialog() == true)
                        {
                            if (!string.IsNullOrEmpty(dlg.FileName))
                            {
                                GridViewExporterControl g = new GridViewExporterControl();
                                g.Export(this, dlg.FileName, true);
                            }
                        }
                        break;
                    case Key.F:
                        // The find window is built once, takes the parent form's icon when there
                        // is a form, and gets oFind_Closing so that closing it hides it. Later
                        // presses reuse it: a visible window is activated, a collapsed one is
                        // shown again.
                        if (oFind == null)
                        {
                            oFind = new FrmFind(this);

                            if (FormParent != null)
                                oFind.Icon = FormParent.Icon;
                            oFind.Closing += new System.ComponentModel.CancelEventHandler(oFind_Closing);
                        }
                        if (oFind.Visibility == System.Windows.Visibility.Visible)
                            oFind.Activate();
                        else
                            oFind.Show();

                        // The active cell's value becomes the preselected search text.
                        if (ActiveCell != null)
                        {
                            oFind.txtFind.Text = ActiveCell.Value.ToString();
                            oFind.txtFind.SelectAll();
                        }
                        break;
                }
            }
            // Set for every key that reaches this handler, so the matching key-up is processed.
            IsKeyDown = true;
        }
        /// <summary>
        /// Keeps RecordNo and ColumnNo in step with the active cell and raises RecordChanged or
        /// ColumnChanged only when the index actually changes. Assigning through the properties
        /// runs their setters, which find the cell already active and leave it there.
        /// </summary>
        private void XamDataGrid_SelectedItemsChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {


            // sender must be a XamDataGrid. Without an active cell both indices keep their
            // previous values.
            Cell cell = (sender as XamDataGrid).ActiveCell;
            if (cell == null) return;
            if (RecordNo != cell.Record.Index)
            {
                RecordNo = cell.Record.Index;
                if (RecordChanged != null)
                    RecordChanged(sender, e);
            }
            if (ColumnNo != cell.Field.Index)
            {
                ColumnNo = cell.Field.Index;
                if (ColumnChanged != null)
                    ColumnChanged(sender, e);
            }
        }
        /// <summary>
        /// Scans fields from the last one backwards and returns the index of the first field that
        /// is visible with a non-zero resolved maximum width, or -1 when none qualifies. Example:
        /// with fields 0 to 4 where 3 and 4 are hidden, it returns 2. The navigation loops call it
        /// on each pass to find the row end.
        /// </summary>
        private int GetLastIndexVisibleField()
        {
            int i = -1;
            int j = FieldLayouts[0].Fields.Count - 1;
            while (i == -1 && j >= 0)
            {
                if (FieldLayouts[0].Fields[j].Visibility == Visibility.Visible && FieldLayouts[0].Fields[j].CellMaxWidthResolved != 0)
                    i = j;
                j--;
            }
            return i;
        }
        /// <summary>
        /// Moves on from cell after an edit ended with Enter or Tab. It stops when a hosted
        /// auto-complete shows its grid without focus on an editable box, or fails CheckLostFocus;
        /// the box then turns red. It applies the empty-required-cell prompt, then scans right for
        /// a visible editable field whose editor can take focus. At the last visible field of a row
        /// it moves to the next record's first cell, or asks AddNewRecord for a record at the end
        /// of the grid.
        /// </summary>
        private void NextCellAllowEdit(object sender, Cell cell)
        {
            // sender is this grid in practice: g receives Focus and the new ActiveCell.
            DataGridView g = sender as DataGridView;
            bool IsNext = true;
            CellValuePresenter p = CellValuePresenter.FromCell(cell);
            if (p != null && p.Editor.GetType().Name.Equals("ControlHostEditor"))
            {

                AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                if (txt != null && ((txt.IsShowGrid && !txt.IsFocus && !txt.IsReadOnly) || !txt.CheckLostFocus()))
                {
                    IsNext = false;
                    txt.TextInOutput.Background = Brushes.Red;
                }
            }
            // Without a Tag nothing is validated and no navigation happens.
            if (Tag == null) return;

            // The required-cell check also treats a null value as empty, unlike the deactivation
            // and focus-loss checks.
            if ((FormParent.IsVisible == true
                && cell.Field.GetType().Equals(typeof(NotEmptyField))
                && (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString().Trim())))
                && Tag is bool && (bool)Tag == true)
            {
                CellValuePresenter p2 = CellValuePresenter.FromCell(cell);
                if (p2 != null)
                {
                    bool IsReadonly = false;
                    // Whether the editor can be used is decided by the auto-complete's CanFocus
                    // here, not by IsReadOnly. Other editors also ask FormParent.OnCanFocus when
                    // there is a parent form.
                    if (p2.Editor.GetType().Name.Equals("ControlHostEditor"))
                    {

                        AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                        if (txt != null)
                            IsReadonly = !txt.CanFocus();
                    }
                    else
                    {
                        if (FormParent != null)
                        {
                            bool b = FormParent.OnCanFocus(cell);
                            IsReadonly = !b || p2.Editor.IsReadOnly;
                        }
                        else
                            IsReadonly = p2.Editor.IsReadOnly;
                    }
                    if (!IsReadonly)
                    {
                        // Resetting IsAsk means that a following deactivation of the same empty
                        // cell deletes the row without showing a second prompt.
                        IsAsk = true;
                        if (ExMessageBox.Show(-40, StartupBase.SysObj, "Có nhập tiếp không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)

                        {
                            DataRecord dr = cell.Record as DataRecord;
                            // The deletion is guarded against indexes outside the DataView. When
                            // the guard fails, execution falls through to the navigation below.
                            if (dr.Index >= 0 && ActiveRecord.Index >= 0 && (DataSource as System.Data.DataView).Count > ActiveRecord.Index)
                            {
                                (DataSource as System.Data.DataView)[ActiveRecord.Index].Row.Delete();
                                if (RecordDelete != null)
                                    Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => RecordDelete(sender, null)));
                                return;
                            }
                        }
                        else
                        {
                            // Yes restarts editing in the same cell, shows the auto-complete grid
                            // when there is one, and returns, so there is no navigation.
                            p.Editor.StartEditMode();
                            if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                            {
                                AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                if (txt != null)
                                    txt.IsShowGrid = true;
                            }
                            return;
                        }
                    }
                }
            }
            if (!IsNext) return;
            // Example: with fields 0 to 5 and 5 as the last visible one, leaving field 2 scans 3,
            // 4 and 5 and stops at the first acceptable cell. If no earlier cell qualifies, it
            // stops at 5.
            if (cell.Field.Index != GetLastIndexVisibleField())
            {
                try
                {
                    for (int i = cell.Field.Index + 1; i <= GetLastIndexVisibleField(); i++)
                    {
                        Cell c = cell.Record.Cells[i];
                        if (c.Field.AllowEditResolved && FieldLayouts[0].Fields[i].Visibility == Visibility.Visible)
                        {
                            CellValuePresenter p2 = CellValuePresenter.FromCell(c);
                            if (p2 != null)
                            {
                                bool IsNext2 = false;
                                if (p2.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {

                                    AutoCompleteTextBox txt = (p2.Editor as ControlHostEditor).GetAutoCompleteControl();
                                    if (txt != null)
                                        IsNext2 = !txt.CanFocus();
                                }
                                else
                                {
                                    if (FormParent != null)
                                    {
                                        bool b = FormParent.OnCanFocus(c);
                                        IsNext2 = !b || p2.Editor.IsReadOnly;
                                    }
                                    else
                                        IsNext2 = p2.Editor.IsReadOnly;
                                }
                                // AllowEdit must not be explicitly false; a null value, meaning
                                // inherited, passes.
                                if (!IsNext2 && p2.Field.Settings.AllowEdit != false)
                                {
                                    g.Focus();
                                    g.ActiveCell = c;


                                    break;
                                }

                            }

                        }
                        // Reaching the last visible field activates it even when it was not
                        // acceptable, so the scan always ends on some cell of the row.
                        if (i == GetLastIndexVisibleField())
                        {
                            c = cell.Record.Cells[i];
                            g.Focus();
                            g.ActiveCell = c;
                            break;
                        }
                    }
                }
                catch (Exception Exc)
                { ErrorLog.CatchMessage(Exc); }

            }
            else
            {
                // On the grid's last record, AddNewRecord decides. A true result means a record
                // exists at index + 1, and its first cell becomes active. Exceptions from this
                // path are swallowed.
                if (cell.Record.Index == cell.DataPresenter.Records.Count - 1)
                {
                    try
                    {
                        if (AddNewRecord != null)
                        {
                            if (AddNewRecord(sender, null))
                            {
                                DataRecord dr2 = cell.DataPresenter.Records[cell.Record.Index + 1] as DataRecord;
                                cell.DataPresenter.ActiveCell = dr2.Cells[0];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    try
                    {
                        // On any other record, the first cell of the next record becomes active. A
                        // failure is shown to the user in a message box.
                        DataRecord dr2 = cell.DataPresenter.Records[cell.Record.Index + 1] as DataRecord;
                        cell.DataPresenter.ActiveCell = dr2.Cells[0];
                    }
                    catch (Exception Exc)
                    {
                       MessageBox.Show(Exc.Message);
                    }

                }
            }
        }
        /// <summary>
        /// Raises PreviewEditModeEnded first; for auto-complete editors this happens only when the
        /// value changed and is acceptable, and their change tracking is then reset. Then, if the
        /// edit ended through Enter, Tab or NextField with no modifiers, it corrects the
        /// auto-complete text from its lookup row, clears AllowNext so the matching key-up does not
        /// move again, and moves on with NextCellAllowEdit. Exceptions are logged through ErrorLog.
        /// </summary>
        private void XamDataGrid_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                CellValuePresenter p = CellValuePresenter.FromCell(e.Cell);
                // txt is found with an is test, which accepts ControlHostEditor subclasses, while
                // the branch below matches the exact type name.
                AutoCompleteTextBox txt = (p != null && p.Editor is ControlHostEditor) ? (p.Editor as ControlHostEditor).GetAutoCompleteControl() : null;
                if (p != null && p.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    if (txt != null)
                    {
                        // A change is either the control's own IsDataChanged flag or text that
                        // differs from the OldValue captured at activation. Example: OldValue "A"
                        // and Text "B" raises the event, and OldValue then becomes "B", so ending
                        // again without typing raises nothing.
                        if (PreviewEditModeEnded != null && (txt.IsDataChanged || txt.OldValue != txt.Text) && txt.CheckLostFocus())
                        {
                            PreviewEditModeEnded(sender, e);
                            IsCalledEditMode = true;
                            txt.IsDataChanged = false;
                            txt.OldValue = txt.Text;
                        }
                    }
                    else return;
                }
                else
                {
                    if (PreviewEditModeEnded != null)
                        PreviewEditModeEnded(sender, e);
                }

                // NextField covers Tab ends started in DataGridView_PreviewKeyDown. Any held
                // modifier prevents automatic navigation.
                if ((Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Tab) || Keyboard.IsKeyDown(Key.Enter) ||NextField) && ActiveRecord != null && Keyboard.Modifiers == ModifierKeys.None)
                {
                    // With AllowNext false, DataGridView_PreviewKeyUp skips its switch for this
                    // same key press and then sets AllowNext back to true.
                    AllowNext = false;
                    NextField = false;
                    if (Tag != null && Tag is bool && (bool)Tag == true)
                    {
                        if (txt != null)
                        {
                            if (txt.RowResult != null)
                            {
                                if (!txt.CheckLostFocus()
                                && !txt.IsReadOnly
                                && !txt.RowResult[txt.FieldValue].Equals(DBNull.Value))
                                {
                                    if (txt.AllowEmty || txt.AllowWrong)
                                        txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                    else
                                        txt.Text = txt.RowResult[txt.FieldValue].ToString();
                                }
                            }

                        }
                    }



                    try
                    {
                        if (e != null)
                        {
                            // Navigation runs from the cell whose edit ended. Exceptions from it
                            // are swallowed, and e is marked handled only when it completes.
                            NextCellAllowEdit(sender, e.Cell);
                            e.Handled = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception Exc)
            { ErrorLog.CatchMessage(Exc); }
        }


        /// <summary>
        /// Set while Alt is held during a key-down. While it is true, Enter and Tab key-ups do not
        /// move between cells.
        /// </summary>
        bool IsAlt = false;
        /// <summary>
        /// Does most keyboard navigation on key-up, after the key-down has been processed. Enter
        /// and Tab move right or to the next record, Up and Down stay in the same column, Left and
        /// Right are held back while an auto-complete is open or invalid, an Alt release starts a
        /// timer that clears IsAlt, unshifted OemPlus opens a NumericTextBox popup, and letters or
        /// digits start editing. It acts only when this grid saw the key-down and
        /// XamDataGrid_EditModeEnded has not cleared AllowNext.
        /// </summary>
        private void DataGridView_PreviewKeyUp(object sender, KeyEventArgs e)
        {

            if (!IsKeyDown) return;
            DataGridView g = sender as DataGridView;
            IsKeyDown = false;
            Cell curCell = ActiveCell;
            
            // When AllowNext is false, the edit-end handler has already moved on for this key, so
            // the whole switch is skipped; AllowNext is reset at the end.
            if (curCell != null && AllowNext)
            {
                
                switch (e.Key)
                {
                    
                    case Key.Tab:
                    case Key.Enter:
                        if (e.Key == Key.Tab)
                        {
                           
                            e.Handled = true;
                           
                         
                        }
                        // Enter and Tab navigate only without the Alt latch and without modifiers.
                        if(IsAlt==false&& Keyboard.Modifiers == ModifierKeys.None)
                        {
                            bool IsNext = true;
                            CellValuePresenter p = CellValuePresenter.FromCell(curCell);
                            // For a non-required auto-complete cell with changed input, input that
                            // is empty where that is not allowed, or no lookup row, failing
                            // CheckLostFocus on an editable box stops navigation and sets the
                            // control's IsFocus.
                            if (Tag != null && Tag is bool && (bool)Tag == true && p != null && p.Editor.GetType().Name.Equals("ControlHostEditor") && !curCell.Field.GetType().Equals(typeof(NotEmptyField)))
                            {

                                AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                if (txt != null && (txt.IsDataChanged || ((!txt.AllowEmty && string.IsNullOrEmpty(txt.Text.Trim())) || txt.RowResult == null)) && !txt.IsReadOnly)
                                {
                                    if (!txt.CheckLostFocus())
                                    {
                                        txt.IsFocus = true;
                                        IsNext = false;
                                    }
                                }
                            }
                            if (ActiveRecord != null && Tag != null)
                            {


                                // An empty, editable required cell is prompted for only when the
                                // active field is still the one recorded at key-down, so a cell
                                // reached by the key press itself is not questioned.
                                if (FormParent.IsVisible == true
                                    && ActiveCell.Field.GetType().Equals(typeof(NotEmptyField))
                                    && string.IsNullOrEmpty(ActiveCell.Value.ToString().Trim())
                                    && Tag is bool && (bool)Tag == true)
                                {
                                    CellValuePresenter p2 = CellValuePresenter.FromCell(ActiveCell);
                                    if (p2 != null)
                                    {
                                        bool IsReadonly = false;
                                        if (p2.Editor.GetType().Name.Equals("ControlHostEditor"))
                                        {

                                            AutoCompleteTextBox txt = (p2.Editor as ControlHostEditor).GetAutoCompleteControl();
                                            if (txt != null)
                                                IsReadonly = txt.IsReadOnly;
                                        }
                                        else
                                            IsReadonly = p2.Editor.IsReadOnly;
                                        if (!IsReadonly)
                                        {
                                            if (CurrentFieldFocus == ActiveCell.Field.Name)
                                            {
                                                // Yes restarts editing in the current cell. No
                                                // deletes the row from the DataView, then, at
                                                // Background priority, raises RecordDelete and
                                                // starts edit mode again.
                                                if (ExMessageBox.Show(-45, StartupBase.SysObj, "Có nhập tiếp không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                                {
                                                    curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                    if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                                                    {
                                                        AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                                        if (txt != null)
                                                            txt.IsShowGrid = true;
                                                    }
                                                }
                                                else
                                                {
                                                    DataRecord dr = ActiveRecord as DataRecord;
                                                    if (dr.Index >= 0)
                                                    {
                                                        (DataSource as System.Data.DataView)[ActiveRecord.Index].Row.Delete();
                                                        if (RecordDelete != null)
                                                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                                            {
                                                                RecordDelete(sender, null);
                                                                curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                            }));
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when the active cell is not an empty required cell,
                                    // or when the form is hidden or Tag is not true. Navigation
                                    // still waits for IsNext.
                                    if (IsNext)
                                    {
                                        if (curCell.Field.Index != GetLastIndexVisibleField())
                                        {
                                            try
                                            {
                                                // Same forward scan as NextCellAllowEdit, except
                                                // that StartEditMode runs before each move so the
                                                // target opens in edit mode, and cells of deleted
                                                // records are not activated.
                                                for (int i = curCell.Field.Index + 1; i <= GetLastIndexVisibleField(); i++)
                                                {
                                                    Cell c = curCell.Record.Cells[i];
                                                    if (c.Field.AllowEditResolved && FieldLayouts[0].Fields[i].Visibility == Visibility.Visible)
                                                    {
                                                        CellValuePresenter p3 = CellValuePresenter.FromCell(c);
                                                        if (p3 != null)
                                                        {
                                                            bool IsReadonly = false;
                                                            if (p3.Editor.GetType().Name.Equals("ControlHostEditor"))
                                                            {
                                                                AutoCompleteTextBox txt = (p3.Editor as ControlHostEditor).GetAutoCompleteControl();
                                                                if (txt != null)
                                                                    IsReadonly = !txt.CanFocus();
                                                            }
                                                            else
                                                            {
                                                                if (FormParent != null)
                                                                {
                                                                    bool b = FormParent.OnCanFocus(c);
                                                                    IsReadonly = !b || p3.Editor.IsReadOnly;
                                                                }
                                                                else
                                                                    IsReadonly = p3.Editor.IsReadOnly;
                                                            }
                                                            if (!IsReadonly && p3.Field.Settings.AllowEdit != false)
                                                            {
                                                                curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                                g.Focus();
                                                                if (!c.Record.IsDeleted)
                                                                    g.ActiveCell = c;


                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (i == GetLastIndexVisibleField())
                                                    {
                                                        curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                        c = curCell.Record.Cells[i];
                                                        g.Focus();
                                                        if (!c.Record.IsDeleted)
                                                            g.ActiveCell = c;
                                                        break;
                                                    }
                                                }

                                            }
                                            catch (Exception Exc)
                                            { ErrorLog.CatchMessage(Exc); }

                                        }
                                        else
                                        {
                                            // On the last record, only a boolean true Tag lets
                                            // AddNewRecord run. It receives EditModeEndedEventArgs
                                            // built from the current cell with a null editor, and
                                            // exceptions are swallowed.
                                            if (curCell.Record.Index == curCell.DataPresenter.Records.Count - 1)
                                            {
                                                try
                                                {
                                                    if (Tag != null && AddNewRecord != null && Tag is bool && (bool)Tag == true)
                                                    {
                                                        Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs ex = new Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs(curCell, null, true);
                                                        if (AddNewRecord(sender, ex))
                                                        {
                                                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                            DataRecord dr2 = curCell.DataPresenter.Records[curCell.Record.Index + 1] as DataRecord;
                                                            curCell.DataPresenter.ActiveCell = dr2.Cells[0];
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                            else
                                            {
                                                // On any other record, edit mode starts and the
                                                // first cell of the next record becomes active. A
                                                // failure is shown in a message box.
                                                try
                                                {
                                                    curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                    DataRecord dr2 = curCell.DataPresenter.Records[curCell.Record.Index + 1] as DataRecord;
                                                    ActiveCell = dr2.Cells[0];
                                                }
                                                catch (Exception Exc)
                                                { MessageBox.Show(Exc.Message); }
                                            }
                                        }
                                    }
                                }
                            }

                            // Enter and Tab are marked handled whenever navigation was attempted,
                            // without Alt or modifiers.
                            e.Handled = true;
                        }
                        break;
                    // With Tag true, Up navigates only while the cell is in edit mode. If a hosted
                    // auto-complete shows its grid, its first record is activated when none is,
                    // and the handler returns so the key works inside that grid.
                    case Key.Up:
                        {
                            bool IsNext = true;
                            CellValuePresenter p = CellValuePresenter.FromCell(curCell);

                            if (Tag != null && Tag is bool && (bool)Tag == true)
                            {
                                if (p != null)
                                {
                                    if (!p.IsInEditMode)
                                    {
                                        IsNext = false;
                                    }
                                    else
                                    {
                                        if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                                        {
                                            AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                            if (txt != null)
                                            {
                                                if (txt.IsShowGrid)
                                                {
                                                    if (txt.schGrid.ActiveRecord == null && txt.schGrid.Records.Count > 0)
                                                    {
                                                        txt.schGrid.Records[0].IsActive = true;
                                                    }
                                                    return;
                                                }
                                                else
                                                {
                                                    if (!txt.CheckLostFocus())
                                                    {
                                                        IsNext = false;

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (ActiveRecord != null && Tag != null)
                            {
                                if (IsNext)
                                {
                                    // Scans upward for the nearest record whose cell in the same
                                    // field is editable. AllowEditResolved is read from the field,
                                    // so with one field layout the scan either stops at the record
                                    // directly above or finds nothing.
                                    if (curCell.Record.Index > 0)
                                    {
                                        try
                                        {
                                            int indexField = curCell.Field.Index;
                                            for (int i = curCell.Record.Index - 1; i >= 0; i--)
                                            {
                                                Cell c = ((curCell.DataPresenter.Records[i]) as DataRecord).Cells[indexField];
                                                if (c.Field.AllowEditResolved)
                                                {
                                                    curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                    g.Focus();
                                                    if (!c.Record.IsDeleted)
                                                        g.ActiveCell = c;
                                                    break;
                                                }

                                            }
                                        }
                                        catch (Exception Exc)
                                        { ErrorLog.CatchMessage(Exc); }

                                    }

                                }
                            }
                        }
                        e.Handled = true;
                        break;
                    // Mirrors Up: the same edit-mode requirement and auto-complete grid handling
                    // apply, but the scan moves to later records.
                    case Key.Down:
                        {
                            bool IsNext = true;
                            CellValuePresenter p = CellValuePresenter.FromCell(curCell);
                            if (Tag != null && Tag is bool && (bool)Tag == true && p != null)
                            {
                                if (!p.IsInEditMode)
                                {
                                    IsNext = false;
                                }
                                else
                                {
                                    if (p.Editor.GetType().Name.Equals("ControlHostEditor"))
                                    {
                                        AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                        if (txt != null)
                                        {
                                            if (txt.IsShowGrid)
                                            {
                                                if (txt.schGrid.ActiveRecord == null && txt.schGrid.Records.Count > 0)
                                                {
                                                    txt.schGrid.Records[0].IsActive = true;
                                                }
                                                return;
                                            }
                                            else
                                            {
                                                if (!txt.CheckLostFocus())
                                                {
                                                    IsNext = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (ActiveRecord != null && Tag != null)
                            {
                                if (IsNext)
                                {
                                    // Down on the last record finds no later record and does
                                    // nothing; no record is added here.
                                    if (curCell.Record.Index < curCell.DataPresenter.Records.Count)
                                    {
                                        try
                                        {
                                            int indexField = curCell.Field.Index;
                                            for (int i = curCell.Record.Index + 1; i < curCell.DataPresenter.Records.Count; i++)
                                            {
                                                Cell c = ((curCell.DataPresenter.Records[i]) as DataRecord).Cells[indexField];
                                                if (c.Field.AllowEditResolved)
                                                {
                                                    curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                    g.Focus();
                                                    if (!c.Record.IsDeleted)
                                                        g.ActiveCell = c;
                                                    break;
                                                }
                                            }

                                        }
                                        catch (Exception Exc)
                                        { ErrorLog.CatchMessage(Exc); }

                                    }

                                }
                            }
                        }
                        e.Handled = true;

                        break;
                    // Left and Right are marked handled while a non-required auto-complete cell
                    // shows its grid, or holds editable input that fails CheckLostFocus.
                    case Key.Left:
                    case Key.Right:
                        {
                            CellValuePresenter p = CellValuePresenter.FromCell(curCell);
                            if (Tag != null && Tag is bool && (bool)Tag == true && p != null && p.Editor.GetType().Name.Equals("ControlHostEditor") && !curCell.Field.GetType().Equals(typeof(NotEmptyField)))
                            {
                                AutoCompleteTextBox txt = (p.Editor as ControlHostEditor).GetAutoCompleteControl();
                                if (txt != null && (txt.IsShowGrid || (!txt.CheckLostFocus() && !txt.IsReadOnly)))
                                    e.Handled = true;
                            }
                        }
                        break;
                    case Key.LeftAlt:
                    case Key.RightAlt:
                        {
                            // Each Alt release creates its own timer that clears IsAlt after 1000
                            // ms and stops itself. An Enter or Tab released within that second
                            // does not navigate.
                            DispatcherTimer altTimer = new DispatcherTimer();
                            altTimer.Tick += (s, args) =>
                            {
                                altTimer.Stop();
                                IsAlt = false;
                            };
                            altTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                            altTimer.Start();
                        }
                        break;
                    case Key.F2:
                        break;
                    // Unshifted OemPlus on a cell whose editor type is named NumericTextBox, with
                    // Tag true, clears the popup's text box, opens the popup and focuses it, when
                    // that editor has a popup.
                    case Key.OemPlus:
                        if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                        {
                            CellValuePresenter p2 = CellValuePresenter.FromCell(curCell);
                            if (Tag != null && Tag is bool && (bool)Tag == true)
                            {
                                if (p2 != null)
                                {
                                    if (p2.Editor.GetType().Name.Equals("NumericTextBox"))
                                    {
                                        NumericTextBox num = p2.Editor as NumericTextBox;
                                        if (num.popup != null)
                                        {
                                            num.popup.txt.Text = string.Empty;
                                            num.popup.IsOpen = true;
                                            num.popup.txt.Focus();
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        // Any key whose enum name begins with a letter or digit qualifies, for
                        // example D5, NumPad5 or Home. Edit mode starts only in fields that allow
                        // editing.
                        if (Char.IsLetterOrDigit(e.Key.ToString(), 0) && curCell != null)
                        {
                            if (curCell.Field.AllowEditResolved == true)
                            {
                                curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                            }

                        }
                        break;
                }

            }
            // Reset on every path that reaches the end; the early returns for an open
            // auto-complete grid or a deleted row skip it.
            AllowNext = true;

        }

        #endregion


        #region Binding

        /// <summary>
        /// Binds the grid-wide FieldSettings.AllowEdit to Obj's Value property, so changing that
        /// value switches editing for every field that does not set its own AllowEdit.
        /// </summary>
        public void BindingReSourceToAllowEdit(CodeValueBindingObject Obj)
        {
            Binding _b = new Binding();
            _b.Source = Obj;
            _b.Path = new PropertyPath("Value");
            BindingOperations.SetBinding(FieldSettings, FieldSettings.AllowEditProperty, _b);

        }

        /// <summary>
        /// Compares the active cell's text with OldValueOfCell, captured at activation. Example:
        /// captured "10" and value 10 gives false; a null value gives true only when the captured
        /// text is non-empty, such as "5"; with no active cell the result is false.
        /// </summary>
        public bool IsCurrentActiveCellValueChanged
        {
            get
            {
                if (ActiveCell == null)
                    return false;
                else if (ActiveCell.Value == null) return !string.IsNullOrEmpty(OldValueOfCell);
                else return ActiveCell.Value.ToString() != OldValueOfCell;
            }
        }
        #endregion
    }
}
