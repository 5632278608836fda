using System;
using System.Data;

namespace LandeVia
{
    /// <summary>
    /// Stateless helpers that turn a book's prefix, suffix and padding into a composite format
    /// string and fill in its period tokens. Only book type "2" has numbers that depend on the
    /// period.
    /// </summary>
    public class Func
    {
        /// <summary>
        /// Lấy format cho số chứng từ
        /// </summary>
        /// <param name="strExpr1">Tiền tố</param>
        /// <param name="strExpr2">Hậu tố</param>
        /// <param name="append_zero">1: Thêm số 0</param>
        /// <param name="zero_len">Độ đài chuỗi</param>
        /// <returns></returns>
        public static string GetFormat(string strExpr1, string strExpr2, string append_zero, int zero_len)
        {
            // With the "#" custom format, a zero renders as an empty string. Without padding,
            // number 0 therefore yields only the prefix and suffix.
            var format = "{0:#}";
            if (append_zero == "1" && zero_len > 0)
                format = "{0:" + new string('0', zero_len) + "}";
            // Prefix and suffix go into the format string raw, so a literal brace in either makes
            // string.Format throw later. Example: "PC", "/HD", "1", 4 gives "PC{0:0000}/HD".
            return strExpr1 + format + strExpr2;
        }
        /// <summary>
        /// Lấy format cho số chứng từ
        /// </summary>
        /// <param name="strExpr1">Tiền tố</param>
        /// <param name="strExpr2">Hậu tố</param>
        /// <param name="append_zero">1: Thêm số 0</param>
        /// <param name="zero_len">Độ đài chuỗi</param>
        /// <param name="type">Loại số</param>
        /// <returns></returns>
        public static string GetFormat(string strExpr1, string strExpr2, string append_zero, int zero_len, string type)
        {
            var format = "{0:#}";
            if (append_zero == "1" && zero_len > 0)
                format = "{0:" + new string('0', zero_len) + "}";
            // With an empty suffix the type is ignored and no slash is added.
            if (string.IsNullOrEmpty(strExpr2))
                return strExpr1 + format;

            // Types "1" and "2" leave exactly one slash between the number and the suffix,
            // whatever slashes the suffix had. Example: "PC", "/[MM]/[YY]", four zeros gives
            // "PC{0:0000}/[MM]/[YY]" for type "1" and "PC[MM]/[YY]/{0:0000}" for type "2".
            switch (type)
            {
                case "1": // Đứng sau số
                    strExpr2 = strExpr2.Trim().Trim('/');
                    return strExpr1 + format + "/" + strExpr2;
                case "2": // Đứng trước số
                    strExpr2 = strExpr2.Trim().Trim('/');
                    return strExpr1 + strExpr2 + "/" + format;
                default:
                    return strExpr1 + format + strExpr2;
            }
        }

        public static string GetSo(string format, string loai_qs, string cach_tang_so, int nam, int thang, int so)
        {
            // Books of type "" or "1" keep any [MM], [Q] or [YY] text literally.
            if (loai_qs == "" || loai_qs == "1")
                return string.Format(format, so);

            string mm = string.Format("{0:00}", thang);
            // Padding to four digits lets Substring(2) always return the last two digits: 2024
            // gives "24" and 7 gives "07".
            string yy = string.Format("{0:0000}", nam).Substring(2);
            // Only the token for the counting mode is filled, while [YY] is filled in every mode.
            // Example: "PC{0:0000}/[MM]/[YY]" for March 2024, number 12, gives "PC0012/03/24".
            switch (cach_tang_so)
            {
                case "1":
                    format = format.Replace("[MM]", mm);
                    break;
                case "2":
                    format = format.Replace("[Q]", GetQuy(thang).ToString());
                    break;
            }
            format = format.Replace("[YY]", yy);
            return string.Format(format, so);
        }

        /// <summary>
        /// Lấy expr2
        /// </summary>
        /// <param name="loai_qs">Loại quyển số</param>
        /// <param name="cach_tang_so">Cách tăng số</param>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        /// <param name="expr2">Phần hậu tố</param>
        /// <returns></returns>
        public static string GetExpr2(string loai_qs, string cach_tang_so, int nam, int thang, string expr2)
        {
            if (loai_qs != "2")
                return expr2;

            int ky = thang;
            if (cach_tang_so == "2")
                ky = GetQuy(thang);

            return GetExpr2(cach_tang_so, nam, ky, expr2);
        }

        /// <summary>
        /// Lấy expr2
        /// </summary>
        /// <param name="cach_tang_so">Cách tăng số</param>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ</param>
        /// <param name="expr2">Phần hậu tố</param>
        /// <returns></returns>
        public static string GetExpr2(string cach_tang_so, int nam, int ky, string expr2)
        {
            string yy = string.Format("{0:0000}", nam).Substring(2);
            switch (cach_tang_so)
            {
                case "1":
                    // In monthly mode ky is a month padded to two digits. In quarterly mode it is
                    // a quarter from 1 to 4.
                    expr2 = expr2.Replace("[MM]", string.Format("{0:00}", ky));
                    break;
                case "2":
                    expr2 = expr2.Replace("[Q]", string.Format("{0}", ky));
                    break;
            }
            expr2 = expr2.Replace("[YY]", yy);
            return expr2;
        }
        /// <summary>
        /// Lấy quý tương ứng với tháng
        /// </summary>
        /// <param name="thang"></param>
        public static int GetQuy(int thang)
        {
            if (thang >= 1 && thang <= 3)
                return 1;
            if (thang >= 4 && thang <= 6)
                return 2;
            if (thang >= 7 && thang <= 9)
                return 3;
            if (thang >= 10 && thang <= 12)
                return 4;
            // A month outside 1 to 12 gives quarter 0, which then appears in [Q] and in the period
            // key.
            return 0;
        }
        /// <summary>
        /// Lấy period
        /// </summary>
        /// <param name="loai_qs">Loại quyển số</param>
        /// <param name="cach_tang_so">Cách tăng số</param>
        /// <param name="ngay">Ngày</param>
        public static (int nam, int ky) GetPeriod(string loai_qs, string cach_tang_so, DateTime ngay)
        {
            return GetPeriod(loai_qs, cach_tang_so, ngay.Year, ngay.Month);
        }
        /// <summary>
        /// Lấy period
        /// </summary>
        /// <param name="loai_qs">Loại quyển số</param>
        /// <param name="cach_tang_so">Cách tăng số</param>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        public static (int nam, int ky) GetPeriod(string loai_qs, string cach_tang_so, int nam, int thang)
        {
            // Books other than type "2" share one counter keyed (0, 0). Yearly mode "3" uses ky 0,
            // and an unknown mode falls back to (0, 0).
            if (loai_qs != "2")
                return (0, 0);

            switch (cach_tang_so)
            {
                case "1": return (nam, thang);
                case "2": return (nam, GetQuy(thang));
                case "3": return (nam, 0);
                default: return (0, 0);
            }
        }
        /// <summary>
        /// Lấy thông tin dòng dmqs
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <returns></returns>
        public static DataRow GetInfo(string ma_qs)
        {
            var cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @Ma_qs");
            cmd.Parameters.Add("@Ma_qs", SqlDbType.NVarChar).Value = ma_qs;
            var ds = DalnoLio.Sql.ExcuteReader(cmd);
            // Only the first matching row is used. No match returns null, which most Soct
            // overloads treat as nothing to do.
            if (ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }
        /// <summary>
        /// Chuỗi của một giá trị đã bỏ khoảng trắng hai đầu (null, DBNull: "")
        /// </summary>
        public static string Trim(object value)
        {
            return Convert.ToString(value).Trim();
        }
    }
}
