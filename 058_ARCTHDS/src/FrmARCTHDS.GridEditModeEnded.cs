/*
 * Recalculates a detail line of a voucher grid after one of its cells leaves edit mode, and
 * refreshes the matching totals on the header row. The single handler GrdCt_PreviewEditModeEnded
 * switches on the name of the edited field. The quantity, price, amount, discount, promotion,
 * tax-code and tax cases each update dependent cells by their own rules, converting *_nt values
 * into their counterpart columns with the header's ty_gia and re-summing columns of
 * StartUpTrans.DsTrans.Tables[1] into row iRow of Tables[0]. After amounts or discounts change,
 * the handler calls itself with synthetic arguments for the ma_thue_i cell so the line's tax is
 * recomputed from the new figures. When txtMa_nt matches StartUpTrans.M_ma_nt0, converted columns
 * are copied straight from their *_nt columns instead.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using SmDefine;
using SmVoucherLib;
using JalroTra;
using SmReport;
using JalroTra.ControlLib;
using LorlaNor;


namespace ARCTHDS
{
    public partial class FrmARCTHDS : FormTrans
    {
        /// <summary>
        /// Runs both for real edit-mode endings in GrdCt and for the synthetic calls made below
        /// with the ma_thue_i cell. Those synthetic calls land only in the ma_thue_i case, which
        /// does not call back, so the recursion is at most one level deep. All totals are written
        /// into Tables[0].Rows[iRow], so iRow must be a valid index of the row that holds the t_*
        /// totals.
        /// </summary>
        private void GrdCt_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Any exception is passed to ErrorLog.CatchMessage instead of escaping the grid event,
            // including one from a null cell, editor or row along the way. Cell and total changes
            // already written before the failure stay in place.
            try
            {

                // The args are cast to their base EditModeEventArgs to reach Cell and Editor, and
                // the same cast is repeated throughout. The record's DataItem is expected to be a
                // DataRowView of the bound detail table.
                Infragistics.Windows.DataPresenter.DataRecord row = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record;
                DataRowView rowView = row.DataItem as DataRowView;


                // Work is done only while the form is in edit mode, a grid cell is active and the
                // bound row is not deleted. The synthetic recursive calls pass through this same
                // check, so they do nothing if the active cell has been cleared by then.
                if (IsEditMode && GrdCt.ActiveCell != null && rowView.Row.RowState != DataRowState.Deleted)
                {
                    // The rate is read once per call from the first row of the header table's
                    // default view. Every non-_nt value computed below is a _nt value multiplied
                    // by this rate and then rounded.
                    decimal M_ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"]);
                    // Dispatch is on the edited field's name. Fields that are not listed fall to
                    // default and change nothing.
                    switch (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Field.Name)
                    {
                        // Quantity edit: refreshes the converted price, the amounts, the discount
                        // conversion and the header totals for this line, then recomputes its tax.
                        case "so_luong":
                            {
                                // Blank input (a null editor value or whitespace-only text) is
                                // replaced by 0 in the cell, so the parsing below always reads a
                                // number. For so_luong this happens before the IsDataChanged test,
                                // so it applies even when nothing changed.
                                if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                {
                                }
                                else
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["so_luong"].Value = 0;
                                }
                                // Quantity is re-read from the cell rather than the editor, so the
                                // 0 written for blank input is the value picked up.
                                decimal soluong = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["so_luong"].Value);
                                // Recalculation happens only when the value really changed.
                                // Leaving the cell with the same value does nothing further.
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    // A zero quantity clears both prices, which in turn makes the
                                    // recomputed amounts below zero.
                                    if (soluong == 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value = 0;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia2"].Value = 0;
                                    }

                                    // Example with rate 2, quantity 3 and price 12.5: gia2 becomes
                                    // 25, tien_nt2 37.5 and tien2 75. Each is rounded with its own
                                    // StartUpTrans precision: M_ROUND_GIA for prices, M_ROUND_NT
                                    // for _nt amounts and M_ROUND for converted amounts.
                                    decimal gia_nt2 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value);
                                    decimal gia_nt = 0;
                                    decimal gia2New = LorlaNor.SysFunc.Round(gia_nt2 * M_ty_gia, StartUpTrans.M_ROUND_GIA); ;
                                    decimal giaNew = LorlaNor.SysFunc.Round(gia_nt * M_ty_gia, StartUpTrans.M_ROUND_GIA);
                                    if (soluong != 0)
                                    {
                                        // The converted price is stored only when both the
                                        // quantity and the result are nonzero, so a zero result
                                        // leaves the existing gia2 as it was.
                                        if (gia2New != 0)
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia2"].Value = gia2New;
                                        if (giaNew != 0)
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia"].Value = giaNew;
                                    }
                                    // The line amount is quantity times price in the _nt currency.
                                    decimal tien_nt2New = LorlaNor.SysFunc.Round(soluong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                    decimal tien_ntNew = LorlaNor.SysFunc.Round(soluong * gia_nt, StartUpTrans.M_ROUND_NT);
                                    // A zero amount is not written back, so the cell and the
                                    // t_tien_nt2 total then keep their earlier values. The total
                                    // is re-summed from the detail table's tien_nt2 column only
                                    // after the cell is updated, so the new line value is
                                    // included.
                                    if (tien_nt2New != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value = tien_nt2New;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2");
                                    }
                                    if (tien_ntNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt"].Value = tien_ntNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt", -1);
                                    }

                                    // The converted amount is built from the rounded _nt amount,
                                    // not from gia2. So tien2 equals round(tien_nt2 × rate) even
                                    // when gia2 was rounded separately.
                                    decimal M_tien2New = LorlaNor.SysFunc.Round(tien_nt2New * M_ty_gia, StartUpTrans.M_ROUND);
                                    decimal M_tienNew = LorlaNor.SysFunc.Round(tien_ntNew * M_ty_gia, StartUpTrans.M_ROUND);
                                    if (M_tien2New != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = M_tien2New;
                                        // t_tien2 is re-summed only when the converted amount is
                                        // nonzero.
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2");
                                    }
                                    if (M_tienNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien"].Value = M_tienNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien", -1);
                                    }
                                    // The discount is not recalculated from the quantity. Its
                                    // current value is parsed and written back to the cell, and
                                    // then only its total and converted ck are refreshed.
                                    decimal ck_nt = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value = ck_nt;
                                    // t_ck_nt is re-summed whether or not the discount is zero,
                                    // unlike the amount totals above.
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
                                    // Example: ck_nt 4 at rate 2 gives ck 8. A zero result leaves
                                    // ck untouched.
                                    decimal M_ckNew = LorlaNor.SysFunc.Round((decimal)(ck_nt * M_ty_gia), StartUpTrans.M_ROUND);
                                    if (M_ckNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = M_ckNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                    }

                                    // When the form's ma_nt equals StartUpTrans.M_ma_nt0, the
                                    // converted columns are overwritten with exact copies of the
                                    // _nt values. This replaces the multiplied and rounded results
                                    // computed above.
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia2"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value;
                                        // Header totals are copied in the same way, so t_tien2,
                                        // t_tien and t_ck match their _nt totals exactly.
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt"];
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];
                                    }
                                    // Re-enters this handler for the ma_thue_i cell of the same
                                    // record, passing that cell's editor taken from its
                                    // CellValuePresenter, so the tax is recalculated. It must come
                                    // after the amounts and discounts are written, because the tax
                                    // case reads them back from the cells.
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"], ((Infragistics.Windows.Editors.ValuePresenter)(Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"]))).Editor, true));
                                }
                                break;
                            }
                        // Price edit. Blank input becomes 0, and the converted price, amount and
                        // converted amount are refreshed before the IsDataChanged test. A second
                        // pass below runs only when the price actually changed.
                        case "gia_nt2":
                            {
                                if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                {
                                }
                                else
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value = 0;
                                }
                                decimal soluong = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["so_luong"].Value);
                                decimal gia_nt2 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value);
                                // As in the quantity case, gia2 is written only when the quantity
                                // and the result are both nonzero.
                                decimal gia2New = LorlaNor.SysFunc.Round(gia_nt2 * M_ty_gia, StartUpTrans.M_ROUND_GIA); ;
                                if (soluong != 0 && gia2New != 0)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia2"].Value = gia2New;
                                }


                                // The amount starts as the cell's current tien_nt2, which is the
                                // value converted when the amount is not recalculated.
                                decimal tien_nt2New = 0;
                                tien_nt2New = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value);
                                // When Chksua_tien is checked, the user's entered amount is kept
                                // and only tien2 is derived from it. Otherwise the amount is
                                // recalculated as quantity times price.
                                if (Chksua_tien.IsChecked != true)
                                {
                                    tien_nt2New = LorlaNor.SysFunc.Round(soluong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                    if (tien_nt2New != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value = tien_nt2New;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2");
                                    }
                                }

                                // Example: with Chksua_tien checked, tien_nt2 50 and rate 2, tien2
                                // becomes 100 regardless of quantity or price.
                                decimal M_tien2New = LorlaNor.SysFunc.Round(tien_nt2New * M_ty_gia, StartUpTrans.M_ROUND);
                                if (M_tien2New != 0)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = M_tien2New;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2");
                                }

                                // Same-currency case: gia2, tien2 and t_tien2 become plain copies
                                // of their _nt values.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia2"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                }
                                // Second pass, run only on a real change. Quantity and price are
                                // re-read from the cells, so the values written above are the ones
                                // used.
                                soluong = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["so_luong"].Value);
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    gia_nt2 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value);
                                    decimal gia_nt = 0;
                                    gia2New = LorlaNor.SysFunc.Round(gia_nt2 * M_ty_gia, StartUpTrans.M_ROUND_GIA); ;
                                    decimal giaNew = LorlaNor.SysFunc.Round(gia_nt * M_ty_gia, StartUpTrans.M_ROUND_GIA);
                                    if (soluong != 0)
                                    {
                                        if (gia2New != 0)
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia2"].Value = gia2New;
                                        if (giaNew != 0)
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia"].Value = giaNew;
                                    }
                                    tien_nt2New = LorlaNor.SysFunc.Round(soluong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                    decimal tien_ntNew = LorlaNor.SysFunc.Round(soluong * gia_nt, StartUpTrans.M_ROUND_NT);
                                    // The discount keeps its value. Only its totals and the
                                    // converted ck are refreshed before the tax is recomputed.
                                    decimal ck_nt = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value);
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
                                    decimal M_ckNew = LorlaNor.SysFunc.Round((decimal)(ck_nt * M_ty_gia), StartUpTrans.M_ROUND);
                                    if (M_ckNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = M_ckNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                    }

                                    // Same-currency case: ck and t_ck are copied from their _nt
                                    // counterparts.
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];
                                    }
                                    // Tax recalculation for the edited line, done the same way as
                                    // in the quantity case.
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"], ((Infragistics.Windows.Editors.ValuePresenter)(Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"]))).Editor, true));
                                }
                                break;
                            }
                        // Amount edit. The whole block is skipped unless the value changed, so the
                        // blank-to-0 step only happens for a changed cell.
                        case "tien_nt2":
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                    {
                                    }
                                    else
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value = 0;
                                    }
                                    // The amount is re-read from the cell after the blank check.
                                    decimal tien_nt2New = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value);

                                    decimal soluong = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["so_luong"].Value);
                                    decimal gia_nt2 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value);
                                    // A missing price is back-filled as amount divided by
                                    // quantity; for example, amount 100 and quantity 4 give a
                                    // price of 25. With zero quantity the price stays 0 and is
                                    // written as 0, so no division happens. An existing nonzero
                                    // price is never changed here.
                                    if (gia_nt2 == 0)
                                    {
                                        if (soluong != 0)
                                            gia_nt2 = LorlaNor.SysFunc.Round(tien_nt2New / soluong, StartUpTrans.M_ROUND_GIA);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["gia_nt2"].Value = gia_nt2;
                                    }

                                    // The discount conversion and its totals are refreshed as in
                                    // the other cases.
                                    decimal ck_nt = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value);
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
                                    decimal M_ckNew = LorlaNor.SysFunc.Round((decimal)(ck_nt * M_ty_gia), StartUpTrans.M_ROUND);
                                    if (M_ckNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = M_ckNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                    }
                                    // The _nt total is re-summed unconditionally here, so a zero
                                    // amount is included, unlike in the quantity and price cases.
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2");
                                    // Example: amount 37.5 at rate 2 gives tien2 75. A zero result
                                    // leaves tien2 and t_tien2 untouched.
                                    decimal M_tien2New = LorlaNor.SysFunc.Round(tien_nt2New * M_ty_gia, StartUpTrans.M_ROUND);
                                    if (M_tien2New != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = M_tien2New;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2");
                                    }

                                    // Same-currency case: tien2, ck and their totals are copied
                                    // from the _nt values.
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];

                                    }
                                    // Recomputes the line's tax from the amount just entered.
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"], ((Infragistics.Windows.Editors.ValuePresenter)(Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"]))).Editor, true));
                                }
                                break;
                            }
                        // Direct edit of the converted amount: only the blank-to-0 step and the
                        // t_tien2 re-sum run. tien_nt2 and the tax are not touched.
                        case "tien2":
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                    {
                                    }
                                    else
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value = 0;
                                    }
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2");
                                }
                                break;
                            }
                        // Foreign discount edit. Blank input becomes 0, t_ck_nt is re-summed and
                        // ck is derived as round(ck_nt × rate), for example 4 × 2 = 8.
                        case "ck_nt":
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                    {
                                    }
                                    else
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value = 0;
                                    }
                                    decimal ck_nt = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value);
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
                                    decimal M_ckNew = LorlaNor.SysFunc.Round((decimal)(ck_nt * M_ty_gia), StartUpTrans.M_ROUND);
                                    if (M_ckNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = M_ckNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                    }
                                    if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];
                                    }
                                    // The tax is recomputed first, and the ma_thue_i case also
                                    // calls Sum_all. Sum_all then runs once more after that call
                                    // returns.
                                    GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"], ((Infragistics.Windows.Editors.ValuePresenter)(Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"]))).Editor, true));
                                    Sum_all();
                                }
                                break;
                            }
                        // Converted discount edit: only t_ck is re-summed, and ck_nt stays as it
                        // is.
                        case "ck":
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                    {
                                    }
                                    else
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = 0;
                                    }
                                    decimal M_ck = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value);
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                }
                                break;
                            }
                        // Promotion flag edit, acted on only when the value changed.
                        case "km_ck":
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {
                                    if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value != null) && ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value).ToString().Trim() != ""))
                                    {
                                    }
                                    else
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["km_ck"].Value = 0;
                                    }
                                    decimal km_ck = 0;
                                    km_ck = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value);
                                    // A km_ck of 1 or 2 clears the line's tax code, tax rate and
                                    // both tax amounts to DBNull. Any other value, including 0,
                                    // leaves them as they are.
                                    if (km_ck == 1 || km_ck == 2)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue_i"].Value = DBNull.Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suati"].Value = DBNull.Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue"].Value = DBNull.Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_nt"].Value = DBNull.Value;
                                    }

                                    // The record's DataRowView is handed to UpdatePromotionInfo.
                                    // The amount totals are re-summed after that call, so they
                                    // reflect the row as it stands afterwards.
                                    UpdatePromotionInfo(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.DataItem as DataRowView);

                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2");
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2");
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt", -1);
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien", -1);

                                    // UpdateTongThue runs after the amount totals are set. This
                                    // case does not recompute tax through the ma_thue_i case.
                                    UpdateTongThue();

                                    // The converted discount and its totals are refreshed as in
                                    // the other cases.
                                    decimal ck_nt = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value);
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
                                    decimal M_ckNew = LorlaNor.SysFunc.Round((decimal)(ck_nt * M_ty_gia), StartUpTrans.M_ROUND);
                                    if (M_ckNew != 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value = M_ckNew;
                                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                    }
                                }
                                break;
                            }
                        // Tax-code case, reached both when the user leaves ma_thue_i and through
                        // the synthetic calls above. It has no IsDataChanged check, so it
                        // recalculates every time.
                        case "ma_thue_i":
                            {
                                // The cell hosts an AutoCompleteTextBox inside a
                                // ControlHostEditor. When a lookup row is present, its thue_suat
                                // is copied into the line's thue_suati; otherwise the existing
                                // rate is kept.
                                AutoCompleteTextBox oAuto = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor as ControlHostEditor);
                                if (oAuto.RowResult != null)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suati"].Value = oAuto.RowResult["thue_suat"];
                                }
                                // When the line has no rate, no tax is computed, but Sum_all still
                                // runs.
                                if (!string.IsNullOrEmpty(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suati"].Value.ToString()))
                                {
                                    decimal tien_nt2New = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_nt2"].Value);
                                    decimal M_tien2 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien2"].Value);

                                    decimal ck_nt = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck_nt"].Value);
                                    decimal M_ck = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ck"].Value);
                                    decimal km_ck = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["km_ck"].Value);
                                    decimal thueSuat = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suati"].Value);
                                    // The _nt tax comes from TinhThue given the _nt amount, the
                                    // _nt discount, the rate, the Chkthue_ck0 flag and km_ck.
                                    decimal thueNT = TinhThue(tien_nt2New, ck_nt, thueSuat, Chkthue_ck0.IsChecked.Value, km_ck);
                                    // For a foreign currency the tax is rounded with M_ROUND_NT,
                                    // otherwise with M_ROUND. Both sides of this comparison are
                                    // trimmed.
                                    if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        thueNT = LorlaNor.SysFunc.Round((decimal)(thueNT), (int)Convert.ToInt16(StartUpTrans.M_ROUND_NT));
                                    }
                                    else
                                    {
                                        thueNT = LorlaNor.SysFunc.Round((decimal)(thueNT), (int)Convert.ToInt16(StartUpTrans.M_ROUND));
                                    }
                                    // When the header's sua_thue is nonzero, the computed taxes
                                    // are not written, so the thue_nt and thue values already on
                                    // the line stay.
                                    int i_sua_thue = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"]);
                                    if (i_sua_thue == 0) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_nt"].Value = thueNT;
                                    // For the same currency, the converted tax comes from TinhThue
                                    // applied to tien2 and ck.
                                    decimal thue_QD = TinhThue(M_tien2, M_ck, thueSuat, Chkthue_ck0.IsChecked.Value, km_ck);
                                    if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        // For a foreign currency it is instead the rounded _nt tax
                                        // times the rate; for example, thueNT 10 at rate 2 gives
                                        // 20.
                                        thue_QD = LorlaNor.SysFunc.Round((decimal)(thueNT * M_ty_gia), StartUpTrans.M_ROUND);
                                    }
                                    if (i_sua_thue == 0) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue"].Value = thue_QD;
                                }
                                // Sum_all runs after every ma_thue_i pass, including the passes
                                // triggered from the other cases.
                                Sum_all();

                                break;
                            }
                        // Manual tax edit, acted on only when the value changed.
                        case "thue_nt":
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                                {

                                    // For the same currency, thue_nt is copied into thue.
                                    // Otherwise thue is round(thue_nt × rate), with the rate taken
                                    // from txtTy_gia.nValue.
                                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_nt"].Value;
                                    }
                                    else
                                    {
                                        decimal tyGia = txtTy_gia.nValue;
                                        decimal thue_QD = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_nt"].Value) * tyGia;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue"].Value = LorlaNor.SysFunc.Round((decimal)(thue_QD), StartUpTrans.M_ROUND);
                                    }

                                    // Tax totals are rebuilt from the detail table's default view,
                                    // counting only lines whose km_ck is 0. For example, lines
                                    // with thue_nt 5, 7 and 3 and km_ck 0, 1 and 0 give t_thue_nt
                                    // 8.
                                    decimal t_thue_nt = 0;
                                    decimal t_thue = 0;
                                    foreach (DataRowView tr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                                    {
                                        decimal km_ck = ParseDecimal(tr["km_ck"]);
                                        decimal thueNT = ParseDecimal(tr["thue_nt"]);
                                        decimal thueQD = ParseDecimal(tr["thue"]);
                                        if (km_ck == 0)
                                        {
                                            t_thue_nt += thueNT;
                                            t_thue += thueQD;
                                        }
                                    }
                                    // Both tax totals are stored on the header row before
                                    // UpdateMoney_NT runs.
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = t_thue_nt;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue;
                                    UpdateMoney_NT();
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
