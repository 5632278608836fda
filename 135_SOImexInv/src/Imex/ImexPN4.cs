/*
 * Imports one record by id_hd under voucher code "PNF", with no dialog. It then opens the created
 * vouchers, by comma-joined stt_rec, through EditVoucher2 with "SOCTPN4.exe"; an empty result
 * opens nothing.
 */
using System.Data;
using System.Linq;
using DalnoLio;
using LorlaNor;

namespace SOImexInv.Imex
{
    class ImexPN4
    {
        public static void Import1PN4(DataRowView r)
        {
            string id_hd = r["id_hd"].ToString();
            DataSet ds = Importer.Imex(id_hd, "PNF", "1", null);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;
            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));
            SysFunc.EditVoucher2("PNF", where, "", "SOCTPN4.exe", "SOIMEXINV");
        }
    }
}
