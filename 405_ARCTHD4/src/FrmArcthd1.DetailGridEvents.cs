/*
 * Recalculates the detail grid's amounts, prices and taxes whenever a cell edit ends, and handles
 * the grid's keyboard shortcuts for adding, inserting and deleting detail rows.
 * GrdCt_PreviewEditModeEnded branches on the edited field name and writes derived values back into
 * sibling cells of the same record. For quantity and price edits it calls itself again for the
 * tien_nt2 or tien2 cell, so the amount and tax steps run in one chain. Most branches end by
 * calling UpdateTotalHT to refresh the voucher totals, and rounding digits come from StartUpTrans
 * settings. Whether a rate conversion applies is decided by comparing txtMa_nt with M_ma_nt0 (or
 * M_MA_NT0), while the key handlers add rows through NewRowCt and delete rows straight from table
 * 1 of StartUpTrans.DsTrans.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using JalroTra.ControlLib;
using SmErrorLib;
using SmVoucherLib;
using Infragistics.Windows.Editors;
using System.Windows.Input;
using LorlaNor;

namespace ARCTHD4
{
    public partial class FrmArcthd1 : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Runs for every ended cell edit in GrdCt, but works only while IsEditMode is set, the
        /// grid has an active cell and the edited row is not deleted; otherwise nothing changes.
        /// Any exception goes to ErrorLog.CatchMessage and is not rethrown, so writes made to the
        /// record before the failing step stay in place.
        /// </summary>
        private void GrdCt_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                // The record and its DataRowView are captured once here; the ma_loai branch later
                // writes to this same DataRowView directly instead of through the grid cells.
                var item = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record;
                var ct = (item.DataItem as System.Data.DataRowView);

                if (IsEditMode && GrdCt.ActiveCell != null && ct.Row.RowState != System.Data.DataRowState.Deleted)
                {
                    // The field name picks the branch; a field not listed below ends the handler
                    // with no effect.
                    string fields = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Field.Name;
                    switch (fields)
                    {
                        case "tk_dt":
                            // The cell hosts an AutoCompleteTextBox whose RowResult holds the
                            // looked-up account row, or null when the typed text matched nothing.
                            AutoCompleteTextBox txtTk_dt = ControlFunction.GetAutoCompleteControl((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor as ControlHostEditor);
                            if (txtTk_dt.RowResult != null && !txtTk_dt.Text.Trim().Equals(""))
                            {
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["ten_tk_dt"].Value = txtTk_dt.RowResult["ten_tk"];
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["ten_tk_dt2"].Value = txtTk_dt.RowResult["ten_tk2"];
                            }
                            // Blank text clears only ten_tk_dt; ten_tk_dt2 keeps its previous
                            // value.
                            if (txtTk_dt.Text.Trim().Equals(""))
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["ten_tk_dt"].Value = "";
                            // Outside e-invoice mode a change of account resets the quantity and
                            // both prices to zero, while tien_nt2 and tien2 are left as they were.
                            if (!IsEInvoice)
                            {
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["so_luong"].Value = 0;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value = 0;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value = 0;
                            }
                            break;

                        case "so_luong":

                            // IsDataChanged means leaving the cell without changing it does
                            // nothing; the rate box must hold a value and the editor text must not
                            // be blank before anything is recomputed.
                            if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Text.Trim()))
                                {
                                    decimal tyGia, gia, sl, tien_nt2 = 0;
                                    gia = 0; sl = 0;
                                    gia = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value, 0);
                                    sl = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["so_luong"].Value, 0);
                                    tyGia = txtTy_gia.nValue;
                                    // A zero quantity zeroes both prices and returns from the
                                    // whole handler, so no amount is recomputed and UpdateTotalHT
                                    // is not reached from here.
                                    if (sl == 0)
                                    {
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value = 0;
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value = 0;
                                        return;
                                    }
                                    // A zero price with a non-zero quantity writes nothing.
                                    // Example: gia_nt2 12.5 and so_luong 4 give tien_nt2 50; with
                                    // a rate of 23000 and Chksua_tien unchecked, tien2 becomes
                                    // 1150000.
                                    if (gia * sl != 0)
                                    {
                                        // A currency code equal to M_MA_NT0 rounds the amount with
                                        // M_ROUND, any other code with M_ROUND_NT.
                                        if (txtMa_nt.Text.Equals(StartupBase.M_MA_NT0))
                                            tien_nt2 = SysFunc.Round(gia * sl, StartUpTrans.M_ROUND);
                                        else
                                            tien_nt2 = SysFunc.Round(gia * sl, StartUpTrans.M_ROUND_NT);
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"].Value = tien_nt2;
                                        // A zero product with the rate (here only a zero rate,
                                        // since tien_nt2 is non-zero) copies tien_nt2 into tien2
                                        // unrounded. A checked Chksua_tien keeps the existing
                                        // tien2.
                                        if (!Chksua_tien.IsChecked.Value)
                                            (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value = ((tien_nt2 * tyGia == 0) ? tien_nt2 : SysFunc.Round(tien_nt2 * tyGia, StartUpTrans.M_ROUND));
                                        // Re-enters this handler for the tien_nt2 cell with that
                                        // cell's own editor, so the tien_nt2 branch can recompute
                                        // the taxes and call UpdateTotalHT; that branch still
                                        // tests the tien_nt2 cell's IsDataChanged and editor text.
                                        this.GrdCt_PreviewEditModeEnded(GrdCt, new Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"],
                                     (Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"])).Editor,
                                     true));

                                    }



                                }
                            }

                            break;

                        case "gia_nt2":

                            if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Text.Trim()))
                                {
                                    decimal tyGia, gia, sl, tien_nt2 = 0;
                                    gia = 0; sl = 0;
                                    // Same amount step as the quantity branch, except that a zero
                                    // quantity does not return early here.
                                    gia = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value, 0);
                                    sl = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["so_luong"].Value, 0);
                                    tyGia = txtTy_gia.nValue;
                                    if (gia * sl != 0)
                                    {
                                        if (txtMa_nt.Text.Equals(StartupBase.M_MA_NT0))
                                            tien_nt2 = SysFunc.Round(gia * sl, StartUpTrans.M_ROUND);
                                        else
                                            tien_nt2 = SysFunc.Round(gia * sl, StartUpTrans.M_ROUND_NT);
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"].Value = tien_nt2;
                                        // With Chksua_tien unchecked both the converted price gia2
                                        // (rounded to M_ROUND_GIA) and tien2 are rewritten; a zero
                                        // rate copies gia and tien_nt2 across unchanged.
                                        if (!Chksua_tien.IsChecked.Value)
                                        {
                                            (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value = (gia * tyGia == 0) ? gia : SysFunc.Round(gia * tyGia, StartUpTrans.M_ROUND_GIA

                                            );
                                            (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value = ((tien_nt2 * tyGia == 0) ? tien_nt2 : SysFunc.Round(tien_nt2 * tyGia, StartUpTrans.M_ROUND));
                                        }
                                    }

                                    // With a matching currency code gia2 mirrors gia_nt2 even when
                                    // the product above was zero or Chksua_tien is checked.
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value;

                                        
                                    }
                                    // The re-entry happens whenever the rate and editor checks
                                    // pass, even if gia * sl was zero and tien_nt2 was not
                                    // rewritten.
                                    this.GrdCt_PreviewEditModeEnded(GrdCt, new Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"],
                  (Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"])).Editor,
                  true));
                                }
                            }

                            break;

                        case "gia2":

                            if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Text.Trim()))
                                {
                                    decimal  gia, sl = 0;
                                    gia = 0; sl = 0;
                                    // tien2 is computed from the converted price and the quantity
                                    // directly, with no rate. Example: gia2 1000 and so_luong 3
                                    // give tien2 3000.
                                    gia = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value, 0);
                                    sl = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["so_luong"].Value, 0);
                                  
                                    // A zero product leaves tien2 as it was.
                                    if (sl * gia != 0)
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value = SysFunc.Round(sl * gia, StartUpTrans.M_ROUND);
                                    
                                    // Re-enters for the tien2 cell so the tien2 branch recomputes
                                    // thue and the totals.
                                    this.GrdCt_PreviewEditModeEnded(GrdCt, new Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"],
                              (Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"])).Editor,
                              true));

                                }
                            }

                            break;

                        case "tien_nt2":
                            if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Text.Trim()))
                                {
                                    decimal tien_nt, tyGia, tien, thue_nt = 0;
                                    tyGia = 0; tien_nt = 0; tien = 0;

                                    // tien_nt is read from the editor's nValue rather than from
                                    // the cell value, so it reflects the text just typed.
                                    tien_nt = ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor as NumericTextBox).nValue;

                                    tyGia = txtTy_gia.nValue;

                                    // thue_nt holds the thue_suati percentage. Example: tien_nt
                                    // 200, rate 25 and thue_suati 10 give tien 5000, thue 500 and
                                    // thue_nt 20.
                                    thue_nt = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_suati"].Value, 0);
                                    tien = SysFunc.Round(tyGia * tien_nt, Convert.ToInt16(StartUpTrans.M_ROUND));
                                    // tien2 and thue are only written when the result is positive,
                                    // and both are kept when Chksua_tien is checked.
                                    // A zero rate or a zero amount leaves the previous values in
                                    // place.
                                    if (tien > 0 && !Chksua_tien.IsChecked.Value)
                                    {
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value = tien;
                                    }
                                    // The converted tax is taken from the rounded tien, not from
                                    // tien_nt2 times the rate again.
                                    decimal thue2 = SysFunc.Round(tien * thue_nt / 100, Convert.ToInt16(StartUpTrans.M_ROUND));
                                    if (thue2 > 0 && !Chksua_tien.IsChecked.Value)
                                    {
                                        (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = thue2;
                                    }
                                    decimal thue_nt2 = 0;
                                    // thue_nt is written whenever this block runs, rounded to
                                    // M_ROUND_NT for any currency other than M_ma_nt0 and to
                                    // M_ROUND otherwise, with no Chksua_tien check.
                                    if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        {
                                            thue_nt2 = SysFunc.Round(tien_nt * thue_nt / 100, Convert.ToInt16(StartUpTrans.M_ROUND_NT));
                                        }
                                       
                                    }
                                    else
                                    {
                                        thue_nt2 = SysFunc.Round(tien_nt * thue_nt / 100, Convert.ToInt16(StartUpTrans.M_ROUND));
                                    }
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value = thue_nt2;
                                }
                                // This copy sits outside the rate check, so with a matching
                                // currency tien2 and thue mirror the _nt columns even when the
                                // rate box is empty or Chksua_tien is checked.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"].Value;
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value;
                                }
                                // A null or blank editor value is stored as 0, so the price
                                // back-calculation below parses a number.
                                if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Value == null || (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Value.ToString().Trim() == "")
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"].Value = 0;
                                decimal tien_nt2 = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"].Value, 0);
                                decimal so_luong = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["so_luong"].Value, 0);
                                decimal gia_nt2 = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value, 0);
                                // Only an empty unit price is derived from the amount; a non-zero
                                // gia_nt2 is kept. Example: tien_nt2 100 and so_luong 3 give 33.33
                                // when M_ROUND_GIA is 2; with so_luong 0 the price is written as
                                // 0.
                                if (gia_nt2 == 0)
                                {
                                    if (so_luong != 0) gia_nt2 = SysFunc.Round(tien_nt2 / so_luong, StartUpTrans.M_ROUND_GIA);
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value = gia_nt2;
                                    // gia2 here is rounded with M_ROUND, not M_ROUND_GIA, and is
                                    // skipped when the rate box has no value.
                                    if (txtTy_gia.Value != null) (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value = (txtMa_nt.Text == StartUpTrans.M_ma_nt0 ? gia_nt2 : SysFunc.Round(txtTy_gia.nValue * gia_nt2, Convert.ToInt16(StartUpTrans.M_ROUND)));
                                }
                                // Totals refresh after every changed tien_nt2 edit, including when
                                // the rate box is empty.
                                UpdateTotalHT();
                            }
                            
                            break;
                        case "tien2":
                            if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.IsDataChanged)
                            {
                                // No rate is needed here, and thue is rewritten whether or not
                                // Chksua_tien is checked.
                                if (!string.IsNullOrEmpty((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Text.Trim()))
                                {
                                    decimal tien2,  thue2 = 0;
                                   
                                    tien2 =ParseDecimal( (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value,0);
                                    
                                    thue2 =ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_suati"].Value,0);
                                    // Example: tien2 1150000 at thue_suati 10 gives thue 115000
                                    // after rounding to M_ROUND.
                                    decimal thue3 = SysFunc.Round(tien2 * thue2 / 100, Convert.ToInt16(StartUpTrans.M_ROUND));
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = thue3;
                                               

                                }
                                UpdateTotalHT();
                            }
                            break;

                        case "ma_thue_i":

                            // The tax code's lookup row supplies the tax account (tk_thue_no) and
                            // the percentage (thue_suat).
                            AutoCompleteTextBox txtMa_thue = ControlFunction.GetAutoCompleteControl((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor as ControlHostEditor);
                            if (txtMa_thue.RowResult != null)
                            {
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tk_thue_i"].Value = txtMa_thue.RowResult["tk_thue_no"];
                                // The tk_thue_i cell's own AutoCompleteTextBox is fetched through
                                // its CellValuePresenter. SearchInit is called when it has no
                                // lookup row yet, and tk_cn is copied only if a row then exists.
                                AutoCompleteTextBox txtTk_cn = ControlFunction.GetAutoCompleteControl(Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tk_thue_i"]).Editor as ControlHostEditor);
                                if (txtTk_cn.RowResult == null ) txtTk_cn.SearchInit();
                                
                                if (txtTk_cn.RowResult != null)
                                {
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tk_cn"].Value = txtTk_cn.RowResult["tk_cn"];
                                }
                                 (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_suati"].Value = txtMa_thue.RowResult["thue_suat"];
                                 
                            }
                            // The tax amounts are recomputed whenever thue_suati is non-empty,
                            // including when the code lookup found nothing and the earlier
                            // percentage remains; a null cell value makes ToString throw into the
                            // catch block.
                            if (!string.IsNullOrEmpty((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_suati"].Value.ToString()))
                            {
                                decimal tien_nt2, thue_suati_i, tien2 = 0;
                                decimal thue_nt2, thue2;
                                thue_nt2 = 0;
                                thue2 = 0;
                                tien_nt2 = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien_nt2"].Value, 0);
                                tien2 = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tien2"].Value, 0);

                                thue_suati_i = ParseDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_suati"].Value, 0);
                                // thue is computed from the stored tien2 rather than from tien_nt2
                                // times the rate. Example: tien_nt2 200, tien2 5000 and thue_suati
                                // 10 give thue_nt 20 and thue 500.
                                thue_nt2 = tien_nt2 * thue_suati_i / 100;
                                if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) thue_nt2 = SysFunc.Round(thue_nt2, Convert.ToInt16(StartUpTrans.M_ROUND_NT));
                                else thue_nt2 = SysFunc.Round(thue_nt2, Convert.ToInt16(StartUpTrans.M_ROUND));
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value = thue_nt2;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = SysFunc.Round(tien2 * thue_suati_i / 100, Convert.ToInt16(StartUpTrans.M_ROUND));
                                // With a matching currency code thue is overwritten by thue_nt,
                                // replacing the value just computed from tien2.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value;
                                }
                                UpdateTotalHT();
                            }


                            break;

                        case "tk_thue_i":
                            AutoCompleteTextBox txtTk_thue = ControlFunction.GetAutoCompleteControl((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor as ControlHostEditor);
                            // SearchInit is tried once when the account editor has no lookup row;
                            // tk_cn is copied only if a row results, otherwise it keeps its value.
                            if (txtTk_thue.RowResult == null) txtTk_thue.SearchInit();
                            if (txtTk_thue.RowResult != null)
                            {
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tk_cn"].Value = txtTk_thue.RowResult["tk_cn"];
                            }
                            
                            break;

                        case "thue_nt":
                            // A matching currency copies thue_nt into thue; otherwise thue =
                            // round(thue_nt × rate, M_ROUND). Convert.ToDecimal needs a cell value
                            // it can convert, or the catch block takes over.
                            if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                            { (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value; }
                            else
                            {
                                decimal tyGia = txtTy_gia.nValue;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = SysFunc.Round(System.Convert.ToDecimal((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value) * tyGia, StartUpTrans.M_ROUND);
                            }
                            UpdateTotalHT();
                            break;
                        case "thue":
                           
                            // Editing thue itself changes no other column and only refreshes the
                            // totals.
                            UpdateTotalHT();
                            break;
                        case "ma_loai":
                            // A null editor value returns at once, leaving the record untouched
                            // and the totals not refreshed.
                            if ((e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Value == null) return;
                            string mLoai = (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Editor.Value.ToString().Trim();
                            if (mLoai == "90") //Nhóm 90 (Hàng hóa, dịch vụ giảm) chỉ được phép diễn giải, giá trị HHDV không chịu thuế; thuế suất, tiền thuế giá trị gia tăng và đơn vị tính của hàng hóa, dịch vụ đều là rỗng
                            {
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["dvt"].Value = ""; 
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["so_luong"].Value = 0; 
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia_nt2"].Value = 0;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["gia2"].Value = 0;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_suati"].Value = 0;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue_nt"].Value = 0;
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["thue"].Value = 0;
                               
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["ma_thue_i"].Value = "";
                                (e as Infragistics.Windows.DataPresenter.Events.EditModeEventArgs).Cell.Record.Cells["tk_thue_i"].Value = "";
                            }
                            // handleFieldsByGoodsTypeTT70 runs for every non-null goods type,
                            // after the type 90 reset and before the per-type clearing below.
                            handleFieldsByGoodsTypeTT70();
                            var dtRow = (item.DataItem as DataRowView);
                            // Each type clears the extra columns that do not belong to it: 51
                            // keeps so_khung and so_may, 52 keeps bien_kiem_soat_ptvc, 53 keeps
                            // the four nguoi_gui_hang columns, and any other type clears all
                            // seven.
                            switch (mLoai)
                            {
                                case "51": //Loại HHDV 51: Xăng dầu
                                    dtRow["bien_kiem_soat_ptvc"] = "";
                                    dtRow["ten_nguoi_gui_hang"] = "";
                                    dtRow["dc_nguoi_gui_hang"] = "";
                                    dtRow["mst_nguoi_gui_hang"] = "";
                                    dtRow["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "52": //Loại HHDV 52: Vàng
                                    dtRow["so_khung"] = "";
                                    dtRow["so_may"] = ""; 
                                    dtRow["ten_nguoi_gui_hang"] = "";
                                    dtRow["dc_nguoi_gui_hang"] = "";
                                    dtRow["mst_nguoi_gui_hang"] = "";
                                    dtRow["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "53": //Loại HHDV 53: Ô tô
                                    dtRow["so_khung"] =""; 
                                    dtRow["so_may"] = ""; 
                                    dtRow["bien_kiem_soat_ptvc"] = "";
                                    break;
                                default: 
                                    dtRow["so_khung"] = "";
                                    dtRow["so_may"] = "";
                                    dtRow["bien_kiem_soat_ptvc"] = "";
                                    dtRow["ten_nguoi_gui_hang"] = "";
                                    dtRow["dc_nguoi_gui_hang"] = "";
                                    dtRow["mst_nguoi_gui_hang"] = "";
                                    dtRow["sodd_nguoi_gui_hang"] = "";
                                    break;
                            }
                            UpdateTotalHT();
                            break;
                    }
                }
            }
            catch (Exception ex) { 
                ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Adds a blank detail row through NewRowCt unless IsInEInvoice is set or txtstatus holds
        /// anything other than "0"; the result says whether a row was added. The arguments are
        /// never read, which lets the F8 handler pass nulls.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            if(IsInEInvoice.Value) return false;
            if (txtstatus.Text.Trim() != "0") return false;
            NewRowCt();
            return true;
        }

        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live keyboard state, so Ctrl+N is caught whichever key
            // raised this event; IsInEditMode is the only condition checked.
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                // The last record in the grid becomes active, whatever record was active before.
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }

        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // F4, F5 and F8 act on key release; any other key is ignored.
            switch (e.Key)
            {
                case Key.F4:
                    // Keyboard.Modifiers must match exactly, so Shift+F4 or Ctrl+Shift+F4 do
                    // nothing.
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            if (IsInEInvoice.Value) return;
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            // Focus moves to the first cell of the grid's last record.
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells[0];
                            break;
                        case ModifierKeys.Control:
                            // InsertRecord receives a delegate that calls NewRowCt, together with
                            // the grid and the tk_dt field name.
                            InsertRecord(() => { NewRowCt();}, GrdCt, "tk_dt");
                            break;
                    }
                    break;
                case Key.F5:
                    // F5 calls Button_Click with a null sender and null arguments.
                    Button_Click(null, null);
                    break;
                case Key.F8:
                    if (IsInEInvoice.Value)
                    {
                        return;
                    }
                    // The dialog's default button is No, so confirming without choosing keeps the
                    // row.
                    if (ExMessageBox.Show(910, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    DataRecord item = GrdCt.ActiveRecord as DataRecord;
                    if (item != null)
                    {
                        int row = 0;
                        int newColumn = 0;
                        var oldCell = GrdCt.ActiveCell;
                        row = item.Index;

                        // The index chosen here is where the selection lands after removal.
                        // Deleting the only record first tries to add a blank row so the grid is
                        // not left empty; deleting the last of three (index 2) moves to index 1;
                        // deleting a middle record keeps its index, which then points to the
                        // following row.
                        if (item.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                        }
                        else if (item.Index == GrdCt.Records.Count - 1)
                        {
                            row = item.Index - 1;
                        }
                        // Records the active field's index, or 0 when no cell is active.
                        newColumn = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Ending edit mode with discard drops any uncommitted text in the active
                        // cell before its row is removed.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (newColumn >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            // Rows.Remove takes the row out of the table rather than marking it
                            // deleted, and AcceptChanges then commits the pending changes of every
                            // row in the table, not only this one.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((item.DataItem as DataRowView).Row);
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            // The saved index is clamped to the last record. Example: deleting the
                            // only record when no blank row could be added leaves Count at 0, so
                            // no record is activated.
                            if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[row > (GrdCt.Records.Count - 1) ? (GrdCt.Records.Count - 1) : row];
                            // Totals are refreshed only after the row has left the table, so they
                            // no longer include it.
                            UpdateTotalHT();
                        }
                    }
                    break;
            }
        }
    }
}
