/*
 * Shows a data set as a tabbed form, one tab per table named P01 to P17, each with an Infragistics
 * grid and, on some tabs, a detail panel bound to a single row. When the window loads it resolves
 * language and currency binding objects, then queues one Background dispatcher item per tab to
 * bind that tab's table. After those it creates the template viewer and registers the grids in
 * StartUp.dgw, then starts a worker thread that runs StartUp.AddHtmlField and sets loadCompeleted.
 * Printing reads that flag, writes each page's text row into StartUp.dtInfo and hands a filtered
 * copy of the data to the print form. Closing the window always offers to save.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Data;
using System.Threading;

using Gltctm200;
namespace Gltctm15
{
	public partial class Gltctm15X : Form
    {
        /// <summary>
        /// Binding objects held as window resources; they stay null until the Loaded handler looks
        /// them up.
        /// </summary>
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Lan0;
     
        /// <summary>
        /// Backing field of DataSource; Load and LoadPage11 do nothing unless it holds tables by
        /// the time the queued loads run.
        /// </summary>
        private DataSet _dataSource;
        /// <summary>
        /// Created by a queued Background action in the Loaded handler; ViewTamplate returns early
        /// while it is still null.
        /// </summary>
        Gltctm15Mau mau = null;
        /// <summary>
        /// Set to true by the worker thread once StartUp.AddHtmlField returns; OnPrint does nothing
        /// until then.
        /// </summary>
        bool loadCompeleted = false;
        #region Class functions

        public Gltctm15X()
        {
            InitializeComponent();        

        }

        #endregion

        #region Tab control

        /// <summary>
        /// Also called from Load with null arguments. On P02 and P06 it hides one pair of money
        /// columns: when StartUp.mau_bc is 0 the nt pair is hidden, for any other value the other
        /// pair is hidden. Width is set to 0 as well, so the hidden columns leave no gap.
        /// </summary>
        private void TabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabCtrl.SelectedItem == null) return;
            System.Windows.Controls.TabItem tab = TabCtrl.SelectedItem as System.Windows.Controls.TabItem;
            BasicGridView view = GetView(tab);
            // An active record means this tab was already set up, so the column hiding and
            // first-record activation are skipped and the user's current row is kept.
            if (view.ActiveRecord != null) return;
            if (tab.Name == "P02")
            {
                if (StartUp.mau_bc == 0)
                {
                    view.FieldLayouts[0].Fields["tien_nt"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["tien_nt0"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["tien_nt"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["tien_nt0"].Width = new FieldLength(0);
                }
                else
                {
                    view.FieldLayouts[0].Fields["tien"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["tien0"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["tien"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["tien0"].Width = new FieldLength(0);
                }
            }
            if (tab.Name == "P06")
            {
                if (StartUp.mau_bc == 0)
                {
                    view.FieldLayouts[0].Fields["ck_nt1"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["ck_nt0"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["ck_nt1"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["ck_nt0"].Width = new FieldLength(0);
                }
                else
                {
                    view.FieldLayouts[0].Fields["ck1"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["ck0"].Visibility = Visibility.Hidden;
                    view.FieldLayouts[0].Fields["ck1"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["ck0"].Width = new FieldLength(0);
                }
            }
            if (view.Records.Count == 0) return;
            // Deferred at Background priority so it runs after the higher-priority dispatcher work
            // of the tab change; activating the record raises RecordActivated, which binds the
            // tab's detail panel.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                view.ActiveRecord = view.Records[0];
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        #endregion

        #region Top toolbar

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }

        
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Gltctm15In.Export(null, 1, 17);
        }
        #endregion

        #region Windows events
        private void frmGltctm15X_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)frmGltctm15X.FindResource("Voucher_Ma_nt0");
            Voucher_Lan0 = (CodeValueBindingObject)frmGltctm15X.FindResource("Voucher_Lan0");
            
            // Value is true only when the language code is "V"; any other code gives false.
            Voucher_Lan0.Text = StartupBase.M_LAN;
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            Voucher_Ma_nt0.Text = StartUp.M_ma_nt0;
            Voucher_Ma_nt0.Value = true;
            LanguageProvider.Language = StartupBase.M_LAN;

            // Every tab is bound in its own Background item, so the window appears before the
            // tables are bound. Items of equal priority run in queue order, so all these loads
            // finish before mau is created below.
            foreach (TabItem tab in TabCtrl.Items)
                Dispatcher.BeginInvoke(new Action<TabItem>(Load), System.Windows.Threading.DispatcherPriority.Background, new object[] { tab });

           Dispatcher.BeginInvoke(new Action(() =>
           {
                mau = new Gltctm15Mau();
                StartUp.dgw = new XamDataGrid[] { dgvP01, dgvP02, dgvP03, dgvP04, dgvP05, dgvP06, dgvP07, dgvP08, dgvP09, dgvP10,
                                                      dgvP11, dgvP12, dgvP13, dgvP14, dgvP15, dgvP16, dgvP17};
            }), System.Windows.Threading.DispatcherPriority.Background);

            // The worker thread keeps StartUp.AddHtmlField off the UI thread; OnPrint checks
            // loadCompeleted before relying on its result.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Thread t = new Thread(new ParameterizedThreadStart(x =>
                {
                    StartUp.AddHtmlField(DataSource);
                    loadCompeleted = true; 
                }));
                t.Start();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        private void Gltctm15X_Closing(object sender, CancelEventArgs e)
        {
            // A null sender makes OnSave ask the user before it opens the save dialog.
            OnSave(null, null);
        }

        #endregion

        #region Events
        
        #region Page 1 events

        private void dgvP01_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            // Points the page's detail panel at the row behind the newly active grid record, so
            // the panel follows the selection.
            txtP01.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 2 events
        private void dgvP02_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP02.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 3 events
        /// <summary>
        /// Left empty: the P03 panel is bound once in LoadNoi_dung to the page's kind 3 row and
        /// does not follow the selection.
        /// </summary>
        private void dgvP03_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 4 events
        private void dgvP04_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 5 events
        private void dgvP05_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 6 events
        private void dgvP06_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP06.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 7 events
        private void dgvP07_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 8 events
        private void dgvP08_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 9 events
        private void dgvP09_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 10 events
        private void dgvP10_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP10.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 11 events

        private void dgvP11_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 12 events

        private void dgvP12_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Page 13 events
        private void dgvP13_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP13.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 14 events
        private void dgvP14_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP14.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 15 events
        private void dgvP15_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP15.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 16 events
        private void dgvP16_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            BasicGridView view = sender as BasicGridView;
            if (view.ActiveRecord == null) return;
            txtP16.DataContext = (view.ActiveRecord as DataRecord).DataItem;
        }
        #endregion

        #region Page 17 events
        private void dgvP17_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        #endregion

        #region Danh sách mẫu
        private void Gltctm15X_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F2 and F7 act only with no modifier held, so Ctrl+F2 or Shift+F7 do nothing here.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F2: ViewTamplate();
                        break;
                    case Key.F7: OnPrint(null, null);
                        break;
                }
            }
        }
        private void ViewTamplate()
        {
            // Needs the viewer, a selected tab, a grid in that tab and an active record backed by
            // a data row; it then passes that row with the tab name, such as "P02", to mau.View.
            if (mau == null || TabCtrl.SelectedItem == null) return;
            string page = (TabCtrl.SelectedItem as System.Windows.Controls.TabItem).Name;
            BasicGridView view = GetView(TabCtrl.SelectedItem as System.Windows.Controls.TabItem);
            if (view == null) return;
            Record active = view.ActiveRecord as Record;
            if (active == null || (active as DataRecord).DataItem == null) return;
            mau.View((active as DataRecord).DataItem as System.Data.DataRowView, page);

        }
        /// <summary>
        /// Depth-first search that returns the first BasicGridView it reaches. It descends through
        /// Panel children in order and through a ContentControl's Content, so a TabItem containing
        /// a Grid panel that holds the grid is found. Any other element type ends that branch with
        /// null.
        /// </summary>
        private BasicGridView GetView(UIElement item)
        {
            if (item is BasicGridView) return item as BasicGridView;
            else if (item is Panel)
            {
                foreach (UIElement view in (item as Panel).Children)
                {
                    BasicGridView v = GetView(view);
                    if (v != null) return v;
                }
            }
            else if (item is ContentControl)
            {
                return GetView((item as ContentControl).Content as UIElement);
            }
            return null;
        }
        #endregion

        public DataSet DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        private void Load(TabItem item)
        {
            // With no data set or no tables yet, the tab stays unbound.
            if (DataSource == null || DataSource.Tables.Count == 0) return;
            try
            {
                // P11 takes its own path because its columns are built at run time from the
                // account table.
                if (item.Name == "P11") { LoadPage11(item); return; }
                // If the data set has no table named after the tab, table is null, the next line
                // throws, and the catch only writes the message to debug output.
                DataTable table = DataSource.Tables[item.Name];
                item.DataContext = table.DefaultView;
                LoadNoi_dung(item.Name, table);
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.Message); }
            // Rerun after each tab is bound so the selected tab gets its column setup and
            // first-record activation once its data exists; tabs that already have an active
            // record return early.
            TabCtrl_SelectionChanged(TabCtrl, null);
        }

        /// <summary>
        /// Rows of kind 3 hold a page's text content rather than grid data. The filter hides them
        /// from the grid, so a separate view sorted on kind is needed for FindRows. For example,
        /// rows of kinds 1, 2 and 3 show 1 and 2 in the grid and bind the panel to the kind 3 row.
        /// </summary>
        private void LoadNoi_dung(string page, DataTable table)
        {
            table.DefaultView.RowFilter = "kind <> 3";
            DataView view = new DataView(table) { Sort = "kind" };
            DataRowView[] rows = view.FindRows(3);
            // Without a kind 3 row the page's text panel keeps its current DataContext.
            if (rows == null || !rows.Any()) return;
            // Only these seven pages have a text panel fed this way; any other page name does
            // nothing.
            switch (page)
            {
                case "P03": txtP03.DataContext = rows[0]; break;
                case "P04": txtP04.DataContext = rows[0]; break;
                case "P05": txtP05.DataContext = rows[0]; break;
                case "P07": txtP07.DataContext = rows[0]; break;
                case "P08": txtP08.DataContext = rows[0]; break;
                case "P12": txtP12.DataContext = rows[0]; break;
                case "P17": txtP17.DataContext = rows[0]; break;
            }
        }

        /// <summary>
        /// Builds P11's grid columns from the data set's last table, one column per account row.
        /// That table is renamed "Dmtk", the name OnPrint reads it by.
        /// </summary>
        private void LoadPage11(TabItem item)
        {
            System.Diagnostics.Debug.WriteLine("LoadPage11");
            // Fewer than two tables means there is no account table apart from the pages, so
            // nothing is built.
            if (DataSource == null || DataSource.Tables.Count < 2) return;
            DataTable table = DataSource.Tables[item.Name];
            BasicGridView view = GetView(item);
            FieldCollection fields = view.FieldLayouts[0].Fields;
            var s1 = DataSource.Tables[DataSource.Tables.Count - 1];
            s1.TableName = "Dmtk";

            // Style shared by all money columns: it applies StartUp.M_Ip_Tien as both mask and
            // display format, uses the current thread's culture, and shows a blank prompt
            // character.
            Style style = new Style(typeof(NumericTextBox));
            Setter mask = new Setter(XamMaskedEditor.MaskProperty, StartUp.M_Ip_Tien);
            Setter format = new Setter(ValueEditor.FormatProperty, StartUp.M_Ip_Tien);
            Setter fmtPrvd = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter prompt = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            style.Setters.Add(mask);
            style.Setters.Add(format);
            style.Setters.Add(fmtPrvd);
            style.Setters.Add(prompt);

            string name = "";
            // The loop stops one short of Count, so the last account row never becomes a column.
            for (int i = 0; i < s1.Rows.Count - 1; i++)
            {
                DataRow row = s1.Rows[i];
                // Column name is "A" plus the trimmed account code; for example tk " 111 " gives
                // "A111".
                name = "A" + row["tk"].ToString().Trim();
                // Fields that already exist are skipped, so loading the tab again adds no
                // duplicates.
                if (fields.Any(x => x.Name == name)) continue;

                if (!table.Columns.Contains(name))
                {
                    // Columns added by name alone are string columns, so the table can bind to the
                    // field even when the data has no such column.
                    table.Columns.Add(name);
                }
                Field field = new Field(name);
                // Label uses ten_tk when the language is "V" and ten_tk2 otherwise.
                field.Label = StartupBase.M_LAN == "V" ? row["ten_tk"].ToString().Trim() : row["ten_tk2"].ToString().Trim();
                field.Settings.LabelTextAlignment = TextAlignment.Center;
                field.Tag = "M_IP_TIEN";
                field.Settings.AllowEdit = false;
                field.Settings.EditorStyle = style;
                fields.Add(field);
            }
            // Total column, appended after all account columns.
            name = "T_A";
            if (!fields.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name))
                {
                    table.Columns.Add(name);
                }
                Field field = new Field(name);
                field.Label = StartupBase.M_LAN == "V" ? "Tổng cộng" : "Total";
                field.Settings.LabelTextAlignment = TextAlignment.Center;
                field.Tag = "M_IP_TIEN";
                field.Settings.AllowEdit = false;
                field.Settings.EditorStyle = style;
                fields.Add(field);
            }
            // The in_ck column must stay last. When it is new it is appended after the total; when
            // it already exists it is removed and re-added, moving it behind the account columns
            // added above.
            name = "in_ck";
            if (!fields.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name))
                {
                    table.Columns.Add(name);
                }
                Field field = new Field(name);
                field.Label = StartupBase.M_LAN == "V" ? "In/Không in" : "Print/Not print";
                field.Settings.LabelTextAlignment = TextAlignment.Left;
                field.Settings.AllowEdit = false;
                fields.Add(field);
            }
            else
            {
                Field temp = fields[name];

                fields.Remove(temp);
                fields.Add(temp);
            }

            // The grid shows P11 rows ordered by ma_so0.
            table.DefaultView.Sort = "ma_so0";
            item.DataContext = table.DefaultView;
        }
        #endregion



        #region Top toolbar

        /// <summary>
        /// Lưu dữ liệu
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            // A null sender means the call came from closing the window, so the user is asked
            // first. Only a No answer cancels; any other result opens the save dialog with the
            // whole data set.
            if (sender == null)
            {
                if (ExMessageBox.Show(1122, StartupBase.SysObj, "Có muốn lưu dữ liệu không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No) return;
            }
            Gltctm15Luu form = new Gltctm15Luu();
            if (StartupBase.M_LAN != "V") form.Title = "Saved list";
            form.DataSource = DataSource;
            form.ShowDialog();
        }

        /// <summary>
        /// Xem mẫu
        /// </summary>
        private void OnView(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }

        /// <summary>
        /// In mẫu
        /// </summary>
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            // Nothing is printed until the worker thread has finished and data exists.
            if (!loadCompeleted || DataSource == null) return;
            // For each of the seven text pages the kind 3 rows are copied into an empty clone. The
            // first one's noi_dung is stored in dtInfo's first row under noi_dungNN, or "" when
            // there is none. The overload with a target table accepts an empty selection without
            // throwing.
            DataTable dtTemp = DataSource.Tables["P03"].Clone();
            DataSource.Tables["P03"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung03"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            dtTemp = DataSource.Tables["P04"].Clone();
            DataSource.Tables["P04"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung04"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            dtTemp = DataSource.Tables["P05"].Clone();
            DataSource.Tables["P05"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung05"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            dtTemp = DataSource.Tables["P07"].Clone();
            DataSource.Tables["P07"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung07"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            dtTemp = DataSource.Tables["P08"].Clone();
            DataSource.Tables["P08"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung08"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            dtTemp = DataSource.Tables["P12"].Clone();
            DataSource.Tables["P12"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung12"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            dtTemp = DataSource.Tables["P17"].Clone();
            DataSource.Tables["P17"].Select("kind = 3").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung17"] = dtTemp.Rows.Count == 0 ? "" : dtTemp.Rows[0]["noi_dung"].ToString();
            // Runs again here on the UI thread so the HTML fields reflect the noi_dung values just
            // written.
            StartUp.AddHtmlField(DataSource);
            // A DataTable can belong to only one DataSet, so dtInfo is added on the first print
            // only and reused afterwards.
            if (!DataSource.Tables.Contains("tblInfo")) DataSource.Tables.Add(StartUp.dtInfo);
            Gltctm15In form = new Gltctm15In();
            if (StartupBase.M_LAN != "V") form.Title = "Report form list";

            // The print set holds copies, so the print form works apart from the tables shown on
            // screen.
            DataSet s = new DataSet();
            s.Tables.Add(DataSource.Tables["tblInfo"].Copy());
            s.Tables.Add(DataSource.Tables["Dmtk"].Copy());

            // Page names are built as "P" plus a two-digit number, so i = 1 gives "P01" and i = 17
            // gives "P17".
            for (int i = 1; i <= 17; i++)
            {
                string p = "P" + i.ToString("00");
                DataTable dt = DataSource.Tables[p].Clone();
                // Only rows with in_ck = 1 are printed. An empty selection keeps the schema-only
                // clone, because the no-argument CopyToDataTable throws on an empty source.
                DataRow[] rows = DataSource.Tables[p].Select("in_ck = 1");
                if (rows.Any()) dt = rows.CopyToDataTable();
                // CopyToDataTable produces a new table, so the page name is set again before the
                // table is added.
                dt.TableName = p;
                s.Tables.Add(dt);
            }

            form.DsPrint = s;
            form.ShowDialog();
        }

        /// <summary>
        /// Thoát
        /// </summary>
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Page table events
        /// <summary>
        /// Attaches bold styling to a grid once. Each time the records in view change, every
        /// visible data row is made bold when its "bold" column reads "1" and normal otherwise.
        /// Records with no presenter are skipped, so only rows that have a presenter are styled.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = (XamDataGrid)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; ++i)
                {
                    DataRecord r = grid.Records[i] as DataRecord;
                    if (r != null)
                    {
                        RecordPresenter presenter = RecordPresenter.FromRecord(r);
                        if (presenter != null)
                        {
                            // Setting Normal explicitly is needed because presenters are reused as
                            // rows scroll, so a recycled presenter could otherwise keep a previous
                            // row's bold weight.
                            if (r.RecordType == RecordType.DataRecord)
                                if ((r.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                {
                                    presenter.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    presenter.FontWeight = FontWeights.Normal;
                                }
                        }
                    }
                }
            };
            // Unsubscribing stops a later Loaded event, such as one raised on returning to the
            // tab, from attaching a second handler to the same grid.
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }
        #endregion
    }
}
