/*
 * Wraps a FrmBrowse3 window that shows a DataView in a XamDataGrid, and turns the user's keys and
 * clicks into public events for the calling screen. The constructors call InitFormBrowse3, which
 * builds the first field layout from the browse-field string and hooks the window's KeyUp. The
 * main constructor also copies the view's Sort onto the grid. When the window loads, frmBrw_Loaded
 * binds ObrowseView, wires drill-down, key and mouse handlers, raises FormBrowse3_Loaded and
 * getdata, and builds sum fields; Unloaded unhooks these. PreviewKeyDown handles Ctrl shortcuts
 * and sets the KeyDownMe and IsCtrlKey flags that the KeyUp handler reads and then clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using Infragistics.Windows.DataPresenter;

using LorlaNor.SM.SMFormBrowse;
using JalroTra;
using System.IO;

using Microsoft.Win32;
using SysLib;
using SmErrorLib;
using SmReport;

using System.Data;
using System.Threading;
using System.Windows.Controls;

namespace LorlaNor.SM.FormBrowse3
{
    /// <summary>
    /// Callers create it, subscribe to the key events, optionally add row colours or summaries,
    /// then call Show or ShowDialog.
    /// </summary>
    public class FormBrowse3
    {
        /// <summary>
        /// The wrapped window, created with this object; it is set to null on the dispatcher after
        /// the window unloads.
        /// </summary>
        public FrmBrowse3 frmBrw = new FrmBrowse3();
        /// <summary>
        /// Set by this window's PreviewKeyDown and cleared at the end of every KeyUp; F3 is raised
        /// only while it is true, so an F3 key-up whose key-down this window did not see raises
        /// nothing.
        /// </summary>
        public bool KeyDownMe = false;

        public delegate void Form_Loaded(object sender, EventArgs e);
        public event Form_Loaded FormBrowse3_Loaded;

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
        /// <summary>
        /// This delegate type is shared by the five Ctrl events below, which PreviewKeyDown raises,
        /// not GrdBrowse_KeyUp.
        /// </summary>
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);
        public event GridKeyUp_CTRL_R CTRL_R;
        public event GridKeyUp_CTRL_R CTRL_F5;
        public event GridKeyUp_CTRL_R CTRL_F6;
        public event GridKeyUp_CTRL_R CTRL_F10;
        public event GridKeyUp_CTRL_R CTRL_F12;

        public delegate void GridKeyUp_All(object sender, EventArgs e);
        /// <summary>
        /// When anything subscribes here, GrdBrowse_KeyUp raises it, the whole Esc/F1–F12 switch
        /// is skipped and IsCtrlKey is not reset.
        /// </summary>
        public event GridKeyUp_All KeyUp_All;

        /// <summary>
        /// Set by PreviewKeyDown when Ctrl is held with P, F5, F6, F10, F12 or R, even if no
        /// handler is subscribed; on the next key-up it blocks plain F5, F6, F10 and F12. For
        /// example, Ctrl+F5 raises CTRL_F5 on key-down, and the F5 key-up then skips F5.
        /// </summary>
        bool IsCtrlKey = false;

        public delegate void GetData();
        /// <summary>
        /// Invoked once per Loaded, right after FormBrowse3_Loaded, with no arguments.
        /// </summary>
        public event GetData getdata;

        /// <summary>
        /// Data shown by the grid; Loaded assigns it as the DataSource. Only the DataView
        /// constructor sets it, so with the other constructors the caller must assign it before the
        /// window loads.
        /// </summary>
        public System.Data.DataView ObrowseView;

        /// <summary>
        /// Returns null when nothing is active or when the active record is not a data row, such as
        /// a group-by or summary record, so callers get only real rows.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                if (frmBrw.GrdBrowse.ActiveRecord == null) return null;
                if (frmBrw.GrdBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return null;
                return frmBrw.GrdBrowse.ActiveRecord as DataRecord;
            }
        }

        protected string _fields { get; set; }
        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }

        /// <summary>
        /// When false, the single-click drill-down is blocked, and Loaded does not attach the F3
        /// drill-down handler.
        /// </summary>
        public bool AllowModifyVoucher = true;

        /// <summary>
        /// False by default in every constructor; while false, Loaded and Ctrl+R call
        /// BrowseHelper.UpdateVisibleMaNt0 on the grid's data view.
        /// </summary>
        public bool VisibleMaNt0 { get; set; }

        /// <summary>
        /// Builds no field layout and hooks no KeyUp handler; the public InitFormBrowse3() does
        /// both once ObrowseView and BrowseFields are set.
        /// </summary>
        public FormBrowse3()
        {
            VisibleMaNt0 = false;
            frmBrw.Loaded += frmBrw_Loaded;
        }

        /// <summary>
        /// Builds the layout from strBrowse and the view's table, then turns dv.Sort into grid sort
        /// descriptions so the grid shows the view's initial order.
        /// </summary>
        public FormBrowse3(SysObject SysObj, DataView dv, string strBrowse)
        {
            VisibleMaNt0 = false;

            ObrowseView = dv;
            BrowseFields = strBrowse;
            InitFormBrowse3(ref frmBrw, strBrowse, dv.Table);
            // Example: Sort "A DESC, B" splits on ',' into "A DESC" and " B". The first gives two
            // tokens and sorts A descending; the second gives one token and sorts B ascending, in
            // that order of priority.
            if (!String.IsNullOrEmpty(ObrowseView.Sort))
            {
                String[] arrSort = ObrowseView.Sort.Split(',');

                foreach (String _field in arrSort)
                {
                    String[] _infoSort = _field.Trim().Split(' ');
                    if (_infoSort.Length > 1)
                    {
                        // A sort column that is not in the browse layout is added as a collapsed
                        // field, so the grid can sort on it without showing it.
                        if (DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            Field fld1 = new Field(_infoSort[0]);
                            fld1.Visibility = Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(fld1);
                        }
                        // Only "desc" or "descending", in any case, gives descending; any other
                        // second token, such as "ASC", gives ascending.
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            // The last argument false makes this a plain sort, not a group-by.
                            DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Descending, false));
                        }
                        else
                        {
                            DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                        }
                    }
                    else
                    {
                        if (DataGrid.FieldLayouts[0].Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
                        {
                            Field fld1 = new Field(_field.Trim());
                            fld1.Visibility = Visibility.Collapsed;
                            DataGrid.FieldLayouts[0].Fields.Add(fld1);
                        }
                        DataGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_field.Trim(), System.ComponentModel.ListSortDirection.Ascending, false));
                    }
                };

                // Snapshot of the sort list taken just before a user header-click sort; only these
                // two handlers use it.
                FieldSortDescription[] tempSort = null;
                DataGrid.Sorting += (s, e) =>
                {
                    tempSort = new FieldSortDescription[DataGrid.FieldLayouts[0].SortedFields.Count];
                    DataGrid.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                };

                // Rebuilds the sort list from the snapshot: it keeps every earlier sort except the
                // clicked field and then appends the new description. Example: snapshot [A, B, C]
                // with a click on A gives [B, C, A], so the clicked field becomes the last key. If
                // the new description is null, A is just removed.
                DataGrid.Sorted += (s, e) =>
                {
                    if (tempSort != null)
                    {
                        DataGrid.FieldLayouts[0].SortedFields.Clear();

                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name) DataGrid.FieldLayouts[0].SortedFields.Add(tempSort[i]);
                        }

                        if (e.SortDescription != null) DataGrid.FieldLayouts[0].SortedFields.Add(e.SortDescription);
                    }
                };
            }

            frmBrw.Loaded += frmBrw_Loaded;
        }

        /// <summary>
        /// Leaves ObrowseView null and builds the layout with no table, so the caller must assign
        /// the view before the window loads.
        /// </summary>
        public FormBrowse3(SysObject SysObj, String strBrowse)
        {
            VisibleMaNt0 = false;
            BrowseFields = strBrowse;
            InitFormBrowse3(ref frmBrw, strBrowse, null);
            frmBrw.Loaded += frmBrw_Loaded;
        }

        /// <summary>
        /// Runs when the window loads. The order matters: the data source is bound before
        /// drill-down checks, first-row activation and subscriber callbacks, and sum fields and
        /// language are applied last, after the subscribers have run.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);
            frmBrw.GrdBrowse.DataSource = ObrowseView;

            frmBrw.Unloaded += frmBrw_Unloaded;

            // Uses the bound view, so it acts on the same rows the grid shows.
            if (!VisibleMaNt0) BrowseHelper.UpdateVisibleMaNt0(frmBrw.GrdBrowse.DataSource as DataView);

            // F3 drills down only if the bound table allows drill-down and AllowModifyVoucher is
            // true; otherwise F3 goes only to outside subscribers.
            if (BrowseHelper.CanDrillDown((frmBrw.GrdBrowse.DataSource as DataView).Table)
                && AllowModifyVoucher)
            {

                F3 += (object s, EventArgs a) => BrowseHelper.DrillDown(frmBrw.oBrowse);
            }

            // Runs at Background priority so the grid has built its records before the first one
            // is made active and focused; with no rows nothing is queued.
            if (frmBrw.GrdBrowse.Records.Count > 0)
            {
                frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                        frmBrw.GrdBrowse.Focus();
                    }));
            }

            frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            frmBrw.GrdBrowse.MouseDoubleClick += GrdBrowse_MouseDoubleClick;
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += GrdBrowse_PreviewMouseLeftButtonDown;
            
            // Forces a synchronous layout pass before subscribers run, so they see a measured
            // grid.
            frmBrw.UpdateLayout();

            if (FormBrowse3_Loaded != null)
            {
                RoutedEventArgs ee = new RoutedEventArgs();
                FormBrowse3_Loaded(sender, ee);
            }

            if (getdata != null) getdata();

            // Columns can be reordered only within their logical row.
            DataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;

            // Fixing stays off unless at least one field in the first layout shows its fix button;
            // the first such field switches fixing to the near edge and ends the scan.
            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
            {
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            }

            // Sum fields come from BrowseFields and are built after the subscriber callbacks
            // above.
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            // ChangeLanguage is queued at Background priority, so it runs after the load work
            // above has finished.
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                frmBrw.ChangeLanguage();
            }));
        }

        /// <summary>
        /// Single-click drill-down. It runs only for the first click, only when AllowModifyVoucher
        /// is true and DrillDownType is "1", and only when IsDrilDownControl accepts the clicked
        /// element's type. Errors are logged and not thrown.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (!AllowModifyVoucher) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;

                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Detaches the handlers added in the constructor and in Loaded. frmBrw is cleared at
        /// Background priority, so any work already queued during unload still finds the window.
        /// </summary>
        void frmBrw_Unloaded(object sender, RoutedEventArgs e)
        {
            frmBrw.Loaded -= frmBrw_Loaded;
            frmBrw.PreviewKeyDown -= frmBrw_PreviewKeyDown;
            frmBrw.GrdBrowse.MouseDoubleClick -= GrdBrowse_MouseDoubleClick;
            frmBrw.GrdBrowse.PreviewMouseLeftButtonDown -= GrdBrowse_PreviewMouseLeftButtonDown;            
            frmBrw.Loaded -= frmBrw_Loaded;
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                frmBrw = null;
            }));
        }

        /// <summary>
        /// Double-click drill-down. It runs only when DrillDownType is not "1", the opposite of the
        /// single-click path, so only one of the two paths ever drills down.
        /// </summary>
        private void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType == "1") return;
            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;

            BrowseHelper.DrillDown(frmBrw.oBrowse);
        }

        #region--- Hàm set màu 1 tag dữ liệu & set màu nhiều tag dữ liệu ---

        /// <summary>
        /// Hàm set màu dựa vào dữ liệu (để 1 cột dữ liệu)
        /// </summary>

        public void SetRowColorByTag(string ColumnTag, string ArrValue)
        {
            // Default foreground colour is RGB 0,128,64, without bold.
            SetRowColorByTag(ColumnTag, ArrValue, Color.FromRgb(0, 128, 64));
        }

        /// <summary>
        /// Hàm set màu dựa vào dữ liệu (để ColorCode)
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, System.Windows.Media.Color color)
        {
            SetRowColorByTag(ColumnTag, ArrValue, color, false);
        }

        /// <summary>
        /// Hàm set màu dựa vào dữ liệu (để ColorCode & Font Weight)
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, System.Windows.Media.Color color, bool IsBold)
        {
            // Saves the current cell-area style, so RemoveSetRowColor restores the style that was
            // in place before the latest call. Each new style is based on the current one, so
            // successive calls stack their triggers, and RemoveSetRowColor undoes only the last
            // one.
            defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;

            Style style = new Style(typeof(DataRecordCellArea));

            // tạo khung binding
            if (defaultDataRecordCellAreaStyle == null)
            {
                // With no style set yet, the new style is based on the Office2k7Blue theme's
                // cell-area style, so the rest of the row's look stays the same.
                style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<
                                                     Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                style.BasedOn = defaultDataRecordCellAreaStyle;
            }

            // The path is relative to the DataRecordCellArea itself, through its Record's DataItem
            // to the ColumnTag column; with a DataView source, the DataItem is a DataRowView.
            System.Windows.Data.Binding b = new System.Windows.Data.Binding("Record.DataItem." + ColumnTag);
            b.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self);
            Setter s1 = new System.Windows.Setter(Control.ForegroundProperty, new SolidColorBrush(color));
            Setter s2 = new System.Windows.Setter(Control.FontWeightProperty, FontWeights.Bold);

            // Each ';'-separated value gets its own trigger, so a row matching any one value is
            // coloured. Example: "1;3" colours rows whose column equals "1" or "3". All triggers
            // share the same setter objects.
            string[] _val = ArrValue.Split(';');
            DataTrigger[] _trigger = new DataTrigger[_val.Length];

            for (int i = 0; i < _val.Length; i++)
            {
                _trigger[i] = new DataTrigger();
                _trigger[i].Binding = b;
                _trigger[i].Value = _val[i];
                _trigger[i].Setters.Add(s1);
                if (IsBold) _trigger[i].Setters.Add(s2);

                style.Triggers.Add(_trigger[i]);
            }

            try
            {
                // xong rồi add vào
                frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Hàm set màu dựa vào dữ liệu (để 1 cột dữ liệu)
        /// </summary>

        public void SetRowColorByTag2(string ColumnTag, string ArrValue)
        {
            // Default background colour is RGB 224,242,224.
            SetRowColorByTag2(ColumnTag, ArrValue, Color.FromRgb(224, 242, 224));
        }

        /// <summary>
        /// Hàm set màu dựa vào dữ liệu (để ColorCode)
        /// </summary>
        public void SetRowColorByTag2(string ColumnTag, string ArrValue, System.Windows.Media.Color color)
        {
            defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;

            Style style = new Style(typeof(DataRecordCellArea));

            // tạo khung binding
            if (defaultDataRecordCellAreaStyle == null)
            {
                style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<
                                                     Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                style.BasedOn = defaultDataRecordCellAreaStyle;
            }

            // Columns and values pair by position and form one MultiDataTrigger, so every
            // condition must hold. Example: ColumnTag "A;B" with ArrValue "1;X" sets the
            // background only when A equals "1" and B equals "X". ColumnTag needs at least as many
            // entries as ArrValue.
            string[] _col = ColumnTag.Split(';');
            string[] _val = ArrValue.Split(';');
            MultiDataTrigger trigger1 = new MultiDataTrigger();

            for (int i = 0; i < _val.Length; i++)
            {
                System.Windows.Data.Binding b = new System.Windows.Data.Binding("Record.DataItem." + _col[i]);
                b.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self);
                Condition con1 = new Condition(b, _val[i]);

                trigger1.Conditions.Add(con1);
            }

            Setter s = new System.Windows.Setter(Control.BackgroundProperty, new SolidColorBrush(color));
            
            trigger1.Setters.Add(s);

            style.Triggers.Add(trigger1);
            try
            {
                // xong rồi add vào
                frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Restores the style saved by the latest SetRowColorByTag call; before any such call it
        /// sets the style to null.
        /// </summary>
        public void RemoveSetRowColor()
        {
            frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = defaultDataRecordCellAreaStyle;
        }

        public Style defaultDataRecordCellAreaStyle;

        #endregion

        /// <summary>
        /// This tunnelling handler sees keys before the grid does. Each Ctrl block raises its event
        /// only if it has subscribers, and then marks the key handled. IsCtrlKey is set either way,
        /// so the matching plain F-key is not raised on key-up.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyDownMe = true;

            // Ctrl+P raises the F7 event, the same one the F7 key raises on key-up.
            if (e.Key == Key.P) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (F7 != null)
                    {
                        EventArgs ee = new EventArgs();
                        F7(this, ee);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }

            if (e.Key == Key.F5) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (CTRL_F5 != null)
                    {
                        EventArgs ee = new EventArgs();
                        CTRL_F5(this, ee);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }

            if (e.Key == Key.F6) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (CTRL_F6 != null)
                    {
                        EventArgs ee = new EventArgs();
                        CTRL_F6(this, ee);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }

            if (e.Key == Key.F10) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (CTRL_F10 != null)
                    {
                        EventArgs ee = new EventArgs();
                        CTRL_F10(this, ee);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }

            if (e.Key == Key.F12) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (CTRL_F12 != null)
                    {
                        EventArgs ee = new EventArgs();
                        CTRL_F12(this, ee);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }

            // Ctrl+S checks only the left Ctrl key and exports without the show-all option.
            if (e.Key == Key.S) if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    ExportToExcel();
                }

            // Ctrl+R returns at once when CTRL_R has no subscribers, so IsCtrlKey stays unset and
            // the E and C checks below are skipped for that key press. With a subscriber, the
            // refresh runs first, then the view is updated, all grid sorts are cleared, and the
            // report properties update is queued at Background priority.
            if (e.Key == Key.R) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                EventArgs ee = new EventArgs();
                if (CTRL_R == null) return;

                CTRL_R(this, ee);
                if (!VisibleMaNt0) BrowseHelper.UpdateVisibleMaNt0(frmBrw.GrdBrowse.DataSource as DataView);
                // xoa tat ca sort
                DataGrid.FieldLayouts[0].SortedFields.Clear();
                IsCtrlKey = true;

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SmReport.Report.Properties.Update();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }

            // Ctrl+E exports with isShowAll true.
            if (e.Key == Key.E) if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ExportToExcel(true);
                }

            // The check reads keyboard state, not e.Key, so it copies the grid text to the
            // clipboard on any key-down while C, Ctrl and Shift are all held.
            if (Keyboard.IsKeyDown(Key.C))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(DataGrid, BrowseFields));
                    }
                }
            }
        }

        /// <summary>
        /// BrowseHelper.ShowBrowse runs on the window before it is shown as a modal dialog; Show
        /// below does the same for a modeless window.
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
        /// Does nothing while ObrowseView is null. Each call adds another field layout and another
        /// KeyUp hook, while the code here reads only FieldLayouts[0].
        /// </summary>
        public void InitFormBrowse3()
        {
            if (ObrowseView != null) InitFormBrowse3(ref frmBrw, this.BrowseFields, ObrowseView.Table);
        }

        private void InitFormBrowse3(ref FrmBrowse3 oForm, string strBrowse, DataTable dt)
        {
            // Sets the window's language from the thread culture, so bound numbers and dates are
            // formatted for that culture.
            oForm.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);

            FieldLayout _fl = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt);

            oForm.GrdBrowse.FieldLayouts.Add(_fl);

            // KeyUp is hooked on the window, not the grid, so keys released anywhere in the window
            // reach GrdBrowse_KeyUp.
            oForm.KeyUp += new System.Windows.Input.KeyEventHandler(GrdBrowse_KeyUp);
        }

        /// <summary>
        /// Update lại phương thức tạo KeySum
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
        }

        /// <summary>
        /// Raises the event for Esc and F1–F12 on key-up. F3 needs KeyDownMe; F5, F6, F10 and F12
        /// are skipped after a Ctrl shortcut; F3 and F7 mark the key handled. IsCtrlKey is then
        /// cleared, and KeyDownMe is always cleared, so each flag covers only one key press.
        /// </summary>
        private void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            if (KeyUp_All == null)
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        if (Esc != null)
                        {
                            EventArgs ee = new EventArgs();
                            Esc(this, ee);
                        }
                        break;

                    case Key.F1:
                        if (F1 != null)
                        {
                            EventArgs ee = new EventArgs();
                            F1(this, ee);
                        }
                        break;

                    case Key.F2:
                        if (F2 != null)
                        {
                            EventArgs ee = new EventArgs();
                            F2(this, ee);
                        }
                        break;

                    case Key.F3:
                        if (F3 != null)
                            if (KeyDownMe)
                            {
                                e.Handled = true;
                                EventArgs ee = new EventArgs();
                                F3(this, ee);
                            }
                        break;
                    case Key.F4:
                        if (F4 != null)
                        {
                            EventArgs ee = new EventArgs();
                            F4(this, ee);
                        }
                        break;

                    case Key.F5:
                        if (F5 != null)
                            if (!IsCtrlKey)
                            {

                                EventArgs ee = new EventArgs();
                                F5(this, ee);
                            }
                        break;

                    case Key.F6:
                        if (F6 != null)
                            if (!IsCtrlKey)
                            {
                                EventArgs ee = new EventArgs();
                                F6(this, ee);
                            }
                        break;

                    case Key.F7:
                        if (F7 != null)
                        {
                            e.Handled = true;
                            EventArgs ee = new EventArgs();
                            F7(this, ee);
                        }
                        break;

                    case Key.F8:
                        if (F8 != null)
                        {
                            EventArgs ee = new EventArgs();
                            F8(this, ee);
                        }
                        break;

                    case Key.F9:
                        if (F9 != null)
                        {
                            EventArgs ee = new EventArgs();
                            F9(this, ee);
                        }
                        break;

                    case Key.F10:
                        if (F10 != null)
                            if (!IsCtrlKey)
                            {
                                EventArgs ee = new EventArgs();
                                F10(this, ee);
                            }
                        break;

                    case Key.F11:
                        if (F11 != null)
                        {
                            EventArgs ee = new EventArgs();
                            F11(this, ee);
                        }
                        break;

                    case Key.F12:
                        if (F12 != null)
                            if (!IsCtrlKey)
                            {
                                EventArgs ee = new EventArgs();
                                F12(this, ee);
                            }
                        break;
                }
                // Any key-up clears the flag, including the release of P or R after a Ctrl
                // shortcut.
                IsCtrlKey = false;
            }
            else
                KeyUp_All(this, e);
            KeyDownMe = false;
        }

        private void ExportToExcel()
        {
            ExportToExcel(false);
        }

        /// <summary>
        /// Proposes a file name made from the window title, with ':', '/', '"' and '.' replaced by
        /// '_', followed by today's date in the culture's short pattern with '/' turned into '-'.
        /// Example: title "A/B" with pattern dd/MM/yyyy gives "A_B (dd-MM-yyyy)" filled with the
        /// date.
        /// </summary>
        private void ExportToExcel(bool isShowAll)
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            string fileNam = SysFunc.Cat_Dau(frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            fileNam = fileNam.Replace('"', '_').Replace(".", "_");

            fileNam = fileNam + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            saveFile.FileName = fileNam;
            // More than 65536 rows or 256 columns exceeds the .xls sheet limits, so only .xlsx is
            // offered; otherwise both formats are offered.
            if (frmBrw.oBrowse.DataSource is DataView
                && ((frmBrw.oBrowse.DataSource as DataView).Count > 65536
                    || (frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256))
            {
                saveFile.Filter = "Excel 2007|*.xlsx";
            }
            else
            {
                saveFile.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            }

            saveFile.Title = "Save a file";

            if (!saveFile.ValidateNames) saveFile.FileName = "";
            if (saveFile.ShowDialog() == true)
            {
                // An empty file name exports nothing.
                if (!String.IsNullOrEmpty(saveFile.FileName))
                {
                    GridViewExporter export = new GridViewExporter();
                    export.Export(frmBrw.oBrowse, saveFile.FileName, isShowAll, StartupBase.SysObj);
                }
            }

            // Resets the working directory to the application path, because the file dialog can
            // change it.
            Directory.SetCurrentDirectory(SysFunc.AppPath);
        }

        /// <summary>
        /// Adds one summary per field to the first layout; the grid calculates it live with the
        /// given calculator and format.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, Infragistics.Windows.DataPresenter.SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = stringFormat,
                    Calculator = kindSum
                });
            }
        }

        /// <summary>
        /// Calculates each value once with DataTable.Compute on a copy of the rows and stores the
        /// formatted text in StringFormat with a ValueSummaryCalculator, so the summary shows a
        /// fixed value that does not follow later data changes. It uses the grid's DataSource and
        /// falls back to ObrowseView. The filter array must have one shared entry or one entry per
        /// field; otherwise nothing is added.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, Infragistics.Windows.DataPresenter.SummaryCalculator kindSum)
        {
            if (this.DataGrid.DataSource != null || ObrowseView != null)
            {
                if (fieldNames.Length == filter.Length || filter.Length == 1)
                {
                    DataView v = this.DataGrid.DataSource as DataView;
                    if (v == null) v = ObrowseView;

                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        string filt = string.Empty;
                        if (filter.Length == 1) filt = filter[0];
                        else filt = filter[i];
                        string valueSum = string.Empty;
                        // Only Sum, Average, Count, Maximum and Minimum are computed; any other
                        // calculator name leaves the text empty. Example: fieldNames {"X"}, filter
                        // {"Y > 0"} and Sum give Compute("Sum(X)", "Y > 0"). When no row matches,
                        // the result is DBNull and the text is 0 in the given format.
                        switch (kindSum.Name)
                        {
                            case "Sum":
                                if (v.ToTable().Compute("Sum(" + fieldNames[i] + ")", filt) == DBNull.Value) valueSum = System.Convert.ToDouble(0).ToString(stringFormat);
                                else valueSum = System.Convert.ToDouble(v.ToTable().Compute("Sum(" + fieldNames[i] + ")", filt)).ToString(stringFormat);
                                break;
                            case "Average":
                                if (v.ToTable().Compute("Avg(" + fieldNames[i] + ")", filt) == DBNull.Value) valueSum = System.Convert.ToDouble(0).ToString(stringFormat);
                                else valueSum = System.Convert.ToDouble(v.ToTable().Compute("Avg(" + fieldNames[i] + ")", filt)).ToString(stringFormat);
                                break;
                            case "Count":
                                if (v.ToTable().Compute("Count(" + fieldNames[i] + ")", filt) == DBNull.Value) valueSum = System.Convert.ToDouble(0).ToString(stringFormat);
                                else valueSum = System.Convert.ToDouble(v.ToTable().Compute("Count(" + fieldNames[i] + ")", filt)).ToString(stringFormat);
                                break;
                            case "Maximum":
                                if (v.ToTable().Compute("Max(" + fieldNames[i] + ")", filt) == DBNull.Value) valueSum = System.Convert.ToDouble(0).ToString(stringFormat);
                                else valueSum = System.Convert.ToDouble(v.ToTable().Compute("Max(" + fieldNames[i] + ")", filt)).ToString(stringFormat);
                                break;
                            case "Minimum":
                                if (v.ToTable().Compute("Min(" + fieldNames[i] + ")", filt) == DBNull.Value) valueSum = System.Convert.ToDouble(0).ToString(stringFormat);
                                else valueSum = System.Convert.ToDouble(v.ToTable().Compute("Min(" + fieldNames[i] + ")", filt)).ToString(stringFormat);
                                break;
                        }
                        frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                        {
                            SourceFieldName = fieldNames[i],
                            StringFormat = valueSum,
                            Calculator = new ValueSummaryCalculator()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Adds fixed-text summaries. The value array must have one shared entry or one entry per
        /// field; otherwise nothing is added.
        /// </summary>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {            
            if (fieldNames.Length == value.Length || value.Length == 1)
            {
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string filt = string.Empty;
                    if (value.Length == 1) filt = value[0];
                    else filt = value[i];
                    // The field's Tag, if any, is used as a composite format string. Example: Tag
                    // "{0:N2}" with value "1234.5" shows 1,234.50 in a culture that uses '.' as
                    // decimal separator. With no field, a null Tag, or a value that does not parse
                    // as a decimal, the raw value text is shown.
                    List<object> objs = frmBrw.oBrowse.FieldLayouts[0].Fields.Where(p => p.Name == fieldNames[i]).Select(p => p.Tag).ToList();
                    decimal tryValue = 0;
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                    {
                        SourceFieldName = fieldNames[i],
                        StringFormat = (objs.Count == 0 ? filt : (objs[0] == null ? filt : (decimal.TryParse(filt, out tryValue) ? string.Format(objs[0].ToString(), tryValue) : filt))),
                        Calculator = new ValueSummaryCalculator()
                    });
                }
            }
        }
    }
}
