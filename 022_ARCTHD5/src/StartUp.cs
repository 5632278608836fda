/*
 * Sets up and opens the voucher screen for document code HD5, then offers static helpers that the
 * screen uses to work on the loaded data. Run reads the command and document definitions and shuts
 * the application down if either is missing. Otherwise it copies options into static fields, loads
 * vouchers through a configurable procedure into StartUpTrans.DsTrans with a blank row inserted
 * first, and shows FrmArcthd5 modally. The helpers read that shared DsTrans and the pipe-split
 * procedure lists that Run fills, so Run must have finished before they are called. Each procedure
 * name is taken by position from its list, with a fixed fallback name when the list is too short.
 */
using JalroTra;
using SmVoucherLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace ARCTHD5
{
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = string.Empty;
        public static string M_ma_nt = string.Empty;
        /// <summary>
        /// Display formats: "#,0.00" groups thousands and keeps two decimals (1234.5 shows as
        /// "1,234.50"), while "#,0" rounds to a whole grouped number.
        /// </summary>
        public static string M_IP_TIEN_NT = "#,0.00";
        public static string M_IP_TIEN = "#,0";
        public static string M_IP_TY_GIA = "#,0";
        public static string M_PB_DVCS_CK = "0";
        public static int M_AR_CK = 0;
        public static string M_CHK_DATE_YN = "";
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string M_TOOLTIP_CHECK_MST2 = string.Empty;

        /// <summary>
        /// Kept static after Run builds it, so its filter parameters stay available after the first
        /// load.
        /// </summary>
        public static SqlCommand TransFilterCmd;

        public static string M_Ngay_lct, M_BP_BH;

        /// <summary>
        /// True when at least one v_dmmauhd row has a ma_ct_qs that contains the document code.
        /// </summary>
        public static bool IsQLHD;
        public static string[] Procedure;

        /// <summary>
        /// Set only when the date prompt in Run is accepted; otherwise both stay null.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU, M_NGAY_KET_THUC;
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ARCTHD5";
            StartUpTrans.filterId = "ARCTHD5";
            StartUpTrans.Ma_ct = "HD5";
            StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            StartUpTrans.DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);
            FrmArcthd5 MainScreen = new FrmArcthd5();
            // Gives filterView the form "header view;detail view", taken from the trimmed v_phdbf
            // and v_ctdbf columns.
            if (StartUpTrans.DmctInfo != null) StartUpTrans.filterView = string.Format("{0};{1}", StartUpTrans.DmctInfo["v_phdbf"].ToString().Trim(), StartUpTrans.DmctInfo["v_ctdbf"].ToString().Trim());
            // The command check comes first, so when both definitions are missing only message
            // 1190 is shown before shutdown.
            if (StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(1190, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Application.Current.Shutdown();
            }
            else if (StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(1195, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Application.Current.Shutdown();
            }
            else
            {
                // Starts with " AND 1=1" so every later clause can be appended with its own
                // leading AND.
                string WhereString = " AND 1=1";
                // Without View permission the list is limited to rows whose user_id0 equals the
                // current user's id.
                if (!LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id)) WhereString = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
                // The date prompt appears only when no specific record is being opened and option
                // M_CHK_DATE_YN is "1". Cancelling returns from Run without showing the form or
                // shutting down.
                if (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    SelectTime STOption = new SelectTime();
                    STOption.ShowDialog();
                    if (!STOption.IsOK) return;
                    M_NGAY_BAT_DAU = (DateTime?)STOption.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime?)STOption.M_NGAY_CT2;
                    // Both ends are written as eight-digit yyyyMMdd literals, and BETWEEN includes
                    // both boundary days.
                    WhereString += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }

                StartUpTrans.Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();

                // Convert.ToInt32 throws if the option text is not a whole number.
                StartUpTrans.M_IN_HOI_CK = Convert.ToInt32(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
                StartUpTrans.M_ROUND = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND"));
                StartUpTrans.M_ROUND_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
                StartUpTrans.M_User_Id = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                StartUpTrans.M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
                M_TOOLTIP_CHECK_MST = StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST").ToString().Trim();
                M_TOOLTIP_CHECK_MST2 = StartupBase.SysObj.GetSysVar2("M_TOOLTIP_CHECK_MST").ToString().Trim();

                M_BP_BH = StartUpTrans.DmctInfo["m_bp_bh"].ToString();
                M_Ngay_lct = StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
                StartUpTrans.M_ong_ba = StartUpTrans.DmctInfo["m_ong_ba"].ToString();
                // Each split gives an array of procedure names chosen by position:
                // Check_Valid_Store[8], Process_Store[0] and [11], and Post_store[3] are used
                // below.
                StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');

                StartUpTrans.Post_store = StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split('|');
                StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');

                // If m_sl_ct0 is not a valid integer, TryParse sets M_sl_ct0 to 0.
                int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);

                // Uses the bar column when M_LAN is "V" and bar2 for any other language.
                M_Tilte = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());

                // {0} is replaced by Process_Store[0] when it is not blank; otherwise
                // [LoadVoucher] is used.
                string sqlText = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0].Trim() != "")
                    sqlText = string.Format(sqlText, StartUpTrans.Process_Store[0]);
                else sqlText = string.Format(sqlText, "[LoadVoucher]");

                TransFilterCmd = new SqlCommand(sqlText);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
                // With no record being edited the header filter limits rows to the current unit;
                // with a record it selects that one stt_rec. Single quotes are doubled so the
                // value stays inside its literal, e.g. O'Hara becomes O''Hara, and WhereString is
                // appended last, giving for example "1=1 AND ma_dvcs = 'X' AND 1=1".
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = " + "'" + (StartupBase.SysObj.M_ma_dvcs).Trim().Replace("'", "''") + "'" : "stt_rec = " + "'" + StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + WhereString;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                // Requests M_sl_ct0 rows for a general list and exactly 1 when a single record is
                // opened.
                TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? StartUpTrans.M_sl_ct0 : 1);

                StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
                // The blank row sits at index 0 of the header table with an empty stt_rec and the
                // base currency.
                DataRow NewRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                NewRow["stt_rec"] = string.Empty;
                NewRow["ma_nt"] = StartUpTrans.M_ma_nt0;
                StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(NewRow, 0);

                StartUpTrans.tbStatus = JalroTra.StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);

                // The code is wrapped in % wildcards, so "%HD5%" matches any ma_ct_qs that
                // contains HD5.
                SqlCommand cmdCheck = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
                cmdCheck.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + StartUpTrans.Ma_ct + "%";
                IsQLHD = Convert.ToDecimal(Sql.ExcuteScalar(cmdCheck)) != 0;

                MainScreen.Title = M_Tilte;
                MainScreen.StartUpMain = this;
                // ShowDialog blocks until the form closes, and the application shuts down right
                // after.
                MainScreen.ShowDialog();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns the value of dbo.GetRates for a currency and day. It gives 0 when the function
        /// returns NULL, and also when any exception is logged, so 0 can mean either case.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                // The date goes to the server as an eight-character yyyyMMdd string.
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);

                object obj = Sql.ExcuteScalar(cmd);
                decimal dTemp = Convert.ToDecimal(obj.Equals(System.DBNull.Value) ? 0 : obj);
                return dTemp;
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return 0;
        }

        /// <summary>
        /// Limits both the header and detail views to one stt_rec and sorts details by stt_rec0.
        /// Passing an empty string shows the blank header row that Run inserted.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= " + "'" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= " + "'" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// For M_MA_NT it returns "" when the first visible header row uses the base currency, and
        /// that row's currency code otherwise. M_MA_NT0 gives the base currency, and any other code
        /// comes back unchanged. The header view must hold at least one row.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0))
                    return "";
                else
                    return StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
            if (code == "M_MA_NT0")
                return StartUpTrans.M_ma_nt0;
            return code;
        }

        /// <summary>
        /// Adds the dmnt table to _ds as TableNTInfo, with constant columns ma_nt0 and
        /// read_num_type on every row. Any existing TableNTInfo is removed first, so repeated calls
        /// leave only one.
        /// </summary>
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");

            // Copy detaches the table from the reader's DataSet so it can be added to _ds.
            DataTable data = Sql.ExcuteReader(cmd).Tables[0].Copy();
            data.TableName = "TableNTInfo";
            if (!(_ds.Tables.IndexOf("TableNTInfo") < 0)) _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(data);
        }

        /// <summary>
        /// Runs Check_Valid_Store[8] only when the list has more than 8 entries, otherwise
        /// [ARCTHD5-CheckData]. It passes the status and stt_rec of the first visible header row.
        /// </summary>
        public static DataSet CheckData()
        {
            string sqlText = "exec [dbo].{0} @status, @stt_rec;";
            if (StartUpTrans.Check_Valid_Store != null && StartUpTrans.Check_Valid_Store.Length > 8)
                sqlText = string.Format(sqlText, StartUpTrans.Check_Valid_Store[8]);
            else sqlText = string.Format(sqlText, "[ARCTHD5-CheckData]");
            SqlCommand cmd = new SqlCommand(sqlText);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return Sql.ExcuteReader(cmd);
        }

        public static void DeleteVoucher(string _stt_rec, string ma_qs, SmDefine.ActionTask action, bool isNd51, int luu_tbl_xoa)
        {
            string sqlText = "DeleteVoucher";
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 11)
                sqlText = StartUpTrans.Process_Store[11];
            // A name containing "deletevoucher_ex" in any letter case gets a third argument,
            // @Luu_tbl_xoa. Other names are called with two, although the parameter is still
            // attached.
            if (sqlText.ToLower().Contains("deletevoucher_ex"))
                sqlText = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", sqlText);
            else sqlText = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", sqlText);
            SqlCommand sqlCom = new SqlCommand(sqlText);
            sqlCom.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
            sqlCom.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            sqlCom.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
            Sql.ExcuteNonQuery(sqlCom);
            // When isNd51 is set, a second call runs Post_store[3], or [ARCTHD5-PostCTHHD] if the
            // list has 3 or fewer entries.
            if (isNd51)
            {
                sqlText = "exec [dbo].{0} @stt_rec;";
                if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 3)
                    sqlText = string.Format(sqlText, StartUpTrans.Post_store[3]);
                else sqlText = string.Format(sqlText, "[ARCTHD5-PostCTHHD]");
                sqlCom = new SqlCommand(sqlText);
                if (action == SmDefine.ActionTask.Delete)
                {
                    // On Delete, SQL is appended that lowers the counter of series ma_qs by one.
                    // For so_ct 10 and so_ct1 10 both become 9, and since they are equal ngay_ct
                    // is reset to ngay_qs1. Otherwise ngay_ct takes the latest cthhd date in that
                    // series whose so_ct is not null, and ISNULL falls back to ngay_qs1.
                    sqlCom.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    sqlCom.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    sqlCom.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    sqlCom.CommandText += " IF @so_ct = @so_ct1";
                    sqlCom.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    sqlCom.CommandText += " ELSE";
                    sqlCom.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    sqlCom.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    sqlCom.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                }
                sqlCom.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                Sql.ExcuteNonQuery(sqlCom);
            }
        }

        /// <summary>
        /// Returns true only when CheckIsTkMe returns a value above 0. A SqlException is logged and
        /// gives false.
        /// </summary>
        public static bool IsTkMe(string tk)
        {
            bool ok = false;
            string sql = "";
            try
            {
                sql = "exec CheckIsTkMe @tk";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@tk", SqlDbType.Char).Value = tk;
                if ((int)Sql.ExcuteScalar(cmd) > 0) ok = true;
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return ok;
        }

        /// <summary>
        /// Copies dssrc and reapplies its header RowFilter so the copy shows the same header rows.
        /// It then replaces any existing table1 with the Get_InLTCT result for the given stt_rec
        /// list.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartUpTrans.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));

            DataSet _ds2 = Sql.ExcuteReader(cmd);
            DataTable dt = _ds2.Tables[0].Copy();
            dt.TableName = "table1";

            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// Reads TablePH, or table if TablePH is absent, and returns "" when neither exists.
        /// Trimmed stt_rec values are joined with commas and blanks are dropped, so rows "A ", ""
        /// and "B" give "A,B" and the blank row from Run is left out.
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string sttlist = "";
            DataTable dtmaster = null;
            if (ds.Tables.Contains("TablePH")) dtmaster = ds.Tables["TablePH"];
            else if (ds.Tables.Contains("table")) dtmaster = ds.Tables["table"];

            if (dtmaster == null) return "";

            sttlist = string.Join(",", (from x in dtmaster.Rows.Cast<DataRow>()
                                        select x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
            return sttlist;
        }
    }
}
