/*
 * Wraps a master/detail browse window with two grids. The master grid shows one DataView, and the
 * detail grid shows a second view that is filtered to the rows matching the active master row on
 * the relation key columns. The constructor builds both field layouts and turns each view's Sort
 * string into grid sort descriptions. The Loaded handler binds the views, enables toolbar buttons
 * according to which public events have subscribers, and hooks the mouse and keyboard handlers.
 * Callers subscribe to the key events before Show or ShowDialog, because button state is decided
 * when the window loads.
 */
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Threading;
using SysLib;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
namespace LorlaNor.SM.FormBrowse2
{
    /// <summary>
    /// Holds the window, the two views and the key events; every grid is reached through frmBrw,
    /// which is created when the instance is.
    /// </summary>
    public class FormBrowse2
    {
        #region khởi tạo
        /// <summary>
        /// Master rows; bound to GrdBrowse on load, its Sort is parsed in the constructor and its
        /// Table decides whether drill-down is wired to F3.
        /// </summary>
        public DataView ObrowseView;
        /// <summary>
        /// Detail rows; once bound, GrdBrowse_RecordActivated rewrites this view's RowFilter each
        /// time a master data record becomes active.
        /// </summary>
        public DataView ObrowseViewCt;
        /// <summary>
        /// Semicolon-separated column names; each one adds an equality condition on the detail
        /// view, and every name must exist in both the master and the detail rows.
        /// </summary>
        public string sRelationKey;
        public LorlaNor.SM.SMFormBrowse2.FrmBrowse2 frmBrw = new LorlaNor.SM.SMFormBrowse2.FrmBrowse2();
        /// <summary>
        /// InitFormBrowse must run first, because the sort parsing below writes into
        /// FieldLayouts[0], which is the layout InitFormBrowse adds; dv and dvCt must be non-null
        /// since their Table is read there.
        /// </summary>
        public FormBrowse2(SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
        {
            // Defaults to false, so on load BrowseHelper.UpdateVisibleMaNt0 runs for both views
            // unless a caller sets this to true before the window loads.
            VisibleMaNt0 = false;
            ObrowseView = dv;
            ObrowseViewCt = dvCt;
            sRelationKey = sFieldKey;

            // Kept for later reuse: the sum field lists on load and in UpdateSumaryFields, and the
            // Ctrl+Shift+C copy text.
            BrowseFields = strBrowse;
            BrowseFieldsCt = strBrowseCt;

            InitFormBrowse(ref frmBrw, dv, dvCt, strBrowse, strBrowseCt, sFieldKey);
            
            // Sort is a comma list of "Column [direction]" entries; for example "A desc, B"
            // becomes A descending, then B ascending.
            if (!string.IsNullOrEmpty(ObrowseView.Sort))
            {
                var sortDirection = ObrowseView.Sort.Split(',');
                foreach (var _field in sortDirection)
                {
                    var _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length > 1)
                    {
                        // A sort column that the layout does not contain is added as a collapsed
                        // field, so the grid can sort on it without showing it.
                        if (DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            var _tempField = new Field(_infoSort[0]);
                            _tempField.Visibility = System.Windows.Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(_tempField);
                        }
                        // Only "desc" or "descending", in any case, gives a descending sort; any
                        // other second word, such as "asc", gives ascending.
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            // The false argument adds the description as a plain sort rather than
                            // a group-by.
                            DataGrid.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Descending,false));
                        }
                        else
                        {
                            DataGrid.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Ascending,false));
                        }
                    }
                    else
                    {
                        // An entry with no direction word sorts ascending, and a missing column is
                        // again added hidden.
                        if (DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
                        {
                            var _tempField = new Field(_field.Trim());
                            _tempField.Visibility = System.Windows.Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(_tempField);
                        }
                        DataGrid.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(_field.Trim(), ListSortDirection.Ascending,false));
                    }
                }
                // Snapshot shared by the two handlers below: Sorting fills it and Sorted reads it.
                FieldSortDescription[] tempSort = null;
                // Copies the current sort list before the grid applies the user's header click.
                DataGrid.Sorting += (s, e) =>
                {
                    tempSort = new FieldSortDescription[DataGrid.FieldLayouts[0].SortedFields.Count];
                    DataGrid.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                };
                // Rebuilds the list as the snapshot minus the clicked field, then appends the
                // grid's new description, so the earlier keys keep their order. Example: with [A,
                // B] sorted, clicking A gives [B, A]. When SortDescription is null, the clicked
                // field is simply dropped. These handlers are wired only when the master Sort is
                // non-empty.
                DataGrid.Sorted += (s, e) =>
                {
                    if (tempSort != null)
                    {
                        DataGrid.FieldLayouts[0].SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                            {
                                DataGrid.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                            }
                        }
                        if (e.SortDescription != null)
                        {
                            DataGrid.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                        }
                    }
                };
            }
            // The detail Sort is parsed the same way, but missing columns are not added as hidden
            // fields, so each sort column must already be in the detail layout.
            if (!string.IsNullOrEmpty(ObrowseViewCt.Sort))
            {
                var sortDirection = ObrowseViewCt.Sort.Split(',');
                foreach (var _infoSort in sortDirection)
                {
                    var _info = _infoSort.Trim().Split(' ');
                    if (_info.Length > 1)
                    {
                        if (_info[1].Trim().ToLower().Equals("desc") || _info[1].Trim().ToLower().Equals("descending"))
                        {
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(_info[0].Trim(), ListSortDirection.Descending, false));
                        }
                        else
                        {
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(_info[0].Trim(), ListSortDirection.Ascending, false));
                        }
                    }
                    else
                    {
                        frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(_infoSort.Trim(), ListSortDirection.Ascending, false));
                    }
                }
                // Separate snapshot for the detail grid, with the same rebuild rule as the master
                // grid.
                FieldSortDescription[] tempSort = null;

                frmBrw.GrdBrowseCt.Sorting += (s, e) =>
                {
                    tempSort = new FieldSortDescription[frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Count];
                    frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                };
                frmBrw.GrdBrowseCt.Sorted += (s, e) =>
                {
                    if (tempSort != null)
                    {
                        frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                            {
                                frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                            }
                        }
                        if (e.SortDescription != null)
                        {
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                        }
                    }
                };
            }

            // Data binding waits for Loaded; RecordActivated on the master grid keeps the detail
            // filter in step with the selection.
            frmBrw.Loaded += frmBrw_Loaded;
            frmBrw.GrdBrowse.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(GrdBrowse_RecordActivated);
        }
        /// <summary>
        /// Public backing value for BrowseFields; both names read and write the same string.
        /// </summary>
        public string _fields
        { get; set; }
        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }
        /// <summary>
        /// Public backing value for BrowseFieldsCt.
        /// </summary>
        public string _fieldsCt
        { get; set; }
        public string BrowseFieldsCt
        {
            get { return _fieldsCt; }
            set { _fieldsCt = value; }
        }
        /// <summary>
        /// Builds the detail RowFilter from the active master row. Example: with sRelationKey "A;B"
        /// and a row where A=x and B=O'K, the filter is " 1=1  AND A = 'x' AND B = 'O''K'". The
        /// leading "1=1" lets every condition start with AND. The handler returns early before
        /// Loaded binds the detail grid, and group rows leave the filter as it was.
        /// </summary>
        void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                if (frmBrw.GrdBrowseCt.DataSource == null)
                {
                    return;
                }
                DataView dv = frmBrw.GrdBrowseCt.DataSource as DataView;
                var grdView = sender as JalroTra.BasicGridView;
                if (grdView.ActiveRecord != null && grdView.ActiveRecord.Index >= 0 && grdView.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    string strF = " 1=1 ";
                    foreach (string sKey in sRelationKey.Split(';'))
                    {
                        if ((grdView.ActiveRecord as DataRecord).DataItem != null)
                        {
                          // Each key value is compared as a string literal; doubling the quotes
                          // keeps a value containing an apostrophe inside its literal.
                          strF=strF+ string.Format(" AND {0} = '{1}'", sKey, ((grdView.ActiveRecord as DataRecord).DataItem as DataRowView)[sKey].ToString().Replace("'", "''"));  
                        }
                    }
                    // constCtFilter is joined with "and", so it must be a complete DataView filter
                    // expression; it takes effect at the next record activation.
                    if (constCtFilter.Length > 0)
                    {
                        strF = strF + " and " + constCtFilter;
                    }
                    // Errors from a bad expression or a missing column are caught below and passed
                    // to ErrorLog.CatchMessage.
                    dv.RowFilter = strF;
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
        #endregion
        /// <summary>
        /// When true, the load step skips the BrowseHelper.UpdateVisibleMaNt0 calls for both views.
        /// </summary>
        public bool	VisibleMaNt0
		{ get; set; }
        /// <summary>
        /// Null when nothing is active or when the active record is not a DataRecord, for example a
        /// group row.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                return frmBrw.GrdBrowse.ActiveRecord as DataRecord;
            }
        }
        /// <summary>
        /// Master grid; the constructor's sort setup and the Ctrl+R sort reset both act on its
        /// FieldLayouts[0].
        /// </summary>
        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }
        #region Event
        /// <summary>
        /// Raised at the end of load, after binding, with a RoutedEventArgs; subscribers may still
        /// add F3 or F5 handlers, because button state is recomputed after this event.
        /// </summary>
        public delegate void Form_Loaded(object sender, EventArgs e);
        public event Form_Loaded FormBrowse_Loaded;
        /// <summary>
        /// Each key event is raised by GrdBrowse_KeyUp for either grid, with this wrapper as the
        /// sender and an empty EventArgs.
        /// </summary>
        public delegate void GridKeyUp_Esc(object sender, EventArgs e);
        public event GridKeyUp_Esc Esc;
        public delegate void GridKeyUp_F1(object sender, EventArgs e);
        public event GridKeyUp_F1 F1;
        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        public event GridKeyUp_F2 F2;
        /// <summary>
        /// Whether F3 has subscribers at load sets btnEdit; when the table allows drill-down, the
        /// load handler subscribes F3 itself.
        /// </summary>
        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        public event GridKeyUp_F3 F3;
        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        public event GridKeyUp_F4 F4;
        /// <summary>
        /// Whether F5 has subscribers sets btnDetail.
        /// </summary>
        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        public event GridKeyUp_F5 F5;
        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        public event GridKeyUp_F6 F6;
        /// <summary>
        /// Also raised by Ctrl+P; with no subscriber at load, btnPrint is disabled.
        /// </summary>
        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        public event GridKeyUp_F7 F7;
        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        public event GridKeyUp_F8 F8;
        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        public event GridKeyUp_F9 F9;
        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        public event GridKeyUp_F10 F10;
        /// <summary>
        /// With no subscriber at load, btnOption is disabled.
        /// </summary>
        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        public event GridKeyUp_F11 F11;
        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        public event GridKeyUp_F12 F12;
        /// <summary>
        /// Raised by Ctrl+R, which then clears the master sort and reselects a record; with no
        /// subscriber, btnRefresh is disabled.
        /// </summary>
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);
        public event GridKeyUp_CTRL_R CTRL_R;
        /// <summary>
        /// Shares the CTRL_R delegate type; raised by Ctrl+L, and btnFilter is disabled when it has
        /// no subscriber.
        /// </summary>
        public event GridKeyUp_CTRL_R CTRL_L;
        /// <summary>
        /// When KeyUp_All has any subscriber, GrdBrowse_KeyUp raises it and no F1–F12 event is
        /// raised.
        /// </summary>
        public delegate void GridKeyUp_All(object sender, EventArgs e);
        public event GridKeyUp_All KeyUp_All;
        #endregion
       
        /// <summary>
        /// Extra condition added to the detail RowFilter; an empty string adds nothing.
        /// </summary>
        public string constCtFilter = "";
        /// <summary>
        /// Runs once when the window loads. The order matters: drill-down is wired to F3 first so
        /// it counts toward btnEdit, then the views are bound, handlers are attached,
        /// FormBrowse_Loaded is raised and the button state is recomputed.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);
            UpdateVisibleMaNt0();
            if (BrowseHelper.CanDrillDown(ObrowseView.Table))
            {
                // This extra F3 subscriber makes F3 non-null, which enables btnEdit once records
                // exist.
                this.F3 += (object s, EventArgs a) =>
                {
                    BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
                };
            }
            // The data source is assigned further down in this handler, so this first pass
            // normally disables the buttons; they are set again after binding.
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
            // These toolbar buttons are found by name and disabled when their event has no
            // subscriber; nothing in this class enables them again.
            if (F7 == null)
            {
                (frmBrw.ToolBar.FindName("btnPrint") as Button).IsEnabled = false;
            }
            if (F11 == null)
            {
                (frmBrw.ToolBar.FindName("btnOption") as Button).IsEnabled = false;
            }
            if (CTRL_R == null)
            {
                (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;
            }
            if (CTRL_L == null)
            {
                (frmBrw.ToolBar.FindName("btnFilter") as Button).IsEnabled = false;
            }
            // Binding the detail view here is what lets GrdBrowse_RecordActivated filter it from
            // now on.
            frmBrw.GrdBrowse.DataSource = ObrowseView;
            frmBrw.GrdBrowseCt.DataSource = ObrowseViewCt;
            frmBrw.WindowState = WindowState.Maximized;
            // SetActiveRecord is queued at Background priority so it runs after the grid has built
            // its records; with no rows, the grid only takes focus.
            if (frmBrw.GrdBrowse.Records.Count > 0)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
            }
            else
            {
                frmBrw.GrdBrowse.Focus();
            }
            // Keyboard shortcuts are handled at window level, and only from load onward.
            frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

            // The master grid and oBrowseCt share the mouse handlers, and
            // BrowseHelper.DrillDownType decides whether a single click or a double click drills
            // down.
            frmBrw.GrdBrowse.MouseDoubleClick += GrdBrowse_MouseDoubleClick;
            frmBrw.oBrowseCt.MouseDoubleClick += GrdBrowse_MouseDoubleClick;

            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += GrdBrowse_PreviewMouseLeftButtonDown;
            frmBrw.oBrowseCt.PreviewMouseLeftButtonDown += GrdBrowse_PreviewMouseLeftButtonDown;
            frmBrw.UpdateLayout();
            if (FormBrowse_Loaded != null)
            {
                RoutedEventArgs ev = new RoutedEventArgs();
                FormBrowse_Loaded(sender, ev);
            }
            // Columns can be moved only within their row. Fixing is off unless some field shows
            // its fixed button; the first such field switches fixing to Near, and the loop then
            // stops.
            frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.No;
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            } 
            frmBrw.GrdBrowseCt.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.No;
            for (int i = 0; i < frmBrw.GrdBrowseCt.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowseCt.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }
           // Sum rows are built only after binding, from the same browse strings that built the
           // layouts.
           SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
           SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowseCt, BrowseFieldsCt);

            // ChangeLanguage is queued at Background priority so it runs after layout and binding
            // have settled.
            frmBrw.Dispatcher.BeginInvoke( DispatcherPriority.Background,new Action(() =>
            {
               
                frmBrw.ChangeLanguage();
            
            }));
        }

        /// <summary>
        /// Single-click drill-down, used when DrillDownType is "1". Presses with ClickCount above 1
        /// are ignored, so a double click drills only on its first press. Clicks on elements whose
        /// type BrowseHelper.IsDrilDownControl rejects do nothing.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (BrowseHelper.DrillDownType != "1")
                {
                    return;
                }
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) { return; }
                BrowseHelper.DrillDown(sender as JalroTra.BasicGridView);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Rebuilds the sum lists for both grids from BrowseFields and BrowseFieldsCt, for callers
        /// that change those strings after load.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowseCt, BrowseFieldsCt);
        }

        /// <summary>
        /// Double-click drill-down, used for every DrillDownType other than "1", which the
        /// single-click handler serves instead.
        /// </summary>
        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (BrowseHelper.DrillDownType == "1")
                {
                    return;
                }
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) { return; }
                BrowseHelper.DrillDown(sender as JalroTra.BasicGridView);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Refreshes btnEdit and btnDetail, focuses the master grid, activates its first record if
        /// none is active, then activates that record's first cell. It is queued through the
        /// dispatcher so the grid has records when it runs.
        /// </summary>
        public void SetActiveRecord()
        {
            try
            {
                btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
                btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
                
                 
                if (frmBrw.GrdBrowse.Records.Count > 0)
                {
                    frmBrw.GrdBrowse.Focus();
                    if (frmBrw.GrdBrowse.ActiveRecord == null)
                    {
                        frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                    }
                    frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Detail-grid counterpart that moves focus and the active cell to GrdBrowseCt, while
        /// btnEdit and btnDetail still follow the master grid's records.
        /// </summary>
        public void SetActiveRecordCt()
        {
            try
            {
                btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
                btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
                if (frmBrw.GrdBrowse.Records.Count > 0)
                {
                    frmBrw.GrdBrowseCt.Focus();
                    if (frmBrw.GrdBrowseCt.ActiveRecord == null)
                    {
                        frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowseCt.Records[0] as DataRecord;
                    }
                    frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Cached after the first lookup by name in the toolbar, so later state changes need no
        /// search.
        /// </summary>
        Button _btnEdit;
        Button btnEdit
        {
            get
            {
                if (_btnEdit != null)
                    return _btnEdit;
                _btnEdit = frmBrw.ToolBar.FindName("btnEdit") as Button;
                return _btnEdit;
            }
        }

        Button _btnDetail;
        Button btnDetail
        {
            get
            {
                if (_btnDetail != null)
                    return _btnDetail;
                _btnDetail = frmBrw.ToolBar.FindName("btnDetail") as Button;
                return _btnDetail;
            }
        }
        /// <summary>
        /// Window-level shortcuts that run before the grids' KeyUp. Ctrl+P raises F7 and marks the
        /// key handled. Left Ctrl+S exports; left Ctrl+Tab switches grids. Ctrl+R refreshes, Ctrl+L
        /// raises CTRL_L, Ctrl+E exports with isShowAll true, and Ctrl+Shift+C copies the focused
        /// grid's text. Ctrl+S and Ctrl+Tab need the left Ctrl key specifically.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.P)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.F7 != null)
                    {
                        EventArgs ev = new EventArgs();
                        this.F7(this, ev);
                        e.Handled = true ;
                    }
                }
            }
            if (e.Key == Key.S && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                ExportToExcel();
            }
            if (e.Key == Key.Tab && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // If focus is inside the master grid, the detail grid gets it, otherwise the
                // master grid does; each move is queued and only made when the target grid has
                // records.
                bool hasFocus = Infragistics.Windows.Helpers.FocusWithinManager.CheckFocusWithinHelper(this.frmBrw.GrdBrowse);
                if (hasFocus)
                {
                    if (frmBrw.GrdBrowseCt.Records.Count > 0)
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecordCt));
                    }
                }
                else
                {
                    if (frmBrw.GrdBrowse.Records.Count > 0)
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
                    }
                }
            }
            if (e.Key == Key.R)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs ev = new EventArgs();
                    // With no CTRL_R subscriber, the whole handler returns here; no other check
                    // below matches the R key, so nothing else is skipped.
                    if (CTRL_R == null) return;
                    this.CTRL_R(this, ev);
                    // After the refresh, every master sort, including those built from the view's
                    // Sort, is cleared; the first-record selection and the report properties
                    // update are then queued at Background priority.
                    this.DataGrid.FieldLayouts[0].SortedFields.Clear();
                    if (frmBrw.GrdBrowse.Records.Count > 0)
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
                    }
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SmReport.Report.Properties.Update();
                    }), DispatcherPriority.Background);

                }
            }
            if (e.Key == Key.L)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs ev = new EventArgs();
                    if (CTRL_L == null) return;
                    this.CTRL_L(this, ev);
                }
            }
            if (e.Key == Key.E)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.ExportToExcel(true);
                }
            }
            // Reads the live state of the C key instead of e.Key, together with Ctrl and Shift
            // held down.
            if (Keyboard.IsKeyDown(Key.C))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        if (frmBrw.GrdBrowse.IsKeyboardFocusWithin)
                        {
                            // The browse text comes from the focused grid with its own field
                            // string, and both grids are checked independently.
                            System.Windows.Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(frmBrw.GrdBrowse, BrowseFields));
                        }
                        if (frmBrw.GrdBrowseCt.IsKeyboardFocusWithin)
                        {
                            System.Windows.Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(frmBrw.GrdBrowseCt, BrowseFieldsCt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BrowseHelper.ShowBrowse runs before the window opens; this method is the modal variant
        /// and Show is the modeless one.
        /// </summary>
        public void ShowDialog()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.ShowDialog();
        }
        public void Show()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Show();
        }
        #region Create Form Browse
        /// <summary>
        /// Sets the window language from the current thread culture, builds each grid's field
        /// layout from its browse string and table columns, and routes KeyUp on both grids to one
        /// handler. The window is placed at the top-left corner and maximized later, on load.
        /// </summary>
        private void InitFormBrowse(ref LorlaNor.SM.SMFormBrowse2.FrmBrowse2 oForm, DataView dt,DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey)
        {
            oForm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            var fl = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);
            oForm.GrdBrowse.FieldLayouts.Add(fl);
            var flCt = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowseCt, strBrowseCt, dtCt.Table);
            oForm.GrdBrowseCt.FieldLayouts.Add(flCt);
            oForm.Left = 0;
            oForm.Top = 0;
            oForm.GrdBrowse.KeyUp += GrdBrowse_KeyUp;
            oForm.GrdBrowseCt.KeyUp += GrdBrowse_KeyUp;
        }
        #endregion

        /// <summary>
        /// Does nothing when VisibleMaNt0 is true; otherwise BrowseHelper updates both views.
        /// </summary>
        private void UpdateVisibleMaNt0()
        {
            if (VisibleMaNt0) { return; }
            BrowseHelper.UpdateVisibleMaNt0(ObrowseView);
            BrowseHelper.UpdateVisibleMaNt0(ObrowseViewCt);
        }

        /// <summary>
        /// A KeyUp_All subscriber receives the original KeyEventArgs so it can read the key, and no
        /// F-key event fires then. Otherwise F1–F12 raise their events when subscribed, and all
        /// other keys are ignored.
        /// </summary>
        void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            EventArgs ev;
            if (KeyUp_All != null)
            { KeyUp_All(this, e); return; }
            switch (e.Key)
            {
                case (Key.F1):
                    if (F1 != null)
                    {
                        ev = new EventArgs();
                        F1(this, ev);
                    }
                    break;
                case (Key.F2):
                    if (F2 != null)
                    {
                        ev = new EventArgs();
                        F2(this, ev);
                    }
                    break;
                case (Key.F3):
                    if (F3 != null)
                    {
                        ev = new EventArgs();
                        F3(this, ev);
                    }
                    break;
                case (Key.F4):
                    if (F4 != null)
                    {
                        ev = new EventArgs();
                        F4(this, ev);
                    }
                    break;
                case (Key.F5):
                    if (F5 != null)
                    {
                        ev = new EventArgs();
                        F5(this, ev);
                    }
                    break;
                case (Key.F6):
                    if (F6 != null)
                    {
                        ev = new EventArgs();
                        F6(this, ev);
                    }
                    break;
                case (Key.F7):
                    if (F7 != null)
                    {
                        ev = new EventArgs();
                        F7(this, ev);
                    }
                    break;
                case (Key.F8):
                    if (F8 != null)
                    {
                        ev = new EventArgs();
                        F8(this, ev);
                    }
                    break;
                case (Key.F9):
                    if (F9 != null)
                    {
                        ev = new EventArgs();
                        F9(this, ev);
                    }
                    break;
                case (Key.F10):
                    if (F10 != null)
                    {
                        ev = new EventArgs();
                        F10(this, ev);
                    }
                    break;
                case (Key.F11):
                    if (F11 != null)
                    {
                        ev = new EventArgs();
                        F11(this, ev);
                    }
                    break;
                case (Key.F12):
                    if (F12 != null)
                    {
                        ev = new EventArgs();
                        F12(this, ev);
                    }
                    break;
            }
        }
        /// <summary>
        /// Ctrl+S uses this overload with isShowAll false; Ctrl+E calls the other one with true,
        /// and GridViewExporter2 decides what that flag changes.
        /// </summary>
        void ExportToExcel()
        {
            ExportToExcel(false);
        }
        void ExportToExcel(bool isShowAll)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            // The default file name is the title after Cat_Dau, with ':', '/', '"' and '.'
            // replaced by '_', followed by today's short date in brackets. For example, a
            // "dd/MM/yyyy" pattern gives a "(dd-MM-yyyy)" suffix.
            string s = LorlaNor.SysFunc.Cat_Dau( frmBrw.Title.Trim()).Replace(':','_').Replace('/', '_');
            s = s.Replace('"', '_').Replace(".", "_");
            s = s + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            sfd.FileName = s;
            // Above 65,536 rows or 256 columns, the .xls format cannot hold the data, so only
            // .xlsx is offered; these counts come from oBrowse's DataView.
            if ((frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256)
            {
                sfd.Filter = "Excel 2007|*.xlsx";
            }
            else
            {
                sfd.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            }
            sfd.Title = "Save a file";
            if (!sfd.ValidateNames)
            {
                sfd.FileName = "";
            }
            if (sfd.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(sfd.FileName))
                {
                    GridViewExporter2 exporter = new GridViewExporter2();
                    // The exporter receives both grids and the relation key, so detail rows can be
                    // matched to their master rows.
                    exporter.Export(frmBrw.oBrowse, frmBrw.oBrowseCt, sRelationKey, sfd.FileName, isShowAll);
                }
            }
        }

        /// <summary>
        /// Adds one summary per field to oBrowse's first layout; the grid computes each value with
        /// the given calculator and formats it with stringFormat.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = stringFormat,
                    Calculator = kindSum
                });
            }
        }
        /// <summary>
        /// Computes each value now, on a table copy of the master view, so the view's current
        /// filter applies together with the per-field expression. The filter array holds either one
        /// shared expression or one per field; any other length adds nothing, as does an unbound
        /// grid, so call it after load. The formatted result becomes the StringFormat of a
        /// ValueSummaryCalculator summary.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            if (DataGrid.DataSource != null)
            {
                if (fieldNames.Length == filter.Length || filter.Length == 1)
                {
                    DataView dv = DataGrid.DataSource as DataView;
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        string strFindName = string.Empty;
                        if (filter.Length == 1)
                        {
                            // A single filter applies to every field: fieldNames ["X","Y"] with
                            // filter ["T='1'"] aggregates both X and Y over the rows where T='1'.
                            strFindName = filter[0];
                        }
                        else
                        {
                            strFindName = filter[i];
                        }

                        string resultStr = string.Empty;
                        // The calculator is chosen by name; an unknown name leaves resultStr
                        // empty, so the summary is added with empty text.
                        switch (kindSum.Name)
                        {
                            case "Sum":
                                object sumObj = dv.ToTable().Compute("Sum(" + fieldNames[i] + ")", strFindName);
                                // DBNull, returned when no row matches, becomes 0. For example,
                                // Sum of 1200.5 and 300 formatted "N0" shows "1,501" in an en-US
                                // culture.
                                double sum = sumObj == DBNull.Value ? 0 : Convert.ToDouble(sumObj);
                                resultStr = sum.ToString(stringFormat);
                                break;
                            case "Average":
                                object avgObj = dv.ToTable().Compute("Avg(" + fieldNames[i] + ")", strFindName);
                                double avg = avgObj == DBNull.Value ? 0 : Convert.ToDouble(avgObj);
                                resultStr = avg.ToString(stringFormat);
                                break;
                            case "Count":
                                // Count is converted without a DBNull check, and no matching rows
                                // gives 0.
                                double count = Convert.ToDouble(dv.ToTable().Compute("Count(" + fieldNames[i] + ")", strFindName));
                                resultStr = count.ToString(stringFormat);
                                break;
                            case "Maximum":
                                object maxObj = dv.ToTable().Compute("Max(" + fieldNames[i] + ")", strFindName);
                                double max = maxObj == DBNull.Value ? 0 : Convert.ToDouble(maxObj);
                                resultStr = max.ToString(stringFormat);
                                break;
                            case "Minimum":
                                object minObj = dv.ToTable().Compute("Min(" + fieldNames[i] + ")", strFindName);
                                double min = minObj == DBNull.Value ? 0 : Convert.ToDouble(minObj);
                                resultStr = min.ToString(stringFormat);
                                break;
                        }
                        frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                        {
                            SourceFieldName = fieldNames[i],
                            StringFormat = resultStr,
                            Calculator = new JalroTra.ValueSummaryCalculator()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Adds fixed text summaries; value holds either one string shared by every field or one
        /// per field, and any other length adds nothing.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            if (fieldNames.Length == value.Length || value.Length == 1)
            {
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string resultStr = string.Empty;
                    if (value.Length == 1)
                    {
                        resultStr = value[0];
                    }
                    else
                    {
                        resultStr = value[i];
                    }
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                    {
                        SourceFieldName = fieldNames[i],
                        StringFormat = resultStr,
                        Calculator = new JalroTra.ValueSummaryCalculator()
                    });
                }
            }
        }
       
    }
}
