using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;

namespace ARCTHDS
{
    /// <summary>
    /// Members the voucher's code files use and no part holds, written after the ARCTHD family
    /// (Post after 015_ARCTHD7's and 398_INSocthda's Post(int); TinhThue after 015's four-argument
    /// one, with the km_ck its callers pass; 405_ARCTHD4's ParseInt; 398's dsPhatHanh and
    /// UpdatePromotionInfo).
    /// </summary>
    public partial class FrmARCTHDS
    {
        /// <summary>Invoice loaded for issuing (phát hành) or cancelling an e-invoice.</summary>
        public static DataSet dsPhatHanh;

        /// <summary>Discount columns of the detail grid, collapsed when M_AR_CK is 0.</summary>
        public static string[] FieldCk = new string[] { "tl_ck", "ck", "ck_nt", "tk_ck" };

        public int ParseInt(object obj, int defaultvalue = 0)
        {
            int f = defaultvalue;
            if (!Int32.TryParse(obj == null ? defaultvalue.ToString() : obj.ToString(), out f))
                f = defaultvalue;
            return f;
        }

        /// <summary>
        /// Tax of one line: on the amount before discount when TinhThueTruocCK, else on the amount
        /// less the discount. Promotion lines of type 1 and 2 carry no tax.
        /// </summary>
        private decimal TinhThue(decimal tien_hang, decimal ck, decimal thue_suat, bool TinhThueTruocCK, decimal km_ck)
        {
            if (km_ck == 1 || km_ck == 2)
                return 0;
            if (TinhThueTruocCK)
                return tien_hang * thue_suat / 100;
            return (tien_hang - ck) * thue_suat / 100;
        }

        /// <summary>
        /// Sets the line accounts from the item defaults by km_ck, where blank means "0", as
        /// 398_INSocthda's UpdatePromotionInfo (the caller clears the tax of types 1 and 2).
        /// Codes outside 0 to 4 leave the accounts as they are.
        /// </summary>
        private void UpdatePromotionInfo(DataRowView r)
        {
            if (r == null)
                return;
            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";

            string Tk_dt = r["tk_dt_dmvt"].ToString().Trim();
            string Tk_gv = r["tk_gv_dmvt"].ToString().Trim();
            string Tk_km = r["tk_km_dmvt"].ToString().Trim();

            switch (km_ck)
            {
                case "0": //Doanh so
                    if (Tk_dt != "") r["tk_dt"] = Tk_dt;
                    if (Tk_gv != "") r["tk_gv"] = Tk_gv;
                    r["tk_km_i"] = "";
                    break;
                case "1": //Hang tra lai
                    r["tk_dt"] = "";
                    r["tk_gv"] = Tk_km;
                    r["tk_km_i"] = "";
                    break;
                case "2": //Hang ban bi tra lai
                    r["tk_dt"] = "";
                    r["tk_gv"] = Tk_gv;
                    r["tk_km_i"] = "";
                    break;
                case "3": //Khuyen mai
                    r["tk_dt"] = "";
                    r["tk_gv"] = Tk_km;
                    r["tk_km_i"] = Tk_km;
                    break;
                case "4": //Hang mau
                    r["tk_dt"] = "";
                    r["tk_gv"] = Tk_gv;
                    r["tk_km_i"] = Tk_gv;
                    break;
            }
        }

        /// <summary>
        /// Posts the saved invoice through the command's posting procedure (Post_store[2]).
        /// </summary>
        private void Post(int ispostck)
        {
            VoucherAction.Posting();
            string cmd = "exec [dbo].{0} @stt_rec,@IsHasPT1";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                cmd = string.Format(cmd, StartUpTrans.Post_store[2]);
            else
                cmd = string.Format(cmd, "[ARCTHDS-Post]");

            SqlCommand sqlCommand = new SqlCommand(cmd);
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value =
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            sqlCommand.Parameters.Add("@IsHasPT1", SqlDbType.Int).Value = ispostck;
            StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            VoucherAction.Posted();
        }

        /// <summary>
        /// The discount term (han_ck) follows the payment term ma_thck of the invoice.
        /// </summary>
        private void txtHan_ck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0)
                return;
            txtma_thck.SearchInit();
            if (txtma_thck.RowResult != null)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_ck"] = txtma_thck.RowResult["han_ck"];
        }
    }
}
