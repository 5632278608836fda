// Written for 015_ARCTHD7: window members its first-commit files call and no part holds, ported from the
// built siblings: FieldCk, SetLabelTyGiaHD, binding_ma_nt1 and CalculateTyGia from 058_ARCTHDS
// (FrmARCTHDS.TaxAndPromotion.cs, FrmARCTHDS.EInvoiceAndMoney.cs, FrmARCTHDS.cs, FrmARCTHDS.xaml.cs), UpdateTotalHT from 022_ARCTHD5
// (FrmArcthd5.TotalsAndTaxInfo.cs).
using System;
using System.Data;
using System.Linq;
using SmErrorLib;
using SmVoucherLib;

namespace ARCTHD7
{
    public partial class FrmARCTHD7 : FormTrans
    {
        /// <summary>Discount columns of the grids, collapsed when M_AR_CK is 0.</summary>
        public static string[] FieldCk = new string[] { "tl_ck", "ck", "ck_nt", "tk_ck" };

        public void SetLabelTyGiaHD()
        {
            // When M_RELEASED_FC is "0" and the base currency is not VND, the label shows the base
            // currency; otherwise it shows the voucher's own ma_nt.
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartUpTrans.M_ma_nt0.Equals("VND"))
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.M_ma_nt0) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.M_ma_nt0);
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }

        private void binding_ma_nt1(string ma_nt_ph)
        {
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
        }

        /// <summary>
        /// Tính Tỷ giá
        /// </summary>
        void CalculateTyGia()
        {
            decimal decTyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            // With a rate of 0 the local amounts and totals are left as they were, not zeroed.
            if (decTyGia != 0)
            {
                UpdateTotal("tien2", "tien_nt2", false);
                UpdateTotal("gia2", "gia_nt2", true);
                UpdateTotal("thue", "thue_nt", false);
                UpdateTotal("ck", "ck_nt", false);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
            }
        }

        private void UpdateTotalHT()
        {
            try
            {
                if (currActionTask == SmDefine.ActionTask.Add)
                    return;
                // AcceptChanges drops lines in the Deleted state and marks the rest Unchanged.
                // Reading a field of a deleted row throws, so without this the sums below would
                // fail after a line is removed.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                decimal totalTien_nt = 0;
                // Only lines of the current voucher count, and lines with ma_loai "90" are
                // subtracted. For example, lines of 100 and 30 where the 30 is type 90 give a
                // total of 70.
                totalTien_nt = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                {
                    decimal tien2 = ParseDecimal(x.Field<decimal?>("tien_nt2"), 0);
                    string maloai = x["ma_loai"].ToString().Trim();
                    if (maloai == "90") return -tien2;
                    return tien2;
                });

                // Local and foreign totals both start from the foreign sums. The local ones are
                // replaced below only when the voucher currency differs from the base currency.
                txtt_tien.Value = totalTien_nt;
                txtt_tien_nt.Value = totalTien_nt;

                decimal tempThue_nt = 0;

                var temp = (StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum (x => x.Field<decimal? >("thue_nt")));
                if (temp != null)
                    decimal.TryParse(temp.ToString(), out tempThue_nt);

                txtT_thue_nt.Value = txtT_thue.Value = tempThue_nt;
                txtT_tt.Value = totalTien_nt + tempThue_nt;
                txtT_tt_nt.Value = totalTien_nt + tempThue_nt;
                if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    decimal tempThue = 0;
                    temp = (StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum (x => x.Field<decimal? >("thue")));
                    if (temp != null)
                        decimal.TryParse(temp.ToString(), out tempThue);

                    txtT_thue.Value = tempThue;

                    decimal totalTien = 0;
                    totalTien = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                    {
                        decimal tien2 = ParseDecimal(x.Field<decimal?>("tien2"), 0);
                        string maloai = x["ma_loai"].ToString().Trim();
                        if (maloai == "90") return -tien2;
                        return tien2;
                    });

                    // The local tax is read back from txtT_thue, so the total includes whatever
                    // value that editor holds after the assignment above.
                    tempThue = txtT_thue.Value != DBNull.Value ? Convert.ToDecimal(txtT_thue.nValue) : 0;

                    txtt_tien.Value = totalTien;
                    txtT_tt.Value = totalTien + tempThue;
                }
                else
                {
                    txtt_tien_nt.Value = totalTien_nt;
                    txtT_tt_nt.Value = totalTien_nt + tempThue_nt;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
