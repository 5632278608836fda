/*
 * Builds and maintains a voucher held in StartUpTrans.DsTrans: Tables[0] is the header, whose
 * first default-view row is the current voucher, Tables[1] holds detail lines and Tables[2] holds
 * tax rows. LaySLHDM lets the user pick order lines and reconciles them with the existing details.
 * It then appends new detail lines with computed amounts, rebuilds the tax rows from the picked
 * lines and finally recounts stock on the dispatcher. The discount handlers rerun the per-row
 * calculator on every grid record before recomputing header totals with UpdateTotalCk or Sum_ALL.
 * The remaining handlers append attachment ids to the header and route multi-row delete or copy
 * requests to the base class helpers.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnb.xaml
    /// </summary>
    public partial class FrmPoctpnb : FormTrans
    {
        /// <summary>
        /// Pulls order lines into the current voucher. A filter dialog feeds StartUp.GetDhm2, and a
        /// picker built from the result marks which lines and quantities to use. Existing linked
        /// detail lines are then pruned or resized, unlinked picked lines are appended as new
        /// details, and all tax rows are rebuilt from the picked lines. Any exception is logged and
        /// not rethrown, so a failure partway leaves whatever rows were already changed.
        /// </summary>
        void LaySLHDM()
        {
            try
            {
                FrmPoctpnbHdm dlgHdm = new FrmPoctpnbHdm();
                // Cancelling the filter dialog leaves the voucher untouched.
                if (dlgHdm.ShowDialog().GetValueOrDefault() == false)
                    return;
                var ds = StartUp.GetDhm2(dlgHdm.txtMa_kh.Text.Trim(), dlgHdm.txtNgay_ct1.Value, dlgHdm.txtNgay_ct2.Value, dlgHdm.txtma_hdm.Text.Trim());
                DataTable dtuoc_tinh = ds.Tables[0];
                DataTable dtct = ds.Tables[1];
                dtct.DefaultView.Sort = "stt_rec,stt_rec0";
                // Cap nhat lai so luong chon
                DataTable dtctDH = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                // FindRows matches against the view's sort columns, so this sort makes the
                // two-value key below compare stt_rec with stt_rec_hdm and stt_rec0 with
                // stt_rec0_hdm.
                dtctDH.DefaultView.Sort = "stt_rec_hdm,stt_rec0_hdm";
                foreach (DataRow r in dtct.Rows)
                {
                    // Pre-ticks each order line already linked to a detail line and shows its
                    // current quantity, so reopening the picker reflects what the voucher holds.
                    DataRowView[] foundRows = dtctDH.DefaultView.FindRows(new object[] { r["stt_rec"], r["stt_rec0"] });
                    if (!foundRows.Any())
                        continue;
                    r["sl_chon"] = foundRows[0]["so_luong"];
                    r["chon"] = true;
                }
                dtctDH.Clear();
                dtctDH = null;
                // The picker is built from the whole dataset. Its SelectedRows, each carrying the
                // chosen quantity in sl_chon, drive everything below.
                FrmInherited dlg = FrmInherited.Create(ds);
                dlg.LanguageID = "Poctpnb_ktdhm";
                dlg.Loai_kt = 2;
                dlg.Title = "Danh sach don hang mua";
                if (dlg.ShowDialog().GetValueOrDefault() == false)
                    return;
                DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                #region ----- CHI XOA TRUONG HOP THIEU HDM DA CHON -----

                // A detail line is marked for deletion when it has no ma_vt, or when it is linked
                // to an order line that was not picked. A linked line that was picked stays and
                // takes the picked quantity. Lines with ma_vt but no order link are always kept.
                var drsToDelete = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(x =>
                {
                    if (x["ma_vt"].ToString().Trim() == "")
                        return true;
                    string stt_rec_hdm = x["stt_rec_hdm"].ToString().Trim();
                    string stt_rec0_hdm = x["stt_rec0_hdm"].ToString().Trim();
                    if (stt_rec_hdm == "")
                        return false;
                    DataRowView[] rsSelected = dlg.SelectedRows.Where(a =>
                                        stt_rec_hdm == a["stt_rec"].ToString().Trim()
                                        && stt_rec0_hdm == a["stt_rec0"].ToString().Trim()
                                    ).ToArray();
                    if (rsSelected.Length == 0)
                        return true;
                    x["so_luong"] = rsSelected[0]["sl_chon"];
                    return false;
                }).ToArray();
                // The predicate runs during ToArray, before any Delete, so deleting never alters
                // the view while it is being enumerated.
                foreach (var row0 in drsToDelete)
                    row0.Delete();
                // AcceptChanges drops the Deleted rows from the table outright and sets every
                // remaining row to Unchanged.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                
                #endregion

                // With nothing picked, the pruning above is still applied, but no lines or tax
                // rows are added.
                if (dlg.SelectedRows.Length == 0)
                    return;
                // Header fields are filled from the first picked line only when they are blank.
                // For the customer, the lost-focus handler is called directly so its follow-up
                // logic runs as if the user had typed the code.
                if (txtMa_kh.Text.Trim() == "")
                {
                    txtMa_kh.Text = dlg.SelectedRows[0]["ma_kh"].ToString().Trim();
                    txtMa_kh.SearchInit();
                    txtMa_kh.IsDataChanged = true;
                    txtMa_kh_PreviewLostFocus(null, null);
                }
                if (txtDia_chi.Text.Trim() == "")
                    txtDia_chi.Text = dlg.SelectedRows[0]["dia_chi"].ToString().Trim();
                if (txtOng_ba.Text.Trim() == "")
                    txtOng_ba.Text = dlg.SelectedRows[0]["ong_ba"].ToString().Trim();
                if (txtDien_giai.Text.Trim() == "")
                    txtDien_giai.Text = dlg.SelectedRows[0]["dien_giai"].ToString().Trim();
                if (txtMa_nx.Text.Trim() == "")
                    txtMa_nx.Text = dlg.SelectedRows[0]["ma_nx"].ToString().Trim();

                string stt_rec = row["stt_rec"].ToString();

                int stt_rec0 = 0, max_stt_rec0b = 0;
                // The next line number continues after the largest stt_rec0 of this voucher. The
                // comparison is on strings, so it follows numeric order only while the values
                // share the width given by M_FORMAT_STT_REC0. With no lines, Max returns null and
                // numbering starts at 1.
                string stt_rec0b = (
                                    from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                    where (b.RowState != DataRowState.Deleted)
                                    && (b.RowState != DataRowState.Detached)
                                    && (b.Field<string>("stt_rec") == stt_rec)
                                    select b.Field<string>("stt_rec0")
                                   ).Max<string>();

                if (stt_rec0b != null)
                    int.TryParse(stt_rec0b.ToString(), out max_stt_rec0b);
                stt_rec0 = max_stt_rec0b;

                // Only picked lines not already linked to a detail line of this voucher are
                // appended, because the linked ones were resized in place above.
                DataRowView[] drs = dlg.SelectedRows.Where(a =>
                    !StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Any(b =>
                    {
                        if (b["stt_rec"].ToString().Trim() != stt_rec)
                            return false;
                        string stt_rec_dh = a["stt_rec"].ToString().Trim();
                        string stt_rec0_dh = a["stt_rec0"].ToString().Trim();
                        string stt_rec_hdm = b["stt_rec_hdm"].ToString().Trim();
                        string stt_rec0_hdm = b["stt_rec0_hdm"].ToString().Trim();
                        return stt_rec_dh == stt_rec_hdm && stt_rec0_dh == stt_rec0_hdm;
                    })).ToArray();
                // yt feeds the gia_gom_pthq price in foreign-currency vouchers, and ytnt feeds
                // gia1, tien1 and through tien1 the nk and db amounts.
                decimal yt, ytnt;
                yt = txtTy_gia.nValue;
                ytnt = txtTy_gia_hq.nValue;
                foreach (DataRowView dr in drs)
                {
                    stt_rec0++;
                    DataRow dr0 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    dr0["stt_rec"] = stt_rec;
                    // Each appended line gets the next number in the same formatted style, so the
                    // string Max above keeps working next time.
                    dr0["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, stt_rec0);
                    dr0["cp_khl_yn"] = 0;
                    dr0["ma_kho_i"] = dr["ma_kho"];
                    dr0["ma_vt"] = dr["ma_vt"];
                    dr0["lot_nbr"] = dr["lot_nbr"];
                    dr0["han_sd_lot"] = dr["han_sd_lot"];
                    dr0["ma_vv_i"] = dr["ma_vv_i"];
                    dr0["ma_hd_i"] = dr["ma_hd_i"];
                    dr0["ma_hdm_i"] = dr["ma_hdm_i"];
                    dr0["ma_td_i"] = dr["ma_td_i"];
                    dr0["ma_td2_i"] = dr["ma_td2_i"];
                    dr0["ma_td3_i"] = dr["ma_td3_i"];
                    dr0["dvt"] = dr["dvt"];
                    dr0["ten_vt"] = dr["ten_vt"];
                    dr0["ten_vt2"] = dr["ten_vt2"];
                    dr0["stt_rec_hdm"] = dr["stt_rec"];
                    dr0["stt_rec0_hdm"] = dr["stt_rec0"];
                    dr0["so_hdm"] = dr["so_ct"].ToString().Trim();
                    dr0["sua_ten_vt"] = dr["sua_ten_vt"];
                    dr0["loai_vt"] = dr["loai_vt"];
                    dr0["gia_ton"] = dr["gia_ton"];
                    dr0["tk_vt"] = dr["tk_vt"];
                    dr0["sua_tk_vt"] = dr["sua_tk_vt"];
                    dr0["vt_ton_kho"] = dr["vt_ton_kho"];
                    dr0["chi_co_kho_nay"] = dr["chi_co_kho_nay"];
                    dr0["dmvt_dvt"] = dr["dmvt_dvt"];
                    dr0["dmvt_dvt_hai"] = dr["dmvt_dvt_hai"];
                    decimal sluong, value, giapt, ts_nk, ts_db;
                    sluong = Sys.Data.ToDec(dr["sl_chon"]);
                    value = Sys.Data.ToDec(dr["gia_nt0"]);
                    giapt = Sys.Data.ToDec(dr["gia0"]);
                    ts_nk = Sys.Data.ToDec(dr["ts_nk"]);
                    ts_db = Sys.Data.ToDec(dr["ts_db"]);

                    dr0["so_luong"] = sluong;
                    dr0["gia_nt0"] = value;
                    dr0["gia0"] = giapt;
                    dr0["gia_nt1"] = value;
                    dr0["gia1"] = giapt;
                    dr0["ts_nk"] = ts_nk;
                    dr0["ts_db"] = ts_db;
                    dr0["tl_tinh_thue"] = dr["tl_tinh_thue"];
                    dr0["muc_thue"] = dr["muc_thue"];
                    dr0["tk_thue_bvmt"] = dr["tk_thue_bvmt"];
                    dr0["sl_td1_i"] = dr["sl_td1_i"];
                    dr0["sl_td2_i"] = dr["sl_td2_i"];
                    dr0["sl_td3_i"] = dr["sl_td3_i"];
                    dr0["gc_td1_i"] = dr["gc_td1_i"];
                    dr0["gc_td2_i"] = dr["gc_td2_i"];
                    dr0["gc_td3_i"] = dr["gc_td3_i"];
                    decimal cklvdlt, gia_gom_pthq, pthq, thue_bvmt, muc_thue, tl_tinh_thue, gia_gom_pthq_nt, tien_sau_ck_nt,
                              tien_sau_ck, gia, gian, tienn, nk, db;
                    // These are read back from the newly created row, so apart from muc_thue and
                    // tl_tinh_thue, which were just copied, they hold the column defaults.
                    cklvdlt = Sys.Data.ToDec(dr0["tien_sau_ck"]);
                    gia_gom_pthq = Sys.Data.ToDec(dr0["gia_gom_pthq"]);
                    pthq = Sys.Data.ToDec(dr0["pthq"]);
                    thue_bvmt = Sys.Data.ToDec(dr0["thue_bvmt"]);
                    muc_thue = Sys.Data.ToDec(dr0["muc_thue"]);
                    tl_tinh_thue = Sys.Data.ToDec(dr0["tl_tinh_thue"]);
                    // Example with sl_chon 10, gia_nt0 5 and ytnt 2: tien_nt0 is 50 and tien1 is
                    // 100. With ts_nk 10, nk is 10, and with ts_db 5, db is (100 + 10) * 5 / 100 =
                    // 5.5, each rounded to M_ROUND.
                    dr0["gia_gom_pthq_nt"] = gia_gom_pthq_nt = value;
                    dr0["tien_nt0"] = dr0["tien_sau_ck_nt"] =
                        tien_sau_ck_nt = SysFunc.Round(sluong * value, StartUpTrans.M_ROUND_NT);
                    dr0["tien0"] = dr0["tien_sau_ck"] =
                        tien_sau_ck = SysFunc.Round(sluong * giapt, StartUpTrans.M_ROUND);
                    // This overwrites the gia1 copied a few lines earlier with the gia_nt0 price
                    // converted by ytnt.
                    dr0["gia1"] = gian = SysFunc.Round(gia_gom_pthq_nt * ytnt, StartUpTrans.M_ROUND_GIA);
                    dr0["tien1"] = tienn = SysFunc.Round(tien_sau_ck_nt * ytnt, StartUpTrans.M_ROUND);
                    dr0["nk"] = nk = SysFunc.Round(tienn * ts_nk / 100, StartUpTrans.M_ROUND);
                    dr0["db"] = db = SysFunc.Round((tienn + nk) * ts_db / 100, StartUpTrans.M_ROUND);

                    // In the base currency (M_MA_NT0) the price needs no conversion. Otherwise it
                    // is converted with yt and rounded to M_ROUND_GIA.
                    if (row["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
                        dr0["gia_gom_pthq"] =
                            gia = gia_gom_pthq_nt;
                    else
                        dr0["gia_gom_pthq"] =
                            gia = SysFunc.Round(gia_gom_pthq_nt * yt, StartUpTrans.M_ROUND_GIA);

                    // In the base currency the _nt columns are made equal to the base-currency
                    // columns computed from gia0.
                    if (row["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
                    {
                        dr0["gia_nt0"] = dr0["gia0"];
                        dr0["tien_nt0"] = dr0["tien0"];
                        dr0["tien_sau_ck_nt"] = dr0["tien_sau_ck"];
                    }
                    // The thue_bvmt amount is quantity * muc_thue * tl_tinh_thue / 100 when
                    // StartUp.M_SD_THUE_BVMT is 1, for example 10 * 2 * 50 / 100 = 10.
                    if (StartUp.M_SD_THUE_BVMT == 1)
                        dr0["thue_bvmt"] = thue_bvmt = SysFunc.Round(sluong * muc_thue * tl_tinh_thue / 100, StartUpTrans.M_ROUND);
                    else
                        dr0["thue_bvmt"] = 0;
                    // A zero quantity skips the per-unit spread and so avoids dividing by zero.
                    // Otherwise db, nk and thue_bvmt are spread per unit onto the price, for
                    // example 5.5 + 10 + 0 over 10 units adds 1.55.
                    if (sluong == 0)
                        dr0["gia2"] = dr0["gia"] = gia;
                    else
                        dr0["gia2"] = dr0["gia"] = gia + SysFunc.Round((db + nk + thue_bvmt) / sluong, StartUpTrans.M_ROUND_GIA);

                    // The landed total is the discounted amount plus the pthq, db, nk and
                    // thue_bvmt amounts, summed without further rounding.
                    dr0["tien2"] = tien_sau_ck + pthq + db + nk + thue_bvmt;
                    dr0["nk_nt"] = 0;
                    dr0["db_nt"] = 0;
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(dr0);
                }

                // Xoa het thue nhap kau

                DataRowView[] fil = StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().ToArray();
                // Every tax row visible through the default view is removed before rebuilding, so
                // earlier tax rows do not survive a reload.
                foreach (DataRowView dr in fil)
                    dr.Delete();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();

                // Only picked lines with a non-blank ma_thue produce tax rows.
                DataRowView[] drsThenk = dlg.SelectedRows.Where(x => x["ma_thue"].ToString().Trim() != "").ToArray();
                if (drsThenk.Length != 0)
                {
                    stt_rec0 = 0;

                    // One tax row is made per ma_thue. Descriptive fields come from the group's
                    // first line, and amounts are summed; for example, lines of 2 × 10 and 3 × 20
                    // give so_luong 5 and t_tien 80.
                    var grpThueNK = from r in drsThenk
                                    group r by r["ma_thue"].ToString().Trim() into g
                                    select new
                                    {
                                        ma_thue = g.Key,
                                        thue_suat = Sys.Data.ToDec(g.First()["thue_suat"]),
                                        tk_thue_no = g.First()["tk_thue_no"].ToString(),
                                        ma_kh = g.First()["ma_kh"].ToString(),
                                        ten_kh = g.First()["ten_kh"].ToString(),
                                        dia_chi = g.First()["dia_chi"].ToString(),
                                        ma_so_thue = g.First()["ma_so_thue"].ToString(),
                                        ma_nx = g.First()["ma_nx"].ToString(),
                                        ma_thck = g.First()["ma_thck"].ToString(),
                                        han_tt = g.First()["han_tt"],
                                        so_luong = g.Sum(s => Sys.Data.ToDec(s["sl_chon"])),
                                        t_tien_nt = g.Sum(s => Sys.Data.ToDec(s["sl_chon"]) * Sys.Data.ToDec(s["gia_nt"])),
                                        t_tien = g.Sum(s => Sys.Data.ToDec(s["sl_chon"]) * Sys.Data.ToDec(s["gia"])),
                                        t_thue_nt = g.Sum(s => Sys.Data.ToDec(s["thue_nt"])),
                                        t_thue = g.Sum(s => Sys.Data.ToDec(s["thue"]))
                                    };

                    foreach (var gr in grpThueNK.ToArray())
                    {
                        // Tax-row numbering restarts at 1 because the table was emptied above.
                        stt_rec0++;
                        DataRow dr0 = StartUpTrans.DsTrans.Tables[2].NewRow();
                        dr0["stt_rec"] = stt_rec;
                        dr0["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, stt_rec0);
                        dr0["tk_du"] = gr.ma_nx;
                        dr0["ma_ct"] = StartupBase.Ma_ct;
                        dr0["ma_ms"] = StartUp.M_MA_MS;
                        dr0["ngay_ct0"] = dr0["ngay_ct"] = txtNgay_ct.Value;
                        dr0["so_luong"] = gr.so_luong;
                        // The average price is t_tien / so_luong rounded to M_ROUND, so 80 / 5
                        // gives 16. It is 0 when the total quantity is 0.
                        dr0["gia"] = gr.so_luong == 0 ? 0 : SysFunc.Round(gr.t_tien / gr.so_luong, StartUpTrans.M_ROUND);
                        // t_tien_nt stays 0 unless the voucher is in the base currency, in which
                        // case the block below copies t_tien into it.
                        dr0["t_tien_nt"] = 0;
                        dr0["t_tien"] = gr.t_tien;
                        dr0["ma_kh"] = gr.ma_kh;
                        dr0["ten_kh"] = gr.ten_kh;
                        dr0["dia_chi"] = gr.dia_chi;
                        dr0["ma_so_thue"] = gr.ma_so_thue;
                        dr0["loai_hd"] = "2";
                        dr0["ma_thue"] = gr.ma_thue;
                        dr0["tk_thue_no"] = gr.tk_thue_no;
                        dr0["thue_suat"] = gr.thue_suat;
                        dr0["t_thue_nt"] = gr.t_thue_nt;
                        dr0["t_thue"] = gr.t_thue;
                        dr0["t_tt_nt"] = gr.t_tien_nt + gr.t_thue_nt;
                        dr0["t_tt"] = gr.t_tien + gr.t_thue;
                        dr0["tien_cn_nt"] = gr.t_tien_nt + gr.t_thue_nt;
                        dr0["tien_cn"] = gr.t_tien + gr.t_thue;
                        dr0["ma_thck"] = gr.ma_thck;
                        dr0["han_tt"] = gr.han_tt;

                        // In the base currency, every _nt total mirrors its base-currency value.
                        if (row["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
                        {
                            dr0["t_tien_nt"] = dr0["t_tien"];
                            dr0["t_thue_nt"] = dr0["t_thue"];
                            dr0["t_tt_nt"] = dr0["t_tt"];
                            dr0["tien_cn_nt"] = dr0["tien_cn"];
                        }
                        StartUpTrans.DsTrans.Tables[2].Rows.Add(dr0);
                    }
                }


                // Focus and the stock recount are queued at Background priority, so they run after
                // the dispatcher has handled the higher-priority work queued by the row changes.
                Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            btnChonHDB.Focus();
                            UpdateTonKho();
                        }),
                        System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception ex)
            {
                // Errors are reported through ErrorLog instead of propagating to the caller.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Works only in edit mode. After FrmPbCk is confirmed, every grid row goes back through
        /// the tien_nt0 change calculation before the discount totals are summed into the header.
        /// </summary>
        void btnPbck_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            FrmPbCk dlg = new FrmPbCk();
            if (dlg.ShowDialog().GetValueOrDefault() == false)
                return;
            foreach (DataRecord row in GrdCt.Records)
                CellChangedCalculator.Tien_nt0_Changed(row.Cells);
            UpdateTotalCk();
        }

        /// <summary>
        /// Sums the discount and after-discount amounts over the current voucher's detail lines
        /// into the header. It then recomputes the t_tc and t_tc_nt totals from those sums and the
        /// header's other amounts. It does nothing in View mode.
        /// </summary>
        void UpdateTotalCk()
        {
            try
            {
                if (currActionTask == ActionTask.View)
                    return;
                decimal t_ck, t_tien_sau_ck, t_tien_sau_ck_nt, t_cp, t_ck_nt, t_cp_nt, t_nk, t_nk_nt, t_db, t_db_nt;
                t_cp = t_cp_nt = 0;
                DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string stt_rec = row["stt_rec"].ToString().Trim();
                // The filter admits only lines of one stt_rec, so the grouping yields at most one
                // element.
                var x = (from c in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                         where c["stt_rec"].ToString() == stt_rec
                         group c by c["stt_rec"].ToString().Trim() into Spcc0
                         select new
                         {
                             t_ck_nt = Spcc0.Sum(d => Sys.Data.ToDec(d["ck_nt"])),
                             t_tien_sau_ck_nt = Spcc0.Sum(d => Sys.Data.ToDec(d["tien_sau_ck_nt"])),
                             t_ck = Spcc0.Sum(d => Sys.Data.ToDec(d["ck"])),
                             t_tien_sau_ck = Spcc0.Sum(d => Sys.Data.ToDec(d["tien_sau_ck"]))
                         }).ToArray();
                // With no detail lines, the header totals are left as they were.
                if (x.Any() == false)
                    return;
                row["t_ck_nt"] = t_ck_nt = x[0].t_ck_nt;
                row["t_tien_sau_ck_nt"] = t_tien_sau_ck_nt = x[0].t_tien_sau_ck_nt;
                row["t_ck"] = t_ck = x[0].t_ck;
                row["t_tien_sau_ck"] = t_tien_sau_ck = x[0].t_tien_sau_ck;
                t_cp = Sys.Data.ToDec(row["t_cp"]);
                t_nk = Sys.Data.ToDec(row["t_nk"]);
                t_nk_nt = Sys.Data.ToDec(row["t_nk_nt"]);
                t_db = Sys.Data.ToDec(row["t_db"]);
                t_db_nt = Sys.Data.ToDec(row["t_db_nt"]);
                decimal t_pthq = Sys.Data.ToDec(row["t_pthq"]);
                decimal t_pthq_nt = Sys.Data.ToDec(row["t_pthq_nt"]);
                decimal t_thue_bvmt_nt = Sys.Data.ToDec(row["t_thue_bvmt_nt"]);
                decimal t_thue_bvmt = Sys.Data.ToDec(row["t_thue_bvmt"]);
                // When cbMa_nt shows the base currency, the _nt side takes the base nk, db and cp
                // amounts, and the t_tc sum uses the _nt after-discount total. The t_tien_sau_ck
                // column already written above keeps its own sum.
                if (cbMa_nt.Text.Equals(Sys.Option.M_MA_NT0))
                {
                    t_nk_nt = t_nk;
                    t_db_nt = t_db;
                    t_tien_sau_ck = t_tien_sau_ck_nt;
                    t_cp_nt = t_cp;
                }
                // Example: after-discount 1000, cp 50, nk 100, db 20, pthq 0 and thue_bvmt 10 give
                // t_tc 1180. Outside the base currency, t_cp_nt stays 0 in the _nt sum.
                row["t_tc"] = t_tien_sau_ck + t_cp + t_nk + t_db + t_pthq + t_thue_bvmt;
                row["t_tc_nt"] = t_tien_sau_ck_nt + t_cp_nt + t_nk_nt + t_db_nt + t_pthq_nt + t_thue_bvmt_nt;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Checking only records the flag. No amounts are recalculated until discounts are applied
        /// through other paths.
        /// </summary>
        void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }

        /// <summary>
        /// Unchecking records the flag and then clears discounts on every line through UpdateAllck.
        /// </summary>
        void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            UpdateAllck();
        }

        /// <summary>
        /// In edit mode with the discount flag off, this zeroes the rate and both discount amounts
        /// on each grid row, reruns that row's amount calculation, and then recomputes all totals
        /// with Sum_ALL.
        /// </summary>
        void UpdateAllck()
        {
            if (!IsInEditMode.Value)
                return;
            if (IsCheckedCo_ck.Value == false)
            {
                foreach (DataRecord row in GrdCt.Records)
                {
                    DataRowView obj = row.DataItem as DataRowView;
                    obj["tl_ck"] = 0;
                    obj["ck_nt"] = 0;
                    obj["ck"] = 0;
                    CellChangedCalculator.Tien_nt0_Changed(row.Cells);
                }
                Sum_ALL();
            }
        }

        /// <summary>
        /// Gets newly attached documents for this voucher's stt_rec and voucher type. Their ids and
        /// file names are joined to those already stored on the header row, and a null result
        /// leaves the header unchanged.
        /// </summary>
        void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ct_stt_rec = drv["stt_rec"].ToString();
            var doc = Smdmdoc.Doc.GetFiles(ct_stt_rec, StartupBase.Ma_ct);
            if (doc == null)
                return;
            string File_Ids = drv["doc_ids"].ToString().Trim();
            string File_Names = drv["doc_files"].ToString().Trim();

            File_Ids = Smdmdoc.Doc.Concat(File_Ids, doc.Doc_Ids);
            File_Names = Smdmdoc.Doc.Concat(File_Names, doc.Doc_FileNames);

            drv["doc_ids"] = File_Ids;
            drv["doc_files"] = File_Names;
        }

        /// <summary>
        /// Applies a DEL or COPY request to the records selected in the given grid, and ignores any
        /// other action name. It does nothing when no grid is given or nothing is selected.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null)
                return;
            DataRecord[] drs = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (drs.Length == 0)
                return;

            // The column name passed to the helpers is loai_hd for the grid named GrdCtgt and
            // ma_vt for any other grid.
            string am = "ma_vt";
            if (grd.Name == "GrdCtgt")
                am = "loai_hd";

            switch (action)
            {
                case "DEL":
                    DelMultiRecord(drs, grd as DataGridView, am);
                    break;
                case "COPY":
                    CopyMultiRecord(drs, grd as DataGridView, am);
                    break;
            }
        }
    }
}
