/*
 * Recomputes the dependent cells of a row in VatGrid when a cell edit ends on
 * CollectionVoucherForm. The grid rows map by index onto
 * StartUpTrans.DsTrans.Tables[2].DefaultView, and defaults and totals are read from Tables[1]. The
 * handler branches on the edited field's name. It fills customer details from an autocomplete
 * lookup, derives tax as amount × thue_suat / 100, and converts t_*_nt amounts into t_* amounts
 * with txtTy_gia.nValue when CurrencyCodeBox differs from StartupBase.M_MA_NT0. Most branches end
 * by calling UpdateTotalThue or PhanboThuHo so totals follow the edited row, and any exception
 * goes to ErrorLog.CatchMessage instead of reaching the grid.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Smdmdoc;
using DalnoLio;
using DalnoLio.ControlLib;
using Smdmdoc;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using Application = System.Windows.Application;

/// <summary>
/// Chung tu thu tien
/// </summary>
namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm
    {
        /// <summary>
        /// Runs after any VatGrid cell leaves edit mode. Each case only rewrites cells of
        /// e.Cell.Record, apart from the ma_kh defaulting path, which writes through the DataView
        /// row at the same index. Fields not named in the switch are ignored.
        /// </summary>
        private void GrdCtgt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Nothing is recalculated unless IsInEditMode holds true and a cell is active.
                // Reading .Value assumes IsInEditMode has been given a value.
                if (IsInEditMode.Value && VatGrid.ActiveCell != null)
                {
                    // Later steps index Tables[2].DefaultView by the grid record index. The
                    // handler therefore stops when that index is past the view's end, such as a
                    // new row not yet in the table. It also stops while the table holds pending
                    // deleted rows, so view and grid positions cannot drift apart.
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count <= VatGrid.ActiveRecord.Index ||
                        StartUpTrans.DsTrans.Tables[2].GetChanges(DataRowState.Deleted) != null)
                    {
                        return;
                    }

                    // The edited field's name picks the recalculation. Some cases return early
                    // instead of breaking, which has the same effect because nothing follows the
                    // switch.
                    switch (e.Cell.Field.Name)
                    {

                        case "so_ct0":
                        {
                            if (e.Cell.IsDataChanged)
                            {
                                // Header totals are copied into the row only while the grid has
                                // exactly one record. With several rows each keeps its own
                                // amounts.
                                if (VatGrid.Records.Count == 1)
                                {
                                    // AcceptChanges commits Tables[1] and drops rows marked
                                    // Deleted, so the query below never reads a deleted row's
                                    // fields, which would throw.
                                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                                    // The key comes from the first visible row of Tables[1]. The
                                    // query then gathers every row sharing that stt_rec, skipping
                                    // those whose is_tlphi converts to true.
                                    string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"]
                                        .ToString();

                                    // The query is deferred and runs once for each Sum call below.
                                    var dr = from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                        where b.Field<string>("stt_rec") == stt_rec && (!Sys.Data.ToBool(b["is_tlphi"]))
                                        select new
                                        {
                                            // Both amounts are read as nullable, so empty cells
                                            // become null instead of failing the cast.
                                            tien_nt = b.Field<decimal?>("tien_nt"),
                                            tien = b.Field<decimal?>("tien"),
                                        };

                                    // Both totals start at zero and stay zero if parsing the sums
                                    // fails.
                                    decimal t_tien_nt = 0, t_tien = 0;
                                    if (dr != null)
                                    {
                                        // Sum over decimal? skips nulls and gives 0 when no row
                                        // matches. For example, matching tien_nt values of 500,
                                        // null and 300 give 800. The total is printed and parsed
                                        // back into t_tien_nt.
                                        decimal.TryParse(dr.Sum(p => p.tien_nt).ToString(), out t_tien_nt);
                                        decimal.TryParse(dr.Sum(p => p.tien).ToString(), out t_tien);

                                        // The summed totals overwrite whatever the single row held
                                        // in t_tien_nt and t_tien.
                                        e.Cell.Record.Cells["t_tien_nt"].Value = t_tien_nt;
                                        e.Cell.Record.Cells["t_tien"].Value = t_tien;
                                    }
                                }

                                // The defaults below apply only when ma_kh is DBNull or
                                // whitespace. A null value is not treated as blank by this test.
                                if (e.Cell.Record.Cells["ma_kh"].Value == DBNull.Value ||
                                    e.Cell.Record.Cells["ma_kh"].Value != null &&
                                    string.IsNullOrEmpty(e.Cell.Record.Cells["ma_kh"].Value.ToString().Trim()))
                                {
                                    // Tables[1] must have at least one visible row to supply the
                                    // *_i defaults.
                                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                                    {
                                        // Seven columns of the Tables[2] row at the edited
                                        // record's index take the matching *_i values from the
                                        // first Tables[1] row, converted to strings. This relies
                                        // on grid order matching the DataView order.
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["ma_vv"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["ma_phi"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["ma_bpht"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_bpht_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["so_lsx"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["so_lsx_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["ma_td"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_td_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["ma_td2"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_td2_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[e.Cell.Record.Index]["ma_td3"] =
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_td3_i"].ToString();
                                    }
                                }
                            }

                            break;
                        }

                        // Selecting a customer code copies the looked-up name, address and tax
                        // code into the row.
                        case "ma_kh":
                        {
                            // A blank customer code leaves the other customer cells untouched.
                            if (e.Editor.Value == null || e.Editor.Value.ToString().Trim() == "")
                            {
                                return;
                            }

                            if (!e.Cell.IsDataChanged)
                            {
                                return;
                            }

                            // The cell's editor is expected to be a ControlHostEditor wrapping the
                            // autocomplete box that performs the lookup.
                            var acControl = e.Editor as ControlHostEditor;

                            AutoCompleteTextBox fff = ControlFunction.GetAutoCompleteControl(acControl);

                            var f = fff;

                            // The cell change flag and the autocomplete's own IsDataChanged must
                            // both be set before a lookup runs.
                            if (!f.IsDataChanged)
                            {
                                return;
                            }


                            // After SearchInit the matched row is read from RowResult. A null
                            // result leaves ten_kh, dia_chi and ma_so_thue as they were.
                            f.SearchInit();
                            if (f.RowResult == null)
                            {
                                return;
                            }

                            e.Cell.Record.Cells["ten_kh"].Value = f.RowResult["ten_kh"];
                            e.Cell.Record.Cells["dia_chi"].Value = f.RowResult["dia_chi"];
                            e.Cell.Record.Cells["ma_so_thue"].Value = f.RowResult["ma_so_thue"];

                            break;
                        }

                        // Editing t_tien_nt drives tax, total and converted amounts, unless
                        // IsCheckedSua_tien is on. In that case only the grand totals are
                        // refreshed.
                        case "t_tien_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                if (!IsCheckedSua_tien.Value)
                                {
                                    // Recalculation needs a non-DBNull amount and a rate box with
                                    // a value. Otherwise the row keeps its other cells.
                                    if (e.Editor.Value != DBNull.Value && txtTy_gia.Value != null)
                                    {
                                        decimal t_tien_nt;
                                        decimal t_thue_nt = 0;

                                        // An unparsable amount is treated as 0.
                                        decimal.TryParse(e.Cell.Record.Cells["t_tien_nt"].Value.ToString(), out t_tien_nt);
                                        if (e.Cell.Record.Cells["thue_suat"].Value != DBNull.Value)
                                        {
                                            decimal thue_suat;
                                            decimal.TryParse(e.Cell.Record.Cells["thue_suat"].Value.ToString(),
                                                out thue_suat);

                                            // Tax is t_tien_nt × thue_suat / 100. It is rounded to
                                            // M_ROUND_NT when the voucher currency differs from
                                            // M_MA_NT0, and to M_ROUND otherwise.
                                            t_thue_nt = t_tien_nt * thue_suat / 100;
                                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            {
                                                t_thue_nt = SysFunc.Round(t_thue_nt,
                                                    Convert.ToInt32(StartUpTrans.M_ROUND_NT));
                                            }
                                            else
                                            {
                                                t_thue_nt = SysFunc.Round(t_thue_nt,
                                                    Convert.ToInt32(StartUpTrans.M_ROUND));
                                            }

                                            // With t_tien_nt 1000 and thue_suat 10, this writes
                                            // t_thue_nt 100 and t_tt_nt 1100.
                                            e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_nt;
                                            e.Cell.Record.Cells["t_tt_nt"].Value = t_tien_nt + t_thue_nt;

                                            // In a different currency the t_* columns are
                                            // converted with the txtTy_gia rate. In the same
                                            // currency they are copied one-to-one.
                                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            {
                                                decimal t_tien;
                                                decimal t_thue;
                                                decimal nTigia_qd = txtTy_gia.nValue;

                                                // t_tien is rounded first, and t_thue is then taxed
                                                // on that rounded t_tien rather than converted from
                                                // t_thue_nt. With a rate of 2 the example gives
                                                // t_tien 2000, t_thue 200 and t_tt 2200.
                                                t_tien = SysFunc.Round(nTigia_qd * t_tien_nt,
                                                    Convert.ToInt32(StartUpTrans.M_ROUND));
                                                e.Cell.Record.Cells["t_tien"].Value = t_tien;

                                                t_thue = SysFunc.Round(t_tien * thue_suat / 100,
                                                    Convert.ToInt32(StartUpTrans.M_ROUND));
                                                e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                                e.Cell.Record.Cells["t_tt"].Value = t_tien + t_thue;
                                            }
                                            else
                                            {
                                                // Same currency: t_tien, t_thue and t_tt mirror the
                                                // values just computed for the t_*_nt cells.
                                                e.Cell.Record.Cells["t_tien"].Value = t_tien_nt;
                                                e.Cell.Record.Cells["t_thue"].Value = t_thue_nt;
                                                e.Cell.Record.Cells["t_tt"].Value = t_tien_nt + t_thue_nt;
                                            }
                                        }
                                        else
                                        {
                                            // Without a thue_suat, the total equals the amount and
                                            // the tax cells are not written.
                                            e.Cell.Record.Cells["t_tt_nt"].Value = t_tien_nt;

                                            decimal nTigia_qd;
                                            nTigia_qd = txtTy_gia.nValue;
                                            decimal t_tien = SysFunc.Round(nTigia_qd * t_tien_nt,
                                                Convert.ToInt32(StartUpTrans.M_ROUND));
                                            // A zero converted amount, from a zero rate or amount,
                                            // leaves the existing t_tien and t_tt unchanged.
                                            if (t_tien != 0)
                                            {
                                                e.Cell.Record.Cells["t_tien"].Value = t_tien;
                                                e.Cell.Record.Cells["t_tt"].Value = t_tien;
                                            }
                                        }
                                    }
                                }

                                // Grand totals are refreshed whenever t_tien_nt changed, even when
                                // the row recalculation was skipped.
                                UpdateTotalThue();
                            }

                            break;

                        // Editing t_tien recomputes t_thue and t_tt from it, unless
                        // IsCheckedSua_tien is on.
                        case "t_tien":
                            if (e.Cell.IsDataChanged)
                            {
                                if (!IsCheckedSua_tien.Value)
                                {
                                    decimal t_tien_nt;
                                    decimal t_thue = 0;
                                    // Clearing t_tien, or entering text that reads exactly "0",
                                    // refills it from t_tien_nt × rate rounded to M_ROUND. A value
                                    // like "0.00" does not match this test.
                                    if (e.Editor.Value == DBNull.Value || e.Editor.Value.ToString().Trim().Equals("0"))
                                    {
                                        decimal tien_nt =
                                            Convert.ToDecimal(
                                                e.Cell.Record.Cells["t_tien_nt"].Value.Equals(DBNull.Value)
                                                    ? 0
                                                    : e.Cell.Record.Cells["t_tien_nt"].Value);
                                        decimal nTigia_qd = txtTy_gia.nValue;
                                        e.Cell.Record.Cells["t_tien"].Value = SysFunc.Round(nTigia_qd * tien_nt,
                                            Convert.ToInt32(StartUpTrans.M_ROUND));
                                    }

                                    t_tien_nt = 0;
                                    t_thue = 0;
                                    // Despite its name, t_tien_nt here holds the parsed t_tien
                                    // value. It is 0 if parsing fails.
                                    decimal.TryParse(e.Cell.Record.Cells["t_tien"].Value.ToString(), out t_tien_nt);
                                    // Tax is recalculated only with a thue_suat and a rate value.
                                    // Otherwise t_thue is not written and t_tt becomes t_tien
                                    // alone.
                                    if (e.Cell.Record.Cells["thue_suat"].Value != DBNull.Value &&
                                        txtTy_gia.Value != null)
                                    {
                                        decimal thue_suat;
                                        decimal.TryParse(e.Cell.Record.Cells["thue_suat"].Value.ToString(),
                                            out thue_suat);

                                        // For example, t_tien 2000 with thue_suat 10 gives t_thue
                                        // 200 and t_tt 2200.
                                        t_thue = SysFunc.Round(t_tien_nt * thue_suat / 100,
                                            Convert.ToInt32(StartUpTrans.M_ROUND));
                                        e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                    }

                                    e.Cell.Record.Cells["t_tt"].Value = t_tien_nt + t_thue;
                                }

                                UpdateTotalThue();
                            }

                            break;

                        // Choosing a tax code copies its account and rate into the row and
                        // recomputes both tax amounts and totals.
                        case "ma_thue":
                        {
                            AutoCompleteTextBox f =
                                ControlFunction.GetAutoCompleteControl((e.Editor as ControlHostEditor));

                            // No recalculation happens without a hosted autocomplete control, or
                            // when its data has not changed.
                            if (f == null)
                            {
                                return;
                            }

                            if (!f.IsDataChanged)
                            {
                                return;
                            }

                            // The work happens only when the trimmed text differs from the
                            // autocomplete's OldValue, so re-confirming the same code does
                            // nothing.
                            if (f.OldValue.Trim() != f.Text.Trim())
                            {
                                if (f.RowResult != null)
                                {
                                    e.Cell.Record.Cells["tk_thue_no"].Value = f.RowResult["tk_thue_no"];
                                    // On the first grid row, the tax account is also mirrored into
                                    // the header box txttk_thue_no.
                                    if (VatGrid.ActiveRecord.Index.Equals(0))
                                        txttk_thue_no.Text = f.RowResult["tk_thue_no"].ToString();
                                    e.Cell.Record.Cells["thue_suat"].Value = f.RowResult["thue_suat"];
                                }

                                // A DBNull thue_suat prints as an empty string, so rows without a
                                // rate skip the recalculation and the totals refresh.
                                if (!string.IsNullOrEmpty(e.Cell.Record.Cells["thue_suat"].Value.ToString()))
                                {
                                    // Empty amount or rate cells count as 0 in the calculations
                                    // below.
                                    decimal t_tien_nt_th =
                                        Convert.ToDecimal(
                                            e.Cell.Record.Cells["t_tien_nt"].Value.Equals(DBNull.Value)
                                                ? 0
                                                : e.Cell.Record.Cells["t_tien_nt"].Value);
                                    decimal t_tien_th =
                                        Convert.ToDecimal(
                                            e.Cell.Record.Cells["t_tien"].Value.Equals(DBNull.Value)
                                                ? 0
                                                : e.Cell.Record.Cells["t_tien"].Value);
                                    decimal thue_suat =
                                        Convert.ToDecimal(
                                            e.Cell.Record.Cells["thue_suat"].Value.Equals(DBNull.Value)
                                                ? 0
                                                : e.Cell.Record.Cells["thue_suat"].Value);
                                    decimal t_thue_nt = 0, t_thue_th = 0;
                                    // t_thue_nt uses M_ROUND_NT in a different currency and
                                    // M_ROUND otherwise. t_thue always uses M_ROUND on t_tien.
                                    if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                        t_thue_nt = SysFunc.Round(t_tien_nt_th * thue_suat / 100,
                                            Convert.ToInt32(StartUpTrans.M_ROUND_NT));
                                    else
                                        t_thue_nt = SysFunc.Round(t_tien_nt_th * thue_suat / 100,
                                            Convert.ToInt32(StartUpTrans.M_ROUND));

                                    e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_nt;

                                    // Here each tax is computed from its own amount column, not
                                    // converted through the rate. With t_tien_nt 1000, t_tien 2000
                                    // and thue_suat 5, this gives t_thue_nt 50 and t_thue 100.
                                    t_thue_th = SysFunc.Round(t_tien_th * thue_suat / 100,
                                        Convert.ToInt32(StartUpTrans.M_ROUND));
                                    e.Cell.Record.Cells["t_thue"].Value = t_thue_th;

                                    // Both totals are amount plus tax of the same column family.
                                    e.Cell.Record.Cells["t_tt_nt"].Value = t_thue_nt + t_tien_nt_th;
                                    e.Cell.Record.Cells["t_tt"].Value = t_thue_th + t_tien_th;

                                    UpdateTotalThue();
                                }
                            }

                            break;
                        }
                        // Editing the tax account on the first grid row copies the autocomplete
                        // text into the header box txttk_thue_no.
                        case "tk_thue_no":
                            AutoCompleteTextBox f1 =
                                ControlFunction.GetAutoCompleteControl((e.Editor as ControlHostEditor));
                            if (VatGrid.ActiveRecord.Index.Equals(0)) txttk_thue_no.Text = f1.Text;
                            break;
                        // Editing t_thue_nt refreshes t_tt_nt and derives the t_* tax and total,
                        // either by copying or by converting with the rate.
                        case "t_thue_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal t_thue_thnt = 0;
                                // An empty or "0" value is recomputed as t_tien_nt × thue_suat /
                                // 100 unless IsCheckedSua_tien is on. Any other typed tax is kept
                                // as entered.
                                if (e.Cell.Record.Cells["t_thue_nt"].Value == DBNull.Value ||
                                    e.Cell.Record.Cells["t_thue_nt"].Value.ToString().Trim().Equals("0"))
                                {
                                    t_thue_thnt = Sys.Data.ToDec(e.Cell.Record.Cells["t_thue_nt"].Value);
                                    if (!IsCheckedSua_tien.Value)
                                    {
                                        decimal t_tien_nt_th =
                                            Convert.ToDecimal(
                                                e.Cell.Record.Cells["t_tien_nt"].Value.Equals(DBNull.Value)
                                                    ? 0
                                                    : e.Cell.Record.Cells["t_tien_nt"].Value);
                                        decimal thue_suat =
                                            Convert.ToDecimal(
                                                e.Cell.Record.Cells["thue_suat"].Value.Equals(DBNull.Value)
                                                    ? 0
                                                    : e.Cell.Record.Cells["thue_suat"].Value);

                                        t_thue_thnt = t_tien_nt_th * thue_suat / 100;
                                        // This uses the same rounding choice as elsewhere:
                                        // M_ROUND_NT for a different currency, M_ROUND otherwise.
                                        if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            t_thue_thnt = SysFunc.Round(t_thue_thnt,
                                                Convert.ToInt32(StartUpTrans.M_ROUND_NT));
                                        else
                                            t_thue_thnt = SysFunc.Round(t_thue_thnt,
                                                Convert.ToInt32(StartUpTrans.M_ROUND));


                                        e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_thnt;
                                    }
                                }

                                // t_tt_nt is refreshed only when the rate box has a value and the
                                // editor text is not empty. Unparsable cells count as 0.
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text))
                                {
                                    decimal t_tien_nt, t_thue_nt;
                                    t_tien_nt = 0;
                                    t_thue_nt = 0;
                                    decimal.TryParse(e.Cell.Record.Cells["t_tien_nt"].Value.ToString(), out t_tien_nt);
                                    decimal.TryParse(e.Cell.Record.Cells["t_thue_nt"].Value.ToString(), out t_thue_nt);
                                    e.Cell.Record.Cells["t_tt_nt"].Value = t_tien_nt + t_thue_nt;
                                }

                                // Same currency: t_tien and t_tt copy their t_*_nt counterparts,
                                // and t_thue takes the editor's value.
                                if (CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                {
                                    e.Cell.Record.Cells["t_tien"].Value = e.Cell.Record.Cells["t_tien_nt"].Value;
                                    e.Cell.Record.Cells["t_thue"].Value = e.Editor.Value;
                                    e.Cell.Record.Cells["t_tt"].Value = e.Cell.Record.Cells["t_tt_nt"].Value;
                                }
                                else
                                {
                                    decimal nTigia_qd = txtTy_gia.nValue;
                                    decimal t_thue_nt = Convert.ToDecimal(
                                        e.Cell.Record.Cells["t_thue_nt"].Value.Equals(DBNull.Value)
                                            ? 0
                                            : e.Cell.Record.Cells["t_thue_nt"].Value);

                                    // Different currency: t_thue is t_thue_nt × rate rounded to
                                    // M_ROUND. With t_thue_nt 100 and rate 2, t_thue becomes 200
                                    // and t_tt becomes t_tien + 200. A zero product leaves both
                                    // cells unchanged.
                                    decimal t_thue1 = t_thue_nt * nTigia_qd;
                                    if (t_thue1 != 0)
                                    {
                                        e.Cell.Record.Cells["t_thue"].Value = SysFunc.Round(t_thue1,
                                            Convert.ToInt32(StartUpTrans.M_ROUND));

                                        // Despite its name, this variable reads the t_tien cell,
                                        // with DBNull counted as 0.
                                        decimal t_tien_nt = Convert.ToDecimal(
                                            e.Cell.Record.Cells["t_tien"].Value.Equals(DBNull.Value)
                                                ? 0
                                                : e.Cell.Record.Cells["t_tien"].Value);
                                        e.Cell.Record.Cells["t_tt"].Value = t_tien_nt + SysFunc.Round(t_thue1,
                                                Convert.ToInt32(StartUpTrans.M_ROUND));
                                    }
                                }

                                UpdateTotalThue();
                            }

                            break;

                        // Editing t_thue only refills an empty or "0" value, as t_tien × thue_suat
                        // / 100 rounded to M_ROUND, when IsCheckedSua_tien is off. A typed
                        // non-zero tax is kept.
                        case "t_thue":
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Cell.Record.Cells["t_thue"].Value == DBNull.Value ||
                                    e.Cell.Record.Cells["t_thue"].Value.ToString().Trim().Equals("0"))

                                {
                                    if (!IsCheckedSua_tien.Value)
                                    {
                                        decimal t_tien_th = Convert.ToDecimal(
                                            e.Cell.Record.Cells["t_tien"].Value.Equals(DBNull.Value)
                                                ? 0
                                                : e.Cell.Record.Cells["t_tien"].Value);
                                        decimal thue_suat = Convert.ToDecimal(
                                            e.Cell.Record.Cells["thue_suat"].Value.Equals(DBNull.Value)
                                                ? 0
                                                : e.Cell.Record.Cells["thue_suat"].Value);

                                        e.Cell.Record.Cells["t_thue"].Value = SysFunc.Round(
                                            t_tien_th * thue_suat / 100,
                                            Convert.ToInt32(StartUpTrans.M_ROUND));
                                    }
                                }

                                // Only t_thue may be rewritten in this case before the totals
                                // refresh.
                                UpdateTotalThue();
                            }

                            break;

                        // Editing thu_ho_nt sets thu_ho and then reallocates through PhanboThuHo.
                        case "thu_ho_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                // In the same currency thu_ho copies thu_ho_nt directly, DBNull
                                // included.
                                if (CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                {
                                    e.Cell.Record.Cells["thu_ho"].Value = e.Cell.Record.Cells["thu_ho_nt"].Value;
                                }
                                else
                                {
                                    // In a different currency thu_ho becomes thu_ho_nt × rate
                                    // rounded to M_ROUND. For example, 150 at rate 2 gives 300. A
                                    // zero or negative product leaves thu_ho unchanged.
                                    decimal nTigia_qd = txtTy_gia.nValue;
                                    decimal thu_ho_nt = Sys.Data.ToDec(e.Cell.Record.Cells["thu_ho_nt"].Value.Equals(DBNull.Value) ? 0 : e.Cell.Record.Cells["thu_ho_nt"].Value);
                                    decimal th = thu_ho_nt * nTigia_qd;
                                    if (th > 0) e.Cell.Record.Cells["thu_ho"].Value = SysFunc.Round(th, StartUpTrans.M_ROUND);
                                }

                                // Chỉnh sửa THU HỘ
                                PhanboThuHo();
                            }

                            break;

                        // Editing thu_ho directly only triggers reallocation. thu_ho_nt is not
                        // back-calculated.
                        case "thu_ho":
                            if (e.Cell.IsDataChanged)
                            {
                                // Chỉnh sửa THU HỘ
                                PhanboThuHo();
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the recalculation is logged through ErrorLog and swallowed. Cells
                // already written before the failure keep their new values.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
