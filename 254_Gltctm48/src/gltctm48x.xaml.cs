/*
 * Shows a data set in eight tabbed grids, P01 to P08, and lets the user view, print, export and
 * save it. On Loaded the form sets its language and currency binding resources. It then queues
 * Background-priority dispatcher work in this order: binding each tab to the table with the same
 * name, creating the template object and registering the grids, and starting a thread that adds
 * HTML fields and sets loadCompeleted. Printing waits for that flag. Choosing a tab hides one pair
 * of amount columns, chosen by StartUp.mau_bc, and activates the first row. Activating a row in
 * P01, P02 or P06 binds that tab's detail box.
 */
#region NameSpaces
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Linq;

#endregion

namespace Gltctm48
{
    public partial class Gltctm48X : JalroTra.Form
    {
        /// <summary>
        /// Both objects are fetched from the window resources in frmGltctm48X_Loaded and stay null
        /// until then.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;

        public Gltctm48X()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on tab change, and is also called directly by Load with null event args, so it must
        /// not read e.
        /// </summary>
        private void TabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabCtrl.SelectedItem == null) return;

            var tabitem = TabCtrl.SelectedItem as TabItem;
            var view = GetView(tabitem);

            // Once a record is active the tab counts as set up, so the column hiding and first-row
            // activation below are skipped.
            if (view.ActiveRecord != null) return;
            if (tabitem.Name == "P05")
            {
                // A mau_bc of 0 hides the tien_nt and tien_nt0 columns, and any other value hides
                // tien and tien0. Width is zeroed as well as collapsing each column.
                if (StartUp.mau_bc == 0)
                {
                    view.FieldLayouts[0].Fields["tien_nt"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["tien_nt0"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["tien_nt"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["tien_nt0"].Width = new FieldLength(0);
                }
                else
                {
                    view.FieldLayouts[0].Fields["tien"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["tien0"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["tien"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["tien0"].Width = new FieldLength(0);
                }
            }

            if (tabitem.Name == "P08")
            {
                // Same rule as P05: mau_bc of 0 hides the ck_nt1 and ck_nt0 columns, and otherwise
                // ck1 and ck0 are hidden.
                if (StartUp.mau_bc == 0)
                {
                    view.FieldLayouts[0].Fields["ck_nt1"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["ck_nt0"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["ck_nt1"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["ck_nt0"].Width = new FieldLength(0);
                }
                else
                {
                    view.FieldLayouts[0].Fields["ck1"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["ck0"].Visibility = Visibility.Collapsed;
                    view.FieldLayouts[0].Fields["ck1"].Width = new FieldLength(0);
                    view.FieldLayouts[0].Fields["ck0"].Width = new FieldLength(0);
                }
            }

            if (view.Records.Count == 0) return;
            // Activation is queued at Background priority, so it runs after pending binding work.
            // Setting ActiveRecord raises RecordActivated, which fills the detail boxes.
            void action() => view.ActiveRecord = view.Records[0];

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(action));

        }
        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Gltctm48In.Export(null, 1, 8);
        }
        private void frmGltctm48X_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)frmGltctm48X.FindResource("Voucher_Ma_nt0");
            Voucher_Lan0 = (CodeValueBindingObject)frmGltctm48X.FindResource("Voucher_Lan0");

            // Value is true only when the language code is exactly "V".
            Voucher_Lan0.Text = StartupBase.M_LAN;
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Voucher_Ma_nt0.Text = StartUp.M_ma_nt0;
            Voucher_Ma_nt0.Value = true;

            LanguageProvider.Language = StartupBase.M_LAN;

            // Each tab is loaded in its own queued call, so the window can render first. These run
            // before InitTemplate, which is queued after them at the same priority.
            foreach (TabItem item in TabCtrl.Items)
                Dispatcher.BeginInvoke(new Action<TabItem>(Load), DispatcherPriority.Background, item);

            Dispatcher.BeginInvoke(new Action(InitTemplate), DispatcherPriority.Background);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // AddHtmlField runs off the UI thread. Until it finishes, loadCompeleted stays
                // false and OnPrint does nothing.
                var th = new System.Threading.Thread(x => { StartUp.AddHtmlField(DataSource); loadCompeleted = true; });
                th.Start();
            }));
        }
       
        private void Gltctm48X_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The null sender makes OnSave ask for confirmation before showing the save dialog.
            OnSave(null, null);
        }
        private void dgvP01_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // Binds the P01 detail box to the active row's data item, which is a DataRowView of
            // the tab's filtered view.
            var grid = sender as BasicGridView;
            if (grid.ActiveRecord == null) return;
            txtP01.DataContext = (((DataPresenterBase)grid).ActiveRecord as DataRecord).DataItem;
        }
        private void dgvP02_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            var grid = sender as BasicGridView;
            if (grid.ActiveRecord == null) return;
            txtP02.DataContext = (((DataPresenterBase)grid).ActiveRecord as DataRecord).DataItem;
        }
        private void dgvP03_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        private void dgvP04_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        private void dgvP05_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        private void dgvP06_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            var grid = sender as BasicGridView;
            if (grid.ActiveRecord == null) return;
            txtP06.DataContext = (((DataPresenterBase)grid).ActiveRecord as DataRecord).DataItem;
        }
        private void dgvP07_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        private void dgvP08_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }
        private void Gltctm48X_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F2 and F7 act only when no modifier key is held. F2 shows the template view and F7
            // prints.
            if (Keyboard.Modifiers == ModifierKeys.None){
                switch(e.Key){

                case Key.F2:
                    ViewTamplate();
                    break;

                case Key.F7:
                    OnPrint(null, null);
                    break;
                }
            }
        }
        private void ViewTamplate()
        {
            // Does nothing until InitTemplate has created mau. It needs an active record with a
            // data item in the selected tab's grid.
            if (mau == null || TabCtrl.SelectedItem == null) return;
            var itemName = (TabCtrl.SelectedItem as TabItem).Name;
            var view = GetView(TabCtrl.SelectedItem as TabItem);
            if (view == null) return;

            var record = view.ActiveRecord;
            if (record == null || (record as DataRecord).DataItem == null) return;
            mau.View((record as DataRecord).DataItem as DataRowView, itemName);
        }
        /// <summary>
        /// Depth-first search that returns the first BasicGridView found, or null. It descends
        /// through Panel children and ContentControl content; for example, a TabItem leads to its
        /// Content, then to that panel's children.
        /// </summary>
        private BasicGridView GetView(UIElement item)
        {
            if (item is BasicGridView) return item as BasicGridView;

            if (item is Panel)
                foreach (UIElement view in (item as Panel).Children)
                {
                    var res = GetView(view);
                    if (res != null) return res;
                }

            return item is ContentControl ? GetView((item as ContentControl).Content as UIElement) : null;
        }

        #region DataSource

        public DataSet DataSource { get => dataSource; set => dataSource = value; }

        #endregion

        #region Data binding

        private void Load(TabItem item)
        {
            #region DataSource

            // Returns early when there is no data yet, leaving the tab unbound.
            if (DataSource == null || DataSource.Tables.Count == 0) return;
          

            try
            {
                // A tab with no table of the same name gets null here. The exception that follows
                // is written to debug output and the tab is skipped.
                var table = DataSource.Tables[item.Name];
                item.DataContext = table.DefaultView;
                LoadNoi_dung(item.Name, table);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // Re-runs tab setup for the currently selected tab, so it gets its columns and first
            // row once its table is bound.
            TabCtrl_SelectionChanged(TabCtrl, null);
            #endregion
        }
        /// <summary>
        /// Rows with kind 3 are hidden from the grid. The first of them becomes the DataContext of
        /// the page's text box, and only P03, P04, P05, P07 and P08 have such a box.
        /// </summary>
        private void LoadNoi_dung(string page, DataTable table)
        {
            // The filter is set before the early return, so kind 3 rows stay hidden even when none
            // exist.
            table.DefaultView.RowFilter = "kind <> 3";
            // FindRows searches on the sort key, so a separate view sorted by kind is needed. It
            // returns an empty array when no row matches.
            var rows = new DataView(table) { Sort = "kind" }.FindRows(3);
            if (rows == null || !rows.Any()) return;

            switch (page)
            {
                
                case "P03":
                    txtP03.DataContext = rows[0];
                    break;
                case "P04":
                    txtP04.DataContext = rows[0];
                    break;
                case "P05":
                    txtP05.DataContext = rows[0];
                    break;
                case "P07":
                    txtP07.DataContext = rows[0];
                    break;
                case "P08":
                    txtP08.DataContext = rows[0];
                    break;
            }
        }

        #endregion

        #region ToolBar

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // Only a null sender, as passed on closing, asks Yes/No first. The toolbar path opens
            // the save dialog directly.
            if (sender==null && ExMessageBox.Show(1122, StartupBase.SysObj, "Có muốn lưu dữ liệu không?", "", MessageBoxButton.YesNo,MessageBoxImage.Question, MessageBoxResult.Yes)==MessageBoxResult.No ) return;
            var frm = new Gltctm48Luu();
            // Any language other than "V" gets an English title.
            if (StartupBase.M_LAN != "V") frm.Title = "Saved list";
            frm.DataSource = DataSource;
            frm.ShowDialog();
        }
        private void OnView(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            // Printing waits until the background HTML-field thread has finished.
            if (!loadCompeleted || DataSource == null) return;
            // Adds the HTML fields again on the UI thread, just before the data set is handed to
            // the print window.
            StartUp.AddHtmlField(DataSource);
            // The Contains check keeps repeated prints from adding a second tblInfo table.
            if (!DataSource.Tables.Contains("tblInfo")) DataSource.Tables.Add(StartUp.dtInfo);
            var view = new Gltctm48In();
            if (StartupBase.M_LAN != "V") view.Title = "Report form list";
            view.DsPrint = DataSource;

            var dt = DataSource.Tables["P05"].Copy();
            view.ShowDialog();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region DataGrid event
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            // A RecordPresenter exists only for records currently in view, so weights are
            // reapplied whenever that set changes. A row is bold when its "bold" column reads "1".
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (var i = 0; i < grid.Records.Count; i++)
                {
                    if (grid.Records[i] is DataRecord record)
                    {
                        RecordPresenter presenter = RecordPresenter.FromRecord(record);
                        if (presenter != null && record.RecordType == RecordType.DataRecord)
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                presenter.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                presenter.FontWeight = FontWeights.Normal;
                            }

                    }
                }
            };
            // Unsubscribing keeps the view handler from being attached again if the grid is loaded
            // again.
            grid.Loaded -= DataGrid_Loaded;
        }
        #endregion DataGrid event

        #region variable
        private void InitTemplate()
        {
            mau = new Gltctm48Mau();
            // Publishes the grids in P01 to P08 order through StartUp.dgw.
            StartUp.dgw = new XamDataGrid[] { dgvP01, dgvP02, dgvP03, dgvP04, dgvP05, dgvP06, dgvP07, dgvP08 };
        }
        /// <summary>
        /// Stays null until InitTemplate runs, and until then ViewTamplate returns without acting.
        /// </summary>
        private Gltctm48Mau mau = null;
        private DataSet dataSource;
        /// <summary>
        /// Set only by the thread started in frmGltctm48X_Loaded and read by OnPrint.
        /// </summary>
        private bool loadCompeleted = false;

        #endregion Variable
    }
}
