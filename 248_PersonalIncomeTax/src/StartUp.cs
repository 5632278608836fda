/*
 * Sets up and runs a voucher-entry screen for voucher code "CDK", then offers static helpers that
 * the form uses against the same shared data. Run first reads the command and voucher-catalog
 * rows, then fills the static fields of StartUpTrans and loads DsTrans through a stored procedure.
 * It inserts a blank header row, loads status rows and an invoice-management flag, and finally
 * shows FrmTNCNCDK modally. Most helpers read DsTrans, often the first row of the header table's
 * DefaultView, so they depend on Run having filled it. Stored-procedure names come from
 * pipe-separated lists in the catalog row, with fixed fallback names when a list is too short.
 */
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;


namespace PersonalIncomeTax
{
    public class StartUp : SmVoucherLib.StartUpTrans
    {

        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Holds the most recent load command; both Run and LoadPN replace it.
        /// </summary>
        public static SqlCommand TransFilterCmd;
        public static string M_ma_nt = string.Empty;
        public static string M_CHK_DATE_YN = "";
        /// <summary>
        /// Set by Run to true when at least one invoice template lists this voucher code.
        /// </summary>
        public static bool IsQLHD;
        /// <summary>
        /// These are assigned only when the date-range dialog is confirmed; otherwise they keep
        /// their previous value, null at start.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU, M_NGAY_KET_THUC;
        /// <summary>
        /// Ma_ct must be assigned before the catalog lookup, because DmctInfo is read by that code.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "TNCNCDK";
            SmVoucherLib.StartUpTrans.Ma_ct = "CDK"; //Ma_ct này để lấy thông tin từ dmct.
            SmVoucherLib.StartUpTrans.filterId = "TNCNCDK";
            SmVoucherLib.StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            SmVoucherLib.StartUpTrans.DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(JalroTra.StartupBase.SysObj, "dmct", "ma_ct", SmVoucherLib.StartUpTrans.Ma_ct);
            // The view names are built only when the catalog row exists; the missing-row case is
            // handled further down.
            if (SmVoucherLib.StartUpTrans.DmctInfo != null)
                SmVoucherLib.StartUpTrans.filterView = string.Format("{0};{1}", SmVoucherLib.StartUpTrans.DmctInfo["v_phdbf"].ToString().Trim(),
                    SmVoucherLib.StartUpTrans.DmctInfo["v_ctdbf"].ToString().Trim());

            // Both checks return before the form is created. The process-name test means the
            // application is shut down only outside the ZalnoVel host.
            if (SmVoucherLib.StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(1445, @"Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The application is closed only when it isn't running inside the ZalnoVel host.
                if (!Process.GetCurrentProcess().ProcessName.Equals(@"ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            if (SmVoucherLib.StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(1450, @"Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals(@"ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            var frm = new FrmTNCNCDK();

            // Starts as an always-true clause so the later conditions can each be appended with a
            // leading AND.
            string filter_user = " AND 1=1";

            // Users without Edit permission get only rows whose user_id0 equals their own user id.
            if (!LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, SmDefine.ActionTask.Edit, JalroTra.StartupBase.Menu_Id))
                filter_user = " AND user_id0 = " + JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            M_CHK_DATE_YN = JalroTra.StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
            // The date range is asked for only when no specific voucher is being edited and option
            // M_CHK_DATE_YN is "1". If the dialog is cancelled, Run returns without loading data
            // or showing the form.
            if (SmVoucherLib.StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
            {

                var frmTime = new SmVoucherLib.SelectTime();
                frmTime.ShowDialog();
                if (!frmTime.IsOK) return;
                M_NGAY_BAT_DAU = (DateTime)frmTime.M_NGAY_CT1;
                M_NGAY_KET_THUC = (DateTime)frmTime.M_NGAY_CT2;

                // Both dates are written as yyyyMMdd literals, which SQL Server reads the same way
                // whatever the session's language.
                filter_user += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);

            }
            SmVoucherLib.StartUpTrans.M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            SmVoucherLib.StartUpTrans.Ws_Id = JalroTra.StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            SmVoucherLib.StartUpTrans.M_LAN = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
            // Convert.ToInt16 throws on a non-numeric or out-of-range option value, and nothing
            // here catches it.
            SmVoucherLib.StartUpTrans.M_User_Id = Convert.ToInt16(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            SmVoucherLib.StartUpTrans.M_IN_HOI_CK = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
            SmVoucherLib.StartUpTrans.M_ROUND = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND"));
            SmVoucherLib.StartUpTrans.M_ROUND_NT = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            SmVoucherLib.StartUpTrans.M_ROUND_GIA = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
            SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
            SmVoucherLib.StartUpTrans.M_ngay_lct = SmVoucherLib.StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
            SmVoucherLib.StartUpTrans.M_ong_ba = SmVoucherLib.StartUpTrans.DmctInfo["m_ong_ba"].ToString();
            // Each list is split on '|' and later read by position: Process_Store[0] and [11],
            // Check_Valid_Store[8], Post_store[2].
            SmVoucherLib.StartUpTrans.Check_Valid_Store = SmVoucherLib.StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            SmVoucherLib.StartUpTrans.Post_store = SmVoucherLib.StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split('|');
            SmVoucherLib.StartUpTrans.Process_Store = SmVoucherLib.StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');
            //Sap xep so lieu trong sql
            int.TryParse(SmVoucherLib.StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out SmVoucherLib.StartUpTrans.M_sl_ct0);

            //Load thong tin tu proc
            string cmd = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
            // The procedure name is inserted into the command text, not passed as a parameter. An
            // empty first entry falls back to [LoadVoucher].
            if (SmVoucherLib.StartUpTrans.Process_Store != null && SmVoucherLib.StartUpTrans.Process_Store.Length > 0 && SmVoucherLib.StartUpTrans.Process_Store[0].Trim() != "")
                cmd = string.Format(cmd, SmVoucherLib.StartUpTrans.Process_Store[0]);
            else
                cmd = string.Format(cmd, "[LoadVoucher]");

            TransFilterCmd = new SqlCommand(cmd);

            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.Ma_ct;
            // When editing, the header filter selects that one stt_rec; otherwise it selects the
            // current unit. Quotes are doubled so the value stays one literal; for example, unit
            // A'B gives "1=1 AND ma_dvcs = 'A''B' AND 1=1". filter_user is appended in both cases.
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (SmVoucherLib.StartUpTrans.Editing_Stt_Rec.Equals(string.Empty)
                    ? "1=1 AND ma_dvcs = '" + JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + SmVoucherLib.StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + filter_user;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = SmVoucherLib.StartUpTrans.M_sl_ct0;

            // Table 0 is the header list, sorted by date then number; table 1 is sorted by
            // stt_rec0.
            SmVoucherLib.StartUpTrans.DsTrans = SmVoucherLib.DataProvider.FillCommand(JalroTra.StartupBase.SysObj, TransFilterCmd);
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // A blank header row with an empty stt_rec and the catalog's currency is inserted at
            // row position 0 of table 0.
            DataRow drNew = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
            drNew["stt_rec"] = string.Empty;
            drNew["ma_nt"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_nt"];
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drNew, 0);

            //Load thong tin tu dmpost
            SqlCommand cmdStatus = new SqlCommand("Select * from dmPost where ma_ct like @ma_ct");
            // The LIKE pattern matches every dmPost row whose ma_ct contains the voucher code
            // anywhere.
            cmdStatus.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "%" + SmVoucherLib.StartUpTrans.Ma_ct + "%";
            SmVoucherLib.StartUpTrans.tbStatus = SmVoucherLib.DataProvider.FillCommand(JalroTra.StartupBase.SysObj, cmdStatus).Tables[0];

            // Lay thong tin co dung Chung tu Quan ly hoa don

            SqlCommand cmdIsQLHD = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
            cmdIsQLHD.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + SmVoucherLib.StartUpTrans.Ma_ct + "%";
            // A count of zero gives false; any other count gives true.
            IsQLHD = Convert.ToDecimal(JalroTra.StartupBase.SysObj.ExcuteScalar(cmdIsQLHD)) != 0;

            frm.StartUpMain = this;
            // The Vietnamese caption "bar" is used when M_LAN is "V"; otherwise "bar2" is used.
            // Either one is passed through Cat_Dau.
            frm.Title = LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? SmVoucherLib.StartUpTrans.CommandInfo["bar"].ToString() : SmVoucherLib.StartUpTrans.CommandInfo["bar2"].ToString());
            // ShowDialog blocks until the form closes, so the shutdown check below runs only
            // afterwards.
            frm.ShowDialog();

            // When hosted in ZalnoVel, the host keeps running after the form closes.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }
        public static DataSet LoadPN(string filterPH)
        {
            DataSet dsBuffer = new DataSet();
            try
            {
                #region Load master, detail
                /*Load thong tin tu proc*/
                TransFilterCmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.Ma_ct;
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filterPH;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = 0;

                dsBuffer = SmVoucherLib.DataProvider.FillCommand(JalroTra.StartupBase.SysObj, TransFilterCmd);
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                #endregion Load master, detail

                return dsBuffer;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return dsBuffer;
        }


        /// <summary>
        /// A null input parses the default's own text, which gives back the default. Any unparsable
        /// text also gives the default; for example "abc" with default 0 returns 0.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal iReturn = defaultvalue;
            if (!decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out iReturn)) iReturn = defaultvalue;
            return iReturn;
        }
        /// <summary>
        /// GetEndDate returns the last day of the month. A month outside 1 to 12 matches no case
        /// and returns default(DateTime).
        /// </summary>
        public DateTime GetEndDate(int year, int month)
        {
            DateTime ngay_xet = default(DateTime);
            switch (month)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    ngay_xet = new DateTime(year, month, 31);
                    break;

                case 4:
                case 6:
                case 9:
                case 11:
                    ngay_xet = new DateTime(year, month, 30);
                    break;

                // This is the Gregorian leap rule: 2024 and 2000 give day 29, while 1900 gives day
                // 28 because it is divisible by 100 but not by 400.
                case 2:
                    if (((year % 4 == 0) && (year % 100 != 0)) || (year % 400 == 0))
                    {
                        ngay_xet = new DateTime(year, month, 29);
                    }
                    else
                    {
                        ngay_xet = new DateTime(year, month, 28);
                    }
                    break;
            }
            return ngay_xet;
        }
        /// <summary>
        /// GetRates asks the database function GetRates for the rate of a three-character currency
        /// code on a yyyyMMdd date. A DBNull result becomes 0, and an exception is logged and also
        /// returns 0, so callers cannot tell "no rate" from an error.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);

                var scalar = JalroTra.StartupBase.SysObj.ExcuteScalar(cmd);

                var result = Convert.ToDecimal(scalar.Equals(DBNull.Value) ? 0 : scalar);
                return result;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// UpdateRates runs SetRates with the current user's id and returns the value from
        /// ExcuteNonQuery. If an exception occurs, it is logged and 0 is returned.
        /// </summary>
        public static int UpdateRates(string _ma_nt, DateTime _ngay, decimal _ty_gia)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[SetRates] @ma_nt,@ngay_ct,@ty_gia,@user_id");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = _ty_gia;
                // The user id is given as text to a Decimal parameter; ADO.NET converts it when
                // the command runs.
                cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

                var scalar = JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);

                var result = scalar;
                return result;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// DataFilter limits the header and detail views to one voucher. After the call,
        /// DefaultView[0] of table 0 is that voucher's row if it exists, which is the row
        /// CheckData, Post and GetLanguageString read.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        /// <summary>
        /// Lay ngon ngu khac nhau giua cac dong chung tu
        /// </summary>
        /// <param name="code">m_ma_nt,m_ma_nt1,...</param>
        /// <param name="language">V,E,...</param>
        /// <returns></returns>
        public static string GetLanguageString(string code, string language)
        {
            // For M_MA_NT, the current voucher's currency is returned only when it differs from
            // the base currency. For example, base VND with voucher USD gives "USD", and VND with
            // VND gives "". M_MA_NT0 returns the base currency, and any other code is returned
            // unchanged.
            if (code == "M_MA_NT")
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() != SmVoucherLib.StartUpTrans.M_ma_nt0)
                    return SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                else return "";
            else if (code == "M_MA_NT0")
                return SmVoucherLib.StartUpTrans.M_ma_nt0;
            else return code;
        }

        /// <summary>
        /// CheckData uses Check_Valid_Store[8] only when the list has at least nine entries;
        /// otherwise it uses [TNCNCDK-CheckData]. The status and stt_rec come from the first row of
        /// the header view.
        /// </summary>
        public static DataSet CheckData()
        {
            string cmd = "exec [dbo].{0} @status, @stt_rec;";
            if (SmVoucherLib.StartUpTrans.Check_Valid_Store != null && SmVoucherLib.StartUpTrans.Check_Valid_Store.Length > 8)
                cmd = string.Format(cmd, SmVoucherLib.StartUpTrans.Check_Valid_Store[8]);
            else
                cmd = string.Format(cmd, "[TNCNCDK-CheckData]");

            SqlCommand sqlCMD = new SqlCommand(cmd);

            sqlCMD.Parameters.Add("@status", SqlDbType.Char, 1).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            sqlCMD.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return JalroTra.StartupBase.SysObj.ExcuteReader(sqlCMD);
        }

        /// <summary>
        /// GetDmnt reads every dmnt row and adds the base currency and the M_READ_NUM option as
        /// constant columns. The copied table is named TableNTInfo.
        /// </summary>
        public static void GetDmnt()
        {
            SqlCommand sqlCMD = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            sqlCMD.Parameters.Add("@ma_nt", System.Data.SqlDbType.Char, 3).Value = SmVoucherLib.StartUpTrans.M_ma_nt0;
            sqlCMD.Parameters.Add("@Type", System.Data.SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable table = JalroTra.StartupBase.SysObj.ExcuteReader(sqlCMD).Tables[0].Copy();
            table.TableName = "TableNTInfo";
            // Any earlier TableNTInfo is removed first, because adding a second table with the
            // same name to a DataSet throws.
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables.IndexOf("TableNTInfo") >= 0) SmVoucherLib.StartUpTrans.DsTrans.Tables.Remove("TableNTInfo");
            SmVoucherLib.StartUpTrans.DsTrans.Tables.Add(table);
        }
        /// <summary>
        /// Post calls Posting before the procedure and Posted after it. The procedure name is
        /// Post_store[2] when the list has at least three entries; otherwise it is [TNCNCDK-Post].
        /// </summary>
        public static int Post()
        {
            SmVoucherLib.VoucherAction.Posting();
            int iReturn;
            string cmd = "exec [dbo].{0} @stt_rec";
            if (SmVoucherLib.StartUpTrans.Post_store != null && SmVoucherLib.StartUpTrans.Post_store.Length > 2)
                cmd = string.Format(cmd, SmVoucherLib.StartUpTrans.Post_store[2]);
            else
                cmd = string.Format(cmd, "[TNCNCDK-Post]");
            SqlCommand sqlCMD = new SqlCommand(cmd);
            sqlCMD.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            iReturn = JalroTra.StartupBase.SysObj.ExcuteNonQuery(sqlCMD);
            SmVoucherLib.VoucherAction.Posted();

            return iReturn;
        }

        /// <summary>
        /// DeleteVoucher uses the procedure "DeleteVoucher" unless Process_Store has at least
        /// twelve entries, in which case entry 11 is used. Exceptions are logged and not rethrown,
        /// so the caller is not told that a delete failed.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, SmDefine.ActionTask action, int luu_tbl_xoa)
        {

            try
            {
                string storeName = "DeleteVoucher";
                if (SmVoucherLib.StartUpTrans.Process_Store != null && SmVoucherLib.StartUpTrans.Process_Store.Length > 11)
                    storeName = SmVoucherLib.StartUpTrans.Process_Store[11];

                // Only names containing "deletevoucher_ex", in any letter case, pass @Luu_tbl_xoa
                // in the exec text. Otherwise that parameter is still added but not used in the
                // text.
                if (storeName.ToLower().Contains("deletevoucher_ex"))
                    storeName = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa,@strList;", storeName);
                else storeName = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@strList;", storeName);

                //Xu ly procedure xoa voucher
                SqlCommand sqlCMD = new SqlCommand(storeName);
                sqlCMD.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = SmVoucherLib.StartUpTrans.Ma_ct;
                sqlCMD.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                sqlCMD.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                sqlCMD.Parameters.Add("@strList", SqlDbType.VarChar, 255).Value = "CT30";

                StartupBase.SysObj.ExcuteNonQuery(sqlCMD);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// CheckExistHDVao returns true only when the procedure's scalar is exactly 1; both 0 and 2
        /// or more give false. The (int) cast needs the scalar to be a boxed int.
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand ssql = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            ssql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            ssql.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            ssql.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            ssql.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            ssql.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;

            int rows = (int)StartupBase.SysObj.ExcuteScalar(ssql);

            if (rows == 1) return true;
            else return false;
        }

        public static DataSet GetDsSourceLT(DataSet dssrc)
        {
            // Lấy danh mục lý thuyết
            DataSet clone = dssrc.Copy();
            // The copy's table view starts without a filter, so the source's row filter is applied
            // again.
            clone.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

            SqlCommand cmdLT = new SqlCommand("Get_InLTCT");
            cmdLT.CommandType = System.Data.CommandType.StoredProcedure;
            cmdLT.Parameters.Add(new SqlParameter("@ma_ct", SmVoucherLib.StartUpTrans.Ma_ct));
            // The id list is built from DsTrans, not from dssrc.
            cmdLT.Parameters.Add(new SqlParameter("@sttList", GetSttList(SmVoucherLib.StartUpTrans.DsTrans)));

            DataSet dsLT = JalroTra.Sql.ExcuteReader(cmdLT);
            DataTable bufferLT = dsLT.Tables[0].Copy();
            bufferLT.TableName = "table1";
            // The procedure's first table replaces any existing "table1" in the copy under that
            // same name.
            if (clone.Tables.Contains("table1"))
                clone.Tables.Remove(clone.Tables["table1"]);
            clone.Tables.Add(bufferLT);

            return clone;
        }

        /// <summary>
        /// GetSttList joins the stt_rec values of table "table" with commas in row order and skips
        /// blank ones, such as the row Run inserts. For example, rows "", "A1" and "B2" give
        /// "A1,B2".
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string result = "";
            DataTable table = ds.Tables["table"];

            for (int i = 0; i < table.Rows.Count; i++)
            {
                result += !string.IsNullOrEmpty(table.Rows[i]["stt_rec"].ToString().Trim()) ? string.IsNullOrEmpty(result) ? table.Rows[i]["stt_rec"].ToString() : "," + table.Rows[i]["stt_rec"].ToString() : "";
            }

            return result;
        }
    }
}
