/*
 * Wraps a browse window (FrmBrowse) that holds a XamDataGrid, building its columns and summary
 * rows from a browse-field string and exposing function keys as public events. The constructor
 * reads the user's column template from dynamicreport, preferring rows matched in dmbcuser, and
 * adds column-selection and template buttons to the toolbar. Those buttons and ReloadBrowse pass a
 * new browse string to ReLoadTemplate, which rebuilds the field layout through InitFormBrowse and
 * then raises LoadTemplate so the caller can requery. Keys are handled in two passes:
 * PreviewKeyDown handles Ctrl combinations and sets KeyDownMe and IsCtrlKey, and the KeyUp handler
 * reads those flags to decide whether to raise the plain F-key events, then clears them. Row
 * colouring, summary rows, Excel export and active-record helpers all act on the same window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows;
using SmErrorLib;
using SmReport;
using System.Windows.Threading;
using System.Data.SqlClient;

namespace LorlaNor.SM.FormBrowseDynamic
{
    public class FormBrowseDynamic
    {
        /// <summary>
        /// Returns null both when nothing is active and when the active record is not a data record
        /// (such as a group-by row), so callers only ever get a DataRecord or null.
        /// </summary>
        public DataRecord ActiveRecord
        {
            get
            {
                if (frmBrw.GrdBrowse.ActiveRecord == null) return null;
                if (frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return null;

                return frmBrw.GrdBrowse.ActiveRecord as DataRecord;
            }
        }

        public XamDataGrid DataGrid
        {
            get { return frmBrw.GrdBrowse; }
        }

        /// <summary>
        /// The getter returns null whenever DataSource is not a DataView, not only when it is
        /// unset. Assigning through the setter raises the grid's DataSourceChanged handler.
        /// </summary>
        public DataView ObrowseView
        {
            get
            {
                if (frmBrw.GrdBrowse.DataSource != null)
                {
                    return frmBrw.GrdBrowse.DataSource as DataView;
                }
                return null;
            }
            set { frmBrw.GrdBrowse.DataSource = value; }
        }

        protected string _fields { get; set; }

        /// <summary>
        /// The browse string holds ';'-separated column entries whose parts are ':'-separated, with
        /// the field name first (see btnTemplate_Click). It stays null until a caller or a template
        /// row sets it.
        /// </summary>
        public string BrowseFields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        /// <summary>
        /// While false, which is the constructor's value, each data-source change passes the new
        /// view to BrowseHelper.UpdateVisibleMaNt0.
        /// </summary>
        public bool VisibleMaNt0 { get; set; }


        public FrmBrowse frmBrw = new FrmBrowse();
        /// <summary>
        /// These three fields are static, so they are shared by all instances: constructing a
        /// second wrapper overwrites procedure and ten_bang for the first, and ReloadBrowse queries
        /// with whatever value was stored last.
        /// </summary>
        public static string procedure = "";
        public static string ten_bang = "";
        /// <summary>
        /// Receives the _id of the template dialog each time it closes, even when no template
        /// change is applied.
        /// </summary>
        public static string idtemplate = "";
        /// <summary>
        /// When false, Loaded does not bind F3 to voucher drill-down and the single-click
        /// drill-down path returns early.
        /// </summary>
        public bool AllowModifyVoucher = true;

        /// <summary>
        /// The window events are wired before the window is shown, so Loaded and key handling are
        /// in place for the first display.
        /// </summary>
        public FormBrowseDynamic(SysLib.SysObject SysObj, string _procedure, string _ten_bang)
        {
            procedure = _procedure;
            ten_bang = _ten_bang;

            VisibleMaNt0 = false;
            //Define Events
            frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.GrdBrowse.DataSourceChanged += new JalroTra.BasicGridView.ExEvent(GrdBrowse_DataSourceChanged);
            frmBrw.KeyUp += new KeyEventHandler(GrdBrowse_KeyUp);

            //==============
            string sql = "select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b ON a.[procedure] = b.ma_file AND a.id = b.id " +
                        "\tAND b.user_name LIKE @user where a.[procedure] LIKE @procedure AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            // The query picks one dynamicreport row for this procedure and language. The LEFT JOIN
            // leaves b.id null for rows with no dmbcuser entry for the user, and ISNULL(b.id, -1)
            // DESC sorts those last, before [default] DESC breaks ties. For example, a default
            // template id 3 with no user row and a template id 5 with a user row yield id 5 first,
            // because 5 is greater than -1. The comparisons use LIKE, so wildcard characters in
            // the procedure or user name act as patterns.
            SqlCommand comm = new SqlCommand(sql);
            comm.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = procedure;
            comm.Parameters.Add("@lan", SqlDbType.NVarChar).Value = JalroTra.StartupBase.M_LAN;
            // The user name comes from the first row of UserInfo, so that table must have at least
            // one row or this line throws.
            comm.Parameters.Add("@user", SqlDbType.NVarChar).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            DataTable dt = JalroTra.Sql.ExcuteReader(comm).Tables[0];
            // When no template row is found, SelectedFields and JoinClause keep their empty
            // initial values and BrowseFields is left unchanged.
            if (dt.Rows.Count >= 1)
            {
                DataRow dr = dt.Rows[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Convert.ToInt16(dr["default"]);
                }
                this.SelectedFields = dr["select_cols"].ToString();                
                this.JoinClause = dr["join_clauses"].ToString();
                this.BrowseFields = dr["browse"].ToString();
            }



            // The buttons are added only when a ToolBar named tbReport is found. Inserting at
            // index 4 and then 5 requires that it already holds at least four items, and places
            // the template button right after the column button.
            ToolBar tb = frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (tb != null)
            {
                var btnSelectCol = new JalroTra.ToolBarButton();
                // A language value of "V" selects the first label; any other value selects the
                // English text.
                btnSelectCol.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? "Chọn cột" : "Select columns";
                btnSelectCol.Name = "btnSelectCol";
                btnSelectCol.ImagePath = "Images\\PreView.png";
                btnSelectCol.BorderBrush = null;
                btnSelectCol.Click += new RoutedEventHandler(btnF11_Click);
                tb.Items.Insert(4, btnSelectCol);

                var btnTemplate = new JalroTra.ToolBarButton();
                btnTemplate.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? "Mẫu" : "Select template";
                btnTemplate.Name = "btnTemplate";
                btnTemplate.ImagePath = "Images\\Copy.png";
                btnTemplate.BorderBrush = null;
                btnTemplate.Click += new RoutedEventHandler(btnTemplate_Click);
                tb.Items.Insert(5, btnTemplate);
            }
        }

		/// <summary>
		/// This reruns the constructor's template query. When no row is found, it falls back to the
		/// current SelectedFields, BrowseFields and JoinClause. Unlike the constructor, it does not
		/// store select and join back into the fields, since ReLoadTemplate only updates
		/// BrowseFields. The edit and detail buttons are then recomputed because the rebuilt layout
		/// may change the record count.
		/// </summary>
		public void ReloadBrowse()
        {
            string sql = "select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b ON a.[procedure] = b.ma_file AND a.id = b.id " +
                        "\tAND b.user_name LIKE @user where a.[procedure] LIKE @procedure AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand comm = new SqlCommand(sql);
            comm.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = procedure;
            comm.Parameters.Add("@lan", SqlDbType.NVarChar).Value = JalroTra.StartupBase.M_LAN;
            comm.Parameters.Add("@user", SqlDbType.NVarChar).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            DataTable dt = JalroTra.Sql.ExcuteReader(comm).Tables[0];
            string select = SelectedFields;
            string browse = BrowseFields;
            string join = JoinClause;

            if (dt.Rows.Count >= 1)
            {
                DataRow dr = dt.Rows[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Convert.ToInt16(dr["default"]);
                }
                select = dr["select_cols"].ToString();
                join = dr["join_clauses"].ToString();
                browse = dr["browse"].ToString();
            }
            ReLoadTemplate(browse, select, join);
            // The edit button is enabled only when an F3 handler exists and the grid has records,
            // and the detail button likewise depends on F5. The same two lines recur wherever
            // handlers or records can change.
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
        }

        /// <summary>
        /// This runs on every DataSource assignment, including through ObrowseView, so button
        /// states follow the new record count.
        /// </summary>
        private void GrdBrowse_DataSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;

            if (!VisibleMaNt0)
                BrowseHelper.UpdateVisibleMaNt0(frmBrw.GrdBrowse.DataSource as DataView);
        }

        private Button _btnEdit;
        /// <summary>
        /// The lookup is cached only when FindName succeeds, so the toolbar must contain a Button
        /// named btnEdit or every IsEnabled assignment through this property throws.
        /// </summary>
        private Button btnEdit
        {
            get
            {
                if (_btnEdit != null) return _btnEdit;
                _btnEdit = frmBrw.ToolBar.FindName("btnEdit") as Button;
                return _btnEdit;
            }
        }
        private Button _btnDetail;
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
        /// F3 is subscribed to drill-down before the buttons are enabled, so btnEdit already
        /// reflects it. CanDrillDown reads .Table from the DataSource cast, so the data source must
        /// be a DataView by the time the window loads. Print, option, refresh and filter buttons
        /// are disabled if no handler is attached at this point; attaching one later does not
        /// re-enable them.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            BrowseHelper.LoadedBrowse(frmBrw.oBrowse);

            frmBrw.Unloaded += new RoutedEventHandler(frmBrw_Unloaded);
            if (BrowseHelper.CanDrillDown(((frmBrw.GrdBrowse.DataSource) as DataView).Table) && AllowModifyVoucher)
            {
                this.F3 += new GridKeyUp_F3((s, a) => BrowseHelper.DrillDownVoucher(frmBrw.oBrowse));
            }
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
            if (F7 == null) (frmBrw.ToolBar.FindName("btnPrint") as Button).IsEnabled = false;
            if (F11 == null) (frmBrw.ToolBar.FindName("btnOption") as Button).IsEnabled = false;
            if (CTRL_R == null) (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;
            if (CTRL_L == null) (frmBrw.ToolBar.FindName("btnFilter") as Button).IsEnabled = false;

            // Selecting the first record and focusing the grid is queued at Background priority,
            // so it runs after pending layout and rendering work has been processed.
            if (frmBrw.GrdBrowse.Records.Count > 0)
            {
                frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        this.frmBrw.GrdBrowse.ActiveRecord = this.frmBrw.GrdBrowse.Records[0] as DataRecord;
                        this.frmBrw.GrdBrowse.Focus();
                    }));
            }

            frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            frmBrw.GrdBrowse.MouseDoubleClick += new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            frmBrw.GrdBrowse.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonUp);

            // The layout is forced before FormBrowse_Loaded and getdata run. FormBrowse_Loaded
            // receives the window as sender rather than this wrapper.
            frmBrw.UpdateLayout();
            if (FormBrowse_Loaded != null)
            {
                RoutedEventArgs ec = new RoutedEventArgs();
                FormBrowse_Loaded(sender, ec);
            }
            if (getdata != null)
            {
                getdata();
            }
            // Columns can be moved only within their logical row. Fixing stays off unless some
            // field in the first layout shows its fixed button; for example, if the third field's
            // FixedButtonVisibility is Visible, AllowFixing becomes Near and the loop stops there.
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
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    frmBrw.ChangeLanguage();
                }));
        }

        /// <summary>
        /// New delegate instances compare equal to the ones subscribed earlier, because delegate
        /// equality uses the target and method, so these removals detach the original handlers.
        /// Clearing frmBrw is queued at Background priority, so the wrapper cannot be used again
        /// after its window unloads.
        /// </summary>
        void frmBrw_Unloaded(object sender, RoutedEventArgs e)
        {
            frmBrw.Loaded -= new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.PreviewKeyDown -= new KeyEventHandler(frmBrw_PreviewKeyDown);
            frmBrw.GrdBrowse.MouseDoubleClick -= new MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
            frmBrw.GrdBrowse.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonUp);

            frmBrw.Loaded -= new RoutedEventHandler(frmBrw_Loaded);
            frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    frmBrw = null;
                }));
        }

        /// <summary>
        /// The single-click path ignores the second click of a double click. It acts only when
        /// AllowModifyVoucher is true, DrillDownType is "1" and the clicked element's type counts
        /// as a drill-down control.
        /// </summary>
        void GrdBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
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
        /// This handles every DrillDownType other than "1", so for any given setting only one of
        /// the single-click and double-click handlers performs drill-down.
        /// </summary>
        void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (BrowseHelper.DrillDownType == "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;

                BrowseHelper.DrillDown(frmBrw.oBrowse);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Uses a green foreground of RGB 0, 128, 64 without bold.
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue)
        {
            SetRowColorByTag(ColumnTag, ArrValue, Color.FromRgb(0, 128, 64));
        }

        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color)
        {
            SetRowColorByTag(ColumnTag, ArrValue, color, false);
        }

        /// <summary>
        /// Each ';'-separated value becomes a DataTrigger that compares
        /// Record.DataItem.&lt;ColumnTag&gt; with that text and sets the foreground, plus bold when
        /// requested. For example, ColumnTag "status" with ArrValue "1;2" yields two triggers, and
        /// a row whose status is 2 is coloured.
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color, bool IsBold)
        {
            // The current style is saved before being replaced, and the new style is based on it.
            // A second call therefore keeps the first call's triggers too, while RemoveSetRowColor
            // restores only the style in effect before the latest call.
            defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;

            Style newCellAreaStyle = new Style(typeof(DataRecordCellArea));
            if (defaultDataRecordCellAreaStyle == null)
            {
                newCellAreaStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                newCellAreaStyle.BasedOn = defaultDataRecordCellAreaStyle;
            }

            // A single Binding is shared by all triggers. RelativeSource Self resolves to the
            // DataRecordCellArea itself, whose Record property leads to the row's data item.
            Binding b = new Binding("Record.DataItem." + ColumnTag);
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            
            Setter setterColor = new Setter(Control.ForegroundProperty, new SolidColorBrush(color));
            Setter setterFontWeight = new Setter(Control.FontWeightProperty, FontWeights.Bold);

            string[] ArrValueArr = ArrValue.Split(';');
            DataTrigger[] Triggers = new DataTrigger[ArrValueArr.Length];
            for (int i = 0; i < ArrValueArr.Length; i++)
            {
                Triggers[i] = new DataTrigger();
                Triggers[i].Binding = b;
                Triggers[i].Value = ArrValueArr[i];
                Triggers[i].Setters.Add(setterColor);
                if (IsBold) Triggers[i].Setters.Add(setterFontWeight);

                newCellAreaStyle.Triggers.Add(Triggers[i]);
            }
            // A failure when applying the style is logged and not rethrown, and the previous style
            // stays in place.
            try
            {
                frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = newCellAreaStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public void SetRowColorByTag2(string ColumnTag, string ArrValue)
        {
            // Uses a light green background of RGB 224, 242, 224.
            SetRowColorByTag2(ColumnTag, ArrValue, Color.FromRgb(224, 242, 224));
        }

        /// <summary>
        /// Builds a single MultiDataTrigger, so the background is set only where every condition
        /// holds. Columns and values are split on ';' and paired by index, and the loop counts
        /// values, so ColumnTag needs at least as many entries. For example, "colA;colB" with "X;1"
        /// colours only rows where colA is X and colB is 1. Saving and basing the style works as in
        /// SetRowColorByTag.
        /// </summary>
        public void SetRowColorByTag2(string ColumnTag, string ArrValue, Color color)
        {
            defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;

            Style newCellAreaStyle = new Style(typeof(DataRecordCellArea));
            if (defaultDataRecordCellAreaStyle == null)
            {
                newCellAreaStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                newCellAreaStyle.BasedOn = defaultDataRecordCellAreaStyle;
            }

            string[] ColumnTagArr = ColumnTag.Split(';');
            string[] ArrValueArr = ArrValue.Split(';');

            MultiDataTrigger rowTriggers = new MultiDataTrigger();
            for (int i = 0; i < ArrValueArr.Length; i++)
            {
                Binding b = new Binding("Record.DataItem." + ColumnTagArr[i]);
                b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

                Condition c = new Condition(b, ArrValueArr[i]);
                rowTriggers.Conditions.Add(c);
            }

            Setter setterColor = new Setter(Control.BackgroundProperty, new SolidColorBrush(color));

            rowTriggers.Setters.Add(setterColor);
            newCellAreaStyle.Triggers.Add(rowTriggers);

            try
            {
                frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = newCellAreaStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The field stays null until one of the SetRowColor methods runs. Calling
        /// RemoveSetRowColor before that assigns null, which removes any custom cell-area style.
        /// </summary>
        public Style defaultDataRecordCellAreaStyle;
        public void RemoveSetRowColor()
        {
            frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = defaultDataRecordCellAreaStyle;
        }

        /// <summary>
        /// PreviewKeyDown tunnels from the window before the grid receives the key. KeyDownMe is
        /// set on every key press here, so the KeyUp handler can tell that F3 was pressed inside
        /// this window. IsCtrlKey is set whenever Ctrl is held with P, F5, F6, F10, F12, L or R,
        /// whether or not a handler exists, and this suppresses the plain F5, F6, F10 and F12
        /// events on the following key up.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyDownMe = true;
            // Ctrl+P raises the same F7 event that plain F7 raises on key up.
            if ((e.Key == Key.P))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (F7 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F7(this, ec);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            }

            // Ctrl+F5 raises only CTRL_F5; the IsCtrlKey flag prevents F5 itself from also firing
            // when the key is released.
            if (e.Key == Key.F5)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (CTRL_F5 != null)
                    {
                        EventArgs ec = new EventArgs();
                        CTRL_F5(this, ec);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            }

            if (e.Key == Key.F6)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (CTRL_F6 != null)
                    {
                        EventArgs ec = new EventArgs();
                        CTRL_F6(this, ec);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            }

            if (e.Key == Key.F10)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (CTRL_F10 != null)
                    {
                        EventArgs ec = new EventArgs();
                        CTRL_F10(this, ec);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            }

            if (e.Key == Key.F12)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (CTRL_F12 != null)
                    {
                        EventArgs ec = new EventArgs();
                        CTRL_F12(this, ec);
                        e.Handled = true;
                    }
                    IsCtrlKey = true;
                }
            }

            // Only the left Ctrl key is checked here. This path exports without the show-all
            // option.
            if (e.Key == Key.S)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    ExportToExcel();
                }
            }

            // If no CTRL_L handler exists, the return skips the rest of this method, including the
            // Ctrl+Shift+C check below. After the filter handler runs, the first record is made
            // active again once the grid has refreshed.
            if (e.Key == Key.L)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs ec = new EventArgs();
                    if (CTRL_L == null) return;
                    CTRL_L(this, ec);
                    IsCtrlKey = true;
                    if (frmBrw.oBrowse.Records.Count > 0)
                        this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            this.frmBrw.oBrowse.ActiveRecord = this.frmBrw.oBrowse.Records[0];
                        }));
                }
            }

            // Ctrl+R raises the refresh event, clears sorting on the first layout, and reactivates
            // the first record. It then queues Report.Properties.Update on the current thread's
            // dispatcher at Background priority.
            if (e.Key == Key.R)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    EventArgs ec = new EventArgs();
                    if (CTRL_R == null) return;
                    CTRL_R(this, ec);
                    this.DataGrid.FieldLayouts[0].SortedFields.Clear();
                    if (frmBrw.oBrowse.Records.Count > 0)
                    {
                        frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {                                               
                            this.frmBrw.oBrowse.ActiveRecord = this.frmBrw.oBrowse.Records[0];
                        }));
                    }
                    IsCtrlKey = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        Report.Properties.Update();
                    }), DispatcherPriority.Background);
                }
            }

            if (e.Key == Key.E)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+E exports with isShowAll set to true.
                    ExportToExcel(true);
                }
            }

            // This test reads the keyboard state instead of e.Key, so it fires on any key press
            // while C is held together with Ctrl and Shift. It copies the text that
            // SysFunc.GenerateStringBrowse builds from the grid and BrowseFields.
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

        #region Events

        /// <summary>
        /// All these delegates share the same (sender, EventArgs) signature. The Ctrl events all
        /// reuse the GridKeyUp_CTRL_R type.
        /// </summary>
        public delegate void Form_Loaded(object sender, EventArgs e);
        public event Form_Loaded FormBrowse_Loaded;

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

        public event GridKeyUp_CTRL_R CTRL_F5;

        public event GridKeyUp_CTRL_R CTRL_F6;

        public event GridKeyUp_CTRL_R CTRL_F10;

        public event GridKeyUp_CTRL_R CTRL_F12;

        public event GridKeyUp_CTRL_R CTRL_L;

        public delegate void GridKeyUp_All(object sender, EventArgs e);
        /// <summary>
        /// While any handler is attached, KeyUp_All replaces the per-key dispatch in
        /// GrdBrowse_KeyUp.
        /// </summary>
        public event GridKeyUp_All KeyUp_All;

        public delegate void GridLoadTemplate(string vbrowse, string select, string join);
        /// <summary>
        /// Raised by ReLoadTemplate after the layout is rebuilt, carrying the browse, select and
        /// join strings so the handler can reload data for them.
        /// </summary>
        public event GridLoadTemplate LoadTemplate;

        public delegate void GetData();
        /// <summary>
        /// Invoked at the end of Loaded, after FormBrowse_Loaded.
        /// </summary>
        public event GetData getdata;

        #endregion

        /// <summary>
        /// KeyDownMe is public, so callers can also set or clear it.
        /// </summary>
        public bool KeyDownMe;
        private bool IsCtrlKey;

        /// <summary>
        /// The layout is built before showing the window. InitFormBrowse does nothing unless
        /// DataSource is already a DataView, so data must be assigned before calling this. The
        /// window is then shown modally.
        /// </summary>
        public void ShowDialog()
        {
            InitFormBrowse();
            BrowseHelper.ShowBrowse(frmBrw);
            frmBrw.ShowDialog();
        }

        public int M_LOAD_FRAME_TYPE = 0;

        /// <summary>
        /// Rewrites BrowseFields from the grid's current state before opening the template dialog.
        /// In each entry, numeric parts become the field's current rounded width; summary and order
        /// markers are blanked and then stripped by the ": " replace. Summary markers from
        /// SummaryDefinitions and sort or group markers from SortedFields are then appended.
        /// Example: "col1:120:S", width 150.4, a Sum summary and group-by as the second sort gives
        /// "col1:150" and then "col1:150:S:ORDER:GROUP=1".
        /// </summary>
        void btnTemplate_Click(object sender, RoutedEventArgs e)
        {
            string[] lstColumn = this.BrowseFields.Split(new char[] { ';' });
            for (int i = 0; i < lstColumn.Length; i++)
            {
                string strBrowseInfo = lstColumn[i];
                string[] strInfoArr = strBrowseInfo.Split(new char[] { ':' });
                for (int j = 0; j < strInfoArr.Length; j++)
                {
                    string strInfo = strInfoArr[j];
                    decimal temp = -1;
                    // The field name in strInfoArr[0] must exist in the first field layout,
                    // because the indexer is used to read its resolved width.
                    if (decimal.TryParse(strInfo, out temp))
                    {
                        strInfoArr[j] = SysFunc.Round(this.frmBrw.oBrowse.FieldLayouts[0].Fields[strInfoArr[0]].CellWidthResolved, 0).ToString();
                    }
                    else if (strInfoArr[j].Equals("S") || strInfoArr[j].Equals("AVERAGE") || strInfoArr[j].Equals("MAX") || strInfoArr[j].Equals("MIN") || strInfoArr[j].Equals("COUNT")
                    || strInfoArr[j].Contains(":ORDER") || strInfoArr[j].Contains("GROUP="))
                    {
                        strInfoArr[j] = " ";
                    }
                }
                strBrowseInfo = string.Join(":", strInfoArr, 0, strInfoArr.Length);
                strBrowseInfo = strBrowseInfo.Replace(": ", "");
                string sumstr = "";
                foreach (SummaryDefinition s in frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions)
                {
                    if (s.SourceFieldName == strInfoArr[0])
                    {
                        // A summary marker is appended only when the entry has no explicit ":S="
                        // part. If a field has several summary definitions, one marker is appended
                        // for each.
                        if (!strBrowseInfo.Contains(":S="))
                        {
                            if (s.Calculator == SummaryCalculator.Sum)
                                sumstr += ":S";
                            else if (s.Calculator == SummaryCalculator.Average)
                                sumstr += ":AVERAGE";
                            else if (s.Calculator == SummaryCalculator.Maximum)
                                sumstr += ":MAX";
                            else if (s.Calculator == SummaryCalculator.Minimum)
                                sumstr += ":MIN";
                            else if (s.Calculator == SummaryCalculator.Count)
                                sumstr += ":COUNT";

                        }
                    }
                }
                strBrowseInfo += sumstr;
                string sortstr = "";
                for (int j = 0; j < frmBrw.oBrowse.FieldLayouts[0].SortedFields.Count; j++)
                {
                    FieldSortDescription order = frmBrw.oBrowse.FieldLayouts[0].SortedFields[j];
                    if (order.FieldName == strInfoArr[0])
                    {
                        sortstr = ":ORDER";
                        if (order.IsGroupBy)
                        {
                            // The number after GROUP= is the position of this field in
                            // SortedFields, so group order is kept in the saved string.
                            sortstr += ":GROUP=" + j.ToString();
                        }
                        break;
                    }
                }
                strBrowseInfo += sortstr;
                lstColumn[i] = strBrowseInfo;
            }
            this.BrowseFields = string.Join(";", lstColumn, 0, lstColumn.Length);
            FormManageTemplateColumns frm = new FormManageTemplateColumns();
            frm._select = SelectedFields;
            frm._join = JoinClause;
            frm._vbrowse = BrowseFields;
            frm.ShowDialog();
            // The template id is stored even when the dialog makes no change.
            FormBrowseDynamic.idtemplate = frm._id;
            // The template is applied only when the dialog returns a non-empty browse string that
            // differs from the one just rebuilt from the grid.
            if (!string.IsNullOrEmpty(frm._vbrowse) && !BrowseFields.Equals(frm._vbrowse))
            {
                this.SelectedFields = frm._select;
                this.JoinClause = frm._join;
                ReLoadTemplate(frm._vbrowse, frm._select, frm._join);
            }
        }

        /// <summary>
        /// Opens the column selector with the current browse string. Only when the user confirms
        /// are the three strings stored and the layout rebuilt.
        /// </summary>
        void btnF11_Click(object sender, RoutedEventArgs e)
        {
            FrmSelectColumn frm = new FrmSelectColumn();
            frm.lstColumnUsed = this.BrowseFields;
            frm.ShowDialog();
            if (!frm.isOk) return;
            this.SelectedFields = frm._select;
            this.JoinClause = frm._join;
            this.BrowseFields = frm._vbrowse;
            ReLoadTemplate(frm._vbrowse, frm._select, frm._join);
        }

        /// <summary>
        /// BrowseFields is set first because InitFormBrowse reads it. The select and join strings
        /// are only passed on to the LoadTemplate handler.
        /// </summary>
        private void ReLoadTemplate(string _vbrowse, string _select, string _join)
        {
            this.BrowseFields = _vbrowse;
            InitFormBrowse();
            if (LoadTemplate != null)
                this.LoadTemplate(_vbrowse, _select, _join);
        }

        public void InitFormBrowse()
        {
            if (ObrowseView != null)
                InitFormBrowse(this.BrowseFields, ObrowseView.Table);
        }

        /// <summary>
        /// The window language is taken from the current thread culture, so grid formatting follows
        /// it. Existing layouts are cleared before the new one from CreateFieldLayout is added, and
        /// summaries are cleared so UpdateSumaryFields rebuilds them from BrowseFields instead of
        /// adding to old ones.
        /// </summary>
        private void InitFormBrowse(string strBrowse, DataTable dt)
        {
            frmBrw.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            frmBrw.GrdBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, strBrowse, dt);
            frmBrw.GrdBrowse.FieldLayouts.Add(fl);
            frmBrw.GrdBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            UpdateSumaryFields();
        }

        /// <summary>
        /// Cập nhật summary cho browse (from key browse)
        /// </summary>
        public void UpdateSumaryFields()
        {
            // Summary rows are built from BrowseFields, and the edit and detail buttons are then
            // refreshed.
            SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse, this.BrowseFields);
            btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
            btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// This handler is attached to the window's KeyUp, not the grid's. F3 fires only when the
        /// key was pressed inside this window (KeyDownMe). F5, F6, F10 and F12 are skipped after a
        /// Ctrl combination. Only F3 and F7 mark the event as handled. Both flags are cleared at
        /// the end, so each key press is considered once.
        /// </summary>
        private void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
        {
            // While a KeyUp_All handler is attached, only it is raised here, and IsCtrlKey is not
            // reset.
            if (KeyUp_All != null)
            {
                KeyUp_All(this, e);
                this.KeyDownMe = false;
                return;
            }

            switch (e.Key)
            {
                case Key.Escape:
                    if (Esc != null)
                    {
                        EventArgs ec = new EventArgs();
                        Esc(this, ec);
                    }
                    break;
                case Key.F1:
                    if (F1 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F1(this, ec);
                    }
                    break;
                case Key.F2:
                    if (F2 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F2(this, ec);
                    }
                    break;
                case Key.F3:
                    if (F3 != null && KeyDownMe)
                    {
                        e.Handled = true;
                        EventArgs ec = new EventArgs();
                        F3(this, ec);
                    }
                    break;
                case Key.F4:
                    if (F4 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F4(this, ec);
                    }
                    break;
                case Key.F5:
                    if (F5 != null && !IsCtrlKey)
                    {
                        EventArgs ec = new EventArgs();
                        F5(this, ec);
                    }
                    break;
                case Key.F6:
                    if (F6 != null && !IsCtrlKey)
                    {
                        EventArgs ec = new EventArgs();
                        F6(this, ec);
                    }
                    break;
                case Key.F7:
                    if (F7 != null)
                    {
                        e.Handled = true;
                        EventArgs ec = new EventArgs();
                        F7(this, ec);
                    }
                    break;
                case Key.F8:
                    if (F8 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F8(this, ec);
                    }
                    break;
                case Key.F9:
                    if (F9 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F9(this, ec);
                    }
                    break;
                case Key.F10:
                    if (F10 != null && !IsCtrlKey)
                    {
                        EventArgs ec = new EventArgs();
                        F10(this, ec);
                    }
                    break;
                case Key.F11:
                    if (F11 != null)
                    {
                        EventArgs ec = new EventArgs();
                        F11(this, ec);
                    }
                    break;
                case Key.F12:
                    if (F12 != null && !IsCtrlKey)
                    {
                        EventArgs ec = new EventArgs();
                        F12(this, ec);
                    }
                    break;
            }
            IsCtrlKey = false;
            KeyDownMe = false;
        }

        #region Custom field
        /// <summary>
        /// These hold the select-column and join text of the current template. They are passed to
        /// the template dialog and LoadTemplate but are not used to build the layout here.
        /// </summary>
        public string SelectedFields = "";
        public string JoinClause = "";
        #endregion
        #region ExportExcel
        private void ExportToExcel()
        {
            ExportToExcel(false);
        }
        /// <summary>
        /// The default file name is the window title with ':', '/', '&lt;', '=', '"' and '.'
        /// replaced by '_', passed through SysFunc.Cat_Dau, followed by today's date in the
        /// culture's short date pattern with '/' changed to '-'.
        /// </summary>
        private void ExportToExcel(Boolean isShowAll)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            string tenkhoachinh = SysFunc.Cat_Dau(frmBrw.Title.Trim().Replace(':', '_').Replace('/', '_').Replace('<', '_').Replace("=", "_").Replace("\"", "_"));
            tenkhoachinh = tenkhoachinh.Replace('"', '_').Replace(".", "_");
            dlg.FileName = tenkhoachinh + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";

            // Only .xlsx is offered when the view has more than 65536 rows or the table has more
            // than 256 columns, which are the limits of the older .xls format.
            if (frmBrw.oBrowse.DataSource is DataView && ((frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256))
                dlg.Filter = "Excel 2007|*.xlsx";
            else
                dlg.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";

            dlg.Title = "Save a file";

            if (!dlg.ValidateNames)
                dlg.FileName = "";
            // Nothing is exported when the dialog is cancelled or returns an empty name.
            bool? Openit = dlg.ShowDialog();
            if (Openit == true && !String.IsNullOrEmpty(dlg.FileName))
            {
                GridViewExporter grd = new GridViewExporter();
                grd.Export(this.frmBrw.oBrowse, dlg.FileName, isShowAll, JalroTra.StartupBase.SysObj);
            }
            // The process working directory is reset to SysFunc.AppPath whether or not a file was
            // saved, since the file dialog can change it.
            System.IO.Directory.SetCurrentDirectory(SysFunc.AppPath);
        }
        #endregion

       

        #region Tinh tong
        /// <summary>
        /// Adds one summary definition per field, using the given calculator and format, after any
        /// definitions already present.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition()
                {
                    SourceFieldName = fieldNames[i],
                    StringFormat = stringFormat,
                    Calculator = kindSum
                });
            }
        }

        /// <summary>
        /// Instead of letting the grid calculate, each value is computed once with
        /// DataTable.Compute over a copy of the view's rows (ToTable) and the field's filter, then
        /// shown as fixed text through ValueSummaryCalculator. Either one filter serves every field
        /// or there is one filter per field; any other count adds nothing. For example, fields
        /// {"a","b"} with filter {"x &gt; 0"} and Sum compute Sum(a) and Sum(b), both over rows
        /// where x &gt; 0.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
        {
            if (DataGrid.DataSource != null || ObrowseView != null)
                if (fieldNames.Length == filter.Length || filter.Length == 1)
                {
                    DataView obrowseview = DataGrid.DataSource as DataView;

                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        string fi = string.Empty;

                        if (filter.Length == 1)
                        {
                            fi = filter[0];
                        }
                        else
                        {
                            fi = filter[i];
                        }

                        string value = string.Empty;

                        // When Compute returns DBNull because no rows match, the value becomes 0.
                        // Any calculator name other than the five listed leaves the text empty,
                        // but a definition is still added.
                        switch (kindSum.Name)
                        {
                            case "Sum": value = Convert.ToDouble(obrowseview.ToTable().Compute("Sum(" + fieldNames[i] + ")", fi) != DBNull.Value ? obrowseview.ToTable().Compute("Sum(" + fieldNames[i] + ")", fi) : 0).ToString(stringFormat);
                                break;

                            case "Average": value = Convert.ToDouble(obrowseview.ToTable().Compute("Avg(" + fieldNames[i] + ")", fi) != DBNull.Value ? obrowseview.ToTable().Compute("Avg(" + fieldNames[i] + ")", fi) : 0).ToString(stringFormat);
                                break;

                            case "Count": value = Convert.ToDouble(obrowseview.ToTable().Compute("Count(" + fieldNames[i] + ")", fi) != DBNull.Value ? obrowseview.ToTable().Compute("Count(" + fieldNames[i] + ")", fi) : 0).ToString(stringFormat);
                                break;

                            case "Maximum": value = Convert.ToDouble(obrowseview.ToTable().Compute("Max(" + fieldNames[i] + ")", fi) != DBNull.Value ? obrowseview.ToTable().Compute("Max(" + fieldNames[i] + ")", fi) : 0).ToString(stringFormat);
                                break;

                            case "Minimum": value = Convert.ToDouble(obrowseview.ToTable().Compute("Min(" + fieldNames[i] + ")", fi) != DBNull.Value ? obrowseview.ToTable().Compute("Min(" + fieldNames[i] + ")", fi) : 0).ToString(stringFormat);
                                break;
                        }

                        this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = value, Calculator = new JalroTra.ValueSummaryCalculator() });
                    }
                }
        }

        /// <summary>
        /// Shows caller-supplied text as summaries: either one value for every field or one value
        /// per field; any other count adds nothing. When the field's Tag is non-null and the value
        /// parses as a decimal, the Tag is used as a composite format; for example, Tag "{0:N2}"
        /// with "1234.5" gives "1,234.50" under an English culture. Otherwise the raw text is
        /// shown.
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

                    List<object> lst = this.frmBrw.oBrowse.FieldLayouts[0].Fields.Where(p => p.Name == fieldNames[i]).Select(p => p.Tag).ToList();
                    decimal d = 0;
                    this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new JalroTra.ExSummaryDefinition() { SourceFieldName = fieldNames[i], StringFormat = lst.Count == 0 ? val : lst[0] == null ? val : decimal.TryParse(val, out d) ? string.Format(lst[0].ToString(), d) : val, Calculator = new JalroTra.ValueSummaryCalculator() });
                }
            }
        }
        #endregion


        /// <summary>
        /// Set dong duoc active
        /// </summary>
        public void SetActiveRecord()
        {
            // Refreshes the edit and detail buttons and, when records exist, focuses the grid and
            // makes the first record active if none is. It then places the active cell on that
            // record's first cell. Any exception, including a non-data first record that leaves
            // drActivedRecord null, is logged and not rethrown.
            try
            {
                btnEdit.IsEnabled = F3 != null && frmBrw.GrdBrowse.Records.Count > 0;
                btnDetail.IsEnabled = F5 != null && frmBrw.GrdBrowse.Records.Count > 0;

                if (frmBrw.GrdBrowse.Records.Count > 0)
                {
                    frmBrw.GrdBrowse.Focus();
                    if (frmBrw.GrdBrowse.ActiveRecord == null) this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
                    DataRecord drActivedRecord = this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord;
                    if (drActivedRecord.Cells.Count > 0) this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = drActivedRecord.Cells[0];
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
