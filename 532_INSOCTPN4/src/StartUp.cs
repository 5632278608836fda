/*
 * Opens the entry form for voucher code "PNF" and provides the static helpers that form calls. Run
 * reads system options and the voucher's dmct row, then builds a filtered call to the load
 * procedure and fills DsTrans: table 0 holds headers and table 1 holds details. It inserts a blank
 * header row, picks the browse layouts and shows FrmINSOCTPN4 modally. The helpers run procedures
 * whose names come from positions in Process_Store or Check_Valid_Store, falling back to fixed
 * names when a list is too short. They also narrow or refresh the loaded views, assemble print
 * datasets, and decide which grid fields are hidden or read-only. Everything is shared through
 * static fields, so helpers that touch DsTrans, DmctInfo or the store lists depend on Run having
 * filled them first.
 */
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SelectTime = SmVoucherLib.SelectTime;
using SmReport4;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace INSOCTPN4
{
    class StartUp : StartUpTrans
    {
        #region Main

        /// <summary>
        /// Built in Run with the voucher code and filter parameters; being static, it stays
        /// reachable after Run returns.
        /// </summary>
        public static SqlCommand TransFilterCmd;
        public static int M_AR_CK;
        /// <summary>
        /// Set in Run from the system variable M_NGAY_KY1.
        /// </summary>
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// This and M_NGAY_KET_THUC are set only when the date-range dialog in Run is shown and
        /// confirmed; otherwise they keep their earlier value, null at start.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        public static string M_MA_THUE;
        public static string M_PHONE;
        public static DataRow qsResult;

        /* sau khi trừ đi 2 tham số cơ bản là ma_ct, PhFilter, có thể có thêm 3 tham số khác trên sp load gồm: CtFilter, GtFilter, sl_ct
         -- CtFilter: điều kiện filter ở view detail (table 1)
         -- GtFilter: điều kiện filter ở global (table 2)
         -- sl_ct: số lượng chứng từ được load theo trong store, -1 là load hết
         => cần khai báo đủ cả 5 để gán vào cuối tên store trên dmctsd4, VD: load1 100 1=1 1=1 => 1=1|1=1|100 */
        public override void Run()
        {
            StartupBase.Namespace = "INSOCTPN4";
            try
            {
                // The voucher code is sent as @ma_ct or @cMa_ct to the load, check and delete
                // procedures, and the dmct row two statements below is looked up by it.
                StartupBase.Ma_ct = "PNF";

                filterId = "SOCTPNF";

                // The form is created before the configuration checks, but if either lookup fails
                // Run returns and it is never shown.
                FrmINSOCTPN4 fSOCT = new FrmINSOCTPN4();

                CommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);

                DmctInfo = DataLoader.GetSqlFieldValue("dmct", "ma_ct", StartupBase.Ma_ct);

                M_CHK_HD_VAO = Convert.ToInt16(StartupBase.SysObj.GetOption("M_CHK_HD_VAO").ToString());
                // Checked in order, command first and voucher second; each failure shows its
                // message and leaves Run without loading any data.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1575, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (DmctInfo == null)
                {
                    ExMessageBox.Show(1580, "Chưa khai báo chứng từ hoặc chứng từ ngầm dịnh sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //Filter cho user
                string UserFilter = " AND 1=1";
                // Users without Add permission on this menu see only vouchers whose user_id0
                // equals their own user_id. Everyone else gets the no-op " AND 1=1", so later
                // appends still form a valid condition.
                if (!SysFunc.CheckPermission(ActionTask.Add, StartupBase.Menu_Id))
                    UserFilter = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

                //Hàm kiểm tra filter theo ngày hạch toán.
                M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
                // The date range is asked for only when creating (Editing_Stt_Rec empty) and the
                // option is "1"; cancelling the dialog ends Run before anything is loaded.
                if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    SelectTime tim = new SelectTime();
                    tim.ShowDialog();
                    if (!tim.IsOK)
                        return;
                    M_NGAY_BAT_DAU = (DateTime)tim.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)tim.M_NGAY_CT2;
                    // Adds a condition such as " AND ngay_ct BETWEEN 'yyyyMMdd' AND 'yyyyMMdd'" to
                    // UserFilter, which later becomes the tail of @PhFilter.
                    UserFilter += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }

                M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
                M_ROUND = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND"));
                M_ROUND_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
                M_ROUND_GIA = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
                M_ROUND_GIA_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
                M_LIMIT_HDDT_CT = Convert.ToInt32(Sys.Option["M_LIMIT_HDDT_CT"]);
                StartupBase.M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();

                //20/11/2019 - 2vdvt
                M_THUE_KM_CK = Convert.ToInt32(StartupBase.SysObj.GetOption("M_THUE_KM_CK").ToString());
                M_2DVT_CK = StartupBase.SysObj.GetOption("M_2DVT_CK").ToString().Trim();
                M_MUTI_TAX_HDDT = StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();
                M_GIA_TB_NT = Convert.ToInt32(StartupBase.SysObj.GetOption("M_GIA_TB_NT").ToString());
                M_MA_THUE = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                // IsUsingDefault2DVT becomes true only when M_TON_KHO13 is not "0", M_2DVT_CK is
                // "1" and M_TON_KHO13_2DVT is "2". Otherwise the static keeps whatever value it
                // already had.
                if (!Sys.Option.M_TON_KHO13.Equals("0") && M_2DVT_CK.Equals("1"))
                    if (Sys.Option.M_TON_KHO13_2DVT.Equals("2")) IsUsingDefault2DVT = true;
                M_PHONE = StartupBase.SysObj.GetOption("M_PHONE").ToString();

                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString().Trim();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString().Trim();
                //11 - 10 - 2019 - Sửa theo logic HDDT
                SqlCommand hddtCmd = new SqlCommand("SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn WHERE a.ma_dvcs = @ma_dvcs");
                hddtCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
                DataSet ds = Sql.ExcuteReader(hddtCmd);
                if (ds.Tables[0].Rows.Count > 0)
                    NCC_DV_HDDT = ds.Tables[0].Rows[0][0].ToString().Trim();

                // 0: giá phát hành KB, 1: giá phát hành FC
                M_RELEASED_FC = StartupBase.SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
                // An empty option is treated as "0".
                if (M_RELEASED_FC.Equals(string.Empty)) M_RELEASED_FC = "0";


                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();
                // The three store lists are '|'-separated. Later code reads them by position:
                // Process_Store[0] for loading, [11] for the item lookup, [12] for deleting, and
                // Check_Valid_Store[8] for checking.
                Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                // lấy store lưu trữ từ DMCTSD
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');

                // TryParse leaves the target at 0 when the dmct value is not an integer.
                Int32.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
                Int32.TryParse(DmctInfo["so_lien"].ToString(), out M_so_lien);
                Int32.TryParse(DmctInfo["m_loc_nsd"].ToString(), out M_loc_nsd);
                Int32.TryParse(DmctInfo["m_bp_bh"].ToString(), out M_bp_bh);
                // {0} is replaced by the load procedure name. For example, Process_Store starting
                // with "load1" gives "exec load1 @ma_ct, @PhFilter, ...", and an empty first entry
                // falls back to [LoadVoucher].
                string generateTransFilterStr = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct,@have_hddt";
                // Nếu store chưa có, okm định store đã có, khi có store mới cần tham khảo Process_Store[0] để sửa tên.
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    generateTransFilterStr = string.Format(generateTransFilterStr, Process_Store[0]);
                else
                    generateTransFilterStr = string.Format(generateTransFilterStr, "[LoadVoucher]");

                TransFilterCmd = new SqlCommand(generateTransFilterStr);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartupBase.Ma_ct;
                // When creating, the filter is "1=1 AND ma_dvcs = '<unit>'" plus UserFilter; when
                // editing it is "stt_rec = '<id>'" plus UserFilter. For example, editing without
                // Add permission gives "stt_rec = '<id>' AND user_id0 = <user>".
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'"
                                                                                                                                  : "stt_rec = '" + Editing_Stt_Rec + "'") + UserFilter;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                //Editing_Stt_Rec.Equals(string.Empty) => Thêm mới, Editing_Stt_Rec có giá trị => Sửa/ xem.
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;
                TransFilterCmd.Parameters.Add("@have_hddt", SqlDbType.Bit).Value = true;

                // The rest of the code expects table 0 to hold voucher headers and table 1 the
                // detail lines, linked by stt_rec.
                DsTrans = DataProvider.FillCommand(TransFilterCmd);

                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

                // The extra columns are added before the placeholder row is created, so that row
                // and every loaded row start with 0 in them.
                CreateColumnsKM();

                // A placeholder header with empty stt_rec and the base currency is inserted at
                // physical position 0; DataFilter with an empty id selects it.
                DataRow r = DsTrans.Tables[0].NewRow();
                r["stt_rec"] = string.Empty;
                r["ma_nt"] = StartupBase.M_MA_NT0;
                DsTrans.Tables[0].Rows.InsertAt(r, 0);

                // Loads every dmPost row whose ma_ct contains the voucher code (LIKE '%' + code +
                // '%') into tbStatus.
                SqlCommand statusCmd = new SqlCommand("Select * from dmPost where ma_ct like '%' + @ma_ct + '%'");
                statusCmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                tbStatus = DataProvider.FillCommand(statusCmd).Tables[0];

                // Cap nhat thong tin xuat Cchieu Barcode
                string[] ht = null;
                // The Vietnamese language setting reads Vbrowse2 and any other language reads
                // Ebrowse2. The '|'-separated value yields four layouts, and an empty column
                // leaves ht null so the four browse strings keep their earlier values.
                if (StartupBase.M_LAN.Trim().Equals("V"))
                {
                    if (CommandInfo["Vbrowse2"].ToString().Trim() != "")
                        ht = CommandInfo["Vbrowse2"].ToString().Split('|');
                }
                else
                {
                    if (CommandInfo["Ebrowse2"].ToString().Trim() != "")
                        ht = CommandInfo["Ebrowse2"].ToString().Split('|');
                }

                if (ht != null)
                {
                    stringBrowse1 = ht[0];
                    stringBrowse2 = ht[1];
                    stringBrowse3 = ht[2];
                    //29/11/2019 - Tùy sửa HDDT hay lập HDDT
                    if (Sys.Option.M_SD_HDDT.Trim().Equals("0"))
                        stringBrowse3 = EditHddtFields(stringBrowse3);

                    stringBrowse4 = ht[3];
                }

                fSOCT.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // StartUpMain must be set before ShowDialog, which blocks until the form closes.
                fSOCT.StartUpMain = this;
                fSOCT.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure in Run is logged here instead of being rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region Local Store

        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            try
            {
                string exStr = "DeleteVoucher";
                if (Process_Store != null && Process_Store.Length > 12)
                {
                    exStr = Process_Store[12];
                }

                if (exStr.ToLower().Contains("deletevoucher_ex"))
                {
                    exStr = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", exStr);
                }
                else
                {
                    exStr = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", exStr);
                }
                SqlCommand cmd = new SqlCommand(exStr);
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartupBase.Ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /*
         * mode = 1: phiếu mới
         * mode = 2: phiếu hủy cập nhật
         * mode = 3: Lưu và cập nhật
         */
        public static DataSet CheckData(int mode)
        {
            // Uses Check_Valid_Store[8] when the list has at least 9 entries, otherwise
            // [SOCTPNF-CheckData]. Status and stt_rec come from the first row of the header view,
            // so DataFilter should have narrowed that view to the voucher being checked.
            // Exceptions reach the caller.
            string exStr = "exec [dbo].{0} @status, @stt_rec, @mode;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
            {
                exStr = string.Format(exStr, Check_Valid_Store[8]);
            }
            else
            {
                exStr = string.Format(exStr, "[SOCTPNF-CheckData]");
            }

            SqlCommand cmd = new SqlCommand(exStr);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            cmd.Parameters.Add("@mode", SqlDbType.Int).Value = mode;

            return Sql.ExcuteReader(cmd);
        }

        /// <summary>
        /// Narrows the header and detail views to one stt_rec and sorts the details by stt_rec0;
        /// DataFilter("") selects the blank placeholder header added in Run.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// Reads the currency table with the base currency and the M_READ_NUM option as extra
        /// columns. The table is detached from its DataSet because a DataTable can belong to only
        /// one set. Any TableNTInfo already in DsTrans is removed, but the new table is only
        /// returned and never added there.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");

            DataSet dsNT = Sql.ExcuteReader(cmd);
            DataTable dtNT = dsNT.Tables[0];
            dsNT.Tables.Remove(dtNT);
            dtNT.TableName = "TableNTInfo";

            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                DsTrans.Tables.Remove("TableNTInfo");

            return dtNT;
        }

        /// <summary>
        /// Returns true only when the procedure's scalar is exactly 1; 0 or any larger count gives
        /// false.
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand cmd = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            cmd.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            cmd.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            cmd.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            int numRows = (int)Sql.ExcuteScalar(cmd);
            if (numRows == 1)
                return true;
            else return false;


        }

        /// <summary>
        /// Uses Process_Store[11] when the list has at least 12 entries, otherwise [SOCTPNF-PN].
        /// The result is copied so the returned table is not tied to the reader's DataSet.
        /// </summary>
        public static DataTable GetINSOCTPN4_PN(string ma_vt, string ma_kho, string ma_kh, string ngay_ct, string ma_lot)
        {
            //2022-12-22 - Thêm ma_lot
            string exStr = "Exec {0} @ma_vt, @ma_kho, @ma_kh, @ngay_ct, @ma_lot;";
            if (Process_Store != null && Process_Store.Length > 11)
            {
                exStr = string.Format(exStr, Process_Store[11]);
            }
            else
            {
                exStr = string.Format(exStr, "[SOCTPNF-PN]");
            }
            SqlCommand cmd = new SqlCommand(exStr);
            cmd.Parameters.Add("@ma_vt", SqlDbType.Char, 16).Value = ma_vt;
            cmd.Parameters.Add("@ma_kho", SqlDbType.Char, 8).Value = ma_kho;
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar, 50).Value = ma_kh;
            cmd.Parameters.Add("@ngay_ct", SqlDbType.Char, 8).Value = ngay_ct;
            cmd.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;

            DataTable dt = Sql.ExcuteReader(cmd).Tables[0].Copy();
            return dt;
        }

        #endregion

        #region Local Function

        /// <summary>
        /// Adds three decimal columns with default 0 to the header table. Calling it a second time
        /// on the same table would throw, because the names already exist.
        /// </summary>
        private void CreateColumnsKM()
        {
            DataColumn c = new DataColumn("t_sl_km", typeof(decimal));
            c.DefaultValue = 0;
            DsTrans.Tables[0].Columns.Add(c);

            c = new DataColumn("tien_tc_nt", typeof(decimal));
            c.DefaultValue = 0;
            DsTrans.Tables[0].Columns.Add(c);

            c = new DataColumn("tien_tc", typeof(decimal));
            c.DefaultValue = 0;
            DsTrans.Tables[0].Columns.Add(c);
        }

        /// <summary>
        /// Treats values as ';'-separated entries whose text before the first ':' is a field name,
        /// and appends ":IV" to entries named in hiddenCkFields. For example, "ck:10;ma_vt:20"
        /// becomes "ck:10:IV;ma_vt:20". Empty entries stay as they are, so the join restores every
        /// separator.
        /// </summary>
        public static string EditCkFields(string values)
        {
            var split = values.Split(';').ToArray();
            split = split.Select(x =>
            {
                if (x == null || x == "")
                    return x;
                var properties = x.Split(':');
                if (hiddenCkFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", split);
        }

        /// <summary>
        /// Same transformation as EditCkFields but with hiddenKmFields; "km_ck:5;so_luong:8"
        /// becomes "km_ck:5:IV;so_luong:8".
        /// </summary>
        public static string EditKmFields(string values)
        {
            var split = values.Split(';').ToArray();
            split = split.Select(x =>
            {
                if (x == null || x == "")
                    return x;
                var properties = x.Split(':');
                if (hiddenKmFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", split);
        }

        /// <summary>
        /// Reads dmkm once and caches it for the process; later calls return at once even if the
        /// table has changed. GetKm depends on this having run.
        /// </summary>
        public static void LoadDmkm()
        {
            if (dmkm != null)
                return;
            SqlCommand cmd = new SqlCommand("Select * from dmkm");
            DataSet ds = Sql.ExcuteReader(cmd);
            dmkm = ds.Tables[0];
        }


        /// <summary>
        /// Compares the trimmed ma_km with km as given (km is not trimmed) and returns the first
        /// match, or null when none matches.
        /// </summary>
        public static DataRow GetKm(string km)
        {
            return dmkm.AsEnumerable().FirstOrDefault(x => x["ma_km"].ToString().Trim() == km);
        }

        /// <summary>
        /// The listed price, amount, account and warehouse fields are read-only for types "71" and
        /// "81"; every other field is read-only only for "81". For example, ("gia","71") gives true
        /// and ("so_luong","71") gives false.
        /// </summary>
        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            switch (field)
            {
                case "gia_nt":
                case "gia":
                case "tien_nt":
                case "tien":
                case "tk_km_i":
                case "tk_gv":
                case "ma_kho_i":
                    return list7181.Any(a => a == loai_vt);
                default:
                    return loai_vt == "81";
            }
        }

        /// <summary>
        /// Type "71" allows renaming only when sua_ten_vt is "1", "81" always allows it, and any
        /// other type keeps the name read-only.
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

            return list7181.Any(a => a == loai_vt);
        }


        /// <summary>
        /// DataSet.Copy does not carry DefaultView settings, so the header RowFilter is copied by
        /// hand. The procedure's first table is detached from its own set so it can replace any
        /// existing table1 in the copy.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet result = dssrc.Copy();
            result.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

            SqlCommand cm = new SqlCommand("Get_InLTCT");
            cm.CommandType = CommandType.StoredProcedure;
            cm.Parameters.Add(new SqlParameter("@ma_ct", StartupBase.Ma_ct));
            cm.Parameters.Add(new SqlParameter("@sttList", sttlist));

            DataSet _dscheck = Sql.ExcuteReader(cm);
            DataTable _itable1 = _dscheck.Tables[0];
            _itable1.TableName = "table1";
            _dscheck.Tables.Remove(_itable1);
            if (result.Tables.Contains("table1"))
                result.Tables.Remove(result.Tables["table1"]);
            result.Tables.Add(_itable1);
            return result;
        }

        /// <summary>
        /// Takes the table named "Table", otherwise "table", and joins its trimmed, non-empty
        /// stt_rec values with commas. Rows "A1 ", "" and "B2" give "A1,B2", so the blank
        /// placeholder header is left out.
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string listStt = "";
            DataTable temp = ds.Tables[ds.Tables.Contains("Table") ? "Table" : "table"];
            listStt = string.Join(",", temp.Rows.Cast<DataRow>()
                .Select(x => x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
            return listStt;
        }

        /// <summary>
        /// Reads header fields from the table named in DmctInfo["m_phdbf"] and writes them into the
        /// first row of the header view. The caller should have narrowed that view to _stt_rec with
        /// DataFilter. If no row is found nothing changes, and a null id is sent as DBNull.
        /// </summary>
        public static void refresh(string _stt_rec)
        {
            SqlCommand cmd = new SqlCommand("SELECT so_ct,ngay_ct,ngay_lct,mau_hddt,sd_hddt_yn,so_seri_hddt,so_ct_hddt,tinh_trang_hddt,sl_in,[status] FROM " + DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = (object)_stt_rec ?? DBNull.Value;
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count != 0)
            {
                DataRowView drv = DsTrans.Tables[0].DefaultView[0];
                DataRowView drv1 = dt.DefaultView[0];
                drv.BeginEdit();
                drv["so_ct"] = drv1["so_ct"].ToString();
                drv["ngay_ct"] = drv1["ngay_ct"].ToString();
                drv["ngay_lct"] = drv1["ngay_lct"].ToString();
                drv["mau_hddt"] = drv1["mau_hddt"].ToString();
                drv["sd_hddt_yn"] = drv1["sd_hddt_yn"].ToString();
                drv["so_seri_hddt"] = drv1["so_seri_hddt"].ToString();
                drv["so_ct_hddt"] = drv1["so_ct_hddt"].ToString();
                drv["tinh_trang_hddt"] = drv1["tinh_trang_hddt"].ToString();
                drv["sl_in"] = drv1["sl_in"].ToString(); ;
                drv["status"] = drv1["status"].ToString();
                drv.EndEdit();
            }
        }

        public static string M_User_name = string.Empty;
        /// <summary>
        /// Read from the database field length of so_ct on first use, then cached in _so_ct_length
        /// for the rest of the process.
        /// </summary>
        internal static int So_ct_length
        {
            get
            {
                if (_so_ct_length != null)
                    return _so_ct_length.Value;
                _so_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
                return _so_ct_length.Value;
            }
        }

        /// <summary>
        /// Null or DBNull gives "". Otherwise the value is trimmed and left-padded with spaces, so
        /// ("12", 5) gives "   12"; text already longer than length is returned trimmed but not
        /// cut.
        /// </summary>
        internal static string PadLeft(object str, int length)
        {
            if (str == null || str == DBNull.Value)
                return "";
            return str.ToString().Trim().PadLeft(length, ' ');
        }

        /// <summary>
        /// Stays "0" until Run reads the M_2DVT_CK option.
        /// </summary>
        public static string M_2DVT_CK = "0";
        #region Field - 05/10/2019
        public static string titleWindow = string.Empty;
        //PhieuNX
        public static int M_bp_bh = 0;
        public static int M_so_lien = 0;
        public static int M_loc_nsd = 0;
        public static string M_CHK_TON_VT = string.Empty;
        //19/11/2019
        public static int M_KM_CK = 0;
        // Dem thue hang KM
        public static int M_THUE_KM_CK = 0;
        public static string M_MUTI_TAX_HDDT = "";
        // Tinh gia theo tb theo ngoai te
        public static int M_GIA_TB_NT = 0;
        // 28.04.2020 - FC phát hành
        public static string M_RELEASED_FC = string.Empty;
        public static string tableList = "v_PH76;v_CT76";
        #endregion

        public static string M_CHK_DATE_YN = "";

        #region Barcode

        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static string stringBrowse3 = "";
        public static string stringBrowse4 = "";

        #endregion

        public static bool HiddenFieldIsSetted = false;
        public static bool IsUsingDefault2DVT = false;

        public static DataSet GetHdb(string filter, string ma_ct)
        {
            SqlCommand cmd = new SqlCommand("exec [SOCTPN4-LoadHD] @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
            cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            cmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;

            DataSet ds = DataProvider.FillCommand(cmd);

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {

                if (ds.Tables[0].Rows[i]["ma_nt"].ToString().Trim().ToUpper().Equals(StartupBase.M_MA_NT0))
                {
                    DataRow[] dr = ds.Tables[1].Select("stt_rec LIKE '" + ds.Tables[0].Rows[i]["stt_rec"].ToString() + "'");
                }
            }

            return ds;
        }

        /// <summary>
        /// Same transformation as EditCkFields but with hiddenHddtFields; only entries named
        /// so_ct_hddt get ":IV".
        /// </summary>
        public static string EditHddtFields(string values)
        {
            var split = values.Split(';').ToArray();
            split = split.Select(x =>
            {
                if (x == null || x == "")
                    return x;
                var properties = x.Split(':');
                if (hiddenHddtFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", split);
        }

        /// <summary>
        /// Unlike the parameterless overload, this one adds a copy of the currency table to _ds,
        /// replacing any TableNTInfo already there.
        /// </summary>
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");

            DataTable dtNT = Sql.ExcuteReader(cmd).Tables[0].Copy();
            dtNT.TableName = "TableNTInfo";

            if (_ds.Tables.IndexOf("TableNTInfo") >= 0)
                _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dtNT);
        }

        /// <summary>
        /// Characters 1 to 3 of stt_rec (zero-based) choose the table: "XPNF0000001" gives "PNF"
        /// and reads ph76, and any other code reads ph81. An id shorter than 4 characters makes
        /// Substring throw.
        /// </summary>
        public static DataTable getInforHddt(string stt_rec)
        {
            string ph = stt_rec.Substring(1, 3);
            string file = "ph81";
            if (ph.ToUpper().Equals("PNF"))
                file = "ph76";
            SqlCommand cmd = new SqlCommand("select ngay_ct, so_ct_hddt, mau_hddt,so_seri_hddt from " + file + " where stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

            return Sql.ExcuteReader(cmd).Tables[0];
        }

        /// <summary>
        /// The copy gets a fresh TableNTInfo from GetDmnt, which also removes TableNTInfo from
        /// DsTrans. Any old table1 is then replaced by a copy of the first table from InPhieuhtLT.
        /// </summary>
        public static DataSet GetDsSourceHTLT(DataSet dssrc, string sttlist)
        {
            DataSet result = dssrc.Copy();
            if (result.Tables.Contains("TableNTInfo"))
                result.Tables.Remove("TableNTInfo");
            result.Tables.Add(GetDmnt());
            SqlCommand cm = new SqlCommand("InPhieuhtLT");
            cm.CommandType = CommandType.StoredProcedure;
            cm.Parameters.Add(new SqlParameter("@sttList", sttlist));

            DataSet _dscheck = Sql.ExcuteReader(cm);
            DataTable _itable1 = _dscheck.Tables[0].Copy();
            _itable1.TableName = "table1";
            if (result.Tables.Contains("table1"))
                result.Tables.Remove(result.Tables["table1"]);
            result.Tables.Add(_itable1);
            return result;
        }

        /// <summary>
        /// Returns the InPhieuht result for one voucher with TableNTInfo appended; calling GetDmnt
        /// here also removes TableNTInfo from DsTrans.
        /// </summary>
        public static DataSet GetPhieuht(string stt_rec)
        {
            string exStr = "InPhieuht";
            SqlCommand cmd = new SqlCommand(exStr);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);
            ds.Tables.Add(GetDmnt());
            return ds;

        }


        #endregion
        #region Local Var
        /// <summary>
        /// These lists feed EditCkFields, EditKmFields and EditHddtFields; a name matches only when
        /// it is exactly equal, letter case included.
        /// </summary>
        private static string[] hiddenCkFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "tk_ck", "ck" };
        private static string[] hiddenKmFields = new string[] { "km_ck", "tk_km_i" };
        private static string[] hiddenHddtFields = new string[] { "so_ct_hddt" };

        /// <summary>
        /// Null until So_ct_length first reads the field length.
        /// </summary>
        private static int? _so_ct_length = null;

        /// <summary>
        /// Null until LoadDmkm runs, and after that never reloaded.
        /// </summary>
        private static DataTable dmkm = null;
        public static int M_LIMIT_HDDT_CT = 0;
        /// <summary>
        /// Công ty, Dịch vụ phát hành hóa đơn
        /// </summary>
        public static string NCC_DV_HDDT = "";
        /// <summary>
        /// This and M_IP_TIEN_NT are read from options of the same names in Run and stored trimmed.
        /// </summary>
        public static string M_IP_TIEN = string.Empty;


        public static string M_IP_TIEN_NT = string.Empty;
        #endregion
    }
}
