/*
 * Builds SQL WHERE fragments from a grid of filter conditions, one grid row per column, that the
 * user fills with an operator and one or two values. On load, the stored procedure GetAdvFilter3
 * supplies the rows for filterID, and values are restored from a static snapshot that every
 * instance shares. The field chooser dialog can add, update or remove rows. _GenerateSQLString
 * first copies the grid table into that snapshot, then calls GetFilter, which groups conditions by
 * table using the semicolon-separated tableList and returns one AND-joined string per table
 * position. filterID must be set before Loaded, and tableList before GetFilter, because both are
 * read directly.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using Sql = DalnoLio.Sql;
using System.Windows.Media;
using LorlaNor;
using System.Collections;
using SysLib;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Globalization;
using System.Windows.Input;
using SmErrorLib;
using System.ComponentModel;
using DalnoLio.ControlLib;
using Infragistics.Windows.Helpers;
using System.Linq;
using Infragistics.Collections;
using System.Collections.Generic;

namespace SmReport4
{
    /// <summary>
    /// Interaction logic for ControlDetailFilter3.xaml
    /// </summary>
    public partial class ControlDetailFilter3
    {
        /// <summary>
        /// Static, so it is shared by every instance of this control and survives Unloaded. It
        /// holds the copy of the grid table taken in _GenerateSQLString, and LoadDataSource copies
        /// giatri1/giatri2 back from it, matching on filter_id, table_name and column_id.
        /// </summary>
        private static DataTable tblAdvSource = null;
        /// <summary>
        /// After Loaded, tb and xam2table refer to the same DataTable instance (tb = xam2table),
        /// and its DefaultView is the grid's data source.
        /// </summary>
        public DataTable tb=null, xam2table=null;
        public XamDataGrid GrdSearch=null;
        /// <summary>
        /// Second result table of GetAdvFilter3; here it is only held and then disposed on unload.
        /// </summary>
        private DataTable tbPhepToan=null;
        /// <summary>
        /// Static and shared. Every constructor call resets its separators to "." and "", so
        /// ConvertDataToSql formats 1234.5 as "1234.5" with no grouping, whatever the user's own
        /// culture is.
        /// </summary>
        public static CultureInfo enusCulture = new CultureInfo("en-US");

        public string sqlString;
        public bool IsChangeListFieldSearch = false;        
        public string strFilter = "";
        /// <summary>
        /// Semicolon-separated table names. A name's position is its slot in the GetFilter result,
        /// e.g. "ph81;ct81" puts ct81 conditions in slot 1. The default " " splits into one entry,
        /// giving a single slot.
        /// </summary>
        public string tableList = " ";
        /// <summary>
        /// Parallel arrays filled by GetFilter: arrStrTable[i] is the i-th tableList entry and
        /// arrStrFilter[i] is its condition text, or null when no row produced a condition.
        /// </summary>
        public string[] arrStrFilter, arrStrTable;                
        /// <summary>
        /// One flag shared by all numeric boxes in the grid. TextChanged sets it when the text is
        /// blank, and PreviewLostKeyboardFocus consumes it and resets it.
        /// </summary>
        private bool isNull = false;

        public static readonly DependencyProperty SysOProperty = DependencyProperty.Register("SysObj", typeof(SysObject), typeof(ControlDetailFilter3), new UIPropertyMetadata(null));
        /// <summary>
        /// When non-empty, GetFilter prefixes each column with it, e.g. alias "a" and column so_ct
        /// give "a.so_ct".
        /// </summary>
        public static readonly DependencyProperty TableAliasProperty = DependencyProperty.Register("TableAlias", typeof(string), typeof(ControlDetailFilter3), new UIPropertyMetadata(""));

        /// <summary>
        /// Changing this value looks the key up as a resource and applies the Style to group1. The
        /// empty default does not invoke the callback, because it only fires on change.
        /// </summary>
        public static readonly DependencyProperty GroupBoxStyleResourceKeyProperty = DependencyProperty.Register("GroupBoxStyleResourceKey", typeof(string), typeof(ControlDetailFilter3), new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(GroupBoxStyleResourceKeyChanged)));

        /// <summary>
        /// Set during Loaded from the has_advfilter3 value of the current menu command ("1" means
        /// true).
        /// </summary>
        public static readonly DependencyProperty IsEnableSelectFieldProperty = DependencyProperty.Register("IsEnableSelectField", typeof(bool), typeof(ControlDetailFilter3), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsShowCheckTableListProperty = DependencyProperty.Register("IsShowCheckTableList", typeof(bool), typeof(ControlDetailFilter3), new UIPropertyMetadata(true));
        public static readonly DependencyProperty filterIDProperty = DependencyProperty.Register("filterID", typeof(string), typeof(ControlDetailFilter3), new UIPropertyMetadata(""));
        public static readonly DependencyProperty tableNameProperty = DependencyProperty.Register("tableName", typeof(string), typeof(ControlDetailFilter3), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ParentWinProperty = DependencyProperty.Register("ParentWin", typeof(Window), typeof(ControlDetailFilter3), new UIPropertyMetadata(null));

        /// <summary>
        /// Releases what Loaded built. The grid is detached from its source before the tables are
        /// cleared and disposed, so it no longer shows them. The static tblAdvSource is left
        /// untouched, so restored values outlive this instance. Any failure is logged instead of
        /// being thrown.
        /// </summary>
        void ControlDetailFilter3_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Resources.Clear();
                SizeChanged -= _ControlDetailFilter_SizeChanged;

                BindingOperations.ClearAllBindings(this);
                xamDataGrid1.DataSource = null;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Dispose();
                }
                if (xam2table != null)
                {
                    xam2table.Clear();
                    xam2table.Dispose();
                }
                if (tbPhepToan != null)
                {
                    tbPhepToan.Clear();
                    tbPhepToan.Dispose();
                }
                GrdSearch = null;
            }
            catch (Exception ex1)
            {
                ErrorLog.CatchMessage(ex1);
            }
        }
        /// <summary>
        /// Always returns StartupBase.SysObj. The setter discards the value, and SysOProperty is
        /// never read or written here.
        /// </summary>
        public SysObject SysObj
        {
            get { return StartupBase.SysObj; }
            set { }
        }

        public string TableAlias
        {
            get { return (string)GetValue(TableAliasProperty); }
            set { SetValue(TableAliasProperty, value); }
        }
        public string GroupBoxStyleResourceKey
        {
            get { return (string)GetValue(GroupBoxStyleResourceKeyProperty); }
            set { SetValue(GroupBoxStyleResourceKeyProperty, value); }
        }
        /// <summary>
        /// FindResource throws when the key is not found, so an unknown key ends in the catch and a
        /// message box. A key that resolves to something other than a Style leaves group1
        /// unchanged.
        /// </summary>
        private static void GroupBoxStyleResourceKeyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ControlDetailFilter3 ctrl = sender as ControlDetailFilter3;
            try
            {
                Style s = ctrl.FindResource(args.NewValue) as Style;
                if (s != null) ctrl.group1.Style = s;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public bool IsEnableSelectField
        {
            get { return (bool)GetValue(IsEnableSelectFieldProperty); }
            set { SetValue(IsEnableSelectFieldProperty, value); }
        }

        public bool IsShowCheckTableList
        {
            get { return (bool)GetValue(IsShowCheckTableListProperty); }
            set { SetValue(IsShowCheckTableListProperty, value); }
        }

        public string filterID
        {
            get { return (string)GetValue(filterIDProperty); }
            set { SetValue(filterIDProperty, value); }
        }
        public string tableName
        {
            get { return (string)GetValue(tableNameProperty); }
            set { SetValue(tableNameProperty, value); }
        }
        public Window ParentWin
        {
            get { return (Window)GetValue(ParentWinProperty); }
            set { SetValue(ParentWinProperty, value); }
        }

        public ControlDetailFilter3()
        {
            InitializeComponent();
            // Mutates the shared static culture, which affects every instance and not only this
            // one.
            enusCulture.NumberFormat.NumberDecimalSeparator = ".";
            enusCulture.NumberFormat.NumberGroupSeparator = "";
        }

        private void ControlDetailFilterWin_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the database work in the designer, where no menu or connection is present.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            DataRow r = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
            IsEnableSelectField = (r["has_advfilter3"].ToString() == "1");

            // Needs both result tables. With fewer than two, the grid stays unbound and
            // _GenerateSQLString falls back to the static snapshot.
            DataSet ds = LoadDataSource();
            if (ds.Tables.Count < 2) return;
            tbPhepToan = ds.Tables[1];
            xam2table = ds.Tables[0];
            GrdSearch = xamDataGrid1;

            // Takes the first table out of the DataSet so that tb belongs to no DataSet.
            ds.Tables.Remove(xam2table);
            tb = xam2table;

            // For any language other than "V", the display columns are overwritten with their
            // second-language counterparts caption2 and ten_pt2 before binding.
            if (StartupBase.M_LAN.Equals("V") == false)
            {
                foreach (DataRow dr in tb.Rows)
                {
                    dr["caption"] = dr["caption2"];
                    dr["pheptoan"] = dr["ten_pt2"];
                }
            }

            xamDataGrid1.DataSource = tb.DefaultView;
        }

        // A read-only filter shows its conditions but lets no cell be edited and no field be added.
        public void SetReadonly(bool readOnly)
        {
            xamDataGrid1.FieldSettings.AllowEdit = !readOnly;
            btnChonTruong.IsEnabled = !readOnly;
        }

        /// <summary>
        /// If the grid has no DataView, it is rebound to the last snapshot's view. Otherwise a copy
        /// of its table becomes the new static snapshot, so a later LoadDataSource for the same
        /// filter_id restores these values. GetFilter then reads the grid records, not the
        /// snapshot.
        /// </summary>
        public void _GenerateSQLString()
        {
            DataView dv = xamDataGrid1.DataSource as DataView;
            if (dv == null) xamDataGrid1.DataSource = tblAdvSource.DefaultView;
            else tblAdvSource = dv.Table.Copy();

            strFilter = "";

            arrStrFilter = GetFilter();
        }

        /// <summary>
        /// Runs GetAdvFilter3 for filterID and adds empty giatri1/giatri2 columns to its first
        /// table. When a snapshot exists, it fills those columns from the snapshot for every
        /// showable row that has a match.
        /// </summary>
        private DataSet LoadDataSource()
        {
            DataTable tblFilter;
            DataSet ds = new DataSet();
            SqlCommand cmdFilter = new SqlCommand();
            cmdFilter.CommandText = "GetAdvFilter3";
            cmdFilter.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
            cmdFilter.CommandType = CommandType.StoredProcedure;

            ds = Sql.ExcuteReader(cmdFilter);
            tblFilter = ds.Tables[0];

            DataColumn tmpCol = tblFilter.Columns.Add("giatri1");
            tmpCol = tblFilter.Columns.Add("giatri2");

            if (tblAdvSource == null)
                return ds;

            tblAdvSource.DefaultView.Sort = "filter_id, table_name, column_id";

            if (ds.Tables.Count < 1)
                return ds;

            foreach (DataRow r in tblFilter.Rows)
            {
                // The cast requires showable to be a non-null boolean. Hidden rows keep empty
                // values.
                if(!(bool)r["showable"])
                {
                    continue;
                }
                //  Tim noi dung va gan vo
                DataRowView[] drArr = tblAdvSource.DefaultView.FindRows(new object[] { r["filter_id"], r["table_name"], r["column_id"] });

                // Rows that were not in the snapshot keep null values. Only the first match is
                // copied if the snapshot has duplicates.
                if (drArr.Length == 0)
                {
                    continue;
                }           

                r["giatri1"] = drArr[0]["giatri1"];
                r["giatri2"] = drArr[0]["giatri2"];

            }
            // Clears the sort so the shared snapshot view is left unsorted for other readers.
            tblAdvSource.DefaultView.Sort = "";
            return ds;
        }

        /// <summary>
        /// Opens the field chooser modally on a copy of tb, so cancelling leaves the grid
        /// untouched. If the dialog reports a change, rows with available = 1 are merged into the
        /// grid table by trimmed table_name and column_id: new keys are appended, and existing keys
        /// get seven columns updated while their entered values stay intact. Grid rows whose key is
        /// not among those available rows are then removed.
        /// </summary>
        private void btnChonTruong_Click(object sender, RoutedEventArgs e)
        {                     
            ChoseColumnUser3 x = new ChoseColumnUser3(null, filterID, tableList);
            x.xam2table = xam2table;
            x.tb = tb.Copy();
            x.ShowDialog();

            if (x.IsChange)
            {
                if (x.tb == null)
                    return;

                DataView dv = xamDataGrid1.DataSource as DataView;
                DataTable dt = dv.Table;
                // Snapshot of the rows before the merge. The removal loop iterates this array, so
                // rows appended below are never considered for removal, and removing from dt.Rows
                // does not disturb the enumeration.
                DataRow[] arr = dt.AsEnumerable().ToArray();
                
                // Commits the dialog's pending changes on its table before filtering it to
                // available rows.
                x.tb.AcceptChanges();
                x.tb.DefaultView.RowFilter = "available =1";
                // Materialised once. The removal pass matches grid rows against this fixed set of
                // available rows.
                DataRowView[] arr2 = x.tb.DefaultView.Cast<DataRowView>().ToArray();
                foreach (DataRowView r in x.tb.DefaultView)
                {
                    if (StartupBase.M_LAN.Equals("V") == false)
                    {
                        r["caption"] = r["caption2"];
                    }

                    DataRow foundInfo = System.Linq.Enumerable.FirstOrDefault(arr, row => row["table_name"].ToString().Trim() == r["table_name"].ToString().Trim() && row["column_id"].ToString().Trim() == r["column_id"].ToString().Trim());
                    // It didn't exist, so add it to local
                    if (foundInfo == null)
                    {
                        // ItemArray copies values by position, so the dialog's table must keep the
                        // same column order as the grid table. tb.Copy() starts it with the same
                        // schema.
                        dt.Rows.Add(r.Row.ItemArray);
                    }
                    else
                    {
                        foundInfo["caption"] = r["caption"];
                        foundInfo["orders"] = r["orders"];
                        foundInfo["ma_dm"] = r["ma_dm"];
                        foundInfo["available"] = r["available"];
                        foundInfo["showable"] = r["showable"];
                        foundInfo["ma_pt"] = r["ma_pt"];
                        foundInfo["pheptoan"] = r["pheptoan"];
                    }
                }

                foreach (DataRow r in arr)
                {
                    DataRowView foundInfo = System.Linq.Enumerable.FirstOrDefault(arr2, row => row["table_name"].ToString().Trim() == r["table_name"].ToString().Trim() && row["column_id"].ToString().Trim() == r["column_id"].ToString().Trim());
                    if (foundInfo == null)
                        dt.Rows.Remove(r);
                }
                // The grid is bound to tb.DefaultView, which is dt.DefaultView, so this reorders
                // the visible rows by orders.
                dt.DefaultView.Sort = "orders";
                dt.AcceptChanges();
       
                ArrayList l = GetChildsByType(xamDataGrid1, typeof(AutoCompleteTextBox));
                // This applies only when the grid hosts autocomplete boxes. The host window width
                // is changed by one and restored while _ControlDetailFilter_SizeChanged is
                // attached, and the handler is detached afterwards so ordinary resizes do not
                // reload the boxes.
                if (l.Count > 0)
                {
                    Form win1 = (Form)Form.FindParent<Window>(this);
                    SizeChanged += _ControlDetailFilter_SizeChanged;
                    win1.Width += 1;
                    win1.Width -= 1;
                    SizeChanged -= _ControlDetailFilter_SizeChanged;
                }
            }
        }
        /// <summary>
        /// Returns the position of the first tableList entry equal to tableName after trimming, or
        /// -1 if there is none. The list is lower-cased but tableName is not, so callers pass it
        /// lower-cased: with "Ph81; Ct81", "ct81" gives 1.
        /// </summary>
        private int GetTableIndex(string tableName)
        {
            string[] arrStrTable = tableList.ToLower().Trim().Split(';');
            for (int i = 0; i < arrStrTable.Length; i++)
            {
                if (arrStrTable[i].Trim().ToLower().Equals(tableName))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a depth-first text dump of the visual tree below rootObj, one element per line,
        /// with one dash per level. Children of the root are prefixed with level dashes, so a call
        /// with level 0 gives the first level no dash and the next level "-".
        /// </summary>
        public string GetVisualTree(DependencyObject rootObj, int level)
        {
            string result = "";
            string space = "";
            for (int i = 0; i < level; i++) space += "-";

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rootObj); i++)
            {
                DependencyObject childElement = VisualTreeHelper.GetChild(rootObj, i);

                result = result + space + childElement.ToString() + "\n";

                result += GetVisualTree(childElement, level + 1);
            }
            return result;
        }

        /// <summary>
        /// Depth-first, with each element listed before its descendants. The type test is exact, so
        /// subclasses of _type are not returned, and rootObj itself is never included.
        /// </summary>
        public ArrayList GetChildsByType(DependencyObject rootObj, Type _type)
        {
            ArrayList al = new ArrayList();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rootObj); i++)
            {
                DependencyObject childElement = VisualTreeHelper.GetChild(rootObj, i);
                if (childElement.GetType().Equals(_type))
                    al.Add(childElement);

                al.AddRange(GetChildsByType(childElement, _type));
            }

            return al;
        }

        private void autoBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Each time an autocomplete box loads, the first ScrollViewer under the grid gets a
            // permanently visible horizontal scrollbar.
            ScrollViewer sv1 = Infragistics.Windows.Utilities.GetDescendantFromType(xamDataGrid1, typeof(ScrollViewer), false) as ScrollViewer;
            sv1.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            AutoCompleteTextBox box = sender as AutoCompleteTextBox;
        }

        /// <summary>
        /// Cancels spin up and spin down commands, so the date editor never steps its value by
        /// spinning.
        /// </summary>
        private void dateEditor_ExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            if (e.Command == MaskedEditorCommands.SpinDown)
                e.Cancel = true;
            if (e.Command == MaskedEditorCommands.SpinUp)
                e.Cancel = true;
        }
        /// <summary>
        /// For each autocomplete box in the grid, pushes its bound ListID and Filter values to
        /// their sources, or clears Filter when it has no binding. It then empties FieldsSearch and
        /// FieldsShow and reloads the box. An exception stops the loop and leaves the remaining
        /// boxes unreloaded.
        /// </summary>
        private void ReloadAllAutoTextControl()
        {
            try
            {
                ArrayList l = GetChildsByType(xamDataGrid1, typeof(AutoCompleteTextBox));
                for (int i = 0; i < l.Count; i++)
                {
                    AutoCompleteTextBox ctrl = l[i] as AutoCompleteTextBox;
                    BindingExpression expression = ctrl.GetBindingExpression(AutoCompleteTextBox.ListIDProperty);
                    if (expression != null) expression.UpdateSource();
                    expression = ctrl.GetBindingExpression(AutoCompleteTextBox.FilterProperty);
                    if (expression != null) expression.UpdateSource();
                    else ctrl.Filter = string.Empty;

                    ctrl.FieldsSearch = string.Empty;
                    ctrl.FieldsShow = string.Empty;
                    ctrl.ReLoadControl();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void _ControlDetailFilter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ReloadAllAutoTextControl();
        }

        private void xamDataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            // Cell-level handling needs a non-empty grid with an active cell and an active record.
            // The Ctrl+T check below runs regardless.
            if (grid.Records.Count > 0 && grid.ActiveCell != null && grid.ActiveRecord != null)
            {
                if (e.Key.Equals(Key.Return))
                {
                    // Queued at Background priority, so the move happens after the grid has
                    // finished handling the Return key itself.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                new Action(() =>
                                           {
                                               MoveNext(grid);
                                           }));
                }
                String columnName = "";
                if (e.Key == Key.Return && xamDataGrid1.ActiveCell != null)
                    columnName = xamDataGrid1.ActiveCell.Field.Name;
                // Letters and digits start edit mode first, so the typed key reaches the cell
                // editor instead of being taken by the grid.
                if (((e.Key >= Key.A && e.Key <= Key.Z) || (e.Key >= Key.D0 && e.Key <= Key.D9)
                    || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)))
                {
                    xamDataGrid1.ExecuteCommand(DataPresenterCommands.StartEditMode);
                }

                // Any other non-arrow, non-Return key also opens the editor, but only on the
                // pheptoan column.
                if (!(e.Key.Equals(Key.Up) || e.Key.Equals(Key.Down) || e.Key.Equals(Key.Left) || e.Key.Equals(Key.Right) || e.Key.Equals(Key.Return)))
                {
                    columnName = xamDataGrid1.ActiveCell.Field.Name;
                    if (columnName.Equals("pheptoan"))
                        xamDataGrid1.ExecuteCommand(DataPresenterCommands.StartEditMode);
                }
            }

            // Keyboard.IsKeyDown reads the current key state, so this fires on any key press while
            // Ctrl and T are both held. It builds the filters and shows each table's condition.
            // Both arrays come from splitting tableList, so their lengths match.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && Keyboard.IsKeyDown(Key.T))
            {
                _GenerateSQLString();
                string s1 = "";
                for (int i = 0; i < arrStrFilter.Length; i++)
                    s1 += "\n Filter  " + arrStrTable[i] + " =      " + arrStrFilter[i];
                MessageBox.Show(s1);
            }
        }
        /// <summary>
        /// Moves the active cell for Enter. Below field index 3, it steps one field right when
        /// ma_pt is "between" or the field is not index 2. Otherwise it jumps to cell 1 of the next
        /// record, wrapping to the first record. For example, at field 2 with "=" on the last
        /// record, it goes to record 0, cell 1. From field 3 or beyond, it always goes to the next
        /// record's cell 1, with the same wrap.
        /// </summary>
        void MoveNext(XamDataGrid grid)
        {
            int column = grid.ActiveCell.Field.Index;
            int row = grid.ActiveRecord.Index;
            int ptindex;
            int count = 3;
            string ptType = "";

            if (grid.ActiveRecord == null) return;
            
            DataRecord record = grid.ActiveRecord as DataRecord;
            DataRowView drview = record.DataItem as DataRowView;
           
            if (grid.ActiveCell.Field.Index < count)
            {
                ptindex = grid.ActiveCell.Field.Index + 1;
              
                ptType = drview["data_type"].ToString();               
                

                if (drview["ma_pt"].ToString().Trim().ToLower().Equals("between") || column != 2)
                    grid.ActiveCell = record.Cells[ptindex];
                else
                {
                    if (row + 1 < grid.Records.Count)
                        grid.ActiveCell = (grid.Records[row + 1] as DataRecord).Cells[1];
                    else
                        grid.ActiveCell = (grid.Records[0] as DataRecord).Cells[1];
                }
            }
            else
            {
                if (grid.ActiveRecord.Index < grid.Records.Count - 1)
                {
                    grid.ActiveRecord = grid.Records[grid.ActiveRecord.Index + 1];
                    grid.ActiveCell = (grid.ActiveRecord as DataRecord).Cells[1];
                }
                else grid.ActiveCell = (grid.Records[0] as DataRecord).Cells[1];
            }
        }
        /// <summary>
        /// Reloads the box's Text from its binding source once the box is in the tree, so it shows
        /// the row's current value.
        /// </summary>
        private void txtPhepToan_Loaded(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox ctrl = sender as AutoCompleteTextBox;
            ctrl.GetBindingExpression(AutoCompleteTextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// After the pheptoan cell is edited, copies the chosen operator code pt into ma_pt, which
        /// is the value GetFilter switches on. Deleted or detached result rows are ignored because
        /// their columns cannot be read. Choosing "is emptied" also clears both value cells.
        /// </summary>
        private void xamDataGrid1_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            string columnName = e.Cell.Field.Name;
            switch (columnName)
            {
                case "pheptoan":
                    DataRecord record = e.Cell.Record;
                    DataRowView drview = record.DataItem as DataRowView;

                    AutoCompleteTextBox cbo = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    if (cbo.RowResult == null)
                        return;
                    DataRow dr = cbo.RowResult;
                    if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached) return;

                    record.Cells["ma_pt"].Value = dr["pt"];
              
                    switch (dr["pt"].ToString().Trim().ToLower())
                    {
                        case "is emptied":
                            record.Cells["giatri1"].Value = record.Cells["giatri2"].Value = DBNull.Value;                           
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If a box's cached Listinfo belongs to a different ma_dm than its current ListID, the
        /// cached list state is dropped and the box reloads before it takes focus. When the ma_dm
        /// values match, nothing changes.
        /// </summary>
        private void autoBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox ctrl = sender as AutoCompleteTextBox;
            if (ctrl != null && !string.IsNullOrEmpty(ctrl.ListID))
            {
                if (ctrl.Listinfo != null)
                {
                    if (!ctrl.Listinfo["ma_dm"].ToString().Trim().Equals(ctrl.ListID.Trim()))
                    {
                        ctrl.Listinfo = null;
                        ctrl.FieldsSearch = "";
                        ctrl.FieldsShow = "";
                        ctrl.Filter = "";
                        ctrl.ReLoadControl();
                        ctrl.EditFrameBrowseProvider();
                    }
                }

            }
        }

        private void numericBox_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            NumericTextBox numericBox = sender as NumericTextBox;
            // Blank or whitespace-only text marks the value for clearing on focus loss.
            isNull = string.IsNullOrEmpty(numericBox.Text.Trim());
        }

        private void numericBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (isNull)
            {
                // Queued at ApplicationIdle, so it runs after work already queued at higher
                // priority and the DBNull value is the one left in the box. The flag is reset at
                // once, not inside the queued action.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                               new Action(() =>
                               {
                                   NumericTextBox numericBox = sender as NumericTextBox;
                                   numericBox.Value = DBNull.Value;
                               }));
                isNull = false;

            }
        }

        /// <summary>
        /// For rows whose column_id is so_ct or so_ct0, right-aligns the first XamTextEditor hosted
        /// in both the giatri1 and giatri2 cells whenever a cell of that row is activated.
        /// </summary>
        private void xamDataGrid1_CellActivated(object sender, Infragistics.Windows.DataPresenter.Events.CellActivatedEventArgs e)
        {
            if (xamDataGrid1.ActiveCell == null) return;
            Cell cell = xamDataGrid1.ActiveCell;
            DataRecord record = cell.Record;
            DataRowView drview = record.DataItem as DataRowView;
            string columnid = drview["column_id"].ToString();
            if (columnid == "so_ct" || columnid == "so_ct0")
            {
                XamTextEditor txtCtrl;
                CellValuePresenter valuePresenter = CellValuePresenter.FromCell(record.Cells["giatri1"]);
                ControlHostEditor obj = valuePresenter.Editor as ControlHostEditor;
                ArrayList l = GetChildsByType(obj, typeof(XamTextEditor));
                if (l.Count > 0)
                {
                    txtCtrl = l[0] as XamTextEditor;
                    txtCtrl.TextAlignment = TextAlignment.Right;
                }

                valuePresenter = CellValuePresenter.FromCell(record.Cells["giatri2"]);
                obj = valuePresenter.Editor as ControlHostEditor;
                l = GetChildsByType(obj, typeof(XamTextEditor));
                if (l.Count > 0)
                {
                    txtCtrl = l[0] as XamTextEditor;
                    txtCtrl.TextAlignment = TextAlignment.Right;
                }
            }
        }

        // Tao cau lenh where tu filter
        public string[] GetFilter()
        {
            #region
            string phepToan = "", tableName = "", columnId = "", dataType = "", sVal1 = "", sVal2 = "";
            #endregion

            // Each grid record becomes one predicate in the slot of its table, and each predicate
            // ends in " AND ". Records are skipped when their table is not in tableList, ma_pt is
            // empty, or giatri1 is blank for any operator except "is emptied". Slots that receive
            // nothing stay null.
            arrStrTable = tableList.Split(';');
            int count = arrStrTable.Length;
            string[] arrStr = new string[count];
            

            for (int i = 0; i < xamDataGrid1.Records.Count; i++)
            {
                DataRecord record = xamDataGrid1.Records[i] as DataRecord;
                CellCollection cells = record.Cells;
                DataRowView drview = record.DataItem as DataRowView;
                string ptName = drview["pheptoan"].ToString().Trim().ToLower();
                
                columnId = drview["column_id"].ToString().Trim();
                dataType = drview["data_type"].ToString();
                phepToan = drview["ma_pt"].ToString().Trim().ToLower();
                // Single quotes are doubled here, for the LIKE and text IN branches that embed
                // sVal1 directly. Other branches rebuild the value through ConvertDataToSql.
                sVal1 = drview["giatri1"].ToString().Trim().Replace("'", "''");
                int ptIndex = GetTableIndex(drview["table_name"].ToString().Trim().ToLower());
                if (ptIndex == -1 || phepToan == "") continue;

                if (sVal1 == "" && phepToan != "is emptied") continue;

                // ma_vv_me is not compared as a column. It becomes a ma_vv IN subquery over
                // GetChildrenProjectsOf with the entered value.
                if (columnId == "ma_vv_me")
                {
                    arrStr[ptIndex] += " ma_vv IN (SELECT ma_vv FROM GetChildrenProjectsOf('" + sVal1 + "')) AND ";
                    continue;
                }
                // From here on, tableName holds the column expression (optionally alias-prefixed),
                // not a table name.
                columnId = tableName = drview["column_id"].ToString().Trim();

                if (!string.IsNullOrEmpty(TableAlias))
                    tableName = TableAlias + "." + tableName;
                switch (phepToan)
                {
                    case "between":
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        sVal2 = ConvertDataToSql(drview["giatri2"], dataType, cells["giatri2"]);

                        // Numeric values arrive quoted, so values 10 and 20 on column c give " c
                        // BETWEEN '10' AND '20' AND ". Types other than datetime and numeric use a
                        // >= and <= pair instead.
                        switch (dataType)
                        {
                            case "datetime":
                            case "numeric":
                                arrStr[ptIndex] += string.Format(" {0} BETWEEN {1} AND {2} AND ", tableName, sVal1, sVal2);
                                break;
                            default:
                                arrStr[ptIndex] += string.Format(" {0} >= {1} AND {0} <= {2} AND ", tableName, sVal1, sVal2);
                                break;
                        }
                        break;
                    case ">=":
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        switch (dataType)
                        {
                            default:
                                // Columns starting with so_ct are compared on trimmed text, so
                                // padded stored values still match.
                                if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                                arrStr[ptIndex] += string.Format("{0} >= {1} AND ", tableName, sVal1);
                                break;
                        }
                        break;
                    case "<=":
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        switch (dataType)
                        {
                            default:
                                if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                                arrStr[ptIndex] += string.Format("{0} <= {1} AND ", tableName, sVal1);
                                break;
                        }
                        break;
                    case "in":
                        if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                        // The datetime case appends nothing, so IN on a date column adds no
                        // condition.
                        switch (dataType)
                        {
                            case "datetime":
                                break;
                            case "numeric":
                                // Numeric lists keep only digits, '.', ',' and '-', e.g. "1, 2;3"
                                // becomes "1,23".
                                sVal1 = KeepNumericListChars(sVal1);
                                arrStr[ptIndex] += string.Format(" {0} IN ({1}) AND ", tableName, sVal1);
                                break;
                            case "text":
                                // Text lists have each comma expanded to "', '", so "a,b" gives IN
                                // ('a', 'b'). A space typed after a comma stays inside the next
                                // value, so "a, b" gives 'a' and ' b'.
                                sVal1 = sVal1.Replace(",", "', '");
                                arrStr[ptIndex] += string.Format(" {0} IN ('{1}') AND ", tableName, sVal1);                                
                                break;                                
                        }
                        break;
                    case "is emptied":
                        // Emptiness depends on the type: dates must be NULL, numbers NULL or 0,
                        // text NULL or ''. Any other type counts NULL or all-blank as empty.
                        switch (dataType)
                        {
                            case "datetime":
                                arrStr[ptIndex] += string.Format(" {0} IS NULL AND ", tableName);
                                break;
                            case "numeric":
                                arrStr[ptIndex] += string.Format(" ISNULL({0}, 0) = 0 AND ", tableName);
                                break;
                            case "text":
                                arrStr[ptIndex] += string.Format(" ISNULL({0}, '') = '' AND ", tableName);
                                break;
                            default:
                                arrStr[ptIndex] += string.Format(" ({0} IS NULL OR datalength(rtrim({0}))=0) AND ", tableName);
                                break;
                        }
                        break;
                    case "startswith":
                    case "starts with":
                        // The LIKE branches embed the quote-doubled giatri1 in an N'' literal with
                        // % on the matching side, e.g. "ab" with startswith gives c LIKE N'ab%'.
                        arrStr[ptIndex] += string.Format(" {0} LIKE N'{1}%' AND ", tableName, sVal1);
                        break;
                    case "endswith":
                    case "ends with":
                        arrStr[ptIndex] += string.Format(" {0} LIKE N'%{1}' AND ", tableName, sVal1);
                        break;
                    case "like":
                        arrStr[ptIndex] += string.Format(" {0} LIKE N'%{1}%' AND ", tableName, sVal1);
                        break;
                    case "not like":
                    case "notlike":
                        arrStr[ptIndex] += string.Format(" {0} NOT LIKE N'%{1}%' AND ", tableName, sVal1);
                        break;
                    case "=":
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                        arrStr[ptIndex] += string.Format("{0} = {1} AND ", tableName, sVal1);
                        break;
                    // "#" is the not-equal operator and produces != against the converted value.
                    case "#":
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                        arrStr[ptIndex] += string.Format("{0} != {1} AND ", tableName, sVal1);
                        break;
                    case "notin":
                    case "not in":
                        if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                        switch (dataType)
                        {
                            case "datetime":
                                break;
                            case "numeric":
                                sVal1 = KeepNumericListChars(sVal1);
                                arrStr[ptIndex] += string.Format(" {0} NOT IN ({1}) AND ", tableName, sVal1);
                                break;
                            case "text":
                                sVal1 = sVal1.Replace(",", "', '");
                                arrStr[ptIndex] += string.Format(" {0} NOT IN ('{1}') AND ", tableName, sVal1);
                                break;
                        }
                        break;
                    default:
                        // Any other operator code falls back to equality with the converted value.
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        if (columnId.StartsWith("so_ct"))
                            arrStr[ptIndex] += string.Format(" LTRIM(RTRIM({0})) = {1} AND ", tableName, sVal1);
                        else arrStr[ptIndex] += string.Format(" {0} = {1} AND ", tableName, sVal1);
                        break;
                }
            }

            // Strips the trailing connector: when the last four characters contain "AND", four
            // characters are cut, so "c = 'x' AND " becomes "c = 'x' ". Fragments of four
            // characters or fewer are left as they are.
            for (int i = 0; i < count; i++)
            {
                int ctindex = GetTableIndex(arrStrTable[i].ToLower().Trim());                
                if (arrStr[ctindex] != null)
                {
                    if (arrStr[ctindex].Length > 4)
                    {
                        if (arrStr[ctindex].Substring(arrStr[ctindex].Length - 4, 4).Contains("AND"))
                            arrStr[ctindex] = arrStr[ctindex].Substring(0, arrStr[ctindex].Length - 4);
                    }
                }
                else
                    arrStr[ctindex] = null;
            }
            return arrStr;
        }

        /// <summary>
        /// Filters character by character, so "-1.5, 2" becomes "-1.5,2". An input with none of
        /// these characters gives an empty string.
        /// </summary>
        private static string KeepNumericListChars(string value)
        {
            return new string(value.Where(ch => char.IsDigit(ch) || ch == '.' || ch == ',' || ch == '-').ToArray());
        }

        /// <summary>
        /// Turns a cell value into a SQL literal by data type. Text becomes an N'' literal with
        /// quotes doubled. A datetime is taken from the DateTextBox inside the cell editor,
        /// formatted as 'yyyyMMdd', with value ignored; if no such box is found, the result is an
        /// empty string. A numeric value prefers the NumericTextBox nValue formatted with
        /// enusCulture, e.g. '1234.5'. Other types are quoted without the N prefix.
        /// </summary>
        public string ConvertDataToSql(object value, string datatype, Cell cell)
        {
            string result = "";
            switch (datatype)
            {
                case "text":
                    result = string.Format("N'{0}'", Convert.ToString(value).Replace("'", "''"));
                    break;

                case "datetime":
                    CellValuePresenter value1 = CellValuePresenter.FromCell(cell);
                    ControlHostEditor obj1 = value1.Editor as ControlHostEditor;
                    ArrayList mangabc2 = GetChildsByType(obj1, typeof(DateTextBox));
                    if (mangabc2.Count > 0)
                    {
                        DateTextBox a2 = mangabc2[0] as DateTextBox;
                        result = string.Format("'{0:yyyyMMdd}'", a2.dValue);
                    }
                    break;

                case "numeric":
                    CellValuePresenter valuePresenter = CellValuePresenter.FromCell(cell);
                    ControlHostEditor obj = valuePresenter.Editor as ControlHostEditor;
                    ArrayList mangabc = GetChildsByType(obj, typeof(NumericTextBox));
                    if (mangabc.Count > 0)
                    {
                        NumericTextBox a = mangabc[0] as NumericTextBox;
                        result = string.Format("'{0}'", a.nValue.ToString(enusCulture));
                    }
                    else
                    {
                        // Used when no NumericTextBox is found in the cell: a null or DBNull value
                        // becomes an unquoted 0, and anything else its quoted text.
                        if (value == null || value == DBNull.Value)
                            result = "0";
                        else result = string.Format("'{0}'", value.ToString().Replace("'", "''"));
                    }
                    break;
                default:
                    result = string.Format("'{0}'", Convert.ToString(value).Replace("'", "''"));
                    break;
            }
            return result;
        }

        /// <summary>
        /// Places the caret after the last character when the editor gets focus, instead of
        /// selecting or replacing the existing text.
        /// </summary>
        private void textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            XamTextEditor box = sender as XamTextEditor;
            box.SelectionStart = box.TextLength;
        }
    }
}
