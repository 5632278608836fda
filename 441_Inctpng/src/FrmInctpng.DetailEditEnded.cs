/*
 * Recalculates a detail row in the GrdCt grid after the user leaves a cell, choosing the work by
 * the edited field's name. Quantity, price and amount edits derive each other and convert between
 * the tien_nt0/gia_nt0 pair and the tien0/gia0 pair with a ty_gia rate, unless the cbMa_nt text
 * equals StartupBase.M_MA_NT0. These edits then call TinhCk and Sum_ALL. TinhCk turns the tl_ck
 * rate into ck_nt and ck and rewrites the after-discount prices, gia, gia_nt, tien and tien_nt on
 * the row's DataRowView. UpdateAllGiaSauck repeats the price and total part for every row of
 * DsTrans.Tables[1], using the discounts already stored. The rate comes either from
 * gbRcpt.txtTy_gia or from the first row of DsTrans.Tables[0]'s default view, and IsTienChange is
 * cleared on each guarded edit and set again only after a quantity, price or amount recalculation.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Smdmdoc;
using Smdmdoc;
using SeldaVia;
using InvtLib;
using SysLib;
using SmErrorLib;
using DalnoLio;
using DalnoLio.ControlLib;
using Infragistics.Windows.DataPresenter;
using Application=System.Windows.Forms.Application;
using Colors=System.Windows.Media.Colors;
using DataTable=System.Data.DataTable;
namespace Inctpng
{
    /// <summary>
    /// Nhap Xuat Kho
    /// </summary>
    public partial class FrmInctpng
    {
        /// <summary>
        /// Runs when a GrdCt cell leaves edit mode. Every branch works on the same record's
        /// CellCollection, so a value written to one cell is seen by the helpers called later in
        /// that branch. Any exception thrown in a branch is caught at the end and passed to
        /// ErrorLog.CatchMessage instead of reaching the grid.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                // No recalculation happens unless IsInEditMode is true.
                if (!IsInEditMode.Value) return;
                var record = e.Cell.Record;
                var drv = record.DataItem as DataRowView;
                // Skips edits that end with no active cell, and skips deleted rows, whose values
                // cannot be read through the DataRowView.
                if (GrdCt.ActiveCell != null && drv.Row.RowState != DataRowState.Deleted)
                {
                    var cells = e.Cell.Record.Cells;
                    // Cleared before the switch so that it ends true only when a quantity, price
                    // or amount branch below finishes its recalculation; the other branches leave
                    // it false.
                    IsTienChange.Value = false;
                    switch (e.Cell.Field.Name)
                    {
                        case "ma_vt":
                            // An empty ma_vt leaves the row unchanged; this return exits the whole
                            // handler, not just the case.
                            if (e.Editor.Value == null) return;
                        {
                            var txt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            // A changed ma_vt code goes to OnMa_vt_Changed. An unchanged one, when
                            // IsEditMode is set, only re-runs the ma_kho_i lookup through
                            // SearchInit before CheckDmfixDmkho checks it.
                            if (txt.IsDataChanged)
                            {
                                OnMa_vt_Changed(e.Cell, txt);
                            }
                            else
                            {
                                if (IsEditMode)
                                {
                                    // The ma_kho_i editor is reached through its
                                    // CellValuePresenter; when that cell hosts no autocomplete
                                    // control, the check is skipped.
                                    var c = CellValuePresenter.FromCell(cells["ma_kho_i"]).Editor as ControlHostEditor;
                                    var txtKho = ControlFunction.GetAutoCompleteControl(c);
                                    if (txtKho != null)
                                    {
                                        txtKho.SearchInit();
                                        CheckDmfixDmkho(txtKho);
                                    }
                                }
                            }
                        }
                            break;
                        case "dvt":
                            // A new dvt value only triggers UpdateTonKho for the record.
                            if (e.Editor.Value == null) return;
                            UpdateTonKho(e.Cell.Record);
                            break;
                        case "ma_kho_i":
                            if (e.Editor.Value == null) return;
                        {
                            // tk_vt is first taken from the ma_vt lookup row, but only when that
                            // row's sua_tk_vt column is the string "0". SearchInit is called
                            // before RowResult is read.
                            var c = CellValuePresenter.FromCell(cells["ma_vt"]).Editor as ControlHostEditor;
                            var txt = ControlFunction.GetAutoCompleteControl(c);
                            if (txt != null)
                            {
                                txt.SearchInit();
                                if (txt.RowResult != null)
                                {
                                    if (txt.RowResult["sua_tk_vt"].ToString().Equals("0"))
                                        cells["tk_vt"].Value = txt.RowResult["tk_vt"];
                                }
                            }
                            // The warehouse lookup runs second, so a non-empty tk_dl on the
                            // ma_kho_i row overrides the tk_vt just copied from ma_vt. A DBNull,
                            // blank or whitespace tk_dl leaves tk_vt as it was set above.
                            var txt2 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txt2 != null)
                            {
                                txt2.SearchInit();
                                if (txt2.RowResult != null)
                                {
                                    if ((txt2.RowResult["tk_dl"] != DBNull.Value)&& !string.IsNullOrEmpty(txt2.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        cells["tk_vt"].Value = txt2.RowResult["tk_dl"];
                                    }
                                }
                            }
                            // UpdateTonKho runs after tk_vt is settled, for every non-empty
                            // ma_kho_i edit.
                            UpdateTonKho(e.Cell.Record);
                            break;
                        }
                        case "so_luong":
                            try
                            {
                                // A cleared quantity is stored as 0, but the calculation below
                                // reads nValue from the NumericTextBox editor, not from the cell.
                                if (e.Editor.Value == DBNull.Value)
                                    cells["so_luong"].Value = 0;
                                var so_luong = default(decimal);
                                var gia_nt = default(decimal);
                                var gia = default(decimal);
                                so_luong = (e.Editor as DalnoLio.NumericTextBox).nValue;
                                // A zero quantity is checked against the item's gia_ton value. If
                                // the lookup has no RowResult yet, SearchInit is called and no
                                // warning is shown for this edit.
                                if (so_luong == decimal.Zero)
                                {
                                    var c = CellValuePresenter.FromCell(cells["ma_vt"]).Editor as ControlHostEditor;
                                    var txtVt = ControlFunction.GetAutoCompleteControl(c);
                                    if (txtVt.RowResult == null)
                                    {
                                        txtVt.SearchInit();
                                    } else
                                    {
                                        var giaTon = txtVt.RowResult["gia_ton"].ToString().Trim();
                                        // When gia_ton is "3", a zero quantity brings up message
                                        // 625 and the so_luong cell is reactivated.
                                        if (giaTon.Equals("3")) 
                                        {
                                            ExMessageBox.Show(625, StartupBase.SysObj, "Vật tư tính tồn theo phương pháp NTXT không được nhập số lượng = 0!","", MessageBoxButton.OK);
                                            // Reactivation is queued at Background priority, so it
                                            // runs after this handler has returned and puts the
                                            // cursor back in so_luong in edit mode. The
                                            // calculation below still runs for the zero quantity.
                                            GrdCt.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                               cells["so_luong"].IsActive = true;
                                                               GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                                           }), DispatcherPriority.Background);
                                        }
                                    }

                                }
                                // Prices are read from the cell text with TryParse, so an
                                // unparsable value counts as 0.
                                if (e.Cell.IsDataChanged)
                                {
                                    decimal.TryParse(cells["gia_nt0"].Value.ToString(), out gia_nt);
                                    decimal.TryParse(cells["gia0"].Value.ToString(), out gia);
                                    // When the cbMa_nt text equals StartupBase.M_MA_NT0, the
                                    // amount is computed once from gia_nt0 and copied to tien0.
                                    // Otherwise tien_nt0 comes from gia_nt0 and tien0 from gia0,
                                    // each with its own rounding setting. Example: so_luong 10 and
                                    // gia_nt0 2.5 give tien_nt0 25, and in the first branch tien0
                                    // is 25 as well.
                                    if (gbRcpt.cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
                                    {
                                        // A zero product leaves the existing amounts untouched, so
                                        // setting the quantity to 0 does not clear tien_nt0 or
                                        // tien0.
                                        if (gia_nt * so_luong != 0)
                                        {
                                            cells["tien_nt0"].Value =
                                                LorlaNor.SysFunc.Round(gia_nt * so_luong, SmVcLib4.StartUpTrans.M_ROUND_NT);
                                            cells["tien0"].Value = cells["tien_nt0"].Value;
                                        }
                                    }
                                    else
                                    {
                                        if (gia_nt*so_luong != 0)
                                        {
                                            cells["tien_nt0"].Value =
                                                LorlaNor.SysFunc.Round(gia_nt*so_luong, SmVcLib4.StartUpTrans.M_ROUND_NT);
                                        }
                                        if (gia*so_luong != 0)
                                        {
                                            cells["tien0"].Value =
                                                LorlaNor.SysFunc.Round(gia*so_luong, SmVcLib4.StartUpTrans.M_ROUND);
                                        }
                                    }
                                    // TinhCk must run after the amounts are written because it
                                    // reads tien_nt0 and tien0 from the cells; Sum_ALL follows
                                    // once the row is complete.
                                    TinhCk(cells);
                                    Sum_ALL();
                                    IsTienChange.Value = true;
                                }
                            } catch (Exception ex)
                            {
                                // Errors in the quantity branch are logged here, so the outer
                                // handler still completes normally.
                                ErrorLog.CatchMessage (ex);
                            }
                            break;
                        case "tien_nt0":
                            // A cleared amount is stored as 0 before the conversion.
                            if (e.Editor.Value == DBNull.Value)
                                cells["tien_nt0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal ty_gia, tien_nt0;
                                tien_nt0 = default(decimal);
                                ty_gia = default(decimal);
                                // Here ty_gia comes from gbRcpt.txtTy_gia, not from the header row
                                // that TinhCk reads.
                                tien_nt0 = (e.Editor as DalnoLio.NumericTextBox).nValue;
                                ty_gia = gbRcpt.txtTy_gia.nValue;
                                // When the cbMa_nt text equals StartupBase.M_MA_NT0, tien0 is a
                                // straight copy of tien_nt0. Otherwise tien0 is tien_nt0 times
                                // ty_gia rounded with M_ROUND, and a zero product keeps the old
                                // tien0.
                                if (gbRcpt.cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
                                    cells["tien0"].Value = cells["tien_nt0"].Value;
                                else
                                {
                                    if (tien_nt0*ty_gia != 0)
                                        cells["tien0"].Value = LorlaNor.SysFunc.Round(tien_nt0*ty_gia, SmVcLib4.StartUpTrans.M_ROUND);
                                }

                                decimal so_luong = ParseDecimal(cells["so_luong"].Value, decimal.Zero),
                                        gia_nt = ParseDecimal(cells["gia_nt0"].Value, decimal.Zero);
                                // gia_nt0 is back-computed only while it is still zero, so a price
                                // already entered is never overwritten by an amount edit. Example:
                                // tien_nt0 50, so_luong 4 and ty_gia 2 give gia_nt0 12.5 and gia0
                                // 25. With so_luong 0, both prices are written as 0.
                                if (gia_nt == decimal.Zero)
                                {
                                    if (so_luong != decimal.Zero) gia_nt = LorlaNor.SysFunc.Round(tien_nt0 / so_luong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                    cells["gia_nt0"].Value = gia_nt;
                                    cells["gia0"].Value = LorlaNor.SysFunc.Round(gia_nt * ty_gia, SmVcLib4.StartUpTrans.M_ROUND);
                                }
                                TinhCk(cells);
                                Sum_ALL();
                                IsTienChange.Value = true;
                            }
                            break;
                        case "gia_nt0":
                            if (e.Editor.Value == DBNull.Value)
                                cells["gia_nt0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong, gia_nt, ty_gia, tien;
                                so_luong = default(decimal);
                                gia_nt = default(decimal);
                                ty_gia = default(decimal);
                                tien = default(decimal);
                                // so_luong comes from the cell text, gia_nt0 from the editor's
                                // nValue, and ty_gia from gbRcpt.txtTy_gia.
                                decimal.TryParse(cells["so_luong"].Value.ToString(), out so_luong);
                                gia_nt = (e.Editor as DalnoLio.NumericTextBox).nValue;
                                ty_gia = gbRcpt.txtTy_gia.nValue;
                                // With ChkSuaTien checked, the amounts stay as typed and only the
                                // price cells follow gia_nt0.
                                if (gbRcpt.cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
                                {
                                    if (ChkSuaTien.IsChecked != true)
                                    {
                                        if (gia_nt*so_luong != 0)
                                        {
                                            tien = LorlaNor.SysFunc.Round(so_luong*gia_nt, SmVcLib4.StartUpTrans.M_ROUND_NT);
                                            cells["tien_nt0"].Value = tien;
                                            cells["tien0"].Value = tien;
                                        }
                                    }
                                    // When the cbMa_nt text equals StartupBase.M_MA_NT0, gia0
                                    // mirrors gia_nt0 with no conversion, whatever the state of
                                    // ChkSuaTien.
                                    cells["gia0"].Value = gia_nt;
                                }
                                else
                                {
                                    if (gia_nt*so_luong != 0)
                                    {
                                        if (ChkSuaTien.IsChecked != true)
                                        {
                                            tien = LorlaNor.SysFunc.Round(so_luong*gia_nt,
                                                                        SmVcLib4.StartUpTrans.M_ROUND_NT);
                                            cells["tien_nt0"].Value = tien;
                                        }
                                    }
                                    // gia0 is gia_nt0 times ty_gia, rounded with M_ROUND_GIA; a
                                    // zero rate or price leaves the old gia0.
                                    if (gia_nt*ty_gia != 0)
                                        cells["gia0"].Value = LorlaNor.SysFunc.Round(gia_nt*ty_gia,
                                                                                   SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                    // tien holds a value only if it was computed just above. With
                                    // ChkSuaTien checked or a zero quantity it stays 0, so tien0
                                    // keeps its old value. Example: so_luong 3, gia_nt0 4 and
                                    // ty_gia 5 give tien_nt0 12, gia0 20 and tien0 60.
                                    if (tien*ty_gia != 0)
                                        cells["tien0"].Value = LorlaNor.SysFunc.Round(tien*ty_gia,
                                                                                    SmVcLib4.StartUpTrans.M_ROUND);
                                }
                                TinhCk(cells);
                                Sum_ALL();
                                IsTienChange.Value = true;
                            }
                            break;
                        case "tien0":
                            // A typed tien0 changes no price; only the discount and the row totals
                            // are refreshed.
                            if (e.Cell.IsDataChanged)
                            {
                                TinhCk(cells);
                                Sum_ALL();
                                IsTienChange.Value = true;
                            }
                            break;
                        case "gia0":
                            // A gia0 edit recomputes only tien0 from so_luong; tien_nt0 and
                            // gia_nt0 stay as they were.
                            if (e.Editor.Value == DBNull.Value)
                                cells["gia0"].Value = 0;

                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong, gia;
                                so_luong = default(decimal);
                                gia = default(decimal);
                                decimal.TryParse(cells["so_luong"].Value.ToString(), out so_luong);
                                gia = (e.Editor as DalnoLio.NumericTextBox).nValue;
                                // Example: so_luong 4 and gia0 25 give tien0 100. A zero product
                                // keeps the previous tien0.
                                if (gia*so_luong != 0)
                                {
                                    cells["tien0"].Value = LorlaNor.SysFunc.Round(gia*so_luong,
                                                                                SmVcLib4.StartUpTrans.M_ROUND);
                                }
                                TinhCk(cells);
                                Sum_ALL();
                                IsTienChange.Value = true;
                            }
                            break;
                        case "tl_ck":
                            // A new tl_ck rate recomputes ck_nt and ck through TinhCk and then
                            // calls UpdateTotalCk; Sum_ALL is not called here.
                            if (e.Cell.IsDataChanged)
                            {
                                TinhCk(cells);
                                UpdateTotalCk();
                            }
                            break;
                        case "ck":
                            if (e.Cell.IsDataChanged)
                            {
                                // A typed ck is applied as entered. Only the after-discount values
                                // and the prices in the underlying row change; ck_nt, tien and
                                // tien_nt are not touched.
                                var drSvDetail = e.Cell.Record.DataItem as DataRowView;
                                var tien = DalnoLio.Sys.Data.ToDec(cells["tien0"].Value);
                                var soLuong = DalnoLio.Sys.Data.ToDec(cells["so_luong"].Value);
                                var gia = DalnoLio.Sys.Data.ToDec(cells["gia0"].Value);
                                var cp = DalnoLio.Sys.Data.ToDec(drSvDetail["cp"]);
                                var ck = (e.Editor as DalnoLio.NumericTextBox).nValue;
                                // Example: tien0 100, ck 10, so_luong 4, gia0 25 and cp 6 give
                                // tien_sau_ck 90, gia_sau_ck 22.5 and gia 25 + (6 - 10) / 4 = 24.
                                // A zero quantity keeps both prices equal to gia0 and avoids the
                                // division.
                                cells["tien_sau_ck"].Value = tien - ck;
                                if (soLuong == decimal.Zero)
                                {
                                    drSvDetail["gia_sau_ck"] = gia;
                                    drSvDetail["gia"] = gia;
                                } else {
                                    drSvDetail["gia_sau_ck"] = gia - LorlaNor.SysFunc.Round(ck / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                    drSvDetail["gia"] =
                                        gia + LorlaNor.SysFunc.Round((cp - ck)/soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                }
                                // UpdateTotalCk follows every ck edit, but Sum_ALL does not.
                                UpdateTotalCk();
                            }
                            break;
                        case "ck_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                var drSvDetail = e.Cell.Record.DataItem as DataRowView;
                                // The rate comes from the first row of DsTrans.Tables[0]'s default
                                // view. That view must hold a row, or this line throws and the
                                // edit is only logged.
                                var drChungTu =SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]  as DataRowView;
                                var tyGia = DalnoLio.Sys.Data.ToDec(drChungTu["ty_gia"]);
                                var soLuong = DalnoLio.Sys.Data.ToDec(cells["so_luong"].Value);
                                var tien = DalnoLio.Sys.Data.ToDec(cells["tien_nt0"].Value);
                                var giaNt = DalnoLio.Sys.Data.ToDec(cells["gia_nt0"].Value);
                                var cpNt = DalnoLio.Sys.Data.ToDec(drSvDetail["cp_nt"]);
                                var cp = DalnoLio.Sys.Data.ToDec(drSvDetail["cp"]);
                                var ck = (e.Editor as DalnoLio.NumericTextBox).nValue;
                                cells["tien_sau_ck_nt"].Value = tien - ck;
                                // The nt prices move by ck_nt and cp_nt per unit and are rounded
                                // with M_ROUND_GIA_NT, using the same formulas as TinhCk.
                                if (soLuong == decimal.Zero)
                                {
                                    drSvDetail["gia_sau_ck_nt"] = giaNt;
                                    drSvDetail["gia_nt"] = giaNt;
                                } else
                                {
                                    drSvDetail["gia_sau_ck_nt"] = giaNt -LorlaNor.SysFunc.Round(ck/soLuong,SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                                    drSvDetail["gia_nt"] = giaNt + LorlaNor.SysFunc.Round((cpNt - ck) /soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                                }
                                // When the cbMa_nt text equals StartupBase.M_MA_NT0, ck equals
                                // ck_nt, and gia_sau_ck and gia are copies of the nt prices
                                // rounded with M_ROUND_GIA.
                                if (gbRcpt.cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
                                {
                                    cells["ck"].Value = LorlaNor.SysFunc.Round(ck,SmVcLib4.StartUpTrans.M_ROUND);
                                    cells["tien_sau_ck"].Value =LorlaNor.SysFunc.Round(tien - ck,SmVcLib4.StartUpTrans.M_ROUND);
                                    drSvDetail["gia_sau_ck"] = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(drSvDetail["gia_sau_ck_nt"]), SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                    drSvDetail["gia"] = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(drSvDetail["gia_nt"]), SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                } else
                                {
                                    var ck0 = DalnoLio.Sys.Data.ToDec(cells["ck"].Value);
                                    // Otherwise ck is recomputed as ck_nt times the header rate.
                                    // The one exception: when ChkSuaTien is checked and ck already
                                    // holds a non-zero value, that value is kept. Example: ck_nt
                                    // 20 and ty_gia 3 give ck 60.
                                    if ((!ChkSuaTien.IsChecked.Value)|| (ck0 == decimal.Zero)) ck0 = LorlaNor.SysFunc.Round(ck*tyGia, SmVcLib4.StartUpTrans.M_ROUND);
                                    cells["ck"].Value = ck0;
                                    // tien_sau_ck and the prices are rebuilt from the tien0 and
                                    // gia0 cell values with the ck chosen above.
                                    cells["tien_sau_ck"].Value = DalnoLio.Sys.Data.ToDec(cells["tien0"].Value) - ck0;
                                    if (soLuong == decimal.Zero)
                                    {
                                        drSvDetail["gia_sau_ck"] = DalnoLio.Sys.Data.ToDec(cells["gia0"].Value);
                                        drSvDetail["gia"] = DalnoLio.Sys.Data.ToDec(cells["gia0"].Value);
                                    } else
                                    {
                                        drSvDetail["gia_sau_ck"] = DalnoLio.Sys.Data.ToDec(cells["gia0"].Value) - LorlaNor.SysFunc.Round(ck0 / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                        drSvDetail["gia"] = DalnoLio.Sys.Data.ToDec(cells["gia0"].Value) + LorlaNor.SysFunc.Round((cp - ck0)/soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                                    }
                                }
                                // As with ck edits, only UpdateTotalCk runs afterwards.
                                UpdateTotalCk();
                            }
                            break;
                        case "ma_vv_i":
                            if (e.Cell.IsDataChanged)
                            {
                                UpdateTonKho(e.Cell.Record);
                                // ma_td4_i is filled only when both fields exist in the first
                                // field layout. get_matd4 is looked up with Ma_ct and the trimmed
                                // ma_vt and ma_vv_i, and its result is written unless it is the
                                // string "FALSE".
                                var fields = e.Cell.DataPresenter.FieldLayouts[0].Fields;
                                if (fields.Any(x => x.Name == "ma_vv_i")
                                    && fields.Any(x => x.Name == "ma_td4_i"))
                                {
                                    var matd4 = SmVcLib4.StartUpTrans.get_matd4(DalnoLio.StartupBase.Ma_ct,
                                                                                          cells["ma_vt"].Value.ToString().Trim(),
                                                                                          cells["ma_vv_i"].Value.ToString().Trim());
                                    if (!matd4.Equals("FALSE"))
                                        cells["ma_td4_i"].Value = matd4;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Derives the row's discount from tl_ck and rewrites the after-discount values, gia,
        /// gia_nt, tien and tien_nt. Callers must have written tien_nt0, tien0, so_luong and the
        /// prices first, because every input is read from the cells and the row here. ck_nt is
        /// tien_nt0 times tl_ck / 100, rounded with M_ROUND_NT: tl_ck 10 on tien_nt0 200 gives
        /// ck_nt 20 and tien_sau_ck_nt 180. A tl_ck of 0 clears ck_nt, and it clears ck too unless
        /// ChkSuaTien keeps a typed ck in the non-M_MA_NT0 branch.
        /// </summary>
        private void TinhCk(CellCollection cells)
        {
            var drSvDetail =cells.Record.DataItem as DataRowView;
            var tl_ck = DalnoLio.Sys.Data.ToDec (cells["tl_ck"].Value);
            // The rate comes from the header row, not from gbRcpt.txtTy_gia.
            var drChungTu = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0] as DataRowView;
            var tyGia = DalnoLio.Sys.Data.ToDec(drChungTu["ty_gia"]);
            var tienNt = DalnoLio.Sys.Data.ToDec(cells["tien_nt0"].Value);
            var tien = DalnoLio.Sys.Data.ToDec(cells["tien0"].Value);
            var cpNt = DalnoLio.Sys.Data.ToDec(drSvDetail["cp_nt"]);
            var cp = DalnoLio.Sys.Data.ToDec(drSvDetail["cp"]);
            var soLuong = DalnoLio.Sys.Data.ToDec(cells["so_luong"].Value);
            var gia_nt = DalnoLio.Sys.Data.ToDec(cells["gia_nt0"].Value);
            var gia0 = DalnoLio.Sys.Data.ToDec(cells["gia0"].Value);
            var ck0 = DalnoLio.Sys.Data.ToDec(cells["ck"].Value);
            var ck_nt = LorlaNor.SysFunc.Round(tienNt*tl_ck/100, SmVcLib4.StartUpTrans.M_ROUND_NT);
            cells["ck_nt"].Value = ck_nt;
            cells["tien_sau_ck_nt"].Value = tienNt - ck_nt;
            // gia_sau_ck_nt drops by ck_nt / so_luong, and gia_nt becomes gia_nt0 plus (cp_nt -
            // ck_nt) / so_luong; a zero quantity keeps both at gia_nt0. Example: gia_nt0 50,
            // so_luong 4, ck_nt 20 and cp_nt 8 give 45 and 47.
            if (soLuong == decimal.Zero)
            {
                drSvDetail["gia_sau_ck_nt"] = gia_nt;
                drSvDetail["gia_nt"] = gia_nt;
            } else {
                drSvDetail["gia_sau_ck_nt"] = gia_nt - LorlaNor.SysFunc.Round(ck_nt / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                drSvDetail["gia_nt"] = gia_nt + LorlaNor.SysFunc.Round((cpNt - ck_nt) / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
            }
            // When the cbMa_nt text equals StartupBase.M_MA_NT0, the non-nt values are copies of
            // the nt ones rounded with the non-nt settings, and tien_sau_ck is built from tien_nt0
            // rather than tien0.
            if (gbRcpt.cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
            {
                ck0 = LorlaNor.SysFunc.Round(ck_nt,SmVcLib4.StartUpTrans.M_ROUND);
                cells["ck"].Value = ck0;
                cells["tien_sau_ck"].Value = LorlaNor.SysFunc.Round(tienNt - ck_nt, SmVcLib4.StartUpTrans.M_ROUND);
                drSvDetail["gia_sau_ck"] = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(drSvDetail["gia_sau_ck_nt"]), SmVcLib4.StartUpTrans.M_ROUND_GIA);
                drSvDetail["gia"] = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(drSvDetail["gia_nt"]), SmVcLib4.StartUpTrans.M_ROUND_GIA);
            } else
            {
                // Otherwise ck follows ck_nt times the header rate. With ChkSuaTien checked, a
                // non-zero ck already in the cell is kept, but a zero ck is always recomputed.
                // Example: ck_nt 20 and ty_gia 3 give ck 60.
                if (!ChkSuaTien.IsChecked.Value)
                    ck0 = LorlaNor.SysFunc.Round(ck_nt*tyGia, SmVcLib4.StartUpTrans.M_ROUND);
                if (ck0 == decimal.Zero) ck0 = LorlaNor.SysFunc.Round(ck_nt * tyGia, SmVcLib4.StartUpTrans.M_ROUND);
                cells["ck"].Value = ck0;
                // tien_sau_ck uses the tien0 value read at the start, before any of this method's
                // writes.
                cells["tien_sau_ck"].Value = tien - ck0;
                if (soLuong == decimal.Zero)
                {
                    drSvDetail["gia_sau_ck"] = gia0;
                    drSvDetail["gia"] = gia0;
                } else
                {
                    drSvDetail["gia_sau_ck"] = gia0 - LorlaNor.SysFunc.Round(ck0/soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                    drSvDetail["gia"] = gia0 + LorlaNor.SysFunc.Round((cp - ck0) / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                }
            }
            // tien and tien_nt combine the amount, the cp and the ck chosen in either branch:
            // tien0 100, cp 6 and ck 10 give tien 96.
            drSvDetail["tien"] = tien + cp - ck0;
            drSvDetail["tien_nt"] = tienNt + cpNt - ck_nt;
        }
        /// <summary>
        /// Recomputes the prices and the tien and tien_nt totals for every row in
        /// DsTrans.Tables[1]'s default view. It uses the discounts already stored in ck and ck_nt
        /// and does not recompute them from tl_ck as TinhCk does. It does nothing unless
        /// IsInEditMode and IsCheckedCo_ck are both true.
        /// </summary>
        private void UpdateAllGiaSauck()
        {
            if (!IsInEditMode.Value) return;
            if (!IsCheckedCo_ck.Value) return;
            // Rows are read and written directly through each DataRowView. No grid cells or
            // ChkSuaTien are involved, and ck is never rewritten, even when the cbMa_nt text
            // equals StartupBase.M_MA_NT0.
            foreach (DataRowView dr in SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                var drChungTu = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0] as DataRowView;
                var tyGia = DalnoLio.Sys.Data.ToDec(drChungTu["ty_gia"]);
                var tienNt = DalnoLio.Sys.Data.ToDec(dr["tien_nt0"]);
                var tien0 = DalnoLio.Sys.Data.ToDec(dr["tien0"]);
                var cpNt = DalnoLio.Sys.Data.ToDec(dr["cp_nt"]);
                var cp = DalnoLio.Sys.Data.ToDec(dr["cp"]);
                var soLuong = DalnoLio.Sys.Data.ToDec(dr["so_luong"]);
                var gia_nt = DalnoLio.Sys.Data.ToDec(dr["gia_nt0"]);
                var gia0 = DalnoLio.Sys.Data.ToDec(dr["gia0"]);
                var ck0 = DalnoLio.Sys.Data.ToDec(dr["ck"]);
                var ck_nt = DalnoLio.Sys.Data.ToDec(dr["ck_nt"]);
                // These are the same per-unit formulas as in TinhCk: gia_nt0 50, so_luong 4, ck_nt
                // 20 and cp_nt 8 give gia_sau_ck_nt 45 and gia_nt 47. A zero quantity keeps both
                // at gia_nt0.
                if (soLuong == decimal.Zero)
                {
                    dr["gia_sau_ck_nt"] = gia_nt;
                    dr["gia_nt"] = gia_nt;
                }
                else
                {
                    dr["gia_sau_ck_nt"] = gia_nt - LorlaNor.SysFunc.Round(ck_nt / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                    dr["gia_nt"] = gia_nt + LorlaNor.SysFunc.Round((cpNt - ck_nt) / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                }
                // When the cbMa_nt text equals StartupBase.M_MA_NT0, the non-nt prices are the nt
                // prices rounded with M_ROUND_GIA; otherwise they are derived from gia0, ck and
                // cp.
                if (gbRcpt.cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
                {
                    dr["gia_sau_ck"] = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(dr["gia_sau_ck_nt"]), SmVcLib4.StartUpTrans.M_ROUND_GIA);
                    dr["gia"] = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(dr["gia_nt"]), SmVcLib4.StartUpTrans.M_ROUND_GIA);
                }
                else
                {
                    if (soLuong == decimal.Zero)
                    {
                        dr["gia_sau_ck"] = gia0;
                        dr["gia"] = gia0;
                    }
                    else
                    {
                        dr["gia_sau_ck"] = gia0 - LorlaNor.SysFunc.Round(ck0 / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                        dr["gia"] = gia0 + LorlaNor.SysFunc.Round((cp - ck0) / soLuong, SmVcLib4.StartUpTrans.M_ROUND_GIA);
                    }
                }

                // The totals use the stored values: tien0 100, cp 6 and ck 10 give tien 96. The nt
                // total is built the same way from tien_nt0, cp_nt and ck_nt.
                dr["tien"] = tien0 + cp - ck0;
                dr["tien_nt"] = tienNt + cpNt - ck_nt;
            }
        }
    }
}
