/*
 * Runs a report screen. A filter dialog collects a date range and a unit code, a stored procedure
 * named in the command-info row returns the data, and a browse grid shows it. The static fields
 * carry state from Show to the browse key handlers, so Show must build dsZcgtspdv, dtInfo and
 * cmdQuery before F4, F7 or Ctrl+R can run. Ctrl+R reruns the same command and swaps in the new
 * result. F7 copies the data into a fresh DataSet for the report preview. The static members
 * supply two-language captions and money formatting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace Zcgtspdv
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the stored-procedure result, and after Show also dtFilter as an extra last table,
        /// which Ctrl+R carries over to each new result.
        /// </summary>
        static DataSet dsZcgtspdv;
        static DataRow drCommandInfo;
		static DataTable dtInfo;
		static DataTable dtFilter = new DataTable("Filter");
		public static DataTable dtZcgtspdv;
		static SqlCommand cmdQuery;

        static string[] sFieldArrays;
        /// <summary>
        /// The date range picked in the dialog is kept in static fields, so a later Show seeds the
        /// dialog with the previous range; the first call uses DateTime.MinValue.
        /// </summary>
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;

		/// <summary>
		/// Stays "VND" until Show reads M_MA_NT0.
		/// </summary>
		public static string M_ma_nt0 = "VND";
        static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        static string sMau_report="Zcgtspdv";
        static string _ma_dvcs = "";
        public static string TemplateFields ="";
        public static string K_XML="", M_TT_QD="", NH_BC="";
        public static DateTime M_ngay_ct0;

        /// <summary>
        /// Show runs the whole screen synchronously through modal dialogs.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Zcgtspdv";
            this.Show(StartupBase.Menu_Id);
        }

        /// <summary>
        /// Connects SysObj and reads the money formats before first use of the type. Any failure is
        /// swallowed, so the formats stay null until Show reads them again.
        /// </summary>
        static StartUp()
        {
			try
			{
				SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

				sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN");
				sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
			}
			catch (Exception)
			{
			}
        }

        private void Show(string id)
        {
			drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            
            sNum_separator = (string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
            sIp_gia = (string)StartupBase.SysObj.GetOption("M_IP_GIA");
            sIp_gia_nt = (string)StartupBase.SysObj.GetOption("M_IP_GIA_NT");
            sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN");
            sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
            sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            K_XML = StartupBase.SysObj.GetOption("K_XML").ToString();
            M_ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");

            string ten_gd = StartupBase.SysObj.GetOption("M_TEN_GD").ToString();
            string ten_ktt = StartupBase.SysObj.GetOption("M_TEN_KTT").ToString();
		    
			// With no command info the method returns after the option reads above and opens no
			// window.
			if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
				return;

            dtInfo = new DataTable("tblInfo");
			dtInfo.Columns.Add(new DataColumn("ngay_ct1", System.Type.GetType("System.DateTime")));
			dtInfo.Columns.Add(new DataColumn("ngay_ct2", System.Type.GetType("System.DateTime")));
			dtInfo.Columns.Add("ten_gd");
			dtInfo.Columns.Add("ten_ktt");


            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(
				new DataColumn[] {
					new DataColumn("ngay_ct1",dataType: typeof(DateTime)),
					new DataColumn("ngay_ct2",dataType: typeof(DateTime)) ,
                    new DataColumn("ma_vv",dataType: typeof(String)),
                    new DataColumn("mau_bc",dataType: typeof(Int32)),
                    new DataColumn("chon_mau",dataType: typeof(String))
                });
			// The single row starts with the static dates, an empty ma_vv and mau_bc 1. The dialog
			// edits this row through its DataContext, so ma_vv is read back from it for the query.
			dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2,"",1,"Zcgtspdv");
           
		    // The browse definition is split on '|' and its fourth segment becomes TemplateFields,
		    // so the definition needs at least four segments.
		    if (StartupBase.M_LAN == "V") 
		        sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            TemplateFields = sFieldArrays[3];

			ZcgtspdvLoc frmLoc = new ZcgtspdvLoc
				{
						DisplayLanguage = StartupBase.M_LAN,
						 DataContext = dtFilter,
					     BindingSysObj = StartupBase.SysObj,
                         Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString())
				};
            SysFunc.LoadIcon(frmLoc);
            if (StartupBase.M_LAN != "V")
                frmLoc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            // On cancel the application shuts down when running as its own process; inside
            // ZalnoVel the method only returns.
            if (!frmLoc.ShowDialog())
		    {
		        if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
		            Application.Current.Shutdown(0);
            }
		    else
            {                
                _ngay_ct1 = DateTime.Parse(frmLoc.M_NGAY_CT1.ToString());
                _ngay_ct2 = DateTime.Parse(frmLoc.M_NGAY_CT2.ToString());
                _ma_dvcs = frmLoc.txtMaDVCS.Text.Trim();
                
                // Dates are sent as eight-character yyyyMMdd strings. Ctrl+R reuses this command
                // object with the same parameter values.
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString()) {CommandType = CommandType.StoredProcedure};
                cmdQuery.Parameters.Add("@Ngay_ct", SqlDbType.Char).Value = _ngay_ct1.ToString("yyyyMMdd");
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.Char).Value = _ngay_ct2.ToString("yyyyMMdd");
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
                cmdQuery.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = dtFilter.Rows[0]["ma_vv"];
                cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                cmdQuery.Parameters.Add("@Condition", SqlDbType.VarChar).Value = frmLoc.Getcondition();

		        dsZcgtspdv = StartupBase.SysObj.ExcuteReader(cmdQuery);
		        // A null or table-less result closes a standalone process, the same as cancelling
		        // the dialog.
		        if (dsZcgtspdv == null || dsZcgtspdv.Tables.Count == 0)
		        {
		            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
		                Application.Current.Shutdown(0);
		        }
		        else
		        {
		            dtZcgtspdv = dsZcgtspdv.Tables[1];
		            dsZcgtspdv.Tables.Add(dtFilter);
		            dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, ten_gd, ten_ktt);

		            // Table 0 row 0 holds the grid layout strings and table 1 holds the rows. A
		            // zero M_MAU_BC_NT picks vbrowse, and any other value picks ebrowse.
		            if ((int) frmLoc.M_MAU_BC_NT == 0)
		                StringBrowse = dsZcgtspdv.Tables[0].Rows[0]["vbrowse"].ToString();
		            else
		                StringBrowse = dsZcgtspdv.Tables[0].Rows[0]["ebrowse"].ToString();

		            oBrowse = new FormBrowse(StartupBase.SysObj, dtZcgtspdv.DefaultView, StringBrowse);

                    oBrowse.F4 += oBrowse_F4;
                    oBrowse.F7 += _browser_F7;
		            oBrowse.CTRL_R += oBrowse_CTRL_R;
		            oBrowse.DataGrid.Loaded += DataGrid_Loaded;

		            SysFunc.LoadIcon(oBrowse.frmBrw);
		            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
		            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());

		            if (StartupBase.M_LAN != "V")
		                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

		            oBrowse.frmBrw.LanguageID = "ZcgtspdvBrowse";
		            oBrowse.ShowDialog();
		        }
		    }
        }

		private FormBrowse oBrowse;

		

		/// <summary>
		/// Opens a separate modal form titled from Bar or Bar2 by language; no data is passed to
		/// it.
		/// </summary>
		void oBrowse_F4(object sender, EventArgs e)
		{
			var frm = new HtkkExportForm();
			if (StartupBase.M_LAN == "V")
				frm.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
			else
				frm.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
			frm.ShowDialog(); 
		}

        public string StringBrowse = "";


        /// <summary>
        /// Hooks RecordsInViewChanged, then unsubscribes from Loaded so a grid loaded again does
        /// not stack duplicate handlers. On each change, every data record with a presenter is set
        /// bold when its bold column reads "1" and normal otherwise.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var dataRecord = grid.Records[i] as DataRecord;
                    if (dataRecord != null)
                    {
                        RecordPresenter rp = RecordPresenter.FromRecord(dataRecord);
                        if (rp != null && dataRecord.RecordType == RecordType.DataRecord)
                            if ((((dataRecord.DataItem) as DataRowView)["bold"]).ToString().Equals("1"))
                            {
                                rp.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                rp.FontWeight = FontWeights.Normal;
                            }
                    }
                }
            };
            grid.Loaded -= DataGrid_Loaded;
        }

		/// <summary>
		/// Reruns the saved command and replaces the grid source, keeping the active row index when
		/// the new result still has that many records.
		/// </summary>
		void oBrowse_CTRL_R(object sender, EventArgs e)
		{
            var dsNewData = StartupBase.SysObj.ExcuteReader(cmdQuery);

		    if (dsZcgtspdv == null || dsNewData == null) return;

		    DataRecord activeRecord = oBrowse.ActiveRecord;
		    int activeIndex = 0;
		    if (activeRecord != null)
		        activeIndex = activeRecord.Index;

		    var numTables = dsNewData.Tables.Count;

            // Moves the tables the old result holds beyond the new table count into the new
            // DataSet. i never increments because RemoveAt shifts the next table into slot i.
            // Removal comes first because a DataTable can belong to only one DataSet. With 4 new
            // tables and 5 old ones, the table at index 4 moves and the loop stops.
            for (var i = numTables; i < dsZcgtspdv.Tables.Count; )
			{
				var dt = dsZcgtspdv.Tables[i];
				dsZcgtspdv.Tables.RemoveAt(i);
				dsNewData.Tables.Add(dt);
			}
			dsZcgtspdv = dsNewData;
			dtZcgtspdv = dsZcgtspdv.Tables[1];

			this.oBrowse.DataGrid.DataSource = dtZcgtspdv.DefaultView;

            // Clears the old summary definitions before UpdateSumaryFields builds them again for
            // the new source.
            this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
			this.oBrowse.UpdateSumaryFields();

		    if (activeIndex < this.oBrowse.DataGrid.Records.Count && this.oBrowse.DataGrid.Records.Count > 0)
		        this.oBrowse.DataGrid.ActiveRecord = this.oBrowse.DataGrid.Records[activeIndex];
		}

		/// <summary>
		/// For "CO", scans the rows whose tk_co is neither '#' nor blank and tests their tk_no; any
		/// other type scans tk_no and tests tk_co.
		/// </summary>
		string OtherAccounts(string tk, string type)
		{ 
			DataRow[] dr;
			if (type == "CO")
				dr = dtZcgtspdv.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");
			else
				dr = dtZcgtspdv.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");
			object t1, t2;
			string sTK_No, SOtherAccounts, min;
			int count = 0;
			SOtherAccounts = "";

            foreach (var t in dr)
            {
                t1 = t["tk_no"];
                t2 = t["tk_co"];

                if (t1 == null || t1 is System.DBNull)
                    t1 = "";
                if (t2 == null || t2 is System.DBNull)
                    t2 = "";

                count = 0;
                if (type == "CO")
                {
                    sTK_No = t1.ToString();
                    min = (t2.ToString());
                }
                else
                {
                    sTK_No = t2.ToString();
                    min = (t1.ToString());
                }

                // count totals every part of the tested column that starts with any prefix in tk;
                // each matching pair counts, not each distinct prefix. With tk "511", type "CO",
                // tk_no "511,512" and tk_co "131", only "511" matches, count 1 equals 1, and "131"
                // is added.
                var minArray = tk.Split(",".ToCharArray());
                foreach (var s in minArray)
                {
                    var sTK_NoArray = sTK_No.Split(",".ToCharArray());
                    foreach (var s1 in sTK_NoArray)
                    {
                        if (s1.StartsWith(s))
                            count++;
                    }
                }
                if (count == minArray.Length)
                {
                    SOtherAccounts = SOtherAccounts + "," + min.Trim();
                }
            }
		    // Joins the matches with commas, dropping the leading one.
		    if (SOtherAccounts.Length == 0)
				return "";
			else
				return SOtherAccounts.Substring(1);
		}

		/// <summary>
		/// Builds a separate DataSet for the preview: dtInfo first, then copies of result tables 1
		/// to 3 renamed Table, tbDetailVND and tbDetailNT. The copies are needed because a
		/// DataTable belongs to one DataSet.
		/// </summary>
		void _browser_F7(object sender, EventArgs e)
		{
           var rpt = new ReportManager(StartupBase.SysObj, drCommandInfo["rep_file"].ToString(), 0, NH_BC);
		   var dsTmp = new DataSet();
		    dsTmp.Tables.Add(dtInfo.Copy());
            //Copy data from browse
		    SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsZcgtspdv, "Table");
		    dsTmp.Tables.Add(dsZcgtspdv.Tables[1].Copy());
		    dsTmp.Tables[1].TableName = "Table";
		    dsTmp.Tables.Add(dsZcgtspdv.Tables[2].Copy());
		    dsTmp.Tables[2].TableName = "tbDetailVND";
		    dsTmp.Tables.Add(dsZcgtspdv.Tables[3].Copy());
		    dsTmp.Tables[3].TableName = "tbDetailNT";
		   
		    rpt.Preview(dsTmp);
		}
        /// <summary>
        /// Currency unit when in Foreign Curency mode
        /// </summary>
        public static string FcCaption
        {

            get
            {				
                if (M_LAN == "V") 
                    return "Ngoại tệ";
                else
                    return "FC";
            }
        }        
		/// <summary>
		/// Built from the base currency code, so "VND" in English gives "Report form VND/Fc".
		/// </summary>
		public static string ReportTypeCaption
		{
			get
			{
				if (M_LAN == "V")
					return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
				else
					return "Report form " + M_ma_nt0 + "/Fc";
			}
		}

		public static string Bu_tru0
		{
			get
			{
				if (M_LAN == "V")
					return "Không";
				else
					return "No";
			}
		}

		public static string Bu_tru1
		{
			get
			{
				if (M_LAN == "V")
					return "Có";
				else
					return "Yes";
			}
		}

        /// <summary>
        /// Convert a value to the string format following local rules.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value string.</returns>
        public static string NumToString(object value)
        {
            // Null, DBNull and text that does not parse as a decimal all become 0. A negative is
            // shown as its absolute value in parentheses, so -1500 with format "#,##0" gives
            // "(1,500)" where the group separator is a comma.
            if (value is System.DBNull || value == null)  
                value = 0;
            decimal deValue;
            if (!decimal.TryParse(value.ToString(), out deValue))        
                deValue = 0;
                
            if (deValue < 0)
                return string.Format("({0})", ( (-deValue).ToString(M_Ip_Tien)));
            else
                return string.Format("{0}", (deValue.ToString(M_Ip_Tien)));
        } 

        /// <summary>
        /// Follows the same rules as NumToString but uses the foreign-currency format.
        /// </summary>
        public static string NumToStringFC(object value)
        {
            if (value is System.DBNull || value == null)  
                value = 0;
            decimal deValue;
            if (!decimal.TryParse(value.ToString(), out deValue))        
                deValue = 0;
                
            if (deValue < 0)
                return string.Format("({0})", ((-deValue).ToString(M_Ip_Tien_nt)));
            else
                return string.Format("{0}", (deValue.ToString(M_Ip_Tien_nt)));
        } 


        /// <summary>
        /// Null while the static constructor's read has failed and Show has not run.
        /// </summary>
        public static string M_Ip_Tien
        {
            get
			{
				return sIp_tien;
			}
        }
		public static string M_Ip_Tien_nt
        {
            get
			{
				return sIp_tien_nt;
			}
        }
		
    }
}
