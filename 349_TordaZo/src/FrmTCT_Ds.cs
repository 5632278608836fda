/*
 * Lets the user pick invoices from GrdCt, whose DataView source is set elsewhere, and hands the
 * picks back in tblSel when OK sets DialogResult true. For most voucher types rows are ticked
 * through a bool "chon" column with Space, Ctrl+A and Ctrl+U. For "PNF" and "HD5" that column is
 * hidden, those keys do nothing and the single active record is the pick. Callers read tblSel only
 * after a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;

namespace TordaZo
{
    /// <summary>
    /// TCT Danh sách Hóa đơn đại diện
    /// </summary>
    public partial class FrmTCT_Ds : Form
    {
        CodeValueBindingObject Voucher_Ma_nt0; 

        public FrmTCT_Ds()
        {
            InitializeComponent();
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = JalroTra.StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Value = true;

            this.WindowState = WindowState.Maximized;

            if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5")
            {
                this.GrdCt.FieldLayouts[0].Fields["chon"].Visibility = Visibility.Collapsed;
            }
        }

        private void FrmTCT_Ds_Loaded(object sender, RoutedEventArgs e)
        {
            // Do focus sau khong can doi den tab layout khi object ve xong, vi DataContext gan sau , khi dkien *.IsFocus = true; se ko tac dung
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Deferred to Background priority so the records exist; activating the first one
                // gives Space a row to toggle straight away.
                if (this.GrdCt.Records.Count > 0)
                {
                    this.GrdCt.ActiveRecord = this.GrdCt.Records[0];
                }

                this.GrdCt.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal DataTable tblSel;

        // Load hoa don dai dien
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An empty pick keeps the dialog open with message 123, and tblSel is only assigned
            // after at least one row is found, so CopyToDataTable never sees an empty array.
            DataRow[] lstSelRow = GetSelectedRecords();

            if (lstSelRow.Length == 0)
            {
                Ult.Msg.Show(123, "Chưa chọn hóa đơn!");
                return;
            }

            tblSel = lstSelRow.CopyToDataTable();
            this.DialogResult = true;
        }

        private DataRow[] GetSelectedRecords()
        {
            // Commits a pending cell edit first, so a checkbox ticked just before OK is already
            // written to its row.
            this.GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataView dv = this.GrdCt.DataSource as DataView;

            if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5")
            {
                // No active record, an unbound one or the filter row yields an empty array rather
                // than an exception.
                if (this.GrdCt.ActiveRecord == null) return new DataRow[0];
                DataRecord record = this.GrdCt.ActiveRecord as DataRecord;
                if (record == null || record.DataItem == null || record is FilterRecord) return new DataRow[0];
                DataRowView row = record.DataItem as DataRowView;
                return new DataRow[] { row.Row };
            }

            // Every row in the DataView with chon true is taken, including rows the grid filter
            // hides; a DBNull chon value makes the cast throw.
            return dv.Cast<DataRowView>().Where(x => (bool)x["chon"]).Select(a => a.Row).ToArray();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Only Space with no modifier, and Ctrl+A or Ctrl+U with Ctrl alone, are handled;
            // combinations such as Ctrl+Shift+A do nothing here.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space: SelectOne(); break;

                    default: break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Xử lý chọn tất cả
        /// </summary>
        private void SelectAll(bool tag)
        {
            if (this.GrdCt.Records.Count == 0) return;

            if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5") return;

            // Unlike OK, which reads the whole DataView, Ctrl+A and Ctrl+U touch only records that
            // pass the grid's current filter.
            IEnumerable<DataRecord> lst = this.GrdCt.RecordManager.GetFilteredInDataRecords();

            foreach (var record in lst)
            {
                DataRowView row = record.DataItem as DataRowView;
                row["chon"] = tag;
            }
        }

        /// <summary>
        /// Xử lý chọn hàng hiện hành
        /// </summary>
        private void SelectOne()
        {
            if (this.GrdCt.ActiveRecord == null) return;

            if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5") return;

            DataRecord record = this.GrdCt.ActiveRecord as DataRecord;
            if (record == null || record.DataItem == null || record is FilterRecord) return;

            DataRowView row = record.DataItem as DataRowView;
            bool check = (bool)row["chon"];

            // Toggles the stored value, so pressing Space twice restores it.
            row["chon"] = !check;
        }
    }
}
