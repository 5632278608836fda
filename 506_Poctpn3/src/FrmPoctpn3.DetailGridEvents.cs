/*
 * Handles events of the detail grid GrdCt on the voucher form. When a cell edit ends, it
 * recalculates the other cells of the same row, depending on which field was edited. That covers
 * lookup data after ma_vt or ma_kho_i, stock refresh, and the price, quantity and amount chain. F4
 * adds or copies rows and F8 deletes rows. Both events work on SmVoucherLib.StartUpTrans.DsTrans,
 * where Tables[1] holds the detail rows bound to the grid and DefaultView[0] of Tables[0] receives
 * the column totals. Amount edits always finish by setting tien and tien_nt and then calling
 * Sum_ALL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using ExMessageBox = JalroTra.ExMessageBox;
using JalroTra;
using JalroTra.ControlLib;
namespace Poctpn3
{
    public partial class FrmPoctpn3 : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Dispatches on the name of the edited field and writes results into cells of the same
        /// record. A `return` inside a case leaves the whole handler, not just the switch. Any
        /// exception is passed to ErrorLog.CatchMessage, so it does not escape the grid event.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Edits that end while the form's IsInEditMode flag is false cause no
                // recalculation at all.
                if (!IsInEditMode.Value) return;
                var record = e.Cell.Record;
                var dataRow = record.DataItem as System.Data.DataRowView;
                // A row in the Deleted state cannot have its current values read, so it is
                // skipped, as is the case where the grid has no active cell.
                if (GrdCt.ActiveCell != null && dataRow.Row.RowState != System.Data.DataRowState.Deleted)
                {
                    // Every write below goes through this cell collection, so it lands in the row
                    // that was just edited.
                    var cells =e.Cell.Record.Cells;
                    switch (e.Cell.Field.Name)
                    {
                        #region ma_vt
                        case "ma_vt":
                        {
                            // Nothing is copied unless the ma_vt cell really changed and holds a
                            // value.
                            if (e.Editor.Value == null || !e.Cell.IsDataChanged) return;
                            // RowResult is the lookup row picked in the ma_vt autocomplete. aRow
                            // refers to the same row.
                            var autoCompleteTextBox = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            System.Data.DataRow aRow = autoCompleteTextBox.RowResult;
                            // When the autocomplete reports a new choice, the row is refilled from
                            // the lookup. Otherwise only the ma_kho_i lookup is re-run, in the
                            // else branch.
                            if (autoCompleteTextBox.IsDataChanged)
                            {
                                if (autoCompleteTextBox.RowResult != null)
                                {
                                    string loaivt = autoCompleteTextBox.RowResult["loai_vt"].ToString().Trim();
                                    string suatenvt = autoCompleteTextBox.RowResult["sua_ten_vt"].ToString().Trim();
                                    cells["sua_ten_vt"].Value = suatenvt;
                                    cells["loai_vt"].Value = loaivt;
                                    
                                    cells["ten_vt"].Value = autoCompleteTextBox.RowResult["ten_vt"];
                                    cells["ten_vt2"].Value = autoCompleteTextBox.RowResult["ten_vt2"];
                                    cells["dvt"].Value = autoCompleteTextBox.RowResult["dvt"];
                                    // tk_vt is replaced from the lookup only when the cell is
                                    // blank or the lookup's sua_tk_vt is "0". For example, a cell
                                    // already holding an account with sua_tk_vt "1" keeps that
                                    // account.
                                    if (string.IsNullOrEmpty(cells["tk_vt"].Value.ToString().Trim()) || autoCompleteTextBox.RowResult["sua_tk_vt"].ToString().Trim().Equals("0")) cells["tk_vt"].Value = autoCompleteTextBox.RowResult["tk_vt"];
                                    (e.Cell.Record.DataItem as DataRowView)["vt_ton_kho"] = autoCompleteTextBox.RowResult["vt_ton_kho"];

                                    // ma_kho_i takes ma_kho_def only when that default is
                                    // non-blank. chi_co_kho_nay is always copied, even when empty.
                                    if (aRow["ma_kho_def"].ToString().Trim() != "") cells["ma_kho_i"].Value = aRow["ma_kho_def"];
                                    cells["chi_co_kho_nay"].Value = aRow["chi_co_kho_nay"];

                                    // This runs after the default warehouse was set, so a loai_vt
                                    // found in StartUp.list7181 clears that default again.
                                    // SetEmptyByLoaivt is then applied for the same loai_vt.
                                    if (StartUp.list7181.Any(x => x == loaivt)) 
                                        e.Cell.Record.Cells["ma_kho_i"].Value = "";
                                    SetEmptyByLoaivt(loaivt, e.Cell.Record);

                                    // Reads the autocomplete behind the ma_kho_i cell so that its
                                    // lookup row can be used below.
                                    var editor = CellValuePresenter.FromCell(cells["ma_kho_i"]);
                                    var ac = ControlFunction.GetAutoCompleteControl(editor.Editor as ControlHostEditor);
                                    if (ac != null)
                                    {
                                        // After SearchInit, a non-blank tk_dl from the warehouse
                                        // row overrides the tk_vt set from the material row. The
                                        // warehouse account wins because it is written later.
                                        ac.SearchInit();
                                        if (ac.RowResult != null)
                                        {
                                            if (ac.RowResult["tk_dl"] != DBNull.Value &&
                                                !string.IsNullOrEmpty(ac.RowResult["tk_dl"].ToString().Trim()))
                                                cells["tk_vt"].Value = ac.RowResult["tk_dl"];
                                        }
                                        CheckDmfixDmkho(ac);
                                    }
                                    // sua_tk_vt is written straight into the data item. dmvt_dvt
                                    // and dmvt_dvt_hai keep the lookup's dvt and dvt_hai, separate
                                    // from the editable dvt cell.
                                    DataRowView rDetails = (e.Cell.Record.DataItem as DataRowView);
                                    rDetails["sua_tk_vt"] = autoCompleteTextBox.RowResult["sua_tk_vt"];
                                    (e.Cell.Record as DataRecord).Cells["dmvt_dvt"].Value = autoCompleteTextBox.RowResult["dvt"];
                                    (e.Cell.Record as DataRecord).Cells["dmvt_dvt_hai"].Value = autoCompleteTextBox.RowResult["dvt_hai"];

                                    // The IsReadOnly binding of the tk_vt editor is refreshed
                                    // after the row's values have been replaced.
                                    var edtma_tk_vt = CellValuePresenter.FromCell(cells["tk_vt"]);

                                    //Sửa Tài khoản
                                    ControlFunction.RefreshSingleBinding(edtma_tk_vt, AutoCompleteTextBox.IsReadOnlyProperty);
                                    // When the lookup's vt_ton_kho is "0", quantity and both
                                    // prices are zeroed. Only the header's t_so_luong is re-summed
                                    // here, over detail rows that pass the detail view's
                                    // RowFilter.
                                    if (autoCompleteTextBox.RowResult["vt_ton_kho"].ToString().Equals("0"))
                                    {
                                        cells["so_luong"].Value = 0;
                                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)",SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString());
                                        cells["gia_nt0"].Value = 0;
                                        cells["gia0"].Value = 0;
                                    }

                                    // ma_td4_i is filled only when the first field layout has both
                                    // ma_vv_i and ma_td4_i. A get_matd4 result of "FALSE" leaves
                                    // the existing value as it is.
                                    FieldCollection fields = e.Cell.DataPresenter.FieldLayouts[0].Fields;
                                    if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
                                    {
                                        string ma_td4_ti = SmVoucherLib.StartUpTrans.get_matd4(SmVoucherLib.StartUpTrans.Ma_ct, cells["ma_vt"].Value.ToString().Trim(), cells["ma_vv_i"].Value.ToString().Trim());
                                        if(!(ma_td4_ti.Equals("FALSE"))) cells["ma_td4_i"].Value = ma_td4_ti;
                                    }
                                    // The stock refresh runs last, after warehouse, unit and
                                    // account have all been settled for the new material.
                                    UpdateTonKho(e.Cell.Record);
                                }
                            }
                            else
                            {
                                // The autocomplete reports no new choice here. When IsEditMode is
                                // set, only the warehouse lookup is re-initialised and checked
                                // again.
                                if (IsEditMode)
                                {
                                    var editor = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
                                    var ac = ControlFunction.GetAutoCompleteControl(editor.Editor as ControlHostEditor);
                                    if (ac != null)
                                    {
                                        ac.SearchInit();
                                        CheckDmfixDmkho(ac);
                                    }
                                }
                            }
                        }
                        break;
                        #endregion
                        #region dvt
                        case "dvt":
                            if (e.Editor.Value == null) return;
                            // A unit change only triggers the stock refresh for the record.
                            UpdateTonKho(e.Cell.Record);
                            break;
                        #endregion
                        #region ma_kho_i
                        case "ma_kho_i":
                        {
                            if (e.Editor.Value == null) return;
                            // First the ma_vt lookup is re-run and tk_vt reset from the material
                            // when its sua_tk_vt is "0". Then the chosen warehouse's tk_dl
                            // overrides it, which gives the same precedence as in the ma_vt case.
                            var aaa = CellValuePresenter.FromCell(cells["ma_vt"]);
                            var ac = ControlFunction.GetAutoCompleteControl(aaa.Editor as ControlHostEditor);
                            if (ac != null)
                            {
                                ac.SearchInit();
                                if (ac.RowResult != null)
                                {
                                    if (ac.RowResult["sua_tk_vt"].ToString().Equals("0"))
                                        cells["tk_vt"].Value = ac.RowResult["tk_vt"];
                                }
                            }
                            var edtma_kho_i = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (edtma_kho_i != null)
                            {
                                edtma_kho_i.SearchInit();
                                if (edtma_kho_i.RowResult != null)
                                {
                                    if (edtma_kho_i.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(edtma_kho_i.RowResult["tk_dl"].ToString().Trim()))
                                        cells["tk_vt"].Value = edtma_kho_i.RowResult["tk_dl"];
                                    // dia_chi_kho is copied only when the warehouse lookup table
                                    // actually has a dia_chi column.
                                    if (edtma_kho_i.RowResult.Table.Columns.Contains("dia_chi")) cells["dia_chi_kho"].Value = edtma_kho_i.RowResult["dia_chi"];
                                }
                            }
                            // The stock refresh runs only when the ma_vt lookup has a current row.
                            if (ac.RowResult != null)
                            {
                                UpdateTonKho(e.Cell.Record);
                            }
                        }
                        break;
                        #endregion
                        #region so_luong
                        case "so_luong":
                        {
                            try
                            {
                                    // An emptied quantity cell is written back as 0. The value
                                    // used below comes from the editor's nValue.
                                    if (e.Editor.Value == DBNull.Value) cells["so_luong"].Value = 0;
                                    decimal so_luong = 0;
                                    decimal gia_nt0 = 0;
                                    decimal gia0 = 0;
                                    so_luong = (e.Editor as NumericTextBox).nValue;
                                    // With a zero quantity, the ma_vt lookup is checked. If it has
                                    // no row yet, it is only initialised and no check happens on
                                    // this edit.
                                    if (so_luong == 0)
                                    {
                                        var cell = CellValuePresenter.FromCell(cells["ma_vt"]);
                                        var ac = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
                                        if (ac.RowResult == null)
                                        {
                                            ac.SearchInit();
                                        }
                                        else
                                        {
                                            // Materials whose gia_ton is "3" may not keep a zero
                                            // quantity. Message 355 is shown, then so_luong is
                                            // re-activated and put back into edit mode.
                                            if (ac.RowResult["gia_ton"].ToString().Trim().Equals("3"))
                                            {
                                                ExMessageBox.Show(355, "Vật tư tính tồn theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                // The re-activation is queued at Background
                                                // priority, so it runs after the grid has finished
                                                // ending the current edit.
                                                GrdCt.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    cells["so_luong"].IsActive = true;
                                                    GrdCt.ExecuteCommand(DataPresenterCommands
                                                        .StartEditMode);
                                                }), System.Windows.Threading.DispatcherPriority.Background);
                                            }
                                        }
                                    }
                                    // Amounts are recalculated only when the quantity really
                                    // changed. Unparsable prices count as 0.
                                    if (e.Cell.IsDataChanged)
                                    {
                                       
                                        decimal TIEN0 = 0;
                                        decimal tien = 0;
                                        decimal CP0 = 0;
                                        decimal CP = 0;
                                        decimal.TryParse(cells["gia_nt0"].Value.ToString(), out gia_nt0);
                                        decimal.TryParse(cells["gia0"].Value.ToString(), out gia0);
                                        // When the voucher currency equals M_ma_nt0, tien0 simply
                                        // copies tien_nt0. For example, gia_nt0 12.5 and so_luong
                                        // 4 give 50 in both cells. A zero product leaves the
                                        // existing amounts untouched.
                                        if (cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                                        {
                                            if (gia_nt0 * so_luong != 0)
                                            {
                                                cells["tien_nt0"].Value = LorlaNor.SysFunc.Round(gia_nt0 * so_luong,SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                                cells["tien0"].Value = cells["tien_nt0"].Value;
                                            }
                                        }
                                        else
                                        {
                                            // In a foreign currency the two amounts come from
                                            // their own prices. tien_nt0 is rounded with
                                            // M_ROUND_NT and tien0 with M_ROUND.
                                            if (gia_nt0 * so_luong != 0)
                                                cells["tien_nt0"].Value = LorlaNor.SysFunc.Round(gia_nt0 * so_luong,SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                            if (gia0 * so_luong != 0)
                                                cells["tien0"].Value = LorlaNor.SysFunc.Round(gia0 * so_luong,SmVoucherLib.StartUpTrans.M_ROUND);
                                        }
                                        // The amounts are read back from the row's data item, with
                                        // 0 if parsing fails. Then tien = tien0 + cp and tien_nt =
                                        // tien_nt0 + cp_nt; for example, tien0 50 and cp 5 give
                                        // tien 55.
                                        decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien0"].ToString(), out TIEN0);
                                        decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien_nt0"].ToString(), out tien);
                                        decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp"].ToString(),out CP0);
                                        decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp_nt"].ToString(),out CP);
                                        cells["tien"].Value = TIEN0 + CP0;
                                        cells["tien_nt"].Value = tien + CP;
                                        // Header totals are recomputed only after the row's own
                                        // totals are final.
                                        Sum_ALL();
                                    }
                            }
                            catch(Exception ex)
                            {
                                    
                                SmErrorLib.ErrorLog.CatchMessage(ex);
                            }
                        }
                        break;
                        #endregion
                        #region gia_nt0
                        case "gia_nt0":
                        {
                            // An emptied price cell is written back as 0 before the change test.
                            if (e.Editor.Value == DBNull.Value) cells["gia_nt0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = 0;
                                decimal gia_nt0 = 0;
                                decimal ty_gia = 0;
                                decimal tien0 = 0;
                                decimal tien = 0;
                                decimal cp0 = 0;
                                decimal cp = 0;
                                decimal.TryParse(cells["so_luong"].Value.ToString(), out so_luong);
                                gia_nt0 = (e.Editor as NumericTextBox).nValue;
                                ty_gia = txtTy_gia.nValue;
                                if(cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                                {
                                    if (gia_nt0 * so_luong != 0)
                                    {
                                        // When ChkSuaTien is checked, amounts keep their manually
                                        // entered values and are not recomputed from price times
                                        // quantity.
                                        if (ChkSuaTien.IsChecked != true)
                                        {
                                            tien = LorlaNor.SysFunc.Round(so_luong * gia_nt0,SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                            cells["tien_nt0"].Value = tien;
                                            cells["tien0"].Value = tien;
                                        }

                                    }
                                    // In the base currency gia0 always follows gia_nt0, whether or
                                    // not the amount was recomputed.
                                    cells["gia0"].Value = gia_nt0;
                                }
                                else
                                {
                                    if (gia_nt0 * so_luong != 0)
                                    {
                                        if (ChkSuaTien.IsChecked != true)
                                        {
                                            tien = LorlaNor.SysFunc.Round(so_luong * gia_nt0,SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                            cells["tien_nt0"].Value = tien;
                                        }

                                    }
                                    // In a foreign currency, gia0 = gia_nt0 × ty_gia rounded with
                                    // M_ROUND_GIA. tien0 uses the tien computed just above; for
                                    // example, so_luong 2, gia_nt0 10 and ty_gia 25000 give
                                    // tien_nt0 20, gia0 250000 and tien0 500000.
                                    if (gia_nt0 * ty_gia != 0)
                                        cells["gia0"].Value = LorlaNor.SysFunc.Round(gia_nt0 * ty_gia, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                    // If the amount was not recomputed, because ChkSuaTien is
                                    // checked or the product is 0, tien stays 0 here and tien0 is
                                    // left as it was.
                                    if (tien * ty_gia != 0)
                                        cells["tien0"].Value = LorlaNor.SysFunc.Round(tien * ty_gia, SmVoucherLib.StartUpTrans.M_ROUND);
                                }
                                // tien and tien_nt are rebuilt from the stored amounts plus cp and
                                // cp_nt, exactly as in the quantity case.
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien0"].ToString(), out tien0);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien_nt0"].ToString(), out tien);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp"].ToString(),out cp0);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp_nt"].ToString(),out cp);
                                cells["tien"].Value = tien0 + cp0;
                                cells["tien_nt"].Value =tien + cp;
                                Sum_ALL();
                            }
                        }
                        break;
                        #endregion
                        #region tien_nt0
                        case "tien_nt0":
                        {
                            // An emptied amount is written back as 0. The edited amount itself is
                            // taken from the editor's nValue.
                            if (e.Editor.Value == DBNull.Value) cells["tien_nt0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal ty_gia = 0;
                                decimal TIEN0 = 0;
                                decimal tien = 0;
                                decimal CP0 = 0;
                                tien = (e.Editor as NumericTextBox).nValue;
                                ty_gia = txtTy_gia.nValue;

                                // In the base currency tien0 copies tien_nt0. In a foreign
                                // currency it is tien_nt0 × ty_gia rounded with M_ROUND, and it is
                                // left unchanged when that product is 0.
                                if (cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                                    cells["tien0"].Value = cells["tien_nt0"].Value;
                                else
                                {
                                    if (tien * ty_gia != 0)
                                        cells["tien0"].Value = LorlaNor.SysFunc.Round(tien * ty_gia, SmVoucherLib.StartUpTrans.M_ROUND);
                                }
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien0"].ToString(), out TIEN0);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp"].ToString(), out CP0);
                                cells["tien"].Value = TIEN0 + CP0;
                                decimal CP = 0;
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp_nt"].ToString(), out CP);
                                // tien_nt uses the edited amount directly, not a value re-read
                                // from the data item.
                                cells["tien_nt"].Value = tien + CP;
                                var so_luong = ParseDecimal(cells["so_luong"].Value);
                                var gia_nt0 = ParseDecimal(cells["gia_nt0"].Value);
                                // A missing price is derived back from the amount only when
                                // gia_nt0 is 0. For example, tien 100 and so_luong 8 give 12.5,
                                // rounded with M_ROUND_GIA_NT. A zero quantity leaves the price at
                                // 0, which avoids dividing by zero.
                                if (gia_nt0 == 0)
                                {
                                    if (so_luong != 0)
                                        gia_nt0 = LorlaNor.SysFunc.Round(tien / so_luong,SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT);
                                    cells["gia_nt0"].Value = gia_nt0;
                                }
                                Sum_ALL();

                            }

                        }
                        break;
                        #endregion
                        #region gia0
                        case "gia0":
                        {
                            // An emptied price cell is written back as 0 before the change test.
                            if (e.Editor.Value == DBNull.Value) cells["gia0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal gia0 = 0;
                                decimal TIEN0 = 0;
                                decimal so_luong = 0;
                                decimal CP0 = 0;
                                gia0 = (e.Editor as NumericTextBox).nValue;
                                decimal.TryParse(cells["so_luong"].Value.ToString(), out so_luong);
                                // Only the base-currency side is touched here. tien0 = gia0 ×
                                // so_luong rounded with M_ROUND, then tien = tien0 + cp, and
                                // tien_nt is not changed.
                                if (gia0 * so_luong != 0)
                                    cells["tien0"].Value = LorlaNor.SysFunc.Round(gia0 * so_luong, SmVoucherLib.StartUpTrans.M_ROUND);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien0"].ToString(), out TIEN0);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp"].ToString(),out CP0);
                                cells["tien"].Value = TIEN0 + CP0;
                                Sum_ALL();
                            }
                        }
                        break;
                        #endregion
                        #region tien0
                        case "tien0":
                        {
                            // A direct edit of tien0 only rebuilds tien as tien0 + cp. A value
                            // that cannot be parsed counts as 0.
                            if (e.Cell.IsDataChanged)
                            {
                                decimal TIEN0 = 0;
                                decimal CP0 = 0;
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["tien0"].ToString(), out TIEN0);
                                decimal.TryParse((e.Cell.Record.DataItem as DataRowView)["cp"].ToString(), out CP0);
                                cells["tien"].Value = TIEN0 + CP0;
                                Sum_ALL();
                            }
                        }
                        break;
                        #endregion
                        #region ma_vv_i
                        case "ma_vv_i":
                        {
                            // A change of ma_vv_i refreshes stock, then looks up ma_td4_i for the
                            // current ma_vt and ma_vv_i. A result of "FALSE" leaves the cell
                            // unchanged.
                            if (e.Cell.IsDataChanged)
                            {
                                UpdateTonKho(e.Cell.Record);


                                string ma_td4_ti = SmVoucherLib.StartUpTrans.get_matd4(SmVoucherLib.StartUpTrans.Ma_ct, cells["ma_vt"].Value.ToString().Trim(), cells["ma_vv_i"].Value.ToString().Trim());
                                
                                if(!(ma_td4_ti.Equals("FALSE"))) cells["ma_td4_i"].Value = ma_td4_ti;
                            }
                        }
                        break;
                        #endregion
                    }
                }
            }
            catch (System.Exception ex)
            {
                                    
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {

        }

        /// <summary>
        /// Key handling applies only while IsInEditMode is true. F4 adds or copies detail rows, and
        /// F8 deletes rows after a confirmation.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    var record = GrdCt.ActiveRecord as DataRecord;
                    // F4 does nothing unless the active record already has a non-empty ma_vt.
                    if (record == null || record.Cells["ma_vt"].Value == null ||
                        record.Cells["ma_vt"].Value.ToString() == "") return;
                    switch (Keyboard.Modifiers)
                    {
                        // Plain F4 appends a row through NewRowCt, then activates the grid's last
                        // record and puts the cursor on its ma_vt cell.
                        case ModifierKeys.None:
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                            break;
                        // Ctrl+F4 inserts one new row through InsertRecord when nothing is
                        // selected. With a selection, it copies the selected records, focusing
                        // ma_vt in both cases.
                        case ModifierKeys.Control:
                            var records = ((DataRecord[])GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray());
                            if (records.Length == 0)
                                InsertRecord(() =>
                                {
                                    NewRowCt();
                                }, GrdCt, "ma_vt");
                            else
                                CopyMultiRecord(records, GrdCt,"ma_vt");
                            break;
                    }

                    break;
                case Key.F8:
                    Record[] selectRecords = GrdCt.GetSelectedRecords();
                    // With no selection the active row is the target and message 360 asks for
                    // confirmation; with a selection, message 1073 is used. Both default to No,
                    // and answering No ends the F8 handling.
                    if(selectRecords.Length == 0)
                    {
                        if (JalroTra.ExMessageBox.Show(360, "Có xóa dòng ghi hiện thời không?",
                            MessageBoxButton.YesNo, MessageBoxImage.Question,
                            MessageBoxResult.No) ==
                            MessageBoxResult.No)
                        break;
                    }
                    else
                    {
                        if (JalroTra.ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?",
                               MessageBoxButton.YesNo, MessageBoxImage.Question,
                               MessageBoxResult.No) ==
                               MessageBoxResult.No)
                            break;
                    }
                    // The record used for positioning is the active record, or the first selected
                    // one when there is no active record.
                    var dr = GrdCt.ActiveRecord as DataRecord;
                    if (dr == null && selectRecords.Length > 0)
                        dr = selectRecords[0] as DataRecord;
                    if (dr != null)
                    {
                        int index = 0, nextPos = 0;
                        Cell activeCell = GrdCt.ActiveCell;

                        // Deleting the only record first adds a fresh record, so the grid is not
                        // left empty. Deleting the last of several records keeps index one above
                        // it; for example, removing index 4 of 5 gives index 3. Any other deletion
                        // leaves index at 0, so the first record becomes active.
                        if (dr.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else
                            if (dr.Index == GrdCt.Records.Count - 1)
                            index = dr.Index - 1;
                        // nextPos is the active cell's field index, or 0 when there is no active
                        // cell.
                        nextPos = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                        // The pending edit is discarded before rows are removed, so the grid is
                        // not left editing a row that no longer exists.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (nextPos >= 0)
                        {
                            // Each row is taken from its record's own data item, whatever the
                            // detail view's order.
                            if (selectRecords.Length == 0)
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove((dr.DataItem as DataRowView).Row);
                            else
                            {
                                // Each selected record's row is removed from Tables[1] one by one.
                                foreach (DataRecord item in selectRecords)
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove((item.DataItem as DataRowView).Row);
                            }
                            // AcceptChanges also marks every remaining detail row as Unchanged,
                            // not just the rows affected by the removal.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // The saved index is clamped to the last remaining record before it is
                            // made active.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[index > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : index];
                            // Header totals are re-summed over detail rows passing the view's
                            // RowFilter. If no rows match, Compute returns DBNull, which is what
                            // gets stored. Sum_ALL then runs on the updated header.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt0)",SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)",SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Compute("sum(cp_nt)",SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Compute("sum(cp)",SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            Sum_ALL();
                        }
                    }
                    break;
            }
        }
    }
}
