/*
 * Runs a report over ct00 postings filtered by ma_vv, date range and ma_dvcs, then drills down
 * with keys. Show reads command info and options, shows the Glcd5Loc filter window, builds a
 * stored-procedure command in GenSql, runs it and shows the first result table in a FormBrowse
 * grid with totals rows. F5 opens the postings of the selected tk. Ctrl+F5 groups them by tk_du,
 * and F5 there lists postings for one tk/tk_du pair. Ctrl+R reruns the saved command, Ctrl+L
 * reopens the filter window, F11 filters rows and F7 prints. Most state sits in static fields, so
 * Show must run before any key handler.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using SmReport;
using Checker = Zcbcctlsvv.Checker;

namespace Glcd5 
{
	/// <summary>
	/// Handlers share state through fields set in Show and GenSql. Because most of them are static,
	/// the values from the last run are what every later drill-down uses.
	/// </summary>
	public class StartUp : StartupBase 
	{
		/// <summary>
		/// Holds the stored procedure's result. Tables[0] feeds the main grid, and the first row of
		/// Tables[1] supplies the totals that GetSum reads. Show appends the Filter table after
		/// them.
		/// </summary>
		private static DataSet dsGlcd5;

		private static DataTable dtFilter = new DataTable("Filter");

		/// <summary>
		/// Row that supplies Title, Title2, the four browse lists, store_proc and rep_file. A null
		/// or empty row ends Show early.
		/// </summary>
		private static DataRow drCommandInfo;

        /// <summary>
        /// Copy of loc.M_MAU_BC_NT taken in Show. When it is nonzero, UpdateSummary and the Ctrl+F5
        /// window add the _nt column pairs.
        /// </summary>
        private int nMau_bc_nt = 0;
		
		private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

		private static LorlaNor.SM.FormBrowse.FormBrowse detailCtrlF5;

        private static DataTable dataDetailCtrlF5;

		/// <summary>
		/// Single-row header table that is printed with the report data by _browser_F7.
		/// </summary>
		private static DataTable dtInfo;

		/// <summary>
		/// Built by GenSql and run first by Show and later again by oBrowse_CTRL_R. A rerun
		/// therefore uses the filter values captured at the last GenSql call.
		/// </summary>
		private static SqlCommand cmdQuery;

		/// <summary>
		/// Browse ids split on '|'. Index 0 is the main grid, 1 is the F5 detail, 2 is the Ctrl+F5
		/// grouping and 3 is F5 inside that grouping. For "a|b|c|d", the Ctrl+F5 window uses "c".
		/// </summary>
		private static string[] sFieldArrays;

		/// <summary>
		/// Format strings passed to decimal.ToString: sIp_tien for the base amounts and sIp_tien_nt
		/// for the _nt amounts.
		/// </summary>
		private static string sIp_gia;

		private static string sIp_gia_nt;

		private static string sIp_tien;

		private static string sIp_tien_nt;

		private static string sIp_sl;

		private static string sNum_separator;

		/// <summary>
		/// Start as the M_NGAY_CT1/M_NGAY_CT2 system values and are replaced by GenSql with the
		/// dates chosen in loc. Every detail query passes only their Date part.
		/// </summary>
		private static DateTime _ngay_ct1;

		private static DateTime _ngay_ct2;
		
		public static DateTime M_ngay_ct0;

		public static string M_ma_nt0 = "VND";

		private Glcd5Loc loc;

		public StartUp()
		{
			
		}
		public override void Run()
		{
			Namespace = "Glcd5";
			Show(Menu_Id);
		}
		private void Show(string id)
		{
			drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

			M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
			// Without a command row the report cannot run. A standalone process exits, while
			// inside ZalnoVel only this call returns.
			if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) { if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(); return; }
						
			// Columns filled after the query succeeds; the printed report reads them as its header
			// data.
			dtInfo = new DataTable("tblInfo");
			dtInfo.Columns.Add(new DataColumn("ma_vv", typeof(string)));
			dtInfo.Columns.Add(new DataColumn("ten_vv", typeof(string)));
			dtInfo.Columns.Add(new DataColumn("ten_vv2", typeof(string)));

			dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
			dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
			dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));

			dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
			dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
			dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
			dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
			dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
			dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));

			
			// An empty row is added now so the later assignments to Rows[0] have a row to write
			// into.
			dtInfo.Rows.Add(dtInfo.NewRow());

			// If any read here throws, the catch skips the rest and the affected fields keep their
			// earlier values.
			try
			{
				_ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
				_ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
				sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
				sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
				sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
				sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
				sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
				sIp_sl = (string)SysObj.GetOption("M_IP_SL");
				M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
			}
			catch (Exception )
			{ }

			// One-row table bound to loc as its DataContext, so the filter window reads and writes
			// ngay_ct1, ngay_ct2, bu_tru and mau_bc through it.
			dtFilter = new DataTable("Filter");
			dtFilter.Columns.AddRange(new DataColumn[] {new System.Data.DataColumn("ngay_ct1", typeof(System.DateTime)),new System.Data.DataColumn("ngay_ct2", typeof(System.DateTime))});
			dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("bu_tru", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("mau_bc", typeof(int)) });
            // Values follow the column order: the two dates, then bu_tru = 4 and mau_bc = 1.
            dtFilter.Rows.Add(new object[]{_ngay_ct1,_ngay_ct2,4,1});
            loc =  new Glcd5Loc ();
            loc.DisplayLanguage = M_LAN;
			loc.DataContext = dtFilter;
			loc.BindingSysObj = SysObj;
			loc.Xuly = this;

			loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString ());
			if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
			SysFunc.LoadIcon(loc);
			// Cancelling the filter window ends the run the same way as a missing command row.
			if (loc.ShowDialog() == false) { if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(); return;	}
			
			// GenSql must come after the dialog closes so it picks up the dates, ma_dvcs and ma_vv
			// the user entered.
			GenSql();
			dsGlcd5 = SysObj.ExcuteReader(cmdQuery);
            // A null result or a result with no tables ends the run before any table index is
            // read.
            if (dsGlcd5 == null || dsGlcd5.Tables.Count == 0) { if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(); return; }

            // Set before UpdateSummary, which reads it to decide whether to add the _nt totals.
            nMau_bc_nt = (int) loc.M_MAU_BC_NT;

			// The Filter table belongs to no DataSet yet, so it can be added here. It then sits
			// after the stored procedure's tables.
			dsGlcd5.Tables.Add(dtFilter);
            dtInfo.Rows[0]["ma_vv"] = Ma_vv;
            // RowResult holds the looked-up ma_vv record, so ten_vv and ten_vv2 come from the
            // selection made in loc.
            dtInfo.Rows[0]["ten_vv"] = loc.txtma_vv.RowResult["ten_vv"].ToString();
            dtInfo.Rows[0]["ten_vv2"] = loc.txtma_vv.RowResult["ten_vv2"].ToString();
            dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString();
            dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString();
            dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString();
            dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString();

			// Picks one of four browse lists: Vbrowse or Ebrowse by M_LAN, then 1 or 2 by whether
			// loc.M_MAU_BC_NT is 0. oBrowse_CTRL_R repeats the same choice.
			if (M_LAN == "V")
                if ((int)loc.M_MAU_BC_NT == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
			else
                if ((int)loc.M_MAU_BC_NT == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
				
			string browserId = sFieldArrays[0];

			oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj,dsGlcd5.Tables[0].DefaultView, browserId);
			// Wires each grid key to its handler. CTRL_F5 and CTRL_L reuse the CTRL_R delegate
			// type.
			oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
			oBrowse.CTRL_F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_F5);
			oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
			oBrowse.F11 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F11(oBrowse_F11);
			oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
			oBrowse.CTRL_L  += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
			oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
			// Previews raw key presses on the form so that a plain F5 with no modifier reaches
			// _browser_F5.
			oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            #region ToolBar

            // Adds a Ctrl+F5 button to the report toolbar when a toolbar named tbReport exists.
            object o = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (o != null)
            {
                ToolBar tb = o as ToolBar;

                ToolBarButton btnXemctButton = new ToolBarButton();
                btnXemctButton.BorderBrush = Brushes.Transparent;
                btnXemctButton.Name = "btnXemct";
                btnXemctButton.Text = M_LAN.Equals("V") == true ? "Xem tổng ps theo tk đối ứng" : "Total amount by reference account";
                btnXemctButton.ToolTip = "Ctrl + F5";
                btnXemctButton.ImagePath = "Images\\View.png";
                // The button's Click goes through newButton_Click, which calls oBrowse_CTRL_F5
                // just as the key does.
                btnXemctButton.Click += new System.Windows.RoutedEventHandler(this.newButton_Click);
                (tb.Items[6] as ToolBarButton).Text = "Lọc";
                (tb.Items[6] as ToolBarButton).ImagePath = "Images\\Search.png";

                // Item 6 is relabelled before this insert. After the insert that same item sits at
                // index 7, so the two steps cannot swap order.
                tb.Items.Insert(3, btnXemctButton);
               
            }

            #endregion

			string Title = "";
			string Title2 = "";

			// Both titles join the command title, the ma_vv code and its name. Title2 is used when
			// M_LAN is not "V".
			Title += SysFunc.Cat_Dau(drCommandInfo["Title"].ToString()) + ": " + Ma_vv + " - " + SysFunc.Cat_Dau(loc.txtma_vv.RowResult["ten_vv"].ToString());
            Title2 += SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString()) + ": " + Ma_vv + " - " + SysFunc.Cat_Dau(loc.txtma_vv.RowResult["ten_vv2"].ToString());
			
			// Totals rows are added before the grid is shown, from the values in Tables[1].
			UpdateSummary();
			//set title action			
			SysFunc.LoadIcon(oBrowse.frmBrw);
			oBrowse.frmBrw.DisplayLanguage = M_LAN;
			oBrowse.frmBrw.EscToClose = true;
			oBrowse.frmBrw.Title = Title;
			if (M_LAN != "V") oBrowse.frmBrw.Title = Title2;
			oBrowse.frmBrw.LanguageID = "Glcd5Browse";
			// Blocks until the grid closes. Every drill-down window opens from inside this call.
			oBrowse.ShowDialog();

			// After the grid closes, a standalone process shuts the application down, while under
			// ZalnoVel the call simply returns.
			if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
		}

		/// <summary>
		/// Shows loc again instead of creating a new window, so the filter values and bindings from
		/// the last run stay in place.
		/// </summary>
		private void oBrowse_CTRL_L(object sender, EventArgs e)
		{
			loc.isFirstLoad = false;
			loc.Visibility = Visibility.Visible;
			// Focus is queued at Background priority so it runs after the window has become
			// visible and laid out.
			loc.Dispatcher.BeginInvoke((Action)(() => {
				loc.txtNgay_ct1.Focus();
			}), System.Windows.Threading.DispatcherPriority.Background);

			// Cancelling Closing and hiding instead keeps loc usable for the next Ctrl+L.
			loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
			{
				ee.Cancel = true;
				loc.Visibility = Visibility.Hidden;
			};
		}

		/// <summary>
		/// Filters the rows of the main grid's DataView based on the option chosen in Glcd5F10. If
		/// no branch builds a filter, the empty string removes any earlier one.
		/// </summary>
		private void oBrowse_F11(object sender, EventArgs e)
		{
			Glcd5F10 f10 = new Glcd5F10();
			if (M_LAN != "V") f10.Title = "Filter";
			SysFunc.LoadIcon(f10);
			if(f10.ShowDialog()==true)
			{
				string filter = "";

				// The tk_sc filter is built only when the text is exactly "1", which gives
				// "tk_sc=1".
				if(f10.rdoSc.IsChecked==true)
				{
					if(f10.txtSc.Text.Trim()=="1")
					{
						filter = "tk_sc=" + f10.txtSc.Text;
					}					
				}
				// Checks run in order and each later match overwrites filter. For example, "11" in
				// txtTk gives "tk LIKE '11%'".
				if(f10.rdoTk.IsChecked==true)
				{
					filter="tk LIKE '" + f10.txtTk.Text.Trim() + "%'";
				}
				if(f10.rdoBac.IsChecked==true)
				{
					// For example, txtBac "2" with rdoTkCt checked gives "bac_tk <=2 AND loai_tk =
					// 1".
					filter = "bac_tk <=" + f10.txtBac.Text;
					if (f10.rdoTkCt.IsChecked == true) filter += " AND loai_tk = 1";
				}
				(oBrowse.DataGrid.DataSource as DataView).RowFilter = filter;
			}
			
		}
		/// <summary>
		/// Adds totals rows to the main grid. The first row puts the total label under ten_tk or
		/// ten_tk2, and each later call places a formatted pair of sums under its two columns.
		/// </summary>
		private void UpdateSummary()
		{
            oBrowse.AddValueSummary(
                new string[1] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
                new string[1] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
			oBrowse.AddValueSummary(
				new string[] {"no_dk","co_dk"},
				new string[] {GetSum("no_dk").ToString(sIp_tien),GetSum("co_dk").ToString(sIp_tien)});
			oBrowse.AddValueSummary(
				new string[] {"ps_no","ps_co"},
				new string[] {GetSum("ps_no").ToString(sIp_tien),GetSum("ps_co").ToString(sIp_tien)});
			oBrowse.AddValueSummary(
				new string[] {"no_ck","co_ck"},
				new string[] {GetSum("no_ck").ToString(sIp_tien),GetSum("co_ck").ToString(sIp_tien)});
			oBrowse.AddValueSummary(
				new string[] {"no_dn","co_dn"},
				new string[] {GetSum("no_dn").ToString(sIp_tien),GetSum("co_dn").ToString(sIp_tien)});			
			oBrowse.AddValueSummary(
				new string[] {"ps_no1","ps_co1"},
				new string[] {GetSum("ps_no1").ToString(sIp_tien),GetSum("ps_co1").ToString(sIp_tien)});
			oBrowse.AddValueSummary(
				new string[] { "lk_no", "lk_co" },
				new string[] { GetSum("lk_no").ToString(sIp_tien), GetSum("lk_co").ToString(sIp_tien) });
			// The _nt pairs are shown only for the report form chosen with a nonzero M_MAU_BC_NT
			// and are formatted with sIp_tien_nt.
			if (nMau_bc_nt != 0)
			{
				oBrowse.AddValueSummary(
				new string[] { "no_dk_nt", "co_dk_nt" },
				new string[] { GetSum("no_dk_nt").ToString(sIp_tien_nt), GetSum("co_dk_nt").ToString(sIp_tien_nt) });
				oBrowse.AddValueSummary(
					new string[] { "ps_no_nt", "ps_co_nt" },
					new string[] { GetSum("ps_no_nt").ToString(sIp_tien_nt), GetSum("ps_co_nt").ToString(sIp_tien_nt) });
				oBrowse.AddValueSummary(
					new string[] { "no_ck_nt", "co_ck_nt" },
					new string[] { GetSum("no_ck_nt").ToString(sIp_tien_nt), GetSum("co_ck_nt").ToString(sIp_tien_nt) });
				oBrowse.AddValueSummary(
					new string[] { "no_dn_nt", "co_dn_nt" },
					new string[] { GetSum("no_dn_nt").ToString(sIp_tien_nt), GetSum("co_dn_nt").ToString(sIp_tien_nt) });
				oBrowse.AddValueSummary(
					new string[] { "ps_no_nt1", "ps_co_nt1" },
					new string[] { GetSum("ps_no_nt1").ToString(sIp_tien_nt), GetSum("ps_co_nt1").ToString(sIp_tien_nt) });
				oBrowse.AddValueSummary(
					new string[] { "lk_no_nt", "lk_co_nt" },
					new string[] { GetSum("lk_no_nt").ToString(sIp_tien_nt), GetSum("lk_co_nt").ToString(sIp_tien_nt) });
			}
		}

		/// <summary>
		/// Reads one total from the first row of Tables[1], turning null or DBNull into 0. Any
		/// other value must already be a decimal for the cast to work.
		/// </summary>
		private decimal GetSum(string fieldName)
		{
			object value =dsGlcd5.Tables[1].Rows[0][fieldName];
			if (value == null || value is DBNull) return 0;
			return (decimal)value;
		}

		/// <summary>
		/// Adds a handler that sets each visible data row to bold when its bold column is "1" and
		/// to normal otherwise. It runs again whenever the records in view change, because
		/// presenters are reused as the grid scrolls.
		/// </summary>
		private void DataGrid_Loaded(object sender, RoutedEventArgs e)
		{
            var gridView = (BasicGridView)sender;

            gridView.RecordsInViewChanged += (s,args) =>{
                for (int i = 0; i < gridView.Records.Count; i++)
                {
                    var record = gridView.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter presenter = RecordPresenter.FromRecord(record);

                        if (presenter != null)
                        {
                            // Only data records carry a DataRowView with a bold column; summary
                            // and other records are left as they are.
                            if (record.RecordType == RecordType.DataRecord)
                            {
                                if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                {
                                    presenter.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    presenter.FontWeight = FontWeights.Normal;
                                }
                            }
                        }
                    }
                }                
            };
            
            // Unsubscribing means a later Loaded of the same grid does not attach a second
            // RecordsInViewChanged handler.
            gridView.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
		}
		
		//Function to handle run report 
		private void newButton_Click(object sender, RoutedEventArgs e)
		{
			oBrowse_CTRL_F5(null,null);
		}
		/// <summary>
		/// Routes to oBrowse_F11 with null arguments, the same path as the F11 key.
		/// </summary>
		private void filterButton_Click(object sender, RoutedEventArgs e)
		{
			oBrowse_F11(null,null);
		}
		#region Ctrl_F5

		/// <summary>
		/// The tk of the row last opened with Ctrl+F5, kept so that detail_F5 can narrow the same
		/// tk by tk_du.
		/// </summary>
		private static string tk = "";

		/// <summary>
		/// Groups the selected row's ct00 postings by tk_du and shows them with opening, period and
		/// closing rows. The opening and closing figures come from the selected main-grid row, and
		/// the period figures come from the grouped sums.
		/// </summary>
		private void oBrowse_CTRL_F5(object sender, EventArgs e)
		{
            // Summary rows carry no tk, so Ctrl+F5 on them does nothing.
            if (oBrowse.DataGrid.ActiveRecord is SummaryRecord) return;
			
            string browserId = sFieldArrays[2];

			if (oBrowse.DataGrid.ActiveRecord == null) return;

			// Only a data record with a bound DataItem yields a DataRow to read tk from.
			if ((oBrowse.DataGrid.ActiveRecord as DataRecord) == null || (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null) return;
			DataRow row = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as System.Data.DataRowView).Row;

			tk = row["tk"].ToString().Trim();

            // tk, ma_dvcs and ma_vv are matched as prefixes, since each parameter has '%'
            // appended. ROW_NUMBER numbers the groups in tk_du order.
            string sQuery = "SELECT ROW_NUMBER() OVER(order by  c.tk_du) stt, c.tk_du, MAX(d.ten_tk) ten_tk,MAX(d.ten_tk2) ten_tk2,  SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt,  SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt FROM ct00 c LEFT JOIN dmtk d on c.tk_du = d.tk WHERE c.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND c.tk LIKE @tk + '%' AND c.ma_dvcs LIKE @ma_dvcs + '%' AND ma_vv LIKE @ma_vv + '%'   GROUP BY c.tk_du";

            SqlCommand cmdCtrlF5 = new SqlCommand(sQuery);
            cmdCtrlF5.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmdCtrlF5.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmdCtrlF5.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdCtrlF5.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ?? "";
            cmdCtrlF5.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = Ma_vv ?? "";
            System.Diagnostics.Debug.WriteLine(sQuery, "Ctrl + F5 Command");         
            
            // The query result replaces the static table, so the previous Ctrl+F5 data is not
            // kept.
            dataDetailCtrlF5 = SysObj.ExcuteReader(cmdCtrlF5).Tables[0];

			//for detail brower
			detailCtrlF5 = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dataDetailCtrlF5.DefaultView, browserId);
			detailCtrlF5.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(detail_F5);

			detailCtrlF5.frmBrw.EscToClose = true;
			detailCtrlF5.frmBrw.ShowInTaskbar = false;
			#region Title
			SysFunc.LoadIcon(detailCtrlF5.frmBrw);
            detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau( "Tổng hợp ps theo tài khoản đối ứng của tk " + tk);
            if (M_LAN != "V") detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Total amount of account " + tk);
			#endregion

            #region Summaries Info of form Brower

            // Compute returns DBNull when the table has no rows, and ToD later turns that into 0.
            object obj_ps_no = dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            object obj_ps_co = dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            object obj_ps_no_nt = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            object obj_ps_co_nt = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");

            // GetDu reads these balances from the active record of the main grid, which is the row
            // Ctrl+F5 was pressed on.
            decimal
                no_dk = GetDu("no_dk"),
                co_dk = GetDu("co_dk"),
                no_ck = GetDu("no_ck"),
                co_ck = GetDu("co_ck"),
                no_dk_nt = 0,
                co_dk_nt = 0,
                no_ck_nt = 0,
                co_ck_nt = 0;

            // The _nt balances stay 0 unless the foreign-currency form was chosen, so their
            // summary rows are never built from unread values.
            if (nMau_bc_nt != 0)
            {
                no_dk_nt = GetDu("no_dk_nt");
                co_dk_nt = GetDu("co_dk_nt");
                no_ck_nt = GetDu("no_ck_nt");
                co_ck_nt = GetDu("co_ck_nt");
            }

            // Nets each debit/credit pair into one side. For example, no_dk 500 and co_dk 200
            // become 300 and 0, while 200 and 500 become 0 and 300.
            no_dk -= co_dk;
            no_ck -= co_ck;
            no_dk_nt -= co_dk_nt;
            no_ck_nt -=  co_ck_nt;
            // A net of exactly 0 takes the else branch, leaving both sides 0, so the label reads
            // the neutral "Opening balance:".
            if (no_dk > 0) co_dk = 0; else { co_dk = -no_dk; no_dk = 0; }
            if (no_ck > 0) co_ck = 0; else { co_ck = -no_ck; no_ck = 0; }
            if (no_dk_nt > 0) co_dk_nt = 0; else { co_dk_nt = -no_dk_nt; no_dk_nt = 0; }
            if (no_ck_nt > 0) co_ck_nt = 0; else { co_ck_nt = -no_ck_nt; no_ck_nt = 0; }


            // The three label rows line up with the three value rows that follow, in the order
            // opening, period and closing.
            detailCtrlF5.AddValueSummary(
				new string[] {M_LAN == "V" ? "ten_tk" : "ten_tk2"},
				new string[] {M_LAN == "V" ? ("Số dư " + (no_dk>0?"nợ ":(co_dk>0?"có ":"")) + "đầu kỳ:") : (no_dk>0 ? "Opening debit balance" : (co_dk>0 ?"Opening credit balance:":"Opening balance:"))});

			detailCtrlF5.AddValueSummary(
                new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2"},
				new string[] {M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:"});
            detailCtrlF5.AddValueSummary(
                new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
                new string[] { M_LAN == "V" ? "Số dư " + (no_ck > 0 ? "nợ " : (co_ck > 0 ? "có " : "")) + "cuối kỳ:" : (no_ck > 0 ? "Closing debit balance" : (co_ck > 0 ? "Closing credit balance:" : "Closing balance:")) });

			// Balances are shown in the ps_no/ps_co columns because the grouped table has no
			// separate balance columns.
			detailCtrlF5.AddValueSummary(
				new string[] {"ps_no","ps_co"},
				new string[] { no_dk.ToString(sIp_tien),co_dk.ToString(sIp_tien)});
			detailCtrlF5.AddValueSummary(
				new string[] {"ps_no","ps_co"},
				new string[] { ToD(obj_ps_no).ToString(sIp_tien),ToD(obj_ps_co).ToString(sIp_tien)});
			detailCtrlF5.AddValueSummary(
				new string[] { "ps_no", "ps_co" },
				new string[] { no_ck.ToString(sIp_tien), co_ck.ToString(sIp_tien) });
			if (nMau_bc_nt != 0)
			{
				detailCtrlF5.AddValueSummary(
				new string[] { "ps_no_nt", "ps_co_nt" },
				new string[] { no_dk_nt.ToString(sIp_tien_nt), co_dk_nt.ToString(sIp_tien_nt) });
				detailCtrlF5.AddValueSummary(
					new string[] { "ps_no_nt", "ps_co_nt" },
					new string[] { ToD(obj_ps_no_nt).ToString(sIp_tien_nt), ToD(obj_ps_co_nt).ToString(sIp_tien_nt) });
				detailCtrlF5.AddValueSummary(
					new string[] { "ps_no_nt", "ps_co_nt" },
					new string[] { no_ck_nt.ToString(sIp_tien_nt), co_ck_nt.ToString(sIp_tien_nt) });
			}
			#endregion

			detailCtrlF5.frmBrw.LanguageID = "Glcd5CtrlF5";
			detailCtrlF5.ShowDialog();
		}

        /// <summary>
        /// Returns a cell of the main grid's active record as a decimal, or 0 when there is no
        /// active record or the cell is null or DBNull.
        /// </summary>
        private decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null) return 0;
            object value = oBrowse.ActiveRecord.Cells[fieldName].Value;
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }
		/// <summary>
		/// Lists the individual postings of tk against the tk_du of the active row in the Ctrl+F5
		/// window, using browse id index 3.
		/// </summary>
		void detail_F5(object sender, EventArgs e)
		{
			string browserId = sFieldArrays[3];
			if ((detailCtrlF5.DataGrid.ActiveRecord as DataRecord) == null) return;
            string tk_du = ((detailCtrlF5.DataGrid.ActiveRecord as DataRecord).Cells["tk_du"].Value).ToString();
			// Same filters as the Ctrl+F5 query plus a tk_du prefix match. Rows are sorted by date
			// and document order, with debit lines before credit lines within the same document.
			string sQuery =
				"SELECT ROW_NUMBER() OVER(order by  ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.stt_rec0) stt, ct.stt_rec, ct.stt_rec0," +
                    "ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, ct.ma_vv," +
					"ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, ct.ma_qs, ct.ma_dvcs, " +
					" ct.ma_nt, ct.ty_gia, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 " +
					" FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +                   
			        " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%'  AND ct.ma_dvcs LIKE @ma_dvcs + '%' AND ma_vv LIKE @ma_vv + '%' " +
			        "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.stt_rec0, CASE WHEN ps_no > 0 THEN 0 ELSE 1 END, tk, tk_du, ma_vv";
            SqlCommand cmdDetail = new SqlCommand(sQuery);
            cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            // tk is the value stored by the last Ctrl+F5, not a value read from this grid.
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk ?? "";
            cmdDetail.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ?? "";
            cmdDetail.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = Ma_vv ?? "";
            System.Diagnostics.Debug.WriteLine(sQuery, "Detail F5 of Ctrl + F5 Command");
			DataTable dataDetailV = SysObj.ExcuteReader(cmdDetail).Tables[0];
			Checker.Verify(dataDetailV, browserId);
			//for detail brower
			LorlaNor.SM.FormBrowse.FormBrowse detailV = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dataDetailV.DefaultView, browserId);

			detailV.frmBrw.EscToClose = true;
			detailV.frmBrw.ShowInTaskbar = false;
			#region Title
			detailV.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + " đối ứng với tk " + tk_du);
            if (M_LAN != "V") detailV.frmBrw.Title = "Details of account " + tk + " reference to account " + tk_du;
			#endregion
			
			detailV.frmBrw.LanguageID = "Glcd5DeatilF5";
			detailV.ShowDialog();
		}
		#endregion Ctrl_F5
		#region Key F5 - F8 of Browse on first grid
		/// <summary>
		/// Copies the filter values from loc into the static fields and builds cmdQuery. It does
		/// not execute anything; callers run cmdQuery afterwards.
		/// </summary>
		public void GenSql()
		{
			_ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
			_ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            // Ma_dvcs keeps a trailing '%', and the detail queries append another '%' to it.
            Ma_dvcs = loc.txtMaDVCS.Text.Trim() + "%";
			Ma_vv = loc.txtma_vv.Text;
			object bu_tru = dtFilter.Rows[0]["bu_tru"];

            // The procedure name comes from the command row. Its four parameters are ma_vv, the
            // two dates and ma_dvcs.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
			cmdQuery.CommandType = CommandType.StoredProcedure;
			cmdQuery.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = Ma_vv;
			cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
			cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
			cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text + "%";
		}
        /// <summary>
        /// Reruns cmdQuery and rebinds the main grid to the new first table, trying to keep the
        /// active row in the same position.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // When either result is missing, the grid keeps its current data.
            DataSet dsGlcd5_new = SysObj.ExcuteReader(cmdQuery);
            if (dsGlcd5 == null || dsGlcd5_new == null) return;
            

            // Moves the tables the old DataSet has beyond the new one's count, such as Filter,
            // into the new DataSet. i is not incremented because RemoveAt shifts the next table
            // down. For example, with 2 new and 3 old tables, one move brings the old count to 2
            // and ends the loop.
            for (int i = dsGlcd5_new.Tables.Count; i < dsGlcd5.Tables.Count; )
            {
                DataTable tbl = dsGlcd5.Tables[i];
                // A DataTable can belong to only one DataSet, so it is removed from the old set
                // before being added to the new one.
                dsGlcd5.Tables.RemoveAt(i);
                dsGlcd5_new.Tables.Add(tbl);
            }

            string dataFilter = dsGlcd5.Tables[0].DefaultView.RowFilter;

            //get current position  of oBrowse
            DataRecord temp = oBrowse.ActiveRecord;
            // Keeps the index of the active record so the same row position can be selected after
            // reloading.
            int pos = 0;
            if (temp != null) pos = temp.Index;

            // Get langue  browse
            if (M_LAN == "V")
                if ((int)loc.M_MAU_BC_NT == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if ((int)loc.M_MAU_BC_NT == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            // The browse id is recomputed from the current loc.M_MAU_BC_NT, so a form change made
            // through Ctrl+L takes effect here.
            string browserId = sFieldArrays[0];
            //apply data new to browse
            dsGlcd5 = dsGlcd5_new;

            // Order matters: the old layouts are cleared, a layout for the new Tables[0] is
            // created and added, sum fields are set up, the source is swapped, and summary
            // definitions are rebuilt last.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout g_fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, browserId, dsGlcd5.Tables[0]);

            oBrowse.DataGrid.FieldLayouts.Add(g_fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, browserId);

            //reset summary for grid browse
            oBrowse.DataGrid.DataSource = dsGlcd5.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            // The position is restored only when it is still in range. For example, a saved
            // position of 12 with 10 new records leaves the grid's default selection.
            oBrowse.UpdateSumaryFields();

            // return position of browse after run report 
            if (pos < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[pos];

            string Title = "";
            string Title2 = "";
            Title += SysFunc.Cat_Dau(drCommandInfo["Title"].ToString()) + ": " + Ma_vv + " - " + SysFunc.Cat_Dau(loc.txtma_vv.RowResult["ten_vv"].ToString());
            Title2 += SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString()) + ": " + Ma_vv + " - " + SysFunc.Cat_Dau(loc.txtma_vv.RowResult["ten_vv2"].ToString());
        }
        #endregion
        /// <summary>
        /// Keyboard.Modifiers must be None so that Ctrl+F5 goes to its own handler rather than
        /// here.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && Keyboard.Modifiers == ModifierKeys.None) _browser_F5(null, null);
        }

		/// <summary>
		/// Lists every posting of the selected row's tk for the chosen period, using browse id
		/// index 1. Opening and closing rows come from the row's balances, and the period row comes
		/// from sums over the listed postings.
		/// </summary>
		void _browser_F5(object sender, EventArgs e)
        {
            string browserId;
            browserId = sFieldArrays[1];

            // Summary records and rows without a DataItem have no tk to drill into.
            if (oBrowse.DataGrid.ActiveRecord is SummaryRecord) return;
            if (oBrowse.DataGrid.ActiveRecord == null || (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null) return;
			
            DataRow row = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as System.Data.DataRowView).Row;
			
			// Matches tk, ma_dvcs and ma_vv as prefixes, so a parent account also lists postings
			// of accounts whose code starts with it.
			string sQuery =
				"SELECT ROW_NUMBER() OVER(order by  ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.stt_rec0) stt, ct.stt_rec, ct.stt_rec0," +
                    "ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai," +
					" ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, " +
					" ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt, "+
					"ct.ps_co, ct.ps_co_nt, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2, " +
                     "ct.ma_qs, ct.ma_dvcs " +
					" FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
					" LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh " +
					"WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND ct.tk LIKE @tk + '%' AND ct.ma_dvcs LIKE @ma_dvcs + '%' AND ma_vv LIKE @ma_vv + '%' " +
					"ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.stt_rec0, CASE WHEN ps_no > 0 THEN 0 ELSE 1 END";
            SqlCommand cmdDetail = new SqlCommand(sQuery);
            cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = row["tk"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ?? "";
            cmdDetail.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = Ma_vv ?? "";
            System.Diagnostics.Debug.WriteLine(sQuery, "Detail Command");
			DataTable detail = SysObj.ExcuteReader(cmdDetail).Tables[0];
			Checker.Verify(detail, browserId);

			//for detail brower
			LorlaNor.SM.FormBrowse.FormBrowse detailBrw = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, detail.DefaultView, browserId);

			detailBrw.frmBrw.EscToClose = true;
			detailBrw.frmBrw.ShowInTaskbar = false;

			#region Values Summary
            SysFunc.LoadIcon(detailBrw.frmBrw);
		    detailBrw.frmBrw.Title = SysFunc.Cat_Dau("Sổ chi tiết của tk "+row["tk"].ToString().Trim());
            if (M_LAN != "V") detailBrw.frmBrw.Title = SysFunc.Cat_Dau("Detail of account " + row["tk"].ToString().Trim());
			
			// Each balance pair is netted to one side. For example, no_dk 200 with co_dk 500 gives
			// 0 and 300, and equal values give 0 and 0.
			var no_dk = row["no_dk"];
            decimal no_duck, no_duck_nt, co_duck, co_duck_nt;
			if (no_dk is DBNull || no_dk == null) no_duck = 0; else no_duck = ToD(no_dk);
			var co_dk = row["co_dk"];
			if (co_dk is DBNull || co_dk == null) co_duck = 0; else co_duck = ToD(co_dk);
			// Only a strictly larger debit stays on the debit side; a tie falls to the else branch
			// and leaves both sides 0.
			if (no_duck > co_duck)
			{
				no_duck -= co_duck;
				co_duck = 0;
			}
			else
			{
				co_duck -= no_duck;
				no_duck = 0;
			}			
			// The _nt columns are read here whatever the report form is, so the row must contain
			// them.
			var no_dk_nt = row["no_dk_nt"];
			if (no_dk_nt is DBNull || no_dk_nt == null) no_duck_nt = 0; else no_duck_nt = ToD(no_dk_nt);
			var co_dk_nt = row["co_dk_nt"];
			if (co_dk_nt is DBNull || co_dk_nt == null) co_duck_nt = 0; else co_duck_nt = ToD(co_dk_nt);
			if (no_duck_nt > co_duck_nt)
			{
				no_duck_nt -= co_duck_nt;
				co_duck_nt = 0;
			}
			else
			{
				co_duck_nt -= no_duck_nt;
				no_duck_nt = 0;
			}
             
			// One summary row fills dien_giai with the label and the four amount columns with the
			// netted opening values.
			detailBrw.AddValueSummary(new string[5]{ "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"},
                                    new string[5] {M_LAN == "V" ? ("Số dư " + (no_duck > 0 ? "nợ " : (co_duck > 0 ? "có " : "")) + "đầu kỳ:") : (no_duck > 0 ? ("Opening debit balance:") : (co_duck > 0 ? "Opening credit balance:" : "Opening balance:")), no_duck.ToString(sIp_tien), co_duck.ToString(sIp_tien), no_duck_nt.ToString(sIp_tien_nt), co_duck_nt.ToString(sIp_tien_nt)});
			
			#region PS_TK
			// The variables are reused for the period sums over the detail rows, and ToD turns the
			// DBNull of an empty table into 0.
			no_duck = ToD(detail.Compute("Sum(ps_no)", ""));			
			co_duck = ToD(detail.Compute("Sum(ps_co)",""));
			no_duck_nt = ToD(detail.Compute("Sum(ps_no_nt)", ""));
			co_duck_nt = ToD(detail.Compute("Sum(ps_co_nt)", ""));

            detailBrw.AddValueSummary(new string[5] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                    new string[5] { M_LAN == "V" ? "Số phát sinh trong kỳ:" : "Total arising amount:", no_duck.ToString(sIp_tien), co_duck.ToString(sIp_tien), no_duck_nt.ToString(sIp_tien_nt), co_duck_nt.ToString(sIp_tien_nt) });
			#endregion
			// Closing balances are netted by the same rule as the opening ones before the last
			// summary row.
			var no_ck = row["no_ck"];
			if (no_ck is DBNull || no_ck == null) no_duck = 0; else no_duck = ToD(no_ck);
			var co_ck = row["co_ck"];
			if (co_ck is DBNull || co_ck == null) co_duck = 0; else co_duck = ToD(co_ck);

			if (no_duck > co_duck)
			{
				no_duck -= co_duck;
				co_duck = 0;
			}
			else
			{
				co_duck -= no_duck;
				no_duck = 0;
			}
			var no_ck_nt = row["no_ck_nt"];
			if (no_ck_nt is DBNull || no_ck_nt == null) no_duck_nt = 0; else no_duck_nt = ToD(no_ck_nt);
			var co_ck_nt = row["co_ck_nt"];
			if (co_ck_nt is DBNull || co_ck_nt == null) co_duck_nt = 0; else co_duck_nt = ToD(co_ck_nt);

			if (no_duck_nt > co_duck_nt)
			{
				no_duck_nt -= co_duck_nt;
				co_duck_nt = 0;
			}
			else
			{
				co_duck_nt -= no_duck_nt;
				no_duck_nt = 0;
			}

            detailBrw.AddValueSummary(new string[5] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                    new string[5] {M_LAN == "V" ? ("Số dư " + (no_duck > 0 ? "nợ " : (co_duck > 0 ? "có " : "")) + "cuối kỳ:") : (no_duck > 0 ? ("Closing debit balance:") : (co_duck > 0 ? "Closing credit balance:" : "Closing balance:")), no_duck.ToString(sIp_tien), co_duck.ToString(sIp_tien), no_duck_nt.ToString(sIp_tien_nt), co_duck_nt.ToString(sIp_tien_nt)});
			#endregion
			
			detailBrw.frmBrw.LanguageID = "Glcd5F5";
			detailBrw.ShowDialog();
		}

		/// <summary>
		/// Prints through the report file named in rep_file. The DataSet holds dtInfo, then
		/// Tables[0], then Tables[1].
		/// </summary>
		void _browser_F7(object sender, EventArgs e)
		{
			ReportManager report = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
			DataSet dsPrint = new DataSet();
			// Copies are needed because a DataTable can belong to only one DataSet, and dtInfo and
			// the dsGlcd5 tables already belong to one or are used elsewhere.
			dsPrint.Tables.Add(dtInfo.Copy());
			dsPrint.Tables.Add(dsGlcd5.Tables[0].Copy());
			dsPrint.Tables.Add(dsGlcd5.Tables[1].Copy());
			// Passes the grid and the DataSet by ref under the name "Table", so dsPrint may be
			// changed before the preview.
			SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsPrint, "Table");
			report.Preview(dsPrint);
		}

        /// <summary>
        /// Converts a value to decimal, treating null and DBNull as 0, which covers Compute on an
        /// empty table.
        /// </summary>
        public static decimal ToD(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            return Convert.ToDecimal(value);
        }
        #region binding
        /// <summary>
        /// Captions return the Vietnamese text when M_LAN is "V" and English text otherwise.
        /// ReportTypeCaption also includes M_ma_nt0.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN != "V")
                    return "FC";
                else
                    return "Ngoại tệ";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN != "V")
                    return "Report form " + M_ma_nt0 + "/FC";
                else
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                if (M_LAN != "V")
                    return "No";
                else
                    return "Không bù trừ số dư tk công nợ";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (M_LAN != "V")
                    return "Yes";
                else
                    return "Có bù trừ số dư tk công nợ";
            }
        }
        #endregion
        public static string LoaiSc ="0";
        /// <summary>
        /// Ma_dvcs and Ma_vv are replaced by GenSql and used as prefix filters by the F5 and
        /// Ctrl+F5 queries. The queries replace a null value with an empty string.
        /// </summary>
        public static string Ma_dvcs = "%";
        public static string Ma_vv = "";
	}
}
