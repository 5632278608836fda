/*
 * Imports one record by id_hd as an HD3 voucher, with no dialog or items, and opens the created
 * vouchers by their comma-joined stt_rec values; a null or empty result opens nothing.
 */
using System.Data;
using System.Linq;
using DalnoLio;
using LorlaNor;

namespace SOImexInv.Imex
{
    class ImexHD3
    {
        public static void Import1HD3(DataRowView r)
        {
            string id_hd = r["id_hd"].ToString();
            DataSet ds = Importer.Imex(id_hd, "HD3", "1", null);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;
            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));
            SysFunc.EditVoucher("HD3", where, "SOIMEXINV");
        }
    }
}
