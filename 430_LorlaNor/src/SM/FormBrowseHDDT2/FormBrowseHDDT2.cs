using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using Infragistics.Windows.Controls;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using System.ComponentModel;
using System.Globalization;
using SysLib;
using LorlaNor.SM.SMFormBrowseHDDT2;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Primitives;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using LorlaNor;
using JalroTra;
using static SmReport.Report;

namespace LorlaNor.SM.FormBrowseHDDT2
{
    /// <summary>
    /// Khởi tạo Form
    /// * Khi khởi động Form, Load DataSource từ Datatable/DataView vào Grid
    /// * Form được khởi tạo có 4 sự kiện:
    /// 1. Form_Loaded
    /// 2. Esc
    /// 3. SHIFT_A
    /// 4. SHIFT_R
    /// *Trong đó sự kiện 2,3,4 phụ thuộc phím Shortcut
    /// 
    /// </summary>
    public class FormBrowseHDDT2
    {

        public DataView ObrowseView;
        public DataView ObrowseViewCt;
        public FrmBrowseHDDT2 frmBrw = new FrmBrowseHDDT2();
        #region "Delegate & Event"
        /// <summary>
        /// Sự kiện Form Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void Form_Loaded(object sender, System.EventArgs e);

        public event Form_Loaded FormBrowse_Loaded;

        /// <summary>
        /// Sự kiện Esc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_Esc(object sender, System.EventArgs e);

        public event GridKeyUp_Esc Esc;

        /// <summary>
        /// Sự kiện SHIFT_A
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_SHIFT_A(object sender, System.EventArgs e);

        public event GridKeyUp_SHIFT_A SHIFT_A;

        /// <summary>
        /// Sự kiện SHIFT_R
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_SHIFT_R(object sender, System.EventArgs e);

        public event GridKeyUp_SHIFT_R SHIFT_R;

        /// <summary>
        /// Sự kiện SHIFT_C
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_SHIFT_C(object sender, System.EventArgs e);

        public event GridKeyUp_SHIFT_C SHIFT_C;
        /// <summary>
        /// Sự kiện SHIFT_V
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_SHIFT_V(object sender, System.EventArgs e);

        public event GridKeyUp_SHIFT_V SHIFT_V;

        /// <summary>
        /// Sự kiện CTRL_R
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_CTRL_R(object sender, System.EventArgs e);

        public event GridKeyUp_CTRL_R CTRL_R;

        /// <summary>
        /// Sự kiện F5
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_F5(object sender, System.EventArgs e);

        public event GridKeyUp_F5 F5;

        /// <summary>
        /// Sự kiện Bắn phím Real Time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GridKeyUp_All(object sender, System.EventArgs e);

        public event GridKeyUp_All KeyUp_All;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="SysObj">
        /// Dữ liệu hệ thống
        /// </param>
        /// <param name="dv">
        /// Dữ liệu từ Datatable / DataView
        /// </param>
        /// <param name="strBrowse">
        /// Từ điển lưu fields
        /// </param>
        public FormBrowseHDDT2(SysLib.SysObject SysObj, DataView dv,DataView dvCt, string strBrowse,string strBrowseCt, string sFieldKey)
        {
            // The views are kept here and bound in frmBrw_Loaded. sFieldKey is a ';'-separated
            // list of columns shared by header and detail rows; it drives the detail filter and
            // the export.
            VisibleMaNt0 = false;
            ObrowseView = dv;
            ObrowseViewCt = dvCt;
            sRelationKey = sFieldKey;
            BrowseFields = strBrowse;
            BrowseFieldsCt = strBrowseCt;
            
            // This must run before the sort setup below, because it adds the FieldLayouts[0] that
            // both grids are indexed by.
            InitFormBrowse(ref frmBrw, dv, dvCt, strBrowse,strBrowseCt, sFieldKey);
            #region Hien thi tat ca cac Filed bi ko the sap xep
            FieldLayout fieldlayout = DataGrid.FieldLayouts[0];
            if (!string.IsNullOrEmpty(ObrowseView.Sort))
            {
                string[] orderBy = ObrowseView.Sort.Split(',');
                foreach (string field in orderBy)
                {
                    string[] _infoSort = field.Trim().Split(' ');
                    if (_infoSort.Length > 1)//truong hop 2 field: ten truong asc| ten truong desc
                    {
                        // A sort column that is not in the browse field list is added as a
                        // collapsed field, so the sort description has a field in the layout while
                        // the column stays hidden.
                        if (fieldlayout.Fields.Where((p) => p.Name == _infoSort[0].Trim()).Count() == 0)
                        {
                            Field f = new Field(_infoSort[0]);
                            f.Visibility = Visibility.Collapsed;
                            fieldlayout.Fields.Add(f);
                        }
                        // Any second word other than "desc" or "descending", including "asc",
                        // sorts ascending.
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            // The last argument false marks this as a plain sort, not a group-by.
                            fieldlayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(),
                                ListSortDirection.Descending, false));
                        }
                        else
                            fieldlayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(),
                                ListSortDirection.Ascending, false));
                    }
                    else
                    {
                        if (fieldlayout.Fields.Where((p) => p.Name == field.Trim()).Count() == 0)
                        {
                            Field f = new Field(field.Trim());
                            f.Visibility = Visibility.Collapsed;
                            fieldlayout.Fields.Add(f);
                        }
                        fieldlayout.SortedFields.Add(new FieldSortDescription(field.Trim(), ListSortDirection.Ascending, false));
                    }
                }
                //Implement code to restore the "native" sorting and disable the header sorting buttons
                //But maintain a link to the sort description for those columns that you don't want the user to
                //be able to change the sorting on. 
                FieldSortDescription[] tempSort = null;
                // The Sorting handler snapshots the sort list before the user's header click
                // changes it. Sorted then rebuilds it: every snapshot entry except the clicked
                // field, with the user's sort appended last. The view's own sort keys therefore
                // keep priority. Example: with native "ngay_ct, so_ct", clicking ma_kh gives
                // ngay_ct, so_ct, ma_kh, and clicking so_ct descending gives ngay_ct, so_ct desc.
                // These handlers are attached only when the view has a Sort; otherwise header
                // clicks sort freely.
                DataGrid.Sorting += delegate(object s, Infragistics.Windows.DataPresenter.Events.SortingEventArgs e)
                {
                        //Keep a reference of our native sorting.
                        tempSort = new FieldSortDescription[fieldlayout.SortedFields.Count];
                        fieldlayout.SortedFields.CopyTo(tempSort, 0);
                };
                DataGrid.Sorted += delegate(object s, Infragistics.Windows.DataPresenter.Events.SortedEventArgs e)
                {
                    //After the user has sorted the column, restore the "native" sorting.
                    if (tempSort != null)
                    {
                        fieldlayout.SortedFields.Clear();
                        for (int i = 0; i < tempSort.Length; i++)
                        {
                            if (tempSort[i].FieldName != e.Field.Name)
                                fieldlayout.SortedFields.Add(tempSort[i]);
                        }
                        if (e.SortDescription != null)
                            fieldlayout.SortedFields.Add(e.SortDescription);
                    }
                };
            }
            #endregion

            #region Grid Ct
            // Unlike the header grid, sort columns missing from the detail layout are not added
            // here, so they must already be in strBrowseCt.
            if (!string.IsNullOrEmpty(ObrowseViewCt.Sort))
            {
                string[] orderBy = ObrowseViewCt.Sort.Split(',');
                foreach (string field in orderBy)
                {
                    string[] _infoSort = field.Trim().Split(' ');
                    if (_infoSort.Length > 1)//truong hop 2 field: ten truong asc| ten truong desc
                    {
                        if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
                        {
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(),
                                ListSortDirection.Descending, false));
                        }
                        else
                            frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(),
                                ListSortDirection.Ascending, false));
                    }
                    else
                    {
                        frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(field.Trim(), ListSortDirection.Ascending, false));
                    }
                }
                //Implement code to restore the "native" sorting and disable the header sorting buttons
                //But maintain a link to the sort description for those columns that you don't want the user to
                //be able to change the sorting on. 
                FieldSortDescription[] tempSort = null;
                frmBrw.GrdBrowseCt.Sorting += delegate(object s, Infragistics.Windows.DataPresenter.Events.SortingEventArgs e)
                {
                    //Keep a reference of our native sorting.
                    tempSort = new FieldSortDescription[frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.Count];
                    frmBrw.GrdBrowseCt.FieldLayouts[0].SortedFields.CopyTo(tempSort, 0);
                };
                frmBrw.GrdBrowseCt.Sorted += delegate(object s, Infragistics.Windows.DataPresenter.Events.SortedEventArgs e)
                {
                    //After the user has sorted the column, restore the "native" sorting.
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
            #endregion

            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            //Update Current
            frmBrw.GrdBrowse.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(GrdBrowse_RecordActivated);
        }

        /// <summary>
        /// This is ANDed onto every detail filter and must be a valid DataView RowFilter
        /// expression; empty means no extra condition. A change takes effect only on the next
        /// record activation.
        /// </summary>
        public string constCtFilter = "";
        void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                // The detail source is bound only in frmBrw_Loaded, so activations before that do
                // nothing.
                if (frmBrw.GrdBrowseCt.DataSource == null) return;

                DataView dv = frmBrw.GrdBrowseCt.DataSource as DataView;
                BasicGridView grid = sender as BasicGridView;
                if (grid.ActiveRecord != null)
                {
                    // Group-by and summary records are skipped, so the previous detail filter
                    // stays in place.
                    if (grid.ActiveRecord.Index >= 0 && grid.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        // " 1=1 " lets every key append " AND ..." the same way. Example: with
                        // sRelationKey "stt_rec;ma_ct" and a header row holding A01 and HD, the
                        // filter is " 1=1  AND stt_rec = 'A01' AND ma_ct = 'HD'". Values are
                        // always compared as quoted text, whatever the column type.
                        string strFilter = " 1=1 ";
                        string[] arrSrt = sRelationKey.Split(';');
                        foreach (string sKey in arrSrt)
                        {
                            // When the record has no DataItem, no key condition is added, so the
                            // filter stays " 1=1 " (plus constCtFilter) and shows every detail
                            // row.
                            if ((grid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem == null) { continue; }
                            // Single quotes are doubled so a value such as O'Brien stays inside
                            // its literal as 'O''Brien'. Each key must exist as a column in both
                            // the header and the detail table.
                            strFilter += string.Format(" AND {0} = '{1}'", sKey, ((grid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView)[sKey].ToString().Replace("'", "''"));
                        }
                        if (constCtFilter.Length > 0) strFilter += " and " + constCtFilter;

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
        /// Sự kiện Loaded của Form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            #region "Active Các nút chấp nhận"
            // Nut Released
            Button btnReleased = frmBrw.ToolBar.FindName("btnReleased") as Button;
            // Buttons are disabled when no handler is attached at the moment the form loads. Hosts
            // must subscribe before Show or ShowDialog; later subscriptions still make the
            // shortcut keys work but leave the buttons disabled.
            if (btnReleased != null)
                if (SHIFT_R == null) btnReleased.IsEnabled = false;

            Button btnAdjusted = frmBrw.ToolBar.FindName("btnAdjusted") as Button;
            if (btnAdjusted != null)
                if (SHIFT_A == null) btnAdjusted.IsEnabled = false;
            // Nut Cancel
            Button btnCancelling = frmBrw.ToolBar.FindName("btnCancelling") as Button;
            if (btnCancelling != null)
                if (SHIFT_C == null) btnCancelling.IsEnabled = false;
            // Nut refresh
            if (CTRL_R == null)
            {
                (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;
            }

            // Nut Xem hoa don
            Button btnView = frmBrw.ToolBar.FindName("btnView") as Button;
            if (btnView != null)
                if (SHIFT_V == null)
                {
                    btnView.IsEnabled = false;
                    // The View button is also collapsed, while the other buttons are only
                    // disabled.
                    btnView.Visibility = System.Windows.Visibility.Collapsed;
                }

            #endregion

            #region "Create Layout"
            // Sources are bound here rather than in the constructor, after FieldLayouts were built
            // from the same tables.
            frmBrw.GrdBrowse.DataSource = ObrowseView;
            frmBrw.GrdBrowseCt.DataSource = ObrowseViewCt;

            // Select To First Record
            if (frmBrw.GrdBrowse.Records.Count > 0)
            {
                // SetActiveRecord is queued at Background priority so it runs after pending layout
                // and render work, when the first record's cells exist.
                Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                   SetActiveRecord
                    ));
            }
            else
            {
                frmBrw.GrdBrowse.Focus();
            }


            #endregion

            #region "Bat su kien khi an phim, tro chuot"
            // Keys and mouse are hooked only once the form has loaded, so shortcuts are inactive
            // before that.
            frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            frmBrw.GrdBrowse.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);

            frmBrw.oBrowse.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(oBrowse_PreviewMouseLeftButtonUp);
            #endregion

            frmBrw.UpdateLayout();

            //thực thi event FormBrowse_Loaded
            RoutedEventArgs ex;
            // Hosts see the grids already bound and laid out, but before fixing settings and
            // summary fields are applied.
            if (FormBrowse_Loaded != null)
            {
                ex = new RoutedEventArgs();
                FormBrowse_Loaded(sender, ex);
            }

            #region "Set Fix Colum"
            frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Near;
            for (int i = 0; i < frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
                if (frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == System.Windows.Visibility.Visible)
                {
                    // Fixing switches to the far side as soon as any field shows its fix button.
                    frmBrw.GrdBrowse.FieldSettings.AllowFixing = AllowFieldFixing.Far;
                    break;
                }


            frmBrw.GrdBrowseCt.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.Near;
            for (int i = 0; i < frmBrw.GrdBrowseCt.FieldLayouts[0].Fields.Count; i++)
                if (frmBrw.GrdBrowseCt.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
                {
                    frmBrw.GrdBrowseCt.FieldSettings.AllowFixing = AllowFieldFixing.Far;
                    break;
                }

            #endregion

            #region "Create Summary Fields"
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowseCt, BrowseFieldsCt);
            #endregion

            #region "Thay đổi ngôn ngữ của Form theo Menu hiện hành sau cùng khi Graing/Summary đã tạm xong"

            // Language is switched last, at Background priority, after grouping and summaries are
            // in place.
            frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                frmBrw.ChangeLanguage();
            }));

            #endregion

        }

        void oBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With DrillDownType "1", drill-down happens on a single click here and the
                // double-click handler does nothing. For any other value only the double-click
                // path drills. ClickCount > 1 keeps a double click from drilling again through
                // this path.
                if (e.ClickCount > 1) return;
                if (BrowseHelper.DrillDownType != "1") return;
                //Kiểm tra Doubleclick có phải là Control chứa hàm DrilDown không
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }

            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// update formula for fileds for cumulated values
        /// </summary>
        public void UpdateSumaryFields()
        {
            // This rebuilds the footer summaries of both grids from the stored field strings, the
            // same way the Loaded handler does.
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowse, BrowseFields);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, frmBrw.GrdBrowseCt, BrowseFieldsCt);
        }

        void GrdBrowse_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This mirrors the single-click handler, so exactly one of the two paths is active for
            // a given DrillDownType.
            if (BrowseHelper.DrillDownType == "1") return;
            //Kiểm tra Doubleclick có phải là Control chứa hàm DrilDown không
            if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
            BrowseHelper.DrillDown(frmBrw.oBrowse);
        }
        public void SetActiveRecord()
        {
            try
            {
                frmBrw.GrdBrowse.Focus();
                // An existing active record is kept; otherwise the first record is activated.
                // Focus goes to its first cell so keyboard navigation starts inside the grid.
                if (frmBrw.GrdBrowse.ActiveRecord == null)
                    frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells[0];
            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }
        }

        public void SetActiveRecordCt()
        {
            try
            {
                frmBrw.GrdBrowseCt.Focus();
                // Same as SetActiveRecord, for the detail grid.
                if (frmBrw.GrdBrowseCt.ActiveRecord == null)
                    frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowseCt.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveCell = (frmBrw.GrdBrowseCt.Records.DataPresenter.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells[0];
            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// PreviewKeyDown on the window sees keys before the grid and its editors. A Shift+letter
        /// key is marked handled only when a host handler exists; otherwise it passes through to
        /// the grid.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                if (SHIFT_A != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    SHIFT_A(this, eventArgs);
                    e.Handled = true;
                }
            }

            if (e.Key == Key.R && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                if (SHIFT_R != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    SHIFT_R(this, eventArgs);
                    e.Handled = true;
                }
            }
            if (e.Key == Key.F5)
            {
                if (F5 != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    F5(this, eventArgs);
                    e.Handled = true;
                }
            }
            if (e.Key == Key.C && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                if (SHIFT_C != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    SHIFT_C(this, eventArgs);
                    e.Handled = true;
                }
            }
            if (e.Key == Key.V && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                if (SHIFT_V != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    SHIFT_V(this, eventArgs);
                    e.Handled = true;
                }
            }
            if (e.Key == Key.S && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                ExportToExcel();

            }
            // The Shift and Ctrl checks are independent, so Ctrl+Shift+R raises SHIFT_R and then
            // CTRL_R.
            if (e.Key == Key.R && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                EventArgs eventArgs = new EventArgs();
                // With no refresh handler, nothing below runs and the current sorting is kept.
                if (CTRL_R == null) return;
                CTRL_R(this, eventArgs);

                //Adjust: Clear all Sorting
                DataGrid.FieldLayouts[0].SortedFields.Clear();
                if (frmBrw.GrdBrowse.Records.Count > 0)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                       SetActiveRecord
                        ));
                }

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SmReport.Report.Properties.Update();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Gọi Show Form
        /// </summary>
        public void ShowDialog()
        {
            // ShowBrowse is applied before the window is shown, and Loaded runs during the show.
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.ShowDialog();
        }

        /// <summary>
        /// Gọi Show Form
        /// </summary>
        public void Show()
        {
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.Show();
        }

        /// <summary>
        /// Khởi tạo FormBrowse HDDT gồm:
        /// * Tạo Columns cho Grid
        /// * Properties cho Grid 
        /// </summary>
        /// <param name="oForm">
        /// Oform để Init
        /// </param>
        /// <param name="dt">
        /// Nguồn dữ liệu
        /// </param>
        private void InitFormBrowse(ref FrmBrowseHDDT2 oForm, DataView dt,DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey)
        {
            // Without this, WPF formats grid dates and numbers with its en-US default instead of
            // the thread culture.
            oForm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);

            // The layout is built from the DataTable behind the view, so its columns, not only the
            // filtered rows, define the fields.
            FieldLayout fl = (FieldLayout)SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);

            oForm.GrdBrowse.FieldLayouts.Add(fl);

            FieldLayout flCt = (FieldLayout)SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowseCt, strBrowseCt, dtCt.Table);

            oForm.GrdBrowseCt.FieldLayouts.Add(flCt);

            // The window opens at the top-left corner of the screen.
            oForm.Left = 0;
            oForm.Top = 0;

        }

        public string sRelationKey;
        public Infragistics.Windows.DataPresenter.DataRecord ActiveRecord
        {
            get
            {
                // Returns null when no record is active. A group-by record is not a DataRecord, so
                // this cast throws for one.
                return (Infragistics.Windows.DataPresenter.DataRecord)frmBrw.GrdBrowse.ActiveRecord;
            }
        }

        public Infragistics.Windows.DataPresenter.XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }

        }

        public bool VisibleMaNt0
        {
            get;
            set;
        }

        public string _fields
        {
            get;
            set;
        }

        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public string _fieldsCt
        {
            get;
            set;
        }

        public string BrowseFieldsCt
        {
            get { return _fieldsCt; }
            set { _fieldsCt = value; }
        }

        /// <summary>
        /// Export to Excel 2007
        /// </summary>
        /// 
        private void ExportToExcel()
        {
            // Xuat Excel
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // ':', '/', '"' and '.' become '_' so the title can serve as a file name without
            // adding a path separator or a false extension.
            string filename = SysFunc.Cat_Dau(frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
            filename = filename.Replace('"', '_').Replace(".", "_");
            // The date uses the culture's short pattern, with '/' replaced by '-' because '/'
            // cannot appear in a file name.
            filename += " (" + DateTime.Now.Date.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";

            saveFileDialog.FileName = filename;

            // 65536 rows and 256 columns are the sheet limits of the .xls format. Beyond them only
            // .xlsx is offered. Only the header view is checked.
            if (((frmBrw.oBrowse.DataSource) as System.Data.DataView).Count > 65536 || ((frmBrw.oBrowse.DataSource) as System.Data.DataView).Table.Columns.Count > 256)
                saveFileDialog.Filter = "Excel 2007|*.xlsx";
            else
                saveFileDialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";

            saveFileDialog.Title = "Save a file";
            if (!saveFileDialog.ValidateNames)
            {
                saveFileDialog.FileName = "";
            }
            if (saveFileDialog.ShowDialog() == true)
            {
                if (!String.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    GridViewExporter2 ex = new GridViewExporter2();
                    //For MasterDetailGridView
                    ex.Export(frmBrw.oBrowse, frmBrw.oBrowseCt, sRelationKey, saveFileDialog.FileName, false);
                }
            }
        }
        public void SetHiddenCt(bool isHidden)
        {
            if (isHidden)
            {
                // Zero-height rows hide the detail area. Group-by is switched off too, so the
                // header grid cannot be grouped while the details are hidden.
                frmBrw.rDefinition2.Height = new GridLength(0,GridUnitType.Pixel);
                frmBrw.rDefinition3.Height = new GridLength(0,GridUnitType.Pixel);
                DataGrid.GroupByAreaLocation = GroupByAreaLocation.None;

            }
            else
            {
                frmBrw.rDefinition2.Height = GridLength.Auto;
                // 100* lets the detail row take the remaining height again.
                frmBrw.rDefinition3.Height = new GridLength(100, GridUnitType.Star);
                DataGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
            }
        }
        public void editClick()
        {
            // Drill-down is attempted only when the header table qualifies for it.
            if (BrowseHelper.CanDrillDown((DataGrid.DataSource as DataView).Table))
                BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
        }

        #region "Summary (support with Xmil Report)"

        /// <summary>
        /// Tạo 1 summary dáng như footer trong report.
        /// </summary>
        /// <param name="fieldNames">Trường cần tạo.</param>
        /// <param name="stringFormat">Định dạng hiển thị.</param>
        /// <param name="kindSum">kiểu tính cho trường, có thể tạo nhiều summary cho cùng 1 trường để ghi chú lại thông tin cụ thể.</param>
        public void AddTotalSummary(string[] fieldNames, string stringFormat,SummaryCalculator kindSum)
        {
            //Tạo lần lượt summary cho 1 số trường .Tên trường được tạo từ ngôn ngữ của form
            for (int i = 0; i < fieldNames.Length; i++)
                frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new SummaryDefinition
                        {
                            SourceFieldName = fieldNames[i],
                            StringFormat = stringFormat,
                            Calculator = kindSum
                        }
                    );
        }


        /// <summary>
        /// Tạo 1 summary dáng như footer trong report và có thiết lập 1 điều kiện filter.
        /// </summary>
        /// <param name="fieldNames">Trường cần tạo.</param>
        /// <param name="stringFormat">Định dạng hiển thị.</param>
        /// <param name="filter">Điều kiện filter dùng để lọc numberic các trường summary.</param>
        /// <param name="kindSum">kiểu tính cho trường, có thể tạo nhiều summary cho cùng 1 trường để ghi chú lại thông tin cụ thể.</param>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter,SummaryCalculator kindSum)
        {
            //Kiểm tra trường phải có dữ liệu, số điều kiện phải bằng số trường hoặc bằng 1 thi mới thực hiện
            if (DataGrid.DataSource != null && (fieldNames.Length == filter.Length || filter.Length == 1))
            {
                //Lấy ra datasource từ grid chuẩn bị cho việc tính toán theo điều kiện lọc
                DataView dv = DataGrid.DataSource as DataView;
                //Tạo lần lượt summary cho 1 số trường
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    //Gán từng điều kiện cho từng trường
                    string f = string.Empty;
                    // One filter is applied to every field. Example: fields {"tien","thue"} with
                    // filter {"ma_ct='HD'"} give both totals over the rows where ma_ct is HD.
                    if (filter.Length == 1)
                        f = filter[0];
                    else
                        f = filter[i];

                    //Tính toán giá trị phù hợp với kiểu tính
                    string getSum = string.Empty;
                    // Names match those of the built-in SummaryCalculator instances. Any other
                    // calculator leaves getSum empty, and the summary is still added with an empty
                    // format.
                    switch (kindSum.Name)
                    {
                        case "Sum": getSum = FormatComputed(dv.ToTable().Compute("Sum(" + fieldNames[i] + ")", f), stringFormat);
                            break;
                        case "Average": getSum = FormatComputed(dv.ToTable().Compute("Avg(" + fieldNames[i] + ")", f), stringFormat);
                            break;
                        case "Count": getSum = FormatComputed(dv.ToTable().Compute("Count(" + fieldNames[i] + ")", f), stringFormat);
                            break;
                        case "Maximum": getSum = FormatComputed(dv.ToTable().Compute("Max(" + fieldNames[i] + ")", f), stringFormat);
                            break;
                        case "Minimum": getSum = FormatComputed(dv.ToTable().Compute("Min(" + fieldNames[i] + ")", f), stringFormat);
                            break;
                        default:
                            break;
                    }
                    //Tính toán giá trị thông qua điều kiện filter truyền vào ,và hiển thị lên footer
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                                new SummaryDefinition
                                {
                                    SourceFieldName = fieldNames[i],
                                    StringFormat = getSum,
                                    Calculator = new JalroTra.ValueSummaryCalculator()
                                }
                            );
                }
            }
        }


        private static string FormatComputed(object value, string stringFormat)
        {
            // Compute gives DBNull when no row matches the filter; that is shown as 0.
            return (value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value)).ToString(stringFormat);
        }

        /// <summary>
        /// Tạo 1 summary dáng như footer trong report và có thiết lập 1 điều kiện filter thể hiện giá trị bằng.
        /// </summary>
        /// <param name="fieldNames">Trường cần tạo.</param>
        /// <param name="value">Giá trị hiển thị lên footer.</param>
        public void AddValueSummary(string[] fieldNames,string[] value)
        {
            //Kiểm tra số điều kiện ,bằng hoặc nhiều hơn 1 và bằng trường
            if (fieldNames.Length == value.Length || value.Length==1)
            {
                // Each call adds new definitions and keeps earlier ones, so repeated calls stack
                // footers on the same field.
                for (int i = 0; i < fieldNames.Length; i++)
                {
                    string getValue = string.Empty;
                    // A single value is shown under every field. Otherwise values pair with fields
                    // by position, and a count mismatch adds nothing.
                    if (value.Length == 1)
                        getValue = value[0];
                    else
                        getValue = value[i];
                    frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                        new SummaryDefinition
                        {
                            SourceFieldName = fieldNames[i],
                            StringFormat = getValue,
                            Calculator = new JalroTra.ValueSummaryCalculator()
                        }
                    );
                }
            }

        }

        #endregion


    }
}
