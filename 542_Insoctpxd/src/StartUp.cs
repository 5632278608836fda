/*
 * Sets up and opens the voucher-entry screen for one document type. Run reads document-type,
 * command and option settings into static fields of StartUpTrans and this class. It then builds a
 * header filter from the user's permission, the command parameter and an optional date range, and
 * loads vouchers through a stored procedure into StartUpTrans.DsTrans. It inserts a blank header
 * row and shows FrmInsoctpxd modally. The static helpers work on that shared DsTrans and on the
 * store-name arrays that Run splits, so Run must fill them first. The helpers call procedures or
 * queries for deletion, number-series upkeep, validation, currency lists, lookups and print
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using SmVoucherLib;
using System.Windows;
using SmReport;
using SmErrorLib;
using System.Linq;
using System.Windows.Controls;
using JalroTra;
namespace Insoctpxd
{
    /// <summary>
    /// Public static fields hold what Run reads so other code can reach it without an instance;
    /// being static, their values outlive one run and stay in place for the next run in the same
    /// process.
    /// </summary>
    public class StartUp : SmVoucherLib.StartUpTrans
    {
        #region Variables
        public static string M_Tilte = string.Empty;
        /// <summary>
        /// Keeps the load command built in Run, with its five parameters, reachable after Run
        /// returns.
        /// </summary>
        public static System.Data.SqlClient.SqlCommand TransFilterCmd;
        private FrmInsoctpxd _Form;
        public static string M_ma_nt = string.Empty;
        /// <summary>
        /// Run fills this and stringBrowse2 from the first two '|'-separated parts of Vbrowse2 or
        /// Ebrowse2, chosen by M_LAN.
        /// </summary>
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";

        public static string tableList = "v_PH84;v_CT84";
        /// <summary>
        /// Read through Convert.ToInt16, so an option value outside the Int16 range throws instead
        /// of being stored.
        /// </summary>
        public static int M_LIMIT_HDDT_CT= 0;

        /// <summary>
        /// Filled by int.TryParse, which writes 0 whenever the dmct text is not an integer,
        /// overwriting any earlier value.
        /// </summary>
        public static int M_BP_BH = 0;
        public static DateTime M_ngay_ct0;
        public static DateTime ngay_gia_px;
        /// <summary>
        /// Set only when the date dialog is shown and confirmed; otherwise it keeps its previous
        /// value, which is null until that first happens.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU = null;
        public static DateTime? M_NGAY_KET_THUC = null;
        public static string M_VI_HI_CL;
        public static string M_TALBEMEX_CL_CK;
        /// <summary>
        /// The "0" default holds only until Run replaces it with the trimmed system variable.
        /// </summary>
        public static string M_SL0_NTXT_CK = "0";
        public static string M_RELEASED_FC = string.Empty;

        public static string Para;
        /// <summary>
        /// Cache behind IsQLHD: null means the count has not been queried yet, and setting it back
        /// to null forces a new query on the next read.
        /// </summary>
        public static bool? _isQLHD = null;  
        public static DataRow qsResult;
        public static string M_PX_CHON_DM_NVL;
        public static string M_TT_AD_HDDT;
        /// <summary>
        /// Run sets this to true only when M_TON_KHO13 and M_2DVT_CK are "1" and M_TON_KHO13_2DVT
        /// is "2". It never resets it to false, so a true value carries into later runs in the same
        /// process.
        /// </summary>
        public static bool IsUsingDefault2DVT = false;
        #endregion

        #region Run
        /// <summary>
        /// The order of steps matters: settings load first, then the filter, then the data load,
        /// and the form is shown last. Cancelling the date dialog returns before any data is loaded
        /// or the form is shown.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Insoctpxd";
            StartUpTrans.Ma_ct = "PXD";
            StartUpTrans.filterId = "INSOCTPXD";
            // CommandInfo and DmctInfo are rows read by almost every later step, so they must be
            // loaded before anything else.
            StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            StartUpTrans.DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(JalroTra.StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);
            M_VI_HI_CL = JalroTra.StartupBase.SysObj.GetOption("M_VI_HI_CL").ToString().Trim();

            // On text that is not an integer, TryParse leaves M_sl_ct0 at 0, which later becomes
            // the @Sl_ct row count when no record is being edited.
            int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
            int.TryParse(StartUpTrans.DmctInfo["m_bp_bh"].ToString(), out M_BP_BH);
            Para = StartUpTrans.CommandInfo["parameter"].ToString().Trim();

            // The form is created here but only receives its title and this instance, and is
            // shown, at the end of Run.
            _Form = new FrmInsoctpxd();
            // The filter starts as a harmless " AND 1=1" so every later clause can simply begin
            // with " AND". It is later appended after the header condition at the @PhFilter step.
            string sf = " AND 1=1";
            // Without View permission, sf is replaced rather than extended, so the list shows only
            // records whose user_id0 is the current user's id.
            if (!LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, SmDefine.ActionTask.View, JalroTra.StartupBase.Menu_Id))
                sf = " AND user_id0 = " + Sys.User.M_User_Id.ToString();
            // This condition is appended to sf, so the ma_gd condition applies together with any
            // earlier one.
            if (Para == "XB" && string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec))
                sf += " AND ma_gd = '1'";

            // The date range dialog appears only when opening the list (no record being edited)
            // and when option M_CHK_DATE_YN is "1".
            if (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) && Sys.Option.M_CHK_DATE_YN == "1")
            {
                SelectTime frm = new SelectTime();
                frm.LanguageID = "INSOCTPXDSelTime";
                frm.ShowDialog();
                if (!frm.IsOK)
                    return;

                M_NGAY_BAT_DAU = (DateTime)frm.M_NGAY_CT1;
                M_NGAY_KET_THUC = (DateTime)frm.M_NGAY_CT2;
                // Both dates are written as yyyyMMdd text and BETWEEN includes both ends, so
                // vouchers dated on the start and end days are loaded.
                sf += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
            }

            M_TT_AD_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString();
            M_SL0_NTXT_CK = JalroTra.StartupBase.SysObj.GetSysVar("M_SL0_NTXT_CK").ToString().Trim();
            M_PX_CHON_DM_NVL = JalroTra.StartupBase.SysObj.GetSysVar("M_PX_CHON_DM_NVL").ToString().Trim();

            M_TALBEMEX_CL_CK = JalroTra.StartupBase.SysObj.GetOption("M_TALBEMEX_CL_CK").ToString().Trim();

            M_RELEASED_FC = Sys.Option["M_RELEASED_FC"].ToString().Trim();
            // An empty option is normalised to "0" so later comparisons never see an empty string.
            if (M_RELEASED_FC.Equals(string.Empty)) M_RELEASED_FC = "0";

            M_LIMIT_HDDT_CT = Convert.ToInt16(Sys.Option["M_LIMIT_HDDT_CT"]);

            // The inner test runs only when both outer options are "1".
            if (Sys.Option.M_TON_KHO13.Equals("1") && Sys.Option.M_2DVT_CK.Equals("1"))
                if (Sys.Option.M_TON_KHO13_2DVT.Equals("2"))
                    IsUsingDefault2DVT = true;

            // The text is split on '|'. The part before the first bar becomes stringBrowse1 and
            // the part after it becomes stringBrowse2, so the value must contain at least one bar.
            string[] itemsp = M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|') : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|');

            if (itemsp != null)
            {
                stringBrowse1 = itemsp[0];
                stringBrowse2 = itemsp[1];
            }

            M_Tilte = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString());
            
            // The store arrays are read by position later: Process_Store[0] loads data,
            // Process_Store[11] deletes, Post_store[3] posts, and Check_Valid_Store[8] validates.
            StartUpTrans.M_ngay_lct = StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
            StartUpTrans.M_ong_ba = StartUpTrans.DmctInfo["m_ong_ba"].ToString();
            StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            StartUpTrans.Post_store = StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split('|');
            StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');
            
            string sp = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
            // Splitting an empty setting gives one empty element, so Length is 1 and the blank
            // test sends it to the [LoadVoucher] fallback. For example, "" gives "exec
            // [LoadVoucher] @ma_ct, ...".
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0].Trim() != "")
                sp = string.Format(sp, StartUpTrans.Process_Store[0]);
            else
                sp = string.Format(sp, "[LoadVoucher]");

            // Only CommandText is set, so the procedure call runs as a text batch with named
            // parameters.
            TransFilterCmd = new System.Data.SqlClient.SqlCommand(sp);
            TransFilterCmd.Parameters.Add("@ma_ct", System.Data.SqlDbType.Char).Value = StartUpTrans.Ma_ct;
            // When App.IS_CAL_FROM_CL_GIA is "1", Editing_Stt_Rec is read as a comma list: "A,B"
            // becomes stt_rec IN ('A','B'), and sf is not added. Otherwise an empty key selects
            // the current ma_dvcs plus sf, and a key "X" for a user without View permission gives
            // "stt_rec = 'X' AND user_id0 = <user id>".
            if (App.IS_CAL_FROM_CL_GIA == "1")
                TransFilterCmd.Parameters.Add("@PhFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "stt_rec IN ('" + StartUpTrans.Editing_Stt_Rec.Replace(",","','") + "')";
            else
                TransFilterCmd.Parameters.Add("@PhFilter", System.Data.SqlDbType.NVarChar, 4000).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? ("1=1 AND ma_dvcs = '" + JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim() + "'") : "stt_rec = '" + StartUpTrans.Editing_Stt_Rec + "'") + sf;
            TransFilterCmd.Parameters.Add("@CtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";
            // The last parameter is a row count: -1 in the comma-list mode, M_sl_ct0 when listing,
            // and 1 when a single record is being edited.
            if (App.IS_CAL_FROM_CL_GIA == "1")
                TransFilterCmd.Parameters.Add("@Sl_ct", System.Data.SqlDbType.Int).Value = -1; //Lấy tất cả
            else
                TransFilterCmd.Parameters.Add("@Sl_ct", System.Data.SqlDbType.Int).Value = StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? StartUpTrans.M_sl_ct0 : 1;
            //LoadVoucher
            StartUpTrans.DsTrans = DataProvider.FillCommand(JalroTra.StartupBase.SysObj, TransFilterCmd);
            // The sort keys show table 0 holds headers, ordered by date then number, and table 1
            // holds lines, ordered by stt_rec0.
            StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // Adds a header row with an empty stt_rec and the base currency at position 0 of Rows;
            // its other columns keep their schema defaults.
            DataRow drTable0 = StartUpTrans.DsTrans.Tables[0].NewRow();
            drTable0["stt_rec"] = string.Empty;
            drTable0["ma_nt"] = StartUpTrans.M_ma_nt0;
            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drTable0, 0);

            // Posting information for this document type is loaded before the form opens.
            StartUpTrans.tbStatus = JalroTra.StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);
            _Form.Title = M_Tilte;
            // The form gets this instance before ShowDialog, which blocks, so Run returns only
            // after the form is closed.
            _Form.StartUpMain = this;
            _Form.ShowDialog();
        }
        #endregion

        #region Static functions
        /// <summary>
        /// Receipts (PNA, PNB, PND) matching the header filter, headers in table 0 and lines in
        /// table 1, after 218_INSOCTPXE's LoadPN; on an error it is logged and what was filled so
        /// far is returned.
        /// </summary>
        public static DataSet LoadPN(string filterPH)
        {
            DataSet dsTmp = new DataSet();
            try
            {
                // One command is reused for all three types. The PNA call creates the result
                // tables, and the loop only changes @ma_ct.
                SqlCommand cmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PNA";
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filterPH;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                cmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;
                dsTmp = DataProvider.FillCommand(JalroTra.StartupBase.SysObj, cmd);

                foreach (string ma_ct in new[] { "PNB", "PND" })
                {
                    cmd.Parameters["@ma_ct"].Value = ma_ct;
                    DataSet dsNhap = DataProvider.FillCommand(JalroTra.StartupBase.SysObj, cmd);
                    // Merge with MissingSchemaAction.Ignore drops columns the first result lacks,
                    // and preserveChanges keeps existing row values when primary keys match. Every
                    // result must contain at least two tables.
                    dsTmp.Tables[0].Merge(dsNhap.Tables[0], true, MissingSchemaAction.Ignore);
                    dsTmp.Tables[1].Merge(dsNhap.Tables[1], true, MissingSchemaAction.Ignore);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dsTmp;
        }

        /// <summary>
        /// Calls the scalar GetRates function with the currency code and the date as yyyyMMdd text.
        /// If the call throws, the error is logged and 0 is returned.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", System.Data.SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", System.Data.SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                Object obj = Sql.ExcuteScalar(cmd);
                decimal rates = Sys.Data.ToDec(obj);
                return rates;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }
        public static void DeleteVoucher(string _stt_rec, string ma_qs, SmDefine.ActionTask action, bool isNd51, int luu_tbl_xoa)
        {
            #region Xóa
            string sp = "DeleteVoucher";//SP xóa chứng từ
            // The delete procedure name comes from Process_Store[11] only when the array has at
            // least 12 elements; otherwise "DeleteVoucher" is used.
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 11)
                sp = StartUpTrans.Process_Store[11];
            
            // Any name containing "deletevoucher_ex", in any letter case, is called with the extra
            // @Luu_tbl_xoa argument. The parameter is added in both cases, but only that batch
            // references it.
            if (sp.ToLower().Contains("deletevoucher_ex"))
                sp = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", sp);
            else
                sp = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", sp);
            SqlCommand cmd = new SqlCommand(sp);
            cmd.Parameters.Add("@cMa_ct", System.Data.SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = _stt_rec;
            cmd.Parameters.Add("@Luu_tbl_xoa", System.Data.SqlDbType.Int).Value = luu_tbl_xoa;
            JalroTra.Sql.ExcuteNonQuery(cmd);
            #endregion
        
            // When isNd51 is true, a posting procedure runs after the delete, taken from
            // Post_store[3] or the [INCTPXD-PostCTHHD] default.
            if (isNd51)
            {
                #region Sửa số HĐ
                sp = "exec [dbo].{0} @stt_rec;";
                if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 3)
                    sp = string.Format(sp, StartUpTrans.Post_store[3]);
                else
                    sp = string.Format(sp, "[INCTPXD-PostCTHHD]");

                cmd = new SqlCommand(sp);
                // For a Delete action, the batch first runs the posting procedure, then steps the
                // series back. With so_ct 101 and so_ct1 101, both become 100; since they are
                // equal, the date comes from ngay_qs1 and dmqs.so_ct becomes 100. When they
                // differ, the date is the latest ngay_ct in cthhd for the series.
                if (action == SmDefine.ActionTask.Delete) 
                {
                    #region
                    // gen so_ct
                    cmd.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    cmd.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    cmd.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    cmd.CommandText += " IF @so_ct = @so_ct1";
                    cmd.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    cmd.CommandText += " ELSE";
                    cmd.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    cmd.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    cmd.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = ma_qs.Trim();
                    #endregion
                }
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = _stt_rec;
                JalroTra.Sql.ExcuteNonQuery(cmd);
                #endregion
            }
        }
        /// <summary>
        /// Only when isNd51 is true, this sets dmqs.so_ct to the so_ct of the last cthhd row for
        /// the series. For example, a highest cthhd number of 57 with dmqs at 60 writes 57, and
        /// equal values write nothing.
        /// </summary>
        public static void UpdateQSHD(string ma_qs, bool isNd51)
        {
            if (isNd51)
            {
                string sql = "SELECT * FROM cthhd WHERE ma_qs = @ma_qs ORDER BY so_ct";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = ma_qs.Trim();
                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                // With no cthhd rows for the series, nothing is read from or written to dmqs.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    int maxso_ct = int.Parse(ds.Tables[0].Rows[ds.Tables[0].Rows.Count - 1]["so_ct"].ToString().Trim());
                    sql = "SELECT * FROM dmqs WHERE ma_qs = @ma_qs";
                    cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = ma_qs.Trim();
                    // Row 0 is read directly, so a dmqs row for ma_qs must exist once cthhd has
                    // rows.
                    int so_ctqs = int.Parse(JalroTra.Sql.ExcuteReader(cmd).Tables[0].Rows[0]["so_ct"].ToString());
                    if (so_ctqs != maxso_ct)
                    {
                        sql = "UPDATE dmqs SET so_ct = @so_ct WHERE ma_qs=@ma_qs";
                        cmd = new SqlCommand(sql);
                        cmd.Parameters.Add("@so_ct", System.Data.SqlDbType.Int).Value = maxso_ct;
                        cmd.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = ma_qs;
                        JalroTra.Sql.ExcuteNonQuery(cmd);
                    }
                }
            }
        }

        /// <summary>
        /// Narrows both header and line views to one voucher. CheckData and GetDHB read the first
        /// header view row, so after this call that row is this voucher.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }
        /// <summary>
        /// For "M_MA_NT", returns the currency of Tables[0].Rows[FrmInsoctpxd.iRow], an index into
        /// Rows rather than the view, or "" when it equals the base currency. The blank row at
        /// index 0 therefore gives "". Any other unknown code is returned unchanged.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                if (StartUpTrans.DsTrans.Tables[0].Rows[FrmInsoctpxd.iRow]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0))
                    return "";
                else                 
                    return StartUpTrans.DsTrans.Tables[0].Rows[FrmInsoctpxd.iRow]["ma_nt"].ToString();
            }
            else if (code == "M_MA_NT0")
                return StartUpTrans.M_ma_nt0;
            return code;
        }
        public static DataSet CheckData()
        {
            
            string sp = "exec [dbo].{0} @status, @stt_rec;";
            // Uses Check_Valid_Store[8] when the array has at least nine elements; otherwise it
            // calls [INCTPXD-CheckData].
            if (StartUpTrans.Check_Valid_Store != null && StartUpTrans.Check_Valid_Store.Length >8)
                sp = string.Format(sp, StartUpTrans.Check_Valid_Store[8]);
            else
                sp = string.Format(sp, "[INCTPXD-CheckData]");

            SqlCommand cmd = new SqlCommand(sp);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Char, 1).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return JalroTra.Sql.ExcuteReader(cmd);
        }

        public static void GetDmnt(DataSet _ds)
        {
            // Every currency row gets two added columns: the base currency and the M_READ_NUM
            // option.
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", System.Data.SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            cmd.Parameters.Add("@Type", System.Data.SqlDbType.Char, 1).Value = Sys.Option.M_READ_NUM;
            DataSet dsSrc = JalroTra.Sql.ExcuteReader(cmd);
            DataTable dtbSrc = dsSrc.Tables[0];
            dtbSrc.TableName = "TableNTInfo";

            // The table is removed from dsSrc first because a DataTable can belong to only one
            // DataSet. Any existing TableNTInfo in _ds is replaced.
            dsSrc.Tables.Remove(dtbSrc);
            if (!(_ds.Tables.IndexOf("TableNTInfo") < 0)) _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dtbSrc);
        }

        /// <summary>
        /// Returns the first result table detached from its set, or an empty DataTable when there
        /// is no result or the call throws (the error is logged).
        /// </summary>
        public static DataTable GetPN(string ma_vt, string ma_kho, object ngay_ct, string ma_lot)
        {
            DataTable dtbSrc = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand("Exec GetPN @ma_vt,@ma_kho, @ngay_ct, @ma_lot");
                cmd.Parameters.Add("@ma_vt", System.Data.SqlDbType.VarChar).Value = ma_vt;
                cmd.Parameters.Add("@ma_kho", System.Data.SqlDbType.VarChar).Value = ma_kho;
                cmd.Parameters.Add("@ngay_ct", System.Data.SqlDbType.DateTime).Value = ngay_ct;
                cmd.Parameters.Add("@ma_lot", System.Data.SqlDbType.VarChar).Value = ma_lot;

                DataSet dsSrc = Sql.ExcuteReader(cmd);

                if (dsSrc != null && dsSrc.Tables.Count > 0)
                {
                    dtbSrc = dsSrc.Tables[0];
                    dsSrc.Tables.Remove(dtbSrc);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dtbSrc;
        }

        public static DataTable GetDHB(string ma_kh, object ngay_ct1, object ngay_ct2, string so_ct)
        {
            try
            {
                // Builds distinct "ma_hd_i-ma_vt" keys from the visible lines with a non-blank
                // ma_hd_i. For example, lines (D1,V1), (D1,V1) and (D2,V2) send "D1-V1,D2-V2" as
                // @listpxdhb.
                string[] pxDhbs = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                .Where(x => x["ma_hd_i"].ToString().Trim() != "")
                .Select(b => string.Format("{0}-{1}", b["ma_hd_i"].ToString().Trim(), b["ma_vt"].ToString().Trim()))
                .Distinct().ToArray();
                
                SqlCommand cmd = new SqlCommand("Exec [GetDHB] @Stt_rec, @ma_kh, @ngay_ct, @ngay_ct1,@ngay_ct2,@so_ct, @listpxdhb");
                cmd.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                cmd.Parameters.Add("@so_ct", System.Data.SqlDbType.VarChar).Value = so_ct;
                cmd.Parameters.Add("@listpxdhb", System.Data.SqlDbType.VarChar).Value = string.Join(",", pxDhbs);
                cmd.Parameters.Add("@ngay_ct", System.Data.SqlDbType.DateTime).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                // A null or DBNull date is sent as DBNull, leaving that side of the range open to
                // the procedure.
                if (ngay_ct1 == null || ngay_ct1 == DBNull.Value)
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.DateTime).Value = DBNull.Value;
                else
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.DateTime).Value = ngay_ct1;

                if (ngay_ct2 == null || ngay_ct2 == DBNull.Value)
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.DateTime).Value = DBNull.Value;
                else
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.DateTime).Value = ngay_ct2;

                DataSet dsSrc = Sql.ExcuteReader(cmd);
                DataTable dtbSrc = dsSrc.Tables[0];
                dsSrc.Tables.Remove(dtbSrc);
                return dtbSrc;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return new DataTable();
        }

        /// <summary>
        /// The first read counts v_dmmauhd rows whose ma_ct_qs contains Ma_ct. Later reads return
        /// the cached answer, even if Ma_ct changes, until _isQLHD is reset to null.
        /// </summary>
        public static bool IsQLHD
        {
            get
            {
                if (!_isQLHD.HasValue)
                {
                    SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
                    cmd.Parameters.Add("@ma_ct", System.Data.SqlDbType.Char).Value = "%" + StartUpTrans.Ma_ct + "%";
                    _isQLHD = Convert.ToDecimal(Sql.ExcuteScalar(cmd)) != 0;
                }
                return _isQLHD.Value;
            }
        }

        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            // DataSet.Copy copies data and schema but not view settings, so the header row filter
            // is applied again on the copy.
            DataSet dssource = dssrc.Copy();
            dssource.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartUpTrans.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));

            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dt = ds.Tables[0].Copy();
            dt.TableName = "table1";
            // The Get_InLTCT result replaces any existing "table1", so the source keeps exactly
            // one table by that name.
            if (dssource.Tables.Contains("table1"))
                dssource.Tables.Remove(dssource.Tables["table1"]);

            dssource.Tables.Add(dt);
            return dssource;
        }

        /// <summary>
        /// Takes stt_rec from "table", or else "TablePH", trims each value, skips blanks and joins
        /// them with commas: "A ", "" and "B" give "A,B". Returns "" when neither table exists.
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string sttlist = "";
            DataTable dt = null;
            if (ds.Tables.Contains("table"))
                dt = ds.Tables["table"];
            else if (ds.Tables.Contains("TablePH"))
                dt = ds.Tables["TablePH"];

            if (dt == null)
                return "";

            sttlist = string.Join(",", (from DataRow x in dt.Rows
                                        select x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());


            return sttlist;
        }

        public static DataSet GetDsSourceHTLT(DataSet dssrc, string sttlist)
        {
            DataSet dssource = dssrc.Copy();
            if (dssource.Tables.Contains("TableNTInfo"))
                dssource.Tables.Remove("TableNTInfo");
            // GetDmnt also removes TableNTInfo from StartUpTrans.DsTrans as a side effect; the
            // copy added here is a fresh currency table.
            dssource.Tables.Add(GetDmnt().Copy());
            SqlCommand cmd = new SqlCommand("InPhieuhtLT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));

            // The InPhieuhtLT result becomes "table1". Unlike GetDsSourceLT, no row filter is
            // re-applied on the copy.
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dt = ds.Tables[0].Copy();
            dt.TableName = "table1";
            if (dssource.Tables.Contains("table1"))
                dssource.Tables.Remove(dssource.Tables["table1"]);

            dssource.Tables.Add(dt);
            return dssource;
        }

        /// <summary>
        /// Returns the first dmqs row for the series, or null when none exists.
        /// </summary>
        public static DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            cmd.Parameters.Add("@ma_qs", System.Data.SqlDbType.VarChar).Value = ma_qs;
            DataTable dtSrc = Sql.ExcuteReader(cmd).Tables[0];
            if (dtSrc.Rows.Count > 0)
                return dtSrc.Rows[0];

            return null;
        }

        /// <summary>
        /// Same query as the overload, but M_READ_NUM comes from GetOption. It returns the detached
        /// table without adding it anywhere, and it removes any TableNTInfo from DsTrans, leaving
        /// placement to the caller.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", System.Data.SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            cmd.Parameters.Add("@Type", System.Data.SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
            DataSet dsSrc = Sql.ExcuteReader(cmd);
            DataTable dtbSrc = dsSrc.Tables[0];
            dsSrc.Tables.Remove(dtbSrc);
            dtbSrc.TableName = "TableNTInfo";
            if (!(StartUpTrans.DsTrans.Tables.IndexOf("TableNTInfo") < 0))
                StartUpTrans.DsTrans.Tables.Remove("TableNTInfo");
            return dtbSrc;
        }
        #endregion
    }
}
