using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using JalroTra.ControlLib;
using Britevex.Windows.Editors;
using Britevex.Windows.Functions;
using JalroTra.GridData;
using JalroTra.Report;
using SmVoucherLib;
using Infragistics.Windows.Editors;
using InvtLib;
using LorlaNor;
using SmErrorLib;


namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE.xaml
    /// </summary>
    public partial class FrmINCTPXE
    {

        /// <summary>
        /// Handles the end of a cell edit in the detail grid GrdCt. Depending on which column was
        /// edited, it fills dependent cells of the same record and recomputes amounts and header
        /// totals. Nothing happens unless the form is in edit mode, and any exception goes to
        /// ErrorLog.CatchMessage instead of propagating.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Edits that end while the form is not editing must not trigger any recalculation.
                if (!IsInEditMode.Value) 
                    return;
                decimal dSua_tien = 0;
                int blnSua_tkno = 0;
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out blnSua_tkno);
                // dSua_tien holds the header row's ty_gia value and is the multiplier that turns
                // gia_nt2, gia_nt, tien_nt2 and tien_nt into gia2, gia, tien2 and tien below. A
                // blank or unparsable value leaves it 0, so those products become 0 and the != 0
                // guards skip writing them.
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out dSua_tien);
                // Recalculation runs only while a grid cell is active and the detail table
                // Tables[1] has no pending deleted rows; GetChanges returns null when there are
                // none.
                if (GrdCt.ActiveCell != null && StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                {
                    // The switch keys on the edited column's name, and columns not listed here end
                    // the handler with no effect.
                    switch (e.Cell.Field.Name)
                    {
                        // Choosing an item code copies fields from its lookup row into the record,
                        // takes the two account cells from the warehouse lookups and refreshes the
                        // stock figure ton13.
                        case "ma_vt":
                            // An empty editor value leaves the whole handler through return, not
                            // just the switch.
                            if (e.Editor.Value == null) 
                                return;
                            // auCol is the autocomplete box hosted in the edited cell; its
                            // RowResult is the lookup row matched for the entered code, or null
                            // when nothing matched.
                            AutoCompleteTextBox auCol = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (auCol.RowResult != null)
                            {
                                e.Cell.Record.Cells["vt_ton_kho"].Value = auCol.RowResult["vt_ton_kho"];
                                e.Cell.Record.Cells["gia_ton"].Value = auCol.RowResult["gia_ton"];
                                e.Cell.Record.Cells["ten_vt"].Value = auCol.RowResult["ten_vt"];
                                e.Cell.Record.Cells["ten_vt2"].Value = auCol.RowResult["ten_vt2"];
                                e.Cell.Record.Cells["dvt"].Value = auCol.RowResult["dvt"];
                                // ma_nx_i and tk_vt both start from the item's tk_vt, and either
                                // can then be replaced by a warehouse's tk_dl below.
                                e.Cell.Record.Cells["ma_nx_i"].Value = auCol.RowResult["tk_vt"];
                                e.Cell.Record.Cells["tk_vt"].Value = auCol.RowResult["tk_vt"];

                                // When the header box txtMa_kho_x has text but no matched row yet,
                                // SearchInit is called before its RowResult is read again.
                                if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim())) 
                                    txtMa_kho_x.SearchInit();
                                // A non-blank tk_dl on the txtMa_kho_x row overrides tk_vt, while
                                // DBNull or blank keeps the item's account. For example, item
                                // tk_vt A and warehouse tk_dl B give tk_vt B and ma_nx_i A.
                                if (txtMa_kho_x.RowResult != null)
                                {
                                    if (txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        e.Cell.Record.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                                    }
                                }

                                // The same lookup for txtMa_kho_n, whose non-blank tk_dl overrides
                                // ma_nx_i instead of tk_vt.
                                if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim())) 
                                    txtMa_kho_n.SearchInit();
                                if (txtMa_kho_n.RowResult != null)
                                {
                                    if (txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                        e.Cell.Record.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
                                }

                                // sua_tk_vt is written straight into the underlying DataRowView
                                // rather than through a grid cell, copied from the item's lookup
                                // row.
                                DataRowView drv = e.Cell.Record.DataItem as DataRowView;
                                drv["sua_tk_vt"] = auCol.RowResult["sua_tk_vt"];

                                // The IsReadOnly binding of the tk_vt cell editor, then of the
                                // ma_nx_i one, is refreshed after the row values above change.
                                CellValuePresenter cvp = CellValuePresenter.FromCell(e.Cell.Record.Cells["tk_vt"]);
                                ControlFunction.RefreshSingleBinding(cvp, AutoCompleteTextBox.IsReadOnlyProperty);

                                cvp = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_nx_i"]);
                                ControlFunction.RefreshSingleBinding(cvp, AutoCompleteTextBox.IsReadOnlyProperty);
                            }

                            // Cap nhat ton13 de kiem tra ton
                            {
                                // A vt_ton_kho of 1 fetches ton13 through GetTon13VV for warehouse
                                // txtMa_kho_x, the item code and the trimmed ma_vv_i, but only
                                // when all three are non-blank. With flag 1 and a blank field,
                                // ton13 keeps its old value. With no matched row or any other
                                // flag, it is cleared to DBNull.
                                if (auCol.RowResult != null && ParseInt(auCol.RowResult["vt_ton_kho"]) == 1)
                                {
                                    if (!string.IsNullOrEmpty(e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim()) && !string.IsNullOrEmpty(e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim()) && !string.IsNullOrEmpty(txtMa_kho_x.Text))
                                    {
                                        e.Cell.Record.Cells["ton13"].Value = InFuncLib.GetTon13VV(SysObj, txtMa_kho_x.Text, e.Cell.Record.Cells["ma_vt"].Value.ToString(), e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
                                    }
                                }
                                else
                                {
                                    e.Cell.Record.Cells["ton13"].Value = DBNull.Value;
                                }
                            }
                            IsSua_tk_no.Value = false;
                            break;
                        // Changing ma_vv_i only refreshes ton13, by the same rules as the item
                        // case. The item row comes from the ma_vt cell's editor, with SearchInit
                        // called first when it has no match. If still nothing matches, ton13 is
                        // left as it was.
                        case "ma_vv_i":
                            CellValuePresenter cvp2 = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
                            AutoCompleteTextBox auCol2 = ControlFunction.GetAutoCompleteControl(cvp2.Editor as ControlHostEditor);
                            if (auCol2.RowResult == null) auCol2.SearchInit();
                            if (auCol2.RowResult != null)
                            {
                                if (ParseInt(auCol2.RowResult["vt_ton_kho"]) == 1)
                                {
                                    if (!string.IsNullOrEmpty(e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim()) && !string.IsNullOrEmpty(e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim()) && !string.IsNullOrEmpty(txtMa_kho_x.Text))
                                    {
                                        e.Cell.Record.Cells["ton13"].Value = InFuncLib.GetTon13VV(SysObj, txtMa_kho_x.Text, e.Cell.Record.Cells["ma_vt"].Value.ToString(), e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
                                    }
                                }
                                else
                                {
                                    e.Cell.Record.Cells["ton13"].Value = DBNull.Value;
                                }
                            }
                            break;
                        // Editing so_luong refuses a zero quantity for items whose gia_ton is 3.
                        // Otherwise, when the value really changed, the amounts are recomputed
                        // from quantity times price and totals refreshed.
                        case "so_luong":
                            if (e.Editor.Value == null) return;
                            decimal dblsl = 0, dgia_nt = 0, dgia = 0, dtien_nt = 0, dtien = 0;
                            // A failed parse leaves dblsl 0, and a DBNull cell prints as an empty
                            // string, so a blank quantity also counts as 0.
                            decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out dblsl);

                            AutoCompleteTextBox auTon = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]).Editor as ControlHostEditor);
                            // The message fires only with a matched item row, a non-null gia_ton
                            // equal to 3 and a quantity of 0. Int32.Parse throws on a non-integer
                            // gia_ton, which ends the handler through the catch at the bottom. The
                            // return keeps the entered quantity and skips all recalculation.
                            if (auTon.RowResult != null)
                                if (auTon.RowResult["gia_ton"] != DBNull.Value)
                                    if (Int32.Parse(auTon.RowResult["gia_ton"].ToString()) == 3)
                                        if (dblsl == 0)
                                        {
                                            ExMessageBox.Show(1335, SysObj, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            return;
                                        }
                            //Tính số lượng thay đổi
                            decimal dbl_tien_nt2;
                            decimal dbl_tien2;
                            if (e.Cell.IsDataChanged)
                            {
                                // A zero quantity zeroes all four price cells. The product guards
                                // below then skip every amount, so the rate-based amount cells
                                // keep their previous values.
                                if (dblsl == 0)
                                {
                                    e.Cell.Record.Cells["gia_nt"].Value = 0;
                                    e.Cell.Record.Cells["gia"].Value = 0;
                                    e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                    e.Cell.Record.Cells["gia2"].Value = 0;
                                }
                                // Cap nhat lai cac thanh tien
                                decimal.TryParse(e.Cell.Record.Cells["gia_nt"].Value.ToString(), out dgia_nt);
                                // Each amount is written only when quantity times price is
                                // non-zero. tien_nt is rounded with M_ROUND_NT when txtma_nt
                                // differs from M_ma_nt0 and with M_ROUND when they match; for
                                // example quantity 3 and gia_nt 12.345 give 37.035 before
                                // rounding.
                                if (dblsl * dgia_nt != 0)
                                    if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value = SysFunc.Round(dblsl * dgia_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value = SysFunc.Round(dblsl * dgia_nt, StartUpTrans.M_ROUND);
                                    }

                                // gia_nt2 and tien_nt2 follow the same rounding choice as gia_nt
                                // and tien_nt.
                                decimal gia_nt2 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value);
                                if (dblsl * gia_nt2 != 0)
                                    if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        e.Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round(dblsl * gia_nt2, StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        e.Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round(dblsl * gia_nt2, StartUpTrans.M_ROUND);
                                    }

                                // tien uses gia as stored in its cell and is always rounded with
                                // M_ROUND.
                                decimal.TryParse(e.Cell.Record.Cells["gia"].Value.ToString(), out dgia);
                                if (dblsl * dgia != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dblsl * dgia, StartUpTrans.M_ROUND);
                                }

                                // gia2 is not read from its cell but derived as gia_nt2 times
                                // dSua_tien, rounded with M_ROUND_GIA. tien2 is quantity times
                                // that rounded price: gia_nt2 2.5, dSua_tien 4 and quantity 3 give
                                // 10 and then 30, and the gia2 cell itself is not written here.
                                decimal gia2 = SysFunc.Round(gia_nt2 * dSua_tien, StartUpTrans.M_ROUND_GIA);
                                if (dblsl * gia2 != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(dblsl * gia2, StartUpTrans.M_ROUND);
                                }

                                

                                // When txtma_nt equals M_ma_nt0, tien and tien2 are overwritten
                                // with the rounded tien_nt and tien_nt2, replacing whatever the
                                // products above produced.
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out dtien_nt);
                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dtien_nt, StartUpTrans.M_ROUND);

                                decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out dbl_tien_nt2);
                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(dbl_tien_nt2, StartUpTrans.M_ROUND);
                                UpdateTotal();
                            }
                            break;
                        // While IsInEInvoice is true, editing gia_nt2 changes nothing. Otherwise a
                        // blank entry becomes 0, gia2, tien_nt2 and tien2 are derived from it, and
                        // header totals t_tien_nt2 and t_tien2 are re-summed from the detail
                        // table.
                        case "gia_nt2":
                            if (IsInEInvoice.Value)
                            {
                                break;
                            }
                            // blnCheckNull is true only for a non-null value whose trimmed text is
                            // not empty.
                            bool blnCheckNull = e.Editor.Value != null ? ((e.Editor.Value.ToString().Trim() == "") ? false : true) : false;
                            if (!blnCheckNull) e.Cell.Record.Cells["gia_nt2"].Value = 0;


                            decimal dblsl2 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value);
                            decimal gia_nt2a = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value);

                            // gia2 is written only when both the quantity and the derived price
                            // are non-zero, so clearing either one keeps the old gia2.
                            decimal gia2a = SysFunc.Round(gia_nt2a * dSua_tien, StartUpTrans.M_ROUND_GIA);

                            if (dblsl2 != 0 && gia2a != 0)
                            {
                                e.Cell.Record.Cells["gia2"].Value = gia2a;
                            }

                            // dbl_tien2 starts from the stored tien_nt2. When Chksua_tien is not
                            // checked, including a null IsChecked, it is replaced by quantity
                            // times gia_nt2 rounded with M_ROUND_NT; when checked, the stored
                            // amount is kept.
                            dbl_tien2 = 0;
                            dbl_tien2 = ParseDecimal(e.Cell.Record.Cells["tien_nt2"].Value);

                            if (Chksua_tien.IsChecked != true)
                            {
                                dbl_tien2 = SysFunc.Round(dblsl2 * gia_nt2a, StartUpTrans.M_ROUND_NT);
                                if (dbl_tien2 != 0)
                                {
                                    e.Cell.Record.Cells["tien_nt2"].Value = dbl_tien2;
                                    // The header row is addressed by iRow. Its t_tien_nt2 is
                                    // re-summed by SumFunction over the detail table's tien_nt2,
                                    // so the cell value has to be set before the sum.
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                }
                            }
                            // tien2 is dbl_tien2 times dSua_tien rounded with M_ROUND, for example
                            // 30 × 4 = 120. A zero result leaves tien2 and t_tien2 untouched.
                            decimal tien2 = SysFunc.Round(dbl_tien2 * dSua_tien, StartUpTrans.M_ROUND);
                            if (tien2 != 0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = tien2;
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                            }

                            // In the base currency, gia2, tien2 and header t_tien2 are copied from
                            // their nt2 counterparts, replacing the rate-based values just
                            // written.
                            if (txtma_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                            }

                            //Tính số lượng thay đổi
                            dblsl2 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                            // When the value changed, gia2 and gia are re-derived as gia_nt2 and
                            // gia_nt times dSua_tien. Each is written only for a non-zero quantity
                            // and a non-zero result.
                            if (e.Cell.IsDataChanged)
                            {
                                gia_nt2a = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                decimal gia_nta = ParseDecimal(e.Cell.Record.Cells["gia_nt"].Value, 0);

                                gia2a = SysFunc.Round(gia_nt2a * dSua_tien, StartUpTrans.M_ROUND_GIA);
                                decimal gia_a = SysFunc.Round(gia_nta * dSua_tien, StartUpTrans.M_ROUND_GIA);

                                if (dblsl2 != 0)
                                {
                                    if (gia2a != 0) e.Cell.Record.Cells["gia2"].Value = gia2a;
                                    if (gia_a != 0) e.Cell.Record.Cells["gia"].Value = gia_a;
                                }

                                dbl_tien2 = SysFunc.Round(dblsl2 * gia_nt2a, StartUpTrans.M_ROUND_NT);
                                dgia_nt = SysFunc.Round(dblsl2 * gia_nta, StartUpTrans.M_ROUND_NT);
                            }
                            break;
                        // On a changed tien_nt2, a blank entry becomes 0. If gia_nt2 is 0, it is
                        // back-computed as tien_nt2 divided by quantity, rounded with M_ROUND_GIA
                        // (30 / 4 = 7.5), or set to 0 when the quantity is 0. An existing non-zero
                        // gia_nt2 is kept even if it no longer matches.
                        case "tien_nt2":
                            if (!e.Cell.IsDataChanged)
                                break;
                            bool blnCheckNull2 = e.Editor.Value != null ? ((e.Editor.Value.ToString().Trim() == "") ? false : true) : false;
                            if (!blnCheckNull2) e.Cell.Record.Cells["tien_nt2"].Value = 0;


                            dbl_tien2 = ParseDecimal(e.Cell.Record.Cells["tien_nt2"].Value);
                            dblsl2 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value);
                            gia_nt2a = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value);
                            if (gia_nt2a == 0)
                            {
                                if (dblsl2 != 0)
                                    gia_nt2a = SysFunc.Round(dbl_tien2 / dblsl2, StartUpTrans.M_ROUND_GIA);
                                e.Cell.Record.Cells["gia_nt2"].Value = gia_nt2a;
                            }
                            // t_tien_nt2 is re-summed every time. tien2 and t_tien2 follow only
                            // when tien_nt2 times dSua_tien is non-zero, and the base currency
                            // copies both values across as in the gia_nt2 case.
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                            tien2 = SysFunc.Round(dbl_tien2 * dSua_tien, StartUpTrans.M_ROUND);
                            if (tien2 != 0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = tien2;
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                            }

                            if (txtma_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                            }
                            break;
                        // A changed tien2 is kept as typed, with blank becoming 0, and only the
                        // header t_tien2 is re-summed; no price is back-computed from it.
                        case "tien2":
                            if (!e.Cell.IsDataChanged)
                                break;
                            bool blnCheckNull3 = e.Editor.Value != null ? ((e.Editor.Value.ToString().Trim() == "") ? false : true) : false;
                            if (!blnCheckNull3) e.Cell.Record.Cells["tien2"].Value = 0;

                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                            break;

                        // On a changed gia_nt, tien_nt becomes quantity times the new price, gia
                        // becomes price times dSua_tien, tien becomes quantity times gia, and
                        // totals are updated. The price is read from the editor value, not the
                        // cell, and a null editor value ends the handler.
                        case "gia_nt":
                            if (e.Editor.Value == null) return;
                            if (e.Cell.IsDataChanged)
                            {
                                dblsl = 0;
                                dgia_nt = 0;
                                dgia = 0;
                                dtien_nt = 0;
                                dtien = 0;
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out dblsl);
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out dtien_nt);
                                decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out dtien);
                                decimal.TryParse(e.Editor.Value.ToString(), out dgia_nt);
                                if (dblsl * dgia_nt != 0)
                                {
                                    dtien_nt = dblsl * dgia_nt;
                                    if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        dtien_nt = SysFunc.Round(dtien_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        dtien_nt = SysFunc.Round(dtien_nt, StartUpTrans.M_ROUND);
                                    }
                                    e.Cell.Record.Cells["tien_nt"].Value = dtien_nt;
                                }

                                // With dSua_tien and gia_nt both non-zero, gia is their product
                                // rounded with M_ROUND_GIA, so gia_nt 2.5 and dSua_tien 4 give 10.
                                // In the base currency, gia is then replaced by gia_nt itself,
                                // rounded.
                                if (dSua_tien * dgia_nt != 0)
                                    e.Cell.Record.Cells["gia"].Value = SysFunc.Round(dSua_tien * dgia_nt, StartUpTrans.M_ROUND_GIA);

                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["gia"].Value = SysFunc.Round(dgia_nt, StartUpTrans.M_ROUND_GIA);

                                // tien uses gia re-read from the cell, so a gia that could not be
                                // derived keeps its old value and still feeds tien. In the base
                                // currency, tien is then replaced by tien_nt, which here is the
                                // cell's parsed value when quantity times price was zero.
                                decimal.TryParse(e.Cell.Record.Cells["gia"].Value.ToString(), out dgia);
                                if (dblsl * dgia != 0)
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dblsl * dgia, StartUpTrans.M_ROUND);

                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dtien_nt, StartUpTrans.M_ROUND);
                                UpdateTotal();
                            }
                            break;
                        // A changed tien_nt converts to tien as tien_nt times dSua_tien rounded
                        // with M_ROUND, or tien_nt rounded directly in the base currency. Quantity
                        // and prices are not back-computed.
                        case "tien_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                dblsl = 0;
                                dtien_nt = 0;
                                dtien = 0;
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out dtien_nt);
                                decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out dtien);
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out dblsl);
                                if (dtien_nt * dSua_tien != 0)
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dtien_nt * dSua_tien, StartUpTrans.M_ROUND);
                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dtien_nt, StartUpTrans.M_ROUND);
                                UpdateTotal();
                            }
                            break;
                        // A changed gia recomputes only tien, as quantity times the editor's price
                        // rounded with M_ROUND, skipped when the product is zero; gia_nt is left
                        // as it is.
                        case "gia":
                            if (e.Cell.IsDataChanged)
                            {
                                dblsl = 0;
                                dgia = 0;
                                dtien_nt = 0;
                                dtien = 0;
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out dblsl);
                                decimal.TryParse(e.Editor.Value.ToString(), out dgia);
                                if (dgia * dblsl != 0)
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(dblsl * dgia, StartUpTrans.M_ROUND);
                                UpdateTotal();
                            }
                            break;
                        // Editing tien only refreshes totals through UpdateTotal, whether or not
                        // the value changed.
                        case "tien":
                            dblsl = 0;
                            dtien_nt = 0;
                            dtien = 0;
                            decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out dblsl);
                            decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out dtien_nt);
                            decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out dtien);
                            UpdateTotal();
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Every exception in the handler, including a failed Int32.Parse, is logged here
                // and swallowed. The edit then stands with whatever cells had been set before the
                // failure.
                ErrorLog.CatchMessage(ex);
            }
        }

    }
	
	
}
