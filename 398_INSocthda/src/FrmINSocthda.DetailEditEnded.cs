/*
 * Recalculates one detail line of a transaction and the master totals after a cell edit in the
 * grid GrdCt. The handler reads the master row from the first row of table 0's default view to get
 * the rate and flags. It then branches on the edited field's name and writes the derived cells on
 * the same record. Money values come in pairs: an _nt value, and a value got by multiplying it by
 * t_ty_gia and rounding with StartUpTrans precision settings. When the currency code equals
 * Option.M_MA_NT0, the converted values are copied from the _nt ones instead. Totals are re-summed
 * from detail table 1 into the master row's t_ columns, and stock is refreshed by UpdateTonKho,
 * often queued on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using SmVoucherLib;
using LorlaNor;
using SmReport;
using SmErrorLib;
using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;


namespace INSocthda
{
    public partial class FrmINSocthda : FormTrans
    {
        /// <summary>
        /// Runs for every cell leaving edit mode. It is also called directly from the dvt branch
        /// with a built EditModeEndedEventArgs for the gia_nt2 cell, so that cell's logic runs a
        /// second time without a user edit.
        /// </summary>
        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // IsInEditMode is a nullable flag, so both null and false end the handler here and
                // no recalculation happens outside edit mode.
                if (IsInEditMode.Value != true) return;

                // With no active cell there is nothing to recalculate, for example when the edit
                // ended because focus left the grid.
                if (((DataPresenterBase)GrdCt).ActiveCell == null) return;

                // The master row is taken as row 0 of the default view. An empty master table
                // throws here, and the catch block at the end logs it.
                DataRowView drvMst = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                // The edited cell's record is reused by every branch below, and by the lambdas
                // queued on the dispatcher.
                DataRecord rec = (DataRecord)e.Cell.Record;

                DataRowView drc = rec.DataItem as DataRowView;
                // Reading columns of a deleted or detached DataRow throws, so such lines are
                // skipped before any value is read from drc.
                if (drc == null || drc.Row.RowState == DataRowState.Deleted ||
                    drc.Row.RowState == DataRowState.Detached) return;

                // When the master rate is 0 but the rate textbox holds a nonzero value, the rate
                // is rebuilt with GetRate from that value and its KindRate. It is written back to
                // the master row so later reads of ty_gia see the same number; with both at 0,
                // t_ty_gia stays 0 and every converted amount below becomes 0.
                decimal t_ty_gia = JalroTra.Sys.Data.ToDec(drvMst["ty_gia"]);
                t_ty_gia = ((t_ty_gia == 0) && (decimal)gbInv.txtTy_gia.Value != 0) ?
                    GetRate((decimal)gbInv.txtTy_gia.Value, gbInv.txtTy_gia.KindRate) : t_ty_gia;
                drvMst["ty_gia"] = t_ty_gia;
                decimal thue_suat = JalroTra.Sys.Data.ToDec(drvMst["thue_suat"]);
                // ParseInt falls back to 0 when the master value cannot be parsed.
                int sua_tien = ParseInt(drvMst["sua_tien"], 0);
                int tinh_ck = ParseInt(drvMst["tinh_ck"], 0);
                // nh_kh3 from the master row is used only by the dvt branch as a key for the price
                // lookup.
                string nhCustomer = drvMst["nh_kh3"].ToString();

                // The switch has no default, so edits to fields not listed here cause no
                // recalculation.
                string strCellEditEnded = e.Cell.Field.Name;
                switch (strCellEditEnded)
                {
                    case "ma_vt":
                        // A null editor value leaves the line as it is, and no stock refresh is
                        // queued.
                        if (((EditModeEventArgs)e).Editor.Value == null) return;
                        // A changed value goes to OnMa_vt_Changed. An unchanged value while
                        // editing an existing voucher only re-runs the ma_kho_i lookup and
                        // CheckDmfixDmkho on that cell's control.
                        AutoCompleteTextBox ctmvt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        if (ctmvt.IsDataChanged) OnMa_vt_Changed(e.Cell, ctmvt);
                        else if (IsEditMode)
                        {
                            CellValuePresenter cvpMa_vt = CellValuePresenter.FromCell(rec.Cells["ma_kho_i"]);
                            AutoCompleteTextBox atxtx =
                                ControlFunction.GetAutoCompleteControl(cvpMa_vt.Editor as ControlHostEditor);
                            if (atxtx != null)
                            {
                                atxtx.SearchInit();
                                CheckDmfixDmkho(atxtx);
                            }
                        }

                        // Queued at Background priority, so UpdateTonKho runs after this handler
                        // returns and after higher-priority dispatcher work; it then reads the
                        // record as left by OnMa_vt_Changed.
                        Dispatcher.BeginInvoke(
                            new Action(() => { UpdateTonKho(rec); }),
                            System.Windows.Threading.DispatcherPriority.Background); // tinh ton kho

                        break;
                    case "ma_vv_i":
                        // Runs only when the value really changed. The stock refresh here is
                        // synchronous, unlike the queued refresh in the ma_vt branch.
                        if (e.Cell.IsDataChanged)
                        {
                            UpdateTonKho(rec);

                            // get_matd4 receives the voucher code and the trimmed ma_vt and
                            // ma_vv_i values. The string "FALSE" means there is nothing to copy,
                            // and ma_td4_i then keeps its old value.
                            var ma_td4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct,
                                rec.Cells["ma_vt"].Value.ToString().Trim(),
                                rec.Cells["ma_vv_i"].Value.ToString().Trim());
                            if (!ma_td4.Equals("FALSE"))
                                rec.Cells["ma_td4_i"].Value = ma_td4;
                        }

                        break;
                    case "ma_kho_i":
                        // A null editor value returns early; otherwise the account fields are
                        // reset only when the warehouse value actually changed.
                        if (((EditModeEventArgs)e).Editor.Value == null) return;
                        AutoCompleteTextBox ct5 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        if (ct5.IsDataChanged)
                        {
                            CellValuePresenter cvpMa_vt = CellValuePresenter.FromCell(rec.Cells["ma_vt"]);
                            AutoCompleteTextBox atxtMaVT =
                                ControlFunction.GetAutoCompleteControl(cvpMa_vt.Editor as ControlHostEditor);
                            // The ma_vt control may not have run its search yet, so SearchInit is
                            // called to fill RowResult before the item row is read.
                            if (atxtMaVT.RowResult == null) atxtMaVT.SearchInit();
                            if (atxtMaVT.RowResult != null)
                            {
                                // The item's tk_vt is copied into both tk_vt and tk_vt_dmvt only
                                // when sua_tk_vt is present and equals 0; a null or nonzero
                                // sua_tk_vt leaves the accounts as they are.
                                if (atxtMaVT.RowResult["sua_tk_vt"] != DBNull.Value &&
                                    Convert.ToDecimal(atxtMaVT.RowResult["sua_tk_vt"]) == 0)
                                {
                                    rec.Cells["tk_vt"].Value = atxtMaVT.RowResult["tk_vt"].ToString();
                                    rec.Cells["tk_vt_dmvt"].Value = atxtMaVT.RowResult["tk_vt"].ToString();
                                }
                            }

                            if (ct5 != null)
                            {
                                // The warehouse lookup runs after the item lookup, so a nonblank
                                // tk_dl on the warehouse row wins over the item's account. For
                                // example, item tk_vt "A" and warehouse tk_dl "B" leave both cells
                                // at "B".
                                ct5.SearchInit();

                                if (ct5.RowResult != null)
                                {
                                    if (ct5.RowResult["tk_dl"] != DBNull.Value
                                        && !string.IsNullOrEmpty(ct5.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        if (ct5.RowResult["tk_dl"].ToString() != "")
                                            rec.Cells["tk_vt"].Value = ct5.RowResult["tk_dl"].ToString();

                                        rec.Cells["tk_vt_dmvt"].Value = ct5.RowResult["tk_dl"].ToString();
                                    }
                                }
                            }

                            // The stock refresh is queued only when the warehouse changed, and it
                            // runs after the account cells above have been set.
                            Dispatcher.BeginInvoke(
                                new Action(() => { UpdateTonKho(rec); }),
                                System.Windows.Threading.DispatcherPriority.Background); // tinh ton kho
                        }

                        break;
                    case "so_luong":
                        // A blank or null quantity is stored as 0 so that the ToDec reads below
                        // see a number.
                        if (((EditModeEventArgs)e).Editor.Value == null ||
                            ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                            rec.Cells["so_luong"].Value = 0;

                        decimal t_sl1 = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
                        int gia_ton = 0;
                        // gia_ton comes from the line's own gia_ton cell, and a value that does
                        // not parse gives 0. A master px_gia_dd of "1" forces mode 2 whatever the
                        // line holds.
                        if (rec.Cells["gia_ton"].Value != null) int.TryParse(rec.Cells["gia_ton"].Value.ToString(), out gia_ton);
                        if (drvMst["px_gia_dd"].ToString().Trim() == "1") gia_ton = 2;
                        // In mode 3 a zero quantity is rejected with a message and the handler
                        // stops before any amount or total is recalculated. The 0 stays in the
                        // cell.
                        if (gia_ton == 3)
                        {
                            if (t_sl1 == 0)
                            {
                                // Validate giá trên hang tồn kho = 3 không cho nhập số lượng = 0
                                ExMessageBox.Show(800,
                                    "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                // Focus is put back on so_luong through the dispatcher, so the
                                // cell is activated after the current edit has finished ending.
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(() => { ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["so_luong"]; }));
                                return;
                            }
                        }

                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // Reads the same master row as drvMst; the totals below are written
                            // through this reference.
                            DataRowView master1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                            #region Original

                            decimal vd_t_tien_nt2 = JalroTra.Sys.Data.ToDec((object)rec.Cells["tien_nt2"].Value);
                            decimal vd_tien_nt2 = JalroTra.Sys.Data.ToDec(drc["tien_nt"]);
                            decimal vd_t_tien2 = JalroTra.Sys.Data.ToDec((object)rec.Cells["tien2"].Value);
                            decimal vd_tien2 = JalroTra.Sys.Data.ToDec(drc["tien"]);
                            decimal giaNT2 = JalroTra.Sys.Data.ToDec((object)rec.Cells["gia_nt2"].Value);
                            decimal giaNT = JalroTra.Sys.Data.ToDec(drc["gia_nt"]);
                            // gia2_ and gia_ are the unit prices converted by the rate and rounded
                            // with M_ROUND_GIA.
                            decimal gia2_ = SysFunc.Round(giaNT2 * t_ty_gia, StartUpTrans.M_ROUND_GIA);
                            decimal gia_ = SysFunc.Round(giaNT * t_ty_gia, StartUpTrans.M_ROUND_GIA);

                            // In mode 2 the row's tien_nt and tien columns are rebuilt from
                            // quantity times the gia_nt and gia prices. Each one is rebuilt only
                            // when its price is nonzero, so a zero price keeps the old amount.
                            // Example: quantity 3 and gia_nt 12.5 give tien_nt 37.5 before
                            // M_ROUND_NT rounding.
                            if (gia_ton == 2)
                            {
                                if (giaNT != 0)
                                {
                                    vd_tien_nt2 = SysFunc.Round(t_sl1 * giaNT, StartUpTrans.M_ROUND_NT);
                                    drc["tien_nt"] = vd_tien_nt2;
                                }

                                if (gia_ != 0)
                                {
                                    vd_tien2 = SysFunc.Round(t_sl1 * gia_, StartUpTrans.M_ROUND);
                                    drc["tien"] = vd_tien2;
                                }
                            }

                            // tien_nt2 is quantity times gia_nt2. A zero result is not written, so
                            // setting the quantity to 0 leaves the old amount in the cell.
                            // Example: 4 × 2.5 = 10.
                            vd_t_tien_nt2 = SysFunc.Round(t_sl1 * giaNT2, StartUpTrans.M_ROUND_NT);
                            if (vd_t_tien_nt2 != 0) rec.Cells["tien_nt2"].Value = vd_t_tien_nt2;

                            // tien2 is converted from the freshly computed amount, not from the
                            // cell. Example: 10 × 23000 = 230000, rounded with M_ROUND.
                            vd_t_tien2 = SysFunc.Round(vd_t_tien_nt2 * t_ty_gia, StartUpTrans.M_ROUND);
                            if (vd_t_tien2 != 0) rec.Cells["tien2"].Value = vd_t_tien2;

                            #endregion Original

                            // tl_ck is a percent of the line amount. Example: 10 × 5 / 100 = 0.5
                            // for ck_nt, which is written even when it is 0. ck is written only
                            // when the converted value is nonzero.
                            decimal t_tl_ck = JalroTra.Sys.Data.ToDec((object)rec.Cells["tl_ck"].Value);
                            if (t_tl_ck != 0)
                            {
                                decimal t_ck_nt = SysFunc.Round((vd_t_tien_nt2*t_tl_ck)/100, StartUpTrans.M_ROUND_NT);
                                rec.Cells["ck_nt"].Value = t_ck_nt;

                                decimal t_ck = SysFunc.Round(t_ck_nt*t_ty_gia, StartUpTrans.M_ROUND);
                                if (t_ck != 0) rec.Cells["ck"].Value = t_ck;
                            }

                            #region Original

                            // When the currency code equals M_MA_NT0, the converted price, amount
                            // and discount are overwritten with their _nt values, which replaces
                            // the rate-based results above.
                            if (gbInv.txtMa_nt.Text == JalroTra.Sys.Option.M_MA_NT0)
                            {
                                drc["gia"] = drc["gia_nt"];
                                rec.Cells["gia2"].Value = rec.Cells["gia_nt2"].Value;
                                drc["tien"] = drc["tien_nt"];
                                rec.Cells["tien2"].Value = rec.Cells["tien_nt2"].Value;

                                rec.Cells["ck"].Value = rec.Cells["ck_nt"].Value;
                            }

                            // tính các ct Tổng 
                            DataRow drSum1 = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView,
                                "so_luong;tien_nt2;tien2;ck_nt;ck".Split(';'), 2, 1);
                            DataRow drSum2 = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView,
                                "so_luong".Split(';'), 4, 1);
                            DataRow drSum3 = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt;tien".Split(';'), 4, -1);

                            // The master totals are copied from three SumEx result rows over table
                            // 1's default view, and t_sl_km comes from the second call. Each cast
                            // needs a non-null decimal in that column; otherwise it throws and the
                            // catch block logs the error.
                            master1["t_so_luong"] = (decimal)drSum1["so_luong"];
                            master1["t_tien_nt2"] = (decimal)drSum1["tien_nt2"];
                            master1["t_tien2"] = (decimal)drSum1["tien2"];
                            master1["t_ck_nt"] = (decimal)drSum1["ck_nt"];
                            master1["t_ck"] = (decimal)drSum1["ck"];
                            master1["t_sl_km"] = (decimal)drSum2["so_luong"];
                            master1["t_tien_nt"] = (decimal)drSum3["tien_nt"];
                            master1["t_tien"] = (decimal)drSum3["tien"];

                            #endregion Original

                            // Tax is recalculated last, so UpdateTienThue sees the new amount and
                            // discount of this line.
                            UpdateTienThue(rec);
                        }

                        break;
                    case "gia_nt2":
                        // A blank or null price is stored as 0 before the calculation.
                        if (((EditModeEventArgs)e).Editor.Value == null ||
                            ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                            rec.Cells["gia_nt2"].Value = 0;

                        decimal t_sl2 = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
                        decimal gia_nt2_ = JalroTra.Sys.Data.ToDec(rec.Cells["gia_nt2"].Value);
                        // gia2 is written only when both the quantity and the converted price are
                        // nonzero, so a line with no quantity keeps its previous gia2.
                        decimal gia_2 = SysFunc.Round(gia_nt2_ * t_ty_gia, StartUpTrans.M_ROUND_GIA);
                        if (!(t_sl2 == 0 || gia_2 == 0)) rec.Cells["gia2"].Value = gia_2; // link GIA2 cua grid2

                        decimal t_tien_nt2 = 0;
                        t_tien_nt2 = JalroTra.Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);

                        // With ChkSua_tien unchecked, the amount is rebuilt as quantity × price.
                        // With it checked, the amount typed by the user is kept, and tien2 below
                        // is converted from that kept cell value.
                        if (!ChkSua_tien.IsChecked.GetValueOrDefault(false))
                        {
                            t_tien_nt2 = SysFunc.Round(t_sl2 * gia_nt2_, StartUpTrans.M_ROUND_NT);
                            if (t_tien_nt2 != 0)
                            {
                                rec.Cells["tien_nt2"].Value = t_tien_nt2;
                                // The master total t_tien_nt2 is re-summed over the whole detail
                                // table after this line's cell was written.
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] =
                                    SumFunction(
                                        StartUpTrans.DsTrans.Tables[1], "tien_nt2");
                            }
                        }

                        // t_tien2 is 0 when the rate is 0 or the amount is 0, and in that case
                        // neither tien2 nor the master total is touched.
                        decimal t_tien2 = SysFunc.Round(t_tien_nt2 * t_ty_gia, StartUpTrans.M_ROUND);
                        if (t_tien2 != 0)
                        {
                            rec.Cells["tien2"].Value = t_tien2;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "tien2");
                        }

                        // When the currency code equals M_MA_NT0, the converted price and amount
                        // are copied from the _nt cells, and the master t_tien2 is copied from
                        // t_tien_nt2 instead of being summed.
                        if (gbInv.txtMa_nt.Text == JalroTra.Sys.Option.M_MA_NT0)
                        {
                            rec.Cells["gia2"].Value = rec.Cells["gia_nt2"].Value;
                            rec.Cells["tien2"].Value = rec.Cells["tien_nt2"].Value;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] =
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"];
                        }

                        t_sl2 = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
                        // This second pass runs only when the price really changed. It recomputes
                        // the discount from quantity × price even when ChkSua_tien kept a manual
                        // amount.
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            gia_nt2_ = JalroTra.Sys.Data.ToDec(rec.Cells["gia_nt2"].Value);
                            gia_2 = SysFunc.Round(gia_nt2_ * t_ty_gia, StartUpTrans.M_ROUND_GIA);
                            if (!(t_sl2 == 0 || gia_2 == 0)) rec.Cells["gia2"].Value = gia_2;
                            t_tien_nt2 = SysFunc.Round(t_sl2 * gia_nt2_, StartUpTrans.M_ROUND_NT);
                            decimal t_tl_ck = JalroTra.Sys.Data.ToDec(rec.Cells["tl_ck"].Value);
                            if (t_tl_ck != 0)
                            {
                                // Example: amount 200 with tl_ck 10 gives ck_nt 20, and t_ck_nt is
                                // then re-summed over all lines.
                                decimal t_ck_nt = SysFunc.Round(t_tien_nt2*t_tl_ck/100, StartUpTrans.M_ROUND_NT);
                                rec.Cells["ck_nt"].Value = t_ck_nt;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] =
                                    SumFunction(
                                        StartUpTrans.DsTrans.Tables[1], "ck_nt");

                                decimal t_ck = SysFunc.Round(t_ck_nt*t_ty_gia, StartUpTrans.M_ROUND);
                                if (t_ck != 0)
                                {
                                    rec.Cells["ck"].Value = t_ck;
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                        SumFunction(
                                            StartUpTrans.DsTrans.Tables[1], "ck");
                                }
                            }

                            // When the currency code equals M_MA_NT0, ck mirrors ck_nt on the line
                            // and t_ck mirrors t_ck_nt on the master row.
                            if (gbInv.txtMa_nt.Text == JalroTra.Sys.Option.M_MA_NT0)
                            {
                                rec.Cells["ck"].Value = rec.Cells["ck_nt"].Value;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"];
                            }

                            // UpdateTienThue runs before Sum_all, so the overall totals include
                            // the recalculated tax.
                            UpdateTienThue(rec);
                            Sum_all();
                        }

                        break;
                    case "tien_nt2":
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // A cleared amount is stored as 0 before any division or
                            // multiplication below.
                            if (((EditModeEventArgs)e).Editor.Value == null ||
                                ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                                rec.Cells["tien_nt2"].Value = 0;

                            // giá trị nguyên tệ
                            decimal t_tien_nt2_ = JalroTra.Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);
                            decimal t_sl2_ = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
                            decimal gia_nt2_1 = JalroTra.Sys.Data.ToDec(rec.Cells["gia_nt2"].Value);
                            // When no price is set, the price is worked back from the amount: 100
                            // / 4 gives 25, rounded with M_ROUND_GIA. With a zero quantity the
                            // division is skipped and gia_nt2 is set to 0.
                            if (gia_nt2_1 == 0)
                            {
                                // Mã VTHH t_sl2_ = 0 thì không cho tính
                                if (t_sl2_ != 0) gia_nt2_1 = SysFunc.Round(t_tien_nt2_ / t_sl2_, StartUpTrans.M_ROUND_GIA);
                                rec.Cells["gia_nt2"].Value = gia_nt2_1;
                            }

                            decimal gia_2_ = SysFunc.Round(gia_nt2_1 * t_ty_gia, StartUpTrans.M_ROUND_GIA);
                            if (!(t_sl2_ == 0 || gia_2_ == 0)) rec.Cells["gia2"].Value = gia_2_;

                            // The discount here is based on the entered amount, not on quantity ×
                            // price.
                            decimal t_tl_ck3 = JalroTra.Sys.Data.ToDec(rec.Cells["tl_ck"].Value);
                            if (t_tl_ck3 != 0)
                            {
                                decimal t_ck_nt3 = SysFunc.Round(t_tien_nt2_ * t_tl_ck3 / 100,
                                    StartUpTrans.M_ROUND_NT);
                                rec.Cells["ck_nt"].Value = t_ck_nt3;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] =
                                    SumFunction(
                                        StartUpTrans.DsTrans.Tables[1], "ck_nt");

                                decimal t_ck3 = SysFunc.Round(t_ck_nt3 * t_ty_gia, StartUpTrans.M_ROUND);
                                if (t_ck3 != 0)
                                {
                                    rec.Cells["ck"].Value = t_ck3;
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                        SumFunction(
                                            StartUpTrans.DsTrans.Tables[1], "ck");
                                }
                            }

                            // t_tien_nt2 is always re-summed in this branch, even when the entered
                            // amount is 0.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "tien_nt2");

                            // tien2 and the master t_tien2 are updated only when the converted
                            // amount is nonzero.
                            decimal t_tien3 = SysFunc.Round(t_tien_nt2_ * t_ty_gia, StartUpTrans.M_ROUND);
                            if (t_tien3 != 0)
                            {
                                rec.Cells["tien2"].Value = t_tien3;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] =
                                    SumFunction(
                                        StartUpTrans.DsTrans.Tables[1], "tien2");
                            }

                            // When the currency code equals M_MA_NT0, the converted amount and
                            // discount, and their master totals, are copied from the _nt values.
                            if (gbInv.txtMa_nt.Text == JalroTra.Sys.Option.M_MA_NT0)
                            {
                                rec.Cells["tien2"].Value = rec.Cells["tien_nt2"].Value;
                                rec.Cells["ck"].Value = rec.Cells["ck_nt"].Value;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] =
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"];
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"];
                            }

                            // update thue
                            UpdateTienThue(rec);
                        }
                        break;
                    case "tl_ck":
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // A cleared rate is stored as 0, which then takes the else path below.
                            if (((EditModeEventArgs)e).Editor.Value == null ||
                                ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                                rec.Cells["tl_ck"].Value = 0;

                            var tl_ck1 = JalroTra.Sys.Data.ToDec(rec.Cells["tl_ck"].Value);
                            // A zero rate clears the line discount and its account. The invoice
                            // discount totals are then re-summed from the lines.
                            if (tl_ck1 != 0)
                            {
                                var t_tien_nt2_1 = JalroTra.Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);
                                // Example: tien_nt2 1000 with tl_ck 2.5 gives ck_nt 25 before
                                // M_ROUND_NT rounding.
                                var t_ck_nt1 = SysFunc.Round(t_tien_nt2_1*tl_ck1/100, StartUpTrans.M_ROUND_NT);
                                rec.Cells["ck_nt"].Value = t_ck_nt1;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] =
                                    SumFunction(
                                        StartUpTrans.DsTrans.Tables[1],
                                        "ck_nt");

                                var t_ck1 = SysFunc.Round(t_ck_nt1*t_ty_gia, StartUpTrans.M_ROUND);
                                if (t_ck1 != 0)
                                {
                                    rec.Cells["ck"].Value = t_ck1;
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                        SumFunction(
                                            StartUpTrans.DsTrans.Tables[1], "ck");
                                }
                            }
                            else
                            {
                                rec.Cells["ck_nt"].Value = 0;
                                rec.Cells["ck"].Value = 0;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] =
                                    SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                    SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
                                rec.Cells["tk_ck"].Value = "";
                            }

                            if (gbInv.txtMa_nt.Text == JalroTra.Sys.Option.M_MA_NT0)
                            {
                                rec.Cells["ck"].Value = rec.Cells["ck_nt"].Value;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"];
                            }

                            // This step runs last and decides tk_ck: it takes the line's
                            // tk_ck_dmvt only when the rate is nonzero and IsCheckedCo_ck is true,
                            // and otherwise it is cleared.
                            if (tl_ck1 != 0 && IsCheckedCo_ck.Value == true)
                                rec.Cells["tk_ck"].Value = drc["tk_ck_dmvt"];
                            else rec.Cells["tk_ck"].Value = "";
                            UpdateTienThue(rec);
                        }
                        break;
                    case "tien2":
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // Only the converted amount was edited, so only t_tien2 is re-summed;
                            // the _nt amount and the price are not recalculated from it.
                            if (((EditModeEventArgs)e).Editor.Value == null ||
                                ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                                rec.Cells["tien2"].Value = 0;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "tien2");
                            // update thue
                            UpdateTienThue(rec);
                        }
                        break;
                    case "ck_nt":
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            if (((EditModeEventArgs)e).Editor.Value == null ||
                                ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                                rec.Cells["ck_nt"].Value = 0;
                            // The entered ck_nt is converted by the rate into ck. A zero result,
                            // which happens with a zero rate, clears tk_ck and leaves ck
                            // unwritten.
                            decimal t_ck_nt2 = JalroTra.Sys.Data.ToDec(rec.Cells["ck_nt"].Value);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "ck_nt");

                            decimal t_ck2 = SysFunc.Round(t_ck_nt2 * t_ty_gia, StartUpTrans.M_ROUND);
                            if (t_ck2 != 0)
                            {
                                rec.Cells["ck"].Value = t_ck2;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                    SumFunction(
                                        StartUpTrans.DsTrans.Tables[1], "ck");
                            }
                            else rec.Cells["tk_ck"].Value = "";

                            // When the currency code equals M_MA_NT0, ck is copied from ck_nt and
                            // t_ck from t_ck_nt.
                            if (gbInv.txtMa_nt.Text == JalroTra.Sys.Option.M_MA_NT0)
                            {
                                rec.Cells["ck"].Value = rec.Cells["ck_nt"].Value;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"];
                            }

                            // As in tl_ck, the account is filled from tk_ck_dmvt only for a
                            // nonzero discount when IsCheckedCo_ck is true.
                            if (t_ck2 != 0 && IsCheckedCo_ck.Value == true)
                                rec.Cells["tk_ck"].Value = drc["tk_ck_dmvt"];
                            else rec.Cells["tk_ck"].Value = "";
                            UpdateTienThue(rec);
                        }
                        break;
                    case "ck":
                        // tinh lai thue
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // A null or blank discount is stored as 0.
                            if (((EditModeEventArgs)e).Editor.Value == null ||
                                (((EditModeEventArgs)e).Editor.Value != null &&
                                 ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == ""))
                                rec.Cells["ck"].Value = 0;
                            // A zero discount clears the discount account before the total is
                            // re-summed.
                            var t_ck1 = JalroTra.Sys.Data.ToDec(rec.Cells["ck"].Value);
                            if (t_ck1 == 0) rec.Cells["tk_ck"].Value = "";

                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1],
                                    "ck");

                            // This decides tk_ck for the line and runs after the earlier clearing.
                            if (t_ck1 != 0 && IsCheckedCo_ck.Value == true)
                                rec.Cells["tk_ck"].Value = drc["tk_ck_dmvt"];
                            else rec.Cells["tk_ck"].Value = "";
                            UpdateTienThue(rec);
                        }

                        break;
                    case "dvt":
                        // tra ve gia?						
                        if (((EditModeEventArgs)e).Editor.Value == null) return;
                        // Trường hợp ControlHostEditor ComboBox2Dvt động cho chọn oi => Không cho nó edit_ended lại gây ra reset giá 
                        if (((EditModeEventArgs)e).Editor is ComboBox2Dvt)
                            if (!((ComboBox2Dvt) ((EditModeEventArgs) e).Editor).IsDataChanged) return;
                        // Cells are read through one collection for the price lookup below.
                        CellCollection cellsRec = rec.Cells;

                        #region get bang phan phoi

                        // The price lookup runs only when a voucher date is set. Without a date,
                        // the prices stay as they are and only the stock refresh is queued.
                        if (gbInv.txtNgay_ct.dValue != default(DateTime))
                        {
                            // Getdmgia2 is keyed by ma_vt, the date formatted as yyyyMMdd, the
                            // master nh_kh3 value and the trimmed dvt.
                            DataRow foundGia =
                                StartUpTrans.Getdmgia2(cellsRec["ma_vt"].Value.ToString(),
                                    $"{(DateTime) gbInv.txtNgay_ct.dValue:yyyyMMdd}",
                                    nhCustomer, cellsRec["dvt"].Value.ToString().Trim());
                            if (foundGia != null)
                            {
                                // When the currency code equals M_MA_NT0, gia_nt2 takes the
                                // table's gia2 column, so both prices match. When no row is found,
                                // both prices are reset to 0.
                                if (gbInv.txtMa_nt.Text.Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim())) cellsRec["gia_nt2"].Value = foundGia["gia2"];
                                else cellsRec["gia_nt2"].Value = foundGia["gia_nt2"];
                                cellsRec["gia2"].Value = foundGia["gia2"];
                            }
                            else
                            {
                                cellsRec["gia_nt2"].Value = 0;
                                cellsRec["gia2"].Value = 0;
                            }
                            // The gia_nt2 branch is run again through this handler with that
                            // cell's editor, so amounts, discount, tax and totals follow the new
                            // price.
                            GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs(rec.Cells["gia_nt2"],
                                CellValuePresenter.FromCell(rec.Cells["gia_nt2"]).Editor, true));
                        }

                        #endregion get bang phan phoi

                        // The stock refresh is queued after the re-priced values have been
                        // written.
                        Dispatcher.BeginInvoke(
                            new Action(() => { UpdateTonKho(rec); }),
                            System.Windows.Threading.DispatcherPriority.Background); // tinh ton kho

                        break;
                    case "km_ck":
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // A blank or null value is stored as 0 before the tax and promotion
                            // updates.
                            if (((EditModeEventArgs)e).Editor.Value == null ||
                                ((EditModeEventArgs)e).Editor.Value.ToString().Trim() == "")
                                rec.Cells["km_ck"].Value = 0;
                            CellCollection cellsKm = rec.Cells;
                            // Only when M_MUTI_TAX_HDDT is "1" is the line's tax code refreshed
                            // from the item row. That happens only when the item's chi_co_ts_nay
                            // is "1" and its ma_thue is not blank.
                            if (StartUp.M_MUTI_TAX_HDDT == "1")
                            {
                                CellValuePresenter cvpVt = CellValuePresenter.FromCell(cellsKm["ma_vt"]);
                                AutoCompleteTextBox atxtVt =
                                    ControlFunction.GetAutoCompleteControl(cvpVt.Editor as ControlHostEditor);
                                if (atxtVt != null)
                                {
                                    atxtVt.SearchInit();
                                    DataRow rowVt = atxtVt.RowResult;
                                    if (rowVt != null)
                                    {
                                        cellsKm["chi_co_ts_nay"].Value = rowVt["chi_co_ts_nay"];
                                        if (rowVt["chi_co_ts_nay"].ToString().Trim() == "1")
                                        {
                                            cellsKm["ma_thue_i"].Value = rowVt["ma_thue"];
                                            if (rowVt["ma_thue"].ToString().Trim() != "")
                                            {
                                                // The tax code's control is searched again so its
                                                // row can supply the tax account, tax rate and
                                                // loai_tk_co for this line.
                                                CellValuePresenter cvpThue = CellValuePresenter.FromCell(cellsKm["ma_thue_i"]);
                                                AutoCompleteTextBox atxtThue =
                                                    ControlFunction.GetAutoCompleteControl(cvpThue.Editor as ControlHostEditor);
                                                if (atxtThue != null)
                                                {
                                                    atxtThue.SearchInit();
                                                    if (atxtThue.RowResult != null)
                                                    {
                                                        cellsKm["tk_thue_i"].Value = atxtThue.RowResult["tk_thue_co"].ToString().Trim();
                                                        cellsKm["thue_suati"].Value = atxtThue.RowResult["thue_suat"];
                                                        rec.Cells["loai_tk_thue"].Value = atxtThue.RowResult["loai_tk_co"];
                                                        UpdateTienThue(rec);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Promotion data is updated before the quantity and amount totals are
                            // re-summed. The four UpdateTienKM_NT, UpdateTienKM, UpdateMoney_NT
                            // and UpdateMoney calls then run in this order on the refreshed
                            // totals.
                            UpdatePromotionInfo(rec.DataItem as DataRowView);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "so_luong");
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "tien_nt2");
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] =
                                SumFunction(
                                    StartUpTrans.DsTrans.Tables[1], "tien2");
                            UpdateTienKM_NT();
                            UpdateTienKM();
                            UpdateMoney_NT();
                            UpdateMoney();
                        }
                        break;
                    case "thue_nt":
                        // Here the currency is read from the master row's ma_nt, not from the
                        // textbox; when it equals M_MA_NT0, thue copies thue_nt before tax is
                        // recalculated.
                        if (drvMst["ma_nt"].ToString().Trim().Equals(
                            JalroTra.Sys.Option.M_MA_NT0.Trim())) rec.Cells["thue"].Value = rec.Cells["thue_nt"].Value;
                        UpdateTienThue(rec);
                        break;
                    case "thue":
                        UpdateTienThue(rec);
                        break;
                    case "ma_thue_i":
                        if (((EditModeEventArgs)e).Editor.Value == null) return;
                        // RowResult is read before the changed check, and an unchanged tax code
                        // returns without touching the line.
                        AutoCompleteTextBox atxtThue_i = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        CellCollection cellsThue = rec.Cells;
                        DataRow rowThue = atxtThue_i.RowResult;
                        if (!atxtThue_i.IsDataChanged) return;
                        if (rowThue != null)
                        {
                            // The tax account, rate and loai_tk_co come from the selected tax row,
                            // and tax is recalculated only when that row exists.
                            cellsThue["tk_thue_i"].Value = rowThue["tk_thue_co"].ToString().Trim();
                            cellsThue["thue_suati"].Value = rowThue["thue_suat"];
                            cellsThue["loai_tk_thue"].Value = rowThue["loai_tk_co"];
                            UpdateTienThue(rec);
                        }
                        break;
                    case "ma_loai":
                        if (((EditModeEventArgs) e).Editor.Value == null) return;
                        string ma_loai = ((EditModeEventArgs) e).Editor.Value.ToString().Trim();
                        // A ma_loai of "90" zeroes quantity, prices, discount and tax, and blanks
                        // km_ck, ma_thue_i and tk_thue_i. Any other value only makes sure km_ck
                        // holds at least "0".
                        if (ma_loai == "90")
                        {
                            rec.Cells["so_luong"].Value = 0;
                            rec.Cells["gia_nt2"].Value = 0;
                            rec.Cells["gia2"].Value = 0;
                            rec.Cells["tl_ck"].Value = 0;
                            rec.Cells["ck_nt"].Value = 0;
                            rec.Cells["ck"].Value = 0;
                            rec.Cells["thue_suati"].Value = 0;
                            rec.Cells["thue_nt"].Value = 0;
                            rec.Cells["thue"].Value = 0;
                            rec.Cells["km_ck"].Value = "";
                            rec.Cells["ma_thue_i"].Value = "";
                            rec.Cells["tk_thue_i"].Value = "";
                        }
                        else
                        {
                            if (rec.Cells["km_ck"].Value == null || rec.Cells["km_ck"].Value.ToString().Trim() == "")
                            {
                                rec.Cells["km_ck"].Value = "0";
                            }
                        }
                        // Totals are recalculated whichever ma_loai was chosen.
                        Sum_all();
                        break;
                    case "tk_km_i":
                        if (((EditModeEventArgs)e).Cell.IsDataChanged)
                        {
                            // tk_gv is filled from tk_km_i only while it is blank, so a tk_gv
                            // already set is kept.
                            if (rec.Cells["tk_gv"].Value.ToString().Trim() == "")
                            {
                                rec.Cells["tk_gv"].Value = rec.Cells["tk_km_i"].Value;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and not rethrown. Cells and totals written before the
                // failure keep their new values.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
