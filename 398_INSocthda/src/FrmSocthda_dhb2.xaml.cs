/*
 * Presents a grid of rows from a DataView whose boolean chon column the user ticks, and ties each
 * tick to sl_hd: ticking copies sl_con_lai into sl_hd and unticking sets it to 0, whether done by
 * Space, Ctrl+A, Ctrl+U, the header checkbox or the Dhb2CheckBox cell editor. Bulk selection
 * honours active grid filters and skips rows whose status2 is "2". On OK, ticked rows with nonzero
 * sl_hd, or with loai_vt "81", become SelectedRows, renumbered by item and sorted only when they
 * span more than one so_ct. An sl_hd above sl_con_lai asks for confirmation rather than blocking.
 * CheckChon is fetched in the Loaded handler, which the selection methods rely on.
 */
using System;
using static DalnoLio.DataExtensions;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmVoucherLib;
using JalroTra;
using static JalroTra.Sys;

namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmSocthda_dhb2.xaml
    /// </summary>
    public partial class FrmINSocthda_dhb2 : JalroTra.Form
    {
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Value is true only when every row in the view has chon ticked, including rows that bulk
        /// selection skips.
        /// </summary>
        private CodeValueBindingObject CheckChon;
        public DataRowView[] SelectedRows;

        public FrmINSocthda_dhb2()
        {
            this.InitializeComponent();

            FieldCollection fields = GrdPx.FieldLayouts[0].Fields;
            if (StartUpTrans.M_QL_LOT_CK != "1")
                fields["lot_nbr"].Visibility = Visibility.Collapsed;

            if (StartUpTrans.M_LAN == "V")
            {
                fields["ten_kh2"].Visibility = Visibility.Collapsed;
                fields["ten_vt2"].Visibility = Visibility.Collapsed;
            }
            else
            {
                fields["ten_kh"].Visibility = Visibility.Collapsed;
                fields["ten_vt"].Visibility = Visibility.Collapsed;
            }
        }

        private void FrmINSocthda_dhb2_PN_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Option.M_MA_NT0);
            CheckChon = (CodeValueBindingObject)this.FindResource("CheckChon");

            if (GrdPx.Records.Count == 0) return;

            GrdPx.Focus();
            GrdPx.ActiveRecord = GrdPx.Records[0];

            var source = GrdPx.DataSource as DataView;

            CheckChon.Value = !source.Cast<DataRowView>().Any(x => (bool)x["chon"] == false);
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            GrdPx.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            var source = GrdPx.DataSource as DataView;

            // Rows with loai_vt "81" pass even when sl_hd is 0; other ticked rows need a nonzero
            // sl_hd.
            SelectedRows = source.Cast<DataRowView>().Where(x => (bool)x["chon"] && (x["loai_vt"].ToString().Trim() == "81" || x["sl_hd"].ToDec() != 0)).ToArray();
            // Each item's rows take the stt of its first selected row in view order, so same-item
            // rows share one stt before any sorting.
            var tmp = SelectedRows.GroupBy(a => new { ma_vt = a["ma_vt"].ToString().Trim() })
                                            .Select(b => new
                                            {
                                                ma_vt = b.Key.ma_vt,
                                                stt = Convert.ToInt32(b.First()["stt"])
                                            ,
                                            }).ToArray();
            foreach (DataRowView row in SelectedRows)
            {
                var t = tmp.FirstOrDefault(x => x.ma_vt == row["ma_vt"].ToString().Trim());
                if (t == null)
                {
                    continue;
                }
                row["stt"] = t.stt;
            }

            // The comparison upper-cases and trims so_ct, so "x1 " and "X1" count as one; with a
            // single so_ct the view order is kept.
            if (SelectedRows.Select(x => x["so_ct"].ToString().ToUpper().Trim()).Distinct().Count() > 1)
                SelectedRows = SelectedRows.OrderBy(x => Convert.ToInt32(x["stt"])).ThenBy(x => x["ma_vt"].ToString()).ThenBy(x => x["so_ct"].ToString()).ToArray();

            var xx = SelectedRows.FirstOrDefault(x => x["sl_hd"].ToDec() > x["sl_con_lai"].ToDec());
            if (xx != null)
            {
                // Answering anything but Yes leaves the dialog open with the stt values already
                // rewritten; Yes closes it with the over-quantity rows included.
                if (ExMessageBox.Show(938, $"Số lượng xuất hóa đơn vượt quá số lượng còn lại của đơn hàng. Có chắc chắn xuất không?",
                    MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
                    return;
            }
                
            DialogResult = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        SelectOne();
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }

        private void SelectAll(bool tag)
        {
            if (GrdPx.Records.Count == 0) return;

            var source = GrdPx.DataSource as DataView;


            // True when any field filter of the default layout has at least one condition; only
            // then are filtered-out records skipped.
            var applyFilter = GrdPx.DefaultFieldLayout.RecordFilters.Select(x => x.Conditions.Count()).Sum() > 0;//Có kích hoạt tìm kiếm ở lưới

            foreach (DataRecord dataRecord in GrdPx.Records)
            {
                if (dataRecord == null || dataRecord.DataItem == null) continue;
                if (applyFilter && dataRecord.IsFilteredOut.Value) continue;
                var row = dataRecord.DataItem as DataRowView;
                // Rows with status2 "2" keep their chon and sl_hd, so CheckChon stays false after
                // Ctrl+A if any of them is unticked.
                if (row["status2"].ToString().Trim() == "2") continue;
                row["chon"] = tag;
                if (tag)
                    dataRecord.Cells["sl_hd"].Value = dataRecord.Cells["sl_con_lai"].Value;
                else
                    dataRecord.Cells["sl_hd"].Value = 0;
            }

            // Commits the ticks and sl_hd values on the table, marking the rows Unchanged.
            source.Table.AcceptChanges();
            CheckChon.Value = !source.Cast<DataRowView>().Any(x => (bool)x["chon"] == false);
        }

        private void SelectOne()
        {
            if (GrdPx.ActiveRecord == null) return;
            var row = GrdPx.ActiveRecord as DataRecord;
            if (row == null || row.DataItem == null || row is FilterRecord) return;

            var rowData = row.DataItem as DataRowView;
            // Rows with status2 "2" cannot be toggled one by one either.
            if (rowData["status2"].ToString().Trim() == "2") return;

            rowData.BeginEdit();
            bool tag = (bool)rowData["chon"];
            rowData["chon"] = !tag;
            // tag is the old value: a row going from unticked to ticked gets sl_hd = sl_con_lai,
            // e.g. 7, and one being unticked gets 0.
            if (!tag) row.Cells["sl_hd"].Value = row.Cells["sl_con_lai"].Value;
            else row.Cells["sl_hd"].Value = 0;

            rowData.EndEdit();

            var source = GrdPx.DataSource as DataView;
            CheckChon.Value = !source.Cast<DataRowView>().Any(x => (bool)x["chon"] == false);
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            // An indeterminate (null) state counts as unticking.
            SelectAll(chk.IsChecked == true);
        }
    }

    /// <summary>
    /// Cell editor that keeps sl_hd in step with its own tick: when the user changes it while
    /// editing and enabled, it writes sl_con_lai or 0 into the sl_hd cell of the DataRecord it is
    /// bound to; any exception is swallowed so the editor's change still stands.
    /// </summary>
    public class Dhb2CheckBox : XamCheckEditor
    {
        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);

            try
            {
                // Value changes made outside edit mode or while disabled leave sl_hd untouched.
                if (this.IsInEditMode == false) return;
                if (this.IsEnabled == false) return;
                var record = DataContext as DataRecord;

                if (record == null) return;

                if (this.IsChecked == true)
                    record.Cells["sl_hd"].Value = record.Cells["sl_con_lai"].Value;
                else
                    record.Cells["sl_hd"].Value = 0;
            }
            catch (Exception) { }
        }
    }
}
