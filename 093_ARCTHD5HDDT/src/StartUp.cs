/*
 * Prepares and opens the entry form for voucher code HD5. Run reads options and the dmct row into
 * static fields, loads DsTrans through a stored procedure, puts an empty row at index 0, shows
 * FrmArcthd5Hddt modally and shuts the application down when the form closes. The other static
 * helpers read the shared DsTrans and DmctInfo, so they depend on Run having filled them first.
 * Several helpers pick a procedure name by position from the '|'-split Check_Valid_Store,
 * Post_store or Process_Store arrays and fall back to a fixed name when the array is too short.
 * Others build currency, print-source and series data for printing.
 */
using System;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Linq;

using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using SmReport;

namespace ARCTHD5_HDDT
{
    /// <summary>
    /// Static fields hold state that Run sets once and the helpers read later; nothing in this
    /// class resets them.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = string.Empty;
        public static string M_ma_nt = string.Empty;
        /// <summary>
        /// Display format defaults. Run replaces M_IP_TIEN_NT and M_IP_TIEN with option values,
        /// while M_IP_TY_GIA keeps this initializer.
        /// </summary>
        public static string M_IP_TIEN_NT="#,0.00";
        public static string M_IP_TIEN="#,0";
        public static string M_IP_TY_GIA="#,0";
        public static string M_PB_DVCS_CK="0";
        public static int M_AR_CK=0;
        /// <summary>
        /// Holds the command, with its parameters, that loaded DsTrans in Run.
        /// </summary>
        public static SqlCommand TransFilterCmd;
        public static string M_Ngay_lct = "";
        public static string M_BP_BH="";
        public static string M_CHK_DATE_YN = "";
        /// <summary>
        /// True when at least one v_dmmauhd row has an ma_ct_qs containing Ma_ct.
        /// </summary>
        public static bool IsQLHD = false;       
        public static string[] Procedure;
        public static DataTable dtRegInfo;
        /// <summary>
        /// Set only when the date dialog in Run is confirmed; otherwise they stay null.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        public static string M_MA_THUE, M_PHONE;
        public static DataRow qsResult;
        public static string M_TOOLTIP_CHECK_MST = String.Empty;
        public static string M_TOOLTIP_CHECK_MST2 = String.Empty;
        public static string M_RELEASED_FC = String.Empty;

        /// <summary>
        /// The first four '|'-separated parts of Vbrowse2 or Ebrowse2, chosen by language.
        /// </summary>
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static string stringBrowse3 = "";
        public static string stringBrowse4 = "";

        public static int M_LIMIT_HDDT_CT = 0;
        public static string NCC_DV_HDDT = "";
        public static int M_TT_AD_HDDT = 0;

        #region khoi tao
        /// <summary>
        /// Order matters here: DmctInfo must be loaded and non-null before its columns are read,
        /// and DsTrans must be filled before the form opens, because the helpers read
        /// DsTrans.Tables[0].DefaultView[0].
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "ARCTHD5_HDDT";
            filterId = "ARCTHD5_HDDT";
            Ma_ct = "HD5";
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // Convert.ToInt16 throws when the option text is not a number within Int16 range.
            M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
            M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            // Assumes UserInfo has at least one row; the user id is read from the first row.
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
            M_TOOLTIP_CHECK_MST = StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST").ToString().Trim();
            M_TOOLTIP_CHECK_MST2 = StartupBase.SysObj.GetSysVar2("M_TOOLTIP_CHECK_MST").ToString().Trim();

            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            dtRegInfo = StartupBase.SysObj.GetRegInfo();
            DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);
            // A null DmctInfo means no dmct row exists for HD5. Run shows a message, shuts down
            // and returns, so none of the column reads below run.
            if (DmctInfo == null)
            {
                ExMessageBox.Show(1195, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                return;
            }
            M_BP_BH = DmctInfo["m_bp_bh"].ToString();
            M_Ngay_lct = DmctInfo["m_ngay_lct"].ToString();
            M_ong_ba = DmctInfo["m_ong_ba"].ToString();
            M_LIMIT_HDDT_CT = Convert.ToInt32(JalroTra.Sys.Option["M_LIMIT_HDDT_CT"]);
            M_MA_THUE = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            M_PHONE = StartupBase.SysObj.GetOption("M_PHONE").ToString();
            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString().Trim();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString().Trim();
            M_TT_AD_HDDT = Convert.ToInt32(StartupBase.SysObj.GetOption("M_TT_AD_HDDT"));

            // Only the first result row is used. NCC_DV_HDDT stays empty when no row matches the
            // current ma_dvcs.
            SqlCommand sql = new SqlCommand("SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn WHERE a.ma_dvcs = @ma_dvcs");
            sql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            DataSet ds = JalroTra.Sql.ExcuteReader(sql);
            if (ds.Tables[0].Rows.Count > 0) NCC_DV_HDDT = ds.Tables[0].Rows[0][0].ToString().Trim();

            M_RELEASED_FC = StartupBase.SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
            // An empty option is normalised to "0".
            if (M_RELEASED_FC.Equals(string.Empty)) M_RELEASED_FC = "0";
            // Check data & Post
            Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            // Each store string is split on '|' into positional slots. Run uses Process_Store[0],
            // CheckData uses Check_Valid_Store[8], and DeleteVoucher uses Process_Store[11] and
            // Post_store[3].
            Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
            Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
            // If TryParse fails, M_sl_ct0 is set to 0.
            int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);

            // The form is built here but shown only at the end of Run, after Title and StartUpMain
            // are set.
            FrmArcthd5Hddt fEntry = new FrmArcthd5Hddt();
            // Joins the v_phdbf and v_ctdbf names with ';'.
            filterView = string.Format("{0};{1}", DmctInfo["v_phdbf"].ToString().Trim(), DmctInfo["v_ctdbf"].ToString().Trim());

            if (CommandInfo == null)
            {
                ExMessageBox.Show(1190, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                return;
            }
            if (DmctInfo == null)
            {
                ExMessageBox.Show(1195, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                return;
            }

            // Language "V" reads the bar column and any other language reads bar2. The browse
            // strings below follow the same Vbrowse2/Ebrowse2 split.
            if (M_LAN.Equals("V"))
                M_Tilte = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            else
                M_Tilte = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            // The filter starts as a no-op " AND 1=1" so conditions can be appended. Without View
            // permission it also limits rows to the user's own records; for user 5 it becomes "
            // AND 1=1 AND user_id0 = 5".
            string filter = " AND 1=1";
            if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                filter = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"] + "";

            M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
            // The date-range dialog appears only when no record is being edited and the option is
            // "1". If the dialog is cancelled, no date condition is added.
            if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN.Equals("1"))
            {
                SelectTime selectTime = new SelectTime();
                selectTime.LanguageID = "ARCTHD5SelTime";
                selectTime.ShowDialog();
                if (selectTime.IsOK == true)
                {
                    // The casts assume the dialog fills both dates whenever IsOK is true.
                    M_NGAY_BAT_DAU = (DateTime)selectTime.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)selectTime.M_NGAY_CT2;
                    filter += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }
            }

            // {0} receives the procedure name: Process_Store[0] when it is non-blank, otherwise
            // [LoadVoucher].
            string sqlStr = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct,@have_hddt;";
            if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "") 
                sqlStr = string.Format(sqlStr, Process_Store[0]);
            else sqlStr = string.Format(sqlStr, "[LoadVoucher]");
            TransFilterCmd = new SqlCommand(sqlStr);
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
            // When no record is being edited, rows are limited to the current unit; otherwise the
            // filter names one stt_rec. Example: for unit A01 and user 5 without View permission
            // it becomes "1=1 AND ma_dvcs = 'A01' AND 1=1 AND user_id0 = 5".
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value =
                (Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'" : "stt_rec = '" + Editing_Stt_Rec + "'") + filter;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            // Passes M_sl_ct0 when browsing and 1 when opening a single record.
            TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;
            TransFilterCmd.Parameters.Add("@have_hddt", SqlDbType.Bit).Value = true;
            DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            // Inserts a placeholder row at index 0 with an empty stt_rec and the base currency, so
            // Tables[0] is never empty after loading. Its other columns keep their default values.
            DataRow dr = DsTrans.Tables[0].NewRow();
            dr["stt_rec"] = string.Empty;
            dr["ma_nt"] = M_ma_nt0;
            DsTrans.Tables[0].Rows.InsertAt(dr, 0);

            tbStatus = StartupBase.SysObj.GetPostInfo(Ma_ct);
            string[] arrs = null;

            // The split result must have at least four parts, because indexes 0 to 3 are read
            // below.
            if (M_LAN.Trim().Equals("V"))
            {
                if (CommandInfo["Vbrowse2"].ToString().Trim() != "")
                    arrs = CommandInfo["Vbrowse2"].ToString().Split('|');
            }
            else
            {
                if (CommandInfo["Ebrowse2"].ToString().Trim() != "")
                    arrs = CommandInfo["Ebrowse2"].ToString().Split('|');
            }

            if(arrs != null)
            {
                stringBrowse1 = arrs[0];
                stringBrowse2 = arrs[1];
                stringBrowse3 = arrs[2];
                // When M_SD_HDDT is "0", the third browse string goes through EditHddtFields,
                // which adds ":IV" to the so_ct_hddt entry.
                if (JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("0"))
                {
                    stringBrowse3 = EditHddtFields(stringBrowse3);
                }
                stringBrowse4 = arrs[3];
            }                

            // The pattern "%HD5%" matches any ma_ct_qs that contains the code anywhere.
            SqlCommand sqlCommand = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
            sqlCommand.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + Ma_ct + "%";
            IsQLHD = Convert.ToDecimal(JalroTra.Sql.ExcuteScalar(sqlCommand)) != 0;

            fEntry.Title = M_Tilte;
            fEntry.StartUpMain = this;
            // ShowDialog blocks until the form closes, and the application shuts down right after.
            fEntry.ShowDialog();

            Application.Current.Shutdown();
        }

        #endregion

        /// <summary>
        /// Calls the scalar SQL function GetRates, passing the date as an eight-character yyyyMMdd
        /// string. A DBNull result becomes 0. Any exception is logged and 0 is returned, so callers
        /// get the same value for a missing rate and for an error.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand SqlCommand = new SqlCommand(string.Format(@"select [dbo].[GetRates](@ma_nt,@ngay_ct)"));
                SqlCommand.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                SqlCommand.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object value = JalroTra.Sql.ExcuteScalar(SqlCommand);
                decimal ty_gia = Convert.ToDecimal(value.Equals(DBNull.Value) ? 0m : value);
                return ty_gia;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }
        /// <summary>
        /// Filters both the header and detail views to one stt_rec and sorts the details by
        /// stt_rec0. After this, Tables[0].DefaultView[0] is that record if it exists, which is the
        /// row CheckData and refresh use.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }
        /// <summary>
        /// "M_MA_NT" returns an empty string when the current record's currency equals the base
        /// currency and returns the code otherwise. With base VND and a USD record, the result is
        /// "USD". "M_MA_NT0" returns the base code, and any other code is returned unchanged.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                if (DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(M_ma_nt0))
                    return "";
                else return DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
            else if (code == "M_MA_NT0")
                return M_ma_nt0;
            return code;

        }
        /// <summary>
        /// Reads every dmnt row and adds two constant columns: the base currency as ma_nt0 and the
        /// M_READ_NUM option as read_num_type. The result is copied and named TableNTInfo, and any
        /// table of that name in _ds is replaced.
        /// </summary>
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand sq1 = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            sq1.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            sq1.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = JalroTra.Sql.ExcuteReader(sq1).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (_ds.Tables.IndexOf("TableNTInfo") >= 0)
                _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dt);
        }


        public static DataSet CheckData()
        {
            return CheckData(null);
        }
        /// <summary>
        /// The Length &gt; 8 check makes sure index 8 exists before it is read. Status and stt_rec
        /// come from the current header row, DefaultView[0], and a null mode is sent as DBNull.
        /// </summary>
        public static DataSet CheckData(int? mode)
        {
            string str = "exec [dbo].{0} @status, @stt_rec, @mode;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
                str = string.Format(str, Check_Valid_Store[8]);
            else
                str = string.Format(str, "[ARCTHD5-CheckData]");
            SqlCommand sq1 = new SqlCommand(str);
            sq1.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            sq1.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            sq1.Parameters.Add("@mode", SqlDbType.Int).Value = (object)mode ?? DBNull.Value;
            return JalroTra.Sql.ExcuteReader(sq1);
        }
        /// <summary>
        /// Deletes the voucher through a procedure. When isNd51 is set, it also runs the
        /// Post_store[3] procedure for the same stt_rec.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, string ma_qs, SmDefine.ActionTask action, bool isNd51, int luu_tbl_xoa)
        {
            string str = "DeleteVoucher";
            if (Process_Store != null && Process_Store.Length > 11)
                str = Process_Store[11];
            else
                str = string.Format(str, "[DeleteVoucher_ex]");
            // Only procedure names containing deletevoucher_ex, compared case-insensitively,
            // receive the @Luu_tbl_xoa argument. The parameter is still added in both cases.
            if (str.ToLower().Contains("deletevoucher_ex"))
                str = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", str);
            else
                str = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", str);
            SqlCommand sq1 = new SqlCommand(str);
            sq1.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
            sq1.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            sq1.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Char, 11).Value = luu_tbl_xoa;
            JalroTra.Sql.ExcuteNonQuery(sq1);

            // The fallback procedure name is used when Post_store has fewer than four slots.
            if (isNd51)
            {
                str = "exec [dbo].{0} @stt_rec;";
                if (Post_store != null && Post_store.Length > 3)
                    str = string.Format(str, Post_store[3]);
                else
                    str = string.Format(str, "[ARCTHD5_HDDT-PostCTHHD]");

                sq1 = new SqlCommand(str);
                // On Delete, a batch runs after the procedure call that steps the dmqs number
                // counter back by one and recomputes its date.
                if (action == SmDefine.ActionTask.Delete)
                {
                    sq1.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    sq1.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    // Example: with so_ct 10 and so_ct1 10, both become 9 and are equal, so the
                    // date becomes ngay_qs1. With so_ct 15 and so_ct1 10, they become 14 and 9, so
                    // the date is the latest numbered cthhd date for the series.
                    sq1.CommandText += @" SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    sq1.CommandText += " IF @so_ct = @so_ct1";
                    sq1.CommandText += @"    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    sq1.CommandText += " ELSE";
                    sq1.CommandText += @"    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    // ISNULL falls back to ngay_qs1 when no cthhd row matched and @ngay_ct stayed
                    // null.
                    sq1.CommandText += @" UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    sq1.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                }

                sq1.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                JalroTra.Sql.ExcuteNonQuery(sq1);
            }
        }
        /// <summary>
        /// Returns true when CheckIsTkMe returns a positive value. A SqlException is logged and the
        /// method returns false. The (int) cast requires the procedure to return an int.
        /// </summary>
        public static bool IsTkMe(string tk)
        {
            bool b = false;
            try
            {
                SqlCommand sq1 = new SqlCommand("exec CheckIsTkMe @tk");
                sq1.Parameters.Add("@tk", SqlDbType.Char).Value = tk;
                if ((int)JalroTra.Sql.ExcuteScalar(sq1) > 0) b = true;
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return b;
        }

        /// <summary>
        /// DataSet.Copy does not carry DefaultView settings, so the header row filter is copied
        /// over by hand. The first table from Get_InLTCT is then added as table1, replacing any
        /// existing one.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand sq1 = new SqlCommand("Get_InLTCT");
            sq1.CommandType = CommandType.StoredProcedure;
            sq1.Parameters.Add(new SqlParameter("@ma_ct", Ma_ct));
            sq1.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataSet datasource = JalroTra.Sql.ExcuteReader(sq1);
            DataTable dt = datasource.Tables[0].Copy();
            dt.TableName = "table1";
            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }
        /// <summary>
        /// Uses TablePH if present, otherwise "table", and returns "" when neither exists. Trimmed
        /// stt_rec values are joined with commas and blanks are skipped, so the empty placeholder
        /// row is left out. Example: rows "A", "", "B " give "A,B".
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string strlist = "";
            DataTable t = null;
            if (ds.Tables.Contains("TablePH"))
                t = ds.Tables["TablePH"];
            else if (ds.Tables.Contains("table"))
                t = ds.Tables["table"];

            if (t == null)
                return "";
            else
            {
                strlist = string.Join(",", (from x in t.Rows.Cast<DataRow>()
                                            select x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
                return strlist;
            }
        }

        /// <summary>
        /// Reads the header columns from the table named by m_phdbf and writes them as strings into
        /// the current header row. That row must be the same record, for example after DataFilter.
        /// A null id becomes an empty string, and when no row is found nothing changes.
        /// </summary>
        public static void refresh(string _stt_rec)
        {
            SqlCommand sq1 = new SqlCommand("SELECT so_ct,ngay_ct,ngay_lct,mau_hddt,sd_hddt_yn,so_seri_hddt,so_ct_hddt,tinh_trang_hddt,sl_in,[status] FROM "
               + DmctInfo["m_phdbf"].ToString() + @" WHERE stt_rec = @stt_rec");
            sq1.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec ?? string.Empty;
            DataTable table = JalroTra.Sql.ExcuteReader(sq1).Tables[0];
            if (table.Rows.Count != 0)
            {
                DataRowView dr = DsTrans.Tables[0].DefaultView[0];
                DataRowView r = table.DefaultView[0];
                dr.BeginEdit();
                dr["so_ct"] = r["so_ct"].ToString();
                dr["ngay_ct"] = r["ngay_ct"].ToString();
                dr["ngay_lct"] = r["ngay_lct"].ToString();
                dr["mau_hddt"] = r["mau_hddt"].ToString();
                dr["sd_hddt_yn"] = r["sd_hddt_yn"].ToString();
                dr["so_seri_hddt"] = r["so_seri_hddt"].ToString();
                dr["so_ct_hddt"] = r["so_ct_hddt"].ToString();
                dr["tinh_trang_hddt"] = r["tinh_trang_hddt"].ToString();
                dr["sl_in"] = r["sl_in"].ToString();
                dr["status"] = r["status"].ToString();
                dr.EndEdit();
            }
        }

        private static int? _so_ct_length = null;
        /// <summary>
        /// Lazily cached. The first access asks the database for the so_ct field length, and later
        /// accesses reuse the stored value.
        /// </summary>
        internal static int So_ct_length
        {
            get
            {
                if (_so_ct_length.HasValue)
                    return _so_ct_length.Value;
                _so_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
                return _so_ct_length.Value;
            }
        }
        /// <summary>
        /// Returns "" for null or DBNull. Otherwise it trims the value and left-pads it with
        /// spaces; "12" at length 5 becomes "   12". Longer strings are returned unchanged.
        /// </summary>
        internal static string PadLeft(object str, int length)
        {
            if ((str == null) || (str == DBNull.Value)) return "";
            return str.ToString().Trim().PadLeft(length);
        }
        /// <summary>
        /// Runs [ARCTHD8-LoadHD] with the caller's header filter and sl_ct -1. The local DsTrans
        /// hides the static one, so the shared data is not touched.
        /// </summary>
        public static DataSet GetHdb(string filter, string ma_ct)
        {
            SqlCommand sq1 = new SqlCommand("exec [ARCTHD8-LoadHD] @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            sq1.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
            sq1.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            sq1.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            sq1.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            sq1.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;
            DataSet DsTrans = DataProvider.FillCommand(StartupBase.SysObj, sq1);
            // Adds a decimal t_so_luong column to the header table when the procedure does not
            // return one.
            if (!DsTrans.Tables[0].Columns.Contains("t_so_luong"))
                DsTrans.Tables[0].Columns.Add("t_so_luong", typeof(decimal));
            return DsTrans;
        }

        /// <summary>
        /// Field names that EditHddtFields marks with the ":IV" suffix.
        /// </summary>
        private static string[] hiddenHddtFields = {
            "so_ct_hddt"
        }; 

        /// <summary>
        /// Splits on ';', passes each entry through makeFieldsEdit and rejoins with ';'. Example:
        /// "so_ct:100;so_ct_hddt:80" becomes "so_ct:100;so_ct_hddt:80:IV".
        /// </summary>
        public static string EditHddtFields(string values)
        {
            string[] arr = (from x in values.Split(';')
                            select x).ToArray();
            arr = (from x in arr
                   select makeFieldsEdit(x)).ToArray();
            return string.Join(";", arr);            
        }

        static string makeFieldsEdit(string x)
        {
            if (x == "") return x;
            string[] properties = x.Split(':');
            // Only the text before the first ':' is compared, and the comparison is exact and
            // case-sensitive.
            if (hiddenHddtFields.Any(a => a == properties[0]))
                return x + ":IV";
            return x;
        }
        public static DataTable getInforHddt(string stt_rec)
        {
            // Characters 1 to 3 of stt_rec are taken as the voucher code, so stt_rec must be at
            // least four characters long. "HD3", in any case, reads ph23; every other code reads
            // ph81.
            string ma_ct = stt_rec.Substring(1, 3);
            string table_hd = "ph81";
            if (ma_ct.ToUpper().Equals("HD3"))
                table_hd = "ph23";
            SqlCommand sql = new SqlCommand("select ngay_ct, so_ct_hddt, mau_hddt,so_seri_hddt from " + table_hd + " where stt_rec = @stt_rec");
            sql.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
            return JalroTra.Sql.ExcuteReader(sql).Tables[0];
        }

        /// <summary>
        /// Returns the first matching dmqs row, or null when there is none.
        /// </summary>
        public static DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand sql = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            sql.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable table = JalroTra.Sql.ExcuteReader(sql).Tables[0];
            if (table.Rows.Count > 0) return table.Rows[0];
            return null;
        }


        /// <summary>
        /// Works on a copy: TableNTInfo is replaced with fresh dmnt data, and the first InPhieuhtLT
        /// result is added as table1.
        /// </summary>
        public static DataSet GetDsSourceHTLT(DataSet dssrc, string strlist)
        {
            DataSet ds = dssrc.Copy();
            if (ds.Tables.Contains("TableNTInfo"))
                ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(GetDmnt().Copy());
            SqlCommand sq1 = new SqlCommand("InPhieuhtLT");
            sq1.CommandType = CommandType.StoredProcedure;
            sq1.Parameters.Add(new SqlParameter("@sttList", strlist));
            DataSet datasource = JalroTra.Sql.ExcuteReader(sq1);
            DataTable dt = datasource.Tables[0].Copy();
            dt.TableName = "table1";
            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }
        /// <summary>
        /// Unlike the overload, this reads the base currency from StartupBase.M_MA_NT0. It removes
        /// TableNTInfo from the static DsTrans and returns the table without attaching it to any
        /// DataSet.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand sq1 = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            sq1.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = JalroTra.StartupBase.M_MA_NT0;
            sq1.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = JalroTra.Sql.ExcuteReader(sq1).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                DsTrans.Tables.Remove("TableNTInfo");
            return dt;
        }
    }
}
