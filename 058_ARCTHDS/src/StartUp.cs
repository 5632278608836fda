using System;
using System.Data;
using System.Windows;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Linq;
using SmVoucherLib;
// using SmVoucherLib.Utils; (names nothing used; no such namespace)
using LorlaNor;
using LordeVik;
using JalroTra;
using SmErrorLib;
using SmReport;


namespace ARCTHDS
{
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = String.Empty;
        public static string M_ma_nt = string.Empty;
        public static string M_CHK_DATE_YN = "";
        public static string M_SD_HDDT = string.Empty;
        public static string NCC_DV_HDDT = "";
        public static string M_RELEASED_FC = string.Empty;
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static string stringBrowse3 = "";
        public static string stringBrowse4 = "";
        public static int M_LIMIT_HDDT_CT = 0; // Gioi han so dong khi tao hoa don dien tu
        public static int M_TT_AD_HDDT = 0;
        public static string M_IP_TIEN = string.Empty;
        public static string M_IP_TIEN_NT = string.Empty;
        public static SqlCommand TransFilterCmd;
        public static string M_Ngay_lct;
        public static string M_MA_THUE;
        public static string M_PHONE;
        public static string M_BP_BH;
        public static bool IsQLHD = false;
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        public static DataRow qsResult;
        public static string M_MUTI_TAX_HDDT;
        public static int M_AR_CK = 0;
        public static int M_AR_TT = 0;
        public static string M_STORE_PH_HDDT = string.Empty;
        public static string Type_HD = "INVOICES";
       
        public override void Run()
        {
            StartupBase.Namespace = "ARCTHDS";
            filterId = "ARCTHDS";

            #region Read DataInfo
            Ma_ct = "HDS";
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
            M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Dung chung cho ky giai trinh va luc lap ct
            M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
            M_SD_HDDT = StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Trim();
            M_TT_AD_HDDT = System.Convert.ToInt32(StartupBase.SysObj.GetOption("M_TT_AD_HDDT"));
            M_TOOLTIP_CHECK_MST = StartupBase.SysObj.GetSysVar("M_TOOLTIP_CHECK_MST").ToString().Trim();
            M_RELEASED_FC = StartupBase.SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
            // An empty option is treated as "0".
            if(M_RELEASED_FC.Equals(string.Empty))
                M_RELEASED_FC = "0";
            M_LIMIT_HDDT_CT = Convert.ToInt16(StartupBase.SysObj.GetOption("M_LIMIT_HDDT_CT"));
            M_MA_THUE = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            M_PHONE = StartupBase.SysObj.GetOption("M_PHONE").ToString();
            M_MUTI_TAX_HDDT = StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();
            M_STORE_PH_HDDT = StartupBase.SysObj.GetSysVar("M_STORE_PH_HDDT").ToString().Trim();
            
            
            SqlCommand OnCmd = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
            OnCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + Ma_ct + "%";
            // True when any template lists this voucher code in ma_ct_qs. The match is a substring
            // match, so "HDS" anywhere in the list counts.
            IsQLHD = Convert.ToDecimal(Sql.ExcuteScalar(OnCmd)) != 0;

            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            DataRow dmctrow = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);
            DmctInfo = dmctrow;

            M_BP_BH = dmctrow["m_bp_bh"].ToString();
            M_Ngay_lct = dmctrow["m_ngay_lct"].ToString();
            M_ong_ba = dmctrow["m_ong_ba"].ToString();
            string resultArray = dmctrow["Check_Valid_Store"].ToString().Trim();
            Check_Valid_Store = resultArray.Split('|');

            resultArray = dmctrow["Post_store"].ToString().Trim();
            Post_store = resultArray.Split('|');

            resultArray = dmctrow["Process_Store"].ToString().Trim();
            Process_Store = resultArray.Split('|');
            // TryParse sets M_sl_ct0 to 0 when the value is not a number.
            Int32.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);

            #endregion

            FrmARCTHDS HeaderfrmFormArcthd1 = new FrmARCTHDS();
            filterView = String.Format("{0};{1}",
                dmctrow["v_phdbf"].ToString().Trim(),
                dmctrow["v_ctdbf"].ToString().Trim());

            
            if (CommandInfo == null)
            {
                ExMessageBox.Show(975, "Chưa khai báo command hoặc command ngầm định sai!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                System.Windows.Application.Current.Shutdown();
                return;
            }

            if (DmctInfo == null)
            {
                ExMessageBox.Show(980, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Tiêu đề form chính
            M_Tilte = SysFunc.Cat_Dau(
                M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            LoadStringBrowse();
            // This neutral clause gives the later " AND ..." pieces a valid expression to extend
            // when nothing else applies.
            string sptt_ht = " AND 1=1";
            // Users without View permission see only the vouchers they created themselves
            // (user_id0).
            if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                sptt_ht = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
            M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
            // The date range is asked only when opening the full list, not a single voucher. If
            // the dialog is cancelled, no date clause is added and M_NGAY_BAT_DAU/M_NGAY_KET_THUC
            // stay null.
            if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
            {
                SelectTime frmSelectTime = new SelectTime();
                frmSelectTime.LanguageID = "ARCTHDSSelTime"; // thêm ngôn ngữ cho trang này     
                frmSelectTime.ShowDialog();
                if (frmSelectTime.IsOK)
                {
                    M_NGAY_BAT_DAU = (System.DateTime)frmSelectTime.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (System.DateTime)frmSelectTime.M_NGAY_CT2;
                    // The unseparated yyyyMMdd form is read by SQL Server the same way whatever
                    // the session language.
                    sptt_ht += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }
            }
            
            // Only the first matching row is used. With no row, NCC_DV_HDDT keeps its previous
            // value.
            SqlCommand nccCmd = new SqlCommand("SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn WHERE a.ma_dvcs = @ma_dvcs");
            nccCmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            DataSet dsNcc = Sql.ExcuteReader(nccCmd);
            if (dsNcc.Tables[0].Rows.Count > 0)
                NCC_DV_HDDT = dsNcc.Tables[0].Rows[0][0].ToString().Trim();

            string code = @"exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
            if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                code = string.Format(code, Process_Store[0]);
            else
                code = string.Format(code, "[LoadVoucher]");

            TransFilterCmd = new SqlCommand(code);
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
            // Lists every voucher of the current unit, or only the voucher being edited. In both
            // cases sptt_ht (the permission and date clauses) is appended.
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty)
                                 ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'"
                                 : "stt_rec = '" + Editing_Stt_Rec + "'") + sptt_ht;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            // A single edited voucher loads 1 record. Otherwise m_sl_ct0 from dmct is passed,
            // which is 0 when that field does not parse.
            TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0
                                                                                                                  : 1;

            DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            // Header rows are shown by date and then number. Lines are shown in stt_rec0 order.
            DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

           // tao tao dong trong cho grdHeader
            // bo sung de tao ra 1 dong ma_nt = ma_nt0 cho man hinh chinh
            DataRow row = DsTrans.Tables[0].NewRow();
            row["stt_rec"] = string.Empty;
            row["ma_nt"] = M_ma_nt0;
            // Placeholder header row whose ma_nt is the base currency and whose stt_rec is empty.
            // Filters on a real stt_rec exclude it, and GetSttList skips it.
            DsTrans.Tables[0].Rows.InsertAt(row, 0);

            tbStatus = StartupBase.SysObj.GetPostInfo(Ma_ct);
            HeaderfrmFormArcthd1.Title = M_Tilte;
            HeaderfrmFormArcthd1.StartUpMain = this;

            // ShowDialog blocks until the main form closes, and then the application ends.
            HeaderfrmFormArcthd1.ShowDialog();
            System.Windows.Application.Current.Shutdown();
        }

        //cap nhat giu phieu moi nhat xem lai. Can phai khai bao Keyfield: stt_rec. Ham phai dat static
        public static void refresh(string _stt_rec)
        {
            SqlCommand commandTest = new SqlCommand("SELECT so_ct,ngay_ct,ngay_lct,mau_hddt,sd_hddt_yn,so_seri_hddt,so_ct_hddt,tinh_trang_hddt FROM " + DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @stt_rec");
            commandTest.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = (object)_stt_rec ?? DBNull.Value;
            DataTable dtph = Sql.ExcuteReader(commandTest).Tables[0];
            if (dtph.Rows.Count != 0)
            {
                DsTrans.Tables[0].DefaultView[0]["so_ct"] = dtph.DefaultView[0]["so_ct"].ToString();
                DsTrans.Tables[0].DefaultView[0]["ngay_ct"] = dtph.DefaultView[0]["ngay_ct"].ToString();
                DsTrans.Tables[0].DefaultView[0]["ngay_lct"] = dtph.DefaultView[0]["ngay_lct"].ToString();
                DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = dtph.DefaultView[0]["mau_hddt"].ToString();
                DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = dtph.DefaultView[0]["sd_hddt_yn"].ToString();
                DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = dtph.DefaultView[0]["so_seri_hddt"].ToString();
                DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = dtph.DefaultView[0]["so_ct_hddt"].ToString();
                DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"] = dtph.DefaultView[0]["tinh_trang_hddt"].ToString();
                // Marks the copied values as unchanged so they are not treated as pending edits.
                DsTrans.Tables[0].AcceptChanges();
            }
        }

        /// <summary>
        /// The browse setting must hold at least four '|'-separated parts, or the indexing below
        /// throws.
        /// </summary>
        public static void LoadStringBrowse()
        {
            if (M_LAN.Equals("V"))
            {
                if (CommandInfo["Vbrowse2"] != null)
                {
                    string vbrowse2 = CommandInfo["Vbrowse2"].ToString();
                    stringBrowse1 = vbrowse2.Split('|')[0];
                    stringBrowse2 = vbrowse2.Split('|')[1];
                    stringBrowse3 = vbrowse2.Split('|')[2];
                    stringBrowse4 = vbrowse2.Split('|')[3];
                }

            }
            else
            {
                if (CommandInfo["Ebrowse2"] != null)
                {
                    string ebrowse2 = CommandInfo["Ebrowse2"].ToString();
                    stringBrowse1 = ebrowse2.Split('|')[0];
                    stringBrowse2 = ebrowse2.Split('|')[1];
                    stringBrowse3 = ebrowse2.Split('|')[2];
                    stringBrowse4 = ebrowse2.Split('|')[3];
                }
            }
        }


        /// <summary>
        /// Returns 0 both when the database has no rate and when the query fails. Failures are only
        /// logged.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand comm = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                comm.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                comm.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);

                object resuilt = Sql.ExcuteScalar(comm);
                decimal result = Convert.ToDecimal(resuilt.Equals(DBNull.Value) ? 0 : resuilt);
                return result;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Narrows both header and line views to one voucher. Later calls such as refresh and
        /// CheckData read row 0 of these views.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// The base currency yields an empty string for M_MA_NT, so only a foreign currency code is
        /// printed. Unknown codes are returned unchanged.
        /// </summary>
        public static String GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                return DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(M_ma_nt0) ? "" :
                                DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
            if (code == "M_MA_NT0")
                return M_ma_nt0;
            return code;
        }
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand command = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            command.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            command.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");

            // The copy is detached from the reader's DataSet, because a DataTable can belong to
            // only one DataSet.
            DataTable dtNT = Sql.ExcuteReader(command).Tables[0].Copy();

            dtNT.TableName = "TableNTInfo";

            // Removing the old table first avoids a duplicate table name error on Add.
            if (_ds.Tables.IndexOf("TableNTInfo") >= 0)
                _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dtNT);
        }

        public static DataSet CheckData(int mode)
        {
            string code = @"exec [dbo].{0} @status, @stt_rec, @mode;";
            // Element 8 of the '|'-separated Check_Valid_Store names the check procedure.
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8) code = string.Format(code, Check_Valid_Store[8]);
            else code = string.Format(code, "[ARCTHDS-CheckData]");

            SqlCommand command = new SqlCommand(code);

            // Status and stt_rec come from the first row of the current header view.
            command.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            command.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            command.Parameters.Add("@mode", SqlDbType.Int).Value = mode;

            return Sql.ExcuteReader(command);
        }

        public static void DeleteVoucher(string _stt_rec, string ma_qs, SmDefine.ActionTask action, bool isNd51, int luu_tbl_xoa = 0)
        {
            var code = "DeleteVoucher";
            // Element 11 of Process_Store names the delete procedure.
            if (Process_Store != null && Process_Store.Length > 11) code = Process_Store[11];
            else code = string.Format(code, "[DeleteVoucher_ex]");
            
            // Only a procedure whose name contains "deletevoucher_ex" receives the third argument.
            // @Luu_tbl_xoa is added to the command either way, and the two-argument text just does
            // not use it.
            if (code.ToLower().Contains("deletevoucher_ex")) code = string.Format(@"exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", code);
            else code = string.Format(@"exec [dbo].{0} @cMa_ct,@stt_rec;", code);

            SqlCommand command = new SqlCommand(code);

            command.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
            command.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            command.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Char, 11).Value = luu_tbl_xoa;
            Sql.ExcuteNonQuery(command);

            if (isNd51)
            {
                code = "exec [dbo].{0} @stt_rec;";
                // Element 3 of Post_store names the posting procedure.
                if (Post_store != null && Post_store.Length > 3) code = string.Format(code, Post_store[3]);
                else code = string.Format(code, "[ARCTHDS-PostCTHHD]");

                command = new SqlCommand(code);
                // On Save, the appended statements run in the same batch after the posting
                // procedure. They move the dmqs counter back by one and recompute its date.
                // Example: so_ct 57 and so_ct1 12 become 56 and 11. Those differ, so the date is
                // taken from the newest dated cthhd row of the series.
                if (action == SmDefine.ActionTask.Save)
                {
                    command.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    command.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    command.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    // Equal counters after the decrement mean the series is back at its start, so
                    // the series start date ngay_qs1 is used.
                    command.CommandText += " IF @so_ct = @so_ct1";
                    command.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    command.CommandText += " ELSE";
                    command.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    // ISNULL falls back to ngay_qs1 when the cthhd query found no dated row.
                    command.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    command.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                }
                command.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                Sql.ExcuteNonQuery(command);
            }
        }

        /// <summary>
        /// Deletes the receipt (phieu thu) made from the invoice: same procedure slot as
        /// DeleteVoucher, two-argument form, with the receipt's ma_ct.
        /// </summary>
        public static void DeletePT(string _stt_rec, string ma_ct)
        {
            string code = "exec [dbo].{0} @cMa_ct,@stt_rec;";
            if (Process_Store != null && Process_Store.Length > 11)
                code = string.Format(code, Process_Store[11]);
            else
                code = string.Format(code, "[DeleteVoucher]");
            SqlCommand command = new SqlCommand(code);
            command.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = ma_ct;
            command.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            Sql.ExcuteNonQuery(command);
        }

        /// <summary>
        /// With discounts off (M_AR_CK 0), the discount fields of a browse field list
        /// ("name:...;name:...") are marked invisible (":IV").
        /// </summary>
        public static string EditFields(string values)
        {
            string[] fields = values.Split(';');
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i] == "") continue;
                string name = fields[i].Split(':')[0].Trim();
                if (Array.IndexOf(FrmARCTHDS.FieldCk, name) >= 0)
                    fields[i] = fields[i] + ":IV";
            }
            return string.Join(";", fields);
        }

        public static bool IsTkMe(string tk)
        {
            bool result = false;
            try
            {
                SqlCommand comm = new SqlCommand("exec CheckIsTkMe @tk");
                comm.Parameters.Add("@tk", SqlDbType.Char).Value = tk;
                // Only SqlException is caught and gives false. A null or non-int result throws to
                // the caller.
                if ((int)Sql.ExcuteScalar(comm) > 0) result = true;
            }
            catch (SqlException e)
            {
                ErrorLog.CatchMessage(e);
            }
            return result;
        }

        public static DataSet GetHdb(string filter, string ma_ct)
        {
            SqlCommand comm = new SqlCommand("exec [ARCTHD8-LoadHD] @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            comm.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
            comm.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            comm.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            comm.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            // -1 is passed as the record count to ARCTHD8-LoadHD.
            comm.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;
            DataSet ds = DataProvider.FillCommand(StartupBase.SysObj, comm);

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["ma_nt"].ToString().Trim().ToUpper().Equals(M_ma_nt0))
                {
                    DataRow[] foundRows = ds.Tables[1].Select("stt_rec LIKE '" + ds.Tables[0].Rows[i]["stt_rec"].ToString() + "'");
                }
            }
            // Ensures the columns exist even when the procedure does not return them, so later
            // code can read them without checking.
            if (!ds.Tables[0].Columns.Contains("tien_hg_nt"))
                ds.Tables[0].Columns.Add("tien_hg_nt", typeof(decimal));
            if (!ds.Tables[0].Columns.Contains("tien_hg"))
                ds.Tables[0].Columns.Add("tien_hg", typeof(decimal));

            if (!ds.Tables[1].Columns.Contains("tk_ck"))
                ds.Tables[1].Columns.Add("tk_ck", typeof(String));
            ds.AcceptChanges();
            return ds;
        }

        public static DataSet GetDsSourceLT(DataSet dssrc, string strlist)
        {
            DataSet ds = dssrc.Copy();
            ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand OnSql;
            OnSql = new SqlCommand("Get_InLTCT")
            {
                CommandType = CommandType.StoredProcedure,
                Parameters = 
            {
                new SqlParameter("@ma_ct", StartUp.Ma_ct),
                new SqlParameter("@sttList", strlist)
            }
            };
            DataSet dsrpt = Sql.ExcuteReader(OnSql);
            try
            {
                DataTable dt = dsrpt.Tables[0];
                // Detached from dsrpt first, because a table already in one DataSet cannot be
                // added to another.
                dsrpt.Tables.Remove(dt);
                dt.TableName = "table1";
                if (ds.Tables.Contains("table1"))
                    ds.Tables.Remove(ds.Tables["table1"]);
                ds.Tables.Add(dt);
                return ds;
            }
            catch { return null; }

        }

        /// <summary>
        /// Uses "table" if present, else "TablePH", else returns "". Values are trimmed, and empty
        /// ones such as the placeholder row are dropped. Example: "A1 ", "", "B2" gives "A1,B2".
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            string strList = "";
            DataTable dt = null;
            if (ds.Tables.Contains("table"))
                dt = ds.Tables["table"];
            else if (ds.Tables.Contains("TablePH"))
                dt = ds.Tables["TablePH"];
            if (dt == null)
                return "";
            strList = string.Join(",", dt.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
            return strList;
        }

        public static DataSet GetDsSourceHTLT(DataSet dssrc, string strlist)
        {
            DataSet ds = dssrc.Copy();

            if (ds.Tables.Contains("TableNTInfo"))
                ds.Tables.Remove("TableNTInfo");

            // GetDmnt() also removes TableNTInfo from DsTrans as a side effect.
            ds.Tables.Add(GetDmnt().Copy());

            SqlCommand OnSql;

            OnSql = new SqlCommand("InPhieuhtLT");
            OnSql.CommandType = CommandType.StoredProcedure;
            OnSql.Parameters.Add(new SqlParameter("@sttList", strlist));

            DataSet dsrpt = Sql.ExcuteReader(OnSql);

            DataTable dt = dsrpt.Tables[0].Copy();
            dt.TableName = "table1";

            if (ds.Tables.Contains("table1"))
                ds.Tables.Remove(ds.Tables["table1"]);
            ds.Tables.Add(dt);
            return ds;
        }

        public static DataTable GetDmnt()
        {
            SqlCommand command = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            command.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            command.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");

            DataTable dtNT = Sql.ExcuteReader(command).Tables[0].Copy();
            dtNT.TableName = "TableNTInfo";

            // DsTrans loses TableNTInfo on every call, even though the new table is only returned.
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                DsTrans.Tables.Remove("TableNTInfo");
            return dtNT;
        }

        /// <summary>
        /// Returns null when the series code is not found.
        /// </summary>
        public static DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand comm = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            comm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable dt = Sql.ExcuteReader(comm).Tables[0];
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }

    }
}
