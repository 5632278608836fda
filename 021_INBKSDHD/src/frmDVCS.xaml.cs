using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Infragistics.Windows.DataPresenter;
using System.Data;

namespace INBKSDHD
{
    /// <summary>
    /// Interaction logic for frmDvcs.xaml
    /// </summary>
    public partial class frmDvcs : JalroTra.Form
    {
        CheckBox allBox;
        public frmDvcs()
       {
           InitializeComponent();
           Dispatcher.BeginInvoke(new Action(() =>
           {
               if (JalroTra.StartupBase.M_LAN != "V")
                 {
                     Field field = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                     field.Visibility = Visibility.Hidden;
                     field.Width = new FieldLength(0);

                     field = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                     field.Visibility = Visibility.Visible;
                     field.Width = new FieldLength(225);
                 }
               if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[0];
               GrdCt.Focus();
           }), System.Windows.Threading.DispatcherPriority.Background);
       }

        #region "procedure"
        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            allBox = sender as CheckBox;
        }
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(grid, true);
                if (e.Key == Key.U) SelectAll(grid, false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space) SelectEntry(grid);
        }
        private void SelectEntry(XamDataGrid grid)
        {
            DataRecord record = grid.ActiveRecord as DataRecord;

            if (record == null || record.RecordType != RecordType.DataRecord) return;
            DataRowView dv = record.DataItem as DataRowView;
            bool tag = !(bool)dv["tag"];
            dv["tag"] = tag;
            if (tag)
            {
                DataRow[] rows = dv.DataView.Table.Select("tag = 0");
                if (rows.Any()) allBox.IsChecked = null;
                else allBox.IsChecked = true;
            }
            else
            {
                DataRow[] rows = dv.DataView.Table.Select("tag = 1");
                if (rows.Any()) allBox.IsChecked = null;
                else allBox.IsChecked = false;
            }
        }
        
        private void SelectAll(XamDataGrid grid, bool tag)
        {
            for (int i = 0; i < grid.Records.Count; i++)
            {
                DataRecord record = grid.Records[i] as DataRecord;
                DataRowView dv = record.DataItem as DataRowView;
                dv["tag"] = tag;
            }
            if (allBox != null) allBox.IsChecked = tag;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkAll = sender as CheckBox;
            DataView dv = GrdCt.DataSource as DataView;
            bool check = checkAll.IsChecked.GetValueOrDefault();
            foreach (DataRowView drv in dv) drv["tag"] = check;
        }
        #endregion

        #region "event"
        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {   
            DialogResult = true;
        }
        #endregion
    }
}
