/*
 * Wraps a browse window (FrmBrowseHDDT) so a caller can show a DataView in an Infragistics
 * XamDataGrid, with keyboard shortcuts and toolbar buttons routed to the caller's events. The
 * constructor builds the field layout, turns the view's Sort string into grid sort descriptions,
 * and hooks the window's Loaded event. The DataView is bound to the grid only when the window
 * loads; the toolbar buttons, key handlers and drill-down mouse handlers are also set up then.
 * Callers must subscribe to the events before calling Show or ShowDialog, because buttons without
 * subscribers are disabled at load time. Summary rows can be added afterwards through
 * AddTotalSummary and AddValueSummary.
 */
namespace LorlaNor.SM.FormBrowseHDDT
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Microsoft.Win32;
    using JalroTra;
    using LorlaNor.SM.SMFormBrowseHDDT;
    using SmErrorLib;
    using SmReport;
    using SysLib;

    public class FormBrowseHDDT
    {
        public bool VisibleMaNt0 { get; set; }
        /// <summary>
        /// Bound to the grid in frmBrw_Loaded; its Sort string is read in the constructor to seed
        /// the grid's sort.
        /// </summary>
        public DataView ObrowseView;
        public DataView ObrowseViewCt;
        /// <summary>
        /// Comma-separated browse field list, passed to SysFunc.CreateSumFieldList whenever summary
        /// fields are built.
        /// </summary>
        public string _fields { get; set; }
        public string BrowseFields { get { return _fields; } set { _fields = value; } }

        public string _fieldsCt { get; set; }
        public string BrowseFieldsCt { get { return _fieldsCt; } set { _fieldsCt = value; } }

        /// <summary>
        /// Semicolon-separated column names used to build the key filter for the active record.
        /// </summary>
        public string sRelationKey;
        /// <summary>
        /// The window every member of this class acts on; it is created when this object is
        /// constructed.
        /// </summary>
        public LorlaNor.SM.SMFormBrowseHDDT.FrmBrowseHDDT frmBrw = new LorlaNor.SM.SMFormBrowseHDDT.FrmBrowseHDDT();
        /// <summary>
        /// When non-empty, it is appended with "and" to the key filter built in
        /// GrdBrowse_RecordActivated.
        /// </summary>
        public string constCtFilter = "";
        /// <summary>
        /// Gets the active record.
        /// </summary>
        /// <value>The active record.</value>
        public DataRecord ActiveRecord
        {
            // This is a direct cast, so it throws if the active record is not a DataRecord (for
            // example a group row); a null active record returns null.
            get
            {
                return (DataRecord)frmBrw.GrdBrowse.ActiveRecord;
            }
        }
        /// <summary>
        /// Gets the data grid.
        /// </summary>
        /// <value>The data grid.</value>
        public XamDataGrid DataGrid
        {
            get
            {
                return frmBrw.GrdBrowse;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormBrowseHDDT" /> class.
        /// </summary>
        /// <param name="strBrowse">The str browse.</param>
        /// <param name="sFieldKey">The s field key.</param>
        public FormBrowseHDDT(SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
        {
            // InitFormBrowse must run before FieldLayouts[0] is read below, because it adds the
            // layout that the sort setup changes.
            VisibleMaNt0 = false;
            ObrowseView = dv;
            ObrowseViewCt = dvCt;
            sRelationKey = sFieldKey;
            BrowseFields = strBrowse;
            BrowseFieldsCt = strBrowseCt;
            InitFormBrowse(ref frmBrw, dv, dvCt, strBrowse, strBrowseCt, sFieldKey);

            FieldLayout grdFieldLayout = this.DataGrid.FieldLayouts[0];
            // Sort
            if (!string.IsNullOrEmpty(ObrowseView.Sort))
            {
                // Each comma-separated entry is "name" or "name direction". For example, "A DESC,
                // B" sorts A descending and then B ascending. A sort column missing from the
                // layout is added as a collapsed field so the grid can still sort on it.
                string[] _sorts = ObrowseView.Sort.Split(',');
                foreach (string _field in _sorts)
                {
                    string[] _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length > 1)
                    {
                        if (grdFieldLayout.Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            Field _fd = new Field(_infoSort[0]);
                            _fd.Visibility = Visibility.Collapsed;
                            grdFieldLayout.Fields.Add(_fd);
                        }
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            grdFieldLayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Descending, false));
                        }
                        else
                        {
                            grdFieldLayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                        }
                    }
                    else
                    {
                        if (grdFieldLayout.Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
                        {
                            Field _fd = new Field(_field.Trim());
                            _fd.Visibility = Visibility.Collapsed;
                            grdFieldLayout.Fields.Add(_fd);
                        }
                        grdFieldLayout.SortedFields.Add(new FieldSortDescription(_field.Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                    }
                }
                // Holds the sort keys as they were just before a header click; the Sorting handler
                // fills it and the Sorted handler reads it.
                FieldSortDescription[] tempSort = null;

                this.DataGrid.Sorting += (s, e) =>
                {
                    // Copy current set of SortedFields to remember it.
                    tempSort = new FieldSortDescription[grdFieldLayout.SortedFields.Count];
                    grdFieldLayout.SortedFields.CopyTo(tempSort, 0);
                };

                // Rebuilds the sort so that a clicked header becomes the last key instead of
                // replacing the sort. For example, with [A, B], clicking C gives [A, B, C], and
                // clicking A again gives [B, A]. If the grid reports no sort description, the
                // clicked field is only removed.
                this.DataGrid.Sorted += (s, e) =>
                {

                    if (tempSort != null)
                    {
                        grdFieldLayout.SortedFields.Clear();

                        // Restore the sort that was remembered before grid actually applies new sorting.
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                                grdFieldLayout.SortedFields.Add(tempSort[i]);
                        }

                        if (e.SortDescription != null)
                        {
                            // Append the current sort.
                            grdFieldLayout.SortedFields.Add(e.SortDescription);
                        }
                    }
                };

            }

            // Binding and shortcut wiring wait for Loaded, so that callers can subscribe to the
            // events after construction.
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.GrdBrowse.RecordActivated += new EventHandler<RecordActivatedEventArgs>(GrdBrowse_RecordActivated);


        }

        /// <summary>
        /// Raised at the end of the window's Loaded handler with the window as sender, after the
        /// grid has been bound to ObrowseView.
        /// </summary>
        public event Form_Loaded FormBrowse_Loaded;

        public event GridKeyUp_Esc Esc;

        /// <summary>
        /// Subscribing to SHIFT_A, SHIFT_R, SHIFT_C, SHIFT_V or CTRL_R also keeps the matching
        /// toolbar button enabled; this is checked only when the window loads.
        /// </summary>
        public event GridKeyUp_SHIFT_A SHIFT_A;

        public event GridKeyUp_SHIFT_R SHIFT_R;

        public event GridKeyUp_SHIFT_C SHIFT_C;

        public event GridKeyUp_SHIFT_V SHIFT_V;

        public event GridKeyUp_CTRL_R CTRL_R;

        public event GridKeyUp_F5 F5;

        public event GridKeyUp_All KeyUp_All;

        /// <summary>
        /// Handles the RecordActivated event of the GrdBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RecordActivatedEventArgs"/> instance containing the event data.</param>
        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                // Builds a filter with one equality per key column of the active data record. For
                // example, with sRelationKey "A;B" and values 1 and x, the result is " 1=1  AND A
                // = '1' AND B = 'x'", followed by constCtFilter if set. The leading 1=1 lets every
                // key be appended with AND.
                var grid = sender as BasicGridView;
                if (grid.ActiveRecord != null && grid.ActiveRecord.Index >= 0 && grid.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    string cmdtFilter = " 1=1 ";
                    string[] _fields = sRelationKey.Split(';');
                    foreach (string _field in _fields)
                    {
                        if ((grid.ActiveRecord as DataRecord).DataItem != null)
                            cmdtFilter += string.Format(" AND {0} = '{1}'", _field, ((grid.ActiveRecord as DataRecord).DataItem as DataRowView)[_field].ToString());
                    }
                    if (constCtFilter.Length > 0)
                    {
                        cmdtFilter += " and " + constCtFilter;
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure, such as a key column missing from the row, is logged through
                // ErrorLog rather than thrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Handles the Loaded event of the FrmBrw control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            // A toolbar button stays enabled only when its event has a subscriber; the View button
            // is also collapsed when it has none.
            Button btnRTG = frmBrw.ToolBar.FindName("btnReleased") as Button;
            if (btnRTG != null && this.SHIFT_R == null)
                btnRTG.IsEnabled = false;

            Button btnDCX = frmBrw.ToolBar.FindName("btnAdjusted") as Button;
            if (btnDCX != null && this.SHIFT_A == null)
                btnDCX.IsEnabled = false;

            Button btnHB = frmBrw.ToolBar.FindName("btnCancelling") as Button;
            if (btnHB != null && this.SHIFT_C == null)
                btnHB.IsEnabled = false;

            Button btnLM = frmBrw.ToolBar.FindName("btnRefresh") as Button;
            if (this.CTRL_R == null)
                btnLM.IsEnabled = false;

            Button btnView = frmBrw.ToolBar.FindName("btnView") as Button;
            if (btnView != null && this.SHIFT_V == null)
            {
                btnView.IsEnabled = false;
                btnView.Visibility = Visibility.Collapsed;
            }
            // The data is bound here, so Records.Count below reflects ObrowseView.
            frmBrw.GrdBrowse.DataSource = ObrowseView;


            if (frmBrw.GrdBrowse.Records.Count > 0)
            {

                // Activation is deferred at Background priority so that it runs after the grid has
                // generated its records and layout; an empty grid just receives focus.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
            }
            else
                frmBrw.GrdBrowse.Focus();

            // Handlers are attached here rather than in the constructor, so each one applies only
            // once the window has loaded.
            frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

            frmBrw.GrdBrowse.MouseDoubleClick += new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            frmBrw.oBrowse.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(oBrowse_PreviewMouseLeftButtonUp);
            frmBrw.UpdateLayout();
            if (FormBrowse_Loaded != null)
            {
                RoutedEventArgs a = new RoutedEventArgs();
                FormBrowse_Loaded(sender, a);
            }

            // Fields Movement
            frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;

            // Field fixing stays off unless some field in the first layout already shows a fixed
            // button, in which case fixing to the near edge is allowed.
            frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.No;
            for (int j = 0; j < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; j++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[j].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }

            // Create sumary fields
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);

            // The language change is queued at Background priority so that it runs after the load
            // work above has finished.
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                frmBrw.ChangeLanguage();
            }));

        }



        /// <summary>
        /// Drill-down on a single click applies only when BrowseHelper.DrillDownType is "1";
        /// GrdBrowse_MouseDoubleClick handles every other value. Multi-click releases and clicks
        /// outside drill-down controls are ignored.
        /// </summary>
        private void oBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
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
        /// Updates the sumary fields.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
        }
        /// <summary>
        /// This is the double-click counterpart of oBrowse_PreviewMouseLeftButtonUp and is skipped
        /// when single-click drill-down is selected.
        /// </summary>
        private void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType == "1")
            {
                return;
            }
            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
            {
                return;
            }
            BrowseHelper.DrillDown(frmBrw.oBrowse);
        }

        /// <summary>
        /// Focuses the grid, activates the first record if none is active, and puts the active cell
        /// in the first column so arrow keys work at once. If the first record is not a DataRecord,
        /// the cast yields null and the resulting exception is logged.
        /// </summary>
        public void SetActiveRecord()
        {
            try
            {
                frmBrw.GrdBrowse.Focus();

                if (frmBrw.GrdBrowse.ActiveRecord == null)
                {
                    frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                }

                this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell =
                                   (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public void SetActiveRecordCt()
        {
        }

        /// <summary>
        /// PreviewKeyDown runs before the grid's own key handling. A Shift shortcut marks the key
        /// handled only when its event has a subscriber, so without one the key reaches the grid as
        /// usual.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (this.SHIFT_A != null)
                    {
                        EventArgs a = new EventArgs();
                        this.SHIFT_A(this, a);
                        e.Handled = true;
                    }
                }
            }
            if (e.Key == Key.R)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (this.SHIFT_R != null)
                    {
                        EventArgs a = new EventArgs();
                        this.SHIFT_R(this, a);
                        e.Handled = true;
                    }
                }
            }
            if (e.Key == Key.F5)
            {
                if (this.F5 != null)
                {
                    EventArgs a = new EventArgs();
                    this.F5(this, a);
                    e.Handled = true;
                }
            }
            if (e.Key == Key.C)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (this.SHIFT_C != null)
                    {
                        EventArgs a = new EventArgs();
                        this.SHIFT_C(this, a);
                        e.Handled = true;
                    }
                }
            }
            if (e.Key == Key.V)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (this.SHIFT_V != null)
                    {
                        EventArgs a = new EventArgs();
                        this.SHIFT_V(this, a);
                        e.Handled = true;
                    }
                }
            }
            // Ctrl+S exports the grid without marking the key handled.
            if (e.Key == Key.S)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ExportToExcel();
                }
            }

            // Shift+R is checked above, so pressing Ctrl+Shift+R can raise both SHIFT_R and
            // CTRL_R.
            if (e.Key == Key.R)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs e2 = new EventArgs();
                    if (CTRL_R == null)
                        return; //bỏ đi nếu không tuân thủ cơ chế event->error
                    CTRL_R(this, e2);

                    // After the subscriber reloads the data, the user's sort is cleared. The first
                    // record is then reselected and report properties are refreshed, both at
                    // Background priority so that they run after the grid has rebuilt.
                    this.DataGrid.FieldLayouts[0].SortedFields.Clear();
                    if (frmBrw.GrdBrowse.Records.Count > 0)
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetActiveRecord));
                    }

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SmReport.Report.Properties.Update();

                    }), DispatcherPriority.Background);
                    return;
                }
            }
        }//frmBrw_PreviewKeyDown


        /// <summary>
        /// ShowBrowse is called on the window before it is displayed modally; Show below does the
        /// same without blocking.
        /// </summary>
        public void ShowDialog()
        {
            BrowseHelper.ShowBrowse(this.frmBrw);
            frmBrw.ShowDialog();

        }

        public void Show()
        {
            BrowseHelper.ShowBrowse(this.frmBrw);
            frmBrw.Show();

        }

        /// <summary>
        /// Sets the window language from the current thread culture, because WPF formats bound
        /// values by the element's Language rather than by the thread culture. The grid layout is
        /// created from strBrowse and the columns of dt.Table, and the window is placed at the
        /// top-left corner of the screen.
        /// </summary>
        private void InitFormBrowse(ref FrmBrowseHDDT oForm, DataView dt, DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey)
        {
            oForm.Language = XmlLanguage.GetLanguage(
                Thread.CurrentThread.CurrentCulture.Name);
            FieldLayout fl = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);
            oForm.GrdBrowse.FieldLayouts.Add(fl);

            oForm.Left = 0;
            oForm.Top = 0;
        }

        /// <summary>
        /// Exports to excel.
        /// </summary>
        private void ExportToExcel()
        {
            ExportToExcel(false);
        }
        /// <summary>
        /// The file name comes from the window title after SysFunc.Cat_Dau, with ':', '/', '"' and
        /// '.' replaced by '_', followed by today's date in the short date pattern with '/' changed
        /// to '-'. For example, a pattern dd/MM/yyyy gives "Title (dd-MM-yyyy)".
        /// </summary>
        private void ExportToExcel(bool isShowAll)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string filename = SysFunc.Cat_Dau(frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            filename = filename.Replace('"', '_').Replace(".", "_");
            filename = string.Format("{0} ({1})", filename, DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-"));
            dlg.FileName = filename;
            // The .xls format is limited to 65536 rows and 256 columns, so above either count only
            // .xlsx is offered. isShowAll is passed unchanged to GridViewExporter.
            if ((this.frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (this.frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256)
            {
                dlg.Filter = "Excel 2007|*.xlsx";
            }
            else
            {
                dlg.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            }
            dlg.Title = "Save a file";
            if (!dlg.ValidateNames) dlg.FileName = "";

            bool? result = dlg.ShowDialog();
            if (result == true && !string.IsNullOrEmpty(dlg.FileName))
            {
                GridViewExporter expt = new GridViewExporter();
                expt.Export(this.frmBrw.oBrowse, dlg.FileName, isShowAll, StartupBase.SysObj);
            }
        }


        /// <summary>
        /// Adds the total summary.
        /// </summary>
        /// <param name="fieldNames">Names of the fields.</param>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            // Adds one summary per field using the given calculator, which the grid evaluates over
            // its own records.
            for (int i = 0; i < fieldNames.Length; i++)
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = stringFormat,
                    Calculator = kindSum
                });
        }

        /// <summary>
        /// Computes each summary once, at call time, with DataTable.Compute on a copy of the bound
        /// view's rows. filter holds DataTable filter expressions: either one shared by all fields
        /// or one per field. Any other count, or an unbound grid, returns without adding anything.
        /// For example, fields [X, Y] with filter ["Q &gt; 0"] sum X and Y over the rows where Q
        /// &gt; 0.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            if (((XamDataGrid)DataGrid).DataSource == null)
                return;

            if (fieldNames.Length != filter.Length && filter.Length != 1)
                return;

            DataView dataView = ((XamDataGrid)DataGrid).DataSource as DataView;
            for (int i = 0; i < fieldNames.Length; i++)
            {
                string strCondition = string.Empty;

                if (filter.Length == 1)
                {
                    strCondition = filter[0];
                }
                else
                {
                    strCondition = filter[i];
                }

                string strResult = string.Empty;

                // kindSum.Name selects the aggregate; an unrecognised name leaves strResult empty.
                // A DBNull result, when no rows match, is shown as 0, formatted with stringFormat.
                switch (kindSum.Name)
                {
                    case "Sum":
                        // ToTable copies the view's visible rows, so the view's RowFilter applies
                        // in addition to strCondition; a copy is made for each field.
                        object sumValue = dataView.ToTable().Compute("Sum(" + fieldNames[i] + ")", strCondition);
                        double sum = sumValue == DBNull.Value ? 0 : Convert.ToDouble(sumValue);
                        strResult = sum.ToString(stringFormat);
                        break;
                    case "Average":
                        object avgValue = dataView.ToTable().Compute("Avg(" + fieldNames[i] + ")", strCondition);
                        double average = avgValue == DBNull.Value ? 0 : Convert.ToDouble(avgValue);
                        strResult = average.ToString(stringFormat);
                        break;
                    case "Count":
                        double count = Convert.ToDouble(dataView.ToTable().Compute("Count(" + fieldNames[i] + ")", strCondition));
                        strResult = count.ToString(stringFormat);
                        break;
                    case "Maximum":
                        object maxValue = dataView.ToTable().Compute("Max(" + fieldNames[i] + ")", strCondition);
                        double max = maxValue == DBNull.Value ? 0 : Convert.ToDouble(maxValue);
                        strResult = max.ToString(stringFormat);
                        break;
                    case "Minimum":
                        object minValue = dataView.ToTable().Compute("Min(" + fieldNames[i] + ")", strCondition);
                        double min = minValue == DBNull.Value ? 0 : Convert.ToDouble(minValue);
                        strResult = min.ToString(stringFormat);
                        break;
                }

                // The computed text is passed as StringFormat with a ValueSummaryCalculator, so
                // the figure is fixed and does not follow later changes to the data.
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = strResult,
                    Calculator = new ValueSummaryCalculator()
                });
            }
        }

        /// <summary>
        /// Adds fixed text summaries; value follows the same rule as filter above: one entry for
        /// all fields or one per field, and any other count adds nothing.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            if (fieldNames.Length != value.Length && value.Length != 1)
                return;

            for (int i = 0; i < fieldNames.Length; i++)
            {
                string strValue = string.Empty;

                if (value.Length == 1)
                {
                    strValue = value[0];
                }
                else
                {
                    strValue = value[i];
                }

                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = strValue,
                    Calculator = new ValueSummaryCalculator()
                });
            }
        }

        /// <summary>
        /// Handler signatures for the public events. FormBrowse_Loaded is raised with the window as
        /// sender; the key events are raised with this wrapper as sender and empty EventArgs.
        /// </summary>
        public delegate void Form_Loaded(object sender, EventArgs e);
        public delegate void GridKeyUp_Esc(object sender, EventArgs e);
        public delegate void GridKeyUp_SHIFT_A(object sender, EventArgs e);
        public delegate void GridKeyUp_SHIFT_R(object sender, EventArgs e);
        public delegate void GridKeyUp_SHIFT_C(object sender, EventArgs e);
        public delegate void GridKeyUp_SHIFT_V(object sender, EventArgs e);
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);
        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        public delegate void GridKeyUp_All(object sender, EventArgs e);

    }
}
