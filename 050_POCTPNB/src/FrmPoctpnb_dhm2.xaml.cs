/*
 * Dialog listing order lines in GrdPx so the user can tick rows (column chon) and set quantities
 * sl_pn, returning the ticked rows with nonzero sl_pn in SelectedRows. Space toggles the active
 * row, Ctrl+A and Ctrl+U tick or untick every unfiltered row, and the header checkbox does the
 * same through chkSelect_Click. Ticking fills sl_pn with sl_con_lai and unticking sets it to 0;
 * rows whose status2 is "2" are never changed. CheckChon is recomputed after every change to show
 * whether all rows are ticked. The caller reads SelectedRows once DialogResult is true.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using static DalnoLio.Sys;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnb_dhm2.xaml
    /// </summary>
    public partial class FrmPoctpnb_dhm2
    {
        /// <summary>
        /// Resource whose Value is true when the voucher currency equals the base currency.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Header-checkbox state: true only when no row has chon false.
        /// </summary>
        private CodeValueBindingObject CheckChon;
        /// <summary>
        /// Filled on OK; within one ma_vt all rows carry the same stt.
        /// </summary>
        public DataRowView[] SelectedRows;
        public FrmPoctpnb_dhm2()
        {
            InitializeComponent();
            var fields = GrdPx.FieldLayouts[0].Fields;
            // The lot column is hidden unless M_QL_LOT_CK is "1".
            if (StartUpTrans.M_QL_LOT_CK != "1") fields["lot_nbr"].Visibility = Visibility.Collapsed;
            // "V" hides the ten_kh2 and ten_vt2 columns; any other M_LAN hides ten_kh and ten_vt.
            if (StartupBase.M_LAN == "V")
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

        private void FrmPoctpnb_dhm2_PN_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = FindResource("Voucher_Ma_nt0") as CodeValueBindingObject;
            // The currency comes from the first row of the default view of DsTrans table 0.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(DalnoLio.Sys.Option.M_MA_NT0);
            CheckChon = FindResource("CheckChon") as CodeValueBindingObject;
            // With no records the grid gets no focus and CheckChon keeps its resource value.
            if (GrdPx.Records.Count == 0) return;
            GrdPx.Focus();
            GrdPx.ActiveRecord = GrdPx.Records[0];
            var view1 = GrdPx.DataSource as DataView;
            // The (bool) cast needs chon to be non-null in every row.
            CheckChon.Value = !view1.Cast<DataRowView>().Any((x => !(bool)x["chon"]));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Commits a pending cell edit so a typed sl_pn is in the DataView before rows are
            // read.
            GrdPx.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var view1 = GrdPx.DataSource as DataView;
            SelectedRows = view1.Cast<DataRowView>().Where((x => (bool)x["chon"] && x["sl_pn"].ToDec() != 0)).ToArray();// Chỉ lấy những bảng có sl nhập != 0
            // Each ma_vt takes the stt of its first selected row: rows (X, stt 3), (Y, stt 5), (X,
            // stt 7) leave the third row with stt 3.
            var groups = SelectedRows.GroupBy(a => new { ma_vt = a["ma_vt"].ToString().Trim() }).Select(b => new { b.Key.ma_vt, stt = Convert.ToInt32(b.First()["stt"]) }).ToArray();
            foreach (var row in SelectedRows)
            {
                var group = groups.FirstOrDefault(x => x.ma_vt == row["ma_vt"].ToString().Trim());
                if (group == null) continue;
                row["stt"] = group.stt;
            }
            // Có nhiều phiếu khác nhau => sắp xếp theo số hóa đơn
            if (SelectedRows.Select(x => x["so_ct"].ToString().ToUpper().Trim()).Distinct().Count() > 1)
                SelectedRows = SelectedRows.OrderBy(x => Convert.ToInt32(x["stt"])).ThenBy(x => x["ma_vt"].ToString()).ThenBy(x => x["so_ct"].ToString()).ToArray();
            // Only the first row whose sl_pn exceeds sl_con_lai triggers one confirmation; on No
            // the dialog stays open, but SelectedRows and the rewritten stt values are already
            // set.
            var xx = SelectedRows.FirstOrDefault(x => x["sl_pn"].ToDec() > x["sl_con_lai"].ToDec());
            if (xx != null)
            {
                var ma_vt = xx["ma_vt"].ToString().Trim();
                if (ExMessageBox.Show(939, "Số lượng nhập mua vượt quá số lượng còn lại của đơn hàng. Có chắc chắn nhập không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes) return;
            }
            DialogResult = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // The checks are independent: Space acts only with no modifier, A and U only with
            // Control alone.
            if (Keyboard.Modifiers == ModifierKeys.None)
                switch (e.Key)
                {
                    case Key.Space:
                        SelectOne();
                        break;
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
            var view = GrdPx.DataSource as DataView;
            // Kiểm tra xem có buil filter hay không. Nếu có thì bỏ qua những dòng bị lọc
            bool hasBuildFilter = GrdPx.DefaultFieldLayout.RecordFilters.Select(x => x.Conditions.Count()).Sum() > 0;
            foreach (DataRecord row in GrdPx.Records)
            {
                if (row == null || row.DataItem == null) continue;
                if (hasBuildFilter && row.IsFilteredOut.Value) continue;
                var dRow = row.DataItem as DataRowView;
                // Rows with status2 "2" keep both chon and sl_pn.
                if (dRow["status2"].ToString().Trim() == "2") continue;// Những chứng từ cấp 2 không được phép sửa
                dRow["chon"] = tag;
                if (tag)
                    row.Cells["sl_pn"].Value = row.Cells["sl_con_lai"].Value;
                else
                    row.Cells["sl_pn"].Value = 0;
            }
            // Commits the edits for the whole table, so every row's RowState becomes Unchanged.
            view.Table.AcceptChanges();
            CheckChon.Value = !view.Cast<DataRowView>().Any((x => !(bool)x["chon"]));
        }

        private void SelectOne()
        {
            if (GrdPx.ActiveRecord == null) return;
            var row = GrdPx.ActiveRecord as DataRecord;
            // Filter-row and null-data records cannot be toggled.
            if (row == null || row.DataItem == null || row is FilterRecord) return;
            var dRow = row.DataItem as DataRowView;
            if (dRow["status2"].ToString().Trim() == "2") return;
            // BeginEdit and EndEdit group the chon toggle and the quantity write into one row
            // edit.
            dRow.BeginEdit();
            var isChon = (bool)dRow["chon"];
            dRow["chon"] = !isChon;
            // isChon is the state before the toggle, so a newly ticked row receives sl_con_lai and
            // a newly unticked row 0.
            if (!isChon) row.Cells["sl_pn"].Value = row.Cells["sl_con_lai"].Value; else row.Cells["sl_pn"].Value = 0;
            dRow.EndEdit();
            var view = GrdPx.DataSource as DataView;
            CheckChon.Value = !view.Cast<DataRowView>().Any((x => !(bool)x["chon"]));
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox's new state decides whether SelectAll ticks or unticks.
            var chk = (sender as CheckBox);
            SelectAll(chk.IsChecked.GetValueOrDefault());
        }
    }
}
