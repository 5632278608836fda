/*
 * Runs a two-level report. A filter form collects the period, account and options. A stored
 * procedure returns a totals table and a detail table. A grid shows the detail with a totals row
 * and can be printed. Run reads the command record and options and opens the filter form.
 * CallGridVouchers runs the first query, builds the grid and the shared report DataSet, and on
 * later calls reruns the saved command. The grid's F5, F7, F11 and CTRL_R events open a per-row
 * detail, preview the report, change the view mode or refresh. All state sits in static fields set
 * on the first load and read by the later handlers.
 */
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using SmReport;
using JalroTra;
using SmErrorLib;
using System.Diagnostics;
using Infragistics.Windows.Editors;
namespace ZCCOVVCD2
{
	/// <summary>
	/// Entry class for the command. StartupBase supplies SysObj, Menu_Id and M_LAN, which every
	/// method here reads.
	/// </summary>
	class StartUp : StartupBase
	{
		/// <summary>
		/// Dataset handed to the report preview. It holds tbInfo (header values) from the first
		/// load, plus tbDetail and tbTotal, which are replaced on each refresh.
		/// </summary>
		public static DataSet DataSourceReport = new DataSet();
		static FrmLoc _frmSearch;
		private static FormBrowse oBrowse;
		/// <summary>
		/// Period bounds kept as yyyyMMdd strings, so the F5 detail query reuses the first load's
		/// dates.
		/// </summary>
		private static string StartDate = "";
		private static string EndDate = "";
		private static string Conditions = "";
		/// <summary>
		/// Set to 1 or 2 on the first load and -1 before it. It picks which browse layout list and
		/// report style are used.
		/// </summary>
		private static int KindStyleReport = -1;
		private static DataRow CommandInfo;
		public static string parameter = "";
		public static string M_ma_nt0;
		static string M_IP_TIEN;
		static string M_IP_TIEN_NT;
		/// <summary>
		/// Read from the M_NGAY_KY1 system variable; the cast throws, and Run logs it, if that
		/// value is not a DateTime.
		/// </summary>
		public static DateTime M_ngay_ct0;
		static SqlCommand cmd;
		static int nh_kh;
		public static int g_kieu_xem = 0;
		/// <summary>
		/// Loads the command record and number formats, then shows the filter form modally; nothing
		/// after ShowDialog runs until that form closes.
		/// </summary>
		public override void Run()
		{
			StartupBase.Namespace = "ZCCOVVCD2";
			try
			{
				// A missing command record for this menu id stops the command here, before any
				// option is read.
				CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
				if (CommandInfo == null)
				{
					ExMessageBox.Show(3810, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					// In its own process the whole application closes; hosted in ZalnoVel only
					// this command returns.
					if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
					return;
				}
				M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
				M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
				M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
				M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
				// The command's parameter value is pre-filled into the account box of the filter
				// form.
				parameter = CommandInfo["parameter"].ToString().Trim();
				_frmSearch = new FrmLoc();
				_frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
				_frmSearch.txtAccount.Text = parameter; //MaNT
				if (M_LAN != "V")
					_frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
				_frmSearch.ShowDialog();
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}
		/// <summary>
		/// Goi ket qua truy van Store k sau khi thong so loc duoc chon
		/// </summary>
		/// <param name="isFirstLoad">True: Lan dau Load grid; False: Y/C thay doi bao cao</param>
		/// <param name="filter">Dieu kien filt tu form loc</param>

		public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ten_tk, string ten_tk2, object StartDate, object EndDate , string filter, int du_kh_yn, bool KindReport)
		{
			try
			{
				DataTable dataTable, totalTable = null;
				DataSet DataResult;
				if (isFirstLoad)
				{
					DataTable dataTable1 = new DataTable("tbInfo");
					dataTable1.Columns.Add("StartDateTime");
					dataTable1.Columns.Add("EndDateTime");
					dataTable1.Columns.Add("tk");
					dataTable1.Columns.Add("ten_tk");
					dataTable1.Columns.Add("ten_tk2");
					// Dates go into tbInfo as dd-MM-yyyy text for the printed header, while the
					// procedure below gets yyyyMMdd. The casts throw if the form passes a
					// non-DateTime.
					dataTable1.Rows.Add(string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate),
						string.Format("{0:dd-MM-yyyy}", (DateTime)EndDate), tk_cn.Trim(),
						ten_tk.Trim(),ten_tk2.Trim());
					// Clearing first means a new first load starts from tbInfo alone, and the adds
					// below cannot hit duplicate table names.
					DataSourceReport.Tables.Clear();
					DataSourceReport.Tables.Add(dataTable1);

					StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
					StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
					Conditions = filter;
								 nh_kh = du_kh_yn;
					cmd = new SqlCommand();
					// store_proc holds two procedure names separated by '|'. The first runs the
					// main report here, and the second serves the F5 detail. For "procA|procB"
					// this runs procA.
					cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Du_kh_yn,@Condition,@kieu_xem";
					cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
					cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
					cmd.Parameters.Add("@Du_kh_yn", SqlDbType.Int).Value = du_kh_yn;
					cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
					cmd.Parameters.Add("@kieu_xem", SqlDbType.Int).Value = g_kieu_xem;
					try
					{
						DataResult = StartupBase.SysObj.ExcuteReader(cmd);
						// The procedure must return the totals first and the detail rows second.
						// With fewer than two result sets this throws and the error is logged.
						dataTable = DataResult.Tables[1];
						totalTable = DataResult.Tables[0];

						dataTable.TableName = "tbDetail";
						totalTable.TableName = "tbTotal";
						// Copies go into the report dataset. The grid binds the original
						// dataTable, so filtering the report copy does not touch the grid.
						DataSourceReport.Tables.Add(dataTable.Copy());
						DataSourceReport.Tables.Add(totalTable.Copy());
						KindStyleReport = KindReport ? 1 : 2;
						oBrowse = new FormBrowse(StartupBase.SysObj, dataTable.DefaultView, GetTableShow(du_kh_yn, KindStyleReport));
						// F7 preview. The lambda captures du_kh_yn from this first call, so later
						// refreshes do not change the style string passed to ReportManager.
						oBrowse.F7 += (sender, e) =>
						{
							ReportManager rp = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, du_kh_yn.ToString());
							if ((nh_kh == 1) || (nh_kh == 2))////////Truong hop xem theo Du an
								DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "fsort not like '1'"; //Filt bot cac row tag = 1
							LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
							// The filter is cleared after the copy, so the next preview starts
							// from the full tbDetail.
							DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "";
							rp.Preview(DataSourceReport);
						};
						oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
						oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
						oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
						oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
						oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
						if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

					}
					catch (Exception ex) { ErrorLog.CatchMessage(ex); }
				}
				else
				{
					// Removing the previous tables first is required, because adding a table whose
					// name already exists in a DataSet throws DuplicateNameException.
					if (DataSourceReport.Tables.Contains("tbDetail"))
						DataSourceReport.Tables.Remove("tbDetail");
					if (DataSourceReport.Tables.Contains("tbTotal"))
						DataSourceReport.Tables.Remove("tbTotal");
					// A refresh reruns the saved command with only the view mode changed. The
					// dates, @Du_kh_yn and @Condition keep the values bound on the first load,
					// whatever the caller passes.
					cmd.Parameters["@kieu_xem"].Value = g_kieu_xem;
					DataResult = StartupBase.SysObj.ExcuteReader(cmd);
					dataTable = DataResult.Tables[1];
					totalTable = DataResult.Tables[0];
					dataTable.TableName = "tbDetail";
					totalTable.TableName = "tbTotal";
					DataSourceReport.Tables.Add(dataTable.Copy());
					DataSourceReport.Tables.Add(totalTable.Copy());
					// The grid is rebound to the new rows, and the first layout's old summary
					// definitions are cleared before UpdateSumaryFields runs.
					oBrowse.frmBrw.oBrowse.DataSource = dataTable.DefaultView;
					oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
					oBrowse.UpdateSumaryFields();
				}
				// nh_kh is set only on the first load, so refreshes keep the first load's coloring
				// rule.
				if ((nh_kh == 1) || (nh_kh == 2))
				{
					oBrowse.SetRowColorByTag("fsort", "1"); ////////Truong hop xem theo Phan cap: Lay tag Level = 1
				}
				else if ((nh_kh == 0 )&& (g_kieu_xem == 1))
				{
					oBrowse.SetRowColorByTag("ftag", "0");////////Khong Co DK/Co DK; Sap xep theo CT: Lay tag = 0
				}
				// Fills the grid's totals row from the first row of tbTotal. Base-currency columns
				// use the M_IP_TIEN format and the _nt columns use M_IP_TIEN_NT. An empty totals
				// table or a DBNull amount throws, and the error is logged.
				oBrowse.AddValueSummary(new string[] {"ten_vv","ten_vv2", "no_dk", "co_dk", "ps_no", "ps_co","no_ck","co_ck",
						"no_dk_nt", "co_dk_nt", "ps_no_nt", "ps_co_nt","no_ck_nt","co_ck_nt"},
						new string[] {totalTable.Rows[0]["ten_vv"].ToString(),totalTable.Rows[0]["ten_vv2"].ToString(),
							Convert.ToDecimal(totalTable.Rows[0]["no_dk"]).ToString(M_IP_TIEN), Convert.ToDecimal(totalTable.Rows[0]["co_dk"]).ToString(M_IP_TIEN),
							Convert.ToDecimal(totalTable.Rows[0]["ps_no"]).ToString(M_IP_TIEN), Convert.ToDecimal(totalTable.Rows[0]["ps_co"]).ToString(M_IP_TIEN),
							Convert.ToDecimal(totalTable.Rows[0]["no_ck"]).ToString(M_IP_TIEN), Convert.ToDecimal(totalTable.Rows[0]["co_ck"]).ToString(M_IP_TIEN),
                            Convert.ToDecimal(totalTable.Rows[0]["no_dk_nt"]).ToString(M_IP_TIEN_NT), Convert.ToDecimal(totalTable.Rows[0]["co_dk_nt"]).ToString(M_IP_TIEN_NT),
							Convert.ToDecimal(totalTable.Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT), Convert.ToDecimal(totalTable.Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT),
							Convert.ToDecimal(totalTable.Rows[0]["no_ck_nt"]).ToString(M_IP_TIEN_NT), Convert.ToDecimal(totalTable.Rows[0]["co_ck_nt"]).ToString(M_IP_TIEN_NT)});
				if (isFirstLoad)
				{
					if ((du_kh_yn == 1) || (du_kh_yn == 2))
					{
					oBrowse.SetRowColorByTag("fsort", "1"); ////////Truong hop xem theo Phan cap: Lay tag Level = 1
					}
					else if ((nh_kh == 0) && (g_kieu_xem == 1))
					{
						oBrowse.SetRowColorByTag("ftag", "0");////////Khong Co DK/Co DK; Sap xep theo CT: Lay tag = 0
					}
					oBrowse.frmBrw.LanguageID = "ZCCOVVCD2Browse";
					// Blocks until the browse window closes; only then is the filter form closed.
					oBrowse.ShowDialog();
					_frmSearch.Close();
				}
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}

		static void oBrowse_F11(object sender, EventArgs e)
		{
			FrmF10 frm = new FrmF10();
			if (frm.ShowDialog())
			{
				DataView dv = oBrowse.DataGrid.DataSource as DataView;
				dv.Sort = "chacon";
				// Entering "0" removes the sort; any other value sorts the current view by chacon.
				if (frm.txtSortBy.Text.Trim() == "0") dv.Sort = ""; else dv.Sort = "chacon";
				dv.Table.AcceptChanges();
				// Non-numeric input throws here, after the sort has already been changed.
				g_kieu_xem = Convert.ToInt32(frm.txtSortBy.Text.Trim());
				oBrowse_CTRL_R(null, null);
			}
		}
		/// <summary>
		/// Sums a nullable decimal column; Sum skips nulls. With nh_kh 1 only rows whose fsort is
		/// "1" count. Example: rows (fsort "1", 100) and ("2", 50) give 100 for nh_kh 1 and 150
		/// otherwise.
		/// </summary>
		private static decimal SumFunction(DataTable datatable, string columnname, int nh_kh)
		{
			decimal x = 0;
			object abc = null;
			if (nh_kh == 1)
				abc = (from b in datatable.AsEnumerable() where (b.Field<string>("fsort")) == nh_kh.ToString() select b.Field<decimal?>(columnname)).Sum();
			else
				abc = (from b in datatable.AsEnumerable() select b.Field<decimal?>(columnname)).Sum();
			if (abc != null)
				x = Convert.ToDecimal(abc);
			return x;
		}
		/// <summary>
		/// Refresh handler. It reads the filter form's current values and calls CallGridVouchers
		/// with isFirstLoad false.
		/// </summary>
		static void oBrowse_CTRL_R(object sender, EventArgs e)
		{
			bool x = true; //x:= True: xem theo chi tiet
			// A cbMauBaoCao2 value of "1" selects the hierarchical view; any other value selects
			// the detailed view.
			if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) x = false; //x:= false: xem theo phan cap
			CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(),
						_frmSearch.txtAccount.RowResult["ten_tk"].ToString(), _frmSearch.txtAccount.RowResult["ten_tk2"].ToString(),
						_frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value,
						_frmSearch.GetFilter(), Convert.ToInt32(_frmSearch.txtMauBc.Value), x);
		}
		static void oBrowse_F5(object sender, EventArgs e)
		{
			try
			{
				// Only a real data row can be drilled into; summary rows and an empty selection do
				// nothing.
				if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
				string cd = "1 = 1 ";
				// The ma_vv filter is skipped only when nh_kh is 1 and the selected row has fsort
				// "1"; the ma_kh filter always applies.
				if ((nh_kh == 0) || (nh_kh == 2) || (!(oBrowse.ActiveRecord.DataItem as DataRowView)["fsort"].ToString().Trim().Equals("1"))) //Kiem tra lay DK de xem Ps chi tiet theo VV? => khong thuc hien cho dong chung
				{
					// Single quotes are doubled so the code stays a valid SQL literal. For ma_vv
					// A'B and ma_kh K01 the condition becomes "1 = 1  AND ma_vv Like 'A''B%' AND
					// ma_kh LIKE 'K01%'", a prefix match.
					cd += " AND ma_vv Like '" + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_vv"].ToString().Trim().Replace("'", "''") + "%'";
				}
				cd += " AND ma_kh LIKE '" + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_kh"].ToString().Trim().Replace("'", "''") + "%'" ;
				SqlCommand cmd = new SqlCommand();
				// Second name in store_proc; this throws if store_proc has no '|'.
				cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate, @EndDate , @Condition,@ConditionDetail ";
				cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
				cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
				cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Conditions;
				cmd.Parameters.Add("@ConditionDetail", SqlDbType.NVarChar).Value = cd;
				// The detail browse gets the first result set of that procedure and the third
				// layout code from GetTable4DetailShow.
				FormBrowse FormPs = new FormBrowse(StartupBase.SysObj,
															StartupBase.SysObj.ExcuteReader(cmd).Tables[0].DefaultView,
															GetTable4DetailShow(KindStyleReport));
				FormPs.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
				FormPs.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
				if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
				{
					FormPs.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của dự án: " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_vv"].ToString().Trim()
								+ " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_vv"].ToString().Trim());

				}
				else
				{
					FormPs.frmBrw.Title = SysFunc.Cat_Dau("Detail: " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_vv"].ToString().Trim()
										+ " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_vv2"].ToString().Trim());
				}
            	//Them dong chon so du dau ky/cuoi ky
                double NoDk, CoDk;
                NoDk = System.Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk"].ToString());
                CoDk = System.Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk"].ToString());
                // Opening label: a debit caption if no_dk is positive, otherwise a credit caption
                // if co_dk is positive, otherwise a neutral one.
                FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
				{
					SourceFieldName = "dien_giai",
					StringFormat = M_LAN == "V" ? NoDk > 0 ? "Số dư nợ đầu kỳ:" : CoDk > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:" : NoDk > 0 ? "Opening debit balance:" : CoDk > 0 ? "Opening credit balance:" : "Opening balance:",
					Calculator = new ValueSummaryCalculator()
				});
				SummaryDefinition sumPSNO = new SummaryDefinition();
				sumPSNO.SourceFieldName = "ps_no";
				// The opening balance is written as fixed text under ps_no. A non-positive no_dk
				// shows as 0 in the same M_IP_TIEN format. The next three blocks do the same for
				// co_dk, no_dk_nt and co_dk_nt.
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk"].ToString()) > 0)
					sumPSNO.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				else
					sumPSNO.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				sumPSNO.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSNO);
				SummaryDefinition sumPSCO = new SummaryDefinition();
				sumPSCO.SourceFieldName = "ps_co";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk"].ToString()) > 0)
					sumPSCO.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				else
					sumPSCO.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				sumPSCO.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSCO);

				SummaryDefinition sumPSNO_NT = new SummaryDefinition();
				sumPSNO_NT.SourceFieldName = "ps_no_nt";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk_nt"].ToString()) > 0)
					sumPSNO_NT.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk_nt"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				else
					sumPSNO_NT.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				sumPSNO_NT.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSNO_NT);
				SummaryDefinition sumPSCO_NT = new SummaryDefinition();
				sumPSCO_NT.SourceFieldName = "ps_co_nt";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk_nt"].ToString()) > 0)
					sumPSCO_NT.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk_nt"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				else
					sumPSCO_NT.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				sumPSCO_NT.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSCO_NT);

				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
				{
					SourceFieldName = "dien_giai",
					StringFormat = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
					Calculator = new ValueSummaryCalculator()
				});
				// Movement totals are true column sums, unlike the fixed balance texts added
				// around them.
				FormPs.AddTotalSummary(new string[] { "ps_no", "ps_co" }, //Fields
												"{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}",
												SummaryCalculator.Sum);
				FormPs.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, //Fields
												"{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
												SummaryCalculator.Sum);
				//Dong hien thi SD Cuoi Ky
				NoDk = System.Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck"].ToString());
				CoDk = System.Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck"].ToString());
				// Closing label: same choice as the opening one, but using no_ck and co_ck.
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
				{
					SourceFieldName = "dien_giai",
					StringFormat = M_LAN == "V" ? NoDk > 0 ? "Số dư nợ cuối kỳ:" : CoDk > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:" : NoDk > 0 ? "Closing debit balance:" : CoDk > 0 ? "Closing credit balance:" : "Closing balance:",
					Calculator = new ValueSummaryCalculator()
				});
				// Closing base-currency balances go under ps_no and ps_co; non-positive values
				// show as 0.
				SummaryDefinition sumPSNo_nt = new SummaryDefinition();
				sumPSNo_nt.SourceFieldName = "ps_no";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck"].ToString()) > 0)
					sumPSNo_nt.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				else
					sumPSNo_nt.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				sumPSNo_nt.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSNo_nt);
				SummaryDefinition sumPSCo_nt = new SummaryDefinition();
				sumPSCo_nt.SourceFieldName = "ps_co";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck"].ToString()) > 0)
					sumPSCo_nt.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				else
					sumPSCo_nt.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
				sumPSCo_nt.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSCo_nt);

				// Closing foreign-currency balances go under ps_no_nt and ps_co_nt, formatted with
				// M_IP_TIEN_NT.
				SummaryDefinition sumPSNo = new SummaryDefinition();
				sumPSNo.SourceFieldName = "ps_no_nt";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck_nt"].ToString()) > 0)
					sumPSNo.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck_nt"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				else
					sumPSNo.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				sumPSNo.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSNo);
				SummaryDefinition sumPSCo = new SummaryDefinition();
				sumPSCo.SourceFieldName = "ps_co_nt";
				if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck_nt"].ToString()) > 0)
					sumPSCo.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck_nt"].ToString()).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				else
					sumPSCo.StringFormat = 0.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
				sumPSCo.Calculator = new ValueSummaryCalculator();
				FormPs.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumPSCo);
				FormPs.frmBrw.LanguageID = "ZCCOVVCD2Detail";
				FormPs.ShowDialog();
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}
		/// <summary>
		/// Esc on the detail browse closes the window of the FormBrowse that raised it.
		/// </summary>
		static void oBrowse_Esc(object sender, EventArgs e)
		{
			(sender as FormBrowse).frmBrw.Close();
		}
		/// <summary>
		/// Picks the main grid layout code. M_LAN "V" uses Vbrowse1/Vbrowse2; any other value uses
		/// Ebrowse1/Ebrowse2, by KindReport. The string is split on '|'; du_kh_yn 0 or 1 takes the
		/// first part, and any other value the second. For "A|B|C" with du_kh_yn 2 the result is
		/// "B". With fewer than two parts, or a KindReport other than 1 or 2, the result is empty.
		/// </summary>
		public static string GetTableShow(int du_kh_yn, int KindReport)
		{
			string TableCode = String.Empty;
			string Language = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
			switch (Language)
			{
				case "V":
					switch (KindReport)
					{
						case 1:
							string[] arrString = CommandInfo["Vbrowse1"].ToString().Split('|');
							if (arrString.Length > 1)
							{
								if ((du_kh_yn == 0) || (du_kh_yn == 1))
									TableCode = arrString[0];
								else
									TableCode = arrString[1];//table code 2
							}
							break;
						case 2:
							arrString = CommandInfo["Vbrowse2"].ToString().Split('|');
							if (arrString.Length > 1)
							{
								if ((du_kh_yn == 0) || (du_kh_yn == 1))
									TableCode = arrString[0];
								else
									TableCode = arrString[1];//table code 2
							}
							break;
					}
					break;
				default:
					switch (KindReport)
					{
						case 1:
							string[] arrString = CommandInfo["Ebrowse1"].ToString().Split('|');
							if (arrString.Length > 1)
							{
								if ((du_kh_yn == 0) || (du_kh_yn == 1))
									TableCode = arrString[0];
								else
									TableCode = arrString[1];//table code 2
							}
							break;
						case 2:
							arrString = CommandInfo["Ebrowse2"].ToString().Split('|');
							if (arrString.Length > 1)
							{
								if ((du_kh_yn == 0) || (du_kh_yn == 1))
									TableCode = arrString[0];
								else
									TableCode = arrString[1];//table code 2
							};
							break;
					}
					break;
			}
			return TableCode;
		}
		/// <summary>
		/// Takes the third '|' part of the same layout field as the detail layout, for example "C"
		/// from "A|B|C", and returns empty with fewer than three parts. Unlike GetTableShow, it
		/// reads the language from M_LAN, not from the option.
		/// </summary>
		public static string GetTable4DetailShow(int KindReport)
		{
			string TableCode = String.Empty;
			string Language = M_LAN.ToUpper();
			switch (Language)
			{
				case "V":
					switch (KindReport)
					{
						case 1:
							string[] arrString = CommandInfo["Vbrowse1"].ToString().Split('|');
							if (arrString.Length > 2) TableCode = arrString[2];
							break;
						case 2:
							arrString = CommandInfo["Vbrowse2"].ToString().Split('|');
							if (arrString.Length > 2) TableCode = arrString[2];
							break;
					}
					break;
				default:
					switch (KindReport)
					{
						case 1:
							string[] arrString = CommandInfo["Ebrowse1"].ToString().Split('|');
							if (arrString.Length > 2) TableCode = arrString[2];
							break;
						case 2:
							arrString = CommandInfo["Ebrowse2"].ToString().Split('|');
							if (arrString.Length > 2) TableCode = arrString[2];
							break;
					}
					break;
			}
			return TableCode;
		}
	}
}
