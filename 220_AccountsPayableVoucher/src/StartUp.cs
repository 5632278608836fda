using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using SmVcLib4;
using DalnoLio;
using ZalsaNex;
using LorlaNor;
using SmErrorLib;

namespace AccountsPayableVoucher
{
    /// <summary>
    /// startup class, Chạy Form chứng từ APCTPN2 (CollectionVoucherForm)
    /// </summary>
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Stored Procedure cho việc Load Master và Detail (FrmTim sets its filters and reruns it)
        /// </summary>
        public static SqlCommand TransFilterCmd;
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        /// <summary>
        /// "1": goods lines flagged is_tlphi carry amounts collected on behalf (thu_ho).
        /// </summary>
        public static string M_THU_HO_NCT = string.Empty;
        /// <summary>
        /// ma_ms a goods line takes when its cell is empty (option M_MA_MS).
        /// </summary>
        public static string M_ma_ms = string.Empty;
        /// <summary>
        /// Invoices handed over for import (an XML file named on the command line); empty otherwise.
        /// </summary>
        public static DataSet DsImpInv = new DataSet();

        public override void Run()
        {
            StartupBase.Namespace = this.GetType().Namespace;
            try
            {
                StartupBase.Ma_ct = "PN2";
                filterId = "APCTPN2";

                string[] arguments = Environment.GetCommandLineArgs();
                // Index 0 is the executable; 1 the unit, 2 the XML file of invoices to import.
                if (arguments.Length >= 3 && System.IO.File.Exists(arguments[2]))
                    DsImpInv.ReadXml(arguments[2]);

                CommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
                DmctInfo = DataLoader.GetSqlFieldValue("dmct", "ma_ct", StartupBase.Ma_ct);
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

                M_THU_HO_NCT = StartupBase.SysObj.GetOption("M_THU_HO_NCT").ToString().Trim();
                M_ma_ms = StartupBase.SysObj.GetOption("M_MA_MS").ToString().Trim();
                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();
                Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
                int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
                // master;detail;tax views, searched by FrmTim
                filterView = string.Format("{0};{1};{2}", DmctInfo["v_phdbf"].ToString().Trim(), DmctInfo["v_ctdbf"].ToString().Trim(), DmctInfo["v_ctgtdbf"].ToString().Trim());

                string _phFilter;
                string _phFilterNgay_ct = " AND 1=1";
                // Without VIEW permission only the current user's vouchers are loaded.
                if (!SysFunc.CheckPermission(SmDefine.ActionTask.View, StartupBase.Menu_Id))
                    _phFilterNgay_ct = " AND user_id0 = " + Sys.User.M_User_Id.ToString();
                if (Editing_Stt_Rec.Equals(string.Empty))
                {
                    _phFilter = "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'";
                    if (Sys.Option.M_CHK_DATE_YN == "1")
                    {
                        // Cancelling the date dialog stops the screen from opening.
                        SmVoucherLib.SelectTime frmSelectTime = new SmVoucherLib.SelectTime();
                        frmSelectTime.ShowDialog();
                        if (!frmSelectTime.IsOK)
                            return;
                        M_NGAY_BAT_DAU = (DateTime)frmSelectTime.M_NGAY_CT1;
                        M_NGAY_KET_THUC = (DateTime)frmSelectTime.M_NGAY_CT2;
                        _phFilterNgay_ct += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                    }
                }
                else
                    _phFilter = "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'";

                string strSql = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
                // Entry 0 of Process_Store names the load procedure.
                if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                    strSql = string.Format(strSql, Process_Store[0]);
                else
                    strSql = string.Format(strSql, "[LoadVoucher]");
                TransFilterCmd = new SqlCommand(strSql);
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartupBase.Ma_ct;
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = _phFilter + _phFilterNgay_ct;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;

                // master, goods lines, VAT lines
                DsTrans = DataProvider.FillCommand(TransFilterCmd);
                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";
                DsTrans.Tables[2].DefaultView.Sort = "stt_rec0 ASC";

                // Add dòng trống cho table Master
                DataRow row = DsTrans.Tables[0].NewRow();
                row["stt_rec"] = string.Empty;
                row["ma_nt"] = Sys.Option.M_MA_NT0;
                DsTrans.Tables[0].Rows.InsertAt(row, 0);

                tbStatus = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct);
                CollectionVoucherForm frm = new CollectionVoucherForm();
                frm.Title = SysFunc.Cat_Dau(CommandInfo[StartupBase.M_LAN != "V" ? "bar2" : "bar"].ToString());
                frm.StartUpMain = this;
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
                string strSql = "DeleteVoucher";
                // Entry 11 of Process_Store names the delete procedure; only deletevoucher_ex
                // takes @Luu_tbl_xoa.
                if (Process_Store != null && Process_Store.Length > 11 && Process_Store[11].Trim() != "")
                    strSql = Process_Store[11];
                if (strSql.ToLower().Contains("deletevoucher_ex"))
                    strSql = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", strSql);
                else
                    strSql = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", strSql);
                SqlCommand cmd = new SqlCommand(strSql);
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

        /// <summary>
        /// Kiểm tra hợp lệ trước khi ghi phiếu; trả ra dataset gồm các mã lỗi
        /// </summary>
        public static DataSet CheckData()
        {
            string strSql = "exec [dbo].{0} @status, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8 && Check_Valid_Store[8].Trim() != "")
                strSql = string.Format(strSql, Check_Valid_Store[8]);
            else
                strSql = string.Format(strSql, "[APCTPN2-CheckData]");
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return Sql.ExcuteReader(cmd);
        }

        /// <summary>
        /// kiểm tra hóa đơn đầu vào đã có ở chứng từ khác chưa
        /// </summary>
        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand cmd = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            cmd.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            cmd.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            cmd.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;
            return (int)Sql.ExcuteScalar(cmd) == 1;
        }

        /// <summary>
        /// M_MA_NT gives "" for a voucher in the base currency, else its currency; M_MA_NT0 the base
        /// currency. Other codes are returned unchanged.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                string ma_nt = DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                return ma_nt.Trim().Equals(StartupBase.M_MA_NT0.Trim()) ? "" : ma_nt;
            }
            if (code == "M_MA_NT0")
                return StartupBase.M_MA_NT0;
            return code;
        }

        public static decimal ToDec(object value)
        {
            return Sys.Data.ToDec(value);
        }

        /// <summary>
        /// In chứng từ: opens the print window on the current voucher.
        /// </summary>
        public static void In()
        {
            FrmIn frmIn = new FrmIn();
            if (StartupBase.M_LAN != "V") frmIn.Title = "Print";
            frmIn.ShowDialog();
        }

        /// <summary>
        /// Prepares the current voucher of the print set for a template: mau is the base currency
        /// (isMaNt0) or not, lan the template's language.
        /// </summary>
        public static void ShowData(bool isMaNt0, string lan, DataSet ds)
        {
            ShowData(isMaNt0, lan, true, ds, DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
        }

        /// <summary>
        /// Adds the currency table (TableNTInfo) to the print set and writes the voucher's total
        /// in words (t_tt_in_word) in the template's language: t_tt read in the base currency for
        /// a base-currency template, else t_tt_nt in the voucher's currency. With filter set the
        /// print set's master and lines are first narrowed to stt_rec; otherwise the caller has
        /// narrowed them.
        /// </summary>
        public static void ShowData(bool isMaNt0, string lan, bool filter, DataSet ds, string stt_rec)
        {
            if (filter)
            {
                ds.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                ds.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                ds.Tables[1].DefaultView.Sort = "stt_rec0";
                ds.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            }

            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable tbNT = Sql.ExcuteReader(cmd).Tables[0].Copy();
            tbNT.TableName = "TableNTInfo";
            if (ds.Tables.IndexOf("TableNTInfo") >= 0)
                ds.Tables.Remove("TableNTInfo");
            ds.Tables.Add(tbNT);

            // "Anh" (English) templates read in English, the others in Vietnamese.
            string readLan = (lan ?? "").Trim().StartsWith("A") || (lan ?? "").Trim().StartsWith("E") ? "E" : "V";
            if (!ds.Tables[0].Columns.Contains("t_tt_in_word"))
                ds.Tables[0].Columns.Add("t_tt_in_word", typeof(string));
            foreach (DataRow dr in ds.Tables[0].Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString().Trim() == stt_rec.Trim()))
            {
                string ma_nt = isMaNt0 ? StartupBase.M_MA_NT0 : dr["ma_nt"].ToString().Trim();
                double amount = Convert.ToDouble(Sys.Data.ToDec(dr[isMaNt0 ? "t_tt" : "t_tt_nt"]));
                dr["t_tt_in_word"] = DocSo.Read(readLan, tbNT.Rows, ma_nt, amount, !isMaNt0);
            }
        }

        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            // The copy keeps the master filter; "table1" is replaced by the Get_InLTCT lines.
            DataSet dsPrint = dssrc.Copy();
            dsPrint.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartupBase.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable tbDetail = ds.Tables[0].Copy();
            tbDetail.TableName = "table1";
            if (dsPrint.Tables.Contains("table1"))
                dsPrint.Tables.Remove(dsPrint.Tables["table1"]);
            dsPrint.Tables.Add(tbDetail);
            return dsPrint;
        }

        /// <summary>
        /// The non-blank stt_rec of every master row ("table"), comma separated: "A1,B2".
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            DataTable tbMaster = ds.Tables.Contains("table") ? ds.Tables["table"] : ds.Tables[0];
            return String.Join(",", tbMaster.Rows
                .Cast<DataRow>()
                .Select(x => x["stt_rec"].ToString().Trim())
                .Where(x => x != "")
                .ToArray());
        }
    }
}
