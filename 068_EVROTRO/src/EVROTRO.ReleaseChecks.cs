/*
 * Checks whether vouchers may be released as electronic invoices, and prepares invoice data for
 * release. Each check method queries the database for one voucher. A voucher that fails is added
 * as a row (ma_ct, stt_rec, so_ct) to a shared static DataTable, and the method returns true. The
 * matching message method later joins the so_ct values of every collected row into one
 * comma-separated list and shows a single message, so callers run the check per voucher and call
 * the message method once afterwards. The remaining helpers write the release state through stored
 * procedures, record cancellation details, cache format options, and reshape invoice DataSets:
 * dates, line numbers, tax rates, merged type 90 reduction lines and note rows.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using SysLib;
using System.Security.Cryptography;
using FA11Einvoice;
using System.Linq;
using SmErrorLib;

namespace EVROTRO
{
    public partial class EVROTRO : JalroTra.StartupBase
    {
        /// <summary>Kiểm tra phiếu xuất chiều dương 'CT * and stt_rec_dc <> ''' */
        /// <para>Kiểm tra phiếu xuất chiều âm 'ct24 * and so_hdb <> '' and stt_rec_hdb <> '' ' */</para>
        /// <para>Kiểm tra phiếu xuất hạch toán HKD 'dmhdtt|dmpxtt *'  ''</para>
        /// </summary>
        /// <param name="ma_ct">Số mã chứng từ</param>
        /// <param name="stt_rec">Mã phiếu</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns>"True" phiếu xuất điều chỉnh hoặc thay thế</returns>
        public static bool checkDC_TT(string ma_ct, string stt_rec, string so_ct)
        {
            // f stays false unless the voucher is added to one of the two result tables.
            bool f = false;
            // Builds a dynamic query in which each branch yields 1 if ph27 has a non-empty
            // stt_rec_dc, 2 if ct24 has both so_hdb and stt_rec_hdb, or 3 if the voucher appears
            // in dmpxtt (when Type_HD is "ISSUE") or dmhdtt, and 0 otherwise. MAX keeps the
            // largest, so a voucher matching both ph27 and dmhdtt yields 3. Quotes are doubled
            // because the text sits inside the @cmd literal.
            string s = $" DECLARE @cmd NVARCHAR(max) SET @cmd = 'SELECT MAX(items) FROM ("
                    + $" SELECT CASE WHEN EXISTS(SELECT TOP 1 1 FROM ph27 WHERE stt_rec = @stt_rec AND ISNULL(stt_rec_dc,'''') <> '''') THEN 1 ELSE 0 END items UNION ALL"
                    + $" SELECT CASE WHEN EXISTS (SELECT TOP 1 1 FROM ct24 WHERE stt_rec = @stt_rec AND ISNULL(so_hdb,'''') <> '''' AND ISNULL(stt_rec_hdb,'''') <> '''') THEN 2 ELSE 0 END items UNION ALL"
                    + $" SELECT CASE WHEN EXISTS (SELECT 1 FROM {(Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt")} WHERE stt_rec1 = @stt_rec) THEN 3 ELSE 0 END items'";
            // The ct23 branch is appended only when that table exists, so the dynamic query never
            // names an absent table.
            s += $" IF EXISTS(SELECT 1 FROM sys.tables WHERE NAME LIKE 'ct23')";
            s += $" SET @cmd = @cmd + ' UNION ALL SELECT CASE WHEN EXISTS (SELECT TOP 1 1 FROM ct23 WHERE stt_rec = @stt_rec AND ISNULL(so_hdb,'''') <> '''' AND ISNULL(stt_rec_hdb,'''') <> '''') THEN 2 ELSE 0 END items'";
            // Closes the derived table as alias a and runs it through sp_executesql, passing the
            // outer @stt_rec into the inner statement as a parameter.
            s += $" SET @cmd = @cmd + ') a' EXEC sp_executesql @cmd, N'@stt_rec NVARCHAR(4000)', @stt_rec";
            SqlCommand cmd = new SqlCommand(s);
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
            // Results 1 and 2 both count as an adjustment voucher and 3 as a replacement voucher.
            // A result of 0 leaves both tables unchanged and returns false.
            if ((int)cmd.ExcuteScalar() == 1 || (int)cmd.ExcuteScalar() == 2)
            {
                // Values are added by position, and Mes_checkDC_TT later reads the column named
                // so_ct.
                dtCheck_DC.Rows.Add(ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim());
                f = true;
            }
            else if ((int)cmd.ExcuteScalar() == 3)
            {
                dtCheck_TT.Rows.Add(ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim());
                f = true;
            }
            return f;
        }

        /// <summary>
        /// Hiển thị thông báo lỗi phiếu xuất điều chình/thay thế/hạch toán HKD
        /// </summary>
        public static void Mes_checkDC_TT()
        {
            // ichuoi collects adjustment voucher numbers and dchuoi collects replacement voucher
            // numbers.
            string ichuoi = "";
            string dchuoi = "";
            int i;    

            // Joins so_ct values with commas, with none after the last one; rows PX01 and PX02
            // give [PX01,PX02].
            if (dtCheck_DC.Rows.Count > 0)
            {
                for (i = 0; i < dtCheck_DC.Rows.Count; i++)
                {
                    ichuoi += dtCheck_DC.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtCheck_DC.Rows.Count - 1) ichuoi += ",";
                }
                Msg.Show(5025, "Phiếu xuất số [" + ichuoi + "] là phiếu xuất điều chỉnh, không thể phát hành!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // The replacement message is shown only when no adjustment rows exist, so one call
            // shows at most one of the two messages.
            if (dtCheck_DC.Rows.Count == 0)
            {
               
                if (dtCheck_TT.Rows.Count > 0)
                {
                    for (i = 0; i < dtCheck_TT.Rows.Count; i++)
                    {
                        dchuoi += dtCheck_TT.Rows[i]["so_ct"].ToString().Trim();
                        if (i < dtCheck_TT.Rows.Count - 1) dchuoi += ",";
                    }
                    Msg.Show(5025, "Phiếu xuất số [" + dchuoi + "] là phiếu xuất thay thế, không thể phát hành!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>Kiểm tra chứng từ đang chờ phản hồi từ cơ quan thuế
        /// </summary>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="stt_rec">Mã phiếu</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns>"True" có lỗi.</returns>
        public static bool checkVoucher_Released(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool f = false;

            // Only a count of exactly 1 in r_invoices flags the voucher; a count of 0 or any other
            // count returns false.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(1) FROM r_invoices WHERE ma_ct = @ma_ct AND stt_rec = @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec.Trim();
            if ((int)cmd.ExcuteScalar() == 1)
            {
                dtVoucher_released.Rows.Add(ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim());
                f = true;
            }

            return f;
        }

        /// <summary>Hiển thị thông báo lỗi phiếu xuất đang chờ phản hồi
        /// </summary>
        public static void Mes_checkVoucher_Released(int st)
        {
            // The message ends with the action text that getMesStatusHDDT returns for st.
            string schuoi = "";
            if (dtVoucher_released.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucher_released.Rows.Count; i++)
                {
                    schuoi += dtVoucher_released.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucher_released.Rows.Count - 1) schuoi += ",";
                }
                Msg.Show(5023, "Phiếu xuất số [" + schuoi + "] đang được phát hành, không thể ["+ getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>Kiểm tra hạch toán sử dụng hóa đơn điện tử
        /// </summary>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="stt_rec">Mã phiếu</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns>"True" có lỗi.</returns>
        public static bool checkCT_SDHDDT(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool f = false;
            // The stored procedure returns a scalar, and any value other than 1 flags the voucher.
            // Null arguments are sent as empty strings.
            SqlCommand cmd = new SqlCommand("EXEC CheckCt_SDHDDT @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            if ((int)cmd.ExcuteScalar() != 1)
            {
                // Unlike the checks above, the values are stored without trimming.
                dtVoucherEdit_sdhddt.Rows.Add(ma_ct, stt_rec, so_ct);
                f = true;
            }
            return f;
        }

        /// <summary>Hiển thị thông báo lỗi hạch toán HKD và chưa sử dụng hóa đơn điện tử
        /// </summary>
        /// <param name="st">Tham số: 0 là phát hành mới, 1 là thay thế</param>
        public static void Mes_checkCT_SDHDDT(int st)
        {
            string schuoi = "";
            if (dtVoucherEdit_sdhddt.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_sdhddt.Rows.Count; i++)
                {
                    schuoi += dtVoucherEdit_sdhddt.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_sdhddt.Rows.Count - 1) schuoi += ",";
                }

                Msg.Show(5021, "Phiếu xuất số [" + schuoi + "] không sử dụng phiếu xuất điện tử hoặc đã xóa, không thể [" + getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>Kiểm tra hạch toán chưa ghi sổ cái
        /// </summary>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="stt_rec">Mã phiếu</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns>"True" có lỗi.</returns>
        public static bool checkPostCT00(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool f = false;
            // Reads the first column of the first row of the first result table. The voucher is
            // flagged unless that value parses to 2. An empty result flags nothing, and a
            // non-numeric value makes int.Parse throw.
            SqlCommand cmd = new SqlCommand("EXEC CheckHDDT_postct00 @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            DataTable dt = cmd.ExcuteReader().Tables[0];
            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0][0].ToString().Trim()) != 2)
            {
                // These rows are listed later by Mes_checkPostCT00.
                dtVoucherEdit_postct00.Rows.Add(ma_ct, stt_rec, so_ct);
                f = true;
            }
            return f;
        }

        /// <summary>Hiển thị thông báo lỗi hạch toán chưa ghi sổ cái
        /// </summary>
        /// <param name="st">Tham số: 0 là phát hành mới, 1 là thay thế</param>
        public static void Mes_checkPostCT00(int st)
        {
            // The message lists the vouchers that checkPostCT00 collected.
            string schuoi = "";
            if (dtVoucherEdit_postct00.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_postct00.Rows.Count; i++)
                {
                    schuoi += dtVoucherEdit_postct00.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_postct00.Rows.Count - 1) schuoi += ",";
                }

                Msg.Show(5012, "Phiếu xuất số [" + schuoi + "] chưa ghi sổ cái, không thể [" + getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>Kiểm tra phiếu xuất đang chỉnh sửa
        /// </summary>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="stt_rec">Mã phiếu</param>
        /// <param name="so_ct">Số chứng từ</param>
        /// <returns>"True" có lỗi.</returns>
        public static bool checkVoucherEdit(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool f = false;
            // Any non-zero result flags the voucher as being edited; showListVoucherEdit reports
            // these rows.
            SqlCommand cmd = new SqlCommand("EXEC CheckVoucherHDDT_Edit @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            if ((int)cmd.ExcuteScalar() != 0)
            {
                dtVoucherEdit_hddt.Rows.Add(ma_ct, stt_rec, so_ct);
                f = true;
            }
            return f;
        }

        /// <summary>Đưa thông tin lên bảng 'r_invoices' để phát hành, nếu chứng từ có tồn tại trên bảng'r_invoices' thì ghi 'released' = tt
        /// <para>Thông tin: ma_ct, stt_rec</para>
        /// </summary>
        /// <param name="ma_ct">Mã chứng từ</param>
        /// <param name="stt_rec">Mã phiếu</param>
        /// <param name="tt">setup 'released' = tt</param>
        public static void UpdateInvReleased(string ma_ct, string stt_rec, int tt)
        {
            // tt is an int, so its text in the command is only digits with an optional minus sign.
            // ma_ct and stt_rec are passed as parameters.
            SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, " + tt.ToString().Trim());
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? "";
            cmd.ExcuteNonQuery();
        }

        /// <summary>Đưa thông tin lên bảng 'r_invoices' để phát hành, nếu chứng từ có tồn tại trên bảng'r_invoices' thì ghi 'released' = tt
        /// <para>Sử dụng DataTable làm tham số</para>
        /// </summary>
        /// <param name="daSourcee">Bảng do datagridview đẩy sang để phát hành</param>
        /// <param name="tt">setup 'released' = tt</param>
        public static void UpdateInvReleased2(DataTable daSourcee, int tt)
        {
            // Calls the procedure once per row, using the trimmed ma_ct and stt_rec columns; an
            // empty table does nothing.
            for (int i = 0; i < daSourcee.Rows.Count; i++)
            {
                string g_ma_ct;
                string g_stt_rec;

                g_ma_ct = daSourcee.Rows[i]["ma_ct"].ToString().Trim();
                g_stt_rec = daSourcee.Rows[i]["stt_rec"].ToString().Trim();
                SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, " + tt.ToString().Trim());
                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = g_ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = g_stt_rec;
                cmd.ExcuteNonQuery();
            }
        }

        /// <summary>Hiển thị steam 'ma_ct stt_rec so_ct' chứng từ đang chỉnh sửa trên phần mềm SML
        /// </summary>
        /// <param name="st">Tham số: 0 là phát hành mới, 1 là thay thế</param>
        public static void showListVoucherEdit(int st)
        {
            // Reports the rows that checkVoucherEdit collected in dtVoucherEdit_hddt.
            string schuoi = "";
            if (dtVoucherEdit_hddt.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_hddt.Rows.Count; i++)
                {
                    schuoi += dtVoucherEdit_hddt.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_hddt.Rows.Count - 1) schuoi += ",";
                }

                Msg.Show(4569, "Phiếu xuất số [" + schuoi + "] đang chỉnh sửa, xóa không thể ["+ getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Changes the DataSet in place and returns the same instance. It needs a Master table with
        /// at least one row, and a thue_suat value there whenever a detail table exists.
        /// </summary>
        private static DataSet DataMinvoice(DataSet data)
        {
            // DateTime.Parse uses the current culture. The result is written as yyyy-MM-dd with
            // the dashes then replaced, which gives yyyy/MM/dd.
            if (data.Tables["Master"].Columns.Contains("ngay_hd"))
                data.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(data.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('-', '/');

            if (data.Tables.Contains("detail"))
            {
                // Missing columns are added first so that the per-row assignments below cannot
                // fail on an unknown column.
                if (!data.Tables["detail"].Columns.Contains("stt")) data.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!data.Tables["detail"].Columns.Contains("thue_suat")) data.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!data.Tables["detail"].Columns.Contains("t_thue")) data.Tables["detail"].Columns.Add("t_thue", typeof(decimal));
                int iCount = data.Tables["detail"].Rows.Count;
                // The master tax rate is parsed once; an empty or non-numeric value makes
                // decimal.Parse throw.
                decimal thue_sat = decimal.Parse(data.Tables["Master"].Rows[0]["thue_suat"].ToString());
                for (int k1 = 0; k1 < iCount; k1++)
                {
                    // Lines are numbered from 1 in the current row order.
                    data.Tables["detail"].Rows[k1]["stt"] = k1 + 1;
                    // When IsNhieuts(M_MA_CT) is true, each line keeps its own rate from
                    // thue_suati; otherwise every line gets the master rate.
                    if (IsNhieuts(M_MA_CT)) data.Tables["detail"].Rows[k1]["thue_suat"] = data.Tables["detail"].Rows[k1]["thue_suati"];
                    else data.Tables["detail"].Rows[k1]["thue_suat"] = thue_sat;
                    data.Tables["detail"].Rows[k1]["t_thue"] = data.Tables["detail"].Rows[k1]["thue"];
                }
            }
            return data;
        }

        /// <summary>
        /// defaultvalue is used only when obj is null, by parsing its text. A value that fails to
        /// parse gives 0, not defaultvalue: "abc" with default 5 gives 0, while null with default 5
        /// gives 5.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = 0;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }


        /// <summary>
        /// Reads the option once and caches it in ip_tien, with an empty string meaning not yet
        /// loaded. If the option itself is empty, it is read again on every access.
        /// </summary>
        public static string M_IP_TIEN
        {
            get {
                if (ip_tien != "")
                    return ip_tien;
                else
                {
                    ip_tien = SysObj.GetOption("M_IP_TIEN").ToString();
                    return ip_tien;
                }
            }
        }

        /// <summary>
        /// Uses the same lazy cache for the foreign-currency amount format, stored in ip_tien_nt.
        /// </summary>
        public static string M_IP_TIEN_NT
        {
            get
            {
                if (ip_tien_nt != "")
                    return ip_tien_nt;
                else
                {
                    ip_tien_nt = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                    return ip_tien_nt;
                }
            }
        }

        /// <summary>
        /// Returns the currency name from dmnt, or the code itself when no row matches.
        /// </summary>
        public static string GetFcName(string ma_nt)
        {
            SqlCommand cmd = new SqlCommand("SELECT ten_nt FROM dmnt WHERE ma_nt = @Ma_nt");
            cmd.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = ma_nt;
            System.Data.DataSet ds = cmd.ExcuteReader();
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["ten_nt"].ToString().Trim();
            }
            return ma_nt;
        }

        /// <summary>
        /// Builds the text for a type 90 tax reduction line, inserting the formatted amount as {0}
        /// and the currency name as {1} into a template.
        /// </summary>
        public static string GetMaLoai90(decimal tien, decimal tien_nt, string ma_nt)
        {
            try
            {
                string M_ma_nt0 = EVROTRO.M_ma_nt0;
                // When the home currency is VND, it is shown by its word "đồng" instead of the
                // code.
                if (M_ma_nt0 == "VND") M_ma_nt0 = "đồng";
                string tien_money = EVROTRO.M_IP_TIEN; 
                // For a foreign-currency voucher, when M_RELEASED_FC is "1", the foreign amount,
                // the foreign format and the dmnt currency name are used.
                if (EVROTRO.M_ma_nt0 != ma_nt && M_RELEASED_FC == "1")
                {
                    tien = tien_nt;
                    tien_money = EVROTRO.M_IP_TIEN_NT;
                    M_ma_nt0 = GetFcName(ma_nt);
                }
                // The option text becomes a format specifier. With tien_money "#,##0", 1234567 is
                // shown as 1,234,567 under a culture that groups with commas.
                string tiendisplay = string.Format("{0:" + $"{tien_money}" + "}", tien);
                // The template is cached in a static field. The first call sets the built-in text,
                // then replaces it with noi_dung from dmloai where ma_loai is 90, if such a row
                // exists.
                if (_dien_giai_loai_thue90 != "")
                    return string.Format(_dien_giai_loai_thue90, tiendisplay, M_ma_nt0);
                _dien_giai_loai_thue90 = "Đã giảm {0} {1}, tương ứng 20% mức tỷ lệ % để tính thuế giá trị gia tăng theo Nghị quyết số 43/2022/QH15.";
                string ms = string.Format($"SELECT noi_dung FROM dmloai WHERE ma_loai = '90'");
                System.Data.DataSet ds = new SqlCommand(ms).ExcuteReader();
                if (ds.Tables[0].Rows.Count > 0)
                    _dien_giai_loai_thue90 = ds.Tables[0].Rows[0]["noi_dung"].ToString().Trim();
                return string.Format(_dien_giai_loai_thue90, tiendisplay, M_ma_nt0);
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }

            // Reached only after an exception has been logged; the result is the bare amount,
            // which may already be the foreign amount.
            return string.Format("{0}", tien);
        }

        //DieuChinhLoai90
        public static void DieuChinhLoai90(DataSet data)
        {
            // For each master row, the type 90 detail rows whose key equals its stt_rec are merged
            // into one note row.
            foreach (DataRow rT6 in data.Tables[0].Rows)
            {
                var grt7 = from rT7 in data.Tables[1].Rows.Cast<DataRow>()
                           where rT7["key"].ToString() == rT6["stt_rec"].ToString() && rT7["ma_loai"].ToString().Trim() == "90"
                           select rT7;
                DataRow[] rr7 = grt7.ToArray();
                if (!grt7.Any())
                    continue;

                // The new row copies every value from the first matching row; amount and tax are
                // then set to 0 and the unit is left blank.
                DataRow toadd = data.Tables[1].NewRow();
                toadd.ItemArray = rr7[0].ItemArray;                 // sao chép vào dòng mới
                toadd["tien"] = 0;                                  // tiền 0
                toadd["thue"] = 0;                                  // thuế 0
                toadd["dvt"] = "";                                  // Đonvi tinh rỗng
                // thue_suati is set to -1 only when that column exists.
                if (data.Tables[1].Columns.Contains("thue_suati")) toadd["thue_suati"] = -1;
                // Adds the tien of every type 90 row and takes the absolute value; rows of -100
                // and -50 give 150.
                decimal tien = rr7.Sum(b => ParseDecimal(b["tien"], 0));
                tien = Math.Abs(tien);
                // The sign turns negative again when M_MA_CT is in ds_ma_ct_dc_giam (ignoring
                // case), M_TT_AD_HDDT is "2", and any other line of the same voucher has a
                // negative tien; in the example above this gives -150.
                if (ds_ma_ct_dc_giam.Any(x => x.Equals(M_MA_CT, StringComparison.OrdinalIgnoreCase)) && M_TT_AD_HDDT.Equals("2"))
                {
                    if (data.Tables[1].Rows.Cast<DataRow>().Where(b => b["key"].ToString() == rT6["stt_rec"].ToString() && b["ma_loai"].ToString().Trim() != "90").Any(b => ParseDecimal(b["tien"], 0) < 0))
                        tien = -tien;
                }
                // The same value is passed as both tien and tien_nt, so the amount is identical
                // whichever currency branch GetMaLoai90 takes.
                toadd["ten_vt"] = GetMaLoai90(tien, tien, rT6["ma_nt"].ToString().Trim());
                if (data.Tables[1].Columns.Contains("xu_ly"))
                    toadd["xu_ly"] = GetTinhChat("4");              // Phục vụ dòng Ghi chú.
                // The rows are removed from rr7, an array built earlier, so removal does not
                // disturb the loop; the merged row is added at the end of the table.
                foreach (DataRow rr7to in rr7)
                    data.Tables[1].Rows.Remove(rr7to);                   // remove 90
                data.Tables[1].Rows.Add(toadd);
            }

            return;
        }

        //Tính thuế dòng
        public static void DieuchinhThueLoai4(DataSet data)
        {
            // These changes apply only when EInfo.Partner is 4.
            if (EInfo.Partner != 4)
                return;

            // Selects the note rows, marked by xu_ly or by a thue_suati of -9. A merged type 90
            // row with thue_suati -1 is caught through xu_ly and changed to -9.
            var grt4 = from rT6 in data.Tables[1].Rows.Cast<DataRow>()
                       where rT6["xu_ly"].ToString().Trim() == GetTinhChat("4") || (rT6.Table.Columns.Contains("thue_suati") && ParseDecimal(rT6["thue_suati"], 0) == -9)
                       select rT6;
            DataRow[] rr6 = grt4.ToArray();
            if (!grt4.Any()) return;
            for (int i = 0; i < rr6.Length; i++)
            {
                if (data.Tables[1].Columns.Contains("thue_suati")) rr6[i]["thue_suati"] = -9;
                if (data.Tables[1].Columns.Contains("thue")) rr6[i]["thue"] = 0;
            }
            // AcceptChanges sets every row in the table to Unchanged, so these edits no longer
            // show as pending changes.
            data.Tables[1].AcceptChanges();
            return;
        }

        private static void UpdateDestroyInfo(string _stt_rec, DateTime ngay_ct, int user_id, bool isbs)
        {
            // Runs only when Partner is 4, and then either isbs is false or DestroyInfo reports
            // existing information; isbs without that information skips the call.
            if (!(EInfo.Partner == 4 && (DestroyInfo.IsExistInfo() || !isbs)))
                return;
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[UpdateDestroyInfo] @stt_rec, @ngay_ct, @user_id, @bs");
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
                cmd.Parameters.Add("@bs", SqlDbType.Bit).Value = isbs;
                // When isbs is true, three more arguments come from the first row of
                // DestroyInfo.HuyTB, and an empty ngay_bb is sent as a database null.
                if (isbs)
                {
                    cmd.CommandText = "exec [dbo].[UpdateDestroyInfo] @stt_rec, @ngay_ct, @user_id, @bs, @so_bb, @ngay_bb, @ly_do";
                    cmd.Parameters.Add("@so_bb", SqlDbType.NVarChar).Value = DestroyInfo.HuyTB.Rows[0]["so_bb"].ToString().Trim();
                    if (string.IsNullOrEmpty(DestroyInfo.HuyTB.Rows[0]["ngay_bb"].ToString()))
                        cmd.Parameters.Add("@ngay_bb", SqlDbType.DateTime).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@ngay_bb", SqlDbType.DateTime).Value = Convert.ToDateTime(DestroyInfo.HuyTB.Rows[0]["ngay_bb"]);
                    cmd.Parameters.Add("@ly_do", SqlDbType.NVarChar).Value = DestroyInfo.HuyTB.Rows[0]["ly_do"].ToString().Trim();
                }
                cmd.ExcuteNonQuery();
                // DestroyInfo is cleared only after the call succeeds. On an exception it is kept
                // and the exception is passed on to the caller.
                DestroyInfo.Reset();
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Cập nhật stt,count số dòng chiết khấu
        public static void CapnhatSttTinhchat4(DataSet data)     //Sau tách loại4, sẽ dùng stt bình thường
        {
            // Renumbers stt only for Partner 4, and only when the detail table has an stt column.
            if (EInfo.Partner != 4)
                return;
            if (!data.Tables[1].Columns.Contains("stt"))
                return;

            Int32 stt = 1;
            for (int i = 0; i < data.Tables[1].Rows.Count; i++)
            {
                // When M_STT_GHICHU is "1", every row is numbered. Otherwise note rows get a null
                // stt and the other rows are numbered without gaps: item, note, item gives 1,
                // null, 2 instead of 1, 2, 3.
                if (M_STT_GHICHU == "1")
                    data.Tables[1].Rows[i]["stt"] = stt++;
                else
                {
                    if (data.Tables[1].Rows[i]["xu_ly"].ToString().Trim() == GetTinhChat("4"))
                        data.Tables[1].Rows[i]["stt"] = System.DBNull.Value;
                    else
                        data.Tables[1].Rows[i]["stt"] = stt++;
                }
            }
        }
    }
}
