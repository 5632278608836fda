/*
 * Wraps a browse window that holds an Infragistics XamDataGrid bound to a DataView, and turns the
 * window's keyboard and mouse input into events that callers subscribe to. A constructor builds
 * the grid's field layout from a browse field string and copies the view's sort expression into
 * the grid. When the window loads, its Loaded handler binds the view, wires the input handlers,
 * raises FormBrowse3_Loaded and then getdata, and finishes the grid settings. Key-down handles the
 * Ctrl shortcuts and records in KeyDownMe and IsCtrlKey what the matching key-up may raise. Row
 * colouring, summaries and Excel export then act on the window's oBrowse presenter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using SmErrorLib;
using LorlaNor.SM.SMFormBrowse;
using SmReport;
using SysLib;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace LorlaNor.SM.FormBrowse3
{
    public class FormBrowse3 
    {
        /// <summary>
        /// Window shown by Show and ShowDialog, through which every grid access goes; it is set to
        /// null shortly after the window unloads, so later calls through this object find it null.
        /// </summary>
        public FrmBrowse3 frmBrw = new FrmBrowse3();

        /// <summary>
        /// View bound as the grid's DataSource when the window loads; the three-argument
        /// constructor also reads its Sort expression to seed the grid's initial sort.
        /// </summary>
        public DataView ObrowseView;

        /// <summary>
        /// When false, neither the F3 drill-down hook added on load nor the single-click drill-down
        /// is enabled; the double-click path does not check it.
        /// </summary>
        public bool AllowModifyVoucher = true;

        /// <summary>
        /// Cell-area style captured just before SetRowColorByTag or SetRowColorByTag2 replaces it.
        /// RemoveSetRowColor puts back this captured style, so after two colouring calls it
        /// restores the first call's style, not the grid's original one.
        /// </summary>
        public Style defaultDataRecordCellAreaStyle;

        /// <summary>
        /// Each event below keeps its handlers in a private delegate field with explicit add and
        /// remove, so this class can test for subscribers and invoke them from its key and load
        /// handlers.
        /// </summary>
        public delegate void Form_Loaded(object sender, EventArgs e);
        private Form_Loaded form_loaded;
        public event Form_Loaded FormBrowse3_Loaded
        {
            add { form_loaded += value; }
            remove { form_loaded -= value; }
        }
        
        /// <summary>
        /// Returns the grid's active record only when it is a data row; when there is no active
        /// record, or the active record is of any other type, callers get null.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get {
                if (frmBrw.GrdBrowse.ActiveRecord == null) return null;
                if (frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return null;
                return ((DataRecord)(frmBrw.GrdBrowse.ActiveRecord));
            }
        }

        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }

        public delegate void GridKeyUp_Esc(object sender, EventArgs e);
        private GridKeyUp_Esc grdKeyUp_Esc;
        public event GridKeyUp_Esc Esc
        {
            add { grdKeyUp_Esc += value; }
            remove { grdKeyUp_Esc -= value; }
        }

        public delegate void GridKeyUp_F1(object sender, EventArgs e);
        private GridKeyUp_F1 grdKeyUp_F1;
        public event GridKeyUp_F1 F1
        {
            add { grdKeyUp_F1 += value; }
            remove { grdKeyUp_F1 -= value; }
        }

        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        private GridKeyUp_F2 grdKeyUp_F2;
        public event GridKeyUp_F2 F2
        {
            add { grdKeyUp_F2 += value; }
            remove { grdKeyUp_F2 -= value; }
        }

        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        private GridKeyUp_F3 grdKeyUp_F3;
        public event GridKeyUp_F3 F3
        {
            add { grdKeyUp_F3 += value; }
            remove { grdKeyUp_F3 -= value; }
        }

        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        private GridKeyUp_F4 grdKeyUp_F4;
        public event GridKeyUp_F4 F4
        {
            add { grdKeyUp_F4 += value; }
            remove { grdKeyUp_F4 -= value; }
        }

        public delegate void GridKeyUp_F5(object sender, System.EventArgs e);
        private GridKeyUp_F5 grdKeyUp_F5;
        public event GridKeyUp_F5 F5
        {
            add { grdKeyUp_F5 += value; }
            remove { grdKeyUp_F5 -= value; }
        }

        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        private GridKeyUp_F6 grdKeyUp_F6;
        public event GridKeyUp_F6 F6
        {
            add { grdKeyUp_F6 += value; }
            remove { grdKeyUp_F6 -= value; }
        }

        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        private GridKeyUp_F7 grdKeyUp_F7;
        public event GridKeyUp_F7 F7
        {
            add { grdKeyUp_F7 += value; }
            remove { grdKeyUp_F7 -= value; }
        }

        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        private GridKeyUp_F8 grdKeyUp_F8;
        public event GridKeyUp_F8 F8
        {
            add { grdKeyUp_F8 += value; }
            remove { grdKeyUp_F8 -= value; }
        }

        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        private GridKeyUp_F9 grdKeyUp_F9;
        public event GridKeyUp_F9 F9
        {
            add { grdKeyUp_F9 += value; }
            remove { grdKeyUp_F9 -= value; }
        }

        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        private GridKeyUp_F10 grdKeyUp_F10;
        public event GridKeyUp_F10 F10
        {
            add { grdKeyUp_F10 += value; }
            remove { grdKeyUp_F10 -= value; }
        }

        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        private GridKeyUp_F11 grdKeyUp_F11;
        public event GridKeyUp_F11 F11
        {
            add { grdKeyUp_F11 += value; }
            remove { grdKeyUp_F11 -= value; }
        }

        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        private GridKeyUp_F12 grdKeyUp_F12;
        public event GridKeyUp_F12 F12
        {
            add { grdKeyUp_F12 += value; }
            remove { grdKeyUp_F12 -= value; }
        }

        /// <summary>
        /// CTRL_R and the four Ctrl+F events share one delegate type but each has its own backing
        /// field; CTRL_R and the Ctrl+F events are raised from key-down, not from key-up.
        /// </summary>
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);
        private GridKeyUp_CTRL_R grdKeyUp_CTRL_R;
        public event GridKeyUp_CTRL_R CTRL_R
        {
            add { grdKeyUp_CTRL_R += value; }
            remove { grdKeyUp_CTRL_R -= value; }
        }
        private GridKeyUp_CTRL_R grdKeyUp_CTRL_R1;
        public event GridKeyUp_CTRL_R CTRL_F5
        {
            add { grdKeyUp_CTRL_R1 += value; }
            remove { grdKeyUp_CTRL_R1 -= value; }
        }
        private GridKeyUp_CTRL_R grdKeyUp_CTRL_R2;
        public event GridKeyUp_CTRL_R CTRL_F6
        {
            add { grdKeyUp_CTRL_R2 += value; }
            remove { grdKeyUp_CTRL_R2 -= value; }
        }
        private GridKeyUp_CTRL_R grdKeyUp_CTRL_R3;
        public event GridKeyUp_CTRL_R CTRL_F10
        {
            add { grdKeyUp_CTRL_R3 += value; }
            remove { grdKeyUp_CTRL_R3 -= value; }
        }
        private GridKeyUp_CTRL_R grdKeyUp_CTRL_R4;
        public event GridKeyUp_CTRL_R CTRL_F12
        {
            add { grdKeyUp_CTRL_R4 += value; }
            remove { grdKeyUp_CTRL_R4 -= value; }
        }

        /// <summary>
        /// Set by every key-down the window previews and cleared at the end of every key-up. The F3
        /// key-up event fires only while this is set, so a key-up whose key-down happened elsewhere
        /// does not trigger it.
        /// </summary>
        public bool KeyDownMe = false;
        /// <summary>
        /// Set when a Ctrl shortcut is handled on key-down, so the next key-up skips the plain F5,
        /// F6, F10 and F12 events; it is cleared only on the per-key key-up path, not while
        /// KeyUp_All has subscribers.
        /// </summary>
        private bool IsCtrlKey = false;
        public delegate void GridKeyUp_All(object sender, EventArgs e);
        private GridKeyUp_All grdKeyUp_All;
        public event GridKeyUp_All KeyUp_All
        {
            add { grdKeyUp_All += value; }
            remove { grdKeyUp_All -= value; }
        }

        /// <summary>
        /// Raised once from the Loaded handler, after the grid is bound and FormBrowse3_Loaded has
        /// been raised.
        /// </summary>
        public delegate void GetData();
        private GetData get_data;
        public event GetData getdata
        {
            add { get_data += value; }
            remove { get_data -= value; }
        }

        protected string _fields { get; set; }

        /// <summary>
        /// Field string used to build the field layout, the sum field list and the clipboard text;
        /// it must be set before the layout is built.
        /// </summary>
        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }
        public bool VisibleMaNt0 { get; set; }
        /// <summary>
        /// Builds no field layout and binds no view. The caller must set ObrowseView and
        /// BrowseFields and call the public InitFormBrowse3 before the window loads, because that
        /// call is also what subscribes the key-up handler.
        /// </summary>
        public FormBrowse3()
        {
            VisibleMaNt0 = false;
            frmBrw.Loaded += frmBrw_Loaded;
        }
        /// <summary>
        /// Builds the layout from strBrowse and the view's table, then turns the view's Sort
        /// expression into grid sort descriptions so the grid starts in the same order.
        /// </summary>
        public FormBrowse3(SysObject SysObj, DataView dv, string strBrowse)
        {
            VisibleMaNt0 = false;
            ObrowseView = dv;
            BrowseFields = strBrowse;
            InitFormBrowse3(ref frmBrw, strBrowse, dv.Table);
            // Example: Sort "A DESC, B" gives A descending and then B ascending. Any sort key the
            // layout lacks is first added as a collapsed field.
            if (string.IsNullOrEmpty(ObrowseView.Sort) == false)
            {
                string[] infoArr = ObrowseView.Sort.Split(',');
                Field tmpField ;

                FieldSortDescription[] tempSort = null;
                foreach (string _field in infoArr)
                {
                    // Each comma-separated entry is split on spaces. A second word of desc or
                    // descending, in any case, sorts descending; any other second word sorts
                    // ascending, and a bare name sorts ascending.
                    string[] _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length>1)
                    {
                        if (this.DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            tmpField = new Field(_infoSort[0]);
                            tmpField.Visibility = Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(tmpField);
                        }
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {

                            DataGrid.FieldLayouts[0].SortedFields.Add(
                                        new FieldSortDescription(
                                            _infoSort[0].Trim(),
                                            ListSortDirection.Descending, false)); ;
                        }
                        else
                            DataGrid.FieldLayouts[0].SortedFields.Add(
                                    new FieldSortDescription(
                                        _infoSort[0].Trim(),
                                        ListSortDirection.Ascending, false));
                    }
                    else
                    {
                        if (this.DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
                        {
                            tmpField = new Field(_field.Trim());
                            tmpField.Visibility = Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(tmpField);
                        }
                        DataGrid.FieldLayouts[0].SortedFields.Add(
                            new FieldSortDescription(
                                _field.Trim(), ListSortDirection.Ascending, false));
                    }
                }

                // Snapshot of the sort descriptions taken just before a header-click sort, for the
                // Sorted handler below; both handlers are attached only when the view came with a
                // sort expression.
                DataGrid.Sorting += (s, e) =>
                {
                    tempSort = new FieldSortDescription[this.DataGrid.FieldLayouts[0].SortedFields.Count];
                    this.DataGrid.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0); ;
                };

                // Rebuilds the sort list from the snapshot with the clicked field removed, then
                // appends that field's new description, so a click makes it the last sort key
                // instead of replacing the others. Example: [A asc, B desc] plus a click that
                // sorts B ascending gives [A asc, B asc]; a click on C gives [A asc, B desc, C
                // asc]. A null description drops the field.
                DataGrid.Sorted += (s, e) =>
                {
                    if (tempSort != null)
                    {
                        DataGrid.FieldLayouts[0].SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                                this.DataGrid.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                            
                        }
                        if (e.SortDescription != null)
                            this.DataGrid.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                    }
                };
                
            }
            frmBrw.Loaded += frmBrw_Loaded;
        }
        /// <summary>
        /// Builds a layout from strBrowse alone, with no table, and leaves ObrowseView null; the
        /// caller must set ObrowseView before the window loads, because the Loaded handler binds it
        /// and reads its Table.
        /// </summary>
        public FormBrowse3(SysObject SysObj, string strBrowse)
        {
            VisibleMaNt0 = false;
            BrowseFields = strBrowse;
            InitFormBrowse3(ref frmBrw, strBrowse, null);
            frmBrw.Loaded += frmBrw_Loaded;
        }
        /// <summary>
        /// Runs when the window loads. The view must be bound first, because the DataSource casts
        /// and the record check below read it; only then are the input handlers wired, the
        /// subscriber events raised and the grid settings finished.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);
            frmBrw.GrdBrowse.DataSource = ObrowseView;
            frmBrw.Unloaded += frmBrw_Unloaded;

            // Skipped when VisibleMaNt0 is true; Ctrl+R repeats this call after a refresh under
            // the same condition.
            if (!VisibleMaNt0)
                BrowseHelper.UpdateVisibleMaNt0((DataView)frmBrw.GrdBrowse.DataSource);
            // F3 drill-down is added only when the helper accepts the bound table and
            // AllowModifyVoucher is true. It goes onto the private F3 delegate, so it runs
            // alongside any F3 subscribers on key-up.
            if (BrowseHelper.CanDrillDown(((DataView)frmBrw.GrdBrowse.DataSource).Table))
            {
                if (this.AllowModifyVoucher)
                    this.grdKeyUp_F3 += (s, a) => { BrowseHelper.DrillDown(frmBrw.oBrowse); };

            }
            // Activating the first record and focusing the grid is posted at Background priority,
            // so it runs after layout and render work already queued at higher priority; with no
            // records nothing is posted.
            if (frmBrw.GrdBrowse.Records.Count > 0)
                frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                    frmBrw.GrdBrowse.Focus();
                }));

            // These three subscriptions are removed again in frmBrw_Unloaded.
            frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            frmBrw.GrdBrowse.MouseDoubleClick += GrdBrowse_MouseDoubleClick;
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += GrdBrowse_PreviewMouseLeftButtonDown;
            
            // Forces a layout pass before the subscribers run, so FormBrowse3_Loaded handlers see
            // a measured and arranged grid.
            frmBrw.UpdateLayout();
            if (form_loaded != null )
            {
                // Subscribers receive a fresh, empty RoutedEventArgs, not the Loaded event's own
                // arguments.
                RoutedEventArgs ex = new RoutedEventArgs() ;
                form_loaded(sender, ex);
            }
            if (get_data != null)
                get_data();
            // Field moving stays within a logical row. Fixing is switched to the near side only
            // when at least one field in the first layout shows its fixed button, and stays off
            // otherwise.
            DataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;
            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }
            // Built after the subscribers have run, so any fields or data they changed are
            // included; UpdateSumaryFields repeats this call.
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
            // Language switching is deferred at Background priority, so it runs after the load
            // work above.
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                frmBrw.ChangeLanguage();
            }));
        }

        /// <summary>
        /// Single-click drill-down. It acts only on the first click of a sequence, only when
        /// modifications are allowed and the helper's DrillDownType is "1", and only when the
        /// click's original source is a type the helper accepts. Exceptions are logged rather than
        /// passed into WPF input handling.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (!AllowModifyVoucher) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                    BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
               ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Detaches the handlers added on load. Clearing frmBrw is posted at Background priority,
        /// so it happens after the current unload processing finishes.
        /// </summary>
        void frmBrw_Unloaded(object sender, RoutedEventArgs e)
        {
            frmBrw.Loaded -= frmBrw_Loaded;
            frmBrw.PreviewKeyDown -= frmBrw_PreviewKeyDown;
            frmBrw.GrdBrowse.MouseDoubleClick -= GrdBrowse_MouseDoubleClick;
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown -= GrdBrowse_PreviewMouseLeftButtonDown;
            frmBrw.Loaded -= frmBrw_Loaded;
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    frmBrw = null;
                }));

           
        }
        /// <summary>
        /// Double-click drill-down applies whenever DrillDownType is not "1", the mirror of the
        /// single-click rule, so a given setting enables only one of the two.
        /// </summary>
        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType == "1") return;
            if (BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                BrowseHelper.DrillDown(frmBrw.oBrowse);
        }

        /// <summary>
        /// Colours the text without making it bold.
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color)
        {
            SetRowColorByTag(ColumnTag, ArrValue, color, false);
        }
        /// <summary>
        /// Replaces the cell-area style with one built on the current style, or on the Office 2007
        /// blue theme default when none is set. It adds one DataTrigger per semicolon-separated
        /// value, each setting the foreground to color and, when IsBold is set, bold weight.
        /// Example: ColumnTag "S" with ArrValue "1;3" colours rows whose S is "1" or "3".
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color,bool IsBold)
        {
            // Saved before the replacement so RemoveSetRowColor can restore it; the new style is
            // also based on it, so earlier styling carries over.
            defaultDataRecordCellAreaStyle = this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style style = new Style(typeof(DataRecordCellArea));
            if (defaultDataRecordCellAreaStyle == null)
            {
                style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                style.BasedOn = defaultDataRecordCellAreaStyle;
            }
            // One binding, shared by every trigger, reads ColumnTag from the record's data item,
            // with the cell area itself as the source.
            Binding binding = new Binding("Record.DataItem." + ColumnTag);
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            Setter setter = new Setter(DataRecordCellArea.ForegroundProperty, new SolidColorBrush(color));
            Setter boldSetter = new Setter(DataRecordCellArea.FontWeightProperty, FontWeights.Bold);
            string[] arr = ArrValue.Split(';');
            DataTrigger[] trA = new DataTrigger[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                trA[i] = new DataTrigger();
                trA[i].Binding = binding;
                trA[i].Value = arr[i];
                trA[i].Setters.Add(setter);
                if (IsBold)
                {
                    trA[i].Setters.Add(boldSetter);
                }
                style.Triggers.Add(trA[i]);
            }
            // A failure to assign the style is logged, not thrown.
            try
            {
                this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Defaults to a dark green foreground, RGB (0, 128, 64).
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue)
        {
            SetRowColorByTag(
                ColumnTag, ArrValue, System.Windows.Media.Color.FromRgb(0, 128, 64));
        }
        /// <summary>
        /// Defaults to a pale green background, RGB (224, 242, 224).
        /// </summary>
        public void SetRowColorByTag2(string ColumnTag, string ArrValue)
        {
            SetRowColorByTag2(
                ColumnTag, ArrValue, System.Windows.Media.Color.FromRgb(224, 242, 224));
        }
        /// <summary>
        /// Shades the background only of rows where every pair matches. Value i of ArrValue is
        /// compared with column i of ColumnTag, and the MultiDataTrigger fires only when all
        /// conditions hold. Example: ColumnTag "A;B" with ArrValue "1;x" shades rows where A is "1"
        /// and B is "x". ColumnTag needs at least as many entries as ArrValue, or the indexing
        /// throws; extra columns are ignored.
        /// </summary>
        public void SetRowColorByTag2(string ColumnTag, string ArrValue, Color color)
        {
            defaultDataRecordCellAreaStyle = this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style style = new Style(typeof(DataRecordCellArea));
            if (defaultDataRecordCellAreaStyle == null)
            {
                style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                style.BasedOn = defaultDataRecordCellAreaStyle;
            }
            #region foo
            string[] tagArr = ColumnTag.Split(';');
            string[] ArrV = ArrValue.Split(';');
            MultiDataTrigger mdt = new MultiDataTrigger();
            for (int i = 0; i < ArrV.Length; i++)
            {
                Binding binding = new Binding("Record.DataItem." + tagArr[i]);
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                Condition condition = new Condition(binding, ArrV[i]);
                mdt.Conditions.Add(condition);
            }

            Setter setter = new Setter(DataRecordCellArea.BackgroundProperty, new SolidColorBrush(color));
            mdt.Setters.Add(setter);
            style.Triggers.Add(mdt);
            #endregion
            try
            {
                this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Restores the style captured by the last colouring call; before any colouring call the
        /// field is null, so the cell-area style is set to null.
        /// </summary>
        public void RemoveSetRowColor()
        {
            this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = defaultDataRecordCellAreaStyle;
        }
        /// <summary>
        /// Handles the Ctrl shortcuts on preview key-down, before the grid sees the key. Ctrl+P
        /// raises the F7 event, and Ctrl+F5, F6, F10 and F12 raise their own events; the key is
        /// marked handled only when a subscriber exists. Each of these sets IsCtrlKey, so the
        /// following key-up does not also raise the plain F-key event.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyDownMe = true;
            if (e.Key == Key.P && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (grdKeyUp_F7 != null)
                {
                    EventArgs es = new EventArgs();
                    grdKeyUp_F7(this, es);
                    e.Handled = true;
                }
                IsCtrlKey = true;
            }
            if (e.Key == Key.F5 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (grdKeyUp_CTRL_R1 != null)
                {
                    EventArgs es = new EventArgs();
                    grdKeyUp_CTRL_R1(this, es);
                    e.Handled = true;
                }
                IsCtrlKey = true;
            }
            if (e.Key == Key.F6 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (grdKeyUp_CTRL_R2 != null)
                {
                    EventArgs es = new EventArgs();
                    grdKeyUp_CTRL_R2(this, es);
                    e.Handled = true;
                }
                IsCtrlKey = true;
            }
            if (e.Key == Key.F10 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (grdKeyUp_CTRL_R3 != null)
                {
                    EventArgs es = new EventArgs();
                    grdKeyUp_CTRL_R3(this, es);
                    e.Handled = true;
                }
                IsCtrlKey = true;
            }
            if (e.Key == Key.F12 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (grdKeyUp_CTRL_R4 != null)
                {
                    EventArgs es = new EventArgs();
                    grdKeyUp_CTRL_R4(this, es);
                    e.Handled = true;
                }
                IsCtrlKey = true;
            }
            // Ctrl+S checks only the left Ctrl key, while Ctrl+E accepts either Ctrl key; both
            // start the export.
            if (e.Key == Key.S && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                ExportToExcel();
            }
            // Ctrl+R does nothing without a CTRL_R subscriber, and its return also skips the later
            // checks in this handler. Otherwise it raises the event, repeats the visibility
            // update, clears all grid sorting including any seeded from the view, and posts a
            // report property update at Background priority.
            if (e.Key == Key.R && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                EventArgs es = new EventArgs();
                if (grdKeyUp_CTRL_R == null) return;
                grdKeyUp_CTRL_R(this, es);
                if (VisibleMaNt0 == false)
                    BrowseHelper.UpdateVisibleMaNt0((DataView)frmBrw.GrdBrowse.DataSource);
                DataGrid.FieldLayouts[0].SortedFields.Clear();
                IsCtrlKey = true;

                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        Report.Properties.Update();
                    }), System.Windows.Threading.DispatcherPriority.Background);

            }
            if (e.Key == Key.E && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                ExportToExcel();
            } 
            // Checks key states rather than e.Key, so it fires on any key-down while C, Ctrl and
            // Shift are all held; it copies grid text built from BrowseFields to the clipboard.
            if (Keyboard.IsKeyDown(Key.C)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                && (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift)))
            {
                Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(this.DataGrid, this.BrowseFields));
            }
        }

        /// <summary>
        /// Both methods let the helper prepare the window first; ShowDialog blocks until the window
        /// closes, while Show returns at once.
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
        /// <summary>
        /// Builds the layout for an instance made with the parameterless constructor and does
        /// nothing while ObrowseView is null; each call adds another field layout and another
        /// key-up subscription.
        /// </summary>
        public void InitFormBrowse3()
        {
            if (ObrowseView != null)
                this.InitFormBrowse3(ref frmBrw, BrowseFields, this.ObrowseView.Table);
        }
        /// <summary>
        /// Sets the window language from the current thread culture and adds a layout built from
        /// strBrowse and dt, where dt is null when only the field string is known. It then hooks
        /// the window's KeyUp. The rest of the class reads this layout as FieldLayouts[0].
        /// </summary>
        private void InitFormBrowse3(ref FrmBrowse3 oForm, string strBrowse, DataTable dt)
        {
            oForm.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            FieldLayout TempFieldLayout = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt);
            oForm.GrdBrowse.FieldLayouts.Add(TempFieldLayout);
            oForm.KeyUp += GrdBrowse_KeyUp;
        }
        /// <summary>
        /// Repeats the sum field setup that the Loaded handler performs.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
        }
        /// <summary>
        /// While KeyUp_All has subscribers, only that event is raised, for every key, and the
        /// per-key events are skipped. Otherwise the released key selects a single event: F3 fires
        /// only when KeyDownMe shows this window saw the key-down, and F5, F6, F10 and F12 are
        /// skipped right after a Ctrl shortcut. F3 and F7 mark the key handled.
        /// </summary>
        private void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            if (grdKeyUp_All != null)
            {
                EventArgs es = new EventArgs();
                grdKeyUp_All(this, es);
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        if (grdKeyUp_Esc != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_Esc(this, es);
                        }
                        break;
                    case Key.F1:
                        if (grdKeyUp_F1 != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F1(this, es);
                        }
                        break;
                    case Key.F2:
                        if (grdKeyUp_F2 != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F2(this, es);
                        }
                        break;
                    case Key.F3:
                        if (grdKeyUp_F3 != null && KeyDownMe == true)
                        {
                            e.Handled = true;
                            EventArgs es = new EventArgs();
                            grdKeyUp_F3(this, es);
                        }
                        break;
                    case Key.F4:
                        if (grdKeyUp_F4 != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F4(this, es);
                        }
                        break;
                    case Key.F5:
                        if (grdKeyUp_F5 != null && IsCtrlKey == false)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F5(this, es);
                        }
                        break;
                    case Key.F6:
                        if (grdKeyUp_F6 != null && IsCtrlKey == false)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F6(this, es);
                        }
                        break;
                    case Key.F7:
                        if (grdKeyUp_F7 != null)
                        {
                            e.Handled = true;
                            EventArgs es = new EventArgs();
                            grdKeyUp_F7(this, es);
                        }
                        break;
                    case Key.F8:
                        if (grdKeyUp_F8 != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F8(this, es);
                        }
                        break;
                    case Key.F9:
                        if (grdKeyUp_F9 != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F9(this, es);
                        }
                        break;
                    case Key.F10:
                        if (grdKeyUp_F10 != null && IsCtrlKey == false)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F10(this, es);
                        }
                        break;
                    case Key.F11:
                        if (grdKeyUp_F11 != null)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F11(this, es);
                        }
                        break;
                    case Key.F12:
                        if (grdKeyUp_F12 != null && IsCtrlKey == false)
                        {
                            EventArgs es = new EventArgs();
                            grdKeyUp_F12(this, es);
                        }
                        break;
                    default:
                        break;
                }
                // Reset after each per-key dispatch, so the Ctrl suppression covers only a single
                // key-up.
                IsCtrlKey = false;
            }
            // Cleared on both paths, so the next F3 key-up again needs its own key-down.
            KeyDownMe = false;
        }
        #region Export Excel
        /// <summary>
        /// Exports the grid to an Excel file. A non-null result from the permission call means the
        /// export is refused and nothing happens. The file name is the window title passed through
        /// SysFunc.Cat_Dau, with colon, slash, quote and dot replaced by underscores, followed by
        /// today's date in the culture's short pattern, with slashes turned into dashes, in
        /// parentheses.
        /// </summary>
        private void ExportToExcel()
        {
            object result = Call.Method("WELTALOR.WELTALOR", "ExportPermission", null, new object[] { JalroTra.StartupBase.Menu_Id });
            if (result != null)
                return;
            
                SaveFileDialog op = new SaveFileDialog();
                string fileNameS = SysFunc.Cat_Dau(this.frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
                fileNameS = fileNameS.Replace('"', '_').Replace(".", "_");
                fileNameS = fileNameS + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/","-") + ")"; 
                op.FileName = fileNameS;
                // More than 65,536 rows or 256 columns offers only .xlsx, because the older .xls
                // format cannot hold more than that.
                if (this.frmBrw.oBrowse.DataSource is DataView && ((this.frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (this.frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256))
                    op.Filter = "Excel 2007|*.xlsx";
                else
                    op.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";               
                op.Title = "Save a file";
                if (!op.ValidateNames)
                {
                    op.FileName = "";
                }
                if (op.ShowDialog() == true )
                {
                    if (!string.IsNullOrEmpty(op.FileName))
                    {
                        GridViewExporter export = new GridViewExporter();
                        export.Export(this.frmBrw.oBrowse, op.FileName, false, JalroTra.StartupBase.SysObj);
                    }
                }
                // The save dialog can change the process's current directory, so it is reset to
                // the application path afterwards, whether or not a file was saved.
                Directory.SetCurrentDirectory(SysFunc.AppPath);
        }
        #endregion

        /// <summary>
        /// Adds one summary per field, each using the given calculator and format.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
                this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                    new ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = stringFormat, Calculator = kindSum });
        }

        /// <summary>
        /// Precomputes each summary from the view's data rather than from the grid.
        /// DataTable.Compute evaluates the aggregate over the rows matching the filter expression,
        /// and the formatted result is stored as the summary's StringFormat together with a
        /// ValueSummaryCalculator. filter must hold one expression for all fields or one per field;
        /// any other length, or having neither a grid source nor ObrowseView, adds nothing.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            if ((this.DataGrid.DataSource != null || this.ObrowseView != null) && (fieldNames.Length == filter.Length || filter.Length == 1))
            {
                DataView tempDataView = this.DataGrid.DataSource as DataView;
                if (tempDataView == null)
                    tempDataView = this.ObrowseView;
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string filterK = string.Empty;
                    if (filter.Length == 1)
                        filterK = filter[0];
                    else filterK = filter[i];
                    string value = string.Empty;
                    // Only kindSum.Name picks the aggregate, and a name that matches no case
                    // leaves value empty. A DBNull result, such as Sum over no matching rows,
                    // becomes 0 formatted with stringFormat. Example: Sum with "N0" over 1000 and
                    // 234 gives "1,234" under en-US. ToTable copies only the rows the view
                    // exposes, so its RowFilter applies as well.
                    switch (kindSum.Name)
                    {
                        case "Sum":
                            if (tempDataView.ToTable().Compute("Sum(" + fieldNames[i] + ")", filterK) != DBNull.Value)
                                value = Convert.ToDouble(tempDataView.ToTable().Compute("Sum(" + fieldNames[i] + ")", filterK)).ToString(stringFormat);
                            else
                                value = Convert.ToDouble((object)0).ToString(stringFormat);
                            break;
                        case "Average":
                            if (tempDataView.ToTable().Compute("Avg(" + fieldNames[i] + ")", filterK) != DBNull.Value)
                                value = Convert.ToDouble(tempDataView.ToTable().Compute("Avg(" + fieldNames[i] + ")", filterK)).ToString(stringFormat);
                            else
                                value = Convert.ToDouble((object)0).ToString(stringFormat);
                            break;
                        case "Count":
                            if (tempDataView.ToTable().Compute("Count(" + fieldNames[i] + ")", filterK) != DBNull.Value)
                                value = Convert.ToDouble(tempDataView.ToTable().Compute("Count(" + fieldNames[i] + ")", filterK)).ToString(stringFormat);
                            else
                                value = Convert.ToDouble((object)0).ToString(stringFormat);
                            break;
                        case "Maximum":
                            if (tempDataView.ToTable().Compute("Max(" + fieldNames[i] + ")", filterK) != DBNull.Value)
                                value = Convert.ToDouble(tempDataView.ToTable().Compute("Max(" + fieldNames[i] + ")", filterK)).ToString(stringFormat);
                            else
                                value = Convert.ToDouble((object)0).ToString(stringFormat);
                            break;
                        case "Minimum":
                            if (tempDataView.ToTable().Compute("Min(" + fieldNames[i] + ")", filterK) != DBNull.Value)
                                value = Convert.ToDouble(tempDataView.ToTable().Compute("Min(" + fieldNames[i] + ")", filterK)).ToString(stringFormat);
                            else
                                value = Convert.ToDouble((object)0).ToString(stringFormat);
                            break;
                        default:
                            break;
                    }

                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = value, Calculator = new ValueSummaryCalculator() });
                }
            }
        }

        /// <summary>
        /// Adds a text summary per field. value must hold one entry shared by all fields or one
        /// entry per field, or nothing is added. When a value parses as decimal and the field's Tag
        /// is non-null, the Tag is used as a composite format: Tag "{0:N2}" with "1500" gives
        /// "1,500.00" under en-US. Non-numeric values, a null Tag, or a field missing from the
        /// first layout keep the raw text.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            if (fieldNames.Length == value.Length || value.Length == 1)
            {
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string _value = string.Empty;
                    if (value.Length == 1)
                        _value = value[0];
                    else _value = value[i];
                    string stringFormat = string.Empty;

                    var countFields = from p in this.frmBrw.oBrowse.FieldLayouts[0].Fields where p.Name == fieldNames[i] select (object)p.Tag;
                    var dcount = countFields.ToList();
                    decimal valueD = 0;

                    if (decimal.TryParse(_value, out valueD))
                    {
                        this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = dcount.Count == 0 ? _value : dcount[0] == null ? _value : string.Format(dcount[0].ToString(), valueD), Calculator = new ValueSummaryCalculator() });
                    }
                    else
                        this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = _value, Calculator = new ValueSummaryCalculator() });
                }
            }
        }
    }
}
