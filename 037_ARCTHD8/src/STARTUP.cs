/*
 * Starts the HD8 voucher module and holds the static state and helpers its screens use. Run reads
 * system options and the dmct voucher definition into static fields, builds a filter, loads header
 * and detail tables into DsTrans through a stored procedure, inserts an empty placeholder header
 * row, and shows the main form modally. When that form closes, the application shuts down. The
 * static helpers read the same DsTrans, DmctInfo and store-name arrays, so Run must have filled
 * them first. Several helpers read the first row of the header DefaultView, so DataFilter must
 * have narrowed that view to the voucher being worked on.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using JalroTra;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using SmErrorLib;
using LordeVik;
using SmVoucherLib;
using SmDefine;

namespace ARCTHD8
{
    /// <summary>
    /// Derives from StartUpTrans and uses members it does not declare here, such as Ma_ct, DsTrans,
    /// DmctInfo, Editing_Stt_Rec, M_LAN and the store-name arrays.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Assigned only near the end of Run's successful path, so it stays null if startup stops
        /// early.
        /// </summary>
        public static SqlCommand TransFilterCmd;

        public static string M_Tilte = string.Empty;

        public static string M_ma_nt = string.Empty;
        public static string M_Ngay_lct;
        public static string M_2DVT_CK = "0";
        public static string M_BP_BH;
        /// <summary>
        /// True when at least one v_dmmauhd row lists this voucher code inside ma_ct_qs.
        /// </summary>
        public static bool IsQLHD;

        public static string M_CHK_DATE_YN = "";
        public static string M_MUTI_TAX_HDDT = "";
        /// <summary>
        /// Set only when the date-range dialog in Run is confirmed; otherwise both dates stay null.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;

        public static string M_RELEASED_FC = string.Empty;
        /// <summary>
        /// The four '|'-separated parts of the grid browse definition; all four stay empty when the
        /// command has no definition for the current language.
        /// </summary>
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static string stringBrowse3 = "";
        public static string stringBrowse4 = "";
        public static string M_SD_HDDT = string.Empty;
        public static string M_SD_TOKEN = string.Empty;
        public static string M_MA_THUE;
        public static string M_PHONE;
        public static string NCC_DV_HDDT = "";
        public static DataRow qsResult = null;
        public static int M_LIMIT_HDDT_CT = 0;
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string M_IP_TIEN = string.Empty;
        public static string M_IP_TIEN_NT = string.Empty;

        /// <summary>
        /// Field names that EditHddtFields marks hidden when e-invoicing is off.
        /// </summary>
        private static readonly string[] hiddenHddtFields = new string[] { "so_ct_hddt" };

        public override void Run()
        {
            StartupBase.Namespace = "ARCTHD8";
            filterId = "ARCTHD8";
            Ma_ct = "HD8";
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            // Convert.ToInt16 throws for option values that are not numeric or do not fit a 16-bit
            // integer.
            M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
            M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();          
            M_MUTI_TAX_HDDT = StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();
            M_LIMIT_HDDT_CT = Convert.ToInt16(StartupBase.SysObj.GetOption("M_LIMIT_HDDT_CT"));         
            M_2DVT_CK = StartupBase.SysObj.GetOption("M_2DVT_CK").ToString().Trim();
            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString().Trim();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString().Trim();

            SqlCommand cmdCountQS = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
            // The wildcards make this a substring match, so a ma_ct_qs value such as "HD1,HD8"
            // also counts.
            cmdCountQS.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + Ma_ct + "%";
            IsQLHD = Convert.ToDecimal(Sql.ExcuteScalar(cmdCountQS)) != 0;

            M_MA_THUE = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            M_PHONE = StartupBase.SysObj.GetOption("M_PHONE").ToString();
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            M_RELEASED_FC = StartupBase.SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
            // An empty option is normalised to "0" so that later string comparisons against "0"
            // behave as if the feature is off.
            if(M_RELEASED_FC.Equals(string.Empty)) M_RELEASED_FC = "0";

            M_TOOLTIP_CHECK_MST = StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST").ToString().Trim();
            DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj,"dmct","ma_ct",Ma_ct);
            // Shutdown does not stop this method, so the return is what prevents the DmctInfo
            // lookups below from running on null.
            if (DmctInfo == null)
            {
                ExMessageBox.Show(980, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Application.Current.Shutdown();
                return;
            }
            M_BP_BH = DmctInfo["m_bp_bh"].ToString();
            M_Ngay_lct = DmctInfo["m_ngay_lct"].ToString();
            M_ong_ba = DmctInfo["m_ong_ba"].ToString();        

            M_SD_HDDT = StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Trim();
            if(M_SD_HDDT.Equals(string.Empty)) M_SD_HDDT = "0";
            M_SD_TOKEN = StartupBase.SysObj.GetOption("M_SD_TOKEN").ToString().Trim();
            if(M_SD_TOKEN.Equals(string.Empty)) M_SD_TOKEN = "0";
            
            #region Khởi tạo các thông số liên quan đến StoreProcedure
            // Each store column holds '|'-separated procedure names read by position:
            // Process_Store[0] and [11], Check_Valid_Store[8] and Post_store[3]. An empty column
            // still yields a one-element array holding "".
            Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
            Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
            // Số lượng hóa đơn được phép xem lịch sử
            int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
            #endregion

            FrmArcthd1 frmMain = new FrmArcthd1();
            // Stores the header and detail view names as "header;detail".
            filterView = string.Format("{0};{1}",
                             DmctInfo["v_phdbf"].ToString().Trim(),
                             DmctInfo["v_ctdbf"].ToString().Trim());

            // No return is needed after this Shutdown, because all remaining work sits in the
            // final else branch.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(975, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                Application.Current.Shutdown();
            }
            else if (DmctInfo == null)
            {
                ExMessageBox.Show(980, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                Application.Current.Shutdown();
            }
            else
            {
                string[] stringBrowse = null;
                if (M_LAN.Trim().Equals("V"))
                {
                    if (CommandInfo["Vbrowse2"].ToString().Trim() != "")
                    {
                        stringBrowse = CommandInfo["Vbrowse2"].ToString().Split('|');
                    }
                }
                else
                {
                    if (CommandInfo["Ebrowse2"].ToString().Trim() != "")
                    {
                        stringBrowse = CommandInfo["Ebrowse2"].ToString().Split('|');
                    }
                }
                // Reads parts 0 to 3 directly, so a browse definition needs at least four
                // '|'-separated parts.
                if (stringBrowse != null)
                {
                    stringBrowse1 = stringBrowse[0];
                    stringBrowse2 = stringBrowse[1];
                    stringBrowse3 = stringBrowse[2];
                    // Nếu không sử dụng HĐĐT, ẩn trường so_ct_hddt trên lưới
                    if (M_SD_HDDT.Equals("0"))
                       stringBrowse3 = EditHddtFields(stringBrowse3);
                    stringBrowse4 = stringBrowse[3];
                }

                // The title comes from bar in Vietnamese mode and from bar2 otherwise, and is
                // passed through SysFunc.Cat_Dau.
                M_Tilte = SysFunc.Cat_Dau(M_LAN.Equals("V")
                                    ? CommandInfo["bar"].ToString()
                                    : CommandInfo["bar2"].ToString());

                // This neutral start lets every later condition be appended with a leading " AND".
                // The permission check below replaces this value rather than appending to it.
                string filterInitial = " AND 1=1";

                // 1. Nếu không cho phép sửa chứng từ bởi người khác, không cho phép load chứng từ bởi người khác 
                if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.Edit, StartupBase.Menu_Id))
                    filterInitial = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
             
                // 2.  TH and nt8, st_tinh=> and ngay_ct an                
                M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
                // The date prompt appears only when opening the module for general browsing, not
                // for one specific voucher, and only when the option is "1". Cancelling the dialog
                // adds no date condition. The dates are formatted as yyyyMMdd literals.
                if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
                {
                    SelectTime frmSelectTime = new SelectTime { LanguageID = "ARCTHD8SelTime" };
                    frmSelectTime.ShowDialog();
                    if (frmSelectTime.IsOK)
                    {
                        M_NGAY_BAT_DAU = (DateTime)frmSelectTime.M_NGAY_CT1;
                        M_NGAY_KET_THUC = (DateTime)frmSelectTime.M_NGAY_CT2;
                        filterInitial += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                    }
                }

                // DVHD
                SqlCommand cmdDvHddt = new SqlCommand("SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn "+
                                                      "WHERE a.ma_dvcs = @ma_dvcs");
                cmdDvHddt.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
                DataSet ds = Sql.ExcuteReader(cmdDvHddt);
                if (ds.Tables[0].Rows.Count > 0)
                    NCC_DV_HDDT = ds.Tables[0].Rows[0][0].ToString().Trim();

                // 3. Lấy dữ liệu 
                string message = @"exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                // Uses the first Process_Store name when it is non-blank, otherwise [LoadVoucher].
                // Both are called with the same five parameters.
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    message = string.Format(message, Process_Store[0]);
                else
                    message = string.Format(message, "[LoadVoucher]");
                
                TransFilterCmd = new SqlCommand(message);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
                // For browsing, the header filter starts from the current unit; for an edited
                // voucher, it starts from that stt_rec. Example: unit A01, no edit permission,
                // user 5 gives "1=1 AND ma_dvcs = 'A01' AND user_id0 = 5".
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value =
                            (Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'" : "stt_rec = '" + Editing_Stt_Rec + "'") + filterInitial;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                // Browsing loads up to M_sl_ct0 vouchers, while editing needs only the one
                // voucher.
                TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;


                DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
                // Header rows are listed by date, then number; detail lines follow their stt_rec0
                // order.
                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

                // Tạo bản ghi trung gian
                DataRow newRow = DsTrans.Tables[0].NewRow();
                newRow["stt_rec"] = string.Empty;
                newRow["ma_nt"] = M_ma_nt0;
                DsTrans.Tables[0].Rows.InsertAt(newRow, 0);

                // Posting status information for this voucher code, kept in tbStatus for the form.
                tbStatus = StartupBase.SysObj.GetPostInfo(Ma_ct);
                
                frmMain.Title = M_Tilte;

                frmMain.StartUpMain = this;
                // ShowDialog blocks until the main form closes, and only then is the application
                // shut down.
                frmMain.ShowDialog();
                Application.Current.Shutdown();
            }
        }

        #region Store
        /// <summary>
        /// Calls the database scalar function with the date as a yyyyMMdd string. A null result
        /// becomes 0, and any exception is logged and also returns 0, so callers cannot tell a
        /// missing rate from a failure.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object r = Sql.ExcuteScalar(cmd);
                return Convert.ToDecimal(r.Equals(DBNull.Value) ? 0 : r);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return 0;
            }
        }

        #endregion

        #region DATAFILTER
        /// <summary>
        /// Filter chứng từ và giao tác theo phiếu
        /// </summary>
        /// <param name="stt_rec">Số tham chiếu phiếu</param>
        public static void DataFilter(string stt_rec)
        {
            // Filters header and detail tables to the same stt_rec and resets the detail sort, so
            // index 0 of the header view is that voucher.
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }
        #endregion

        #region Report: Lấy giá trị tiếng Việt / Anh

        // trả giá trị mã nguyên tệ nếu trùng nguyên tệ hạch toán sẽ trả về rỗng theo đặc trưng số VN
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                if (DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(M_ma_nt0))
                    return "";
                else
                    return DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
            else if (code == "M_MA_NT0")
                return M_ma_nt0;
            else
                return code;
        }

        #region DATA: DMNT
        /// <summary>
        /// Load thong tin dmnt để in (Data Report)
        /// </summary>
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable dmnt = Sql.ExcuteReader(cmd).Tables[0].Copy();
            dmnt.TableName = "TableNTInfo";
            if (_ds.Tables.IndexOf("TableNTInfo") >= 0) _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dmnt);
        }
        #endregion

        #endregion

        /// <summary>
        /// Lấy thông tin hóa đơn
        /// </summary>
        /// <param name="stt_rec">Số tham chiếu hóa đơn điện tử</param>
        /// <returns>thông tin hóa đơn</returns>
        public static DataTable getInforHddt(string stt_rec)
        {
            
            SqlCommand cmd = new SqlCommand("select ngay_ct, so_ct_hddt, mau_hddt,so_seri_hddt from ph81 where stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            return Sql.ExcuteReader(cmd).Tables[0];
        }

        /// <summary>
        /// Uses Check_Valid_Store[8] when the array has at least nine names, otherwise
        /// [ARCTHD8-CheckData]. Status and stt_rec come from the first row of the current header
        /// view.
        /// </summary>
        public static System.Data.DataSet CheckData()
        {
            string message = "exec [dbo].{0} @status, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
                message = string.Format(message, Check_Valid_Store[8]);
            else
                message = string.Format(message, "[ARCTHD8-CheckData]");
            SqlCommand cmd = new SqlCommand(message);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            return Sql.ExcuteReader(cmd);
        }

        public static void DeleteVoucher(string _stt_rec, string ma_qs, ActionTask action, bool isNd51, int luu_tbl_xoa=1)
        {
            string message = "DeleteVoucher";
            if (
                Process_Store != null && Process_Store.Length > 11
            )
                message = Process_Store[11];
            else
                message = string.Format(message, "[DeleteVoucher_ex]");

            if (message.ToLower().Contains("deletevoucher_ex"))
                message = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", message);
            else
                message = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", message);

            SqlCommand cmd = new SqlCommand(message);
            cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Char, 11).Value = luu_tbl_xoa;
            Sql.ExcuteNonQuery(cmd);

            // Có phát hành hóa đơn, cần xóa thông tin phát hành hóa đơn + cập nhật lại theo công thức: ngay_ct = hd có ngày gần nhất
            if (isNd51)
            {
                // The second batch calls Post_store[3], or [ARCTHD8-PostCTHHD] when fewer than
                // four names exist.
                message = @"exec [dbo].{0} @stt_rec;";
                if (Post_store != null && Post_store.Length > 3)
                    message = string.Format(message, Post_store[3]);
                else
                    message = string.Format(message, "[ARCTHD8-PostCTHHD]");

                cmd = new SqlCommand(message);
                // On Save, extra T-SQL runs after that procedure. It steps the dmqs counters so_ct
                // and so_ct1 back by one. If they are then equal, ngay_ct becomes ngay_qs1;
                // otherwise it becomes the latest cthhd date that has a number. Example: so_ct 105
                // and so_ct1 101 become 104 and 100, which are unequal, so the latest cthhd date
                // is used.
                if (action == ActionTask.Save)
                {
                    cmd.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    cmd.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    cmd.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    cmd.CommandText += " IF @so_ct = @so_ct1";
                    cmd.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    cmd.CommandText += " ELSE";
                    cmd.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    cmd.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    // Only the Save branch adds @ma_qs, and it trims ma_qs, so ma_qs matters only
                    // for that path.
                    cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                }

                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                Sql.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns true when CheckIsTkMe returns a positive count. A SqlException is logged and
        /// returns false. The scalar must be an int for the cast to succeed, and other exception
        /// types are not caught here.
        /// </summary>
        public static bool IsTkMe(string tk)
        {
            bool ketqua = false;
            try
            {
                SqlCommand cmd = new SqlCommand("exec CheckIsTkMe @tk");
                cmd.Parameters.Add("@tk", SqlDbType.Char).Value = tk;
                if ((int)Sql.ExcuteScalar(cmd) > 0)
                    ketqua = true;
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return ketqua;
        }

        /// <summary>
        /// Uses the fixed [ARCTHD8-LoadHD] procedure with a sl_ct of -1 and an empty detail filter.
        /// The caller supplies the header filter text.
        /// </summary>
        public static DataSet GetHdb(string filter, string ma_ct)
        {
            SqlCommand cmdLoad = new SqlCommand("exec [ARCTHD8-LoadHD] @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            cmdLoad.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
            cmdLoad.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            cmdLoad.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            cmdLoad.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            cmdLoad.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;

            DataSet ds = DataProvider.FillCommand(StartupBase.SysObj, cmdLoad);

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["ma_nt"].ToString().Trim().ToUpper().Equals(M_ma_nt0))
                {
                    DataRow[] dtrow = ds.Tables[1].Select("stt_rec LIKE '" + ds.Tables[0].Rows[i]["stt_rec"].ToString() + "'");
                }

            }

            // Guarantees a decimal t_so_luong column on the header table; rows get null in it when
            // the column is newly added.
            if (!ds.Tables[0].Columns.Contains("t_so_luong"))
                ds.Tables[0].Columns.Add("t_so_luong", typeof(Decimal));
            
            return ds;

        }

        /// <summary>
        /// Entries are separated by ';', and each entry's first ':'-separated part is the field
        /// name. Empty entries pass through unchanged, so a trailing ';' survives. Example:
        /// "so_ct:100;so_ct_hddt:80;" becomes "so_ct:100;so_ct_hddt:80:IV;".
        /// </summary>
        public static string EditHddtFields(string values)
        {
            var metaData = values.Split(';').ToArray();
            metaData = metaData.Select(x =>
            {
                if (x == "")
                    return x;
                var properties = x.Split(':');
                if (hiddenHddtFields.Any(a => a == properties[0]))
                {
                    return x + ":IV";
                }

                return x;
            }).ToArray();

            return string.Join(";", metaData);
        }

        /// <summary>
        /// Reads from the header table named in dmct.m_phdbf and copies the eight columns, as
        /// strings, into the first row of the filtered header view. Nothing changes when stt_rec
        /// matches no row.
        /// </summary>
        public static void refresh(string _stt_rec)
        {
            // m_phdbf: Check Null, Tồn tại
            SqlCommand cmd = new SqlCommand(string.Format("SELECT so_ct,ngay_ct,ngay_lct,mau_hddt,sd_hddt_yn,so_seri_hddt,so_ct_hddt,tinh_trang_hddt FROM {0} WHERE stt_rec = @stt_rec",
                              DmctInfo["m_phdbf"].ToString()));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec ?? string.Empty;
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count != 0)
            {
                DsTrans.Tables[0].DefaultView[0]["so_ct"] = dt.DefaultView[0]["so_ct"].ToString();
                DsTrans.Tables[0].DefaultView[0]["ngay_ct"] = dt.DefaultView[0]["ngay_ct"].ToString();
                DsTrans.Tables[0].DefaultView[0]["ngay_lct"] = dt.DefaultView[0]["ngay_lct"].ToString();
                DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = dt.DefaultView[0]["mau_hddt"].ToString();
                DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = dt.DefaultView[0]["sd_hddt_yn"].ToString();
                DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = dt.DefaultView[0]["so_seri_hddt"].ToString();
                DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = dt.DefaultView[0]["so_ct_hddt"].ToString();
                DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"] = dt.DefaultView[0]["tinh_trang_hddt"].ToString();
                // AcceptChanges applies to the whole header table, so these copied values, and any
                // other pending edits in it, stop counting as changes.
                DsTrans.Tables[0].AcceptChanges();
            }
        }

        /// <summary>
        /// For ma_kho_i, items of type 71 or 81 are read-only; for every other field, only type 81
        /// is.
        /// </summary>
        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            if (field == "ma_kho_i")
                return list7181.Any(a => a == loai_vt);
            return loai_vt == "81";
        }

        /// <summary>
        /// Type 71 names are editable only when sua_ten_vt is "1", type 81 names are always
        /// editable, and any other type (including null) is read-only.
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

        /// <summary>
        /// Item types shared by IsReadOnlyByType and IsLoai7181.
        /// </summary>
        public static readonly string[] list7181 = new string[] { "71", "81" };
        public static bool IsLoai7181(string loai_vt)
        {
            return list7181.Any(a => a == loai_vt);
        }

        /// <summary>
        /// Copies the source dataset and reapplies its header row filter, since the copy has its
        /// own default view. The first result of Get_InLTCT is detached from its reader DataSet and
        /// added as table1, replacing any existing table1.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            var ds1 = Sql.ExcuteReader(cmd);
            var dt = ds1.Tables[0];
            ds1.Tables.Remove(dt);
            dt.TableName = "table1";
            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Prefers a table named "table", then "TablePH", and returns "" when neither exists. Blank
        /// stt_rec values are dropped after trimming, so "A1 ", "" and "B2" give "A1,B2".
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string result = "";
            DataTable table = null;
            if (ds.Tables.Contains("table"))
                table = ds.Tables["table"];
            else if (ds.Tables.Contains("TablePH"))
            {
                table = ds.Tables["TablePH"];
            }

            if (table == null)
                return "";

            result = string.Join(",", table.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString().Trim()).Where(x=>x!="").ToArray());
            return result;
        }

        /// <summary>
        /// Builds a print dataset with a fresh TableNTInfo from GetDmnt and the first InPhieuhtLT
        /// result as table1. Each table is detached from its source before being added.
        /// </summary>
        public static DataSet GetDsSourceHTLT(DataSet dssrc, string sttlist)
        {
            DataSet ds = dssrc.Copy();
            if (ds.Tables.Contains("TableNTInfo")) ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(GetDmnt());
            SqlCommand cmd = new SqlCommand("InPhieuhtLT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            var ds1 = Sql.ExcuteReader(cmd);
            var dt = ds1.Tables[0];
            dt.TableName = "table1";
            ds1.Tables.Remove(dt);
            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Runs the same query as the overload above, but detaches the table by removing it from
        /// the reader's DataSet instead of copying it. It also removes any TableNTInfo from DsTrans
        /// as a side effect.
        /// </summary>
        public static DataTable GetDmnt()
        {

            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            var ds1 = Sql.ExcuteReader(cmd);
            DataTable dmnt = ds1.Tables[0];
            dmnt.TableName = "TableNTInfo";
            ds1.Tables.Remove(dmnt);
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0) DsTrans.Tables.Remove("TableNTInfo");
            return dmnt;
        }

        /// <summary>
        /// Returns the first dmqs row for this code, or null when no row matches.
        /// </summary>
        public static DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable dmqs = Sql.ExcuteReader(cmd).Tables[0];
            if (dmqs.Rows.Count > 0) return dmqs.Rows[0];

            return null;
        }
    }
}
