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
    /// (015_ARCTHD7's Post/TinhThue, 405_ARCTHD4's ParseInt, 398_INSocthda's dsPhatHanh).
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
        /// A line marked as promotion (km_ck not 0) is recorded as the header customer's
        /// promotion (ma_km, matkhachhang), which SumFunction counts; an ordinary line clears them.
        /// </summary>
        private void UpdatePromotionInfo(DataRowView drv)
        {
            if (drv == null)
                return;
            decimal km_ck = ParseDecimal(drv["km_ck"], 0);
            if (km_ck == 0)
            {
                drv["ma_km"] = "";
                drv["matkhachhang"] = "";
            }
            else
            {
                drv["ma_km"] = km_ck.ToString("0");
                drv["matkhachhang"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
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
