using System;
using System.Data;
using System.Linq;

namespace LandeVia
{
    /// <summary>
    /// Thin layer over SQL Server stored procedures and the dmqssoct table. Each call builds its
    /// own command and runs it through DalnoLio.Sql.
    /// </summary>
    internal class QsHelper
    {
        /// <summary>
        /// Thêm số vào ngày hiện tại
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="so">Số</param>
        public static void Add(string stt_rec, string ma_ct, int nam, int ky, string ma_qs, string so_ct, int so)
        {
            // An empty book code makes every write in this class a silent no-op.
            if (string.IsNullOrEmpty(ma_qs)) return;
            // Both procedures run as one batch in a single round trip. The used number is
            // recorded, then the period counter receives so.
            var cmd = new System.Data.SqlClient.SqlCommand("EXEC AddDmqssoct @Stt_rec, @ma_ct, @Ma_qs, @So_ct, @So;EXEC Dmqstangso_Add @Nam, @Ky, @Ma_qs, @So");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@So", SqlDbType.Int).Value = so;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Lưu số
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="so">Số</param>
        public static void Save(string stt_rec, string ma_ct, string ma_qs, string so_ct, int so)
        {
            if (string.IsNullOrEmpty(ma_qs)) return;
            // Records the number without touching any counter.
            var cmd = new System.Data.SqlClient.SqlCommand("EXEC AddDmqssoct @Stt_rec, @ma_ct, @Ma_qs, @So_ct, @So;");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@So", SqlDbType.Int).Value = so;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Thêm số vào ngày mới, chỉ vào csdl
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="so">Số</param>
        public static void Insert(string stt_rec, string ma_ct, int nam, int ky, string ma_qs, string so_ct, int so)
        {
            if (string.IsNullOrEmpty(ma_qs)) return;
            // Same pair as Add, but the number goes through InsertDmqssoct.
            var cmd = new System.Data.SqlClient.SqlCommand("EXEC InsertDmqssoct @Stt_rec, @ma_ct, @Ma_qs, @So_ct, @So;EXEC Dmqstangso_Add @Nam, @Ky, @Ma_qs, @So");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@So", SqlDbType.Int).Value = so;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Thêm số vào ngày mới, chỉ vào csdl
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="so">Số</param>
        public static void Insert(string stt_rec, string ma_ct, string ma_qs, string so_ct, int so)
        {
            if (string.IsNullOrEmpty(ma_qs)) return;
            var cmd = new System.Data.SqlClient.SqlCommand("EXEC InsertDmqssoct @Stt_rec, @ma_ct, @Ma_qs, @So_ct, @So;");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@So", SqlDbType.Int).Value = so;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Thêm số mới nhất vào ngay mới nếu trong bảng vẫn chưa tồn tại
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <param name="so">Số</param>
        public static void AddLast(int nam, int ky, string ma_qs, string so_ct, int so)
        {
            if (string.IsNullOrEmpty(ma_qs)) return;
            // Only the counter procedure runs; so_ct is not referenced by the SQL text.
            var cmd = new System.Data.SqlClient.SqlCommand("EXEC Dmqstangso_Add @Nam, @Ky, @Ma_qs, @So");
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@So", SqlDbType.Int).Value = so;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Cập nhật lại cho tất cả mã quyển số
        /// </summary>
        /// <param name="r">Dòng dmqs</param>
        internal static void UpdateAllLastNum(DataRow r)
        {
            // Every failure is swallowed: a null row, an ngay_ct that fails the DateTime cast, or
            // a database error. The caller gets no signal that the rebuild did not happen.
            try
            {
                string ma_qs = r["ma_qs"].ToString().Trim();
                if (ma_qs == "") return;

                var cmd0 = new System.Data.SqlClient.SqlCommand("EXEC dbo.SolvilorListSoct @Ma_qs");
                cmd0.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
                DataSet ds = DalnoLio.Sql.ExcuteReader(cmd0, true);
                // With no result set the counters are left as they are.
                if (ds == null || ds.Tables.Count == 0)
                    return;
                var tbl_Soct = ds.Tables[0];

                string loai_qs = r["loai_qs"].ToString().Trim();
                string cach_tang_so = r["cach_tang_so"].ToString().Trim();
                string expr1 = r["expr1"].ToString().Trim();
                string expr2 = r["expr2"].ToString().Trim();
                string type = r["num_type"].ToString().Trim();

                DataTable tbl = new DataTable("tbl");
                tbl.Columns.Add("nam", typeof(int));
                tbl.Columns.Add("ky", typeof(int));
                tbl.Columns.Add("num", typeof(int));
                foreach (DataRow r1 in tbl_Soct.Rows)
                {
                    DateTime ngay = (DateTime)r1["ngay_ct"];
                    string so_ct = r1["so_ct"].ToString().Trim();
                    // Each stored voucher is assigned to the period of its own date, using the
                    // same rules as numbering.
                    var p = Func.GetPeriod(loai_qs, cach_tang_so, ngay);
                    int so = Soct.GetNumber(ma_qs, so_ct, loai_qs, cach_tang_so, expr1, expr2, type);
                    tbl.Rows.Add(p.nam, p.ky, so);
                }
                // Keeps the largest number per period. Example: March 2024 vouchers numbered 5, 12
                // and 7 produce one call, Dmqstangso_Add 2024, 3, @Ma_qs, 12.
                var tmp = tbl.Rows.Cast<DataRow>().GroupBy(a => new { nam = a["nam"], ky = a["ky"] });
                var items = tmp.Select(g => new { nam = (int)g.Key.nam, ky = (int)g.Key.ky, so = g.Max(m => (int)m["num"]) });
                // Year, period and number are ints, so formatting them into the SQL text yields
                // only digits and signs; only the book code needs a parameter. All periods are
                // sent in one batch, and with no vouchers the text is empty.
                string sql = string.Join("\n", items.Select(x => string.Format("EXEC Dmqstangso_Add {0}, {1}, @Ma_qs, {2};\n", x.nam, x.ky, x.so)));
                var cmd = new System.Data.SqlClient.SqlCommand(sql);
                cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
                DalnoLio.Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cập nhật số
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so">Số</param>
        public static void Update(int nam, int ky, string ma_qs, int so)
        {
            if (string.IsNullOrEmpty(ma_qs)) return;            
            var cmd = new System.Data.SqlClient.SqlCommand("EXEC Dmqstangso_Update @Nam, @Ky, @Ma_qs, @So");
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd.Parameters.Add("@So", SqlDbType.Int).Value = so;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Xóa (stt_rec)
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        public static void Delete(string stt_rec)
        {
            // An empty voucher key deletes nothing.
            if (string.IsNullOrEmpty(stt_rec)) return;
            var cmd = new System.Data.SqlClient.SqlCommand("DELETE dmqssoct WHERE stt_rec = @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }        
        /// <summary>
        /// Xóa (stt_rec, ma_qs)
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        public static void Delete(string stt_rec, string ma_qs)
        {
            if (string.IsNullOrEmpty(stt_rec) || string.IsNullOrEmpty(ma_qs)) return;
            var cmd = new System.Data.SqlClient.SqlCommand("DELETE dmqssoct WHERE stt_rec = @Stt_rec AND ma_qs = @Ma_qs");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DalnoLio.Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Kiểm tra có tồn tại trong db hay ko (stt_rec, ma_qs, so_ct)
        /// </summary>
        /// <param name="stt_rec">Chuỗi tự tăng của chứng từ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <param name="so_ct">Số chứng từ</param>
        public static bool IsExist(string stt_rec, string ma_qs, string so_ct)
        {
            // A missing code or number counts as not existing, without a query.
            if (string.IsNullOrEmpty(ma_qs) || string.IsNullOrEmpty(so_ct))
                return false;

            var cmd0 = new System.Data.SqlClient.SqlCommand("EXEC IsExistSoct @Stt_rec, @Ma_qs, @So_ct");
            cmd0.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd0.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd0.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
            object result = DalnoLio.Sql.ExcuteScalar(cmd0);
            // Only a scalar that converts to 1 means the number is already taken.
            return DalnoLio.Sys.Data.ToInt(result) == 1;
        }
        /// <summary>
        /// Lấy số chứng từ cuối cùng theo mã quyển số
        /// </summary>
        /// <param name="ma_qs">Mã quyển sổ</param>
        /// <returns></returns>
        public static string GetLastSoct(string ma_qs)
        {
            try
            {
                var cmd0 = new System.Data.SqlClient.SqlCommand("EXEC GetLastSoct @Ma_qs");
                cmd0.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
                var result = DalnoLio.Sql.ExcuteScalar(cmd0);
                // A null or DBNull scalar formats as an empty string, and any error also returns
                // "".
                return string.Format("{0}", result).Trim();
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Lấy số từ bảng dm_qs_tangso theo mã quyển số có lọc theo năm/kỳ
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ</param>
        /// <param name="ma_qs">Mã quyển số</param>
        public static int GetNext(int nam, int ky, string ma_qs)
        {
            // An empty code returns 1 without a query. Soct.GetNext only falls back to so_ct1 on
            // 0, so this 1 is used as the number.
            if (string.IsNullOrEmpty(ma_qs)) return 1;

            var cmd0 = new System.Data.SqlClient.SqlCommand("EXEC Dmqstangso_Next @Nam, @Ky, @Ma_qs");
            cmd0.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmd0.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmd0.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            object result = DalnoLio.Sql.ExcuteScalar(cmd0);
            return DalnoLio.Sys.Data.ToInt(result);
        }
        /// <summary>
        /// Lấy số cuối cùng trong bảng dm_qs_tangso
        /// </summary>
        /// <param name="ma_qs">Mã quyển số</param>
        /// <returns></returns>
        public static int GetLastNum(string ma_qs)
        {
            // An empty code returns 1 without a query.
            if (string.IsNullOrEmpty(ma_qs)) return 1;

            var cmd0 = new System.Data.SqlClient.SqlCommand("EXEC Dmqstangso_Last @Ma_qs");
            cmd0.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
            object result = DalnoLio.Sql.ExcuteScalar(cmd0);
            return DalnoLio.Sys.Data.ToInt(result);
        }
    }
}
