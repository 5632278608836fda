using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SmVcLib4
{
    /// <summary>
    /// The text rules of vouchers that need no window (the v4 twin of SmVoucherLib.VoucherText):
    /// voucher numbers of an invoice series, the list position of a voucher and export file
    /// names.
    /// </summary>
    internal static class VoucherText
    {
        /// <summary>
        /// Writes a series number with the series format: "PK{0:0000}" and 12 give "PK0012",
        /// left-padded with spaces to width (no padding when width is 0).
        /// </summary>
        public static string FormatSoct(string transform, decimal number, int width)
        {
            string format = string.IsNullOrEmpty(transform) ? "{0}" : transform.Trim();
            string s = string.Format(CultureInfo.InvariantCulture, format, number).Trim();
            return width > 0 ? s.PadLeft(width) : s;
        }

        /// <summary>
        /// Index the header row with this stt_rec takes in the voucher list once the list is in
        /// date then number order: rows with an empty stt_rec (the new-voucher row) stay first,
        /// and a voucher goes after the others of the same date and number. -1 when the table has
        /// no such row.
        /// </summary>
        public static int ListPosition(DataTable ph, string stt_rec)
        {
            if (ph == null) return -1;
            string key = (stt_rec ?? "").Trim();
            DataRow row = ph.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r["stt_rec"].ToString().Trim() == key);
            if (row == null) return -1;
            int position = 0;
            foreach (DataRow r in ph.Rows)
            {
                if (r == row || r.RowState == DataRowState.Deleted) continue;
                if (Compare(r, row) <= 0) position++;
            }
            return position;
        }

        private static int Compare(DataRow a, DataRow b)
        {
            bool aNew = a["stt_rec"].ToString().Trim() == "";
            bool bNew = b["stt_rec"].ToString().Trim() == "";
            if (aNew != bNew) return aNew ? -1 : 1;
            if (aNew) return 0;
            DateTime da = ToDate(a), db = ToDate(b);
            int c = da.CompareTo(db);
            if (c != 0) return c;
            return string.CompareOrdinal(Col(a, "so_ct"), Col(b, "so_ct"));
        }

        private static DateTime ToDate(DataRow r)
        {
            if (!r.Table.Columns.Contains("ngay_ct") || r["ngay_ct"] == DBNull.Value) return DateTime.MinValue;
            return Convert.ToDateTime(r["ngay_ct"]);
        }

        private static string Col(DataRow r, string name)
        {
            return r.Table.Columns.Contains(name) ? r[name].ToString().Trim() : "";
        }

        /// <summary>
        /// File name for exporting a voucher: the invoice form, series and number when the voucher
        /// has them ("01GTKT0/001" "AA/22E" "0000123" give "01GTKT0_001AA_22E_0000123.pdf"),
        /// otherwise its voucher code, number and date. Characters a file name cannot hold become '_'.
        /// </summary>
        public static string ExportFileName(DataRowView r)
        {
            string mau = Col(r.Row, "mau_hd"), seri = Col(r.Row, "so_seri"), so_ct = Col(r.Row, "so_ct");
            string name;
            if (mau != "" || seri != "")
                name = string.Format("{0}{1}_{2}", mau, seri, so_ct);
            else
            {
                string ngay = r.Row.Table.Columns.Contains("ngay_ct") && r["ngay_ct"] != DBNull.Value
                    ? Convert.ToDateTime(r["ngay_ct"]).ToString("yyyyMMdd") : "";
                name = string.Format("{0}_{1}_{2}", Col(r.Row, "ma_ct"), so_ct, ngay);
            }
            char[] bad = Path.GetInvalidFileNameChars().Concat(new[] { ' ', '/', '\\' }).ToArray();
            name = new string(name.Select(c => bad.Contains(c) ? '_' : c).ToArray()).Trim('_');
            return name + ".pdf";
        }
    }
}
