using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using JalroTra;
using SysObject = SysLib.SysObject;

namespace SmVoucherLib
{
    /// <summary>
    /// Startup of a voucher entry module. The module's StartUp derives from it and fills, in Run,
    /// the shared state every window of the module reads: the voucher code (Ma_ct, from
    /// StartupBase), the loaded vouchers (DsTrans: table 0 the headers, table 1 the details), the
    /// dmct row (DmctInfo), the command row (CommandInfo) and the posting statuses (tbStatus).
    /// The options below start from the system values as soon as a SysObject is known, so a
    /// module that does not set them still gets the company's settings.
    /// </summary>
    public partial class StartUpTrans : StartupBase
    {
        public static DataSet DsTrans;
        public static DataRow DmctInfo;
        public static DataRow CommandInfo;
        public static DataTable tbStatus;

        // Filter id and views ("v_phdbf;v_ctdbf") of the voucher search window.
        public static string filterId = string.Empty;
        public static string filterView = string.Empty;
        // stt_rec of the single voucher opened from another module; empty opens the list.
        public static string Editing_Stt_Rec = string.Empty;
        public static string Ws_Id = string.Empty;
        public static string M_ma_nt0 = string.Empty;
        public static string M_ong_ba = string.Empty;
        public static string M_ngay_lct = string.Empty;
        public static string M_MST_CHECK = string.Empty;
        public static string M_trung_so = string.Empty;
        public static string M_QL_LOT_CK = string.Empty;
        public static string Loai_ngay_ky = "0";

        public static int M_ROUND;
        public static int M_ROUND_NT;
        public static int M_ROUND_GIA;
        public static int M_ROUND_GIA_NT;
        public static int M_User_Id;
        public static int M_IN_HOI_CK;
        public static int M_CHK_HD_VAO;
        public static int M_sl_ct0;

        // Procedure names from dmct, '|'-separated; callers pick them by position.
        public static string[] Check_Valid_Store = new string[0];
        public static string[] Post_store = new string[0];
        public static string[] Process_Store = new string[0];

        // User-defined field values of the vouchers, saved with the voucher by the window.
        public static DataSet DsUd;

        public StartUpTrans()
        {
            if (SysObj != null)
                LoadOptions();
        }

        public override void FastLoader(object[] parameters, SysObject SysO)
        {
            if (SysO != null)
            {
                SysObj = SysO;
                LoadOptions();
            }
            base.FastLoader(parameters, SysO);
        }

        /// <summary>
        /// Reads the rounding digits, the base currency, the user and the voucher options from the
        /// SysObject. A value the system does not hold keeps what the field had.
        /// </summary>
        private static void LoadOptions()
        {
            try
            {
                M_ROUND = ToInt(SysObj.GetSysVar("M_ROUND"), M_ROUND);
                M_ROUND_NT = ToInt(SysObj.GetSysVar("M_ROUND_NT"), M_ROUND_NT);
                M_ROUND_GIA = ToInt(SysObj.GetSysVar("M_ROUND_GIA"), M_ROUND_GIA);
                M_ROUND_GIA_NT = ToInt(SysObj.GetSysVar("M_ROUND_GIA_NT"), M_ROUND_GIA_NT);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString().Trim();
                Ws_Id = SysObj.GetOption("M_WS_ID").ToString().Trim();
                M_MST_CHECK = SysObj.GetOption("M_MST_CHECK").ToString().Trim();
                M_IN_HOI_CK = ToInt(SysObj.GetOption("M_IN_HOI_CK"), M_IN_HOI_CK);
                M_CHK_HD_VAO = ToInt(SysObj.GetOption("M_CHK_HD_VAO"), M_CHK_HD_VAO);
                M_trung_so = SysObj.GetOption("M_TRUNG_SO").ToString().Trim();
                M_QL_LOT_CK = SysObj.GetOption("M_QL_LOT_CK").ToString().Trim();
                string ky = SysObj.GetOption("M_LOAI_NGAY_KY").ToString().Trim();
                Loai_ngay_ky = ky == "" ? "0" : ky;
                if (SysObj.UserInfo != null && SysObj.UserInfo.Rows.Count > 0)
                    M_User_Id = ToInt(SysObj.UserInfo.Rows[0]["user_id"], M_User_Id);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }

        internal static int ToInt(object value, int defaultValue)
        {
            int i;
            if (value == null || value == DBNull.Value) return defaultValue;
            return int.TryParse(value.ToString().Trim(), out i) ? i : defaultValue;
        }

        /// <summary>
        /// Checks an invoice series for a date (yyyyMMdd) and a user: 1 when no series matching
        /// ma_qs starts on or before the date, 2 when the user may not use it, 3 when its last
        /// voucher date is after the date, 0 when it may be used.
        /// </summary>
        public static int CheckQS(string ma_qs, string ngay_ct, int user_id)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "if not exists (select 1 from dmqs where ngay_qs1 <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\tselect 1";
            cmd.CommandText += "\nelse";
            cmd.CommandText += "\tif not exists (select 1 from dmqs where ma_qs in (select ma_qs from dmuserqs where [user_id] = @user_id) and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\tselect 2";
            cmd.CommandText += "\telse";
            cmd.CommandText += "\t    if not exists (select 1 from dmqs where ngay_ct <= @ngay_ct and ma_qs like @ma_qs )";
            cmd.CommandText += "\t\t    select 3";
            cmd.CommandText += "\t    else";
            cmd.CommandText += "\t\t    select 0";
            cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = ngay_ct ?? string.Empty;
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs ?? string.Empty;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
            return Convert.ToInt32(Sql.ExcuteScalar(cmd));
        }

        /// <summary>
        /// The dmqs row of an invoice series, or null when there is none.
        /// </summary>
        public static DataRow GetQs(string ma_qs)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = (ma_qs ?? string.Empty).Trim();
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return null;
            return ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// Name of the storekeeper of a warehouse; the company's M_THU_KHO when the warehouse has
        /// none.
        /// </summary>
        public static string GetThu_kho(string ma_kho)
        {
            return Storekeeper.List.GetKeeper(ma_kho);
        }

        /// <summary>
        /// The indicator (ma_td4) set for an item within a job (ma_vv) in dmtd4, or "FALSE" when the
        /// line has no job or the job has none for the item, so the caller keeps its value.
        /// </summary>
        public static string get_matd4(string ma_ct, string ma_vt, string ma_vv)
        {
            if (string.IsNullOrEmpty(ma_vv) || string.IsNullOrEmpty(ma_vt)) return "FALSE";
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 ma_td4 FROM dmtd4 WHERE ma_vv = @ma_vv AND ma_vt = @ma_vt");
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv.Trim();
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt.Trim();
            object o = Sql.ExcuteScalar(cmd);
            if (o == null || o == DBNull.Value) return "FALSE";
            return o.ToString().Trim();
        }

        /// <summary>
        /// The price-list row (dmgia2: gia2, gia_nt2) of an item for a customer group and unit that
        /// is in force on a date (yyyyMMdd): the latest one starting on or before it. Null when the
        /// list holds none.
        /// </summary>
        public static DataRow Getdmgia2(string ma_vt, string ngay_ct, string nh_kh, string dvt)
        {
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 * FROM dmgia2 WHERE ma_vt = @ma_vt AND nh_kh = @nh_kh AND dvt = @dvt AND ngay_ban <= @ngay_ct ORDER BY ngay_ban DESC");
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = (ma_vt ?? string.Empty).Trim();
            cmd.Parameters.Add("@nh_kh", SqlDbType.VarChar).Value = (nh_kh ?? string.Empty).Trim();
            cmd.Parameters.Add("@dvt", SqlDbType.NVarChar).Value = (dvt ?? string.Empty).Trim();
            cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = ngay_ct ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return null;
            return ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// Recomputes the balances (sd13) touched by the current voucher: called with kieu 1 before
        /// the voucher is deleted or reposted, and with 0 after it is posted.
        /// </summary>
        public static void UpdateTkSd13(int kieu, int luu)
        {
            if (DsTrans == null || DsTrans.Tables.Count == 0 || DsTrans.Tables[0].DefaultView.Count == 0) return;
            SqlCommand cmd = new SqlCommand("exec [dbo].[UpdateTkSd13] @ma_ct, @stt_rec, @kieu, @luu");
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = Ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            cmd.Parameters.Add("@kieu", SqlDbType.Int).Value = kieu;
            cmd.Parameters.Add("@luu", SqlDbType.Int).Value = luu;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// True when the text is one e-mail address, or several separated by ';' or ','.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || email.Trim() == "") return false;
            string[] parts = email.Split(';', ',').Select(x => x.Trim()).Where(x => x != "").ToArray();
            return parts.Length > 0 && parts.All(x => emailRegex.IsMatch(x));
        }

        private static readonly Regex emailRegex = new Regex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$");
    }
}
