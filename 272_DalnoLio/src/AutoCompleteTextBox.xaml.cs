using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    /// <summary>
    /// Code box with a lookup list. ListID names the catalog row (dmdm, read through
    /// SysObject.GetDmdmInfo) that gives the table to look in (table_view), its code column (key),
    /// the columns shown (field / field2) and searched (field_search), a fixed filter, the sort
    /// order and the list size. The typed code is checked against the table when focus leaves the
    /// box; RowResult is the matching row. F5 or Down opens the list, which is searched as the
    /// user types; Enter or a double click takes the active row. Without a ListID the box is a
    /// plain text box.
    /// </summary>
    public partial class AutoCompleteTextBox : UserControl
    {
        public delegate void Text_Changed(object sender, TextChangedEventArgs e);
        public delegate void Lost_Focus(object sender, KeyboardFocusChangedEventArgs e);
        public delegate void Got_Focus(object sender, KeyboardFocusChangedEventArgs e);
        public delegate void Value_Changed();

        public event Text_Changed TextChanged;
        public new event Lost_Focus PreviewLostFocus;
        public new event Got_Focus PreviewGotFocus;
        /// <summary>Raised when a row is taken from the list or the code changes its row.</summary>
        public event Value_Changed ValueChanged;

        private readonly DmdmItem dmdm;
        private DataRow rowResult;
        private bool checking;

        public AutoCompleteTextBox()
        {
            InitializeComponent();
            IsTabStop = false;
            dmdm = new DmdmItem(this);
            AllowSetting = true;
            TextInOutput.PreviewKeyDown += TextInOutput_PreviewKeyDown;
            TextInOutput.PreviewLostKeyboardFocus += TextInOutput_PreviewLostKeyboardFocus;
            TextInOutput.PreviewGotKeyboardFocus += TextInOutput_PreviewGotKeyboardFocus;
            Loaded += AutoCompleteTextBox_Loaded;
        }

        #region Dependency properties
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));
        public static readonly DependencyProperty ListIDProperty = DependencyProperty.Register("ListID", typeof(string), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata("", OnListIDChanged));
        public static readonly DependencyProperty ListinfoProperty = DependencyProperty.Register("Listinfo", typeof(DataRow), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(null, OnListinfoChanged));
        public static readonly DependencyProperty SysObjProperty = DependencyProperty.Register("SysObj", typeof(SysLib.SysObject), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(null));
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata("", OnSearchSettingChanged));
        public static readonly DependencyProperty FilterAddProperty = DependencyProperty.Register("FilterAdd", typeof(string), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata("", OnSearchSettingChanged));
        public static readonly DependencyProperty FieldsShowProperty = DependencyProperty.Register("FieldsShow", typeof(string), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata("", OnSearchSettingChanged));
        public static readonly DependencyProperty FieldsSearchProperty = DependencyProperty.Register("FieldsSearch", typeof(string), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(""));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(false, OnIsReadOnlyChanged));
        public static readonly DependencyProperty IsFocusProperty = DependencyProperty.Register("IsFocus", typeof(bool), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(false, OnIsFocusChanged));
        public static readonly DependencyProperty AllowEmtyProperty = DependencyProperty.Register("AllowEmty", typeof(bool), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(true));
        public static readonly DependencyProperty AllowWrongProperty = DependencyProperty.Register("AllowWrong", typeof(bool), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(false));
        public static readonly DependencyProperty AllowSettingProperty = DependencyProperty.Register("AllowSetting", typeof(bool), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(true));
        public static readonly DependencyProperty CharacterCasingProperty = DependencyProperty.Register("CharacterCasing", typeof(CharacterCasing), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(CharacterCasing.Normal, (d, e) => ((AutoCompleteTextBox)d).TextInOutput.CharacterCasing = (CharacterCasing)e.NewValue));
        public static readonly DependencyProperty ParentControlProperty = DependencyProperty.Register("ParentControl", typeof(Window), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(null));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(null));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string ListID { get { return (string)GetValue(ListIDProperty); } set { SetValue(ListIDProperty, value); } }
        public SysLib.SysObject SysObj
        {
            get { return (SysLib.SysObject)GetValue(SysObjProperty) ?? StartupBase.SysObj; }
            set { SetValue(SysObjProperty, value); }
        }
        public string Filter { get { return (string)GetValue(FilterProperty); } set { SetValue(FilterProperty, value); } }
        public string FilterAdd { get { return (string)GetValue(FilterAddProperty); } set { SetValue(FilterAddProperty, value); } }
        /// <summary>Columns of the list, "name[:width]" separated by ';'. Empty: the catalog's.</summary>
        public string FieldsShow { get { return (string)GetValue(FieldsShowProperty); } set { SetValue(FieldsShowProperty, value); } }
        /// <summary>Columns searched, separated by ';'. Empty: the catalog's field_search.</summary>
        public string FieldsSearch { get { return (string)GetValue(FieldsSearchProperty); } set { SetValue(FieldsSearchProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        /// <summary>Setting it to true puts the keyboard focus in the box.</summary>
        public bool IsFocus { get { return (bool)GetValue(IsFocusProperty); } set { SetValue(IsFocusProperty, value); } }
        /// <summary>An empty code passes the check on leaving the box.</summary>
        public bool AllowEmty { get { return (bool)GetValue(AllowEmtyProperty); } set { SetValue(AllowEmtyProperty, value); } }
        /// <summary>A code that is not in the table passes the check on leaving the box.</summary>
        public bool AllowWrong { get { return (bool)GetValue(AllowWrongProperty); } set { SetValue(AllowWrongProperty, value); } }
        /// <summary>Whether the list offers its column setting button.</summary>
        public bool AllowSetting { get { return (bool)GetValue(AllowSettingProperty); } set { SetValue(AllowSettingProperty, value); } }
        public CharacterCasing CharacterCasing { get { return (CharacterCasing)GetValue(CharacterCasingProperty); } set { SetValue(CharacterCasingProperty, value); } }
        /// <summary>The window the box is in (set when it is loaded).</summary>
        public Window ParentControl { get { return (Window)GetValue(ParentControlProperty); } set { SetValue(ParentControlProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        /// <summary>
        /// The catalog row of ListID, read once from SysObj; null without a ListID or SysObj.
        /// </summary>
        public DataRow Listinfo
        {
            get
            {
                DataRow info = (DataRow)GetValue(ListinfoProperty);
                if (info != null || string.IsNullOrEmpty(ListID) || SysObj == null || DesignerProperties.GetIsInDesignMode(this)) return info;
                DataTable table = SysObj.GetDmdmInfo(ListID.Trim());
                if (table != null && table.Rows.Count > 0)
                {
                    info = table.Rows[0];
                    SetValue(ListinfoProperty, info);
                }
                return info;
            }
            set { SetValue(ListinfoProperty, value); }
        }
        #endregion

        #region Plain properties
        public bool SelectAllOnFocus { get; set; }
        /// <summary>The code when the box last took the focus or a row.</summary>
        public string OldValue { get; set; }
        /// <summary>The code was changed since the box took the focus.</summary>
        public bool IsDataChanged { get; set; }

        /// <summary>Whether the list is open.</summary>
        public bool IsShowGrid
        {
            get { return popup.IsOpen; }
            set { popup.IsOpen = value; }
        }

        /// <summary>
        /// The row of the table whose code is Text, looked up when first read after Text changed;
        /// null when there is none.
        /// </summary>
        public DataRow RowResult
        {
            get
            {
                if (rowResult == null && !string.IsNullOrEmpty(ListID) && !string.IsNullOrEmpty(Text))
                {
                    try { SearchInit(); }
                    catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
                }
                return rowResult;
            }
        }

        private string KeyField { get { return InfoValue("key"); } }
        private string TableView { get { return InfoValue("table_view"); } }
        #endregion

        #region Property callbacks
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = (AutoCompleteTextBox)d;
            DataRow row = box.rowResult;
            // A row taken from the list keeps matching while its code is shown.
            if (row != null && (box.KeyField == "" || !string.Equals(string.Format("{0}", row[box.KeyField]).Trim(), string.Format("{0}", e.NewValue).Trim(), StringComparison.OrdinalIgnoreCase)))
                box.rowResult = null;
            box.IsDataChanged = !string.Equals(box.OldValue ?? "", (string)e.NewValue ?? "");
        }

        private static void OnListIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = (AutoCompleteTextBox)d;
            box.SetValue(ListinfoProperty, null);
            box.rowResult = null;
            // The lot button is offered on the outgoing lot list when lots are managed.
            bool lot = string.Format("{0}", e.NewValue).Trim() == "dmlotxuat" && StartupBase.SysObj != null && Sys.Option.M_QL_LOT_CK == "1";
            box.btnSearchCalLot.Visibility = lot ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void OnListinfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = (AutoCompleteTextBox)d;
            box.dmdm.ListId = e.NewValue as DataRow;
            box.columnsBuilt = false;
            if (e.NewValue == null || StartupBase.SysObj == null) return;
            try { box.dmdm.SetEnableButton(); }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        private static void OnSearchSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = (AutoCompleteTextBox)d;
            box.columnsBuilt = false;
            if (box.IsShowGrid) box.SearchDataMain(box.Text);
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = (AutoCompleteTextBox)d;
            box.TextInOutput.IsReadOnly = (bool)e.NewValue;
            if ((bool)e.NewValue) box.IsShowGrid = false;
        }

        private static void OnIsFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = (AutoCompleteTextBox)d;
            if ((bool)e.NewValue && box.IsLoaded) box.FocusText();
        }
        #endregion

        #region Loading and language
        private void AutoCompleteTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (ParentControl == null) ParentControl = Window.GetWindow(this);
            if (IsFocus) FocusText();
            EditLanguage();
        }

        private void FocusText()
        {
            Dispatcher.BeginInvoke(new Action(() => TextInOutput.Focus()), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>Captions of the list's buttons in the current language.</summary>
        public void EditLanguage()
        {
            bool vie = StartupBase.IsVie;
            btnSearchChon.Content = vie ? "_Chọn" : "_Select";
            btnSearchXem.Content = vie ? "_Xem" : "_View";
            btnSearchThem.Content = vie ? "_Thêm" : "_Add";
            btnSearchCopy.Content = vie ? "Sa_o chép" : "_Copy";
            btnSearchSua.Content = vie ? "_Sửa" : "_Edit";
            btnSearchCalLot.Content = vie ? "_Tính lại tồn theo lô" : "_Recalculate stock by lot";
            lblSearchField.Text = (vie ? "Tìm theo: " : "Search by: ") + string.Join(", ", GetSearchFields());
        }

        /// <summary>Reads the catalog row again and rebuilds the list.</summary>
        public void ReLoadControl()
        {
            SetValue(ListinfoProperty, null);
            rowResult = null;
            columnsBuilt = false;
            DataRow info = Listinfo;
            if (info != null && info.Table.Columns.Contains("status") && info["status"].ToString().Trim() == "1" && AllowSetting)
                btnSearchField.Visibility = Visibility.Visible;
            EditLanguage();
            if (IsShowGrid) SearchDataMain(Text);
        }

        /// <summary>Refills the list with the first rows that pass the filter.</summary>
        public void EditFrameBrowseProvider()
        {
            if (Listinfo == null) return;
            LoadList("");
        }
        #endregion

        #region Filter and lookups
        /// <summary>
        /// The catalog's filter, Filter and FilterAdd joined with AND; "1=1" when all are empty.
        /// </summary>
        public string GetFilter()
        {
            string[] parts = new[] { InfoValue("filter"), Filter, FilterAdd }
                .Where(p => !string.IsNullOrEmpty(p) && p.Trim() != "").Select(p => "(" + p.Trim() + ")").ToArray();
            return parts.Length == 0 ? "1=1" : string.Join(" AND ", parts);
        }

        /// <summary>Decimals of a number format ("#,##0.00" gives 2).</summary>
        public static int GetFormatDecimal(string s)
        {
            return string.IsNullOrEmpty(s) ? 0 : Sys.Func.GetFormatDecimal(s);
        }

        /// <summary>
        /// Looks Text up in the table (code column = Text, within the filter) and keeps the row in
        /// RowResult; null when there is none.
        /// </summary>
        public void SearchInit()
        {
            rowResult = null;
            string code = (Text ?? "").Trim();
            if (code == "" || KeyField == "" || TableView == "") return;
            SqlCommand cmd = new SqlCommand(string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = @code AND ({2})", TableView, KeyField, GetFilter()));
            cmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = code;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) rowResult = ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// Checks the code when focus leaves the box. True when it may leave: read-only, empty and
        /// AllowEmty, found in the table, or AllowWrong. Otherwise the list opens on the text.
        /// </summary>
        public bool CheckLostFocus()
        {
            if (IsReadOnly || string.IsNullOrEmpty(ListID)) return true;
            string code = (Text ?? "").Trim();
            if (code == "")
            {
                if (AllowEmty) return true;
                StartSearch();
                return false;
            }
            DataRow row = RowResult;
            if (row != null)
            {
                string key = string.Format("{0}", row[KeyField]).Trim();
                if (key != Text) SetCurrentValue(TextProperty, key);
                return true;
            }
            if (AllowWrong) return true;
            StartSearch();
            return false;
        }

        /// <summary>Takes newRow as the box's row: its code goes into Text.</summary>
        public void ReloadData(DataRow NewRow)
        {
            if (NewRow == null) return;
            string key = KeyField != "" && NewRow.Table.Columns.Contains(KeyField) ? string.Format("{0}", NewRow[KeyField]).Trim() : Text;
            SetCurrentValue(TextProperty, key);
            rowResult = NewRow;
            if (ValueChanged != null) ValueChanged();
        }

        private string InfoValue(string column)
        {
            DataRow info = Listinfo;
            if (info == null || !info.Table.Columns.Contains(column) || info[column] == DBNull.Value) return "";
            return info[column].ToString().Trim();
        }

        private string[] SplitList(string value)
        {
            return (value ?? "").Split(';').Select(x => x.Trim()).Where(x => x != "").ToArray();
        }

        private string[] GetSearchFields()
        {
            string[] fields = SplitList(string.IsNullOrEmpty(FieldsSearch) ? InfoValue("field_search") : FieldsSearch);
            if (fields.Length == 0 && KeyField != "") fields = new[] { KeyField };
            return fields;
        }

        private string[] GetShowFields()
        {
            string show = FieldsShow;
            if (string.IsNullOrEmpty(show)) show = InfoValue(StartupBase.IsVie ? "field" : "field2");
            if (string.IsNullOrEmpty(show)) show = InfoValue("field");
            return SplitList(show);
        }
        #endregion

        #region The list
        private bool columnsBuilt;

        /// <summary>Opens the list on the rows that match the text typed so far.</summary>
        internal void StartSearch()
        {
            if (IsReadOnly || Listinfo == null) return;
            SearchDataMain(Text);
        }

        private void SearchDataMain(string text)
        {
            if (Listinfo == null) return;
            string search = (text ?? "").Trim();
            string lookup = search == "" ? "1=1" : Sys.Func.GetLookupFilter(InfoValue("lookup_pos"), search, GetSearchFields());
            LoadList(lookup);
            IsShowGrid = true;
            if (schGrid.Records.Count > 0) schGrid.ActiveRecord = schGrid.Records[0];
        }

        private void LoadList(string lookupFilter)
        {
            string[] show = GetShowFields();
            string[] names = show.Select(f => f.Split(':')[0].Trim()).ToArray();
            // The code column is always read, shown or not, so a chosen row gives its code.
            if (names.Length > 0 && KeyField != "" && !names.Any(n => string.Equals(n, KeyField, StringComparison.OrdinalIgnoreCase)))
                names = names.Concat(new[] { KeyField }).ToArray();
            string columns = names.Length == 0 ? "*" : string.Join(", ", names);
            string order = InfoValue("order").Replace(';', ',');
            int rows = Sys.Data.TryToInt(InfoValue("nrow"), 0);
            if (rows <= 0) rows = 50;
            string filter = GetFilter();
            if (!string.IsNullOrEmpty(lookupFilter) && lookupFilter != "1=1") filter = "(" + filter + ") AND " + lookupFilter;
            SqlCommand cmd = new SqlCommand(string.Format("SELECT TOP (@rows) {0} FROM {1} WHERE {2}{3}", columns, TableView, filter,
                order == "" ? "" : " ORDER BY " + order));
            cmd.Parameters.Add("@rows", SqlDbType.Int).Value = rows;
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable table = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            if (!columnsBuilt) BuildColumns(show);
            schGrid.DataSource = table.DefaultView;
        }

        private void BuildColumns(string[] show)
        {
            columnsBuilt = true;
            schGrid.FieldLayouts.Clear();
            if (show.Length == 0)
            {
                schGrid.FieldLayoutSettings.AutoGenerateFields = true;
                return;
            }
            schGrid.FieldLayoutSettings.AutoGenerateFields = false;
            FieldLayout layout = new FieldLayout();
            foreach (string item in show)
            {
                string[] parts = item.Split(':');
                Field field = new Field { Name = parts[0].Trim(), Label = parts[0].Trim() };
                double width;
                if (parts.Length > 1 && double.TryParse(parts[1], out width) && width > 0) field.Width = new FieldLength(width);
                field.Settings.AllowEdit = false;
                layout.Fields.Add(field);
            }
            schGrid.FieldLayouts.Add(layout);
        }

        private DataRow ActiveListRow()
        {
            DataRecord record = schGrid.ActiveRecord as DataRecord;
            DataRowView view = record == null ? null : record.DataItem as DataRowView;
            return view == null ? null : view.Row;
        }

        /// <summary>Takes the active row of the list and closes it.</summary>
        private void SelectActiveRow()
        {
            DataRow row = ActiveListRow();
            if (row == null) return;
            IsShowGrid = false;
            if (KeyField == "" || !row.Table.Columns.Contains(KeyField)) return;
            string key = string.Format("{0}", row[KeyField]).Trim();
            SetCurrentValue(TextProperty, key);
            rowResult = null;
            DataRow full = RowResult;
            IsDataChanged = true;
            if (ValueChanged != null) ValueChanged();
            TextInOutput.Focus();
            TextInOutput.SelectAll();
            if (full == null) rowResult = row;
        }

        /// <summary>Puts the keyboard focus in the inner text box.</summary>
        public void SetFocus()
        {
            TextInOutput.Focus();
        }

        private void MoveActiveRow(int step)
        {
            if (schGrid.Records.Count == 0) return;
            int index = schGrid.ActiveRecord == null ? -1 : schGrid.ActiveRecord.Index;
            index = Math.Max(0, Math.Min(schGrid.Records.Count - 1, index + step));
            schGrid.ActiveRecord = schGrid.Records[index];
        }

        private void btnSearchChon_Click(object sender, RoutedEventArgs e)
        {
            SelectActiveRow();
        }

        private void schGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectActiveRow();
        }
        #endregion

        #region Keyboard and focus
        /// <summary>Called by the inner text box for every change of its text.</summary>
        internal void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null) TextChanged(this, e);
            // While the list is open it follows the typing.
            if (IsShowGrid && TextInOutput.IsKeyboardFocused) SearchDataMain(TextInOutput.Text);
        }

        private void TextInOutput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsReadOnly || Listinfo == null) return;
            switch (e.Key)
            {
                case Key.F5:
                    StartSearch();
                    e.Handled = true;
                    break;
                case Key.Down:
                    if (IsShowGrid) MoveActiveRow(1); else StartSearch();
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (!IsShowGrid) return;
                    MoveActiveRow(-1);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (!IsShowGrid) return;
                    SelectActiveRow();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (!IsShowGrid) return;
                    IsShowGrid = false;
                    e.Handled = true;
                    break;
            }
        }

        private void TextInOutput_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus != null && ControlLib.ControlFunction.IsRelated(popup.Child, e.OldFocus as DependencyObject)) return;
            OldValue = Text;
            IsDataChanged = false;
            if (SelectAllOnFocus) Dispatcher.BeginInvoke(new Action(() => TextInOutput.SelectAll()), System.Windows.Threading.DispatcherPriority.Input);
            if (PreviewGotFocus != null) PreviewGotFocus(this, e);
        }

        private void TextInOutput_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving into the open list is not leaving the box.
            if (checking || (e.NewFocus != null && ControlLib.ControlFunction.IsRelated(popup.Child, e.NewFocus as DependencyObject))) return;
            // Focus going to another window (a message box) is not a decision about the code.
            Window target = e.NewFocus is DependencyObject ? Window.GetWindow((DependencyObject)e.NewFocus) : null;
            if (target != null && ParentControl != null && target != ParentControl) return;
            checking = true;
            try
            {
                if (!CheckLostFocus())
                {
                    e.Handled = true;
                    return;
                }
                IsShowGrid = false;
                if (IsDataChanged && rowResult != null && ValueChanged != null) ValueChanged();
                if (PreviewLostFocus != null) PreviewLostFocus(this, e);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            finally
            {
                checking = false;
            }
        }
        #endregion
    }
}
