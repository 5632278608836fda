/*
 * Dialog that lists rows in a grid with a boolean tag column for picking them. After construction,
 * a queued action shows either the ten_dvcs or the ten_dvcs2 name column depending on the startup
 * language and focuses the first record. Ctrl+A and Ctrl+U tag or untag every row, and Space
 * toggles the active row. A header checkbox held in allBox both sets and mirrors the tags: checked
 * when all rows are tagged, unchecked when none are, indeterminate when they are mixed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Infragistics.Windows.DataPresenter;
using System.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace LorlaNor
{
    public partial class FrmDvcs : JalroTra.Form
    {
        CheckBox allBox;

        public FrmDvcs()
        {
            Action Act = null;
            InitializeComponent();

            // Queued at Background priority, so the column switch and focus run after the
            // dispatcher's pending higher-priority work rather than inside the constructor.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                Act = new Action(() =>
                {
                    // Any language code other than V shows ten_dvcs2 and collapses ten_dvcs to
                    // zero width; V does the reverse.
                    if (JalroTra.StartupBase.M_LAN != "V")
                    {
                        Field fds = this.GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                        fds.Width = new Infragistics.Windows.DataPresenter.FieldLength(0);
                        fds.Visibility = System.Windows.Visibility.Hidden;

                        fds = this.GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                        fds.Visibility = System.Windows.Visibility.Visible;
                        fds.Width = new Infragistics.Windows.DataPresenter.FieldLength(225);
                    }
                    else
                    {
                        Field fds = this.GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                        fds.Visibility = System.Windows.Visibility.Visible;
                        fds.Width = new Infragistics.Windows.DataPresenter.FieldLength(225);

                        fds = this.GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                        fds.Width = new Infragistics.Windows.DataPresenter.FieldLength(0);
                        fds.Visibility = System.Windows.Visibility.Hidden;
                    }

                    if (this.GrdCt.Records.Count > 0)
                    {
                        this.GrdCt.ActiveRecord = this.GrdCt.Records[0];
                    }
                    this.GrdCt.Focus();

                }));
        }

        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The header checkbox is only reachable once it has loaded; until then allBox is null.
            allBox = sender as CheckBox;
        }


        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                {
                    SelectAll(grid, true);
                }

                if (e.Key == Key.U)
                {

                    SelectAll(grid, false);
                }
            }
            // Space is only handled when no modifier keys are held.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
            {
                SelectEntry(grid);
            }
        }

        private void SelectEntry(XamDataGrid grid)
        {
            DataRecord rc = grid.ActiveRecord as DataRecord;
            // Only real data rows toggle; a missing active record or any other record type is
            // ignored.
            if (rc == null || rc.RecordType != RecordType.DataRecord)
                return;

            DataRowView drView = rc.DataItem as DataRowView;
            bool tag = (bool)!((bool)drView["tag"]);
            drView["tag"] = tag;
            if (tag)
            {
                // Select runs over the whole table, not just the view; any row still untagged
                // leaves the header indeterminate.
                var re = drView.DataView.Table.Select("tag = 0");
                if (re.Any())
                {
                    allBox.IsChecked = null;
                }
                else
                {
                    allBox.IsChecked = true;
                }

            }
            else
            {
                var re = drView.DataView.Table.Select("tag = 1");
                if (re.Any())
                {
                    allBox.IsChecked = null;
                }
                else
                {
                    allBox.IsChecked = false;
                }
            }

        }
        private void SelectAll(XamDataGrid grid, bool tag)
        {
            DataRecord rc;

            for (int index = 0; index < grid.Records.Count; index++)
            {
                rc = grid.Records[index] as DataRecord;
                (rc.DataItem as DataRowView)["tag"] = tag;
            }
            // The null check lets Ctrl+A and Ctrl+U work before the header checkbox has loaded.
            if(allBox != null)
            allBox.IsChecked = tag;
        }
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            DataView dv = this.GrdCt.DataSource as DataView;
            // An indeterminate header counts as unchecked and untags every row.
            bool m = chkBox.IsChecked == true ? true : false;

            foreach (DataRowView drv in dv)
            {
                drv["tag"] = m;
            }
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
