/*
 * Loads and opens the voucher module. Run reads options from StartupBase.SysObj, loads the command
 * and voucher-type settings and can ask for a date range. It then builds the LoadVoucher filters,
 * fills DsTrans, inserts a blank master row and shows FrmApctpn9 modally. Static helpers then work
 * on the shared DsTrans and the values Run stored, so Run must complete before they are called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SmVoucherLib;
using System.Data;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;


namespace Apctpn9
{
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Filled from the browse2 setting split on '|'; they stay empty when that setting is
        /// blank.
        /// </summary>
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static SqlCommand TransFilterCmd;
        /// <summary>
        /// Ngày chứng từ bắt đầu
        /// </summary>
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Both stay null unless the user confirms the startup date prompt; FrmCopy uses them as
        /// the allowed range.
        /// </summary>
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        public static string M_Tilte = string.Empty;

        /// <summary>
        /// When this option is 1 and no record is being edited, Run asks for a date range.
        /// </summary>
        public static string M_CHK_DATE_YN = "";

        public override void Run()
        {
            StartupBase.Namespace = "Apctpn9";
            Ma_ct = "PN9";
            filterId = "APCTPN9";

            // GetCommandLineArgs puts the executable path at index 0, so index 2 is the second
            // argument passed to the program; an existing file at that path is loaded as XML into
            // DsImpInv.
            string[] arguments = Environment.GetCommandLineArgs();

            if (arguments.Length >= 3)
            {
                string ma_dvcs = arguments[1];
                string disfilePath = arguments[2];

                if (System.IO.File.Exists(disfilePath))
                {
                    DsImpInv.ReadXml(disfilePath);
                }
            }
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

            M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();
            M_CHK_HD_VAO = Convert.ToInt16(StartupBase.SysObj.GetOption("M_CHK_HD_VAO").ToString());
            M_ngay_ct0 = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

            #region "LOAD: COMMANDINFO, DMCT"

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
           
            DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);
            if (DmctInfo == null)
            {
                ExMessageBox.Show(925, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) { Application.Current.Shutdown(); }
                return;
            }
            M_ngay_lct = SmVoucherLib.StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
            int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
            FrmApctpn9 _obj = new FrmApctpn9();

            filterView = string.Format("{0};{1};{2}", DmctInfo["v_phdbf"].ToString().Trim(), DmctInfo["v_ctdbf"].ToString().Trim(), DmctInfo["v_ctgtdbf"].ToString().Trim());

            #endregion
            #region "Exit run if CommandInfo == null"

            if (CommandInfo == null)
            {
                ExMessageBox.Show(920, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Inside the ZalnoVel host only this module returns, so the host keeps running.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) { Application.Current.Shutdown(); }
                return;
            }

            #endregion
            #region "Create filer dialog"

            string[] _strings = null;
            if (M_LAN.Equals("V"))
            {
                // The language option selects the Vietnamese or English variant; a non-blank value
                // must contain at least one '|', because the second part is read below.
                if (CommandInfo["Vbrowse2"].ToString().Trim() != "") _strings = CommandInfo["Vbrowse2"].ToString().Split('|');
            }
            else if (CommandInfo["Ebrowse2"].ToString().Trim() != "") _strings = CommandInfo["Ebrowse2"].ToString().Split('|');

            if (_strings != null)
            {
                stringBrowse1 = _strings[0];
                stringBrowse2 = _strings[1];
            }
            #endregion

            M_Tilte = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            // Kiem tra xem User_ID có quyen hay khong
            string filterPermission = " AND 1=1";
            // Without View permission the user sees only vouchers whose user_id0 is their own id;
            // otherwise the always-true AND 1=1 adds nothing.
            if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id)) { filterPermission = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(); }

            M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
            // The prompt is skipped when a specific record was passed on the command line;
            // cancelling it leaves the range null and the query not filtered by date.
            if (SmVoucherLib.StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
            {
                SelectTime frm = new SelectTime();
                frm.LanguageID = "APCTPN9SelTime";
                LorlaNor.SysFunc.LoadIcon(frm);
                frm.ShowDialog();
                if (frm.IsOK)
                {
                    M_NGAY_BAT_DAU = (DateTime)frm.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)frm.M_NGAY_CT2;
                    // Both bounds are written as yyyyMMdd literals, and BETWEEN includes both
                    // ends.
                    filterPermission += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }
            }

            #region "Get DataSet"

            TransFilterCmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @Sl_ct");
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
            // Browsing filters by the current unit and editing filters by the given stt_rec, with
            // single quotes doubled in both. Example: record A1 opened by a user with id 5 who
            // lacks View permission gives stt_rec = 'A1' AND user_id0 = 5.
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'") + filterPermission;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = M_sl_ct0;
            DsTrans = SmVoucherLib.DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);

            // Tables 0, 1 and 2 are used as the master table and two detail tables; the master
            // view is ordered by date then number, and the detail views by stt_rec0.
            DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            DsTrans.Tables[2].DefaultView.Sort = "stt_rec0";

            // A blank master row with an empty stt_rec and the base currency goes first in the
            // Rows collection; DataFilter with an empty stt_rec selects it.
            DataRow masterRow = DsTrans.Tables[0].NewRow();
            masterRow["stt_rec"] = string.Empty;
            masterRow["ma_nt"] = M_ma_nt0;
            DsTrans.Tables[0].Rows.InsertAt(masterRow, 0);
            #endregion

            tbStatus = StartupBase.SysObj.GetPostInfo(Ma_ct);

            _obj.Title = M_Tilte;
            _obj.StartUpMain = this;
            LorlaNor.SysFunc.LoadIcon(_obj);
            // ShowDialog blocks, so Run returns only after the form closes.
            _obj.ShowDialog();
        }

        /// <summary>
        /// Returns the server's rate for a currency and day; a database null or any exception gives
        /// 0, and exceptions are logged rather than rethrown.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {   //Lấy tỉ giá theo ma_nt và ngay
            try
            {
                SqlCommand _objCommand = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                _objCommand.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                _objCommand.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object _objTyGia = StartupBase.SysObj.ExcuteScalar(_objCommand);
                decimal _ty_gia = System.Convert.ToDecimal(_objTyGia.Equals(DBNull.Value) ? 0 : _objTyGia);
                return _ty_gia;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        public static void DataFilter(string stt_rec)
        {
            // Filters all three views to one voucher by stt_rec. Row 0 of the master view is then
            // that voucher, which is the row GetLanguageString and CheckData read.
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            DsTrans.Tables[2].DefaultView.Sort = "stt_rec0";
        }

        public static string GetLanguageString(string code, string language)
        {
            // Returns empty text when the current voucher uses the base currency, otherwise its
            // currency code; M_MA_NT0 maps to the base currency, and any other code is returned as
            // given.
            if (code == "M_MA_NT")
            {
                if (DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(M_ma_nt0))
                    return "";
                else
                    return DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
            if (code == "M_MA_NT0")
            {
                return M_ma_nt0;
            }
            return code;
        }

        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM"); ;

            // Copy gives a table detached from the reader's DataSet, so it can be added to another
            // DataSet; any existing TableNTInfo is removed from DsTrans, but the copy is not added
            // here.
            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0) { DsTrans.Tables.Remove("TableNTInfo"); }

            return dt;
        }

        public static DataSet CheckData()
        {
            SqlCommand cmd = new SqlCommand("exec [dbo].[APCTPN9-CheckData] @status, @stt_rec");
            // Status and stt_rec come from row 0 of the master view, so the intended voucher must
            // be the first visible row when this runs.
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return StartupBase.SysObj.ExcuteReader(cmd);
        }

        public static DataSet DsImpInv = new DataSet();

        public static bool CheckExistHDVao(string stt_rec, string so_ct0, string so_seri0, string ngay_ct0, string ma_so_thue)
        {
            SqlCommand _objCom = new SqlCommand("Exec CheckExistsHDVao @stt_rec, @so_ct0, @so_seri0, @ngay_ct0, @ma_so_thue");
            _objCom.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            _objCom.Parameters.Add("@so_ct0", SqlDbType.VarChar).Value = so_ct0;
            _objCom.Parameters.Add("@so_seri0", SqlDbType.VarChar).Value = so_seri0;
            _objCom.Parameters.Add("@ngay_ct0", SqlDbType.VarChar).Value = ngay_ct0;
            _objCom.Parameters.Add("@ma_so_thue", SqlDbType.VarChar).Value = ma_so_thue;

            // The scalar is cast straight to int, and only a result of 1 returns true.
            int temp = (int)StartupBase.SysObj.ExcuteScalar(_objCom);
            if (temp == 1)
            {
                return true;
            }
            return false;
        }
    }
}
