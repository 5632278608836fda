/*
 * Runs a voucher-browsing module. Run loads the menu's command row and shows the filter form
 * modally. A first query builds master table tbPh and detail table tbCt from a stored procedure,
 * links them on stt_rec and opens a FormBrowse2 grid; closing that grid ends the process. Key
 * handlers reopen the filter (Ctrl+L), refresh the grids in place through QueryData (Ctrl+R), and
 * preview a report (F7). Activating a record or exporting reloads detail rows through procedure
 * INBK1N;2. All of this shares static state (CommandInfo, hash, DataSourceReport, oBrowse,
 * _frmLoc), so a first query must run before any handler.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using LorlaNor;
using static LorlaNor.Browse;
using LorlaNor.SM.FormBrowse2;
using SmReport4;


namespace INBK1N
{
	internal class StartUp : StartupBase
	{
		#region >> Decalration <<

		/// <summary>
		/// Built in Run with only StartDate and EndDate columns. Each query adds a copy of it to
		/// DataSourceReport, where F7 looks it up as "TbInfo".
		/// </summary>
		public static DataTable dtInfo;
		/// <summary>
		/// Assigned only in CallGridVouchers. QueryData's refresh branch and every handler
		/// dereference it, so they depend on a first load having run.
		/// </summary>
		private static FormBrowse2 oBrowse;
		/// <summary>
		/// Replaced on every query with tbPh, tbCt, TbInfo and the Stt_rec_Relation. F7's non-pool
		/// branch changes this same object in place.
		/// </summary>
		public static DataSet DataSourceReport = new DataSet();
		private static SqlCommand cmd = new SqlCommand();
		/// <summary>
		/// Row from GetCommandInfo. This file reads its bar, bar2, store_proc, VBrowse1/2,
		/// EBrowse1/2 and rep_file columns.
		/// </summary>
		public static DataRow CommandInfo;
		public static string hash = "123456";
		private static FormLoc _frmLoc;
        /// <summary>
        /// Chooses F7's report branch. Nothing in this file changes it from false.
        /// </summary>
        public static bool isPool = false;

		#endregion
		#region >> StartUp Members <<

		/// <summary>
		/// Khởi động Module
		/// </summary>
		public override void Run()
		{
			StartupBase.Namespace = "INBK1N";
            try
            {
                // If no command row comes back, Run ends without showing anything.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
				dtInfo = new DataTable("TbInfo");
				dtInfo.Columns.Add("StartDate");
				dtInfo.Columns.Add("EndDate");
				if (CommandInfo != null)
				{
					_frmLoc = new FormLoc();
					_frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
					// Whenever M_LAN is not "V", this file reads the alternate columns (bar2,
					// EBrowse1/2, ten_kh2, ten_tk2) instead.
					if (M_LAN != "V")
						_frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

					// Blocks until the filter form is closed.
					_frmLoc.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		#endregion
		#region >> Public Events  <<	

		public static void CallGridVouchers(object StartDate, object EndDate, string filter
            , int KindReport, string MaVT)
		{
			try
			{
                // The hash input uses each date's default ToString, not the yyyyMMdd form sent to
                // SQL. Two queries with the same dates and filter text therefore give the same
                // hash.
                hash = DalnoLio.Sys.Data.GetMd5Hash(string.Format("{0}->{1}, {2}"
                       , StartDate, EndDate, filter));

                string viewname = "";
                string images = string.Empty;
                string viewname2 = "";
                string images2 = string.Empty;
				// store_proc may hold several '|'-separated names; only the first one is executed.
				string[] spName = CommandInfo["store_proc"].ToString().Split('|');
				cmd = new SqlCommand();
                // The procedure name is joined into the SQL text, while every value goes in as a
                // parameter.
                cmd.CommandText = "Exec " + spName[0] + "  @Hash, @StartDate, @EndDate, @Condition";
                cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                // An empty string form sends ""; otherwise the value is cast to DateTime and sent
                // as eight digits (year, month, day). A non-DateTime value throws
                // InvalidCastException, which the catch below reports.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

				// The procedure must return at least two result sets: index 0 is the master table
				// and index 1 the detail table. With fewer, Tables[1] throws.
				DataSet tbTable = Sql.ExcuteReader(cmd);
				DataTable grvPhieu = tbTable.Tables[0];
				DataTable grvChitiet = tbTable.Tables[1];
                // A DataTable can belong to only one DataSet, so both tables must leave tbTable
                // before DataSourceReport can take them.
                tbTable.Tables.Remove(grvChitiet);
                tbTable.Tables.Remove(grvPhieu);
				grvPhieu.TableName = "tbPh";
				grvChitiet.TableName = "tbCt";
				// These are expression columns, computed per row. For example, ma_kh "KH01 " and
				// ten_kh " An" give "KH01 - An".
				grvPhieu.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
				grvPhieu.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");
				DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(grvPhieu);
                DataSourceReport.Tables.Add(grvChitiet);
				// A copy is needed because a table already in an earlier DataSourceReport cannot
				// be added to a new one on the next query.
				DataSourceReport.Tables.Add(dtInfo.Copy());

				DataColumn parentColumn = grvPhieu.Columns["stt_rec"];
				DataColumn childColumn = grvChitiet.Columns["stt_rec"];
				string relationName = "Stt_rec_Relation";
				// Passing false creates no unique or foreign-key constraints. Duplicate stt_rec
				// values in the master table, or detail rows with no master, do not throw.
				DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
				DataSourceReport.Relations.Add(relation);

                // Each entry has the form "master layout|detail layout". Without a '|', index 1
                // throws. QueryData passes the second part, held in images, as the detail grid's
                // layout name.
                string[] viewnames = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                string[] viewnames2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                if (M_LAN != "V")
                {
                    viewnames = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    viewnames2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }

                viewname = viewnames[0];
                images = viewnames[1];
                viewname2 = viewnames2[0];
                images2 = viewnames2[1];

				// KindReport 0 uses the Browse1 pair; any other value uses the Browse2 pair.
				if (KindReport == 0)
					oBrowse = new FormBrowse2(SysObj, grvPhieu.DefaultView, grvChitiet.DefaultView, viewname, images, "stt_rec");
				else
					oBrowse = new FormBrowse2(SysObj, grvPhieu.DefaultView, grvChitiet.DefaultView, viewname2, images2, "stt_rec");

				//// Thiết lập sự kiện F7
				oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
				////Thiết lập sự kiện ctrl+R
				oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
				////Thiết lập sự kiện ctrl+L
				oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
				////Thiết lập sự kiện iDmSys_PrepareExportExcel
				oBrowse.PrepareExportExcel += new EventHandler(OnPrepareExportExcel);
				oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
				oBrowse.RecordActivated += GrdBrowse_RecordActivated;
				if (M_LAN != "V")
					oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
				// Clears any filter on the detail view so it starts unfiltered.
				grvChitiet.DefaultView.RowFilter = "";
				oBrowse.frmBrw.LanguageID = "INBK1NBrowse";
				// The browse window is modal. When it closes, Environment.Exit ends the whole
				// process, so the catch below only sees errors raised before this point.
				oBrowse.ShowDialog();
				Environment.Exit(0);
			}
			catch (Exception ex)
			{
				// Prefers the inner exception's message when one exists.
				MessageBox.Show((ex.InnerException ?? ex).Message);
			}
		}

		/// <summary>
		/// Before export, narrows the detail view to the active record with a filter such as
		/// stt_rec = 'A1'. It then reloads the detail table with procedure 2, passing an empty
		/// string where record activation passes the record key.
		/// </summary>
		private static void OnPrepareExportExcel(object sender, EventArgs e)
		{
			string stt_rec = "123456";
			DataRecord dr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
			DataView dvct = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
			//cập nhất dữ liệu trước khi export
			if (dr != null)
			{
                // Group-by rows, summary rows and other non-data records end the handler before
                // the reload.
                if (dr != null && dr.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
					return;
				DataRowView row = dr.DataItem as DataRowView;
				stt_rec = row["stt_rec"].ToString();
				dvct.RowFilter = string.Format("stt_rec = '{0}'", stt_rec);
			}
			SqlCommand storeProcedure = new SqlCommand("EXEC [dbo].[INBK1N];2 @Hash, ''");
			storeProcedure.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
			DataSet tbTable = Sql.ExcuteReader(storeProcedure);

			// Clear then Merge replaces every row in the detail table. MissingSchemaAction.Ignore
			// drops any column the grid's table lacks, and AcceptChanges leaves the merged rows
			// Unchanged.
			dvct.Table.Clear();
			dvct.Table.Merge(tbTable.Tables[0], true, MissingSchemaAction.Ignore);
			dvct.Table.AcceptChanges();
		}

		/// <summary>
		/// Loads only the activated record's detail rows through procedure 2. Errors go to ErrorLog
		/// instead of a message box.
		/// </summary>
		private static void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
		{
			try
			{
				// Used as sent only when the event carries no record.
				string stt_rec = "123456";

				if (e.Record != null)
				{
					DataRecord record = e.Record as DataRecord;
                    if (record == null || record.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
						return;
					DataRowView row = record.DataItem as System.Data.DataRowView;
					stt_rec = row["stt_rec"].ToString();
				}

				var dvct = oBrowse.frmBrw.oBrowseCt.DataSource as System.Data.DataView;
				var storeProcedure = new SqlCommand("EXEC [dbo].[INBK1N];2 @Hash, @SttRec");
				storeProcedure.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
				storeProcedure.Parameters.Add("@SttRec", SqlDbType.NVarChar).Value = stt_rec;
				var tbTable = Sql.ExcuteReader(storeProcedure);

				dvct.Table.Clear();
				dvct.Table.Merge(tbTable.Tables[0], true, MissingSchemaAction.Ignore);
				dvct.Table.AcceptChanges();
				// The table now holds just this record's rows, so any filter left by an export is
				// cleared.
				dvct.RowFilter = ""; // xét lại filter
			}
			catch (Exception exc)
			{
				SmErrorLib.ErrorLog.CatchMessage(exc);
			}
        }

		/// <summary>
		/// Truy vấn lấy dữ liệu cập nhật gridview khi thay đổi điều kiện 
		/// </summary>
		/// <param name="isFirstLoad">cờ báo thực hiện truy vấn lấy dữ liệu lần đầu</param>
		/// <param name="StartDate">Ngày bắt đầu</param>
		/// <param name="EndDate">Ngày kết thúc</param>
		/// <param name="filter">điều kiện của form lọc</param>
		public static void QueryData(bool isFirstLoad, object StartDate, object EndDate,
            string filter, string MaVT, int KindReport)
		{
			try
			{
				// The first load builds everything and opens the browse window. Later calls rebind
				// the existing oBrowse in place, whose handlers are already attached.
				if (isFirstLoad)
				{
                    CallGridVouchers(StartDate, EndDate, filter, KindReport,
                    MaVT);
				}
				else
				{
                    hash = DalnoLio.Sys.Data.GetMd5Hash(string.Format("{0}->{1}, {2}"
                    , StartDate, EndDate, filter));

                    // Empties the old set's tables before the reference is replaced below.
                    DataSourceReport.Clear(); // clear data cũ trước khi re query data
					string[] spName = CommandInfo["store_proc"].ToString().Split('|');
					cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + spName[0] + " @Hash,  @StartDate, @EndDate, @Condition";
                    cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                    DataSourceReport = new DataSet();
					DataSet tbTable = Sql.ExcuteReader(cmd);
					DataTable grvPhieu = tbTable.Tables[0];
					DataTable grvChitiet = tbTable.Tables[1];
                    tbTable.Tables.Remove(grvChitiet);
                    tbTable.Tables.Remove(grvPhieu);
					grvPhieu.TableName = "tbPh";
					grvChitiet.TableName = "tbCt";
					grvPhieu.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
					grvPhieu.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");

                    DataSourceReport = new DataSet();

                    DataSourceReport.Tables.Add(grvPhieu);
                    DataSourceReport.Tables.Add(grvChitiet);
					DataSourceReport.Tables.Add(dtInfo.Copy());

                    DataColumn parentColumn = grvPhieu.Columns["stt_rec"];

					DataColumn childColumn = grvChitiet.Columns["stt_rec"];

					string relationName = "Stt_rec_Relation";
					DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);

                    string[] viewnames;
                    string[] viewnames2;

                    viewnames = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    viewnames2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                    if (M_LAN != "V")
                    {
                        viewnames = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        viewnames2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                    }

                    string v1_1 = "";
                    string v1_2 = "";

                    string v2_1 = "";
                    string v2_2 = "";

                    string v3_1 = "";
                    string v3_2 = "";

                    string v4_1 = "";
                    string v4_2 = "";

                    v1_1 = viewnames[0];
                    v1_2 = viewnames[1];

                    v3_1 = viewnames2[0];
                    v3_2 = viewnames2[1];

                    v2_1 = viewnames[0];
                    v2_2 = viewnames[1];

                    v4_1 = viewnames2[0];
                    v4_2 = viewnames2[1];

                    string viewname = "";
                    string images = string.Empty;

                    // v1 and v2 hold the same pair, as do v3 and v4. Whatever M_LAN is, the result
                    // is viewnames for KindReport 0 and viewnames2 otherwise, with the language
                    // already chosen above.
                    if (M_LAN == "V")
                    {
                        if (KindReport == 0)
                        {
                            viewname = v1_1;
                            images = v1_2;
                        }
                        else
                        {
                            viewname = v3_1;
                            images = v3_2;
                        }
                    }
                    else
                    {
                        if (KindReport == 0)
                        {
                            viewname = v2_1;
                            images = v2_2;
                        }
                        else
                        {
                            viewname = v4_1;
                            images = v4_2;
                        }
                    }

                    #region Properties for master table DefaultDataView
                    // The new tables are new objects, so both grids' field layouts are rebuilt
                    // from the configured layout names. Each rebuild starts with Clear so that
                    // FieldLayouts[0] is the new layout.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout g0Fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, viewname, grvPhieu);
                    oBrowse.DataGrid.FieldLayouts.Add(g0Fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, viewname);
                    #endregion
                    #region Properties for detail table DefaultDataView
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout g1Fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, images, grvChitiet);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(g1Fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, images);
                    #endregion

                    // Rebinds both grids to the new tables' default views.
                    oBrowse.frmBrw.oBrowse.DataSource = grvPhieu.DefaultView;
                    oBrowse.frmBrw.oBrowseCt.DataSource = grvChitiet.DefaultView;

                    // Summary definitions are cleared only on FieldLayouts[0], the layout just
                    // added, before the browse's own summary and active-record updates run.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
			}
			catch (Exception ex)
			{
				SmErrorLib.ErrorLog.CatchMessage(ex);
			}
		}

		private static void oBrowse_CTRL_L(object sender, EventArgs e)
		{
			// The form is shown non-modally here instead of through ShowDialog.
			_frmLoc.isFirstLoad = false;
			_frmLoc.Visibility = Visibility.Visible;
			SysFunc.GetControl(_frmLoc);// Hàm get control for form
			// Focus is queued at Background priority so it runs after the dispatcher handles the
			// visibility change.
			_frmLoc.Dispatcher.BeginInvoke(new Action(() =>
			{
				_frmLoc.TxtStartDateTime.Focus();
			}
			), System.Windows.Threading.DispatcherPriority.Background);
			// Cancelling the close and hiding the form keeps the same FormLoc object alive for the
			// next Ctrl+L. Each Ctrl+L subscribes one more of these handlers.
			_frmLoc.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
			{
				ee.Cancel = true;
				SysFunc.SetControl(_frmLoc);
				_frmLoc.Visibility = Visibility.Hidden;
			}; // closing
		}

		private static void oBrowse_CTRL_R(object sender, EventArgs e)
		{
			//Truy van lay du lieu cap nhat gridview
			var flt = _frmLoc.GetFilter();
			// The report-kind combo value is parsed with int.Parse before QueryData is entered, so
			// a non-numeric value throws outside QueryData's catch.
			QueryData(false, _frmLoc.TxtStartDateTime.Value,
                _frmLoc.TxtEndDateTime.Value, flt,
                _frmLoc.txtMaVT.Text.Trim(),
                int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
		}

		/// <summary>
		/// With isPool set, builds a new DataSet of tbPh (procedure 3, first table), a TbInfo copy
		/// and tbTotal. Otherwise, in DataSourceReport it swaps tbCt for procedure 4's result and
		/// rebuilds the relation.
		/// </summary>
		private static void oBrowse_F7(object sender, EventArgs e)
		{
			var rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
			DataSet resultSet = new DataSet();
			if (isPool)
			{
				Wait.Show();
				// Copied because the original still belongs to DataSourceReport.
				DataTable tbInfo = DataSourceReport.Tables["TbInfo"].Copy();
				var storeProcedure = new SqlCommand("EXEC [dbo].[INBK1N];3 @Hash");
				storeProcedure.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
				var tbTable = Sql.ExcuteReader(storeProcedure);
				tbTable.Tables[0].TableName = DataSourceReport.Tables["tbPh"].TableName;

				DataTable grvPhieu = tbTable.Tables[0];
				DataTable grvTotal = tbTable.Tables[1];

				tbTable.Tables.Remove(grvPhieu);
				tbTable.Tables.Remove(grvTotal);
				grvTotal.TableName = "tbTotal";

				resultSet.Tables.Add(grvPhieu);
				resultSet.Tables.Add(tbInfo);
				resultSet.Tables.Add(grvTotal);
				Wait.Close();
			}
			else
			{
				resultSet = DataSourceReport;

				var storeProcedure = new SqlCommand("EXEC [dbo].[INBK1N];4 @Hash");
				storeProcedure.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
				var tbTable = Sql.ExcuteReader(storeProcedure);

				// The relation must be removed first: DataSet refuses to remove a table that takes
				// part in a relation.
				resultSet.Relations.Remove("Stt_rec_Relation");
				if (resultSet.Tables.Contains("tbCt"))
					resultSet.Tables.Remove("tbCt");

				DataTable grvChitiet = tbTable.Tables[0];
				grvChitiet.TableName = "tbCt";
                // grvChitiet still belongs to tbTable, so a copy is what can join resultSet.
                DataTable ctTable = grvChitiet.Copy();
				resultSet.Tables.Add(ctTable);

                DataTable grvPhieu = resultSet.Tables["tbPh"];

				DataColumn parentColumn = grvPhieu.Columns["stt_rec"];

				DataColumn childColumn = ctTable.Columns["stt_rec"];

				string relationName = "Stt_rec_Relation";
				DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                resultSet.Relations.Add(relation);
			}
        
            // Makes the preview window owned by the browse window.
            rpt._frm.Owner = oBrowse.frmBrw;
			rpt.Preview(resultSet);
		}

		/// <summary>
		/// Builds a semicolon-separated column list. With M_LAN "V" and true, it gives
		/// "ngay_ct;Ma_ct0;so_ct;ma_kh;ten_kh;dien_giai;tk;tk_du;ps_no;ps_co;ma_vv;ma_phi;ten_tk;ten_tk_du;ma_ct;ma_dvcs".
		/// False switches to the ps_no_nt and ps_co_nt columns.
		/// </summary>
		public static string GetTableShow(bool KindReport)
		{
			string strTab = string.Empty;
			strTab = "ngay_ct;Ma_ct0;so_ct;ma_kh;";

            if (M_LAN.Equals("V"))
				strTab += "ten_kh;dien_giai;tk;tk_du;";
            else
                strTab += "ten_kh2;dien_giai;tk;tk_du;";

            if (KindReport)
                strTab += "ps_no;ps_co;ma_vv;ma_phi;";
            else
                strTab += "ps_no_nt;ps_co_nt;ma_vv;ma_phi;";

            // The last segment has no trailing semicolon, so the list never ends with an empty
            // name.
            if (M_LAN.Equals("V"))
                strTab += "ten_tk;ten_tk_du;ma_ct;ma_dvcs";
            else
                strTab += "ten_tk2;ten_tk2_du;ma_ct;ma_dvcs";

            return strTab;
		}
		#endregion
    }
}
