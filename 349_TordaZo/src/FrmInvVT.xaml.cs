/*
 * Dialog form that edits a header row from table 0 and detail lines from table 1 of a DataSet
 * assigned through DataSource before loading; table 2 is also passed to Ult.ReorderSttrec0. When
 * Imex.Ma_ct is "PN3", the item columns are hidden and the item-code check is skipped. Editing
 * ma_vt in the grid copies item fields from the autocomplete's matched row into that detail line.
 * Leaving txtMa_kh copies the names into the header. OK sets DialogResult true only after
 * checkValid succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Windows;
using System.Windows.Threading;
using JalroTra.ControlLib;

namespace TordaZo
{
    public partial class FrmInvVT : Form
    {
        DataSet ds;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject Voucher_Ma_nt0;

        public DataSet DataSource
        {
            get { return ds; }
            set { ds = value; }
        }

        public FrmInvVT()
        {
            InitializeComponent();

            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");

            if (!StartupBase.IsVie)
            {
                Title = "Invoice";
            }

            // This is checked once, in the constructor, so a later change to Imex.Ma_ct does not
            // show these fields again.
            if (Imex.Ma_ct == "PN3")
            {
                GrdCt.FieldLayouts[0].Fields["ma_vt"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["ten_vt"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["dvt"].Visibility = Visibility.Collapsed;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (ds.Tables[0].Rows.Count == 0)
                return;

            // This runs before binding, using the header's stt_rec, and receives both detail
            // tables 1 and 2.
            Ult.ReorderSttrec0(ds.Tables[0].DefaultView[0]["stt_rec"].ToString(), ds.Tables[1],ds.Tables[2]);

            grdMain.DataContext = ds.Tables[0].DefaultView;
            GrdCt.DataSource = ds.Tables[1].DefaultView;
            // Detail lines are ordered by ngay_ct0, then so_seri0, then so_ct0, with stt_rec0 as
            // the final tie-breaker.
            ds.Tables[1].DefaultView.Sort = "ngay_ct0,so_seri0,so_ct0,stt_rec0";

            Voucher_Ma_nt0.Text = ds.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = ds.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

            Dispatcher.BeginInvoke(new Action(() => { this.txtMa_kh.IsFocus = true; }), DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!checkValid())
                return;

            DialogResult = true;
        }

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

            // For PN3 the ma_vt column is hidden, so rows without an item code are accepted.
            if (Imex.Ma_ct == "PN3") return true;
            // The loop stops at the first record whose ma_vt cell is null or empty, then activates
            // that cell and focuses the grid so the user lands on it.
            foreach (DataRecord record in GrdCt.Records)
            {
                Cell Cm = record.Cells["ma_vt"];
                if (Cm.Value == null || string.IsNullOrEmpty(Cm.Value.ToString()))
                {
                    Ult.Msg.Show(1, "Chưa vào mã vật tư!");
                    GrdCt.ActiveCell = Cm;
                    GrdCt.Focus();
                    return false;
                }
            }
            return true;
        }


        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            IEnumerable cells = e.Cell.Record.Cells;

            // An edit that ends while no cell is active is ignored.
            if (GrdCt.ActiveCell == null) return;
            switch (e.Cell.Field.Name)
            {
                case "ma_vt":
                    {
                        // An empty editor value leaves the row's other fields untouched.
                        if (e.Editor.Value == null) return;

                        // RowResult is read only after SearchInit runs on the autocomplete
                        // control. A null result means no match, and in that case the row is left
                        // as it is.
                        var txt = (e.Editor as ControlHostEditor).GetAutoCompleteControl();
                        txt.SearchInit();
                        DataRow drTemp = txt.RowResult;

                        if (txt.RowResult == null) return;

                        // Writes go through the DataRowView bound to the grid record, so they land
                        // in ds.Tables[1].
                        var drv = e.Cell.Record.DataItem as DataRowView;
                        DataTable dt = drv.Row.Table;

                        string loai_vt = txt.RowResult["loai_vt"].ToString().Trim();
                        drv["loai_vt"] = loai_vt;
                        drv["ten_vt"] = txt.RowResult["ten_vt"];
                        drv["ten_vt2"] = txt.RowResult["ten_vt2"];
                        drv["dvt"] = txt.RowResult["dvt"];
                        drv["tk_vt"] = txt.RowResult["tk_vt"];
                        drv["vt_ton_kho"] = txt.RowResult["vt_ton_kho"];
                        drv["gia_ton"] = txt.RowResult["gia_ton"];
                        // drTemp is the same RowResult, so ma_kho_i takes ma_kho_def from the
                        // matched row.
                        drv["ma_kho_i"] = drTemp["ma_kho_def"];
                        drv["sua_tk_vt"] = txt.RowResult["sua_tk_vt"];
                        // Only dmvt_dvt and tk_nvl are guarded by Columns.Contains. Each column
                        // assigned above must exist in the detail table, or the DataRowView
                        // indexer throws.
                        if (dt.Columns.Contains("dmvt_dvt")) drv["dmvt_dvt"] = txt.RowResult["dvt"];
                        if (dt.Columns.Contains("tk_nvl")) drv["tk_nvl"] = txt.RowResult["tk_nvl"];
                    }
                    break;
            }
        }

        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_kh.RowResult == null)
                return;

            // Copies the trimmed ten_kh and ten_kh2 of the matched row into the single header row.
            ds.Tables[0].DefaultView[0]["ten_kh"] = this.txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ds.Tables[0].DefaultView[0]["ten_kh2"] = this.txtMa_kh.RowResult["ten_kh2"].ToString().Trim();

        }
    }
}
