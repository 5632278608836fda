/*
 * Helpers for checking, flagging and marking vouchers before their electronic invoices are
 * released, adjusted, replaced or cancelled. Most check methods run one stored procedure or query
 * per voucher. A voucher that fails is recorded in a shared static table or in the MesCV_Released
 * string, and the method returns true. The caller runs the check for each selected voucher and
 * then calls the matching Mes_ or show method, which joins the recorded so_ct values into one
 * comma list and shows a single message box. Other methods write release, mail and status flags
 * back through SysObj. The JSON region reshapes a master/detail DataSet before it is sent.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FA11Einvoice;
using JalroTra;


namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        public CALMEVIA()
        {
        }

        /// <summary>
        /// Every method below declares its own local cmd, which hides this shared field inside that
        /// method.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static bool chekacc = true;
        public static string qshdddt = string.Empty;
        private static int M_KT_NGAY_HDDT = 0;
        private static int M_IMPORT_HDDT = 0;
        public static int M_NHIEU_TS = 0;
        public static string M_EMAIL_RELEASED = string.Empty;
        public static bool M_READ_FC = false;
        public static string M_SD_HDDT = string.Empty;
        public static string M_SD_TOKEN = string.Empty;
        private static string LanID = string.Empty;
        public static string M_KHONG_THUE = string.Empty;
        public static string M_KO_TINH_THUE =string.Empty;
        public static string M_THUE_THUHO = string.Empty;
        public static string M_TIEN_0_THUE = string.Empty;
        public static string M_THEM_CK_HDDT = string.Empty;
        public static string M_MA_CT = string.Empty;
        public static string M_MA_QS = string.Empty;
        public static string sttDieuChinh = string.Empty;
        private static string sttThayThe = string.Empty;
        private static string phThayThe = string.Empty;
        private static string phDieuChinh = string.Empty;
        public static string serial = string.Empty;
        public static string pattern = string.Empty;
        public static string despattern = string.Empty;
        public static string M_PH_HDDT_HD4 = string.Empty;
        public static string M_RELEASED_FC = string.Empty;
        public static string M_TEMP_SUM_KM = string.Empty;
        private static string[] _CtNhieuTs = null;
        public static string M_READ_LAN = string.Empty;
        public static bool isUpdate591 = true;
        public static string M_DVCS = string.Empty;
        public static string _Para = string.Empty;
        public static string strLan = string.Empty;
        /// <summary>
        /// These statics are shared by every caller of the partial class, so a value set for one
        /// voucher stays until something overwrites it.
        /// </summary>
        public static int Xuly0 = -1;
        public static int M_LIMIT_HDDT = 100;
        public static int M_LIMIT_HDDT_CT = 300;
        public static string M_TT_AD_HDDT = string.Empty;
        public static string M_NGAY_KY_HD = string.Empty;
        public static int reUpdateNgayHT = 0;

        /// <summary>
        /// Codes are compared as strings; keep them as text without padding.
        /// </summary>
        public static string[] error_list_fast = new string[] { "420", "435", "460", "601", "602", "604", "810" };

        private static string stt_rec_hdb = string.Empty;

        public static string Type_HD = "";
        private static bool isHuyHDDT = false;

        /// <summary>
        /// Returns the first rule the series code fails. 1 means no dmqs row matching the pattern
        /// has ngay_qs1 on or before the date. 2 means no matching row belongs to a series assigned
        /// to the user in dmuserqs. 3 means no matching row has ngay_ct on or before the date. 0
        /// means all three pass. The rules are tested in that order, so a series that fails both 1
        /// and 3 reports 1.
        /// </summary>
        public static int CheckQS(string ma_qs, string ngay_ct, int user_id)
        {
            #region ok_test
            SqlCommand cmd = new SqlCommand();
            // Each later fragment starts with a tab or newline; keep one at each join or the batch
            // text changes.
            cmd.CommandText = "if not exists (select 1 from dmqs where ngay_qs1 <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\tselect 1";
            cmd.CommandText += "\nelse";
            cmd.CommandText += "\tif not exists (select 1 from dmqs where ma_qs in (select ma_qs from dmuserqs where [user_id] = " + user_id + ") and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\tselect 2";
            cmd.CommandText += "\telse";
            cmd.CommandText += "\t    if not exists (select 1 from dmqs where ngay_ct <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\t    select 3";
            cmd.CommandText += "\t    else";
            cmd.CommandText += "\t\t    select 0";

            // A null date becomes an empty string, so the comparisons run against '' rather than
            // NULL.
            cmd.Parameters.Add("@ngay_ct", SqlDbType.NVarChar).Value = ngay_ct ?? "";
            // ma_qs is used with LIKE, so a value containing % or _ can match more than one
            // series.
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;

            return Convert.ToInt32(SysObj.ExcuteScalar(cmd));
            #endregion
        }
        /// <summary>
        /// Adds one row to dmdeletevoucher by column position, so the table must have exactly these
        /// two columns in this order.
        /// </summary>
        public static void InsertDelVoucher(string stt_rec, string isdeletevoucher)
        {
            #region ok_test
            SqlCommand cmd = new SqlCommand("INSERT INTO dmdeletevoucher VALUES(@stt_rec, @isdelete_voucher)");

            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@isdelete_voucher", SqlDbType.Char).Value = isdeletevoucher;

            SysObj.ExcuteNonQuery(cmd);
            #endregion
        }
        /// <summary>
        /// True only when the series row exists and has a non-blank mau_hd, unless the row carries
        /// a from_dmqs column whose value is "1". That case forces false even when a template is
        /// present.
        /// </summary>
        private static bool CheckND51(string ma_qs)
        {
            #region ok_test
            bool flag = false;

            DataRow drqs = GetQs(ma_qs);
            if (drqs != null && !string.IsNullOrEmpty(drqs["mau_hd"].ToString().Trim()))
                flag = true;
            else
                flag = false;
            // The column test guards against reading from_dmqs on a row whose table lacks that
            // column, which would throw.
            if (drqs != null && drqs.Table.Columns.Contains("from_dmqs"))
                if (drqs["from_dmqs"].ToString().Trim().Equals("1"))
                    flag = false;

            return flag;
            #endregion
        }
        /// <summary>
        /// The LEFT JOIN keeps the series even when it has no dmmauhd template, which leaves mau_hd
        /// from dmmauhd empty. Only the first row is returned when the pattern matches several.
        /// </summary>
        private static DataRow GetQs(string ma_qs)
        {
            #region ok_test
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT * FROM dmqs a LEFT JOIN dmmauhd b ON a.mau_hd = b.mau_hd WHERE ma_qs LIKE @ma_qs;";
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs ?? "";

            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];

            return dt.Rows.Count == 0 ? null : dt.Rows[0];
            #endregion
        }
        /// <summary>
        /// Does nothing when any argument is an empty string. It also does nothing when
        /// hddt_EnableCancel returns a non-null value. Otherwise the header table named by ph gets
        /// tinh_trang_hddt '2', the current date as yyyymmdd (style 112), the time as hh:mm:ss
        /// (style 108) and the user id, and the voucher is then posted again with Post(0, ...).
        /// </summary>
        private static void Update_hdb(string stt_rec, string ma_ct, string ph)
        {
            if (stt_rec == "" || ma_ct == "" || ph == "")
                return;

            SqlCommand cmd = new SqlCommand("EXEC hddt_EnableCancel @Stt_rec");


            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;

            object ret = SysObj.ExcuteScalar(cmd);
            // A null or DBNull result from the procedure is the only path that goes on to change
            // the status.
            if (ret != null && ret != DBNull.Value)
                return;

            string status = "2";

            // ph is placed straight into the statement as a table name, so it must be an existing
            // table name and cannot be a parameter.
            SqlCommand command = new SqlCommand("UPDATE  " + ph + " set tinh_trang_hddt = LTRIM(STR(" + status + "))" +
                ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ")" +
                " WHERE stt_rec = @stt_rec");
            command.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

            SysObj.ExcuteNonQuery(command);


            // Posting comes after the status update so that Post sees the new tinh_trang_hddt.
            Post(0, ma_ct, stt_rec);

        }
        /// <summary>
        /// value must be text that bool.Parse accepts ("True"/"False" in any case, with surrounding
        /// spaces allowed). Anything else, such as "1", throws FormatException. Null throws before
        /// that.
        /// </summary>
        public static void update_recieve_mail(string ma_ct, string stt_rec, string value)
        {
            #region ok_test
            int isrecieve_mail_hddt = 0;

            // The flag reaches the procedure as the literal 0 or 1 appended to the EXEC text.
            if (bool.Parse(value.Trim()))
                isrecieve_mail_hddt = 1;

            string strSql = "EXEC Update_RecieveMail @ma_ct, @stt_rec, " + isrecieve_mail_hddt.ToString().Trim();

            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();

            SysObj.ExcuteNonQuery(cmd);
            #endregion
        }

        /// <summary>
        /// Same update as update_recieve_mail, run once per row. Every row needs ma_ct, stt_rec and
        /// isrecieve_mail_hddt columns. A DBNull flag becomes "" and makes bool.Parse throw, which
        /// stops the loop after the earlier rows are already saved.
        /// </summary>
        public static void update_recieve_mail2(DataTable daSourcee)
        {
            #region ok_test

            for (int i = 0; i < daSourcee.Rows.Count; i++)
            {
                string ma_ct = daSourcee.Rows[i]["ma_ct"].ToString();
                string stt_rec = daSourcee.Rows[i]["stt_rec"].ToString();
                string value = daSourcee.Rows[i]["isrecieve_mail_hddt"].ToString();

                int isrecieve_mail_hddt = 0;

                if (bool.Parse(value.Trim()))
                    isrecieve_mail_hddt = 1;

                string strSql = "EXEC Update_RecieveMail @ma_ct, @stt_rec, " + isrecieve_mail_hddt.ToString().Trim();

                SqlCommand cmd = new SqlCommand(strSql);
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();

                SysObj.ExcuteNonQuery(cmd);
            }
            #endregion
        }

        /// <summary>
        /// Builds a comma list of so_ct for rows whose flag is true. For example, rows A1 true, A2
        /// false and A3 true build ",A1,A3", and the leading comma is then cut to give "A1,A3".
        /// With no true rows the result stays empty.
        /// </summary>
        public static string getInv_UnRecMail(DataTable dt)
        {
            #region ok_test
            string result = string.Empty;

            foreach (DataRow dr in dt.Rows)
            {
                if (bool.Parse(dr["isrecieve_mail_hddt"].ToString().Trim()))
                    result = result + "," + dr["so_ct"].ToString().Trim();
            }
            // Only a comma at position 0 is removed; this always holds when the list is non-empty,
            // because each item is added with a comma in front.
            if (result.IndexOf(",") == 0)
                result = result.Substring(1, result.Length - 1);

            return result;
            #endregion
        }

        /// <summary>
        /// Returns true when CheckVoucher_Changes returns anything other than 1.
        /// </summary>
        public static bool checkVoucher_Changes(string ma_ct, string stt_rec, string _date, string _time)
        {
            #region ok_test
            // _date must hold at least ten characters that DateTime.Parse can read. A shorter
            // string throws from Substring.
            _date = DateTime.Parse(_date.Substring(0, 10)).ToString("yyyy/MM/dd");

            bool bln = false;

            SqlCommand cmd = new SqlCommand("EXEC CheckVoucher_Changes @ma_ct, @stt_rec, @date, @time");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();
            cmd.Parameters.Add("@date", SqlDbType.NVarChar).Value = _date.Trim();
            cmd.Parameters.Add("@time", SqlDbType.NVarChar).Value = _time.Trim();

            // The unboxing cast needs the procedure to return an int. A null, DBNull or another
            // numeric type throws InvalidCastException or NullReferenceException.
            if ((int)SysObj.ExcuteScalar(cmd) != 1)
                bln = true;

            return bln;
            #endregion
        }

        /// <summary>
        /// Calls UpdateInvReleased with 0 for each row, one command per row.
        /// </summary>
        public static void Unlock_Released(DataTable dt)
        {
            #region ok_test
            foreach (DataRow dr in dt.Rows)
                UpdateInvReleased(dr["ma_ct"].ToString().Trim(), dr["stt_rec"].ToString().Trim(), 0);
            #endregion
        }

        /// <summary>
        /// strLan "V" picks the Vietnamese word and any other value picks English. Codes other than
        /// 2, 3, 4, 9 and 20 give an empty string, which leaves "[]" in the messages that embed it.
        /// </summary>
        public static string getMesStatusHDDT(int st)
        {
            #region ok_test
            string status = "";

            switch (st)
            {
                case 2:
                    status = strLan.Trim().Equals("V") ? "phát hành" : "released";
                    break;
                case 3:
                    status = strLan.Trim().Equals("V") ? "điều chỉnh" : "adjusted";
                    break;
                case 4:
                    status = strLan.Trim().Equals("V") ? "thay thế" : "replace";
                    break;
                case 9:
                    status = strLan.Trim().Equals("V") ? "hủy" : "cancel";
                    break;
                case 20:
                    status = strLan.Trim().Equals("V") ? "xem trước mẫu in" : "preview";
                    break;
            }

            return status;
            #endregion
        }
        /// <summary>
        /// A voucher counts as released when the first cell of the procedure's first row is a
        /// non-zero integer. Its so_ct is then added to MesCV_Released with a trailing comma. An
        /// empty result set returns false.
        /// </summary>
        public static bool checkVoucher_Released(string ma_ct, string stt_rec, string so_ct)
        {
            #region ok_test
            bool bln = false;

            SqlCommand cmd = new SqlCommand("EXEC CheckVoucher_Released @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? "";

            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];

            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0][0].ToString().Trim()) != 0)
            { 
                // The string keeps growing across calls, and neither this method nor
                // MesCheckVoucher_Released clears it.
                MesCV_Released += so_ct.Trim() + ",";
                bln = true;
            }

            return bln;
            #endregion
        }

        /// <summary>
        /// Shared list of released invoice numbers, written by checkVoucher_Released and read by
        /// MesCheckVoucher_Released.
        /// </summary>
        public static string MesCV_Released = string.Empty;

        public static void MesCheckVoucher_Released()
        {
            #region ok_test
            // Removes one trailing comma, so "A1,A2," becomes "A1,A2".
            if (MesCV_Released != string.Empty && MesCV_Released.LastIndexOf(",") == MesCV_Released.Length - 1)
                MesCV_Released = MesCV_Released.Substring(0, MesCV_Released.Length - 1);

            string message = string.Empty;

            if (strLan.Trim().Equals("V"))
                message = "Hóa đơn số " + MesCV_Released + " đã được phát hành!";
            else
                message = "Invoice no " + MesCV_Released + " has been released!";

            ExMessageBox.Show(5153, SysObj, "[" + message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            #endregion
        }

        /// <summary>
        /// Classifies the voucher from the MAX of several flags. 1 means ph27 has stt_rec_dc. 2
        /// means ct24, or ct23 when that table exists, has both so_hdb and stt_rec_hdb. 3 means
        /// dmhdtt has a row with stt_rec1 equal to the voucher. MAX lets the higher flag win, so a
        /// voucher that hits both 2 and 3 goes to dtCheck_TT. Results 1 and 2 go to dtCheck_DC.
        /// </summary>
        public static bool checkDC_TT(string ma_ct, string stt_rec, string so_ct)
        {
            #region ok_test
            bool bln = false;
            // The query is built as dynamic SQL so that ct23 is referenced only after sys.tables
            // confirms it exists. A static reference would fail to compile on databases without
            // it.
            string str = " DECLARE @cmd NVARCHAR(max) SET @cmd = 'SELECT MAX(items) FROM (";
            // Quotes inside the dynamic text are doubled once more so that they become '' after
            // the outer string literal is read.
            str += " SELECT CASE WHEN EXISTS(SELECT TOP 1 1 FROM ph27 WHERE stt_rec = @stt_rec AND ISNULL(stt_rec_dc,'''') <> '''') THEN 1 ELSE 0 END items UNION ALL";
            str += " SELECT CASE WHEN EXISTS (SELECT TOP 1 1 FROM ct24 WHERE stt_rec = @stt_rec AND ISNULL(so_hdb,'''') <> '''' AND ISNULL(stt_rec_hdb,'''') <> '''') THEN 2 ELSE 0 END items UNION ALL";
            str += " SELECT CASE WHEN EXISTS (SELECT 1 FROM dmhdtt WHERE stt_rec1 = @stt_rec) THEN 3 ELSE 0 END items'";
            str += " IF EXISTS(SELECT 1 FROM sys.tables WHERE NAME LIKE 'ct23')";
            str += " SET @cmd = @cmd + ' UNION ALL SELECT CASE WHEN EXISTS (SELECT TOP 1 1 FROM ct23 WHERE stt_rec = @stt_rec AND ISNULL(so_hdb,'''') <> '''' AND ISNULL(stt_rec_hdb,'''') <> '''') THEN 2 ELSE 0 END items'";
            str += " SET @cmd = @cmd + ') a' EXEC sp_executesql @cmd, N'@stt_rec NVARCHAR(max)', @stt_rec";

            SqlCommand cmd = new SqlCommand(str);
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();

            // Each comparison calls ExcuteScalar again, so the batch can run up to three times for
            // one voucher.
            if ((int)SysObj.ExcuteScalar(cmd) == 1 || (int)SysObj.ExcuteScalar(cmd) == 2)
            {
                dtCheck_DC.Rows.Add(new object[] { ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim() });
                bln = true;
            }
            else if ((int)SysObj.ExcuteScalar(cmd) == 3)
            {
                dtCheck_TT.Rows.Add(new object[] { ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim() });
                bln = true;
            }

            return bln;
            #endregion
        }

        /// <summary>
        /// The replacement list is shown only when the adjustment list is empty, so at most one
        /// message appears per call.
        /// </summary>
        public static void Mes_checkDC_TT()
        {
            #region ok_test
            string si_dc = "";
            string si_tt = "";
            int i;
            if (dtCheck_DC.Rows.Count > 0)
            {
                for (i = 0; i < dtCheck_DC.Rows.Count; i++)
                {
                    si_dc += dtCheck_DC.Rows[i]["so_ct"].ToString().Trim();
                    // The comma goes only between numbers, so three rows give "A,B,C" with no
                    // trailing comma.
                    if (i < dtCheck_DC.Rows.Count - 1)
                        si_dc += ",";
                }

                ExMessageBox.Show(5025, SysObj, "Hóa đơn số [" + si_dc + "] là hóa đơn điều chỉnh, không thể phát hành!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            if (dtCheck_DC.Rows.Count == 0)
            {
                if (dtCheck_TT.Rows.Count > 0)
                {
                    for (i = 0; i < dtCheck_TT.Rows.Count; i++)
                    {
                        si_tt += dtCheck_TT.Rows[i]["so_ct"].ToString().Trim();
                        if (i < dtCheck_TT.Rows.Count - 1)
                            si_tt += ",";
                    }

                    ExMessageBox.Show(5025, SysObj, "Hóa đơn số [" + si_tt + "] là hóa đơn thay thế, không thể phát hành!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            #endregion
        }

        /// <summary>
        /// Flags the voucher only when r_invoices holds exactly one row for it. A count of 0 or of
        /// 2 or more returns false. COUNT returns an int, so the cast holds.
        /// </summary>
        public static bool checkVoucher_Released(string ma_ct, string stt_rec, string so_ct, int st)
        {
            #region ok_test
            bool bln = false;

            SqlCommand cmd = new SqlCommand("SELECT COUNT(1) FROM r_invoices WHERE ma_ct = @ma_ct AND stt_rec = @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct.Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec.Trim();

            if ((int)SysObj.ExcuteScalar(cmd) == 1)
            {
                dtVoucher_released.Rows.Add(new object[] { ma_ct.Trim(), stt_rec.Trim(), so_ct.Trim() });
                bln = true;
            }
            return bln;
            #endregion
        }
        /// <summary>
        /// st picks the action word through getMesStatusHDDT, for example 9 gives "hủy" or
        /// "cancel".
        /// </summary>
        public static void Mes_checkVoucher_Released(int st)
        {
            #region ok_test
            string index = "";

            if (dtVoucher_released.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucher_released.Rows.Count; i++)
                {
                    index += dtVoucher_released.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucher_released.Rows.Count - 1)
                        index += ",";
                }

                ExMessageBox.Show(5023, SysObj, "Hóa đơn số [" + index + "] đang được phát hành, không thể [" + getMesStatusHDDT(st) + "] !", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }
        /// <summary>
        /// Any result other than 1 from CheckCt_SDHDDT flags the voucher, and the voucher is
        /// recorded untrimmed, as passed in.
        /// </summary>
        public static bool checkCT_SDHDDT(string ma_ct, string stt_rec, string so_ct, int st)
        {
            #region ok_test

            bool bln = false;

            SqlCommand cmd = new SqlCommand("EXEC CheckCt_SDHDDT @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? "";

            if ((int)SysObj.ExcuteScalar(cmd) != 1)
            {
                dtVoucherEdit_sdhddt.Rows.Add(new object[] { ma_ct, stt_rec, so_ct });
                bln = true;
            }

            return bln;
            #endregion
        }
        public static void Mes_checkCT_SDHDDT(int st)
        {
            #region ok_test
            string index = "";

            if (dtVoucherEdit_sdhddt.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_sdhddt.Rows.Count; i++)
                {
                    index += dtVoucherEdit_sdhddt.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_sdhddt.Rows.Count - 1)
                        index += ",";
                }

                ExMessageBox.Show(5021, SysObj, "Hóa đơn số [" + index + "] không sử dụng hóa đơn điện tử hoặc đã xóa, không thể [" + getMesStatusHDDT(st) + "] !", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }
        /// <summary>
        /// Flags the voucher when the first cell of the procedure's first row is an integer other
        /// than 2. An empty result set does not flag it, and a non-numeric cell throws from
        /// int.Parse.
        /// </summary>
        public static bool checkPostCT00(string ma_ct, string stt_rec, string so_ct, int st)
        {
            #region ok_test
            bool bln = false;

            SqlCommand cmd = new SqlCommand("EXEC CheckHDDT_postct00 @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? "";

            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];

            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0][0].ToString().Trim()) != 2)
            {
                dtVoucherEdit_postct00.Rows.Add(new object[] { ma_ct, stt_rec, so_ct });
                bln = true;
            }

            return bln;
            #endregion
        }
        public static void Mes_checkPostCT00(int st)
        {
            #region ok_test
            string index = "";

            if (dtVoucherEdit_postct00.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_postct00.Rows.Count; i++)
                {
                    index += dtVoucherEdit_postct00.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_postct00.Rows.Count - 1)
                        index += ",";
                }

                ExMessageBox.Show(5012, SysObj, "Hóa đơn số [" + index + "] chưa ghi sổ cái, không thể [" + getMesStatusHDDT(st) + "] !", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }
        /// <summary>
        /// Any non-zero result from CheckVoucherHDDT_Edit means the voucher is being edited or
        /// deleted, and it is recorded in dtVoucherEdit_hddt for showListVoucherEdit.
        /// </summary>
        public static bool checkVoucherEdit(string ma_ct, string stt_rec, string so_ct, int st)
        {
            #region ok_test
            bool bln = false;

            SqlCommand cmd = new SqlCommand("EXEC CheckVoucherHDDT_Edit @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? "";

            if ((int)SysObj.ExcuteScalar(cmd) != 0)
            {
                dtVoucherEdit_hddt.Rows.Add(new object[] { ma_ct, stt_rec, so_ct });
                bln = true;
            }

            return bln;
            #endregion
        }

        /// <summary>
        /// tt goes into the EXEC text as a literal number, while the two codes are parameters.
        /// Unlock_Released uses 0.
        /// </summary>
        public static void UpdateInvReleased(string ma_ct, string stt_rec, int tt)
        {
            #region ok_test
            SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, " + tt.ToString().Trim());
            cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? "";

            SysObj.ExcuteNonQuery(cmd);
            #endregion
        }

        /// <summary>
        /// Row-by-row form of UpdateInvReleased. Each row is its own command, so a failure part way
        /// leaves the earlier rows already updated.
        /// </summary>
        public static void UpdateInvReleased2(DataTable daSourcee, int tt)
        {
            #region ok_test
            for (int i = 0; i < daSourcee.Rows.Count; i++)
            {
                string ma_ct = daSourcee.Rows[i]["ma_ct"].ToString().Trim();
                string stt_rec = daSourcee.Rows[i]["stt_rec"].ToString().Trim();

                SqlCommand cmd = new SqlCommand("EXEC UpdateInvReleased @ma_ct, @stt_rec, " + tt.ToString().Trim());
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = stt_rec;

                SysObj.ExcuteNonQuery(cmd);
            }
            #endregion
        }

        /// <summary>
        /// Reports the vouchers gathered by checkVoucherEdit, joined with commas.
        /// </summary>
        public static void showListVoucherEdit(int st)
        {
            #region ok_test
            string index = "";

            if (dtVoucherEdit_hddt.Rows.Count > 0)
            {
                for (int i = 0; i < dtVoucherEdit_hddt.Rows.Count; i++)
                {
                    index += dtVoucherEdit_hddt.Rows[i]["so_ct"].ToString().Trim();
                    if (i < dtVoucherEdit_hddt.Rows.Count - 1)
                        index += ",";
                }

                ExMessageBox.Show(4569, SysObj, "Hóa đơn số [" + index + "] đang chỉnh sửa, xóa không thể [" + getMesStatusHDDT(st) + "] !", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }

        #region JSON
        /// <summary>
        /// Changes the DataSet it is given and returns the same object. Master must exist and have
        /// at least one row. Its ngay_hd is rewritten as year/month/day, and the detail rows get a
        /// 1-based stt, a thue_suat and a t_thue copied from thue.
        /// </summary>
        private static DataSet DataMinvoice(DataSet data)
        {
            #region ok_test
            if (data.Tables["Master"].Columns.Contains("ngay_hd"))
                data.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(data.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('-', '/');

            if (data.Tables.Contains("detail"))
            {
                // Missing columns are added before the loop so that the row assignments below
                // cannot fail on a missing column.
                if (!data.Tables["detail"].Columns.Contains("stt")) data.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!data.Tables["detail"].Columns.Contains("thue_suat")) data.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!data.Tables["detail"].Columns.Contains("t_thue")) data.Tables["detail"].Columns.Add("t_thue", typeof(decimal));

                int j = data.Tables["detail"].Rows.Count;
                // Read even when detail has no rows, so a blank or non-numeric master thue_suat
                // throws here.
                Decimal thue_suat = decimal.Parse(data.Tables["Master"].Rows[0]["thue_suat"].ToString());

                for (int i = 0; i < j; i++)
                {
                    data.Tables["detail"].Rows[i]["stt"] = (i + 1);
                    // When IsNhieuts reports several tax rates for M_MA_CT, each line keeps its
                    // own thue_suati. Otherwise every line gets the single master rate.
                    if (IsNhieuts(M_MA_CT))
                        data.Tables["detail"].Rows[i]["thue_suat"] = data.Tables["detail"].Rows[i]["thue_suati"];
                    else
                        data.Tables["detail"].Rows[i]["thue_suat"] = thue_suat;
                    data.Tables["detail"].Rows[i]["t_thue"] = data.Tables["detail"].Rows[i]["thue"];
                }
            }

            return data;
            #endregion
        }
        /// <summary>
        /// When obj is null, defaultvalue is written out as text and parsed back. When obj's text
        /// cannot be parsed, TryParse leaves result at 0, so the caller gets 0 rather than
        /// defaultvalue.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            #region ok_test
            Decimal result;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
            #endregion
        }
        #endregion
    }
}
