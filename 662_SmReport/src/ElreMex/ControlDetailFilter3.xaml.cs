/*
 * Shows a grid of filter rows loaded through the stored procedure "GetAdvFilter3" for filterID,
 * and turns what the user enters into SQL WHERE text. On load, the procedure's first table becomes
 * both tb and xam2table and is the grid's source; its second table is kept as tbPhepToan. For each
 * row the user picks an operator in the pheptoan cell, which stores its code in ma_pt, and types
 * values into giatri1 and giatri2. GetFilter reads every grid record and appends predicates to one
 * string per table named in the semicolon-separated tableList, joined by AND. btnChonTruong_Click
 * merges column choices from ChoseColumnUser3 back into the same table. Loaded must run and find
 * both result tables before GetFilter or the column dialog is used, because both rely on tb and on
 * the grid's records.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Collections.Generic;
using JalroTra.ControlLib;
using Infragistics.Windows.DataPresenter.Events;
using System.Data.SqlClient;
using System.Globalization;
using SysLib;
using Infragistics.Windows.Controls.Events;
namespace SmReport
{
    /// <summary>
    /// Interaction logic for ControlDetailFilter3.xaml
    /// </summary>
    public partial class ControlDetailFilter3 : System.Windows.Controls.UserControl
    {
        #region "public member"
        /// <summary>
        /// The SysObj CLR property does not read this dependency property: its getter returns
        /// JalroTra.StartupBase.SysObj and its setter discards the value.
        /// </summary>
        public static readonly DependencyProperty SysOProperty = DependencyProperty.Register("SysObj", typeof(SysObject), typeof(ControlDetailFilter3), new UIPropertyMetadata(null));

        public static readonly DependencyProperty TableAliasProperty =
            DependencyProperty.Register("TableAlias", typeof(String), typeof(ControlDetailFilter3),
            new UIPropertyMetadata(""));

        /// <summary>
        /// Changing this key runs GroupBoxStyleResourceKeyChanged, which restyles group1; the empty
        /// default raises no change callback.
        /// </summary>
        public static readonly DependencyProperty GroupBoxStyleResourceKeyProperty =
            DependencyProperty.Register("GroupBoxStyleResourceKey",
            typeof(string), typeof(ControlDetailFilter3),
            new UIPropertyMetadata(string.Empty, GroupBoxStyleResourceKeyChanged));

        public static readonly DependencyProperty IsEnableSelectFieldProperty =
            DependencyProperty.Register("IsEnableSelectField", typeof(bool), typeof(ControlDetailFilter3),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsShowCheckTableListProperty =
            DependencyProperty.Register("IsShowCheckTableList", typeof(bool), typeof(ControlDetailFilter3),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty filterIDProperty =
          DependencyProperty.Register("filterID", typeof(String), typeof(ControlDetailFilter3),
          new UIPropertyMetadata(""));

        public static readonly DependencyProperty tableNameProperty =
            DependencyProperty.Register("tableName", typeof(String), typeof(ControlDetailFilter3),
            new UIPropertyMetadata(""));

        public static readonly DependencyProperty ParentWinProperty =
            DependencyProperty.Register("ParentWin", typeof(Window), typeof(ControlDetailFilter3),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Looks the new key up with FindResource, which searches this control, its ancestors and
        /// then application resources. The style is applied only when the resource is a Style. A
        /// missing key makes FindResource throw, and that exception is reported in a message box
        /// instead of propagating to the binding or setter.
        /// </summary>
        private static void GroupBoxStyleResourceKeyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ControlDetailFilter3 ctrl = sender as ControlDetailFilter3;
            if (ctrl != null)
            {
                try
                {
                    Style ctrlStyle = ctrl.FindResource(args.NewValue) as Style;
                    if (ctrlStyle != null) ctrl.group1.Style = ctrlStyle;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Grid source; after Loaded it is the same DataTable object as xam2table, so changes made
        /// through either name show in both.
        /// </summary>
        public DataTable tb = null;
        public DataTable xam2table = null;
        /// <summary>
        /// Second result table of GetAdvFilter3; in this file it is only kept and later disposed in
        /// Unloaded.
        /// </summary>
        private DataTable tbPhepToan = null;

        /// <summary>
        /// Set to xamDataGrid1 in Loaded and cleared in Unloaded.
        /// </summary>
        public XamDataGrid GrdSearch;

        public string sqlString;
        /// <summary>
        /// Filled by _GenerateSQLString; entry i holds the clause for table arrStrTable[i], or null
        /// when no row produced a predicate for that table.
        /// </summary>
        public string[] arrStrFilter;
        public string[] arrStrTable;

        /// <summary>
        /// Index of the main find clause in arrStrFilter: GetFilter gives one clause per table of
        /// tableList, in its order, so the first table's clause is the main one.
        /// </summary>
        public int STR_FIND_CLAUSE_IDX
        {
            get { return 0; }
        }
        #endregion
        #region "private member"
        public bool IsChangeListFieldSearch = false;
        /// <summary>
        /// Reset to empty by _GenerateSQLString; GetFilter does not write it.
        /// </summary>
        public string strFilter = "";

        public SysObject SysObj
        {
            get { return JalroTra.StartupBase.SysObj; }
            set { ; }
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
        public String filterID
        {
            get { return (string)GetValue(filterIDProperty); }
            set { SetValue(filterIDProperty, value); }
        }

        public String tableName
        {
            get { return (string)GetValue(tableNameProperty); }
            set { SetValue(tableNameProperty, value); }
        }

        public Window ParentWin
        {
            get { return (Window)GetValue(ParentWinProperty); }
            set { SetValue(ParentWinProperty, value); }
        }

        /// <summary>
        /// Semicolon-separated table names that GetFilter groups clauses by. With the default
        /// single space, Split gives one entry, and only rows whose trimmed table_name is empty
        /// match it.
        /// </summary>
        public string tableList = " ";


        #endregion

        public ControlDetailFilter3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing in the designer. The command info row for the current menu decides
        /// IsEnableSelectField: has_advfilter3 equal to "1" enables it. If the procedure returns
        /// fewer than two tables the method returns early, leaving tb, xam2table and the grid
        /// source unset.
        /// </summary>
        private void ControlDetailFilterWin_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            DataRow dr = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            IsEnableSelectField = dr["has_advfilter3"].ToString() == "1";

            SqlCommand sql = new SqlCommand();
            sql.CommandText = "GetAdvFilter3";
            sql.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = this.filterID;
            sql.CommandType = CommandType.StoredProcedure;
            DataSet ds = JalroTra.Sql.ExcuteReader(sql);


            if (ds.Tables.Count < 2) return;

            tbPhepToan = ds.Tables[1];
            xam2table = ds.Tables[0];

            this.GrdSearch = xamDataGrid1;
            // Detaches table 0 from the DataSet so it is no longer owned by ds; the same object is
            // then used as tb.
            ds.Tables.Remove(xam2table);
            tb = xam2table;
            // Columns.Add(name) creates string columns; they hold the user's first and second
            // values, and giatri2 is read only for the between operator.
            tb.Columns.Add("giatri1");
            tb.Columns.Add("giatri2");
            // For any language code other than "V", the caption and operator name columns are
            // overwritten from caption2 and ten_pt2, on every row.
            if (!JalroTra.StartupBase.M_LAN.Equals("V"))
            {
                foreach (DataRow row in tb.Rows)
                {
                    row["caption"] = row["caption2"];
                    row["pheptoan"] = row["ten_pt2"];
                }

            }

            xamDataGrid1.DataSource = tb.DefaultView;
        }

        /// <summary>
        /// Recomputes arrStrFilter, and through GetFilter also arrStrTable, from the grid's current
        /// contents.
        /// </summary>
        public void _GenerateSQLString()
        {
            strFilter = "";
            this.arrStrFilter = GetFilter();
        }

        #region UserControl event

        /// <summary>
        /// Hands the dialog a copy of tb, so nothing changes unless the dialog reports IsChange and
        /// returns a table. Rows with available = 1 are then added to the grid's table or update
        /// the matching row, and grid rows with no such available row are removed.
        /// </summary>
        private void btnChonTruong_Click(object sender, RoutedEventArgs e)
        {

            ChoseColumnUser3 f = new ChoseColumnUser3(null, this.filterID, tableList);
            f.xam2table = xam2table;

            f.tb = tb.Copy();

            f.ShowDialog();
            if (!f.IsChange) return;
            if (f.tb == null) return;
            DataView dv = xamDataGrid1.DataSource as DataView;
            DataTable dt = dv.Table;
            // Snapshot of the rows before merging: rows added by the loop below are not in drs, so
            // the removal pass only checks rows that existed before the dialog.
            DataRow[] drs = dt.AsEnumerable().ToArray();
            // Commits the dialog's edits so rows it deleted are gone and the "available =1" view
            // sees only current values.
            f.tb.AcceptChanges();
            f.tb.DefaultView.RowFilter = "available =1";
            foreach (DataRowView r in f.tb.DefaultView)
            {
                if (!JalroTra.StartupBase.M_LAN.Equals("V"))
                    r["caption"] = r["caption2"];
                // A row is identified by table_name plus column_id, both trimmed and compared
                // case-sensitively.
                DataRow drInExist = drs.FirstOrDefault(x =>
                    (x["table_name"].ToString().Trim() == r["table_name"].ToString().Trim()) &&
                    (x["column_id"].ToString().Trim() == r["column_id"].ToString().Trim()));
                if (drInExist == null)
                {
                    // ItemArray lines up with dt's columns because f.tb was made by tb.Copy() and
                    // so has the same column layout.
                    dt.Rows.Add(r.Row.ItemArray);//new
                }
                else
                {
                    // Only these five fields are taken from the dialog; the operator and values
                    // already entered in an existing row are kept.
                    drInExist["caption"] = r["caption"];
                    drInExist["orders"] = r["orders"];
                    drInExist["ma_dm"] = r["ma_dm"];
                    drInExist["available"] = r["available"];
                    drInExist["showable"] = r["showable"];
                }
            }

            DataRowView[] drv = f.tb.DefaultView.Cast<DataRowView>().ToArray();
            // A row that was in the grid but is unavailable in the dialog is removed; for example,
            // a column set to available 0 there disappears from the grid here.
            foreach (DataRow r in drs)
            {
                DataRowView drInCurrent = drv.FirstOrDefault(x =>
                     (x["table_name"].ToString().Trim() == r["table_name"].ToString().Trim()) &&
                     (x["column_id"].ToString().Trim() == r["column_id"].ToString().Trim()));

                if (drInCurrent == null)
                    dt.Rows.Remove(r);
            }
            // The grid's view is ordered by the orders value, so merged and updated rows appear in
            // the dialog's ordering.
            dt.DefaultView.Sort = "orders";

            dt.AcceptChanges();
            // Only when the grid contains AutoCompleteTextBox controls, the reload handler is
            // attached while the form's width is changed by one and back, then detached again.
            ArrayList arrTxtBox = this.GetChildsByType(xamDataGrid1, typeof(AutoCompleteTextBox));
            if (arrTxtBox.Count > 0)
            {
                Form frm = (Form)Form.FindParent<Window>(this);
                this.SizeChanged += new SizeChangedEventHandler(_ControlDetailFilter_SizeChanged);
                frm.Width += 1;
                frm.Width -= 1;
                this.SizeChanged -= new SizeChangedEventHandler(_ControlDetailFilter_SizeChanged);
            }

        }

        #endregion






        #region Popup panel
        /// <summary>
        /// Expects tableName already trimmed and lowercased, and compares it with each trimmed,
        /// lowercased entry of tableList. For "Ct; Dm", "dm" gives 1 and "xx" gives -1; with
        /// duplicate names the first position wins.
        /// </summary>
        private int GetTableIndex(string tableName)
        {
            int result = -1;
            string[] s = tableList.ToLower().Trim().Split(';');
            for (int i = 0; i < s.Length; i++)
                if (s[i].Trim().ToLower().Equals(tableName))
                {
                    result = i;
                    return result;
                }
            return -1;
        }


        /// <summary>
        /// Builds a text listing of every visual descendant of a, not a itself, one per line,
        /// prefixed with one dash per level below the starting level.
        /// </summary>
        public string GetVisualTree(DependencyObject a, int level)
        {

            string s = "";
            string nextChild = "";
            for (int i = 0; i < level; i++)
                nextChild += "-";

            int childCount = VisualTreeHelper.GetChildrenCount(a);
            for (int j = 0; j < childCount; j++)
            {
                System.Windows.DependencyObject child = VisualTreeHelper.GetChild(a, j);
                s += nextChild + child.ToString() + "\n";
                s += GetVisualTree(child, level + 1);
            }
            return s;
        }
        /// <summary>
        /// Depth-first collection of visual descendants whose runtime type is exactly _type, so
        /// subclasses are not matched. Each match is added before its own descendants, and a itself
        /// is never included.
        /// </summary>
        public ArrayList GetChildsByType(DependencyObject a, Type _type)
        {
            ArrayList childs = new ArrayList();
            int childCount = VisualTreeHelper.GetChildrenCount(a);
            for (int j = 0; j < childCount; j++)
            {
                System.Windows.DependencyObject child = VisualTreeHelper.GetChild(a, j);
                if (child.GetType().Equals(_type))
                    childs.Add(child);

                childs.AddRange(GetChildsByType(child, _type));
            }
            return childs;
        }


        #endregion

        /// <summary>
        /// Releases what Loaded set up: the grid's source is detached before the tables are cleared
        /// and disposed. Any exception is logged instead of shown.
        /// </summary>
        private void ControlDetailFilter3_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Resources.Clear();
                this.SizeChanged -= new SizeChangedEventHandler(_ControlDetailFilter_SizeChanged);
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
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void autoBox_Loaded(object sender, RoutedEventArgs e)
        {

            // Forces the horizontal scroll bar of the first ScrollViewer found under the grid to
            // stay visible.
            ScrollViewer sv = Infragistics.Windows.Utilities.GetDescendantFromType(xamDataGrid1, typeof(ScrollViewer), false) as ScrollViewer;
            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
        }

        /// <summary>
        /// Cancels the masked editor's SpinUp and SpinDown commands, so the date in these editors
        /// cannot be stepped up or down by those commands.
        /// </summary>
        private void dateEditor_ExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            if (e.Command == MaskedEditorCommands.SpinDown)
                e.Cancel = true;

            if (e.Command == MaskedEditorCommands.SpinUp)
                e.Cancel = true;
        }

        /// <summary>
        /// For each AutoCompleteTextBox in the grid, pushes its ListID and Filter bindings to their
        /// sources, clears Filter when it has no binding, clears search and show fields, then
        /// reloads it. An exception stops the loop and is shown, so boxes after the failing one are
        /// not reloaded.
        /// </summary>
        private void ReloadAllAutoTextControl()
        {
            try
            {
                ArrayList arrTxtBox = this.GetChildsByType(xamDataGrid1, typeof(AutoCompleteTextBox));
                for (int j = 0; j < arrTxtBox.Count; j++)
                {
                    AutoCompleteTextBox autoBox = arrTxtBox[j] as AutoCompleteTextBox;
                    BindingExpression bindingExch = autoBox.GetBindingExpression(AutoCompleteTextBox.ListIDProperty);
                    if (bindingExch != null)
                        bindingExch.UpdateSource();
                    bindingExch = autoBox.GetBindingExpression(AutoCompleteTextBox.FilterProperty);
                    if (bindingExch != null)
                        bindingExch.UpdateSource();
                    else
                        autoBox.Filter = string.Empty;

                    autoBox.FieldsSearch = string.Empty;
                    autoBox.FieldsShow = string.Empty;
                    autoBox.ReLoadControl();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void _ControlDetailFilter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ReloadAllAutoTextControl();
        }

        /// <summary>
        /// Keyboard handling applies only when the grid has records and an active cell and record.
        /// Letters and digits start edit mode so typing lands in the cell, and any other non-arrow,
        /// non-Enter key does the same on the pheptoan field.
        /// </summary>
        private void xamDataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            XamDataGrid grid = sender as XamDataGrid;

            if (grid.Records.Count > 0 && grid.ActiveCell != null
                && grid.ActiveRecord != null)
            {
                if (e.Key.Equals(Key.Return))
                {
                    // MoveNext is queued at Background priority so it runs after the grid has
                    // finished handling this Enter key.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(
                            () =>
                            {
                                MoveNext(grid);
                            }));
                }
                string fieldname = "";
                if (e.Key == System.Windows.Input.Key.Return && xamDataGrid1.ActiveCell != null)
                    fieldname = xamDataGrid1.ActiveCell.Field.Name;

                if ((e.Key >= System.Windows.Input.Key.A && e.Key <= System.Windows.Input.Key.Z) ||
                    (e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9) ||
                    (e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9))
                {
                    xamDataGrid1.ExecuteCommand(DataPresenterCommands.StartEditMode);
                }

                if (!e.Key.Equals(Key.Up) && !e.Key.Equals(Key.Down) && !e.Key.Equals(Key.Left)
                    && !e.Key.Equals(Key.Right) && !e.Key.Equals(Key.Return))
                {
                    fieldname = xamDataGrid1.ActiveCell.Field.Name;
                    if (fieldname.Equals("pheptoan"))
                        xamDataGrid1.ExecuteCommand(DataPresenterCommands.StartEditMode);
                }

            }


            // Ctrl+T is checked even when the grid has no active cell: it rebuilds the clauses and
            // shows each table name next to its clause.
            if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)) && Keyboard.IsKeyDown(System.Windows.Input.Key.T))
            {
                _GenerateSQLString();
                string aSt = "";
                for (int i = 0; i < arrStrFilter.Length; i++)
                    aSt += "\n Filter  " + arrStrTable[i] + " =      " + arrStrFilter[i];
                System.Windows.MessageBox.Show(aSt);
            }
        }


        /// <summary>
        /// Within a record, fields 0 and 1 step to the next field. Field 2 steps on only when ma_pt
        /// is "between"; otherwise it jumps to cell 1 of the next record. Field 3 or later also
        /// jumps to the next record. The last record wraps to record 0; for example, with 5 records
        /// and record 4 on field 3, focus goes to cell 1 of record 0.
        /// </summary>
        private void MoveNext(XamDataGrid grid)
        {
            int i = grid.ActiveCell.Field.Index;
            int j = grid.ActiveRecord.Index;

            int next;
            string datatype = "";
            int k = 3;

            if (grid.ActiveRecord == null)
                return;
            DataRecord ActiveRecord = grid.ActiveRecord as DataRecord;
            DataRowView dr = ActiveRecord.DataItem as DataRowView;
            if (grid.ActiveCell.Field.Index < k)
            {
                next = grid.ActiveCell.Field.Index + 1;
                datatype = dr["data_type"].ToString();
                if (dr["ma_pt"].ToString().Trim().ToLower().Equals("between") || i != 2)
                    grid.ActiveCell = ActiveRecord.Cells[next];
                else
                {
                    if (j + 1 < grid.Records.Count)
                        grid.ActiveCell = (grid.Records[j + 1] as DataRecord).Cells[1];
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
                else
                    grid.ActiveCell = (grid.Records[0] as DataRecord).Cells[1];

            }
        }


        private void txtPhepToan_Loaded(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtPhepToan = sender as AutoCompleteTextBox;
            // Refreshes the displayed operator text from its binding source as soon as the editor
            // is created.
            txtPhepToan.GetBindingExpression(AutoCompleteTextBox.TextProperty).UpdateTarget();

        }

        /// <summary>
        /// After the pheptoan cell is edited, the "pt" value of the row the user chose in the
        /// autocomplete is copied into ma_pt, which is the operator GetFilter reads. No choice, or
        /// a chosen row that is deleted or detached, leaves ma_pt unchanged.
        /// </summary>
        private void xamDataGrid1_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            switch (e.Cell.Field.Name)
            {
                case "pheptoan":
                    DataRecord record = e.Cell.Record;
                    DataRowView dr = record.DataItem as DataRowView;

                    //get value from editor
                    AutoCompleteTextBox txt = e.Editor as ControlHostEditor == null ? null : ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    if (txt == null || txt.RowResult == null)
                        return;
                    DataRow drResult = txt.RowResult;
                    // Reading fields of a deleted row throws in ADO.NET, so such rows are skipped
                    // before RowResult["pt"] is read.
                    if (drResult.RowState == DataRowState.Deleted || drResult.RowState == DataRowState.Detached)
                        return;
                    record.Cells["ma_pt"].Value = txt.RowResult["pt"];
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When a box's cached Listinfo belongs to a different ma_dm than its current ListID, the
        /// cached list, search fields, show fields and filter are dropped and the control reloads
        /// for the new list.
        /// </summary>
        private void autoBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox ctrl = sender as AutoCompleteTextBox;
            if (ctrl != null)
                if (!string.IsNullOrEmpty(ctrl.ListID))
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
            NumericTextBox obj = sender as NumericTextBox;

            // Records whether the box's text is blank after trimming; the numeric boxes share this
            // one field, so the last box whose text changed sets it.
            isNull = string.IsNullOrEmpty(obj.Text.Trim());
        }

        /// <summary>
        /// Shared between numericBox_TextChanged and numericBox_PreviewLostKeyboardFocus.
        /// </summary>
        private bool isNull = false;
        /// <summary>
        /// When the text was left blank, Value is set to DBNull once the dispatcher reaches
        /// ApplicationIdle, after the focus change and other pending work. The flag is reset right
        /// away, before the queued update runs.
        /// </summary>
        private void numericBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (isNull)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new System.Action(
                        () =>
                        {
                            NumericTextBox obj = sender as NumericTextBox;
                            obj.Value = DBNull.Value;
                        }));
                isNull = false;
            }


        }

        /// <summary>
        /// For rows whose column_id is so_ct or so_ct0, right-aligns the XamTextEditor found inside
        /// both the giatri1 and giatri2 host editors; a value cell with no such editor is left
        /// alone.
        /// </summary>
        private void xamDataGrid1_CellActivated(object sender, CellActivatedEventArgs e)
        {
            if (xamDataGrid1.ActiveCell == null)
                return;

            Cell ActiveCell = xamDataGrid1.ActiveCell;
            DataRecord Record = ActiveCell.Record;
            DataRowView dr = Record.DataItem as DataRowView;
            string column = dr["column_id"].ToString();
            if (column == "so_ct" || column == "so_ct0")
            {
                CellValuePresenter Presenter = CellValuePresenter.FromCell(Record.Cells["giatri1"]);
                ControlHostEditor chostEditor = Presenter.Editor as ControlHostEditor;
                ArrayList arrFrm = this.GetChildsByType(chostEditor, typeof(XamTextEditor));
                XamTextEditor frm;
                if (arrFrm.Count > 0)
                {
                    frm = arrFrm[0] as XamTextEditor;
                    frm.TextAlignment = TextAlignment.Right;
                }
                Presenter = CellValuePresenter.FromCell(Record.Cells["giatri2"]);
                chostEditor = Presenter.Editor as ControlHostEditor;
                arrFrm = this.GetChildsByType(chostEditor, typeof(XamTextEditor));
                if (arrFrm.Count > 0)
                {
                    frm = arrFrm[0] as XamTextEditor;
                    frm.TextAlignment = TextAlignment.Right;
                }
            }

        }

        // Tao cau lenh where tu filter
        public string[] GetFilter()
        {
            #region
            // Each record adds at most one predicate to the string of its table, and each
            // predicate ends with " AND " so the next can follow. The trailing " AND " is trimmed
            // per table after the loop.
            string phepToan = "", tableName = "", columnId = "", dataType = "", sVal1 = "", sVal2 = "";
            #endregion

            // arrStrTable is the untrimmed split of tableList, and arrStr has one slot per entry.
            // A slot stays null until a record adds a predicate for that table.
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
                // Raw first value with single quotes doubled; the LIKE and IN branches use it as
                // is, while typed branches replace it with ConvertDataToSql's result.
                sVal1 = drview["giatri1"].ToString().Trim().Replace("'", "''");
                int ptIndex = GetTableIndex(drview["table_name"].ToString().Trim().ToLower());
                // Records whose table_name is not in tableList, or that have no operator code, add
                // nothing.
                if (ptIndex == -1 || phepToan == "") continue;

                // A blank first value skips the record for every operator except "is emptied"; a
                // between row with only giatri2 filled is skipped too.
                if (sVal1 == "" && phepToan != "is emptied") continue;

                // This column becomes a subquery on ma_vv through GetChildrenProjectsOf, without
                // TableAlias, and skips the operator switch.
                if (columnId == "ma_vv_me")
                {
                    arrStr[ptIndex] += " ma_vv IN (SELECT ma_vv FROM GetChildrenProjectsOf('" + sVal1 + "')) AND ";
                    continue;
                }
                // From here tableName holds the column expression, not a table: with TableAlias
                // "a" and column_id "x" it becomes "a.x".
                columnId = tableName = drview["column_id"].ToString().Trim();

                if (!string.IsNullOrEmpty(TableAlias))
                    tableName = TableAlias + "." + tableName;
                switch (phepToan)
                {
                    // Both forms are inclusive at both ends; datetime and numeric use BETWEEN,
                    // other types use >= and <= on the same column.
                    case "between":
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        sVal2 = ConvertDataToSql(drview["giatri2"], dataType, cells["giatri2"]);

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
                                // Columns whose id starts with so_ct are wrapped in LTRIM(RTRIM())
                                // so values padded with spaces compare by content.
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
                    // List values are split on commas. For text, "A,B" becomes IN ('A', 'B');
                    // numeric lists keep only number characters; datetime and other types add no
                    // predicate.
                    case "in":
                        if (columnId.StartsWith("so_ct")) tableName = string.Format("LTRIM(RTRIM({0})) ", tableName);
                        switch (dataType)
                        {
                            case "datetime":
                                break;
                            case "numeric":
                                sVal1 = KeepNumericListChars(sVal1);
                                arrStr[ptIndex] += string.Format(" {0} IN ({1}) AND ", tableName, sVal1);
                                break;
                            case "text":
                                sVal1 = sVal1.Replace(",", "', '");
                                arrStr[ptIndex] += string.Format(" {0} IN ('{1}') AND ", tableName, sVal1);                                
                                break;                                
                        }
                        break;
                    // What counts as empty depends on the type: NULL for datetime, NULL or 0 for
                    // numeric, NULL or '' for text, and NULL or only spaces otherwise.
                    case "is emptied":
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
                    // Both spellings of each pattern operator are accepted; the value is placed in
                    // an N'' literal with % added at the end, the start or both ends.
                    case "startswith":
                    case "starts with":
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
                    // The "#" code produces the SQL != comparison.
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
                    // Any operator code not listed above is treated as equality.
                    default:
                        sVal1 = ConvertDataToSql(drview["giatri1"], dataType, cells["giatri1"]);
                        if (columnId.StartsWith("so_ct"))
                            arrStr[ptIndex] += string.Format(" LTRIM(RTRIM({0})) = {1} AND ", tableName, sVal1);
                        else arrStr[ptIndex] += string.Format(" {0} = {1} AND ", tableName, sVal1);
                        break;
                }
            }

            // Each entry of arrStrTable is found in the same list, so ctindex is the first
            // position with that name. A string ending in "AND " loses its last four characters,
            // so " x = 1 AND " becomes " x = 1 ".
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
        /// Keeps digits, '.', ',' and '-', dropping everything else, so "1, 2.5" becomes "1,2.5".
        /// </summary>
        private static string KeepNumericListChars(string value)
        {
            return new string(value.Where(ch => char.IsDigit(ch) || ch == '.' || ch == ',' || ch == '-').ToArray());
        }

        /// <summary>
        /// Text becomes an N'' literal built from value with quotes doubled. Datetime and numeric
        /// ignore value and read the on-screen editor inside the cell: a yyyyMMdd string in quotes,
        /// or nValue formatted with en-US so the decimal mark is '.', as in '1234.5'. When that
        /// editor is not found, the result is an empty string. Other types are quoted without the N
        /// prefix.
        /// </summary>
        public  string ConvertDataToSql(object value, string datatype, Cell cell)
        {
            string sql = "";
            CellValuePresenter Presenter;
            System.Collections.ArrayList arrFrm;
            ControlHostEditor chostEditor;
            NumericTextBox numFrm;
            DateTextBox dateFrm;
            switch (datatype)
            {
                case "text":
                    sql = string.Format("N'{0}'", Convert.ToString(value).Replace("'","''"));
                    break;
                case "datetime":
                    Presenter = CellValuePresenter.FromCell(cell);
                    chostEditor = Presenter.Editor as ControlHostEditor;
                    arrFrm = this.GetChildsByType(chostEditor, typeof(DateTextBox));
                    if (arrFrm.Count > 0)
                    {
                        dateFrm = arrFrm[0] as DateTextBox;
                        sql = string.Format("'{0:yyyyMMdd}'", dateFrm.dValue);
                    }
                    break;
                case "numeric":
                    Presenter = CellValuePresenter.FromCell(cell);
                    chostEditor = Presenter.Editor as ControlHostEditor;
                    arrFrm = this.GetChildsByType(chostEditor, typeof(NumericTextBox));
                    if (arrFrm.Count > 0)
                    {
                        numFrm = arrFrm[0] as NumericTextBox;
                        sql = string.Format("'{0}'", numFrm.nValue.ToString(new CultureInfo("en-us")));
                    }
                    break;

                default:
                    sql = string.Format("'{0}'", Convert.ToString(value).Replace("'", "''"));
                    break;
            }
            return sql;
        }

        private void textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            XamTextEditor frm = sender as XamTextEditor;
            // Moves the caret to the end of the existing text when the editor gains focus.
            frm.SelectionStart = frm.TextLength;
        }
    }
}
