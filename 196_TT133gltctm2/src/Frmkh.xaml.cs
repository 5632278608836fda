// Customer pick list Frmkh, copied into TT133gltctm2 from its first-commit twin 480_Gltk0/src/Frmkh.xaml.cs
// (the twin cannot be referenced: Chonkh sets frmkh.GrdCt, which is internal to Gltk0).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using JalroTra;
using System.Data;

using Infragistics.Windows.DataPresenter;
using System.Windows.Resources;

namespace TT133gltctm2
{
    /// <summary>
    /// Interaction logic for Frmkh.xaml
    /// </summary>
    public partial class Frmkh : Form
    {
        CheckBox allBox;
        public Frmkh()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            // Background priority defers this until after loading and layout, when the field
            // layout and records exist.
            Dispatcher.BeginInvoke(
              System.Windows.Threading.DispatcherPriority.Background,
              new Action(() =>
              {
                  // For a language other than "V", ten_kh2 takes the 225 width and ten_kh is
                  // hidden.
                  if (StartupBase.M_LAN != "V")
                  {
                      Field hideCol = GrdCt.FieldLayouts[0].Fields["ten_kh"];
                      hideCol.Visibility = System.Windows.Visibility.Hidden;
                      hideCol.Width = new FieldLength(0);
                      Field showCol = GrdCt.FieldLayouts[0].Fields["ten_kh2"];
                      showCol.Visibility = System.Windows.Visibility.Visible;
                      showCol.Width = new FieldLength(225);
                  }
                  if (GrdCt.Records.Count > 0)
                      GrdCt.ActiveRecord = GrdCt.Records[0];
                  GrdCt.Focus();
              }));

        }
        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The header checkbox exists only once its template loads; until then allBox is null.
            allBox = sender as CheckBox;
        }
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;

            // Ctrl+A ticks every row and Ctrl+U clears every row; a plain Space toggles the active
            // row.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(grid, true);

                if (e.Key == Key.U)
                    SelectAll(grid, false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
            {
                SelectEntry(grid);
            }
        }
        void SelectEntry(XamDataGrid grid)
        {

            // Get the active record.
            DataRecord record = grid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord)
                return;
            // Get the underlying DataRecordList item that is bound to this data record.
            DataRowView dataRRowView = record.DataItem as DataRowView;
            // Set the value of the tag property on the corresponding data record list item.
            bool tag = !(bool)dataRRowView["tag"];
            dataRRowView["tag"] = tag;
            // The header box is checked when no row is unticked, cleared when no row is ticked,
            // and left indeterminate (null) when rows are mixed. The whole table is counted, not
            // only the view.
            if (tag == true)
            {
                DataRow[] x = dataRRowView.DataView.Table.Select("tag = 0");
                if (x.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = true;
            }
            else
            {
                DataRow[] x = dataRRowView.DataView.Table.Select("tag = 1");
                if (x.Any())
                    allBox.IsChecked = null;
                else
                    allBox.IsChecked = false;
            }
        }

        void SelectAll(XamDataGrid grid, bool tag)
        {

            // Get the underlying DataRecordList item that is bound to this data record.
            for (int i = 0; i < grid.Records.Count; i++)
            {
                DataRecord record = grid.Records[i] as DataRecord;
                DataRowView dataItem = record.DataItem as DataRowView;
                dataItem["tag"] = tag;
            }
            if (allBox != null)
                allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // An indeterminate header counts as unchecked, so clicking it clears every row.
            bool isChecked = (bool)(chk.IsChecked ?? false);

            DataView dataView = GrdCt.DataSource as DataView;
            foreach (DataRowView childRowView in dataView)
                childRowView["tag"] = isChecked;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
           
            // The ticks stay in the data source, so OK only needs to set the result.
            this.DialogResult = true;
        }
    }
}
