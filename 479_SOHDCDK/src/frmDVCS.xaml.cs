/*
 * Shows a list of units in a grid where each row has a boolean tag column for selection. Space
 * toggles one row, Ctrl+A and Ctrl+U set or clear all rows, and a header check box, captured when
 * it loads, mirrors the state. The header box is checked, unchecked, or indeterminate when the
 * rows are mixed. OK sets DialogResult to true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

namespace SOHDCDK
{
    /// <summary>
    /// Interaction logic for frmDvcs.xaml
    /// </summary>
    public partial class frmDvcs : Form
    {
        private CheckBox allBox;

        public frmDvcs()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            // This is deferred at Background priority so the grid's field layout and records exist
            // before the name columns are adjusted.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // A language other than "V" shows ten_dvcs2 and hides ten_dvcs. "V" does the
                // reverse. The hidden field also gets zero width.
                if (StartupBase.M_LAN != "V")
                {
                    var field = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                    field.Visibility = Visibility.Collapsed;
                    field.Width = new FieldLength(0);
                    field = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                    field.Visibility = Visibility.Visible;
                    field.Width = new FieldLength(225);
                }
                else
                {
                    var field = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                    field.Visibility = Visibility.Visible;
                    field.Width = new FieldLength(225);
                    field = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                    field.Visibility = Visibility.Collapsed;
                    field.Width = new FieldLength(0);
                }
                if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[0];
                GrdCt.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The header check box is only reachable through its Loaded event. Until that event fires,
        /// allBox stays null.
        /// </summary>
        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            allBox = sender as CheckBox;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            var grid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            if( Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(grid, true);
                if (e.Key == Key.U) SelectAll(grid, false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry(grid);
        }

        void SelectEntry(Infragistics.Windows.DataPresenter.XamDataGrid grid)
        {
            
            var r = grid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (r == null || r.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            var row = r.DataItem as System.Data.DataRowView;

            // After a row is toggled, the whole table is checked for the opposite value. If any
            // row still has it, the header becomes indeterminate, and otherwise it matches the new
            // value. For example, when the last of three rows is tagged, no row has tag = 0, so
            // the header becomes checked.
            var tag = !(bool)row["tag"];
            row["tag"] = tag;
            if (tag)
            {
                var dr = row.DataView.Table.Select("tag = 0");
                if (dr.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = true;
            }
            else
            {
                var dr = row.DataView.Table.Select("tag = 1");
                if (dr.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = false;
            }
        }

        void SelectAll(Infragistics.Windows.DataPresenter.XamDataGrid grid, bool tag)
        {
            // Every grid record is assumed to be a DataRecord bound to a DataRowView.
            for (int i = 0; i < grid.Records.Count; i++)
            {
                var r = grid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                var row = r.DataItem as System.Data.DataRowView;
                row["tag"] = tag;
            }
            // allBox can still be null if the header has not loaded.
            if (allBox != null) allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            var view = GrdCt.DataSource as System.Data.DataView;
            // An indeterminate header counts as unchecked, so clicking it clears all rows.
            var tag = chk.IsChecked.HasValue && chk.IsChecked.Value;
            foreach (System.Data.DataRowView row in view)
                row["tag"] = tag;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
