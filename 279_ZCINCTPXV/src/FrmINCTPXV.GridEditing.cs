/*
 * Recomputes the other cells of a GrdCt detail row after a cell edit ends, choosing the work by
 * the name of the edited field. Header values sua_tien and ty_gia come from the first view row of
 * DsTrans.Tables[0], and the grid record is reached through its DataRowView. The switch then
 * rewrites sibling cells such as tien_nt, gia and tien from the edited one. Some branches refresh
 * the header totals t_tien_nt2 and t_tien2 in Tables[0].Rows[iRow] by summing Tables[1] columns,
 * while others call UpdateTotal. The dvt branch instead fills the ton13 columns from lookups
 * through InFuncLib, and any exception is handed to ErrorLog.CatchMessage.
 */
using System;
using System.Data;
using System.Windows.Controls;
using JalroTra;
using System.Windows;
using InvtLib;
using SmVoucherLib;
// using static JalroTra.CodeValueBindingFunction; (names nothing used; no such class)
using static JalroTra.ControlLib.ControlFunction;
using static LorlaNor.SysFunc;
// using static SmVoucherLib.IFormObj; (names nothing used; no such class)
using static JalroTra.StartupBase;
// using static SmVoucherLib.AutoCompleteFilter; (names nothing used; no such class)

namespace ZCINCTPXV
{
    public partial class FrmINCTPXV : FormTrans
    {
        /// <summary>
        /// Runs when a GrdCt cell leaves edit mode; it reads the edited field name and record from
        /// e and writes back into other cells of that same record.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Every branch runs inside this try, including int.Parse and decimal multiplication,
            // so a throw ends the handler and leaves cells already written with their new values.
            try
            {
                // When IsInEditMode's value is false, a finished cell edit triggers no
                // recalculation at all.
                if (!IsInEditMode.Value) return;

                decimal tyGia;
                tyGia = 0;
                int suaTien = 0;
                // decimal.TryParse leaves tyGia at 0 when ty_gia is empty or not numeric; every
                // product with tyGia below is then 0, so the writes guarded by a non-zero test are
                // skipped and those cells keep their old values.
                Int32.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out suaTien);
                decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia);

                System.Data.DataRowView rowView = e.Cell.Record.DataItem as System.Data.DataRowView;
                // Deleted rows are skipped because reading current values from a deleted DataRow
                // throws DeletedRowInaccessibleException; the IsEditMode and ActiveCell checks
                // limit recalculation to edits made with an active cell.
                if (this.IsEditMode && this.GrdCt.ActiveCell != null && rowView.Row.RowState != System.Data.DataRowState.Deleted)
                {
                    // A return inside a case leaves the handler, which here acts like break
                    // because nothing follows the switch.
                    switch (e.Cell.Field.Name)
                    {
                        case "ma_vt":
                            if (e.Editor.Value == null) return;

                            // The ma_vt cell is hosted by an AutoCompleteTextBox, and
                            // OnMa_vt_Changed runs only when that box reports its data changed, so
                            // leaving the cell with the same code does nothing.
                            AutoCompleteTextBox maVtControl = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (maVtControl.IsDataChanged)
                            {
                                this.OnMa_vt_Changed(e.Cell, maVtControl);
                            }
                            break;

                        case "dvt":
                            if (e.Editor.Value == null) return;

                            Infragistics.Windows.DataPresenter.CellCollection cells = e.Cell.Record.Cells;
                            // vt_ton_kho equal to 1 sends the row into the ton13 lookups; any
                            // other value clears ton13 to DBNull in the else branch.
                            if (ParseInt(cells["vt_ton_kho"].Value, 0) == 1)
                            {
                                // UpdateTon13 gets the voucher code, the grid record and the
                                // header view row; afterwards, when M_QL_LOT_CK is "1", the
                                // handler stops and none of the ton13 lookups below run.
                                InvtLib.FuncTon13.Ton.UpdateTon13(SmVoucherLib.StartUpTrans.Ma_ct, e.Cell.Record, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                                if (InvtLib.FuncTon13.Ton.M_QL_LOT_CK == "1") return;
                                // The two-dvt path runs only when the M_TON_KHO13 option and
                                // StartUp.M_2DVT_CK are both "1"; otherwise the single GetTon13
                                // lookup in the else branch is used.
                                if (((object)SysObj.GetOption("M_TON_KHO13")).ToString().Equals("1") && StartUp.M_2DVT_CK.Equals("1"))
                                {
                                    // The edited cell here is dvt, so the ma_vt editor is fetched
                                    // separately through that cell's CellValuePresenter.
                                    Infragistics.Windows.DataPresenter.CellValuePresenter cellValuePresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(cells["ma_vt"]);
                                    JalroTra.AutoCompleteTextBox maVt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.Editors.ValuePresenter)cellValuePresenter).Editor as JalroTra.ControlHostEditor);
                                    string dc = string.Empty;
                                    string dc2 = string.Empty;
                                    if (maVt != null)
                                    {
                                        // SearchInit runs before RowResult is read so dc and dc2
                                        // come from the row found for the current ma_vt; when maVt
                                        // or RowResult is null, or a column is DBNull or blank,
                                        // they stay empty strings.
                                        maVt.SearchInit();
                                        if (maVt.RowResult != null)
                                        {
                                            if (maVt.RowResult["dvt"] != System.DBNull.Value && !string.IsNullOrEmpty(maVt.RowResult["dvt"].ToString().Trim()))
                                            {
                                                dc = maVt.RowResult["dvt"].ToString().Trim();
                                            }
                                            if (maVt.RowResult["dvt_hai"] != System.DBNull.Value && !string.IsNullOrEmpty(maVt.RowResult["dvt_hai"].ToString().Trim()))
                                            {
                                                dc2 = maVt.RowResult["dvt_hai"].ToString().Trim();
                                            }
                                        }
                                    }


                                    // The lookup uses the header txtMa_kho_x and txtMa_vv_x values
                                    // plus dc and dc2, and its first row feeds modes "1" and "3".
                                    System.Data.DataTable tonTable = (System.Data.DataTable)InFuncLib.GetTon13_2DVT(SysObj, txtMa_kho_x.Text, ((object)cells["ma_vt"].Value).ToString(), txtMa_vv_x.Text, dc, dc2);
                                    // A StartUp.M_TON_KHO13_2DVT value other than "1", "2" or "3"
                                    // leaves ton13 unchanged.
                                    switch (StartUp.M_TON_KHO13_2DVT)
                                    {
                                        case "1":
                                            if (tonTable.Rows.Count > 0)
                                            {
                                                // Mode "1" picks the column matching the row's dvt:
                                                // equal to dc gives ton00, equal to dc2 gives
                                                // ton00_dvt_hai, neither leaves ton13 as it was.
                                                // Because dc is tested first, a blank dvt with a
                                                // blank dc takes ton00.
                                                string dvtValue = ((object)cells["dvt"].Value).ToString().Trim();
                                                if (dvtValue.Equals(dc))
                                                    cells["ton13"].Value = tonTable.Rows[0]["ton00"];
                                                else
                                                {
                                                    if (dvtValue.Equals(dc2))
                                                        cells["ton13"].Value = tonTable.Rows[0]["ton00_dvt_hai"];
                                                }
                                            }
                                            break;
                                        case "2":
                                            // Mode "2" uses the single lookup with the row's own
                                            // ma_vv_i instead of the header txtMa_vv_x, and only
                                            // when ma_vt and txtMa_kho_x are both non-empty.
                                            if (!string.IsNullOrEmpty(((object)cells["ma_vt"].Value).ToString()) && !string.IsNullOrEmpty(txtMa_kho_x.Text))
                                                cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(SysObj, txtMa_kho_x.Text, ((object)cells["ma_vt"].Value).ToString(),
                                                    (e.Cell.Record.DataItem as System.Data.DataRowView)["ma_vv_i"].ToString(), ((object)cells["dvt"].Value).ToString());
                                            break;
                                        case "3":
                                            // Mode "3" fills both ton13 and ton13_dvt_hai from the
                                            // first row, and only when the table has rows.
                                            if (tonTable.Rows.Count > 0)
                                            {
                                                cells["ton13"].Value = tonTable.Rows[0]["ton00"];
                                                cells["ton13_dvt_hai"].Value = tonTable.Rows[0]["ton00_dvt_hai"];
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // Same single lookup as mode "2"; with an empty ma_vt or empty
                                    // txtMa_kho_x, ton13 is not touched.
                                    if (!string.IsNullOrEmpty(((object)cells["ma_vt"].Value).ToString()) && !string.IsNullOrEmpty(txtMa_kho_x.Text))
                                        cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(SysObj, txtMa_kho_x.Text, ((object)cells["ma_vt"].Value).ToString(),
                                            (e.Cell.Record.DataItem as System.Data.DataRowView)["ma_vv_i"].ToString(), ((object)cells["dvt"].Value).ToString());
                                }
                            }
                            else
                                cells["ton13"].Value = System.DBNull.Value;
                            break;
                        case "so_luong":
                            if (e.Editor.Value == null) return;

                            decimal soLuong = 0M;
                            decimal giaNt = 0M;
                            decimal gia = 0M;
                            decimal tienNt = 0M;
                            decimal giaNt2 = 0M;
                            // decimal.TryParse sets soLuong to 0 when the cell text is not a
                            // number, which the zero checks below treat like an entered 0.
                            decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out soLuong);
                            AutoCompleteTextBox vtControl = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.Editors.ValuePresenter)Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"])).Editor as JalroTra.ControlHostEditor);
                            // When the ma_vt row's gia_ton is 3, a zero so_luong is refused:
                            // message 1335 is shown and the handler returns before any gia or tien
                            // cell is touched. int.Parse throws on a non-integer gia_ton, and the
                            // catch logs it.
                            if (vtControl.RowResult != null && vtControl.RowResult["gia_ton"] != System.DBNull.Value)
                            {
                                if (int.Parse(vtControl.RowResult["gia_ton"].ToString()) == 3)
                                {
                                    if (soLuong == 0M)
                                    {
                                        ExMessageBox.Show(1335, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }
                                }
                            }
                            if (e.Cell.IsDataChanged)
                            {
                                // A zero so_luong zeroes the four gia columns; the tien columns
                                // are not zeroed, because every product below is then 0 and each
                                // write needs a non-zero result.
                                if (soLuong == 0M)
                                {
                                    e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                    e.Cell.Record.Cells["gia2"].Value = 0;
                                    e.Cell.Record.Cells["gia_nt"].Value = 0;
                                    e.Cell.Record.Cells["gia"].Value = 0;
                                }
                                decimal.TryParse(e.Cell.Record.Cells["gia_nt"].Value.ToString(), out giaNt);
                                
                                // Example: so_luong 3 and gia_nt 2.5 give tien_nt = Round(7.5,
                                // M_ROUND_NT) when trimmed txtma_nt differs from M_ma_nt0, or
                                // Round(7.5, M_ROUND) when they match.
                                if (soLuong * giaNt != 0M)
                                {
                                    if (!txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value = Round(soLuong * giaNt, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value = Round(soLuong * giaNt, SmVoucherLib.StartUpTrans.M_ROUND);
                                    }
                                }
                           
                                // The gia_nt2 step mirrors the gia_nt one, writing tien_nt2 with
                                // the same choice of rounding digits.
                                giaNt2 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                if (soLuong * giaNt2 != 0M)
                                {
                                    if (!txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        e.Cell.Record.Cells["tien_nt2"].Value = Round(soLuong * giaNt2, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        e.Cell.Record.Cells["tien_nt2"].Value = Round(soLuong * giaNt2, SmVoucherLib.StartUpTrans.M_ROUND);
                                    }
                                }
                                decimal.TryParse(e.Cell.Record.Cells["gia"].Value.ToString(), out gia);
                               
                                // tien is built from the gia cell as it stands, not from gia_nt
                                // times ty_gia.
                                if (soLuong * gia != 0M)
                                {
                                    e.Cell.Record.Cells["tien"].Value = Round(soLuong * gia, SmVoucherLib.StartUpTrans.M_ROUND);
                                }
                                // gia2 is derived here from gia_nt2 and ty_gia, not read from its
                                // cell; gia_nt2 2 and ty_gia 1.5 give Round(3, M_ROUND_GIA), and
                                // so_luong 4 then gives tien2 = Round(12, M_ROUND).
                                decimal gia2 = Round(giaNt2 * tyGia, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                if (soLuong * gia2 != 0M)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = Round(soLuong * gia2, SmVoucherLib.StartUpTrans.M_ROUND);
                                }

                                // tien_nt is read back after the writes above, so in the M_ma_nt0
                                // case tien is set from the value just computed and replaces the
                                // so_luong × gia result.
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out tienNt);
                               
                                if (txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["tien"].Value = Round(tienNt, SmVoucherLib.StartUpTrans.M_ROUND);

                                decimal tienNt2;
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out tienNt2);
                                // Same read-back for tien_nt2, so in the M_ma_nt0 case tien2 ends
                                // equal to tien_nt2 and the value from gia2 above is replaced.
                                if (txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                                    e.Cell.Record.Cells["tien2"].Value = Round(tienNt2, SmVoucherLib.StartUpTrans.M_ROUND);

                                // UpdateTotal runs only after all the row's cells are settled, so
                                // totals see the final values.
                                UpdateTotal();
                            }
                            break;
                        case "gia_nt2":
                            // A null or blank gia_nt2 is stored as 0 before parsing, so the steps
                            // below never read an empty cell.
                            if (e.Editor.Value == null || (e.Editor.Value != null && ((object)e.Editor.Value).ToString().Trim() == ""))
                                e.Cell.Record.Cells["gia_nt2"].Value = 0;
                            decimal slGiaNt2 = 0;
                            decimal giaNt2Input = 0;
                            decimal gia2Calc = 0;
                            decimal tienNt2Calc = 0;
                            slGiaNt2 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                            giaNt2Input = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                            gia2Calc = Round(giaNt2Input * tyGia, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                            // gia2 is written only when so_luong and the derived gia2 are both
                            // non-zero.
                            if (slGiaNt2 != 0 && gia2Calc != 0) e.Cell.Record.Cells["gia2"].Value = gia2Calc;
                            tienNt2Calc = 0;
                            tienNt2Calc = ParseDecimal(e.Cell.Record.Cells["tien_nt2"].Value, 0);
                            // tienNt2Calc starts from the stored tien_nt2. With Chksua_tien
                            // checked that value is kept; otherwise tien_nt2 is rebuilt as
                            // so_luong × gia_nt2 with M_ROUND_NT digits whatever txtma_nt holds.
                            if (Chksua_tien.IsChecked != true)
                            {
                                tienNt2Calc = Round(slGiaNt2 * giaNt2Input, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                if (tienNt2Calc != 0)
                                {
                                    e.Cell.Record.Cells["tien_nt2"].Value = tienNt2Calc;
                                    // The header t_tien_nt2 is re-summed from the whole tien_nt2
                                    // column of Tables[1], so it covers every detail row.
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                }
                            }
                            // tien2 follows tienNt2Calc, so with Chksua_tien checked it is the
                            // stored tien_nt2 times ty_gia; 12 × 1.5 gives Round(18, M_ROUND).
                            decimal tien2Calc = Round(tienNt2Calc * tyGia, SmVoucherLib.StartUpTrans.M_ROUND);
                            if (tien2Calc != 0)
                            {
                                e.Cell.Record.Cells["tien2"].Value = tien2Calc;
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                            }
                            // Here txtma_nt and M_ma_nt0 are compared without trimming; when
                            // equal, gia2 and tien2 copy the _nt2 cells and t_tien2 copies
                            // t_tien_nt2.
                            if (txtma_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                            {
                                e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                            }

                            slGiaNt2 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                            // This block runs last, so when so_luong is non-zero its gia2 and gia
                            // values replace the ones written above; gia is rebuilt from the
                            // current gia_nt too.
                            if (e.Cell.IsDataChanged)
                            {
                                giaNt2Input = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                decimal giaNtCurrent = ParseDecimal(e.Cell.Record.Cells["gia_nt"].Value, 0);
                                gia2Calc = Round(giaNt2Input * tyGia, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                decimal giaCalc = Round(giaNtCurrent * tyGia, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                if (slGiaNt2 != 0)
                                {
                                    if (gia2Calc != 0) e.Cell.Record.Cells["gia2"].Value = gia2Calc;
                                    if (giaCalc != 0) e.Cell.Record.Cells["gia"].Value = giaCalc;
                                }
                            }
                            break;
                        case "tien_nt2":

                            if (e.Cell.IsDataChanged)
                            {
                                // A null or blank tien_nt2 is stored as 0 first, so the Tables[1]
                                // sums below never see an empty cell.
                                if (e.Editor.Value == null || (e.Editor.Value != null && ((object)e.Editor.Value).ToString().Trim() == ""))
                                    e.Cell.Record.Cells["tien_nt2"].Value = 0;
                                decimal tienNt2Input = ParseDecimal(e.Cell.Record.Cells["tien_nt2"].Value, 0);
                                decimal slTienNt2 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                                decimal giaNt2Current = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                // gia_nt2 is derived only while it is 0: tien_nt2 12 and so_luong
                                // 4 give Round(3, M_ROUND_GIA), and gia2 gets 3 as is when trimmed
                                // txtma_nt matches M_ma_nt0, else Round(3 × ty_gia, M_ROUND). With
                                // so_luong 0 the 0 is still written.
                                if (giaNt2Current == 0)
                                {
                                    if (slTienNt2 != 0) giaNt2Current = Round(tienNt2Input / slTienNt2, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia_nt2"].Value = giaNt2Current;
                                    e.Cell.Record.Cells["gia2"].Value = txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim())
                                        ? giaNt2Current
                                        : Round(giaNt2Current * tyGia, SmVoucherLib.StartUpTrans.M_ROUND);
                                }
                                // t_tien_nt2 is re-summed on every change, while t_tien2 is
                                // re-summed only when the derived tien2 is non-zero.
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                decimal tien2FromNt2 = Round(tienNt2Input * tyGia, SmVoucherLib.StartUpTrans.M_ROUND);
                                if (tien2FromNt2 != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = tien2FromNt2;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                                }
                                // Untrimmed comparison again; when equal, tien2 and t_tien2 copy
                                // their _nt2 counterparts.
                                if (txtma_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                }
                            }
                            break;
                        case "tien2":

                            if (e.Cell.IsDataChanged)
                            {
                                // Only the header t_tien2 is refreshed here; no other detail cell
                                // changes when tien2 is edited.
                                if (e.Editor.Value == null || (e.Editor.Value != null && ((object)e.Editor.Value).ToString().Trim() == ""))
                                    e.Cell.Record.Cells["tien2"].Value = 0;
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                            }
                            break;
                        case "gia_nt":
                            if (e.Editor.Value == null) return;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal slGiaNt = 0;
                                decimal giaNtInput = 0;
                                decimal giaFromNt = 0;
                                decimal tienNtCalc = 0;
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out slGiaNt);
                                // gia_nt comes from the editor value. tienNtCalc starts from the
                                // stored tien_nt so it still holds that value when Chksua_tien is
                                // checked and is later copied into tien.
                                decimal.TryParse(e.Editor.Value.ToString(), out giaNtInput);
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out tienNtCalc);
                                if (slGiaNt * giaNtInput != 0)
                                {
                                    // With Chksua_tien checked the stored tien_nt is left as
                                    // entered.
                                    if (Chksua_tien.IsChecked != true)
                                    {
                                        tienNtCalc = slGiaNt * giaNtInput;
                                        if (!txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim())) 
                                        {
                                            tienNtCalc = Round(tienNtCalc, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                        }
                                        else
                                        {
                                            tienNtCalc = Round(tienNtCalc, SmVoucherLib.StartUpTrans.M_ROUND);
                                        }
                                        e.Cell.Record.Cells["tien_nt"].Value = tienNtCalc;
                                    }
                                }
                                // gia = ty_gia × gia_nt with M_ROUND_GIA digits, so 1.5 × 2 gives
                                // 3; when trimmed txtma_nt matches M_ma_nt0, the next line makes
                                // gia the rounded gia_nt itself.
                                if (tyGia * giaNtInput != 0)
                                {
                                    e.Cell.Record.Cells["gia"].Value = Round(tyGia * giaNtInput, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                }
                                if (txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim())) e.Cell.Record.Cells["gia"].Value = Round(giaNtInput, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                // tien is rebuilt from the gia cell just written, then in the
                                // M_ma_nt0 case replaced by tienNtCalc, so tien ends equal to
                                // tien_nt.
                                decimal.TryParse(e.Cell.Record.Cells["gia"].Value.ToString(), out giaFromNt);
                                if (slGiaNt * giaFromNt != 0) e.Cell.Record.Cells["tien"].Value = Round(slGiaNt * giaFromNt, SmVoucherLib.StartUpTrans.M_ROUND);
                                if (txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim())) e.Cell.Record.Cells["tien"].Value = Round(tienNtCalc, SmVoucherLib.StartUpTrans.M_ROUND);
                                UpdateTotal();

                            }
                            break;
                        case "tien_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal slTienNt = 0;
                                decimal tienNtInput = 0;
                                // Parse failures leave both values at 0, and the zero guards then
                                // skip the writes.
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out tienNtInput);
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out slTienNt);
                                // tien = tien_nt × ty_gia with M_ROUND digits, so 10 × 1.5 gives
                                // 15.
                                if (tienNtInput * tyGia != 0)
                                    e.Cell.Record.Cells["tien"].Value = Round(tienNtInput * tyGia, SmVoucherLib.StartUpTrans.M_ROUND);
                                if (txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim())) e.Cell.Record.Cells["tien"].Value = Round(tienNtInput, SmVoucherLib.StartUpTrans.M_ROUND);
                                decimal giaNtFromTien = ParseDecimal(e.Cell.Record.Cells["gia_nt"].Value, 0);
                                // gia_nt is derived only while it is 0: tien_nt 10 and so_luong 4
                                // give Round(2.5, M_ROUND_GIA); gia gets Round(2.5 × ty_gia,
                                // M_ROUND), or 2.5 as is when txtma_nt matches M_ma_nt0.
                                if (giaNtFromTien == 0)
                                {
                                    if (slTienNt != 0) giaNtFromTien = Round(tienNtInput / slTienNt, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia_nt"].Value = giaNtFromTien;
                                    e.Cell.Record.Cells["gia"].Value = txtma_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()) ? giaNtFromTien : Round(giaNtFromTien * tyGia, SmVoucherLib.StartUpTrans.M_ROUND);
                                }

                                UpdateTotal();
                            }
                            break;
                        case "gia":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal slGia = 0;
                                decimal giaInput = 0;
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out slGia);
                                decimal.TryParse(e.Editor.Value.ToString(), out giaInput);
                                // Only tien changes: so_luong 4 and gia 3 give Round(12, M_ROUND);
                                // gia_nt is left as it was.
                                if (giaInput * slGia != 0) e.Cell.Record.Cells["tien"].Value = Round(slGia * giaInput, SmVoucherLib.StartUpTrans.M_ROUND);
                                UpdateTotal();
                            }
                            break;
                        // A direct tien edit changes no other detail cell, only the totals through
                        // UpdateTotal.
                        case "tien":
                            UpdateTotal();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is handed to ErrorLog.CatchMessage, and cells written before the
                // throw keep their new values.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
     
    }
}
