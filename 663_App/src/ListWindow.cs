/*
 * Lists the records of an XmlTableStore table in a grid and lets the user add, edit, delete and
 * pick one. Add and edit open EditDialog on the same model, bound to the grid's active row, while
 * delete and pick change the table and save it at once. The picked record is the one whose check
 * column holds the text True. Picking resets every row to False, saves, reloads the application
 * configuration and closes the window. On load, the previously picked record is made active again.
 */
using System;
using System.Data;

namespace App
{
    public partial class ListWindow : JalroTra.Form
    {
        private const string Msg_DataSourceNotEmpty = "At least one data source must remain.";
        private const string Msg_AlertTitle = "Notice";
        private EditDialog editDialog = null;
        private XmlTableStore model = new XmlTableStore();

        public ListWindow()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            model.LoadTable();
            this.dataGrid.DataSource = this.model.Table.DefaultView;
            // Queued at Background priority, so it runs after the work queued at higher priority,
            // including the grid's handling of the new data source.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(this.SelectCheckedRecord));
        }
        private void EditRecord()
        {
            editDialog = new App.EditDialog();
            editDialog.Model = this.model;
            editDialog.CurrentStatus = SmDefine.ActionTask.Edit;
            editDialog.layoutGrid.DataContext = (this.dataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem;
            editDialog.ShowDialog();
        }
        private void AddRecord()
        {
            editDialog = new App.EditDialog();
            editDialog.Model = this.model;
            editDialog.CurrentStatus = SmDefine.ActionTask.Add;
            // The active grid row is passed as the template that EditDialog copies into the new
            // row.
            editDialog.layoutGrid.DataContext = (this.dataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem;
            Nullable<bool> dialogResult=editDialog.ShowDialog();
            // Rebinding the view after the dialog closes refreshes the grid, which by then holds
            // any row the dialog added or removed.
            this.dataGrid.DataSource = this.model.Table.DefaultView;
        }
        private void DeleteRecord()
        {
            DataRowView selectedRow=(this.dataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            // Marks the row deleted and saves. This method itself does not stop removal of the
            // last row, so callers check the row count first.
            selectedRow.Delete();
            this.model.SaveTable();
        }

        private void GrdDataSource_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (this.dataGrid.ActiveDataItem == null) return;
            switch (e.Key) {
                case System.Windows.Input.Key.F3:
                    this.EditRecord();
                    break;
                case System.Windows.Input.Key.F4:
                    this.AddRecord();
                    break;
                case System.Windows.Input.Key.F8:
                    // Refuses deletion when the view has one row left: with Count 1 it shows the
                    // notice and returns, so at least one data source remains.
                    if (this.model.Table.DefaultView.Count <= 1) { System.Windows.MessageBox.Show(Msg_DataSourceNotEmpty, Msg_AlertTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information); return; }
                    this.DeleteRecord();
                    break;
                default:
                    break;
            }
        }

        private void BtnThem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.dataGrid.ActiveRecord == null) return;
            AddRecord();
        }

        private void BtnSua_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.dataGrid.ActiveRecord == null) return;
            EditRecord();
        }

        private void BtnXoa_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.dataGrid.ActiveRecord == null) return;
            if (this.model.Table.DefaultView.Count <= 1) { System.Windows.MessageBox.Show(Msg_DataSourceNotEmpty, Msg_AlertTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information); return; }
            DeleteRecord();
        }

        private void BtnChon_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.dataGrid.ActiveRecord == null) return;
            // The filter 1=1 matches every row, so every record is cleared before the active one
            // is set to True. The table is saved before MainApplication.LoadConfiguration runs.
            System.Data.DataRow[] rows = this.model.Table.Select("1=1");
            foreach (System.Data.DataRow row in rows)
                row["check"] = "False";
            ((this.dataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView)["check"] = "True";
            this.model.SaveTable();
            MainApplication.LoadConfiguration();
            this.Close();
        }

        private void BtnThoat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        private void SelectCheckedRecord()
        {
            foreach (Infragistics.Windows.DataPresenter.DataRecord record in this.dataGrid.Records) {
                // The loop does not break, so when several rows hold True, the last one in grid
                // order becomes active. Trim lets padded values still match.
                if (record.Cells["check"].Value.ToString().Trim() == "True") this.dataGrid.ActiveRecord = record;
            }
        }
    }
}
