// Written for the build: the asset picker that LedgerPeriodFilter.OnF11 opens (new COTKTH2Dvcs(),
// GrdCt.DataSource, ShowDialog) stands in no part. Its behaviour is that of the module's v4 twin
// pickers (591_COSXLSXTGTTH SelectThpbcp): Space ticks the active row, Ctrl+A / Ctrl+U tick or clear
// all, the header box ticks or clears all, OK closes; the caller reads the ticked "tag" rows.
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;

namespace AccountingPeriodFilters
{
    public partial class COTKTH2Dvcs : Form
    {
        private CheckBox allBox;

        public COTKTH2Dvcs()
        {
            InitializeComponent();

            // After the caller has set DataSource and the grid has built its records.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartupBase.M_LAN != "V")
                {
                    var fl = GrdCt.FieldLayouts[0].Fields["ten_ts"];
                    fl.Visibility = Visibility.Collapsed;
                    fl.Width = 0;
                    fl = GrdCt.FieldLayouts[0].Fields["ten_ts2"];
                    fl.Visibility = Visibility.Visible;
                    fl.Width = 225;
                }
                if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[0];
                GrdCt.Focus();
            }), DispatcherPriority.Background);
        }

        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            allBox = sender as CheckBox;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            var grid = sender as XamDataGrid;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(grid, true);
                if (e.Key == Key.U) SelectAll(grid, false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space) SelectEntry(grid);
        }

        private void SelectEntry(XamDataGrid grid)
        {
            var rec = grid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            var drv = rec.DataItem as DataRowView;
            bool tag = !(bool)drv["tag"];
            drv["tag"] = tag;
            if (allBox == null) return;
            var rest = drv.DataView.Table.Select(tag ? "tag = 0" : "tag = 1");
            if (rest.Any()) allBox.IsChecked = null;
            else allBox.IsChecked = tag;
        }

        private void SelectAll(XamDataGrid grid, bool tag)
        {
            for (int i = 0; i < grid.Records.Count; i++)
            {
                var rec = grid.Records[i] as DataRecord;
                var drv = rec.DataItem as DataRowView;
                drv["tag"] = tag;
            }
            if (allBox != null) allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            var dv = GrdCt.DataSource as DataView;
            bool check = chk.IsChecked == true;
            foreach (DataRowView item in dv) item["tag"] = check;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
