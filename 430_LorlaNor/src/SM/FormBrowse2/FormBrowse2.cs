/*
 * Wraps a WPF browse window with two grids: a master grid and a detail grid whose rows are
 * filtered to the active master row through one or more relation key columns. The constructors
 * build both field layouts from browse strings and turn each view's Sort expression into grid sort
 * descriptions. They also keep earlier sort keys when a header is clicked and hook window load and
 * record activation. The views are bound to the grids only when the window loads, and toolbar
 * buttons are enabled by whether the matching key events have subscribers, so callers subscribe
 * before calling Show or ShowDialog. Key-up on either grid raises F1–F12 events or one catch-all
 * event, while window shortcuts print, refresh, filter, export to Excel, switch focus and copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using System.Windows.Markup;
using System.Threading;
using JalroTra;
using Smdmlog;
using SmReport;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using Infragistics.Windows.Helpers;
using System.ComponentModel;
using Infragistics.Documents.Excel;

namespace LorlaNor.SM.FormBrowse2
{
    /// <summary>
    /// Couples one FrmBrowse2 window with the views, browse strings and relation key it shows, and
    /// exposes its grids and keys to the calling module as events and methods.
    /// </summary>
    public class FormBrowse2
    {
        /// <summary>
        /// The window is created by the field initializer, which runs before any constructor body,
        /// so each constructor can add layouts and handlers to it straight away.
        /// </summary>
        public LorlaNor.SM.SMFormBrowse2.FrmBrowse2 frmBrw = new LorlaNor.SM.SMFormBrowse2.FrmBrowse2();

        #region DefinitionEvent
        /// <summary>
        /// Each key event below is raised with this wrapper as sender and empty EventArgs, from
        /// GrdBrowse_KeyUp or the window's preview key handler.
        /// </summary>
        public delegate void GridKeyUp_Esc(object sender, EventArgs e);
        public event GridKeyUp_Esc Esc;

        public delegate void GridKeyUp_F1(object sender, EventArgs e);
        public event GridKeyUp_F1 F1;
        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        public event GridKeyUp_F2 F2;
        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        public event GridKeyUp_F3 F3;
        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        public event GridKeyUp_F4 F4;
        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        public event GridKeyUp_F5 F5;
        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        public event GridKeyUp_F6 F6;
        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        public event GridKeyUp_F7 F7;
        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        public event GridKeyUp_F8 F8;
        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        public event GridKeyUp_F9 F9;
        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        public event GridKeyUp_F10 F10;
        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        public event GridKeyUp_F11 F11;
        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        public event GridKeyUp_F12 F12;
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);
        public event GridKeyUp_CTRL_R CTRL_R;

        /// <summary>
        /// Uses the CTRL_R delegate type, since both shortcuts share the same signature; it is
        /// raised by Ctrl+L and drives the Filter button's enabled state.
        /// </summary>
        public event GridKeyUp_CTRL_R CTRL_L;

        public delegate void GridKeyUp_All(object sender, EventArgs e);
        /// <summary>
        /// When anything subscribes here, GrdBrowse_KeyUp hands every key-up to it and raises none
        /// of F1–F12.
        /// </summary>
        public event GridKeyUp_All KeyUp_All;
        public delegate void Form_Loaded(object sender, EventArgs e);
        /// <summary>
        /// Raised from the window's Loaded handler after the views are bound, with the window as
        /// sender.
        /// </summary>
        public event Form_Loaded FormBrowse_Loaded;

        #endregion

        /// <summary>
        /// The cast requires the active record to be a DataRecord or null; a group-by or summary
        /// record as active record would make the cast throw.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get { return (DataRecord)frmBrw.GrdBrowse.ActiveRecord; }
        }

        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }

        /// <summary>
        /// When true, UpdateVisibleMaNt0 returns at once and the two BrowseHelper calls on the
        /// views are skipped at load.
        /// </summary>
        public bool VisibleMaNt0 { get; set; }

        /// <summary>
        /// Public auto-property behind BrowseFields; the two names read and write the same string.
        /// </summary>
        public string _fields
        {
            get;
            set;
        }
        public string BrowseFields
        {
            get { return _fields; }
            set
            {
                _fields = value;
            }
        }

        public string _fieldsCt
        {
            get;
            set;
        }
        public string BrowseFieldsCt
        {
            get { return _fieldsCt; }
            set
            {
                _fieldsCt = value;
            }
        }

        /// <summary>
        /// Extra RowFilter condition joined with " and " to the key filter each time a master row
        /// is activated; the empty default adds nothing. It must be a valid DataView expression on
        /// detail columns.
        /// </summary>
        public string constCtFilter = "";

        /// <summary>
        /// The views handed to the grids when the window loads; assigning new views after load does
        /// not rebind the grids.
        /// </summary>
        public DataView ObrowseView;
        public DataView ObrowseViewCt;
        /// <summary>
        /// Column names separated by ';', each read from the active master row and compared in the
        /// detail view's RowFilter.
        /// </summary>
        public string sRelationKey;

        /// <summary>
        /// InitFormBrowse must run first, because the sort parsing below adds fields to, and sorts,
        /// FieldLayouts[0]. dv and dvCt must not be null. Data sources are bound only when the
        /// window loads.
        /// </summary>
        /// <summary>The option M_EXVIEW_OPTION as the module read it, kept for the export.</summary>
        public string M_EXVIEW_OPTION = "";

        /// <summary>Raised before the two grids are written to Excel, so the lines can be loaded first.</summary>
        public event EventHandler PrepareExportExcel;

        /// <summary>
        /// Signature of CustomizeExportExcel; the event args carry both grids, the relation key and
        /// the save dialog.
        /// </summary>
        public delegate void CustomizeExportExcelHandler(object sender, CusExcelEventArgs e);
        /// <summary>
        /// When a module handles it, the export writes nothing itself: the handler gets both
        /// grids, the relation key and the save dialog with the file the user chose.
        /// </summary>
        public event CustomizeExportExcelHandler CustomizeExportExcel;

        /// <summary>Raised after a master row became active and its lines were filtered.</summary>
        public event EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs> RecordActivated;

        /// <summary>Builds no layout; InitFormBrowse(views, browse strings, key) gives it one.</summary>
        public FormBrowse2()
        {
            // Same load and activation hooks as the full constructor, but no layouts and no sort
            // parsing until InitFormBrowse runs.
            VisibleMaNt0 = false;
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.GrdBrowse.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(GrdBrowse_RecordActivated);
        }

        /// <summary>
        /// Delegates to the full constructor with StartupBase.SysObj, so it gets the same sort
        /// parsing and handlers.
        /// </summary>
        public FormBrowse2(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : this(StartupBase.SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey) { }

        /// <summary>Gives a browse made empty its views, browse strings and relation key.</summary>
        public void InitFormBrowse(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
        {
            // Stores the same state as the full constructor, but sort parsing and the sort-keeping
            // handlers are not applied along this path.
            ObrowseView = dv;
            ObrowseViewCt = dvCt;
            sRelationKey = sFieldKey;
            BrowseFields = strBrowse;
            BrowseFieldsCt = strBrowseCt;
            InitFormBrowse(ref frmBrw, dv, dvCt, strBrowse, strBrowseCt, sFieldKey);
        }

        public FormBrowse2(SysLib.SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
        {
            VisibleMaNt0 = false;
            ObrowseView = dv;
            ObrowseViewCt = dvCt;
            sRelationKey = sFieldKey;
            BrowseFields = strBrowse;
            BrowseFieldsCt = strBrowseCt;
            InitFormBrowse(ref frmBrw, dv, dvCt, strBrowse, strBrowseCt, sFieldKey);
            // Example: Sort "K1 DESC, K2" splits at ',' into "K1 DESC" and " K2". The first trims
            // and splits into ["K1","DESC"] and becomes K1 descending. The second is one token and
            // becomes K2 ascending, in that order in SortedFields.
            if (!string.IsNullOrEmpty(ObrowseView.Sort))
            {
                FieldSortDescription[] tempSort = null;
                string[] s = ObrowseView.Sort.Split(',');
                foreach (string _field in s)
                {
                    // Splitting on single spaces means "K1  DESC" with two spaces yields
                    // ["K1","","DESC"]; the empty second token is not "desc", so that column sorts
                    // ascending.
                    string[] _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length > 1)
                    {
                        // A sort column missing from the layout is added collapsed so the sort
                        // description can refer to it; the grid sorts by it without showing it.
                        if (DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            Field fieldSort = new Field(_infoSort[0]);
                            fieldSort.Visibility = Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(fieldSort);
                        }
                        // The direction word is compared in lower case, so "DESC", "Desc" and
                        // "descending" all sort descending; any other word, such as "ASC", sorts
                        // ascending.
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                            DataGrid.FieldLayouts[0].SortedFields
                                .Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Descending, false));
                        else
                            DataGrid.FieldLayouts[0].SortedFields
                                .Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Ascending, false));
                    }
                    else
                    {
                        // A bare column name with no direction word sorts ascending, and is added
                        // as a collapsed field when the layout lacks it, as above.
                        if (DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
                        {
                            Field fieldSort = new Field(_field.Trim());
                            fieldSort.Visibility = Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(fieldSort);
                        }
                        DataGrid.FieldLayouts[0].SortedFields
                            .Add(new FieldSortDescription(_field.Trim(), ListSortDirection.Ascending, false));
                    }
                }

                //Remember Sorting when update cell
                tempSort = null;
                // Sorting fires before the grid changes SortedFields, so this snapshot holds the
                // sort as it was before the header click.
                DataGrid.Sorting += (sender, e) =>
                {
                    tempSort = new FieldSortDescription[DataGrid.FieldLayouts[0].SortedFields.Count];
                    DataGrid.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                };

                // Rebuilds the sort from the snapshot, dropping the clicked field and appending
                // its new description. Example: sort [A asc, B desc] and a click on B gives [A
                // asc, B asc]; a click on C gives [A, B, C]. If the new description is null, the
                // clicked field is simply removed.
                DataGrid.Sorted += (sender, e) =>
                {
                    if (tempSort != null)
                    {
                        DataGrid.FieldLayouts[0].SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                                DataGrid.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                        }
                        if (e.SortDescription != null)
                            DataGrid.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                    }
                };
            }

            // The detail view's Sort is parsed the same way, except that columns missing from the
            // detail layout are not added as hidden fields.
            if (!string.IsNullOrEmpty(ObrowseViewCt.Sort))
            {
                FieldSortDescription[] tempSort = null;
                string[] s = ObrowseViewCt.Sort.Split(',');
                foreach (string _field in s)
                {
                    string[] _infoSort = _field.Trim().Split(' ');

                    if (_infoSort.Length > 1)
                    {
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields
                                .Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Descending, false));
                        else
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields
                                .Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Ascending, false));
                    }
                    else
                    {
                        frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields
                            .Add(new FieldSortDescription(_field.Trim(), ListSortDirection.Ascending, false));
                    }
                }



                //Remember Sorting when update cell
                tempSort = null;
                // Same before-and-after snapshot as on the master grid, so detail header clicks
                // also keep the earlier sort keys and move the clicked field to the end.
                frmBrw.GrdBrowseCt.Sorting += (sender, e) =>
                {
                    tempSort = new FieldSortDescription[frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Count];
                    frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                };

                frmBrw.GrdBrowseCt.Sorted += (sender, e) =>
                {
                    if (tempSort != null)
                    {
                        frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                                frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                        }
                        if (e.SortDescription != null)
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                    }
                };
            }

            // Without this handler the grids would never receive their data sources, since binding
            // happens only at load.
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);

            //Serch master with detail lines
            frmBrw.GrdBrowse.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(GrdBrowse_RecordActivated);
        }

        /// <summary>
        /// Keeps the detail grid in step with the master: on each activation it rewrites the detail
        /// view's RowFilter from the active row's key values, then forwards the event. Errors, such
        /// as a key column missing from the master row, are caught and logged.
        /// </summary>
        private void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                // Before load the detail grid has no data source, so the method returns here and
                // RecordActivated is not raised either.
                if (frmBrw.GrdBrowseCt.DataSource == null) return;
                DataView dvCt = (frmBrw.GrdBrowseCt.DataSource as DataView);
                BasicGridView GrdBrowse = sender as BasicGridView;
                if (GrdBrowse.ActiveRecord != null)
                {
                    // Only a real data row drives the filter; group-by rows, summary rows and
                    // negative indexes leave the detail filter as it was.
                    if (GrdBrowse.ActiveRecord.Index >= 0 && GrdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        // The " 1=1 " start lets every key append " AND ..." without
                        // special-casing the first. Example: key "K1;K2" with row values A'B and 7
                        // gives " 1=1  AND K1 = 'A''B' AND K2 = '7'". The quote is doubled so it
                        // stays inside the literal.
                        string rowFilter = " 1=1 ";
                        string[] listSearch = sRelationKey.Split(new char[] { ';' });
                        for (int i = 0; i < listSearch.Length; i++)
                        {
                            var fieldKey = listSearch[i];
                            // A row with no data item adds no condition for that key, which leaves
                            // the detail filter broader.
                            if ((GrdBrowse.ActiveRecord as DataRecord).DataItem == null)
                            {
                            }
                            else
                                rowFilter += string.Format(" AND {0} = '{1}'", fieldKey, ((GrdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView)[fieldKey].ToString().Replace("'", "''"));
                        }

                        if (constCtFilter.Length > 0)
                            rowFilter = rowFilter + " and " + constCtFilter;

                        // Because the detail grid is bound to this same view, setting RowFilter
                        // re-filters the visible detail rows at once.
                        dvCt.RowFilter = rowFilter;
                    }
                }
                // Raised even when the active record was not a data row, after any filtering
                // above.
                if (RecordActivated != null) RecordActivated(this, e);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }


        /// <summary>
        /// Runs the load sequence in order: helper setup, column hiding and an optional drill-down
        /// F3 handler. It then enables or disables buttons, binds the views, queues record
        /// activation and hooks keys and mouse. Last come module notification, field moving and
        /// fixing, footer sums and the language switch.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);
            UpdateVisibleMaNt0();
            // Subscribing to F3 here makes F3 non-null, so the Edit button below can be enabled
            // even when the module added no F3 handler.
            if (BrowseHelper.CanDrillDown(ObrowseView.Table))
            {
                F3 += (s, a) =>
                {
                    BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
                };
            }

            // Evaluated before the views are bound, so the record count may still be zero; both
            // buttons are checked again below after binding.
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;

            // Buttons are disabled only when no handler exists at load, so modules must subscribe
            // to F7, F11, CTRL_R and CTRL_L before the window is shown.
            if (F7 == null) (frmBrw.ToolBar.FindName("btnPrint") as Button).IsEnabled = false;
            if (F11 == null) (frmBrw.ToolBar.FindName("btnOption") as Button).IsEnabled = false;
            if (CTRL_R == null) (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;
            if (CTRL_L == null) (frmBrw.ToolBar.FindName("btnFilter") as Button).IsEnabled = false;

            frmBrw.GrdBrowse.DataSource = ObrowseView;
            frmBrw.GrdBrowseCt.DataSource = ObrowseViewCt;


            frmBrw.WindowState = WindowState.Maximized;

            // Queued at Background priority so it runs after the grid has produced records from
            // the newly bound view and finished higher-priority layout work.
            if (frmBrw.GrdBrowse.Records.Count > 0) Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
            else frmBrw.GrdBrowse.Focus();

            // Hooked on the window rather than on a grid, so the shortcuts work whichever grid or
            // toolbar control has focus.
            frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

            //Double click
            frmBrw.GrdBrowse.MouseDoubleClick += GrdBrowse_MouseDoubleClick;
            // The detail handlers are attached to oBrowseCt; both handlers cast the sender to
            // BasicGridView for the drill-down call.
            frmBrw.oBrowseCt.MouseDoubleClick += GrdBrowse_MouseDoubleClick;

            //Drill down
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += GrdBrowse_PreviewMouseLeftButtonDown;
            frmBrw.oBrowseCt.PreviewMouseLeftButtonDown += GrdBrowse_PreviewMouseLeftButtonDown;
            frmBrw.UpdateLayout();

            // Raised after binding, so module handlers can already read records, and before the
            // field settings and sum lists below are applied.
            if (FormBrowse_Loaded != null)
            {
                RoutedEventArgs myEvent = new RoutedEventArgs();
                FormBrowse_Loaded(sender, myEvent);
            }

            //grid master
            frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            // Near fixing is the default; the loop switches the whole grid to Far as soon as any
            // field shows its fixed button.
            frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Near;
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;

            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Far;
                    break;
                }
            }
            //grid chi tiet
            frmBrw.GrdBrowseCt.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            // The detail grid gets the same moving and fixing rules as the master.
            frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.Near;
            for (int i = 0; i < frmBrw.GrdBrowseCt.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowseCt.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.Far;
                    break;
                }
            }

            // Built after binding from the same browse strings that produced the layouts.
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowseCt, BrowseFieldsCt);

            // Deferred to Background priority so the language switch runs after the load work
            // above has been laid out.
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                frmBrw.ChangeLanguage();
            }));
        }

        /// <summary>
        /// Single-click drill-down path; it works together with the double-click handler so that
        /// exactly one of them acts, chosen by BrowseHelper.DrillDownType.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The second press of a double click is left to the double-click handler.
                if (e.ClickCount > 1) return;
                // Single-click drill-down acts only when DrillDownType is "1"; for any other value
                // the double-click handler acts instead.
                if (BrowseHelper.DrillDownType != "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                BrowseHelper.DrillDown(sender as BasicGridView);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Re-runs the same summary-list setup as the load handler, using the current BrowseFields
        /// and BrowseFieldsCt strings.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowseCt, BrowseFieldsCt);
        }

        //Drill Down
        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This is the opposite test from the single-click handler, so only one of the two
                // drills down for a given DrillDownType.
                if (BrowseHelper.DrillDownType == "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                BrowseHelper.DrillDown(sender as BasicGridView);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Focuses the master grid, picks the first record if none is active and puts the active
        /// cell on the record's first cell. Queued at Background priority by callers so it runs
        /// after records exist.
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
                    // An existing active record is kept, so a refresh or focus switch returns to
                    // the same row when the grid still has it.
                    if (frmBrw.GrdBrowse.ActiveRecord == null) frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                    frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
                }

            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Detail counterpart of SetActiveRecord; it guards on the master record count, while its
        /// caller checks the detail count before queuing it.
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
                    if (frmBrw.GrdBrowseCt.ActiveRecord == null) frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowseCt.Records[0] as DataRecord;
                    frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
                }

            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }


        /// <summary>
        /// Looked up once by name in the toolbar and cached; a missing button would leave this null
        /// on every access.
        /// </summary>
        Button _btnEdit = null;
        private Button btnEdit
        {
            get
            {
                if (_btnEdit != null) return _btnEdit;
                _btnEdit = frmBrw.ToolBar.FindName("btnEdit") as Button;
                return _btnEdit;
            }
        }

        Button _btnDetail = null;
        private Button btnDetail
        {
            get
            {
                if (_btnDetail != null) return _btnDetail;
                _btnDetail = frmBrw.ToolBar.FindName("btnDetail") as Button;
                return _btnDetail;
            }
        }

        /// <summary>
        /// Window-level shortcuts: Ctrl+P print (F7), Ctrl+S or Ctrl+E export, Ctrl+Tab switch
        /// grid, Ctrl+R refresh, Ctrl+L filter and Ctrl+Shift+C copy. Only Ctrl+P marks the key as
        /// handled.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+P reuses the F7 handlers and marks the key handled only when one exists, so the
            // press is consumed only when there is something to print.
            if (e.Key == Key.P && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {

                if (F7 != null)
                {
                    EventArgs myEvent = new EventArgs();
                    F7(this, myEvent);
                    e.Handled = true;
                }
            }
            // This check tests only the left Ctrl key, unlike Ctrl+E below, which accepts either
            // Ctrl.
            if (e.Key == Key.S && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                ExportToExcel();
            }
            // Moves focus to the other grid: if focus is inside the master, the detail grid is
            // activated, otherwise the master. Nothing is queued when the target grid has no
            // records.
            if (e.Key == Key.Tab && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                bool ischeckventrydetail = FocusWithinManager.CheckFocusWithinHelper(frmBrw.GrdBrowse);
                if (ischeckventrydetail)
                {
                    if (frmBrw.GrdBrowseCt.Records.Count > 0) Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecordCt));
                }
                else
                {
                    if (frmBrw.GrdBrowse.Records.Count > 0) Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
                }
            }
            // Refresh sequence: module handler, clearing of master sorting, reactivation of a row,
            // then a report-properties update, the last two queued at Background priority.
            if (e.Key == Key.R && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {

                EventArgs myEvent = new EventArgs();
                // Returning here also skips the remaining shortcut checks for this key press.
                if (CTRL_R == null) return;
                //Clear Group nếu có
                CTRL_R(this, myEvent);
                // Clears all master sort descriptions after the refresh, including those parsed
                // from the view's Sort in the constructor.
                DataGrid.FieldLayouts[0].SortedFields.Clear();

                //Active Grid
                if (frmBrw.GrdBrowse.Records.Count > 0) Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
                // Uses the BeginInvoke overload that takes the delegate first and the priority
                // second.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    Report.Properties.Update();
                }), DispatcherPriority.Background);
            }
            // Raises CTRL_L only when a handler exists; the Filter button was already disabled at
            // load when none did.
            if (e.Key == Key.L && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                EventArgs myEvent = new EventArgs();
                if (CTRL_L == null) return;
                CTRL_L(this, myEvent);
            }
            // Ctrl+E goes to the same export as Ctrl+S, with either Ctrl key.
            if (e.Key == Key.E && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                ExportToExcel();
            }

            // Tested on live keyboard state rather than e.Key, so it fires for a key press made
            // while C, Ctrl and Shift are all held. The text is taken from whichever grid has
            // keyboard focus, using that grid's browse string.
            if ((Keyboard.IsKeyDown(Key.C) &&
              (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) &&
              (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))))
            {
                if (frmBrw.GrdBrowse.IsKeyboardFocusWithin) Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(frmBrw.GrdBrowse, BrowseFields));
                if (frmBrw.GrdBrowseCt.IsKeyboardFocusWithin) Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(frmBrw.GrdBrowseCt, BrowseFieldsCt));
            }
        }


        /// <summary>
        /// BrowseHelper prepares the window first; ShowDialog then blocks until it closes, and the
        /// Loaded handler runs during the call.
        /// </summary>
        public void ShowDialog()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.ShowDialog();
        }

        /// <summary>
        /// Same preparation as ShowDialog, but returns at once and leaves the window modeless.
        /// </summary>
        public void Show()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Show();
        }

        #region Init FormBrowse


        /// <summary>
        /// Builds one field layout per grid from its browse string and table, places the window at
        /// the top-left and hooks key-up on both grids. Both views must be non-null, since their
        /// tables are read here.
        /// </summary>
        private void InitFormBrowse(ref LorlaNor.SM.SMFormBrowse2.FrmBrowse2 oForm, DataView dt, DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey)
        {
            // WPF formats bound numbers and dates by the element's Language, which otherwise stays
            // en-US; this makes the grids follow the thread's culture.
            oForm.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            // Adding the layout here makes it FieldLayouts[0], the layout the sort parsing and the
            // load handler index.
            FieldLayout FieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);
            oForm.GrdBrowse.FieldLayouts.Add(FieldLayout);

            FieldLayout FieldLayoutCt = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowseCt, strBrowseCt, dtCt.Table);
            oForm.GrdBrowseCt.FieldLayouts.Add(FieldLayoutCt);

            //Vị trí,Kích thước
            oForm.Left = 0;
            oForm.Top = 0;

            // Both grids share one key-up handler, so the F-key events do not tell which grid the
            // key came from.
            oForm.GrdBrowse.KeyUp += new KeyEventHandler(GrdBrowse_KeyUp);
            oForm.GrdBrowseCt.KeyUp += new KeyEventHandler(GrdBrowse_KeyUp);
        }

        /// <summary>
        /// Runs at load unless VisibleMaNt0 is true, and then hands both views to BrowseHelper.
        /// </summary>
        private void UpdateVisibleMaNt0()
        {
            if (VisibleMaNt0) return;
            BrowseHelper.UpdateVisibleMaNt0(ObrowseView);
            BrowseHelper.UpdateVisibleMaNt0(ObrowseViewCt);
        }

        void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            // Ap dung bat keyup toan bo phim
            if (KeyUp_All!= null) { KeyUp_All(this, e); return; }
            // Reached only when nothing subscribes to KeyUp_All; each function key then raises its
            // own event if it has handlers, and other keys do nothing.
            EventArgs myEvent;
            switch (e.Key)
            {
                case Key.F1:
                    if (F1 != null)
                    {
                        myEvent = new EventArgs();
                        F1(this, myEvent);
                    }
                    break;
                case Key.F2:
                    if (F2 != null)
                    {
                        myEvent = new EventArgs();
                        F2(this, myEvent);
                    }
                    break;
                case Key.F3:
                    if (F3 != null)
                    {
                        myEvent = new EventArgs();
                        F3(this, myEvent);
                    }
                    break;
                case Key.F4:
                    if (F4 != null)
                    {
                        myEvent = new EventArgs();
                        F4(this, myEvent);
                    }
                    break;
                case Key.F5:
                    if (F5 != null)
                    {
                        myEvent = new EventArgs();
                        F5(this, myEvent);
                    }
                    break;
                case Key.F6:
                    if (F6 != null)
                    {
                        myEvent = new EventArgs();
                        F6(this, myEvent);
                    }
                    break;
                case Key.F7:
                    if (F7 != null)
                    {
                        myEvent = new EventArgs();
                        F7(this, myEvent);
                    }
                    break;
                case Key.F8:
                    if (F8 != null)
                    {
                        myEvent = new EventArgs();
                        F8(this, myEvent);
                    }
                    break;
                case Key.F9:
                    if (F9 != null)
                    {
                        myEvent = new EventArgs();
                        F9(this, myEvent);
                    }
                    break;
                case Key.F10:
                    if (F10 != null)
                    {
                        myEvent = new EventArgs();
                        F10(this, myEvent);
                    }
                    break;
                case Key.F11:
                    if (F11 != null)
                    {
                        myEvent = new EventArgs();
                        F11(this, myEvent);
                    }
                    break;
                case Key.F12:
                    if (F12 != null)
                    {
                        myEvent = new EventArgs();
                        F12(this, myEvent);
                    }
                    break;
            }
        }


        /// <summary>
        /// Export flow: permission check, PrepareExportExcel, a save dialog named after the window
        /// title and date, then either the module's CustomizeExportExcel handler or the built-in
        /// exporter.
        /// </summary>
        private void ExportToExcel()
        {
            // Any non-null result of this call stops the export without a message; a null result
            // lets it go on.
            var isDenyExport = Call.Method("WELTALOR.WELTALOR", "ExportPermission", null, new object[] { StartupBase.Menu_Id });
            if (isDenyExport != null) return;
            // Raised before the dialog, so modules can load detail lines into the grids before
            // they are written.
            if (PrepareExportExcel != null) PrepareExportExcel(this, EventArgs.Empty);

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // After Cat_Dau, the characters ':', '/', '"' and '.' in the title each become '_', so
            // the name is usable as a file and sheet name.
            string strSheetName = SysFunc.Cat_Dau(frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            strSheetName = strSheetName.Replace('"', '_').Replace(".", "_");

            // The date uses the culture's short pattern with '/' turned into '-', so a pattern
            // such as dd/MM/yyyy appears as dd-MM-yyyy in the name.
            strSheetName = strSheetName + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            // The type filter below offers only .xlsx when the master view exceeds the .xls limits
            // of 65536 rows or 256 columns; otherwise it offers both formats.
            saveFileDialog.FileName = strSheetName;
            //Check version excel

            if ((frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256)
                saveFileDialog.Filter = "Excel 2007|*.xlsx" ;
            else
                saveFileDialog.Filter =
                    "Excel 2003|*.xls|Excel 2007|*.xlsx" ;

            saveFileDialog.Title = "Save a file";
            // ValidateNames is true unless set otherwise, so the suggested name is normally kept.
            if (!saveFileDialog.ValidateNames) saveFileDialog.FileName = "";
            // ShowDialog returns a nullable bool; only an explicit true, meaning the user
            // confirmed, goes on to write anything.
            if (saveFileDialog.ShowDialog() == true)
            {
                // A handler on CustomizeExportExcel replaces the built-in export, and an empty
                // file name skips both.
                if (!string.IsNullOrEmpty(saveFileDialog.FileName) && CustomizeExportExcel != null)
                    CustomizeExportExcel(this, new CusExcelEventArgs(frmBrw.oBrowse, frmBrw.oBrowseCt, sRelationKey, saveFileDialog));
                else if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    // Writes both grids with the relation key so master rows and their detail
                    // lines go to the chosen file.
                    GridViewExporter2 _excelFormat = new GridViewExporter2();
                    _excelFormat.Export(frmBrw.oBrowse, frmBrw.oBrowseCt, sRelationKey, saveFileDialog.FileName, false);

                }
            }
        }

        #endregion


        /// <summary>
        /// Adds one footer summary per field to the first layout of oBrowse, all using the same
        /// calculator and format.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                   new SummaryDefinition
                   {
                       SourceFieldName = fieldNames[i]
                       ,
                       StringFormat = stringFormat
                       ,
                       Calculator = kindSum
                   });
            }

        }

        /// <summary>
        /// Unlike the overload above, it computes each footer value once, from the master view as
        /// it is now, and stores the result as fixed text. Later filtering does not change it.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            // The master grid has a data source only after load, so calling this earlier adds
            // nothing. The filter array must match the field count or hold a single filter shared
            // by all fields.
            if ((DataGrid.DataSource != null) && (fieldNames.Length == filter.Length || filter.Length == 1))
            {

                // ToTable copies only the rows the view currently shows, so RowFilter applies on
                // top of each per-field filter expression.
                DataView dataView = DataGrid.DataSource as DataView;
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string strFilter = string.Empty;
                    // Example: fields [A, B] with filter ["K > 0"] uses "K > 0" for both; with two
                    // filters, A gets the first and B the second.
                    if (filter.Length == 1) strFilter = filter[0]; else strFilter = filter[i];

                    string result = string.Empty;

                    // Chosen by the calculator's Name; any other name leaves result empty and an
                    // empty StringFormat is stored.
                    switch (kindSum.Name)
                    {
                        case "Sum":
                            // Example: values 10, 20 and 30 with format "N2" give Sum 60,
                            // formatted as "60.00" under en-US.
                            result = FormatComputed(dataView.ToTable().Compute("Sum(" + fieldNames[i] + ")", strFilter), stringFormat);
                            break;
                        case "Average":
                            result = FormatComputed(dataView.ToTable().Compute("Avg(" + fieldNames[i] + ")", strFilter), stringFormat);
                            break;
                        case "Count":
                            result = FormatComputed(dataView.ToTable().Compute("Count(" + fieldNames[i] + ")", strFilter), stringFormat);
                            break;
                        case "Maximum":
                            result = FormatComputed(dataView.ToTable().Compute("Max(" + fieldNames[i] + ")", strFilter), stringFormat);
                            break;
                        case "Minimum":
                            result = FormatComputed(dataView.ToTable().Compute("Min(" + fieldNames[i] + ")", strFilter), stringFormat);
                            break;
                    }

                    // The computed text becomes the StringFormat and ValueSummaryCalculator
                    // supplies the value, so the footer shows the precomputed figure.
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new SummaryDefinition
                        {
                            SourceFieldName = fieldNames[i]
                            ,
                            StringFormat = result
                            ,
                            Calculator = new ValueSummaryCalculator()
                        });
                }
            }
        }

        /// <summary>
        /// Formats an aggregate result; Compute returns DBNull when no row matches, which is shown
        /// as zero, e.g. "0.00" with format "N2".
        /// </summary>
        private static string FormatComputed(object value, string stringFormat)
        {
            if (value == null || value == DBNull.Value) value = 0;
            return Convert.ToDouble(value).ToString(stringFormat);
        }

        /// <summary>
        /// Gan gia tri vao chan cua bang
        /// </summary>
        /// <param name="fieldNames">Tên các cột cần set</param>
        /// <param name="value">Gia trị cần đặt, hoặc mặc định đặt bằng nhau cho tất cả các trạng thái</param>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            // The value array must match the field count or hold one value for all fields;
            // otherwise nothing is added.
            if (fieldNames.Length == value.Length || value.Length == 1)
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string strValue = string.Empty;
                    // Example: fields [A, B, C] with value ["Total"] puts "Total" under all three.
                    if (value.Length == 1) strValue = value[0]; else strValue = value[i];

                    // Each definition is added to the first layout of oBrowse, and
                    // ValueSummaryCalculator supplies the value shown.
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new SummaryDefinition
                        {
                            SourceFieldName = fieldNames[i]
                            ,
                            StringFormat = strValue
                            ,
                            Calculator = new ValueSummaryCalculator()
                        });
                }
        }

    }
}
