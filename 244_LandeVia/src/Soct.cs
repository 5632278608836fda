using System;
using System.Data;

namespace LandeVia
{
    /// <summary>
    /// Public entry points for voucher numbers. Each overload taking ma_qs runs one query for the
    /// book row and delegates to the DataRow overload. Callers that already hold the row can call
    /// that overload directly and skip the lookup.
    /// </summary>
    public class Soct
    {
        /// <summary>
        /// Lấy số tiếp theo (ngay, ma_qs)
        /// </summary>
        /// <param name="ngay">Theo ngày</param>
        /// <param name="ma_qs">Mã quyển số</param>
        public static string GetNext(DateTime ngay, string ma_qs)
        {
            return GetNext(ngay.Year, ngay.Month, Func.GetInfo(ma_qs));
        }
        /// <summary>
        /// Lấy số tiếp theo (ngay, r)
        /// </summary>
        /// <param name="ngay">Theo ngày</param>
        /// <param name="r">Dòng dmqs</param>
        public static string GetNext(DateTime ngay, DataRow r)
        {
            return GetNext(ngay.Year, ngay.Month, r);
        }
        /// <summary>
        /// Lấy số tiếp theo (nam, thang, ma_qs)
        /// </summary>
        /// <param name="nam">Theo năm</param>
        /// <param name="thang">Theo tháng</param>
        /// <param name="ma_qs">Mã quyển số</param>
        public static string GetNext(int nam, int thang, string ma_qs)
        {
            return GetNext(nam, thang, Func.GetInfo(ma_qs));
        }
        /// <summary>
        /// Lấy số tiếp theo (nam, thang, r)
        /// </summary>
        /// <param name="nam">Theo năm</param>
        /// <param name="thang">Theo tháng</param>
        /// <param name="r">Dòng dmqs</param>
        public static string GetNext(int nam, int thang, DataRow r)
        {
            // A missing book yields an empty number rather than an exception.
            if (r == null) return "";

            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();
            (int t_nam, int t_ky) = Func.GetPeriod(loai_qs, cach_tang_so, nam, thang);
            // The counter is read for the derived period, but the number below is formatted from
            // the raw year and month. GetSo works out the quarter itself.
            int so = QsHelper.GetNext(t_nam, t_ky, ma_qs);
            // Zero means the period has no counter yet, so numbering starts from the book's
            // so_ct1. A 1 returned for an empty code is used as it is.
            if (so == 0)
                so = DalnoLio.Sys.Data.ToInt(r["so_ct1"]);
            return Format(nam, thang, r, so);
        }
        /// <summary>
        /// Lấy số cuối cùng trong bảng dm_qs_tangso
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <returns></returns>
        public static int GetLastNum(string ma_qs)
        {
            return QsHelper.GetLastNum(ma_qs);
        }

        /// <summary>
        /// Cập nhật số chứng từ
        /// </summary>
        /// <param name="ngay">Theo ngày</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="curso_ct">Số chứng từ hiện tại</param>
        /// <returns></returns>
        public static string GetUpdate(DateTime ngay, string ma_qs, string curso_ct)
        {
            return GetUpdate(ngay.Year, ngay.Month, Func.GetInfo(ma_qs), curso_ct);
        }
        /// <summary>
        /// Cập nhật số chứng từ
        /// </summary>
        /// <param name="ngay">Theo ngày</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="curso_ct">Số chứng từ hiện tại</param>
        public static string GetUpdate(DateTime ngay, DataRow r, string curso_ct)
        {
            return GetUpdate(ngay.Year, ngay.Month, r, curso_ct);
        }
        /// <summary>
        /// Cập nhật số chứng từ
        /// </summary>
        /// <param name="nam">Theo năm</param>
        /// <param name="thang">Theo tháng</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="curso_ct">Số chứng từ hiện tại</param>
        public static string GetUpdate(int nam, int thang, string ma_qs, string curso_ct)
        {
            return GetUpdate(nam, thang, Func.GetInfo(ma_qs), curso_ct);
        }

        /// <summary>
        /// Ghi log kiểm tra so_ct truyền vào và format
        /// </summary>
        /// <param name="message">Thông báo</param>
        public static void Log(string message)
        {
            // Appends to log.txt in the process's current directory and creates it if missing. A
            // write failure throws out of GetUpdate.
            System.IO.File.AppendAllText("log.txt", string.Format("{0}: {1}\n", DateTime.Now, message));
        }
        /// <summary>
        /// Cập nhật số chứng từ
        /// </summary>
        /// <param name="nam">Theo năm</param>
        /// <param name="thang">Theo tháng</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="curso_ct">Số chứng từ hiện tại</param>
        public static string GetUpdate(int nam, int thang, DataRow r, string curso_ct)
        {
            // A blank entry is treated as a request for the next number.
            if (curso_ct == null || curso_ct.Trim() == "") 
                return GetNext(nam, thang, r);
            if (r == null) return "";

            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();

            if (loai_qs != "2") // Nếu khác quyển số liên tục thì trả lại số chứng từ
                return curso_ct;

            Log("so_ct sau khi xử lý: " + curso_ct);

            // The entered number is parsed and rebuilt for the given year and month, which
            // normalises padding and period text. Example: "PC12/03/24" in a four-zero book for
            // March 2024 becomes "PC0012/03/24".
            int so = GetNumber(r, curso_ct);
            return Format(nam, thang, r, so);
        }
        /// <summary>
        /// Format số chứng từ
        /// </summary>
        /// <param name="nam">Theo năm</param>
        /// <param name="thang">Theo tháng</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="num">Số chứng từ</param>
        public static string Format(int nam, int thang, DataRow r, int num)
        {
            if (r == null) return "";

            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();
            string expr1 = r["expr1"].ToString().Trim();
            string expr2 = r["expr2"].ToString().Trim();
            string type = r["num_type"].ToString().Trim();
            string append_zero = r["append_zero"].ToString().Trim();
            int zero_len = DalnoLio.Sys.Data.ToInt(r["zero_len"]);
            // Non-period books always use plain concatenation and ignore num_type.
            if (loai_qs != "2")
                type = "";

            string format = Func.GetFormat(expr1, expr2, append_zero, zero_len, type);
            string so_ct = Func.GetSo(format, loai_qs, cach_tang_so, nam, thang, num);
            return so_ct;
        }
        /// <summary>
        /// Kiểm tra số chứng từ có hợp lệ ko (ngay, ma_qs, so_ct)
        /// </summary>
        /// <param name="ngay">Ngày</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns></returns>
        public static bool IsValid(DateTime ngay, string ma_qs, string so_ct)
        {
            return IsValid(ngay.Year, ngay.Month, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Kiểm tra số chứng từ có hợp lệ ko (nam, thang, r, so_ct)
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns></returns>
        public static bool IsValid(int nam, int thang, DataRow r, string so_ct)
        {
            // With no book or no number there is nothing to check, so both count as valid.
            if (r == null) 
                return true;
            if (string.IsNullOrEmpty(so_ct))
                return true;
            
            so_ct = so_ct.Trim();
            // Valid only when parse-then-format reproduces the trimmed input exactly, using
            // ordinal, case-sensitive comparison. "PC12/03/24" fails in a four-zero book because
            // it rebuilds as "PC0012/03/24". A suffix for another month also fails, because it
            // rebuilds with the given month.
            int num = GetNumber(r, so_ct);
            string s1 = Format(nam, thang, r, num);
            return so_ct == s1;
        }
        /// <summary>
        /// Kiểm tra có tồn tại trong db hay ko (stt_rec, ma_qs, so_ct)
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static bool IsExist(string stt_rec, string ma_qs, string so_ct)
        {
            return QsHelper.IsExist(stt_rec, ma_qs, so_ct);
        }
        /// <summary>
        /// Lấy số chứng từ cuối cùng theo mã quyển số
        /// </summary>
        /// <param name="ma_qs">Mã quyển sổ</param>
        /// <returns></returns>
        public static string GetLastSoct(string ma_qs)
        {
            return QsHelper.GetLastSoct(ma_qs);
        }

        /// <summary>
        /// Lấy số từ số chứng từ (ma_qs, so_ct)
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static int GetNumber(string ma_qs, string so_ct)
        {
            return GetNumber(Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Lấy số từ số chứng từ (r, so_ct)
        /// </summary>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static int GetNumber(DataRow r, string so_ct)
        {
            if (r == null) return 0;

            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();
            string expr1 = r["expr1"].ToString().Trim();
            string expr2 = r["expr2"].ToString().Trim();
            string type = r["num_type"].ToString().Trim();
            return GetNumber(ma_qs, so_ct, loai_qs, cach_tang_so, expr1, expr2, type);
        }

        /// <summary>
        /// Lấy số từ số chứng từ
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="loai_qs">Loại quyển sổ</param>
        /// <param name="cach_tang_so">Cách tăng số</param>
        /// <param name="strExpr1">Phần tiền tố</param>
        /// <param name="strExpr2">Phần hậu tố</param>
        /// <returns></returns>
        public static int GetNumber(string ma_qs, string so_ct, string loai_qs, string cach_tang_so, string strExpr1, string strExpr2)
        {
            // Callers without a num_type get type "1", meaning the suffix follows the number after
            // a slash.
            return GetNumber(ma_qs, so_ct, loai_qs, cach_tang_so, strExpr1, strExpr2, "1");
        }

        /// <summary>
        /// Lấy số từ số chứng từ
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="loai_qs">Loại quyển sổ</param>
        /// <param name="cach_tang_so">Cách tăng số</param>
        /// <param name="strExpr1">Phần tiền tố</param>
        /// <param name="strExpr2">Phần hậu tố</param>
        /// <param name="type">Kiểu số</param>
        /// <returns></returns>
        public static int GetNumber(string ma_qs, string so_ct, string loai_qs, string cach_tang_so, string strExpr1, string strExpr2, string type)
        {            
            // so_ct must not be null, because Trim is called on it.
            so_ct = so_ct.Trim();
            // Today's date only sets the length of the expanded suffix, and that length is all
            // GetNum uses. [MM], [YY] and [Q] always expand to 2, 2 and 1 characters, so the
            // voucher's own date is not needed here.
            int nam = DateTime.Today.Year;
            int thang = DateTime.Today.Month;
            // StartsWith(string) compares culture-sensitively. A number that does not begin with
            // the prefix keeps all its characters.
            if (strExpr1 != "" && so_ct.StartsWith(strExpr1))
                so_ct = so_ct.Substring(strExpr1.Length);

            // For book types other than "1" and "2" the suffix is not removed, so only a number
            // without a suffix parses.
            switch (loai_qs)
            {
                case "1": // Không có gì khác, chỉ bỏ phần hậu tố
                    so_ct = GetNum(type, strExpr2, so_ct);
                    break;

                case "2":
                    string mm = string.Format("{0:00}", thang);
                    string yy = string.Format("{0:0000}", nam).Substring(2);
                    switch (cach_tang_so)
                    {
                        case "1": // Tăng theo tháng
                            strExpr2 = strExpr2.Replace("[MM]", mm);
                            break;
                        case "2": // Tăng theo quý
                            strExpr2 = strExpr2.Replace("[Q]", Func.GetQuy(thang).ToString());
                            break;
                    }
                    strExpr2 = strExpr2.Replace("[YY]", yy);
                    so_ct = GetNum(type, strExpr2, so_ct);
                    break;
            }
            return DalnoLio.Sys.Data.TryToInt(so_ct);
        }
        /// <summary>
        /// Hàm phụ trợ lấy số chứng từ
        /// </summary>
        /// <param name="type"></param>
        /// <param name="strExpr2"></param>
        /// <param name="so_ct"></param>
        /// <returns></returns>
        private static string GetNum(string type, string strExpr2, string so_ct)
        {            
            // The suffix text is never compared; only its length is cut off. A number shorter than
            // the expanded suffix is returned whole.
            if (string.IsNullOrEmpty(strExpr2)) return so_ct;
            if (so_ct.Length < strExpr2.Length) return so_ct;

            strExpr2 = strExpr2.Trim().Trim('/');
            switch (type)
            {
                // Example: suffix "/03/24" is trimmed to "03/24" and given one leading slash (6
                // characters), so "0012/03/24" gives "0012".
                case "1": // Đứng sau số
                    strExpr2 = "/" + strExpr2;
                    if (so_ct.Length >= strExpr2.Length)
                        return so_ct.Substring(0, so_ct.Length - strExpr2.Length);
                    break;
                // Cuts from the front instead. "03/24/0012" loses "03/24/" and leaves "0012".
                case "2": // Đứng trước số
                    strExpr2 = strExpr2 + "/";
                    if (so_ct.Length >= strExpr2.Length) 
                        return so_ct.Substring(strExpr2.Length);
                    break;
                default:
                    if (so_ct.Length >= strExpr2.Length) 
                        return so_ct.Substring(0, so_ct.Length - strExpr2.Length);
                    break;
            }
            return so_ct;
        }
        
        /// <summary>
        /// Xóa (stt_rec)
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        public static void Delete(string stt_rec)
        {
            // Removes the voucher's recorded number from every book. Counters are left unchanged.
            QsHelper.Delete(stt_rec);
        }
        /// <summary>
        /// Xóa (stt_rec, ma_qs)
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        public static void Delete(string stt_rec, string ma_qs)
        {
            // Removes the recorded number only for the given book.
            QsHelper.Delete(stt_rec, ma_qs);
        }

        /// <summary>
        /// Lưu thông tin số chứng từ
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ngay">Ngày chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Save(string stt_rec, string ma_ct, DateTime ngay, string ma_qs, string so_ct)
        {
            Save(stt_rec, ma_ct, ngay.Year, ngay.Month, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Lưu thông tin số chứng từ
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ngay">Ngày chứng từ</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Save(string stt_rec, string ma_ct, DateTime ngay, DataRow r, string so_ct)
        {
            Save(stt_rec, ma_ct, ngay.Year, ngay.Month, r, so_ct);
        }
        /// <summary>
        /// Lưu thông tin số chứng từ
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="nam">Năm chứng từ</param>
        /// <param name="thang">Tháng chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Save(string stt_rec, string ma_ct, int nam, int thang, string ma_qs, string so_ct)
        {
            Save(stt_rec, ma_ct, nam, thang, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Lưu thông tin số chứng từ
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="nam">Năm chứng từ</param>
        /// <param name="thang">Tháng chứng từ</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Save(string stt_rec, string ma_ct, int nam, int thang, DataRow r, string so_ct)
        {
            if (r == null) return;

            // The period comes from nam and thang, not from the text of so_ct. The parsed number
            // is recorded and passed to the period counter in one command.
            int so = GetNumber(r, so_ct);
            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();

            (var t_nam, var t_ky) = Func.GetPeriod(loai_qs, cach_tang_so, nam, thang);
            QsHelper.Add(stt_rec, ma_ct, t_nam, t_ky, ma_qs, so_ct, so);
        }
        /// <summary>
        /// Lưu thông tin số chứng từ
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Save(string stt_rec, string ma_ct, string ma_qs, string so_ct)
        {
            Save(stt_rec, ma_ct, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Lưu thông tin số chứng từ
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Save(string stt_rec, string ma_ct, DataRow r, string so_ct)
        {
            if (r == null) return;
            // Records the number only; no counter is touched.
            int so = GetNumber(r, so_ct);
            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();
            QsHelper.Save(stt_rec, ma_ct, ma_qs, so_ct, so);
        }
        /// <summary>
        /// Thêm chứng từ vào ngày mới
        /// <para>Chỉ đưa vào CSDL</para>
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ngay">Ngày</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Insert(string stt_rec, string ma_ct, DateTime ngay, string ma_qs, string so_ct)
        {
            Insert(stt_rec, ma_ct, ngay.Year, ngay.Month, Func.GetInfo(ma_qs), so_ct);
        }
        
        /// <summary>
        /// <see cref="LandeVia.Soct.Insert(string, string, DateTime, DataRow, string)"/>
        /// <para>Chỉ đưa vào CSDL</para>
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ngay">Ngày</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Insert(string stt_rec, string ma_ct, DateTime ngay, DataRow r, string so_ct)
        {
            Insert(stt_rec, ma_ct, ngay.Year, ngay.Month, r, so_ct);
        }

        /// <summary>
        /// <see cref="LandeVia.Soct.Insert(string, string, DateTime, DataRow, string)"/>
        /// <para>Chỉ đưa vào CSDL</para>
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Insert(string stt_rec, string ma_ct, int nam, int thang, string ma_qs, string so_ct)
        {
            Insert(stt_rec, ma_ct, nam, thang, Func.GetInfo(ma_qs), so_ct);
        }

        /// <summary>
        /// <see cref="LandeVia.Soct.Insert(string, string, DateTime, DataRow, string)"/>
        /// <para>Chỉ đưa vào CSDL</para>
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Insert(string stt_rec, string ma_ct, int nam, int thang, DataRow r, string so_ct)
        {
            if (r == null) return;

            // Same as the matching Save, but goes through InsertDmqssoct.
            int so = GetNumber(r, so_ct);
            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();

            (var t_nam, var t_ky) = Func.GetPeriod(loai_qs, cach_tang_so, nam, thang);
            QsHelper.Insert(stt_rec, ma_ct, t_nam, t_ky, ma_qs, so_ct, so);
        }
        /// <summary>
        /// <see cref="LandeVia.Soct.Insert(string, string, DateTime, DataRow, string)"/>
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Insert(string stt_rec, string ma_ct, string ma_qs, string so_ct)
        {
            Insert(stt_rec, ma_ct, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// <see cref="LandeVia.Soct.Insert(string, string, DateTime, DataRow, string)"/>
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void Insert(string stt_rec, string ma_ct, DataRow r, string so_ct)
        {
            if (r == null) return;
            int so = GetNumber(r, so_ct);
            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();
            QsHelper.Insert(stt_rec, ma_ct, ma_qs, so_ct, so);
        }

        /// <summary>
        /// Cập nhật lại số chứng từ cuối cùng theo mã quyển số
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        public static void UpdateAllLastNum(string ma_qs)
        {
            UpdateAllLastNum(Func.GetInfo(ma_qs));
        }
        /// <summary>
        /// <see cref="LandeVia.Soct.UpdateAllLastNum(string)"/>
        /// </summary>
        /// <param name="r">Dòng dmqs</param>
        public static void UpdateAllLastNum(DataRow r)
        {
            // Recomputes every period counter of the book from the numbers already stored.
            QsHelper.UpdateAllLastNum(r);
        }

        /// <summary>
        /// Cập nhật số chứng từ
        /// </summary>
        /// <param name="nam">Theo năm</param>
        /// <param name="ky">Theo kỳ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so">Số chứng từ mới</param>
        public static void Update(int nam, int ky, string ma_qs, int so)
        {            
            // Writes the counter for an already-derived period. To hit the same counter GetNext
            // reads, pass nam and ky as GetPeriod builds them, e.g. (0, 0) for a non-period book.
            QsHelper.Update(nam, ky, ma_qs, so);
        }

        /// <summary>
        /// Thêm số mới nhất vào ngay mới nếu trong bảng vẫn chưa tồn tại
        /// </summary>
        /// <param name="ngay">Ngày</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void AddLast(DateTime ngay, string ma_qs, string so_ct)
        {
            AddLast(ngay.Year, ngay.Month, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Thêm số mới nhất vào ngay mới nếu trong bảng vẫn chưa tồn tại
        /// </summary>
        /// <param name="ngay">Ngày</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void AddLast(DateTime ngay, DataRow r, string so_ct)
        {
            AddLast(ngay.Year, ngay.Month, r, so_ct);
        }
        /// <summary>
        /// Thêm số mới nhất vào ngay mới nếu trong bảng vẫn chưa tồn tại
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void AddLast(int nam, int thang, string ma_qs, string so_ct)
        {
            AddLast(nam, thang, Func.GetInfo(ma_qs), so_ct);
        }
        /// <summary>
        /// Thêm số mới nhất vào ngay mới nếu trong bảng vẫn chưa tồn tại
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="thang">Tháng</param>
        /// <param name="r">Dòng dmqs</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static void AddLast(int nam, int thang, DataRow r, string so_ct)
        {
            if (r == null) return;
            // Only the counter is touched. so_ct is parsed for its number but is not recorded.
            int so = GetNumber(r, so_ct);
            string ma_qs = r["ma_qs"].ToString().Trim();
            string loai_qs = r["loai_qs"].ToString().Trim();
            string cach_tang_so = r["cach_tang_so"].ToString().Trim();
            (var t_nam, var t_ky) = Func.GetPeriod(loai_qs, cach_tang_so, nam, thang);
            QsHelper.AddLast(t_nam, t_ky, ma_qs, so_ct, so);
        }
    }
}
