// The unit picker of the filter (FilterWindow.xaml.cs:89), as the family's Glcd1dvDvcs (326_Glcd1dv), whose grid is internal to that module.
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Linq;
using LorlaNor;

namespace TrialBalance
{
    public partial class GltcbdvDvcs : Form
    {
        /// <summary>
        /// Header "select all" box, captured when its template loads; null until then.
        /// </summary>
        private CheckBox allBox;

        public GltcbdvDvcs()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);

            // Runs at Background priority so it happens after the caller has assigned DataSource
            // and the grid has built its records.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Action(delegate
                {
                    #region Ngôn ngữ
                    // For any language other than "V", ten_dvcs2 takes the place of ten_dvcs by
                    // swapping their widths and visibility.
                    if (StartupBase.M_LAN != "V")
                    {
                        Field field = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                        field.Visibility = Visibility.Hidden;
                        field.Width = new FieldLength(0);

                        field = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                        field.Visibility = Visibility.Visible;
                        field.Width = new FieldLength(225);
                    }
                    #endregion

                    if (GrdCt.Records.Count > 0)
                    {
                        GrdCt.ActiveRecord = GrdCt.Records[0];
                    }
                    GrdCt.Focus();
                }));
        }

        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            allBox = sender as CheckBox;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            var xamGrid = sender as XamDataGrid;
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                {
                    SelectAll(xamGrid, true);
                }
                if (e.Key == Key.U)
                {
                    SelectAll(xamGrid, false);
                }
            }

            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None &&
                e.Key == Key.Space)
            {
                SelectEntry(xamGrid);
            }
        }

        /// <summary>
        /// Space toggles the active row's tag. The header box is true when all rows are tagged,
        /// false when none are, and null when mixed.
        /// </summary>
        private void SelectEntry(XamDataGrid grid)
        {
            DataRecord rec = grid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;

            DataRowView drv = rec.DataItem as DataRowView;
            // The tag column must hold a non-null bool; the unit query casts it as BIT.
            bool tag = !(bool)drv["tag"];
            drv["tag"] = tag;

            if (tag)
            {
                DataRow[] selected = drv.DataView.Table.Select("tag = 0");
                if (selected.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = true;
            }
            else
            {
                DataRow[] unselected = drv.DataView.Table.Select("tag = 1");
                if (unselected.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Ctrl+A tags every row and Ctrl+U untags them.
        /// </summary>
        private void SelectAll(XamDataGrid grid, bool tag)
        {
            for (int i = 0; i < grid.Records.Count; i++)
            {
                DataRecord currRec = grid.Records[i] as DataRecord;
                DataRowView drv = currRec.DataItem as DataRowView;
                drv["tag"] = tag;
            }

            if (allBox != null)
            {
                allBox.IsChecked = tag;
            }
        }

        /// <summary>
        /// Clicking the header box applies its new state to every row in the view.
        /// </summary>
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            DataView view = GrdCt.DataSource as DataView;
            bool enabled = (chk.IsChecked == true);

            foreach (DataRowView row in view)
            {
                row["tag"] = enabled;
            }
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
