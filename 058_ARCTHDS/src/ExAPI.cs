using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmVoucherLib;

namespace ARCTHDS
{
    /// <summary>
    /// Follow-up of a saved invoice, run on its own thread after the number is recorded
    /// (FrmARCTHDS.SaveVoucher.cs, as Post(0) in FrmARCTHDS.DeleteCancelTotals.cs): posts the invoice through the command's
    /// posting procedure (Post_store[2]), telling it whether a receipt goes with it.
    /// </summary>
    internal static class ExAPI
    {
        public static void CreatePhieuToCheck(string stt_rec, bool createPT, string stt_rec_pt, string ma_ct_pt)
        {
            VoucherAction.Posting();
            string cmd = "exec [dbo].{0} @stt_rec,@IsHasPT1";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                cmd = string.Format(cmd, StartUpTrans.Post_store[2]);
            else
                cmd = string.Format(cmd, "[ARCTHDS-Post]");

            SqlCommand sqlCommand = new SqlCommand(cmd);
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
            sqlCommand.Parameters.Add("@IsHasPT1", SqlDbType.Int).Value = createPT ? 1 : 0;
            StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            VoucherAction.Posted();
        }
    }
}
