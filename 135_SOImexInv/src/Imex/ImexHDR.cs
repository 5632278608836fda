/*
 * Imports one record by id_hd as an HDR voucher after the FrmHD1 dialog is accepted, passing its
 * Items to Importer.Imex. It then opens the created vouchers by their comma-joined stt_rec values.
 * Cancelling the dialog or an empty result opens nothing.
 */
using System.Data;
using System.Linq;
using DalnoLio;
using LorlaNor;

namespace SOImexInv.Imex
{
    class ImexHDR
    {
        #region Import 1 chứng từ
        public static void Import1HDR(DataRowView r)
        {
            FrmHD1 f = new FrmHD1();
            if (f.ShowDialog() != true)
                return;

            string id_hd = r["id_hd"].ToString();
            DataSet ds = Importer.Imex(id_hd, "HDR", "1", f.Items);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;
            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));
            SysFunc.EditVoucher("HDR", where, "SOIMEXINV");
        }
        #endregion
    }
}
