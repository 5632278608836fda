/*
 * Drives the header fields of a voucher form and its posting step, working on
 * StartUpTrans.DsTrans, where table 0 holds the single master row, table 1 the detail lines shown
 * in GrdCt and table 2 the rows shown in GrdCtgt. Post runs a configurable stored procedure for
 * the record, then UpdateStatusHdm runs a recalculation procedure for every distinct ma_hdm_i
 * found in the detail lines. Focus handlers on the currency, customer, account, date, series and
 * rate fields copy lookup rows into the master row and fill dependent fields. Most paths end in
 * TyGiaValueChange, which reprices every detail line at the current rates, reconciles rounding
 * against voucher totals, updates GrdCtgt amounts and then calls Sum_ALL. The handlers check
 * FormTrans.currActionTask and IsInEditMode, so most of them change data only while the voucher is
 * being edited.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using static DalnoLio.Sys.Data;
using SmVcLib4;
using ZalsaNex;
using SmErrorLib;

namespace POCTPNB
{
    public partial class FrmPoctpnb : FormTrans
    {
        //-------------------------------------------------------------------------------------

        [ThreadStatic]
        private static string postStt_rec;
        private void Post()
        {
            VoucherAction.Posting();
            string strSqlCommand = "exec [dbo].{0} @stt_rec";
            // The procedure name comes from the third entry of Post_store only when the array has
            // more than two entries; otherwise the fixed [POCTPNB-Post] procedure is used.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length>2)
            {
                strSqlCommand = string.Format(strSqlCommand, StartUpTrans.Post_store[2]);
            }
            else
            {
                strSqlCommand = string.Format(strSqlCommand, "[POCTPNB-Post]");
            }
            var sqlcomm = new System.Data.SqlClient.SqlCommand(strSqlCommand);
            sqlcomm.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = postStt_rec;
            DalnoLio.Sql.ExcuteNonQuery(sqlcomm);
            UpdateStatusHdm();
            VoucherAction.Posted();
        }

        private void UpdateStatusHdm()
        {
            string ma_hdm = Getma_hdm(StartUpTrans.DsTrans);
            // With no codes in the detail lines the recalculation procedure is not called at all.
            if (ma_hdm == "") return;
            var sqlcomm = new System.Data.SqlClient.SqlCommand("exec [dbo].[POHDKB1_AutoRecal] @ma_hdm");
            // The parameter is the comma-joined list from Getma_hdm, so one call covers every code
            // on the voucher.
            sqlcomm.Parameters.Add("@ma_hdm", System.Data.SqlDbType.VarChar).Value = Getma_hdm(StartUpTrans.DsTrans);
            DalnoLio.Sql.ExcuteNonQuery(sqlcomm);
        }

        private string Getma_hdm(DataSet ds)
        {
            // Reads only the rows visible through table 1's DefaultView, trims each ma_hdm_i,
            // drops blanks and removes duplicates. Example: " A1", "A1", "" and "B2" give "A1,B2".
            var ma_hdm = ds.Tables[1].DefaultView.ToTable().Rows.Cast<DataRow>().Select(x => x["ma_hdm_i"].ToString().Trim()).Where(x => x != "").Distinct();
            if (ma_hdm.Count() == 0) return "";
            return string.Join(",", ma_hdm.ToArray());
        }

        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing is updated until the Voucher_Ma_nt0 holder exists; the rest runs only when
            // the currency combo reports a change.
            if (Voucher_Ma_nt0 == null) return;
            if (cbMa_nt.IsDataChanged)
            {
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value is true when the master currency equals the M_MA_NT0 option, which other
                // handlers use to skip rate fields.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(DalnoLio.Sys.Option.M_MA_NT0);
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                if (cbMa_nt.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                    // The base currency forces both rates, on the controls and in the master row,
                    // to 1; any other currency takes a single rate from Dmnt.GetRates for the
                    // voucher date and puts it in both rate fields.
                    if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(DalnoLio.Sys.Option.M_MA_NT0.Trim()))
                    {
                        txtTy_gia.Value = txtTy_gia_hq.Value = 1;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hq"] = 1;
                    }
                    else
                        txtTy_gia.Value =
                        txtTy_gia_hq.Value = DalnoLio.Sys.Data.Dmnt.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                // Repricing runs whenever the currency changed, even when the combo returned no
                // lookup row.
                TyGiaValueChange();

            }
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            // All copying below needs a selected customer row; without one the master fields keep
            // their values.
            if (txtMa_kh.RowResult == null) return;
            txtMa_kh.SearchInit();

            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
            if (txtMa_kh.IsDataChanged)
            {
                // With M_ong_ba "0" the contact name is always replaced by the customer's doi_tac;
                // with any other setting it is filled only when empty.
                if (StartUpTrans.M_ong_ba == "0")
                    txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                else
                {
                    if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                }

                // The name field stays editable when M_ong_ba is "1" or when the customer has no
                // doi_tac to supply.
                CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim());

            }
            // A value already typed in txtMa_nx wins; only an empty field takes the customer's tk
            // account.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] = string.IsNullOrEmpty(txtMa_nx.Text.Trim()) ? txtMa_kh.RowResult["tk"].ToString().Trim() : txtMa_nx.Text.Trim();
            // A customer without an address leaves the address field focusable, and clears it only
            // when the customer changed. Otherwise the address is copied and txtDia_chi_GotFocus
            // will tab past the field.
            if (string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
            {
                if (txtMa_kh.IsDataChanged) { txtDia_chi.Clear();   }
                txtDiaChiFocusable = true;
            }
            else
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                txtDiaChiFocusable = false;
            }

            loaddataDu13();

            // ma_thck and han_tt are pushed only for a newly chosen customer that has a non-empty
            // ma_thck; they go to the master row and to every GrdCtgt record.
            if (!txtMa_kh.IsDataChanged) return;
            var ma_thck = txtMa_kh.RowResult["ma_thck"].ToString().Trim();
            var han_tt = txtMa_kh.RowResult["han_tt"];
            if (!string.IsNullOrEmpty(ma_thck))
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thck"] = ma_thck;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] = han_tt;
                foreach (Infragistics.Windows.DataPresenter.DataRecord r in GrdCtgt.Records)
                {
                    r.Cells["ma_thck"].Value = ma_thck;
                    r.Cells["han_tt"].Value = han_tt;
                }
            }
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!txtDiaChiFocusable)
            {
                // Turning off IsTabStop and sending a Tab moves focus to the next control;
                // IsTabStop stays false afterwards.
                txtDia_chi.IsTabStop = false;
                DalnoLio.Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_nx.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_tk"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_tk2"].ToString();

                // Only table 2 rows with loai_hd "2" or "3" and a blank tk_du receive the account;
                // filled tk_du values are kept.
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[2].DefaultView)
                {
                    if (((r["loai_hd"]).ToString().Trim() == "2" || r["loai_hd"].ToString().Trim() == "3")
                        && r["tk_du"].ToString().Trim() == "") r["tk_du"] = txtMa_nx.Text;
                }
            }
            loaddataDu13();
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // Viewing or an idle form never triggers repricing.
            if (FormTrans.currActionTask == SmDefine.ActionTask.View || FormTrans.currActionTask == SmDefine.ActionTask.None) return;

            // Repricing runs only when the rate actually differs from its value before editing.
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                TyGiaValueChange();
            }
        }

        private void txtTy_gia_hq_GotFocus(object sender, RoutedEventArgs e)
        {
            // For the base currency this rate is fixed at 1, so focus is passed on with a Tab
            // instead of stopping here.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(txtTy_gia_hq, KeyboardNavigationMode.Continue);
                DalnoLio.Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void txtTy_gia_hq_LostFocus(object sender, RoutedEventArgs e)
        {
            if (FormTrans.currActionTask == SmDefine.ActionTask.View || FormTrans.currActionTask == SmDefine.ActionTask.None) return;

            if (txtTy_gia_hq.OldValue != txtTy_gia_hq.nValue)
            {
                TyGiaValueChange();
            }
        }

        /// <summary>
        /// Recomputes local amounts from foreign ones at ty_gia (price, amount, discount, pthq
        /// fields) and ty_gia_hq (gia1, tien1), derives nk, db, gia, gia2, tien and tien2 per line,
        /// corrects rounding on one line, then updates GrdCtgt and the totals.
        /// </summary>
        public void TyGiaValueChange()
        {
            // The base currency always forces rate 1, and an empty rate becomes 0; both happen
            // before the guards below.
            txtTy_gia.Value = cbMa_nt.Text.Trim() == DalnoLio.StartupBase.M_MA_NT0 ? 1 : txtTy_gia.Value;
            if (string.IsNullOrEmpty(txtTy_gia.Text.ToString())) txtTy_gia.Value = 0;
            try
            {
                // Exits during load, outside edit mode, on a null or zero rate, and for the base
                // currency when amounts are entered by hand (ChkSuaTien).
                if (FormTrans.currActionTask == SmDefine.ActionTask.Load) return;
                if (IsInEditMode.Value == false) return;
                if (txtTy_gia.Value == null || txtTy_gia.Value == DBNull.Value || txtTy_gia.nValue==0) return;
                if (cbMa_nt.Text.Trim() == DalnoLio.StartupBase.M_MA_NT0 && (bool)ChkSuaTien.IsChecked) return;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"] = 0;
                decimal tien_nt = 0, tien = 0, gia_nt = 0, gia = 0, so_luong = 0, t_thue_nt = 0, ck_nt=0,ck=0, gia_nt_pthq = 0, gia_pthq=0,tien_nt_pthq=0, tien_pthq=0,
                    gia1=0,tien1=0;
                int sua_gia = 0;
                decimal ty_gia = txtTy_gia.nValue;
                decimal ty_gia_hq = txtTy_gia_hq.nValue;
                decimal thue_nt = txtT_Tien_nt1.nValue;
                decimal pthq_nt = txttong_pthq_nt.nValue;
                // Groups non-blank detail lines by stt_rec and sums tien_nt0 and ck_nt per group;
                // only the first group, tm[0], feeds the totals below.
                var tm = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Where(a => a["ma_vt"].ToString().Trim() != "")
                    .GroupBy(b => b["stt_rec"])
                    .Select(c => new {
                        tien_nt0 = c.Sum(d => ToDec(d["tien_nt0"])),
                        ck_nt = c.Sum(d => ToDec(d["ck_nt"])),
                    }).ToArray();
                decimal stien = 0, sck = 0, stien1 = 0, tienck = 0, tnck = 0, t_tien1 = 0;
                if (tm.Length > 0)
                {
                    // stien, sck and stien1 are the whole-voucher totals converted in one rounding
                    // step; per-line sums are later forced to match them.
                    stien = LorlaNor.SysFunc.Round(tm[0].tien_nt0 * ty_gia, StartUpTrans.M_ROUND);
                    sck = LorlaNor.SysFunc.Round(tm[0].ck_nt * ty_gia, StartUpTrans.M_ROUND);
                    stien1 = LorlaNor.SysFunc.Round((tm[0].tien_nt0 + pthq_nt - tm[0].ck_nt) * ty_gia_hq, StartUpTrans.M_ROUND);
                }
                DataRowView rmaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // txttong_pthq is recomputed only while the master row's sua_tien is 0.
                if (ToInt(rmaster["sua_tien"]) == 0)
                {
                    txttong_pthq.Value = LorlaNor.SysFunc.Round(pthq_nt * ty_gia, StartUpTrans.M_ROUND); ;
                }
                // The loop runs only when the grid has records and the first row of the table's
                // DefaultView has a ma_vt.
                if (GrdCt.Records.Count > 0 && (GrdCt.DataSource as DataView).Table.DefaultView[0]["ma_vt"] != DBNull.Value)
                {
                    for (int i = 0; i < GrdCt.Records.Count; i++)
                    {
                        // Lines whose tien_nt0 is DBNull are skipped and keep every stored value.
                        if ((GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tien_nt0"].Value != DBNull.Value)
                        {
                            var r2 = (GrdCt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord);
                            var r1 = r2.DataItem as DataRowView;
                            so_luong = ToDec(r2.Cells["so_luong"].Value);
                            gia_nt = ToDec(r2.Cells["gia_nt0"].Value);
                            ck_nt = ToDec(r1["ck_nt"]);
                            ck = ToDec(r1["ck"]);
                            sua_gia = ToInt(r2.Cells["sua_gia"].Value);
                            tien_nt = ToDec(r2.Cells["tien_nt0"].Value);
                            tien = ToDec(r2.Cells["tien0"].Value);
                            gia = ToDec(r2.Cells["gia0"].Value);
                            gia1 = ToDec(r2.Cells["gia1"].Value);
                            tien1 = ToDec(r2.Cells["tien1"].Value);

                            decimal tien_sau_ck = ToDec(r2.Cells["tien_sau_ck"].Value);
                            gia_nt_pthq = ToDec(r1["pthq_nt"]);
                            gia_pthq = ToDec(r1["pthq"]);
                            tien_nt_pthq = ToDec(r1["gia_gom_pthq_nt"]);
                            tien_pthq = ToDec(r1["gia_gom_pthq"]);
                            decimal tien_nt_gom_pthq = ToDec(r1["tien_gom_pthq_nt"]);
                            decimal tien_gom_pthq = ToDec(r1["tien_gom_pthq"]);

                            // Each product is written back only when it is non-zero, so a zero
                            // price or quantity leaves the stored value. tien_nt0 is recomputed
                            // only when hand entry is off.
                            if (so_luong * gia_nt != 0 && !(bool)ChkSuaTien.IsChecked) r1["tien_nt0"] = tien_nt = LorlaNor.SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
                            if (ty_gia * gia_nt != 0) r1["gia0"] = gia = LorlaNor.SysFunc.Round(ty_gia * gia_nt, StartUpTrans.M_ROUND_GIA);
                            if (ty_gia * tien_nt != 0) r1["tien0"] = tien = LorlaNor.SysFunc.Round(ty_gia * tien_nt, StartUpTrans.M_ROUND);
                            if (ty_gia * ck_nt != 0) r1["ck"] = ck = LorlaNor.SysFunc.Round(ty_gia * ck_nt, StartUpTrans.M_ROUND);

                            if (ty_gia * gia_nt_pthq != 0) r1["pthq"] = gia_pthq = LorlaNor.SysFunc.Round(ty_gia * gia_nt_pthq, StartUpTrans.M_ROUND);
                            if (ty_gia * tien_nt_pthq != 0) r1["gia_gom_pthq"] = tien_pthq = LorlaNor.SysFunc.Round(ty_gia * tien_nt_pthq, StartUpTrans.M_ROUND_GIA);
                            if (ty_gia * tien_nt_gom_pthq != 0) r1["tien_gom_pthq"] = tien_gom_pthq = LorlaNor.SysFunc.Round(ty_gia * tien_nt_gom_pthq, StartUpTrans.M_ROUND);

                            // tien_sau_ck is always refreshed; tienck and tnck collect per-line
                            // sums for the rounding correction.
                            r1["tien_sau_ck"] = tien_sau_ck = tien - ck;
                            tienck += tien; tnck += ck; 

                            // Lines with sua_gia 0 get gia1 and tien1 recomputed at ty_gia_hq;
                            // lines with sua_gia set keep their values but still add to t_tien1.
                            if (sua_gia == 0)
                            {
                                r1["gia1"] = gia1 = LorlaNor.SysFunc.Round(tien_nt_pthq * ty_gia_hq, StartUpTrans.M_ROUND_GIA);
                                r1["tien1"] = tien1 = LorlaNor.SysFunc.Round((tien_nt + gia_nt_pthq - ck_nt) * ty_gia_hq, StartUpTrans.M_ROUND);
                                t_tien1 += tien1;
                                // With hand entry on, a foreign currency and no foreign pthq,
                                // tien1 adds the local pthq instead. Example: tien_nt 100, ck_nt
                                // 0, ty_gia_hq 2, gia_pthq 10, rounding to 0 decimals gives 210,
                                // and with so_luong 5 gia1 gains 2.
                                if ((bool)ChkSuaTien.IsChecked && cbMa_nt.Text.Trim() != DalnoLio.StartupBase.M_MA_NT0)
                                {
                                    if (gia_nt_pthq == 0)
                                    {
                                        decimal new_gia1 = LorlaNor.SysFunc.Round(tien_nt_pthq * ty_gia_hq, StartUpTrans.M_ROUND_GIA);
                                        decimal new_tien1 = LorlaNor.SysFunc.Round((tien_nt - ck_nt) * ty_gia_hq, StartUpTrans.M_ROUND) + gia_pthq;
                                        new_gia1 += so_luong == 0 ? 0 : (gia_pthq / so_luong);
                                        r1["gia1"] = gia1 = new_gia1;
                                        r1["tien1"] = tien1 = new_tien1;
                                    }
                                }
                            }
                            else t_tien1 += tien1;
                            decimal nk = 0;
                            decimal db = 0;
                            // nk is tien1 × ts_nk / 100 and db is (tien1 + nk) × ts_db / 100.
                            // Example: tien1 1000, ts_nk 10, ts_db 5 give nk 100 and db 55. Lines
                            // with sua_gia set keep stored nk and db.
                            if (sua_gia == 0)
                            {
                                decimal ts_nk = ToDec(r1["ts_nk"]);
                                decimal ts_db = ToDec(r1["ts_db"]);
                                r1["nk"] = nk = LorlaNor.SysFunc.Round(tien1 * ts_nk / 100, StartUpTrans.M_ROUND);
                                r1["db"] = db = LorlaNor.SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);
                            }
                            else
                            {
                                nk = ToDec(r1["nk"]);
                                db = ToDec(r1["db"]);
                            }
                            decimal cp = ToDec(r1["cp"]);
                            decimal bvmt = ToDec(r1["thue_bvmt"]);
                            // A zero quantity avoids division: gia2 and gia both take gia_gom_pthq
                            // unchanged.
                            if (so_luong == 0) r1["gia2"] = r1["gia"] = tien_pthq;
                            else
                            {
                                r1["gia2"] = tien_pthq + LorlaNor.SysFunc.Round((nk + db + bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);                                
                                r1["gia"] = LorlaNor.SysFunc.Round((tien_sau_ck + gia_pthq + db + nk + bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
                            }
                            // tien adds cp, pthq, bvmt tax, nk and db to the local amount, net of
                            // discount; tien2 is the same without cp.
                            r1["tien"] = cp + gia_pthq + bvmt + tien + nk + db - ck;
                            r1["tien2"] = tien_sau_ck + gia_pthq + db + nk + bvmt;
                        }
                    }
                    // The first non-blank line with a non-zero tien_nt0 absorbs the gap between
                    // voucher totals and per-line sums. Example: two lines of 1.3 at rate 1,
                    // rounded to 0 decimals, give 1 + 1 = 2 while the total gives 3, so that
                    // line's tien0 gains 1.
                    var r = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["ma_vt"].ToString().Trim() != "" && ToDec(x["tien_nt0"]) != 0);
                    if (r != null && (stien - tienck != 0 || sck - tnck != 0))
                    {
                        r["tien0"] = ToDec(r["tien0"]) + stien - tienck;
                        r["ck"] = ToDec(r["ck"]) + sck - tnck;
                        r["tien_sau_ck"] = ToDec(r["tien_sau_ck"]) + stien - tienck - (sck - tnck);
                        // tien1 on that line is corrected only when its sua_gia is 0; tien and
                        // tien2 are then rebuilt from the row's stored parts.
                        if (ToInt(r["sua_gia"]) == 0) r["tien1"] = ToDec(r["tien1"]) + stien1 - t_tien1;
                        r["tien"] = ToDec(r["cp"]) + ToDec(r["pthq"]) + ToDec(r["thue_bvmt"]) + ToDec(r["tien0"]) + ToDec(r["nk"]) + ToDec(r["db"]) - ToDec(r["ck"]);
                        r["tien2"] = ToDec(r["tien_sau_ck"]) + ToDec(r["pthq"]) + ToDec(r["db"]) + ToDec(r["nk"]) + ToDec(r["thue_bvmt"]);
                    }

                    if (GrdCtgt.Records.Count > 0)
                    {
                        for (int i = 0; i < GrdCtgt.Records.Count; i++)
                        {
                            var r2 = (GrdCtgt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord);
                            var r1 = r2.DataItem as DataRowView;
                            // Type "1" rows convert t_tien_nt and t_thue_nt at ty_gia when
                            // non-zero and set tien_cn to their local sum, with unreadable values
                            // taken as 0. Type "2" rows copy t_tien into t_tien_nt for the base
                            // currency, else set 0, and zero t_thue_nt. Other types are left as
                            // they are.
                            switch (r1["loai_hd"].ToString().Trim())
                            {
                                case "1":
                                    if (r2.Cells["t_tien_nt"].Value != DBNull.Value)
                                    {
                                        tien_nt = Convert.ToDecimal(r2.Cells["t_tien_nt"].Value);
                                        if (tien_nt != 0) r1["t_tien"] = LorlaNor.SysFunc.Round(ty_gia * tien_nt, StartUpTrans.M_ROUND);
                                    }
                                    if (r2.Cells["t_thue_nt"].Value != DBNull.Value)
                                    {
                                        t_thue_nt = Convert.ToDecimal(r2.Cells["t_thue_nt"].Value);
                                        if (t_thue_nt != 0) r1["t_thue"] = LorlaNor.SysFunc.Round(ty_gia * t_thue_nt, StartUpTrans.M_ROUND);
                                    }
                                    r2.Cells["tien_cn"].Value = ToDec(
                                        r2.Cells["t_tien"].Value.ToString(), 0) +
                                        ToDec(r2.Cells["t_thue"].Value.ToString(), 0);
                                    break;
                                case "2":
                                    if (cbMa_nt.Text.Equals(DalnoLio.Sys.Option.M_MA_NT0))
                                        r2.Cells["t_tien_nt"].Value = r2.Cells["t_tien"].Value;
                                    else r2.Cells["t_tien_nt"].Value = 0;
                                    r2.Cells["t_thue_nt"].Value = 0;
                                    break;
                            }
                        }
                    }
                    // Totals are recomputed only after every line and GrdCtgt row has been
                    // updated.
                    Sum_ALL();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so rows updated before the failure keep
                // their new values.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty document date is replaced by the current date and time.
            if ((object)txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;
            if (!txtNgay_ct.IsFocusWithin)
            {
                // During add, copy or edit, with M_ngay_lct "0", the issue date follows the
                // document date once focus has fully left the field.
                if (FormTrans.currActionTask == SmDefine.ActionTask.Add || FormTrans.currActionTask == SmDefine.ActionTask.Copy || FormTrans.currActionTask == SmDefine.ActionTask.Edit)
                    if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
            }
        }

        private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
        {
            // With M_ngay_lct "0" the issue date is overwritten from the document date on every
            // entry; otherwise it is filled only when empty.
            if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
            else
            {
                if (string.IsNullOrEmpty(txtngay_lct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
            }
        }

        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
            {
                if (FormTrans.currActionTask == SmDefine.ActionTask.Edit || FormTrans.currActionTask == SmDefine.ActionTask.Add || FormTrans.currActionTask == SmDefine.ActionTask.Copy)
                    if (!txtNgay_ct.dValue.Date.Equals(txtngay_lct.dValue.Date))
                    {
                        DalnoLio.ExMessageBox.Show(745, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
            }
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing changes outside edit mode or when focus goes to a ToolBarButton, so toolbar
            // clicks do not renumber the voucher.
            if (IsInEditMode.Value == false || (e != null && e.NewFocus != null && e.NewFocus.GetType().Equals(typeof(ToolBarButton)))) return;
            if (txtMa_qs.Text.Trim() == "") return;
            // A new number is drawn with GetNext when the number is empty or the series changed;
            // otherwise GetUpdate reworks the current number for the date and series.
            if (txtSo_ct.Text.Trim() == "" || txtMa_qs.IsDataChanged)
                txtSo_ct.Text = LandeVia.Soct.GetNext(txtNgay_ct.dValue, txtMa_qs.RowResult);
            else
                txtSo_ct.Text = LandeVia.Soct.GetUpdate(txtNgay_ct.dValue, txtMa_qs.RowResult, txtSo_ct.Text);
        }

        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            DataTable Table = null;
            // The length limit is read from the so_ct column of v_PH71 each time the field gains
            // focus.
            Table = ListFunc.GetSqlTableFieldList("v_PH71");
            txtSo_ct.MaxLength = ListFunc.GetLengthColumn(Table, "so_ct");
        }
    }
}
