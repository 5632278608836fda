using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SmVoucherLib
{
    /// <summary>
    /// The text rules of vouchers that need no window: voucher numbers of an invoice series, the
    /// list position of a voucher and export file names.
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
        /// Reads the number back out of a voucher number with the series format: "PK0012" with
        /// "PK{0:0000}" gives 12. False when the prefix or suffix does not match or what is left
        /// is not a number.
        /// </summary>
        public static bool TryParseSoct(string transform, string so_ct, out decimal number)
        {
            number = 0;
            string s = (so_ct ?? "").Trim();
            string format = string.IsNullOrEmpty(transform) ? "{0}" : transform.Trim();
            int open = format.IndexOf('{');
            int close = format.IndexOf('}');
            if (open < 0 || close < open) return false;
            string prefix = format.Substring(0, open);
            string suffix = format.Substring(close + 1);
            if (!s.StartsWith(prefix) || !s.EndsWith(suffix) || s.Length <= prefix.Length + suffix.Length) return false;
            string digits = s.Substring(prefix.Length, s.Length - prefix.Length - suffix.Length).Trim();
            return decimal.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// True when the voucher number belongs to the series range so_ct1..so_ct2.
        /// </summary>
        public static bool InRange(string transform, decimal so_ct1, decimal so_ct2, string so_ct)
        {
            decimal n;
            if (!TryParseSoct(transform, so_ct, out n)) return false;
            return n >= so_ct1 && n <= so_ct2;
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
