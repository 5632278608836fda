using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Linq;

using JalroTra;
using SmDefine;
using SmVoucherLib;
using SmReport;
using SysLib;
using Sql = JalroTra.Sql;
using SmErrorLib;
using LorlaNor;
using LordeVik;
using InvtLib;
using System.Collections.Generic;

namespace ZCINCTPXV
{
    /// <summary>
    /// Entry point of the ZCINCTPXV transfer-issue screen, after 218_INSOCTPXE's StartUp (its
    /// window FrmINCTPXV is a version of FrmINSOCTPXE): reads the voucher and system options into
    /// static fields, loads the vouchers the user may see into DsTrans and opens FrmINCTPXV
    /// modally. The voucher code is the command row's ma_ct.
    /// </summary>
    public class StartUp : StartUpTrans
	{
		public static SqlCommand TransFilterCmd;
		public static bool IsQLHD;
		public static DateTime ngay_gia_px;
		public static DateTime? M_NGAY_BAT_DAU;
		public static DateTime? M_NGAY_KET_THUC;
		public static string M_CHK_TON_MIN;
		public static DataRow qsResult;
		public static string M_TT_AD_HDDT;

		public static ActionTask currActionTask = ActionTask.Load;

        public static String M_Tilte = String.Empty; //Tittle của màn hình xử lý
        public static String M_ma_nt = String.Empty;

		public static String M_CHK_DATE_YN = "";
		public static String M_SD_HDDT  = String.Empty;
		public static String M_SD_TOKEN = String.Empty;
		public static String M_RELEASED_FC = String.Empty;
		public static bool IsUsingDefault2DVT = false;
		public static int M_LIMIT_HDDT_CT = 0;
		public static String M_CT_PN_DC = String.Empty;
		public static String M_CHK_TON_VT = String.Empty;
		public static String M_2DVT_CK = String.Empty;
		public static String M_TON_KHO13_2DVT = String.Empty;

		public override void Run()
		{
			StartupBase.Namespace = "ZCINCTPXV";
			StartUp.filterId = "ZCINCTPXV";
			StartUp.CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
			if (StartUp.CommandInfo == null)
			{
				ExMessageBox.Show(1395, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Shut the application down only when it runs as its own process. Hosted inside
                // ZalnoVel, the screen just returns.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
			}

            StartUp.Ma_ct = StartUp.CommandInfo["ma_ct"].ToString().Trim();
			StartUp.DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartUp.Ma_ct);
            if (StartUp.DmctInfo == null)
            {
                ExMessageBox.Show(1400, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

			StartUp.filterView = String.Format("{0};{1}", StartUp.DmctInfo["v_phdbf"].ToString().Trim(), StartUp.DmctInfo["v_ctdbf"].ToString().Trim());
            FrmINCTPXV frm = new FrmINCTPXV();

            // The leading " AND" lets this be appended straight after the header filter built
            // below.
            StringBuilder filter = new StringBuilder(" AND 1=1");

            if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, StartupBase.Menu_Id))
                filter = new StringBuilder(" AND user_id0 = " + JalroTra.Sys.User.M_User_Id);

			M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();

            // The date range is asked for only when listing vouchers, not when opening one record
            // (Editing_Stt_Rec set), and only when option M_CHK_DATE_YN is "1".
            if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
            {
                SelectTime dt = new SelectTime();
                dt.LanguageID = "ZCINCTPXVSelTime";
                dt.ShowDialog();
                // Cancelling the date dialog returns before the form is built, and no shutdown is
                // requested.
                if (!dt.IsOK)
                    return;
                else
                {
                    M_NGAY_BAT_DAU = (DateTime)dt.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (DateTime)dt.M_NGAY_CT2;
                    // Dates are written as yyyyMMdd, so the literal does not depend on culture.
                    // BETWEEN includes both end days.
                    filter.Append(string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC));
                }
            }

			M_TT_AD_HDDT = StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString();

			Ws_Id = JalroTra.Sys.Option.M_WS_ID;
            M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
			M_CHK_TON_MIN = StartupBase.SysObj.GetOption("M_CHK_TON_MIN").ToString();

            Object oValue = StartupBase.SysObj.GetOption("M_NGAY_GIA_PX");
            // DateTime.Parse uses the current culture and throws if the option does not hold a
            // date.
            ngay_gia_px = DateTime.Parse(oValue.ToString());

			M_RELEASED_FC = StartupBase.SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
			// Blank options fall back to fixed defaults: "0" here and for M_SD_HDDT and
			// M_SD_TOKEN, "2" for M_CT_PN_DC.
			if (M_RELEASED_FC.Equals(string.Empty))
				M_RELEASED_FC = "0";

			M_LIMIT_HDDT_CT = Convert.ToInt16(StartupBase.SysObj.GetOption("M_LIMIT_HDDT_CT"));
			M_SD_HDDT = StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Trim();
			if (M_SD_HDDT.Equals(string.Empty))
				M_SD_HDDT = "0";
			M_SD_TOKEN = StartupBase.SysObj.GetOption("M_SD_TOKEN").ToString().Trim();
			if (M_SD_TOKEN.Equals(string.Empty))
				M_SD_TOKEN = "0";

			M_CT_PN_DC = StartupBase.SysObj.GetOption("M_CT_PN_DC").ToString().Trim();
			if (M_CT_PN_DC.Equals(string.Empty))
				M_CT_PN_DC = "2";

			M_CHK_TON_VT = JalroTra.Sys.Option.M_CHK_TON_VT.Trim();
			M_2DVT_CK = JalroTra.Sys.Option.M_2DVT_CK.Trim();
			M_TON_KHO13_2DVT = JalroTra.Sys.Option.M_TON_KHO13_2DVT.Trim();
			// All three stock options must match before the default second unit is used.
			if(JalroTra.Sys.Option.M_TON_KHO13.Equals("1") && JalroTra.Sys.Option.M_2DVT_CK.Equals("1"))
				if (JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("2"))
					IsUsingDefault2DVT = true;

			StartUp.M_ngay_lct = StartUp.DmctInfo["m_ngay_lct"].ToString();
            StartUp.M_ong_ba = StartUp.DmctInfo["m_ong_ba"].ToString();
            // These '|' separated lists are indexed by position. Index 0 of Process_Store loads,
            // 11 fetches prices and 12 deletes. Index 8 of Check_Valid_Store checks, and index 3
            // of Post_store posts. A shorter list falls back to the named default procedure.
            StartUp.Check_Valid_Store = StartUp.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            StartUp.Post_store = StartUp.DmctInfo["Post_store"].ToString().Trim().Split('|');
            StartUp.Process_Store = StartUp.DmctInfo["Process_Store"].ToString().Trim().Split('|');
            Int32.TryParse(StartUp.DmctInfo["m_sl_ct0"].ToString(), out StartUp.M_sl_ct0);

            String loadStoredProcedure = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
			if (StartUp.Process_Store != null && StartUp.Process_Store.Length > 0 && StartUp.Process_Store[0].Trim() != "")
				loadStoredProcedure = String.Format(loadStoredProcedure, StartUp.Process_Store[0]);
			else
                loadStoredProcedure = String.Format(loadStoredProcedure , "[LoadVoucher]");

			TransFilterCmd = new SqlCommand(loadStoredProcedure);

			TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
			// With no record being edited, the header filter is limited to the current unit.
			// Otherwise it picks the single stt_rec. The permission and date filter are appended
			// in both cases, e.g. "1=1 AND ma_dvcs = '…' AND user_id0 = 7".
			TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (String.Empty.Equals(StartUp.Editing_Stt_Rec) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'" : "stt_rec = '" + StartUp.Editing_Stt_Rec + "'") + filter;
			TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";

			TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
			// The voucher count is M_sl_ct0 when listing and 1 when opening one record.
			TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = String.Empty.Equals(StartUp.Editing_Stt_Rec) ? M_sl_ct0 : 1;

			DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);

			// Headers are shown by date, then by number. Details are kept in stt_rec0 order.
			StartUp.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";

            StartUp.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

			DataRow drinr = DsTrans.Tables[0].NewRow();
			drinr["stt_rec"] = string.Empty;
			drinr["ma_nt"]   = DmctInfo["ma_nt"];
			drinr["sl_in"]   = 0;
			// A blank header row with an empty stt_rec is placed first in the table. It carries
			// the voucher's default currency and a print count of 0.
			DsTrans.Tables[0].Rows.InsertAt(drinr, 0);
            SqlCommand cmdStatus = new SqlCommand("Select * from dmPost where ma_ct like '%' + @ma_ct + '%'");
            cmdStatus.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUp.Ma_ct;
            StartUp.tbStatus = DataProvider.FillCommand(StartupBase.SysObj, cmdStatus).Tables[0];
			SqlCommand cmdCheck = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
			cmdCheck.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + StartUp.Ma_ct + "%";
			// True when any v_dmmauhd row lists this voucher code in ma_ct_qs.
			IsQLHD = Convert.ToDecimal(Sql.ExcuteScalar(cmdCheck)) != 0;

			StartUp.M_Tilte = StartUp.M_LAN.Equals("V") ? SysFunc.Cat_Dau(StartUp.CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(StartUp.CommandInfo["bar2"].ToString());

			frm.StartUpMain = this;//Chuyển toàn bộ StartUpProgram cho Form
			frm.Title = M_Tilte;
			frm.ShowDialog();
            
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
			    Application.Current.Shutdown();
		}

		/// <summary>
		/// Combines the PNA, PNB and PND results into one DataSet, headers in table 0 and details
		/// in table 1. On an exception the error is logged and whatever was filled so far is
		/// returned.
		/// </summary>
		public static DataSet LoadPN(string filterPH)
        {
            DataSet dsTmp = new DataSet();
            try
            {
                SqlCommand cmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
                
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PNA";
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filterPH;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                // A count of -1 is passed for every code.
                cmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;

                dsTmp = DataProvider.FillCommand(StartupBase.SysObj, cmd);

                cmd.Parameters["@ma_ct"].Value = "PNB";
                DataSet dsNhapBU = DataProvider.FillCommand(StartupBase.SysObj, cmd);
                // Rows from the later codes are added to the PNA tables. Columns absent from the
                // PNA result are dropped.
                dsTmp.Tables[0].Merge(dsNhapBU.Tables[0], true, MissingSchemaAction.Ignore);
                dsTmp.Tables[1].Merge(dsNhapBU.Tables[1], true, MissingSchemaAction.Ignore);

                cmd.Parameters["@ma_ct"].Value = "PND";
                dsNhapBU = DataProvider.FillCommand(StartupBase.SysObj, cmd);
                dsTmp.Tables[0].Merge(dsNhapBU.Tables[0], true, MissingSchemaAction.Ignore);
                dsTmp.Tables[1].Merge(dsNhapBU.Tables[1], true, MissingSchemaAction.Ignore);
                StartUp.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";

                StartUp.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dsTmp;
        }

        /// <summary>
        /// Returns the stored rate for a currency on a day. A NULL result and any exception both
        /// give 0, so 0 means "no rate" to callers.
        /// </summary>
        static public decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand comText = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                
                comText.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                comText.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                
                object obj = Sql.ExcuteScalar(comText);
                decimal val = Convert.ToDecimal(obj.Equals(DBNull.Value) ? 0 : obj);

                return val;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

		/// <summary>
		/// Limits both header and detail views to one voucher. The detail sort is set again so
		/// lines stay in stt_rec0 order.
		/// </summary>
		public static void DataFilter(string stt_rec)
		{
			StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
			StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
			StartUp.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
		}

		public static string GetLanguageString(string code, string language)
		{
			switch (code)
			{
				case "M_MA_NT":
					// Gives an empty string when the current voucher is in the base currency. This
					// reads view row 0, so the header view must not be empty.
					return (!StartUp.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0)
						? StartUp.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
						: "");

				case "M_MA_NT0":
					return StartupBase.M_MA_NT0;

				default:
					return code;
			}
		}

		public static DataSet CheckData(int mode)
        {
			string checkValidStore = "exec [dbo].{0} @status, @mode, @stt_rec;";
			if (StartUp.Check_Valid_Store != null && StartUp.Check_Valid_Store.Length > 8)
				checkValidStore = String.Format(checkValidStore, StartUp.Check_Valid_Store[8]);
			else
				checkValidStore = String.Format(checkValidStore , "[ZCINCTPXV-CheckData]");

			SqlCommand comText = new SqlCommand(checkValidStore);
            
            // Status and stt_rec come from the first row of the header view. The view must already
            // be filtered to the voucher being checked.
            comText.Parameters.Add("@status", SqlDbType.Char, 1).Value = StartUp.DsTrans.Tables[0].DefaultView[0]["status"];
            comText.Parameters.Add("@mode", SqlDbType.Int).Value = mode;
            comText.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            
            return Sql.ExcuteReader(comText);
        }

        static public DataRow GetDmqsInfo(string ma_qs)
        {
            SqlCommand comText = new SqlCommand("SELECT * FROM dmqs WHERE ma_qs = @ma_qs");
            comText.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable dt = Sql.ExcuteReader(comText).Tables[0];
            // Returns null when the series code does not exist.
            if (dt.Rows.Count > 0)
                return dt.Rows[0];

            return null;
        }

        static public bool CheckQsPN(string ma_qs_pn, string so_ct_pn)
        {
            SqlCommand comText = new SqlCommand("exec [CheckQsPN] @ma_qs_pn,@so_ct_pn");
            
            comText.Parameters.Add("@ma_qs_pn", SqlDbType.Char, 16).Value = ma_qs_pn;
            comText.Parameters.Add("@so_ct_pn", SqlDbType.Char, 16).Value = so_ct_pn;
            
            DataSet ds = Sql.ExcuteReader(comText);
            
            // True only when the procedure returns at least one row.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) return true;
            
            return false;
        }

		static public void GetDmnt(DataSet ds)
		{
			SqlCommand comText = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
			comText.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = JalroTra.StartupBase.M_MA_NT0;
			comText.Parameters.Add("@Type", SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
			DataSet dsdmnt = Sql.ExcuteReader(comText);
			DataTable dt = dsdmnt.Tables[0];
			dt.TableName = "TableNTInfo";
			// A DataTable can belong to only one DataSet, so it is detached before being added to
			// ds. An existing TableNTInfo is removed first so the name does not clash.
			dsdmnt.Tables.Remove(dt);
			if (ds.Tables.IndexOf("TableNTInfo") >= 0)
				ds.Tables.Remove("TableNTInfo");
			ds.Tables.Add(dt);
		}

		/// <summary>
		/// Receipt prices of an item in a warehouse for a project (ma_vv) and lot, through the
		/// command's price procedure (Process_Store[11]).
		/// </summary>
		static public DataTable GetGiaPN(string ngay_ct, string ma_vt, string ma_kho, string ma_vv, string ma_lot)
        {
			string getGiaXuat = "Exec {0} @ngay_ct, @ma_vt, @ma_kho, @ma_vv, @ma_lot;";
			if (StartUp.Process_Store != null && StartUp.Process_Store.Length > 11)
				getGiaXuat = String.Format(getGiaXuat, StartUp.Process_Store[11]);
			else
				getGiaXuat = String.Format(getGiaXuat , "[ZCINCTPXV-PN]");

			SqlCommand comText = new SqlCommand(getGiaXuat);
            
            comText.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = ngay_ct;
            comText.Parameters.Add("@ma_vt", SqlDbType.Char, 16).Value = ma_vt;
            comText.Parameters.Add("@ma_kho", SqlDbType.Char, 8).Value = ma_kho;
            comText.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
            comText.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
            
            DataSet dsPGia = Sql.ExcuteReader(comText);
            
            DataTable dtPGia = dsPGia.Tables[0];
            dsPGia.Tables.Remove(dtPGia);
            return dtPGia;
        }


		/// <summary>
		/// Deletes a voucher. When isNd51 is set, it also runs the invoice post procedure, and on
		/// Void it steps the series counter back.
		/// </summary>
		public static void DeleteVoucher(string _stt_rec, string ma_qs, ActionTask action, bool isNd51, int luu_tbl_xoa)
        {
			string delVoucher = "DeleteVoucher";
			if (StartUp.Process_Store != null && StartUp.Process_Store.Length > 12)
				delVoucher = StartUp.Process_Store[12];

			// Only the _ex procedure text uses @Luu_tbl_xoa. The parameter is still added in both
			// cases.
			if(delVoucher.ToLower().Contains("deletevoucher_ex"))
				delVoucher = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", delVoucher);
			else
				delVoucher = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", delVoucher);

			SqlCommand comText = new SqlCommand(delVoucher);
            
            comText.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
            comText.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
			comText.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;

			Sql.ExcuteNonQuery(comText);

			if (isNd51)
            {
				String sPostCTHHD = "exec [dbo].{0} @stt_rec;";
				if(StartUp.Post_store != null && StartUp.Post_store.Length > 3)
					sPostCTHHD = String.Format(sPostCTHHD, StartUp.Post_store[3]);
				else
					sPostCTHHD = String.Format(sPostCTHHD , "[ZCINCTPXV-PostCTHHD]");
				
				comText = new SqlCommand(sPostCTHHD);
                
				// These statements follow the post procedure in the same batch. They move the
				// series' last number back by one.
				if (action == ActionTask.AddCancel)
				{
					comText.CommandText += " DECLARE @ngay_ct smalldatetime;";
					comText.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";

					// Example: with so_ct 1 and so_ct1 1, both become 0 and are equal, so the date
					// returns to the series start date ngay_qs1. With so_ct 105, the date becomes
					// that of the latest numbered cthhd row. If no dmqs row matches, the UPDATE
					// changes nothing.
					comText.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
					comText.CommandText += " IF @so_ct = @so_ct1";
					comText.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
					comText.CommandText += " ELSE";
					comText.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";                    

					// ISNULL keeps ngay_qs1 when no numbered cthhd row was found.
					comText.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
					comText.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
				}

				comText.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;

				Sql.ExcuteNonQuery(comText);
			}
		}

		/// <summary>
		/// Copies the data set and swaps table1 for the print detail rows of the listed vouchers.
		/// </summary>
		static public System.Data.DataSet GetDsSourceLT(System.Data.DataSet dssrc, string sttlist)
		{
			System.Data.DataSet ds = dssrc.Copy();
			// DataSet.Copy does not carry the view's RowFilter, so it is copied across.
			ds.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;

			SqlCommand comText = new SqlCommand("Get_InLTCT");
			comText.CommandType = CommandType.StoredProcedure;
			comText.Parameters.Add(new SqlParameter("@ma_ct", Ma_ct));
			comText.Parameters.Add(new SqlParameter("@sttList", sttlist));
			System.Data.DataSet dsnew = Sql.ExcuteReader(comText);
			System.Data.DataTable dt = dsnew.Tables[0];
			dsnew.Tables.Remove(dt);
			dt.TableName = "table1";
			ds.Tables.Remove(ds.Tables["table1"]);
			ds.Tables.Add(dt);
			return ds;
		}

		/// <summary>
		/// Builds a comma-separated stt_rec list. Blank values such as the leading empty row are
		/// skipped, so "A1", "", "B2" give "A1,B2".
		/// </summary>
		static public string GetSttList(System.Data.DataSet ds)
		{
			string sttlist = "";
			System.Data.DataTable dtable = ds.Tables["table"];
			sttlist = string.Join(",", dtable.Rows.Cast<System.Data.DataRow>()
							.Select(x => x["stt_rec"].ToString().Trim())
							.Where(x => x != "")
							.ToArray<string>());
			return sttlist;
		}

		/// <summary>
		/// Like GetDsSourceLT but for InPhieuhtLT. It also refreshes TableNTInfo with the current
		/// currency list.
		/// </summary>
		static public DataSet GetDsSourceHTLT(DataSet dssrc, string sttlist)
		{
			DataSet ds = dssrc.Copy();

			if (ds.Tables.Contains("TableNTInfo"))
				ds.Tables.Remove("TableNTInfo");
			ds.Tables.Add(GetDmnt().Copy());

			SqlCommand comText = new SqlCommand("InPhieuhtLT");
			comText.CommandType = CommandType.StoredProcedure;
			comText.Parameters.Add(new SqlParameter("@sttList", sttlist));

			DataSet dsnew = Sql.ExcuteReader(comText);
			System.Data.DataTable dt = dsnew.Tables[0];
			dt.TableName = "table1";
			dsnew.Tables.Remove(dt);

			if (ds.Tables.Contains("table1"))
				ds.Tables.Remove(ds.Tables["table1"]);
			ds.Tables.Add(dt);
			return ds;
		}

		/// <summary>
		/// Returns the currency list as a detached table named TableNTInfo. It also drops any
		/// TableNTInfo already in DsTrans.
		/// </summary>
		public static DataTable GetDmnt()
		{
			SqlCommand comText = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
			comText.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUp.M_ma_nt0;
			comText.Parameters.Add("@Type", SqlDbType.Char, 1).Value = JalroTra.StartupBase.SysObj.GetOption("M_READ_NUM");
			DataSet dsdmnt = Sql.ExcuteReader(comText);
			DataTable dt = dsdmnt.Tables[0];
			dt.TableName = "TableNTInfo";
			dsdmnt.Tables.Remove(dt);
			if (StartUp.DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
				StartUp.DsTrans.Tables.Remove("TableNTInfo");
			return dt;
		}
	}
}
