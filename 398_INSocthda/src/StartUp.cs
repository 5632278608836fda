/*
 * Opens the voucher screen for document code HDA and supplies static helpers that the screen calls
 * while it is open. Run checks the command and dmct definitions, builds a header filter from
 * permissions and an optional date range, loads vouchers into DsTrans through a stored procedure,
 * adds a blank header row, and shows FrmINSocthda modally. The helpers share this static state:
 * DsTrans, DmctInfo and the pipe-separated stored procedure lists. Many of them read the current
 * voucher from DsTrans.Tables[0].DefaultView[0], so DataFilter must first narrow the views to one
 * stt_rec. Several lookups are loaded once and cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using static JalroTra.Sys;

namespace INSocthda
{
    /// <summary>
    /// Every field below is static, so values set during one Run stay in place for later reads
    /// within the same process.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Window title set in Run from the command's bar or bar2 text, chosen by M_LAN, and then
        /// passed to the form.
        /// </summary>
        public static string M_Tilte = string.Empty;
        public static string M_ma_nt = string.Empty;
        public static int M_BP_BH = 0;
        public static int M_LIMIT_HDDT_CT = 0;
        public static string M_RELEASED_FC = string.Empty;
        public static string Type_HD = "INVOICES";
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string M_TOOLTIP_CHECK_MST2 = string.Empty;
        public static string M_STORE_PH_HDDT = string.Empty;
        public static string M_2DVT_CK = "0";
        /// <summary>
        /// Filled in Run from the first row of the tkhddtdv/tkhddt join for the current ma_dvcs. It
        /// stays empty when that query returns no rows.
        /// </summary>
        public static string NCC_DV_HDDT = "";
        public static string M_MUTI_TAX_HDDT = "";

        /// <summary>
        /// The command Run used to fill DsTrans. It holds the built header filter and the row-count
        /// parameter.
        /// </summary>
        public static SqlCommand TransFilterCmd;

        /// <summary>
        /// DataFilter reads this field. At its default of 0, detail rows whose km_ck is set to
        /// anything other than '0', '' or NULL are hidden.
        /// </summary>
        public static int M_KM_CK;
        public static int M_AR_CK ;
        public static int M_THUE_KM_CK ;

        public static string M_VI_HI_CL;
        public static string M_SD_HDDT;
        public static string M_SD_QD635;
        public static DataRow qsResult;
        /// <summary>
        /// Backing cache for Ds_tk_kt. It is public, so setting it to null makes the next read
        /// rebuild the list from the option.
        /// </summary>
        public static string[] _ds_tk_kt = null;
        public static string[] Ds_tk_kt
        {
            get
            {
                // The list is built on the first read only. Later changes to M_TK_TK_VT are not
                // seen while this cache is non-null.
                if (_ds_tk_kt != null) return _ds_tk_kt;
                // Splits on commas and trims each entry. For example, "511, 512" becomes
                // ["511","512"]. An empty option gives one empty entry, which IsTkKt skips.
                _ds_tk_kt = JalroTra.Sys.Option.M_TK_TK_VT.Split(',').Select(x => x.Trim()).ToArray();
                return _ds_tk_kt;
            }

        }
        public static int M_HANG_BT = 0;

        public static string M_TEMP_SUM_KM = string.Empty;
        public static string M_IP_TIEN = string.Empty;
        public static string M_IP_TIEN_NT = string.Empty;

        /// <summary>
        /// Set only when the date dialog in Run is confirmed. Otherwise both stay null.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU = null;
        public static DateTime? M_NGAY_KET_THUC = null;

        /// <summary>
        /// The order of steps matters. Identifiers come first, then the command and dmct lookups,
        /// the filter, the load into DsTrans, and finally the modal form. The static helpers assume
        /// every one of these steps has completed.
        /// </summary>
        public override void Run()
        {
            // The fixed code HDA is the key for the dmct lookup and for every stored procedure
            // call made later.
            StartupBase.Namespace = "INSocthda";
            Ma_ct = "HDA";
            filterId = "INSOCTHDA";
            Ws_Id = Option.M_WS_ID;
            M_User_Id = User.M_User_Id;
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
            DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);

            // Without a command or dmct row the screen cannot be built, so a message is shown and
            // the process ends through Environment.Exit(0).
            if (CommandInfo == null)
            {
                ExMessageBox.Show(835, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Environment.Exit(0);
            }
            else if (DmctInfo == null)
            {
                ExMessageBox.Show(840, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Environment.Exit(0);
            }
            else
            {
                // Three dmct view names joined with semicolons, in header;detail;GT order.
                filterView = string.Format("{0};{1};{2}", DmctInfo["v_phdbf"].ToString().Trim(), DmctInfo["v_ctdbf"].ToString().Trim(), DmctInfo["v_ctgtdbf"].ToString().Trim());
                // The form is created before the date prompt. If the prompt is cancelled, Run
                // returns and this form is never shown.
                _Form = new FrmINSocthda();
                M_Tilte = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // The filter starts with an always-true clause so that further conditions can each
                // be appended as " AND ...". Users without Add permission are limited to rows
                // whose user_id0 is their own.
                string pFilter = " AND 1=1";
                if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.Add, StartupBase.Menu_Id))
                    pFilter = " AND user_id0 = " + User.M_User_Id.ToString();
                // The date range is asked for only when no specific voucher is being opened and
                // M_CHK_DATE_YN is "1".
                if (Editing_Stt_Rec.Equals(string.Empty) && Option.M_CHK_DATE_YN == "1")
                {
                    SelectTime f = new SelectTime();
                    f.LanguageID = "INSOCTHDASelTime";

                    f.ShowDialog();

                    if (!f.IsOK)
                        return;

                    // These casts rely on the dialog having both dates set whenever IsOK is true.
                    M_NGAY_BAT_DAU = (DateTime)f.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)f.M_NGAY_CT2;

                    // Both dates are written as eight-digit yyyyMMdd literals. BETWEEN includes
                    // both ends.
                    pFilter += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }
                M_MST_CHECK = JalroTra.Sys.Option.M_MST_CHECK;
                M_THUE_KM_CK= Convert.ToInt32(Option["M_THUE_KM_CK"]);
                M_LIMIT_HDDT_CT = Convert.ToInt32(Option["M_LIMIT_HDDT_CT"]);

                M_STORE_PH_HDDT = Var["M_STORE_PH_HDDT"].ToString().Trim();
                M_RELEASED_FC = Option["M_RELEASED_FC"].ToString().Trim();
                M_VI_HI_CL = Option["M_VI_HI_CL"].ToString().Trim();
                M_SD_QD635 = Option["M_SD_QD635"].ToString().Trim();
                M_TEMP_SUM_KM = Option["M_TEMP_SUM_KM"].ToString().Trim();
                M_SD_HDDT = Option["M_SD_HDDT"].ToString().Trim();
                
                // An empty option is treated as "0".
                if (M_RELEASED_FC.Equals(string.Empty))
                    M_RELEASED_FC = "0";
                M_TOOLTIP_CHECK_MST = Var["M_TOOLTIP_CHECK_MST"].ToString().Trim();
                // The same key is read from Var and from Var2, giving two separate tooltip texts.
                M_TOOLTIP_CHECK_MST2 = Var2["M_TOOLTIP_CHECK_MST"].ToString().Trim();


                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();

                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString().Trim();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString().Trim();
                // Only the first returned row is used. If the unit is linked to several tkhddt
                // rows, the others are ignored.
                SqlCommand dvcsCommand = new SqlCommand("SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn WHERE a.ma_dvcs = @ma_dvcs");
                dvcsCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
                DataSet ds = dvcsCommand.ExcuteReader();
                if (ds.Tables[0].Rows.Count > 0) NCC_DV_HDDT = ds.Tables[0].Rows[0][0].ToString().Trim();

                // Each dmct column is a pipe-separated list of procedure names. Fixed positions
                // are used later: Process_Store[0] to load, Process_Store[11] to delete,
                // Check_Valid_Store[8] to check, Post_store[3] to post.
                Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
                // TryParse leaves the target at 0 when the text is not a whole number.
                int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
                int.TryParse(DmctInfo["m_bp_bh"].ToString(), out M_BP_BH);

                // The {0} placeholder becomes Process_Store[0] when it is non-blank, otherwise
                // [LoadVoucher]. An empty first entry gives "exec [LoadVoucher] @ma_ct, ...".
                string storeName = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    storeName = string.Format(storeName, Process_Store[0]);
                else
                    storeName = string.Format(storeName, "[LoadVoucher]");

                TransFilterCmd = new SqlCommand(storeName);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
                // Single quotes are doubled before the record id is placed inside quoted filter
                // text.
                string sttRecLiteral = Editing_Stt_Rec.Replace("'", "''");
                // There are three cases. When IS_CAL_FROM_CL_GIA is "1", the comma list "A1,B2"
                // becomes stt_rec IN ('A1','B2'). An empty id filters by ma_dvcs. Otherwise the
                // filter matches one stt_rec. Because + binds tighter than ?:, pFilter is appended
                // only in the last two cases.
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (App.IS_CAL_FROM_CL_GIA == "1") ? "stt_rec IN ('" + sttRecLiteral.Replace(",", "','") + "')" : ((Editing_Stt_Rec.Equals(string.Empty)) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + sttRecLiteral + "'") + pFilter;
                // The detail and GT filters always pass.
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                // Row count sent: -1 in the IS_CAL_FROM_CL_GIA case, M_sl_ct0 when browsing, and 1
                // when one voucher is opened.
                if (App.IS_CAL_FROM_CL_GIA == "1")
                    TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = -1;
                else
                    TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = ((Editing_Stt_Rec.Equals(string.Empty)) ? M_sl_ct0 : 1);

                // Table 0 holds voucher headers and table 1 holds detail lines. The sorts below
                // and the later helpers rely on this layout.
                DsTrans = DataProvider.FillCommand(TransFilterCmd);

                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

                // A blank header with an empty stt_rec and the base currency is added at Rows
                // index 0, so DataFilter("") can select it. Its position in the view still depends
                // on the sort set above.
                DataRow inv = DsTrans.Tables[0].NewRow();
                inv["stt_rec"] = string.Empty;
                inv["ma_nt"] = Option.M_MA_NT0;

                DsTrans.Tables[0].Rows.InsertAt(inv, 0);
                // Posting status information for this voucher code.
                tbStatus = StartupBase.SysObj.GetPostInfo(Ma_ct);
                _Form.Title = M_Tilte;
                _Form.StartUpMain = this;
                // ShowDialog blocks until the form closes. After that the form reference is
                // dropped.
                _Form.ShowDialog();
                _Form = null;
            }
        }

        private FrmINSocthda _Form;

        /// <summary>
        /// Reads the document number, e-invoice and status columns for one stt_rec from the header
        /// table named in dmct m_phdbf, and copies them into DefaultView[0]. The caller must have
        /// used DataFilter to make that row current. If no row is found, or any exception occurs,
        /// the cached row keeps its old values.
        /// </summary>
        public static void refresh(string _stt_rec)
        {
            try
            {
                string selectString = "SELECT so_ct,ngay_ct,mau_hddt,sd_hddt_yn,so_seri_hddt,so_ct_hddt,tinh_trang_hddt,sl_in,[status] FROM " + DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @stt_rec";
                SqlCommand selectCommand = new SqlCommand(selectString);
                selectCommand.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                DataTable d = selectCommand.ExcuteReader().Tables[0];
                if (d.Rows.Count != 0)
                {
                    DataRowView dr = DsTrans.Tables[0].DefaultView[0];
                    DataRowView drd = d.DefaultView[0];

                    dr.BeginEdit();
                    dr["so_ct"] = drd["so_ct"];
                    dr["ngay_ct"] = drd["ngay_ct"];
                    dr["mau_hddt"] = drd["mau_hddt"];
                    dr["sd_hddt_yn"] = drd["sd_hddt_yn"];
                    dr["so_seri_hddt"] = drd["so_seri_hddt"];
                    dr["so_ct_hddt"] = drd["so_ct_hddt"];
                    dr["tinh_trang_hddt"] = drd["tinh_trang_hddt"];
                    dr["sl_in"] = drd["sl_in"];
                    // Status is stored as a string, not as the raw database value.
                    dr["status"] = drd["status"].ToString();
                    dr.EndEdit();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gets the exchange rate from the SQL function dbo.GetRates for a currency and day. It
        /// returns 0 both when the function yields NULL and when an exception is logged.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand selectCommand = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                selectCommand.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                // The day is sent as a yyyyMMdd string, not as a date type.
                selectCommand.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object retVal = selectCommand.ExcuteScalar();
                decimal exrate = Convert.ToDecimal((retVal.Equals(DBNull.Value) ? 0 : retVal));
                return exrate;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return 0;
        }

        /// <summary>
        /// Narrows both views to one voucher. Afterwards DefaultView[0] of the header table is that
        /// voucher, which refresh, CheckData, GetPX, GetDhb2 and GetHdb read. If no header matches,
        /// indexing DefaultView[0] throws.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            string filter = "";
            // With M_KM_CK at 0, detail rows whose km_ck is anything other than '0', '' or NULL
            // are left out of the detail view.
            if (M_KM_CK == 0)
                filter = " AND (km_ck = '0' OR km_ck = '' OR km_ck is NULL)";

            // The id is placed inside quotes in the filter expression. An empty string selects the
            // blank header that Run inserted.
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'" + filter;
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            FrmINSocthda.DisplayVATInfoInPh(DsTrans.Tables[0].DefaultView[0]);
        }

        /// <summary>
        /// Resolves currency placeholders. For M_MA_NT it returns the currency of header row
        /// FrmINSocthda.iRow, or "" when that is the base currency. For M_MA_NT0 it returns the
        /// base currency. Any other code is returned unchanged.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                // iRow indexes Rows directly, not the sorted or filtered view.
                if (DsTrans.Tables[0].Rows[FrmINSocthda.iRow]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0))
                    return "";
                return DsTrans.Tables[0].Rows[FrmINSocthda.iRow]["ma_nt"].ToString();
            }
            if (code == "M_MA_NT0")
                return Option.M_MA_NT0;
            return code;
        }

        /// <summary>
        /// Reads dmnt and adds the base currency and the number-reading type as constant columns.
        /// The table is detached from its query DataSet because a DataTable can belong to only one
        /// DataSet, which lets callers add it elsewhere.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand selectCommand = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            selectCommand.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = Option.M_MA_NT0;
            selectCommand.Parameters.Add("@Type", SqlDbType.Char, 1).Value = Option.M_READ_NUM;
            DataSet _ds = selectCommand.ExcuteReader();
            
            DataTable d = _ds.Tables[0];
            d.TableName = "TableNTInfo";
            _ds.Tables.Remove(d);
            // Any TableNTInfo already in DsTrans is removed. The new table is returned, not added
            // there.
            if (!(DsTrans.Tables.IndexOf("TableNTInfo") < 0))
                DsTrans.Tables.Remove("TableNTInfo");
            return d;
        }

        /// <summary>
        /// Runs the validation procedure, Check_Valid_Store[8] when the list has at least nine
        /// entries, otherwise [INSOCTHDA-CheckData]. It passes the current header's status and
        /// stt_rec together with the caller's mode.
        /// </summary>
        public static DataSet CheckData(int mode)
        {
            string selectString = "exec [dbo].{0} @status, @mode, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
                selectString = string.Format(selectString, Check_Valid_Store[8]);
            else
                selectString = string.Format(selectString, "[INSOCTHDA-CheckData]");
            SqlCommand selectCommand = new SqlCommand(selectString);
            selectCommand.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            selectCommand.Parameters.Add("@mode", SqlDbType.Int).Value = mode;
            selectCommand.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return selectCommand.ExcuteReader();
        }

        /// <summary>
        /// Deletes a voucher and, when isNd51 is set, runs a posting step afterwards. The delete
        /// procedure is Process_Store[11] when that list has at least twelve entries, otherwise
        /// DeleteVoucher.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, string ma_qs, SmDefine.ActionTask action, bool isNd51, int luu_tbl_xoa)
        {
            string selectString = "DeleteVoucher";
            if (Process_Store != null && Process_Store.Length > 11)
                selectString = Process_Store[11];

            // The name is compared case-insensitively. Only a name containing deletevoucher_ex has
            // @Luu_tbl_xoa written into the command text.
            if (selectString.ToLower().Contains("deletevoucher_ex"))
                selectString = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", selectString);
            else
                selectString = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", selectString);

            SqlCommand selectCommand = new SqlCommand(selectString);
            selectCommand.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
            selectCommand.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            selectCommand.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
            selectCommand.ExcuteNonQuery();

            // The second step runs Post_store[3] when that list has at least four entries,
            // otherwise [INSOCTHDA-PostCTHHD].
            if (isNd51)
            {
                selectString = "exec [dbo].{0} @stt_rec;";
                if (Post_store != null && Post_store.Length > 3)
                    selectString = string.Format(selectString, Post_store[3]);
                else
                    selectString = string.Format(selectString, "[INSOCTHDA-PostCTHHD]");
                selectCommand = new SqlCommand(selectString);

                // On Delete, T-SQL is appended after the exec in the same batch. It moves the dmqs
                // counter back by one. With so_ct 105 and so_ct1 101, @so_ct becomes 104 and
                // @so_ct1 becomes 100; they differ, so ngay_ct takes the latest cthhd date for the
                // series. When they are equal, ngay_qs1 is used.
                if (action == SmDefine.ActionTask.Delete)
                {
                    selectCommand.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    selectCommand.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    selectCommand.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    selectCommand.CommandText += " IF @so_ct = @so_ct1";
                    selectCommand.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    selectCommand.CommandText += " ELSE";
                    selectCommand.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    // ISNULL falls back to ngay_qs1 when no dated cthhd row is found.
                    selectCommand.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    selectCommand.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                }

                selectCommand.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                selectCommand.ExcuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first dmqs row for the code, or null when there is none.
        /// </summary>
        public static DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand selectCommand = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            selectCommand.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable d = selectCommand.ExcuteReader().Tables[0];
            if (d.Rows.Count > 0)
                return d.Rows[0];
            return null;
        }

        /// <summary>
        /// Uses the same delete procedure choice as DeleteVoucher but always with the two-parameter
        /// form. It takes ma_ct from the caller instead of Ma_ct.
        /// </summary>
        public static void DeletePT(string _stt_rec, string ma_ct)
        {
            string selectString = "exec [dbo].{0} @cMa_ct,@stt_rec;";
            if (Process_Store != null && Process_Store.Length > 11)
                selectString = string.Format(selectString, Process_Store[11]);
            else
                selectString = string.Format(selectString, "[DeleteVoucher]");
            SqlCommand selectCommand = new SqlCommand(selectString);
            selectCommand.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
            selectCommand.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            selectCommand.ExcuteNonQuery();
        }

        /// <summary>
        /// Returns false for the literal "Text" and for any string containing "UnsetValue" before
        /// asking Dmtk. Only SqlException is caught and logged, and then the result is false.
        /// </summary>
        public static bool IsTkMe(string tk)
        {
            try
            {
                if (tk == "Text" || tk.Contains("UnsetValue"))
                    return false;
                return JalroTra.Sys.Data.Dmtk.IsTkMe(tk);
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return false;
        }

        /// <summary>
        /// Runs GetPN and detaches its first table so the caller can add it to another DataSet. On
        /// any exception the error is logged and an empty table is returned.
        /// </summary>
        public static DataTable GetPN(string ma_vt, string ma_kho, object ngay_ct, string ma_lot)
        {
            try
            {
                SqlCommand selectCommand = new SqlCommand("Exec GetPN @ma_vt,@ma_kho, @ngay_ct, @ma_lot");
                selectCommand.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                selectCommand.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = ma_kho;
                selectCommand.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = ngay_ct;
                selectCommand.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
                DataSet _dsThamChieu = selectCommand.ExcuteReader();
                DataTable d = _dsThamChieu.Tables[0];
                _dsThamChieu.Tables.Remove(d);
                return d;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return new DataTable();
        }
        public static DataTable GetPX(string ma_kh, object ngay_ct1, object ngay_ct2, string so_ct)
        {
            try
            {
                string[] pxs = DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(x => x["stt_rec_px"].ToString().Trim() != "").Select(b => $"{b["stt_rec_px"]}-{b["stt_rec0_px"]}").Distinct().ToArray();
                SqlCommand selectCommand = new SqlCommand("Exec GetPX @Stt_rec, @ma_kh, @ngay_ct, @ngay_ct1,@ngay_ct2,@so_ct, @listpx");
                selectCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                selectCommand.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                selectCommand.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
                selectCommand.Parameters.Add("@listpx", SqlDbType.VarChar).Value = string.Join(",", pxs);
                selectCommand.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                // A null SqlParameter.Value would not send SQL NULL, so both null and DBNull are
                // sent as DBNull.Value. The same handling applies to @ngay_ct2.
                if (ngay_ct1 == null || ngay_ct1 == DBNull.Value)
                    selectCommand.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    selectCommand.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1;
                if (ngay_ct2 == null || ngay_ct2 == DBNull.Value)
                    selectCommand.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    selectCommand.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2;

                DataSet _dsThamChieu = selectCommand.ExcuteReader();

                DataTable d = _dsThamChieu.Tables[0];
                _dsThamChieu.Tables.Remove(d);
                return d;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return new DataTable();
        }

        /// <summary>
        /// Records a print of the voucher, together with the user, today's date, the time as
        /// HH:mm:ss and the machine name.
        /// </summary>
        public static void UpdateSl_in(string stt_rec)
        {
            SqlCommand selectCommand = new SqlCommand("exec [dbo].[Update_sl_in] @stt_rec, @ma_ct, @user_id, @date, @time, @hostname");
            selectCommand.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
            selectCommand.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = Ma_ct;
            selectCommand.Parameters.Add("@user_id", SqlDbType.Decimal).Value = User.M_User_Id;
            selectCommand.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            selectCommand.Parameters.Add("@time", SqlDbType.Char, 8).Value = DateTime.Now.ToString("HH:mm:ss");
            selectCommand.Parameters.Add("@hostname", SqlDbType.NChar, 100).Value = Environment.MachineName;
            selectCommand.ExcuteNonQuery();
        }

        /// <summary>
        /// Loads HDB vouchers for a header filter. When the current voucher's ma_gd_hd is "5", only
        /// details with loai_vt 71 or 81 are requested. Header totals are then rebuilt from the
        /// returned details.
        /// </summary>
        public static DataSet GetHdb(string filter)
        {
            SqlCommand selectCommand = new SqlCommand("exec GetHdb @ma_ct, @PhFilter, @CtFilter");
            selectCommand.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "HDB";
            selectCommand.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            string ma_gd_hd = DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString().Trim();
            if (ma_gd_hd == "5")
                selectCommand.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "loai_vt IN ('71', '81')";
            else
                selectCommand.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";

            DataSet ds = DataProvider.FillCommand(selectCommand);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // For vouchers in the base currency, foreign amounts are cleared in the header and
                // in every matching detail row.
                if (ds.Tables[0].Rows[i]["ma_nt"].ToString().Trim().ToUpper().Equals(Option.M_MA_NT0))
                {
                    ds.Tables[0].Rows[i]["t_tien_nt2"] = 0;
                    // A LIKE pattern with no wildcard matches only the exact stt_rec.
                    DataRow[] origRows = ds.Tables[1].Select("stt_rec LIKE '" + ds.Tables[0].Rows[i]["stt_rec"].ToString() + "'");
                    foreach (var dataRow in origRows)
                    {
                        dataRow["gia_nt2"] = 0;
                        dataRow["tien_nt2"] = 0;
                    }
                }
            }

            // Detail rows are summed per stt_rec after the clearing above, so base-currency
            // vouchers total 0 for tien_nt2. For example, so_luong values of 2 and 3 give
            // t_so_luong 5.
            var tonghd = ds.Tables[1].AsEnumerable().GroupBy(a => a["stt_rec"].ToString()).Select(b => new
            {
                stt_rec = b.Key,
                so_luong = b.Sum(c => JalroTra.Sys.Data.ToDec(c["so_luong"])),
                tien_nt2 = b.Sum(c => JalroTra.Sys.Data.ToDec(c["tien_nt2"])),
                tien2 = b.Sum(c => JalroTra.Sys.Data.ToDec(c["tien2"])),
            }).ToArray();

            // FindRows needs the view sorted on stt_rec. The caller's sort is saved here and
            // restored at the end.
            string sort = ds.Tables[0].DefaultView.Sort;
            ds.Tables[0].DefaultView.Sort = "stt_rec";

            foreach (var total in tonghd)
            {
                var rows = ds.Tables[0].DefaultView.FindRows(total.stt_rec);
                // Totals for an stt_rec that has no header row are skipped. A header with no
                // detail rows keeps the totals it came with.
                if (!rows.Any())
                {
                    continue;
                }
                var row = rows[0];
                row["t_so_luong"] = total.so_luong;
                row["t_tien_nt2"] = total.tien_nt2;
                row["t_tien2"] = total.tien2;
            }
            ds.Tables[0].DefaultView.Sort = sort;
            return ds;
        }
        /// <summary>
        /// Works like GetPX but calls GetDhb2 and also passes Ma_ct and the fixed loc_id "DHB2". On
        /// error it logs and returns an empty table.
        /// </summary>
        public static DataTable GetDhb2(string ma_kh, object ngay_ct1, object ngay_ct2, string so_ct)
        {
            try
            {
                string[] pxs = DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(x => x["stt_rec_px"].ToString().Trim() != "").Select(b => $"{b["stt_rec_px"]}-{b["stt_rec0_px"]}").Distinct().ToArray();
                SqlCommand selectCommand = new SqlCommand("Exec GetDhb2 @Stt_rec, @ma_kh, @ngay_ct, @ngay_ct1,@ngay_ct2,@so_ct, @listpx, @ma_ct, @loc_id");
                selectCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                selectCommand.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                selectCommand.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
                selectCommand.Parameters.Add("@listpx", SqlDbType.VarChar).Value = string.Join(",", pxs);
                selectCommand.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                if (ngay_ct1 == null || ngay_ct1 == DBNull.Value)
                    selectCommand.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    selectCommand.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1;
                if (ngay_ct2 == null || ngay_ct2 == DBNull.Value)
                    selectCommand.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = DBNull.Value;
                else
                    selectCommand.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2;

                selectCommand.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                selectCommand.Parameters.Add("@loc_id", SqlDbType.VarChar).Value = "DHB2";

                DataSet _dsThamChieu = selectCommand.ExcuteReader();
                DataTable d = _dsThamChieu.Tables[0];
                _dsThamChieu.Tables.Remove(d);
                return d;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return new DataTable();
        }

        /// <summary>
        /// Field names whose entries EditCkFields and EditKmFields mark with ":IV".
        /// </summary>
        private static string[] hiddenCkFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "tk_ck", "ck" };
        private static string[] hiddenKmFields = new string[] { "km_ck", "tk_km_i" };
        /// <summary>
        /// The input is a semicolon list of entries whose first colon-separated part is a field
        /// name. Listed fields get ":IV" appended, so "t_ck:100;ma_vt:50" becomes
        /// "t_ck:100:IV;ma_vt:50". Empty entries are kept so the separators stay in place.
        /// </summary>
        public static string EditCkFields(string values)
        {
            var props = values.Split(';');

            props = props.Select(x =>
            {
                if (x == "") return x;

                var properties = x.Split(':');
                if (hiddenCkFields.Any(a => a == properties[0]))
                    return x + ":IV";

                return x;
            }).ToArray();

            return String.Join(";", props);
        }

        /// <summary>
        /// Same transformation as EditCkFields, applied to the km_ck and tk_km_i entries.
        /// </summary>
        public static string EditKmFields(string values)
        {
            string[] props = values.Split(';');

            props = props.Select(x =>
            {
                if (x == "") return x;

                var properties = x.Split(':');
                if (hiddenKmFields.Any(a => a == properties[0]))
                    return x + ":IV";

                return x;
            }).ToArray();

            return String.Join(";", props);
        }

        public static bool HiddenFieldIsSetted = false;
        /// <summary>
        /// Runs the InPhieuht procedure and appends the currency table. GetDmnt detaches that
        /// table, so adding it here does not fail.
        /// </summary>
        public static DataSet GetPhieuht(string stt_rec)
        {
            string storeName = "InPhieuht";
            SqlCommand selectCommand = new SqlCommand(storeName);
            selectCommand.CommandType = CommandType.StoredProcedure;
            selectCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet _ds = selectCommand.ExcuteReader();
            _ds.Tables.Add(GetDmnt());
            return _ds;
        }

        /// <summary>
        /// Loaded once by LoadDmkm. GetKm reads this cache and throws if LoadDmkm has not run
        /// first.
        /// </summary>
        private static DataTable dmkm = null;
        public static void LoadDmkm()
        {
            if (dmkm != null) return;
            SqlCommand selectCommand = new SqlCommand("Select * from dmkm");
            DataSet _dsThamChieu = selectCommand.ExcuteReader();
            dmkm = _dsThamChieu.Tables[0];
        }

        public static DataRow GetKm(string km)
        {
            // The trimmed ma_km is compared with km exactly as passed. Returns null when nothing
            // matches.
            return dmkm.AsEnumerable().FirstOrDefault(x => x["ma_km"].ToString().Trim() == km);
        }

        /// <summary>
        /// True when tk begins with any non-blank prefix from Ds_tk_kt. For example, prefix "511"
        /// matches "5111".
        /// </summary>
        public static bool IsTkKt(string tk)
        {
            return Ds_tk_kt.Any(x => !x.Trim().Equals("") && tk.StartsWith(x));
        }

        /// <summary>
        /// The fields tk_gv, ma_kho_i, tk_km_i and km_ck are read-only for loai_vt 71 or 81. Every
        /// other field is read-only only for 81. For example, ("so_luong", "71") gives false.
        /// </summary>
        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            switch (field)
            {
                case "tk_gv":
                case "ma_kho_i":
                case "tk_km_i":
                case "km_ck":
                    return list7181.Any(a => a == loai_vt);
                default:
                    if (loai_vt == "81")
                        return true;
                    return false;
            }
        }

        /// <summary>
        /// For loai_vt 71 the name is editable only when sua_ten_vt is "1". For 81 it is always
        /// editable. All other types are read-only.
        /// </summary>
        public static bool IsReadOnlyItemName(string loai_vt, string sua_ten_vt)
        {
            switch (loai_vt)
            {
                case "71":
                    return sua_ten_vt != "1";
                case "81":
                    return false;
                default:
                    return true;
            }
        }

        public static readonly string[] list7181 = new string[] { "71", "81" };
        public static bool IsLoai7181(string loai_vt)
        {            
            return list7181.Any(x => x == loai_vt);
        }

        /// <summary>
        /// Unlike !IsLoai7181, an empty type gives false here. A null type gives true.
        /// </summary>
        public static bool NotIsLoai7181(string loai_vt)
        {
            if (loai_vt == "") return false;
            if (list7181.Any(x => x == loai_vt)) return false;
            return true;
        }

        /// <summary>
        /// The so_ct field length is read from the database on first use and cached.
        /// </summary>
        private static int? _so_ct_length = null;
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
        /// Returns "" for null or DBNull. Otherwise trims and pads on the left with spaces, so "12"
        /// at length 5 becomes "   12". Longer text is left as it is.
        /// </summary>
        internal static string PadLeft(object str, int length)
        {
            if (str == null || str == DBNull.Value)
                return "";
            return str.ToString().Trim().PadLeft(length, ' ');
        }

        /// <summary>
        /// Builds a print dataset from a copy of dssrc. The copy does not carry DefaultView
        /// settings, so the first table's RowFilter is set again. The Get_InLTCT result is added as
        /// table1 along with the currency and format tables. An exception in the procedure call
        /// propagates, while one in the later steps returns null.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

            SqlCommand selectCommand = new SqlCommand("Get_InLTCT");
            selectCommand.CommandType = CommandType.StoredProcedure;
            selectCommand.Parameters.Add(new SqlParameter("@ma_ct", StartUpTrans.Ma_ct));
            selectCommand.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataSet _ds = selectCommand.ExcuteReader();
            DataTable dt = _ds.Tables[0];
            _ds.Tables.Remove(dt);

            try
            {
                dt.TableName = "table1";
                if (ds.Tables.Contains("table1"))
                    ds.Tables.Remove(ds.Tables["table1"]);
                ds.Tables.Add(dt);
                GetDmnt(ds);
                CreateFormatMoney(ds);
                return ds;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the "table" table, or "TablePH" when that is missing, and returns "" when neither
        /// exists. Rows with status "3" or a blank stt_rec are skipped, and the rest are joined
        /// with commas.
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string result = "";
            DataTable dt = null;
            if (ds.Tables.Contains("table"))
                dt = ds.Tables["table"];
            else if (ds.Tables.Contains("TablePH"))
                dt = ds.Tables["TablePH"];

            if (dt == null) return "";
            result = String.Join(",", dt.Rows.Cast<DataRow>()
                .Where(x => x["status"].ToString().Trim() != "3")
                .Select(x => x["stt_rec"].ToString().Trim())
                .Where(x => x != "")
                .ToArray());
            return result;
        }

        /// <summary>
        /// Copies dssrc, swaps in a fresh currency table, and adds the InPhieuhtLT result as
        /// table1, replacing any existing table1.
        /// </summary>
        public static DataSet GetDsSourceHTLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            if (ds.Tables.Contains("TableNTInfo"))
                ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(GetDmnt());

            SqlCommand selectCommand = new SqlCommand("InPhieuhtLT");
            selectCommand.CommandType = CommandType.StoredProcedure;
            selectCommand.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataSet _ds = selectCommand.ExcuteReader();
            DataTable dt = _ds.Tables[0];
            dt.TableName = "table1";
            _ds.Tables.Remove(dt);
            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }
        /// <summary>
        /// This overload reads the base currency from StartUpTrans.M_ma_nt0 and the reading type
        /// through GetOption. It copies the result so it can be added to _ds, replacing any
        /// existing TableNTInfo.
        /// </summary>
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand selectCommand = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            selectCommand.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            selectCommand.Parameters.Add("@Type", SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = selectCommand.ExcuteReader().Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (!(_ds.Tables.IndexOf("TableNTInfo") < 0))
                _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dt);
        }
        /// <summary>
        /// Adds a single-row FormatsTable holding the M_IP_TIEN and M_IP_TIEN_NT values loaded in
        /// Run. If the table already exists it is left unchanged.
        /// </summary>
        public static void CreateFormatMoney(DataSet ds)
        {
            if (ds.Tables.Contains("FormatsTable")) return;
            ds.Tables.Add(new DataTable("FormatsTable"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN_NT"));
            DataRow rs = ds.Tables["FormatsTable"].NewRow();
            rs["M_IP_TIEN"] = M_IP_TIEN;
            rs["M_IP_TIEN_NT"] = M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(rs);
        }

        /// <summary>
        /// Cache for IsQLHD. It is public, so resetting it to null forces a new count.
        /// </summary>
        public static bool? _isQLHD = null;
        public static bool IsQLHD
        {
            get
            {
                if (_isQLHD.HasValue)
                    return _isQLHD.Value;
                
                // Counts v_dmmauhd rows whose ma_ct_qs contains the voucher code, for example LIKE
                // "%HDA%". Any count other than zero gives true.
                SqlCommand selectCommand = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
                selectCommand.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + Ma_ct + "%";
                _isQLHD = (Convert.ToDecimal(selectCommand.ExcuteScalar()) != 0);
                return _isQLHD.Value;
            }
        }

        /// <summary>
        /// Browse definitions split on '|', taken from Vbrowse2 when M_LAN is "V" and from Ebrowse2
        /// otherwise. They are cached on first read.
        /// </summary>
        private static string[] _strBrowses = null;
        private static string[] StrBrowses
        {
            get
            {
                if (_strBrowses != null)
                    return _strBrowses;
                if (M_LAN.Equals("V"))
                    _strBrowses = CommandInfo["Vbrowse2"].ToString().Split('|');
                else
                    _strBrowses = CommandInfo["Ebrowse2"].ToString().Split('|');
                return _strBrowses;
            }
        }

        /// <summary>
        /// The setter writes into the cached array and not into CommandInfo. The change lasts for
        /// later reads in this process.
        /// </summary>
        public static string StringBrowse1
        {
            get
            {
                return StrBrowses[0];
            }
            set
            {
                StrBrowses[0] = value;
            }
        }

        /// <summary>
        /// Index 1. The source text needs at least two '|' parts, or this access throws.
        /// </summary>
        public static string StringBrowse2
        {
            get
            {
                return StrBrowses[1];
            }
            set
            {
                StrBrowses[1] = value;
            }
        }

        /// <summary>
        /// Index 2. The source text needs at least three parts.
        /// </summary>
        public static string StringBrowse3
        {
            get
            {
                return StrBrowses[2];
            }
            set
            {
                StrBrowses[2] = value;
            }
        }

        /// <summary>
        /// Index 3. The source text needs at least four parts.
        /// </summary>
        public static string StringBrowse4
        {
            get
            {
                return StrBrowses[3];
            }
            set
            {
                StrBrowses[3] = value;
            }
        }
    }
}
