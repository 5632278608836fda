/*
 * Wraps a browse window that shows a main grid and a detail grid ("Ct"), each built from a browse
 * field string and a DataView. The constructor builds both field layouts, turns each view's Sort
 * string into grid sort descriptions, and hooks window load and record activation. On load the
 * views are bound, toolbar buttons without subscribers are disabled, and key and mouse handlers
 * are attached. Activating a main-grid record sets the detail view's RowFilter from the relation
 * key columns. Shortcut keys raise the public events or export both grids to Excel, and the
 * AddTotalSummary/AddValueSummary methods attach footer summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using SysLib;

using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Markup;
using LorlaNor.SM.SMFormBrowse;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;

namespace LorlaNor.SM.FormBrowseHDDT2
{
    /// <summary>
    /// Holds the window instance and the two views it binds. InitFormBrowse must run before
    /// anything reads FieldLayouts[0], because that layout is added there.
    /// </summary>
    public class FormBrowseHDDT2
    {

        /// <summary>
        /// Bound to GrdBrowse in frmBrw_Loaded, not in the constructor; its Sort string also seeds
        /// the main grid's sort in the constructor.
        /// </summary>
        public DataView ObrowseView;
        /// <summary>
        /// Bound to GrdBrowseCt on load; its RowFilter is rewritten on every main-grid record
        /// activation.
        /// </summary>
        public DataView ObrowseViewCt;
        /// <summary>
        /// Semicolon-separated column names that must exist in both views; each becomes one
        /// equality test in the detail filter.
        /// </summary>
        public string sRelationKey;

        /// <summary>
        /// Returns null when no record is active; the direct cast throws if the active record is
        /// not a DataRecord, such as a group-by row.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get { return (DataRecord)frmBrw.GrdBrowse.ActiveRecord; }
        }
        public XamDataGrid DataGrid { get { return frmBrw.GrdBrowse; } }
        #region Form_loaded
        //==================================================================
        public delegate void Form_Loaded(object sender, EventArgs e);

        /// <summary>
        /// Form load xong
        /// </summary>
        public event Form_Loaded FormBrowse_Loaded;
        #endregion

        #region GridKeyUp_Esc
        public delegate void GridKeyUp_Esc(object sender, EventArgs e);

        /// <summary>
        /// Declared like the other key events; the shown handlers never raise it.
        /// </summary>
        public event GridKeyUp_Esc Esc;
        #endregion

        #region GridKeyUp_SHIFT_A
        public delegate void GridKeyUp_SHIFT_A(object sender, EventArgs e);

        /// <summary>
        /// Besides Shift+A, subscribing decides whether btnAdjusted is enabled, but only
        /// subscribers present when the window's Loaded fires count.
        /// </summary>
        public event GridKeyUp_SHIFT_A SHIFT_A;
        #endregion

        #region GridKeyUp_SHIFT_R
        public delegate void GridKeyUp_SHIFT_R(object sender, EventArgs e);

        /// <summary>
        /// Also decides whether btnReleased is enabled at load time.
        /// </summary>
        public event GridKeyUp_SHIFT_R SHIFT_R;
        #endregion

        #region GridKeyUp_SHIFT_C
        public delegate void GridKeyUp_SHIFT_C(object sender, EventArgs e);

        /// <summary>
        /// Also decides whether btnCancelling is enabled at load time.
        /// </summary>
        public event GridKeyUp_SHIFT_C SHIFT_C;
        #endregion

        #region GridKeyUp_SHIFT_V
        public delegate void GridKeyUp_SHIFT_V(object sender, EventArgs e);

        /// <summary>
        /// With no subscriber at load, btnView is both disabled and collapsed, unlike the other
        /// buttons, which stay visible.
        /// </summary>
        public event GridKeyUp_SHIFT_V SHIFT_V;
        #endregion

        #region GridKeyUp_CTRL_R
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);

        /// <summary>
        /// Ctrl+R raises this and then clears the main grid's sort and reselects the first record;
        /// with no subscriber at load, btnRefresh is disabled.
        /// </summary>
        public event GridKeyUp_CTRL_R CTRL_R;
        #endregion

        #region GridKeyUp_F5
        public delegate void GridKeyUp_F5(object sender, EventArgs e);

        /// <summary>
        /// Raised on F5 with any modifier state, since the handler checks no Shift or Ctrl keys.
        /// </summary>
        public event GridKeyUp_F5 F5;
        #endregion

        #region GridKeyUp_All
        public delegate void GridKeyUp_All(object sender, EventArgs e);

        public event GridKeyUp_All KeyUp_All;
        #endregion

        public bool VisibleMaNt0 { get; set; }

        /// <summary>
        /// Created at field initialisation, so the window exists before the constructor body passes
        /// it to InitFormBrowse.
        /// </summary>
        public LorlaNor.SM.SMFormBrowseHDDT2.FrmBrowseHDDT2 frmBrw = new LorlaNor.SM.SMFormBrowseHDDT2.FrmBrowseHDDT2();

        /// <summary>
        /// Public backing store for BrowseFields; both carry the same string, which feeds
        /// CreateFieldLayout and CreateSumFieldList for the main grid.
        /// </summary>
        public string _fields { get; set; }
        public string BrowseFields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// Same pairing as _fields, for the detail grid.
        /// </summary>
        public string _fieldsCt { get; set; }
        public string BrowseFieldsCt
        {
            get
            {
                return _fieldsCt;
            }
            set
            {
                _fieldsCt = value;
            }
        }

        /// <summary>
        /// Hiding sets the two detail rows to zero pixels and removes the main grid's group-by
        /// area. Showing again makes row 2 auto-sized and row 3 a 100-star row, so it takes the
        /// remaining space.
        /// </summary>
        public void SetHiddenCt(bool isHidden)
        {
            if (isHidden)
            {
                frmBrw.rDefinition2.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
                frmBrw.rDefinition3.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
                frmBrw.GrdBrowse.GroupByAreaLocation = GroupByAreaLocation.None;
            }
            else
            {

                frmBrw.rDefinition2.Height = System.Windows.GridLength.Auto;
                frmBrw.rDefinition3.Height = new System.Windows.GridLength(100, System.Windows.GridUnitType.Star);
                frmBrw.GrdBrowse.GroupByAreaLocation = GroupByAreaLocation.AboveDataRecordsPanel;
            }
        }

        /// <summary>
        /// Drills only when BrowseHelper accepts the main grid's underlying table; the drill itself
        /// works on oBrowse.
        /// </summary>
        public void editClick()
        {
            if (BrowseHelper.CanDrillDown((frmBrw.GrdBrowse.DataSource as DataView).Table))
            {
                BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
            }
        }


        /// <summary>
        /// Extra RowFilter fragment joined with "and" to each detail filter; empty adds nothing. A
        /// change takes effect on the next record activation.
        /// </summary>
        public string constCtFilter = "";

        /// <summary>
        /// Order matters: the views and strings are stored, the layouts are created, and only then
        /// are sorts applied to FieldLayouts[0] and events hooked.
        /// </summary>
        public FormBrowseHDDT2(SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
        {
            VisibleMaNt0 = false;
            ObrowseView = dv;
            ObrowseViewCt = dvCt;
            sRelationKey = sFieldKey;
            BrowseFields = strBrowse;
            BrowseFieldsCt = strBrowseCt;
            InitFormBrowse(ref this.frmBrw, dv, dvCt, strBrowse, strBrowseCt, sFieldKey);

            #region #1 : Set Sort field
            FieldLayout activeFieldLayout = DataGrid.FieldLayouts[0];
            if (!string.IsNullOrEmpty(ObrowseView.Sort))
            {
                // Each comma part is "name" or "name direction". For example, "Date DESC, No"
                // gives Date descending, then No ascending.
                string[] sortFields = ObrowseView.Sort.Split(',');
                foreach (string _field in sortFields)
                {
                    // Splitting on single spaces means "Date  DESC" yields ["Date","","DESC"]; the
                    // empty second token is not "desc", so that column sorts ascending.
                    string[] _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length > 1)
                    {
                        //Bổ sung nếu ko tồn tại các cột đưa vào field, và ẩn đi
                        if (activeFieldLayout.Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            Field newField = new Field(_infoSort[0]);
                            newField.Visibility = System.Windows.Visibility.Collapsed;
                            activeFieldLayout.Fields.Add(newField);
                        }

                        //they description, thi hien thi dinh dang sau
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            // The third argument, false, adds a plain sort rather than a group-by
                            // entry.
                            activeFieldLayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Descending, false));
                        }
                        else
                        {
                            activeFieldLayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                        }
                    }
                    else
                    {

                        //Bổ sung nếu ko tồn tại các cột đưa vào field, và ẩn đi
                        if (activeFieldLayout.Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
                        {
                            Field newField = new Field(_field.Trim());
                            newField.Visibility = System.Windows.Visibility.Collapsed;
                            activeFieldLayout.Fields.Add(newField);
                        }


                        //ko có mặc định hiển thị tăng dần
                        activeFieldLayout.SortedFields.Add(new FieldSortDescription(_field.Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                    }
                }

                //khac phuc loi fix se ve lai giá trị sort lúc đầu, re-click vào cột khác để lặp lại tiến trình
                FieldSortDescription[] tempSort = null;
                // The current sort list is snapshotted just before each user-initiated sort, into
                // a variable shared by both lambdas.
                DataGrid.Sorting += (s, e) =>
                {
                    tempSort = new Infragistics.Windows.DataPresenter.FieldSortDescription[activeFieldLayout.SortedFields.Count];
                    activeFieldLayout.SortedFields.CopyTo(tempSort, 0);
                };

                // Rebuilds the list from the snapshot, drops the clicked field and appends its new
                // description last. From [Date desc, No asc], clicking Amount gives [Date desc, No
                // asc, Amount]. A null SortDescription leaves the clicked field out entirely.
                DataGrid.Sorted += (s, e) =>
                {
                    // tempSort stays null until the first Sorting event, so a Sorted event before
                    // that leaves the grid's own result.
                    if (tempSort != null)
                    {
                        activeFieldLayout.SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                                activeFieldLayout.SortedFields.Add(tempSort[i]);
                        }
                        if (e.SortDescription != null)
                            activeFieldLayout.SortedFields.Add(e.SortDescription);
                    }
                };
            }
            #endregion


            #region #2 : Set sort cho grid ct

            // Same parsing for the detail grid, except that missing sort columns are not added as
            // hidden fields.
            if (!string.IsNullOrEmpty(ObrowseViewCt.Sort))
            {
                string[] sortFields = ObrowseViewCt.Sort.Split(',');
                foreach (string _field in sortFields)
                {
                    string[] _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length > 1)
                    {
                        //they description, thi hien thi dinh dang sau
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Descending, false));
                        }
                        else
                        {
                            this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                        }
                    }
                    else
                    {
                        //ko có mặc định hiển thị tăng dần
                        this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_field.Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                    }
                }

                // A separate snapshot variable, so the two grids' sort handlers do not overwrite
                // each other's state.
                FieldSortDescription[] tempSort = null;
                this.frmBrw.GrdBrowseCt.Sorting += (s, e) =>
                    {
                        tempSort = new Infragistics.Windows.DataPresenter.FieldSortDescription[this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Count];
                        this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                    };

                this.frmBrw.GrdBrowseCt.Sorted += (s, e) =>
                    {
                        if (tempSort != null)
                        {
                            this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Clear();
                            for (int i = 0; i < tempSort.Length; i++)
                            {
                                if (tempSort[i].FieldName != e.Field.Name)
                                    this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                            }
                            if (e.SortDescription != null)
                                this.frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                        }
                    };

            }
            #endregion
            this.frmBrw.Loaded += new System.Windows.RoutedEventHandler(frmBrw_Loaded);

            // Record activation on the main grid is what keeps the detail rows in step with the
            // selected row.
            this.frmBrw.GrdBrowse.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(GrdBrowse_RecordActivated);
        }
        /// <summary>
        /// Builds a DataView RowFilter. With relation key "A;B" and a row where A is x'y and B is
        /// 1, the result is " 1=1  AND A = 'x''y' AND B = '1'". The leading 1=1 lets every
        /// condition start with AND, and every value is compared as a quoted string. Any exception
        /// is passed to ErrorLog.
        /// </summary>
        void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                // The detail source is null until frmBrw_Loaded binds it, so activations before
                // load are ignored.
                if (frmBrw.GrdBrowseCt.DataSource == null)
                {
                    return;
                }
                {
                    DataView dv = frmBrw.GrdBrowseCt.DataSource as DataView;
                    JalroTra.BasicGridView grd = sender as JalroTra.BasicGridView;
                    // Group-by rows and records with a negative index leave the previous filter in
                    // place.
                    if (grd.ActiveRecord != null && grd.ActiveRecord.Index >= 0 && grd.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        string strFilter = " 1=1 ";

                        foreach (string _cols in sRelationKey.Split(';'))
                        {
                            // With no DataItem no column test is added, so the filter is just "
                            // 1=1 " plus any constCtFilter, and every detail row shows.
                            if ((grd.ActiveRecord as DataRecord).DataItem != null)
                            {
                                // Single quotes are doubled, as DataColumn expressions require
                                // inside a quoted literal.
                                strFilter += string.Format(" AND {0} = '{1}'", _cols, ((grd.ActiveRecord as DataRecord).DataItem as DataRowView)[_cols].ToString().Replace("'", "''"));

                            }
                        }
                        if (constCtFilter.Length > 0)
                        {
                            strFilter += " and " + constCtFilter;
                        }
                        // Changing the RowFilter of the view the detail grid is bound to updates
                        // that grid in place.
                        dv.RowFilter = strFilter;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs once the window has loaded. It sets the toolbar, binds both views, sets focus,
        /// attaches input handlers, raises FormBrowse_Loaded, then sets field moving and fixing and
        /// the summary lists, and finally refreshes the language.
        /// </summary>
        void frmBrw_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            #region Fill View, Field,Filter, SortField
            Button btnReleased = frmBrw.ToolBar.FindName("btnReleased") as Button;
            // Each button is disabled when its event has no subscriber at this moment; subscribing
            // later does not re-enable it.
            if (btnReleased != null && this.SHIFT_R == null)
            {
                btnReleased.IsEnabled = false;
            }

            Button btnAdjusted = frmBrw.ToolBar.FindName("btnAdjusted") as Button;
            if (btnAdjusted != null && this.SHIFT_A == null)
            {
                btnAdjusted.IsEnabled = false;
            }

            Button btnCancelling = frmBrw.ToolBar.FindName("btnCancelling") as Button;
            if (btnCancelling != null && this.SHIFT_C == null)
            {
                btnCancelling.IsEnabled = false;
            }

            if (this.CTRL_R == null)
            {
                (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;
            }

            Button btnView = frmBrw.ToolBar.FindName("btnView") as Button;

            if (btnView != null && this.SHIFT_V == null)
            {
                btnView.IsEnabled = false;
                btnView.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Binding happens here, after the constructor has added the layouts and sorts, so the
            // rows use those layouts.
            this.frmBrw.GrdBrowse.DataSource = ObrowseView;
            this.frmBrw.GrdBrowseCt.DataSource = ObrowseViewCt;


            // With rows present, activation is deferred to Background priority so the records
            // exist before SetActiveRecord picks the first one.
            if (this.frmBrw.GrdBrowse.Records.Count > 0)
            {
                //set focus grid
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(SetActiveRecord));
            }
            else
            {
                this.frmBrw.GrdBrowse.Focus();
            }
            #endregion
            #region Bien book marks
            // PreviewKeyDown on the window sees keys before either grid does, which is what lets
            // the shortcuts work whichever grid has focus.
            this.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            // Double-click drills only when DrillDownType is not "1"; the single-click handler
            // below covers "1". The two modes exclude each other.
            this.frmBrw.GrdBrowse.MouseDoubleClick += new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);    
            
            this.frmBrw.oBrowse.PreviewMouseLeftButtonUp+=new MouseButtonEventHandler(oBrowse_PreviewMouseLeftButtonUp);
            #endregion
            this.frmBrw.UpdateLayout();
            #region raise form_load
            if (FormBrowse_Loaded != null)
            {
                System.Windows.RoutedEventArgs ee = new System.Windows.RoutedEventArgs();
                // The sender is the window from the Loaded event, not this wrapper, unlike the key
                // events, which pass this.
                FormBrowse_Loaded(sender, ee);
            }
            #endregion

            // Columns may be reordered only within their logical row.
            this.frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = Infragistics.Windows.DataPresenter.AllowFieldMoving.WithinLogicalRow;
            this.frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.No;
            // Fixing stays off unless at least one field in the layout shows its fixed button. In
            // that case it is set to Near and the loop stops.
            for (int i = 0; i < this.frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (this.frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == System.Windows.Visibility.Visible)
                {
                    this.frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }

            this.frmBrw.GrdBrowseCt.FieldLayoutSettings.AllowFieldMoving = Infragistics.Windows.DataPresenter.AllowFieldMoving.WithinLogicalRow;
            this.frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.No;
            for (int i = 0; i < this.frmBrw.GrdBrowseCt.FieldLayouts[0].Fields.Count; i++)
            {
                if (this.frmBrw.GrdBrowseCt.FieldLayouts[0].Fields[i].FixedButtonVisibility == System.Windows.Visibility.Visible)
                {
                    this.frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }

            #region Update SumaryField Stack
            // Summary lists come from the same browse strings as the layouts; UpdateSumaryFields
            // repeats these two calls.
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowseCt, this.BrowseFieldsCt);
            // ChangeLanguage is queued at Background priority so it runs after the current load
            // work.
            this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
              {
                  this.frmBrw.ChangeLanguage();
              }));
            #endregion
        }

        /// <summary>
        /// Single-click drill-down. It ignores the second click of a double click, runs only in
        /// DrillDownType "1", and only for control types that BrowseHelper accepts; failures are
        /// logged.
        /// </summary>
        void oBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1)
                {
                    return;
                }
                if (BrowseHelper.DrillDownType != "1")
                {
                    return;
                }
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                {
                    return;
                }
                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Call after changing BrowseFields or BrowseFieldsCt so both grids' summary lists match
        /// the new strings.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowseCt, this.BrowseFieldsCt);
        }

        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType == "1")
            {
                return;
            }
            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
            {
                return;
            }
            BrowseHelper.DrillDown(this.frmBrw.oBrowse);
        }


        /// <summary>
        /// Focuses the main grid, activates the first record if none is active, then activates that
        /// record's first cell. An empty grid, or a first record that is not a DataRecord, throws,
        /// and the exception is logged.
        /// </summary>
        public void SetActiveRecord()
        {
            try
            {
                this.frmBrw.GrdBrowse.Focus();
                if (this.frmBrw.GrdBrowse.ActiveRecord == null)
                {

                    this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = (this.frmBrw.GrdBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord);
                }
                this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = (this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells[0];
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same steps for the detail grid; with no detail rows after filtering, Records[0] throws
        /// and the exception is logged.
        /// </summary>
        public void SetActiveRecordCt()
        {
            try
            {
                this.frmBrw.GrdBrowseCt.Focus();
                if (this.frmBrw.GrdBrowseCt.ActiveRecord == null)
                {

                    this.frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord = (this.frmBrw.GrdBrowseCt.Records[0] as Infragistics.Windows.DataPresenter.DataRecord);
                }
                this.frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveCell = (this.frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells[0];
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Each key is tested separately. The Shift+A/R/C/V and F5 branches raise their event and
        /// mark the key handled only when a subscriber exists; otherwise the key passes on to the
        /// focused control. Ctrl+Shift+R raises SHIFT_R and then CTRL_R.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.A)
            {
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {
                    if (this.SHIFT_A != null)
                    {
                        EventArgs eventArgs = new EventArgs();
                        this.SHIFT_A(this, eventArgs);

                        e.Handled = true;
                    }
                }
            }



            if (e.Key == System.Windows.Input.Key.R)
            {
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {
                    if (this.SHIFT_R != null)
                    {


                        EventArgs eventArgs = new EventArgs();
                        this.SHIFT_R(this, eventArgs);

                        e.Handled = true;
                    }
                }

            }


            if (e.Key == System.Windows.Input.Key.F5)
            {
                {


                    EventArgs eventArgs = new EventArgs();
                    if (this.F5 != null)
                    {
                        this.F5(this, eventArgs);
                        e.Handled = true;
                    }
                }
            }


            if (e.Key == System.Windows.Input.Key.C)
            {
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {
                    if (this.SHIFT_C != null)
                    {


                        EventArgs eventArgs = new EventArgs();
                        this.SHIFT_C(this, eventArgs);

                        e.Handled = true;
                    }
                }

            }


            if (e.Key == System.Windows.Input.Key.V)
            {
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {
                    if (this.SHIFT_V != null)
                    {
                        EventArgs eventArgs = new EventArgs();
                        this.SHIFT_V(this, eventArgs);

                        e.Handled = true;
                    }
                }
            }



            // Ctrl+S always exports with isShowAll false and does not mark the key handled.
            if (e.Key == Key.S)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ExportToExcel();
                }
            }




            if (e.Key == System.Windows.Input.Key.R)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {


                    EventArgs eventArgs = new EventArgs();
                    if (this.CTRL_R != null)
                    {
                        this.CTRL_R(this, eventArgs);

                        // After the subscriber reloads, the main grid's sort list is emptied,
                        // dropping both the initial sort and the user's sorts.
                        DataGrid.FieldLayouts[0].SortedFields.Clear();
                        //reload lại form
                        if (this.frmBrw.GrdBrowse.Records.Count > 0)
                        {
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(SetActiveRecord));

                        }

                        // The report property update is queued at Background priority, behind the
                        // reselection queued above.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                        {
                            SmReport.Report.Properties.Update();
                        }), DispatcherPriority.Background);
                    }
                }

            }
        }


        /// <summary>
        /// Modal; BrowseHelper.ShowBrowse runs on the window before it opens.
        /// </summary>
        public void ShowDialog()
        {
            BrowseHelper.ShowBrowse(this.frmBrw);
            this.frmBrw.ShowDialog();
        }

        /// <summary>
        /// Modeless counterpart of ShowDialog, with the same ShowBrowse call first.
        /// </summary>
        public void Show()
        {
            BrowseHelper.ShowBrowse(this.frmBrw);
            this.frmBrw.Show();
        }


        /// <summary>
        /// Sets the window language from the current thread culture, builds each grid's layout from
        /// its browse string and its table's schema, and places the window at the screen's top-left
        /// corner.
        /// </summary>
        private void InitFormBrowse(ref LorlaNor.SM.SMFormBrowseHDDT2.FrmBrowseHDDT2 oForm, DataView dt, DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey)
        {
            oForm.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            /// Tạo View
            Infragistics.Windows.DataPresenter.FieldLayout oLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);

            /// Add View vào danh sách View
            oForm.GrdBrowse.FieldLayouts.Add(oLayout);

            ///phan Ct
            Infragistics.Windows.DataPresenter.FieldLayout oLayoutCt = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowseCt, strBrowseCt, dtCt.Table);
            oForm.GrdBrowseCt.FieldLayouts.Add(oLayoutCt);

            oForm.Left = 0;
            oForm.Top = 0;
        }


        private void ExportToExcel()
        {
            this.ExportToExcel(false);
        }

        /// <summary>
        /// The file name is the title after Cat_Dau, with ':', '/', '"' and '.' turned into '_'. A
        /// title "X: Y/Z" becomes "X_ Y_Z", then the short date is appended in parentheses with '/'
        /// turned into '-'.
        /// </summary>
        private void ExportToExcel(bool isShowAll)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            string newFileName = SysFunc.Cat_Dau(this.frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            newFileName = newFileName.Replace('"', '_').Replace(".", "_");
            newFileName = newFileName + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            saveFileDialog1.FileName = newFileName;
            // More than 65536 rows or 256 columns exceeds the .xls sheet limits, so only .xlsx is
            // offered in that case.
            if ((this.frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (this.frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256)
            {
                saveFileDialog1.Filter = "Excel 2007|*.xlsx";
            }
            else
            {
                saveFileDialog1.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            }
            saveFileDialog1.Title = "Save a file";

            if (!saveFileDialog1.ValidateNames)
            {
                saveFileDialog1.FileName = "";
            }
            if (saveFileDialog1.ShowDialog() == true)
            {
                // Cancelling the dialog, or an empty name, skips the export.
                if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                {
                    GridViewExporter2 exporter = new GridViewExporter2();
                    // Both grids and the relation key go to the exporter; isShowAll is passed
                    // through unchanged.
                    exporter.Export(frmBrw.oBrowse, frmBrw.oBrowseCt, this.sRelationKey, saveFileDialog1.FileName, isShowAll);
                }
            }
        }

        /// <summary>
        /// Adds one footer summary per field to oBrowse's first layout, all using the same
        /// calculator and format, so the grid itself computes them.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = fieldNames[i],
                        StringFormat = stringFormat,
                        Calculator = kindSum
                    });
            }
        }
        /// <summary>
        /// Computes each value here with DataTable.Compute over a copy of the current view. Fields
        /// and filters must pair one-to-one, or a single filter is shared by every field; any other
        /// lengths add nothing. A null data source also adds nothing.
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
                        string strfilter = string.Empty;
                        // With fields ["Amt","Qty"] and filters ["Type='A'"], both sums use
                        // Type='A'.
                        if (filter.Length == 1)
                        {
                            strfilter = filter[0];
                        }
                        else
                        {
                            strfilter = filter[i];
                        }

                        string value = string.Empty;
                        // Only these five calculator names produce a value; any other name leaves
                        // value empty.
                        switch (kindSum.Name)
                        {
                            case "Sum":
                                // ToTable copies the view with its RowFilter and sort, so the
                                // filter narrows only the rows the grid currently shows. DBNull,
                                // returned when no rows match, becomes 0.
                                object sumResult = dv.ToTable().Compute(@"Sum(" + fieldNames[i] + ")", strfilter);
                                double sumValue = sumResult == DBNull.Value ? 0 : Convert.ToDouble(sumResult);
                                value = sumValue.ToString(stringFormat);
                                break;
                            case "Average":
                                object avgResult = dv.ToTable().Compute(@"Avg(" + fieldNames[i] + ")", strfilter);
                                double avg = avgResult == DBNull.Value ? 0 : Convert.ToDouble(avgResult);
                                value = avg.ToString(stringFormat);
                                break;
                            case "Count":
                                // Count returns a number even when no rows match, so it has no
                                // DBNull check.
                                double count = Convert.ToDouble(dv.ToTable().Compute(@"Count(" + fieldNames[i] + ")", strfilter));
                                value = count.ToString(stringFormat);
                                break;
                            case "Maximum":
                                object maxResult = dv.ToTable().Compute(@"Max(" + fieldNames[i] + ")", strfilter);
                                double max = maxResult == DBNull.Value ? 0 : Convert.ToDouble(maxResult);
                                value = max.ToString(stringFormat);
                                break;
                            case "Minimum":
                                object minResult = dv.ToTable().Compute(@"Min(" + fieldNames[i] + ")", strfilter);
                                double min = minResult == DBNull.Value ? 0 : Convert.ToDouble(minResult);
                                value = min.ToString(stringFormat);
                                break;
                        }
                        // The formatted result is stored as the StringFormat of a summary using
                        // ValueSummaryCalculator, so the computed text is what the summary
                        // carries.
                        this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                        {
                            SourceFieldName = fieldNames[i],
                            StringFormat = value,
                            Calculator = new ValueSummaryCalculator()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Attaches fixed text to each field's summary. Values pair one-to-one with fields, or a
        /// single value is used for all of them; mismatched lengths add nothing.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            if (fieldNames.Length == value.Length || value.Length == 1)
            {
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string val = string.Empty;
                    if (value.Length == 1)
                    {
                        val = value[0];
                    }
                    else
                    {
                        val = value[i];
                    }
                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = fieldNames[i],
                        StringFormat = val,
                        Calculator = new ValueSummaryCalculator()
                    });
                }
            }
        }
    }
}
