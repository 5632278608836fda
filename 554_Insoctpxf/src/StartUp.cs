using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using JalroTra;
using SmDefine;
using SmVoucherLib;
using SmErrorLib;
using LorlaNor;
using LordeVik;
using Sql = JalroTra.Sql;

namespace Insoctpxf
{
    /// <summary>
    /// Entry point of the PXF stock-issue invoice screen (after INSOCTPXE's and INSocthda's
    /// StartUp): reads the voucher and system options into statics, loads the vouchers into
    /// DsTrans and opens FrmInsoctpxf modally.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static SqlCommand TransFilterCmd;
        public static DataRow qsResult;
        public static ActionTask currActionTask = ActionTask.Load;

        public static string M_Tilte = string.Empty;
        public static DateTime? M_NGAY_BAT_DAU = null;
        public static DateTime? M_NGAY_KET_THUC = null;
        public static string M_CHK_TON_MIN = string.Empty;
        public static string M_CHK_TON_VT = string.Empty;
        public static string M_2DVT_CK = "0";
        public static string M_SD_HDDT = string.Empty;
        public static string M_RELEASED_FC = string.Empty;
        public static int M_LIMIT_HDDT_CT = 0;
        public static string M_STORE_PH_HDDT = string.Empty;
        public static string M_TOOLTIP_CHECK_MST = string.Empty;
        public static string M_MUTI_TAX_HDDT = string.Empty;
        public static string M_ma_ms = string.Empty;
        public static string NCC_DV_HDDT = string.Empty;
        public static string Type_HD = "INVOICES";
        public static string stringBrowse1 = string.Empty;
        public static string stringBrowse2 = string.Empty;

        public override void Run()
        {
            StartupBase.Namespace = "Insoctpxf";
            Ma_ct = "PXF";
            filterId = "INSOCTPXF";
            Ws_Id = JalroTra.Sys.Option.M_WS_ID;
            M_User_Id = JalroTra.Sys.User.M_User_Id;
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(1395, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            if (DmctInfo == null)
            {
                ExMessageBox.Show(1400, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            filterView = string.Format("{0};{1}", DmctInfo["v_phdbf"].ToString().Trim(), DmctInfo["v_ctdbf"].ToString().Trim());

            // A user without View permission sees only the vouchers he entered.
            StringBuilder filter = new StringBuilder(" AND 1=1");
            if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, StartupBase.Menu_Id))
                filter = new StringBuilder(" AND user_id0 = " + JalroTra.Sys.User.M_User_Id);

            // The date range is asked only when listing vouchers and option M_CHK_DATE_YN is "1".
            if (Editing_Stt_Rec.Equals(string.Empty) && StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim() == "1")
            {
                SelectTime dt = new SelectTime();
                dt.LanguageID = "INSOCTPXFSelTime";
                dt.ShowDialog();
                if (!dt.IsOK)
                    return;
                M_NGAY_BAT_DAU = (DateTime)dt.M_NGAY_CT1;
                M_NGAY_KET_THUC = (DateTime)dt.M_NGAY_CT2;
                filter.Append(string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC));
            }

            M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
            M_CHK_TON_MIN = StartupBase.SysObj.GetOption("M_CHK_TON_MIN").ToString().Trim();
            M_CHK_TON_VT = StartupBase.SysObj.GetOption("M_CHK_TON_VT").ToString().Trim();
            M_2DVT_CK = StartupBase.SysObj.GetOption("M_2DVT_CK").ToString().Trim();
            M_MUTI_TAX_HDDT = StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();
            M_ma_ms = StartupBase.SysObj.GetOption("M_MA_MS").ToString().Trim();
            M_LIMIT_HDDT_CT = Convert.ToInt32(StartupBase.SysObj.GetOption("M_LIMIT_HDDT_CT"));
            M_SD_HDDT = StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Trim();
            if (M_SD_HDDT.Equals(string.Empty))
                M_SD_HDDT = "0";
            M_RELEASED_FC = StartupBase.SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
            if (M_RELEASED_FC.Equals(string.Empty))
                M_RELEASED_FC = "0";
            M_STORE_PH_HDDT = JalroTra.Sys.Var["M_STORE_PH_HDDT"].ToString().Trim();
            M_TOOLTIP_CHECK_MST = JalroTra.Sys.Var["M_TOOLTIP_CHECK_MST"].ToString().Trim();
            M_MST_CHECK = JalroTra.Sys.Option.M_MST_CHECK;

            // E-invoice provider of the current unit; stays "" when there is none.
            SqlCommand dvcsCommand = new SqlCommand("SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn WHERE a.ma_dvcs = @ma_dvcs");
            dvcsCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            DataSet dsDv = Sql.ExcuteReader(dvcsCommand);
            if (dsDv.Tables[0].Rows.Count > 0) NCC_DV_HDDT = dsDv.Tables[0].Rows[0][0].ToString().Trim();

            M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
            M_ong_ba = DmctInfo["m_ong_ba"].ToString();
            // '|' separated lists picked by position: Process_Store[0] loads, [11] prices,
            // [12] deletes; Check_Valid_Store[8] checks.
            Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
            Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
            int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);

            string loadStoredProcedure = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
            if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0] != string.Empty)
                loadStoredProcedure = string.Format(loadStoredProcedure, Process_Store[0]);
            else
                loadStoredProcedure = string.Format(loadStoredProcedure, "[LoadVoucher]");

            TransFilterCmd = new SqlCommand(loadStoredProcedure);
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (string.Empty.Equals(Editing_Stt_Rec) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'" : "stt_rec = '" + Editing_Stt_Rec + "'") + filter;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = string.Empty.Equals(Editing_Stt_Rec) ? M_sl_ct0 : 1;

            DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // A blank header row with an empty stt_rec comes first, carrying the default currency.
            DataRow drinr = DsTrans.Tables[0].NewRow();
            drinr["stt_rec"] = string.Empty;
            drinr["ma_nt"] = DmctInfo["ma_nt"];
            DsTrans.Tables[0].Rows.InsertAt(drinr, 0);

            SqlCommand statusCmd = new SqlCommand("Select * from dmPost where ma_ct like '%' + @ma_ct + '%'");
            statusCmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            tbStatus = DataProvider.FillCommand(StartupBase.SysObj, statusCmd).Tables[0];

            // The browse strings of the command row: fields;headers of the list and of the detail.
            string browse = (M_LAN.Equals("V") ? CommandInfo["Vbrowse1"] : CommandInfo["Ebrowse1"]).ToString().Trim();
            if (browse != string.Empty)
            {
                string[] ht = browse.Split('|');
                stringBrowse1 = ht[0];
                stringBrowse2 = ht.Length > 1 ? ht[1] : string.Empty;
            }

            M_Tilte = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            FrmInsoctpxf frm = new FrmInsoctpxf();
            frm.StartUpMain = this;
            frm.Title = M_Tilte;
            frm.ShowDialog();

            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>Stored rate of a currency on a day; 0 when there is none.</summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand comText = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                comText.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                comText.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object obj = Sql.ExcuteScalar(comText);
                return Convert.ToDecimal(obj.Equals(DBNull.Value) ? 0 : obj);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>Limits the header and detail views to one voucher.</summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// Re-reads the e-invoice fields of one voucher into the header row the view shows (the
        /// view must already be filtered to it).
        /// </summary>
        public static void refresh(string _stt_rec)
        {
            SqlCommand cmd = new SqlCommand("SELECT so_ct,ngay_ct,ngay_lct,mau_hddt,sd_hddt_yn,so_seri_hddt,so_ct_hddt,tinh_trang_hddt,sl_in,[status] FROM " + DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            DataTable d = Sql.ExcuteReader(cmd).Tables[0];
            if (d.Rows.Count == 0)
                return;
            DataRowView dr = DsTrans.Tables[0].DefaultView[0];
            DataRow drd = d.Rows[0];
            dr.BeginEdit();
            foreach (DataColumn c in d.Columns)
                if (DsTrans.Tables[0].Columns.Contains(c.ColumnName))
                    dr[c.ColumnName] = drd[c];
            dr.EndEdit();
        }

        public static string GetLanguageString(string code, string language)
        {
            switch (code)
            {
                case "M_MA_NT":
                    return (!DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0)
                        ? DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                        : "");
                case "M_MA_NT0":
                    return StartupBase.M_MA_NT0;
                default:
                    return code;
            }
        }

        /// <summary>Server checks of the shown voucher (Check_Valid_Store[8]).</summary>
        public static DataSet CheckData()
        {
            string checkValidStore = "exec [dbo].{0} @status, @stt_rec;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8)
                checkValidStore = string.Format(checkValidStore, Check_Valid_Store[8]);
            else
                checkValidStore = string.Format(checkValidStore, "[INCTPXF-CheckData]");
            SqlCommand comText = new SqlCommand(checkValidStore);
            comText.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            comText.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return Sql.ExcuteReader(comText);
        }

        public static DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand comText = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            comText.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable dt = Sql.ExcuteReader(comText).Tables[0];
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }

        /// <summary>The currency list as a detached table named TableNTInfo.</summary>
        public static DataTable GetDmnt()
        {
            SqlCommand comText = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            comText.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            comText.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataSet dsdmnt = Sql.ExcuteReader(comText);
            DataTable dt = dsdmnt.Tables[0];
            dt.TableName = "TableNTInfo";
            dsdmnt.Tables.Remove(dt);
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                DsTrans.Tables.Remove("TableNTInfo");
            return dt;
        }

        /// <summary>Receipt prices of an item in a warehouse for the issue (Process_Store[11]).</summary>
        public static DataTable GetGiaPN(string ngay_ct, string ma_vt, string ma_kho, string ma_kh)
        {
            string getGiaXuat = "Exec {0} @ngay_ct, @ma_vt, @ma_kho, @ma_kh;";
            if (Process_Store != null && Process_Store.Length > 11)
                getGiaXuat = string.Format(getGiaXuat, Process_Store[11]);
            else
                getGiaXuat = string.Format(getGiaXuat, "[INCTPXF-PN]");
            SqlCommand comText = new SqlCommand(getGiaXuat);
            comText.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = ngay_ct;
            comText.Parameters.Add("@ma_vt", SqlDbType.Char, 16).Value = ma_vt;
            comText.Parameters.Add("@ma_kho", SqlDbType.Char, 8).Value = ma_kho;
            comText.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
            DataSet dsPGia = Sql.ExcuteReader(comText);
            DataTable dtPGia = dsPGia.Tables[0];
            dsPGia.Tables.Remove(dtPGia);
            return dtPGia;
        }

        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            // As INSOCTPN4's: price, amount, account and warehouse fields are read-only for types
            // 71 and 81; every other field only for 81.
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

        public static readonly string[] list7181 = new string[] { "71", "81" };

        public static bool IsLoai7181(string loai_vt)
        {
            return list7181.Any(a => a == loai_vt);
        }
    }
}
