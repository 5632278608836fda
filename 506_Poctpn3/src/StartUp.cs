using SmVoucherLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Poctpn3
{
    /// <summary>
    /// The entry of the purchase cost voucher PN3 (header table ph33): reads the menu command and the
    /// voucher type, loads the vouchers through the type's load procedure and shows FrmPoctpn3. The
    /// statics are the ones the window and its dialogs read. In the shape of the family's StartUp
    /// (303_Insoctpng's), on the v3 libraries.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static SqlCommand TransFilterCmd;

        public static int M_loc_nsd = 0;
        public static int M_MA_MS = 0;

        // v_ph33/v_ct33/v_ct33gt: named after the header table ph33 the window updates, in the
        // pattern of the family (v_ph77;v_ct77;v_ct77gt).
        public static string tableList = "v_ph33;v_ct33;v_ct33gt";
        public static string M_CHK_DATE_YN = "";
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string M_CP_NHIEU_PN_CK = "0";
        public static string M_MAU_THUE_CK = "0";
        public static string M_2DVT_CK = "0";
        public static string M_TON_KHO13_2DVT = "0";
        public static int So_ct_length = 0;

        private static string[] _ds_tk_kt = null;

        /// <summary>The accounts of option M_TK_TK_VT, split once.</summary>
        public static string[] Ds_tk_kt
        {
            get
            {
                if (_ds_tk_kt != null) return _ds_tk_kt;
                _ds_tk_kt = JalroTra.Sys.Option.M_TK_TK_VT.Split(',').Select(x => x.Trim()).ToArray();
                return _ds_tk_kt;
            }
        }

        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;

        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";

        public static readonly string[] list7181 = new string[] { "71", "81" };

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Poctpn3";
            try
            {
                StartUpTrans.Ma_ct = "PN3";
                StartUpTrans.filterId = "POCTPN3";
                FrmPoctpn3 WindowMain = new FrmPoctpn3();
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
                string colFilter = " AND 1=1";
                if (!LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, SmDefine.ActionTask.View, JalroTra.StartupBase.Menu_Id))
                    colFilter = " AND user_id0 = " + JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

                M_CHK_DATE_YN = (JalroTra.StartupBase.SysObj.GetOption("M_CHK_DATE_YN")).ToString().Trim();
                if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    SelectTime formFilter = new SelectTime();
                    formFilter.ShowDialog();
                    if (!formFilter.IsOK)
                        return;
                    M_NGAY_BAT_DAU = (DateTime?)formFilter.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime?)formFilter.M_NGAY_CT2;
                    colFilter += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }

                string[] astrHeader = (StartUpTrans.CommandInfo[JalroTra.StartupBase.IsVie ? "Vbrowse2" : "Ebrowse2"]).ToString().Split(new char[] { '|' });
                if (astrHeader.Length > 1)
                {
                    stringBrowse1 = astrHeader[0];
                    stringBrowse2 = astrHeader[1];
                }

                int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
                int.TryParse(StartUpTrans.DmctInfo["m_loc_nsd"].ToString(), out M_loc_nsd);
                StartUpTrans.M_ma_nt0 = JalroTra.Sys.Option.M_MA_NT0;
                StartUpTrans.M_User_Id = JalroTra.Sys.User.M_User_Id;
                StartUpTrans.Ws_Id = JalroTra.Sys.Option.M_WS_ID;
                StartUpTrans.M_MST_CHECK = (JalroTra.StartupBase.SysObj.GetOption("M_MST_CHECK")).ToString().Trim();
                StartUpTrans.M_IN_HOI_CK = Convert.ToInt16(JalroTra.Sys.Option.M_IN_HOI_CK);
                M_MA_MS = Convert.ToInt16((JalroTra.StartupBase.SysObj.GetOption("M_MA_MS")).ToString());
                StartUpTrans.M_CHK_HD_VAO = Convert.ToInt16((JalroTra.StartupBase.SysObj.GetOption("M_CHK_HD_VAO")).ToString());
                M_TOOLTIP_CHECK_MST = (JalroTra.StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST")).ToString().Trim();
                M_CP_NHIEU_PN_CK = (JalroTra.StartupBase.SysObj.GetSysVar("M_CP_NHIEU_PN_CK")).ToString().Trim();
                M_MAU_THUE_CK = (JalroTra.StartupBase.SysObj.GetOption("M_MAU_THUE_CK")).ToString().Trim();
                M_2DVT_CK = JalroTra.Sys.Option.M_2DVT_CK.Trim();
                M_TON_KHO13_2DVT = JalroTra.Sys.Option.M_TON_KHO13_2DVT.Trim();
                So_ct_length = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");

                StartUpTrans.M_ngay_lct = StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
                StartUpTrans.M_ong_ba = StartUpTrans.DmctInfo["m_ong_ba"].ToString();
                StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split(new char[] { '|' });
                StartUpTrans.Post_store = StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split(new char[] { '|' });
                StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split(new char[] { '|' });

                string strFilter = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0].Trim() != "")
                    strFilter = string.Format(strFilter, StartUpTrans.Process_Store[0]);
                else
                    strFilter = string.Format(strFilter, "[LoadVoucher]");
                TransFilterCmd = new SqlCommand(strFilter);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + colFilter;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? StartUpTrans.M_sl_ct0 : 1);

                StartUpTrans.DsTrans = DataProvider.FillCommand(JalroTra.StartupBase.SysObj, TransFilterCmd);
                StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

                // Row 0 with an empty stt_rec and the home currency is the slot of a new voucher.
                DataRow newRow0 = StartUpTrans.DsTrans.Tables[0].NewRow();
                newRow0["stt_rec"] = string.Empty;
                newRow0["ma_nt"] = StartUpTrans.M_ma_nt0;
                StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow0, 0);
                StartUpTrans.tbStatus = JalroTra.StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);

                WindowMain.Title = (StartUpTrans.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString()));
                WindowMain.StartUpMain = this;
                WindowMain.ShowDialog();
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            try
            {
                string Store = "DeleteVoucher";
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length >= 12)
                    Store = StartUpTrans.Process_Store[11];
                if (Store.ToLower().Contains("deletevoucher_ex"))
                    Store = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", Store);
                else
                    Store = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", Store);
                SqlCommand cmd = new SqlCommand(Store);
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                JalroTra.Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Frees the receipts (PH71 for PNA, PH77 otherwise) the deleted voucher had taken over: their
        /// stt_rec_vc33/so_ct_vc33 link is cleared, as the window does when it replaces its receipts.
        /// </summary>
        public static void Delete_FrPN3(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("UPDATE PH71 SET stt_rec_vc33 = '', so_ct_vc33 = '' WHERE stt_rec_vc33 = @stt_rec; "
                + "UPDATE PH77 SET stt_rec_vc33 = '', so_ct_vc33 = '' WHERE stt_rec_vc33 = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec.Trim();
            JalroTra.Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// After a VAT line is removed: the voucher's stored VAT lines are dropped through the
        /// procedure DeleteVoucher_pn3 (name as the callers give it), keyed by the voucher's stt_rec.
        /// </summary>
        public static void DeleteVoucher_pn3(string stt_rec)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[DeleteVoucher_pn3] @ma_ct, @stt_rec");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                JalroTra.Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        public static void DeletePC(string _stt_rec, string ma_ct)
        {
            string Store = "exec [dbo].{0} @cMa_ct,@stt_rec;";
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length >= 12)
                Store = string.Format(Store, StartUpTrans.Process_Store[11]);
            else
                Store = string.Format(Store, "[DeleteVoucher]");
            SqlCommand cmd = new SqlCommand(Store);
            cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            JalroTra.Sql.ExcuteNonQuery(cmd);
        }

        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand ratesCmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                ratesCmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                ratesCmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object value = JalroTra.Sql.ExcuteScalar(ratesCmd);
                return Convert.ToDecimal(value.Equals(DBNull.Value) ? 0 : value);
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
            return 0;
        }

        public static void DataFilter(string stt_rec)
        {
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        /// <summary>
        /// For M_MA_NT this returns the current voucher's currency, or "" when it is the home
        /// currency. Other codes come back unchanged.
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

        public static void GetDmnt(DataSet ds)
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dt = JalroTra.Sql.ExcuteReader(cmd).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (ds.Tables.IndexOf("TableNTInfo") >= 0) ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(dt);
        }

        public static DataSet CheckData()
        {
            string Store = "exec [dbo].{0} @status, @stt_rec;";
            if (StartUpTrans.Check_Valid_Store != null && StartUpTrans.Check_Valid_Store.Length >= 9)
                Store = string.Format(Store, StartUpTrans.Check_Valid_Store[8]);
            else
                Store = string.Format(Store, "[Poctpn3-CheckData]");
            SqlCommand Cmd = new SqlCommand(Store);
            Cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            Cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return JalroTra.Sql.ExcuteReader(Cmd);
        }

        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand sqlCommand = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            sqlCommand.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            sqlCommand.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            sqlCommand.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            sqlCommand.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            int result = (int)JalroTra.Sql.ExcuteScalar(sqlCommand);
            return result == 1;
        }

        public static bool CheckCocp(string stt_rec)
        {
            SqlCommand sqlCommand = new SqlCommand("SELECT TOP 1 * FROM ct70 WHERE stt_rec_pn = @Stt_rec AND ma_ct='PNC'");
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet result = JalroTra.Sql.ExcuteReader(sqlCommand);
            return result.Tables[0].Rows.Count > 0;
        }

        public static bool IsTkKt(string tk)
        {
            return Ds_tk_kt.Any(x => !x.Trim().Equals("") && tk.StartsWith(x));
        }

        /// <summary>Goods of type 71 and 81.</summary>
        public static bool IsLoai7181(string loai_vt)
        {
            return list7181.Any(x => x == loai_vt);
        }

        public static bool check_trungTT(string tk, string ma_kh, string ma_nt)
        {
            if (string.IsNullOrEmpty(tk.Trim())) tk = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim();
            if (string.IsNullOrEmpty(ma_kh.Trim())) ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            return tk.Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim())
                && ma_kh.Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim())
                && ma_nt.Trim().Equals(StartUpTrans.M_ma_nt0);
        }

        /// <summary>The value as text, trimmed and right-padded to length.</summary>
        public static string PadRight(object value, int length)
        {
            return (value == null ? "" : value.ToString().Trim()).PadRight(length);
        }

        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartUpTrans.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataTable tb = JalroTra.Sql.ExcuteReader(cmd).Tables[0].Copy();
            tb.TableName = "table1";
            ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(tb);
            return ds;
        }

        /// <summary>
        /// The cash payment print of several vouchers: InPhieuhtLT gives the lines, and the currency
        /// table is added (as in 398_INSocthda).
        /// </summary>
        public static DataSet GetDsSourceHTLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            GetDmnt(ds);
            SqlCommand cmd = new SqlCommand("InPhieuhtLT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataTable dt = JalroTra.Sql.ExcuteReader(cmd).Tables[0].Copy();
            dt.TableName = "table1";
            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>The cash payment print of one voucher (InPhieuht), with the currency table.</summary>
        public static DataSet GetPhieuht(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("InPhieuht");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            GetDmnt(ds);
            return ds;
        }

        public static string GetSttList(DataSet ds)
        {
            DataTable tb = ds.Tables["table"];
            return string.Join(",", (from DataRow x in tb.Rows select x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
        }

        /// <summary>
        /// The receipts FrmView_pn offers: headers (table 0) and their lines (table 1) matching the
        /// filter, for the voucher stt_rec. Procedure name [Poctpn3-GetPN] is a guess in the family's
        /// [Module-Action] naming; its values go as parameters.
        /// </summary>
        public static DataSet GetPN(string filter, string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("exec [dbo].[Poctpn3-GetPN] @filter, @stt_rec, @ma_dvcs");
            cmd.Parameters.Add("@filter", SqlDbType.NVarChar, 4000).Value = filter;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
            return JalroTra.Sql.ExcuteReader(cmd);
        }
    }
}
