/*
 * Shares the header's customs charge totals (t_pthq, t_pthq_nt) across the detail rows of
 * StartUpTrans.DsTrans. It then recomputes each row's derived prices and amounts, and holds the
 * form's LostFocus, button and grid edit handlers that start these steps. Pb_Pthq shares the total
 * by amount or by quantity and runs OnPthq_ntChanged on every row to rebuild gia_gom_pthq, tien1,
 * nk, db, gia and tien2. It then puts any rounding residue on the first goods row, refreshes that
 * row through UpdateAfterPthqChanged, and calls Sum_ALL. Pb_Pthq, OnPthq_ntChanged and
 * UpdateAfterPthqChanged read header fields such as ty_gia, ty_gia_hq, ma_nt and sua_tien from the
 * first row of Tables[0].DefaultView, so that row must exist before they run. Rows whose loai_vt
 * passes StartUp.IsLoai7181 get no share.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmVcLib4;
using SmErrorLib;
using DalnoLio;
using System.Data;
using System.IO.IsolatedStorage;
using LorlaNor;

using SmDefine;
using ArapLib;
using Data = DalnoLio.Sys.Data;

namespace POCTPNB
{
    /// <summary>
    /// Phiếu mua hàng nhập kho
    /// </summary>
    public partial class FrmPoctpnb
    {
        #region -------------------Tính pthq -----------------------------------
        /// <summary>
        /// Only loai_pthq 1 (share by amount) and 2 (share by quantity) allocate anything; any
        /// other value just runs Sum_ALL at the end.
        /// </summary>
        private void Pb_Pthq()
        {
            // With no detail rows in the view there is nothing to share, and returning here also
            // skips Sum_ALL.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                return;
            DataRowView r_order = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal tien0 = 0;
            decimal tien_nt0 = 0;
            decimal ck = 0;
            decimal ck_nt = 0;
            decimal tong_pthq = 0;
            decimal tong_pthq_nt = 0;
            decimal tong_tien_gom_pthq = 0;
            decimal tong_tien_gom_pthq_nt = 0;
            decimal t_pthq_nt = Data.ToDec(r_order["t_pthq_nt"]);
            decimal t_pthq = Data.ToDec(r_order["t_pthq"]);
            decimal ty_gia = Data.ToDec(r_order["ty_gia"]);
            decimal ty_gia_hq = Data.ToDec(r_order["ty_gia_hq"]);
            int loai_pthq = Data.ToInt(r_order["loai_pthq"]);

            decimal pthq = 0;
            decimal pthq_nt = 0;
            decimal tong_tien_gom_len1 = 0;
            decimal tong_tien_gom_len1_nt = 0;
            decimal v_tien_gom_len1 = 0;
            decimal v_tien_gom_len1_nt = 0;
            decimal sum_so_luong = 0;


            #region gán giá trị sum tien gốc, ck cho từng sct

            // Sums tien0, tien_nt0, ck and ck_nt over rows that fail IsLoai7181, grouped by
            // stt_rec; only the first group, VSum[0], is read below, and it is the base the shares
            // are taken from.
            var VSum = (from y in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                        where !StartUp.IsLoai7181(y["loai_vt"].ToString().Trim())
                        group y by y["stt_rec"] into x
                        select new
                        {
                            tien0 = x.Sum(s => Data.ToDec(s["tien0"], 0)),
                            tien_nt0 = x.Sum(s => Data.ToDec(s["tien_nt0"], 0)),
                            ck = x.Sum(s => Data.ToDec(s["ck"], 0)),
                            ck_nt = x.Sum(s => Data.ToDec(s["ck_nt"], 0))
                        }).ToArray();
            // If every row passes IsLoai7181 the array is empty, the sums stay 0, and the
            // amount-based shares below all become 0.
            if (VSum.Length > 0)
            {
                // v_tien_gom_len1_nt becomes the expected tien1 total for the goods rows:
                // (tien_nt0 - ck_nt + t_pthq_nt) * ty_gia_hq, rounded. The loops then remove rows
                // with sua_gia set, because OnPthq_ntChanged adds tien1 to v_tien_gom_len1 only
                // for rows with sua_gia 0.
                tien0 = VSum[0].tien0;
                tien_nt0 = VSum[0].tien_nt0;
                ck = VSum[0].ck;
                ck_nt = VSum[0].ck_nt;

                //tính thêm 
                v_tien_gom_len1_nt = SysFunc.Round((tien_nt0 - ck_nt + t_pthq_nt)*ty_gia_hq,StartUpTrans.M_ROUND);
            }
            #endregion

            // Expected totals of tien_gom_pthq_nt and tien_gom_pthq over the goods rows; the
            // residue check compares them with the sums the loops collect.
            tong_tien_gom_pthq_nt = tien_nt0 - ck_nt + t_pthq_nt;
            tong_tien_gom_pthq = tien0 - ck + t_pthq;

            switch (loai_pthq)
            {
                case 1:
                    foreach (DataRowView x in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        var tien_nt0_ct = Data.ToDec(x["tien_nt0"]);
                        var tien0_ct = Data.ToDec(x["tien0"]);
                        var ck_nt_ct = Data.ToDec(x["ck_nt"]);
                        var ck_ct = Data.ToDec(x["ck"]);
                        if (StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                        {
                            x["pthq_nt"] = x["pthq"] = pthq_nt = pthq = 0;
                        }
                        else
                        {
                            // Share in proportion to the row's own amount: with t_pthq_nt 100 and
                            // goods rows of tien_nt0 30 and 70, the rows get 30 and 70. The
                            // foreign and local shares are rounded separately, and a zero base
                            // total gives a zero share.
                            x["pthq_nt"] = pthq_nt = (tien_nt0 == 0) ? 0 : SysFunc.Round(tien_nt0_ct/tien_nt0*t_pthq_nt, StartUpTrans.M_ROUND_NT);
                            x["pthq"] = pthq = (tien0 == 0) ? 0 : SysFunc.Round(tien0_ct/tien0*t_pthq, StartUpTrans.M_ROUND);
                        }
                        // Amount less discount plus share; OnPthq_ntChanged writes this again with
                        // the pthq it finally stores.
                        x["tien_gom_pthq_nt"] = tien_nt0_ct - ck_nt_ct + pthq_nt;
                        x["tien_gom_pthq"] = tien0_ct - ck_ct + pthq;

                        // cal_pthq is false so the share just set in pthq is not replaced by
                        // pthq_nt * ty_gia. For goods lines the call adds the row's tien1 to
                        // v_tien_gom_len1 only when sua_gia is 0.
                        if (StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                            OnPthq_ntChanged(x, false);
                        else
                            OnPthq_ntChanged(x, false, ref v_tien_gom_len1);

                        // The row is read again because in base currency OnPthq_ntChanged
                        // overwrites pthq with pthq_nt, and the totals must match what is stored.
                        pthq_nt = Data.ToDec(x["pthq_nt"]);
                        pthq = Data.ToDec(x["pthq"]);
                        tong_pthq += pthq;
                        tong_pthq_nt += pthq_nt;
                        // Only goods rows count here, since the expected totals were built from
                        // goods rows alone.
                        if (!StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                        {
                            tong_tien_gom_len1_nt += Data.ToDec(x["tien_gom_pthq_nt"]);
                            tong_tien_gom_len1 += Data.ToDec(x["tien_gom_pthq"]);
                            // A row with sua_gia set keeps its own tien1 and is not added to
                            // v_tien_gom_len1, so its share is taken out of the expected total
                            // too; otherwise the residue would land on the first row.
                            if (Data.ToInt(x["sua_gia"]) != 0)
                                v_tien_gom_len1_nt -= SysFunc.Round((tien_nt0_ct - ck_nt_ct + pthq_nt) * ty_gia_hq, StartUpTrans.M_ROUND);
                        }
                    }
                    break;
                case 2:
                    // Quantity base over goods rows only; rows that pass IsLoai7181 neither add to
                    // it nor receive a share.
                    sum_so_luong = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(a=>!StartUp.IsLoai7181(a["loai_vt"].ToString().Trim())).Sum(x => Data.ToDec(x["so_luong"], 0));
                    foreach (DataRowView x in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        var tien_nt0_ct = Data.ToDec(x["tien_nt0"]);
                        var tien0_ct = Data.ToDec(x["tien0"]);
                        var ck_nt_ct = Data.ToDec(x["ck_nt"]);
                        var ck_ct = Data.ToDec(x["ck"]);
                        var so_luong_ct = Data.ToDec(x["so_luong"].ToString(), 0);
                        // A total quantity of 0 gives every row a zero share, so the residue step
                        // below moves the whole t_pthq and t_pthq_nt onto the first goods row.
                        if (sum_so_luong == 0 || StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                        {
                            x["pthq_nt"] = x["pthq"] = pthq_nt = pthq = 0; 
                        }
                        else
                        {
                            // Example: goods rows with so_luong 2 and 3 and t_pthq_nt 50 get 20
                            // and 30.
                            x["pthq_nt"] = pthq_nt = (sum_so_luong == 0) ? 0 : SysFunc.Round(so_luong_ct / sum_so_luong * t_pthq_nt, StartUpTrans.M_ROUND_NT);
                            x["pthq"] = pthq = (sum_so_luong == 0) ? 0 : SysFunc.Round(so_luong_ct / sum_so_luong * t_pthq, StartUpTrans.M_ROUND);
                        }

                        x["tien_gom_pthq_nt"] = tien_nt0_ct - ck_nt_ct + pthq_nt;
                        x["tien_gom_pthq"] = tien0_ct - ck_ct + pthq;

                        if (StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                            OnPthq_ntChanged(x, false);
                        else
                            OnPthq_ntChanged(x, false,ref v_tien_gom_len1);

                        pthq_nt = Data.ToDec(x["pthq_nt"]);
                        pthq = Data.ToDec(x["pthq"]);
                        tong_pthq += pthq;
                        tong_pthq_nt += pthq_nt;
                        if (!StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()))
                        {
                            tong_tien_gom_len1_nt += Data.ToDec(x["tien_gom_pthq_nt"]);
                            tong_tien_gom_len1 += Data.ToDec(x["tien_gom_pthq"]);
                            if (Data.ToInt(x["sua_gia"]) != 0)
                                v_tien_gom_len1_nt -= SysFunc.Round((tien_nt0_ct - ck_nt_ct + pthq_nt) * ty_gia_hq, StartUpTrans.M_ROUND);
                        }

                    }
                    break;
            }

            // sửa sai lệch
            if (loai_pthq == 1 || loai_pthq == 2)
            {
                // lấy dòng hàng hóa đầu tiên, dòng 1 có thể là dòng phí vận chuyển nên có thể null
                var r_dau_tien = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().FirstOrDefault(x=>!StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()));
                // Example with rounding to whole units: t_pthq 100 over three equal rows gives 33
                // each, a total of 99, and the missing 1 is added to the first goods row, which
                // becomes 34. tien1 takes the gap between v_tien_gom_len1_nt and v_tien_gom_len1
                // the same way.
                if (r_dau_tien != null)
                {
                    //sai lệnh pthq_nt
                    if ((t_pthq_nt - tong_pthq_nt) != 0 || (t_pthq - tong_pthq) != 0 || (tong_tien_gom_pthq_nt - tong_tien_gom_len1_nt) != 0 || (tong_tien_gom_pthq - tong_tien_gom_len1) != 0 || (v_tien_gom_len1_nt - v_tien_gom_len1) != 0)
                    {
                        // All five differences are added together, including the zero ones. The
                        // row is then refreshed by UpdateAfterPthqChanged, which keeps these
                        // adjusted pthq, tien_gom_pthq and tien1 values rather than sharing them
                        // out again.
                        r_dau_tien["pthq_nt"] = pthq_nt = Decimal.Parse(r_dau_tien["pthq_nt"].ToString()) + (t_pthq_nt - tong_pthq_nt);
                        r_dau_tien["pthq"] = pthq = Decimal.Parse(r_dau_tien["pthq"].ToString()) + (t_pthq - tong_pthq);
                        r_dau_tien["tien_gom_pthq_nt"] =Data.ToDec(r_dau_tien["tien_gom_pthq_nt"])+(tong_tien_gom_pthq_nt - tong_tien_gom_len1_nt) ;
                        r_dau_tien["tien_gom_pthq"] =Data.ToDec(r_dau_tien["tien_gom_pthq"]) + (tong_tien_gom_pthq - tong_tien_gom_len1);
                        r_dau_tien["tien1"] = Decimal.Parse(r_dau_tien["tien1"].ToString()) + (v_tien_gom_len1_nt - v_tien_gom_len1);
                        UpdateAfterPthqChanged(r_dau_tien);
                    }
                }
            }

            // Runs for every loai_pthq so the header totals follow the changed rows.
            Sum_ALL();
        }

        #endregion

        #region -------- Gia + Tien tại mỗi Detail ----------------

        /// <summary>
        /// Passes cal_pthq true, so in foreign currency with sua_tien 0 pthq is rebuilt as pthq_nt
        /// * ty_gia.
        /// </summary>
        private void OnPthq_ntChanged(DataRowView r)//[dmvt].[loai_vt]
        {
            OnPthq_ntChanged(r, true);
        }

        /// <summary>
        /// For callers that do not need the running tien1 total; it goes into a local that is
        /// discarded.
        /// </summary>
        private void OnPthq_ntChanged(DataRowView r,bool cal_pthq)
        {
            decimal tmp =0;
            OnPthq_ntChanged(r, cal_pthq, ref tmp);
        }

        /// <summary>
        /// Rebuilds one row's derived fields from its pthq_nt and pthq. tong_tien1 receives the
        /// row's tien1 only when sua_gia is 0; otherwise it is left unchanged.
        /// </summary>
        private void OnPthq_ntChanged(DataRowView r, bool cal_pthq, ref decimal tong_tien1)
        {
            DataRowView r_order = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal so_luong = Data.ToDec(r["so_luong"]);
            decimal gia0 = Data.ToDec(r["gia0"]);
            decimal gia_nt0 = Data.ToDec(r["gia_nt0"]);
            decimal gia1 = Data.ToDec(r["gia1"]);
            decimal tien0 = Data.ToDec(r["tien0"]);
            decimal tien_nt0 = Data.ToDec(r["tien_nt0"]);
            decimal tien1 = Data.ToDec(r["tien1"]);
            decimal tien_sau_ck = Data.ToDec(r["tien_sau_ck"]);
            decimal nk = Data.ToDec(r["nk"]);
            decimal db = Data.ToDec(r["db"]);
            decimal ck = Data.ToDec(r["ck"]);
            decimal ck_nt = Data.ToDec(r["ck_nt"]);
            int sua_gia = Data.ToInt(r["sua_gia"]);
            decimal ts_nk = Data.ToDec(r["ts_nk"]);
            decimal ts_db = Data.ToDec(r["ts_db"]);
            decimal cp = Data.ToDec(r["cp"]);
            decimal pthq_nt = Data.ToDec(r["pthq_nt"]);
            decimal pthq = Data.ToDec(r["pthq"]);
            decimal ty_gia = Data.ToDec(r_order["ty_gia"]);
            decimal ty_gia_hq = Data.ToDec(r_order["ty_gia_hq"]);
            decimal thue_bvmt = Data.ToDec(r["thue_bvmt"]);
            int sua_tien = Data.ToInt(r_order["sua_tien"]);
            int co_ck = Data.ToInt(r_order["co_ck"]);
            // gia_gom_pthq_nt spreads (pthq_nt - ck_nt) over the quantity: gia_nt0 10, pthq_nt 20,
            // ck_nt 5 and so_luong 3 give 10 + 5 = 15. With so_luong 0 it is just gia_nt0.
            decimal gia_gom_pthq_nt = 0, gia_gom_pthq=0;
            //-------------------------------------------

            if (so_luong == 0)
                r["gia_gom_pthq_nt"] = (gia_gom_pthq_nt = gia_nt0);
            else
                r["gia_gom_pthq_nt"] = (gia_gom_pthq_nt = (so_luong == 0) ? 0 : gia_nt0 + SysFunc.Round((pthq_nt - ck_nt) / so_luong, StartUpTrans.M_ROUND_GIA_NT));

            // In base currency (ma_nt equal to M_MA_NT0) local and foreign values coincide, so
            // pthq is forced to pthq_nt whatever cal_pthq is.
            if (r_order["ma_nt"].ToString().Equals(DalnoLio.Sys.Option.M_MA_NT0))
            {
                r["pthq"] = pthq=pthq_nt;
                r["gia_gom_pthq"] = gia_gom_pthq = gia_gom_pthq_nt;

            }
            else
            {
                // Local price from the row's own pthq and ck; unlike the foreign price, so_luong 0
                // gives 0 here. When sua_tien is 0 this is replaced just below by converting the
                // foreign price at ty_gia.
                r["gia_gom_pthq"] = gia_gom_pthq = (so_luong == 0) ? 0 : gia0 + SysFunc.Round((pthq-ck) / so_luong,StartUpTrans.M_ROUND_GIA);

                if (sua_tien == 0)
                {
                    if(cal_pthq)
                        r["pthq"] =pthq= SysFunc.Round(pthq_nt * ty_gia, StartUpTrans.M_ROUND);
                    r["gia_gom_pthq"] = gia_gom_pthq = SysFunc.Round(gia_gom_pthq_nt * ty_gia, StartUpTrans.M_ROUND_GIA);
                }

            }

            r["tien_gom_pthq_nt"] = tien_nt0 - ck_nt + pthq_nt;
            r["tien_gom_pthq"] = tien0 - ck + pthq;

            #region
            // With sua_gia 0, gia1, tien1, nk and db are derived at the customs rate ty_gia_hq;
            // otherwise their stored values are kept and feed gia2, gia and tien2 unchanged.
            if (DalnoLio.Sys.Data.ToInt(r["sua_gia"]) == 0)
            {
                r["gia1"] = gia1 = SysFunc.Round(gia_gom_pthq_nt * ty_gia_hq, StartUpTrans.M_ROUND_GIA);

                // Example: tien_nt0 100, pthq_nt 10, ck_nt 10 at ty_gia_hq 2 gives tien1 200.
                // tong_tien1 gets this value before the special case below can replace it.
                r["tien1"] = tien1 = SysFunc.Round((tien_nt0 + pthq_nt - ck_nt) * ty_gia_hq, StartUpTrans.M_ROUND);
                tong_tien1 += tien1;

                //trường hợp đặc biệt kiểm tra bên dưới--

                if (sua_tien == 1 && !r_order["ma_nt"].ToString().Equals(DalnoLio.Sys.Option.M_MA_NT0))
                {
                    // Foreign currency with sua_tien 1 and no pthq_nt: the local pthq is added
                    // after conversion. tien1 becomes converted (tien_nt0 - ck_nt) plus pthq, and
                    // gia1 gains pthq / so_luong without rounding.
                    if (pthq_nt == 0)
                    {
                        var tmp_gia_n1=SysFunc.Round(gia_gom_pthq_nt* ty_gia_hq, StartUpTrans.M_ROUND_GIA);
                        var tmp_tien1 = SysFunc.Round((tien_nt0 - ck_nt) * ty_gia_hq, StartUpTrans.M_ROUND)+pthq;
                        tmp_gia_n1 += (so_luong == 0) ? 0 : pthq / so_luong;
                        r["gia1"] = gia1 = tmp_gia_n1;
                        r["tien1"] = tien1 = tmp_tien1;
                    }
                }


                //end: trường hợp đặc biệt kiểm tra bên dưới--

                r["nk"] = nk = SysFunc.Round((tien1) * ts_nk / 100, StartUpTrans.M_ROUND);
                // nk and db are percentages, db on top of nk: tien1 1000 with ts_nk 10 gives nk
                // 100, and ts_db 20 then gives db (1000 + 100) * 20 / 100 = 220.
                r["db"] = db = SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);
            }
            #endregion


            // gia2 adds nk, db and thue_bvmt per unit to gia_gom_pthq. gia spreads the row's full
            // cost, cp included, over so_luong, while tien2 leaves cp out. With so_luong 0 both
            // prices fall back to gia_gom_pthq.
            if (so_luong == 0)
                r["gia2"] = r["gia"] =gia_gom_pthq;
            else
            {
                r["gia2"] = (so_luong == 0) ? 0 : gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                r["gia"] = (so_luong == 0) ? 0 : SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
            }
            r["tien2"] = tien_sau_ck + pthq + db + nk + thue_bvmt;
        }

        /// <summary>
        /// Refreshes a row after Pb_Pthq has set its pthq, tien_gom_pthq and tien1 directly. Unlike
        /// OnPthq_ntChanged it does not recompute those fields and adds nothing to any total; it
        /// derives gia1, nk, db and the prices from the stored tien1.
        /// </summary>
        private void UpdateAfterPthqChanged(DataRowView r)
        {
            DataRowView r_order = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal so_luong = Data.ToDec(r["so_luong"]);
            decimal gia0 = Data.ToDec(r["gia0"]);
            decimal gia_nt0 = Data.ToDec(r["gia_nt0"]);
            decimal gia1 = Data.ToDec(r["gia1"]);
            decimal tien0 = Data.ToDec(r["tien0"]);
            decimal tien_nt0 = Data.ToDec(r["tien_nt0"]);
            decimal tien1 = Data.ToDec(r["tien1"]);
            decimal tien_sau_ck = Data.ToDec(r["tien_sau_ck"]);
            decimal nk = Data.ToDec(r["nk"]);
            decimal db = Data.ToDec(r["db"]);
            decimal ck = Data.ToDec(r["ck"]);
            decimal ck_nt = Data.ToDec(r["ck_nt"]);
            int sua_gia = Data.ToInt(r["sua_gia"]);
            decimal ts_nk = Data.ToDec(r["ts_nk"]);
            decimal ts_db = Data.ToDec(r["ts_db"]);
            decimal cp = Data.ToDec(r["cp"]);
            decimal pthq_nt = Data.ToDec(r["pthq_nt"]);
            decimal pthq = Data.ToDec(r["pthq"]);
            decimal ty_gia = Data.ToDec(r_order["ty_gia"]);
            decimal ty_gia_hq = Data.ToDec(r_order["ty_gia_hq"]);
            decimal thue_bvmt = Data.ToDec(r["thue_bvmt"]);

            decimal gia_gom_pthq_nt = 0, gia_gom_pthq = 0;
            //-------------------------------------------

            if (so_luong == 0)
                r["gia_gom_pthq_nt"] = (gia_gom_pthq_nt = gia_nt0);
            else
            {
                r["gia_gom_pthq_nt"] = (gia_gom_pthq_nt = (so_luong == 0) ? 0 : gia_nt0 + SysFunc.Round((pthq_nt - ck_nt) / so_luong, StartUpTrans.M_ROUND_GIA_NT));
                // gia1 is taken from tien1 here, so a residue added to tien1 also shows in the
                // unit price; for example, tien1 201 over so_luong 3 gives 67.
                if(sua_gia==0)
                    r["gia1"] = SysFunc.Round(Data.ToDec(r["tien1"]) / so_luong, StartUpTrans.M_ROUND_GIA);
            }

            if (r_order["ma_nt"].ToString().Equals(DalnoLio.Sys.Option.M_MA_NT0))
            {
                r["gia_gom_pthq"] = gia_gom_pthq = gia_gom_pthq_nt;
            }
            else
            {
                // Converted at ty_gia whatever sua_tien is, which differs from OnPthq_ntChanged.
                r["gia_gom_pthq"] = gia_gom_pthq = SysFunc.Round(gia_gom_pthq_nt * ty_gia, StartUpTrans.M_ROUND_GIA);
            }

            #region
            // nk and db use the tien1 read from the row, which includes any residue Pb_Pthq added.
            if (DalnoLio.Sys.Data.ToInt(r["sua_gia"]) == 0)
            {
                r["nk"] = nk = SysFunc.Round((tien1) * ts_nk / 100, StartUpTrans.M_ROUND);
                r["db"] = db = SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);
            }
            #endregion


            if (so_luong == 0)
                r["gia2"] = r["gia"] = gia_gom_pthq;
            else
            {
                r["gia2"] = (so_luong == 0) ? 0 : gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                r["gia"] = (so_luong == 0) ? 0 : SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
            }
            r["tien2"] = tien_sau_ck + pthq + db + nk + thue_bvmt;
        }

        #endregion


        #region ----------------- Sự kiện Leave textbox -----------------------

        /// <summary>
        /// Header t_tt = t_tien_sau_ck + t_cp + t_thue; nothing changes in Search or Delete mode.
        /// </summary>
        private void txttong_cp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == ActionTask.Search || currActionTask == ActionTask.Delete)
                return;
            decimal t_tien_sau_ck = 0;
            decimal t_cp = 0;
            decimal t_thue = 0;
            t_tien_sau_ck = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"], 0);
            t_cp = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"], 0);
            t_thue = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"], 0);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_tien_sau_ck + t_cp + t_thue;
        }

        private void txttong_pthq_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == ActionTask.Search || currActionTask == ActionTask.Delete)
                return;
            // Returning when the value is unchanged keeps a typed local total when focus only
            // passes through the box.
            if (txttong_pthq_nt.OldValue == txttong_pthq_nt.nValue)
                return;
            DataRowView r_order = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal ty_gia = txtTy_gia.nValue;
            //-----
            decimal t_pthq_nt = txttong_pthq_nt.nValue;
            // With sua_tien 1 the local total is converted only when both the foreign total and
            // the rate are nonzero; otherwise the typed txttong_pthq value stays. With sua_tien 0
            // it is always converted, for example 100 at rate 25 gives 2500.
            decimal t_pthq = txttong_pthq.nValue;
            //-------
            if (DalnoLio.Sys.Data.ToInt(r_order["sua_tien"]) == 1)//sua_tien
            {
                if ((txttong_pthq_nt.nValue * txtTy_gia.nValue) != 0)
                {
                    t_pthq = SysFunc.Round(t_pthq_nt * ty_gia, StartUpTrans.M_ROUND);
                }
            }
            else
            {
                t_pthq = SysFunc.Round(t_pthq_nt * ty_gia, StartUpTrans.M_ROUND);
            }
            // Only the control is set here; the header row is not written directly.
            txttong_pthq.Value = t_pthq;
        }


        private void btnPhanBo_Click(object sender, RoutedEventArgs e)
        {
            PhanBo();

            // Shown once PhanBo returns; if PhanBo throws, the message is skipped.
            ExMessageBox.Show(750, "Đã thực hiện xong phân bổ chi phí!", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnPbPthq_Click(object sender, RoutedEventArgs e)
        {
            Pb_Pthq();
        }



        #endregion

        #region -------------- Sự kiện Grid Record ------------------------

        /// <summary>
        /// Acts on GrdCtgt, not GrdCp. With no active cell and some records, it activates the first
        /// record's first cell through the Dispatcher at Background priority, so this runs after
        /// the current event work. With an empty grid in edit mode, it starts a new GrdCtgt record.
        /// Focus always moves to GrdCtgt, and the method returns false.
        /// </summary>
        private bool GrdCp_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.Cell cell = GrdCtgt.ActiveCell;
            if (cell == null && GrdCtgt.Records.Count > 0)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                (Action)(() =>
                {
                    Infragistics.Windows.DataPresenter.Cell firstCell = ((Infragistics.Windows.DataPresenter.DataRecord)GrdCtgt.Records[0]).Cells[0];
                    GrdCtgt.ActiveCell = firstCell;

                }));
            }
            else
            {
                if (GrdCtgt.Records.Count == 0 && IsInEditMode.Value)
                {
                    GrdCtgt_AddNewRecord(null, null);
                }
            }
            GrdCtgt.Focus();
            return false;
        }
        private void GrdCp_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.CellCollection cells = e.Cell.Record.Cells;
            try
            {
                switch (e.Cell.Field.Name)
                {
                    case "cp":
                        // A cleared cell is stored as 0 so the arithmetic below and Sum_ALL see a
                        // number.
                        if (e.Editor.Value == System.DBNull.Value)
                            cells["cp"].Value = 0;
                        if (e.Cell.IsDataChanged)
                        {
                            DataRowView sel = e.Cell.Record.DataItem as DataRowView;
                            var so_luong = Data.ToDec(sel["so_luong"]);
                            var gia2 = Data.ToDec(sel["gia2"]);
                            var cp = DalnoLio.Sys.Data.ToDec(cells["cp"].Value);
                            var gia_gom_pthq_nt = Data.ToDec(sel["gia_gom_pthq_nt"]);
                            var pthq_nt = Data.ToDec(sel["pthq_nt"]);
                            var pthq = Data.ToDec(sel["pthq"]);
                            var gia_gom_pthq = Data.ToDec(sel["gia_gom_pthq"]);
                            var thue_bvmt = Data.ToDec(sel["thue_bvmt"]);
                            var tien_sau_ck = Data.ToDec(sel["tien_sau_ck"]);
                            var db = Data.ToDec(sel["db"]);
                            var nk = Data.ToDec(sel["nk"]);
                            // Only gia is recomputed: the row's full cost including the new cp,
                            // divided by so_luong; with so_luong 0 gia falls back to gia_gom_pthq.
                            if(so_luong==0)
                                sel["gia"] = gia_gom_pthq;
                            else
                                sel["gia"] = SysFunc.Round((tien_sau_ck+pthq+db+nk+thue_bvmt+cp) / so_luong, StartUpTrans.M_ROUND_GIA);
                            Sum_ALL();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged through ErrorLog.CatchMessage and not rethrown, so the edit
                // still ends.
                ErrorLog.CatchMessage(ex);
            }
        }

        private bool GrdPthq_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            return false;
        }
        private void GrdPthq_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.CellCollection cells = e.Cell.Record.Cells;
            try
            {
                switch (e.Cell.Field.Name)
                {
                    case "pthq_nt":
                    case "pthq":
                        if (e.Cell.IsDataChanged)
                        {
                            DataRowView sel = e.Cell.Record.DataItem as DataRowView;
                            // Calls with cal_pthq true: in foreign currency with sua_tien 0 an
                            // edited pthq is replaced by pthq_nt * ty_gia, and in base currency by
                            // pthq_nt.
                            OnPthq_ntChanged(sel);
                            Sum_ALL();
                        }
                        break;
                }                    
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
       

        

        #endregion

        #region ------- Hàm cho phân bổ -------------
        /// <summary>
        /// Returns the view index in Tables[2] of the row with the largest t_thue. Ties keep the
        /// first row because the comparison is strict, and the result is -1 when the view is empty
        /// or no t_thue is above 0.
        /// </summary>
        private int Lay_Index_Record_Co_TienThueMax()
        {
            int result = -1;
            double maxValue = 0;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
            {
                if (double.Parse(StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString()) > maxValue)
                {
                    maxValue = double.Parse(StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString());
                    result = i;
                }
            }
            return result;
        }

        #endregion

        private void txtloai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty or whitespace entry falls back to "1".
                if (string.IsNullOrEmpty(txtloai_pb.Text.Trim()))
                    txtloai_pb.Text = "1";
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtloai_pthq_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same fallback to "1" for the loai_pthq box.
                if (string.IsNullOrEmpty(txtloai_pthq.Text.Trim()))
                    txtloai_pthq.Text = "1";
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void loaddataDu13()
        {
            DataRowView r_order = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Fills txtso_du_kh from ArFuncLib.GetSdkh13 with the header's ma_kh and ma_nx and
            // StartupBase.Ma_ct.
            txtso_du_kh.Value = ArFuncLib.GetSdkh13(r_order["ma_kh"].ToString(), r_order["ma_nx"].ToString(), StartupBase.Ma_ct);
        }
    }
}
