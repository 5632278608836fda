/*
 * Runs a report for a menu id: Show loads its command row and options, shows the filter form, runs
 * the row's stored procedure for the chosen dates and unit, then opens a browse grid. Grid columns
 * come from the row's browse specs, chosen by language and report form. Keys on the grid reuse the
 * static state left by Show: F5 drills into source vouchers, F7 previews the report, CTRL_R
 * re-runs the last command, and CTRL_L reopens the filter, whose OK calls Reload. Show must run
 * first, because the handlers and Reload rely on loc, cmdQuery, dsGlgsso1, dtInfo and
 * drCommandInfo being set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Windows.Documents;
using System.Windows.Ink;
using JalroTra;
using Infragistics.Windows.Helpers;
using System.Windows.Input;
using Infragistics.Windows.Licensing;

namespace Glgsso1
{
	public class StartUp: StartupBase
	{
		/// <summary>
		/// Last query result; table 0 feeds the browse grid, and Reload and CTRL_R replace it.
		/// </summary>
		private static DataSet dsGlgsso1;
		/// <summary>
		/// Command row for the menu id, read for Title, Title2, store_proc, the browse specs and
		/// rep_file.
		/// </summary>
		private static DataRow drCommandInfo;

		//Tham số đưa sang bên report
		private static Glgsso1Loc loc;

		private DataTable dtGlgsso1;
		/// <summary>
		/// One-row header table (dates, ngay_ms, ten_gd, ten_ktt) passed to the report as its
		/// second table.
		/// </summary>
		private static DataTable dtInfo;

		//Khai báo Browse
		private static FormBrowse oBrowse; //Đối tượng Browse

		//Khai báo biến chứa lệnh SQL
		private static SqlCommand cmdQuery;

		/// <summary>
		/// Pipe-split browse spec: element 0 lists the main grid columns, element 1 those of the F5
		/// detail grid.
		/// </summary>
		private string[] sFieldArrays;
		public override void Run()
		{
			Namespace = "Glgsso1";
			Show(Menu_Id);
		}

		/// <summary>
		/// Holds "VND" until Show overwrites it from the M_MA_NT0 option; ReportTypeCaption reads
		/// it.
		/// </summary>
		public static string Ma_nt0 = "VND";

		private static DateTime _ngay_ct1;
		private static DateTime _ngay_ct2;
		public static DateTime M_ngay_ct0;

		private string sIp_gia;
		private string sIp_gia_nt;
		private string sIp_tien;
		private string sIp_tien_nt;
		private string sIp_sl;
		private string sNum_separator;

		public static int M_THANG1;
		public static int M_THANG2;
		/// <summary>
		/// Stays at the year-1 default when the system variable is empty; the filter form checks
		/// for that.
		/// </summary>
		public static DateTime M_NGAY_MS;
		public static string M_ma_nt0;
		private void Show(string id)
		{
			//Lấy lệnh từ htthemvar
			drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
			M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString(); 
			M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");
            Ma_nt0 = SysObj.GetOption("M_MA_NT0") as string;
            var ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
			var ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

			// Null or blank values are skipped before the cast, which would otherwise throw.
			if (SysObj.GetSysVar("M_NGAY_MS") != null && SysObj.GetSysVar("M_NGAY_MS").ToString().Trim() != "")
			{
				M_NGAY_MS = (DateTime)SysObj.GetSysVar("M_NGAY_MS");
			}
            
			// An empty variable falls back to the current month; "3" gives 3.
			M_THANG1 = SysObj.GetSysVar("M_THANG1").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG1"));
            M_THANG2 = SysObj.GetSysVar("M_THANG2").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG2"));

			//Nếu ko tìm thấy lệnh thì thoát
			if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
			{
				// Returns without showing a window or shutting down.
				return;
			}

			#region Init

			// Exceptions are swallowed, so an option that is not a string leaves the remaining
			// fields unset.
			try
			{
				this.sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
				this.sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
				this.sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
				this.sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
				this.sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
				this.sIp_sl = (string)SysObj.GetOption("M_IP_SL");
			}
			catch (Exception ex) { }


			// Column order must match the Rows.Add calls in Show and Reload, which pass values by
			// position.
			dtInfo = new DataTable("tblInfo");
			dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
			dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));

            dtInfo.Columns.Add("ngay_ms", typeof(DateTime));
			dtInfo.Columns.Add("ten_gd");
			dtInfo.Columns.Add("ten_ktt");

            dtFilter.Columns.Add("ngay_ms", typeof(DateTime));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            // Default filter row: no ngay_ms and report form 1; the form binds to it as
            // DataContext.
            dtFilter.Rows.Add(null, 1);

			#endregion

			//Hiện thị form lọc
			loc = new Glgsso1Loc();
            loc.DisplayLanguage = M_LAN;
			loc.DataContext = dtFilter;
			loc.BindingSysObj = SysObj;
			loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
			if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
			SysFunc.LoadIcon(loc);
			// True only after OK passed validation; closing the form any other way shuts down
			// below.
			if (loc.ShowDialog())
			{
				//Lọc xong thì hiện Browse
				_ngay_ct1 = loc.TxtStartDateTime.dValue;
				_ngay_ct2 = loc.TxtEndDateTime.dValue;
				
				dtInfo.Rows.Add(_ngay_ct1,
								_ngay_ct2,
								loc.txtNgay_ms.dValue,
                                ten_gd, ten_ktt);

				//Tạo các tham số
				cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
				cmdQuery.CommandType = CommandType.StoredProcedure;
				cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
				cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
				// The trimmed unit code gets "%" appended, e.g. "A1" becomes "A1%" and a blank box
				// gives "%".
				cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim() + "%";
				dsGlgsso1 = SysObj.ExcuteReader(cmdQuery);
				// No result shuts the application down (unless hosted in ZalnoVel) without opening
				// the browse.
				if (dsGlgsso1 == null || dsGlgsso1.Tables.Count == 0)
				{
					if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
					return;
				}

				dtGlgsso1 = dsGlgsso1.Tables[0];

                // Vietnamese ("V") uses the V specs, other languages the E specs; report form "0"
                // picks spec 1, any other value spec 2.
                if (M_LAN == "V")
				{
                    if (loc.cbmau_bc.Value.ToString() == "0")
                        sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
				}
                else
                {
                    if (loc.cbmau_bc.Value.ToString() == "0")
                        sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                }

				//Khởi tạo rồi hiện thị browse lên
				string sFields = sFieldArrays[0];
				oBrowse = new FormBrowse(SysObj, dtGlgsso1.DefaultView, sFields);

				// CTRL_L is wired through the CTRL_R delegate type, which has the same signature.
				oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
				oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
				oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

				SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = M_LAN;
				// Escape does not close the grid, so only an explicit close ends the modal call
				// below.
				oBrowse.frmBrw.EscToClose = false;
				oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                oBrowse.frmBrw.LanguageID = "Glgsso1Browse";

                // Modal: Show returns only when the browse closes, and all key handlers run inside
                // this call.
                oBrowse.ShowDialog();

			}
			else
			{
				if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
			}
		}
        void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            // Background priority defers the focus until the reshown window has been laid out.
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.TxtStartDateTime.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // Cancelling the close and hiding keeps loc alive for Reload and the next CTRL_L.
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }
		/// <summary>
		/// Called from the filter form's OK on reopenings. It takes the new dates and unit from
		/// loc, rebuilds the header row and the command, re-runs it, and points the open grid at
		/// the new table 0.
		/// </summary>
		public static void Reload()
		{
			var ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
			var ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

			_ngay_ct1 = loc.TxtStartDateTime.dValue;
			_ngay_ct2 = loc.TxtEndDateTime.dValue;
			// Cleared first so the header table keeps exactly one row for the report.
			dtInfo.Clear();
			dtInfo.Rows.Add(_ngay_ct1,
								_ngay_ct2,
								loc.txtNgay_ms.dValue,
                                ten_gd, ten_ktt);
			//Tạo các tham số
			cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
			cmdQuery.CommandType = CommandType.StoredProcedure;
			cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
			cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
			cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim() + "%";
			dsGlgsso1 = SysObj.ExcuteReader(cmdQuery);
			oBrowse.frmBrw.oBrowse.DataSource = dsGlgsso1.Tables[0].DefaultView;
			// Existing summaries are cleared so UpdateSumaryFields builds them for the new source.
			oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
		}
		private void oBrowse_CTRL_R(object sender, EventArgs e)
		{


            // Re-runs whichever command Show or Reload built last.
            DataSet dsTemp = SysObj.ExcuteReader(cmdQuery);
            // If either result is missing, the grid keeps its current data.
            if (dsGlgsso1 == null || dsTemp == null) return;


            DataTable _dtTemp;
            string strPati = dtGlgsso1.DefaultView.RowFilter;
            //lưu lại dòng đang chọn
            DataRecord ActiveRow = oBrowse.ActiveRecord;

            int nIndex = 0;


            if (ActiveRow != null)
            {
                // Only the index is kept, because the record objects are replaced with the new
                // source.
                nIndex = ActiveRow.Index;
            }

            // Moves surplus tables from the old set to the new one; removal shifts the next table
            // into slot i, so i never changes. With 1 new and 3 old tables, old tables 1 and 2
            // move and the new set ends with 3.
            for (int i = dsTemp.Tables.Count; i < dsGlgsso1.Tables.Count; )
            {
                //di chuyển những bảng mà oBrowse đang chọn lên đầu bảng
                _dtTemp = dsGlgsso1.Tables[i];
                dsGlgsso1.Tables.RemoveAt(i);
                dsTemp.Tables.Add(_dtTemp);
            }
            dsGlgsso1 = dsTemp;

            dtGlgsso1 = dsGlgsso1.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlgsso1.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();


            //Gán lại dòng đang chọn

            if (nIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
            {
                // Restores the selection only if its index still exists, e.g. index 7 with 5
                // records leaves the default.
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nIndex];
            }
		}

        private void oBrowse_F5(object sender, EventArgs e)
        {
            // Does nothing without a selected row or when its stt_ctgs is blank.
            if (oBrowse.ActiveRecord == null) return;
            DataRecord drCur = oBrowse.ActiveRecord;

            DataRowView drvCur = (DataRowView)drCur.DataItem;
            string stt_ctgs = drvCur["stt_ctgs"].ToString().Trim();
            string hieu_ct = drvCur["so_lo"].ToString().Trim();
            if (stt_ctgs.Length == 0) return;
            SqlCommand cmd = new SqlCommand();
            // Ranks the lines of each voucher by stt_rec. The first line of each voucher gets a
            // running stt number, and later lines get a null stt. The two sets are then merged and
            // sorted so the lines of each voucher follow each other.
            cmd.CommandText = @"SELECT ROW_NUMBER() OVER(PARTITION BY ct00.stt_rec ORDER BY ct00.ngay_ct, ct00.so_ct, ct00.nh_dk, ABS(ct00.ps_co)) as rn, b.ten_tk,b.ten_tk2, c.ten_tk as ten_tk_du,c.ten_tk2 as ten_tk_du2, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmtk b ON ct00.tk = b.tk LEFT JOIN dmtk c ON ct00.tk_du = c.tk LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND ct00.stt_ctgs LIKE @Stt_ctgs ORDER BY ngay_ct, so_ct, nh_dk, ABS(ps_co);" +
        "SELECT ROW_NUMBER() OVER(ORDER BY ngay_ct, so_ct, nh_dk, ABS(ps_co)) as stt, *" +
        "INTO #result FROM #tmp WHERE rn = 1" +
        "SELECT NULL as stt, * INTO #tmp2 FROM #tmp WHERE rn != 1" +
        "INSERT INTO #result SELECT * FROM #tmp2;" +
        "SELECT * FROM #result ORDER BY ngay_ct, so_ct, nh_dk, ABS(ps_co), rn";
            // .Date drops the time so the BETWEEN covers whole days.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            // Prefix match: an stt_ctgs of "12" also selects "123".
            cmd.Parameters.Add("@Stt_ctgs", SqlDbType.VarChar).Value = stt_ctgs + "%";

            System.Diagnostics.Debug.WriteLine(cmd.CommandText);
            DataSet ds = SysObj.ExcuteReader(cmd);
            // Detail grid columns come from the second part of the spec picked in Show.
            string sFields = sFieldArrays[1];
            FormBrowse oBro = new FormBrowse(SysObj, ds.Tables[0].DefaultView, sFields);

            SysFunc.LoadIcon(oBro.frmBrw);

            // The title shows the row's so_lo value.
            oBro.frmBrw.Title = SysFunc.Cat_Dau("Bảng tổng hợp chứng từ gốc của CTGS so " + hieu_ct);
			if (M_LAN != "V") oBro.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + hieu_ct);

            // Puts a fixed label in the dien_giai column of the summary row.
            oBro.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = M_LAN == "V" ? "Tổng phát sinh:" : "Total:" },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });

            oBro.frmBrw.ShowInTaskbar = false;
            oBro.frmBrw.LanguageID = "Glgsso1Detail";
            oBro.ShowDialog();
        }

        private DataTable dtFilter = new DataTable("Filter");

        private void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file named in the command row renders the data.
            SmReport.ReportManager oR = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();

            // Copies keep the preview from changing the grid's tables.
            ds.Tables.Add(dsGlgsso1.Tables[0].Copy());
			ds.Tables.Add(dtInfo.Copy());
			SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds);  //Truyền Query vào để lấy dòng

			oR.Preview(ds);
		}

		/// <summary>
		/// Vietnamese caption when M_LAN is "V", English otherwise.
		/// </summary>
		public static string FcCaption
		{
            get
            {
                if (M_LAN == "V") return "Ngoại tệ";
                else return "Fc";
            }
		}

		public static string ReportTypeCaption
		{
            get
            {
                // With Ma_nt0 "VND" the English caption reads "Report form VND/Fc".
                if (M_LAN == "V") return "Mẫu " + Ma_nt0 + "/Ngoại tệ";
                else return "Report form " + Ma_nt0 + "/Fc";
            }
		}
	}
}
