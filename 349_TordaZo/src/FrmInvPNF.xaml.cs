/*
 * A dialog that shows one voucher header (table 0) and its detail lines (table 1) from a DataSet
 * supplied by the caller. The user picks a supplier code and item codes, and the dialog accepts
 * only after validation. DataSource must be set before Form_Loaded runs, because loading reads
 * ds.Tables[0] and ds.Tables[1] directly. Choosing an item code in the grid copies that item's
 * attributes into the row, and leaving the supplier box copies the supplier names into the header
 * row.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;

namespace TordaZo
{
    /// <summary>
    /// Interaction logic for FrmInvPNF.xaml
    /// </summary>
    public partial class FrmInvPNF : Form
    {
        /// <summary>
        /// Backs DataSource and is null until a caller assigns it, so Form_Loaded would throw if
        /// the form loads first.
        /// </summary>
        private DataSet ds;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject Voucher_Ma_nt0;
        public FrmInvPNF()
        {
            InitializeComponent();
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // True only when StartupBase.M_LAN equals "V" exactly, since string Equals is
            // case-sensitive.
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");

            if (!StartupBase.IsVie)
            {
                Title = "Invoice";
            }
        }

        public DataSet DataSource
        {
            get { return ds; }
            set { ds = value; }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty header table skips binding, sorting and focus entirely, leaving the grids
            // unbound.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            // Takes stt_rec from the first row of the header's DefaultView, so any sort or filter
            // on that view decides which row is used.
            Ult.ReorderSttrec0(ds.Tables[0].DefaultView[0]["stt_rec"].ToString(), ds.Tables[1]);

            grdMain.DataContext = ds.Tables[0].DefaultView;
            GrdCt.DataSource = ds.Tables[1].DefaultView;
            // The sort is set on the same view the grid is bound to, so the grid shows rows
            // ordered by ngay_ct0, then so_seri0, so_ct0 and stt_rec0.
            ds.Tables[1].DefaultView.Sort = "ngay_ct0,so_seri0,so_ct0,stt_rec0";

            Voucher_Ma_nt0.Text = ds.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Value is true only when the header's ma_nt matches StartupBase.M_MA_NT0 character
            // for character.
            Voucher_Ma_nt0.Value = ds.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

            // Background priority runs the focus request after the higher-priority loading work
            // queued on the dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtMa_kh.IsFocus = true;
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An invalid form returns without touching DialogResult.
            if (!checkValid())
            {
                return;
            }
            DialogResult = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message and moves focus
        /// to the offending control.
        /// </summary>
        public bool checkValid()
        {
            if (string.IsNullOrEmpty(txtMa_kh.Text))
            {
                Ult.Msg.Show(2, "Chưa vào mã nhà cung cấp!");
                txtMa_kh.IsFocus = true;
                return false;
            }

            if (txtMa_kh.RowResult == null)
            {
                Ult.Msg.Show(3, "Mã nhà cung cấp không hợp lệ!");
                txtMa_kh.IsFocus = true;
                return false;
            }

            // For voucher code PN3 the supplier check alone is enough, and item codes in the grid
            // are not required.
            if (Imex.Ma_ct == "PN3")
            {
                return true;
            }

            // Only the first record with an empty or null ma_vt is reported and activated.
            foreach (Infragistics.Windows.DataPresenter.DataRecord record in GrdCt.Records)
            {
                var cells = record.Cells;

                var cell = cells["ma_vt"];
                // kiểm tra ma_vt trống
                if ((cell.Value == null) || string.IsNullOrEmpty(cell.Value.ToString()))
                {
                    Ult.Msg.Show(1, "Chưa vào mã vật tư!");
                    GrdCt.ActiveCell = cell;
                    GrdCt.Focus();
                    return false;
                }
            }

            return true;
        }

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            var cells = e.Cell.Record.Cells;
            // Without an active cell, no lookup runs and the row stays unchanged.
            if (GrdCt.ActiveCell == null)
            {
                return;
            }

            switch (e.Cell.Field.Name)
            {
                case "ma_vt":

                    if (e.Editor.Value == null)
                    {
                        return;
                    }

                    var autoCompleteControl2 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(
                        e.Editor as ControlHostEditor);

                    // SearchInit resolves the typed code, and a null RowResult afterwards means no
                    // match, so no fields are copied.
                    autoCompleteControl2.SearchInit();

                    var drv2 = autoCompleteControl2.RowResult;

                    if (autoCompleteControl2.RowResult == null) return;

                    var rowView = e.Cell.Record.DataItem as DataRowView;
                    var table = rowView.Row.Table;

                    var xLoai_vt = autoCompleteControl2.RowResult["loai_vt"].ToString().Trim();

                    rowView["loai_vt"] = xLoai_vt;
                    rowView["ten_vt"] = autoCompleteControl2.RowResult["ten_vt"];
                    rowView["ten_vt2"] = autoCompleteControl2.RowResult["ten_vt2"];
                    rowView["dvt"] = autoCompleteControl2.RowResult["dvt"];
                    rowView["tk_vt"] = autoCompleteControl2.RowResult["tk_vt"];
                    rowView["vt_ton_kho"] = autoCompleteControl2.RowResult["vt_ton_kho"];
                    rowView["gia_ton"] = autoCompleteControl2.RowResult["gia_ton"];
                    // drv2 is the same RowResult, so the row's warehouse comes from the item's
                    // ma_kho_def.
                    rowView["ma_kho_i"] = drv2["ma_kho_def"];
                    rowView["sua_tk_vt"] = autoCompleteControl2.RowResult["sua_tk_vt"];

                    // Đơn vị tính ở danh mục vật tư
                    if (table.Columns.Contains("dmvt_dvt"))
                    {
                        rowView["dmvt_dvt"] = autoCompleteControl2.RowResult["dvt"];
                    }
                    break;
            }
        }

        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh.RowResult == null)
            {
                return;
            }
            // Names are trimmed and written to the first header row of the view, and only when the
            // supplier code resolved.
            ds.Tables[0].DefaultView[0]["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ds.Tables[0].DefaultView[0]["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
        }


    }
}
