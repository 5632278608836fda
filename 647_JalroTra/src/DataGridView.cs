/*
 * Extends an Infragistics data grid so that it works as a keyboard-driven entry grid. Enter, Tab
 * and the arrow keys move between editable cells, and typing a letter or digit starts editing.
 * Cells hosting an autocomplete lookup must pass CheckLostFocus before focus may leave. A blank
 * required cell prompts the user and either keeps editing or deletes the row. Most behaviour is
 * wired in the Loaded handler only when IsVoucher is true, and it is gated further by a boolean
 * Tag. A set of private flags carries state from the key-down, edit-end and key-up handlers to one
 * another, so their firing order matters.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using Infragistics.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using JalroTra.ControlLib;
using System.Data.SqlTypes;
using SmErrorLib;
using SmWinMessage;

namespace JalroTra
{
    public class DataGridView : BasicGridView
    {

        /// <summary>
        /// Lan is stored with a default of "V"; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty LanProperty =
            DependencyProperty.Register("Lan",
                                         typeof(string), typeof(DataGridView),
                                         new UIPropertyMetadata("V"));

        /// <summary>
        /// Holds the text of the cell being activated. DataGridView_CellActivating writes it
        /// whenever that cell's presenter has a non-null value, so outside code can compare it with
        /// the edited value.
        /// </summary>
        public static readonly DependencyProperty OldValueOfCellProperty =
            DependencyProperty.Register("OldValueOfCell",
                                         typeof(string), typeof(DataGridView),
                                         new UIPropertyMetadata(""));

        /// <summary>
        /// Gates all of the entry-grid behaviour. DataGridView_Loaded checks it only while isLoaded
        /// is false, so it must already be true at the first Loaded; setting it later attaches no
        /// handlers.
        /// </summary>
        public static readonly DependencyProperty IsVoucherProperty =
            DependencyProperty.Register("IsVoucher",
                                         typeof(bool), typeof(DataGridView),
                                         new UIPropertyMetadata(false));

        /// <summary>
        /// RecordDelete subscribers are invoked through the dispatcher after a blank required row
        /// has been deleted, and they always receive null event arguments.
        /// </summary>
        public delegate void RecordsDeleteHandle(object sender, RecordsDeletedEventArgs e);
        private RecordsDeleteHandle _deleteHandle;

        /// <summary>
        /// Raised from XamDataGrid_SelectedItemsChanged only when the active cell's record index
        /// differs from RecordNo.
        /// </summary>
        public delegate void RecordChangedHandle(object sender, SelectedItemsChangedEventArgs e);

        private RecordChangedHandle _recordChangedHandle;

        public delegate void ColumnChangedHandle(object sender, SelectedItemsChangedEventArgs e);
        private ColumnChangedHandle _columnChangedHandle;


        /// <summary>
        /// The return value means "a record was appended". When it is true, the caller activates
        /// the first cell of the record after the current one, so a handler that returns true must
        /// really add a row there. Some callers pass null for both sender and arguments. With
        /// several subscribers, only the last handler's result counts.
        /// </summary>
        public delegate bool AddNewRecordHandle(object sender, EditModeEndedEventArgs e);

        private AddNewRecordHandle _addNewRecordHandle;

        /// <summary>
        /// Lets subscribers react before an edit is finished. XamDataGrid_EditModeEnded raises it,
        /// and DataGridView_CellDeactivating also raises it with a synthesized
        /// EditModeEndedEventArgs when an autocomplete cell is left.
        /// </summary>
        public delegate void PreEditModeEnded(object sender, EditModeEndedEventArgs e);

        private PreEditModeEnded _preEditModeEnded;

        /// <summary>
        /// The cell most recently activated. DataGridView_PreviewLostKeyboardFocus returns early
        /// while it is null and uses its IsDataChanged to decide whether to repair autocomplete
        /// text.
        /// </summary>
        private Cell OldActiveCell;
        /// <summary>
        /// Cleared on each cell activation and set after PreviewEditModeEnded has been raised. This
        /// stops DataGridView_CellDeactivating from raising it a second time for the same cell.
        /// </summary>
        private bool IsCalledEditMode;
        /// <summary>
        /// Set when Alt is held during key-down. While it is true, a Tab or Enter key-up does not
        /// navigate. It is cleared on focus loss or by a timer started when Alt is released.
        /// </summary>
        private bool IsAlt;
        /// <summary>
        /// Set at the end of DataGridView_PreviewKeyDown and consumed by DataGridView_PreviewKeyUp.
        /// A key-up without a matching key-down seen by this grid, such as one arriving after focus
        /// moved in, is ignored.
        /// </summary>
        private bool IsKeyDown;
        /// <summary>
        /// Set when a Tab ends edit mode in DataGridView_PreviewKeyDown. It tells
        /// XamDataGrid_EditModeEnded to navigate even if the key state no longer shows Tab, and
        /// that handler clears it.
        /// </summary>
        private bool NextField;
        /// <summary>
        /// XamDataGrid_EditModeEnded sets this to false after it has already moved to the next
        /// cell. DataGridView_PreviewKeyUp then skips its own navigation for that key press and
        /// resets it to true. Example: Tab in an editing cell ends the edit, the edit-end handler
        /// moves right and clears this flag, and the key-up does nothing more.
        /// </summary>
        public bool AllowNext = true;
        /// <summary>
        /// While true, leaving a blank required cell in DataGridView_CellDeactivating deletes the
        /// row without asking. It starts true, NextCellAllowEdit sets it true before its own
        /// prompt, and DataGridView_EditModeStarted clears it whenever editing begins.
        /// </summary>
        private bool IsAsk = true;

        public event AddNewRecordHandle AddNewRecord
        {
            add { _addNewRecordHandle += value; }
            remove { _addNewRecordHandle -= value; }
        }
        public event RecordChangedHandle RecordChanged
        {
            add { _recordChangedHandle += value; }
            remove { _recordChangedHandle -= value; }
        }
        public event ColumnChangedHandle ColumnChanged
        {
            add { _columnChangedHandle += value; }
            remove { _columnChangedHandle -= value; }
        }

        public event RecordsDeleteHandle RecordDelete
        {
            add { _deleteHandle += value; }
            remove { _deleteHandle -= value; }
        }

        public event PreEditModeEnded PreviewEditModeEnded
        {
            add { _preEditModeEnded += value; }
            remove { _preEditModeEnded -= value; }
        }

        /// <summary>
        /// Index of the active record as last seen by XamDataGrid_SelectedItemsChanged, with a
        /// default of -1 meaning none. Outside code may also set it to move the selection.
        /// </summary>
        public static readonly DependencyProperty RecordNoProperty =
            DependencyProperty.Register("RecordNo", typeof(int), typeof(DataGridView),
                new PropertyMetadata(-1));

        public int RecordNo
        {
            get
            {
                return (int)GetValue(RecordNoProperty);
            }
            set
            {
                // Equal values return at once, so the grid's own sync from
                // XamDataGrid_SelectedItemsChanged does not activate the record a second time.
                if (value == RecordNo)
                    return; 

                // The value is stored before the range check, so an out-of-range number is kept
                // but changes nothing. Example: with 3 records, setting 5 makes RecordNo 5 and
                // leaves the active record alone.
                SetValue(RecordNoProperty, value);
                if (value >= 0 && value < this.Records.Count)
                {
                    if (ActiveRecord != null)
                    {
                        // RecordNo already holds the new value here, so this skips reassignment
                        // when the wanted record is already active.
                        if (ActiveRecord.Index == RecordNo)
                            return;
                    }
                    ActiveRecord = Records[value];
                }
            }
        }

        /// <summary>
        /// Index of the active cell's field, kept in step with the grid the same way as RecordNo,
        /// with a default of -1.
        /// </summary>
        public static readonly DependencyProperty ColumnNoProperty =
            DependencyProperty.Register("ColumnNo", typeof(int), typeof(DataGridView),
                new PropertyMetadata(-1));

        public int ColumnNo
        {
            get
            {
                return (int)GetValue(ColumnNoProperty);
            }
            set
            {
                // Negative values are dropped without being stored, unlike RecordNo, so ColumnNo
                // can never be set back to -1 once it has changed.
                if (value < 0)
                    return;
                if (value == ColumnNo)
                    return; //// No change
               
                SetValue(ColumnNoProperty, value);
                // A cell is activated only in the current active record. With no records, or no
                // active record, only the number changes.
                if (Records.Count > 0)
                {
                    if (ActiveCell != null)
                    {
                        if (ActiveCell.Field.Index == ColumnNo)
                            return;
                    }
                    if (ActiveRecord != null)
                        ActiveCell = (ActiveRecord as DataRecord).Cells[value];
                }
            }
        }


        public string Lan
        {
            get { return (string)GetValue(LanProperty); }
            set { SetValue(LanProperty, value); }
        }

        public string OldValueOfCell
        {
            get { return (string)GetValue(OldValueOfCellProperty); }
            set { SetValue(OldValueOfCellProperty, value); }
        }

        public bool IsVoucher
        {
            get { return (bool)GetValue(IsVoucherProperty); }
            set { SetValue(IsVoucherProperty, value); }
        }

        /// <summary>
        /// Field name of the active cell at the last unmodified Enter or Tab key-down. The key-up
        /// handler prompts about a blank required cell only if the active field is still this one,
        /// meaning the key press did not already move focus elsewhere.
        /// </summary>
        private string CurrentFieldFocus = "";
        public static readonly DependencyProperty FormParentProperty =
            DependencyProperty.Register("FormParent",
                                         typeof(Form), typeof(DataGridView),
                                         new UIPropertyMetadata(null));


        /// <summary>
        /// The getter looks up the window that contains this grid on every read and casts it to
        /// Form, so it is null until the grid is in a window. The setter discards any value.
        /// </summary>
        public Form FormParent
        {
            get { return (Form)System.Windows.Window.GetWindow(this); }
            set { }
        }


        /// <summary>
        /// Form tìm kiếm forGridView
        /// </summary>
        public FrmFind oFind;

        /// <summary>
        /// Only Loaded and Unloaded are attached here; the voucher handlers are attached later in
        /// DataGridView_Loaded. Immediate scrolling updates rows while the thumb is dragged. Any
        /// exception is logged instead of being thrown out of the constructor.
        /// </summary>
        public DataGridView()
        {


            try
            {
                Loaded += new RoutedEventHandler(DataGridView_Loaded);
                Unloaded += new RoutedEventHandler(DataGridView_Unloaded);
                ScrollingMode = ScrollingMode.Immediate;
                isLoaded = false;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Detaches the voucher handlers when the grid leaves the tree for good. It returns early
        /// when nothing has keyboard focus or a TabItemEx has focus, so switching tabs keeps the
        /// grid wired.
        /// </summary>
        private void DataGridView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.FocusedElement == null) return;
            if (System.Windows.Input.Keyboard.FocusedElement.GetType().Name.Equals("TabItemEx"))
                return;

            // Detachment happens only for voucher grids when focus is not inside an XamTabControl
            // and ControlFunction.IsTabChanged reports no tab change. Because Loaded is removed
            // too, a grid detached here is not rewired if it is loaded again.
            if (IsVoucher == true)
                if (ControlFunction.GetParentControl(System.Windows.Input.Keyboard.FocusedElement as DependencyObject,
                    typeof(XamTabControl)) == null &&
                    !ControlFunction.IsTabChanged(this))
                {
                    {
                        {
                            PreviewKeyDown -= new KeyEventHandler(DataGridView_PreviewKeyDown);
                            KeyUp -= new KeyEventHandler(DataGridView_PreviewKeyUp);
                            EditModeStarted -= new EventHandler<EditModeStartedEventArgs>(DataGridView_EditModeStarted);
                            EditModeEnded -= new EventHandler<EditModeEndedEventArgs>(XamDataGrid_EditModeEnded);
                            PreviewGotKeyboardFocus -= new KeyboardFocusChangedEventHandler(DataGridView_PreviewGotKeyboardFocus);
                            SelectedItemsChanged -= new EventHandler<SelectedItemsChangedEventArgs>(XamDataGrid_SelectedItemsChanged);
                            this.PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(DataGridView_PreviewLostKeyboardFocus);
                            RecordsDeleting -= new EventHandler<RecordsDeletingEventArgs>(DataGridView_RecordsDeleting);
                            CellActivating -= new EventHandler<CellActivatingEventArgs>(DataGridView_CellActivating);
                            CellDeactivating -= new EventHandler<CellDeactivatingEventArgs>(DataGridView_CellDeactivating);
                            MouseLeftButtonDown -= new MouseButtonEventHandler(DataGridView_MouseLeftButtonDown);
                            // Matches the field_PropertyChanged subscription made in
                            // DataGridView_Loaded for the first field layout.
                            foreach (Field field in FieldLayouts[0].Fields)
                            {
                                field.PropertyChanged -= new PropertyChangedEventHandler(field_PropertyChanged);
                            }
                            Loaded -= new RoutedEventHandler(DataGridView_Loaded);
                            Unloaded -= new RoutedEventHandler(DataGridView_Unloaded);
                            // IsClosing is set before Close so that oFind_Closing lets the find
                            // window really close instead of hiding it.
                            if (oFind != null)
                            {

                                oFind.IsClosing = true;
                                oFind.Close();
                                oFind.Closing -= new CancelEventHandler(oFind_Closing);
                                oFind = null;
                            }
                        }
                    }
                }
        }
        /// <summary>
        /// Runs on every Loaded event. The isLoaded flag makes sure the voucher handlers and layout
        /// settings are applied only once per instance, while the per-field width setup below runs
        /// each time.
        /// </summary>
        private void DataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // Row height 23, lazily generated cell containers, no action on label clicks and
            // movable fields are applied only to voucher grids.
            if (IsVoucher == true && isLoaded == false)
            {
                this.PreviewKeyDown += new KeyEventHandler(DataGridView_PreviewKeyDown);
                this.KeyUp += new KeyEventHandler(DataGridView_PreviewKeyUp);
                this.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(XamDataGrid_EditModeEnded);
                EditModeStarted += new EventHandler<EditModeStartedEventArgs>(DataGridView_EditModeStarted);
                PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(DataGridView_PreviewGotKeyboardFocus);
                GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
                SelectedItemsChanged += new EventHandler<SelectedItemsChangedEventArgs>(XamDataGrid_SelectedItemsChanged);
                this.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(DataGridView_PreviewLostKeyboardFocus);
                RecordsDeleting += new EventHandler<RecordsDeletingEventArgs>(DataGridView_RecordsDeleting);
                CellActivating += new EventHandler<CellActivatingEventArgs>(DataGridView_CellActivating);
                CellDeactivating += new EventHandler<CellDeactivatingEventArgs>(DataGridView_CellDeactivating);
                MouseLeftButtonDown += new MouseButtonEventHandler(DataGridView_MouseLeftButtonDown);
                FieldSettings.Height = new FieldLength(23);
                CellContainerGenerationMode = CellContainerGenerationMode.LazyLoad;
                FieldSettings.LabelClickAction = LabelClickAction.Nothing;
                GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
                FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
            }

            isLoaded = true;
            // A CellMaxWidth of 0 marks a field as skipped by GetLastIndexVisibleField and so by
            // all left-to-right navigation. Visible fields with a width get 480.
            // field_PropertyChanged keeps this in step when visibility changes later.
            foreach (Field field in FieldLayouts[0].Fields)
            {
                if (field.Visibility == System.Windows.Visibility.Visible && field.Width.HasValue)
                {
                    field.Settings.CellMaxWidth = 480;
                }
                else
                {
                    field.Settings.CellMaxWidth = 0;
                }
                field.PropertyChanged += new PropertyChangedEventHandler(field_PropertyChanged);

            }
            // Tag acts as the switch for entry behaviour: most handlers act only when it is the
            // boolean true, and several skip work when it is null. It defaults to true here unless
            // the caller set a value or bound it.
            if (this.Tag == null && BindingOperations.GetBinding(this, TagProperty) == null)
            {
                this.Tag = true;
            }
        }
        /// <summary>
        /// Guards DataGridView_Loaded so the voucher handlers are attached at most once. It is set
        /// to true after the first load whatever IsVoucher is.
        /// </summary>
        private bool isLoaded;


        /// <summary>
        /// Clears IsAsk, so that once the user has started editing, leaving a blank required cell
        /// asks before deleting the row.
        /// </summary>
        private void DataGridView_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            IsAsk = false;
        }

        /// <summary>
        /// Closing the find window by the user only hides it, so Ctrl+F can show the same instance
        /// again. Only a close with IsClosing set, as done on Unloaded, goes through.
        /// </summary>
        void oFind_Closing(object sender, CancelEventArgs e)
        {
            if (oFind.IsClosing == false)
            {
                e.Cancel = true;
                oFind.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// F4 is blocked while the focused autocomplete box, either focused directly or hosted in
        /// the focused cell, fails CheckLostFocus. Otherwise F4 commits the current edit before the
        /// base handling runs. The same F4 check is repeated in the three key overrides below.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Focus checks compare exact types, so a subclass of TextBoxAutoComplete or
            // CellValuePresenter does not take these branches.
            if (e.Key == Key.F4)
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {

                    AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (txt.CheckLostFocus() == false)
                    {
                        e.Handled = true;
                    }

                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter cell = Keyboard.FocusedElement as CellValuePresenter;
                    if (cell.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                        if (txt.CheckLostFocus() == false)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }


            // Marking the event handled and skipping the base call together stop both the grid's
            // own F4 handling and the commit below.
            if (e.Handled == false)
            {
                if (e.Key == Key.F4)
                    ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                base.OnPreviewKeyDown(e);
            }
        }
        /// <summary>
        /// Blocks F4 key-up with the same autocomplete validity test as OnPreviewKeyDown, but
        /// commits nothing.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {

                    AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (txt.CheckLostFocus() == false)
                    {
                        e.Handled = true;
                    }

                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter cell = Keyboard.FocusedElement as CellValuePresenter;
                    if (cell.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                        if (txt.CheckLostFocus() == false)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }

            if (e.Handled == false)
            {
                base.OnPreviewKeyUp(e);
            }
        }
        /// <summary>
        /// Blocks F4 key-down in the bubbling phase with the same validity test used in the preview
        /// overrides.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {

                    AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (txt.CheckLostFocus() == false)
                    {
                        e.Handled = true;
                    }

                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter cell = Keyboard.FocusedElement as CellValuePresenter;
                    if (cell.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                        if (txt.CheckLostFocus() == false)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }

            if (e.Handled == false)
            {
                base.OnKeyDown(e);
            }
        }
        /// <summary>
        /// Blocks F4 key-up in the bubbling phase with the same validity test used in the preview
        /// overrides.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {

                    AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (txt.CheckLostFocus() == false)
                    {
                        e.Handled = true;
                    }

                }
                else if (Keyboard.FocusedElement.GetType().Equals(typeof(CellValuePresenter)))
                {
                    CellValuePresenter cell = Keyboard.FocusedElement as CellValuePresenter;
                    if (cell.Editor.GetType().Equals(typeof(ControlHostEditor)))
                    {
                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                        if (txt.CheckLostFocus() == false)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }

            if (e.Handled == false)
            {
                base.OnKeyUp(e);
            }
        }

        #region Set Fomrat cell
        /// <summary>
        /// Reapplies the width rule from DataGridView_Loaded when a field's Visibility changes: 480
        /// when the field becomes visible and 0 when it is hidden. Unlike Loaded, it does not
        /// require the field to have a Width.
        /// </summary>
        private void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Visibility"))
            {
                if ((sender as Field).Visibility == System.Windows.Visibility.Visible)
                {
                    (sender as Field).Settings.CellMaxWidth = 480;
                }
                else
                {
                    (sender as Field).Settings.CellMaxWidth = 0;
                }

            }
        }

        /// <summary>
        /// For editors whose type name is ExTextEditor or XamTextEditor and that have no
        /// ValueConstraint, sets MaxLength from StartupBase.SysObj.GetDatabaseFieldLength using the
        /// lowercased field name. An existing constraint is left untouched, and design mode skips
        /// the lookup.
        /// </summary>
        protected override void OnEditModeStarted(Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (args.Editor.GetType().Name.Equals("ExTextEditor") ||
                            args.Editor.GetType().Name.Equals("XamTextEditor"))
                    if (args.Editor.ValueConstraint == null)
                    {
                        ValueConstraint vc = new ValueConstraint();
                        vc.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength(args.Cell.Field.Name.ToLower());
                        args.Editor.ValueConstraint = vc;
                    }
            }

            base.OnEditModeStarted(args);
        }
        #endregion


        #region Đặt giá trị cũ và stop edit mode autocomplete voucher

        /// <summary>
        /// Records the starting state of a cell as it becomes active: the old value, the active
        /// cell, and a fresh IsCalledEditMode. Autocomplete editors get their change flag cleared
        /// and OldValue set to the current text. If their text no longer matches the FieldValue
        /// column of RowResult, SearchInit is rerun. Cells whose record index is -1 cannot be
        /// activated at all.
        /// </summary>
        private void DataGridView_CellActivating(object sender, CellActivatingEventArgs e)
        {
            try
            {

                if (e.Cell != null && e.Cell.Record.Index != -1)
                {
                    CellValuePresenter cellTypeCur = CellValuePresenter.FromCell(e.Cell);
                    if (cellTypeCur != null && cellTypeCur.Value != null)
                        OldValueOfCell = cellTypeCur.Value.ToString();

                    OldActiveCell = e.Cell;
                    IsCalledEditMode = false;
                    // The editor type is matched by name, so only editors whose runtime type name
                    // is exactly ControlHostEditor take this path.
                    if (cellTypeCur != null && cellTypeCur.Editor.GetType().Name.Equals("ControlHostEditor"))
                    {
                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellTypeCur.Editor as ControlHostEditor);
                        txt.IsDataChanged = false;
                        txt.OldValue = txt.Text;
                        if (txt.RowResult != null && txt.Text.Trim().Equals(txt.RowResult[txt.FieldValue].ToString().Trim()) == false)
                        {
                            txt.SearchInit();
                        }
                    }
                    // ComboBox2Dvt editors keep their own change flag and baseline, using
                    // DisplayText as the old value.
                    if (cellTypeCur != null && cellTypeCur.Editor.GetType().Name.Equals("ComboBox2Dvt"))
                    {
                        ComboBox2Dvt cdvt = cellTypeCur.Editor as ComboBox2Dvt;
                        cdvt.IsDataChanged = false;
                        cdvt.OldValue = cdvt.DisplayText;
                    }
                }

                else
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A left click ends edit mode and commits the record before the click is processed
        /// further, so a pending edit is saved even when the click lands outside the cell.
        /// </summary>
        private void DataGridView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ActiveCell != null)
                ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
        }
        /// <summary>
        /// Decides whether the active cell may be left. A blank, editable required cell either
        /// deletes the row or cancels the move and restarts editing. An autocomplete cell whose
        /// lookup is unresolved is re-searched and, if still invalid, keeps focus. Otherwise the
        /// lookup grid is closed and PreviewEditModeEnded is raised once for the cell. Exceptions
        /// are logged, and the move goes ahead.
        /// </summary>
        private void DataGridView_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            try
            {

                if (e.Cell != null && ActiveRecord != null)
                {
                    if (e.Cell.Record.Index != -1)
                    {
                        CellValuePresenter cellTypeCur = CellValuePresenter.FromCell(e.Cell);

                        if (cellTypeCur != null && this.Tag != null)
                        {
                            // The required check applies only when the owning window is visible,
                            // the field is a NotEmptyField, the trimmed value is empty and Tag is
                            // true.
                            if (FormParent.IsVisible && e.Cell.Field.GetType().Equals(typeof(NotEmptyField))
                                && string.IsNullOrEmpty(e.Cell.Value.ToString().Trim())
                                && this.Tag is bool && (bool)this.Tag)
                            {
                                CellValuePresenter cell = CellValuePresenter.FromCell(e.Cell);
                                if (cell != null)
                                {
                                    bool isReadOnly = false;
                                    if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                                    {
                                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                                        if (txt != null) isReadOnly = txt.IsReadOnly;
                                    }
                                    else
                                        isReadOnly = cell.Editor.IsReadOnly;

                                    // Because of short-circuit evaluation, the dialog appears only
                                    // when IsAsk is false. Example: IsAsk true leads to deletion
                                    // without a dialog; IsAsk false with the answer No also
                                    // deletes; the answer Yes restarts editing.
                                    if (isReadOnly == false)
                                        if (IsAsk || ExMessageBox.Show(-30, StartupBase.SysObj,
                                            "Có nhập tiếp không?", "",
                                            MessageBoxButton.YesNo, MessageBoxImage.Question,
                                            MessageBoxResult.No) == MessageBoxResult.No)
                                        {
                                            // xoa dong nay;
                                            DataRecord dr = e.Cell.Record as DataRecord;
                                            // The row deleted is the one at ActiveRecord.Index in
                                            // the DataView source, which assumes that DataSource
                                            // is a DataView whose order matches the grid's
                                            // records.
                                            if (dr.Index >= 0)
                                            {
                                                ((DataSource as DataView)[ActiveRecord.Index] as DataRowView).Row.Delete();
                                                // Deletion subscribers run at SystemIdle priority,
                                                // after the current deactivation and the deletion
                                                // have finished processing.
                                                if (_deleteHandle != null)
                                                {
                                                    Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)delegate
                                                        {
                                                            _deleteHandle(sender, null);
                                                        });
                                                }
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // Cancelling keeps the blank cell active. Restarting
                                            // edit mode and showing the lookup grid invites the
                                            // user to fill it in.
                                            e.Cancel = true;
                                            cellTypeCur.Editor.StartEditMode();
                                            if (cellTypeCur.Editor.GetType().Name.Equals("ControlHostEditor"))
                                            {
                                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellTypeCur.Editor as ControlHostEditor);
                                                if (txt != null) txt.IsShowGrid = true;
                                            }

                                        }
                                }


                            }
                            else if (cellTypeCur.Editor.GetType().Name.Equals("ControlHostEditor"))
                            {
                                // Validation runs only when the autocomplete text changed, is
                                // empty though empties are not allowed, or has no resolved
                                // RowResult.
                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellTypeCur.Editor as ControlHostEditor);
                                if (txt != null)
                                    if (this.Tag != null)
                                    {
                                        if (txt.IsDataChanged ||
                                            ((txt.AllowEmty == false && string.IsNullOrEmpty(txt.Text.Trim())) ||
                                            txt.RowResult == null))
                                        {
                                            // When Enter or Tab is held, the re-search is skipped
                                            // here because the key handlers do their own resolving
                                            // and navigation.
                                            if (this.Tag is bool && (bool)this.Tag &&
                                                Keyboard.IsKeyDown(Key.Return) == false &&
                                           Keyboard.IsKeyDown(Key.Tab) == false)
                                            {
                                                txt.SearchInit();
                                                // When the text is still invalid but a non-null
                                                // lookup value exists, the box falls back to that
                                                // value, trimmed when empty or wrong entries are
                                                // allowed.
                                                if (txt.RowResult != null && txt.CheckLostFocus() == false && txt.IsReadOnly == false && txt.RowResult[txt.FieldValue].Equals(DBNull.Value) == false)
                                                {
                                                    if (txt.AllowEmty || txt.AllowWrong)
                                                    {
                                                        txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                                    }
                                                    else
                                                        txt.Text = txt.RowResult[txt.FieldValue].ToString();
                                                }
                                            }

                                            // If the text is still invalid after the fallback,
                                            // cancelling the deactivation keeps the user in this
                                            // cell.
                                            if (txt.CheckLostFocus() == false)
                                            {
                                                e.Cancel = true;
                                                return;
                                            }
                                            else
                                            {
                                                // When valid, the dropdown is hidden and
                                                // PreviewEditModeEnded is raised at most once per
                                                // activation, with IsCalledEditMode as the guard.
                                                txt.IsShowGrid = false;

                                                if (IsCalledEditMode == false)
                                                {
                                                    if (_preEditModeEnded != null)
                                                        _preEditModeEnded(sender, new EditModeEndedEventArgs(e.Cell, cellTypeCur.Editor, true));
                                                    IsCalledEditMode = true;
                                                }
                                            }
                                        }
                                    }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Runs when focus enters from outside the grid, as judged by ControlFunction.IsRelated on
        /// the old focus. An empty grid with Tag true asks AddNewRecord for a first row, passing
        /// null arguments. If no usable cell is active, the first cell of the first record becomes
        /// active.
        /// </summary>
        private void DataGridView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (ControlFunction.IsRelated(this, e.OldFocus as DependencyObject) == false)
            {
                if (Records.Count == 0 && this.Tag != null && this.Tag is bool && (bool)this.Tag && _addNewRecordHandle != null)
                    _addNewRecordHandle(null, null);

                Cell cell = ActiveCell;
                if (cell == null || cell.Record.Index == -1)
                {

                    // This is skipped while the left mouse button is down, so a click that is
                    // bringing focus in chooses its own cell.
                    if (ActiveRecord == null && Records.Count > 0 && Mouse.LeftButton == MouseButtonState.Released)
                    {
                        Cell cell1 = (Records[0] as DataRecord).Cells[0];
                        ActiveCell = cell1;
                    }
                }
            }
        }
        /// <summary>
        /// Deletions run without the grid's built-in confirmation prompt; the row deletions in this
        /// class use their own dialog.
        /// </summary>
        private void DataGridView_RecordsDeleting(object sender, RecordsDeletingEventArgs e)
        {
            e.DisplayPromptMessage = false;
        }

        /// <summary>
        /// Stops keyboard focus from leaving the grid while the active cell holds an invalid
        /// autocomplete value or a blank required value. The first part repairs autocomplete text
        /// even when focus stays inside the grid. After that, only moves to an outside element are
        /// examined, and those commit the edit first.
        /// </summary>
        private void DataGridView_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsAlt = false;
            // OldActiveCell is null until a cell has been activated, so no check is done before
            // then.
            if (e.NewFocus == null || OldActiveCell == null)
                return;
            AutoCompleteTextBox txt = null;
            bool isRelated = ControlFunction.IsRelated(this, e.NewFocus as DependencyObject);
            // The old focus may be the cell presenter itself or an element inside it, in which
            // case ControlFunction.GetCellValuePresenter finds the enclosing presenter.
            CellValuePresenter cell = e.OldFocus.GetType().Name.Equals("CellValuePresenter") ? e.OldFocus as CellValuePresenter : ControlFunction.GetCellValuePresenter(e.OldFocus as DependencyObject);

            // Applies only to a changed autocomplete cell that is not a NotEmptyField. Required
            // fields are handled by the blank-value prompt further down.
            if (OldActiveCell.IsDataChanged && cell != null && cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                if (cell.Field.GetType().Equals(typeof(NotEmptyField)) == false)
                {
                    txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                    DependencyObject obj = e.NewFocus as DependencyObject;
                    // Moving to any part of the autocomplete control itself, such as its search
                    // grid, text box, buttons or refresh link, or anything inside the search grid,
                    // must not trigger the fallback. Otherwise picking from the dropdown would
                    // overwrite the text being picked.
                    if (obj != null && txt != null)
                        if (obj != txt.schGrid && obj != txt.TextInOutput && obj != txt.btnSearchThem && obj != txt.btnSearchSua &&
                            obj != txt.btnSearchChon && obj != txt.btnSearchXem && obj != txt.btnSearchField && obj != txt.hprefresh &&
                            ControlFunction.IsRelated(txt.schGrid, obj) == false)
                            if (txt.RowResult != null && txt.CheckLostFocus() == false && txt.IsReadOnly == false && txt.RowResult[txt.FieldValue].Equals(DBNull.Value) == false)
                            {
                                if (txt.AllowEmty || txt.AllowWrong)
                                {
                                    txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                }
                                else
                                    txt.Text = txt.RowResult[txt.FieldValue].ToString();
                            }

                }

            // Once focus stays within the grid, the cell-to-cell handlers take over, so the rest
            // applies only to focus leaving the grid.
            if (isRelated == true) return;

            if (cell == null || cell.Record.Index == -1)
            {
                return;
            }
            // Commits the pending edit so that the blank check below reads the cell's committed
            // value.
            ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            if (FormParent.IsVisible && cell.Field.GetType().Equals(typeof(NotEmptyField))
                && string.IsNullOrEmpty(cell.Value.ToString().Trim()))
            {
                bool isReadOnly = false;
                if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                    if (txt != null) isReadOnly = txt.IsReadOnly;
                }
                else
                    isReadOnly = cell.Editor.IsReadOnly;

                // Any answer other than Yes deletes the row, which also covers a dialog closed
                // without choosing.
                if (isReadOnly == false)
                    if (ExMessageBox.Show(-35, StartupBase.SysObj,
                        "Có nhập tiếp không?", "",
                        MessageBoxButton.YesNo, MessageBoxImage.Question,
                        MessageBoxResult.No) != MessageBoxResult.Yes)
                    {
                        // xoa dong nay;
                        ((DataSource as DataView)[ActiveRecord.Index] as DataRowView).Row.Delete();
                        if (_deleteHandle != null)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)delegate
                            {
                                _deleteHandle(sender, null);
                            });
                        }
                        return;
                    }
                    else
                    {
                        // Handling the event cancels the focus change. Edit mode and the dropdown
                        // are restored at Background priority, after the focus change has been
                        // rejected.
                        e.Handled = true;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                        {
                            cell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        });
                        if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                        {
                            txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                            if (txt != null)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                                {
                                    txt.IsShowGrid = true;
                                });

                                // Attaches a one-shot handler that swallows the next text input
                                // into the autocomplete box, so a keystroke made while answering
                                // the dialog is not typed into the cell.
                                txt.TextInOutput.PreviewTextInput += new TextCompositionEventHandler(TextInOutput_PreviewTextInput);
                            }
                        }
                    }

            }


            // The rest validates the active cell, which can differ from the cell that lost focus.
            // It applies only when that cell hosts an autocomplete editor.
            if (ActiveCell == null)
                return;
            CellValuePresenter cellTypeFocus = CellValuePresenter.FromCell(ActiveCell);
            if (cellTypeFocus.Editor.GetType().Name.Equals("ControlHostEditor") == false)
                return;
            txt = ControlFunction.GetAutoCompleteControl(cellTypeFocus.Editor as ControlHostEditor);


            if (txt == null)
                return;
            // Same fallback as in DataGridView_CellDeactivating, but SearchInit runs first and the
            // text is replaced with whatever RowResult holds afterwards.
            if (this.Tag != null && this.Tag is bool && (bool)this.Tag)
                if (Keyboard.IsKeyDown(Key.Return) == false &&
                                           Keyboard.IsKeyDown(Key.Tab) == false
                                           && txt.RowResult != null && txt.CheckLostFocus() == false && txt.IsReadOnly == false
                                           && txt.RowResult[txt.FieldValue].Equals(DBNull.Value) == false)
                {
                    txt.SearchInit();
                    if (txt.RowResult != null)
                    {
                        if (txt.AllowEmty || txt.AllowWrong)
                        {
                            txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                        }
                        else
                            txt.Text = txt.RowResult[txt.FieldValue].ToString();
                    }
                }


            // A valid autocomplete value lets focus leave. Otherwise the move is cancelled and the
            // text box turns red.
            if (txt.CheckLostFocus())
                return;

            e.Handled = true;
            txt.TextInOutput.Background = System.Windows.Media.Brushes.Red;

            // When the user clicked a tab header, the tab holding this grid is selected again so
            // that the invalid cell stays visible.
            if (e.NewFocus.GetType().Equals(typeof(TabItemEx)))
            {
                XamTabControl tab = (XamTabControl)ControlFunction.GetParentControl(this, typeof(XamTabControl));
                if (tab != null)
                {
                    TabItemEx tabitem = GetTabItemEx(this);
                    if (tabitem != null)
                        tab.SelectedItem = tabitem;
                }
            }
        }

        /// <summary>
        /// Walks up from the grid's logical Parent, then through visual parents, and returns the
        /// first TabItemEx, or subclass, that is the logical parent of a Grid, or Grid subclass, on
        /// that path. Returns null when no such pair exists, for example when the grid is not
        /// hosted inside a Grid directly within a tab item.
        /// </summary>
        public static TabItemEx GetTabItemEx(DataGridView drv)
        {
            DependencyObject parent = drv.Parent;
            while (parent != null)
            {
                if (parent.GetType().IsSubclassOf(typeof(Grid)) || parent.GetType().Equals(typeof(Grid)))
                {
                    DependencyObject grandParent = (parent as Grid).Parent;
                    if (grandParent != null)
                    {
                        if (grandParent.GetType().IsSubclassOf(typeof(TabItemEx)) ||
                            grandParent.GetType().Equals(typeof(TabItemEx)))
                        {
                            return grandParent as TabItemEx;
                        }
                    }
                }
                // Visual parents are used after the first step, while the TabItemEx test uses the
                // Grid's logical Parent.
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
        /// <summary>
        /// One-shot handler attached in DataGridView_PreviewLostKeyboardFocus. It eats one text
        /// input and then detaches itself.
        /// </summary>
        void TextInOutput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            (sender as TextBoxAutoComplete).PreviewTextInput -= new TextCompositionEventHandler(TextInOutput_PreviewTextInput);
        }
        /// <summary>
        /// Prepares navigation and edit start at key-down. The actual moves are made later in
        /// XamDataGrid_EditModeEnded or DataGridView_PreviewKeyUp. Also handles Ctrl+E for export
        /// and Ctrl+F for find, and records the Alt state and IsKeyDown.
        /// </summary>
        private void DataGridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Enter and Tab with no modifiers record the field they were pressed in, which the
            // key-up handler compares before prompting.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    if (ActiveCell != null)
                    {
                        CurrentFieldFocus = ActiveCell.Field.Name;

                        // Only Tab in an editing cell ends edit mode here, and for an autocomplete
                        // editor only when its value is valid. An invalid autocomplete value keeps
                        // the cell in edit mode, with NextField left false.
                        if (ActiveCell.IsInEditMode)
                            if (e.Key == Key.Tab)
                            {
                                NextField = false;
                                CellValuePresenter cell = CellValuePresenter.FromCell(ActiveCell);
                                if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {
                                    AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                                    if (txt != null && txt.CheckLostFocus())
                                    {
                                        // Re-searches when the text no longer matches the resolved
                                        // lookup value, so that RowResult reflects what was typed
                                        // before the edit ends.
                                        if (txt.RowResult == null || txt.Text.Trim() != txt.RowResult[txt.FieldValue].ToString().Trim())
                                        {
                                            txt.SearchInit();
                                        }
                                        // NextField must be set before the command, because ending
                                        // edit mode raises XamDataGrid_EditModeEnded, which reads
                                        // the flag.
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
                }
            }

            // An unmodified Tab is always handled at key-down, so the grid's default Tab movement
            // never runs and navigation comes only from this class.
            if (e.Key == Key.Tab)
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    e.Handled = true;
                }
            // Alt is recorded so that a Tab or Enter key-up arriving with Alt still in play is not
            // treated as navigation.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                IsAlt = true;
            }
            // With Tag true, letters, digits, number-pad digits, Subtract, and key-downs while
            // OemMinus or Oem2 is held start edit mode, so typing edits the active cell directly.
            if (this.Tag != null && this.Tag is bool && (bool)this.Tag)
            {
                if ((e.Key >= Key.A && e.Key <= Key.Z) ||
                    (e.Key >= Key.D0 && e.Key <= Key.D9 || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Subtract || Keyboard.IsKeyDown(Key.OemMinus) || Keyboard.IsKeyDown(Key.Oem2)))
                {
                    ExecuteCommand(DataPresenterCommands.StartEditMode);
                }
            }

            // Ctrl shortcuts require Ctrl alone; Ctrl plus Shift does not match
            // ModifierKeys.Control.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    // Ctrl+E asks for a file name and exports the grid as xls or xlsx through
                    // GridViewExporterControl. A cancelled dialog or an empty name exports
                    // nothing.
                    case Key.E:
                        string mPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        mPath = System.IO.Path.GetDirectoryName(mPath);
                        Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                        dlg.Title = "Save a file";
                        dlg.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
                        if (dlg.ShowDialog() == true && string.IsNullOrEmpty(dlg.FileName) == false)
                        {
                            GridViewExporterControl gve = new GridViewExporterControl();
                            gve.Export(this, dlg.FileName, true);
                        }

                        break;
                    // Ctrl+F shows one find window per grid, created on first use with this grid
                    // and the window icon. Later presses show it again or bring it to the front,
                    // and prefill the search text with the active cell's value.
                    case Key.F:
                        if (oFind == null)
                        {
                            oFind = new FrmFind(this);
                            if (FormParent != null)
                                oFind.Icon = FormParent.Icon;
                            oFind.Closing += new CancelEventHandler(oFind_Closing);
                        }

                        if (oFind.Visibility != Visibility.Visible)
                        {
                            oFind.Show();
                        }
                        else
                        {
                            oFind.Activate();
                        }
                        if (ActiveCell != null)
                        {
                            oFind.txtFind.Text = ActiveCell.Value.ToString();
                            oFind.txtFind.SelectAll();
                        }
                        break;
                }

            }

            // Marks that this grid saw the key-down, which DataGridView_PreviewKeyUp requires
            // before acting.
            IsKeyDown = true;
        }

        /// <summary>
        /// Keeps RecordNo and ColumnNo in step with the active cell and raises RecordChanged or
        /// ColumnChanged only for the parts that changed. Assigning the properties does not
        /// reactivate anything, because their setters return when the grid is already on that
        /// record or field.
        /// </summary>
        private void XamDataGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            Cell cell = ((XamDataGrid)sender).ActiveCell;
            if (cell == null)
                return;
            if (RecordNo != cell.Record.Index)
            {
                RecordNo = cell.Record.Index;
                if (_recordChangedHandle != null)
                    _recordChangedHandle(sender, e);
            }
            if (ColumnNo != cell.Field.Index)
            {
                ColumnNo = cell.Field.Index;
                if (_columnChangedHandle != null)
                    _columnChangedHandle(sender, e);
            }
        }

        /// <summary>
        /// Returns the index of the last field that is visible and has a non-zero resolved
        /// CellMaxWidth, or -1 when none qualifies. Example: with fields 0 to 4, where field 4 is
        /// hidden and field 3 is visible with width 480, it returns 3. This is the rightmost stop
        /// for all left-to-right navigation.
        /// </summary>
        private int GetLastIndexVisibleField()
        {
            int index = -1;

            // The loop stops at the first match from the end because the condition requires index
            // to still be -1.
            for (int i = FieldLayouts[0].Fields.Count - 1; index == -1 && i >= 0; i--)
            {
                if (FieldLayouts[0].Fields[i].Visibility == System.Windows.Visibility.Visible && FieldLayouts[0].Fields[i].CellMaxWidthResolved != 0)
                {
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Moves from a cell whose edit just ended to the next editable cell: further right in the
        /// same record, otherwise the first cell of the next record, asking AddNewRecord when the
        /// cell is in the last record. It stops without moving when the autocomplete value is
        /// invalid or Tag is null. A blank required cell instead prompts, and then deletes the row
        /// or resumes editing.
        /// </summary>
        private void NextCellAllowEdit(object sender, Cell cell)
        {
            DataGridView drv = sender as DataGridView;
            // kiem tra ô cũ có check đúng hay ko
            bool IsValid = true;
            // An autocomplete cell is invalid when its dropdown is open without focus on an
            // editable box, or when CheckLostFocus fails. The text box is painted red, but the
            // required-value prompt below still runs.
            CellValuePresenter cellTypeCur = CellValuePresenter.FromCell(cell);
            if (cellTypeCur != null && cellTypeCur.Editor.GetType().Name.Equals("ControlHostEditor"))
            {
                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellTypeCur.Editor as ControlHostEditor);
                if (txt != null)
                    if ((txt.IsShowGrid && txt.IsFocus == false && txt.IsReadOnly == false) || txt.CheckLostFocus() == false)
                    {
                        IsValid = false;
                        txt.TextInOutput.Background = System.Windows.Media.Brushes.Red;
                    }
            }

            if (this.Tag == null)
                return;
            // Unlike the other prompts, this one also treats a null cell value as blank.
            if (FormParent.IsVisible && cell.Field.GetType().Equals(typeof(NotEmptyField)))
            {
                if (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString().Trim()))
                {
                    if (this.Tag is bool && (bool)this.Tag)
                    {
                        CellValuePresenter cellzxc = CellValuePresenter.FromCell(cell);
                        if (cellzxc != null)
                        {
                            bool isReadOnly = false;
                            if (cellzxc.Editor.GetType().Name.Equals("ControlHostEditor"))
                            {
                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellzxc.Editor as ControlHostEditor);
                                if (txt != null)
                                    isReadOnly = txt.CanFocus() == false;
                            }
                            else
                                isReadOnly = cellzxc.Editor.IsReadOnly;

                            // A read-only blank required cell is neither prompted about nor
                            // deleted; control falls through to the validity check and normal
                            // navigation.
                            if (isReadOnly == false)
                            {
                                // IsAsk is set before the dialog, so a later
                                // DataGridView_CellDeactivating for this cell deletes the row
                                // without asking again unless editing restarts first.
                                IsAsk = true;
                                if (ExMessageBox.Show(-40, StartupBase.SysObj,
                                    "Có nhập tiếp không?", "",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question,
                                    MessageBoxResult.No) == MessageBoxResult.No)
                                {
                                    // xoa dong nay;
                                    DataRecord dr = cell.Record as DataRecord;
                                    // Deletes only when both the cell's record and the active
                                    // record are real rows and ActiveRecord.Index lies within the
                                    // DataView. Otherwise it falls through to navigation.
                                    if (dr.Index >= 0 && ActiveRecord.Index >= 0 && (DataSource as DataView).Count > ActiveRecord.Index)
                                    {
                                        ((DataSource as DataView)[ActiveRecord.Index] as DataRowView).Row.Delete();
                                        if (_deleteHandle != null)
                                        {
                                            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)delegate
                                              {
                                                  _deleteHandle(sender, null);
                                              });
                                        }
                                        return;
                                    }
                                }
                                else
                                {
                                    // When the user chooses to keep entering, editing restarts in
                                    // the same cell with the dropdown open, and navigation is
                                    // abandoned.
                                    cellTypeCur.Editor.StartEditMode();
                                    if (cellTypeCur.Editor.GetType().Name.Equals("ControlHostEditor"))
                                    {
                                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellTypeCur.Editor as ControlHostEditor);
                                        if (txt != null) txt.IsShowGrid = true;
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            if (IsValid == false)
                return;
            // When the cell is not in the last navigable field, the next stop is in the same
            // record. Otherwise it is in the next record.
            if (cell.Field.Index != GetLastIndexVisibleField())
            {
                try
                {
                    // GetLastIndexVisibleField is evaluated on every pass; the result stays the
                    // same unless fields change during the loop.
                    for (int i = cell.Field.Index + 1; i <= GetLastIndexVisibleField(); i++)
                    {
                        Cell cell1 = cell.Record.Cells[i];


                        if (cell1.Field.AllowEditResolved && FieldLayouts[0].Fields[i].Visibility == System.Windows.Visibility.Visible)
                        {
                            CellValuePresenter cell2 = CellValuePresenter.FromCell(cell1);
                            if (cell2 != null)
                            {
                                bool isReadOnly = false;
                                if (cell2.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {
                                    AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell2.Editor as ControlHostEditor);
                                    if (txt != null)
                                        isReadOnly = txt.CanFocus() == false;
                                }
                                else
                                    isReadOnly = cell2.Editor.IsReadOnly;

                                // A target must be editable at the field level, by resolved
                                // AllowEdit and by a Settings.AllowEdit of true or unset, and its
                                // editor must not be read-only. An autocomplete editor counts as
                                // read-only when CanFocus is false.
                                if (isReadOnly == false &&
                                    (cell2.Field.Settings.AllowEdit == true
                                    || cell2.Field.Settings.AllowEdit == null))
                                {
                                    drv.Focus();
                                    drv.ActiveCell = cell1;


                                    break;
                                }
                            }
                        }
                        // If no editable cell was found before the last navigable field, that
                        // field's cell is activated anyway. Example: from field 1, with fields 2
                        // and 3 read-only and 3 as the last, the cell in field 3 becomes active.
                        if (i == GetLastIndexVisibleField())
                        {
                            cell1 = cell.Record.Cells[i];
                            drv.Focus();
                            drv.ActiveCell = cell1;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                // In the last record, the handler decides whether a new record exists. A true
                // result activates the first cell of the record at index + 1, and failures there
                // are ignored.
                if ((cell.Record as DataRecord).Index == cell.DataPresenter.Records.Count - 1)
                {
                    try
                    {
                        if (_addNewRecordHandle != null && _addNewRecordHandle(sender, null))
                        {
                            DataRecord datarecord = cell.DataPresenter.Records[(cell.Record as DataRecord).Index + 1] as DataRecord;
                            cell.DataPresenter.ActiveCell = datarecord.Cells[0];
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
                        // Otherwise the first cell of the next record is activated, and any
                        // failure is shown to the user in a message box.
                        DataRecord datarecord = cell.DataPresenter.Records[(cell.Record as DataRecord).Index + 1] as DataRecord;
                        cell.DataPresenter.ActiveCell = datarecord.Cells[0];
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// After edit mode ends, raises PreviewEditModeEnded and, when Enter or Tab caused the end,
        /// moves to the next cell. For autocomplete cells the event is raised only when the value
        /// changed and is valid, and the baseline is then reset so the same change is not reported
        /// twice. A ControlHostEditor cell without an autocomplete control returns without
        /// navigating.
        /// </summary>
        private void XamDataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {

            try
            {
                CellValuePresenter cellTypeCur = CellValuePresenter.FromCell(e.Cell);
                AutoCompleteTextBox txt = cellTypeCur != null ? ControlFunction.GetAutoCompleteControl(cellTypeCur.Editor as ControlHostEditor) : null;
                // The editor type is matched by name, so other editors always raise
                // PreviewEditModeEnded, whether or not their value changed.
                if (cellTypeCur != null && cellTypeCur.Editor.GetType().Name.Equals("ControlHostEditor"))
                {
                    if (txt != null)
                    {
                        // A change means either the change flag is set or the text differs from
                        // the OldValue captured at activation or at the last report.
                        if (_preEditModeEnded != null)
                            if ((txt.IsDataChanged || txt.OldValue != txt.Text) && txt.CheckLostFocus())
                            {
                                _preEditModeEnded(sender, e);
                                IsCalledEditMode = true;
                                txt.IsDataChanged = false;
                                txt.OldValue = txt.Text;
                            }
                    }
                    else
                        return;
                }
                else
                {
                    if (_preEditModeEnded != null)
                        _preEditModeEnded(sender, e);
                }
                // Navigation follows only when Enter or Tab is physically held, or when NextField
                // was set by the Tab handling at key-down.
                if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Tab) || Keyboard.IsKeyDown(Key.Return) || NextField)
                {
                    if (ActiveRecord != null &&
                        Keyboard.Modifiers == ModifierKeys.None
                        )
                    {
                        // Clearing AllowNext tells the coming key-up not to navigate a second
                        // time, and NextField is consumed here.
                        AllowNext = false;
                        NextField = false;
                        // An invalid autocomplete value falls back to the non-null lookup value
                        // before moving on. Trimming applies when empty or wrong entries are
                        // allowed.
                        if (this.Tag != null && this.Tag is bool && (bool)this.Tag
                             && txt != null && txt.RowResult != null && txt.CheckLostFocus() == false && txt.IsReadOnly == false
                                            && txt.RowResult[txt.FieldValue].Equals(DBNull.Value) == false)
                        {
                            {
                                if (txt.AllowEmty || txt.AllowWrong)
                                {
                                    txt.Text = txt.RowResult[txt.FieldValue].ToString().Trim();
                                }
                                else
                                    txt.Text = txt.RowResult[txt.FieldValue].ToString();
                            }
                        }
                        try
                        {
                            if (e != null)
                            {
                                // Navigation failures are swallowed, so the edit end itself always
                                // completes.
                                NextCellAllowEdit(sender, e.Cell);
                                e.Handled = true;
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Performs key-up navigation within the grid: Tab and Enter move right or to the next row,
        /// Up and Down move along the same column, Left and Right are blocked on an unresolved
        /// lookup, and plus opens a numeric popup. Letter keys start editing. It runs only for
        /// key-ups paired with this grid's key-down and not already navigated by
        /// XamDataGrid_EditModeEnded. It always ends by setting AllowNext back to true.
        /// </summary>
        private void DataGridView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // goi sau preview keydown, sửa cái này chỉ trên dgv
            if (IsKeyDown == false)
                return;
            else
                IsKeyDown = false;
            DataGridView drv = sender as DataGridView;


            // The active cell is captured once. Later steps change ActiveCell, but the decisions
            // use this starting cell.
            Cell curCell = ActiveCell;
            if (curCell != null && AllowNext)
            {
                if (e.Key == Key.Tab || e.Key == Key.Return)
                {
                    // Tab is marked handled even when no move follows, so the default Tab
                    // behaviour never runs.
                    if (e.Key == Key.Tab)
                        e.Handled = true;
                    // With Alt or any modifier, nothing moves and AllowNext is reset before
                    // returning, since the final reset is bypassed.
                    if (IsAlt || Keyboard.Modifiers != ModifierKeys.None)
                    {
                        AllowNext = true;
                        return;
                    }
                    bool isValid = true;

                    // kiem tra cell hiện tại có đúng không
                    CellValuePresenter cellType = CellValuePresenter.FromCell(curCell);
                    // Autocomplete cells outside NotEmptyField are checked first. An invalid value
                    // sets IsFocus on the box and blocks the move.
                    if (this.Tag != null && this.Tag is bool && (bool)this.Tag)
                        if (cellType != null && cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                            if (curCell.Field.GetType().Equals(typeof(NotEmptyField)) == false)
                            {
                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellType.Editor as ControlHostEditor);
                                if (txt != null)
                                    if (txt.IsDataChanged ||
                                        ((txt.AllowEmty == false && string.IsNullOrEmpty(txt.Text.Trim())) ||
                                        txt.RowResult == null))
                                        if (txt.IsReadOnly == false &&
                                            txt.CheckLostFocus() == false)
                                        {
                                            txt.IsFocus = true;
                                            isValid = false;
                                        }
                            }

                    if (ActiveRecord != null)
                        if (this.Tag != null)
                        {
                            // A blank, editable required cell prompts only if it is still the
                            // field where Enter or Tab went down. If key-down handling already
                            // moved on, no prompt is shown.
                            if (FormParent.IsVisible && ActiveCell.Field.GetType().Equals(typeof(NotEmptyField))
                              && string.IsNullOrEmpty(ActiveCell.Value.ToString().Trim())
                              && this.Tag is bool && (bool)this.Tag)
                            {
                                CellValuePresenter cell = CellValuePresenter.FromCell(ActiveCell);
                                if (cell != null)
                                {
                                    bool isReadOnly = false;
                                    if (cell.Editor.GetType().Name.Equals("ControlHostEditor"))
                                    {
                                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                                        if (txt != null) isReadOnly = txt.IsReadOnly;
                                    }
                                    else
                                        isReadOnly = cell.Editor.IsReadOnly;

                                    if (isReadOnly == false && CurrentFieldFocus == ActiveCell.Field.Name)
                                    {
                                        if (ExMessageBox.Show(-45, StartupBase.SysObj,
                                            "Có nhập tiếp không?", "",
                                            MessageBoxButton.YesNo, MessageBoxImage.Question,
                                            MessageBoxResult.No) == MessageBoxResult.No)
                                        {
                                            // xoa dong nay;
                                            DataRecord dr = ActiveRecord as DataRecord;
                                            if (dr.Index >= 0)
                                            {
                                                ((DataSource as DataView)[ActiveRecord.Index] as DataRowView).Row.Delete();
                                                if (_deleteHandle != null)
                                                {
                                                    // After deletion, subscribers run and edit mode
                                                    // restarts at Background priority, once the current
                                                    // key processing is done.
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                                                        {
                                                            _deleteHandle(sender, null);
                                                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                        });
                                                }

                                                return;
                                            }
                                        }
                                        else
                                        {
                                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                            if (cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                                            {
                                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellType.Editor as ControlHostEditor);
                                                if (txt != null) txt.IsShowGrid = true;
                                            }
                                        }

                                    }
                                }

                            }
                            else
                                if (isValid == true)
                                {
                                    // chuyển sang next cell nếu có chọn
                                    if (curCell.Field.Index != GetLastIndexVisibleField())
                                    {
                                        // For an autocomplete cell, the edit-end handler is called
                                        // directly with a synthesized argument so that
                                        // PreviewEditModeEnded is raised for the cell being left.
                                        if (curCell.Field.AllowEditResolved && cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                                        {
                                            EditModeEndedEventArgs ex = new EditModeEndedEventArgs(curCell, cellType.Editor, true);
                                            XamDataGrid_EditModeEnded(this, ex);
                                        }
                                        try
                                        {
                                            // Scans right like NextCellAllowEdit, but also starts
                                            // edit mode before moving and stops without moving if
                                            // the record was deleted meanwhile, for example by a
                                            // prompt during the direct edit-end call.
                                            for (int i = curCell.Field.Index + 1; i <= GetLastIndexVisibleField(); i++)
                                            {
                                                Cell cell = curCell.Record.Cells[i];


                                                if (cell.Field.AllowEditResolved && FieldLayouts[0].Fields[i].Visibility == System.Windows.Visibility.Visible)
                                                {
                                                    CellValuePresenter cellTypeFocus = CellValuePresenter.FromCell(cell);
                                                    if (cellTypeFocus != null)
                                                    {
                                                        bool isReadOnly = false;
                                                        if (cellTypeFocus.Editor.GetType().Name.Equals("ControlHostEditor"))
                                                        {
                                                            AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellTypeFocus.Editor as ControlHostEditor);
                                                            if (txt != null)
                                                                isReadOnly = txt.CanFocus() == false;
                                                        }
                                                        else
                                                            isReadOnly = cellTypeFocus.Editor.IsReadOnly;

                                                        if (isReadOnly == false &&
                                                            (cellTypeFocus.Field.Settings.AllowEdit == true
                                                            || cellTypeFocus.Field.Settings.AllowEdit == null))
                                                        {
                                                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                            drv.Focus();
                                                            // A deleted record can remain in the record list
                                                            // with IsDeleted set, so activating a cell in it is
                                                            // skipped.
                                                            if (cell.Record.IsDeleted)
                                                                break;
                                                            drv.ActiveCell = cell;


                                                            break;
                                                        }
                                                    }

                                                }
                                                // As in NextCellAllowEdit, the last navigable
                                                // field's cell is the fallback target when nothing
                                                // editable was found before it.
                                                if (i == GetLastIndexVisibleField())
                                                {
                                                    curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                    cell = curCell.Record.Cells[i];
                                                    drv.Focus();
                                                    if (cell.Record.IsDeleted)
                                                        break;
                                                    drv.ActiveCell = cell;

                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.CatchMessage(ex);
                                        }
                                    }
                                    else
                                    {
                                        // From the last navigable field of the last record,
                                        // AddNewRecord is asked only when Tag is true. The handler
                                        // receives the current cell with a null editor, and a true
                                        // result moves to the first cell of the new record.
                                        if ((curCell.Record as DataRecord).Index == curCell.DataPresenter.Records.Count - 1)
                                        {
                                            try
                                            {
                                                if (this.Tag != null && _addNewRecordHandle != null && this.Tag is bool && (bool)this.Tag)
                                                {
                                                    EditModeEndedEventArgs ex = new EditModeEndedEventArgs(curCell, null, true);
                                                    if (_addNewRecordHandle(sender, ex))
                                                    {
                                                        curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                        DataRecord datarecord = curCell.DataPresenter.Records[(curCell.Record as DataRecord).Index + 1] as DataRecord;
                                                        curCell.DataPresenter.ActiveCell = datarecord.Cells[0];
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
                                                // From the last navigable field of any other record,
                                                // edit mode starts and the first cell of the next
                                                // record becomes active. Failures are shown in a
                                                // message box.
                                                curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                DataRecord datarecord = curCell.DataPresenter.Records[(curCell.Record as DataRecord).Index + 1] as DataRecord;
                                                ActiveCell = datarecord.Cells[0];
                                            }
                                            catch (Exception ex)
                                            {
                                                MessageBox.Show(ex.Message);
                                            }
                                        }
                                    }
                                }
                        }
                    // Enter and Tab key-ups are always marked handled, whether or not a move
                    // happened.
                    e.Handled = true;
                }
                else if (e.Key == Key.Up)
                {
                    // Up and Down share one rule: the cell must be in edit mode and its
                    // autocomplete value valid. With the dropdown open, the arrow belongs to the
                    // dropdown instead, which activates its first row if none is active and
                    // returns.
                    bool isValid = true;
                    // kiem tra cell hiện tại có đúng không
                    CellValuePresenter cellType = CellValuePresenter.FromCell(curCell);
                    if (this.Tag != null && this.Tag is bool && (bool)this.Tag)
                        if (cellType != null)
                        {
                            // A cell not in edit mode counts as invalid, so with Tag true, Up and
                            // Down do nothing until the cell is being edited.
                            if (!cellType.IsInEditMode)
                                isValid = false;
                            else
                                if (cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {
                                    AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellType.Editor as ControlHostEditor);
                                    if (txt != null)
                                        if (txt.IsShowGrid)
                                        {

                                            if (txt.schGrid.ActiveRecord == null && txt.schGrid.Records.Count > 0)
                                            {
                                                txt.schGrid.Records[0].IsActive = true;
                                            }
                                            // Returning here also skips the final AllowNext reset,
                                            // leaving it at its current value.
                                            return;
                                        }
                                        else
                                            if ((txt.CheckLostFocus() == false))
                                            {
                                                isValid = false;
                                            }

                                }
                        }

                    if (ActiveRecord != null)
                        if (this.Tag != null)
                        {
                            // The first record has nothing above it, so Up does nothing there.
                            if (isValid == true && curCell.Record.Index > 0)
                            {
                                if (curCell.Field.AllowEditResolved && cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {
                                    EditModeEndedEventArgs ex = new EditModeEndedEventArgs(curCell, cellType.Editor, true);
                                    XamDataGrid_EditModeEnded(this, ex);
                                }
                                try
                                {
                                    int fieldIndex = curCell.Field.Index;
                                    // Every cell in this scan belongs to the current field, so
                                    // AllowEditResolved has the same value on each pass. The first
                                    // pass either moves up one record or none does.
                                    for (int i = curCell.Record.Index - 1; i >= 0; i--)
                                    {
                                        Cell cell = (curCell.DataPresenter.Records[i] as DataRecord).Cells[fieldIndex];
                                        if (cell.Field.AllowEditResolved)
                                        {

                                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                            drv.Focus();
                                            if (cell.Record.IsDeleted)
                                                break;
                                            drv.ActiveCell = cell;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.CatchMessage(ex);
                                }
                            }
                        }
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    // Down uses the same validity rule as Up. The scan is bounded by the record
                    // count, so Down on the last record does nothing and does not ask for a new
                    // record.
                    bool isValid = true;
                    CellValuePresenter cellType = CellValuePresenter.FromCell(curCell);
                    if (this.Tag != null && this.Tag is bool && (bool)this.Tag)
                        if (cellType != null)
                        {
                            if (!cellType.IsInEditMode)
                                isValid = false;
                            else
                                if (cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {
                                    AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellType.Editor as ControlHostEditor);
                                    if (txt != null)
                                        if (txt.IsShowGrid)
                                        {

                                            if (txt.schGrid.ActiveRecord == null && txt.schGrid.Records.Count > 0)
                                            {
                                                txt.schGrid.Records[0].IsActive = true;
                                            }
                                            return;
                                        }
                                        else
                                            if ((txt.CheckLostFocus() == false))
                                            {
                                                isValid = false;
                                            }

                                }
                        }

                    if (ActiveRecord != null)
                        if (this.Tag != null)
                        {
                            if (isValid == true)
                            {
                                if (curCell.Field.AllowEditResolved && cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                                {
                                    EditModeEndedEventArgs ex = new EditModeEndedEventArgs(curCell, cellType.Editor, true);
                                    XamDataGrid_EditModeEnded(this, ex);
                                }

                                try
                                {
                                    int fieldIndex = curCell.Field.Index;
                                    // Scans downward in the current column. As with Up, the target
                                    // is the next record's cell in the same field when that field
                                    // is editable.
                                    for (int i = curCell.Record.Index + 1; i < curCell.DataPresenter.Records.Count; i++)
                                    {
                                        Cell cell = (curCell.DataPresenter.Records[i] as DataRecord).Cells[fieldIndex];
                                        if (cell.Field.AllowEditResolved)
                                        {

                                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                            drv.Focus();
                                            if (cell.Record.IsDeleted)
                                                break;
                                            drv.ActiveCell = cell;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.CatchMessage(ex);
                                }
                            }
                        }
                    e.Handled = true;
                }
                else if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    // Left and Right are marked handled while the autocomplete dropdown is open,
                    // or while its value is invalid and editable, so the arrow does not leave the
                    // cell. NotEmptyField cells are not checked here.
                    CellValuePresenter cellType = CellValuePresenter.FromCell(curCell);
                    if (this.Tag != null && this.Tag is bool && (bool)this.Tag)
                        if (cellType != null && cellType.Editor.GetType().Name.Equals("ControlHostEditor"))
                            if (curCell.Field.GetType().Equals(typeof(NotEmptyField)) == false)
                            {
                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellType.Editor as ControlHostEditor);
                                if (txt != null)
                                    if (txt.IsShowGrid || (txt.CheckLostFocus() == false && txt.IsReadOnly == false))
                                    {
                                        e.Handled = true;
                                    }
                            }
                }
                else if (e.Key == Key.F2 || e.Key == Key.OemPlus)
                {
                    // Only OemPlus without Shift acts. F2 enters this branch but does nothing. On
                    // a NumericTextBox editor with a popup and Tag true, the popup opens with
                    // empty text and takes focus.
                    if (e.Key == Key.OemPlus && Keyboard.IsKeyDown(Key.LeftShift) == false && Keyboard.IsKeyDown(Key.RightShift) == false)
                    {
                        CellValuePresenter cell = CellValuePresenter.FromCell(curCell);
                        if (this.Tag != null && this.Tag is bool && (bool)this.Tag && cell != null && cell.Editor.GetType().Name.Equals("NumericTextBox"))
                        {
                            NumericTextBox textbox = cell.Editor as NumericTextBox;
                            if (textbox.popup != null)
                            {
                                textbox.popup.txt.Text = string.Empty;
                                textbox.popup.IsOpen = true;
                                textbox.popup.txt.Focus();
                            }
                        }
                    }
                }
                else if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
                {
                    // Releasing Alt clears IsAlt after 1000 milliseconds, not at once, so an Enter
                    // or Tab released just after Alt still does not navigate. Each release starts
                    // its own one-shot timer.
                    DispatcherTimer t = new DispatcherTimer();
                    t.Tick += delegate(object timerSender, EventArgs timerArgs)
                    {
                        t.Stop();
                        IsAlt = false;
                    };
                    t.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                    t.Start();
                }
                else
                {
                    // The test reads the first character of the key's name, so any key whose name
                    // begins with a letter or digit starts editing, for example Key.Home gives
                    // 'H'. This happens only when the field allows editing.
                    if (Char.IsLetterOrDigit(e.Key.ToString(), 0) == true && curCell != null)
                        if (curCell.Field.AllowEditResolved)
                            curCell.DataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);

                }
            }
            // Resets the flag cleared by XamDataGrid_EditModeEnded so the next key press can
            // navigate again.
            AllowNext = true;
        }

        /// <summary>
        /// Binds the grid-wide default FieldSettings.AllowEdit to Obj.Value, so every field without
        /// its own AllowEdit setting follows that object's value while the binding is in place.
        /// </summary>
        public void BindingReSourceToAllowEdit(CodeValueBindingObject Obj)
        {
            Binding binding = new Binding();
            binding.Source = Obj;
            binding.Path = new PropertyPath("Value");
            BindingOperations.SetBinding(FieldSettings, FieldSettings.AllowEditProperty, binding);
        }
        #endregion
    }
}
