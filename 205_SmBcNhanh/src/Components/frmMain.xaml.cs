/*
 * Shows a master grid of records with one tab of detail frames beneath it, each tab tied to the
 * active grid row. At start-up, the first table of StartUp.ds names the stored procedure and
 * column layout for the master grid, and each row of its second table becomes one tab. Row changes
 * only set LastValue. A two-second DispatcherTimer compares LastValue with CurrentValue and
 * refreshes the selected tab when they differ. Toolbar buttons and key shortcuts lead to the same
 * refresh, drill-down and Excel export routines, and the export writes the master grid and every
 * tab grid into one workbook.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Microsoft.Win32;
using DalnoLio;
using static DalnoLio.Sys;
using SmErrorLib;
using LorlaNor;
using ToolBarButton = JalroTra.ToolBarButton;

namespace SmBcNhanh.Components
{
    /// <summary>
    /// Interaction logic for frmMain.xaml
    /// </summary>
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Polls every two seconds, so quick row changes in the grid cause at most one tab refresh
        /// per tick.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Key of the row the selected tab last loaded. Refresh sets it to null so the next tick
        /// differs from LastValue and forces a reload.
        /// </summary>
        internal string CurrentValue = "";
        string LastValue = "";
        /// <summary>
        /// Column holding the row key: "ma_vt" when StartUp.doi_tuong is "DMVT", otherwise "ma_kh".
        /// </summary>
        string FieldValue = "";
        public FrmMain()
        {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            // Listens for Click events from any button on the tbReport toolbar and routes them to
            // one handler.
            tbReport.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new System.TimeSpan(0, 0, 2);
            timer.Tick += Timer_Tick;
            FieldValue = StartUp.doi_tuong == "DMVT" ? "ma_vt" : "ma_kh";
            InitTab();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // While the selected tab is still refreshing, CurrentValue is left unchanged, so the
            // same change is retried on a later tick.
            if (CurrentValue == LastValue) return;
            TabItem item = tabCtrl.SelectedItem as TabItem;
            if (item == null) return;
            IFrameComponent comp = item.Content as IFrameComponent;
            if (comp == null) return;
            if (comp.IsRefreshing) return;
            this.CurrentValue = LastValue;
            comp.Refresh(this.PhItem);
        }

        void InitTab()
        {
            // Both tables are needed: table 0 describes the master list and table 1 lists the
            // tabs. With fewer tables the window stays empty.
            if (StartUp.ds == null || StartUp.ds.Tables.Count < 2) return;
            DataTable drill = StartUp.ds.Tables[0];
            if (drill.Rows.Count > 0) LoadDm(drill.Rows[0]);

            DataTable groups = StartUp.ds.Tables[1];
            if (groups.Rows.Count > 0)
            {
                // Rows whose doi_tuong has no matching frame still get a tab, but its content is
                // null.
                foreach (DataRow group in groups.Rows) tabCtrl.Items.Add(CreateTab(group));
            }
        }

        void LoadDm(DataRow dm)
        {
            // Builds "EXEC <store> '<doi_tuong>'", doubling any single quote inside the quoted
            // argument.
            string sql = string.Format("EXEC {0} '{1}'", dm["store"].ToString().Trim(), dm["doi_tuong"].ToString().Trim().Replace("'", "''"));

            DataSet ds = Sql.ExcuteReader(sql);
            if (ds == null || ds.Tables.Count == 0) return;

            DataTable dtRes = ds.Tables[0];
            // The field layout is built only on the first load. Later calls from Refresh only
            // replace the data source.
            if (brwdm.FieldLayouts.Count == 0 || brwdm.FieldLayouts[0].Fields.Count == 0)
            {
                // IsVie picks the Vietnamese or English browse definition for the columns and
                // their summaries.
                string browse = dm[IsVie ? "vbrowse" : "ebrowse"].ToString().Trim();
                FieldLayout fl = SysFunc.CreateFieldLayout(brwdm, browse, dtRes);
                brwdm.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(brwdm, browse);
            }
            brwdm.DataSource = dtRes.DefaultView;
        }

        TabItem CreateTab(DataRow r)
        {
            TabItem item = new TabItem();

            item.Header = r[IsVie ? "ten" : "ten2"].ToString().Trim();
            item.Content = GetComponent(r);

            return item;
        }

        object GetComponent(DataRow r)
        {
            // DMKH and DMNCC share the FrameKH component, and DMVT uses FrameVT.
            switch (r["doi_tuong"].ToString().Trim().ToUpper())
            {
                case "DMKH":
                case "DMNCC":
                    return FrameKH.Create(this, r, DataFilter.Create(r));
                case "DMVT":
                    return FrameVT.Create(this, r, DataFilter.Create(r));
                default:
                    return null;
            }
        }

        void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used because the handler is attached at the toolbar, so sender is
            // the toolbar, not the button.
            ToolBarButton btn = e.OriginalSource as ToolBarButton;
            if (btn == null) return;

            try
            {
                switch (btn.Name)
                {
                    case "btnRefresh":
                        Refresh();
                        break;
                    case "btnEdit":
                        ViewItem();
                        break;
                    case "btnExport":
                        ExportToExcel(); break;
                    case "btnCalculator":
                        Process.Start("calc.exe"); break;
                    case "btnFeedBack":
                        BrowseHelper.CallFeedback(); break;
                    case "btnHelp":
                        // A click that arrives while Enter is held down is ignored. Otherwise help
                        // opens by sending an F1 keystroke.
                        if (Keyboard.IsKeyDown(Key.Return)) return;
                        Win32.SendKey(ModifierKeys.None, Key.F1);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a button action is logged instead of escaping the event
                // handler.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ViewItem()
        {
            // Drill-down needs an active data row and a non-blank key in the FieldValue cell.
            if (PhItem == null) return;
            DataRecord record = brwdm.ActiveRecord as DataRecord;
            if (record == null) return;

            Cell ccell = record.Cells[FieldValue];

            if (ccell == null) return;
            object ct = ccell.Value;
            if (ct.ToString().Trim() == "") return;

            CellValuePresenter presenter = CellValuePresenter.FromCell(ccell);
            BrowseHelper.DrillDownCode(brwdm, ct, presenter);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (brwdm.Records.Count > 0)
            {
                brwdm.ActiveRecord = brwdm.Records[0] as DataRecord;
                // Seeds LastValue from the first row and runs the tick at once, so the selected
                // tab can load before the timer starts.
                LastValue = PhItem[FieldValue].ToString().Trim();
                Timer_Tick(null, null);
            }
            // Focus and the timer start are queued at Background priority, so they run after the
            // window has finished its loading work.
            Dispatcher.BeginInvoke(new Action(() => { brwdm.Focus(); timer.Start(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void tabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            TabItem item = e.AddedItems[0] as TabItem;
            if (item == null) return;

            IFrameComponent comp = item.Content as IFrameComponent;
            if (comp == null) return;

            // A newly selected tab loads the current row at once rather than waiting for the
            // timer.
            comp.Refresh(PhItem);
        }

        public DataRowView PhItem
        {
            get
            {
                // Returns null when the active record is not a data row, for example a filter row,
                // or when nothing is active.
                DataRecord record = brwdm.ActiveRecord as DataRecord;
                if (record == null) return null;
                return record.DataItem as DataRowView;
            }
        }

        private void brwdm_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRowView ph = this.PhItem;
            if (ph == null) return;
            // Records only the new key. The selected tab is reloaded later by Timer_Tick.
            LastValue = ph[FieldValue].ToString().Trim();
        }


        private void brwdm_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Single-click drill-down happens only when DrillDownType is "1" and the click
                // landed on a control that BrowseHelper treats as drillable.
                if (e.ClickCount > 1) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                BrowseHelper.DrillDown(sender as BasicGridView);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // F3 with no modifiers drills into the current row. Ctrl+R refreshes and Ctrl+E
            // exports. The base handler always runs afterwards.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F3: ViewItem(); break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.R:
                        Refresh();
                        break;
                    case Key.E: ExportToExcel(); break;
                }
            }
            base.OnPreviewKeyUp(e);
        }

        void Refresh()
        {
 
            if (StartUp.ds == null || StartUp.ds.Tables.Count < 2) return;
            // The active row position is saved so the same position can be selected again after
            // the reload.
            int index = 0;
            if (brwdm.ActiveRecord != null) index = brwdm.ActiveRecord.Index;

            DataTable drill = StartUp.ds.Tables[0];
            if (drill.Rows.Count > 0) LoadDm(drill.Rows[0]);

            foreach (TabItem item in tabCtrl.Items)
            {
                IFrameComponent comp = item.Content as IFrameComponent;
                if (comp == null) continue;
                // Every tab is reset, not only the selected one, so none of them keeps data from
                // before the reload.
                comp.Reset();
            }


            CurrentValue = null;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs at Background priority after the grid has rebuilt its records. Filter rows
                // are excluded and the saved index is clamped, so an index of 7 with 5 records
                // selects index 4.
                Record[] records = brwdm.GetRecordsInView(false).Where(x => !(x is FilterRecord)).ToArray();
                if (records.Length == 0) return;
                if (records.Length <= index) index = records.Length - 1;
                if (index < 0) index = 0;
                brwdm.ActiveRecord = records[index];

                brwdm.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ExportToExcel()
        {
            if (StartUp.ds == null || StartUp.ds.Tables.Count < 2) return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // The default file name is the window title with accents removed by Cat_Dau and ':',
            // '/', '"' and '.' replaced by '_'. The current date is then appended with '/' turned
            // into '-', so a title "A: B" becomes "A_ B (<date>)".
            string fileName = Title.Trim();

            fileName = SysFunc.Cat_Dau(fileName).Replace(':', '_').Replace('/', '_');
            fileName = fileName.Replace('"', '_').Replace(".", "_");
            fileName = fileName + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";

            saveFileDialog.FileName = fileName;
            saveFileDialog.DefaultExt = ".xls";
            saveFileDialog.Filter = "Excel files (*.xls)|*.xls";
            saveFileDialog.Title = "Save a file";
            if (!saveFileDialog.ValidateNames) saveFileDialog.FileName = "";

            if (saveFileDialog.ShowDialog() != true) return;
            if (string.IsNullOrEmpty(saveFileDialog.FileName)) return;

            Excel excel = new Excel();

            // The master grid's sheet is named after StartUp.doi_tuong. For any other value, only
            // the tab grids are exported.
            switch (StartUp.doi_tuong)
            {
                case "DMKH":
                    excel.Add(brwdm, "DMKH");
                    break;
                case "DMNCC":
                    excel.Add(brwdm, "DMNCC");
                    break;
                case "DMVT":
                    excel.Add(brwdm, "DMVT");
                    break;
            }

            foreach (TabItem item in tabCtrl.Items)
            {
                IFrameComponent comp = item.Content as IFrameComponent;
                if (comp == null) continue;

                // Tabs that were never shown have no data yet, so they are loaded with the current
                // row before their sheet is added.
                if (comp.DataGrid.DataSource == null) comp.Refresh(PhItem);

                excel.Add(comp.DataGrid, item.Header.ToString());
            }
            excel.Save(saveFileDialog.FileName);

            // Sets the working directory back to the application path after the dialog and the
            // save.
            Directory.SetCurrentDirectory(Env.AppPath);
        }
    }
}
