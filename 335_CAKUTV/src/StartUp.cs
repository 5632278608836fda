/*
 * Runs a dated account report. Run reads system options and the menu's command row, then shows a
 * filter form that holds this instance as Xuly. CallReport runs the first stored procedure named
 * in store_proc, keeps the header row and the result in the shared static dsCAKUTV, and shows the
 * result in a read-only grid. Keys on that grid rerun the report (Ctrl+R), reopen the filter form
 * (Ctrl+L) or print it (F7). Two handlers open per-day detail grids for the selected row: one
 * queries v_cakutv and the other runs the second stored procedure. Static fields carry the last
 * filter values and the grid between these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmReport;
using SmErrorLib;



namespace CAKUTV
{
    /// <summary>
    /// Most members are static, so the filter form, the main grid and the last filter values are
    /// shared by every handler; Ctrl+R and the detail views reuse whatever CallReport stored last.
    /// </summary>
    public class StartUp:StartupBase
    {
		public static string Title = "";
		/// <summary>
		/// Numeric format strings read from system options: M_IP_TIEN formats local amounts and
		/// M_IP_TIEN_NT formats foreign-currency amounts in the detail summaries.
		/// </summary>
		public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
		private static FormBrowse oBrowse;
		public static DataTable dtInfo;
		private FormBrowse detailCtrlF5, detailF5;		
		/// <summary>
		/// Replaced with a fresh command on every CallReport, so parameters never pile up across
		/// reruns.
		/// </summary>
		private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
		/// <summary>
		/// Menu command row; its columns bar/bar2, store_proc, Vbrowse1/2, Ebrowse1/2 and rep_file
		/// drive titles, procedures, grid layouts and the print template.
		/// </summary>
		public static System.Data.DataRow CommandInfo;
		private static string strstore;

		/// <summary>
		/// After CallReport, table 0 is the one-row header "tbInfo" and table 1 is the procedure
		/// result renamed "tbDetail"; Print and the grid both depend on that order.
		/// </summary>
		public static DataSet dsCAKUTV = new DataSet();
		public static string sqlTableView = "v_dmku", 
							 advance = string.Empty,
							 tk = string.Empty,
							 tentk = string.Empty;
		/// <summary>
		/// Grid layout string picked by GetTableShow and overwritten before each grid is built.
		/// </summary>
		private static string strBrowse = string.Empty;
		/// <summary>
		/// Report style taken from the filter form: -1 until CallReport runs; 0 or 1 selects the
		/// browse columns, and 1 also makes the detail views read the foreign-currency (_nt) cells.
		/// </summary>
		private static int KindStyleReport = -1;

		//Ngay khoa so
		public static System.DateTime ngayKy1;
		public static DateTime Ngay_ct1 = new DateTime();
		public static DateTime Ngay_ct2 = new DateTime();
		public static int mMauBC;

		public override void Run()
		{
			StartupBase.Namespace = "CAKUTV";
			try
			{
				// If no command row is found, CommandInfo stays null and Run returns without
				// showing any form.
				CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

				M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
				// The direct cast throws if the system variable is not a DateTime; that exception
				// is caught and logged below.
				ngayKy1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
				M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
				M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();

				dtInfo = new DataTable();
				dtInfo.TableName = "TbInfo";
				dtInfo.Columns.Add("StartDate");
				dtInfo.Columns.Add("EndDate");

				if (CommandInfo != null)
				{
					_frmLoc = new FormLoc();
					browseClosed = false;
					_frmLoc.Xuly = this;
					LorlaNor.SysFunc.LoadIcon(_frmLoc);
					// The title comes from bar when the language is "V" and from bar2 otherwise,
					// passed through Cat_Dau in both cases.
					Title = StartupBase.M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
					_frmLoc.Title = Title;

					DateTime StartDate = DateTime.Now;

					// ShowDialog blocks until the filter form closes; if the form reports isok as
					// false, the whole application is shut down.
					_frmLoc.ShowDialog();
					if (!_frmLoc.isok)
					{
						System.Windows.Application.Current.Shutdown();
						return;
					}

				}
				
			}
			catch (Exception ex)
			{
				SmErrorLib.ErrorLog.CatchMessage(ex);
			}
		}

		/// <summary>
		/// Static so that the static Ctrl+L handler and CreateTableInfo can reach the filter form.
		/// </summary>
		private static FormLoc _frmLoc;
		/// <summary>
		/// Set to true only after the first-load grid dialog returns; until then the Closing
		/// handler added by Ctrl+L hides the filter form instead of closing it.
		/// </summary>
		private static bool browseClosed;
		/// <summary>
		/// Builds the one-row header table. tentk2 is read from the filter form's account box, so
		/// that box must hold a selected row. Both dates are cast to DateTime and written day first
		/// as dd/MM/yyyy.
		/// </summary>
		public static DataTable CreateTableInfo(string tk, string tentk, object ngay_ct1, object ngay_ct2)
		{
			DataTable Tbl = new DataTable("tbInfo")
			{ 
				Columns =
				{ "tk", "tentk", "tentk2", "ngay_ct1", "ngay_ct2" },
				Rows = 
                {   new object[] {tk,  
                                  tentk,
								  _frmLoc.txtTk.RowResult["ten_tk2"].ToString().Trim(),
                                  ((DateTime)ngay_ct1).ToString("dd/MM/yyyy"),
								  ((DateTime)ngay_ct2).ToString("dd/MM/yyyy")                                  
                    }              
                }
			};
			return Tbl;
		}

		public void CallReport(bool isFirstLoad, object ngay_ct1, object ngay_ct2, string _tk, string _tentk, string _advance, int mau_bc)
		{
			// store_proc holds pipe-separated procedure names; segment 0 feeds this report and
			// segment 1 is used by oBrowseF5.
			strstore = CommandInfo["store_proc"].ToString().Split('|')[0];

			// Clearing first guarantees the header lands at index 0 and the procedure result at
			// index 1.
			dsCAKUTV.Tables.Clear();
			// The copy has no owning DataSet, so it can be added here without conflict.
			dsCAKUTV.Tables.Add( CreateTableInfo(_tk, _tentk, ngay_ct1, ngay_ct2).Copy() );

			// Layout segment 0 is the main grid; segments 1 and 2 are used by the two detail
			// views.
			strBrowse = GetTableShow(mau_bc,0);
			// These fields are saved so that Ctrl+R and the detail queries can replay the same
			// filter.
			Ngay_ct1 = (DateTime)ngay_ct1;
			Ngay_ct2 = (DateTime)ngay_ct2;
			tk = _tk;
			tentk = _tentk;
			advance = _advance;
			KindStyleReport = mau_bc;

			try
			{
				cmd = new System.Data.SqlClient.SqlCommand();
				cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
				cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
				// Dates are sent as yyyyMMdd character strings, not as DateTime parameters.
				cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ((DateTime)ngay_ct1).ToString("yyyyMMdd");
				cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ((DateTime)ngay_ct2).ToString("yyyyMMdd");
				cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
				if (isFirstLoad)
				{
					// The first result table is removed from the returned DataSet before being
					// added here, because a DataTable can belong to only one DataSet at a time.
					var _dsrpt = Sql.ExcuteReader(cmd);
					DataTable NewInfor = _dsrpt.Tables[0];
					_dsrpt.Tables.Remove(NewInfor);
					dsCAKUTV.Tables.Add(NewInfor);

					if (dsCAKUTV != null && dsCAKUTV.Tables.Count > 0)
					{
						// Index 1 is the procedure result, because the header table was added
						// first.
						dsCAKUTV.Tables[1].TableName = "tbDetail";
						oBrowse = new FormBrowse(StartupBase.SysObj, dsCAKUTV.Tables["tbDetail"].DefaultView, strBrowse);
						// Ctrl+R and Ctrl+L are wired with the same delegate type,
						// GridKeyUp_CTRL_R.
						oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
						oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
						System.Diagnostics.Debug.WriteLine((object)((FrameworkElement)oBrowse.frmBrw.ToolBar).FindName("tbReport"), "Toolbar");
						object FindToolbar = ((FrameworkElement)oBrowse.frmBrw.ToolBar).FindName("tbReport");
						if (FindToolbar != null)
						{
							ToolBar Tbar = FindToolbar as ToolBar;
						}
						oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
						
					// Rows whose ftag column equals "1" get their own colour; Print later keeps
					// only ftag "2" rows.
					oBrowse.SetRowColorByTag("ftag", "1");

					}

				}
				else
				{
					// Refresh path: it reuses the grid created on first load, so a first load must
					// already have happened.
					if (dsCAKUTV == null) return;
					var _dsrpt = Sql.ExcuteReader(cmd);
					DataTable NewInfor = _dsrpt.Tables[0];
					_dsrpt.Tables.Remove(NewInfor);
					dsCAKUTV.Tables.Add(NewInfor);
					dsCAKUTV.Tables[1].TableName = "tbDetail";
														
					// The field layouts are rebuilt because the grid is rebound to a new tbDetail
					// table, which may have a different shape.
					oBrowse.DataGrid.FieldLayouts.Clear();
					var fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, strBrowse, dsCAKUTV.Tables[1]);
					oBrowse.DataGrid.FieldLayouts.Add(fl);
					
					LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, strBrowse);
					oBrowse.DataGrid.DataSource = dsCAKUTV.Tables[1].DefaultView;
				}	

				// These settings run on both paths, so a refresh also resets the summaries and the
				// active record.
				oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
				// The account code is appended to the title, with "Tk" in Vietnamese and "Account"
				// otherwise.
				oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk; //add tieu de bao cao
				oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
				oBrowse.UpdateSumaryFields();
				oBrowse.SetActiveRecord();

				// Only the first load shows the grid modally. After it closes, browseClosed lets
				// the filter form's Closing handler pass, so the form can really close.
				if (isFirstLoad)
				{
					oBrowse.frmBrw.LanguageID = "CAKUTV_1";
					oBrowse.ShowDialog();
					browseClosed = true;
					_frmLoc.Close();
				}
				
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		private void ctrlF5Button_Click(object sender, EventArgs e) {
            oBrowse_CTRL_F5(null, null);
        }
        /// <summary>
        /// Opens the entry-level detail for the selected row's day, account and unit, with opening,
        /// arising and closing summary lines.
        /// </summary>
        private void oBrowse_CTRL_F5(object sender, EventArgs e) {
            string maKu = "", tk = "", ngayct = "";
            DateTime ngayct1 = new DateTime();
            decimal dd_no_nt = 0, dc_no_nt = 0, ps_no_nt = 0, ps_co_nt = 0;
            decimal dd_no = 0, dc_no = 0;
            decimal dd_co_nt = 0, dc_co_nt = 0;
            decimal dd_co = 0, dc_co = 0, ps_no = 0, ps_co = 0;

            string err = string.Empty;
            // Uses layout segment 2 of the current report style.
            strBrowse = GetTableShow(KindStyleReport, 2);
            // Only plain data records are handled; summary or group rows return with nothing
            // shown.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            if (string.IsNullOrEmpty(oBrowse.ActiveRecord.Cells["ngay_ct"].Value.ToString())) return;
            ngayct = ((DateTime)oBrowse.ActiveRecord.Cells["ngay_ct"].Value).ToString("yyyyMMdd");
            ngayct1 = (DateTime)oBrowse.ActiveRecord.Cells["ngay_ct"].Value;
            maKu = oBrowse.ActiveRecord.Cells["ma_ku"].Value.ToString().Trim();
            tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
            // The balance values are read without Math.Abs here, while the arising amounts are
            // made positive.
            dd_co = DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau"].Value);
            dc_co = DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi"].Value);
            ps_co = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co"].Value));
            ps_no = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no"].Value));
            // Foreign-currency values are read only for style 1; otherwise they stay 0.
            if (KindStyleReport == 1) {
                dd_co_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau_nt"].Value));
                dc_co_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value));
                ps_co_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co_nt"].Value));
                ps_no_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no_nt"].Value));
            }
            try {
                // tk is matched as a prefix, so an account code of 111 also matches 1111. The
                // final CASE sorts rows with a zero ps_no after the others within the same
                // ordering keys.
                string query = "select stt_rec, ma_ct_in "
	                            +",stt_ct_nkc "
	                            +",ngay_ct "
	                            +",so_ct "
	                            +",ma_kh "
	                            +",ten_kh "
	                            +",ten_kh2 "
	                            +",ma_vv "
	                            +", tk "
	                            +",tk_du "
	                            +",ps_no "
	                            +",ps_co "
	                            +",ma_nt "
	                            +",ty_gia "
	                            +",ps_no_nt "
	                            +",ps_co_nt "
	                            +", dien_giai "
	                            +", ong_ba "
	                            +", ma_ct "
	                            +", ma_ku "
                + " from  v_cakutv  WHERE ma_ku = @ma_ku and tk like @tk + '%' and ngay_ct = @ngay_ct and {0} ORDER BY ngay_ct, stt_ct_nkc, so_ct, stt_rec, nh_dk, ma_ct_in, CASE WHEN ps_no = 0 THEN 1 ELSE 0 END";
            // advance is pasted into the {0} slot after "and", so it must be a complete SQL
            // boolean condition.
            query = string.Format(query, advance);
                SqlCommand cmdDetail = new SqlCommand(query);
                cmdDetail.Parameters.Add("@ma_ku", SqlDbType.NVarChar).Value = maKu;
                cmdDetail.Parameters.Add("@tk", SqlDbType.NVarChar).Value = tk;
                cmdDetail.Parameters.Add("@ngay_ct", SqlDbType.Char).Value = ngayct;
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmdDetail);
                if (ds != null && ds.Tables.Count > 0) {
                    detailCtrlF5 = new FormBrowse(StartupBase.SysObj, ds.Tables[0].DefaultView, strBrowse);
                    detailCtrlF5.frmBrw.EscToClose = true;
                    detailCtrlF5.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
					string titleDetail = StartupBase.M_LAN.Equals("V") ? "Chi tiet phat sinh ngay: {0}" : "Details of arising: {0}";
					// The title is set only when the date differs from the default DateTime value.
					if (ngayct1 != new DateTime()) detailCtrlF5.frmBrw.Title = string.Format(titleDetail, ngayct1.ToShortDateString());
                    decimal no1, co1;
					// dd_no and dd_no_nt are never assigned in this method, so no1 is 0. For
					// example, if dd_co is 500, then co1 is 500 and the credit label is chosen; if
					// co1 is 0, the generic label is used.
					no1 = dd_no + dd_no_nt; co1 = dd_co + dd_co_nt;
                    string str1 = no1 > 0 && co1 == 0 ? (StartupBase.M_LAN.Equals("V") ? "Số dư nợ đầu ngày:" : "Opening debit balance:") :
                                 (no1 == 0 && co1 > 0 ? (StartupBase.M_LAN.Equals("V") ? "Số dư có đầu ngày:" : "Opening credit balance:") :
                                 (StartupBase.M_LAN.Equals("V") ? "Số dư đầu ngày:" : "Opening balance:"));
                    // AddValueSummary pairs column names with values by position: the label goes
                    // under dien_giai and the four amounts go under the matching ps_ columns.
                    detailCtrlF5.AddValueSummary(
                        new string[] { "dien_giai", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" },
                        new string[] { str1, dd_no_nt.ToString(M_IP_TIEN_NT), dd_co_nt.ToString(M_IP_TIEN_NT), dd_no.ToString(M_IP_TIEN), dd_co.ToString(M_IP_TIEN) }
                    );
                    // For ps_no 200 and ps_co 0, no1 is 200 and co1 is 0, so the debit label is
                    // chosen; if both are non-zero, the generic label is used.
                    no1 = ps_no + ps_no_nt; co1 = ps_co + ps_co_nt;
                    string str2 = no1 > 0 && co1 == 0 ? (StartupBase.M_LAN.Equals("V") ? "Tổng ps nợ trong ngày:" : "Total debit arising:") :
                                 (no1 == 0 && co1 > 0 ? (StartupBase.M_LAN.Equals("V") ? "Tổng ps có trong ngày:" : "Total credit arising:") :
                                 (StartupBase.M_LAN.Equals("V") ? "Tổng ps trong ngày:" : "Total arising:"));
                    detailCtrlF5.AddValueSummary(
                        new string[] { "dien_giai", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" },
                        new string[] { str2, ps_no_nt.ToString(M_IP_TIEN_NT), ps_co_nt.ToString(M_IP_TIEN_NT), ps_no.ToString(M_IP_TIEN), ps_co.ToString(M_IP_TIEN) }
                    );
                    no1 = dc_no + dc_no_nt; co1 = dc_co + dc_co_nt;
                    string str3 = no1 > 0 && co1 == 0 ? (StartupBase.M_LAN.Equals("V") ? "Số dư nợ cuối ngày:" : "Closing debit balance:") :
                                 (no1 == 0 && co1 > 0 ? (StartupBase.M_LAN.Equals("V") ? "Số dư có cuối ngày:" : "Closing credit balance:") :
                                 (StartupBase.M_LAN.Equals("V") ? "Số dư cuối ngày:" : "Closing balance:"));
                    detailCtrlF5.AddValueSummary(
                        new string[] { "dien_giai", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" },
						new string[] { str3, dc_no_nt.ToString(M_IP_TIEN_NT), dc_co_nt.ToString(M_IP_TIEN_NT), dc_no.ToString(M_IP_TIEN), dc_co.ToString(M_IP_TIEN) }
                    );
					detailCtrlF5.frmBrw.LanguageID = "CAKUTV_3";
                    detailCtrlF5.ShowDialog();
                }
            }
            catch (Exception ex) {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Guard: the detail view opens only for a data record with a non-empty ngay_ct.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e) {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            if (!string.IsNullOrEmpty(oBrowse.ActiveRecord.Cells["ngay_ct"].Value.ToString())) oBrowseF5();
        }
        private void oBrowseF5() {
            string tk = "", maKu = "", ngayct = "";
            DateTime ngayct1 = new DateTime();
            decimal ps_co_nt = 0, ps_no_nt = 0, du_cuoi_nt = 0, du_dau_nt = 0;
            decimal ps_no = 0, ps_co = 0, du_dau = 0, du_cuoi = 0;
            decimal dd_no_nt = 0, dd_no = 0, dc_no_nt = 0, dc_no = 0;

            string err = string.Empty;
            // Uses layout segment 1 of the current report style.
            strBrowse = GetTableShow(KindStyleReport, 1);
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            // If ngay_ct is empty, every value keeps its empty or zero default and the procedure
            // still runs with those values.
            if (!string.IsNullOrEmpty(oBrowse.ActiveRecord.Cells["ngay_ct"].Value.ToString())) {
                ngayct = ((DateTime)oBrowse.ActiveRecord.Cells["ngay_ct"].Value).ToString("yyyyMMdd");
                ngayct1 = (DateTime)oBrowse.ActiveRecord.Cells["ngay_ct"].Value;
                maKu = oBrowse.ActiveRecord.Cells["ma_ku"].Value.ToString().Trim();
                tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                du_dau = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau"].Value));
                du_cuoi = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi"].Value));
                ps_co = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co"].Value));
                ps_no = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no"].Value));
                if (KindStyleReport == 1) {
                    du_dau_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau_nt"].Value));
                    du_cuoi_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value));
                    ps_co_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co_nt"].Value));
                    ps_no_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no_nt"].Value));
                }
            }
            try {
                // Segment 1 of store_proc; if the column has no '|', the index throws and the
                // exception is logged by the catch below.
                var storeDetail = CommandInfo["store_proc"].ToString().Split('|')[1];
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec @store_detail @tk,@maku, @ngayct, @advance";
                cmd.Parameters.Add("@store_detail", SqlDbType.VarChar).Value = storeDetail;
                cmd.Parameters.Add("@tk", SqlDbType.NVarChar).Value = tk;
                cmd.Parameters.Add("@maku", SqlDbType.NVarChar).Value = maKu;
                cmd.Parameters.Add("@ngayct", SqlDbType.Char).Value = ngayct;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0) {
                    detailF5 = new FormBrowse(StartupBase.SysObj, ds.Tables[0].DefaultView, strBrowse);
                    detailF5.frmBrw.EscToClose = true;
                    detailF5.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    string titleDetail = StartupBase.M_LAN.Equals("V") ? "Tong ps theo tk doi ung ngay: {0}" : "Total arising amount ref .account: {0}";
                    detailF5.frmBrw.Title = string.Format(titleDetail, ngayct1.ToString("dd-MM-yyyy"));
                    // The label column is ten_tk_du in Vietnamese and ten_tk_du2 otherwise. The
                    // opening balance goes into the credit columns; dd_no and dd_no_nt are never
                    // assigned here, so the debit columns show 0 formatted.
                    detailF5.AddValueSummary(
                        new string[] { StartupBase.M_LAN.Equals("V") ? "ten_tk_du" : "ten_tk_du2", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" },
                        new string[] { StartupBase.M_LAN.Equals("V") ? "Số dư có đầu ngày:" : "Opening credit balance:", dd_no_nt.ToString(M_IP_TIEN_NT), du_dau_nt.ToString(M_IP_TIEN_NT), dd_no.ToString(M_IP_TIEN), du_dau.ToString(M_IP_TIEN) }
                    );
                    detailF5.AddValueSummary(
                        new string[] { StartupBase.M_LAN.Equals("V") ? "ten_tk_du" : "ten_tk_du2", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" },
                        new string[] { StartupBase.M_LAN.Equals("V") ? "Tổng ps trong ngày:" : "Total arising:", ps_no_nt.ToString(M_IP_TIEN_NT), ps_co_nt.ToString(M_IP_TIEN_NT), ps_no.ToString(M_IP_TIEN), ps_co.ToString(M_IP_TIEN) }
                    );
                    // The closing balance follows the same layout as the opening line, with
                    // du_cuoi and du_cuoi_nt in the credit columns.
                    detailF5.AddValueSummary(
                        new string[] { StartupBase.M_LAN.Equals("V") ? "ten_tk_du" : "ten_tk_du2", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" },
                        new string[] { StartupBase.M_LAN.Equals("V") ? "Số dư có cuối ngày:" : "Closing credit balance:", dc_no_nt.ToString(M_IP_TIEN_NT), du_cuoi_nt.ToString(M_IP_TIEN_NT), dc_no.ToString(M_IP_TIEN), du_cuoi.ToString(M_IP_TIEN) }
                    );
					detailF5.frmBrw.LanguageID = "CAKUTV_2";
                    detailF5.ShowDialog();
                }
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		/// <summary>
		/// Null or empty input gives 0; text that does not parse also gives 0, because TryParse
		/// leaves result at 0 on failure. Parsing follows the current culture.
		/// </summary>
		public static decimal DecimalTryCast(object value)
		{
			if (value == null) return 0;
			else if (string.IsNullOrEmpty(value.ToString())) return 0;
			else
			{
				decimal result = 0;
				decimal.TryParse(value.ToString(), out result);
				return result;
			}
		}
		/// <summary>
		/// The language picks the V or E columns and mau_bc picks browse1 or browse2. The value is
		/// split on '|', and sttStrbrowse 0, 1 or anything else selects segment 0, 1 or 2. A mau_bc
		/// other than 0 or 1 leaves tableLists null, and a value with fewer than three segments
		/// throws once index 2 is needed.
		/// </summary>
		private static string GetTableShow(int mau_bc, int sttStrbrowse) //nhiều hàm phụ thuộc nó nếu xoá,edit hay thêm bớt sẽ ảnh hưởng
		{
			string str = string.Empty;
			string[] tableLists = null;
			switch (StartupBase.M_LAN)
			{
				case "V":
					switch (mau_bc)
					{
						case 0:
							tableLists = CommandInfo["Vbrowse1"].ToString().Split('|');
							break;
						case 1:
							tableLists = CommandInfo["Vbrowse2"].ToString().Split('|');
							
							
							break;
					}
					break;
				default:
					switch (mau_bc)
					{
						case 0:
							tableLists = CommandInfo["Ebrowse1"].ToString().Split('|');
							break;
						case 1:
							tableLists = CommandInfo["Ebrowse2"].ToString().Split('|');
							break;
					}
					break;
			}
			if (sttStrbrowse == 0) str = tableLists[0];
			else if (sttStrbrowse == 1) str = tableLists[1];
			else str = tableLists[2];
			return str;
		}
		/// <summary>
		/// Reruns the report in place (isFirstLoad false) with the filter values stored by the last
		/// CallReport.
		/// </summary>
		private void oBrowse_CTRL_R(object sender, EventArgs e) {
            CallReport(false, Ngay_ct1, Ngay_ct2, tk, tentk, advance, KindStyleReport);
        }

		/// <summary>
		/// Shows the hidden filter form again for a new filter, marks it as not the first load, and
		/// queues focus on the account box at Background priority so it runs after the form is laid
		/// out.
		/// </summary>
		private static void oBrowse_CTRL_L(object sender, EventArgs e)
		{
			_frmLoc.isFirstLoad = false;

			_frmLoc.Visibility = Visibility.Visible;
			_frmLoc.Dispatcher.BeginInvoke(
						new Action(() =>
						{
							_frmLoc.txtTk.IsFocus = true;
						}), System.Windows.Threading.DispatcherPriority.Background
					);
			
			// While the report grid is still open, closing the filter form is cancelled and the
			// form is only hidden, so it can be reopened with Ctrl+L.
			_frmLoc.Closing += (ss, ee) =>
			{
				if (browseClosed) return;
				ee.Cancel = true;
				_frmLoc.Visibility = Visibility.Hidden;
			};
			
		}

		/// <summary>
		/// Closes the grid and then shuts down the application, unless the current process is named
		/// ZalnoVel.
		/// </summary>
		private static void oBrowse_Esc(object sender, EventArgs e)
		{
			oBrowse.frmBrw.Close();
			if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
				System.Windows.Application.Current.Shutdown();
		}

		private static void oBrowse_F7(object sender, EventArgs e)
		{
			Print();
		}

		private static void Print()
		{
			// Works on a copy, so the row filter does not change what the on-screen grid shows.
			var dsrpt = dsCAKUTV.Copy();
			dsrpt.Tables["tbDetail"].DefaultView.RowFilter = "ftag = '2'";
			// The template comes from rep_file, and KindStyleReport is passed along with it.
			var rpt = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
			rpt.Preview(dsrpt);
		}
		/// <summary>
		/// Null gives 0; otherwise the value's text is parsed, and any text that fails to parse,
		/// including an empty string, also gives 0.
		/// </summary>
		private static decimal DecimalTryParse(object value)
		{
			decimal result = 0;
			if (value != null) decimal.TryParse(value.ToString(), out result);
			return result;
		}
	}
}
