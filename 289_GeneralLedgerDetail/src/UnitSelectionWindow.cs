/*
 * Grid dialog for ticking rows through a boolean "tag" column in whatever DataView the caller
 * binds to GrdCt before showing it. Ctrl+A and Ctrl+U tick or untick every record, Space toggles
 * the active one, and the header checkbox captured in allBox sets every row at once. After each
 * change allBox shows checked, unchecked or indeterminate to match the rows. OK only closes with a
 * true result, and the caller reads the tags back from its own table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using SysLib;

namespace GeneralLedgerDetail
{
    /// <summary>
    /// Interaction logic for glcd1dvdvcs.xaml
    /// </summary>
    public partial class UnitSelectionWindow : Form
    {
        /// <summary>
        /// Holds the header checkbox once its Loaded event fires; it is null before that, which
        /// SelectAll checks for.
        /// </summary>
        CheckBox allBox;

        public UnitSelectionWindow()
        {
            InitializeComponent();
            // Queued at Background priority, so it runs after the constructor returns and after
            // the caller has set GrdCt.DataSource.
            Dispatcher.BeginInvoke(new Action(() =>
            {

                // For any language other than "V", hides ten_dvcs by giving it zero width and
                // shows ten_dvcs2 at width 225 in its place.
                if (StartupBase.M_LAN != "V")
                {
                    Field f = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                    f.Visibility = Visibility.Hidden;
                    f.Width = new FieldLength(0);

                    f = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                    f.Visibility = Visibility.Visible;
                    f.Width = new FieldLength(225);
                }
                if (GrdCt.Records.Count > 0)
                    GrdCt.ActiveRecord = GrdCt.Records[0];
                GrdCt.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            allBox = sender as CheckBox;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(grid, true);
                if (e.Key == Key.U)
                    SelectAll(grid, false);
            }
            // Space toggles only with no modifier held, so Ctrl+Space is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry(grid);
        }

        void SelectEntry(XamDataGrid grid)
        {
            DataRecord record = grid.ActiveRecord as DataRecord;
            // Only a real data record can be toggled; group or header records are skipped.
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            DataRowView drv = record.DataItem as DataRowView;

            // The tag column must hold a bool here, because the cast fails on DBNull.
            bool tag = !(bool)drv["tag"];
            drv["tag"] = tag;

            // After ticking, allBox becomes indeterminate (null) if any row is still unticked,
            // otherwise checked; for example, 3 rows with 2 ticked gives null.
            if (tag)
            {
                DataRow[] dr = drv.DataView.Table.Select("tag = 0");
                if (dr.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = true;

                return;
            }

            {
                // After unticking, allBox is indeterminate if any row is still ticked, otherwise
                // unchecked.
                DataRow[] dr = drv.DataView.Table.Select("tag = 1");
                if (dr.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = false;
            }
        }
        void SelectAll(XamDataGrid grid, bool tag)
        {
            for (int i = 0; i < grid.Records.Count; i++)
            {
                var selected = grid.Records[i] as DataRecord;
                var drv = selected.DataItem as DataRowView;
                drv["tag"] = tag;
            }
            if (allBox != null) allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var cBox = sender as CheckBox;
            var recordsList = GrdCt.DataSource as DataView;
            // An indeterminate (null) header state counts as false, so a click that leaves it
            // indeterminate clears every row.
            bool tag = cBox.IsChecked == true && cBox.IsChecked.HasValue;
            foreach (DataRowView drv in recordsList) drv["tag"] = tag;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // Only sets the result; the ticks already live in the bound table.
            DialogResult = true;
        }
    }
}
