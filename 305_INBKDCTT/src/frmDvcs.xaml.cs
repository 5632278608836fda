/*
 * Shows a grid of units with a boolean "tag" column used for multi-selection, and a header check
 * box that summarises the selection. Rows can be ticked with the header box, Ctrl+A and Ctrl+U, or
 * Space on the active row. After construction a deferred step swaps in the alternate-language name
 * column when M_LAN is not "V", activates the first row and focuses the grid. OK sets DialogResult
 * to true.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace INBKDCTT
{
    /// <summary>
    /// Interaction logic for frmDvcs.xaml
    /// </summary>
    public partial class frmDvcs
    {
        public frmDvcs()
        {
            InitializeComponent();
            Dispatcher.BeginInvoke((new Action(() =>
            {
                if (JalroTra.StartupBase.M_LAN != "V")
                {
                    Field tendvcs = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                    tendvcs.Visibility = Visibility.Collapsed;
                    tendvcs.Width = new FieldLength(0);
                    tendvcs = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                    tendvcs.Visibility = Visibility.Visible;
                    tendvcs.Width = new FieldLength(225);
                }
                if (GrdCt.Records.Count > 0)
                    GrdCt.ActiveRecord = GrdCt.Records[0];
                GrdCt.Focus ();
            })), System.Windows.Threading.DispatcherPriority.Background, new object[0]);
        }
        
        /// <summary>
        /// Captured when the header check box loads. SelectEntry sets it without a null check, so
        /// it must have loaded first.
        /// </summary>
        CheckBox allBox;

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

            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry(grid);
        }

        /// <summary>
        /// Flips "tag" on the active row, then sets the header box to three states. It becomes null
        /// while rows are mixed, true when no row is left untagged, and false when no row is
        /// tagged. For example, with three rows of which two are tagged, tagging the third leaves
        /// no "tag = 0" row, so the header shows true.
        /// </summary>
        private void SelectEntry(XamDataGrid grid)
        {
            DataRecord dr = grid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord)
                return;
            DataRowView drv = dr.DataItem as DataRowView;
            bool _tag = !(bool)drv["tag"];
            drv["tag"] = _tag;  
            if (_tag)
            {
                DataRow[] row = drv.DataView.Table.Select("tag = 0");
                if (row.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = true;

            }
            else
            {
                DataRow[] row = drv.DataView.Table.Select("tag = 1");
                if (row.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = false;
            }
        }

        private void SelectAll(XamDataGrid grid, bool tag)
        {
            DataRecord dr;
            for (int i = 0; i < grid.Records.Count; i++)
            {
                dr = grid.Records[i] as DataRecord;
                DataRowView drv = dr.DataItem as DataRowView;
                drv["tag"] = tag;
            }
            if (allBox != null)
                allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkselect = sender as CheckBox;
            DataView dataview = GrdCt.DataSource as DataView;
            // An indeterminate (null) header state counts as unchecked, so every row's tag is
            // cleared.
            bool _tag = chkselect.IsChecked == true;
            foreach (DataRowView drv in dataview)
                drv["tag"] = _tag;
        }


        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
