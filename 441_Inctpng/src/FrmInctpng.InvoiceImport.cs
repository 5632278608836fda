/*
 * Recalculates tax, amount, discount and cost values in three detail grids after a paste, and
 * loads an imported invoice into the current voucher. Import starts from a menu entry or the
 * choose-invoice button. Both paths run V_Moi, then ask Imex for a DataSet keyed by the voucher's
 * stt_rec, and call V_Huy if nothing comes back. Otherwise LoadImportFromXML copies header fields,
 * replaces the detail and tax rows, sets currency and exchange rate, and finishes with Sum_ALL.
 * Everything is shared through StartUpTrans.DsTrans: the first row of table 0 is the master
 * record, table 1 holds detail lines and table 2 holds tax rows.
 */
using ArapLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Inctpng.Components;
using DalnoLio;
using static DalnoLio.Sys;
using SmErrorLib;
using SeldaVia;
using LorlaNor;
using SmVcLib4;
using System;
using System.Data;
using System.Linq;
using System.Windows;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        #region 1. METHOD        
        #region 1.1 Paste Event On Grd
        /// <summary>
        /// Tax is recomputed only when the paste brought t_tien_nt or ma_thue and no tax column, so
        /// pasted tax values are kept. For example, t_tien_nt 1000 at thue_suat 10 gives t_thue_nt
        /// 100 and t_tt_nt 1100.
        /// </summary>
        private void OnGrdCtgtPasted(PasteLineArgs e, DataRecord rec)
        {
            if (e.Values.Any(x => x.Field.Name == "t_tien_nt") && !e.Values.Any(x => x.Field.Name == "t_thue_nt" || x.Field.Name == "t_thue"))
            {
                // Re calculate value of t_thue_nt & t_thue
                decimal t_tien_nt_temp = rec.Cells["t_tien_nt"].Value.ToDec();
                decimal thue_suat_temp = rec.Cells["thue_suat"].Value.ToDec();
                decimal t_thue_temp = rec.Cells["t_thue_nt"].Value.ToDec();
                // In base currency the foreign and base fields are equal, so the base fields copy
                // the foreign results. In a foreign currency this block leaves t_thue and t_tt
                // unchanged.
                if (gbRcpt.cbMa_nt.Text == StartupBase.M_MA_NT0)
                {
                    rec.Cells["t_thue_nt"].Value = t_thue_temp = SysFunc.Round(t_tien_nt_temp * thue_suat_temp / 100, StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = t_thue_temp;
                    rec.Cells["t_tien"].Value = t_tien_nt_temp;
                    rec.Cells["t_tt_nt"].Value = rec.Cells["t_tt"].Value = t_tien_nt_temp + t_thue_temp;
                }
                else
                {
                    rec.Cells["t_thue_nt"].Value = t_thue_temp = SysFunc.Round(t_tien_nt_temp * thue_suat_temp / 100, StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt_nt"].Value = t_tien_nt_temp + t_thue_temp;
                }
            }

            // When both t_tien_nt and ma_thue are pasted, this block runs after the first and
            // recomputes the same values with final rounding.
            if (e.Values.Any(x => x.Field.Name == "ma_thue") && !e.Values.Any(x => x.Field.Name == "t_thue_nt" || x.Field.Name == "t_thue"))
            {
                decimal t_tien_nt_temp = rec.Cells["t_tien_nt"].Value.ToDec();
                decimal t_tien_vnd_temp = rec.Cells["t_tien"].Value.ToDec();
                decimal thue_suat_temp = rec.Cells["thue_suat"].Value.ToDec();

                if (gbRcpt.cbMa_nt.Text == StartupBase.M_MA_NT0)
                {
                    rec.Cells["t_thue_nt"].Value = SysFunc.Round(t_tien_nt_temp * thue_suat_temp / 100, StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = rec.Cells["t_thue_nt"].Value;
                    rec.Cells["t_tt_nt"].Value = SysFunc.Round(t_tien_nt_temp + rec.Cells["t_thue_nt"].Value.ToDec(), StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt"].Value = rec.Cells["t_tt_nt"].Value;
                }
                else
                {
                    rec.Cells["t_thue_nt"].Value = SysFunc.Round(t_tien_nt_temp * thue_suat_temp / 100, StartUpTrans.M_ROUND_NT);
                    // Base tax comes from t_tien with base rounding, not from converting the
                    // foreign tax. For example, t_tien 2,300,000 at 10% gives 230,000.
                    rec.Cells["t_thue"].Value = SysFunc.Round(t_tien_vnd_temp * thue_suat_temp / 100, StartUpTrans.M_ROUND);
                    rec.Cells["t_tt_nt"].Value = SysFunc.Round(t_tien_nt_temp + rec.Cells["t_thue_nt"].Value.ToDec(), StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt"].Value = SysFunc.Round(t_tien_vnd_temp + rec.Cells["t_thue"].Value.ToDec(), StartUpTrans.M_ROUND);
                }
            }
        }

        /// <summary>
        /// A pasted non-zero tien_nt0 sets the master's sua_tien to 1 and blocks the amount
        /// recalculation below.
        /// </summary>
        private void OnGrdCtPasted(PasteLineArgs e, DataRecord rec)
        {
            bool isCalc = false;
            decimal tien_nt0 = e.GetValue("tien_nt0").ToDec();
            if (tien_nt0 != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            // The amount is rebuilt from quantity times price only when quantity or price was
            // pasted, no non-zero amount was pasted, and the grid is not GrdCp.
            if (tien_nt0 == 0 && rec.DataPresenter != GrdCp && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt0"))
            {
                decimal so_luong = rec.Cells["so_luong"].Value.ToDec();
                decimal gia_nt0 = rec.Cells["gia_nt0"].Value.ToDec();
                decimal tien_nt0_temp = so_luong * gia_nt0;
                decimal ty_gia = gbRcpt.txtTy_gia.nValue;
                if (gbRcpt.cbMa_nt.Text.Equals(StartupBase.M_MA_NT0))
                    tien_nt0_temp = SysFunc.Round(gia_nt0 * so_luong, StartUpTrans.M_ROUND);
                else
                    tien_nt0_temp = SysFunc.Round(gia_nt0 * so_luong, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt0"].Value = tien_nt0_temp;
                // If the amount times the rate is zero, tien0 copies tien_nt0 unrounded. Otherwise
                // it is converted, so 100 at rate 23000 gives 2,300,000.
                rec.Cells["tien0"].Value = tien_nt0_temp * ty_gia == 0 ? tien_nt0_temp : SysFunc.Round(tien_nt0_temp * ty_gia, StartUpTrans.M_ROUND);
                isCalc = true;
            }

            // Discount is recalculated when tl_ck was pasted or the amount was rebuilt. A pasted
            // non-zero ck_nt overrides both and keeps the pasted discount.
            if (e.Values.Any(x => x.Field.Name == "tl_ck"))
                isCalc = true;
            if (e.GetValue("ck_nt").ToDec() != 0)
                isCalc = false;
            if (isCalc)
                TinhCk(rec.Cells);
        }

        /// <summary>
        /// Unit price becomes cost per unit plus the after-discount price. For example, cp 500 over
        /// so_luong 10 plus gia_sau_ck 20 gives gia 70. Zero quantity adds nothing to the price.
        /// Values are written through the bound DataRowView rather than grid cells.
        /// </summary>
        private void OnGrdCpPasted(PasteLineArgs e, DataRecord rec)
        {
            if (e.Values.Any(x => x.Field.Name == "cp_nt" || x.Field.Name == "cp"))
            {
                var rowView = (rec.DataItem as DataRowView);
                decimal cp_nt = rowView["cp_nt"].ToDec();
                decimal cp = rowView["cp"].ToDec();
                decimal so_luong = rowView["so_luong"].ToDec();
                decimal tien_sau_ck_nt = rowView["tien_sau_ck_nt"].ToDec();
                decimal tien_sau_ck = rowView["tien_sau_ck"].ToDec();
                decimal gia_sau_ck_nt = rowView["gia_sau_ck_nt"].ToDec();
                decimal gia_sau_ck = rowView["gia_sau_ck"].ToDec();

                rowView["gia"] = (so_luong == 0 ? 0 : SysFunc.Round((cp / so_luong), StartUpTrans.M_ROUND_GIA)) + gia_sau_ck;
                rowView["gia_nt"] = (so_luong == 0 ? 0 : SysFunc.Round((cp_nt / so_luong), StartUpTrans.M_ROUND_GIA_NT)) + gia_sau_ck_nt;
                rowView["tien"] = cp + tien_sau_ck;
                rowView["tien_nt"] = cp_nt + tien_sau_ck_nt;
            }
        }
        #endregion
        /// <summary>
        /// M_AP_CK is copied to Imex before either import path runs. Names other than the two
        /// handled cases do nothing.
        /// </summary>
        protected override void OnImportInv(string name)
        {
            Imex.M_AP_CK = StartUp.M_AP_CK;
            switch (name)
            {
                case "mnuHddv":
                    {
                        // V_Moi runs first so the master row read next is the one whose stt_rec is
                        // passed to the import.
                        V_Moi();

                        var currentView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        var stt_rec = currentView["stt_rec"].ToString();
                        DataSet ds = Imex.ImportHddv(stt_rec, StartupBase.Ma_ct, StartUpTrans.DsTrans);

                        // A null DataSet or an empty first table means nothing was imported, so
                        // V_Huy undoes V_Moi.
                        if (ds == null || ds.Tables[0].Rows.Count == 0)
                        {
                            V_Huy();
                            return;
                        }
                        LoadImportFromXML(ds);
                        break;
                    }
                case "mnuXml":
                    {
                        // The XML path reuses the button handler, which repeats the same V_Moi,
                        // import and V_Huy sequence.
                        btnChonInv_Click(null, null);
                        break;
                    }
            }
        }
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();

            var currentView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var stt_rec = currentView["stt_rec"].ToString();
            DataSet ds = Imex.ImportInv(stt_rec, StartupBase.Ma_ct, StartUpTrans.DsTrans);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                V_Huy();
                return;
            }
            LoadImportFromXML(ds);
        }

        /// <summary>
        /// Expects at least three tables with a row in table 0. Callers check only table 0's row
        /// count.
        /// </summary>
        private void LoadImportFromXML(DataSet ds)
        {
            var currentView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var stt_rec = currentView["stt_rec"].ToString();
            var currentRow = ds.Tables[0].Rows[0];
            #region Binding info to master
            currentView["hash_inv"] = currentRow["hash_inv"];
            currentView["ma_kh"] = currentRow["ma_kh"];
            currentView["ten_kh"] = currentRow["ten_kh"];
            currentView["ten_kh2"] = currentRow["ten_kh2"];
            currentView["ma_so_thue"] = currentRow["ma_so_thue"];
            currentView["dia_chi"] = currentRow["dia_chi"];
            currentView["ngay_ct"] = currentRow["ngay_ct"];
            currentView["ngay_lct"] = currentRow["ngay_lct"];
            currentView["so_ct"] = currentRow["so_ct"];
            currentView["sua_tien"] = currentRow["sua_tien"];
            currentView["co_ck"] = currentRow["co_ck"];
            currentView["doc_ids"] = currentRow["doc_ids"];
            currentView["doc_files"] = currentRow["doc_files"];
            #endregion
            string ma_nt = currentRow["ma_nt"].ToString();
            // An empty currency code from the import falls back to the base currency.
            ma_nt = ma_nt == "" ? StartupBase.M_MA_NT0 : ma_nt;

            #region Binding info to detail         
            // Checked when the invoice carries several tax rows. It is cleared again below when
            // there is exactly one.
            ChkSuanhieu_hdthue.IsChecked = ds.Tables[2].DefaultView.Count > 1;

            // ToArray takes a snapshot first, because deleting rows changes the DefaultView while
            // it is being enumerated.
            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray())
                r.Delete();
            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().ToArray())
                r.Delete();

            // Merge with preserveChanges true and MissingSchemaAction.Ignore adds the imported
            // lines and drops any columns DsTrans does not define.
            StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);
            #endregion
            // Both controls are notified after the detail lines are in place and before the
            // currency is applied.
            gbRcpt.OnChonInv();
            GrdRcpt.OnChonInv();

            #region Xử lý Currency
            currentView["ma_nt"] = ma_nt;
            gbRcpt.cbMa_nt.Text = ma_nt;
            gbRcpt.cbMa_nt.SearchInit();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(StartupBase.M_MA_NT0);
            // SetRound runs after the currency is set, so the rounding digits and visible grid
            // columns match the imported currency.
            base.SetRound();
            IsVisibilityFieldsXamDataGrid(ma_nt);

            // The rate is applied only when the currency combo resolved a row. Base currency
            // forces rate 1 on both the text box and the master row. A foreign rate is written to
            // the text box only. TyGiaValueChange runs in every case.
            if (gbRcpt.cbMa_nt.RowResult != null)
            {
                currentView["loai_tg"] = gbRcpt.cbMa_nt.RowResult["loai_tg"];
                if (ma_nt.Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    gbRcpt.txtTy_gia.Value = 1;
                    currentView["ty_gia"] = 1;
                }
                else
                    gbRcpt.txtTy_gia.Value = currentRow["ty_gia"];
            }
            TyGiaValueChange();
            #endregion

            // With a single tax row, the imported tax is compared with thue_suat times the
            // master's t_tien_sau_ck. For example, 10% of 1,000,000 is 100,000; an imported
            // 100,001 checks ChkSuaTienThue.
            if (ds.Tables[2].DefaultView.Count == 1)
            {
                ChkSuanhieu_hdthue.IsChecked = false;
                DataRowView inv = ds.Tables[2].DefaultView[0];
                decimal thue_suat = Sys.Data.ToDec(inv["thue_suat"], 0);
                decimal t_thue = Sys.Data.ToDec(inv["t_thue"], 0);
                decimal t_tien_sau_ck = currentView["t_tien_sau_ck"].ToDec();
                decimal t_thue_tinhlai = SysFunc.Round((thue_suat * t_tien_sau_ck) / 100, StartUpTrans.M_ROUND);
                ChkSuaTienThue.IsChecked = t_thue != t_thue_tinhlai;

                // thue_suathd is first written as the converted decimal and then overwritten with
                // the raw thue_suat value further down.
                currentView["thue_suathd"] = thue_suat;
                currentView["t_thue_nt"] = currentView["t_thue"] = t_thue;
                currentView["ma_ms"] = inv["ma_ms"];
                currentView["ngay_cthd"] = inv["ngay_ct0"];
                currentView["so_cthd"] = inv["so_ct0"];
                currentView["mau_hd"] = inv["kh_mau_hd"];
                currentView["so_seri_hd"] = inv["so_seri0"];
                currentView["ma_thuehd"] = inv["ma_thue"];
                currentView["thue_suathd"] = inv["thue_suat"];
                currentView["tk_thue_nohd"] = inv["tk_thue_no"];
                currentView["tk_thue_cohd"] = inv["tk_du"];
                currentView["gc_thue"] = inv["ghi_chu"];
                currentView["ma_thckhd"] = inv["ma_thck"];
                currentView["han_tthd"] = inv["han_tt"];
            }
            // Tax rows are merged after the header has been filled from them, and Sum_ALL
            // recomputes the voucher totals last.
            StartUpTrans.DsTrans.Tables[2].Merge(ds.Tables[2], true, MissingSchemaAction.Ignore);
            Sum_ALL();
        }
        #endregion
    }
}
