/*
 * Sets up and opens the voucher form for document code "PNB", and provides static helpers that the
 * form works with. Run checks the command and document-type configuration, builds a master filter,
 * reads the stored-procedure lists from dmct, fills DsTrans with master, detail and third tables
 * from a configurable load procedure, adds a blank master row, and shows FrmPoctpnb modally.
 * DataFilter, CheckData, DeleteVoucher and GetDhm2 depend on DsTrans, Process_Store or
 * Check_Valid_Store, so Run has to have filled them first. Other helpers mark entries in
 * field-spec strings with ":IV", decide read-only rules from loai_vt, and build the data for
 * printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using SmVcLib4;
using DalnoLio;
using ZalsaNex;
using SmWeb;
using SmReport4;
using LorlaNor;
using SmErrorLib;
namespace POCTPNB
{
    /// <summary>
    /// startup class, Chạy Form
    /// </summary>
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Stored Procedure cho việc Load Master và Detail
        /// </summary>
        public static SqlCommand TransFilterCmd;
        /// <summary>
        /// Tiêu đề của Form
        /// </summary>
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Mã ngoại tệ khai báo trong Sys.Option
        /// </summary>
        public static string M_ma_nt = string.Empty;
        /// <summary>
        /// Set only in Run, from the SelectTime dialog, when M_CHK_DATE_YN is "1". Otherwise both
        /// stay null.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        /// <summary>
        /// / Chiết khấu Áp theo hóa đơn
        /// </summary>
        public static int M_AP_CK = 0; //0 diễn giải, 1 hóa đơn
        /// <summary>
        /// Run overwrites this from the dmct column m_loc_nsd. int.TryParse sets it to 0 when the
        /// text is not a number.
        /// </summary>
        public static int M_loc_nsd = 0;
        /// <summary>
        /// Thông tin cột có màu
        /// </summary>
        public static int M_MA_MS = 0; //0.Không 1.Màu 2.Kích cỡ 3.Màu&&Kích cỡ[01 chữ số]
        /// <summary>
        /// Cache for Ds_tk_kt. It is null until the first read, and setting it back to null makes
        /// the next read parse the option again.
        /// </summary>
        public static string[] _ds_tk_kt = null;
        public static string[] Ds_tk_kt
        {
            // Parses M_TK_TK_VT once: it splits on commas and trims each part, so "156, 331" gives
            // ["156","331"]. Later changes to the option are not picked up while the cache is set.
            get 
            {
                if (_ds_tk_kt != null)
                    return _ds_tk_kt;
                _ds_tk_kt = Sys.Option.M_TK_TK_VT.Split(',').Select(x => x.Trim()).ToArray();
                return _ds_tk_kt;
            }
        }
        public static int M_SD_THUE_DB = 0;
        public static int M_SD_THUE_BVMT = 0;
        public static string tableList = "v_ph72;v_ct72;v_ct72gt";
        /// <summary>
        /// Run fills stringBrowse1 and stringBrowse2 with the first two '|'-separated parts of
        /// Vbrowse2, or of Ebrowse2 when the language is not "V".
        /// </summary>
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";

        /// <summary>
        /// tham số sử dụng mặc định hai đơn vị tính
        /// </summary>
        public static bool IsUsingDefault2DVT = false;

        /// <summary>
        /// Runs these steps in order: set the voucher code, check the configuration, build the
        /// filters, read the dmct settings, load DsTrans, then show the form. Any exception is
        /// logged and Run returns without showing the form.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = this.GetType().Namespace;
            try
            {
                // Ma_ct must be set before the dmct lookup and the command parameters below,
                // because both use it.
                StartupBase.Ma_ct = "PNB";
                filterId = this.GetType().Namespace;
                FrmPoctpnb frm = new FrmPoctpnb();
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
                DmctInfo = DataLoader.GetSqlFieldValue("dmct", "ma_ct", StartupBase.Ma_ct);
                // A missing command or document-type row stops Run with a message and the form is
                // never shown.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(800, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (DmctInfo == null)
                {
                    ExMessageBox.Show(805, "Chưa khai báo chứng từ hoặc chứng từ ngầm dịnh sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                string _phFilter = string.Empty;
                string _phFilterNgay_ct = " AND 1=1";
                // A user without View permission sees only vouchers where user_id0 is their own
                // id. Otherwise " AND 1=1" keeps the appended text valid SQL.
                if (!SysFunc.CheckPermission(SmDefine.ActionTask.View, StartupBase.Menu_Id))
                    _phFilterNgay_ct = " AND user_id0 = " + Sys.User.M_User_Id.ToString();
                // An empty Editing_Stt_Rec means browse mode, filtered by unit and an optional
                // date range. A set value loads only that one record and skips the date dialog.
                if (Editing_Stt_Rec.Equals(string.Empty))
                {
                    // Single quotes in the unit code are doubled so the value stays inside the SQL
                    // literal.
                    _phFilter = "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'";
                    if (Sys.Option.M_CHK_DATE_YN == "1")
                    {
                        SmVoucherLib.SelectTime frmSelectTime = new SmVoucherLib.SelectTime();
                        frmSelectTime.ShowDialog();
                        // Cancelling the date dialog ends Run without loading data.
                        if (!frmSelectTime.IsOK)
                            return;
                        M_NGAY_BAT_DAU = (DateTime)frmSelectTime.M_NGAY_CT1;
                        M_NGAY_KET_THUC = (DateTime)frmSelectTime.M_NGAY_CT2;
                        // The dates are written as unseparated yyyyMMdd strings. SQL Server reads
                        // that format the same way under any language setting.
                        _phFilterNgay_ct += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                    }
                }
                else
                {
                    _phFilter = "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'";
                }

                //có tham số sử dụng mặc định 2 DVT thì bỏ về đơn giá tên DVT2
                if (Sys.Option.M_TON_KHO13 != "0" && Sys.Option.M_2DVT_CK == "1")
                {
                    // Only this path sets IsUsingDefault2DVT to true. Nothing in this class sets
                    // it back to false.
                    if (Sys.Option.M_TON_KHO13_2DVT == "2")//Là tham số sử dụng mặc định DVT2
                    {
                        IsUsingDefault2DVT = true;
                    }
                }
                // Convert.ToInt32 throws on non-numeric option text. The outer catch logs it and
                // the form does not open.
                M_MA_MS = Convert.ToInt32(StartupBase.SysObj.GetOption("M_MA_MS").ToString());
                M_CHK_HD_VAO = Convert.ToInt32(StartupBase.SysObj.GetOption("M_CHK_HD_VAO").ToString());
                //Nhảy chuổi chọn để xử lý riêng cho PO
                string[] stringBrowse = CommandInfo["Vbrowse2"].ToString().Split('|');
                // Any language other than "V" uses the English columns, here for the browse string
                // and below for the title.
                if (StartupBase.M_LAN != "V")
                    stringBrowse = CommandInfo["Ebrowse2"].ToString().Split('|');
                if (stringBrowse != null)
                {
                    stringBrowse1 = stringBrowse[0];
                    stringBrowse2 = stringBrowse[1];
                }
                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();
                // These three '|'-separated lists are read by index: Process_Store[0] names the
                // load procedure, Process_Store[11] the delete procedure and Check_Valid_Store[8]
                // the check procedure.
                Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
                // If m_sl_ct0 is not numeric, TryParse leaves M_sl_ct0 at 0.
                int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
                int.TryParse(DmctInfo["m_loc_nsd"].ToString(), out M_loc_nsd);

                // {0} is replaced with Process_Store[0] when that entry is non-blank, and with
                // [LoadVoucher] otherwise.
                string strSql = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    strSql = string.Format(strSql, Process_Store[0]);
                else
                    strSql = string.Format(strSql, "[LoadVoucher]");

                TransFilterCmd = new SqlCommand(strSql);

                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartupBase.Ma_ct;
                // Both filter parts are joined into one parameter. For example, in browse mode
                // with View permission it becomes "1=1 AND ma_dvcs = 'X' AND 1=1".
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = _phFilter + _phFilterNgay_ct;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                // Browse mode passes the dmct count M_sl_ct0, and editing one record passes 1.
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;

                // The code below expects at least three result tables: master, detail, and the
                // third table. Each default view gets a fixed sort.
                DsTrans = DataProvider.FillCommand(TransFilterCmd);
                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";
                DsTrans.Tables[2].DefaultView.Sort = "stt_rec0 ASC";

                // Add dòng trống cho table Master
                DataRow row = DsTrans.Tables[0].NewRow();
                // The blank master row has an empty stt_rec, so DataFilter("") shows it. Its
                // currency is the option's default M_MA_NT0.
                row["stt_rec"] = string.Empty;
                row["ma_nt"] = Sys.Option.M_MA_NT0;
                DsTrans.Tables[0].Rows.InsertAt(row, 0);
                //sua_gia mặc định 0
                if (DsTrans.Tables[1].Columns.Contains("sua_gia")) DsTrans.Tables[1].Columns["sua_gia"].DefaultValue = 0;

                // tbStatus holds the posting information for this voucher code.
                tbStatus = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct);
                // The title comes from the bar column, passed through Cat_Dau. It is replaced by
                // bar2 when the language is not "V".
                frm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()).ToString();
                //Lấy động chuỗi VN hoăc En để nhảy tiêu đề
                if (StartupBase.M_LAN != "V")
                {
                    frm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()).ToString();
                }
                // StartUpMain must be set before ShowDialog, which blocks until the form closes.
                frm.StartUpMain = this;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the delete procedure named by Process_Store[11] when the list has at least twelve
        /// entries, and DeleteVoucher otherwise.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            try
            {
                string strSql = "DeleteVoucher";
                if (Process_Store != null && Process_Store.Length > 11)
                    strSql = Process_Store[11];
                // Only procedure names containing "deletevoucher_ex", in any letter case, get
                // @Luu_tbl_xoa in the command text. The parameter is added in both cases.
                if (strSql.ToLower().Contains("deletevoucher_ex"))
                    strSql = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", strSql);
                else
                    strSql = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", strSql);
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartupBase.Ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                // Failures are logged and not rethrown, so the caller cannot tell whether the
                // delete succeeded.
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Narrows the master, detail and third views to one voucher, with detail lines ordered by
        /// stt_rec0. Passing "" shows the blank row that Run inserted.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        /// <summary>
        /// lay danh mục nt
        /// Về cơ bản thì nếu chưa được lock nt thì dùng theo sys.option
        /// </summary>
        /// <param name="_ds"></param>
        public static void GetDmnt(DataSet _ds)
        {
            // Returns every dmnt row plus two constant columns: the default currency M_MA_NT0 and
            // the M_READ_NUM option.
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = Sys.Option.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable tbTableNTInfo = ds.Tables[0];
            tbTableNTInfo.TableName = "TableNTInfo";
            // The table is removed from its result set first, because a DataTable can belong to
            // only one DataSet.
            ds.Tables.Remove(tbTableNTInfo);
            // Any earlier TableNTInfo is dropped so that repeated calls replace it instead of
            // adding a duplicate name.
            if (_ds.Tables.IndexOf("TableNTInfo") >= 0)
                _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(tbTableNTInfo);
        }

        /// <summary>
        /// Kiểm tra hợp lệ trước khi ghi phiếu
        /// Trả ra dataset gồm các mã lỗi
        /// </summary>
        public static DataSet CheckData()
        {
            // Uses Check_Valid_Store[8] when that list has at least nine entries, and
            // [POCTPNB-CheckData] otherwise.
            string strSql = "exec [dbo].{0} @status, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
                strSql = string.Format(strSql, Check_Valid_Store[8]);
            else
                strSql = string.Format(strSql, "[POCTPNB-CheckData]");
            SqlCommand cmd = new SqlCommand(strSql);
            // status and stt_rec come from the first row of the current master view, so the result
            // depends on how DataFilter last narrowed that view.
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return Sql.ExcuteReader(cmd);
        }

        /// <summary>
        /// kiểm tra xem có tồn tại datarow
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            // Returns true only when the procedure's int scalar equals 1. Any other value gives
            // false.
            string strSql = "Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            cmd.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            cmd.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            cmd.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            int k = (int)Sql.ExcuteScalar(cmd);
            if (k == 1)
                return true;
            else
                return false;
        }

        public static bool CheckCocp(string stt_rec)
        {
            // True when at least one ct70 row with ma_ct 'PNC' points back to this stt_rec through
            // stt_rec_pn.
            string strSql = "SELECT TOP 1 * FROM ct70 WHERE stt_rec_pn = @Stt_rec AND ma_ct='PNC'";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            var ds = Sql.ExcuteReader(cmd);
            return ds.Tables[0].Rows.Count > 0;
        }

        /* Xử lý editor tiền thuế đặc biệt
         * 
         */

        static string[] hiddenTtdbFields = new string[] { "t_db", "t_db_nt", "ts_db", "db_nt", "db" };
        /// <summary>
        /// values is a ';'-separated list of entries whose first ':' part is a field name. Entries
        /// named in hiddenTtdbFields get ":IV" appended, so "t_db:A;ma_vt:B" becomes
        /// "t_db:A:IV;ma_vt:B". Empty entries are kept so the separators are preserved.
        /// </summary>
        public static string EditTtdbFields(string values)
        {
            var lines = values.Split(';').ToArray();

            lines = lines.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenTtdbFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return String.Join(";", lines);
        }

        public static readonly string[] list7181 = new string[] { "71", "81" };

        /// <summary>
        /// For ma_kho_i the field is read-only when loai_vt is "71" or "81". For any other field
        /// only "81" makes it read-only, so field "gia" with "71" gives false.
        /// </summary>
        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            switch (field)
            {
                case "ma_kho_i":
                    return list7181.Any(a => a == loai_vt);
            }
            return loai_vt == "81";
        }

        /// <summary>
        /// Đọc theo loại vật tư
        /// </summary>
        /// <param name="loai_vt">Loại vật tư</param>
        /// <param name="sua_ten_vt">
        /// Tham số cho phép có sửa hay không
        /// Trong trường hợp là 1 thì chỉ có phép sửa
        /// </param>
        /// <returns></returns>
        public static bool IsReadOnlyItemName(string loai_vt, string sua_ten_vt)
        {
            // "71" allows name editing only when sua_ten_vt is "1", "81" always allows it, and
            // every other value, including null, gives read-only.
            switch (loai_vt)
            {
                case "71":
                    // Nếu sua_ten_vt = 1 thì cho phép sửa
                    return sua_ten_vt != "1";
                case "81":
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Kiểm tra có phải là hàng 71 81 hay không
        /// </summary>
        /// <param name="loai_vt"></param>
        /// <returns></returns>
        public static bool IsLoai7181(string loai_vt)
        {
            return list7181.Any(x => x == loai_vt);
        }

        /// <summary>
        /// Kiểm tra có phải tài khoản kết chuyển hay không
        /// </summary>
        /// <param name="tk"></param>
        /// <returns></returns>
        public static bool IsTkKt(string tk)
        {
            // Matches by prefix, so the entry "156" matches account "1561". An empty entry, such
            // as one left by a trailing comma, matches every account, because StartsWith("") is
            // true.
            return Ds_tk_kt.Any(x => tk.StartsWith(x));
        }

        /// <summary>
        /// Returns a copy of dssrc whose "table1" is replaced by the first table from Get_InLTCT
        /// for sttlist. The master filter is copied by hand because DataSet.Copy does not carry
        /// DefaultView settings. dssrc must contain a "table1".
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet dsPrint = dssrc.Copy();
            dsPrint.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartupBase.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable tbDetail = ds.Tables[0].Copy();
            tbDetail.TableName = "table1";
            dsPrint.Tables.Remove(dsPrint.Tables["table1"]);
            dsPrint.Tables.Add(tbDetail);
            return dsPrint;
        }

        /// <summary>
        /// Joins the trimmed, non-empty stt_rec values of the table named "table", so blank rows
        /// are skipped: "A1 ", "" and "B2" give "A1,B2".
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string sttList = "";
            DataTable tbMaster = ds.Tables["table"];
            sttList = String.Join(",", tbMaster.Rows
                .Cast<DataRow>()
                .Select(x => x["stt_rec"].ToString().Trim())
                .Where(x => x != "")
                .ToArray());
            return sttList;
        }

        static string[] hiddenCkFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "ck", "t_tien_sau_ck_nt", "t_tien_sau_ck", "tien_sau_ck_nt", "tien_sau_ck" };
        /// <summary>
        /// Works like EditTtdbFields but uses the discount field list hiddenCkFields.
        /// </summary>
        internal static string EditCkFields(string values)
        {
            var lines = values.Split(';').ToArray();

            lines = lines.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenCkFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return String.Join(";", lines);
        }

        #region Get PN
        /// <summary>
        /// Sends the current voucher's stt_rec and ngay_ct, the given filters, and the distinct
        /// "stt_rec_px-stt_rec0_px" pairs already present in the detail view. For example, rows
        /// (P1,001), (P1,001) and (P2,003) give "P1-001,P2-003". Null dates are sent as DBNull. On
        /// error it logs the exception and returns an empty DataSet.
        /// </summary>
        public static DataSet GetDhm2(string ma_kh, object ngay_ct1, object ngay_ct2, string so_ct)
        {
            try
            {
                string[] listpn1 = DsTrans.Tables[1].DefaultView
                     .Cast<DataRowView>()
                     .Where(x => x["stt_rec_px"].ToString().Trim() != "")
                     .Select(b => string.Format("{0}-{1}", b["stt_rec_px"], b["stt_rec0_px"]))
                     .Distinct()
                     .ToArray();
                SqlCommand cmd = new SqlCommand("Exec GetDhm2Brw @Stt_rec, @ma_kh, @ngay_ct, @ngay_ct1,@ngay_ct2,@so_ct, @listpn, @ma_ct, @loc_id,@ma_dvcs");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
                cmd.Parameters.Add("@listpn", SqlDbType.VarChar).Value = String.Join(",", listpn1);
                cmd.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = DsTrans.Tables[0].DefaultView[0]["ngay_ct"];

                if (ngay_ct1 != null && ngay_ct1 != DBNull.Value)
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_ct1;
                else
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = DBNull.Value;

                if (ngay_ct2 != null && ngay_ct2 != DBNull.Value)
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_ct2;
                else
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = DBNull.Value;
                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                cmd.Parameters.Add("@loc_id", SqlDbType.VarChar).Value = "DHB2";
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();

                var ds = Sql.ExcuteReader(cmd);
                return ds;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return new DataSet();
        }
        #endregion
    }
}
