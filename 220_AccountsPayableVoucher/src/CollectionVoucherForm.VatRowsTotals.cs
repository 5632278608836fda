/*
 * Handles the VAT-row grid of a voucher form and keeps the voucher's header totals in step with
 * its goods and VAT rows. All of the methods share `StartUpTrans.DsTrans`. Table 0 is the header,
 * read through the first row of its default view. Table 1 holds goods lines and table 2 holds VAT
 * rows, and both are linked to the header by `stt_rec`. Key presses on the VAT grid add, copy or
 * delete table-2 rows and then refresh tax totals. An exchange-rate change recomputes converted
 * amounts in both grids and then calls `UpdateTotalHT`, which sums the goods lines into the header
 * and hands tax totals to `UpdateTotalThue` when the goods carry no tax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using static DalnoLio.Sys;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using Cell = Infragistics.Windows.DataPresenter.Cell;

namespace AccountsPayableVoucher {
    /// <summary>
    /// Interaction logic for CollectionVoucherForm.xaml
    /// </summary>
    public partial class CollectionVoucherForm : FormTrans {

        /// <summary>
        /// Handles keys on the VAT grid: F4 adds a row, or copies the selected goods rows when Ctrl
        /// is held, and F8 deletes the active row after confirmation. Outside VAT edit mode, any
        /// key only moves focus toward saving.
        /// </summary>
        private void GrdCtgt_KeyUp(object sender, KeyEventArgs e) {
            if (!IsInEditMode.Value) return;
            if (!IsInEditModeThue.Value) { GrdCtgtMoveToSave(); return; }
            switch (e.Key) {
                case Key.F4:
                    VatGrid.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    // F4 does nothing when the focused auto-complete editor fails its own check,
                    // or when the active cell is a required field that is still empty or blank.
                    if (Keyboard.FocusedElement.GetType().Name.Equals(typeof(TextBoxAutoComplete).Name)) {
                        var parent = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (!parent.CheckLostFocus()) return;
                    } else if (VatGrid.ActiveCell != null && VatGrid.ActiveCell.Field.GetType().Equals(typeof(NotEmptyField))) {
                        if (VatGrid.ActiveCell.Value == DBNull.Value ||
                            string.IsNullOrEmpty(VatGrid.ActiveCell.Value.ToString().Trim()))
                            return;
                    }

                    switch (Keyboard.Modifiers) {
                        case ModifierKeys.None:
                            NewRowCtGt(false);
                            break;
                        case ModifierKeys.Control:
                            {
                                // Ctrl+F4 copies the records selected in the goods grid, not in
                                // the VAT grid, into the VAT grid, keyed on "so_ct0".
                                var a = GoodsGrid.GetSelectedRecords().Cast<DataRecord>().ToArray();
                                if (a.Length != 0) CopyRecord(a, VatGrid, "so_ct0");
                            } break;
                    }

                    // Whichever branch ran, focus moves to the last record's "so_ct0" cell. This
                    // assumes the grid has at least one record at this point.
                    VatGrid.ActiveRecord = VatGrid.Records[VatGrid.Records.Count - 1];
                    VatGrid.ActiveCell = (VatGrid.ActiveRecord as DataRecord).Cells["so_ct0"];
                    break;

                case Key.F8:
                    if (ExMessageBox.Show(445, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                        MessageBoxResult.No)
                        return;

                    var dataRow = VatGrid.ActiveRecord as DataRecord;
                    if (dataRow == null) break;
                    var index = 0;
                    var rowIndex = 0;
                    var cell = VatGrid.ActiveCell;
                    // When the first and only record is deleted, a fresh record is added first, so
                    // the grid still has a row afterwards. Otherwise the record before the deleted
                    // one is chosen for reselection; for example, deleting index 3 reselects index
                    // 2.
                    if (dataRow.Index == 0) {
                        if (VatGrid.Records.Count == 1) GrdCtgt_AddNewRecord(null, null);
                        index = dataRow.Index;
                    } else if (dataRow.Index > 0) index = dataRow.Index - 1;
                    rowIndex = VatGrid.ActiveCell == null ? 0 : VatGrid.ActiveCell.Field.Index;
                    if (rowIndex < 0) break;
                    // Pending edits are discarded before the row is removed, so that no edit is
                    // left open on a record whose row is gone.
                    VatGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                    // The row is taken from the record's own data item, whatever the view's
                    // order.
                    StartUpTrans.DsTrans.Tables[2].Rows.Remove((dataRow.DataItem as DataRowView).Row);
                    StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                    // The saved index is clamped to the last record. For example, after deleting
                    // index 0 from two records, one record is left and index 0 is selected.
                    if (VatGrid.Records.Count > 0) VatGrid.ActiveRecord = VatGrid.Records[index > VatGrid.Records.Count - 1 ? VatGrid.Records.Count - 1 : index];
                    UpdateTotalThue();

                    break;
            }
        }

        /// <summary>
        /// Appends a VAT row to table 2 for the current header and returns true, or returns false
        /// when not in VAT edit mode or when an exception is logged. `isDelete` only decides where
        /// the description is copied from.
        /// </summary>
        private bool NewRowCtGt(bool isDelete) {
            try {
                if (!IsInEditModeThue.Value) {
                    // Thêm xử lý khi nhấn F4 nhưng chưa được edit
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => {
                        (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                    }));
                    return false;
                }

                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                DataRow newRow = StartUpTrans.DsTrans.Tables[2].NewRow();
                newRow["stt_rec"] = stt_rec;
                // The new line number must follow every line already used by this voucher in both
                // the goods table and the VAT table. Rows marked Deleted are skipped, because
                // their fields cannot be read.
                int maxInt = 0, maxcurInt = 0, maxpreInt = 0;
                if (GoodsGrid.Records.Count > 0) {
                    // `Max` compares the `stt_rec0` strings rather than numbers, and the winner is
                    // then parsed. If the parse fails the value stays 0.
                    var maxPre =
                        StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                            .Where(
                                b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec).Max(
                                    x => x.Field<string>("stt_rec0"));
                    if (maxPre != null) int.TryParse(maxPre.ToString(), out maxpreInt);
                }

                if (VatGrid.Records.Count > 0) {
                    var maxCur =
                        StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                            .Where(
                                b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec).Max(
                                    x => x.Field<string>("stt_rec0"));
                    if (maxCur != null) int.TryParse(maxCur.ToString(), out maxcurInt);
                }

                // Example: goods lines reach "003" and VAT rows reach "005", so `maxInt` becomes 6
                // and is formatted with `M_FORMAT_STT_REC0`. With no rows in either table the
                // result is 1.
                maxInt = maxpreInt >= maxcurInt ? maxpreInt : maxcurInt;
                maxInt++;
                if (txtNgay_ct.Value == null) txtNgay_ct.Value = DBNull.Value;

                newRow["stt_rec0"] = String.Format(Var.M_FORMAT_STT_REC0, maxInt);
                newRow["ma_ms"] = StartUp.M_ma_ms;
                newRow["ma_ct"] = StartupBase.Ma_ct;
                newRow["ngay_ct"] = txtNgay_ct.Value;
                // The first VAT row, or a row built with `isDelete`, takes its description from
                // the voucher's description box. Later rows repeat the description of the current
                // last VAT row.
                if (VatGrid.Records.Count == 0 | isDelete)
                    newRow["ten_vt"] = txtDien_giai.Text;
                else if (VatGrid.Records.Count > 0)
                    newRow["ten_vt"] =
                        (VatGrid.Records[VatGrid.Records.Count - 1] as DataRecord).Cells["ten_vt"].Value;
                // All amounts and the tax rate start at zero, so a new row adds nothing to the
                // header totals until it is filled in.
                newRow["t_tien_nt"] = 0;
                newRow["t_tien"] = 0;
                newRow["thue_suat"] = 0;
                newRow["t_thue_nt"] = 0;
                newRow["t_thue"] = 0;

                // Lưu lại thông tin carry free code fields xuống.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[2].DefaultView, newRow, 2);

                // The row is added only after every field is set, including the carried free-code
                // fields.
                StartUpTrans.DsTrans.Tables[2].Rows.Add(newRow);
                return true;
            } catch (Exception exception) {
                ErrorLog.CatchMessage(exception);
                return false;
            }
        }

        /// <summary>
        /// Sums the goods lines of the current voucher into the header's amount, tax and total
        /// fields. It is skipped in View mode.
        /// </summary>
        private void UpdateTotalHT() {
            try {
                if (currActionTask == ActionTask.View) return;
                // Committing first removes rows marked Deleted from the table, which keeps
                // `Field<>` from throwing on them in the query below.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                var dtView = StartUpTrans.DsTrans.Tables[0].DefaultView;
                decimal aMTot, aMTot_f, aTaxTot, aTaxTotf, aTot, aTotf;
                aMTot = aMTot_f = aTaxTot = aTaxTotf = aTot = aTotf = 0;
                var sttRec = dtView[0]["stt_rec"].ToString();
                var details =
                    StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                        .Where(b => b.Field<string>("stt_rec") == sttRec)
                        .Select(
                            x =>
                                new {
                                    tien_nt = x.Field<decimal?>("tien_nt"),
                                    tien = x.Field<decimal?>("tien"),
                                    thue_nt = x.Field<decimal?>("thue_nt"),
                                    thue = x.Field<decimal?>("thue"),
                                    tt_nt = x.Field<decimal?>("tt_nt"),
                                    tt = x.Field<decimal?>("tt")
                                });
                // `Sum` over nullable decimals skips nulls and gives 0 for an empty set, so every
                // total here is 0 or more. The `ToString`/`TryParse` round trip keeps that value.
                if (details != null) {
                    decimal.TryParse(details.Sum(p => p.tien_nt).ToString(), out aMTot);
                    decimal.TryParse(details.Sum(p => p.tien).ToString(), out aMTot_f);
                    decimal.TryParse(details.Sum(p => p.thue_nt).ToString(), out aTaxTot);
                    decimal.TryParse(details.Sum(p => p.thue).ToString(), out aTaxTotf);
                    decimal.TryParse(details.Sum(p => p.tt_nt).ToString(), out aTot);
                    decimal.TryParse(details.Sum(p => p.tt).ToString(), out aTotf);
                }

                // The tt/tt_nt sums read above are replaced: each header total is recomputed as
                // amount plus tax.
                aTot = aMTot + aTaxTot;
                aTotf = aMTot_f + aTaxTotf;
                dtView[0]["t_tien_nt"] = aMTot;
                dtView[0]["t_tien"] = aMTot_f;
                dtView[0]["t_thue_nt"] = aTaxTot;
                dtView[0]["t_thue"] = aTaxTotf;
                dtView[0]["t_tt_nt"] = aTot;
                dtView[0]["t_tt"] = aTotf;
                // When the goods lines carry no original-currency tax, the tax is taken from the
                // VAT rows instead. For example, goods tien_nt 100 and thue_nt 0, with VAT rows
                // whose t_thue_nt is 10, leave the header at t_thue_nt 10 and t_tt_nt 110.
                if (aTaxTot==0)
                UpdateTotalThue();
            } catch (Exception exception) {
                ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Sums tax from the VAT rows of the current voucher into the header. It then sets each
        /// header total to the header amount already stored plus that tax. Unlike `UpdateTotalHT`,
        /// it runs in every mode.
        /// </summary>
        private void UpdateTotalThue() {
            try {
                // As with table 1, committing first drops deleted VAT rows before their fields are
                // read.
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                var dtView = StartUpTrans.DsTrans.Tables[0].DefaultView;
                decimal t_thue_nt, t_thue, sum_t_thue_nt, sum_t_thue;
                t_thue_nt = t_thue = sum_t_thue_nt = sum_t_thue = 0;
                var sttRec = dtView[0]["stt_rec"].ToString();
                var details2 =
                    StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                        .Where(b => b.Field<string>("stt_rec") == sttRec)
                        .Select(
                            x =>
                                new {
                                    t_thue_nt = x.Field<decimal?>("t_thue_nt"),
                                    t_thue = x.Field<decimal?>("t_thue")
                                });
                if (details2 != null) {
                    decimal
                        .TryParse(details2.Sum(p => p.t_thue_nt).ToString(), out t_thue_nt);
                    decimal.TryParse(details2.Sum(p => p.t_thue).ToString(), out t_thue);
                }

                sum_t_thue_nt = (StartUp.ToDec(dtView[0]["t_tien_nt"])) + (t_thue_nt);
                sum_t_thue = (StartUp.ToDec(dtView[0]["t_tien"])) + (t_thue);

                dtView[0]["t_thue_nt"] = t_thue_nt;
                dtView[0]["t_thue"] = t_thue;
                dtView[0]["t_tt_nt"] = sum_t_thue_nt;
                dtView[0]["t_tt"] = sum_t_thue;
            } catch (Exception e) {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// An empty rate is stored as 0. Conversion runs only when the value changed since editing
        /// began, and never in View mode.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e) {
            if (txtTy_gia.Value == DBNull.Value) txtTy_gia.Value = 0;
            try {
                if (currActionTask == ActionTask.View) return;
                if (txtTy_gia.OldValue != txtTy_gia.nValue) {
                    CalculateTyGia();
                    // The flag is flipped rather than set, so each change produces a new value for
                    // anything bound to it.
                    Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
                }

            } catch (Exception exception) {
                ErrorLog.CatchMessage(exception);
            }
        }

        private void CalculateTyGia() {
            CalculateTyGia(false);
        }

        /// <summary>
        /// Converts original-currency amounts into the second currency at the rate in `txtTy_gia`
        /// for every goods line and, unless `IsCheckedSua_tien` is set, for every VAT row, then
        /// rebuilds the header totals. When `IsImexInv` is true, goods-line tax is left as entered.
        /// A zero rate skips all conversion.
        /// </summary>
        private void CalculateTyGia(bool IsImexInv) {
            if ((Decimal)txtTy_gia.nValue != 0) {

                decimal nexchange;
                nexchange = (Decimal)txtTy_gia.nValue;
                for (var i = 0; i < GoodsGrid.Records.Count; i++) {
                    var record = GoodsGrid.Records[i] as DataRecord;
                    // Goods lines of type "2" are converted by `CalculateHd2` instead.
                    if (record.Cells["loai_hd"].Value.ToString().Trim().Equals("2")) {
                        CalculateHd2(record);
                    } else {
                        decimal amount, amount_f, amount_tax, amount_tax_f, unit_cost;
                        amount = amount_f = amount_tax = amount_tax_f = unit_cost = 0;
                        amount = DalnoLio.Sys.Data.ToDec(record.Cells["tien_nt"].Value);
                        unit_cost = DalnoLio.Sys.Data.ToDec(record.Cells["gia_nt"].Value);
                        if (unit_cost != 0)
                            record.Cells["gia"].Value = SysFunc.Round(nexchange * unit_cost, Convert.ToInt16(StartUpTrans.M_ROUND_GIA));
                        // Conversion is skipped when the converted amount would be zero or
                        // negative, and those cells keep their old values. Example: rate 23000,
                        // tien_nt 10, thue_suat 10 and `M_ROUND` 0 give tien 230000, thue 23000
                        // and tt 253000, while thue_nt is 10% of tien_nt rounded with
                        // `M_ROUND_NT`.
                        if ((nexchange * amount) > 0) {
                            amount_f = SysFunc.Round((nexchange * amount), Convert.ToInt32(StartUpTrans.M_ROUND));
                            record.Cells["tien"].Value = amount_f;

                            if (!IsImexInv && !string.IsNullOrEmpty(record.Cells["thue_suat"].Value.ToString())) {
                                decimal thue_suat;
                                thue_suat = DalnoLio.Sys.Data.ToDec(record.Cells["thue_suat"].Value);
                                amount_tax = SysFunc.Round(amount * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                                amount_tax_f = SysFunc.Round(amount_f * thue_suat / 100, Convert.ToInt32(StartUpTrans.M_ROUND));

                                record.Cells["thue_nt"].Value = amount_tax;

                                record.Cells["thue"].Value = amount_tax_f;
                            } else {
                                amount_tax = DalnoLio.Sys.Data.ToDec(record.Cells["thue_nt"].Value);
                                amount_tax_f = DalnoLio.Sys.Data.ToDec(record.Cells["thue"].Value);
                            }
                            record.Cells["tt_nt"].Value = amount + amount_tax;
                            record.Cells["tt"].Value = amount_f + amount_tax_f;
                        }
                    }
                    // thu_ho and thu_ho_nt mirror tien and tien_nt on every goods line, including
                    // lines of type "2".
                    record.Cells["thu_ho"].Value = record.Cells["tien"].Value;
                    record.Cells["thu_ho_nt"].Value = record.Cells["tien_nt"].Value;
                }
                if (VatGrid.Records.Count > 0 && !IsCheckedSua_tien.Value)
                    for (int i = 0; i < VatGrid.Records.Count; i++) {
                        var record = VatGrid.Records[i] as DataRecord;
                        if (record.Cells["t_tien_nt"].Value == DBNull.Value) continue;
                        decimal dt_amount, dt_amount_f, dt_tax, dt_tax_f;
                        dt_amount = dt_amount_f = dt_tax = dt_tax_f = 0;
                        dt_amount = Convert.ToDecimal(record.Cells["t_tien_nt"].Value);
                        // Rows whose original amount is zero are left unchanged.
                        if (nexchange * dt_amount == 0) continue;
                        dt_amount_f = SysFunc.Round((nexchange * dt_amount), Convert.ToInt32(StartUpTrans.M_ROUND));
                        record.Cells["t_tien"].Value = dt_amount_f;
                        if (!string.IsNullOrEmpty(record.Cells["thue_suat"].Value.ToString())) {
                            // Thuế suất được tính dựa trên Tổng tiền, thay vì việc tính thuế theo dòng
                            var dt_tax_rate = Convert.ToDecimal(record.Cells["thue_suat"].Value);
                            dt_tax = SysFunc.Round((dt_amount * dt_tax_rate / 100), Convert.ToInt32(StartUpTrans.M_ROUND_NT));
                            record.Cells["t_thue_nt"].Value = dt_tax;
                            // Here the converted tax comes from the rounded original-currency tax
                            // times the rate. Goods lines instead take a percentage of the
                            // converted amount, so their rounding can differ.
                            dt_tax_f = SysFunc.Round((dt_tax * nexchange), Convert.ToInt32(StartUpTrans.M_ROUND));
                            record.Cells["t_thue"].Value = dt_tax_f;
                        }
                        // With no tax rate, the tax stays 0, so t_tt equals t_tien and any
                        // existing t_thue cell is not updated.
                        record.Cells["t_tt_nt"].Value = dt_amount + dt_tax;
                        record.Cells["t_tt"].Value = dt_amount_f + dt_tax_f;
                    }

            }
            // Header totals are rebuilt even when the rate is zero.
            UpdateTotalHT();
        }

        /// <summary>
        /// An empty voucher date defaults to now. While focus is still inside the date box, nothing
        /// else happens.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e) {
            if (txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;
            if (txtNgay_ct.IsFocusWithin) return;
            if (currActionTask == ActionTask.Edit || currActionTask == ActionTask.Add || currActionTask == ActionTask.Copy) {
                // In Add, Edit or Copy mode, the voucher date is copied, without its time part,
                // into `txtngay_lct`. This happens when `M_ngay_lct` is "0" or when `txtngay_lct`
                // has no date yet.
                if ((StartUpTrans.M_ngay_lct.Equals("0") || txtngay_lct.dValue == DateTime.MinValue)
                    && txtNgay_ct.dValue != DateTime.MinValue)
                    txtngay_lct.Value = txtNgay_ct.dValue.Date;
            }
        }

        /// <summary>
        /// After records are deleted, simulates an Alt+2 key press through `Win32.SendKey`, so the
        /// form reacts as if the user had pressed that shortcut.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e) {
            DalnoLio.Win32.SendKey(ModifierKeys.Alt, Key.D2);
        }

        private void FormMain_Closed(object sender, EventArgs e) {
            // When hosted inside a process named ZalnoVel, closing this form must not shut down
            // the host application.
            if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Delegates translation lookup to `StartUp`.
        /// </summary>
        public override string GetLanguageString(string code, string language) {
            return StartUp.GetLanguageString(code, language);
        }
    }
}
