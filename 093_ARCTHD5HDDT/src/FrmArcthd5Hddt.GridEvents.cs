/*
 * Handles cell edits and keyboard commands on the detail grid GrdCt of a transaction form. When a
 * cell leaves edit mode, the handler branches on the field name and recomputes other cells of the
 * same record: foreign and local amounts from quantity, unit price and the rate in txtTy_gia, tax
 * amounts from the tax rate, and accounts or account names from auto-complete lookups. It then
 * refreshes totals through UpdateTotalHT. Price and amount edits call the same handler again for
 * the ma_thue_i cell, so the tax follows the new amount. The key handlers add, insert or delete
 * detail rows only while the form is in edit mode and is not an e-invoice, and a deletion removes
 * the row from table 1 of StartUpTrans.DsTrans.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra.ControlLib;
using LorlaNor;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;
using Infragistics.Windows.Editors;

namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt : FormTrans
    {
        #region GrdCt_PreviewEditModeEnded
        /// <summary>
        /// Runs for each finished cell edit and is also called directly with a built
        /// EditModeEndedEventArgs for the ma_thue_i cell, whose editor is taken from that cell's
        /// presenter. Exceptions are logged and not rethrown, so cells assigned before a failure
        /// keep their new values.
        /// </summary>
        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                var Record = e.Cell.Record;
                DataRowView dr = Record.DataItem as DataRowView;

                // Nothing is recalculated unless the form is editing, the grid has an active cell
                // and the bound row is not deleted.
                if (IsEditMode && GrdCt.ActiveCell != null && dr.Row.RowState != DataRowState.Deleted)
                {
                    string s = e.Cell.Field.Name;
                    switch (s)
                    {
                        // The account name columns are filled from the lookup row only when the
                        // box holds text; clearing the text blanks ten_tk_no.
                        case "tk_no":
                            AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txt.RowResult != null)
                            {
                                if (!txt.Text.Trim().Equals(""))
                                {
                                    Record.Cells["ten_tk_no"].Value = txt.RowResult["ten_tk"];    // có editor combo
                                    Record.Cells["ten_tk_no2"].Value = txt.RowResult["ten_tk2"];
                                }
                            }

                            if (txt.Text.Trim().Equals(""))
                                Record.Cells["ten_tk_no"].Value = "";
                            break;
                        // Worked example: gia_nt 12.5 and so_luong 4 give tien_nt2 50, rounded to
                        // M_ROUND_NT. With ty_gia 23000 and Chksua_tien unchecked, tien2 becomes
                        // Round(1150000, M_ROUND). With a zero rate the product is 0 and tien2
                        // just copies tien_nt2.
                        case "so_luong":
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal ty_gia = 0, gia_nt = 0, so_luong = 0, tien_nt2 = 0;
                                    gia_nt = ParseDecimal(Record.Cells["gia_nt"].Value);
                                    so_luong = ParseDecimal(Record.Cells["so_luong"].Value);
                                    ty_gia = txtTy_gia.nValue;

                                    // A zero quantity clears both unit prices and returns at once,
                                    // so amounts, tax and totals are not recomputed for this edit.
                                    if (so_luong == 0)
                                    {
                                        Record.Cells["gia_nt"].Value = 0;
                                        Record.Cells["gia"].Value = 0;
                                        return;
                                    }

                                    // If either factor is zero the amount cells keep their
                                    // previous values, but the tax pass below still runs.
                                    if (gia_nt * so_luong != 0)
                                    {
                                        tien_nt2 = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                                        Record.Cells["tien_nt2"].Value = tien_nt2;
                                        // A checked Chksua_tien means the local amount is typed by
                                        // hand, so tien2 is left alone.
                                        if (!Chksua_tien.IsChecked.Value)
                                            Record.Cells["tien2"].Value = tien_nt2 * ty_gia == 0 ? tien_nt2 : SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                        UpdateTotalHT();
                                    }
                                    // Re-entering for ma_thue_i recomputes thue_nt and thue from
                                    // the amounts just written, using the tax rate already in
                                    // thue_suati.
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(Record.Cells["ma_thue_i"], CellValuePresenter.FromCell(Record.Cells["ma_thue_i"]).Editor, true));
                                }
                            }
                            break;
                        // Same as the quantity branch, but with no early return on zero quantity.
                        // When the amount can be formed and Chksua_tien is unchecked, it also sets
                        // the local unit price gia to Round(gia_nt * ty_gia, M_ROUND). Totals are
                        // refreshed even when the product is zero.
                        case "gia_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal ty_gia = 0, gia_nt = 0, so_luong = 0, tien_nt2 = 0;
                                    gia_nt = ParseDecimal(Record.Cells["gia_nt"].Value);
                                    so_luong = ParseDecimal(Record.Cells["so_luong"].Value);
                                    ty_gia = txtTy_gia.nValue;

                                    if (gia_nt * so_luong != 0)
                                    {
                                        tien_nt2 = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                                        Record.Cells["tien_nt2"].Value = tien_nt2;
                                        if (!Chksua_tien.IsChecked.Value)
                                        {
                                            Record.Cells["gia"].Value = tien_nt2 * ty_gia == 0 ? tien_nt2 : SysFunc.Round(gia_nt * ty_gia, StartUpTrans.M_ROUND);
                                            Record.Cells["tien2"].Value = tien_nt2 * ty_gia == 0 ? tien_nt2 : SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                        }
                                    }
                                    UpdateTotalHT();
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(Record.Cells["ma_thue_i"], CellValuePresenter.FromCell(Record.Cells["ma_thue_i"]).Editor, true));
                                }
                            }
                            break;
                        // A local unit price typed directly sets tien2 to Round(gia * so_luong,
                        // M_ROUND) and touches no foreign-currency cell. For example, gia 287500
                        // and so_luong 4 give 1150000.
                        case "gia":
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal gia = 0, so_luong = 0;
                                    gia = ParseDecimal(Record.Cells["gia"].Value);
                                    so_luong = ParseDecimal(Record.Cells["so_luong"].Value);

                                    if (gia * so_luong != 0)
                                        Record.Cells["tien2"].Value = SysFunc.Round(gia * so_luong, StartUpTrans.M_ROUND);
                                    UpdateTotalHT();
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(Record.Cells["ma_thue_i"], CellValuePresenter.FromCell(Record.Cells["ma_thue_i"]).Editor, true));
                                }
                            }
                            break;
                        // Inside the txtTy_gia guard, the typed foreign amount is converted to
                        // tien2 and both tax values are derived. The steps after that guard run
                        // whenever the cell changed.
                        case "tien_nt2":
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal tien_tt = 0, tien_nt = 0, tien_tt1 = 0, thue_suat = 0;
                                    tien_nt = (e.Editor as NumericTextBox).nValue;
                                    tien_tt = txtTy_gia.nValue;
                                    thue_suat = ParseDecimal(Record.Cells["thue_suati"].Value);
                                    // Example: tien_nt 100, rate 23000 and thue_suati 10 give
                                    // tien2 2300000, thue 230000 and thue_nt 10. tien2 is
                                    // overwritten only when the result is positive, but the tax is
                                    // still computed from tien_tt1.
                                    tien_tt1 = SysFunc.Round(tien_tt * tien_nt, StartUpTrans.M_ROUND);
                                    if (tien_tt1 > 0)
                                    {
                                        Record.Cells["tien2"].Value = tien_tt1;
                                    }

                                    decimal gia_tri_thue = 0;
                                    decimal gia_tri_thue_nt = 0;
                                    gia_tri_thue = TinhThue(tien_tt1, thue_suat);
                                    Record.Cells["thue"].Value = SysFunc.Round(gia_tri_thue, StartUpTrans.M_ROUND);
                                    gia_tri_thue_nt = TinhThue(tien_nt, thue_suat);
                                    // When the currency equals the base currency M_ma_nt0, the
                                    // foreign tax rounds with local precision. Otherwise it uses
                                    // foreign precision.
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                        gia_tri_thue_nt = SysFunc.Round(gia_tri_thue_nt, StartUpTrans.M_ROUND);
                                    else
                                        gia_tri_thue_nt = SysFunc.Round(gia_tri_thue_nt, StartUpTrans.M_ROUND_NT);
                                    Record.Cells["thue_nt"].Value = gia_tri_thue_nt;
                                }
                                // In the base currency, the local amount and local tax are copied
                                // from the foreign ones, replacing the rate conversion.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    Record.Cells["tien2"].Value = Record.Cells["tien_nt2"].Value;
                                    Record.Cells["thue"].Value = Record.Cells["thue_nt"].Value;
                                }

                                // An empty editor is stored as 0 so the reads below see a number.
                                if (e.Editor.Value == null || (e.Editor.Value != null && e.Editor.Value.ToString().Trim() == "")) Record.Cells["tien_nt2"].Value = 0;
                                decimal tien_nt2 = ParseDecimal(Record.Cells["tien_nt2"].Value);
                                decimal so_luong = ParseDecimal(Record.Cells["so_luong"].Value);
                                decimal gia_nt = ParseDecimal(Record.Cells["gia_nt"].Value);
                                // The unit price is back-filled only when none was entered: gia_nt
                                // = Round(tien_nt2 / so_luong, M_ROUND_GIA), so 50 over 4 gives
                                // 12.5. With zero quantity it stays 0, and an existing nonzero
                                // gia_nt is kept.
                                if (gia_nt == 0)
                                {
                                    if (so_luong != 0)
                                        gia_nt = SysFunc.Round(tien_nt2 / so_luong, StartUpTrans.M_ROUND_GIA);
                                    Record.Cells["gia_nt"].Value = gia_nt;
                                    if (txtTy_gia.Value != null)
                                        Record.Cells["gia"].Value = txtMa_nt.Text == StartUpTrans.M_ma_nt0 ? gia_nt : SysFunc.Round(txtTy_gia.nValue * gia_nt, StartUpTrans.M_ROUND);
                                }
                                UpdateTotalHT();
                            }
                            break;
                        // When Sua_tien is not checked, the local tax is recomputed from tien2 and
                        // thue_suati. Totals are refreshed whether or not the cell changed.
                        case "tien2":
                            if (e.Cell.IsDataChanged && !IsCheckedSua_tien.Value)
                            {
                                if (!string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal tien_tt1 = ParseDecimal(Record.Cells["tien2"].Value);
                                    decimal thue_suat = ParseDecimal(Record.Cells["thue_suati"].Value);
                                    decimal gia_tri_thue = 0;
                                    gia_tri_thue = TinhThue(tien_tt1, thue_suat);
                                    Record.Cells["thue"].Value = SysFunc.Round(gia_tri_thue, StartUpTrans.M_ROUND);
                                }
                            }
                            UpdateTotalHT();
                            break;
                        // A selected tax code copies its tax account and rate. The tax account
                        // cell's own lookup is then read, and its search started if it has no row
                        // yet, to fill tk_cn.
                        case "ma_thue_i":
                            AutoCompleteTextBox txt1 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txt1.RowResult != null)
                            {
                                Record.Cells["tk_thue_i"].Value = txt1.RowResult["tk_thue_no"];

                                AutoCompleteTextBox txt2 = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(Record.Cells["tk_thue_i"]).Editor as ControlHostEditor);

                                if (txt2.RowResult == null)
                                    txt2.SearchInit();
                                if (txt2.RowResult != null)
                                {
                                    Record.Cells["tk_cn"].Value = txt2.RowResult["tk_cn"];
                                }

                                Record.Cells["thue_suati"].Value = txt1.RowResult["thue_suat"];
                            }
                            // Taxes are recomputed whenever thue_suati holds text, including the
                            // direct calls from the price and amount branches.
                            if (!string.IsNullOrEmpty(Record.Cells["thue_suati"].Value.ToString()))
                            {
                                decimal tien_nt2 = ParseDecimal(Record.Cells["tien_nt2"].Value);
                                decimal tien_tt1 = ParseDecimal(Record.Cells["tien2"].Value);
                                decimal thue_suat = ParseDecimal(Record.Cells["thue_suati"].Value);

                                // Same formula as TinhThue, written inline. For example, tien_nt2
                                // 50 at rate 10 gives 5 before rounding.
                                decimal gia_tri_thue_nt = tien_nt2 * thue_suat / 100;
                                if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    gia_tri_thue_nt = SysFunc.Round(gia_tri_thue_nt, StartUpTrans.M_ROUND_NT);
                                }
                                else
                                {
                                    gia_tri_thue_nt = SysFunc.Round(gia_tri_thue_nt, StartUpTrans.M_ROUND);
                                }
                                Record.Cells["thue_nt"].Value = gia_tri_thue_nt;
                                Record.Cells["thue"].Value = SysFunc.Round(tien_tt1 * thue_suat / 100, StartUpTrans.M_ROUND);
                                // In the base currency, thue takes the already rounded thue_nt, so
                                // both cells carry the same value.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    Record.Cells["thue"].Value = Record.Cells["thue_nt"].Value;
                                }
                                UpdateTotalHT();
                            }
                            break;
                        // Returns early when the editor holds no value. Otherwise the selected
                        // account's lookup row supplies tk_cn.
                        case "tk_thue_i":
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txt3 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txt3.RowResult != null)
                            {
                                Record.Cells["tk_cn"].Value = txt3.RowResult["tk_cn"];
                            }
                            break;
                        // The local tax follows a hand-edited foreign tax: it is copied in the
                        // base currency, or set to Round(thue_nt * rate, M_ROUND) otherwise. For
                        // example, 5 at 23000 gives 115000.
                        case "thue_nt":
                            if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                            {
                                Record.Cells["thue"].Value = Record.Cells["thue_nt"].Value;
                            }
                            else
                            {
                                Record.Cells["thue"].Value = SysFunc.Round(ParseDecimal(Record.Cells["thue_nt"].Value) * txtTy_gia.nValue, StartUpTrans.M_ROUND);
                            }
                            UpdateTotalHT();
                            break;
                        // A hand-edited local tax only refreshes the totals.
                        case "thue":
                            UpdateTotalHT();
                            break;
                        // A null value returns before anything is changed. For "90", the quantity,
                        // price, tax and tax-account cells are cleared.
                        // handleFieldsByGoodsTypeTT70 then runs for every code.
                        case "ma_loai":
                            if (e.Editor.Value == null) return;
                            String ma_loai = e.Editor.Value.ToString().Trim();

                            if (ma_loai == "90")//Hàng hóa dịch vụ không chịu thuế
                            {
                                Record.Cells["dvt"].Value = "";
                                Record.Cells["so_luong"].Value = 0;
                                Record.Cells["gia_nt"].Value = 0;
                                Record.Cells["gia"].Value = 0;
                                Record.Cells["thue_suati"].Value = 0;
                                Record.Cells["thue_nt"].Value = 0;
                                Record.Cells["thue"].Value = 0;
                                Record.Cells["ma_thue_i"].Value = "";
                                Record.Cells["tk_thue_i"].Value = "";
                            }
                            handleFieldsByGoodsTypeTT70();

                            var drGrd = Record.DataItem as DataRowView;

                            // These columns are written through the DataRowView rather than the
                            // grid cells. "51" keeps so_khung and so_may, "52" keeps
                            // bien_kiem_soat_ptvc, and "53" keeps the four sender columns. Any
                            // other code, including "90", blanks all seven.
                            switch (ma_loai)
                            {
                                case "51":
                                    drGrd["bien_kiem_soat_ptvc"] = "";
                                    drGrd["ten_nguoi_gui_hang"] = "";
                                    drGrd["dc_nguoi_gui_hang"] = "";
                                    drGrd["mst_nguoi_gui_hang"] = "";
                                    drGrd["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "52":
                                    drGrd["so_khung"] = "";
                                    drGrd["so_may"] = "";
                                    drGrd["ten_nguoi_gui_hang"] = "";
                                    drGrd["dc_nguoi_gui_hang"] = "";
                                    drGrd["mst_nguoi_gui_hang"] = "";
                                    drGrd["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "53":
                                    drGrd["so_khung"] = "";
                                    drGrd["so_may"] = "";
                                    drGrd["bien_kiem_soat_ptvc"] = "";
                                    break;
                                default:
                                    drGrd["so_khung"] = "";
                                    drGrd["so_may"] = "";
                                    drGrd["bien_kiem_soat_ptvc"] = "";
                                    drGrd["ten_nguoi_gui_hang"] = "";
                                    drGrd["dc_nguoi_gui_hang"] = "";
                                    drGrd["mst_nguoi_gui_hang"] = "";
                                    drGrd["sodd_nguoi_gui_hang"] = "";
                                    break;
                            }
                            UpdateTotalHT();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region GrdCt_EndNewRecord, GrdCt_KeyDown, GrdCt_KeyUp

        #region Public functions
        /// <summary>
        /// Returns true on every path. A row is added through NewRowCt only in edit mode and when
        /// the form is not an e-invoice. The F8 delete handler calls it with null arguments, which
        /// it never reads.
        /// </summary>
        private bool GrdCt_AddNewRecord(Object sender, EditModeEndedEventArgs e)
        {
            if (!IsInEditMode.Value) return true;

            if (IsEInvoice) return true;

            NewRowCt();
            return true;
        }

        /// <summary>
        /// Ctrl+N, checked through the keyboard state rather than the event key, appends a detail
        /// row and makes the grid's last record active.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            if (IsEInvoice) return;

            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }

        /// <summary>
        /// F4 alone appends a row and focuses the first cell of the last record. Ctrl+F4 inserts
        /// through InsertRecord with NewRowCt and the tk_no field. F5 calls Button_Click with null
        /// arguments. F8 deletes the active record after confirmation.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            if (IsEInvoice) return;

            if (IsEInvoice) return;

            switch (e.Key)
            {
                case Key.F4:
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells[0];
                            break;

                        case ModifierKeys.Control:
                            InsertRecord(() =>
                            {
                                NewRowCt();
                            }, GrdCt, "tk_no");
                            break;
                    }
                    break;

                case Key.F5:
                    Button_Click(null, null);
                    break;

                case Key.F8:
                    // The default answer is No. Choosing No leaves the grid unchanged.
                    if (ExMessageBox.Show(1135, StartupBase.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

                    DataRecord Record = GrdCt.ActiveRecord as DataRecord;
                    if (Record != null)
                    {
                        int Pos = 0;
                        int RecCol = 0;
                        Cell ActiveCell = GrdCt.ActiveCell;
                        // Pos is the index to reselect after deletion. It is the same index
                        // normally and the previous one when the last record is deleted. For
                        // example, with five records, deleting index 4 gives Pos 3, and deleting
                        // index 2 keeps Pos 2, which then lands on the following row.
                        Pos = Record.Index;

                        if (Record.Index == 0)
                        {
                            // When the only row is deleted, an empty row is added first, so the
                            // grid still has a record afterwards.
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (Record.Index == GrdCt.Records.Count - 1)
                            Pos = Record.Index - 1;

                        RecCol = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                        // Pending edits in the active cell are discarded before the row is
                        // removed.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (RecCol >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the
                            // view's order.
                            // AcceptChanges then marks every row in the table as unchanged, not
                            // only this one.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((Record.DataItem as DataRowView).Row);
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            // Pos is clamped to the last index, and the active record is set only
                            // if any records remain.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[Pos > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : Pos];
                            UpdateTotalHT();
                        }
                    }

                    break;
            }

            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            { }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Returns amount times rate divided by 100, unrounded; callers round to M_ROUND or
        /// M_ROUND_NT. For example, 2300000 at 10 gives 230000, and a negative amount gives a
        /// negative tax.
        /// </summary>
        private decimal TinhThue(decimal tien_hang, decimal thue_suat)
        {
            decimal thue = 0;
            thue = tien_hang * thue_suat / 100;
            return thue;
        }
        #endregion

        #endregion
    }
}
