/*
 * Wraps a browse window that shows a DataView in a XamDataGrid and turns keyboard, mouse and
 * toolbar state into public events that calling code subscribes to. A constructor builds the field
 * layout from a field string and can replay the view's Sort expression as grid sort descriptions.
 * When the window loads, frmBrw_Loaded assigns the data source, wires the key and mouse handlers,
 * and enables toolbar buttons according to which events have subscribers. It then raises
 * FormBrowse_Loaded and getdata and builds the sum fields. Key handling is split between
 * PreviewKeyDown (Ctrl combinations, export, clipboard) and KeyUp (plain function keys), which
 * share the IsCtrlKey and KeyDownMe flags. Row-colour helpers swap the record cell-area style, and
 * summary helpers add definitions to the first field layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

using Microsoft.Win32;

using Infragistics;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using SmErrorLib;

namespace LorlaNor.SM.FormBrowse
{
    public class FormBrowse
    {

        #region "Member"
        /// <summary>
        /// One window instance is created per wrapper and every constructor works on it.
        /// InitFormBrowse receives it by ref, and frmBrw_Unloaded clears this field once the window
        /// has unloaded.
        /// </summary>
        public LorlaNor.SM.SMFormBrowse.FrmBrowse frmBrw = new LorlaNor.SM.SMFormBrowse.FrmBrowse();
        /// <summary>
        /// Set to true by PreviewKeyDown and cleared at the end of every key-up. The F3 key-up
        /// event fires only while it is true, so an F3 that was pressed outside this window and
        /// released inside it raises nothing.
        /// </summary>
        public bool KeyDownMe = false;

        /// <summary>
        /// When false, Loaded does not attach the drill-down handler to F3, and a single click
        /// never drills down.
        /// </summary>
        public bool AllowModifyVoucher = true;
        /// <summary>
        /// Returns the grid's active record only when it is a real data row. Group-by, filter and
        /// summary records, and no selection at all, give null.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                // The nested else keeps the cast below from ever seeing a record of another type.
                if (frmBrw.GrdBrowse.ActiveRecord == null)
                    return null;
                else
                    if (frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                        return null;
                    else
                        return (DataRecord)(frmBrw.GrdBrowse.ActiveRecord);
            }
        }
        #endregion
        #region "Construction"
        /// <summary>
        /// Builds no field layout and sets no view. The caller supplies ObrowseView and
        /// BrowseFields and can call the public InitFormBrowse() to build the layout before the
        /// window loads.
        /// </summary>
        public FormBrowse()
        {
            VisibleMaNt0 = false;
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.GrdBrowse.DataSourceChanged += new JalroTra.BasicGridView.ExEvent(GrdBrowse_DataSourceChanged);
        }

        /// <summary>
        /// Swapping the data source changes the record count, so the Edit and Detail buttons are
        /// re-evaluated here as well as in Loaded.
        /// </summary>
        void GrdBrowse_DataSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Edit is enabled only when F3 has a subscriber and the grid has at least one
            // top-level record. Detail follows the same rule with F5.
            btnEdit.IsEnabled = (this.F3 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);
            btnDetail.IsEnabled = (this.F5 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);

            // The MaNt0 update runs on every data-source change unless VisibleMaNt0 has been set
            // to true.
            if (!VisibleMaNt0)
            {
                BrowseHelper.UpdateVisibleMaNt0((DataView)(this.frmBrw.GrdBrowse.DataSource));
            }
        }
        private Button _btnEdit;
        /// <summary>
        /// Looks the toolbar button up by name once and caches it. If the name is not found, the
        /// cached value stays null and the lookup repeats on the next call.
        /// </summary>
        private Button btnEdit
        {
            get
            {
                if (this._btnEdit != null) return this._btnEdit;

                _btnEdit = this.frmBrw.ToolBar.FindName("btnEdit") as Button;
                return _btnEdit;
            }
        }

        private Button _btnDetail;
        private Button btnDetail
        {
            get
            {
                if (this._btnDetail != null) return this._btnDetail;

                _btnDetail = this.frmBrw.ToolBar.FindName("btnDetail") as Button;
                return _btnDetail;
            }
        }

        /// <summary>
        /// Builds the layout from the columns of dv.Table listed in strBrowse, then copies the
        /// view's Sort expression into the grid so that the grid opens in the same order as the
        /// view.
        /// </summary>
        public FormBrowse(SysLib.SysObject SysObj, DataView dv, string strBrowse)
        {
            VisibleMaNt0 = false;
            ObrowseView = dv;
            BrowseFields = strBrowse;
            InitFormBrowse(ref frmBrw, strBrowse, dv.Table);

            #region "3. Them Sort vao DataGrid"
            // All sort work below acts on the grid's first field layout.
            FieldLayout fl0 = DataGrid.FieldLayouts[0];

            if (!string.IsNullOrEmpty(ObrowseView.Sort))
            {
                // The Sort expression is split on commas, and each part is a field name optionally
                // followed by a direction. For "a DESC, b", a is sorted descending and b
                // ascending. A sort field that is not in the layout is added as a collapsed field
                // so that the grid can still sort on it.
                string[] s = this.ObrowseView.Sort.Split(new char[] { ',' });
                foreach (string _field in s)
                {
                    // Only the word right after the first space is read as the direction.
                    string[] _infoSort = _field.Trim().Split(new char[] { ' ' });
                    if (_infoSort.Length > 1)
                    {
                        if (fl0.Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)//tao field hiden
                        {
                            Field _f = new Field(_infoSort[0]);
                            _f.Visibility = Visibility.Collapsed;
                            fl0.Fields.Add(_f);
                        }

                        // The direction match ignores case. Any other word, such as ASC, falls to
                        // ascending.
                        if (string.Equals(_infoSort[1].Trim().ToLower(), "desc") || string.Equals(_infoSort[1].Trim().ToLower(), "descending"))
                            fl0.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Descending, false));
                        else
                            fl0.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Ascending, false));
                    }
                    else
                    {
                        if (fl0.Fields.Where(p => p.Name == _field.Trim()).Count() == 0)//tao field hiden
                        {
                            Field _f = new Field(_field.Trim());
                            _f.Visibility = Visibility.Collapsed;
                            fl0.Fields.Add(_f);
                        }

                        fl0.SortedFields.Add(new FieldSortDescription(_field.Trim(), ListSortDirection.Ascending, false));
                    }
                }


                #region ho tro sort e edit nhieu truong
                // tempSort is shared by the two handlers below. Sorting snapshots the whole sort
                // list before the grid replaces it with the clicked field. Sorted then rebuilds
                // the list with the earlier fields first and the clicked field last, so a
                // multi-field sort survives a header click. Example: with [a asc, b asc], clicking
                // a gives [b asc, a in its new direction].
                FieldSortDescription[] tempSort = null;
                DataGrid.Sorting += (sender, e) =>
                {
                    tempSort = new FieldSortDescription[fl0.SortedFields.Count];
                    fl0.SortedFields.CopyTo(tempSort, 0);
                };

                DataGrid.Sorted += (sender, e) =>
                {
                    if (tempSort != null)
                    {
                        fl0.SortedFields.Clear();

                        for (int i = 0; i < tempSort.Length; i++)
                            if (tempSort[i].FieldName != e.Field.Name)//cho field bi ta~ sort xuong cuoi danh sach
                                fl0.SortedFields.Add(tempSort[i]);
                        // A null description means the clicked field's sort was removed, so that
                        // field is simply left out.
                        if (e.SortDescription != null)
                            fl0.SortedFields.Add(e.SortDescription);
                    }
                };


                #endregion
            }
            #endregion

            // These handlers are attached after the layout and sort are built, so the layout is
            // ready before Loaded or DataSourceChanged can run.
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.GrdBrowse.DataSourceChanged += new JalroTra.BasicGridView.ExEvent(GrdBrowse_DataSourceChanged);

        }

        /// <summary>
        /// Builds the layout with no table. ObrowseView stays null until the caller sets it, and
        /// Loaded later binds whatever it holds.
        /// </summary>
        public FormBrowse(SysLib.SysObject SysObj, string strBrowse)
        {
            VisibleMaNt0 = false;
            BrowseFields = strBrowse;
            InitFormBrowse(ref frmBrw, strBrowse, null);
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.GrdBrowse.DataSourceChanged += new JalroTra.BasicGridView.ExEvent(GrdBrowse_DataSourceChanged);
        }
        #endregion

        #region "grid event"
        /// <summary>
        /// The order of steps matters. The data source is bound first so that record counts are
        /// real. Subscriber events run next, and the button states are then computed again because
        /// those subscribers may load data or attach F3 and F5.
        /// </summary>
        private void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);
            // This replaces any data source set earlier with ObrowseView, which raises
            // DataSourceChanged when the value differs.
            frmBrw.GrdBrowse.DataSource = ObrowseView;

            frmBrw.Unloaded += new RoutedEventHandler(frmBrw_Unloaded);


            if (!VisibleMaNt0)
            {
                BrowseHelper.UpdateVisibleMaNt0((DataView)(this.frmBrw.GrdBrowse.DataSource));
            }


            DataView dv = this.frmBrw.GrdBrowse.DataSource as DataView;
            // Attaching this drill-down handler counts as an F3 subscriber, so the Edit button
            // below becomes enabled even when the caller attached nothing to F3.
            if (dv != null && BrowseHelper.CanDrillDown(dv.Table) && AllowModifyVoucher)
                F3 += (s, a) =>
                {
                    BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
                };


            btnEdit.IsEnabled = (this.F3 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);
            btnDetail.IsEnabled = (this.F5 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);


            // Print, Option, Refresh and Filter are checked only here, against F7, F9, CTRL_R and
            // CTRL_L. A subscriber added after the window has loaded leaves its button disabled.
            if (this.F7 == null)
                (frmBrw.ToolBar.FindName("btnPrint") as Button).IsEnabled = false;
            if (this.F9 == null)
                (frmBrw.ToolBar.FindName("btnOption") as Button).IsEnabled = false;

            if (this.CTRL_R == null)
                (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;

            if (this.CTRL_L == null)
                (frmBrw.ToolBar.FindName("btnFilter") as Button).IsEnabled = false;

            // Runs at Background priority so that the grid has generated its records before the
            // first one is activated and focused.
            if (frmBrw.GrdBrowse.Records.Count > 0)
                this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                        frmBrw.GrdBrowse.Focus();
                    }));

            // These handlers are attached on load and removed again in frmBrw_Unloaded.
            frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            frmBrw.PreviewKeyUp += new KeyEventHandler(frmBrw_PreviewKeyUp);

            frmBrw.GrdBrowse.MouseDoubleClick += new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            this.frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);


            // Forces a measure and arrange pass so that the grid is laid out before the subscriber
            // events below run.
            frmBrw.UpdateLayout();

            if (this.FormBrowse_Loaded != null)
            {
                RoutedEventArgs eve = new RoutedEventArgs();
                FormBrowse_Loaded(sender, eve);
            }
            if (this.getdata != null)
                getdata();
            //Cap nhat lai trang thai cua cac nut
            btnEdit.IsEnabled = (this.F3 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);
            btnDetail.IsEnabled = (this.F5 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);


            // Fields can be moved only within their logical row. Fixing is turned on (near side)
            // only when at least one field of the first layout shows its fixed button.
            DataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;
            for (int i = 0; i < this.frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
                if (this.frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
                    break;
                }
            #region Tao danh sach ham Sum truoc
            // The sum-field list is built after the subscribers have run, from the same
            // BrowseFields string that built the layout.
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, this.frmBrw.GrdBrowse, BrowseFields);
            #endregion

            //Câp nhật ngôn ngư
            this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // Deferred to Background priority so that it runs after the load work already
                // queued above.
                frmBrw.ChangeLanguage();
            }));
        }

        /// <summary>
        /// Drill-down on a single click, used only when DrillDownType is "1"; the double-click
        /// handler covers the other case. The handler returns early on double clicks, when editing
        /// is not allowed, on controls that cannot drill down, outside a cell, and on the filter
        /// row. Fields that are not voucher numbers drill into their code value, and voucher-number
        /// fields drill into the voucher.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (!AllowModifyVoucher) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;

                CellValuePresenter cell = (CellValuePresenter)BrowseHelper.FindAncestor(e.OriginalSource as DependencyObject);
                if (cell == null) return;
                // The filter row holds filter criteria, not data, so it has no value to drill
                // into.
                if (cell.Record is FilterRecord) return;


                DataRowView curr = cell.Record.DataItem as DataRowView;
                string fieldname = cell.Field.Name;
                string s = e.OriginalSource.GetType().ToString();


                if (!(BrowseHelper.IsVcNo(fieldname) || BrowseHelper.FieldVcnoEx.Any(x => x == fieldname)))
                {
                    // Surrounding spaces and commas are stripped, so ",X," becomes "X". When the
                    // click landed on a TextBlock, its displayed text is used instead of the raw
                    // cell value.
                    string value = cell.Value.ToString().Trim().Trim(new char[] { ',' });
                    if (s == "System.Windows.Controls.TextBlock")
                    {
                        TextBlock tt = e.OriginalSource as TextBlock;
                        value = tt.Text.Trim().Trim(new char[] { ',' });
                    }

                    // For mau_hd, the value becomes "mau_hd;series" in the form "X;Y", taking Y
                    // from so_seri or, failing that, from kh_hd of the same row.
                    if (fieldname == "mau_hd")//Mẫu số hóa đơn
                    {
                        value += ";";
                        if (curr != null)
                        {
                            if (curr.DataView.Table.Columns.Contains("so_seri"))
                                value += curr["so_seri"].ToString().Trim();
                            else if (curr.DataView.Table.Columns.Contains("kh_hd"))
                                value += curr["kh_hd"].ToString().Trim();
                        }

                        //check value So_seri
                        if (curr.DataView.Table.Columns.Contains("kh_hd"))
                        {
                            // This checks, with parameters, that the row's mau_hd and kh_hd pair
                            // exists in dmmauhd. When no row comes back, a message is shown and
                            // the drill-down stops.
                            SqlCommand cmdCheck = new SqlCommand("SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd AND ky_hieu_mau_hd = @kh_hd");
                            cmdCheck.Parameters.AddWithValue("@mau_hd", curr["mau_hd"].ToString().Trim());
                            cmdCheck.Parameters.AddWithValue("@kh_hd", curr["kh_hd"].ToString().Trim());
                            DataSet dsTmp = JalroTra.Sql.ExcuteReader(cmdCheck);
                            if (dsTmp.Tables[0].Rows.Count == 0)
                            {
                                JalroTra.ExMessageBox.Show(
                                -4562,
                                JalroTra.StartupBase.SysObj,
                                "Ký hiệu [" + curr["kh_hd"].ToString().Trim() + "] của mẫu [" + curr["mau_hd"].ToString().Trim() + "] không có trong danh mục mẫu hóa đơn!",
                                "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);

                                return;
                            }
                        }
                    }

                    // Returns here so that the voucher drill-down below does not also run for the
                    // same click.
                    BrowseHelper.DrillDownCode(e.Source as XamDataGrid, value, cell);
                    return;
                }

                // Reached only for voucher-number fields, which open the voucher itself.
                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. e.Handled is never set, so the grid still
                // processes the click.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Set by PreviewKeyDown for the Ctrl combinations. Key-up checks it for F5, F6, F10 and
        /// F12 so that a Ctrl combination does not also raise the plain key event.
        /// </summary>
        private bool IsCtrlKey = false;
        void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // When KeyUp_All is subscribed, GrdBrowse_KeyUp skips its own reset, so the flag is
            // cleared here instead.
            if (this.KeyUp_All != null)
                IsCtrlKey = false;
        }
        /// <summary>
        /// Re-evaluates the Edit and Detail buttons, focuses the grid and makes sure a data record
        /// and its first cell are active. It does nothing beyond the button update when the grid is
        /// empty.
        /// </summary>
        public void SetActiveRecord()
        {
            try
            {
                btnEdit.IsEnabled = (this.F3 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);
                btnDetail.IsEnabled = (this.F5 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);

                if (frmBrw.GrdBrowse.Records.Count > 0)
                {
                    frmBrw.GrdBrowse.Focus();

                    // When the first top-level record is a group-by record, the as-cast gives null
                    // and ActiveRecord stays null, which the next block handles.
                    if (frmBrw.GrdBrowse.ActiveRecord == null)
                        frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;

                    if (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord == null)
                    {
                        DataRecord dr = null;
                        Record p = frmBrw.GrdBrowse.Records[0];
                        List<Record> lstP = new List<Record>();
                        int i = 0;


                        if (p != null)
                        {
                            lstP.Add(p);
                            // Walks down through the first viewable child until it reaches a data
                            // record, keeping the path in lstP. With grouping on two fields, the
                            // path runs through Records[0], its first group child and then that
                            // group's first data record, which is found at depth 2. A group with
                            // no viewable children makes the index throw, and the catch below logs
                            // it.
                            while (dr == null)
                            {
                                dr = lstP[i].ViewableChildRecords[0] as DataRecord;
                                if (dr == null)
                                {
                                    Record x = (Record)(lstP[i].ViewableChildRecords[0]);
                                    lstP.Add(x);
                                    i++;
                                }
                            }
                        }
                        frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = (Record)dr;
                    }

                    // Activates Cells[0], the first cell in the record's cell collection.
                    if (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord != null)
                        frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Removes the handlers attached in Loaded. Clearing frmBrw is deferred to Background
        /// priority so that work already queued at that priority still finds the window.
        /// </summary>
        void frmBrw_Unloaded(object sender, RoutedEventArgs e)
        {
            // unsubscribe from events in frmbrw
            this.frmBrw.Loaded -= new RoutedEventHandler(frmBrw_Loaded);
            this.frmBrw.PreviewKeyDown -= new KeyEventHandler(frmBrw_PreviewKeyDown);
            this.frmBrw.PreviewKeyUp -= new KeyEventHandler(frmBrw_PreviewKeyUp);
            this.frmBrw.GrdBrowse.MouseDoubleClick -= new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            this.frmBrw.GrdBrowse.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);
            this.frmBrw.Loaded -= new RoutedEventHandler(frmBrw_Loaded);
            this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                this.frmBrw = null;
            }));
        }

        /// <summary>
        /// Drill-down on a double click, used when DrillDownType is anything other than "1".
        /// </summary>
        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (BrowseHelper.DrillDownType == "1")
                    return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;

                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region GrdBrowse_KeyDown

        #region Thiết lập màu dòng

        /// <summary>
        /// Thiết lập màu cho dòng có cột giá trị chứa ArrValue
        /// </summary>
        /// <param name="ColumnTag"></param>
        /// <param name="ArrValue"></param>
        public void SetRowColorByTag(string ColumnTag, string ArrValue)
        {
            // The default text colour is RGB (0, 128, 64), not bold.
            SetRowColorByTag(ColumnTag, ArrValue, Color.FromRgb(0, 128, 64));
        }

        /// <summary>
        /// Thiết lập màu cho dòng có cột giá trị chứa ArrValue
        /// </summary>
        /// <param name="ColumnTag"></param>
        /// <param name="ArrValue"></param>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color)
        {
            SetRowColorByTag(ColumnTag, ArrValue, color, false);
        }
        /// <summary>
        /// Thiết lập màu cho dòng có cột giá trị chứa ArrValue
        /// </summary>
        /// <param name="ColumnTag"></param>
        /// <param name="ArrValue"></param>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color, bool IsBold)
        {
            //Lưu lại cái định dạng ban đầu
            defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            // Each call bases the new style on the current one, or on the theme default when none
            // is set, so triggers from earlier calls accumulate. defaultDataRecordCellAreaStyle is
            // overwritten on every call, so it holds the style from just before the latest call.
            Style dragFieldLabelStyle = new Style(typeof(DataRecordCellArea));

            if (defaultDataRecordCellAreaStyle == null)
                dragFieldLabelStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            else
                dragFieldLabelStyle.BasedOn = defaultDataRecordCellAreaStyle;

            Binding bn;
            // With RelativeSource Self, the path reads the ColumnTag column of the row behind the
            // cell area's record.
            bn = new Binding("Record.DataItem." + ColumnTag);
            bn.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

            Setter setterForeground = new Setter(Control.ForegroundProperty, new SolidColorBrush(color));
            Setter setterFontWeightProperty = new Setter(Control.FontWeightProperty, FontWeights.Bold);

            // ArrValue is a list separated by ';', and each entry becomes its own DataTrigger on
            // the column, so rows whose value equals any one entry are coloured. Example: "1;3"
            // colours rows whose column value is 1 or 3.
            string[] vTemp = ArrValue.Split(new char[] { ';' });
            DataTrigger[] dt = new DataTrigger[vTemp.Length];
            for (int i = 0; i < vTemp.Length; i++)
            {
                dt[i] = new DataTrigger();
                dt[i].Binding = bn;
                dt[i].Value = vTemp[i];
                dt[i].Setters.Add(setterForeground);
                if (IsBold)
                    dt[i].Setters.Add(setterFontWeightProperty);
                dragFieldLabelStyle.Triggers.Add(dt[i]);
            }

            try
            {
                // If assigning the style fails, the error is logged and the previous style stays
                // in place.
                frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = dragFieldLabelStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public void SetRowColorByTag2(string ColumnTag, string ArrValue)
        {
            // The default background is RGB (224, 242, 224).
            SetRowColorByTag2(ColumnTag, ArrValue, Color.FromRgb(224, 242, 224));
        }

        public void SetRowColorByTag2(string ColumnTag, string ArrValue, Color color)
        {
            // As in SetRowColorByTag, the saved default and the new style's base are taken from
            // the current style.
            defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style dragFieldLabelStyle = new Style(typeof(DataRecordCellArea));

            if (defaultDataRecordCellAreaStyle == null)
                dragFieldLabelStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            else
                dragFieldLabelStyle.BasedOn = defaultDataRecordCellAreaStyle;


            // ColumnTag and ArrValue are paired by index, and all the conditions must match
            // together. Example: "a;b" with "1;x" shades only rows where a is 1 and b is x.
            // ColumnTag needs at least as many entries as ArrValue, and extra column names are
            // ignored.
            string[] vTemp0 = ColumnTag.Split(new char[] { ';' });
            string[] vTemp = ArrValue.Split(new char[] { ';' });

            MultiDataTrigger mtg = new MultiDataTrigger();
            for (int i = 0; i < vTemp.Length; i++)
            {
                Binding bn1;
                bn1 = new Binding("Record.DataItem." + vTemp0[i]);
                bn1.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                Condition condition = new Condition(bn1, vTemp[i]);
                mtg.Conditions.Add(condition);
            }

            Setter setterBackground = new Setter(Control.BackgroundProperty, new SolidColorBrush(color));
            mtg.Setters.Add(setterBackground);

            dragFieldLabelStyle.Triggers.Add(mtg);

            try
            {
                frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = dragFieldLabelStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Lưu lại Style trước khi bị thay đổi bởi thiết lập màu dòng
        /// </summary>
        public Style defaultDataRecordCellAreaStyle = null;
        /// <summary>
        /// Xóa bỏ thiết lập màu dòng
        /// </summary>
        public void RemoveSetRowColor()
        {
            // Restores the style saved by the most recent colouring call. After several calls,
            // only the last one is undone.
            frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = defaultDataRecordCellAreaStyle;
        }

        #endregion


        /// <summary>
        /// Runs before the grid sees the key, so the Ctrl combinations here fire even when the grid
        /// would otherwise consume the key. Ctrl+P raises F7, the same event as the F7 key-up, and
        /// Ctrl+F5, F6, F10 and F12 raise their CTRL_ events and mark the key handled.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyDownMe = true;
            if (e.Key == Key.P)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.F7 != null)
                    {
                        EventArgs eve = new EventArgs();
                        F7(this, eve);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            if (e.Key == Key.F5)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.CTRL_F5 != null)
                    {
                        EventArgs eve = new EventArgs();
                        CTRL_F5(this, eve);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            if (e.Key == Key.F6)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.CTRL_F6 != null)
                    {
                        EventArgs eve = new EventArgs();
                        CTRL_F6(this, eve);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            if (e.Key == Key.F10)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.CTRL_F10 != null)
                    {
                        EventArgs eve = new EventArgs();
                        CTRL_F10(this, eve);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            if (e.Key == Key.F12)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.CTRL_F12 != null)
                    {
                        EventArgs eve = new EventArgs();
                        CTRL_F12(this, eve);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            // Ctrl+R does nothing without a subscriber. After the subscriber refreshes the data,
            // MaNt0 is updated, the grid sort is cleared so the rows show in the view's own order,
            // the first record is activated later, and the report properties are updated at
            // background priority.
            if (e.Key == Key.R)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs eve = new EventArgs();
                    if (this.CTRL_R == null)
                        return;
                    this.CTRL_R(this, eve);

                    if (!VisibleMaNt0)
                    {
                        BrowseHelper.UpdateVisibleMaNt0((DataView)(this.frmBrw.GrdBrowse.DataSource));
                    }

                    this.DataGrid.FieldLayouts[0].SortedFields.Clear();
                    IsCtrlKey = true;
                    if (frmBrw.oBrowse.Records.Count > 0)
                        this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            frmBrw.oBrowse.ActiveRecord = frmBrw.oBrowse.Records[0];
                        }));

                    //Luu lai ghi chu
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        SmReport.Report.Properties.Update();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            // Ctrl+L follows the same sequence as Ctrl+R, without the report-properties update.
            if (e.Key == Key.L)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs eve = new EventArgs();
                    if (this.CTRL_L == null)
                        return;
                    this.CTRL_L(this, eve);

                    if (!VisibleMaNt0)
                    {
                        BrowseHelper.UpdateVisibleMaNt0((DataView)(this.frmBrw.GrdBrowse.DataSource));
                    }

                    this.DataGrid.FieldLayouts[0].SortedFields.Clear();

                    IsCtrlKey = true;
                    if (frmBrw.oBrowse.Records.Count > 0)
                        this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            frmBrw.oBrowse.ActiveRecord = frmBrw.oBrowse.Records[0];
                        }));
                }
            }
            // Ctrl+S exports through the overload that afterwards reselects a record. Ctrl+E
            // exports with isShowAll set to true and does not reselect.
            if (e.Key == Key.S && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))//xuat ra file excel
                ExportToExcel();
            if (e.Key == Key.E)
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ExportToExcel(true);//xuat ra file excel
                }
            // This tests whether C is held rather than testing e.Key. Any key pressed while Ctrl,
            // Shift and C are all down, including pressing Shift last, copies the browse text to
            // the clipboard.
            if (Keyboard.IsKeyDown(Key.C))
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(DataGrid, BrowseFields));
                    }
        }
        #endregion

        #endregion "grid event"

        #region "method"
        /// <summary>
        /// Hien thi Browse o dang DialogBox
        /// </summary>
        public void ShowDialog()
        {
            // ShowDialog blocks until the window closes, while Show returns at once. Both run
            // ShowBrowse first.
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.ShowDialog();
        }
        /// <summary>
        /// Hien thi Browse o dang thuong
        /// </summary>
        public void Show()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Show();
        }

        #endregion

        #region "property"


        /// <summary>
        /// Does nothing while ObrowseView is null. Each call adds another field layout to the grid.
        /// </summary>
        public void InitFormBrowse()
        {
            if (ObrowseView != null)
                InitFormBrowse(ref frmBrw, BrowseFields, ObrowseView.Table);
        }
        private void InitFormBrowse(ref LorlaNor.SM.SMFormBrowse.FrmBrowse oForm, string strBrowse, DataTable dt)
        {
            // Setting Language from the thread culture makes WPF bindings format dates and numbers
            // with that culture.
            oForm.Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            FieldLayout fl = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt);
            oForm.GrdBrowse.FieldLayouts.Add(fl);

            // Hooked on the window's bubbling KeyUp. A key-up that an inner control marks handled
            // does not reach GrdBrowse_KeyUp.
            oForm.KeyUp += new KeyEventHandler(GrdBrowse_KeyUp);
        }
        protected string _fields
        {
            get;
            set;
        }

        /// <summary>
        /// This is the field string used to build the layout and the sum-field list, and to copy
        /// the browse text.
        /// </summary>
        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }
        /// <summary>
        /// Luu lai tinh trang an hien cua Masterdetail truong thu 0
        /// </summary>
        public bool VisibleMaNt0
        {
            get;
            set;
        }
        /// <summary>
        /// This view is bound as the grid's data source on load. AddTotalSummary falls back to it
        /// when the grid has no DataView.
        /// </summary>
        public DataView ObrowseView;
        #endregion

        #region "Event"
        public delegate void Form_Loaded(object sender, EventArgs e);
        public event Form_Loaded FormBrowse_Loaded;

        public delegate void GridKeyUp_Esc(object sender, EventArgs e);
        public delegate void GridKeyUp_F1(object sender, EventArgs e);
        public delegate void GridKeyUp_F2(object sender, EventArgs e);
        public delegate void GridKeyUp_F3(object sender, EventArgs e);
        public delegate void GridKeyUp_F4(object sender, EventArgs e);
        public delegate void GridKeyUp_F5(object sender, EventArgs e);
        public delegate void GridKeyUp_F6(object sender, EventArgs e);
        public delegate void GridKeyUp_F7(object sender, EventArgs e);
        public delegate void GridKeyUp_F8(object sender, EventArgs e);
        public delegate void GridKeyUp_F9(object sender, EventArgs e);
        public delegate void GridKeyUp_F10(object sender, EventArgs e);
        public delegate void GridKeyUp_F11(object sender, EventArgs e);
        public delegate void GridKeyUp_F12(object sender, EventArgs e);
        public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);
        public delegate void GridKeyUp_All(object sender, EventArgs e);
        /// <summary>
        /// getdata is raised in Loaded after FormBrowse_Loaded and before the button states are
        /// recomputed.
        /// </summary>
        public delegate void GetData();

        /// <summary>
        /// These are raised by GrdBrowse_KeyUp on key release, and only while KeyUp_All has no
        /// subscriber. A subscriber on F3 or F5 also enables the Edit or Detail button.
        /// </summary>
        public event GridKeyUp_Esc Esc;
        public event GridKeyUp_F1 F1;
        public event GridKeyUp_F2 F2;
        public event GridKeyUp_F3 F3;
        public event GridKeyUp_F4 F4;
        public event GridKeyUp_F5 F5;
        public event GridKeyUp_F6 F6;
        public event GridKeyUp_F7 F7;
        public event GridKeyUp_F8 F8;
        public event GridKeyUp_F9 F9;
        public event GridKeyUp_F10 F10;
        public event GridKeyUp_F11 F11;
        public event GridKeyUp_F12 F12;
        /// <summary>
        /// The CTRL_ events are raised from PreviewKeyDown on key press, and raising them sets
        /// IsCtrlKey.
        /// </summary>
        public event GridKeyUp_CTRL_R CTRL_R;
        public event GridKeyUp_CTRL_R CTRL_F5;
        public event GridKeyUp_CTRL_R CTRL_F6;
        public event GridKeyUp_CTRL_R CTRL_F10;
        public event GridKeyUp_CTRL_R CTRL_F12;
        public event GridKeyUp_CTRL_R CTRL_L;
        /// <summary>
        /// A subscriber here replaces every per-key key-up event: it receives the raw KeyEventArgs,
        /// and Esc and F1 to F12 are no longer raised. The Ctrl combinations still fire.
        /// </summary>
        public event GridKeyUp_All KeyUp_All;

        public event GetData getdata;


        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }


        /// <summary>
        /// Rebuilds the sum-field list and re-evaluates the Edit and Detail buttons, for use after
        /// the grid's data has changed.
        /// </summary>
        public void UpdateSumaryFields()
        {
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, this.frmBrw.GrdBrowse, BrowseFields);
            //Cap nhat lai trang thai cua cac nut
            btnEdit.IsEnabled = (this.F3 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);
            btnDetail.IsEnabled = (this.F5 != null) && (this.frmBrw.GrdBrowse.Records.Count > 0);
        }
        /// <summary>
        /// Example: for Ctrl+F5, PreviewKeyDown raises CTRL_F5 and sets IsCtrlKey, so releasing F5
        /// skips the F5 event. F3 and F7 mark the key handled.
        /// </summary>
        void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {

            if (this.KeyUp_All == null)
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        if (this.Esc != null)
                        {
                            EventArgs eve = new EventArgs();
                            Esc(this, eve);
                        }
                        break;
                    case Key.F1:
                        if (this.F1 != null)
                        {
                            EventArgs eve = new EventArgs();
                            F1(this, eve);
                        }

                        break;
                    case Key.F2:
                        if (this.F2 != null)
                        {
                            EventArgs eve = new EventArgs();
                            F2(this, eve);
                        }

                        break;
                    case Key.F3:
                        // F3 also needs KeyDownMe, so the key must have gone down inside this
                        // window.
                        if ((this.F3 != null) && (KeyDownMe == true))
                        {
                            e.Handled = true;
                            EventArgs eve = new EventArgs();
                            F3(this, eve);
                        }

                        break;
                    case Key.F4:
                        if ((this.F4 != null))
                        {
                            EventArgs eve = new EventArgs();
                            F4(this, eve);
                        }

                        break;
                    case Key.F5:
                        if (this.F5 != null && !IsCtrlKey)
                        {
                            EventArgs eve = new EventArgs();
                            F5(this, eve);
                        }

                        break;
                    case Key.F6:
                        if (this.F6 != null && !IsCtrlKey)
                        {
                            EventArgs eve = new EventArgs();
                            F6(this, eve);
                        }

                        break;
                    case Key.F7:
                        if (this.F7 != null)
                        {
                            e.Handled = true;
                            EventArgs eve = new EventArgs();
                            F7(this, eve);
                        }

                        break;
                    case Key.F8:
                        if (this.F8 != null)
                        {
                            EventArgs eve = new EventArgs();
                            F8(this, eve);
                        }

                        break;
                    case Key.F9:
                        if (this.F9 != null)
                        {
                            EventArgs eve = new EventArgs();
                            F9(this, eve);
                        }

                        break;
                    case Key.F10:
                        if (this.F10 != null && !IsCtrlKey)
                        {
                            EventArgs eve = new EventArgs();
                            F10(this, eve);
                        }

                        break;
                    case Key.F11:
                        if (this.F11 != null)
                        {
                            EventArgs eve = new EventArgs();
                            F11(this, eve);
                        }
                        break;
                    case Key.F12:
                        if (this.F12 != null && !IsCtrlKey)
                        {
                            EventArgs eve = new EventArgs();
                            F12(this, eve);
                        }

                        break;
                }
                // The reset runs on every key release, including Ctrl's. If Ctrl is released
                // before F5, the flag is already cleared and F5 is raised as well.
                IsCtrlKey = false;
            }
            else
                this.KeyUp_All(this, e);

            // Cleared on every key-up, so each key-up event needs a fresh key-down in this window.
            KeyDownMe = false;
        }
        #endregion

        #region Excel
        /// <summary>
        /// The Ctrl+S path exports without show-all, then SetActiveRecord reselects a record and
        /// refocuses the grid.
        /// </summary>
        private void ExportToExcel()
        {
            ExportToExcel(false);
            SetActiveRecord();
        }

        /// <summary>
        /// Xuat file ra excel voi dieu kien hien thi tat ca hay khong
        /// </summary>
        /// <param name="isShowAll"></param>
        private void ExportToExcel(bool isShowAll)
        {
            // The suggested file name is the window title with ':', '/', '"' and '.' replaced by
            // '_', followed by today's date in the culture's short pattern with '/' turned into
            // '-'.
            SaveFileDialog dialog = new SaveFileDialog();
            string name = SysFunc.Cat_Dau(this.frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            name = name.Replace('\"', '_').Replace(".", "_");
            name = name + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";

            dialog.FileName = name;

            // Views with more than 65536 rows or 256 columns exceed the .xls sheet limits, so only
            // .xlsx is offered for them.
            if (this.frmBrw.oBrowse.DataSource is DataView
                && ((this.frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (this.frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256))
                dialog.Filter = "Excel 2007|*.xlsx";
            else
                dialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            dialog.Title = "Save a file";

            // ValidateNames defaults to true, so the suggested name normally stays.
            if (!dialog.ValidateNames) dialog.FileName = "";

            // The export runs only when the user confirms with a non-empty name.
            if (dialog.ShowDialog() == true && !String.IsNullOrEmpty(dialog.FileName))
            {
                GridViewExporter exporter = new GridViewExporter();
                exporter.Export(frmBrw.oBrowse, dialog.FileName, isShowAll, JalroTra.StartupBase.SysObj);
            }

            // The save dialog can change the process's current directory, so it is reset to the
            // application path. This also happens when the user cancels.
            System.IO.Directory.SetCurrentDirectory(SysFunc.AppPath);

        }
        #endregion

        #region Tinh tong

        /// <summary>
        /// Them dorsarel thuc tinh tong cho cac truong
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="stringFormat">stringformat phai nhu sau: 'defaultstringformat=##,#.00#_;[red](##,#.00#_)' => cung cap lenh format thich hop de chuong trinh tu bien doi</param>
        /// <param name="kindSum"></param>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            // Adds one definition per field, all with the same format and calculator. Nothing is
            // replaced, so repeated calls add duplicates.
            for (int i = 0; i < fieldNames.Length; i++)
            {
                this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                    new JalroTra.ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = stringFormat, Calculator = kindSum });
            }
        }

        /// <summary>
        /// Them dorsarel thuc tinh tong cho cac truong. Fieldnames phai la danh sach Fields muon them. 
        /// value: la tieu chi tinh tong tuong ung voi cac Fields. value duoc su dung nhu mot RowFilter. 
        /// kindSum: phan tinh tong. Distinct != Sum/Average/Count/Maximum/Minimum.
        /// stringFormat='##,#.00#_;[red](##,#.00#_)'
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="stringFormat">stringformat phai nhu sau: 'defaultstringformat=##,#.00#_;[red](##,#.00#_)' => cung cap lenh format thich hop de chuong trinh tu bien doi</param>
        /// <param name="filter"></param>
        /// <param name="kindSum"></param>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            // Computes each value once, at call time, and shows it as fixed text through
            // ValueSummaryCalculator, so later edits or filtering do not change it. filter must
            // have one entry per field or a single entry shared by all fields; otherwise nothing
            // is added. Example: fields {a, b} with filter {"x > 0"} sum both fields over the rows
            // where x > 0.
            if (
                (this.DataGrid.DataSource != null || this.ObrowseView != null)
                && (fieldNames.Length == filter.Length || filter.Length == 1))
            {
                DataView dv = this.DataGrid.DataSource as DataView;
                if (dv == null)
                    dv = this.ObrowseView;
                // ToTable copies only the rows visible through the view, so curFilter narrows the
                // view's own filter further.
                DataTable dt = dv.ToTable();
                object obj;
                string ff = "";

                for (int i = 0; i < fieldNames.Length; i++)
                {
                    ff = fieldNames[i];
                    string curFilter = string.Empty;
                    if (filter.Length == 1)
                        curFilter = filter[0];
                    else
                        curFilter = filter[i];

                    string sumstr = string.Empty;
                    // A calculator name outside these five leaves sumstr empty, and the definition
                    // is still added.
                    switch (kindSum.Name)
                    {
                        case "Sum":
                            obj = dt.Compute("Sum(" + ff + ")", curFilter);
                            // When no row matches the filter, Compute returns DBNull, which is
                            // shown as 0 in the given format.
                            if (obj == DBNull.Value) obj = 0;
                            sumstr = Convert.ToDouble(obj).ToString(stringFormat);
                            break;
                        case "Average":
                            obj = dt.Compute("Avg(" + ff + ")", curFilter);
                            if (obj == DBNull.Value) obj = 0;
                            sumstr = Convert.ToDouble(obj).ToString(stringFormat);
                            break;
                        case "Count":
                            obj = dt.Compute("Count(" + ff + ")", curFilter);
                            if (obj == DBNull.Value) obj = 0;
                            sumstr = Convert.ToDouble(obj).ToString(stringFormat);
                            break;
                        case "Maximum":
                            obj = dt.Compute("Max(" + ff + ")", curFilter);
                            if (obj == DBNull.Value) obj = 0;
                            sumstr = Convert.ToDouble(obj).ToString(stringFormat);
                            break;
                        case "Minimum":
                            obj = dt.Compute("Min(" + ff + ")", curFilter);
                            if (obj == DBNull.Value) obj = 0;
                            sumstr = Convert.ToDouble(obj).ToString(stringFormat);
                            break;
                    }

                    // The computed, already formatted text is passed as the definition's
                    // StringFormat.
                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new JalroTra.ExSummaryDefinition() { SourceFieldName = ff, StringFormat = sumstr, Calculator = new JalroTra.ValueSummaryCalculator() });

                }

            }
        }

        /// <summary>
        /// Them dorsarel thuc Value cho cac truong. FieldNames la danh sach cac truong do, trong khi value la gia tri tuong ung voi tung field
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="value"></param>
        public void AddValueSummary(string[] fieldNames, string[] value)
        {
            // value must have one entry per field or a single entry for all fields; otherwise
            // nothing is added. Example: a field whose Tag is "{0:N0}" with value "1500" shows
            // 1,500 under an en-US culture. A value that is not a number, or a field with no Tag,
            // is shown as given.
            if (fieldNames.Length == value.Length || value.Length == 1)
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string stringFormat = string.Empty;
                    if (value.Length == 1)
                        stringFormat = value[0];
                    else
                        stringFormat = value[i];

                    // Collects the Tag of every field in the first layout with this name; only the
                    // first is used as a composite format string.
                    List<object> formats = this.frmBrw.oBrowse.FieldLayouts[0].Fields.Where(p => p.Name == fieldNames[i]).Select(p => p.Tag).ToList();
                    decimal dresult = 0;
                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new JalroTra.ExSummaryDefinition()
                        {
                            SourceFieldName = fieldNames[i],
                            StringFormat = formats.Count == 0
                                    ? stringFormat
                                    : formats[0] == null
                                        ? stringFormat
                                        : decimal.TryParse(stringFormat, out dresult)
                                            ? string.Format(formats[0].ToString(), dresult)
                                            : stringFormat,
                            Calculator = new JalroTra.ValueSummaryCalculator()
                        });
                }

        }
        #endregion
    }
}
