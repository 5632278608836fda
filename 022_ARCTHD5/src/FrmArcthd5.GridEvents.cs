/*
 * Recalculates a detail row of the transaction grid GrdCt whenever one of its cells leaves edit
 * mode, and handles the grid's keys for adding, copying and deleting rows. After an edit, the
 * row's dependent cells are rebuilt: foreign and base amounts, unit prices, the tax rate, the tax
 * amounts, the account names and tk_cn. Totals are then refreshed through UpdateTotalHT. Edits to
 * quantity, foreign price and base price call the same handler again with a built event on
 * ma_thue_i, so tax follows the new amounts. Deleted rows are removed straight from table 1 of
 * StartUpTrans.DsTrans, and the active record is then moved to a record that still exists.
 * Exchange rate and currency come from the header controls txtTy_gia and txtMa_nt, and rounding
 * places come from StartUpTrans settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using SysLib;
using System.Windows.Forms;

namespace ARCTHD5
{
    public partial class FrmArcthd5 : FormTrans
    {
        /// <summary>
        /// Works out the new row values from the field whose edit just ended. It does nothing
        /// unless the form is in edit mode, some cell is active and the row is not deleted. Any
        /// exception is only logged, so cells written before the failure keep their new values.
        /// </summary>
        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                var pRecord = e.Cell.Record;
                var rView = pRecord.DataItem as DataRowView;
                if (IsEditMode && GrdCt.ActiveCell != null && rView.Row.RowState != DataRowState.Deleted)
                {
                    switch (e.Cell.Field.Name)
                    {
                        // Account code: both account names are copied only when the lookup
                        // resolved a row and the text is not blank. A blank code clears ten_tk_no
                        // only, so ten_tk_no2 keeps its old value.
                        case "tk_no":
                            {
                                var c = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                bool isInSysCat0Teller = c.RowResult != null && !c.Text.Trim().Equals("");
                                if (isInSysCat0Teller)
                                {
                                    pRecord.Cells["ten_tk_no"].Value = c.RowResult["ten_tk"];
                                    pRecord.Cells["ten_tk_no2"].Value = c.RowResult["ten_tk2"];
                                }
                                if (c.Text.Trim().Equals("")) pRecord.Cells["ten_tk_no"].Value = "";
                            }
                            break;
                        case "tien2":
                            {
                                // When the base amount was changed and IsCheckedSua_tien is off,
                                // tax is rebuilt from the row's rate. For example, tien2 1,000,000
                                // at thue_suati 10 gives thue 100,000 before rounding to M_ROUND.
                                // Totals are refreshed even when nothing changed.
                                if (e.Cell.IsDataChanged && !IsCheckedSua_tien.Value)
                                {
                                    if (!String.IsNullOrEmpty(e.Editor.Text.Trim()))
                                    {
                                        decimal nTien2 = ParseDecimal(pRecord.Cells["tien2"].Value, 0);
                                        decimal nThue_suat = ParseDecimal(pRecord.Cells["thue_suati"].Value, 0);
                                        decimal nThue = TinhThue(nTien2, nThue_suat);
                                        pRecord.Cells["thue"].Value = SysFunc.Round(nThue, StartUpTrans.M_ROUND);
                                    }
                                }
                                UpdateTotalHT();
                                break;
                            }
                        case "so_luong":
                            {
                                // Quantity is recomputed only when it really changed, a rate is
                                // set and the editor text is not blank.
                                if (e.Cell.IsDataChanged && txtTy_gia.Value != null && !String.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal nTy_gia = 0, nGia_nt = 0, nSo_luong = 0, nTien_nt = 0;
                                    nGia_nt = ParseDecimal(pRecord.Cells["gia_nt"].Value, 0); nSo_luong = ParseDecimal(pRecord.Cells["so_luong"].Value, 0); nTy_gia = (decimal)txtTy_gia.nValue;
                                    // A zero quantity clears both prices and returns at once. This
                                    // skips the total refresh and the tax recalculation, and
                                    // leaves tien_nt2 and tien2 as they were.
                                    if (nSo_luong == 0)
                                    {
                                        pRecord.Cells["gia_nt"].Value = 0;
                                        pRecord.Cells["gia"].Value = 0;
                                        return;
                                    }
                                    // The foreign amount is price times quantity, rounded with
                                    // M_ROUND when the currency is the base one and with
                                    // M_ROUND_NT otherwise. For example, gia_nt 2.5 and so_luong 4
                                    // give tien_nt2 10.
                                    if (nGia_nt * nSo_luong != 0)
                                    {
                                        nTien_nt = SysFunc.Round(nGia_nt * nSo_luong, txtMa_nt.Text == StartUpTrans.M_ma_nt0 ? StartUpTrans.M_ROUND : StartUpTrans.M_ROUND_NT);
                                        pRecord.Cells["tien_nt2"].Value = nTien_nt;
                                        // Unless Chksua_tien is checked, the base amount is the
                                        // foreign amount times the rate, so 10 at 23,000 gives
                                        // 230,000. When that product is zero, tien2 takes the
                                        // foreign amount unconverted.
                                        if (!Chksua_tien.IsChecked.Value)
                                            pRecord.Cells["tien2"].Value = nTien_nt * nTy_gia == 0 ? nTien_nt : SysFunc.Round(nTien_nt * nTy_gia, StartUpTrans.M_ROUND);
                                        UpdateTotalHT();
                                    }
                                    // Runs this handler again as if ma_thue_i had been edited, so
                                    // that the tax cells follow the new amounts.
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(pRecord.Cells["ma_thue_i"], CellValuePresenter.FromCell(pRecord.Cells["ma_thue_i"]).Editor, true));
                                }
                                break;
                            }
                        case "tien_nt2":
                            {
                                if (e.Cell.IsDataChanged)
                                {
                                    if (txtTy_gia.Value != null && !String.IsNullOrEmpty(e.Editor.Text.Trim()))
                                    {
                                        decimal nTy_gia = 0, nTien_nt = 0, nTien = 0, nThue_nt = 0, nThue = 0, nThue_suat = 0;
                                        // The foreign amount is read from the editor's numeric
                                        // value, not from the cell.
                                        nTien_nt = (e.Editor as JalroTra.NumericTextBox).nValue;
                                        nTy_gia = (decimal)txtTy_gia.nValue;
                                        nThue_suat = ParseDecimal(pRecord.Cells["thue_suati"].Value, 0);
                                        nTien = SysFunc.Round(nTy_gia * nTien_nt, StartUpTrans.M_ROUND);
                                        // A computed base amount replaces tien2 only when it is
                                        // positive, so a zero rate or zero amount leaves the old
                                        // base amount in place.
                                        if (nTien > 0)
                                        {
                                            pRecord.Cells["tien2"].Value = nTien;
                                        }
                                        // Tax is computed separately in both currencies from the
                                        // same rate. The foreign tax is rounded with the base or
                                        // foreign places depending on the currency.
                                        nThue = TinhThue(nTien, nThue_suat);
                                        pRecord.Cells["thue"].Value = SysFunc.Round(nThue, StartUpTrans.M_ROUND);
                                        nThue_nt = TinhThue(nTien_nt, nThue_suat);
                                        if (txtMa_nt.Text == StartUpTrans.M_ma_nt0) nThue_nt = SysFunc.Round(nThue_nt, StartUpTrans.M_ROUND);
                                        else nThue_nt = SysFunc.Round(nThue_nt, StartUpTrans.M_ROUND_NT);
                                        pRecord.Cells["thue_nt"].Value = nThue_nt;
                                    }
                                    // In the base currency, foreign and base cells must match, so
                                    // the foreign values are copied over whatever the conversion
                                    // produced.
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        pRecord.Cells["tien2"].Value = pRecord.Cells["tien_nt2"].Value;
                                        pRecord.Cells["thue"].Value = pRecord.Cells["thue_nt"].Value;
                                    }
                                    // A blank editor stores 0 so the later parsing and totals see
                                    // a number.
                                    if (e.Editor.Value == null || e.Editor.Value.ToString().Trim() == "") pRecord.Cells["tien_nt2"].Value = 0;
                                    decimal nTien_nt2 = ParseDecimal(pRecord.Cells["tien_nt2"].Value, 0);
                                    decimal nSo_luong = ParseDecimal(pRecord.Cells["so_luong"].Value, 0);
                                    decimal nGia_nt = ParseDecimal(pRecord.Cells["gia_nt"].Value, 0);
                                    // A unit price is derived only when none is set. For example,
                                    // tien_nt2 100 over so_luong 8 gives gia_nt 12.5, rounded to
                                    // M_ROUND_GIA. With zero quantity it stays 0. The base price
                                    // equals gia_nt in the base currency and is otherwise gia_nt
                                    // times the rate.
                                    if (nGia_nt == 0)
                                    {
                                        if (nSo_luong != 0) nGia_nt = SysFunc.Round(nTien_nt2 / nSo_luong, StartUpTrans.M_ROUND_GIA);
                                        pRecord.Cells["gia_nt"].Value = nGia_nt;
                                        if (txtTy_gia.Value != null) pRecord.Cells["gia"].Value = (txtMa_nt.Text == StartUpTrans.M_ma_nt0 ? nGia_nt : SysFunc.Round(nGia_nt * txtTy_gia.nValue, StartUpTrans.M_ROUND));
                                    }
                                    UpdateTotalHT();
                                }
                                break;
                            }
                        case "gia_nt":
                            {
                                if (e.Cell.IsDataChanged)
                                {
                                    if (txtTy_gia.Value != null && !String.IsNullOrEmpty(e.Editor.Text.Trim()))
                                    {
                                        decimal nTy_gia = 0, nGia_nt = 0, nSo_luong = 0, nTien_nt = 0;
                                        nGia_nt = ParseDecimal(pRecord.Cells["gia_nt"].Value, 0); nSo_luong = ParseDecimal(pRecord.Cells["so_luong"].Value, 0); nTy_gia = (decimal)txtTy_gia.nValue;
                                        // The amount is rebuilt only when both price and quantity
                                        // are non-zero, and it is always rounded with M_ROUND_NT
                                        // here. A zero product still refreshes totals and tax.
                                        if (nGia_nt * nSo_luong != 0)
                                        {
                                            nTien_nt = SysFunc.Round(nGia_nt * nSo_luong, StartUpTrans.M_ROUND_NT);
                                            pRecord.Cells["tien_nt2"].Value = nTien_nt;
                                            // With Chksua_tien checked, the base price and base
                                            // amount are left as typed. Only the foreign amount
                                            // follows the new price.
                                            if (!Chksua_tien.IsChecked.Value)
                                            {
                                                pRecord.Cells["gia"].Value = (nTien_nt * nTy_gia == 0 ? nTien_nt : SysFunc.Round(nGia_nt * nTy_gia, StartUpTrans.M_ROUND));
                                                pRecord.Cells["tien2"].Value = (nTien_nt * nTy_gia == 0 ? nTien_nt : SysFunc.Round(nTien_nt * nTy_gia, StartUpTrans.M_ROUND));
                                            }
                                        }
                                        UpdateTotalHT();
                                        // The tax recalculation through ma_thue_i runs only inside
                                        // the non-blank, rate-present branch.
                                        GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(pRecord.Cells["ma_thue_i"], CellValuePresenter.FromCell(pRecord.Cells["ma_thue_i"]).Editor, true));
                                    }
                                }
                                break;
                            }
                        case "gia":
                            {
                                if (e.Cell.IsDataChanged)
                                {
                                    if (txtTy_gia.Value != null && !String.IsNullOrEmpty(e.Editor.Text.Trim()))
                                    {
                                        decimal nGia2 = 0, nSo_luong = 0;
                                        // Base price edits set only tien2, as gia times so_luong
                                        // rounded to M_ROUND. tien_nt2 and gia_nt are not touched.
                                        nGia2 = ParseDecimal(pRecord.Cells["gia"].Value, 0); nSo_luong = ParseDecimal(pRecord.Cells["so_luong"].Value, 0);
                                        if (nGia2 * nSo_luong != 0) pRecord.Cells["tien2"].Value = SysFunc.Round(nGia2 * nSo_luong, StartUpTrans.M_ROUND);
                                        UpdateTotalHT();
                                        GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(pRecord.Cells["ma_thue_i"], CellValuePresenter.FromCell(pRecord.Cells["ma_thue_i"]).Editor, true));
                                    }
                                }
                                break;
                            }
                        case "ma_thue_i":
                            {
                                // From the tax code's lookup row, the tax account, its tk_cn and
                                // the rate are filled in.
                                var c = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if (c.RowResult != null)
                                {
                                    pRecord.Cells["tk_thue_i"].Value = c.RowResult["tk_thue_no"];
                                    var cTk_thue = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(pRecord.Cells["tk_thue_i"]).Editor as ControlHostEditor);
                                    // If the tax account control has not resolved a row for the
                                    // value just written, SearchInit asks it to look the value up,
                                    // so tk_cn can be read.
                                    if (cTk_thue.RowResult == null) cTk_thue.SearchInit();
                                    if (cTk_thue.RowResult != null)
                                    {
                                        pRecord.Cells["tk_cn"].Value = cTk_thue.RowResult["tk_cn"];
                                    }
                                    pRecord.Cells["thue_suati"].Value = c.RowResult["thue_suat"];
                                }
                                // Thue_suat
                                if (!String.IsNullOrEmpty(pRecord.Cells["thue_suati"].Value.ToString()))
                                {
                                    decimal nTien_hang_nt = ParseDecimal(pRecord.Cells["tien_nt2"].Value, 0);
                                    decimal nTien_hang = ParseDecimal(pRecord.Cells["tien2"].Value, 0);
                                    decimal nThue_suat = ParseDecimal(pRecord.Cells["thue_suati"].Value, 0);
                                    // Foreign tax is the foreign amount times the rate over 100,
                                    // so tien_nt2 200 at rate 10 gives 20. It is rounded by
                                    // currency like the amount.
                                    decimal nThue_nt = nTien_hang_nt * nThue_suat / 100;
                                    if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        nThue_nt = SysFunc.Round(nThue_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    else { nThue_nt = SysFunc.Round(nThue_nt, StartUpTrans.M_ROUND); }
                                    pRecord.Cells["thue_nt"].Value = nThue_nt;
                                    // Base tax is computed from tien2. In the base currency it is
                                    // then replaced by thue_nt so the two never differ.
                                    pRecord.Cells["thue"].Value = SysFunc.Round(nTien_hang * nThue_suat / 100, StartUpTrans.M_ROUND);
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        pRecord.Cells["thue"].Value = pRecord.Cells["thue_nt"].Value;
                                    }
                                    UpdateTotalHT();
                                }
                                break;
                            }
                        case "tk_thue_i":
                            {
                                // With no account value, the handler returns before the lookup is
                                // read, and tk_cn keeps its old value.
                                if (e.Editor.Value == null) return;
                                var c = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if (c.RowResult != null)
                                {
                                    pRecord.Cells["tk_cn"].Value = c.RowResult["tk_cn"];
                                }
                            }
                            break;
                        //Làm tròn Thuế                              
                        case "thue_nt":
                            {
                                // A hand-entered foreign tax is copied as is in the base currency.
                                // Otherwise it is converted by txtTy_gia.nValue and rounded to
                                // M_ROUND.
                                if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    pRecord.Cells["thue"].Value = pRecord.Cells["thue_nt"].Value;
                                }
                                else
                                {
                                    pRecord.Cells["thue"].Value = SysFunc.Round(ParseDecimal(pRecord.Cells["thue_nt"].Value, 0) * txtTy_gia.nValue, StartUpTrans.M_ROUND);
                                }
                                UpdateTotalHT();
                                break;
                            }
                        case "thue":
                            {
                                // A hand-entered base tax is kept as typed; only the totals are
                                // refreshed.
                                UpdateTotalHT();

                            }
                            break;
                        case "ma_loai":
                            {
                                if (e.Editor.Value == null) return;
                                string sMa_loai = e.Editor.Value.ToString().Trim();
                                // For ma_loai "90", the unit, quantity, prices, rate, tax amounts
                                // and tax codes are cleared. tien_nt2 and tien2 are kept.
                                if (sMa_loai == "90")
                                {
                                    pRecord.Cells["dvt"].Value = "";
                                    pRecord.Cells["so_luong"].Value = 0;
                                    pRecord.Cells["gia_nt"].Value = 0;
                                    pRecord.Cells["gia"].Value = 0;
                                    pRecord.Cells["thue_suati"].Value = 0;
                                    pRecord.Cells["thue_nt"].Value = 0;
                                    pRecord.Cells["thue"].Value = 0;
                                    pRecord.Cells["ma_thue_i"].Value = "";
                                    pRecord.Cells["tk_thue_i"].Value = "";
                                }
                                UpdateTotalHT();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the recalculation ends here, so the edit itself is never
                // rejected.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Adds a blank detail row through NewRowCt and always reports success. It ignores both
        /// arguments, which is why the F8 handler can call it with nulls.
        /// </summary>
        bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }
        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+N adds a row and makes the last record active, on the basis that NewRowCt
            // places the new row last.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.N) && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }
        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.F4:
                    {
                        switch (System.Windows.Input.Keyboard.Modifiers)
                        {
                            // Plain F4 adds a row, then puts the cursor on the first cell of the
                            // last record.
                            case System.Windows.Input.ModifierKeys.None:
                                {
                                    NewRowCt();

                                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells[0];
                                    break;
                                }
                            // Ctrl+F4 copies the selected records. With none selected, it inserts
                            // one new row through InsertRecord instead. Both are given "tk_no" as
                            // the field name. Other modifier combinations with F4 do nothing.
                            case System.Windows.Input.ModifierKeys.Control:
                                {
                                    //Copy cả dòng chi tiết
                                    //Create RowCt
                                    var varRecord = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray<DataRecord>();
                                    if (varRecord.Length == 0) InsertRecord(() => { NewRowCt(); }, GrdCt, "tk_no");
                                    else CopyMultiRecord(varRecord, GrdCt, "tk_no");
                                    break;
                                }
                        }
                        break;
                    }
                case System.Windows.Input.Key.F8:
                    {
                        var da = GrdCt.GetSelectedRecords();
                        // The question differs depending on whether records are selected, and it
                        // defaults to No. Answering No leaves the grid unchanged.
                        if (da.Length == 0) { if (ExMessageBox.Show(1135, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return; }
                        else { if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return; }
                        // The record used to decide the next position is the active one, or the
                        // first selected record when none is active.
                        var p = GrdCt.ActiveRecord as DataRecord;
                        if (p == null && da.Length != 0) p = da[0] as DataRecord;
                        if (p != null)
                        {
                            int nRecordIndexAfterDel = 0;
                            int nFieldIndexAfterDel = 0;
                            var ac = GrdCt.ActiveCell;
                            // Picks the record to reselect. Removing the last record moves back
                            // one, so deleting index 4 of 5 reselects 3. When the only row is
                            // deleted, a blank row is added first so the grid is not left empty.
                            nRecordIndexAfterDel = p.Index;
                            if (p.Index == 0)
                            {
                                if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                            }
                            else if (p.Index == GrdCt.Records.Count - 1)
                            {
                                nRecordIndexAfterDel = p.Index - 1;
                            }
                            nFieldIndexAfterDel = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                            // Any pending cell edit is discarded before rows are taken out of the
                            // table.
                            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                            if (nFieldIndexAfterDel >= 0)
                            {
                                // Without a selection only the active row is removed. With a
                                // selection, every selected row is removed, and the active row
                                // goes only if it is among them.
                                if (da.Length == 0)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((p.DataItem as DataRowView).Row);
                                else
                                {
                                    // Each row is taken from its record's own data item, whatever the
                                    // view's order.
                                    foreach (DataRecord record in da) StartUpTrans.DsTrans.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);
                                }
                                // AcceptChanges also marks every remaining row of table 1 as
                                // Unchanged, not just the removed ones.
                                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                                // The saved index is clamped to the last record, because a
                                // multi-row delete can leave fewer records than it assumed.
                                if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[(nRecordIndexAfterDel > GrdCt.Records.Count - 1) ? GrdCt.Records.Count - 1 : nRecordIndexAfterDel];
                                UpdateTotalHT();
                            }
                        }
                    }
                    break;
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Tab) && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {

            }
        }
        /// <summary>
        /// Returns the tax as amount times percentage rate over 100, unrounded, so 1,500 at 8 gives
        /// 120. Each caller does its own rounding.
        /// </summary>
        private decimal TinhThue(decimal tien_hang, decimal thue_suat)
        {
            decimal thue = 0;
            thue = tien_hang * thue_suat / 100;
            return thue;
        }



    }
}
