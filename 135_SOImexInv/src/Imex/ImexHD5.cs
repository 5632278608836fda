/*
 * Imports one record by id_hd as an HD5 voucher without a dialog. It then opens the created
 * vouchers, by comma-joined stt_rec, through EditVoucher2 with "ARCTHD5_HDDT.exe"; an empty result
 * opens nothing.
 */
using System.Data;
using System.Linq;
using DalnoLio;
using LorlaNor;

namespace SOImexInv.Imex
{
    class ImexHD5
    {
        public static void Import1HD5(DataRowView r)
        {
            string id_hd = r["id_hd"].ToString();
            DataSet ds = Importer.Imex(id_hd, "HD5", "1", null);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;
            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));
            SysFunc.EditVoucher2("HD5", where, "", "ARCTHD5_HDDT.exe", "SOIMEXINV");
        }
    }
}
