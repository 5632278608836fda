using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Type-90 lines (ma_loai "90", the reduction of VAT) on a voucher's print set: table 0 the
    /// headers, table 1 the lines, joined on stt_rec. As in the e-invoice builds (EVROTRO,
    /// CALMEVIA), the type-90 lines of each header become one note line at the end, with no amount,
    /// tax or unit, whose text (dmloai.noi_dung of type 90) states the total reduced.
    /// </summary>
    public partial class StartUpTrans
    {
        private static string _dien_giai_loai_thue90 = "";

        /// <summary>
        /// mau is the print layout's currency (dmbc mau: "0" VND, "1" foreign currency): on a "1"
        /// layout a voucher in another currency states the foreign total (tien_nt2) in that
        /// currency's name; otherwise the home total (tien2) in the base currency ("đồng" for VND).
        /// </summary>
        public static void DieuChinhLoai90(DataSet ds, string mau)
        {
            if (ds == null || ds.Tables.Count < 2 || !ds.Tables[1].Columns.Contains("ma_loai")) return;
            DataTable dtCT = ds.Tables[1];
            foreach (DataRow ph in ds.Tables[0].Rows)
            {
                DataRow[] r90 = dtCT.Rows.Cast<DataRow>().Where(b => b.RowState != DataRowState.Deleted
                    && b["stt_rec"].ToString() == ph["stt_rec"].ToString() && b["ma_loai"].ToString().Trim() == "90").ToArray();
                if (!r90.Any()) continue;

                DataRow newRow = dtCT.NewRow();
                newRow.ItemArray = r90[0].ItemArray;
                newRow["tien2"] = 0;
                newRow["tien_nt2"] = 0;
                newRow["thue"] = 0;
                newRow["thue_nt"] = 0;
                newRow["dvt"] = "";

                decimal tien = Math.Abs(r90.Sum(b => Sys.Data.ToDec(b["tien2"])));
                decimal tien_nt = Math.Abs(r90.Sum(b => Sys.Data.ToDec(b["tien_nt2"])));
                newRow["ten_vt"] = GetMaLoai90(tien, tien_nt, ph["ma_nt"].ToString().Trim(), mau);

                foreach (DataRow dr in r90) dtCT.Rows.Remove(dr);
                dtCT.Rows.Add(newRow);
            }
        }

        private static string GetMaLoai90(decimal tien, decimal tien_nt, string ma_nt, string mau)
        {
            try
            {
                string ma_nt0 = StartupBase.M_MA_NT0.Trim();
                string ten_nt = ma_nt0 == "VND" ? "đồng" : ma_nt0;
                string fmt = Sys.Option.M_IP_TIEN;
                if (mau == "1" && ma_nt != "" && !ma_nt.Equals(ma_nt0, StringComparison.OrdinalIgnoreCase))
                {
                    tien = tien_nt;
                    fmt = Sys.Option.M_IP_TIEN_NT;
                    ten_nt = GetFcName(ma_nt);
                }
                string tiendisplay = string.Format("{0:" + fmt + "}", tien);
                if (_dien_giai_loai_thue90 == "")
                {
                    _dien_giai_loai_thue90 = "Đã giảm {0} {1}, tương ứng 20% mức tỷ lệ % để tính thuế giá trị gia tăng theo Nghị quyết số 43/2022/QH15.";
                    SqlCommand cmd = new SqlCommand("SELECT noi_dung FROM dmloai WHERE ma_loai = @ma_loai");
                    cmd.Parameters.Add("@ma_loai", SqlDbType.VarChar).Value = "90";
                    DataSet data = Sql.ExcuteReader(cmd);
                    if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                        _dien_giai_loai_thue90 = data.Tables[0].Rows[0]["noi_dung"].ToString().Trim();
                }
                return string.Format(_dien_giai_loai_thue90, tiendisplay, ten_nt);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
            return string.Format("{0}", tien);
        }

        private static string GetFcName(string ma_nt)
        {
            SqlCommand cmd = new SqlCommand("SELECT ten_nt FROM dmnt WHERE ma_nt = @ma_nt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;
            DataSet data = Sql.ExcuteReader(cmd);
            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                return data.Tables[0].Rows[0]["ten_nt"].ToString().Trim();
            return ma_nt;
        }
    }
}
