using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmVoucherLib;

namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt
    {
        /// <summary>
        /// Puts the saved invoice on the e-invoice release list (r_invoices, through
        /// UpdateInvReleased as CALMEVIA/EVROTRO do), not yet released (0). Runs on its own thread
        /// after the save (V_Nhan); a voucher that does not use e-invoices (sd_hddt_yn "0") is left
        /// out.
        /// </summary>
        private void HddtAddReleaseSingle(DataRowView ph, string stt_rec)
        {
            if (ph["sd_hddt_yn"].ToString().Trim().Equals("0")) return;
            SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, 0");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            Sql.ExcuteNonQuery(cmd);
        }
    }
}
