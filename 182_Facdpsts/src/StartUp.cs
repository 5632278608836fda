/*
 * Runs a report over records keyed by so_the_ts, in one modal window after another. Run reads the
 * command row for the menu, then opens the search form FrmLoc. CallGridVouchers runs the first
 * stored procedure, keeps the result as tbDetail in DataSourceReport and shows it in a FormBrowse
 * grid. On first load it blocks until that grid closes; later calls only refill the grid. The
 * grid's keys drive the rest: F5 opens a detail grid for one row, F7 totals the rows and previews
 * a report, CTRL_R reloads with the search form's current values, and CTRL_L shows the search form
 * again. All of these share static fields, so Run must set CommandInfo before any of them runs.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;

using SmReport;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;

using JalroTra;

namespace Facdpsts
{
    using System;
	class StartUp : StartupBase
	{
		/// <summary>
		/// Holds tbDetail, and tbInfo once F7 fills it, and is passed whole to the report preview;
		/// F7 reads tbInfo by name, so that table must already exist in this set before F7 is
		/// pressed.
		/// </summary>
		public static System.Data.DataSet DataSourceReport = new System.Data.DataSet();

	 
	    public static DateTime M_ngay_ct0;
		public static string  M_ma_nt0;


		static FrmLoc _frmSearch ;
		static bool browseClosed;
		static FormBrowse oBrowse;

		/// <summary>
		/// Stays -1 until the first load sets it to 1 or 2; that value picks the browse column
		/// layouts and is passed to ReportManager.
		/// </summary>
		private static int KindStyleReport = -1;
		/// <summary>
		/// CommandInfo0 always keeps the row for Menu_Id itself, while CommandInfo may be replaced
		/// by the row named in menu_copy.
		/// </summary>
		private static DataRow CommandInfo;
		private static DataRow CommandInfo0;

		private static SqlCommand cmd;

		public static DateTime M_NGAY_KY1;
		public static string nhom = "1";
		public static string thoi_kh_ck = "1";
		public static string [] Parameter = null;
		public override void Run()
		{
			StartupBase.Namespace = "Facdpsts";
			try
			{
				// When menu_copy is non-empty, store_proc, rep_file, the browse layouts and the
				// window titles all come from the copied menu's row instead.
				CommandInfo0 = CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
				String menu_copy = CommandInfo["menu_copy"].ToString().Trim();
				if (menu_copy != "")
				{
					CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, menu_copy);
				}

				M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
				M_NGAY_KY1 = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
				// A null row here ends the run with a message and, outside the ZalnoVel process,
				// shuts the application down.
				if (CommandInfo == null)
				{

					ExMessageBox.Show(80, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
					   MessageBoxButton.OK, MessageBoxImage.Information);
					//Shutdown Program if Process is not ZalnoVel
					if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
					return;
				}


                // Reads the same system variable as M_NGAY_KY1, but by a direct cast instead of
                // Convert.ToDateTime.
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
				Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');

				_frmSearch = new FrmLoc();
				browseClosed = false;
				_frmSearch.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
				// Blocks until the search form really closes, which happens only after the browse
				// grid has closed.
				_frmSearch.ShowDialog();


			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);

			}
		}
		public static void CallGridVouchers(Boolean isFirstLoad, Object nam, Object ky1, Object ky2, String filter, Boolean KindReport)
		{
			try
			{
				System.Data.DataTable tb = null;
				if (isFirstLoad)
				{

					cmd = new SqlCommand();
					// store_proc holds procedure names separated by '|': part 0 fills this grid
					// and part 1 is used by F5, so "procA|procB" runs procA here.
					cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky1 , @ky2, @advance";
					cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
					cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
					cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
					cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

					DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
					tb = ds.Tables[0];
					// The table is detached from ds first, because a DataTable can belong to only
					// one DataSet and Add would otherwise throw.
					ds.Tables.Remove(tb);
					tb.TableName = "tbDetail";
					DataSourceReport.Tables.Add(tb);


					//Setting Columns
					KindStyleReport = (KindReport) ? 1 : 2;
					oBrowse = new FormBrowse(StartupBase.SysObj, tb.DefaultView, GetTableShow(KindStyleReport));
					oBrowse.F5 += oBrowse_F5;
					oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
					oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
					oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
					oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
					oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
					oBrowse.SetRowColorByTag("ftag","0");

				}
				else
				{

					cmd = new SqlCommand();
					cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky1 , @ky2, @advance";
					cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
					cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
					cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
					cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;
					// The old tbDetail is removed before the new one is added, because table names
					// must be unique within DataSourceReport.
					if (DataSourceReport.Tables["tbDetail"] != null) DataSourceReport.Tables.Remove("tbDetail");
					DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
					tb = ds.Tables[0];
					ds.Tables.Remove(tb);
					tb.TableName = "tbDetail";

					oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
					DataSourceReport.Tables.Add(tb);


					//Reset Total Summary
					oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();


					oBrowse.UpdateSumaryFields();
					oBrowse.SetActiveRecord();
				}

				if (isFirstLoad)
				{
					oBrowse.frmBrw.LanguageID = "Facdpsts_1";

					// After the grid closes, browseClosed lets the search form's Closing handler
					// pass, so the Close below really closes it.
					oBrowse.ShowDialog();
					browseClosed = true;
					_frmSearch.Close();
				}
			}

			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);

			}

	 

		}

		static void oBrowse_CTRL_L(object sender, EventArgs e)
		{
			_frmSearch.isFirstLoad = false;
			_frmSearch.Visibility = Visibility.Visible;
			// Focus is deferred to Background priority so it runs after the form has become
			// visible.
			_frmSearch.Dispatcher.BeginInvoke(

				new Action(

				() => {
					_frmSearch.txtnam.Focus();
				})

			  , DispatcherPriority.Background);

			// While the grid is open, closing the search form is cancelled and the form is hidden
			// for reuse. Each CTRL_L press attaches one more identical copy of this handler.
			_frmSearch.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
						   {
							   if (browseClosed) return;
							   ee.Cancel = true;
							   _frmSearch.Visibility = Visibility.Hidden;
						   };

		}

		static void oBrowse_F5(object sender, System.EventArgs e)
		{
			try
			{
				// Only real data rows can be opened; group or summary records are ignored.
				if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

				Infragistics.Windows.DataPresenter.DataRecord activeRecord = oBrowse.ActiveRecord;
				System.Data.DataRowView drv = activeRecord.DataItem as System.Data.DataRowView;

				if (drv["ftag"].ToString().Equals("0")) return;

				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @nam , @ky1 , @ky2 , @so_the_ts , @advance";
				// Values come from the search form's current text, which may differ from what
				// loaded the grid if it was edited without reloading.
				cmd.Parameters.Add("@nam", SqlDbType.Int).Value = _frmSearch.txtnam.Text;
				cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = _frmSearch.txtky1.Text;
				cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = _frmSearch.txtky2.Text;
				cmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = drv["so_the_ts"].ToString();
				cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();

				DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
				FormBrowse _formDetail = new FormBrowse(StartupBase.SysObj,ds.Tables[0].DefaultView, GetTableDetailShow(KindStyleReport));
				_formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
				_formDetail.frmBrw.Title = (M_LAN.ToString().Equals("V") ? "TSCD: " : "fixed assets : ") + drv["so_the_ts"].ToString();
				// The totals are added at Background priority, after the detail grid has loaded
				// its layout.
				_formDetail.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
						() =>
						{

							// The format comes from M_IP_TIEN; for example "N0" gives "{0:N0}".
							_formDetail.AddTotalSummary(new string[] { "nguyen_gia1", "gt_kh_ky", "gt_da_kh1", "gt_cl1" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);

						}));
				_formDetail.frmBrw.LanguageID = "Facdpsts_2";
				_formDetail.ShowDialog();

			}
			catch (Exception ev)
			{
				ErrorLog.CatchMessage(ev);

			}

		}
		/// <summary>
		/// A template value of "1" selects style 2 and any other value selects style 1, but only a
		/// first load acts on it.
		/// </summary>
		static void oBrowse_CTRL_R(object sender, System.EventArgs e)
		{

			Boolean _kindReport=true;

			if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) _kindReport = false;
			
			CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky1.Text, _frmSearch.txtky2.Text, _frmSearch.GetFilter(), _kindReport);
		}

		static void oBrowse_F7(object sender, System.EventArgs e)
		{
			ReportManager OReport = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
			// Runs before the sums, which read tbDetail, and is paired with ResetFilter after the
			// preview.
			SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            decimal nguyen_gia_dk = 0;
            decimal nguyen_gia_tang = 0;
            decimal nguyen_gia_giam = 0;
            decimal nguyen_gia_ck = 0;
            decimal gt_kh_dk = 0;
            decimal gt_kh_tang = 0;
            decimal gt_kh_giam = 0;
            decimal gt_kh_ck = 0;
            decimal gt_kh_ky = 0;
            decimal gt_cl_dk = 0;
            decimal gt_cl_ck = 0;
            decimal nguyen_gia_tg = 0;
            decimal gt_kh_tg = 0;
            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            System.Data.DataTable tb = DataSourceReport.Tables["tbDetail"];
            // With no rows every total stays 0. Otherwise each sum covers only rows with ftag 1:
            // rows of 100 and 50 with ftag 1, plus a row of 150 with ftag 0, give nguyen_gia_dk =
            // 150.
            if (tb.Rows.Count > 0)
            {
                nguyen_gia_dk = Convert.ToDecimal(tb.Compute("Sum(nguyen_gia_dk)", "ftag = 1"));
                nguyen_gia_tang = Convert.ToDecimal(tb.Compute("Sum(nguyen_gia_tang)", "ftag = 1"));
                nguyen_gia_giam = Convert.ToDecimal(tb.Compute("Sum(nguyen_gia_giam)", "ftag = 1"));
                nguyen_gia_ck = Convert.ToDecimal(tb.Compute("Sum(nguyen_gia_ck)", "ftag = 1"));
                gt_kh_dk = Convert.ToDecimal(tb.Compute("Sum(gt_kh_dk)", "ftag = 1"));
                gt_kh_tang = Convert.ToDecimal(tb.Compute("Sum(gt_kh_tang)", "ftag = 1"));
                gt_kh_giam = Convert.ToDecimal(tb.Compute("Sum(gt_kh_giam)", "ftag = 1"));
                gt_kh_ck = Convert.ToDecimal(tb.Compute("Sum(gt_kh_ck)", "ftag = 1"));
                gt_kh_ky = Convert.ToDecimal(tb.Compute("Sum(gt_kh_ky)", "ftag = 1"));
                gt_cl_dk = Convert.ToDecimal(tb.Compute("Sum(gt_cl_dk)", "ftag = 1"));
                gt_cl_ck = Convert.ToDecimal(tb.Compute("Sum(gt_cl_ck)", "ftag = 1"));
                nguyen_gia_tg = Convert.ToDecimal(tb.Compute("Sum(nguyen_gia_tg)", "ftag = 1"));
                gt_kh_tg = Convert.ToDecimal(tb.Compute("Sum(gt_kh_tg)", "ftag = 1"));
            }


			// Values are positional and must follow tbInfo's column order, where the closing cost
			// comes after the increase and decrease columns. A one-character period is padded, so
			// "3" becomes "03" and "12" stays as it is.
			DataSourceReport.Tables["tbInfo"].Rows.Add(
				 _frmSearch.txtnam.Text,
				(_frmSearch.txtky1.Text.Trim().Length == 1) ? "0" + _frmSearch.txtky1.Text : _frmSearch.txtky1.Text,
				(_frmSearch.txtky2.Text.Trim().Length == 1) ? "0" + _frmSearch.txtky2.Text : _frmSearch.txtky2.Text,
				 nguyen_gia_dk,
				 nguyen_gia_tang,
				 nguyen_gia_giam,
                 nguyen_gia_ck,
                 gt_kh_dk,
				 gt_kh_tang,
				 gt_kh_giam,
                 gt_kh_ck,
                 gt_kh_ky,
				 gt_cl_dk,
                 gt_cl_ck,
                 nguyen_gia_tg,
                 gt_kh_tg
				);
			// The preview gets tbDetail and the one tbInfo row together.
			OReport.Preview(DataSourceReport);
			SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");

		}


		/// <summary>
		/// Returns part 0 of the '|'-separated browse setting, the main grid's layout. M_LAN "V"
		/// selects the Vbrowse columns and any other language selects the Ebrowse ones; a
		/// KindReport other than 1 or 2 yields an empty string.
		/// </summary>
		public static string GetTableShow(int KindReport)
		{
			string result = string.Empty;
			switch (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper())
			{
				case "V":
					switch (KindReport)
					{
						case 1:
							result = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
							break;
						case 2:
							result = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
							break;


					}
					break;
				default:
					switch (KindReport)
					{
						case 1:
							result = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
							break;
						case 2:
							result = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
							break;


					}

					break;
			}
			return result;
		}
		/// <summary>
		/// Same selection as GetTableShow but takes part 1, the detail grid's layout, and reads the
		/// inherited M_LAN instead of the option. A setting without '|' throws here, which F5's
		/// catch reports.
		/// </summary>
		public static string GetTableDetailShow(int KindReport)
		{
			string result = string.Empty;
			switch (M_LAN.ToUpper())
			{
				case "V":
					switch (KindReport)
					{
						case 1:
							result = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
							break;
						case 2:
							result = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
							break;


					}
					break;
				default:
					switch (KindReport)
					{
						case 1:
							result = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
							break;
						case 2:
							result = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
							break;


					}

					break;
			}
			return result;
		}
	}
}
