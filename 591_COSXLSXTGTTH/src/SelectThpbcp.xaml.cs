/*
 * A selection dialog where each grid row carries a boolean tag column that marks it as chosen.
 * Space toggles the active row, Ctrl+A or Ctrl+U tags or untags every record, and a header
 * checkbox tags or untags every row in the view. The header box is captured when it loads and then
 * kept checked, unchecked or indeterminate to match the rows. OK sets DialogResult to true.
 */
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalnoLio;

namespace COSXLSX.TGTTH
{
  public partial class SelectThpbcp : Form
  {
    private CheckBox allBox;

    public SelectThpbcp()
    {
      InitializeComponent();

      // Queued at Background priority, so it runs after the dialog's higher-priority work such as
      // loading and layout.
      Dispatcher.BeginInvoke(new Action(() =>
      {
        // For any language other than "V", ten_ytcp is hidden and ten_ytcp2 is shown at width 225
        // in its place.
        if (StartupBase.M_LAN != "V")
        {
          var fl = GrdCt.FieldLayouts[0].Fields["ten_ytcp"];
          fl.Visibility = Visibility.Collapsed;
          fl.Width = 0;
          fl = GrdCt.FieldLayouts[0].Fields["ten_ytcp2"];
          fl.Visibility = Visibility.Visible;
          fl.Width = 225;
        }
        if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[0];
        GrdCt.Focus();
      }),DispatcherPriority.Background);

    }

    private void allBox_Loaded(object sender, RoutedEventArgs e)
    {
      // SelectEntry and SelectAll update this box after they change tags.
      allBox = sender as CheckBox;
    }
    private void GrdCt_KeyUp(object sender, KeyEventArgs e)
    {
      var grid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;

      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        if (e.Key == Key.A) SelectAll(grid, true);
        if (e.Key == Key.U) SelectAll(grid, false);
      }

      // Space toggles only when no modifier key is held.
      if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space) SelectEntry(grid);
    }

    private void SelectEntry(Infragistics.Windows.DataPresenter.XamDataGrid grid)
    {
      if (grid.ActiveRecord is Infragistics.Windows.DataPresenter.DataRecord attRecord && attRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
      {
        var selectedRow = attRecord.DataItem as DataRowView;

        // Example: a row tagged true becomes false, so the else branch runs. If other rows still
        // have tag 1, the header becomes indeterminate; otherwise it becomes unchecked.
        var select = !(bool)selectedRow["tag"];
        selectedRow["tag"] = select;

        if (select)
        {
          // This searches the whole underlying table, not only the rows the view shows.
          var rows = selectedRow.DataView.Table.Select("tag = 0");
          if (rows.Any()) allBox.IsChecked = null;
          else allBox.IsChecked = true;
        }
        else
        {
          var rows = selectedRow.DataView.Table.Select("tag = 1");
          if (rows.Any()) allBox.IsChecked = null;
          else allBox.IsChecked = false;
        }
      }
    }
    private void SelectAll(Infragistics.Windows.DataPresenter.XamDataGrid grid, bool tag)
    {
      for (int i = 0; i < grid.Records.Count; i++)
      {
        var attRecord = grid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
        var selectedRow = attRecord.DataItem as DataRowView;
        selectedRow["tag"] = tag;
      }
      if (allBox != null) allBox.IsChecked = tag;
    }
    private void chkSelect_Click(object sender, RoutedEventArgs e)
    {
      var chk = sender as CheckBox;
      var dv = GrdCt.DataSource as DataView;

      // An indeterminate (null) state counts as unchecked.
      bool check = chk.IsChecked == true ? true : false;
      foreach (DataRowView item in dv)
      {
        item["tag"] = check;
      }
    }
    private void grdMain_OnOk(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

  }
}
