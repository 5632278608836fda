/*
 * Runs pre-release checks and bookkeeping for electronic invoices as static members of a partial
 * class. Each check method sends one voucher's ma_ct/stt_rec to the database. When the voucher
 * fails, the method appends its number to a shared static DataTable or string. A matching message
 * method later joins those numbers into one comma-separated message box, so callers run a check
 * over a batch first and then call its message method once. UpdateInvReleased and
 * UpdateInvReleased2 track release state both in the in-memory Invoices_Released table and in the
 * database. DataMinvoice, DieuChinhLoai90, DieuchinhThueLoai4 and CapnhatSttTinhchat4 reshape
 * master/detail DataSets, and the two UpdateDestroyInfo methods write cancellation details taken
 * from DestroyInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using FA11Einvoice;
using JalroTra;
using SmErrorLib;

namespace CALMEVIA
{
    public partial class CALMEVIA : JalroTra.StartupBase
    {
        /// <summary>
        /// Static constructor that gives the shared static fields their starting values before the
        /// class is first used. Several later members depend on these values, such as the
        /// empty-string markers for lazy loading and the column layout of Invoices_Released.
        /// </summary>
        static CALMEVIA()
        {
            cmd = new SqlCommand();
            chekacc = true;
            InvoiceDataText = string.Empty;
            M_KT_NGAY_HDDT = 0;
            M_IMPORT_HDDT = 0;
            M_NHIEU_TS = 0;
            M_EMAIL_RELEASED = string.Empty;
            M_READ_FC = false;
            M_SD_HDDT = string.Empty;
            M_SD_TOKEN = string.Empty;
            M_KHONG_THUE = string.Empty;
            M_KO_TINH_THUE = string.Empty;
            M_THUE_THUHO = string.Empty;
            M_TIEN_0_THUE = string.Empty;
            M_THUE_TS_35 = string.Empty;
            M_THUE_TS_07 = string.Empty;
            M_THEM_CK_HDDT = string.Empty;
            M_TEN_CK = string.Empty;
            VoucherCode = string.Empty;
            M_MA_QS = string.Empty;
            sttDieuChinh = string.Empty;
            sttThayThe = string.Empty;
            phThayThe = string.Empty;
            phDieuChinh = string.Empty;
            serial = string.Empty;
            pattern = string.Empty;
            despattern = string.Empty;
            M_PH_HDDT_HD4 = string.Empty;
            M_RELEASED_FC = string.Empty;
            M_TEMP_SUM_KM = string.Empty;
            MultiTaxVoucherCodes = null;
            M_READ_LAN = string.Empty;
            M_DVCS = string.Empty;
            _Para = string.Empty;
            strLan = string.Empty;
            Xuly0 = -1;
            M_LIMIT_HDDT = 100;
            M_LIMIT_HDDT_CT = 300;
            M_TT_AD_HDDT = string.Empty;
            M_NGAY_KY_HD = string.Empty;
            reUpdateNgayHT = 0;
            // Msg is the shared message box that every reporting method in this class uses; each
            // call passes a numeric message id together with the text.
            Msg = new MsgBoxEx("CALMEVIA");
            M_EDIT_DC_TT = 0;
            isWarringLT = false;
            M_CANCEL_ACTION_HDDT = 0;
            isErrorLib0 = false;
            M_SD_QD635 = string.Empty;
            NCC635 = new int[] { 1, 4, 5 };
            error_list_fast = new string[] { "420", "435", "460", "601", "602", "604", "810" };
            errCodeNotInList = new string[]
            {
                "1011", "131", "132", "133", "134", "135", "136", "152", "3000", "460",
                "500", "501", "502", "601", "602", "604", "611", "701", "702", "703",
                "705", "711", "730", "731", "78001", "78010", "78011", "78012", "78013", "78014",
                "78015", "78025", "800", "801", "802", "803", "804", "807", "808", "809",
                "812", "813", "814", "815", "816", "817", "818", "819", "835", "900",
                "901", "902"
            };
            stt_rec_hdb = string.Empty;
            Type_HD = "";
            isCancelEInvoice = false;
            MesCV_Released = string.Empty;
            // Columns are in the order stt_rec, ma_ct, is_released; UpdateInvReleased and
            // UpdateInvReleased2 add rows by position in this order, so reordering the columns
            // would put values in the wrong fields.
            Invoices_Released = new DataTable
            {
                Columns =
                {
                    new DataColumn("stt_rec", typeof(string)),
                    new DataColumn("ma_ct", typeof(string)),
                    new DataColumn("is_released", typeof(bool))
                }
            };
            // An empty string means "not loaded yet" for M_IP_TIEN, M_IP_TIEN_NT and GetMaLoai90's
            // template, so these must start empty for the lazy reads to happen.
            ip_tien = "";
            ip_tien_nt = "";
            _dien_giai_loai_thue90 = "";
        }

        /// <summary>
        /// Reads the amount format option once and caches it in ip_tien. If the option itself is
        /// empty, the cache stays empty and the option is read again on every access.
        /// </summary>
        public static string M_IP_TIEN
        {
            get
            {
                if (ip_tien != string.Empty) return ip_tien;
                ip_tien = SysObj.GetOption("M_IP_TIEN").ToString();
                return ip_tien;
            }
        }

        /// <summary>
        /// Same lazy caching as M_IP_TIEN, but for the foreign-currency amount format that
        /// GetMaLoai90 uses when an invoice is released in foreign currency.
        /// </summary>
        public static string M_IP_TIEN_NT
        {
            get
            {
                if (ip_tien_nt != string.Empty) return ip_tien_nt;
                ip_tien_nt = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                return ip_tien_nt;
            }
        }

        /// <summary>
        /// Voucher codes for which DieuChinhLoai90 may flip the merged line's sign; they are
        /// matched against VoucherCode ignoring case.
        /// </summary>
        public static string[] ds_ma_ct_dc_giam = "HD3;PNF;HD4;HD5;HD7;PX7".Split(';');

        /// <summary>
        /// Calls the stored procedure CheckVoucher_Released; a nonzero first cell means the voucher
        /// is already released. A null ma_ct or stt_rec is sent as an empty string, an empty result
        /// returns false, and so_ct must not be null because it is trimmed.
        /// </summary>
        public static bool checkVoucher_Released(string ma_ct, string stt_rec, string so_ct)
        {
            bool flag = false;
            SqlCommand cmd = new SqlCommand("EXEC CheckVoucher_Released @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            var dt = Sql.ExcuteReader(cmd).Tables[0];

            // tồn tại HĐ
            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0][0].ToString().Trim()) != 0)
            {
                // Numbers pile up with a trailing comma, e.g. "001," then "001,002,";
                // MesCheckVoucher_Released removes the last comma.
                MesCV_Released += so_ct.Trim() + ",";
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Drops one trailing comma, so "001,002," becomes "001,002". It then picks Vietnamese text
        /// when strLan is "V" and English otherwise. MesCV_Released is not reset here.
        /// </summary>
        public static void MesCheckVoucher_Released()
        {
            if (MesCV_Released != string.Empty && MesCV_Released.LastIndexOf(",") == MesCV_Released.Length - 1)
                MesCV_Released = MesCV_Released.Substring(0, MesCV_Released.Length - 1);

            string LanMes = string.Empty;
            if (strLan.Trim().Equals("V")) LanMes = "Hóa đơn số " + MesCV_Released + " đã được phát hành!";
            else LanMes = "Invoice no " + MesCV_Released + " has been released!";
            Msg.Show(5153, "[" + LanMes + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        // phát hành HĐ trong M40, M42 khi HĐ là hóa đơn thay thế/số điều chỉnh thì ko phát hành
        public static bool checkDC_TT(string ma_ct, string stt_rec, string so_ct)
        {
            bool flag = false;
            // Builds one T-SQL batch whose inner query runs through sp_executesql, so quotes
            // inside it are doubled. MAX picks the strongest match: 1 means ph27 has stt_rec_dc, 2
            // means ct24 (or ct23) has both so_hdb and stt_rec_hdb, and 3 means a row exists in
            // the replacement table. For example, 1 and 3 together yield 3.
            string cmd_check_invoices = @" DECLARE @cmd NVARCHAR(max) SET @cmd = 'SELECT MAX(items) FROM (";
            // kiểm tra ps có điều điều chỉnh ko
            cmd_check_invoices += @" SELECT CASE WHEN EXISTS(SELECT TOP 1 1 FROM ph27 WHERE stt_rec = @stt_rec AND ISNULL(stt_rec_dc,'''') <> '''') THEN 1 ELSE 0 END items UNION ALL";
            // kiểm tra ct24 có có hdb ko
            cmd_check_invoices += @" SELECT CASE WHEN EXISTS (SELECT TOP 1 1 FROM ct24 WHERE stt_rec = @stt_rec AND ISNULL(so_hdb,'''') <> '''' AND ISNULL(stt_rec_hdb,'''') <> '''') THEN 2 ELSE 0 END items UNION ALL";
            // kiểm tra hóa đơn thay thế
            cmd_check_invoices += @" SELECT CASE WHEN EXISTS (SELECT 1 FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + @" WHERE stt_rec1 = @stt_rec) THEN 3 ELSE 0 END items'";
            // CN M49: kiem tra them cho ct23
            cmd_check_invoices += @" IF EXISTS(SELECT 1 FROM sys.tables WHERE NAME LIKE 'ct23')";
            // Added only when sys.tables has a table named ct23, so the batch still runs on
            // databases without it. Its result is 2 like the ct24 branch.
            cmd_check_invoices += @" SET @cmd = @cmd + ' UNION ALL SELECT CASE WHEN EXISTS (SELECT TOP 1 1 FROM ct23 WHERE stt_rec = @stt_rec AND ISNULL(so_hdb,'''') <> '''' AND ISNULL(stt_rec_hdb,'''') <> '''') THEN 2 ELSE 0 END items'";
            cmd_check_invoices += @" SET @cmd = @cmd + ') a' EXEC sp_executesql @cmd, N'@stt_rec VARCHAR(8000)', @stt_rec";
            SqlCommand cmd = new SqlCommand(cmd_check_invoices);
            // stt_rec is trimmed here, so a null stt_rec throws instead of being sent as empty.
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec.Trim();

            // The scalar must be an int for the cast. Results 1 or 2 file the voucher as an
            // adjustment in dtCheck_DC, 3 files it as a replacement in dtCheck_TT, and 0 leaves it
            // unlisted. Each comparison runs the command again.
            if ((int)Sql.ExcuteScalar(cmd) == 1 || (int)Sql.ExcuteScalar(cmd) == 2)
            {
                dtCheck_DC.Rows.Add(ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim());
                flag = true;
            }
            else if ((int)Sql.ExcuteScalar(cmd) == 3)
            {
                dtCheck_TT.Rows.Add(ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim());
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Shows adjustment invoices first. The replacement list is shown only when dtCheck_DC is
        /// empty, so with both kinds present one call reports just the adjustments. Both messages
        /// use id 5025.
        /// </summary>
        public static void Mes_checkDC_TT()
        {
            string inv_no_dc = "";
            string inv_no_tt = "";

            if (dtCheck_DC.Rows.Count > 0)
            {
                for (int i = 0; i < dtCheck_DC.Rows.Count; i++)
                {
                    inv_no_dc += dtCheck_DC.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtCheck_DC.Rows.Count - 1) inv_no_dc += ",";
                }
                Msg.Show(5025, "Hóa đơn số [" + inv_no_dc + "] là hóa đơn điều chỉnh, không thể phát hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            if (dtCheck_DC.Rows.Count == 0)
            {
                if (dtCheck_TT.Rows.Count > 0)
                {
                    for (int i = 0; i < dtCheck_TT.Rows.Count; i++)
                    {
                        inv_no_tt += dtCheck_TT.Rows[i]["so_ct"].ToString().Trim();
                        if (i < dtCheck_TT.Rows.Count - 1) inv_no_tt += ",";
                    }
                    Msg.Show(5025, "Hóa đơn số [" + inv_no_tt + "] là hóa đơn thay thế, không thể phát hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Overload with st that counts rows in r_invoices for the voucher. Only a count of exactly
        /// 1 lists it in dtVoucher_released; 0 or any other count returns false. Null arguments
        /// throw because they are trimmed.
        /// </summary>
        public static bool checkVoucher_Released(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool flag = false;
            SqlCommand cmd = new SqlCommand("SELECT COUNT(1) FROM r_invoices WHERE ma_ct = @ma_ct AND stt_rec = @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec.Trim();
            if ((int)Sql.ExcuteScalar(cmd) == 1)
            {
                dtVoucher_released.Rows.Add(ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim());
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// getMesStatusHDDT(st) supplies the action word placed in the text, so st should be the
        /// same value passed to the check calls.
        /// </summary>
        public static void Mes_checkVoucher_Released(int st)
        {
            string inv_no = "";
            if (dtVoucher_released.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucher_released.Rows.Count; i++)
                {
                    inv_no += dtVoucher_released.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucher_released.Rows.Count - 1) inv_no += ",";
                }
                Msg.Show(5023, "Hóa đơn số [" + inv_no + "] đang được phát hành, không thể [" + getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Any result from CheckCt_SDHDDT other than 1 flags the voucher. Unlike the other checks,
        /// it stores ma_ct, stt_rec and so_ct untrimmed.
        /// </summary>
        public static bool checkCT_SDHDDT(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool flag = false;
            SqlCommand cmd = new SqlCommand("EXEC CheckCt_SDHDDT @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            if ((int)Sql.ExcuteScalar(cmd) != 1)
            {
                dtVoucherEdit_sdhddt.Rows.Add(ma_ct, stt_rec, so_ct);
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Lists vouchers collected by checkCT_SDHDDT under message 5021, with the action text
        /// taken from st.
        /// </summary>
        public static void Mes_checkCT_SDHDDT(int st)
        {
            string inv_no = "";
            if (dtVoucherEdit_sdhddt.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_sdhddt.Rows.Count; i++)
                {
                    inv_no += dtVoucherEdit_sdhddt.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_sdhddt.Rows.Count - 1) inv_no += ",";
                }
                Msg.Show(5021, "Hóa đơn số [" + inv_no + "] không sử dụng hóa đơn điện tử hoặc đã xóa, không thể [" + getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// A voucher is flagged when the first cell from CheckHDDT_postct00 is anything other than
        /// 2, and an empty result set does not flag it. A DBNull cell becomes "" and int.Parse then
        /// throws FormatException.
        /// </summary>
        public static bool checkPostCT00(string ma_ct, string stt_rec, string so_ct, int st)
        {
            bool flag = false;
            SqlCommand cmd = new SqlCommand("EXEC CheckHDDT_postct00 @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            var dt = Sql.ExcuteReader(cmd).Tables[0];

            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0][0].ToString().Trim()) != 2)
            {
                dtVoucherEdit_postct00.Rows.Add(ma_ct, stt_rec, so_ct);
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// Reports vouchers collected by checkPostCT00 under message 5012.
        /// </summary>
        public static void Mes_checkPostCT00(int st)
        {
            string inv_no = string.Empty;
            if (dtVoucherEdit_postct00.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_postct00.Rows.Count; i++)
                {
                    inv_no += dtVoucherEdit_postct00.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_postct00.Rows.Count - 1) inv_no += ",";
                }
                Msg.Show(5012, "Hóa đơn số [" + inv_no + "] chưa ghi sổ cái, không thể [" + getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// A nonzero result from CheckVoucherHDDT_Edit lists the voucher in dtVoucherEdit_hddt,
        /// which showListVoucherEdit reports afterwards.
        /// </summary>
        public static bool checkVoucherEdit(string ma_ct, string stt_rec, string so_ct, int st) // check voucher edit
        {
            bool flag = false;
            SqlCommand cmd = new SqlCommand("EXEC CheckVoucherHDDT_Edit @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            if ((int)Sql.ExcuteScalar(cmd) != 0)
            {
                dtVoucherEdit_hddt.Rows.Add(ma_ct, stt_rec, so_ct);
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// With tt == 1 a new row starts as not released; any other tt marks matching rows as
        /// released. Matching uses object.Equals on the raw strings, so case and spaces must match
        /// what was added. The stored procedure is then called with tt in both cases.
        /// </summary>
        public static void UpdateInvReleased(string ma_ct, string stt_rec, int tt)
        {
            if (tt == 1) Invoices_Released.Rows.Add(stt_rec, ma_ct, false);
            else Invoices_Released.AsEnumerable().Where(r => object.Equals(r["stt_rec"], stt_rec) && object.Equals(r["ma_ct"], ma_ct)).ToList().ForEach(r => r["is_released"] = true);
            SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, @tt");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            cmd.Parameters.Add("@tt", SqlDbType.Int).Value = tt;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Batch form of UpdateInvReleased that trims each row's values and makes one separate
        /// stored-procedure call per row. An exception at one row leaves earlier rows already
        /// updated in both the table and the database.
        /// </summary>
        public static void UpdateInvReleased2(DataTable daSourcee, int tt)
        {
            for (int i = 0; i < daSourcee.Rows.Count; i++)
            {
                string _ma_ct = daSourcee.Rows[i]["ma_ct"].ToString().Trim();
                string _stt_rec = daSourcee.Rows[i]["stt_rec"].ToString().Trim();

                if (tt == 1) Invoices_Released.Rows.Add(_stt_rec, _ma_ct, false);
                else Invoices_Released.AsEnumerable().Where(r => object.Equals(r["stt_rec"], _stt_rec) && object.Equals(r["ma_ct"], _ma_ct)).ToList().ForEach(r => r["is_released"] = true);

                SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, @tt");
                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = _ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec;
                cmd.Parameters.Add("@tt", SqlDbType.Int).Value = tt;
                Sql.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Reports vouchers collected by checkVoucherEdit under message 4569.
        /// </summary>
        public static void showListVoucherEdit(int st)
        {
            string inv_no = "";
            if (dtVoucherEdit_hddt.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_hddt.Rows.Count; i++)
                {
                    inv_no += dtVoucherEdit_hddt.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_hddt.Rows.Count - 1) inv_no += ",";
                }
                Msg.Show(4569, "Hóa đơn số [" + inv_no + "] đang chỉnh sửa, xóa không thể [" + getMesStatusHDDT(st) + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Only row 0 of Master is rewritten, so one header per DataSet is assumed. The format
        /// writes '-' and then replaces it with '/', because '/' in a .NET custom format would be
        /// the culture's date separator.
        /// </summary>
        private static DataSet DataMinvoice(DataSet data)
        {
            if (data.Tables["Master"].Columns.Contains("ngay_hd"))
                data.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(data.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('-', '/');

            if (data.Tables.Contains("detail"))
            {
                if (!data.Tables["detail"].Columns.Contains("stt")) data.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!data.Tables["detail"].Columns.Contains("thue_suat")) data.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!data.Tables["detail"].Columns.Contains("t_thue")) data.Tables["detail"].Columns.Add("t_thue", typeof(decimal));
                // Missing columns are added first so the loop can fill them. stt counts 1, 2, 3 in
                // row order, and t_thue copies thue.
                var dem = data.Tables["detail"].Rows.Count;
                // Parsed even when per-line rates are used, so Master thue_suat must always hold a
                // valid decimal or this throws.
                decimal ts = decimal.Parse(data.Tables["Master"].Rows[0]["thue_suat"].ToString());
                for (int i = 0; i < dem; i++)
                {
                    data.Tables["detail"].Rows[i]["stt"] = i + 1;
                    // When IsNhieuts(VoucherCode) is true, each line keeps its own thue_suati
                    // rate; otherwise every line gets the header rate.
                    if (IsNhieuts(VoucherCode)) data.Tables["detail"].Rows[i]["thue_suat"] = data.Tables["detail"].Rows[i]["thue_suati"];
                    else data.Tables["detail"].Rows[i]["thue_suat"] = ts;
                    data.Tables["detail"].Rows[i]["t_thue"] = data.Tables["detail"].Rows[i]["thue"];
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the parsed decimal. A null obj parses defaultvalue, so the default is returned,
        /// but text that fails to parse gives 0: ParseDecimal(null, 5) is 5 while
        /// ParseDecimal("abc", 5) is 0. Parsing follows the current culture.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal val = 0;
            decimal.TryParse((obj != null ? obj.ToString() : defaultvalue.ToString()), out val);
            return val;
        }

        /// <summary>
        /// Looks up the currency's ten_nt in dmnt and falls back to the code itself when no row is
        /// found.
        /// </summary>
        public static string GetFcName(string ma_nt)
        {
            SqlCommand cmd = new SqlCommand("SELECT ten_nt FROM dmnt WHERE ma_nt = @Ma_nt");
            cmd.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = ma_nt;
            var data = Sql.ExcuteReader(cmd);

            if (data.Tables[0].Rows.Count > 0) return data.Tables[0].Rows[0]["ten_nt"].ToString().Trim();
            else return ma_nt;
        }

        /// <summary>
        /// Builds the description for the merged 90 line from a template in which {0} is the
        /// formatted amount and {1} the currency word. VND is shown as "đồng". A foreign currency
        /// with M_RELEASED_FC "1" uses tien_nt, the foreign format and the currency name. Any
        /// exception is logged and the plain amount is returned.
        /// </summary>
        public static string GetMaLoai90(decimal tien, decimal tien_nt, string ma_nt)
        {
            try
            {
                string ma_nt0 = BaseCurrencyCode;
                if (ma_nt0 == "VND")
                    ma_nt0 = "đồng";

                string fmt = M_IP_TIEN;
                if (BaseCurrencyCode != ma_nt && M_RELEASED_FC == "1")
                {
                    tien = tien_nt;
                    fmt = M_IP_TIEN_NT;
                    ma_nt0 = GetFcName(ma_nt);
                }
                // tiền định dạng theo nt
                string tien2 = String.Format("{0:" + fmt + "}", tien);
                // The template is cached in _dien_giai_loai_thue90 after the first call. The
                // built-in default is replaced by dmloai.noi_dung for ma_loai '90' when that row
                // exists, and the query is not repeated afterwards.
                if (_dien_giai_loai_thue90 != "")
                {
                    return string.Format(_dien_giai_loai_thue90, tien2, ma_nt0);
                }
                else
                {
                    _dien_giai_loai_thue90 = @"Đã giảm {0} {1}, tương ứng 20% mức tỷ lệ % để tính thuế giá trị gia tăng theo Nghị quyết số 43/2022/QH15.";
                    var cmd = string.Format("SELECT noi_dung FROM dmloai WHERE ma_loai = '90'");
                    var data = Sql.ExcuteReader(new SqlCommand(cmd));
                    if (data.Tables[0].Rows.Count > 0) _dien_giai_loai_thue90 = data.Tables[0].Rows[0]["noi_dung"].ToString().Trim();
                    return string.Format(_dien_giai_loai_thue90, tien2, ma_nt0);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return string.Format("{0}", tien);
        }

        //them yeu cầu gom các dòng thu lệ phí 90% vào làm 1, sửa nội dung thu lệ phí
        public static void DieuChinhLoai90(DataSet data)
        {
            DataRow[] r90;
            DataRow newRow;
            decimal tong;
            foreach (DataRow invHeader in data.Tables[0].Rows)
            {
                r90 = data.Tables[1].Rows.Cast<DataRow>().Where(b => b["stt_rec"].ToString() == invHeader["stt_rec"].ToString() && b["thue_suat"].ToString() == "90").ToArray();

                if (!r90.Any()) continue;  //không tồn tại lệ phí 90

                newRow = data.Tables[1].NewRow();
                newRow.ItemArray = r90[0].ItemArray;
                newRow["tien"] = 0;
                newRow["thue"] = 0;
                newRow["dvt"] = "";
                if (data.Tables[1].Columns.Contains("thue_suati"))
                    newRow["thue_suati"] = -1; //hóa đơn ko nhân 100%

                // The sum is made positive whatever the sign of the lines: tien of -300 and -200
                // gives 500.
                tong = r90.Sum(b => ParseDecimal(b["tien"], 0));
                tong = Math.Abs(tong);

                // trường hợp phiếu điều chỉnh tiền mặc định là âm, check nếu có dòng tiền dương thì lệ phí là âm 
                if (ds_ma_ct_dc_giam.Any(x => x.Equals(VoucherCode, StringComparison.OrdinalIgnoreCase)) && M_TT_AD_HDDT.Equals("2"))
                {
                    // This test scans every 90 row in Tables[1], not just the current header's. If
                    // any of them is negative, the text shows -500 instead of 500.
                    if (data.Tables[1].Rows.Cast<DataRow>().Where(o => o["thue_suat"].ToString() == "90").Where(b => ParseDecimal(b["tien"], 0) < 0).Any()) tong = -tong; //dong phieu có dối dấu cùng âm hoặc cùng dương
                }
                // The same sum is passed as tien and tien_nt, so the foreign-currency branch
                // formats this amount with the foreign format.
                newRow["ten_vt"] = GetMaLoai90(tong, tong, invHeader["ma_nt"].ToString().Trim());
                if (data.Tables[1].Columns.Contains("xu_ly")) // M40 ko có trường @XU_LY
                    newRow["xu_ly"] = GetTinhChat("4");

                foreach (DataRow dr in r90) data.Tables[1].Rows.Remove(dr);
                data.Tables[1].Rows.Add(newRow);
            }
        }

        //chinh thue t=0, còn o MM tinh chính xác thành tien, thue, thanh toán
        public static void DieuchinhThueLoai4(DataSet data)
        {
            if (EInfo.Partner != Partner.Misa) return;

            // Field<string> and Field<decimal?> require xu_ly to be a string column and thue_suati
            // a decimal column. If there is no xu_ly column, no rows are selected.
            DataRow[] rows = data.Tables[1].Rows.Cast<DataRow>().Where(r => data.Tables[1].Columns.Contains("xu_ly") && r.Field<string>("xu_ly") == GetTinhChat("4") && (!data.Tables[1].Columns.Contains("thue_suati") || r.Field<decimal?>("thue_suati")!=-1)).ToArray();
            if (!rows.Any()) return; //ko tinh chat 4

            for (int i = 0; i < rows.Length; i++)
            {
                if (data.Tables[1].Columns.Contains("thue_suati")) rows[i]["thue_suati"] = -9;
                if (data.Tables[1].Columns.Contains("thue")) rows[i]["thue"] = 0;
            }
            // AcceptChanges commits the edits, so these rows no longer count as modified.
            data.Tables[1].AcceptChanges();
        }

        //cập nhật thông tin hủy bỏ
        private static void UpdateDestroyInfo(string _stt_rec, DateTime ngay_ct, int user_id, bool isbs)
        {
            // Proceeds only for the matching partner. With isbs false it runs whether or not
            // DestroyInfo holds data; with isbs true it needs DestroyInfo.IsExistInfo().
            if (EInfo.Partner != Partner.Misa || !(DestroyInfo.IsExistInfo() || !isbs)) return;
            try
            {
                SqlCommand cmdUpdateDetroyInfo = new SqlCommand("exec [dbo].[UpdateDestroyInfo] @stt_rec, @ngay_ct, @user_id, @bs");

                cmdUpdateDetroyInfo.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec;
                cmdUpdateDetroyInfo.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                cmdUpdateDetroyInfo.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
                cmdUpdateDetroyInfo.Parameters.Add("@bs", SqlDbType.Bit).Value = isbs;
                if (isbs) // isbs = true huy bien ban | isbs = false đã hủy => bỏ hủy
                {
                    cmdUpdateDetroyInfo.CommandText = "exec [dbo].[UpdateDestroyInfo] @stt_rec, @ngay_ct, @user_id, @bs, @so_bb, @ngay_bb, @ly_do";
                    cmdUpdateDetroyInfo.Parameters.Add("@so_bb", SqlDbType.NVarChar).Value = DestroyInfo.HuyTB.Rows[0]["so_bb"].ToString().Trim();
                    if (String.IsNullOrEmpty(DestroyInfo.HuyTB.Rows[0]["ngay_bb"].ToString()))
                        cmdUpdateDetroyInfo.Parameters.Add("@ngay_bb", SqlDbType.DateTime).Value = DBNull.Value;
                    else cmdUpdateDetroyInfo.Parameters.Add("@ngay_bb", SqlDbType.DateTime).Value = Convert.ToDateTime(DestroyInfo.HuyTB.Rows[0]["ngay_bb"].ToString());
                    cmdUpdateDetroyInfo.Parameters.Add("@ly_do", SqlDbType.NVarChar).Value = DestroyInfo.HuyTB.Rows[0]["ly_do"].ToString().Trim();
                }

                Sql.ExcuteNonQuery(cmdUpdateDetroyInfo);
                // DestroyInfo is cleared only after the call succeeds. On an exception it is kept
                // and the exception is passed on to the caller.
                DestroyInfo.Reset();
            }
            catch (Exception)
            {
                throw;
            }
        }

        //cập nhật thông tin hủy bỏ cho hóa đơn hàng loạt
        private static void UpdateDestroyInfoHL(DataTable data, bool isbs)
        {
            string reclist = string.Join(";", data.DefaultView.Cast<DataRowView>().Select(x => x["ma_ct"].ToString().Trim() + "," + x["stt_rec"].ToString().Trim()).Distinct().ToArray());

            // Returns early on an empty list, on another partner, or when isbs is true and
            // DestroyInfo holds nothing.
            if (string.IsNullOrEmpty(reclist) || EInfo.Partner != Partner.Misa || !(DestroyInfo.IsExistInfo() || !isbs)) return;
            try
            {
                SqlCommand cmdUpdateDetroyInfo = new SqlCommand("exec [dbo].[UpdateDestroyInfoHL] @reclist");

                cmdUpdateDetroyInfo.Parameters.Add("@reclist", SqlDbType.VarChar).Value = reclist;
                if (isbs)
                {
                    // Only isbs true adds the bs flag, the user id from SysObj.UserInfo row 0
                    // (cast to int) and ly_do; isbs false sends the record list alone.
                    cmdUpdateDetroyInfo.CommandText = "exec [dbo].[UpdateDestroyInfoHL] @reclist, @user_id, @bs, @ly_do";
                    cmdUpdateDetroyInfo.Parameters.Add("@bs", SqlDbType.Bit).Value = isbs;
                    cmdUpdateDetroyInfo.Parameters.Add("@user_id", SqlDbType.Int).Value = (int)SysObj.UserInfo.Rows[0]["user_id"];
                    cmdUpdateDetroyInfo.Parameters.Add("@ly_do", SqlDbType.NVarChar).Value = DestroyInfo.HuyTB.Rows[0]["ly_do"].ToString().Trim();
                }

                Sql.ExcuteNonQuery(cmdUpdateDetroyInfo);
                // As in UpdateDestroyInfo, DestroyInfo is cleared only after a successful call; an
                // exception skips the reset and reaches the caller.
                DestroyInfo.Reset();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Renumbers stt within each group of detail rows that share the same "key", and runs only
        /// for the matching partner. When M_STT_GHICHU is "1", every row is numbered; otherwise
        /// rows whose xu_ly equals GetTinhChat("4") get a null stt and do not use up a number.
        /// </summary>
        public static void CapnhatSttTinhchat4(DataSet data)
        {
            if (EInfo.Partner != Partner.Misa) return;
            if (!data.Tables[1].Columns.Contains("stt")) return; // mtt42, mtt00
            var groupby = data.Tables[1].AsEnumerable().GroupBy(r => r["key"].ToString());

            int i;
            foreach (var group in groupby)
            {
                // The counter restarts for every key. Inside a group, rows keep their table order:
                // for a normal row, a type-4 row and a normal row, stt is 1, null, 2.
                i = 1;
                foreach (var dr in group)
                {
                    if (M_STT_GHICHU == "1")
                    {
                        dr["stt"] = i++;
                    }
                    else {
                        if (data.Tables[1].Columns.Contains("xu_ly") && dr["xu_ly"].ToString().Trim() == GetTinhChat("4"))
                        {
                            dr["stt"] = DBNull.Value;
                        }
                        else {
                            dr["stt"] = i++;
                        }
                    }
                }
            }
        }
    }
}
