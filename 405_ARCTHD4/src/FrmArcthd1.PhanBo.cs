using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmVoucherLib;

namespace ARCTHD4
{
    public partial class FrmArcthd1
    {
        /// <summary>
        /// After an allocation (Pb_tt), shows again the allocated invoices [so_ct_tt] of the
        /// voucher, read from its header table (as ARCTHD5 does after the same call).
        /// </summary>
        private void V_PhanBo(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("SELECT so_ct_tt FROM " + StartUpTrans.DmctInfo["m_phdbf"] + " WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);
            DataRow row = StartUpTrans.DsTrans.Tables[0].Rows[iRow];
            row["so_ct_tt"] = (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) ? ds.Tables[0].Rows[0][0].ToString() : "";
            // The value comes from the saved voucher, so the row does not count as edited.
            row.AcceptChanges();
        }
    }
}
