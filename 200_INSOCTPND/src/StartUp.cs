using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;

namespace INSOCTPND
{
    /// <summary>
    /// Voucher screen startup for voucher type PND, after its sibling Insoctpxd (PXD): it fills the
    /// shared StartUpTrans state that FrmINSOCTPND reads, then shows the window.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = string.Empty;
        public static SqlCommand TransFilterCmd;
        public static string tableList = string.Empty;
        public static string M_ma_gd = string.Empty;
        public static DateTime? M_NGAY_BAT_DAU = null;
        public static DateTime? M_NGAY_KET_THUC = null;

        public override void Run()
        {
            StartupBase.Namespace = "INSOCTPND";
            StartUpTrans.Ma_ct = "PND";
            StartUpTrans.filterId = "INSOCTPND";
            StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            StartUpTrans.DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);

            if (StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(840, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            if (StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(845, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
            M_ma_gd = StartUpTrans.DmctInfo["ma_gd"].ToString().Trim();
            tableList = string.Format("{0};{1}", StartUpTrans.DmctInfo["v_phdbf"].ToString().Trim(), StartUpTrans.DmctInfo["v_ctdbf"].ToString().Trim());
            StartUpTrans.filterView = tableList;
            StartUpTrans.M_ngay_lct = StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
            StartUpTrans.M_ong_ba = StartUpTrans.DmctInfo["m_ong_ba"].ToString();
            StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            StartUpTrans.Post_store = StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split('|');
            StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');

            // Users without the view right see only the vouchers they created.
            string sf = " AND 1=1";
            if (!LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                sf = " AND user_id0 = " + Sys.User.M_User_Id.ToString();

            if (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) && Sys.Option.M_CHK_DATE_YN == "1")
            {
                SelectTime frm = new SelectTime();
                frm.LanguageID = "INSOCTPNDSelTime";
                frm.ShowDialog();
                if (!frm.IsOK)
                    return;

                M_NGAY_BAT_DAU = (DateTime)frm.M_NGAY_CT1;
                M_NGAY_KET_THUC = (DateTime)frm.M_NGAY_CT2;
                sf += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
            }

            M_Tilte = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString());

            // The first '|' entry of Process_Store names the load procedure.
            string sp = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct;";
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0] != "")
                sp = string.Format(sp, StartUpTrans.Process_Store[0]);
            else
                sp = string.Format(sp, "[LoadVoucher]");

            TransFilterCmd = new SqlCommand(sp);
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? ("1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'") : "stt_rec = '" + StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + sf;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? StartUpTrans.M_sl_ct0 : 1;
            StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // A blank header row with an empty stt_rec and the base currency goes first; the window
            // reads rows by position (Rows[FrmINSOCTPND.iRow]).
            DataRow drTable0 = StartUpTrans.DsTrans.Tables[0].NewRow();
            drTable0["stt_rec"] = string.Empty;
            drTable0["ma_nt"] = StartUpTrans.M_ma_nt0;
            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drTable0, 0);

            StartUpTrans.tbStatus = StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);

            FrmINSOCTPND form = new FrmINSOCTPND();
            LorlaNor.SysFunc.LoadIcon(form);
            form.Title = M_Tilte;
            form.StartUpMain = this;
            form.ShowDialog();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Returns 0 after logging any error, so a failed lookup looks like a zero rate.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                return Sys.Data.ToDec(Sql.ExcuteScalar(cmd));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Deletes the voucher through DeleteVoucher, or the procedure entry 11 of Process_Store
        /// names; only a deletevoucher_ex procedure receives @Luu_tbl_xoa.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            string sp = "DeleteVoucher";
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 11 && StartUpTrans.Process_Store[11] != "")
                sp = StartUpTrans.Process_Store[11];

            if (sp.ToLower().Contains("deletevoucher_ex"))
                sp = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", sp);
            else
                sp = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", sp);
            SqlCommand cmd = new SqlCommand(sp);
            cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            cmd.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Narrows header and detail views to one voucher.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// For M_MA_NT: "" when the voucher at iRow uses the base currency, else its currency code.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
            {
                string ma_nt = StartUpTrans.DsTrans.Tables[0].Rows[FrmINSOCTPND.iRow]["ma_nt"].ToString();
                return ma_nt.Equals(StartUpTrans.M_ma_nt0) ? "" : ma_nt;
            }
            else if (code == "M_MA_NT0")
                return StartUpTrans.M_ma_nt0;
            return code;
        }

        /// <summary>
        /// Checks the voucher at the first header view row, through [INSOCTPND-CheckData] or the
        /// procedure entry 8 of Check_Valid_Store names.
        /// </summary>
        public static DataSet CheckData()
        {
            string sp = "exec [dbo].{0} @status, @stt_rec;";
            if (StartUpTrans.Check_Valid_Store != null && StartUpTrans.Check_Valid_Store.Length > 8 && StartUpTrans.Check_Valid_Store[8] != "")
                sp = string.Format(sp, StartUpTrans.Check_Valid_Store[8]);
            else
                sp = string.Format(sp, "[INSOCTPND-CheckData]");

            SqlCommand cmd = new SqlCommand(sp);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return Sql.ExcuteReader(cmd);
        }

        /// <summary>
        /// Puts the currency table (with the base currency and number-reading type) into _ds as
        /// TableNTInfo, replacing an older one.
        /// </summary>
        public static void GetDmnt(DataSet _ds)
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = Sys.Option.M_READ_NUM;
            DataSet dsSrc = Sql.ExcuteReader(cmd);
            DataTable dtbSrc = dsSrc.Tables[0];
            dtbSrc.TableName = "TableNTInfo";
            dsSrc.Tables.Remove(dtbSrc);
            if (_ds.Tables.IndexOf("TableNTInfo") >= 0) _ds.Tables.Remove("TableNTInfo");
            _ds.Tables.Add(dtbSrc);
        }

        /// <summary>
        /// The issue documents (F5 on a line) for the item and warehouse, with their prices, from
        /// [INSOCTPND-PX]; an empty table when the call fails.
        /// </summary>
        public static DataTable GetINSOCTPND_PX(string ma_vt, string ma_kho)
        {
            DataTable dt = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[INSOCTPND-PX] @ma_vt, @ma_kho");
                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt.Trim();
                cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = ma_kho.Trim();
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dt);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        /// <summary>
        /// The print source for continuous printing: a copy of dssrc with table1 from Get_InLTCT
        /// for the listed vouchers.
        /// </summary>
        public static DataSet GetDsSourceLT(DataSet dssrc, string sttlist)
        {
            DataSet dssource = dssrc.Copy();
            dssource.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

            SqlCommand cmd = new SqlCommand("Get_InLTCT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_ct", StartUpTrans.Ma_ct));
            cmd.Parameters.Add(new SqlParameter("@sttList", sttlist));

            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dt = ds.Tables[0].Copy();
            dt.TableName = "table1";
            if (dssource.Tables.Contains("table1"))
                dssource.Tables.Remove(dssource.Tables["table1"]);
            dssource.Tables.Add(dt);
            return dssource;
        }

        /// <summary>
        /// The comma list of the stt_rec of table "table" (else "TablePH"); "" when neither exists.
        /// </summary>
        public static string GetSttList(DataSet ds)
        {
            DataTable dt = null;
            if (ds.Tables.Contains("table"))
                dt = ds.Tables["table"];
            else if (ds.Tables.Contains("TablePH"))
                dt = ds.Tables["TablePH"];
            if (dt == null)
                return "";
            return string.Join(",", (from DataRow x in dt.Rows select x["stt_rec"].ToString().Trim()).Where(x => x != "").ToArray());
        }
    }
}
