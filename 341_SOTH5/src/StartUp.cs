/*
 * Runs a report window flow. Run loads the command row for the menu, reads two system settings and
 * shows the FrmLoc filter form modally. CallGridVouchers runs the first stored procedure named in
 * the command row. On the first load it builds and shows a browse window; on later loads it
 * rebinds that same window's grid in place. Static fields carry the last filter, period, report
 * kind, result DataSet and windows between these calls and the key handlers, which open a per-item
 * detail list (F5), print (F7), rerun (Ctrl+R) or reopen the filter (Ctrl+L).
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Helpers;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace SOTH5;

internal class StartUp : StartupBase
{
	/// <summary>
	/// Result of the last main query. CallGridVouchers renames its tables to tbDetail,
	/// tbStringBrowse, tbNgayct2 and tbListnhom and appends a one-row tbInfo, and F5 and F7 read
	/// them by those names.
	/// </summary>
	public static DataSet DataSourceReport = new DataSet();

	public static string ngay_ct00 = string.Empty;

	public static int ky_bc = 1;

	/// <summary>
	/// Filter text from the last run. Ctrl+R reuses it, and F5 appends a ma_ct clause to a copy of
	/// it.
	/// </summary>
	public static string Condition = string.Empty;

	/// <summary>
	/// A value of 0 selects the StringBrowse column layout and any other value selects
	/// StringBrowseNT; it stays -1 until the first run.
	/// </summary>
	public static int KindStyleReport = -1;

	public static FrmLoc _frmSearch;

	public static FormBrowse oBrowse;

	public static FormBrowse _formDetail;

	/// <summary>
	/// The store_proc column holds procedure names separated by '|': index 0 is the main list and
	/// index 1 is the detail list.
	/// </summary>
	public static DataRow CommandInfo;

	public static string M_ma_nt0;

	public static DateTime M_ngay_ct0;

	/// <summary>
	/// Built once on the first load and reused afterwards; later loads only overwrite its parameter
	/// values.
	/// </summary>
	private static SqlCommand cmd;

	public override void Run()
	{
		StartupBase.Namespace = "SOTH5";
		try
		{
			CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
			// Without command info the report cannot run. The message is shown and the process
			// exits unless it is hosted by ZalnoVel.
			if (CommandInfo == null)
			{
				ExMessageBox.Show(1235, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
				{
					Application.Current.Shutdown();
				}
				return;
			}
			// These are read only after the command row is known to exist; a missing option or
			// variable throws and is logged below.
			M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
			M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
			// ShowDialog blocks here, and once the filter form closes the process shuts down
			// unless it is hosted by ZalnoVel.
			_frmSearch = new FrmLoc();
			((Window)(object)_frmSearch).Title = SysFunc.Cat_Dau((StartupBase.M_LAN == "V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
			((Form)(object)_frmSearch).ShowDialog();
			if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
			{
				Application.Current.Shutdown();
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged rather than rethrown, so a failed start simply ends Run.
			ErrorLog.CatchMessage(ex);
		}
	}

	/// <summary>
	/// kybc must parse as an int and ngayct00 must be a DateTime unless its text is empty;
	/// otherwise the exception is logged below.
	/// </summary>
	public static void CallGridVouchers(bool isFirstLoad, object ngayct00, string kieubc, string kybc, string AdvFilter, int KindReport, string loai_sl)
	{
		try
		{
			Condition = AdvFilter;
			ky_bc = int.Parse(kybc);
			ngay_ct00 = (string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00));
			KindStyleReport = KindReport;
			if (isFirstLoad)
			{
				cmd = new SqlCommand();
				// Only the first name is used: for a store_proc value of "A|B" the text becomes
				// "Exec A @Kieu_bc,@Ky_bc, ...".
				cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc, @Loai_sl,@Ngay_ct00,@Condition,@Maubc,@mLan";
				cmd.Parameters.Add("@Kieu_bc", SqlDbType.Char).Value = kieubc;
				cmd.Parameters.Add("@Ky_bc", SqlDbType.Int).Value = kybc;
				cmd.Parameters.Add("@Loai_sl", SqlDbType.Char).Value = loai_sl;
				cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
				cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;
				cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
				cmd.Parameters.Add("@mLan", SqlDbType.Char).Value = StartupBase.M_LAN;
				DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
				// The grid is bound to its own copy of the first table, not to the DataSet's
				// tbDetail.
				DataTable DataGrid0 = DataSourceReport.Tables[0].Copy();
				// Tables are addressed by position, so the procedure must return at least four
				// result sets in this order; fewer throws and is logged.
				DataSourceReport.Tables[0].TableName = "tbDetail";
				DataSourceReport.Tables[1].TableName = "tbStringBrowse";
				DataSourceReport.Tables[2].TableName = "tbNgayct2";
				DataSourceReport.Tables[3].TableName = "tbListnhom";
				DataTable tbInfo0 = new DataTable("tbInfo");
				tbInfo0.Columns.Add("ngaybd", typeof(DateTime));
				DataRowCollection rows0 = tbInfo0.Rows;
				// tbInfo carries one row with the filter form's start date for printing; the cast
				// fails if that editor holds no DateTime.
				object[] values0 = new object[1] { (DateTime)_frmSearch.TxtStartDateTime.Value };
				rows0.Add(values0);
				DataSourceReport.Tables.Add(tbInfo0);
				// Both layout strings come from the first row of the second result set;
				// StringBrowse is used when KindStyleReport is 0.
				string StringBrowse0 = (KindStyleReport == 0) ? DataSourceReport.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString() : DataSourceReport.Tables[1].Rows[0]["StringBrowseNT"].ToString();
				oBrowse = new FormBrowse(StartupBase.SysObj, DataGrid0.DefaultView, StringBrowse0);
				// F5 is reached both through this event and through the raw key handler below; F7
				// prints, Ctrl+R reruns and Ctrl+L reopens the filter.
				oBrowse.F7 += oBrowse_F7;
				oBrowse.F5 += oBrowse_F5;
				((UIElement)(object)oBrowse.frmBrw).PreviewKeyDown += frmBrw_PreviewKeyDown;
				oBrowse.CTRL_R += oBrowse_CTRL_R;
				oBrowse.CTRL_L += oBrowse_CTRL_L;
				oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
				((Window)(object)oBrowse.frmBrw).Title = SysFunc.Cat_Dau((StartupBase.M_LAN == "V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
				((Form)(object)oBrowse.frmBrw).LanguageID = "SOTH5_1";
				// Blocks until the browse window closes; the process then shuts down unless it is
				// hosted by ZalnoVel.
				oBrowse.ShowDialog();
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
				{
					Application.Current.Shutdown();
				}
				((Window)(object)_frmSearch).Close();
				return;
			}
			// From here on the load is a rerun: cmd from the first load must already exist, or the
			// resulting NullReferenceException is logged.
			cmd.Parameters["@Kieu_bc"].Value = kieubc;
			cmd.Parameters["@Ky_bc"].Value = kybc;
			cmd.Parameters["@Loai_sl"].Value = loai_sl;
			cmd.Parameters["@Ngay_ct00"].Value = ngay_ct00;
			cmd.Parameters["@Condition"].Value = Condition;
			cmd.Parameters["@Maubc"].Value = KindStyleReport;
			cmd.Parameters["@mLan"].Value = StartupBase.M_LAN;
			DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
			DataSourceReport.Tables[0].TableName = "tbDetail";
			DataSourceReport.Tables[1].TableName = "tbStringBrowse";
			DataSourceReport.Tables[2].TableName = "tbNgayct2";
			DataSourceReport.Tables[3].TableName = "tbListnhom";
			string StringBrowse = (KindStyleReport == 0) ? DataSourceReport.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString() : DataSourceReport.Tables[1].Rows[0]["StringBrowseNT"].ToString();
			// tbInfo is rebuilt because the query returned a fresh DataSet without it.
			DataTable tbInfo = new DataTable("tbInfo");
			tbInfo.Columns.Add("ngaybd", typeof(DateTime));
			DataRowCollection rows = tbInfo.Rows;
			object[] values = new object[1] { (DateTime)_frmSearch.TxtStartDateTime.Value };
			rows.Add(values);
			DataSourceReport.Tables.Add(tbInfo);
			DataTable DataGrid = DataSourceReport.Tables[0].Copy();
			((Collection<FieldLayout>)oBrowse.DataGrid.FieldLayouts).Clear();
			FieldLayout fnew = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, StringBrowse, DataGrid);
			((Collection<FieldLayout>)oBrowse.DataGrid.FieldLayouts).Add(fnew);
			SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, StringBrowse);
			oBrowse.DataGrid.DataSource = DataGrid.DefaultView;
			((Collection<SummaryDefinition>)oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions).Clear();
			oBrowse.UpdateSumaryFields();
			oBrowse.SetActiveRecord();
		}
		catch (Exception ex)
		{
			ErrorLog.CatchMessage(ex);
		}
	}

	/// <summary>
	/// Takes the start date and text values from the filter form, but keeps the stored Condition
	/// and report kind.
	/// </summary>
	private static void oBrowse_CTRL_R(object sender, EventArgs e)
	{
		CallGridVouchers(isFirstLoad: false, _frmSearch.TxtStartDateTime.Value, ((ValueEditor)_frmSearch.txtKieuBc).Text.Trim(), ((ValueEditor)_frmSearch.txtSokyBc).Text.Trim(), Condition, KindStyleReport, ((ValueEditor)_frmSearch.txtLoai_sl).Text.Trim());
	}

	private static void oBrowse_CTRL_L(object sender, EventArgs e)
	{
		// The same hidden FrmLoc instance is shown again. Focus goes to txtLoai_sl through the
		// dispatcher at Background priority, so it runs after the window becomes visible.
		_frmSearch.isFirstLoad = false;
		((UIElement)(object)_frmSearch).Visibility = Visibility.Visible;
		((DispatcherObject)(_frmSearch)).Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
		{
			((UIElement)(object)_frmSearch.txtLoai_sl).Focus();
		});
		((Window)(object)_frmSearch).Closing += delegate(object ss, CancelEventArgs ee)
		{
			// Closing is canceled and the form is only hidden, so the instance and its entered
			// values stay available for the next Ctrl+L.
			ee.Cancel = true;
			((UIElement)(object)_frmSearch).Visibility = Visibility.Hidden;
		};
	}

	private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Acts only on a bare F5 with no modifier held and runs the same code as the F5 event.
		if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
		{
			oBrowse_F5(null, null);
		}
	}

	private static void oBrowse_F5(object sender, EventArgs e)
	{
		try
		{
			// Only data rows open a detail; an empty selection or a non-data record returns at
			// once.
			if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
			{
				return;
			}
			string id1 = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
			string id2 = ((StartupBase.M_LAN == "V") ? oBrowse.ActiveRecord.Cells["ten_vt"].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells["ten_vt2"].Value.ToString().Trim());
			// An empty item code opens nothing.
			if (!string.IsNullOrEmpty(id1))
			{
				string conText = Condition;
				// With txtLoai_sl "1" the detail covers ma_ct HDA and HDX; any other value also
				// adds PNF and HD3.
				conText += ((_frmSearch.txtLoai_sl.Text.Trim() == "1") ? " AND ma_ct in ('HDA','HDX')" : " AND ma_ct in ('HDA','HDX', 'PNF','HD3')");
				SqlCommand cmdText = new SqlCommand();
				// Uses the second '|'-separated procedure name; if there is none, the index throws
				// and the error is logged.
				cmdText.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@mavt,@Condition,@Maubc,@mLan";
				cmdText.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ngay_ct00;
				// The end date is taken from the first row of tbNgayct2 of the last main query and
				// formatted as yyyyMMdd; an empty or null cell sends an empty string.
				cmdText.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = ((!string.IsNullOrEmpty(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"].ToString())) ? string.Format("{0:yyyyMMdd}", (DateTime)DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]) : "");
				cmdText.Parameters.Add("@mavt", SqlDbType.VarChar).Value = id1;
				cmdText.Parameters.Add("@Condition", SqlDbType.VarChar).Value = conText;
				cmdText.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
				cmdText.Parameters.Add("@mLan", SqlDbType.Char).Value = StartupBase.M_LAN;
				DataSet DataSourceReport2 = StartupBase.SysObj.ExcuteReader(cmdText);
				DataSourceReport2.Tables[0].TableName = "tbDetail";
				DataSourceReport2.Tables[1].TableName = "tbStringBrowse";
				DataTable DataGrid = DataSourceReport2.Tables[0].Copy();
				// Unlike the main list, both layout columns are read by table name from the detail
				// result.
				string StringBrowse = (KindStyleReport == 0) ? DataSourceReport2.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString() : DataSourceReport2.Tables["tbStringBrowse"].Rows[0]["StringBrowseNT"].ToString();
				_formDetail = new FormBrowse(StartupBase.SysObj, DataGrid.DefaultView, StringBrowse);
				// Esc closes whichever detail window raised it, found by casting the sender.
				_formDetail.Esc += oBrowse_Esc;
				_formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
				((Window)(object)_formDetail.frmBrw).Title = SysFunc.Cat_Dau(((StartupBase.M_LAN == "V") ? "Chi tiet ps cua " : "Details of: ") + id1 + " - " + id2);
				((Form)(object)_formDetail.frmBrw).LanguageID = "SOTH5_2" + KindStyleReport;
				_formDetail.ShowDialog();
			}
		}
		catch (Exception ex)
		{
			ErrorLog.CatchMessage(ex);
		}
	}

	private static void oBrowse_Esc(object sender, EventArgs e)
	{
		((Window)(object)((FormBrowse)sender).frmBrw).Close();
	}

	private static void oBrowse_F7(object sender, EventArgs e)
	{
		// Builds the print DataSet from copies of tbInfo, tbDetail and tbListnhom plus empty
		// tbHeader and tbColumn schemas. This needs a completed load so those tables exist. The
		// set is then passed with the browse grid to DSCopyWithFilter and ResetFilter on tbDetail.
		frmPrint frmPrint = new frmPrint();
		frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbInfo"].Copy());
		frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbDetail"].Copy());
		frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbListnhom"].Copy());
		DataTable tbHeader = new DataTable("tbHeader");
		tbHeader.Columns.Add("header1");
		tbHeader.Columns.Add("header2");
		tbHeader.Columns.Add("header3");
		frmPrint.DsPrint.Tables.Add(tbHeader);
		DataTable tbColumn = new DataTable("tbColumn");
		tbColumn.Columns.Add("stt");
		tbColumn.Columns.Add("ma_vt");
		tbColumn.Columns.Add("ten_vt");
		tbColumn.Columns.Add("dvt");
		tbColumn.Columns.Add("sl1", Type.GetType("System.Decimal"));
		tbColumn.Columns.Add("tien1", Type.GetType("System.Decimal"));
		tbColumn.Columns.Add("sl2", Type.GetType("System.Decimal"));
		tbColumn.Columns.Add("tien2", Type.GetType("System.Decimal"));
		tbColumn.Columns.Add("sl3", Type.GetType("System.Decimal"));
		tbColumn.Columns.Add("tien3", Type.GetType("System.Decimal"));
		frmPrint.DsPrint.Tables.Add(tbColumn);
		SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref frmPrint.DsPrint, "tbDetail");
		SysFunc.ResetFilter(ref frmPrint.DsPrint, "tbDetail");
		frmPrint.ShowDialog();
	}

	/// <summary>
	/// Picks a browse column for detail kind 1 or 2: V-prefixed when M_LAN is "V" in any letter
	/// case, otherwise E-prefixed. Any other kind returns an empty string.
	/// </summary>
	public static string GetTable4DetailShow(int KindReport)
	{
		string id = string.Empty;
		switch (StartupBase.M_LAN.ToUpper())
		{
		case "V":
			switch (KindReport)
			{
			case 1:
				id = CommandInfo["Vbrowse1"].ToString();
				break;
			case 2:
				id = CommandInfo["Vbrowse2"].ToString();
				break;
			}
			break;
		default:
			switch (KindReport)
			{
			case 1:
				id = CommandInfo["Ebrowse1"].ToString();
				break;
			case 2:
				id = CommandInfo["Ebrowse2"].ToString();
				break;
			}
			break;
		}
		return id;
	}
}
