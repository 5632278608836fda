/*
 * Pulls stock issue lines or sales-contract lines chosen in dialogs into the open invoice's detail
 * table, and handles several header field events. LaySLPXK and LaySLHDB follow the same path. A
 * filter dialog fetches candidate rows. Candidates already on the invoice are pre-ticked with
 * their current quantity. A grid dialog lets the user pick rows. Detail lines are then pruned and
 * new lines are appended to StartUpTrans.DsTrans.Tables[1] under the header row in Tables[0],
 * numbered after the highest existing stt_rec0. Both end with Sum_all for totals and defer stock
 * refresh and focus to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using FA11Einvoice;
using INSocthda.Components;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using SmReport;
using static JalroTra.Sys;
using Data = JalroTra.Sys.Data;



namespace INSocthda {
    /// <summary>
    /// Interaction logic for FrmINSocthda.xaml
    /// </summary>
    public partial class FrmINSocthda {

        /// <summary>
        /// Replaces the invoice's ordinary detail lines with lines built from selected stock issue
        /// rows. If either dialog is cancelled, the method returns before touching the invoice.
        /// </summary>
        void LaySLPXK() {
            try {
                var _FrmSelect = new FrmINSocthdaPXK();
                if (_FrmSelect.ShowDialog() != true) return;

                var Dgrd = new FrmINSocthda_Px();

                // Candidate issue rows are fetched by customer code, date range and document
                // number from the filter dialog, with the text fields trimmed first.
                var d2 = StartUp.GetPX(((string)_FrmSelect.txtMa_kh.Text).Trim(),
                    _FrmSelect.txtNgay_ct1.Value,
                    _FrmSelect.txtNgay_ct2.Value,
                    ((string)_FrmSelect.txtSo_ct.Text).Trim());

                // Works on a detached copy of the current detail view so that sorting and FindRows
                // do not disturb the bound grid. The sort on stt_rec_px,stt_rec0_px is required,
                // because FindRows matches its key array against the sort columns in that order.
                var dt1 = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                dt1.DefaultView.Sort = "stt_rec_px,stt_rec0_px";
                foreach (DataRow dr2 in d2.Rows)
                {
                    // Looks up the invoice line already linked to this issue row. For example, a
                    // candidate with stt_rec "A" and stt_rec0 "002" matches a detail line whose
                    // stt_rec_px is "A" and stt_rec0_px is "002".
                    var d3 = dt1.DefaultView.FindRows(new object[] { dr2["stt_rec"], dr2["stt_rec0"] });

                    // Candidates with no existing invoice line keep whatever sl_hd and chon the
                    // query returned.
                    if (!d3.Any())
                        continue;
                    // Already-linked rows show their current invoiced quantity and start ticked,
                    // so reopening the picker reflects what is on the invoice.
                    dr2["sl_hd"] = d3[0]["so_luong"];
                    dr2["chon"] = true;
                }

                dt1.Clear();
                dt1 = null;
                Dgrd.GrdPx.DataSource = d2.DefaultView;
                if (Dgrd.ShowDialog() != true) return;

                // Deletes every detail row for which StartUp.IsLoai7181 is false on the trimmed
                // loai_vt, so only rows of those item kinds survive. The list is materialised with
                // ToArray first because deleting through the view while enumerating it would
                // change the collection.
                var tb1 = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Where(x => !StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                    .ToArray();
                foreach (var t in tb1) t.Delete();
                // AcceptChanges turns the Deleted rows into removed rows. The max-stt_rec0 query
                // below then sees only surviving lines.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                var dr1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // The customer is filled from the filter dialog only when the invoice has none
                // yet. Setting the text alone is not enough. SearchInit, IsDataChanged and the
                // lost-focus handler are called so that the lookup runs and RowResult is filled
                // before the VAT details are copied from it.
                if (GrdLayoutInv.txtMa_kh.Text.Trim() == "")
                {
                    GrdLayoutInv.txtMa_kh.Text = ((string)_FrmSelect.txtMa_kh.Text).Trim();
                    GrdLayoutInv.txtMa_kh.SearchInit();
                    GrdLayoutInv.txtMa_kh.IsDataChanged = true;
                    GrdLayoutInv.txtMa_kh_PreviewLostFocus(null, null);
                    if (GrdLayoutInv.txtMa_kh.RowResult!=null)
                        UpdateVATInfo(GrdLayoutInv.txtMa_kh.RowResult, GrdLayoutInv.txtMa_kh);
                }

                var stt_rec = dr1["stt_rec"].ToString();
                var stt_rec0 = 0;
                var len = 0;
                // Finds the largest stt_rec0 among this voucher's live lines. The comparison is on
                // strings, so it matches numeric order only while the values share the zero-padded
                // width from M_FORMAT_STT_REC0. With no matching lines, Max over strings yields
                // null and numbering starts from 0.
                var max_stt_rec0 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.RowState != DataRowState.Detached && b.Field<string>("stt_rec") == stt_rec)
                    .Max(x => x.Field<string>("stt_rec0"));

                // If the value does not parse, TryParse leaves len at 0, so new lines are numbered
                // from 1.
                if (max_stt_rec0 != null) int.TryParse(max_stt_rec0.ToString(), out len);

                stt_rec0 = len;
                foreach (DataRowView dr2 in Dgrd.SelectedRows) {
                    stt_rec0++;
                    var newRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                    newRow["stt_rec"] = stt_rec;
                    newRow["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, stt_rec0);

                    newRow["ma_kho_i"] = dr2["ma_kho"];
                    newRow["ma_vt"] = dr2["ma_vt"];
                    newRow["lot_nbr"] = dr2["lot_nbr"];
                    newRow["han_sd_lot"] = dr2["han_sd_lot"];
                    newRow["ma_vv_i"] = dr2["ma_vv_i"];
                    newRow["ma_hd_i"] = dr2["ma_hd_i"];
                    newRow["key_hdb"] = dr2["key_hdb"];
                    newRow["ma_hdm_i"] = dr2["ma_hdm_i"];
                    newRow["ma_td_i"] = dr2["ma_td_i"];
                    newRow["ma_td2_i"] = dr2["ma_td2_i"];
                    newRow["ma_td3_i"] = dr2["ma_td3_i"];
                    newRow["ma_td4_i"] = dr2["ma_td4_i"];
                    // The line quantity is the sl_hd the user entered in the picker, not the
                    // issued quantity.
                    newRow["so_luong"] = dr2["sl_hd"];
                    // Discount and promotion fields start at zero for issue-based lines.
                    newRow["km_ck"] = 0;
                    newRow["tl_ck"] = 0;
                    newRow["dvt"] = dr2["dvt"];

                    newRow["ten_vt"] = dr2["ten_vt"];
                    newRow["ten_vt2"] = dr2["ten_vt2"];

                    // stt_rec_px and stt_rec0_px keep the link back to the source issue line. The
                    // pre-tick lookup above relies on this link the next time the picker opens.
                    newRow["stt_rec_px"] = dr2["stt_rec"];
                    newRow["stt_rec0_px"] = dr2["stt_rec0"];
                    newRow["so_px"] = dr2["so_ct"].ToString().Trim();

                    newRow["sua_ten_vt"] = dr2["sua_ten_vt"];
                    newRow["loai_vt"] = dr2["loai_vt"];
                    newRow["gia_ton"] = dr2["gia_ton"];
                    newRow["sl_min"] = dr2["sl_min"];
                    newRow["tk_vt"] = dr2["tk_vt"];
                    newRow["tk_dt"] = dr2["tk_dt"];
                    // The item-master account columns are filled from the same tk_vt, tk_dt,
                    // tk_ck, tk_gv and tk_km values that the issue row carries.
                    newRow["tk_vt_dmvt"] = dr2["tk_vt"];
                    newRow["tk_dt_dmvt"] = dr2["tk_dt"];
                    newRow["tk_ck_dmvt"] = dr2["tk_ck"];
                    newRow["tk_gv_dmvt"] = dr2["tk_gv"];
                    newRow["tk_km_dmvt"] = dr2["tk_km"];
                    newRow["vt_ton_kho"] = dr2["vt_ton_kho"];
                    newRow["chi_co_kho_nay"] = dr2["chi_co_kho_nay"];
                    newRow["chi_co_ts_nay"] = dr2["chi_co_ts_nay"];
                    newRow["dmvt_dvt"] = dr2["dmvt_dvt"];
                    newRow["dmvt_dvt_hai"] = dr2["dmvt_dvt_hai"];

                    // Per-line tax code, account, rate and account type are copied only when
                    // multi-tax mode is "1". Otherwise they are left as the new row's defaults.
                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                    {
                        newRow["ma_thue_i"] = dr2["ma_thue"];
                        newRow["tk_thue_i"] = dr2["tk_thue_co"];
                        newRow["thue_suati"] = dr2["thue_suat"];
                        newRow["loai_tk_thue"] = dr2["loai_tk_co"];
                    }

                    // Prices default to zero, so a line with no price-list match, or with no
                    // document date, gets zero amounts.
                    newRow["gia_nt2"] = 0;
                    newRow["gia2"] = 0;

                    // The price list is consulted only when the document date is set. It is keyed
                    // by item, date as yyyyMMdd, the customer group nh_kh3 from the header row,
                    // and the trimmed unit.
                    if (gbInv.txtNgay_ct.dValue != DateTime.MinValue)
                    {
                        var dri = StartUpTrans.Getdmgia2(
                            dr2["ma_vt"].ToString(),
                            string.Format("{0:yyyyMMdd}", gbInv.txtNgay_ct.dValue),
                            dr1["nh_kh3"].ToString(), dr2["dvt"].ToString().Trim());
                        if (dri != null)
                        {
                            // When the invoice currency equals the base currency M_MA_NT0, the
                            // foreign-currency price takes the base price. This keeps gia_nt2 and
                            // gia2 equal in base-currency invoices.
                            if (((string)gbInv.txtMa_nt.Text).Trim().Equals(Option.M_MA_NT0.Trim()))
                                newRow["gia_nt2"] = dri["gia2"];
                            else
                                newRow["gia_nt2"] = dri["gia_nt2"];
                            newRow["gia2"] = dri["gia2"];
                        }
                    }

                    // Amounts are quantity times price, rounded to the currency's decimals. For
                    // example, 3 × 12.50 = 37.50, rounded with M_ROUND_NT for tien_nt2 and M_ROUND
                    // for tien2.
                    newRow["tien_nt2"] = SysFunc.Round(Data.ToDec(newRow["so_luong"]) * Data.ToDec(newRow["gia_nt2"]),
                        StartUpTrans.M_ROUND_NT);
                    newRow["tien2"] = SysFunc.Round(Data.ToDec(newRow["so_luong"]) * Data.ToDec(newRow["gia2"]),
                        StartUpTrans.M_ROUND);

                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow);
                }

                Sum_all();

                // Switches to the first tab before the deferred block runs, so that grid records
                // and cell presenters exist for it.
                TabInfo.SelectedIndex = 0;
                // Runs at Background priority, after the rest of this method and after layout. For
                // each record, the ma_vt cell is made active and an ended edit on gia_nt2 is
                // replayed, so the grid's per-line recalculation runs as if the user had typed the
                // price.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (var r in GrdCt.Records)
                    {
                        GrdCt.ActiveCell = (r as DataRecord).Cells["ma_vt"];
                        var _Editor = CellValuePresenter.FromCell((r as DataRecord).Cells["gia_nt2"]).Editor;
                        GrdCt_PreviewEditModeEnded(GrdCt, new EditModeEndedEventArgs((r as DataRecord).Cells["gia_nt2"], _Editor, true));
                    }
                    UpdateTonKho();
                    btnChonHDB.Focus();
                }), DispatcherPriority.Background);

                // Builds so_ct_kt_info by joining the distinct trimmed so_px values of all
                // remaining lines with ", ".
                var distinctIds = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x=> x["so_px"].ToString().Trim()).Distinct();
                var reA = string.Join(", ", distinctIds.ToArray());
                dr1["so_ct_kt_info"] = reA;
                // The customer stays editable only when that joined reference text is empty.
                GrdLayoutInv.IsEditKH.Value = reA == "";
                var Dtt = dr1["ma_gd_hd"].ToString();
                SetDkloc_ma_vt(Dtt);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Merges selected sales-contract lines into the invoice. Lines still selected get their
        /// quantity updated. Linked lines that are no longer selected are removed. Newly selected
        /// lines are appended without duplicating existing links.
        /// </summary>
        void LaySLHDB() {
            try {
                var _frmSelect = new FrmINSOCTHDAHdb();
                if (_frmSelect.ShowDialog() != true) return;

                var _frmDhb2 = new FrmINSocthda_dhb2();
                // Candidate contract rows are fetched by customer, date range and contract code
                // from the filter dialog.
                var d2 = StartUp.GetDhb2(
                    ((string)_frmSelect.txtMa_kh.Text).Trim(),
                    _frmSelect.txtNgay_ct1.Value,
                    _frmSelect.txtNgay_ct2.Value,
                    ((string)_frmSelect.txtma_hdb.Text).Trim());

                // For transaction type "5", only candidates that pass StartUp.IsLoai7181 are
                // offered. Removal happens from a materialised array. The survivors are then
                // renumbered 1, 2, 3 in stt so the display sequence has no gaps.
                if (((string)GrdLayoutInv.txtMa_gd_hd.Text).Trim() == "5") {
                    var arRow = d2.Rows.Cast<DataRow>().Where(x =>
                    {
                        var Dtt = x["loai_vt"].ToString().Trim();
                        return !StartUp.IsLoai7181(Dtt);
                    }).ToArray();
                    foreach (var row in arRow)
                        d2.Rows.Remove(row);

                    var stt = 1;
                    foreach (DataRow t in d2.Rows)
                        t["stt"] = stt++;
                }

                // Same pre-tick step as for issue rows, keyed on the stt_rec_hdb,stt_rec0_hdb
                // sort, so that FindRows matches on those two columns.
                var dt1 = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                dt1.DefaultView.Sort = "stt_rec_hdb,stt_rec0_hdb";
                foreach (DataRow dr2 in d2.Rows) {
                    var d3 = dt1.DefaultView.FindRows(new object[] { dr2["stt_rec"], dr2["stt_rec0"] });

                    if (!d3.Any())
                        continue;
                    dr2["sl_hd"] = d3[0]["so_luong"];
                    dr2["chon"] = true;
                }

                dt1.Clear();
                dt1 = null;
                _frmDhb2.GrdPx.DataSource = d2.DefaultView;
                if (_frmDhb2.ShowDialog() != true) return;

                var dr1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // Decides the fate of each existing line in one pass. Blank-item lines are dropped
                // when anything was selected. Lines with no contract link are kept. Linked lines
                // are dropped if their contract row was unticked, or kept with their quantity
                // overwritten by the picker's sl_hd. ToArray forces the pass, including those
                // quantity writes, before any delete.
                var tb1 = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Where(x =>
                    {
                        if (_frmDhb2.SelectedRows.Length != 0 && x["ma_vt"].ToString().Trim() == "")
                            return true;

                        var so_ct_hdb = x["stt_rec_hdb"].ToString().Trim();
                        var so_ct0_hdb = x["stt_rec0_hdb"].ToString().Trim();

                        if (so_ct_hdb == "")
                            return false;

                        var ar = _frmDhb2.SelectedRows.Where(
                            a =>
                                a["stt_rec"].ToString().Trim() == so_ct_hdb &&
                                a["stt_rec0"].ToString().Trim() == so_ct0_hdb).ToArray();
                        if (ar.Length == 0)
                            return true;

                        x["so_luong"] = ar[0]["sl_hd"];

                        return false;
                    }).ToArray();
                // After AcceptChanges the deleted rows leave the table. The duplicate check below
                // indexes every row of the table and must not meet a Deleted row.
                foreach (var t in tb1) t.Delete();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                Sum_all();

                // With nothing selected, the invoice keeps only the pruning above and no header
                // defaults are applied.
                if (_frmDhb2.SelectedRows.Length == 0)
                    return;
                // Header fields are filled from the first selected row only where they are still
                // blank, so user-entered values are never overwritten.
                if (GrdLayoutInv.txtMa_kh.Text.Trim() == "") {
                    GrdLayoutInv.txtMa_kh.Text = _frmDhb2.SelectedRows[0]["ma_kh"].ToString().Trim();
                    GrdLayoutInv.txtMa_kh.SearchInit();
                    GrdLayoutInv.txtMa_kh.IsDataChanged = true;
                    GrdLayoutInv.txtMa_kh_PreviewLostFocus(null, null);

                    if(GrdLayoutInv.txtMa_kh.RowResult!=null)
                        UpdateVATInfo(GrdLayoutInv.txtMa_kh.RowResult, GrdLayoutInv.txtMa_kh);
                }
                    
                if (GrdLayoutInv.txtDia_chi.Text.Trim() == "")
                    GrdLayoutInv.txtDia_chi.Text = _frmDhb2.SelectedRows[0]["dia_chi"].ToString().Trim();

                if (GrdLayoutInv.txtOng_ba.Text.Trim() == "")
                    GrdLayoutInv.txtOng_ba.Text = _frmDhb2.SelectedRows[0]["ong_ba"].ToString().Trim();

                if (GrdLayoutInv.txtDien_giai.Text.Trim() == "")
                    GrdLayoutInv.txtDien_giai.Text = _frmDhb2.SelectedRows[0]["dien_giai"].ToString().Trim();

                if (GrdLayoutInv.txtMa_nx.Text.Trim() == "")
                    GrdLayoutInv.txtMa_nx.Text = _frmDhb2.SelectedRows[0]["ma_nx"].ToString().Trim();

                // In single-tax mode, the header tax code and rate come from the first selected
                // row when no tax code is set yet.
                if (StartUp.M_MUTI_TAX_HDDT != "1")
                {
                    if (txtMa_thue.Text.Trim() == "")
                    {
                        txtMa_thue.Text = _frmDhb2.SelectedRows[0]["ma_thue"].ToString().Trim();
                        txtThue_suat.Value = _frmDhb2.SelectedRows[0]["thue_suat"];
                    }
                }

                if (GrdLayoutInv.txtma_bp.Text.Trim() == "")
                    GrdLayoutInv.txtma_bp.Text = _frmDhb2.SelectedRows[0]["ma_bp"].ToString().Trim();
                // The discount flag is ticked if any selected row has a non-zero tl_ck. The
                // promotion flag is ticked if any km_ck is neither blank nor "0". Neither flag is
                // ever cleared here.
                if (_frmDhb2.SelectedRows.Any(x => Data.ToDec(x["tl_ck"]) != 0))
                    ChkCo_ck.IsChecked = true;
                if (_frmDhb2.SelectedRows.Any(x =>
                {
                    var Dtt = x["km_ck"].ToString().Trim();
                    return Dtt != "" && Dtt != "0";
                }))
                    ChkCo_km.IsChecked = true;

                var stt_rec = dr1["stt_rec"].ToString();
                var stt_rec0 = 0;
                var len = 0;

                // Finds the highest numeric stt_rec0 among this voucher's lines, parsing each
                // value as a number. While scanning, it also trims the contract-related codes in
                // place.
                foreach (DataRow row in StartUpTrans.DsTrans.Tables[1].Rows) {
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached) {
                        continue;
                    }
                    if (row["stt_rec"].ToString().Trim() != stt_rec) {
                        continue;
                    }
                    row["ma_hd_i"] = row["ma_hd_i"].ToString().Trim();
                    row["key_hdb"] = row["key_hdb"].ToString().Trim();
                    row["ma_hdm_i"] = row["ma_hdm_i"].ToString().Trim();
                    try {
                        int.TryParse(row["stt_rec0"].ToString(), out len);
                        if (stt_rec0 < len)
                            stt_rec0 = len;
                    }
                    catch (Exception) {
                        // ignored
                    }
                }

                var ar0 = _frmDhb2.SelectedRows.Where(a=>
                {
                    // Ngăn duplicate
                    var stt_rec_dh = a["stt_rec"].ToString().Trim();
                    var stt_rec0_dh = a["stt_rec0"].ToString().Trim();
                    var dd = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Any(b =>
                    {
                        if (b["stt_rec"].ToString().Trim() != stt_rec)
                            return false;
                        var so_ct_hdb = b["stt_rec_hdb"].ToString().Trim();
                        var so_ct0_hdb = b["stt_rec0_hdb"].ToString().Trim();

                        return so_ct_hdb == stt_rec_dh && so_ct0_hdb == stt_rec0_dh;
                    });
                    return !dd;
                }).ToArray();
                // If every selection is already on the invoice, the method returns without a
                // second Sum_all or the deferred stock refresh.
                if (ar0.Length == 0)
                    return;


                foreach (DataRowView dr2 in ar0) {
                    stt_rec0++;
                    var newRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                    newRow["stt_rec"] = stt_rec;
                    newRow["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, stt_rec0);

                    newRow["ma_kho_i"] = dr2["ma_kho"];
                    newRow["ma_vt"] = dr2["ma_vt"];
                    newRow["lot_nbr"] = dr2["lot_nbr"];
                    newRow["han_sd_lot"] = dr2["han_sd_lot"];
                    newRow["ma_vv_i"] = dr2["ma_vv_i"];
                    newRow["ma_hd_i"] = dr2["ma_hd_i"];
                    newRow["ma_hdm_i"] = dr2["ma_hdm_i"];

                    newRow["ma_td_i"] = dr2["ma_td_i"];
                    newRow["ma_td2_i"] = dr2["ma_td2_i"];
                    newRow["ma_td3_i"] = dr2["ma_td3_i"];
                    
                    // Unlike issue lines, contract lines carry their own discount fields and unit
                    // prices from the contract.
                    newRow["so_luong"] = dr2["sl_hd"];
                    newRow["km_ck"] = dr2["km_ck"];
                    newRow["tl_ck"] = dr2["tl_ck"];
                    newRow["dvt"] = dr2["dvt"];
                    newRow["ten_vt"] = dr2["ten_vt"];
                    newRow["ten_vt2"] = dr2["ten_vt2"];

                    newRow["stt_rec_hdb"] = dr2["stt_rec"];
                    newRow["stt_rec0_hdb"] = dr2["stt_rec0"];
                    newRow["so_hdb"] = dr2["so_ct"].ToString().Trim();
                    // key_hdb takes the contract's stt_rec, tying every line from the same
                    // contract to one key.
                    newRow["key_hdb"] = dr2["stt_rec"];

                    newRow["sua_ten_vt"] = dr2["sua_ten_vt"];
                    newRow["loai_vt"] = dr2["loai_vt"];
                    newRow["gia_ton"] = dr2["gia_ton"];
                    newRow["sl_min"] = dr2["sl_min"];
                    newRow["tk_vt"] = dr2["tk_vt"];
                    newRow["tk_dt"] = dr2["tk_dt"];
                    newRow["tk_ck"] = dr2["tk_ck"];
                    newRow["tk_gv"] = dr2["tk_gv"];
                    newRow["tk_km_i"] = dr2["tk_km_i"];
                    newRow["tk_vt_dmvt"] = dr2["tk_vt_dmvt"];
                    newRow["tk_dt_dmvt"] = dr2["tk_dt_dmvt"];
                    newRow["tk_ck_dmvt"] = dr2["tk_ck_dmvt"];
                    newRow["tk_gv_dmvt"] = dr2["tk_gv_dmvt"];
                    newRow["tk_km_dmvt"] = dr2["tk_km_dmvt"];
                    newRow["vt_ton_kho"] = dr2["vt_ton_kho"];
                    newRow["chi_co_kho_nay"] = dr2["chi_co_kho_nay"];
                    newRow["chi_co_ts_nay"] = dr2["chi_co_ts_nay"];
                    newRow["dmvt_dvt"] = dr2["dmvt_dvt"];
                    newRow["dmvt_dvt_hai"] = dr2["dmvt_dvt_hai"];

                    // In multi-tax mode, the per-line tax amounts are taken from the contract row
                    // as well as the tax code and rate.
                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                    {
                        newRow["ma_thue_i"] = dr2["ma_thue"];
                        newRow["tk_thue_i"] = dr2["tk_thue_co"];
                        newRow["thue_suati"] = dr2["thue_suat"];
                        newRow["loai_tk_thue"] = dr2["loai_tk_co"];
                        newRow["thue_nt"] = dr2["thue_nt"];
                        newRow["thue"] = dr2["thue"];
                    }

                    newRow["gia_nt2"] = dr2["gia_nt2"];
                    newRow["gia2"] = dr2["gia2"];

                    if (gbInv.txtNgay_ct.dValue != DateTime.MinValue)
                    {
                        var dri = StartUpTrans.Getdmgia2(
                            dr2["ma_vt"].ToString(),
                            string.Format("{0:yyyyMMdd}", gbInv.txtNgay_ct.dValue),
                            dr1["nh_kh3"].ToString(), dr2["dvt"].ToString().Trim());
                        if (dri != null)
                        {
                            // The price list only fills prices the contract left at zero. A
                            // non-zero contract price always wins. For example, contract gia2 0
                            // with list gia2 50 gives 50, while contract gia2 40 keeps 40.
                            if (Data.ToDec(dr2["gia_nt2"]) == 0)
                                newRow["gia_nt2"] = dri["gia_nt2"];
                            if (Data.ToDec(dr2["gia2"]) == 0)
                                newRow["gia2"] = dri["gia2"];

                        }
                    }

                    newRow["tien_nt2"] = SysFunc.Round(Data.ToDec(newRow["so_luong"]) * Data.ToDec(newRow["gia_nt2"]),
                        StartUpTrans.M_ROUND_NT);
                    newRow["tien2"] = SysFunc.Round(Data.ToDec(newRow["so_luong"]) * Data.ToDec(newRow["gia2"]),
                        StartUpTrans.M_ROUND);
                    // Discount amounts come straight from the contract row and are not recomputed
                    // from the new quantity.
                    newRow["ck_nt"] = dr2["ck_nt"];
                    newRow["ck"] = dr2["ck"];
                    // For base-currency invoices, every foreign-currency field is overwritten with
                    // its base value after the amounts are computed. This keeps each pair
                    // identical even when the contract or price list held different foreign
                    // figures.
                    if (((string)gbInv.txtMa_nt.Text).Trim().Equals(Option.M_MA_NT0.Trim()))
                    {
                        newRow["gia_nt2"] = newRow["gia2"];
                        newRow["tien_nt2"] = newRow["tien2"];
                        newRow["thue_nt"] = newRow["thue"];
                        newRow["ck_nt"] = newRow["ck"];
                    }
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow);
                }
                Sum_all();
                // Stock figures are refreshed after layout at Background priority. Unlike
                // LaySLPXK, the per-cell recalculation is not replayed here.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateTonKho();
                    btnChonHDB.Focus();
                }), DispatcherPriority.Background);
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Acts only in edit mode. It applies only when the payment-term lookup found a row and the
        /// e-invoice status tinh_trang_hddt on the header is "0".
        /// </summary>
        private void txtma_thck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (!IsEditMode) return;
            if (txtma_thck.RowResult != null && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim() == "0")
            {

                // The term's han_tt is copied only when the due field is empty or zero, so a value
                // the user typed is kept.
                if (txtHan_tt.Value == DBNull.Value || txtHan_tt.nValue==0)
                    txtHan_tt.Value = txtma_thck.RowResult["han_tt"];

                if (IsEditMode)
                {
                    // ma_tt is derived from the trimmed payment-term code through
                    // SysFunc.GetMaHTTT, and ht_tt is taken from the lookup row. Both are written
                    // directly to the header row.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tt"] = SysFunc.GetMaHTTT(((string)txtma_thck.Text).Trim());
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"] = txtma_thck.RowResult["ht_tt"];
                }
            }
        }

        private void txtHan_tt_LostFocus(object sender, RoutedEventArgs e) {
            if (txtHan_tt.IsFocusWithin) {
            }
        }

        /// <summary>
        /// Refreshes the base-currency settings whenever edit mode ends. LoadDataDu13 runs for
        /// every menu action except btnSave, and menuItemName must not be null because Equals is
        /// called on it.
        /// </summary>
        private void FormMain_EditModeEnded(object sender,string menuItemName, RoutedEventArgs e) {
            UpdateMa_nt0();

            if (!menuItemName.Equals("btnSave"))
                LoadDataDu13();
        }

        /// <summary>
        /// Moves the caret in txtHt_tt to the start and sets the selection length of txtHan_tt to
        /// zero when focus leaves.
        /// </summary>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            txtHt_tt.SelectionStart = 0;
            txtHan_tt.SelectionLength = 0;
        }
    }
}
