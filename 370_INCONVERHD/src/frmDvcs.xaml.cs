/*
 * Dialog listing units in a grid, where each row has a boolean "tag" column that marks it as
 * selected. A header check box, captured when it loads, shows whether all rows, none of them or
 * only some are tagged. Rows can be tagged with the keyboard (Ctrl+A, Ctrl+U, Space) or with the
 * header check box. OK closes the dialog with a true result, and the caller reads the tags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Data;


namespace INCONVERHD
{
	/// <summary>
	/// Interaction logic for frmDvcs.xaml
	/// </summary>
	public partial class frmDvcs : JalroTra.Form
	{
        private CheckBox allBox;
		public frmDvcs()
		{
			InitializeComponent();
			SysFunc.LoadIcon(this);
            // Runs at Background priority so that the grid's field layouts and records exist
            // before they are changed. For any language other than "V", the second name column is
            // shown in place of the first.
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                if (StartupBase.M_LAN != "V")
                {
                    Field field = GrdCt.FieldLayouts[0].Fields["ten_dvcs"];
                    field.Visibility = Visibility.Hidden;
                    field.Width = new FieldLength(0d);
                    field = GrdCt.FieldLayouts[0].Fields["ten_dvcs2"];
                    field.Visibility = Visibility.Visible;
                    field.Width = new FieldLength(225d);
                }
                if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[0];
                GrdCt.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background, null);
		}


		#region Events

		#region Methods

        #region Others

        /// <summary>
        /// Keeps the header check box so the selection methods can update it; SelectEntry expects
        /// it to be set by then.
        /// </summary>
        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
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
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Space) SelectEntry(grid);
            }
        }

        /// <summary>
        /// Flips the active row's tag, then sets the header box from the whole table. With three
        /// rows of which two are tagged, tagging the third leaves no "tag = 0" rows, so the header
        /// becomes true; untagging one instead leaves a mix, so it becomes null, which shows as
        /// indeterminate.
        /// </summary>
        private void SelectEntry(Infragistics.Windows.DataPresenter.XamDataGrid grid)
        {
            var record = grid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            var row = record.DataItem as DataRowView;
            var tag = !(bool)row["tag"];
            row["tag"] = tag;
            if (tag)
            {
                var rows = row.DataView.Table.Select("tag = 0");
                if (rows.Any()) allBox.IsChecked = null;
                else allBox.IsChecked = true;
            }
            else
            {
                var rows = row.DataView.Table.Select("tag = 1");
                if (rows.Any()) allBox.IsChecked = null;
                else allBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Walks the grid's top-level records and writes the same tag into each underlying row.
        /// </summary>
        private void SelectAll(Infragistics.Windows.DataPresenter.XamDataGrid grid, bool tag)
        {            
                for (var i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    var dr = record.DataItem as DataRowView;
                    dr["tag"] = tag;
                }
                if (allBox != null) allBox.IsChecked = tag;
        }

        /// <summary>
        /// Applies the header box state to every row the bound DataView enumerates; a null state
        /// counts as false.
        /// </summary>
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            var dt = GrdCt.DataSource as DataView;
            bool tag = (chk.IsChecked == true) ? true : false;
            foreach (DataRowView dr in dt)
                dr["tag"] = tag;
        }

		private void grdMain_OnOk(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}


		#endregion
		#endregion
		#endregion
	}
}
