using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using DalnoLio;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using SmVcLib4;
using ZalsaNex;
using SelectTime = SmVoucherLib.SelectTime;
using Sql = DalnoLio.Sql;

namespace Inctpng
{
    /// <summary>
    /// The entry of the returned-goods receipt (PNG, with its paired issue PXG): reads the menu
    /// command and the voucher type, loads the vouchers through the type's load procedure and
    /// shows FrmInctpng. The statics are the ones the window reads. In the shape of the family's
    /// StartUp (303_Insoctpng's), on the v4 libraries.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static SqlCommand TransFilterCmd;

        public static int M_loc_nsd = 0;
        public static int M_MA_MS = 0;
        public static int M_AP_CK = 0;

        public static string tableList = "v_ph77;v_ct77;v_ct77gt";
        public static string M_CHK_DATE_YN = "";
        public static string M_TOOLTIP_CHECK_MST = string.Empty;

        private static string[] _ds_tk_kt = null;

        /// <summary>The accounts of option M_TK_TK_VT, split once.</summary>
        public static string[] Ds_tk_kt
        {
            get
            {
                if (_ds_tk_kt != null) return _ds_tk_kt;
                _ds_tk_kt = Sys.Option.M_TK_TK_VT.Split(',').Select(x => x.Trim()).ToArray();
                return _ds_tk_kt;
            }
        }

        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;

        public static bool OldUpdatehdStatus;

        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";

        public override void Run()
        {
            StartupBase.Namespace = "Inctpng";
            try
            {
                StartupBase.Ma_ct = "PNG";
                filterId = "INCTPNG";

                CommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
                DmctInfo = DataLoader.GetSqlFieldValue("dmct", "ma_ct", StartupBase.Ma_ct);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(840, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (DmctInfo == null)
                {
                    ExMessageBox.Show(845, "Chưa khai báo chứng từ hoặc chứng từ ngầm dịnh sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                string colFilter = " AND 1=1";
                if (!SysFunc.CheckPermission(ActionTask.View, StartupBase.Menu_Id))
                    colFilter = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

                M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
                if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    SelectTime formFilter = new SelectTime();
                    formFilter.ShowDialog();
                    if (!formFilter.IsOK)
                        return;
                    M_NGAY_BAT_DAU = (DateTime)formFilter.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)formFilter.M_NGAY_CT2;
                    colFilter += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }

                // The first two '|' parts of Vbrowse2 (Ebrowse2 in English) are the browse layouts.
                string[] astrHeader = CommandInfo[StartupBase.IsVie ? "Vbrowse2" : "Ebrowse2"].ToString().Split('|');
                if (astrHeader.Length > 1)
                {
                    stringBrowse1 = astrHeader[0];
                    stringBrowse2 = astrHeader[1];
                }

                int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
                int.TryParse(DmctInfo["m_loc_nsd"].ToString(), out M_loc_nsd);
                M_User_Id = Sys.User.M_User_Id;
                Ws_Id = Sys.Option.M_WS_ID;
                M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
                M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
                M_MA_MS = Convert.ToInt16(StartupBase.SysObj.GetOption("M_MA_MS").ToString());
                M_CHK_HD_VAO = Convert.ToInt16(StartupBase.SysObj.GetOption("M_CHK_HD_VAO").ToString());
                M_TOOLTIP_CHECK_MST = StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST").ToString().Trim();

                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();
                Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');

                string strFilter = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    strFilter = string.Format(strFilter, Process_Store[0]);
                else
                    strFilter = string.Format(strFilter, "[LoadVoucher]");
                TransFilterCmd = new SqlCommand(strFilter);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartupBase.Ma_ct;
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty)
                    ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'"
                    : "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'") + colFilter;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;

                DsTrans = DataProvider.FillCommand(TransFilterCmd);
                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";
                getMergePhTable(DsTrans, DsTrans.Tables[0]);

                // Row 0 with an empty stt_rec and the home currency is the slot of a new voucher.
                DataRow newRow0 = DsTrans.Tables[0].NewRow();
                newRow0["stt_rec"] = string.Empty;
                newRow0["ma_nt"] = StartupBase.M_MA_NT0;
                DsTrans.Tables[0].Rows.InsertAt(newRow0, 0);
                tbStatus = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct);

                FrmInctpng windowMain = new FrmInctpng();
                windowMain.Title = SysFunc.Cat_Dau(StartupBase.IsVie ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                windowMain.StartUpMain = this;
                windowMain.ShowDialog();
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Deletes the receipt and its paired issue (the key with PNG replaced by PXG) through the
        /// type's delete procedure (Process_Store[11], else DeleteVoucher).
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            try
            {
                string store = "DeleteVoucher";
                if (Process_Store != null && Process_Store.Length >= 12)
                    store = Process_Store[11];
                if (store.ToLower().Contains("deletevoucher_ex"))
                    store = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", store);
                else
                    store = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", store);

                SqlCommand cmd = new SqlCommand(store);
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartupBase.Ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                Sql.ExcuteNonQuery(cmd);

                cmd = new SqlCommand(store);
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = "PXG";
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec.Replace("PNG", "PXG");
                cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>The rate of the currency on the date (function GetRates); 0 when none.</summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object value = Sql.ExcuteScalar(cmd);
                return Convert.ToDecimal(value == null || value.Equals(DBNull.Value) ? 0 : value);
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
            return 0;
        }

        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        /// <summary>M_MA_NT: the voucher's currency, "" for the home one; M_MA_NT0: the home one.</summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
                return DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0) ? "" : DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            else if (code == "M_MA_NT0")
                return StartupBase.M_MA_NT0;
            else return code;
        }

        /// <summary>The check procedure of the type (Check_Valid_Store[8], else [Inctpng-CheckData]).</summary>
        public static DataSet CheckData()
        {
            string store = "exec [dbo].{0} @status, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length >= 9)
                store = string.Format(store, Check_Valid_Store[8]);
            else
                store = string.Format(store, "[Inctpng-CheckData]");
            SqlCommand cmd = new SqlCommand(store);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return Sql.ExcuteReader(cmd);
        }

        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand cmd = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            cmd.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            cmd.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            cmd.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            return (int)Sql.ExcuteScalar(cmd) == 1;
        }

        public static bool IsTkKt(string tk)
        {
            return Ds_tk_kt.Any(x => !x.Trim().Equals("") && tk.StartsWith(x));
        }

        /// <summary>
        /// True when the account and customer (blank: the header's) are the header's and the
        /// currency is the home one.
        /// </summary>
        public static bool check_trungTT(string tk, string ma_kh, string ma_nt)
        {
            DataRowView ph = DsTrans.Tables[0].DefaultView[0];
            if (string.IsNullOrEmpty(tk.Trim())) tk = ph["ma_nx"].ToString().Trim();
            if (string.IsNullOrEmpty(ma_kh.Trim())) ma_kh = ph["ma_kh"].ToString().Trim();
            return tk.Trim().Equals(ph["ma_nx"].ToString().Trim())
                && ma_kh.Trim().Equals(ph["ma_kh"].ToString().Trim())
                && ma_nt.Trim().Equals(StartupBase.M_MA_NT0);
        }

        /// <summary>Deletes the payment voucher made from this receipt (its code ma_ct).</summary>
        public static void DeletePC(string _stt_rec, string ma_ct)
        {
            string store = "exec [dbo].{0} @cMa_ct,@stt_rec;";
            if (Process_Store != null && Process_Store.Length >= 12)
                store = string.Format(store, Process_Store[11]);
            else
                store = string.Format(store, "[DeleteVoucher]");
            SqlCommand cmd = new SqlCommand(store);
            cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Copies the first tax line of each single-invoice voucher into its header's *hd columns
        /// (so_cthd, ma_ms, mau_hd, so_seri_hd, thue_suathd, ...), as the window shows them.
        /// </summary>
        public static void getMergePhTable(DataSet ds, DataTable ph)
        {
            DataTable tb = GetTable();
            DataRow[] drs0 = ph.Select("nhieu_hdthue = 0");
            var lstStt = from r in ds.Tables[2].AsEnumerable() group r by r.Field<string>("stt_rec") into g select g.First();
            foreach (DataRow row in lstStt)
            {
                string stt = row["stt_rec"].ToString();
                if (!drs0.Any(x => x["stt_rec"].ToString() == stt)) continue;
                tb.Rows.Add(new object[] { stt, row["so_ct0"], row["ma_ms"], row["kh_mau_hd"], row["so_seri0"], row["thue_suat"], row["ma_thue"],
                    row["tk_thue_no"], row["tk_du"], row["ghi_chu"], row["ma_thck"], row["han_tt"], row["ngay_ct0"] });
            }
            ph.PrimaryKey = new DataColumn[] { ph.Columns[0] };
            tb.PrimaryKey = new DataColumn[] { tb.Columns[0] };
            ph.Merge(tb, false);
            foreach (DataRow r in ph.Rows)
                if (r["nhieu_hdthue"].ToString().Trim() != "1" && string.IsNullOrEmpty(r["so_cthd"].ToString().Trim()))
                    r["tk_thue_cohd"] = "";
            ph.AcceptChanges();
        }

        private static DataTable GetTable()
        {
            DataTable tb = new DataTable();
            tb.Columns.Add("stt_rec");
            tb.Columns.Add("so_cthd");
            tb.Columns.Add("ma_ms");
            tb.Columns.Add("mau_hd");
            tb.Columns.Add("so_seri_hd");
            tb.Columns.Add("thue_suathd", typeof(decimal));
            tb.Columns.Add("ma_thuehd");
            tb.Columns.Add("tk_thue_nohd");
            tb.Columns.Add("tk_thue_cohd");
            tb.Columns.Add("gc_thue");
            tb.Columns.Add("ma_thckhd");
            tb.Columns.Add("han_tthd", typeof(decimal));
            tb.Columns.Add("ngay_cthd", typeof(DateTime));
            return tb;
        }

        /// <summary>
        /// The lines of the customer's purchase documents (procedure GetDhm2) the receipt can take,
        /// leaving out the ones already on it.
        /// </summary>
        public static DataTable GetDhm2(string ma_kh, object ngay_ct1, object ngay_ct2, string so_ct)
        {
            try
            {
                string[] listPn = DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Where(x => x["stt_rec_px"].ToString().Trim() != "")
                    .Select(b => string.Format("{0}-{1}", b["stt_rec_px"], b["stt_rec0_px"])).Distinct().ToArray();
                SqlCommand cmd = new SqlCommand("Exec GetDhm2 @Stt_rec, @ma_kh, @ngay_ct, @ngay_ct1,@ngay_ct2,@so_ct, @listpn, @ma_ct, @loc_id");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
                cmd.Parameters.Add("@listpn", SqlDbType.VarChar).Value = string.Join(",", listPn);
                cmd.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1 ?? DBNull.Value;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2 ?? DBNull.Value;
                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                cmd.Parameters.Add("@loc_id", SqlDbType.VarChar).Value = "Dhm2";
                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];
                ds.Tables.Remove(dt);
                return dt;
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
            return new DataTable();
        }

        /// <summary>The currency table (dmnt) for the print forms, as table TableNTInfo of ds.</summary>
        public static void GetDmnt(DataSet ds)
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (ds.Tables.IndexOf("TableNTInfo") >= 0) ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(dt);
        }

        /// <summary>The print source with table1 replaced by the lines of the listed vouchers (Get_InLTCT).</summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartupBase.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataTable tb = Sql.ExcuteReader(cmd).Tables[0].Copy();
            tb.TableName = "table1";
            ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(tb);
            return ds;
        }

        /// <summary>The keys of table "table" joined by commas, blanks left out.</summary>
        public static string GetSttList(DataSet ds)
        {
            return string.Join(",", (from DataRow x in ds.Tables["table"].Rows select x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
        }

        /// <summary>True when a cost allocation voucher (PNC) points at this receipt.</summary>
        public static bool CheckCocp(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 * FROM ct70 WHERE stt_rec_pn = @stt_rec AND ma_ct='PNC'");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            return Sql.ExcuteReader(cmd).Tables[0].Rows.Count > 0;
        }

        private static readonly string[] hiddenCkFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "ck", "t_tien_sau_ck_nt", "t_tien_sau_ck", "tien_sau_ck_nt", "tien_sau_ck" };

        /// <summary>Marks the discount fields of a browse layout hidden (":IV" after the entry).</summary>
        public static string EditCkFields(string values)
        {
            return string.Join(";", values.Split(';').Select(x =>
            {
                if (x == "") return x;
                return hiddenCkFields.Any(a => a == x.Split(':')[0]) ? x + ":IV" : x;
            }).ToArray());
        }
    }
}
