/*
 * Loads and opens the voucher window for voucher code "PNG". Run reads the command and
 * voucher-definition rows, several option values and, for a new session, an optional date range.
 * It then builds a call to a loading procedure that fills the shared StartUpTrans.DsTrans, merges
 * per-voucher tax detail into its first table, inserts a blank row at index 0 and shows
 * FrmInsoctpng modally. The other static helpers expect DsTrans and the procedure-name arrays to
 * be filled as Run does. Many of them read row 0 of table 0's DefaultView, which DataFilter
 * narrows to one stt_rec.
 */
using SmVoucherLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Insoctpng
{
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Holds the command Run used to fill DsTrans, with the procedure name and all five filter
        /// parameters already set.
        /// </summary>
        public static SqlCommand TransFilterCmd;

        public static string titleWindow = string.Empty;
        public static string M_ma_nt = string.Empty;
        public static int M_loc_nsd = 0;
        public static int M_MA_MS = 0;
        public static int M_AP_CK = 0;

        public static string tableList = "v_ph77;v_ct77;v_ct77gt";
        public static string M_CHK_DATE_YN = "";
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static int length = 0;

        private static string[] _ds_tk_kt = null;

        /// <summary>
        /// Built once on first read by splitting the M_TK_TK_VT option on commas and trimming each
        /// part, e.g. "111, 152" gives ["111","152"]. Later changes to the option are not seen
        /// because the cached array is returned from then on.
        /// </summary>
        public static string[] Ds_tk_kt
        {
            get
            {
                if (_ds_tk_kt != null) return _ds_tk_kt;

                _ds_tk_kt = JalroTra.Sys.Option.M_TK_TK_VT
                    .Split(',').Select(x => x.Trim()).ToArray();
                return _ds_tk_kt;
            }
        }

        /// <summary>
        /// Set only when Run shows the date dialog and the user confirms it. Being static, they
        /// otherwise keep null or the values from an earlier Run.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;

        public static bool OldUpdatehdStatus;

        /// <summary>
        /// Filled by Run from the first two '|'-separated parts of the Vbrowse2 or Ebrowse2 command
        /// field.
        /// </summary>
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Insoctpng";
            try
            {
                StartUpTrans.Ma_ct = "PNG";

                StartUpTrans.filterId = "INSOCTPNG";
                // The window is created before the lookups, but it is shown only if every check
                // below passes. Any early return or exception leaves it unshown.
                FrmInsoctpng WindowMain = new FrmInsoctpng();
                //0. Lay dong command
                StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
                StartUpTrans.DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(JalroTra.StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);
                if (StartUpTrans.CommandInfo == null)
                {
                    JalroTra.ExMessageBox.Show(840, "Chưa khai báo command hoặc command ngầm định sai!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
                if (StartUpTrans.DmctInfo == null)
                {
                    JalroTra.ExMessageBox.Show(845, "Chưa khai báo chứng từ hoặc chứng từ ngầm dịnh sai!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
                // Starts with a no-op clause so each later condition can simply be appended with "
                // AND ...". Without View permission on the menu, the rows are limited to those
                // whose user_id0 equals the first UserInfo row's user_id.
                string colFilter = " AND 1=1";
                if (!LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, SmDefine.ActionTask.View, JalroTra.StartupBase.Menu_Id))
                    colFilter = " AND user_id0 = " + JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

                M_CHK_DATE_YN = (JalroTra.StartupBase.SysObj.GetOption("M_CHK_DATE_YN")).ToString().Trim();
                // The date dialog appears only when no single record is being edited and option
                // M_CHK_DATE_YN is "1". Cancelling it ends Run without loading anything.
                if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    SelectTime formFilter = new SelectTime();
                    formFilter.LanguageID = "InsoctpngSelTime";
                    formFilter.ShowDialog();
                    if (!formFilter.IsOK)
                        return;
                    M_NGAY_BAT_DAU = (DateTime?)formFilter.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime?)formFilter.M_NGAY_CT2;
                    // Dates are written as yyyyMMdd literals so the BETWEEN does not depend on the
                    // server's date format.
                    colFilter += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }

                string[] astrHeader = (StartUpTrans.CommandInfo[JalroTra.StartupBase.IsVie ? "Vbrowse2" : "Ebrowse2"]).ToString().Split(new char[] { '|' });
                if (astrHeader != null)
                {
                    stringBrowse1 = astrHeader[0];
                    stringBrowse2 = astrHeader[1];
                }

                // TryParse leaves 0 in the target when the dmct value is not a whole number.
                int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
                int.TryParse(StartUpTrans.DmctInfo["m_loc_nsd"].ToString(), out M_loc_nsd);
                StartUpTrans.M_ma_nt0 = JalroTra.Sys.Option.M_MA_NT0;
                StartUpTrans.M_User_Id = JalroTra.Sys.User.M_User_Id;
                StartUpTrans.Ws_Id = JalroTra.Sys.Option.M_WS_ID;

                StartUpTrans.M_MST_CHECK = (JalroTra.StartupBase.SysObj.GetOption("M_MST_CHECK")).ToString().Trim();
                // Convert.ToInt16 throws on non-numeric option text. The outer catch then logs the
                // error and the window is never shown.
                StartUpTrans.M_IN_HOI_CK = Convert.ToInt16(JalroTra.Sys.Option.M_IN_HOI_CK);
                M_MA_MS = Convert.ToInt16(((object)JalroTra.StartupBase.SysObj.GetOption("M_MA_MS")).ToString());
                StartUpTrans.M_CHK_HD_VAO = Convert.ToInt16((JalroTra.StartupBase.SysObj.GetOption("M_CHK_HD_VAO")).ToString());

                M_TOOLTIP_CHECK_MST = ((object)JalroTra.StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST")).ToString().Trim();

                length = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("ma_thue");

                StartUpTrans.M_ngay_lct = StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
                StartUpTrans.M_ong_ba = StartUpTrans.DmctInfo["m_ong_ba"].ToString();


                // Each list is split on '|' and later read by position: Process_Store[0] loads
                // data, Process_Store[11] deletes, and Check_Valid_Store[8] checks.
                StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split(new char[] { '|' });
                StartUpTrans.Post_store = StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split(new char[] { '|' });
                StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split(new char[] { '|' });

                #region Data Filter
                string strFilter = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                // Uses the first Process_Store entry as the procedure name when it is non-blank,
                // otherwise [LoadVoucher]. For example, "MyLoad|..." gives "exec MyLoad @ma_ct,
                // ...".
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0].Trim() != "")
                    strFilter = string.Format(strFilter, StartUpTrans.Process_Store[0]);
                else
                    strFilter = string.Format(strFilter, "[LoadVoucher]");
                TransFilterCmd = new SqlCommand(strFilter);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
                // For a new session the header filter is by unit code, and for an edit it is by
                // the one stt_rec. Single quotes are doubled and colFilter is appended. Example:
                // unit "A1" with View permission gives "1=1 AND ma_dvcs = 'A1' AND 1=1".
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + colFilter;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                // Passes the dmct count M_sl_ct0 when browsing and 1 when loading the single
                // record being edited.
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? StartUpTrans.M_sl_ct0 : 1);

                StartUpTrans.DsTrans = DataProvider.FillCommand(JalroTra.StartupBase.SysObj, TransFilterCmd);
                // Table 0 is viewed in date then number order, and table 1 in stt_rec0 order.
                // Helpers that read DefaultView[0] see the first row in that order.
                StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

                // Runs before the blank row is added, so that row plays no part in the merge or
                // the tk_thue_cohd clearing.
                getMergePhTable(DsTrans, DsTrans.Tables[0]);

                #endregion
                #region Add new row
                // The blank row gets an empty stt_rec and the M_ma_nt0 value for ma_nt.
                // Rows.InsertAt puts it first in Rows, while the DefaultView still orders rows by
                // its sort.
                DataRow newRow0 = StartUpTrans.DsTrans.Tables[0].NewRow();
                newRow0["stt_rec"] = string.Empty;
                newRow0["ma_nt"] = StartUpTrans.M_ma_nt0;
                StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow0, 0);
                StartUpTrans.tbStatus = JalroTra.StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);
                #endregion
                // Uses the "bar" field when M_LAN is "V", otherwise "bar2", and passes either one
                // through Cat_Dau.
                WindowMain.Title = (StartUpTrans.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString()));
                WindowMain.StartUpMain = this;
                // ShowDialog blocks until the window closes. The window reaches this instance
                // through StartUpMain.
                WindowMain.ShowDialog();
            }
            catch (Exception exception)
            {
                // Every exception raised inside Run is logged here, and Run returns normally.
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Runs the delete procedure twice. The first call uses this Ma_ct and the given key. The
        /// second uses "PXG" and the key with every "PNG" replaced, e.g. "PNGA0000001" becomes
        /// "PXGA0000001". If the first call throws, the second does not run; either error is only
        /// logged.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            //--Neu ho tro xuat hang ban lai thi xoa chung tu xuat ban ------      
            try
            {
                string Store = "DeleteVoucher";
                // Uses Process_Store[11] only when the list has at least 12 entries, otherwise
                // DeleteVoucher.
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length >= 12)
                    Store = StartUpTrans.Process_Store[11];
                // The match ignores case. Only names containing deletevoucher_ex get the third
                // argument in the command text, although @Luu_tbl_xoa is added as a parameter in
                // both cases.
                if (Store.ToLower().Contains("deletevoucher_ex"))
                    Store = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", Store);
                else
                    Store = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", Store);

                SqlCommand TransSearchCmd = new SqlCommand(Store);
                TransSearchCmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
                TransSearchCmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                TransSearchCmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;

                JalroTra.Sql.ExcuteNonQuery(TransSearchCmd);

                TransSearchCmd = new SqlCommand(Store);
                TransSearchCmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = "PXG";
                TransSearchCmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec.Replace("PNG", "PXG");
                TransSearchCmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;

                JalroTra.Sql.ExcuteNonQuery(TransSearchCmd);
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Reads a scalar from the GetRates SQL function, passing the date as an 8-character
        /// yyyyMMdd string. A DBNull result becomes 0, and any exception is logged and also yields
        /// 0.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand ratesCmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                ratesCmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                ratesCmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object value = JalroTra.Sql.ExcuteScalar(ratesCmd);
                decimal res = Convert.ToDecimal(value.Equals(DBNull.Value) ? 0 : value);
                return res;
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }

            return 0;

        }

        public static void DataFilter(string stt_rec)
        {
            // All three tables are narrowed to the same stt_rec, so DefaultView[0] of table 0
            // becomes that voucher's row for the helpers below.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        /// <summary>
        /// For "M_MA_NT", returns the first visible row's ma_nt only when it differs from M_ma_nt0,
        /// otherwise an empty string. "M_MA_NT0" returns M_ma_nt0, and any other code is returned
        /// unchanged.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0))
                    return StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                else
                    return "";
            else if (code == "M_MA_NT0")
                return StartUpTrans.M_ma_nt0;
            else return code;
        }

        /// <summary>
        /// Reads every dmnt row plus two constant columns, ma_nt0 and read_num_type. Any existing
        /// TableNTInfo in ds is removed first, so repeated calls leave exactly one copy. Copy()
        /// detaches the table from the reader's DataSet so it can be added to ds.
        /// </summary>
        public static void GetDmnt(DataSet ds)
        {
            SqlCommand ratesCmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            ratesCmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            ratesCmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = JalroTra.Sql.ExcuteReader(ratesCmd).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (ds.Tables.IndexOf("TableNTInfo") >= 0) ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(dt);
        }

        /// <summary>
        /// Uses Check_Valid_Store[8] when the list has at least 9 entries, otherwise
        /// [Inctpng-CheckData]. The status and key come from DefaultView[0] of table 0, so the view
        /// should already be narrowed, e.g. by DataFilter. The procedure's whole result set is
        /// returned to the caller.
        /// </summary>
        public static DataSet CheckData()
        {
            string Store = "exec [dbo].{0} @status, @stt_rec;";
            if (StartUpTrans.Check_Valid_Store != null && StartUpTrans.Check_Valid_Store.Length >= 9)
                Store = string.Format(Store, StartUpTrans.Check_Valid_Store[8]);
            else
                Store = string.Format(Store, "[Inctpng-CheckData]");

            SqlCommand Cmd = new SqlCommand(Store);
            Cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            Cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            return JalroTra.Sql.ExcuteReader(Cmd);
        }

        /// <summary>
        /// Returns true only when the procedure's scalar result is 1; any other value gives false.
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand sqlCommand = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            sqlCommand.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            sqlCommand.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            sqlCommand.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            sqlCommand.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;

            int result = (int)JalroTra.Sql.ExcuteScalar(sqlCommand);

            if (result == 1) return true;
            else return false;
        }

        /// <summary>
        /// True when tk starts with any non-blank listed prefix. With the list "111,152", "1521"
        /// gives true and "331" gives false.
        /// </summary>
        public static bool IsTkKt(string tk)
        {
            return Ds_tk_kt.Any(x => !x.Trim().Equals("") && tk.StartsWith(x));
        }

        /// <summary>
        /// A blank tk or ma_kh is replaced by the first visible row's ma_nx or ma_kh. The result is
        /// true only when both match that row and ma_nt equals M_ma_nt0. So blank tk and ma_kh with
        /// ma_nt equal to M_ma_nt0 gives true.
        /// </summary>
        public static bool check_trungTT(string tk, string ma_kh, string ma_nt)
        {
            if (string.IsNullOrEmpty(tk.Trim())) tk = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim();
            if (string.IsNullOrEmpty(ma_kh.Trim())) ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            if (tk.Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim())
                && ma_kh.Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim())
                && ma_nt.Trim().Equals(StartUpTrans.M_ma_nt0)) return true;
            else return false;
        }

        /// <summary>
        /// Picks the procedure the same way as DeleteVoucher but always sends two arguments, and
        /// the caller chooses ma_ct. With no try/catch here, errors reach the caller.
        /// </summary>
        public static void DeletePC(string _stt_rec, string ma_ct)
        {
            string Store = "exec [dbo].{0} @cMa_ct,@stt_rec;";
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length >= 12)
                Store = string.Format(Store, StartUpTrans.Process_Store[11]);
            else
                Store = string.Format(Store, "[DeleteVoucher]");
            SqlCommand TransSearchCmd = new SqlCommand(Store);
            TransSearchCmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
            TransSearchCmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;

            JalroTra.Sql.ExcuteNonQuery(TransSearchCmd);
        }

        /// <summary>
        /// Takes the first table-2 row for each stt_rec, keeping only those whose stt_rec is in a
        /// table-0 row with nhieu_hdthue = 0. It copies 13 fields from each kept row into a
        /// GetTable row, merges those rows into ph, and then clears tk_thue_cohd where no invoice
        /// number was set.
        /// </summary>
        public static void getMergePhTable(DataSet ds, DataTable ph)
        {
            DataTable tb = GetTable();

            DataRow[] drs0 = ph.Select("nhieu_hdthue = 0");
            // g.First() keeps the earliest row in table order for each stt_rec, so later tax rows
            // of the same voucher are ignored.
            var lstStt = from r in ds.Tables[2].AsEnumerable() group r by r.Field<string>("stt_rec") into g select g.First();

            foreach (DataRow row in lstStt)
            {
                string STT = row["stt_rec"].ToString();
                if (!isExist(drs0, STT)) continue;
                // Values are placed by position and must follow GetTable's column order, e.g.
                // thue_suat lands in thue_suathd and ngay_ct0 in ngay_cthd.
                tb.Rows.Add(new object[] { STT,  row["so_ct0"], row["ma_ms"], row["kh_mau_hd"], row["so_seri0"], row["thue_suat"], row["ma_thue"]
                    ,row["tk_thue_no"], row["tk_du"], row["ghi_chu"], row["ma_thck"], row["han_tt"], row["ngay_ct0"]});
            }

            // Merge matches rows on these keys, the first column of each table; tb's first column
            // is stt_rec. With preserveChanges false, incoming values overwrite ph's values, and
            // tb columns that ph lacks are added to ph.
            ph.PrimaryKey = new DataColumn[] { ph.Columns[0] };
            tb.PrimaryKey = new DataColumn[] { tb.Columns[0] };
            ph.Merge(tb, false);

            // Rows not flagged "1" in nhieu_hdthue and still without so_cthd received no merged
            // tax row, so their tk_thue_cohd is emptied.
            foreach (DataRow r in ph.Rows)
                if (r["nhieu_hdthue"].ToString().Trim() != "1" && string.IsNullOrEmpty(r["so_cthd"].ToString().Trim()))
                    r["tk_thue_cohd"] = "";

            // Leaves every ph row Unchanged, so the merged and cleared values do not count as
            // pending edits.
            ph.AcceptChanges();
        }

        public static bool isExist(DataRow[] ds, string stt_rec)
        {
            // A linear scan by stt_rec text. The explicit empty check returns the same false that
            // Any would.
            if (ds.Length == 0) return false;
            return ds.Any(x => x["stt_rec"].ToString() == stt_rec);
        }

        /// <summary>
        /// Columns are typed: thue_suathd and han_tthd are decimal, ngay_cthd is DateTime, and the
        /// rest are untyped (string). The order must match the positional row array in
        /// getMergePhTable.
        /// </summary>
        public static DataTable GetTable()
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

        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            // DataSet.Copy does not carry DefaultView settings, so table 0's row filter is copied
            // across by hand.
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

            SqlCommand TransSearchCmd = new SqlCommand("Get_InLTCT");
            TransSearchCmd.CommandType = CommandType.StoredProcedure;
            TransSearchCmd.Parameters.Add(new SqlParameter("@ma_ct", StartUpTrans.Ma_ct));
            TransSearchCmd.Parameters.Add(new SqlParameter("@sttList", sttlist));

            DataSet datalib = JalroTra.Sql.ExcuteReader(TransSearchCmd);
            DataTable tb = datalib.Tables[0].Copy();
            tb.TableName = "table1";
            // Replaces the copy's "table1" with the first result table of Get_InLTCT for the given
            // stt_rec list, renamed to "table1".
            ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(tb);

            return ds;
        }

        public static string GetSttList(DataSet ds)
        {
            string sttList = "";
            DataTable tb = ds.Tables["table"];
            // Joins the trimmed stt_rec values of table "table" with commas and drops blanks. For
            // example, "A1 ", "" and "B2" give "A1,B2"; duplicates are kept.
            sttList = string.Join(",", (from DataRow x in tb.Rows select x["stt_rec"].ToString().Trim()).ToArray().Where(x => x != ""));
            return sttList;
        }

        
        public static DataTable GetDhm2(string ma_kh,object ngay_ct1,object ngay_ct2 ,string so_ct)
        {
            try
            {
                // Builds "stt_rec_px-stt_rec0_px" pairs from visible table-1 rows that have a
                // stt_rec_px, e.g. "X1-001". Duplicates are removed before the pairs are
                // comma-joined into @listpn.
                var pairs = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Where(x => x["stt_rec_px"].ToString().Trim() != "")
                    .Select(b => string.Format("{0}-{1}", b["stt_rec_px"], b["stt_rec0_px"]));
                string[] listPn = pairs.ToArray().Distinct().ToArray();

                SqlCommand sqlCommand = new SqlCommand(
                    "Exec GetDhm2 @Stt_rec, @ma_kh, @ngay_ct, @ngay_ct1,@ngay_ct2,@so_ct, @listpn, @ma_ct, @loc_id");

                sqlCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                sqlCommand.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                sqlCommand.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
                sqlCommand.Parameters.Add("@listpn", SqlDbType.VarChar).Value = string.Join(",", listPn);
                sqlCommand.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                // Both null and DBNull dates are sent as SQL NULL.
                if (ngay_ct1 == null || ngay_ct1 == DBNull.Value)
                    sqlCommand.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    sqlCommand.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1;
                if (ngay_ct2 == null || ngay_ct2 == DBNull.Value)
                    sqlCommand.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    sqlCommand.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2;
                sqlCommand.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                sqlCommand.Parameters.Add("@loc_id", SqlDbType.VarChar).Value = "Dhm2";
                DataSet ds = JalroTra.Sql.ExcuteReader(sqlCommand);

                DataTable dt = ds.Tables[0];
                // The table is removed from its DataSet because a DataTable can belong to only one
                // DataSet, which lets the caller add it elsewhere. Any error is logged and an
                // empty table is returned.
                ds.Tables.Remove(dt);
                return dt;
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }

            return new DataTable();
        }

        public static bool CheckCocp(string stt_rec)
        {
            // True when ct70 has at least one 'PNC' row whose stt_rec_pn equals the given key.
            SqlCommand sqlCommand = new SqlCommand("SELECT TOP 1 * FROM ct70 WHERE stt_rec_pn = @Stt_rec AND ma_ct='PNC'");
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

            DataSet result = JalroTra.Sql.ExcuteReader(sqlCommand);

            return result.Tables[0].Rows.Count > 0;
        }

        static string[] hiddenCkFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "ck", "t_tien_sau_ck_nt", "t_tien_sau_ck", "tien_sau_ck_nt", "tien_sau_ck" };
        /// <summary>
        /// Appends ":IV" to each ';'-separated layout entry whose name before the first ':' is in
        /// hiddenCkFields. For example, "t_ck:100;ma_vt:50" becomes "t_ck:100:IV;ma_vt:50". Empty
        /// entries are kept so the separators survive.
        /// </summary>
        internal static string EditCkFields(string values)
        {
            string[] arrLayout = values.Split(';');

            arrLayout = arrLayout.Select(x =>
            {
                if (x == "") return x;
                string[] properties = x.Split(':');
                if (hiddenCkFields.Any(a => a == properties[0]))
                {
                    return x + ":IV";
                }
                return x;
            }).ToArray();

            return string.Join(";", arrLayout);
        }
    }
}
