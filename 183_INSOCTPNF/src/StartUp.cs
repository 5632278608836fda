/*
 * Opens the voucher screen and serves it static helpers that call stored procedures. Run sets the
 * voucher code, reads command and voucher definitions and system options into static fields, loads
 * headers and details into DsTrans, and adds a blank header row before showing the form. Most
 * helpers then rely on what Run filled, mainly DsTrans and the '|'-split Process_Store and
 * Check_Valid_Store arrays. Where an array is too short to hold the needed entry, a helper falls
 * back to a fixed procedure name. Run must therefore finish its setup before the form or any of
 * these helpers use that shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using DalnoLio;
using ZalsaNex;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using SmDefine;
using SelectTime = SmVoucherLib.SelectTime;


namespace INSOCTPNF
{
    class StartUp:StartUpTrans
    {
        /// <summary>
        /// Holds the load command built in Run, including its four filter parameters and the row
        /// count.
        /// </summary>
        public static SqlCommand TransFilterCmd;
        public static string M_User_name = string.Empty;
        public static string M_2DVT_CK = "0";
        public static string titleWindow = "";
        public static int M_bp_bh = 0;
        public static int M_so_lien = 0;
        public static int M_loc_nsd = 0;
        public static string M_CHK_TON_VT = string.Empty;
        public static int M_KM_CK = 0;
        public static int M_THUE_KM_CK = 0;
        public static string M_MUTI_TAX_HDDT = "";
        public static int M_GIA_TB_NT = 0;
        public static string tableList = "v_PH76;v_CT76";
        public static string M_CHK_DATE_YN = "";
        public static int M_AR_CK;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Both dates are set only when the date-range dialog in Run is confirmed; otherwise they
        /// stay null.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static bool HiddenFieldIsSetted = false;
        /// <summary>
        /// Becomes true only when M_TON_KHO13 is "1", M_2DVT_CK is "1" and M_TON_KHO13_2DVT is "2".
        /// </summary>
        public static bool IsUsingDefault2DVT = false;
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string M_TOOLTIP_CHECK_MST2 = string.Empty;
        /// <summary>
        /// EditCkFields compares these names with the part before the first ':' of each
        /// ';'-separated entry.
        /// </summary>
        private static string[] hiddenCkFields = { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "tk_ck", "ck" };
        private static string[] hiddenKmFields = { "km_ck", "tk_km_i" };
        /// <summary>
        /// Filled once by LoadDmkm and read by GetKm; it stays null until LoadDmkm runs.
        /// </summary>
        private static DataTable dmkm = null;
        /// <summary>
        /// The two loai_vt codes that IsReadOnlyByType and IsLoai7181 treat alike.
        /// </summary>
        public static readonly string[] list7181 = new[] { "71", "81" };

        /// <summary>
        /// Shows a message and returns early if the command or voucher definition is missing. Any
        /// exception is passed to ErrorLog.CatchMessage, so no form opens and nothing is rethrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "INSOCTPNF";
            try
            {
                StartupBase.Ma_ct = "PNF";
                filterId = "INSOCTPNF";
                var frm = new FrmINSOCTPNF();
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                DmctInfo = DataLoader.GetSqlFieldValue("dmct", "ma_ct", StartupBase.Ma_ct);
                M_CHK_HD_VAO = Convert.ToInt16(StartupBase.SysObj.GetOption("M_CHK_HD_VAO").ToString());
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1575, "Chưa khai báo command hoặc command ngầm định sai!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                else if (DmctInfo == null)
                {
                    ExMessageBox.Show(1580, "Chưa khai báo chứng từ hoặc chứng từ ngầm dịnh sai!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                //Filter 
                string authorRows = " AND 1=1";
                // A user without View permission sees only the rows whose user_id0 equals their
                // own user_id.
                if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, StartupBase.Menu_Id))
                    authorRows = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
                // The date range is asked for only when no record is being edited and
                // M_CHK_DATE_YN is "1". Cancelling the dialog ends Run without loading data. Both
                // dates go into the filter as yyyyMMdd strings.
                if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    var frmBCTime = new SelectTime() { LanguageID = "INSOCTPNFSelTime" };
                    frmBCTime.ShowDialog();
                    if (!frmBCTime.IsOK) return;
                    M_NGAY_BAT_DAU = (DateTime)frmBCTime.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)frmBCTime.M_NGAY_CT2;
                    authorRows += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }               

                //Lay cac thong so cua he thong
                M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
                M_ROUND = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND"));
                M_ROUND_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
                M_ROUND_GIA = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
                M_ROUND_GIA_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
                M_TOOLTIP_CHECK_MST = StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST").ToString().Trim();
                M_TOOLTIP_CHECK_MST2 = StartupBase.SysObj.GetSysVar2("M_TOOLTIP_CHECK_MST").ToString().Trim();
                StartupBase.M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
                M_THUE_KM_CK = Convert.ToInt32(StartupBase.SysObj.GetOption("M_THUE_KM_CK").ToString());
                M_2DVT_CK = StartupBase.SysObj.GetOption("M_2DVT_CK").ToString().Trim();
                M_MUTI_TAX_HDDT = StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();
                M_GIA_TB_NT = Convert.ToInt32(StartupBase.SysObj.GetOption("M_GIA_TB_NT").ToString());
                // All three option checks must pass before the default second-unit mode is
                // switched on.
                if (Sys.Option.M_TON_KHO13.Equals("1") && M_2DVT_CK.Equals("1"))
                    if (Sys.Option.M_TON_KHO13_2DVT.Equals("2"))
                        IsUsingDefault2DVT = true;
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();
                // The '|'-split positions matter: Run uses Process_Store[0], GetINSOCTPNF_PN uses
                // [11], DeleteVoucher uses [12], and CheckData uses Check_Valid_Store[8].
                Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
                // TryParse leaves 0 in the target when the column text is not a number.
                Int32.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
                Int32.TryParse(DmctInfo["so_lien"].ToString(), out M_so_lien);
                Int32.TryParse(DmctInfo["m_loc_nsd"].ToString(), out M_loc_nsd);
                Int32.TryParse(DmctInfo["m_bp_bh"].ToString(), out M_bp_bh);
                
                //Goi load du lieu
                string cmd = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                // A blank or missing first Process_Store entry makes the load fall back to
                // [LoadVoucher].
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    cmd = string.Format(cmd, Process_Store[0]);
                else cmd = string.Format(cmd, "[LoadVoucher]");
                TransFilterCmd = new SqlCommand(cmd);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartupBase.Ma_ct;
                // Listing filters by the unit code and editing filters by the given stt_rec, with
                // single quotes doubled in both. authorRows is appended either way. For example,
                // unit A with full rights gives "1=1 AND ma_dvcs = 'A' AND 1=1".
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'") + authorRows;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                // Listing asks for M_sl_ct0 records, while editing asks for exactly one.
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;

                DsTrans = DataProvider.FillCommand(TransFilterCmd);
                // Table 0 holds the headers and table 1 the detail lines, which are ordered by
                // their stt_rec0 line key.
                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

                // The extra columns are added before NewRow so that the blank row also gets them,
                // set to their default of 0.
                CreateColumnsKM();
                // The blank row has an empty stt_rec and the base currency, and it is inserted at
                // index 0 of Rows.
                DataRow newRow = DsTrans.Tables[0].NewRow();

                newRow["stt_rec"] = string.Empty;
                newRow["ma_nt"] = StartupBase.M_MA_NT0;
                DsTrans.Tables[0].Rows.InsertAt(newRow, 0);
                // Loads each dmPost row whose ma_ct contains this voucher code.
                tbStatus = DataProvider.FillCommand(new SqlCommand("Select * from dmPost where ma_ct like '%" + StartupBase.Ma_ct + "%'")).Tables[0];

                //Lay khai bao ten tren Lable

                string[] sArray = { };
                // The language option picks Vbrowse2 or Ebrowse2. The chosen text must hold at
                // least two '|'-separated parts, or indexing [1] throws and the exception is
                // logged.
                if (StartupBase.M_LAN.Trim().Equals("V"))
                    sArray = CommandInfo["Vbrowse2"].ToString().Split('|');
                else sArray = CommandInfo["Ebrowse2"].ToString().Split('|');
                if (sArray != null)
                {
                    stringBrowse1 = sArray[0];
                    stringBrowse2 = sArray[1];
                }

                // The title comes from bar for language V and from bar2 otherwise, passed through
                // SysFunc.Cat_Dau.
                frm.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                frm.StartUpMain = this;
                // ShowDialog blocks, so Run returns only after the form closes.
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }        

        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            try
            {
                string cmd = "DeleteVoucher";
                if (Process_Store != null && Process_Store.Length > 12)
                    cmd = Process_Store[12];

                if (cmd.ToLower().Contains("deletevoucher_ex"))
                    cmd = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", cmd);
                else
                    cmd = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", cmd);
                SqlCommand cmdSql = new SqlCommand(cmd);
                cmdSql.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartupBase.Ma_ct;
                cmdSql.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                cmdSql.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                Sql.ExcuteNonQuery(cmdSql);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Calls the GetRates scalar function with the date as yyyyMMdd. A database NULL gives 0,
        /// and so does any exception after it is logged.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object obj = Sql.ExcuteScalar(cmd);
                Decimal ty_gia_row = Convert.ToDecimal((obj.Equals(DBNull.Value) ? 0 : obj));
                return ty_gia_row;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return Decimal.Zero;
        }

        /// <summary>
        /// Passes the currency, a yyyyMMdd date, the rate and the current user to SetRates. It
        /// returns what Sql.ExcuteNonQuery returns, or 0 after a logged exception.
        /// </summary>
        public static int UpdateRates(string _ma_nt, DateTime _ngay, decimal _ty_gia)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[SetRates] @ma_nt,@ngay_ct,@ty_gia,@user_id");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = _ty_gia;
                cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = M_User_Id;
                int result = Sql.ExcuteNonQuery(cmd);                
                return result;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Status and stt_rec come from the first row of the header DefaultView, so the result
        /// depends on that view's current filter and sort. The procedure is Check_Valid_Store[8],
        /// with [SOCTPNF-CheckData] as fallback.
        /// </summary>
        public static DataSet CheckData()
        {
            string sq1 = "exec [dbo].{0} @status, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
                sq1 = string.Format(sq1, Check_Valid_Store[8]);
            else sq1 = string.Format(sq1, "[SOCTPNF-CheckData]");
            SqlCommand cmd = new SqlCommand(sq1);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            DataSet check_result = Sql.ExcuteReader(cmd);
            return check_result;
        }

        /// <summary>
        /// Narrows both the header and detail views to one stt_rec and orders the details by
        /// stt_rec0. The value is put into the filter expression unchanged.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// Each dmnt row is returned with two added columns: the base currency as ma_nt0 and the
        /// M_READ_NUM option as read_num_type. Any old TableNTInfo is removed first, because adding
        /// a second table with that name would throw.
        /// </summary>
        public static void GetDmnt()
        {
            SqlCommand cmd_dmnt = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd_dmnt.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd_dmnt.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dmnt = Sql.ExcuteReader(cmd_dmnt).Tables[0].Copy();
            dmnt.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                DsTrans.Tables.Remove("TableNTInfo");
            DsTrans.Tables.Add(dmnt);
        }

        /// <summary>
        /// Returns true only when the procedure's scalar is exactly 1. The (int) cast requires the
        /// scalar to be an integer.
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand cmd = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            cmd.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            cmd.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            cmd.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            int result = (int)Sql.ExcuteScalar(cmd);
            if (result == 1) return true;
            else return false;
        }

        /// <summary>
        /// Runs Process_Store[11], or [INSOCTPNF-PN] as fallback, and returns a copy of its first
        /// result table.
        /// </summary>
        public static DataTable GetINSOCTPNF_PN(string ma_vt, string ma_kho, string ma_kh, string ngay_ct, string ma_lot)
        {
            string cmd = "Exec {0} @ma_vt, @ma_kho, @ma_kh, @ngay_ct, @ma_lot;";
            if (Process_Store != null && Process_Store.Length > 11)
                cmd = string.Format(cmd, Process_Store[11]);
            else cmd = string.Format(cmd, "[INSOCTPNF-PN]");
            SqlCommand command = new SqlCommand(cmd);
            command.Parameters.Add("@ma_vt", SqlDbType.Char, 16).Value = ma_vt;
            command.Parameters.Add("@ma_kho", SqlDbType.Char, 8).Value = ma_kho;
            command.Parameters.Add("@ma_kh", SqlDbType.VarChar, 50).Value = ma_kh;
            command.Parameters.Add("@ngay_ct", SqlDbType.Char, 8).Value = ngay_ct;
            command.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
            DataTable result = Sql.ExcuteReader(command).Tables[0].Copy();
            return result;
        }

        /// <summary>
        /// Adds t_sl_km, tien_tc_nt and tien_tc as decimal columns defaulting to 0. Calling it
        /// again on the same table throws, because the column names already exist.
        /// </summary>
        private void CreateColumnsKM()
        {
            DataColumn dc = new DataColumn("t_sl_km", typeof(decimal));
            dc.DefaultValue = 0;
            DsTrans.Tables[0].Columns.Add(dc);
            dc = new DataColumn("tien_tc_nt", typeof(decimal));
            dc.DefaultValue = 0;
            DsTrans.Tables[0].Columns.Add(dc);
            dc = new DataColumn("tien_tc", typeof(decimal));
            dc.DefaultValue = 0;
            DsTrans.Tables[0].Columns.Add(dc);
        }

        /// <summary>
        /// Adds ":IV" to each entry whose first ':' part is a name in hiddenCkFields. For example,
        /// "ck:A;ma_vt:B" becomes "ck:A:IV;ma_vt:B". Empty entries are kept, so a trailing ';'
        /// survives.
        /// </summary>
        public static string EditCkFields(string values)
        {
            var fields = values.Split(';').ToArray();
            fields = fields.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenCkFields.Any(a => a == properties[0]))
                    return x + ":IV";
                else return x;
            }).ToArray();
            return string.Join(";", fields);
        }

        /// <summary>
        /// Works like EditCkFields but checks against hiddenKmFields, so "km_ck:X" becomes
        /// "km_ck:X:IV".
        /// </summary>
        public static string EditKmFields(string values)
        {
            var fields = values.Split(';').ToArray();
            fields = fields.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenKmFields.Any(a => a == properties[0]))
                    return x + ":IV";
                else return x;
            }).ToArray();
            return string.Join(";", fields);
        }

        /// <summary>
        /// Loads dmkm only once, so later calls return without querying and do not pick up changed
        /// rows.
        /// </summary>
        public static void LoadDmkm()
        {
            if (dmkm != null) return;
            SqlCommand cmd = new SqlCommand("Select * from dmkm");
            DataSet data = Sql.ExcuteReader(cmd);
            dmkm = data.Tables[0];
        }

        /// <summary>
        /// LoadDmkm must run first. ma_km is trimmed but km is not, and null is returned when
        /// nothing matches.
        /// </summary>
        public static DataRow GetKm(string km)
        {            
            return dmkm.AsEnumerable().FirstOrDefault(x => x["ma_km"].ToString().Trim() == km);
        }

        /// <summary>
        /// For the listed money, price, account and warehouse fields, the field is read-only when
        /// loai_vt is 71 or 81. Every other field is read-only only for 81. For example, ("gia",
        /// "71") gives true and ("ma_vt", "71") gives false.
        /// </summary>
        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            switch (field)
            {
                case "tien":
                case "tien_nt":
                case "gia":
                case "gia_nt":
                case "tk_gv":
                case "tk_km_i":
                case "ma_kho_i":
                    return list7181.Any(a => a == loai_vt);                    
            }
            return loai_vt == "81";
        }

        /// <summary>
        /// Type 71 allows editing the item name only when sua_ten_vt is "1", type 81 always allows
        /// it, and every other type blocks it.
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

        public static bool IsLoai7181(string loai_vt)
        {
            return list7181.Any(a => a == loai_vt);
        }

        /// <summary>
        /// Copies the dataset and carries the header view filter over to the copy. It then replaces
        /// the copy's table1 with the first table from Get_InLTCT. That table is taken out of its
        /// own result set first, because a DataTable can belong to only one DataSet. The copy must
        /// already contain a table named table1.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            var dsresult = dssrc.Copy();
            dsresult.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter; // set filter
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartupBase.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            var result = Sql.ExcuteReader(cmd);
            DataTable tableresult = result.Tables[0];
            tableresult.TableName = "table1";
            result.Tables.Remove(tableresult);
            dsresult.Tables.Remove(dsresult.Tables["table1"]);
            dsresult.Tables.Add(tableresult);
            return dsresult;
        }

        /// <summary>
        /// Joins the trimmed, non-empty stt_rec values of the table named "table" with commas. For
        /// example, "A ", "" and "B" give "A,B", and no rows give an empty string.
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string sttlist = "";
            DataTable dt = ds.Tables["table"];
            sttlist = string.Join(",", dt.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString().Trim())
                .Where(x => x != "").ToArray());
            return sttlist;
        }
    }
}
